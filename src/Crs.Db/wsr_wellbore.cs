/*
 * Maps a wellbore of a well phase; uidWellPhase has no association here, and liquidation_reason is
 * nullable, yielding null for wellbores with no uidLiquidationReason.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Ствол скважины</summary>
	[Table("wsr_wellbore")]
	public class wsr_wellbore
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidWellPhase { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>Причина ликвидации (REF_liquidation_reason), если ствол ликвидирован</summary>
		[Column, Nullable] public Guid? uidLiquidationReason { get; set; }

		[Association(ThisKey = nameof(uidLiquidationReason), OtherKey = nameof(REF_liquidation_reason.dbid), CanBeNull = true)]
		public REF_liquidation_reason liquidation_reason { get; set; }
	}
}
