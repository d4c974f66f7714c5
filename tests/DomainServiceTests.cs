using System.Text;
using System.Text.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Доменные службы RIA: наряд-заказы, суточные затраты, внешние скважины, классификация затрат SAP, выгрузки в Excel.</summary>
public class DomainServiceTests
{
	const string Pivot = "Services/WSReport-Web-Services-PivotDataService.svc/json/";
	const string Daily = "Services/Draledex-ServiceModel-DomainServices-Server-DailyCostService.svc/json/";
	static readonly string Admin = Data.User((Data.Admin, null));

	static async Task<(bool ok, JsonElement json)> TryCall(string op, object args, string user = null)
	{
		var response = await Site.Client(user ?? Admin).PostAsync(op, new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json"));
		return (response.IsSuccessStatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
	}

	static async Task<JsonElement> Call(string op, object args, string user = null)
	{
		var (ok, json) = await TryCall(op, args, user);
		Assert.True(ok, json.ToString());
		return json;
	}

	static object Scalar(string sql, params object[] args) => Site.Sql("wellsite", sql, args);

	/// <summary>Книга наряд-заказа: лист скважины, позиции по этапам и итоги (формат из README)</summary>
	static byte[] Workbook()
	{
		var book = new XSSFWorkbook();
		var sheet = book.CreateSheet("Скв-1");
		object[][] rows =
		{
			new object[] { "№", "Наименование", "Ед. изм.", "Цена", "Бурение", "ВМР" },
			new object[] { 1, "Суточная ставка", "сут", 100, 500, 200 },
			new object[] { 2, "Долото", "шт", 50, 300, "x" },
			new object[] { null, "Итого бурение", null, 900 },
			new object[] { null, "Итого", null, 1000 },
		};
		for (var r = 0; r < rows.Length; r++)
		{
			var row = sheet.CreateRow(r);
			for (var c = 0; c < rows[r].Length; c++)
				if (rows[r][c] is string s) row.CreateCell(c).SetCellValue(s);
				else if (rows[r][c] is int n) row.CreateCell(c).SetCellValue(n);
		}
		using var ms = new MemoryStream();
		book.Write(ms);
		return ms.ToArray();
	}

	[Fact]
	public async Task NarZakazInsertGetBindDelete()
	{
		var w = Data.AddWell(Data.Dzo1);
		var name = Site.Unique("nz") + ".xlsx";
		var key = (await Call(Pivot + "BeginInsertNarZakaz", new { uidWell = w.WellId, docInfo = new { Name = name, Bytes = Workbook() } })).GetString();
		Assert.StartsWith("PivotDataService$", key);
		JsonElement nz;
		while ((nz = await Call(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).ValueKind == JsonValueKind.Null)
			await Task.Delay(200);
		Assert.Contains("не найдена", (await TryCall(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).json.GetProperty("error").GetString());
		nz = await Call(Pivot + "GetNarZakaz", new { uidWell = w.WellId });
		Assert.Equal(name, nz.GetProperty("Name").GetString());
		Assert.Equal(w.Cluster, nz.GetProperty("ClusterId").GetGuid());
		var well = nz.GetProperty("Wells")[0];
		Assert.Equal("Скв-1", well.GetProperty("Name").GetString());
		Assert.Equal(1000, well.GetProperty("SheetTotalCost").GetDouble());
		Assert.Contains("не число", well.GetProperty("WarnWhileParse").GetString());
		var stages = well.GetProperty("Stages").EnumerateArray().ToDictionary(s => s.GetProperty("StageName").GetString());
		Assert.Equal(800, stages["Бурение"].GetProperty("StageCost").GetDouble());
		Assert.Equal(900, stages["Бурение"].GetProperty("SheetStageCost").GetDouble());
		Assert.Equal(200, stages["ВМР"].GetProperty("StageCost").GetDouble());
		Assert.Equal(JsonValueKind.Null, stages["ВМР"].GetProperty("SheetStageCost").ValueKind);

		var nzWell = well.GetProperty("Id").GetGuid();
		await Call(Pivot + "BindNzWell2SmbWell", new { uidNzWell = nzWell, uidSmbWells = new[] { w.WellId } });
		Assert.Equal(nzWell, Scalar("SELECT \"uidNarZakazWell\" FROM \"CRS_smb_well\" WHERE \"uidSmbWell\" = @p0", w.WellId));
		await Call(Pivot + "DelNarZakaz", new { uidWell = w.WellId, identityName = Admin });
		Assert.Equal(JsonValueKind.Null, (await Call(Pivot + "GetNarZakaz", new { uidWell = w.WellId })).ValueKind);
		Assert.Equal(DBNull.Value, Scalar("SELECT \"uidNarZakazWell\" FROM \"CRS_smb_well\" WHERE \"uidSmbWell\" = @p0", w.WellId));
	}

	[Fact]
	public async Task NarZakazErrors()
	{
		Assert.Equal("Не прикреплен файл Наряд-Заказа" + Environment.NewLine + "Parameter name: docInfo",
			(await TryCall(Pivot + "BeginInsertNarZakaz", new { uidWell = Guid.NewGuid(), docInfo = new { Name = "a.xlsx" } })).json.GetProperty("error").GetString());
		var w = Data.AddWell(Data.Dzo1);
		Scalar("DELETE FROM \"CRS_smb_well\" WHERE \"uidSmbWell\" = @p0", w.WellId);
		var key = (await Call(Pivot + "BeginInsertNarZakaz", new { uidWell = w.WellId, docInfo = new { Name = "a.xlsx", Bytes = Workbook() } })).GetString();
		(bool ok, JsonElement json) r;
		while ((r = await TryCall(Pivot + "TryCompleteInsertNarZakaz", new { hTask = key })).ok)
			await Task.Delay(200);
		Assert.StartsWith("Не найдена скважина", r.json.GetProperty("error").GetString());
	}

	static string[] Rows(string sql, params object[] args)
	{
		using var cn = Site.Db("wellsite");
		using var cmd = new Npgsql.NpgsqlCommand(sql, cn);
		for (var i = 0; i < args.Length; i++)
			cmd.Parameters.AddWithValue("p" + i, args[i]);
		using var r = cmd.ExecuteReader();
		var rows = new List<string>();
		while (r.Read())
			rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
		return rows.OrderBy(x => x).ToArray();
	}

	/// <summary>Операция бурения на своём этапе бурения с именем stage</summary>
	static void Drilling(Data.Well w, DateTime time, double hours, string stage)
	{
		Data.AddDrilling(w, time, 1, hours * 3600);
		Scalar("UPDATE \"wsr_drill_stage\" d SET name = @p1 FROM \"wsr_stage\" s, \"wsr_complex\" c WHERE d.\"uidStage\" = s.dbid AND s.\"uidComplex\" = c.dbid AND c.\"uidWellPhase\" = @p0 AND d.name IS NULL", w.Gtm, stage);
	}

	/// <summary>Наряд-заказ скважины: позиции (имя, цена, этап плана, план) на этапах с именами</summary>
	static (Guid nzWell, Dictionary<string, Guid> positions) Order(Data.Well w, params (string name, double price, string stage, double plan)[] positions)
	{
		var (nz, nzWell) = (Guid.NewGuid(), Guid.NewGuid());
		Scalar("INSERT INTO \"TblNarZakaz\"(dbid, name, \"timeCreation\", \"timeEditing\") VALUES (@p0, 'nz', now(), now());" +
			"INSERT INTO \"TblNarZakazWell\"(dbid, \"uidNarZakaz\", name, \"timeCreation\", \"timeEditing\") VALUES (@p1, @p0, 'w', now(), now());" +
			"UPDATE \"CRS_smb_well\" SET \"uidNarZakazWell\" = @p1 WHERE \"uidSmbWell\" = @p2", nz, nzWell, w.WellId);
		var ids = new Dictionary<string, Guid>();
		var stages = new Dictionary<string, Guid>();
		foreach (var (name, price, stage, plan) in positions)
		{
			ids[name] = Guid.NewGuid();
			if (!stages.ContainsKey(stage))
				Scalar("INSERT INTO \"TblNarZakazStage\"(dbid, \"uidNarZakazWell\", \"stageName\", \"timeCreation\", \"timeEditing\") VALUES (@p0, @p1, @p2, now(), now())", stages[stage] = Guid.NewGuid(), nzWell, stage);
			Scalar("INSERT INTO \"TblNarZakazPosition\"(dbid, \"uidNarZakaz\", num, name, price, \"timeCreation\", \"timeEditing\") VALUES (@p0, @p1, @p2, @p3, @p4, now(), now());" +
				"INSERT INTO \"TblNarZakazPosition2Stage\"(dbid, \"uidNarZakazPosition\", \"uidNarZakazWell\", \"uidNarZakazStage\", \"positionValue\", \"timeCreation\", \"timeEditing\") VALUES (@p5, @p0, @p6, @p7, @p8, now(), now())",
				ids[name], nz, ids.Count, name, price, Guid.NewGuid(), nzWell, stages[stage], plan);
		}
		return (nzWell, ids);
	}

	static string[] Days(Data.Well w) => Rows("SELECT p.name, d.day, d.amount FROM \"TblNarZakazPositionDay\" d JOIN \"TblNarZakazPosition2Stage\" s ON s.dbid = d.\"uidNarZakazPosition2Stage\" JOIN \"TblNarZakazPosition\" p ON p.dbid = s.\"uidNarZakazPosition\" WHERE d.\"uidSmbWell\" = @p0", w.WellId);

	[Fact]
	public async Task DailyCostInfoAndCalcCostRules()
	{
		var w = Data.AddWell(Data.Dzo1);
		Drilling(w, new DateTime(2024, 3, 1, 10, 0, 0), 6, "Направление 324 мм");
		Drilling(w, new DateTime(2024, 3, 2), 12, "Кондуктор 245 мм");
		var (nzWell, pos) = Order(w,
			("Суточная ставка работы буровой бригады", 2400, "Бурение", 10),
			("Обсадные трубы диаметром 245 мм", 0, "Бурение", 5000),
			("Обсадные трубы диаметром 178 мм", 0, "Бурение", 9000),
			("Стоимость оснастки", 0, "Направление 324 мм", 700),
			("Госэкспертиза", 0, "Бурение", 300));

		var info = await Call(Daily + "GetDailyCostInfo", new { uidWell = w.WellId });
		Assert.Equal(nzWell, info.GetProperty("NzWell").GetProperty("dbid").GetGuid());
		Assert.Equal(5, info.GetProperty("NzPositions").GetArrayLength());
		Assert.Equal(w.Name, info.GetProperty("WellName").GetString());
		var stages = info.GetProperty("StageDay").EnumerateArray().Select(s => s.GetProperty("StageName").GetString() + "|" + s.GetProperty("DateBegin").GetString() + "|" + s.GetProperty("DateFinish").GetString());
		Assert.Equal(new[] { "Направление 324 мм|2024-03-01T10:00:00|2024-03-01T16:00:00", "Кондуктор 245 мм|2024-03-02T00:00:00|2024-03-02T12:00:00" }, stages);

		// Суточная ставка — по доле часов дня, трубы — в конец этапа своего диаметра, оснастка — в конец этапа плана, госэкспертиза — в конец последней операции
		Assert.True((await Call(Daily + "CalcCost", new { uidWell = w.WellId, dayFrom = "2024-03-01", dayTo = "2024-03-02", narZakazPosition = new Guid[0] })).GetBoolean());
		var all = new[] { "Госэкспертиза|2|300", "Обсадные трубы диаметром 245 мм|2|5000", "Стоимость оснастки|1|700", "Суточная ставка работы буровой бригады|1|600", "Суточная ставка работы буровой бригады|2|1200" };
		Assert.Equal(all, Days(w));

		// Очистка: только позиции из списка, все — при пустом списке; только дни периода
		await Call(Daily + "ClearCost", new { uidWell = w.WellId, dateFrom = "2024-03-02", dateTo = "2024-03-02", narZakazPosition = new[] { pos["Суточная ставка работы буровой бригады"] } });
		Assert.Equal(all.Except(new[] { all[4] }), Days(w));
		await Call(Daily + "ClearCost", new { uidWell = w.WellId, dateFrom = "2024-03-01", dateTo = "2024-03-01", narZakazPosition = new Guid[0] });
		Assert.Equal(new[] { all[0], all[1] }, Days(w));
		await Call(Daily + "CalcCost", new { uidWell = w.WellId, dayFrom = "2024-03-01", dayTo = "2024-03-02", narZakazPosition = new[] { pos["Суточная ставка работы буровой бригады"] } });
		Assert.Equal(new[] { all[0], all[1], all[3], all[4] }, Days(w));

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
		await Call(Daily + "InsertNarZakazStage", new { stage = new { dbid = stage, uidNarZakazWell = nzWell, stageName = "Новый" } });
		await Call(Daily + "InsertNarZakazPosition2Stage", new { position2stage = new { dbid = n2s, uidNarZakazPosition = pos["Долото"], uidNarZakazWell = nzWell, uidNarZakazStage = stage, positionValue = 7 } });
		Assert.Equal(Admin, Scalar("SELECT \"creatorName\" FROM \"TblNarZakazStage\" WHERE dbid = @p0", stage));
		Assert.Equal(Admin + "|7", Rows("SELECT \"creatorName\", \"positionValue\" FROM \"TblNarZakazPosition2Stage\" WHERE dbid = @p0", n2s).Single());
		var editor = Data.User((Data.Admin, null));
		foreach (var (user, amount) in new[] { (Admin, 10), (editor, 20) })
			await Call(Daily + "InsertOrUpdateNarZakazPositionDay", new { position = new { dbid = day, uidNarZakazPosition2Stage = n2s, uidSmbWell = w.WellId, year = 2024, month = 3, day = 5, amount } }, user);
		Assert.Equal($"{Admin}|{editor}|20", Rows("SELECT \"creatorName\", \"editorName\", amount FROM \"TblNarZakazPositionDay\" WHERE dbid = @p0", day).Single());
	}
}
