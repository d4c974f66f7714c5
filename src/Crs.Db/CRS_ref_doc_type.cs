/*
 * Maps the document type lookup: a Guid key and its required text.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Тип документа</summary>
	[Table("CRS_ref_doc_type")]
	public class CRS_ref_doc_type
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// NotNull text of the type, shown for CRS_doc_object.uidDocType.
		/// </summary>
		[Column, NotNull] public string value { get; set; }
	}
}
