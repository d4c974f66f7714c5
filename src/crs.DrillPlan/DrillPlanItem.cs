using System;

namespace crs.DrillPlan
{
	/// <summary>План бурения ДЗО (CRS_v_drill_plan)</summary>
	public class DrillPlanItem
	{
		/// <summary>CRS_v_drill_plan.dbid</summary>
		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>ДЗО</summary>
		public Guid DzoId { get; set; }

		public string DzoName { get; set; }

		public DrillPlanStatusEnum PlanStatus { get; set; }

		/// <summary>Кто опубликовал план в ДЗО</summary>
		public string DzoPublisherName { get; set; }

		public DateTime? DzoPublishDate { get; set; }

		/// <summary>Кто согласовал в ДЗО (user2)</summary>
		public string DzoApprovalName { get; set; }

		public DateTime? DzoApprovalDate { get; set; }

		/// <summary>Кто принял в головном офисе (user3)</summary>
		public string HeadApprovalName { get; set; }

		public DateTime? HeadApprovalDate { get; set; }

		/// <summary>Кто последним менял статус (reviewUser)</summary>
		public string ReviewUserName { get; set; }

		public DateTime? ReviewDate { get; set; }

		/// <summary>Планируемые скважины (CRS_v_drill_plan_well)</summary>
		public PlannedWellItem[] Wells { get; set; }
	}
}
