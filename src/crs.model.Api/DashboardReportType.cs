namespace crs.model.Api
{
	/// <summary>Отчёт дашборда, рассылаемый по почте</summary>
	public enum DashboardReportType
	{
		/// <summary>Физические показатели</summary>
		Physical = 0,
		/// <summary>Экономические показатели</summary>
		Financial = 1,
		/// <summary>Рейтинг ДЗО</summary>
		DzoRating = 2,
	}
}
