namespace crs.DrillPlan
{
	/// <summary>Статус плана бурения, как его видит клиент</summary>
	public enum DrillPlanStatusEnum
	{
		/// <summary>Не рассмотрен (в БД reviewStatus = null)</summary>
		None = 0,
		/// <summary>Согласован ДЗО</summary>
		Approved = 1,
		/// <summary>Принят головным офисом</summary>
		Accepted = 2,
	}
}
