using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace crs.Helpers
{
	/// <summary>Интеграции: договоры Lotus, SAP (БЕ, транзакции, классификация затрат), НСИ, структура УСОИ</summary>
	public static partial class CrsIntegrationHelper
	{

		/// <summary>Прочитать структуру компании из XLS-файла кодов УСОИ</summary>
		public static UsoiCompanyStructureItem[] GetUsoiCompanyStructure(string filePath)
		{
			// Первая строка листа — заголовки столбцов Dbid, Name, UidParent, UidType
			using (var stream = File.OpenRead(filePath))
			{
				var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
				var header = sheet.GetRow(sheet.FirstRowNum);
				var columns = header.Cells.ToDictionary(c => c.StringCellValue.Trim(), c => c.ColumnIndex, StringComparer.OrdinalIgnoreCase);
				Func<IRow, string, string> cell = (row, name) => row.GetCell(columns[name])?.ToString().Trim();
				return Enumerable.Range(sheet.FirstRowNum + 1, sheet.LastRowNum - sheet.FirstRowNum)
					.Select(sheet.GetRow)
					.Where(row => !string.IsNullOrEmpty(row?.GetCell(columns["Dbid"])?.ToString()))
					.Select(row => new UsoiCompanyStructureItem
					{
						Dbid = cell(row, "Dbid"),
						Name = cell(row, "Name"),
						UidParent = cell(row, "UidParent"),
						UidType = Guid.Parse(cell(row, "UidType")),
					})
					.ToArray();
			}
		}
	}
}
