/*
 * Integration tests for the JSON endpoints of PivotDataService and DailyCostService, each called
 * by POSTing a JSON object of named arguments to the service path plus the operation name. TryCall
 * returns the success flag with the parsed body, which holds an error property on failure, and
 * Call asserts success. Both run as Admin unless another user is given. Test data goes straight
 * into the wellsite database through Scalar and Rows, which turn backticks into double quotes.
 * Workbook, Order and Drilling build the nar-zakaz files, orders and drilling operations the cost
 * tests need. The last tests open the Excel files the service returns as base64 with NPOI.
 */
using System.Text;
using System.Text.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Доменные службы RIA: наряд-заказы, суточные затраты, внешние скважины, классификация затрат SAP, выгрузки в Excel.</summary>
public class DomainServiceTests
{
	/// <summary>
	/// Service path prefixes; each call appends the operation name, as in Pivot + GetNarZakaz.
	/// </summary>
	const string Pivot = "Services/WSReport-Web-Services-PivotDataService.svc/json/";
	const string Daily = "Services/Draledex-ServiceModel-DomainServices-Server-DailyCostService.svc/json/";
	/// <summary>
	/// One user string serves three roles: the default caller, the expected creatorName of inserted
	/// rows and the userName in log checks.
	/// </summary>
	static readonly string Admin = Data.User((Data.Admin, null));

