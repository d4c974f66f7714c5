using System.ComponentModel.DataAnnotations;

namespace crs.DrillPlan
{
	/// <summary>Статус плана бурения, как его видит клиент</summary>
	public enum DrillPlanStatusEnum
	{
		/// <summary>Не рассмотрен (в БД reviewStatus = null)</summary>
		[Display(Name = "Не рассмотрен")]
		None = 0,
		[Display(Name = "Согласован ДЗО")]
		Approved = 1,
		[Display(Name = "Принят головным офисом")]
		Accepted = 2,
	}
}
