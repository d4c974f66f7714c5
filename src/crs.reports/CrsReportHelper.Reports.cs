using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Виды отчётов, которые пользователь может заказать</summary>
		public static ReportInfo[] GetAllowedReports(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Заказанный отчёт по идентификатору; null, если не найден</summary>
		public static ReportData GetReport(Guid id)
		{
			throw new NotImplementedException();
		}

		/// <summary>Начать построение отчёта; возвращает заказ с присвоенным Dbid или null, если заказ не принят</summary>
		public static ReportData BeginCreateReport(IIdentity identity, ReportData report)
		{
			throw new NotImplementedException();
		}

		/// <summary>Имя отчёта по его параметрам</summary>
		public static string CreateReportName(CrsContext db, IIdentity identity, ReportData report)
		{
			throw new NotImplementedException();
		}
	}
}
