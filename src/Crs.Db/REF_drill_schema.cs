/*
 * Maps the REF_drill_schema reference table: a Guid key, an optional name and a required
 * pilot-bore count.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Схема бурения скважины</summary>
	[Table("REF_drill_schema")]
	public class REF_drill_schema
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>Число пилотных стволов</summary>
		[Column, NotNull] public int pilotCount { get; set; }
	}
}
