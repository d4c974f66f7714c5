namespace crs.DrillPlan
{
	/// <summary>
	/// Статус плана бурения, хранимый в CRS_v_drill_plan.reviewStatus. Значения совпадают с
	/// DrillPlanStatusEnum: PlanController приводит одно перечисление к другому.
	/// </summary>
	public enum DrillPlanStatus
	{
		Approved = 1,
		Accepted = 2,
	}
}