	static async Task<(bool ok, JsonElement json)> TryCall(string op, object args, string user = null)
	{
		var response = await Site.Client(user ?? Admin).PostAsync(op, new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json"));
		// The body is parsed even on failure because the error tests read its error property. A
		// body that isn't JSON makes Parse throw.
		return (response.IsSuccessStatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
	}

	static async Task<JsonElement> Call(string op, object args, string user = null)
	{
		var (ok, json) = await TryCall(op, args, user);
		// The response body is the assertion message, so a failing call shows the server's error.
		Assert.True(ok, json.ToString());
		return json;
	}

	/// <summary>
	/// Every backtick becomes a double quote, including any inside string literals. The tests
	/// expect null when the query returns no row and DBNull.Value for a NULL column.
	/// </summary>
	static object Scalar(string sql, params object[] args) => Site.Sql("wellsite", sql.Replace('`', '"'), args);

	/// <summary>Книга наряд-заказа: лист скважины, позиции по этапам и итоги (формат из README)</summary>
	static byte[] Workbook()
	{
		// One sheet per well, named after it. In row 0, columns from index 4 on are stage names.
		var book = new XSSFWorkbook();
		var sheet = book.CreateSheet("Скв-1");
		// Expected results: Бурение sums 500 + 300 = 800 from the positions, against the sheet's
		// own 900 in the Итого бурение row. ВМР gets 200 plus a text cell that is reported as not
		// a number. The sheet total is 1000. A null leaves its cell out.
		object[][] rows =
		{
			new object[] { "№", "Наименование", "Ед. изм.", "Цена", "Бурение", "ВМР" },
			new object[] { 1, "Суточная ставка", "сут", 100, 500, 200 },
			new object[] { 2, "Долото", "шт", 50, 300, "=\"x\"" },
			new object[] { null, "Итого бурение", null, 900 },
			new object[] { null, "Итого", null, 1000 },
		};
		for (var r = 0; r < rows.Length; r++)
		{
			var row = sheet.CreateRow(r);
			// Only strings, formula strings and ints are written; a null matches no branch and
			// leaves the cell absent.
			for (var c = 0; c < rows[r].Length; c++)
				if (rows[r][c] is string f && f.StartsWith("="))
				{
					// Формула с текстовым значением
					var cell = row.CreateCell(c);
					cell.SetCellFormula(f.Substring(1));
					// Setting a string value after the formula stores a text cached result, so the
					// reader meets a formula cell whose value is text.
					cell.SetCellValue("x");
				}
				else if (rows[r][c] is string s) row.CreateCell(c).SetCellValue(s);
				else if (rows[r][c] is int n) row.CreateCell(c).SetCellValue(n);
		}
		using var ms = new MemoryStream();
		book.Write(ms);
		// The bytes are sent in the JSON request, where System.Text.Json writes a byte array as
		// base64.
		return ms.ToArray();
	}

	[Fact]
	public async Task NarZakazInsertGetBindDelete()
	{
		var w = Data.AddWell(Data.Dzo1);
		var name = Site.Unique("nz") + ".xlsx";
		// BeginInsertNarZakaz only starts the work and returns a task key prefixed
		// PivotDataService$. The result is then fetched by polling.
		var key = (await Call(Pivot + "BeginInsertNarZakaz", new { uidWell = w.WellId, docInfo = new { Name = name, Bytes = Workbook() } })).GetString();
		Assert.StartsWith("PivotDataService$", key);
		JsonElement nz;
		// TryCompleteInsertNarZakaz returns null while the task is still running, and the loop
		// polls every 200 ms until a result arrives.
		while ((nz = await Call(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).ValueKind == JsonValueKind.Null)
			await Task.Delay(200);
		// Once a result has been returned the key is no longer known, so a second completion call
		// fails with не найдена.
		Assert.Contains("не найдена", (await TryCall(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).json.GetProperty("error").GetString());
		nz = await Call(Pivot + "GetNarZakaz", new { uidWell = w.WellId });
		Assert.Equal(name, nz.GetProperty("Name").GetString());
		Assert.Equal(w.Cluster, nz.GetProperty("ClusterId").GetGuid());
		var well = nz.GetProperty("Wells")[0];
		Assert.Equal("Скв-1", well.GetProperty("Name").GetString());
		// SheetTotalCost is the 1000 from the Итого row. StageCost is summed from positions (500 +
		// 300 = 800 for Бурение), while SheetStageCost keeps the sheet's 900. ВМР has no total
		// row, so its SheetStageCost is null.
		Assert.Equal(1000, well.GetProperty("SheetTotalCost").GetDouble());
		Assert.Contains("не число", well.GetProperty("WarnWhileParse").GetString());
		var stages = well.GetProperty("Stages").EnumerateArray().ToDictionary(s => s.GetProperty("StageName").GetString());
		Assert.Equal(800, stages["Бурение"].GetProperty("StageCost").GetDouble());
		Assert.Equal(900, stages["Бурение"].GetProperty("SheetStageCost").GetDouble());
		Assert.Equal(200, stages["ВМР"].GetProperty("StageCost").GetDouble());
		Assert.Equal(JsonValueKind.Null, stages["ВМР"].GetProperty("SheetStageCost").ValueKind);

		var nzWell = well.GetProperty("Id").GetGuid();
		// Binding stores the order well id on the CRS_smb_well row. DelNarZakaz then removes the
		// order and clears that column back to NULL.
		await Call(Pivot + "BindNzWell2SmbWell", new { uidNzWell = nzWell, uidSmbWells = new[] { w.WellId } });
		Assert.Equal(nzWell, Scalar("SELECT `uidNarZakazWell` FROM `CRS_smb_well` WHERE `uidSmbWell` = @p0", w.WellId));
		await Call(Pivot + "DelNarZakaz", new { uidWell = w.WellId, identityName = Admin });
		Assert.Equal(JsonValueKind.Null, (await Call(Pivot + "GetNarZakaz", new { uidWell = w.WellId })).ValueKind);
		Assert.Equal(DBNull.Value, Scalar("SELECT `uidNarZakazWell` FROM `CRS_smb_well` WHERE `uidSmbWell` = @p0", w.WellId));
	}

	[Fact]
	public async Task NarZakazErrors()
	{
		// A docInfo without Bytes fails at once, with the message and the parameter name joined by
		// Environment.NewLine.
		Assert.Equal("Не прикреплен файл Наряд-Заказа" + Environment.NewLine + "Parameter name: docInfo",
			(await TryCall(Pivot + "BeginInsertNarZakaz", new { uidWell = Guid.NewGuid(), docInfo = new { Name = "a.xlsx" } })).json.GetProperty("error").GetString());
		var w = Data.AddWell(Data.Dzo1);
		// With the well's CRS_smb_well row removed, BeginInsertNarZakaz still returns a key. The
		// missing well is reported only when completion is polled.
		Scalar("DELETE FROM `CRS_smb_well` WHERE `uidSmbWell` = @p0", w.WellId);
		var key = (await Call(Pivot + "BeginInsertNarZakaz", new { uidWell = w.WellId, docInfo = new { Name = "a.xlsx", Bytes = Workbook() } })).GetString();
		(bool ok, JsonElement json) r;
		// Polls while calls succeed, meaning the result is still null, and stops at the first
		// failure, whose error must name the missing well.
		while ((r = await TryCall(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).ok)
			await Task.Delay(200);
		Assert.StartsWith("Не найдена скважина", r.json.GetProperty("error").GetString());
	}

	static string[] Rows(string sql, params object[] args)
	{
		using var cn = Site.Db("wellsite");
		using var cmd = new Npgsql.NpgsqlCommand(sql.Replace('`', '"'), cn);
		for (var i = 0; i < args.Length; i++)
			cmd.Parameters.AddWithValue("p" + i, args[i]);
		using var r = cmd.ExecuteReader();
		var rows = new List<string>();
		while (r.Read())
			rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
		// Rows are sorted so the tests can compare them with fixed arrays whatever order the query
		// returns.
		return rows.OrderBy(x => x).ToArray();
	}

	/// <summary>Операция бурения на своём этапе бурения с именем stage</summary>
	static void Drilling(Data.Well w, DateTime time, double hours, string stage)
	{
		// Hours are converted to seconds for the operation length.
		Data.AddDrilling(w, time, 1, hours * 3600);
		// Only drill stages of the well's phase whose name is still NULL are updated, so names set
		// by earlier calls are kept.
		Scalar("UPDATE `wsr_drill_stage` d SET name = @p1 FROM `wsr_stage` s, `wsr_complex` c WHERE d.`uidStage` = s.dbid AND s.`uidComplex` = c.dbid AND c.`uidWellPhase` = @p0 AND d.name IS NULL", w.Gtm, stage);
	}

	/// <summary>Наряд-заказ скважины: позиции (имя, цена, этап плана, план) на этапах с именами; позиция с тем же именем — план на другом этапе</summary>
	static (Guid nzWell, Dictionary<string, Guid> positions) Order(Data.Well w, params (string name, double price, string stage, double plan)[] positions)
	{
		// Creates one order and one order well, and binds the order well to the test well through
		// CRS_smb_well.
		var (nz, nzWell) = (Guid.NewGuid(), Guid.NewGuid());
		Scalar("INSERT INTO `TblNarZakaz`(dbid, name, `timeCreation`, `timeEditing`) VALUES (@p0, 'nz', now(), now());" +
			"INSERT INTO `TblNarZakazWell`(dbid, `uidNarZakaz`, name, `timeCreation`, `timeEditing`) VALUES (@p1, @p0, 'w', now(), now());" +
			"UPDATE `CRS_smb_well` SET `uidNarZakazWell` = @p1 WHERE `uidSmbWell` = @p2", nz, nzWell, w.WellId);
		var ids = new Dictionary<string, Guid>();
		var stages = new Dictionary<string, Guid>();
		foreach (var (name, price, stage, plan) in positions)
		{
			// A name seen before reuses its id, so only a new plan link on the given stage is
			// added, not a second position row.
			var isNew = !ids.ContainsKey(name);
			if (isNew)
				ids[name] = Guid.NewGuid();
			if (!stages.ContainsKey(stage))
				Scalar("INSERT INTO `TblNarZakazStage`(dbid, `uidNarZakazWell`, `stageName`, `timeCreation`, `timeEditing`) VALUES (@p0, @p1, @p2, now(), now())", stages[stage] = Guid.NewGuid(), nzWell, stage);
			// num is ids.Count, which after the add equals the position's 1-based order of first
			// appearance. For a repeated name only the link insert runs. In
			// DailyCostInfoAndCalcCostRules six tuples give five positions, because Стоимость
			// оснастки is on two stages.
			Scalar((isNew ? "INSERT INTO `TblNarZakazPosition`(dbid, `uidNarZakaz`, num, name, price, `timeCreation`, `timeEditing`) VALUES (@p0, @p1, @p2, @p3, @p4, now(), now());" : "") +
				"INSERT INTO `TblNarZakazPosition2Stage`(dbid, `uidNarZakazPosition`, `uidNarZakazWell`, `uidNarZakazStage`, `positionValue`, `timeCreation`, `timeEditing`) VALUES (@p5, @p0, @p6, @p7, @p8, now(), now())",
				ids[name], nz, ids.Count, name, price, Guid.NewGuid(), nzWell, stages[stage], plan);
		}
		return (nzWell, ids);
	}

	/// <summary>
	/// Gives one name|day|amount line per day row of the well, where day is the day of the month.
	/// </summary>
	static string[] Days(Data.Well w) => Rows("SELECT p.name, d.day, d.amount FROM `TblNarZakazPositionDay` d JOIN `TblNarZakazPosition2Stage` s ON s.dbid = d.`uidNarZakazPosition2Stage` JOIN `TblNarZakazPosition` p ON p.dbid = s.`uidNarZakazPosition` WHERE d.`uidSmbWell` = @p0", w.WellId);

	[Fact]
	public async Task DailyCostInfoAndCalcCostRules()
	{
		var w = Data.AddWell(Data.Dzo1);
		// The first operation runs 10:00 to 16:00 on 1 March, the second midnight to 12:00 on 2
		// March, and StageDay must report these spans.
		Drilling(w, new DateTime(2024, 3, 1, 10, 0, 0), 6, "Направление 324 мм");
		Drilling(w, new DateTime(2024, 3, 2), 12, "Кондуктор 245 мм");
		var (nzWell, pos) = Order(w,
			("Суточная ставка работы буровой бригады", 2400, "Бурение", 10),
			("Обсадные трубы диаметром 245 мм", 0, "Бурение", 5000),
			("Обсадные трубы диаметром 178 мм", 0, "Бурение", 9000),
			("Стоимость оснастки", 0, "Направление 324 мм", 700),
			("Стоимость оснастки", 0, "Кондуктор 245 мм", 70),
			("Госэкспертиза", 0, "Бурение", 300));

		var info = await Call(Daily + "GetDailyCostInfo", new { uidWell = w.WellId });
		Assert.Equal(nzWell, info.GetProperty("NzWell").GetProperty("dbid").GetGuid());
		// Five positions, since the two оснастка tuples share one.
		Assert.Equal(5, info.GetProperty("NzPositions").GetArrayLength());
		Assert.Equal(w.Name, info.GetProperty("WellName").GetString());
		var stages = info.GetProperty("StageDay").EnumerateArray().Select(s => s.GetProperty("StageName").GetString() + "|" + s.GetProperty("DateBegin").GetString() + "|" + s.GetProperty("DateFinish").GetString());
		Assert.Equal(new[] { "Направление 324 мм|2024-03-01T10:00:00|2024-03-01T16:00:00", "Кондуктор 245 мм|2024-03-02T00:00:00|2024-03-02T12:00:00" }, stages);

		// Суточная ставка — по доле часов дня, трубы — в конец этапа своего диаметра, оснастка — план каждого этапа в его конец, госэкспертиза — в конец последней операции; повторный расчёт даёт те же строки
		var all = new[] { "Госэкспертиза|2|300", "Обсадные трубы диаметром 245 мм|2|5000", "Стоимость оснастки|1|700", "Стоимость оснастки|2|70", "Суточная ставка работы буровой бригады|1|600", "Суточная ставка работы буровой бригады|2|1200" };
		// The rate is 2400 per day. 6 hours on 1 March give 2400 × 6 / 24 = 600, and 12 hours on 2
		// March give 1200. The 245 mm pipes land on 2 March with Кондуктор 245 мм, while the 178
		// mm pipes have no matching stage and give no row. The second pass must yield the same
		// rows, not more.
		for (var i = 0; i < 2; i++)
		{
			Assert.True((await Call(Daily + "CalcCost", new { uidWell = w.WellId, dayFrom = "2024-03-01", dayTo = "2024-03-02", narZakazPosition = new Guid[0] })).GetBoolean());
			Assert.Equal(all, Days(w));
		}

		// Очистка: только позиции из списка, все — при пустом списке; только дни периода
		await Call(Daily + "ClearCost", new { uidWell = w.WellId, dateFrom = "2024-03-02", dateTo = "2024-03-02", narZakazPosition = new[] { pos["Суточная ставка работы буровой бригады"] } });
		Assert.Equal(all.Except(new[] { all[5] }), Days(w));
		// An empty position list clears every position, here on 1 March only, so the 600 rate row
		// and the 700 оснастка row go.
		await Call(Daily + "ClearCost", new { uidWell = w.WellId, dateFrom = "2024-03-01", dateTo = "2024-03-01", narZakazPosition = new Guid[0] });
		Assert.Equal(new[] { all[0], all[1], all[3] }, Days(w));
		// Recalculating with only the rate position restores both its rows, while the cleared
		// оснастка row on 1 March stays absent.
		await Call(Daily + "CalcCost", new { uidWell = w.WellId, dayFrom = "2024-03-01", dayTo = "2024-03-02", narZakazPosition = new[] { pos["Суточная ставка работы буровой бригады"] } });
		Assert.Equal(new[] { all[0], all[1], all[3], all[4], all[5] }, Days(w));

		// A well without an order gives null info, and CalcCost returns false.
		var none = Data.AddWell(Data.Dzo1);
		Assert.Equal(JsonValueKind.Null, (await Call(Daily + "GetDailyCostInfo", new { uidWell = none.WellId })).ValueKind);
		Assert.False((await Call(Daily + "CalcCost", new { uidWell = none.WellId, dayFrom = "2024-03-01", dayTo = "2024-03-02", narZakazPosition = new Guid[0] })).GetBoolean());
	}

	[Fact]
	public async Task InsertStagePositionAndDay()
	{
		var w = Data.AddWell(Data.Dzo1);
		var (nzWell, pos) = Order(w, ("Долото", 1, "Бурение", 1));
		var (stage, n2s, day) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
		// Inserted rows take the caller as creatorName, and Admin is the default caller.
		await Call(Daily + "InsertNarZakazStage", new { stage = new { dbid = stage, uidNarZakazWell = nzWell, stageName = "Новый" } });
		await Call(Daily + "InsertNarZakazPosition2Stage", new { position2stage = new { dbid = n2s, uidNarZakazPosition = pos["Долото"], uidNarZakazWell = nzWell, uidNarZakazStage = stage, positionValue = 7 } });
		Assert.Equal(Admin, Scalar("SELECT `creatorName` FROM `TblNarZakazStage` WHERE dbid = @p0", stage));
		Assert.Equal(Admin + "|7", Rows("SELECT `creatorName`, `positionValue` FROM `TblNarZakazPosition2Stage` WHERE dbid = @p0", n2s).Single());
		var editor = Data.User((Data.Admin, null));
		// Two calls use the same dbid. The first inserts amount 10 and the second updates it to
		// 20. creatorName is kept from the first caller, and editorName comes from the second.
		foreach (var (user, amount) in new[] { (Admin, 10), (editor, 20) })
			await Call(Daily + "InsertOrUpdateNarZakazPositionDay", new { position = new { dbid = day, uidNarZakazPosition2Stage = n2s, uidSmbWell = w.WellId, year = 2024, month = 3, day = 5, amount } }, user);
		Assert.Equal($"{Admin}|{editor}|20", Rows("SELECT `creatorName`, `editorName`, amount FROM `TblNarZakazPositionDay` WHERE dbid = @p0", day).Single());
	}

	[Fact]
	public async Task OutsideWellsAndSapContractor()
	{
		var ois = Site.Unique("ois");
		Scalar("INSERT INTO `CRS_ois_well`(`wellId`, `localityName`, `clusterName`, `wellName`) VALUES (@p0, 'М', 'К', 'С')", ois);
		// The display name is built from locality, cluster and well name with the prefixes м., к.
		// and скв.
		Assert.Contains((await Call(Pivot + "GetOisWells", new { })).EnumerateArray(), f => f.GetProperty("Id").GetString() == ois && f.GetProperty("Name").GetString() == "м. М, к. К, скв. С");

		var (company, be) = (Guid.NewGuid(), Site.Unique("BE"));
		// The company gets the same Site.Unique value as both name and sapBeCode, and the spp's
		// DzoCode matches it.
		Scalar("INSERT INTO `REF_company`(dbid, name, `sapBeCode`) VALUES (@p0, @p1, @p1)", company, be);
		var spp = Site.Unique("SPP");
		Scalar("INSERT INTO `CRS_sap_spp`(`uidSpp`, `SppName`, `DzoCode`) VALUES (@p0, @p0, @p1)", spp, be);
		// The user is tied to that company. Its list holds only this spp, with SmbDzoId set to the
		// company.
		var sap = (await Call(Pivot + "GetSapWells", new { }, Data.User(("Профиль " + be, company)))).EnumerateArray().Single();
		Assert.Equal(spp, sap.GetProperty("Id").GetString());
		Assert.Equal(company, sap.GetProperty("SmbDzoId").GetGuid());

		var vendor = Site.Unique("V");
		Scalar("INSERT INTO `CRS_SapVendor`(code, `VendorName`) VALUES (@p0, @p0)", vendor);
		// One code has no CRS_SapVendor row and the other does. The call still succeeds, and the
		// existing vendor gets the company.
		await Call(Pivot + "UpdateSmb2SapContractor", new { sapVendors = new[] { new { Code = Site.Unique("V"), UidSmbCompany = (Guid?)company }, new { Code = vendor, UidSmbCompany = (Guid?)company } } });
		Assert.Equal(company, Scalar("SELECT `uidSmbCompany` FROM `CRS_SapVendor` WHERE code = @p0", vendor));
		// The log line must contain the vendor code and the company value. Since name and
		// sapBeCode are equal, the pattern matches whichever of the two the message uses.
		Assert.NotNull(Site.Sql("udpsys", "SELECT 1 FROM \"udp_Log\" WHERE \"userName\" = @p0 AND \"msgText\" LIKE @p1", Admin, $"%САП ({vendor}) и СМБ ({be})%"));
		// Сбой (нет списка) — ошибка, не успех
		Assert.False((await TryCall(Pivot + "UpdateSmb2SapContractor", new { })).ok);
	}

	[Fact]
	public async Task SapCalculationSets()
	{
		// The info lists sets with fixed ids, among them one named Бурение.
		var info = await Call(Pivot + "GetSapCalculationSetInfo", new { });
		var drilling = Guid.Parse("5A24B873-6D8D-465D-887A-BD96BE2EE379");
		Assert.Contains(info.GetProperty("Sets").EnumerateArray(), f => f.GetProperty("dbid").GetGuid() == drilling && f.GetProperty("name").GetString() == "Бурение");
		// Joins the names of every set with the given id, so a repeated id would show as two
		// names.
		string Names(string id) => string.Join("|", info.GetProperty("Sets").EnumerateArray().Where(f => f.GetProperty("dbid").GetGuid() == Guid.Parse(id)).Select(f => f.GetProperty("name").GetString()));
		Assert.Equal("МТО: Обсадная труба и оснастка", Names("8AA239C8-7BD9-45A9-86C7-5663FD2ADD57"));
		Assert.Equal("Проектная документация", Names("5F44C753-363A-47F1-9C4B-142242BD9385"));
		var (set, item, costItem) = (Guid.NewGuid(), Guid.NewGuid(), Site.Unique("ci"));
		var transaction = Guid.NewGuid();
		// A transaction with the new item's cost item; its uidCalculationSet stays NULL until the
		// service assigns one.
		Scalar("INSERT INTO `CRS_sap_transaction`(dbid, `WorkBreakdownStructure`, `PostingDate`, `CostItem`) VALUES (@p0, 'spp', '2024-03-01', @p1)", transaction, costItem);
		object Save(object[] sets, object[] items, Guid[] deletedSets, Guid[] deletedItems) => new { setInfo = new { Sets = sets, SetItems = items, DeletedSets = deletedSets, DeletedSetsItems = deletedItems } };

		// Установки по умолчанию не сохраняются, новая — да; статья привязывается, проводка получает её установку
		await Call(Pivot + "UpdateSapCalculationSetInfo", Save(
			new object[] { new { dbid = drilling, name = "Бурение" }, new { dbid = set, uidParent = drilling, name = costItem } },
			new object[] { new { dbid = item, uidSet = set, CostItem = costItem } }, new Guid[0], new Guid[0]));
		// The Бурение set sent back is not stored as a row, while the new set is saved under its
		// name.
		Assert.Null(Scalar("SELECT 1 FROM `TblSapCalculationSet` WHERE dbid = @p0", drilling));
		Assert.Equal(costItem, Scalar("SELECT name FROM `TblSapCalculationSet` WHERE dbid = @p0", set));
		info = await Call(Pivot + "GetSapCalculationSetInfo", new { });
		Assert.Contains(info.GetProperty("SetItems").EnumerateArray(), f => f.GetProperty("dbid").GetGuid() == item && f.GetProperty("uidSet").GetGuid() == set);
		// The set reaches the transaction asynchronously, so the loop waits up to 50 × 100 ms = 5
		// s.
		for (var i = 0; i < 50 && Scalar("SELECT `uidCalculationSet` FROM `CRS_sap_transaction` WHERE dbid = @p0", transaction) is DBNull; i++)
			await Task.Delay(100);
		Assert.Equal(set, Scalar("SELECT `uidCalculationSet` FROM `CRS_sap_transaction` WHERE dbid = @p0", transaction));

		// Та же статья в другой установке — перенос, не новая строка; затем удаление
		await Call(Pivot + "UpdateSapCalculationSetInfo", Save(new object[0], new object[] { new { dbid = Guid.NewGuid(), uidSet = drilling, CostItem = costItem } }, new Guid[0], new Guid[0]));
		// Sending the same CostItem under a new dbid with the drilling set moves the existing item
		// row, which keeps its first dbid.
		Assert.Equal(drilling, Scalar("SELECT `uidSet` FROM `TblSapCalculationSetItems` WHERE dbid = @p0", item));
		// Deletion goes through the DeletedSets and DeletedSetsItems lists. A null Sets list
		// afterwards makes the call fail.
		await Call(Pivot + "UpdateSapCalculationSetInfo", Save(new object[0], new object[0], new[] { set }, new[] { item }));
		Assert.False((await TryCall(Pivot + "UpdateSapCalculationSetInfo", Save(null, new object[0], new Guid[0], new Guid[0]))).ok);
		// Scalar gives null only if neither the item nor the set has a row left.
		Assert.Null(Scalar("SELECT 1 FROM `TblSapCalculationSetItems` WHERE `CostItem` = @p0 UNION ALL SELECT 1 FROM `TblSapCalculationSet` WHERE dbid = @p1", costItem, set));
	}

	static ISheet Sheet(JsonElement result, bool xls = false)
	{
		// The operation returns the file as a base64 JSON string. .xls is read with HSSFWorkbook
		// and .xlsx with XSSFWorkbook.
		var bytes = new MemoryStream(result.GetBytesFromBase64());
		return (xls ? new HSSFWorkbook(bytes) : (IWorkbook)new XSSFWorkbook(bytes)).GetSheetAt(0);
	}

	[Fact]
	public async Task Workbooks()
	{
		// Data is one flat array filled row by row, three values per row: а, 2024-03-01, 1.5 and
		// then б, empty, 2. Row 0 of the sheet is the header.
		var table = new { ColumnNames = new[] { "Имя", "Дата", "Сумма" }, ColumnTypes = new[] { 18, 16, 14 }, Data = new[] { "а", "2024-03-01", "1.5", "б", "", "2" } };
		var xls = Sheet(await Call(Pivot + "CreateXlsTable", new { dataTable = table, worksheetName = "Л" }), true);
		// The three columns come back as text, a date and a number.
		Assert.Equal(("Л", "а", new DateTime(2024, 3, 1), 1.5), (xls.SheetName, xls.GetRow(1).GetCell(0).StringCellValue, xls.GetRow(1).GetCell(1).DateCellValue, xls.GetRow(1).GetCell(2).NumericCellValue));
		// With isXlsx false, CreateXlsxTable writes .xls, so Sheet is told to use HSSF. Both
		// formats must put 2 in the second data row.
		foreach (var isXlsx in new[] { false, true })
			Assert.Equal(2, Sheet(await Call(Pivot + "CreateXlsxTable", new { dataTable = table, worksheetName = "Л", isXlsx }), !isXlsx).GetRow(2).GetCell(2).NumericCellValue);
		var chart = new { ColumnNames = new[] { "Месяц", "План", "Факт" }, ColumnTypes = new[] { 18, 14, 14 }, Data = new[] { "Янв", "1", "2", "Фев", "3", "4" } };
		// Chart types 0 to 8 are tried. The test expects one chart for types 1 to 5 and none for
		// the others, and the same cell value in every case.
		foreach (var chartType in Enumerable.Range(0, 9))
		{
			var sheet = (XSSFSheet)Sheet(await Call(Pivot + "CreateXlsxTable2", new { dataTable = chart, worksheetName = "Л", chartType }));
			Assert.Equal(4, sheet.GetRow(1).GetCell(2).NumericCellValue);
			Assert.Equal(chartType is >= 1 and <= 5 ? 1 : 0, sheet.GetRelations().OfType<XSSFDrawing>().Sum(d => d.GetCharts().Count));
		}
		// One titled table: the test expects the title in A1, 7 at row 2, column 3, and one chart
		// for type 4.
		var t3 = (XSSFSheet)Sheet(await Call(Pivot + "CreateXlsxTable3", new { dataTables = new[] { new { ChartTitle = "Т1", chart.ColumnNames, chart.ColumnTypes, chart.Data } }, worksheetName = "Л", chartType = 4 }));
		Assert.Equal(("Т1", 7.0, 1), (t3.GetRow(0).GetCell(0).StringCellValue, t3.GetRow(2).GetCell(3).NumericCellValue, t3.GetRelations().OfType<XSSFDrawing>().Sum(d => d.GetCharts().Count)));
		// Даты во множестве строк: один стиль на все (в .xls не больше 4000 стилей)
		var t4 = Sheet(await Call(Pivot + "CreateXlsxTable4", new { dataTable = new { ColumnNames = new[] { "A", "B", "C", "D" }, Data = Enumerable.Repeat(new[] { "true", "12", "1,5", "01.03.2024" }, 4100).SelectMany(f => f).ToArray() }, worksheetName = "Л" }), true);
		// 4100 rows of text are parsed into a boolean, 12, 1.5 from the comma form and a date from
		// 01.03.2024. Row 4100 is the last data row, with row 0 as the header, and the file is
		// opened as .xls.
		Assert.Equal((true, 12.0, 1.5, new DateTime(2024, 3, 1)), (t4.GetRow(1).GetCell(0).BooleanCellValue, t4.GetRow(1).GetCell(1).NumericCellValue, t4.GetRow(1).GetCell(2).NumericCellValue, t4.GetRow(4100).GetCell(3).DateCellValue));
		var image = Convert.FromBase64String("/9j/4AAQSkZJRgABAQEAAQABAAD/2wBDAAMCAgICAgMCAgIDAwMDBAYEBAQEBAgGBgUGCQgKCgkICQkKDA8MCgsOCwkJDRENDg8QEBEQCgwSExIQEw8QEBD/2wBDAQMDAwQDBAgEBAgQCwkLEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBD/wAARCAAQABADASIAAhEBAxEB/8QAFgABAQEAAAAAAAAAAAAAAAAABwQF/8QAJBAAAQQBBAICAwAAAAAAAAAAAQIDBAYFBwgSExEiABQJMTL/xAAVAQEBAAAAAAAAAAAAAAAAAAAABv/EACMRAAECBQMFAAAAAAAAAAAAAAECEQMEBQYhABIxFRZhgeH/2gAMAwEAAhEDEQA/ABSm0mobc8HmExLUlRzzEWPkJWW+ulrsaUVAseUgslSlH9LKuPryIKuWPZdskzXmm3fX5m2nF4GlVxx/HOpx4ks51+MiU/Iaad7UcUo4tILoS4kqcWkezS0hO/HvuRp0rO6hWnWO1UisZVuFi4GFeyEpmGepa5S5SWVPuciFKRFLgSrwetnyPIB+Vb4N9mKhQMzo5po9XLdDs9d6ZVix2VEhiL9kuNPxw2gEKcDQ/rs8AuA8VAe0vdl7VOYn+27flGAUgmITjbhSmCg3BYlyeWDkMolvw4KOp1KM6iCNvngZHwetf//Z");
		// The image bytes must come back unchanged as the only picture, for both formats.
		foreach (var isXls in new[] { false, true })
		{
			var sheet = Sheet(await Call(Pivot + "CreateXlsReportWithImage", new { imageData = image, sheetName = "Л", isXls }), isXls);
			Assert.Equal(image, sheet.Workbook.GetAllPictures().Cast<IPictureData>().Single().Data);
		}
	}
}
