/*
 * Maps the TblNarZakaz table: one row per uploaded work-order file, with its name, bytes and audit
 * fields.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Наряд-заказ (загруженный файл)</summary>
	[Table("TblNarZakaz")]
	public class TblNarZakaz
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>
		/// The raw workbook bytes. NzHelper matches them together with name to reuse an earlier
		/// upload instead of parsing again.
		/// </summary>
		[Column, Nullable] public byte[] fileBytes { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
