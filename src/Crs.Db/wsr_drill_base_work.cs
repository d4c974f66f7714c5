/*
 * Maps the penetration work of a drilling operation, tying it to one drill activity, one wellbore
 * and possibly a lost-time incident. drill_activity and wellbore are declared non-null and join as
 * inner joins. losttime_incident is nullable, so a query through it keeps works whose uidIncident
 * is null and gives null there.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Работа бурения: проходка операции</summary>
	[Table("wsr_drill_base_work")]
	public class wsr_drill_base_work
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidDrillActivity { get; set; }
		[Column, NotNull] public Guid uidWellbore { get; set; }
		/// <summary>Инцидент, если работа — потеря времени (НПВ)</summary>
		[Column, Nullable] public Guid? uidIncident { get; set; }
		/// <summary>Проходка, м</summary>
		[Column, Nullable] public float? penetration { get; set; }

		[Association(ThisKey = nameof(uidDrillActivity), OtherKey = nameof(wsr_drill_activity.dbid), CanBeNull = false)]
		public wsr_drill_activity drill_activity { get; set; }
		[Association(ThisKey = nameof(uidWellbore), OtherKey = nameof(wsr_wellbore.dbid), CanBeNull = false)]
		public wsr_wellbore wellbore { get; set; }
		[Association(ThisKey = nameof(uidIncident), OtherKey = nameof(wsr_losttime_incident.dbid), CanBeNull = true)]
		public wsr_losttime_incident losttime_incident { get; set; }
	}
}
