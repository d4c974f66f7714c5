using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Разрешительный документ (РД); dbid = CRS_doc_object.dbid</summary>
	[Table("CRS_doc_sanction")]
	public class CRS_doc_sanction
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
	}
}
