/*
 * Integration tests for the well card, the contractor card, their spreadsheet downloads, the
 * day-depth comparison and the bit position, run over HTTP against the site. Each test seeds its
 * own wells, drilling operations and contractors through Data and Site.Sql, calls the API as a
 * user whose profiles decide which company's data is visible, and checks the JSON, headers or
 * status. The shared helpers wrap the HTTP calls, build users and turn the Parameters array into a
 * name-to-value map, so assertions can read one measure at a time.
 */
using System.Net;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Карточки скважины и подрядчика, «глубина-день» и положения долота.</summary>
public class CardTests
{
	/// <summary>
	/// Company-line ids stored in CRS_well_contractor by Contractor; the contractor card filters
	/// its wells by them through the line query parameter.
	/// </summary>
	static readonly Guid Drilling = Guid.Parse("79F8217B-D938-4857-9A6C-D199F832751D");
	static readonly Guid Mud = Guid.Parse("771DB73C-DC5A-4429-854C-D979AEDED838");

	/// <summary>
	/// Returns the response together with its parsed body, so one call can check both headers and
	/// JSON.
	/// </summary>
	static async Task<(HttpResponseMessage response, JsonElement json)> Get(string user, string url)
	{
		var response = await Site.Client(user).GetAsync(url);
		return (response, await Site.Json(response));
	}

	/// <summary>
	/// For status-only checks, where the body of a 404 or 401 is never parsed.
	/// </summary>
	static async Task<HttpStatusCode> Status(string user, string url) => (await Site.Client(user).GetAsync(url)).StatusCode;

	/// <summary>
	/// Creates a user with a company profile named "ДЗО &lt;id&gt;" bound to that company plus one
	/// role profile without a company; the role defaults to physical read access, and passing
	/// FinReader adds the financial measures to the card.
	/// </summary>
	static string Reader(Guid dzo, string role = Data.PhysicReader) => Data.User(("ДЗО " + dzo, dzo), (role, null));

	/// <summary>
	/// Maps each Name to its Value, with JSON null kept as null; a repeated Name makes ToDictionary
	/// throw, so a duplicated parameter fails the test here.
	/// </summary>
	static Dictionary<string, double?> Values(JsonElement parameters) => parameters.EnumerateArray().ToDictionary(
		f => f.GetProperty("Name").GetString(), f => f.GetProperty("Value").ValueKind == JsonValueKind.Null ? null : (double?)f.GetProperty("Value").GetDouble());

