/*
 * Exercises the report endpoints of the running site over HTTP: listing the report kinds a user
 * may order, previewing a report name, ordering a report, polling its state and downloading the
 * built workbook. Small helpers build the caller identity and a fixed-period order body. Build
 * chains the order, the polling loop and the content download, so tests can inspect the sheets
 * directly. Some tests also read or write rows of CRS_report in the wellsite database to check
 * access stamping and the not-yet-built state.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using NPOI.HSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Заказанные отчёты: виды, имя, заказ, состояние и содержимое.</summary>
public class ReportTests
{
	/// <summary>
	/// Builds a user with two profiles: one tied to company Dzo1 and one carrying the given role
	/// with no company. The returned name is what Site.Client sends for Basic authentication.
	/// </summary>
	static string Reader(string role) => Data.User(("ДЗО " + Data.Dzo1, Data.Dzo1), (role, null));

	/// <summary>
	/// Every order covers 2024-01-01 to 2024-03-31 and lists the wells in the order given. The name
	/// test expects this period as "с 01.01.2024 по 31.03.2024", and the state test reads the same
	/// order back.
	/// </summary>
	static object Order(string kind, params Data.Well[] wells) => new { ReportType = kind, Objects = wells.Select(f => f.WellId).ToArray(), Start = "2024-01-01", End = "2024-03-31" };

	/// <summary>
	/// Returns the status and raw body without asserting success, so callers can check refusal
	/// codes such as BadRequest or Unauthorized.
	/// </summary>
	static async Task<(HttpStatusCode status, string text)> Post(string user, string url, object body)
	{
		var response = await Site.Client(user).PostAsJsonAsync(url, body);
		return (response.StatusCode, await response.Content.ReadAsStringAsync());
	}

	/// <summary>
	/// Keeps only ReportType of each listed kind, in the order the server returns them. The tests
	/// compare that order exactly.
	/// </summary>
	static async Task<string[]> Kinds(string user) => JsonDocument.Parse(await Site.Client(user).GetStringAsync("api/report"))
		.RootElement.EnumerateArray().Select(f => f.GetProperty("ReportType").GetString()).ToArray();

	/// <summary>Заказать отчёт и дождаться его построения; вернуть адрес и книгу.</summary>
	static async Task<(string location, HSSFWorkbook book)> Build(string user, object order)
	{
		var response = await Site.Client(user).PostAsJsonAsync("api/report", order);
		Assert.Equal(HttpStatusCode.Created, response.StatusCode);
		// The Location header is relative here (the test below expects api/report/{guid}). It is
		// reused for both the state and the content requests.
		var location = response.Headers.Location.ToString();
		// Polls at most 60 times at 500 ms, about 30 seconds, and stops as soon as IsReady is
		// true. If the report never becomes ready, the loop simply ends and the OK assertion on
		// the content request fails instead.
		for (var i = 0; i < 60 && !JsonDocument.Parse(await Site.Client(user).GetStringAsync(location)).RootElement.GetProperty("IsReady").GetBoolean(); i++)
			await Task.Delay(500);
		var content = await Site.Client(user).GetAsync(location + "/content");
		Assert.Equal(HttpStatusCode.OK, content.StatusCode);
		// HSSFWorkbook reads the binary .xls format, so the content must be in that format for
		// parsing to succeed.
		return (location, new HSSFWorkbook(await content.Content.ReadAsStreamAsync()));
	}

	/// <summary>
	/// Collects the column A text of rows 1 to LastRowNum, skipping missing rows or cells. Row 0 is
	/// never read.
	/// </summary>
	static string[] Captions(HSSFWorkbook book, int sheet) => Enumerable.Range(1, book.GetSheetAt(sheet).LastRowNum)
		.Select(r => book.GetSheetAt(sheet).GetRow(r)?.GetCell(0)?.StringCellValue).Where(f => f != null).ToArray();

	[Fact]
	public async Task AllowedKindsDependOnFinRole()
	{
		// A physical-data reader gets only the plain card, while a financial reader also gets the
		// financial kind.
		Assert.Equal(new[] { "WellCard" }, await Kinds(Reader(Data.PhysicReader)));
		Assert.Equal(new[] { "WellCard", "WellCardFin" }, await Kinds(Reader(Data.FinReader)));
	}

	[Fact]
	public async Task NameHasKindWellsAndPeriod()
	{
		var (w1, w2, other) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var user = Reader(Data.PhysicReader);
		var (status, text) = await Post(user, "api/reportname", Order("WellCard", w1, other, w2));
		Assert.Equal(HttpStatusCode.OK, status);
		// The Dzo2 well is left out because the reader holds only Dzo1. The visible wells keep
		// their order (w1, then w2) and are joined by "; ".
		Assert.Equal($"Карточки скважин: М-{w1.Name}, куст К-{w1.Name}, скв. {w1.Name}; М-{w2.Name}, куст К-{w2.Name}, скв. {w2.Name} с 01.01.2024 по 31.03.2024", JsonSerializer.Deserialize<string>(text));
		// A missing Objects list and an empty one are both refused.
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(user, "api/reportname", new { ReportType = "WellCard" })).status);
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(user, "api/reportname", Order("WellCard"))).status);
	}

	[Fact]
	public async Task OrderedReportIsBuiltWithSheetPerVisibleWell()
	{
		var (w1, w2, other) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var user = Reader(Data.PhysicReader);
		var (location, book) = await Build(user, Order("WellCard", w2, w1, other));
		Assert.Matches("^api/report/[0-9a-f-]{36}$", location);
		// One sheet per visible well, sorted ordinally by well name rather than by order position.
		// Cell B5 (row 4, column 1) holds the name. The other company's well gets no sheet.
		Assert.Equal(new[] { w1.Name, w2.Name }.OrderBy(f => f, StringComparer.Ordinal),
			Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetAt(i).GetRow(4).GetCell(1).StringCellValue));
		var id = Guid.Parse(location.Split('/').Last());
		// Fetching the content stamps the caller as the last accessor. The query matches only once
		// timeLastAccess is set.
		Assert.Equal(user, Site.Sql("wellsite", "SELECT \"lastAccessName\" FROM \"CRS_report\" WHERE dbid = @p0 AND \"timeLastAccess\" IS NOT NULL", id));

		var state = JsonDocument.Parse(await Site.Client(user).GetStringAsync(location)).RootElement;
		Assert.Equal(user, state.GetProperty("UserName").GetString());
		// The stored order keeps every requested id, including the invisible well, in request
		// order.
		Assert.Equal(new[] { w2.WellId, w1.WellId, other.WellId }, state.GetProperty("Objects").EnumerateArray().Select(f => f.GetGuid()));
		Assert.StartsWith("Карточки скважин: ", state.GetProperty("Name").GetString());
	}

	[Fact]
	public async Task OrderIsRefusedForFinKindOrNoObjects()
	{
		var w = Data.AddWell(Data.Dzo1);
		var user = Reader(Data.PhysicReader);
		// The financial kind is refused for a physical-data reader even with a valid well.
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(user, "api/report", Order("WellCardFin", w))).status);
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(user, "api/report", Order("WellCard"))).status);
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(user, "api/report", new { ReportType = "WellCard" })).status);
	}

	[Fact]
	public async Task FinFiguresOnlyInFinKind()
	{
		var w = Data.AddWell(Data.Dzo1);
		var user = Reader(Data.FinReader);
		var fin = "(SAP) Стоимость, руб";
		Assert.Contains(fin, Captions((await Build(user, Order("WellCardFin", w))).book, 0));
		// The same financial reader ordering the plain kind gets the physical figures without the
		// SAP cost row.
		var phys = Captions((await Build(user, Order("WellCard", w))).book, 0);
		Assert.Contains("Проходка, м", phys);
		Assert.DoesNotContain(fin, phys);
	}

	[Fact]
	public async Task StateAndContentOfUnbuiltOrUnknownReport()
	{
		var user = Reader(Data.PhysicReader);
		var id = Guid.NewGuid();
		// A row with no built content stands for a report still being built. Its requestData
		// carries only the kind.
		Site.Sql("wellsite", "INSERT INTO \"CRS_report\"(dbid, name, \"requestData\", \"creatorName\", \"timeCreation\") VALUES (@p0, 'Строится', '{\"ReportType\":\"WellCard\"}', 'кто', now())", id);
		var state = JsonDocument.Parse(await Site.Client(user).GetStringAsync($"api/report/{id}")).RootElement;
		Assert.False(state.GetProperty("IsReady").GetBoolean());
		Assert.Equal("Строится", state.GetProperty("Name").GetString());
		// Content of an unbuilt report is NotFound, and so are the state and content of ids that
		// have no row at all.
		Assert.Equal(HttpStatusCode.NotFound, (await Site.Client(user).GetAsync($"api/report/{id}/content")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await Site.Client(user).GetAsync($"api/report/{Guid.NewGuid()}")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await Site.Client(user).GetAsync($"api/report/{Guid.NewGuid()}/content")).StatusCode);
	}

	[Fact]
	public async Task UnknownUserIsRefused()
	{
		// This name never went through Data.User, so every report endpoint answers Unauthorized.
		var user = Site.Unique("nobody");
		var w = Data.AddWell(Data.Dzo1);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(user).GetAsync("api/report")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Post(user, "api/reportname", Order("WellCard", w))).status);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Post(user, "api/report", Order("WellCard", w))).status);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(user).GetAsync($"api/report/{Guid.NewGuid()}")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(user).GetAsync($"api/report/{Guid.NewGuid()}/content")).StatusCode);
	}
}
