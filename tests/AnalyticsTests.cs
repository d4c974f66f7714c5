/*
 * Seeds wells, drilling and cost rows through Data and Site.Sql, then reads the analytics series,
 * parameter lists and chart workbooks over HTTP. Each user holds one role and some companies.
 * Series endpoints take a branch and a state in the path plus a date range, and they answer one
 * value per period. The role decides which parameters exist: physical ones for Data.PhysicReader,
 * cost ones for Data.FinReader. Series turns an answer into a dictionary keyed "parameter object",
 * with values rounded to three decimals, so each test compares a whole row of periods at once.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Аналитика: списки показателей и графиков, ряды показателей по периодам и объектам, книги графиков.</summary>
public class AnalyticsTests
{
	/// <summary>
	/// ON CONFLICT DO NOTHING lets repeated runs reuse the row inserted under this id. A test hangs
	/// a child reason under it, and the incident series count drilling with that child reason.
	/// </summary>
	static readonly Guid Accidents = Guid.Parse("44534E6A-4F38-4153-B1BD-94A81A4F9E72");

	static async Task<JsonElement> Get(string user, string url) => await Site.Json(await Site.Client(user).GetAsync(url));

	static async Task<HttpStatusCode> Status(string user, string url) => (await Site.Client(user).GetAsync(url)).StatusCode;

	// Год, строки которого есть только у одного теста
	static int Year() => Random.Shared.Next(2200, 9000);

	/// <summary>
	/// Each company becomes a pair of a label and its id, followed by the role with no id. The
	/// branch names in the answers come from the server, not from this label.
	/// </summary>
	static string Reader(string role, params Guid[] companies) =>
		Data.User(companies.Select(c => ("ДЗО " + c, (Guid?)c)).Append((role, null)).ToArray());

	/// <summary>Ряды ответа: "показатель объект" → значения по периодам.</summary>
	static Dictionary<string, double[]> Series(JsonElement outs) => outs.EnumerateArray().ToDictionary(
		f => f.GetProperty("ParameterName").GetString() + " " + f.GetProperty("DisplayName").GetString(),
		f => f.GetProperty("Values").EnumerateArray().Select(v => Math.Round(v.GetProperty("Value").GetDouble(), 3)).ToArray());

	static string[] Names(JsonElement list) => list.EnumerateArray().Select(f => f.GetProperty("Name").GetString()).ToArray();

	[Fact]
	public async Task ParameterAndChartListsFollowTheRoles()
	{
		var phys = Data.User((Data.PhysicReader, null));
		var fin = Data.User((Data.FinReader, null));
		var physParams = new[] { "penetration", "balanceDuration", "npvDuration", "incidentDuration", "incidentCount", "drilledCount", "buildedCount", "enteredCount" };
		var finParams = new[] { "sapTotalCost", "dcFactCost", "dcPlanCost" };

		// Assert.Equal on arrays also checks that each list comes in exactly this order.
		Assert.Equal(physParams, Names(await Get(phys, "api/warmup")));
		Assert.Equal(finParams, Names(await Get(fin, "api/fin/paramlist")));
		// The other role gets an empty list rather than an error.
		Assert.Empty(Names(await Get(phys, "api/fin/paramlist")));
		Assert.Equal(finParams, Names(await Get(fin, "api/fin/charts")));
		Assert.Empty(Names(await Get(phys, "api/fin/charts")));
		Assert.Equal(physParams, Names(await Get(phys, "api/phys/charts")));
		Assert.Empty(Names(await Get(fin, "api/phys/charts")));
	}

	[Fact]
	public async Task PhysicalSeriesSumByMonthBranchAndWellWithinAccess()
	{
		var y = Year();
		var reason = Guid.NewGuid();
		Site.Sql("wellsite", "INSERT INTO \"REF_losttime_reason\"(dbid, name) VALUES (@p0, 'Аварии') ON CONFLICT DO NOTHING", Accidents);
		Site.Sql("wellsite", "INSERT INTO \"REF_losttime_reason\"(dbid, \"parentDBID\", name) VALUES (@p0, @p1, 'Прихват')", reason, Accidents);
		// w1 and w2 belong to ДЗО-1 and w3 to ДЗО-2. The range covers January to March, so each
		// series has three monthly values.
		var (w1, w2, w3) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		// AddDrilling takes the well, the day, a penetration amount and a duration in seconds,
		// with an optional reason.
		Data.AddDrilling(w1, new DateTime(y, 1, 10), 100, 86400);
		Data.AddDrilling(w1, new DateTime(y, 2, 5), 50, 43200, reason);
		Data.AddDrilling(w2, new DateTime(y, 1, 20), 30, 0);
		Data.AddDrilling(w3, new DateTime(y, 2, 1), 70, 0);
		Data.AddDrilling(w3, new DateTime(y, 4, 1), 9, 0);
		var both = Reader(Data.PhysicReader, Data.Dzo1, Data.Dzo2);
		var range = $"api/ЭБ/Начато/{y}-01-01/{y}-03-31";

		// With the parameter in the path, the answer is a single series object, here ДЗО-1's.
		var one = await Get(both, range + "/penetration");
		Assert.Equal("ДЗО-1", one.GetProperty("DisplayName").GetString());
		// January sums w1's 100 and w2's 30 into 130, February holds w1's 50, and March has no
		// drilling.
		Assert.Equal(new[] { 130.0, 50, 0 }, one.GetProperty("Values").EnumerateArray().Select(v => v.GetProperty("Value").GetDouble()));
		Assert.Equal(HttpStatusCode.NotFound, await Status(both, range + "/unknown"));
		// A financial reader cannot read a physical parameter and gets 404.
		Assert.Equal(HttpStatusCode.NotFound, await Status(Reader(Data.FinReader, Data.Dzo1), range + "/penetration"));

		// The unknown parameter name in the query string is ignored rather than rejected.
		var all = Series(await Get(both, range + "?parameter=penetration&parameter=balanceDuration&parameter=npvDuration&parameter=incidentDuration&parameter=incidentCount&parameter=unknown"));
		Assert.Equal(new[] { 130.0, 50, 0 }, all["penetration ДЗО-1"]);
		// w3's April 9 falls outside the range and is not counted.
		Assert.Equal(new[] { 0.0, 70, 0 }, all["penetration ДЗО-2"]);
		// Durations come out in days: 86400 s gives 1.0 and 43200 s gives 0.5.
		Assert.Equal(new[] { 1.0, 0.5, 0 }, all["balanceDuration ДЗО-1"]);
		// Only the February drilling with the child reason adds to the lost-time and incident
		// series.
		Assert.Equal(new[] { 0.0, 0.5, 0 }, all["npvDuration ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0.5, 0 }, all["incidentDuration ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 1, 0 }, all["incidentCount ДЗО-1"]);
		Assert.Equal(9, all.Count);
		// Without any parameter, the query form answers 400.
		Assert.Equal(HttpStatusCode.BadRequest, await Status(both, range));

		// Quarters over the whole year give four values per well. w1's 100 and 50 both fall in the
		// first quarter, and w3's April 9 falls in the second.
		var byWell = Series(await Get(both, $"api/ЭБ/Начато/{y}-01-01/{y}-12-31?parameter=penetration&periodBy=Quarter&targetObject=Well"));
		Assert.Equal(new[] { 150.0, 0, 0, 0 }, byWell["penetration " + w1.Name]);
		Assert.Equal(new[] { 70.0, 9, 0, 0 }, byWell["penetration " + w3.Name]);
		// lastParValueOnly keeps one value, that of the last period, which for w1 is March's 0.
		// branchId limits the wells to ДЗО-1's two.
		var last = Series(await Get(both, $"{range}?parameter=penetration&targetObject=Well&lastParValueOnly=true&branchId={Data.Dzo1}"));
		Assert.Equal(new[] { 0.0 }, last["penetration " + w1.Name]);
		Assert.Equal(2, last.Count);

		// A reader of ДЗО-2 alone gets only that branch's series.
		var own = Series(await Get(Reader(Data.PhysicReader, Data.Dzo2), range + "?parameter=penetration"));
		Assert.Equal(new[] { "penetration ДЗО-2" }, own.Keys);
	}

	[Fact]
	public async Task WellStatesDateByActivityDrillingEndOrExplorationEnd()
	{
		var y = Year();
		// w1 ends drilling on 15 March and, after the update below, exploration on 10 May. w2 ends
		// drilling in the next year, so it has no end inside the range.
		var (w1, w2) = (Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y, 3, 15)), Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y + 1, 1, 1)));
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"explorationEndActual\" = @p1 WHERE \"uidSmbGtm\" = @p0", w1.Gtm, new DateTime(y, 5, 10));
		Data.AddDrilling(w1, new DateTime(y, 1, 10), 100, 0);
		Data.AddDrilling(w1, new DateTime(y, 2, 10), 20, 0);
		Data.AddDrilling(w2, new DateTime(y, 1, 10), 7, 0);
		var user = Reader(Data.PhysicReader, Data.Dzo1);
		async Task<Dictionary<string, double[]>> Get6(string state) =>
			Series(await Get(user, $"api/ЭБ/{state}/{y}-01-01/{y}-06-30?parameter=penetration&parameter=drilledCount&parameter=buildedCount"));

		// "Начато" dates penetration by the drilling day: January gets 100 + 7 = 107 and February
		// gets 20.
		var started = await Get6("Начато");
		Assert.Equal(new[] { 107.0, 20, 0, 0, 0, 0 }, started["penetration ДЗО-1"]);
		// The counts are dated by their own events whatever the state: drilledCount by w1's
		// drilling end in March, buildedCount by its exploration end in May. w2 counts nowhere in
		// the range.
		Assert.Equal(new[] { 0.0, 0, 1, 0, 0, 0 }, started["drilledCount ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0, 0, 0, 1, 0 }, started["buildedCount ДЗО-1"]);
		var drilled = await Get6("Закончено");
		// "Закончено" moves all of w1's 120 to its drilling-end month, March. w2's 7 drops out
		// because its drilling ends next year.
		Assert.Equal(new[] { 0.0, 0, 120, 0, 0, 0 }, drilled["penetration ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0, 1, 0, 0, 0 }, drilled["drilledCount ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0, 0, 0, 1, 0 }, drilled["buildedCount ДЗО-1"]);
		var built = await Get6("Построено");
		// "Построено" moves the 120 to the exploration-end month, May.
		Assert.Equal(new[] { 0.0, 0, 0, 0, 120, 0 }, built["penetration ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0, 0, 0, 1, 0 }, built["buildedCount ДЗО-1"]);
		Assert.Equal(new[] { 0.0, 0, 1, 0, 0, 0 }, built["drilledCount ДЗО-1"]);
	}

	[Fact]
	public async Task ObjectCategoryProfileAndDn7FiltersLimitTheWells()
	{
		var y = Year();
		var (w1, w2) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo1));
		// Only w1 gets the new category, profileType 2 and dn7CodeActual 3. A filter that keeps w1
		// alone gives 10, and one that keeps w2 alone gives 5.
		Site.Sql("wellsite", "INSERT INTO \"REF_well_category\"(dbid, value) VALUES (@p0, 'Нагнетательная');" +
			"UPDATE \"wsr_well_work\" SET \"uidCategory\" = @p0 WHERE dbid = @p1;" +
			"UPDATE \"CRS_smb_well\" SET \"profileType\" = 2, \"dn7CodeActual\" = 3 WHERE \"uidSmbGtm\" = @p1", Guid.NewGuid(), w1.Gtm);
		Data.AddDrilling(w1, new DateTime(y, 1, 10), 10, 0);
		Data.AddDrilling(w2, new DateTime(y, 1, 10), 5, 0);
		var user = Reader(Data.PhysicReader, Data.Dzo1);
		// The range is one month, so f[0] is each series' only value. Summing over the series
		// gives the same total whichever objects come back, and a filter that matches nothing
		// gives 0.
		async Task<double> Sum(string filter) =>
			Series(await Get(user, $"api/ЭБ/Начато/{y}-01-01/{y}-01-31?parameter=penetration&{filter}")).Values.Sum(f => f[0]);

		Assert.Equal(15, await Sum("targetObject=Branch"));
		Assert.Equal(5, await Sum($"wellId={w2.WellId}"));
		// The cluster filter for w1 yields w1 alone, so the two wells have different clusters.
		Assert.Equal(10, await Sum($"clusterId={w1.Cluster}"));
		Assert.Equal(10, await Sum("categories=Нагнетательная"));
		// The test expects profileType 2 to pass the Wellsight profile and dn7 code 3 to pass Мзс,
		// while Гс and Ннс pass neither well.
		Assert.Equal(10, await Sum("profiles=Wellsight"));
		Assert.Equal(10, await Sum("dn7Gs=Мзс"));
		Assert.Equal(0, await Sum("dn7Gs=Гс"));
		Assert.Equal(0, await Sum("dn7Nns=Ннс"));
	}

	[Fact]
	public async Task FinancialSeriesOfSapAndDailyCosts()
	{
		var y = Year();
		var w = Data.AddWell(Data.Dzo1);
		var (spp, order, pos, p2s) = (Site.Unique("spp"), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
		// One batch ties the well to a SAP element with postings of 1000 on 15 January and 500 on
		// 15 February. It also ties the well to an order whose id serves as the order-well and
		// stage id of the position link. Of the three daily amounts, 200 on 3 January and 300 on 1
		// February carry the well's WellId, while the 4000 on 2 February carries its Gtm instead.
		Site.Sql("wellsite", "UPDATE \"wsr_well_work\" SET \"uidType\" = 'C14EED9F-E6E2-49ED-829E-7968664A6151' WHERE dbid = @p0;" +
			"UPDATE \"CRS_smb_well\" SET \"uidNarZakazWell\" = @p2 WHERE \"uidSmbGtm\" = @p0;" +
			"INSERT INTO \"CRS_sap_spp\"(\"uidSpp\", \"uidSmbGtm\") VALUES (@p1, @p0);" +
			"INSERT INTO \"CRS_sap_transaction\"(dbid, \"WorkBreakdownStructure\", \"PostingDate\", \"Ammount\") VALUES (gen_random_uuid(), @p1, @p5, 1000), (gen_random_uuid(), @p1, @p6, 500);" +
			"INSERT INTO \"TblNarZakazPosition\"(dbid, \"uidNarZakaz\", price, \"timeCreation\", \"timeEditing\") VALUES (@p3, @p2, 10, now(), now());" +
			"INSERT INTO \"TblNarZakazPosition2Stage\"(dbid, \"uidNarZakazPosition\", \"uidNarZakazWell\", \"uidNarZakazStage\", \"positionValue\", \"timeCreation\", \"timeEditing\") VALUES (@p4, @p3, @p2, @p2, 50, now(), now());" +
			"INSERT INTO \"TblNarZakazPositionDay\"(dbid, \"uidNarZakazPosition2Stage\", \"uidSmbWell\", year, month, day, amount, \"timeCreation\", \"timeEditing\") " +
			"VALUES (gen_random_uuid(), @p4, @p8, @p7, 1, 3, 200, now(), now()), (gen_random_uuid(), @p4, @p8, @p7, 2, 1, 300, now(), now()), (gen_random_uuid(), @p4, @p0, @p7, 2, 2, 4000, now(), now())",
			w.Gtm, spp, order, pos, p2s, new DateTime(y, 1, 15), new DateTime(y, 2, 15), y, w.WellId);
		var url = $"api/fin/ЭБ/Начато/{y}-01-01/{y}-02-28?parameter=sapTotalCost&parameter=dcFactCost&parameter=dcPlanCost&parameter=penetration";

		var fin = Series(await Get(Reader(Data.FinReader, Data.Dzo1), url));
		Assert.Equal(new[] { 1000.0, 500 }, fin["sapTotalCost ДЗО-1"]);
		// Only the daily amounts keyed by WellId count, so the 4000 row is left out.
		Assert.Equal(new[] { 200.0, 300 }, fin["dcFactCost ДЗО-1"]);
		// The plan cost equals the link's positionValue of 50 and lands in January only.
		Assert.Equal(new[] { 50.0, 0 }, fin["dcPlanCost ДЗО-1"]);
		// penetration is not a financial parameter and is dropped, which leaves three series.
		Assert.Equal(3, fin.Count);
		// A physical reader gets no cost series, and a financial reader of ДЗО-2 gets none for
		// this ДЗО-1 well.
		Assert.Empty(Series(await Get(Reader(Data.PhysicReader, Data.Dzo1), url)));
		Assert.Empty(Series(await Get(Reader(Data.FinReader, Data.Dzo2), url)));
	}

	[Fact]
	public async Task ChartWorkbooksHaveASheetPerProfile()
	{
		var y = Year();
		var w = Data.AddWell(Data.Dzo1);
		Data.AddDrilling(w, new DateTime(y, 1, 10), 100, 0);
		// The well gets profileType 1, and asking for the Manager and Wellsight profiles gives one
		// sheet each.
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"profileType\" = 1 WHERE \"uidSmbGtm\" = @p0", w.Gtm);
		var user = Reader(Data.PhysicReader, Data.Dzo1);
		var range = $"ЭБ/Начато/{y}-01-01/{y}-02-28";

		var response = await Site.Client(user).GetAsync($"api/physreport/1/{range}?parameter=penetration&profiles=Manager&profiles=Wellsight&branchId={Data.Dzo1}");
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		// The file name carries the range end as dd.MM.yyyy and the parameter's display name. It
		// is unescaped before the comparison.
		Assert.Equal($"Физика ЭБ Начато на 28.02.{y} Проходка ДЗО-1.xlsx", Uri.UnescapeDataString(response.Content.Headers.ContentDisposition.FileName));
		// An .xlsx file is a zip package, so sheets and charts are counted by their entry paths.
		using (var zip = new ZipArchive(await response.Content.ReadAsStreamAsync()))
		{
			Assert.Equal(2, zip.Entries.Count(f => f.FullName.StartsWith("xl/worksheets/sheet")));
			Assert.Single(zip.Entries, f => f.FullName.StartsWith("xl/charts/chart"));
			// The chart title joins the branch and parameter names.
			Assert.Contains("ДЗО-1: Проходка", new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd());
		}

		var fin = await Site.Client(Reader(Data.FinReader, Data.Dzo1)).GetAsync($"api/finreport/0/{range}?parameter=sapTotalCost");
		Assert.Equal(HttpStatusCode.OK, fin.StatusCode);
		Assert.Equal($"Экономика ЭБ Начато на 28.02.{y} (SAP) Стоимость.xlsx", Uri.UnescapeDataString(fin.Content.Headers.ContentDisposition.FileName));
		// Without a parameter, both workbook endpoints answer 400.
		Assert.Equal(HttpStatusCode.BadRequest, await Status(user, $"api/physreport/0/{range}"));
		Assert.Equal(HttpStatusCode.BadRequest, await Status(user, $"api/finreport/0/{range}"));
	}
}
