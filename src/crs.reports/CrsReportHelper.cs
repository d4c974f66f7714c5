using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	/// <summary>Отчёты: выгрузки в Excel (договоры, карточки, графики, планы) и заказанные отчёты</summary>
	public static class CrsReportHelper
	{
		/// <summary>Контекст отчёта: адрес запроса, из которого он построен</summary>
		public class ReportContextBase
		{
			/// <summary>Адрес запроса (для ссылок в отчёте)</summary>
			public UriBuilder UriBuilder { get; set; }
		}

		/// <summary>Контекст отчёта по одной скважине (ГТМ)</summary>
		public class GtmReportContext : ReportContextBase
		{
			/// <summary>Пользователь, для которого строится отчёт</summary>
			public IIdentity Identity { get; set; }

			/// <summary>Идентификатор ГТМ (CRS_smb_well.uidSmbGtm)</summary>
			public Guid GtmId { get; set; }
		}

		#region Выгрузки в Excel

		/// <summary>Книга .xls со списком договоров</summary>
		public static byte[] ExportAgreements(IEnumerable<AgreementItem> items, ReportContextBase context)
		{
			throw new NotImplementedException();
		}

		/// <summary>Карточка скважины в .xls</summary>
		public static byte[] GetWellCardXls(GtmReportContext context)
		{
			throw new NotImplementedException();
		}

		/// <summary>Карточка подрядчика за период с фильтрами в .xls</summary>
		public static byte[] GetContractorCardXls(IIdentity identity, Guid uidContractor, DateTime start, DateTime end,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId, Uri url)
		{
			throw new NotImplementedException();
		}

		/// <summary>Книга .xlsx с графиком показателей: по одной группе рядов на профиль</summary>
		public static byte[] CreateAnalylicChart(int level, ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, IEnumerable<ParameterOut[]> data)
		{
			throw new NotImplementedException();
		}

		/// <summary>Имя файла выгрузки графика; targetObjectName == null на уровне 0</summary>
		public static string GetExcelName(int level, DrillTypeEnum drillType, WellStateEnum wellState, DateTime end, string[] parameter,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, Guid? id, string sectionCaption, string targetObjectName)
		{
			throw new NotImplementedException();
		}

		/// <summary>Простая книга .xls: один лист sheetName, по строке на элемент, по столбцу на открытое свойство</summary>
		public static byte[] GetSimpleExcelSheet<T>(ReportContextBase context, string sheetName, IEnumerable<T> items)
		{
			throw new NotImplementedException();
		}

		/// <summary>Проект плана бурения в .xlsx</summary>
		public static byte[] CreateDrillProjectReport(IIdentity identity, Guid planId)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Заказанные отчёты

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

		#endregion
	}
}