	/// <summary>
	/// Inserts a contractor company with a unique name and one CRS_well_contractor row per (well,
	/// line) pair, linking it to each well's work id; the returned id is the one the contractor
	/// URLs take.
	/// </summary>
	static Guid Contractor(params (Data.Well well, Guid line)[] services)
	{
		var id = Guid.NewGuid();
		Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, name, \"abbrName\") VALUES (@p0, @p1, @p1)", id, Site.Unique("Подрядчик "));
		foreach (var (well, line) in services)
			Site.Sql("wellsite", "INSERT INTO \"CRS_well_contractor\"(dbid, \"uidWellWork\", \"uidCompany\", \"uidCompanyLine\") VALUES (@p0, @p1, @p2, @p3)", Guid.NewGuid(), well.Gtm, id, line);
		return id;
	}

	/// <summary>
	/// Checks the download: status 200, the title inside the decoded Content-Disposition header,
	/// and the first four body bytes equal to the fixed header bytes listed here.
	/// </summary>
	static void Xls(HttpResponseMessage response, string title)
	{
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		// The file name is percent-encoded in the header, so it is unescaped before the Cyrillic
		// title can be found.
		Assert.Contains(title, Uri.UnescapeDataString(response.Content.Headers.ContentDisposition.ToString()));
		Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, response.Content.ReadAsByteArrayAsync().Result[..4]);
	}

	/// <summary>
	/// Expected measures follow from the seed: 100 m plus 50 m gives penetration 150, and 86400 s
	/// plus 43200 s is 129600 s, which is the 1.5 days of balanceDuration.
	/// </summary>
	[Fact]
	public async Task WellCardHasAttributesMeasuresPlanAndFinOnlyForFinReaders()
	{
		var w = Data.AddWell(Data.Dzo1, new DateTime(2030, 1, 1), new DateTime(2030, 1, 5));
		Data.AddDrilling(w, new DateTime(2030, 1, 1), 100, 86400);
		Data.AddDrilling(w, new DateTime(2030, 1, 3), 50, 43200);
		// The card's Contractor field is filled from this link; its name starts with "Подрядчик "
		// because of Site.Unique.
		Contractor((w, Drilling));
		// последний план — последний по дате; план без даты не берётся
		foreach (var (date, depth, duration) in new (DateTime?, int, int)[] { (new DateTime(2029, 6, 1), 2500, 20), (null, 999, 9) })
			Site.Sql("wellsite", "INSERT INTO \"CRS_v_drill_plan\"(dbid, \"uidCompany\", name, date1) VALUES (@p0, @p1, 'П', @p4);" +
				"INSERT INTO \"CRS_v_drill_plan_well\"(dbid, \"uidPlan\", \"uidWell\", \"depthPlan\", \"durationPlan\") VALUES (@p2, @p0, @p3, @p5, @p6)",
				Guid.NewGuid(), Data.Dzo1, Guid.NewGuid(), w.WellId, date, depth, duration);

		// Read as a Dzo1 physics reader, so the financial measures must be absent from this first
		// response.
		var (response, card) = await Get(Reader(Data.Dzo1), $"api/well/{w.Gtm}/card");
		// All four timing sections must be present in the Server-Timing header, each with a
		// numeric duration.
		Assert.Matches("id;dur=\\d+, card;dur=\\d+, phys;dur=\\d+, fin;dur=\\d+", string.Join("", response.Headers.GetValues("Server-Timing")));
		Assert.Equal(w.Name, card.GetProperty("WellName").GetString());
		Assert.Equal("ДЗО-1", card.GetProperty("CompanyName").GetString());
		Assert.Equal("ЭБ", card.GetProperty("DrillType").GetString());
		Assert.StartsWith("Подрядчик ", card.GetProperty("Contractor").GetString());
		var values = Values(card.GetProperty("Parameters"));
		Assert.Equal(150, values["penetration"]);
		Assert.Equal(1.5, values["balanceDuration"]);
		Assert.Equal(1, values["drilledCount"]);
		Assert.Null(values["incidentCount"]);
		// Only the dated plan counts: 2500 and 20 come from the 2029-06-01 row, while 999 and 9
		// belong to the undated one.
		Assert.Equal(2500, values["depthPlan"]);
		Assert.Equal(20, values["durationPlan"]);
		Assert.False(values.ContainsKey("sapTotalCost"));

		// The same card for a financial reader adds the three cost measures.
		var fin = Values((await Get(Reader(Data.Dzo1, Data.FinReader), $"api/well/{w.Gtm}/card")).json.GetProperty("Parameters"));
		Assert.True(fin.ContainsKey("sapTotalCost") && fin.ContainsKey("dcFactCost") && fin.ContainsKey("dcPlanCost"));

		// без плана плановые показатели пусты; чужая и несуществующая скважины — 404
		var bare = Data.AddWell(Data.Dzo1);
		// A fresh well with no plan row still has the depthPlan key, but its value is null.
		Assert.Null(Values((await Get(Reader(Data.Dzo1), $"api/well/{bare.Gtm}/card")).json.GetProperty("Parameters"))["depthPlan"]);
		// A reader of the other company gets 404 rather than an empty card, the same as for an
		// unknown id.
		Assert.Equal(HttpStatusCode.NotFound, await Status(Reader(Data.Dzo2), $"api/well/{w.Gtm}/card"));
		Assert.Equal(HttpStatusCode.NotFound, await Status(Reader(Data.Dzo1), $"api/well/{Guid.NewGuid()}/card"));
	}

	[Fact]
	public async Task WellCardReportIsXls()
	{
		var w = Data.AddWell(Data.Dzo1);
		// The expected title joins the fixed text with the well name, so the header must carry the
		// well's own name.
		Xls(await Site.Client(Reader(Data.Dzo1)).GetAsync($"api/well/{w.Gtm}/card/report"), "Карточка скважины №" + w.Name);
		Assert.Equal(HttpStatusCode.NotFound, await Status(Reader(Data.Dzo1), $"api/well/{Guid.NewGuid()}/card/report"));
	}

	/// <summary>
	/// Period 2031-01-01..2031-03-31 and a Dzo1 reader leave a and b: c belongs to Dzo2 and late
	/// starts in 2032.
	/// </summary>
	[Fact]
	public async Task ContractorCardListsServedWellsInPeriodByFilters()
	{
		var (a, b, c, late) = (Data.AddWell(Data.Dzo1, new DateTime(2031, 1, 10)), Data.AddWell(Data.Dzo1, new DateTime(2031, 2, 1), new DateTime(2031, 2, 20)),
			Data.AddWell(Data.Dzo2, new DateTime(2031, 1, 1)), Data.AddWell(Data.Dzo1, new DateTime(2032, 1, 1)));
		// Gives b a different drill type, so the drillType=ЭБ filter below keeps only a.
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"drillType\" = 1 WHERE \"uidSmbGtm\" = @p0", b.Gtm);
		Data.AddDrilling(a, new DateTime(2031, 1, 10), 40, 0);
		Data.AddDrilling(b, new DateTime(2031, 2, 1), 60, 0);
		// Dated 2031-04-01, outside the period, so penetration is 40 plus 60, which is 100, and
		// not 1100.
		Data.AddDrilling(b, new DateTime(2031, 4, 1), 1000, 0);
		var id = Contractor((a, Drilling), (b, Mud), (c, Drilling), (late, Drilling));
		var user = Reader(Data.Dzo1);
		var url = $"api/contractor2/2031-01-01/2031-03-31/{id}/card";
		// Runs the card with a query string and returns the well names in response order.
		async Task<string[]> Wells(string filter) =>
			(await Get(user, url + filter)).json.GetProperty("Wells").EnumerateArray().Select(f => f.GetProperty("WellName").GetString()).ToArray();

		var card = (await Get(user, url)).json;
		Assert.Equal(2, card.GetProperty("WellCount").GetInt32());
		Assert.Equal(100, Values(card.GetProperty("Parameters"))["penetration"]);
		// The expected order sorts by "М-" plus the name, which is the locality name AddWell gives
		// each well.
		Assert.Equal(new[] { a.Name, b.Name }.OrderBy(f => "М-" + f), await Wells(""));
		Assert.Equal(new[] { b.Name }, await Wells($"?line={Mud}"));
		Assert.Equal(new[] { a.Name }, await Wells("?drillType=ЭБ"));
		// wellId may repeat; c is asked for but stays out because it is not visible to a Dzo1
		// reader.
		Assert.Equal(new[] { b.Name }, await Wells($"?wellId={b.WellId}&wellId={c.WellId}"));
		Assert.Equal(new[] { a.Name }, await Wells($"?localityId={a.Locality}&branchId={Data.Dzo1}"));
		// c's cluster matches no visible well, so the list is empty rather than an error.
		Assert.Empty(await Wells($"?clusterId={c.Cluster}"));
		Assert.Equal(HttpStatusCode.NotFound, await Status(user, $"api/contractor2/2031-01-01/2031-03-31/{Guid.NewGuid()}/card"));
	}

	[Fact]
	public async Task ContractorCardReportIsXls()
	{
		var id = Contractor((Data.AddWell(Data.Dzo1, new DateTime(2031, 1, 10)), Drilling));
		var user = Reader(Data.Dzo1);
		// The report takes the contractor as a query parameter instead of a path segment, and its
		// title starts with the contractor's name prefix.
		Xls(await Site.Client(user).GetAsync($"api/contractor2/2031-01-01/2031-03-31/report?uidContractor={id}"), "Карточка подрядчика Подрядчик ");
		Assert.Equal(HttpStatusCode.NotFound, await Status(user, $"api/contractor2/2031-01-01/2031-03-31/report?uidContractor={Guid.NewGuid()}"));
	}

	/// <summary>
	/// Depths per day: w 100, 200, 300; fast 150, 300; slow 75, 150, 225, 300; deep reaches 3000;
	/// other matches w but is in Dzo2.
	/// </summary>
	[Fact]
	public async Task DayDepthComparesWellsBySharedAttributesAndDeltas()
	{
		var (w, fast, slow, deep, other) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		// Moves all wells into w's locality, so they share the attribute the comparison groups by.
		foreach (var x in new[] { fast, slow, deep, other })
			Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"uidSmbLocality\" = @p1 WHERE \"uidSmbGtm\" = @p0", x.Gtm, w.Locality);
		var d = new DateTime(2033, 3, 1);
		foreach (var (x, days, meters) in new[] { (w, 3, 100f), (fast, 2, 150f), (slow, 4, 75f), (deep, 3, 1000f), (other, 3, 100f) })
			for (var i = 0; i < days; i++)
				Data.AddDrilling(x, d.AddDays(i), meters, 43200);
		// An admin user sees both companies, so sameCompany=false can bring in other.
		var user = Data.User((Data.Admin, null));
		var url = $"api/ru/well/{w.Gtm}/daydepth";
		static string[] Ids(JsonElement j) => j.GetProperty("Similar").EnumerateArray().Select(f => f.GetProperty("GtmId").GetString()).OrderBy(f => f).ToArray();
		static double[] Depths(JsonElement s) => s.GetProperty("Points").EnumerateArray().Select(f => f.GetProperty("Depth").GetDouble()).ToArray();

		// depthDelta=50 drops deep (3000 m against 300 m), and the default sameCompany leaves
		// other out.
		var data = (await Get(user, url + "?depthDelta=50&withBitDepth=true")).json;
		Assert.Equal(new[] { 100.0, 200, 300 }, data.GetProperty("Actual").EnumerateArray().Select(f => f.GetProperty("Depth").GetDouble()));
		Assert.Equal("Факт", data.GetProperty("ActualName").GetString());
		Assert.Equal(new[] { fast.Gtm, slow.Gtm }.Select(f => f.ToString()).OrderBy(f => f), Ids(data));
		// Average of fast and slow per day, where fast stays at its last depth: (150+75)/2 =
		// 112.5, (300+150)/2 = 225, (300+225)/2 = 262.5, (300+300)/2 = 300.
		Assert.Equal(new[] { 112.5, 225, 262.5, 300 }, Depths(data.GetProperty("Average")));
		Assert.Equal(fast.Gtm.ToString(), data.GetProperty("Best").GetProperty("GtmId").GetString());
		Assert.Equal("Лучшая", data.GetProperty("Best").GetProperty("Name").GetString());
		Assert.Equal(3, data.GetProperty("BitPositions").GetArrayLength());

		// Without depthDelta, deep is kept as a similar well.
		Assert.Equal(new[] { deep.Gtm, fast.Gtm, slow.Gtm }.Select(f => f.ToString()).OrderBy(f => f), Ids((await Get(user, url)).json));
		Assert.Equal(new[] { fast.Gtm, other.Gtm, slow.Gtm }.Select(f => f.ToString()).OrderBy(f => f), Ids((await Get(user, url + "?sameCompany=false&depthDelta=50")).json));
		// Daily penetration is 100 for w; slow differs by 25 and fast by 50, so a delta of 30
		// keeps only slow.
		Assert.Equal(new[] { slow.Gtm.ToString() }, Ids((await Get(user, url + "?penetrationDelta=30&stageMaxRateDelta=100")).json));
		Assert.Empty(Ids((await Get(user, url + "?stageLenDelta=10")).json));
		// A well with no drilling operations gets 404 from daydepth.
		Assert.Equal(HttpStatusCode.NotFound, await Status(user, $"api/ru/well/{Data.AddWell(Data.Dzo1).Gtm}/daydepth"));
	}

	/// <summary>
	/// Each point is the end of an activity: start plus duration, counted in days from the first
	/// day's midnight, with depth summed across activities.
	/// </summary>
	[Fact]
	public async Task BitPositionFollowsDrillingActivities()
	{
		var w = Data.AddWell(Data.Dzo1);
		Data.AddDrilling(w, new DateTime(2034, 5, 1, 6, 0, 0), 30, 3600);
		Data.AddDrilling(w, new DateTime(2034, 5, 2, 6, 0, 0), 20, 7200);
		var points = (await Get(Reader(Data.Dzo1), $"api/ru/well/{w.Gtm}/bitposition")).json.EnumerateArray().ToArray();
		Assert.Equal(new[] { 30.0, 50 }, points.Select(f => f.GetProperty("Depth").GetDouble()));
		// 06:00 plus 3600 s is 07:00, which is 7/24; the next day 06:00 plus 7200 s is 08:00,
		// which is 1 + 8/24. Rounding to six places avoids floating-point mismatch.
		Assert.Equal(new[] { Math.Round(7.0 / 24, 6), Math.Round(1 + 8.0 / 24, 6) }, points.Select(f => Math.Round(f.GetProperty("Day").GetDouble(), 6)));
		// A reader of another company gets an empty array here, not 404.
		Assert.Empty((await Get(Reader(Data.Dzo2), $"api/ru/well/{w.Gtm}/bitposition")).json.EnumerateArray());
	}
}
