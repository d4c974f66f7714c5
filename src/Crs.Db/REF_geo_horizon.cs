/*
 * Maps the REF_geo_horizon reference table as a Guid key and a required name.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Геологический горизонт (справочник CRS)</summary>
	[Table("REF_geo_horizon")]
	public class REF_geo_horizon
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public string name { get; set; }
	}
}
