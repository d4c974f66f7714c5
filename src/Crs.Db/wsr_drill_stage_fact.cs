/*
 * Maps the actual run of a drilling stage; drill_stage follows uidDrillStage to
 * wsr_drill_stage.dbid as a required, inner-joined link.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Фактическое выполнение этапа бурения</summary>
	[Table("wsr_drill_stage_fact")]
	public class wsr_drill_stage_fact
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidDrillStage { get; set; }

		[Association(ThisKey = nameof(uidDrillStage), OtherKey = nameof(wsr_drill_stage.dbid), CanBeNull = false)]
		public wsr_drill_stage drill_stage { get; set; }
	}
}
