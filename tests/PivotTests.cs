/*
 * Tests api/dailycost/pivot/{kind}/{mode}/{from}/{to}, whose store rows are keyed here by well
 * name and month and whose field list and values depend on the reader's roles. DrilledWell builds
 * one Dzo1 well with known drilling, downtime and cost records from January to May of a random
 * far-off year, so rows of other tests stay out of the queried range. The tests cover the 'Начато'
 * mode, the 'Закончено' and 'Построено' modes that move the facts to the well's end month, the
 * physics/finance role split, and the 400 and 404 answers for unsupported path segments.
 */
using System.Net;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Сводная затрат и физики: строки по работе на скважине и месяцу, режимы времени, роли.</summary>
public class PivotTests
{
	static readonly Guid Accidents = Guid.Parse("44534E6A-4F38-4153-B1BD-94A81A4F9E72");

	/// <summary>
	/// Years 2200–8999 (the upper bound is exclusive) lie far from real data and make collisions
	/// between tests unlikely.
	/// </summary>
	static int Year() => Random.Shared.Next(2200, 9000);

	/// <summary>
	/// Every reader also gets the Dzo1 company role, so wells of Dzo2 stay out of its pivot.
	/// </summary>
	static string Reader(params string[] roles) =>
		Data.User(roles.Select(r => (r, (Guid?)null)).Append(("ДЗО " + Data.Dzo1, Data.Dzo1)).ToArray());

	/// <summary>Ответ сводной: поля (dataField) и строки по скважине и месяцу ("имя yyyy-MM").</summary>
	static async Task<(string[] fields, Dictionary<string, JsonElement> rows)> Pivot(string user, string url)
	{
		// Rows are keyed 'name yyyy-MM' so a test can pick one month of one well; ToDictionary
		// throws if two rows share a well and month.
		var root = await Site.Json(await Site.Client(user).GetAsync("api/dailycost/pivot/" + url));
		return (root.GetProperty("fields").EnumerateArray().Select(f => f.GetProperty("dataField").GetString()).ToArray(),
			root.GetProperty("store").EnumerateArray().ToDictionary(f => f.GetProperty("wellName").GetString() + " " + f.GetProperty("date").GetDateTime().ToString("yyyy-MM")));
	}

	/// <summary>
	/// null becomes NaN so missing values can be compared inside arrays, and rounding to 3 places
	/// absorbs floating error.
	/// </summary>
	static double N(JsonElement row, string field) => row.GetProperty(field).ValueKind == JsonValueKind.Null ? double.NaN : Math.Round(row.GetProperty(field).GetDouble(), 3);

	static double[] Ns(JsonElement row, params string[] fields) => fields.Select(f => N(row, f)).ToArray();

