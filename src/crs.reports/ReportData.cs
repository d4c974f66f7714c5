using System;

namespace crs.reports
{
	/// <summary>Заказ отчёта и его состояние (CRS_report)</summary>
	public class ReportData
	{
		/// <summary>CRS_report.dbid</summary>
		public Guid Dbid { get; set; }

		/// <summary>Вид отчёта (из списка GetAllowedReports)</summary>
		public string ReportType { get; set; }

		/// <summary>Объекты отчёта: скважины</summary>
		public Guid[] Objects { get; set; }

		public DateTime? Start { get; set; }

		public DateTime? End { get; set; }

		public string Name { get; set; }

		/// <summary>Кто заказал</summary>
		public string UserName { get; set; }

		public DateTime? TimeCreation { get; set; }

		/// <summary>Содержимое построено и доступно по api/report/{id}/content</summary>
		public bool IsReady { get; set; }
	}
}
