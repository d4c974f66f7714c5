using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using NPOI.HSSF.UserModel;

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
			var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(f => f.CanRead).ToArray();
			return WriteXlsSheet(sheetName, "m/d/yy h:mm", properties.Select(f => f.Name), items.Select(item => properties.Select(f => f.GetValue(item)).ToArray()));
		}

		/// <summary>Книга .xls: лист sheetName, строка заголовков и строки значений (даты — в формате dateFormat)</summary>
		private static byte[] WriteXlsSheet(string sheetName, string dateFormat, IEnumerable<string> headers, IEnumerable<object[]> rows)
		{
			var workbook = new HSSFWorkbook();
			var sheet = workbook.CreateSheet(sheetName);
			var dateCellStyle = workbook.CreateCellStyle();
			dateCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat(dateFormat);

			var rowIndex = 0;
			var headerRow = sheet.CreateRow(rowIndex++);
			foreach (var header in headers)
			{
				headerRow.CreateCell(headerRow.Cells.Count).SetCellValue(header);
			}

			foreach (var values in rows)
			{
				var row = sheet.CreateRow(rowIndex++);
				for (var i = 0; i < values.Length; i++)
				{
					var value = values[i];
					var cell = row.CreateCell(i);
					if (value is DateTime date)
					{
						cell.SetCellValue(date);
						cell.CellStyle = dateCellStyle;
					}
					else if (value is bool flag)
					{
						cell.SetCellValue(flag);
					}
					else if (value != null && value.GetType().IsPrimitive)
					{
						cell.SetCellValue(Convert.ToDouble(value));
					}
					else if (value != null)
					{
						cell.SetCellValue(value.ToString());
					}
				}
			}

			using (var stream = new MemoryStream())
			{
				workbook.Write(stream);
				return stream.ToArray();
			}
		}

		#endregion
	}
}
