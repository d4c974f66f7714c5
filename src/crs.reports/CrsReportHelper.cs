using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	/// <summary>Отчёты: выгрузки в Excel (договоры, карточки, графики, планы) и заказанные отчёты</summary>
	public static partial class CrsReportHelper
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

		/// <summary>Простая книга .xls: один лист sheetName, по строке на элемент, по столбцу на открытое свойство</summary>
		public static byte[] GetSimpleExcelSheet<T>(ReportContextBase context, string sheetName, IEnumerable<T> items)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
