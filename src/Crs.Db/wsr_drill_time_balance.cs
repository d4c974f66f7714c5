/*
 * Maps a time-balance entry of a drilling base work, with duration in seconds stored as a double;
 * drill_base_work follows uidDrillBaseWork as a required link.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Баланс времени работы бурения</summary>
	[Table("wsr_drill_time_balance")]
	public class wsr_drill_time_balance
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidDrillBaseWork { get; set; }
		/// <summary>Длительность, с</summary>
		[Column, NotNull] public double duration { get; set; }

		[Association(ThisKey = nameof(uidDrillBaseWork), OtherKey = nameof(wsr_drill_base_work.dbid), CanBeNull = false)]
		public wsr_drill_base_work drill_base_work { get; set; }
	}
}
