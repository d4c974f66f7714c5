using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.Helpers;
using Crs.Db;
using OfficeOpenXml;

namespace crs.reports.FactReports
{
	/// <summary>Статьи затрат «Цереры»: выгрузка классификации затрат</summary>
	public static class CrsСтатьиЗатратЦерера
	{
		/// <summary>
		/// Книга .xlsx проводок SAP, доступных пользователю, статья которых (статья затрат, услуга ЕКУБРД, категория)
		/// не отнесена ни к одной установке классификации; withCategorized — всегда false. По строке на проводку
		/// </summary>
		public static MemoryStream CreateUncatExcelStm(CrsContext db, IIdentity identity, bool withCategorized)
		{
			var rows = CrsDataHelper.GetTableSapTransaction(db, identity)
				.Where(t => !db.TblSapCalculationSetItems.Any(i => t.IsOfItem(i)))
				.OrderBy(t => t.PostingDate)
				.AsEnumerable()
				.Select(t => new object[] { t.WorkBreakdownStructure, t.DzoCode, t.PostingDate, t.VendorCode, t.CostItem, t.EkubrdService, t.CostCategoryItem, t.Ammount })
				.ToArray();
			using (var package = new ExcelPackage())
			{
				var sheet = package.Workbook.Worksheets.Add("Без классификации");
				sheet.Cells[1, 1].LoadFromArrays(new[] { new object[] { "СПП-элемент", "БЕ", "Дата проводки", "Поставщик", "Статья затрат", "Услуга ЕКУБРД", "Категория", "Сумма" } }.Concat(rows));
				sheet.Column(3).Style.Numberformat.Format = "dd.MM.yyyy";
				sheet.Row(1).Style.Font.Bold = true;
				return new MemoryStream(package.GetAsByteArray());
			}
		}
	}
}
