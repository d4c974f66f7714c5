using System;
using System.Collections.Generic;
using System.IO;
using crs.Api;
using NPOI.HSSF.UserModel;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Столбцы выгрузки договоров: заголовок и значение</summary>
		private static readonly Tuple<string, Func<AgreementItem, object>>[] AgreementColumns =
		{
			Tuple.Create<string, Func<AgreementItem, object>>("ДЗО", f => f.branchName),
			Tuple.Create<string, Func<AgreementItem, object>>("Подрядчик", f => f.contractorName),
			Tuple.Create<string, Func<AgreementItem, object>>("Код услуги", f => f.serviceCode),
			Tuple.Create<string, Func<AgreementItem, object>>("Услуга", f => f.serviceName),
			Tuple.Create<string, Func<AgreementItem, object>>("Дата подписания", f => f.signatureDate),
			Tuple.Create<string, Func<AgreementItem, object>>("Начало действия", f => f.startDate),
			Tuple.Create<string, Func<AgreementItem, object>>("Окончание действия", f => f.finalDate),
			Tuple.Create<string, Func<AgreementItem, object>>("Тип документа", f => f.DocTypeName),
			Tuple.Create<string, Func<AgreementItem, object>>("Документ", f => f.DocId),
			Tuple.Create<string, Func<AgreementItem, object>>("Основной документ", f => f.BaseDocId),
			Tuple.Create<string, Func<AgreementItem, object>>("Внешний идентификатор", f => f.externalID),
		};

		/// <summary>Книга .xls со списком договоров: строка на договор, столбец на поле</summary>
		public static byte[] ExportAgreements(IEnumerable<AgreementItem> items, ReportContextBase context)
		{
			var workbook = new HSSFWorkbook();
			var sheet = workbook.CreateSheet("Договоры");
			var dateStyle = workbook.CreateCellStyle();
			dateStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy");
			var header = sheet.CreateRow(0);
			for (var i = 0; i < AgreementColumns.Length; i++)
			{
				header.CreateCell(i).SetCellValue(AgreementColumns[i].Item1);
			}

			var rowIndex = 1;
			foreach (var item in items)
			{
				var row = sheet.CreateRow(rowIndex++);
				for (var i = 0; i < AgreementColumns.Length; i++)
				{
					var value = AgreementColumns[i].Item2(item);
					var cell = row.CreateCell(i);
					if (value is DateTime)
					{
						cell.SetCellValue((DateTime)value);
						cell.CellStyle = dateStyle;
					}
					else if (value != null)
					{
						cell.SetCellValue((string)value);
					}
				}
			}

			using (var stream = new MemoryStream())
			{
				workbook.Write(stream);
				return stream.ToArray();
			}
		}
	}
}
