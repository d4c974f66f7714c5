using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Проектный документ (ПСД); dbid = CRS_doc_object.dbid</summary>
	[Table("CRS_doc_project")]
	public class CRS_doc_project
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
	}
}
