/*
 * Maps CRS_doc_object: file metadata plus the file bytes in frontPage, with audit fields for
 * upload and editing. Project and sanction documents share its dbid, and the link table ties it to
 * objects.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Документ (файл); также носитель содержимого для выдачи</summary>
	[Table("CRS_doc_object")]
	public class CRS_doc_object
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>
		/// Display title, separate from name; both may be null.
		/// </summary>
		[Column, Nullable] public string title { get; set; }
		/// <summary>Расширение с точкой: .xls, .pdf</summary>
		[Column, Nullable] public string fileType { get; set; }
		/// <summary>Содержимое файла</summary>
		[Column, Nullable] public byte[] frontPage { get; set; }
		[Column, Nullable] public DateTime? docDate { get; set; }
		/// <summary>CRS_ref_doc_type.dbid</summary>
		[Column, Nullable] public Guid? uidDocType { get; set; }
		/// <summary>
		/// Project number stored as text, also present on CRS_smb_well.
		/// </summary>
		[Column, Nullable] public string projectNumber { get; set; }
		/// <summary>
		/// Upload and edit audit pairs: who acted and when, both nullable.
		/// </summary>
		[Column, Nullable] public string uploaderName { get; set; }
		[Column, Nullable] public DateTime? timeUpload { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, Nullable] public DateTime? timeEditing { get; set; }
	}
}
