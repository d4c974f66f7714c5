/*
 * Maps a work complex of a well phase; well_phase follows uidWellPhase to wsr_well_work.dbid, and
 * CanBeNull = false lets linq2db use an inner join, dropping complexes whose phase row is absent.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Комплекс работ фазы скважины (бурение, ВМР, освоение...)</summary>
	[Table("wsr_complex")]
	public class wsr_complex
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidWellPhase { get; set; }
		/// <summary>Вид комплекса</summary>
		[Column, NotNull] public Guid uidType { get; set; }
		[Column, Nullable] public DateTime? timeBegin { get; set; }
		[Column, Nullable] public DateTime? timeEnd { get; set; }

		[Association(ThisKey = nameof(uidWellPhase), OtherKey = nameof(wsr_well_work.dbid), CanBeNull = false)]
		public wsr_well_work well_phase { get; set; }
	}
}
