/*
 * Builds chart workbooks and export file names for analytic series. Each group of series gets its
 * own sheet, holding a period-by-series table and a clustered column chart whose ranges point into
 * that table. Captions in both use the measure's caption, falling back to the raw parameter name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using crs.Api;
using crs.Helpers;
using Crs.Db;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Книга .xlsx с графиком показателей: по листу (таблица рядов по периодам и гистограмма) на группу рядов (профиль)</summary>
		public static byte[] CreateAnalylicChart(int level, ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, IEnumerable<ParameterOut[]> data)
		{
			using (var package = new ExcelPackage())
			{
				var groupIndex = 0;
				foreach (var group in data)
				{
					var ws = package.Workbook.Worksheets.Add("График " + ++groupIndex);
					// The rows are the sorted union of every period in the group's series, so a
					// series that lacks a period leaves that cell blank.
					var periods = group.SelectMany(f => f.Values).Select(f => f.Period).Distinct().OrderBy(f => f).ToArray();

					ws.Cells[1, 1].Value = "Период";
					for (var r = 0; r < periods.Length; r++)
					{
						ws.Cells[r + 2, 1].Value = periods[r];
						ws.Cells[r + 2, 1].Style.Numberformat.Format = periodBy == ParameterOut.PeriodGroupModeEnum.Year ? "yyyy" : "MM.yyyy";
					}

					ExcelChart chart = group.Length == 0 ? null : ws.Drawings.AddChart("chart", eChartType.ColumnClustered);
					for (var c = 0; c < group.Length; c++)
					{
						var caption = CrsAnaliticHelperEx.GetMeasure(group[c].ParameterName)?.Caption ?? group[c].ParameterName;
						ws.Cells[1, c + 2].Value = group[c].DisplayName + ": " + caption;
						foreach (var v in group[c].Values)
						{
							ws.Cells[Array.IndexOf(periods, v.Period) + 2, c + 2].Value = v.Value;
						}

						// Series ranges follow the table layout: with 3 periods, the first series
						// takes B2:B4 as values and A2:A4 as categories.
						chart.Series.Add(ExcelCellBase.GetAddress(2, c + 2, periods.Length + 1, c + 2), ExcelCellBase.GetAddress(2, 1, periods.Length + 1, 1))
							.Header = (string)ws.Cells[1, c + 2].Value;
					}

					if (chart != null)
					{
						chart.SetSize(800, 400);
						// Zero-based column group.Length + 2 places the chart one blank column to
						// the right of the table: with 2 series the table fills A:C and the chart
						// starts at E.
						chart.SetPosition(0, 0, group.Length + 2, 0);
					}
				}

				var msOut = new MemoryStream();
				package.SaveAs(msOut);
				return msOut.ToArray();
			}
		}

		/// <summary>Имя файла выгрузки графика; targetObjectName == null на уровне 0</summary>
		public static string GetExcelName(int level, DrillTypeEnum drillType, WellStateEnum wellState, DateTime end, string[] parameter,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, Guid? id, string sectionCaption, string targetObjectName)
		{
			var captions = parameter.Select(p => CrsAnaliticHelperEx.GetMeasure(p)?.Caption ?? p);
			var name = $"{sectionCaption} {drillType} {wellState} на {end:dd.MM.yyyy} {string.Join(", ", captions)}";
			// The target object's name is appended only when the level is above 0 and a name is
			// given.
			return level > 0 && targetObjectName != null ? name + " " + targetObjectName : name;
		}
	}
}
