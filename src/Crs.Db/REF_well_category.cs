/*
 * Maps the REF_well_category table as a Guid key and a required text value.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Категория скважины</summary>
	[Table("REF_well_category")]
	public class REF_well_category
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public string value { get; set; }
	}
}
