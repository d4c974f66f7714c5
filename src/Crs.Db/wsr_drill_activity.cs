/*
 * Links an operation (wsr_activity) to a drill stage fact; both associations are declared
 * non-null, so linq2db inner-joins through them and rows whose referenced record is missing drop
 * out of such queries.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Операция бурения: связь операции с фактом этапа бурения</summary>
	[Table("wsr_drill_activity")]
	public class wsr_drill_activity
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidDrillStageFact { get; set; }
		[Column, NotNull] public Guid uidActivity { get; set; }

		[Association(ThisKey = nameof(uidDrillStageFact), OtherKey = nameof(wsr_drill_stage_fact.dbid), CanBeNull = false)]
		public wsr_drill_stage_fact drill_stage_fact { get; set; }
		[Association(ThisKey = nameof(uidActivity), OtherKey = nameof(wsr_activity.dbid), CanBeNull = false)]
		public wsr_activity activity { get; set; }
	}
}
