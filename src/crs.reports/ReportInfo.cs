namespace crs.reports
{
	/// <summary>Вид отчёта, доступный для заказа</summary>
	public class ReportInfo
	{
		/// <summary>Код вида отчёта (ReportData.ReportType)</summary>
		public string ReportType { get; set; }

		/// <summary>Наименование</summary>
		public string Name { get; set; }

		/// <summary>Описание</summary>
		public string Description { get; set; }
	}
}
