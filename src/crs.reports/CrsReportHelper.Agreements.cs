/*
 * Turns agreement items into a single-sheet .xls workbook. One shared column table supplies the
 * header row and, for each item, the cell values, and the shared sheet writer turns these into
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;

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
			// Headers and values both come from AgreementColumns, so a column added there appears
			// in both at the same position. DateTime values get the m/d/yy date style, booleans
			// and primitive numbers stay typed, other non-null values become text, and nulls leave
			// the cell empty.
			return WriteXlsSheet("Договоры", "m/d/yy", AgreementColumns.Select(f => f.Item1), items.Select(item => AgreementColumns.Select(f => f.Item2(item)).ToArray()));
		}
	}
}
