/*
 * Handles ordered reports. The allowed kinds depend on the user's finance rights. An order is
 * checked, named and stored as a CRS_report row without content. A thread-pool job then builds the
 * well-card workbook and writes its bytes into that row, which is what makes GetReport show it as
 * ready.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using crs.Helpers;
using Crs.Db;
using LinqToDB;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		private const string WellCardReport = "WellCard";
		private const string WellCardFinReport = "WellCardFin";

		/// <summary>Виды отчётов, которые пользователь может заказать: карточки скважин (по листу на скважину); с финансовыми показателями — только читателям финансов</summary>
		public static ReportInfo[] GetAllowedReports(IIdentity identity)
		{
			var reports = new[]
			{
				new ReportInfo { ReportType = WellCardReport, Name = "Карточки скважин", Description = "Атрибуты, физические и плановые показатели; лист на скважину" },
				new ReportInfo { ReportType = WellCardFinReport, Name = "Карточки скважин с затратами", Description = "Карточки скважин с финансовыми показателями; лист на скважину" },
			};
			// Users who are not finance readers lose the card kind with finance figures, so
			// ordering that kind fails the check in BeginCreateReport.
			return CrsDataHelper.IsFinReader(identity) ? reports : reports.Where(f => f.ReportType != WellCardFinReport).ToArray();
		}

		/// <summary>Заказанный отчёт по идентификатору; null, если не найден</summary>
		public static ReportData GetReport(Guid id)
		{
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				// Readiness is worked out in the query from reportBytes not being null, so the
				// content itself is not loaded.
				var row = db.CRS_report
					.Where(f => f.dbid == id)
					.Select(f => new { f.requestData, f.name, f.creatorName, f.timeCreation, IsReady = f.reportBytes != null })
					.FirstOrDefault();
				if (row == null)
					return null;

				// The stored request supplies the order's parameters; the row's own columns then
				// override the id, name, author and time.
				var report = JsonConvert.DeserializeObject<ReportData>(row.requestData);
				report.Dbid = id;
				report.Name = row.name;
				report.UserName = row.creatorName;
				report.TimeCreation = row.timeCreation;
				report.IsReady = row.IsReady;
				return report;
			}
		}

		/// <summary>Начать построение отчёта; возвращает заказ с присвоенным Dbid или null, если заказ не принят</summary>
		public static ReportData BeginCreateReport(IIdentity identity, ReportData report)
		{
			// An unknown kind, or a finance kind for a user without finance rights, is refused
			// here.
			if (GetAllowedReports(identity).All(f => f.ReportType != report.ReportType))
				return null;

			using (var db = CrsDataHelper.CreateWellsiteContext(identity))
			{
				report.Dbid = Guid.NewGuid();
				report.Name = CreateReportName(db, identity, report);
				report.UserName = identity.Name;
				report.TimeCreation = DateTime.Now;
				report.IsReady = false;
				// The row is inserted without content, so it reads as not ready until CreateReport
				// updates it.
				db.Insert(new CRS_report
				{
					dbid = report.Dbid,
					name = report.Name,
					requestData = report.FormatJson(),
					creatorName = report.UserName,
					timeCreation = report.TimeCreation.Value,
				});
			}

			// The caller gets the order back at once. The workbook is built later on a pool thread
			// with the same identity, and a failure goes through SafeExecute with the report name
			// instead of reaching the caller.
			ThreadPool.QueueUserWorkItem(f => CrsHelper.SafeExecute(() => CreateReport(identity, report), TraceEventType.Error, report.Name));
			return report;
		}

		/// <summary>Построить книгу заказа и записать её в CRS_report</summary>
		private static void CreateReport(IIdentity identity, ReportData report)
		{
			var bytes = GetWellCardsXls(identity, report.Objects, report.ReportType == WellCardFinReport);
			using (var db = CrsDataHelper.CreateWellsiteContext(identity))
			{
				db.CRS_report
					.Where(f => f.dbid == report.Dbid)
					.Set(f => f.reportBytes, bytes)
					.Set(f => f.reportExtension, ".xls")
					.Update();
			}
		}

		/// <summary>Книга .xls карточек доступных скважин (GetWellCardXls), по листу на скважину; без fin — без финансовых строк</summary>
		private static byte[] GetWellCardsXls(IIdentity identity, Guid[] wellIds, bool fin)
		{
			var workbook = new HSSFWorkbook();
			using (var db = CrsDataHelper.CreateWellsiteContext(identity))
			{
				// Only wells the user can see are kept, ordered by field, cluster and well name.
				// Distinct runs in memory on the (uidSmbGtm, wellName) pairs, so a repeated pair
				// yields one sheet.
				var wells = db.GetTableSmbWell(identity)
					.Where(f => wellIds.Contains(f.uidSmbWell))
					.OrderBy(f => f.localityName).ThenBy(f => f.clusterName).ThenBy(f => f.wellName)
					.Select(f => new { f.uidSmbGtm, f.wellName })
					.ToArray()
					.Distinct()
					.ToArray();
				for (var i = 0; i < wells.Length; i++)
				{
					var card = GetWellCardXls(new GtmReportContext { Identity = identity, GtmId = wells[i].uidSmbGtm }, fin);
					// A skipped card still uses up its number: if the second of three wells has no
					// card, the sheets are named "1. …" and "3. …".
					if (card == null)
						continue;

					var name = WorkbookUtil.CreateSafeSheetName(i + 1 + ". " + wells[i].wellName);
					((HSSFSheet)new HSSFWorkbook(new MemoryStream(card)).GetSheetAt(0)).CopyTo(workbook, name, true, false);
				}
			}

			using (var stream = new MemoryStream())
			{
				workbook.Write(stream);
				return stream.ToArray();
			}
		}

		/// <summary>Имя отчёта: вид отчёта, доступные пользователю скважины и период</summary>
		public static string CreateReportName(CrsContext db, IIdentity identity, ReportData report)
		{
			var kind = GetAllowedReports(identity).FirstOrDefault(f => f.ReportType == report.ReportType)?.Name ?? report.ReportType;
			var visible = db.GetTableSmbWell(identity).Where(f => report.Objects.Contains(f.uidSmbWell)).Select(f => f.uidSmbWell).ToArray();
			// Only the ids the user can see are named, kept in the order of report.Objects.
			var name = kind + ": " + string.Join("; ", CrsDataHelper.GetWellPathName(db, report.Objects.Where(visible.Contains).ToArray()));
			if (report.Start != null)
				name += " с " + report.Start.Value.ToString("dd.MM.yyyy");
			if (report.End != null)
				name += " по " + report.End.Value.ToString("dd.MM.yyyy");
			return name;
		}
	}
}
