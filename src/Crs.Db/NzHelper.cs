/*
 * Stores an uploaded work-order workbook and binds it to a cluster. AddOrBindNarZakaz runs in one
 * transaction. It reuses a stored file with the same name and bytes, or parses a new one through
 * InsertNarZakaz. It then drops the cluster's existing bindings through RemoveNarZakazFromObject
 * and adds a single new binding. InsertNarZakaz treats each sheet as a well, the header cells from
 * column E on as stages, and the rows below as positions or sheet totals, summing stage costs and
 * collecting per-sheet parse warnings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using LinqToDB;
using NPOI.SS.UserModel;

namespace Crs.Db
{
	/// <summary>Наряд-заказы: загрузка и привязка к объекту (кусту), отвязка</summary>
	public static class NzHelper
	{
		/// <summary>
		/// Сохранить файл наряд-заказа и привязать его к кусту clusterId; isOrenburg — формат ДЗО «Оренбург».
		/// Тот же файл (имя и содержимое) не загружается второй раз, а привязывается; прежние наряд-заказы куста отвязываются.
		/// Формат книги — в README («Наряд-заказ»).
		/// </summary>
		public static void AddOrBindNarZakaz(CrsContext db, IIdentity identity, Guid clusterId, string name, byte[] bytes, bool isOrenburg)
		{
			// The lookup, the possible insert, the unbinding and the new binding are committed
			// together.
			db.BeginTransaction();
			// The cast to Guid? makes FirstOrDefault return null when no file matches, so ?? falls
			// through to InsertNarZakaz. Without the cast it would return Guid.Empty and nothing
			// would be inserted.
			var nzId = db.TblNarZakaz.Where(f => f.name == name && f.fileBytes == bytes).Select(f => (Guid?)f.dbid).FirstOrDefault()
				?? InsertNarZakaz(db, identity.Name, name, bytes, isOrenburg);
			// Every work order bound to the cluster is unbound, including this same one, so
			// binding an already bound file does not leave a duplicate link.
			RemoveNarZakazFromObject(db, clusterId, db.TblNarZakaz2Object.Where(f => f.uidObject == clusterId).Select(f => f.uidNarZakaz).ToArray());
			db.Insert(new TblNarZakaz2Object { dbid = Guid.NewGuid(), uidNarZakaz = nzId, uidObject = clusterId });
			db.CommitTransaction();
		}

		/// <summary>Отвязать наряд-заказы nzIds от объекта objectId</summary>
		public static void RemoveNarZakazFromObject(CrsContext db, Guid objectId, Guid[] nzIds)
		{
			// With an empty nzIds no link matches and nothing is deleted.
			db.TblNarZakaz2Object.Delete(f => f.uidObject == objectId && nzIds.Contains(f.uidNarZakaz));
		}

		/// <summary>Прочитать книгу: лист — скважина, столбцы E.. — этапы, строки — позиции и итоги</summary>
		static Guid InsertNarZakaz(CrsContext db, string user, string name, byte[] bytes, bool isOrenburg)
		{
			// One timestamp is shared by every row created from this file.
			var now = DateTime.Now;
			var nz = new TblNarZakaz { dbid = Guid.NewGuid(), name = name, fileBytes = bytes, creatorName = user, editorName = user, timeCreation = now, timeEditing = now };
			db.Insert(nz);
			var positions = new Dictionary<string, TblNarZakazPosition>();
			IWorkbook book;
			using (var stream = new MemoryStream(bytes))
				book = WorkbookFactory.Create(stream);
			for (var s = 0; s < book.NumberOfSheets; s++)
			{
				var sheet = book.GetSheetAt(s);
				// Orenburg-format sheets have their header on the second row (index 1), others on
				// the first. A sheet without that row produces no well.
				var header = sheet.GetRow(isOrenburg ? 1 : 0);
				if (header == null)
					continue;
				var warnings = new List<string>();
				// Returns the numeric value, or null for a missing, blank or whitespace-only cell.
				// Any other content also gives null and a warning with 1-based coordinates: a text
				// cell at RowIndex 4, ColumnIndex 5 is reported as row 5, column 6.
				Func<ICell, double?> number = c =>
				{
					// Формула — по типу её вычисленного значения
					var type = c?.CellType == CellType.Formula ? c.CachedFormulaResultType : c?.CellType;
					if (c == null || type == CellType.Blank || (type == CellType.String && string.IsNullOrWhiteSpace(c.StringCellValue)))
						return null;
					if (type == CellType.Numeric)
						return c.NumericCellValue;
					warnings.Add($"Строка {c.RowIndex + 1}, столбец {c.ColumnIndex + 1}: не число «{c}»");
					return null;
				};
				var well = new TblNarZakazWell { dbid = Guid.NewGuid(), uidNarZakaz = nz.dbid, name = sheet.SheetName, creatorName = user, editorName = user, timeCreation = now, timeEditing = now };
				// LastCellNum is one past the last cell index, so LastCellNum 7 gives columns 4, 5
				// and 6. Max(0, …) keeps the range empty for short or empty headers. The
				// dictionary key is the column index read in each row.
				var stages = Enumerable.Range(4, Math.Max(0, header.LastCellNum - 4))
					.Where(i => !string.IsNullOrWhiteSpace(header.GetCell(i)?.ToString()))
					.ToDictionary(i => i, i => new TblNarZakazStage { dbid = Guid.NewGuid(), uidNarZakazWell = well.dbid, stageName = header.GetCell(i).ToString().Trim(), creatorName = user, editorName = user, timeCreation = now, timeEditing = now });
				var values = new List<TblNarZakazPosition2Stage>();
				// Data rows run from just below the header through LastRowNum inclusive. GetRow
				// can return null for a missing row, hence the null-conditional reads.
				for (var r = header.RowNum + 1; r <= sheet.LastRowNum; r++)
				{
					var row = sheet.GetRow(r);
					var title = row?.GetCell(1)?.ToString().Trim();
					if (string.IsNullOrEmpty(title))
						continue;
					// A row with an empty column A is a totals row. Its title is matched
					// case-insensitively, and unknown titles are ignored.
					if (string.IsNullOrWhiteSpace(row.GetCell(0)?.ToString()))
					{
						// Итоги листа: значение в столбце «Цена»
						var total = number(row.GetCell(3));
						switch (title.ToLower())
						{
							case "итого бурение": well.sheetDrillingCost = total; break;
							case "итого вмр": well.sheetVmrCost = total; break;
							case "итого освоение": well.sheetExplorationCost = total; break;
							case "итого материалы": well.sheetMaterialCost = total; break;
							case "итого": well.sheetTotalCost = total; break;
						}
						continue;
					}
					TblNarZakazPosition pos;
					// Positions are keyed by title across all sheets, so the first occurrence
					// fixes num, unit and price. Later sheets only add stage values to it.
					if (!positions.TryGetValue(title, out pos))
					{
						var num = number(row.GetCell(0));
						// Column A normally holds the number. If it is not numeric, num becomes
						// the count so far plus one, so with two positions already known it
						// becomes 3. A fractional number is truncated by the int cast.
						pos = new TblNarZakazPosition { dbid = Guid.NewGuid(), uidNarZakaz = nz.dbid, num = (int)(num ?? positions.Count + 1), name = title, unitName = row.GetCell(2)?.ToString().Trim(), price = number(row.GetCell(3)), creatorName = user, editorName = user, timeCreation = now, timeEditing = now };
						positions.Add(title, pos);
					}
					foreach (var stage in stages)
					{
						var value = number(row.GetCell(stage.Key));
						if (value == null)
							continue;
						// Only numeric cells add to the stage total and get a link row. Blank
						// cells leave the stage untouched.
						stage.Value.stageCost += value.Value;
						values.Add(new TblNarZakazPosition2Stage { dbid = Guid.NewGuid(), uidNarZakazPosition = pos.dbid, uidNarZakazWell = well.dbid, uidNarZakazStage = stage.Value.dbid, positionValue = value.Value, creatorName = user, editorName = user, timeCreation = now, timeEditing = now });
					}
				}
				// Warnings from this sheet are joined by newlines. The field is null when the
				// sheet parsed cleanly.
				well.warnWhileParse = warnings.Count == 0 ? null : string.Join("\n", warnings);
				db.Insert(well);
				foreach (var stage in stages.Values)
					db.Insert(stage);
				foreach (var value in values)
					db.Insert(value);
			}
			// Positions are inserted once, after all sheets, because the dictionary spans every
			// sheet of the file.
			foreach (var pos in positions.Values)
				db.Insert(pos);
			return nz.dbid;
		}
	}
}
