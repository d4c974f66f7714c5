/*
 * Exports well and contractor cards as two-column .xls sheets. Each card is flattened into
 * caption/value rows, and the reflection-based sheet writer turns the row class's property names
 * into the header and each row into one line.
 */
using System;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using crs.Helpers;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Строка карточки в .xls: подпись и значение</summary>
		private class CardRow
		{
			/// <summary>
			/// These property names become the column headers, because GetSimpleExcelSheet writes
			/// the public readable properties of the row type.
			/// </summary>
			public string Показатель { get; set; }
			public object Значение { get; set; }
		}

		private static CardRow Row(string caption, object value)
		{
			return new CardRow { Показатель = caption, Значение = value };
		}

		/// <summary>Карточка скважины в .xls: по строке на атрибут и показатель (финансовые — при fin); null, если скважина недоступна</summary>
		public static byte[] GetWellCardXls(GtmReportContext context, bool fin = true)
		{
			using (var db = CrsDataHelper.CreateWellsiteContext(context.Identity))
			{
				// Blocks on the asynchronous load; a null card ends the export with null instead
				// of a workbook.
				var card = CrsAnaliticHelperEx.GetWellCardAsync(db, context.Identity, context.GtmId).Result;
				if (card == null)
					return null;
				// The card is handed to these loaders and their return is not kept.
				// card.Parameters is read only after them, so they must stay ahead of the rows
				// below.
				CrsAnaliticHelperEx.GetPhysPlanParameters(db, context.Identity, card, context.GtmId);
				if (fin)
					CrsAnaliticHelperEx.GetFinParameters(db, context.Identity, card, context.GtmId);

				var rows = new[]
				{
					Row("ДЗО", card.CompanyName),
					Row("Месторождение", card.LocalityName),
					Row("Куст", card.ClusterName),
					Row("Скважина", card.WellName),
					Row("Вид бурения", card.DrillType),
					Row("Профиль", card.Profile),
					Row("Начало бурения", card.DrillBegin),
					Row("Окончание бурения", card.DrillEnd),
					Row("Начало освоения", card.ExplorationBegin),
					Row("Окончание освоения", card.ExplorationEnd),
					Row("Ввод в основные фонды", card.EnterDate),
					Row("Буровой подрядчик", card.Contractor),
				}.Concat(card.Parameters.Select(f => Row(f.Caption, f.Value)));
				return GetSimpleExcelSheet(context, "Карточка скважины", rows);
			}
		}

		/// <summary>Карточка подрядчика за период с фильтрами в .xls: реквизиты, итоги и показатели каждой скважины; null, если подрядчик не найден</summary>
		public static byte[] GetContractorCardXls(IIdentity identity, Guid uidContractor, DateTime start, DateTime end,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId, Uri url)
		{
			using (var db = CrsDataHelper.CreateWellsiteContext(identity))
			{
				var card = CrsAnaliticHelperEx.GetContractorCard2(db, identity, uidContractor, start, end, (string)null, drillType, line, branchId, localityId, clusterId, wellId);
				if (card == null)
					return null;

				// Below, names[i] is paired with card.Wells[i], which relies on the path names
				// coming back in the same order as the ids passed in.
				var names = CrsDataHelper.GetWellPathName(db, card.Wells.Select(f => f.WellId.Value).ToArray()).ToArray();
				// Totals get the prefix "Итого: " and well rows get the well's path name, so two
				// wells with three parameters each add six rows after the totals.
				var rows = new[]
				{
					Row("Подрядчик", card.FullName ?? card.Name),
					Row("Код SAP", card.SapContractor),
					Row("Начало периода", card.Start),
					Row("Конец периода", card.End),
					Row("Скважин", card.WellCount),
				}
					.Concat(card.Parameters.Select(f => Row("Итого: " + f.Caption, f.Value)))
					.Concat(card.Wells.SelectMany((w, i) => w.Parameters.Select(f => Row(names[i] + ": " + f.Caption, f.Value))));
				return GetSimpleExcelSheet(new ReportContextBase { UriBuilder = new UriBuilder(url) }, "Карточка подрядчика", rows);
			}
		}
	}
}
