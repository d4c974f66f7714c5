/*
 * Maps a drilling stage under a complex stage; stage follows uidStage to wsr_stage.dbid as a
 * required link, and name may be null.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Этап бурения (интервал ствола) этапа комплекса</summary>
	[Table("wsr_drill_stage")]
	public class wsr_drill_stage
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidStage { get; set; }
		[Column, Nullable] public string name { get; set; }

		[Association(ThisKey = nameof(uidStage), OtherKey = nameof(wsr_stage.dbid), CanBeNull = false)]
		public wsr_stage stage { get; set; }
	}
}