	static Data.Well DrilledWell(int y)
	{
		var reason = Guid.NewGuid();
		// The 'Прихват' reason is a child of the fixed 'Аварии' reason; ON CONFLICT lets every
		// test share that parent row.
		Site.Sql("wellsite", "INSERT INTO \"REF_losttime_reason\"(dbid, name) VALUES (@p0, 'Аварии') ON CONFLICT DO NOTHING", Accidents);
		Site.Sql("wellsite", "INSERT INTO \"REF_losttime_reason\"(dbid, \"parentDBID\", name) VALUES (@p0, @p1, 'Прихват')", reason, Accidents);
		// drillEnd 20 Feb, dataVvodaVOsnovnyeFondy 3 Mar and explorationEndActual 10 May put the
		// drilled, entered and built counters in months 02, 03 and 05.
		var w = Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y, 2, 20));
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"explorationEndActual\" = @p1, \"dataVvodaVOsnovnyeFondy\" = @p2, \"profileType\" = 2, \"useTopDrive\" = true, " +
			"\"drillingContractor\" = 'БК', \"techSpecific\" = 'Т', \"geoSpecific\" = 'Г' WHERE \"uidSmbGtm\" = @p0", w.Gtm, new DateTime(y, 5, 10), new DateTime(y, 3, 3));
		// January holds 100 m with 86400 s plus 10 m with none, which sums to 110 m and 1 day; 5
		// Feb holds 50 m and 43200 s (0.5 day) under the accident reason.
		Data.AddDrilling(w, new DateTime(y, 1, 10), 100, 86400);
		Data.AddDrilling(w, new DateTime(y, 1, 25), 10, 0);
		Data.AddDrilling(w, new DateTime(y, 2, 5), 50, 43200, reason);
		// Costs dated 15 Jan give sapTotalCost 1000 and dcPlanCost 500; the dated entries put
		// dcFactCost 200 in January and 300 in February.
		Data.AddCosts(w, new DateTime(y, 1, 15), 1000, 500, (new DateTime(y, 1, 3), 200), (new DateTime(y, 2, 1), 300));
		return w;
	}

	[Fact]
	public async Task StartedPivotHasARowPerWellWorkAndMonthWithinAccess()
	{
		var y = Year();
		var w = DrilledWell(y);
		// A Dzo2 well drilled in the same month must not show up for the Dzo1 reader.
		Data.AddDrilling(Data.AddWell(Data.Dzo2), new DateTime(y, 1, 10), 70, 0);

		var (fields, rows) = await Pivot(Reader(Data.PhysicReader, Data.FinReader), $"ЭБ/Начато/{y}-01-01/{y}-03-31");

		Assert.Contains("penetration", fields);
		Assert.Contains("sapTotalCost", fields);
		// March has a row with no drilling because the entered counter falls in that month.
		Assert.Equal(new[] { $"{w.Name} {y}-01", $"{w.Name} {y}-02", $"{w.Name} {y}-03" }, rows.Keys.OrderBy(f => f));
		var jan = rows[$"{w.Name} {y}-01"];
		Assert.Equal(new[] { "ДЗО-1", "ГС", "М-" + w.Name, "К-" + w.Name, "БК", "Да", "Т", "Г" },
			new[] { "dzoName", "wellKind", "localityName", "clusterName", "drillingContractor", "useTopDrive", "techSpecific", "geoSpecific" }.Select(f => jan.GetProperty(f).GetString()));
		var fin = new[] { "sapTotalCost", "dcPlanCost", "dcFactCost" };
		var phys = new[] { "penetration", "balanceDuration", "npvDuration", "incidentDuration", "incidentCount", "drilledCount", "buildedCount", "enteredCount" };
		// January: 110 m and 1 day with no downtime, since the accident time is all in February.
		Assert.Equal(new[] { 110.0, 1, 0, 0, 0, 0, 0, 0 }, Ns(jan, phys));
		Assert.Equal(new[] { 1000.0, 500, 200 }, Ns(jan, fin));
		// February: 50 m over 0.5 day, all of it under the accident reason, so npv and incident
		// durations are 0.5 with one incident, and the well counts as drilled here (drillEnd 20
		// Feb).
		Assert.Equal(new[] { 50.0, 0.5, 0.5, 0.5, 1, 1, 0, 0 }, Ns(rows[$"{w.Name} {y}-02"], phys));
		// February has no plan cost, which comes back as null (NaN), while sapTotalCost without
		// records is 0.
		Assert.Equal(new[] { 0.0, double.NaN, 300 }, Ns(rows[$"{w.Name} {y}-02"], fin));
		Assert.Equal(new[] { 0.0, 0, 0, 0, 0, 0, 0, 1 }, Ns(rows[$"{w.Name} {y}-03"], phys));
	}

	[Fact]
	public async Task FinishedAndBuiltPivotsCountEveryFactInTheMonthOfTheWellsEnd()
	{
		var y = Year();
		var w = DrilledWell(y);
		// This second Dzo1 well ends in the next year, so in the end-based modes its January
		// drilling falls outside the range.
		Data.AddDrilling(Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y + 1, 1, 1)), new DateTime(y, 1, 10), 7, 0);
		var user = Reader(Data.PhysicReader, Data.FinReader);
		var fields = new[] { "penetration", "balanceDuration", "incidentDuration", "incidentCount", "sapTotalCost", "dcPlanCost", "dcFactCost" };
		var counts = new[] { "drilledCount", "buildedCount", "enteredCount" };

		// факты — в месяц конца скважины, счётчики скважин — в месяц своего события (бурение 02, ввод 03, строительство 05)
		foreach (var (state, month) in new[] { ("Закончено", 2), ("Построено", 5) })
		{
			// All facts land in the mode's month: 110 + 50 = 160 m, 1 + 0.5 = 1.5 days, and fact
			// cost 200 + 300 = 500.
			var (_, rows) = await Pivot(user, $"ЭБ/{state}/{y}-01-01/{y}-06-30");
			Assert.Equal(new[] { 2, 3, 5 }.Select(m => $"{w.Name} {y}-0{m}"), rows.Keys.OrderBy(f => f));
			Assert.Equal(new[] { 160.0, 1.5, 0.5, 1, 1000, 500, 500 }, Ns(rows[$"{w.Name} {y}-0{month}"], fields));
			// Counters for months 02, 03 and 05, flattened: drilled in 02, entered in 03, built in
			// 05, the same in both modes.
			Assert.Equal(new[] { 1.0, 0, 0, 0, 0, 1, 0, 1, 0 }, new[] { 2, 3, 5 }.SelectMany(m => Ns(rows[$"{w.Name} {y}-0{m}"], counts)));
		}
		// Ending the range on 28 Feb leaves only the drilling-end month.
		Assert.Equal(new[] { $"{w.Name} {y}-02" }, (await Pivot(user, $"ЭБ/Закончено/{y}-01-01/{y}-02-28")).rows.Keys);

		// The range ends on 9 May, before the 10 May date, so 'Построено' returns no rows, not
		// even the 02 and 03 counter rows.
		Assert.Empty((await Pivot(user, $"ЭБ/Построено/{y}-01-01/{y}-05-09")).rows);
	}

	[Fact]
	public async Task RolesGateTheFieldsAndValuesAndUnsupportedValuesAreRejected()
	{
		var y = Year();
		var w = DrilledWell(y);
		var range = $"{y}-01-01/{y}-01-31";
		var fin = new[] { "sapTotalCost", "dcPlanCost", "dcFactCost" };
		var phys = new[] { "penetration", "balanceDuration", "npvDuration", "incidentDuration", "incidentCount", "drilledCount", "buildedCount", "enteredCount" };

		var (physFields, physRows) = await Pivot(Reader(Data.PhysicReader), "ЭБ/Начато/" + range);
		Assert.Empty(physFields.Intersect(fin));
		// A physics reader gets all eight physics fields and no finance ones.
		Assert.Equal(8, physFields.Intersect(phys).Count());
		// Finance values still come in the rows for that reader, but as 0 and nulls instead of the
		// stored amounts.
		Assert.Equal(new[] { 0.0, double.NaN, double.NaN }, Ns(physRows.Values.Single(), fin));
		Assert.Equal(110, N(physRows.Values.Single(), "penetration"));

		var (finFields, finRows) = await Pivot(Reader(Data.FinReader), "ЭБ/Начато/" + range);
		Assert.Empty(finFields.Intersect(phys));
		Assert.Equal(3, finFields.Intersect(fin).Count());
		Assert.Equal(new[] { 1000.0, 500, 200 }, Ns(finRows[$"{w.Name} {y}-01"], fin));
		// For a finance-only reader every physics value is 0, not the stored 110 m.
		Assert.All(phys, f => Assert.Equal(0, N(finRows.Values.Single(), f)));

		// The ЗБС kind returns no rows for this data.
		Assert.Empty((await Pivot(Reader(Data.PhysicReader, Data.FinReader), "ЗБС/Начато/" + range)).rows);
		var client = Site.Client(Reader(Data.PhysicReader));
		// 'Well' as the kind gives 400, while an unknown mode such as 'Забурено' gives 404.
		Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/dailycost/pivot/Well/Начато/" + range)).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/dailycost/pivot/ЭБ/Забурено/" + range)).StatusCode);
	}
}
