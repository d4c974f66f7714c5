/*
 * Maps the REF_well table: a well with its name and the cluster it belongs to.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина</summary>
	[Table("REF_well")]
	public class REF_well
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidCluster { get; set; }
		[Column, NotNull] public string name { get; set; }

		/// <summary>
		/// CanBeNull = false tells LinqToDB that every well has a cluster, so the association is
		/// joined as an inner join.
		/// </summary>
		[Association(ThisKey = nameof(uidCluster), OtherKey = nameof(REF_well_cluster.dbid), CanBeNull = false)]
		public REF_well_cluster well_cluster { get; set; }
	}
}
