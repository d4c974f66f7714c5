/*
 * Maps an NSI well row keyed by its text Code, with its field code and the matched SMB well.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина из НСИ</summary>
	[Table("CRS_nsi_well")]
	public class CRS_nsi_well
	{
		/// <summary>
		/// Text key; CRS_smb_well.uidNsi stores this value.
		/// </summary>
		[Column, PrimaryKey] public string Code { get; set; }
		[Column, Nullable] public string Name { get; set; }
		/// <summary>Месторождение НСИ (CRS_nsi_field.Code)</summary>
		[Column, Nullable] public string FieldCode { get; set; }
		/// <summary>
		/// Cluster code kept as text; no cluster table is mapped for it here.
		/// </summary>
		[Column, Nullable] public string ClusterCode { get; set; }
		/// <summary>Сопоставленная скважина СМБ (REF_well.dbid)</summary>
		[Column, Nullable] public Guid? uidSmbObject { get; set; }
		/// <summary>
		/// Editor and edit time of the last change, both nullable.
		/// </summary>
		[Column, Nullable] public string editorName { get; set; }
		[Column, Nullable] public DateTime? timeEditing { get; set; }
	}
}
