/*
 * Describes one well of a drill plan; it carries its plan's id, status and company alongside its
 * own location and type.
 */
using System;
using Crs.Db;

namespace crs.DrillPlan
{
	/// <summary>Скважина из плана бурения</summary>
	public class PlannedWellItem
	{
		/// <summary>План (CRS_v_drill_plan.dbid)</summary>
		public Guid PlanId { get; set; }

		/// <summary>
		/// Set from the owning plan's reviewStatus, with null read as None.
		/// </summary>
		public DrillPlanStatusEnum PlanStatus { get; set; }

		/// <summary>ДЗО плана</summary>
		public Guid PlanDzoId { get; set; }

		/// <summary>Месторождение</summary>
		public Guid? LocalityId { get; set; }

		public string LocalityName { get; set; }

		public Guid? PlannedClusterId { get; set; }

		public string PlannedClusterName { get; set; }

		public Guid PlannedWellId { get; set; }

		public string PlannedWellName { get; set; }

		/// <summary>
		/// Cast directly from the stored integer, so a value with no enum member passes through
		/// unchanged.
		/// </summary>
		public Dn7WellTypeEnum Dn7WellType { get; set; }
	}
}
