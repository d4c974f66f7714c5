/*
 * Maps the document-to-object link table; the key is its own dbid, so one document may be linked
 * to many objects.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Привязка документа к объекту (скважине)</summary>
	[Table("CRS_document2object")]
	public class CRS_document2object
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// Document side of the link.
		/// </summary>
		[Column, NotNull] public Guid uidDocument { get; set; }
		/// <summary>
		/// Object side of the link.
		/// </summary>
		[Column, NotNull] public Guid uidObject { get; set; }
	}
}
