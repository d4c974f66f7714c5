/*
 * Maps the REF_well_cluster table: a cluster or a single pad (isCluster false), named and tied to
 * a field.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Куст (или одиночная площадка, isCluster = false)</summary>
	[Table("REF_well_cluster")]
	public class REF_well_cluster
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidLocality { get; set; }
		[Column, NotNull] public string name { get; set; }
		[Column, NotNull] public bool isCluster { get; set; }

		/// <summary>
		/// CanBeNull = false makes LinqToDB join the field with an inner join, since uidLocality is
		/// required.
		/// </summary>
		[Association(ThisKey = nameof(uidLocality), OtherKey = nameof(REF_locality.dbid), CanBeNull = false)]
		public REF_locality locality { get; set; }
	}
}
