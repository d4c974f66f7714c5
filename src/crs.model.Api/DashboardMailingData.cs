namespace crs.model.Api
{
	/// <summary>Настройка рассылки одного отчёта; массив их хранится XML в udp_DashboardMailingSettings.dataContent</summary>
	public class DashboardMailingData
	{
		public DashboardReportType Report { get; set; }

		/// <summary>Время отправки: строки TimeSpan через «;», например "08:00;17:30"</summary>
		public string Times { get; set; }

		public DashboardFrequencyType Frequency { get; set; }
	}
}
