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
}
