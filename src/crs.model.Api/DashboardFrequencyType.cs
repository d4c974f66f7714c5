/*
 * Lists how often a dashboard mailing repeats, numbered from daily upward.
 */
namespace crs.model.Api
{
	/// <summary>Периодичность рассылки</summary>
	public enum DashboardFrequencyType
	{
		Daily = 0,
		Weekly = 1,
		Monthly = 2,
		Annually = 3,
	}
}
