/*
 * Maps work on a well that also serves as the well phase: wsr_complex.uidWellPhase and
 * wsr_wellbore.uidWellPhase point at this table's dbid. Operator and well are required
 * associations. Category and drill schema are nullable, so joins through them keep works that lack
 * those values. Because well_phase joins dbid to itself, navigating it returns this same row.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Работы на скважине (ГТМ, фаза скважины)</summary>
	[Table("wsr_well_work")]
	public class wsr_well_work
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidWell { get; set; }
		[Column, NotNull] public Guid uidOperator { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>Вид бурения (ref_drill_type)</summary>
		[Column, NotNull] public Guid uidType { get; set; }
		/// <summary>Категория скважины (REF_well_category)</summary>
		[Column, Nullable] public Guid? uidCategory { get; set; }
		[Column, Nullable] public Guid? uidDrillSchema { get; set; }

		/// <summary>
		/// The @ prefix is needed because operator is a C# keyword.
		/// </summary>
		[Association(ThisKey = nameof(uidOperator), OtherKey = nameof(REF_operator.dbid), CanBeNull = false)]
		public REF_operator @operator { get; set; }
		[Association(ThisKey = nameof(uidWell), OtherKey = nameof(REF_well.dbid), CanBeNull = false)]
		public REF_well well { get; set; }
		[Association(ThisKey = nameof(uidCategory), OtherKey = nameof(REF_well_category.dbid), CanBeNull = true)]
		public REF_well_category category { get; set; }
		[Association(ThisKey = nameof(uidDrillSchema), OtherKey = nameof(REF_drill_schema.dbid), CanBeNull = true)]
		public REF_drill_schema drill_schema { get; set; }
		/// <summary>Фаза скважины — сама работа: ГТМ и фаза одна строка (complex.uidWellPhase = dbid), связь на себя</summary>
		[Association(ThisKey = nameof(dbid), OtherKey = nameof(wsr_well_work.dbid), CanBeNull = false)]
		public wsr_well_work well_phase { get; set; }
	}
}
