/*
 * Writes a drill plan to a one-sheet .xlsx: the plan fields as caption/value pairs at the top and,
 * below them, a table of the planned wells.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.DrillPlan;
using crs.Helpers;
using OfficeOpenXml;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Проект плана бурения в .xlsx: поля плана и по строке на планируемую скважину; null, если план не найден</summary>
		public static byte[] CreateDrillProjectReport(IIdentity identity, Guid planId)
		{
			var plan = CrsPlanHelperEx.GetDrillPlan(identity, planId);
			if (plan == null)
				return null;

			using (var package = new ExcelPackage())
			{
				var ws = package.Workbook.Worksheets.Add("Планирование");
				var header = new[]
				{
					new object[] { "План", plan.Name },
					new object[] { "ДЗО", plan.DzoName },
					new object[] { "Статус", plan.PlanStatus.GetEnumDisplayName(true) },
					new object[] { "Опубликовал", plan.DzoPublisherName },
					new object[] { "Дата публикации", plan.DzoPublishDate },
					new object[] { "Согласовал в ДЗО", plan.DzoApprovalName },
					new object[] { "Дата согласования", plan.DzoApprovalDate },
					new object[] { "Принял в головном офисе", plan.HeadApprovalName },
					new object[] { "Дата принятия", plan.HeadApprovalDate },
					new object[] { "Рассмотрел", plan.ReviewUserName },
					new object[] { "Дата рассмотрения", plan.ReviewDate },
				};
				ws.Cells[1, 1].LoadFromArrays(header);
				// The date-time format covers the whole value column of the fields, but it shows
				// only on date values; text cells look the same.
				ws.Cells[1, 2, header.Length, 2].Style.Numberformat.Format = "dd.MM.yyyy HH:mm";

				// Таблица скважин — через строку после полей плана
				var row = header.Length + 2;
				// With 11 field rows, the table header lands on row 13 and row 12 stays empty.
				ws.Cells[row, 1].LoadFromArrays(new[] { new object[] { "Месторождение", "Куст", "Скважина", "Тип по ДН-7" } });
				ws.Cells[row, 1, row, 4].Style.Font.Bold = true;
				// Well rows start directly under the bold header, one per planned well, with the
				// well type shown by its display name.
				ws.Cells[row + 1, 1].LoadFromArrays(plan.Wells.Select(f => new object[] { f.LocalityName, f.PlannedClusterName, f.PlannedWellName, f.Dn7WellType.GetEnumDisplayName(true) }));

				using (var stream = new MemoryStream())
				{
					package.SaveAs(stream);
					// ToArray copies the buffer, so the bytes stay usable after the stream is
					// disposed.
					return stream.ToArray();
				}
			}
		}
	}
}
