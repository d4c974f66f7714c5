/*
 * Maps the REF_losttime_reason table, where reasons form a tree within the same table.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Причина потерь времени (иерархия через parentDBID)</summary>
	[Table("REF_losttime_reason")]
	public class REF_losttime_reason
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// Null for a root reason; otherwise the dbid of the parent row in this table.
		/// </summary>
		[Column, Nullable] public Guid? parentDBID { get; set; }
		[Column, NotNull] public string name { get; set; }
	}
}
