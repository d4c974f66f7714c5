using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Планируемая скважина плана бурения (CRS_v_drill_plan)</summary>
	[Table("CRS_v_drill_plan_well")]
	public class CRS_v_drill_plan_well
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>План = CRS_v_drill_plan.dbid</summary>
		[Column, NotNull] public Guid uidPlan { get; set; }
		/// <summary>Месторождение = REF_locality.dbid</summary>
		[Column, Nullable] public Guid? uidLocality { get; set; }
		[Column, Nullable] public string localityName { get; set; }
		/// <summary>Планируемый куст</summary>
		[Column, Nullable] public Guid? uidCluster { get; set; }
		[Column, Nullable] public string clusterName { get; set; }
		/// <summary>Планируемая скважина</summary>
		[Column, NotNull] public Guid uidWell { get; set; }
		[Column, Nullable] public string wellName { get; set; }
		/// <summary>(int)Dn7WellTypeEnum; 0 — не задан</summary>
		[Column, NotNull] public int dn7Type { get; set; }
		/// <summary>Плановая глубина, м</summary>
		[Column, Nullable] public double? depthPlan { get; set; }
		/// <summary>Плановая продолжительность бурения, сут</summary>
		[Column, Nullable] public double? durationPlan { get; set; }
	}
}
