/*
 * Maps the REF_locality (field) table as a Guid key and a required name.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Месторождение</summary>
	[Table("REF_locality")]
	public class REF_locality
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public string name { get; set; }
	}
}
