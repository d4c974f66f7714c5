/*
 * Integration tests for the dashboard mailing API (profiles, per-user and per-profile settings,
 * the list due in a time window) and for the company rating API (stored values, their merge,
 * access limits and calculated values). Settings and ratings are written by POST and then read
 * back through the API and straight from the udpsys and wellsite databases. The rating tests
 * insert their own parameters and use new ids or a random year, so the assertions only look at
 * rows this run created.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Рассылка дашбордов (профили, настройки пользователя и профиля, список на интервал) и рейтинг ДЗО.</summary>
public class DashboardTests
{
	/// <summary>
	/// One administrator user created once for the class and used wherever access rules are not the
	/// point of the test.
	/// </summary>
	static readonly string Admin = Data.User((Data.Admin, null));

	/// <summary>
	/// Sends body as JSON; a null user goes to Site.Client as is, which the unauthorized checks
	/// rely on.
	/// </summary>
	static Task<HttpResponseMessage> Post(string user, string url, object body) =>
		Site.Client(user).PostAsync(url, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));

	/// <summary>
	/// Looks up the numeric id the settings URLs and mailing rows use for a user name.
	/// </summary>
	static int UserId(string name) => (int)Site.Sql("udpsys", "SELECT id FROM \"udp_Users\" WHERE name = @p0", name);

	/// <summary>
	/// Profile names are unique per test run because of Site.Unique.
	/// </summary>
	static int ProfileId(string name) => (int)Site.Sql("udpsys", "SELECT id FROM \"udp_Profiles\" WHERE name = @p0", name);

	/// <summary>Настройка рассылки: отчёт, время через «;», периодичность.</summary>
	static object Item(int report, string times, int frequency = 0) => new { Report = report, Times = times, Frequency = frequency };

	[Fact]
	public async Task ProfilesWithCompanyListTheirUsers()
	{
		// The company profile (named company, bound to Dzo1) is shared by both users, while the
		// role profile has no company.
		var (company, role) = (Site.Unique("ДЗО "), Site.Unique("Роль "));
		var (u1, u2) = (Data.User((company, Data.Dzo1), (role, null)), Data.User((company, Data.Dzo1)));

		var profiles = (await Site.Json(await Site.Client(Admin).GetAsync("api/dashboard/profiles"))).EnumerateArray().ToArray();
		var profile = profiles.Single(f => f.GetProperty("Id").GetInt32() == ProfileId(company));
		Assert.Equal(company, profile.GetProperty("Name").GetString());
		// The users of the profile are compared after sorting by id, so the response order does
		// not matter.
		Assert.Equal(new[] { UserId(u1), UserId(u2) }, profile.GetProperty("Users").EnumerateArray().Select(f => f.GetProperty("Id").GetInt32()).Order());
		// A profile without a company is not listed at all.
		Assert.DoesNotContain(profiles, f => f.GetProperty("Id").GetInt32() == ProfileId(role));
	}

	[Fact]
	public async Task SettingsKeepOnlyItemsWithTimesAndDeleteWhenNoneLeft()
	{
		var profile = Site.Unique("ДЗО ");
		var user = Data.User((profile, Data.Dzo2));
		// The same sequence runs once for user settings and once for profile settings.
		foreach (var url in new[] { $"api/dashboard/settings/User/{UserId(user)}", $"api/dashboard/settings/Profile/{ProfileId(profile)}" })
		{
			var empty = await Site.Client(Admin).GetAsync(url);
			Assert.Equal(HttpStatusCode.OK, empty.StatusCode);
			// With no settings the endpoint answers 200 with an empty body, not an empty array.
			Assert.Equal("", await empty.Content.ReadAsStringAsync());

			(await Post(Admin, url, new[] { Item(0, "08:00;17:30", 1), Item(1, ""), Item(2, null) })).EnsureSuccessStatusCode();
			// Items with an empty or null Times are dropped on save; only report 0 is stored.
			Assert.Equal("[{\"Report\":0,\"Times\":\"08:00;17:30\",\"Frequency\":1}]", (await Site.Json(await Site.Client(Admin).GetAsync(url))).GetRawText());

			(await Post(Admin, url, new[] { Item(0, ""), Item(2, "09:15", 3) })).EnsureSuccessStatusCode();
			// Each POST replaces the whole set: report 0 disappears although it was stored before.
			Assert.Equal("[{\"Report\":2,\"Times\":\"09:15\",\"Frequency\":3}]", (await Site.Json(await Site.Client(Admin).GetAsync(url))).GetRawText());

			(await Post(Admin, url, new[] { Item(2, "") })).EnsureSuccessStatusCode();
			// When every posted item lacks times, reading back returns the empty body again.
			Assert.Equal("", await (await Site.Client(Admin).GetAsync(url)).Content.ReadAsStringAsync());
		}
		// No rows for either the user or the profile are left in the table.
		Assert.Equal(0L, Site.Sql("udpsys", "SELECT count(*) FROM \"udp_DashboardMailingSettings\" WHERE \"idUser\" = @p0 OR \"idProfile\" = @p1", UserId(user), ProfileId(profile)));
	}

	[Fact]
	public async Task MailingListsItemsWithATimeInTheHalfOpenWindow()
	{
		var profile = Site.Unique("ДЗО ");
		var (u1, u2) = (UserId(Data.User((profile, Data.Dzo1))), UserId(Data.User()));
		var p = ProfileId(profile);
		// секунды окна — свои у каждого прогона
		var start = new TimeSpan(3, 0, Random.Shared.Next(0, 3000));
		string At(int seconds) => (start + TimeSpan.FromSeconds(seconds)).ToString(@"hh\:mm\:ss");
		(await Post(Admin, $"api/dashboard/settings/User/{u1}", new[] { Item(0, At(0), 1), Item(1, At(2)), Item(2, At(-1) + ";23:00") })).EnsureSuccessStatusCode();
		(await Post(Admin, $"api/dashboard/settings/Profile/{p}", new[] { Item(2, "23:00;" + At(1), 3) })).EnsureSuccessStatusCode();
		(await Post(Admin, $"api/dashboard/settings/User/{u2}", new[] { Item(1, At(2)) })).EnsureSuccessStatusCode();

		// Rows from other tests can fall in the window, so only this run's two users and profile
		// are kept, and the raw JSON is sorted for a stable comparison.
		var items = (await Site.Json(await Site.Client(Admin).GetAsync($"api/dashboard/mailing?startTime={At(0)}&endTime={At(2)}"))).EnumerateArray()
			.Where(f => f.GetProperty("UserId").ToString() == u1.ToString() || f.GetProperty("UserId").ToString() == u2.ToString() || f.GetProperty("RoleId").ToString() == p.ToString())
			.Select(f => f.GetRawText()).Order();
		// At(0) and At(1) are inside the window, At(2) is at its end and At(-1) before its start,
		// so the 23:00 times and both At(2) items are left out.
		Assert.Equal(new[]
		{
			$"{{\"Report\":0,\"Frequency\":1,\"UserId\":{u1},\"RoleId\":null}}",
			$"{{\"Report\":2,\"Frequency\":3,\"UserId\":null,\"RoleId\":{p}}}",
		}, items);
	}

	/// <summary>
	/// Drill-type id passed to Param; AddDrilling sets the same value as a well work's type.
	/// </summary>
	static readonly Guid Eb = Guid.Parse("C14EED9F-E6E2-49ED-829E-7968664A6151");

	/// <summary>Показатель рейтинга: код показателя сводной и вид бурения.</summary>
	static Guid Param(string measure, Guid drillType)
	{
		// Inserts a rating parameter whose name and measure are both the measure code.
		var id = Guid.NewGuid();
		Site.Sql("wellsite", "INSERT INTO \"CRS_dzo_rating_param\"(dbid, name, measure, \"uidDrillType\") VALUES (@p0, @p1, @p1, @p2)", id, measure, drillType);
		return id;
	}

	/// <summary>
	/// Period is sent as a date string; Ratings formats it back as yyyy-MM-dd for its keys.
	/// </summary>
	static object Rating(Guid dzo, Guid param, string period, double? value) => new { DzoId = dzo, ParamId = param, Period = period, Value = value };

	/// <summary>Значения ответа по показателям params: "ДЗО показатель период" → значение.</summary>
	static Dictionary<string, double?> Ratings(JsonElement items, params Guid[] parameters) => items.EnumerateArray()
		.Where(f => parameters.Contains(f.GetProperty("ParamId").GetGuid()))
		.ToDictionary(f => $"{f.GetProperty("DzoId").GetGuid()} {f.GetProperty("ParamId").GetGuid()} {f.GetProperty("Period").GetDateTime():yyyy-MM-dd}",
			f => f.GetProperty("Value").ValueKind == JsonValueKind.Null ? (double?)null : f.GetProperty("Value").GetDouble());

	/// <summary>
	/// The merge key is company, parameter and period: the March value for Dzo1 and p1 goes from 1
	/// to 5, and April keeps 2.
	/// </summary>
	[Fact]
	public async Task RatingMergeReplacesTheValueOfTheSameCompanyParameterAndPeriod()
	{
		var (p1, p2) = (Guid.NewGuid(), Guid.NewGuid());
		(await Post(Admin, "api/dzo_rating", new[] { Rating(Data.Dzo1, p1, "2030-03-01", 1), Rating(Data.Dzo1, p1, "2030-04-01", 2) })).EnsureSuccessStatusCode();
		// The POST answers with the stored ratings after the merge, not just the posted rows.
		var merged = await Site.Json(await Post(Admin, "api/dzo_rating", new[] { Rating(Data.Dzo1, p1, "2030-03-01", 5), Rating(Data.Dzo1, p2, "2030-03-01", null), Rating(Data.Dzo2, p1, "2030-03-01", 7) }));

		var expected = new Dictionary<string, double?>
		{
			[$"{Data.Dzo1} {p1} 2030-03-01"] = 5,
			[$"{Data.Dzo1} {p1} 2030-04-01"] = 2,
			[$"{Data.Dzo1} {p2} 2030-03-01"] = null,
			[$"{Data.Dzo2} {p1} 2030-03-01"] = 7,
		};
		// Ratings keeps only p1 and p2, so rows left by other tests do not change the comparison.
		Assert.Equal(expected, Ratings(merged, p1, p2));
		Assert.Equal(expected, Ratings(await Site.Json(await Site.Client(Admin).GetAsync("api/dzo_rating")), p1, p2));
		// Four rows after both posts shows the replacement updated the March row instead of adding
		// a fifth.
		Assert.Equal(4L, Site.Sql("wellsite", "SELECT count(*) FROM \"CRS_dzo_rating\" WHERE \"uidParam\" IN (@p0, @p1)", p1, p2));
	}

	[Fact]
	public async Task RatingIsLimitedToTheCompaniesOfTheUser()
	{
		var p = Guid.NewGuid();
		// A user whose only profile is bound to Dzo2, so the rating API limits this user to Dzo2.
		var dzo2 = Data.User(("ДЗО " + Data.Dzo2, Data.Dzo2));
		(await Post(Admin, "api/dzo_rating", new[] { Rating(Data.Dzo1, p, "2030-03-01", 1) })).EnsureSuccessStatusCode();

		// The Dzo1 row in this post is not applied; the response holds only the Dzo2 value.
		var merged = await Site.Json(await Post(dzo2, "api/dzo_rating", new[] { Rating(Data.Dzo1, p, "2030-03-01", 9), Rating(Data.Dzo2, p, "2030-03-01", 3) }));
		Assert.Equal(new Dictionary<string, double?> { [$"{Data.Dzo2} {p} 2030-03-01"] = 3 }, Ratings(merged, p));
		Assert.Equal(new Dictionary<string, double?> { [$"{Data.Dzo2} {p} 2030-03-01"] = 3 }, Ratings(await Site.Json(await Site.Client(dzo2).GetAsync("api/dzo_rating")), p));
		// Checked in the database: the Dzo1 value posted by the admin is still 1.
		Assert.Equal(1.0, Site.Sql("wellsite", "SELECT value FROM \"CRS_dzo_rating\" WHERE \"uidParam\" = @p0 AND \"uidDzo\" = @p1", p, Data.Dzo1));

		var calc = $"api/dzo_rating_calc_val/{Data.Dzo1}/2030-03-01/2030-03-31?pid={Param("penetration", Eb)}";
		// Calculating Dzo1 values as a Dzo2 user gives an empty array rather than an error.
		Assert.Equal(0, (await Site.Json(await Site.Client(dzo2).GetAsync(calc))).GetArrayLength());
		// Without a user, reading, posting and calculating all answer 401.
		foreach (var response in new[] { Site.Client().GetAsync("api/dzo_rating"), Post(null, "api/dzo_rating", new object[0]), Site.Client().GetAsync(calc) })
			Assert.Equal(HttpStatusCode.Unauthorized, (await response).StatusCode);
	}

	/// <summary>
	/// Sums for Dzo1 over March: penetration is 100 + 20 = 120 from w1 only, since w2's operations
	/// fall on April 1 and February 28 and other belongs to Dzo2.
	/// </summary>
	[Fact]
	public async Task CalculationSumsTheMeasuresOfTheCompanyWellsInThePeriod()
	{
		// A random year keeps this run's wells apart from rows of other runs in the same period.
		var y = Random.Shared.Next(2200, 9000);
		// drilledCount uses the drilling end: w1 ends March 20, inside the period, and w2 ends
		// April 2, outside it, giving 1.
		var (w1, w2, other) = (Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y, 3, 20)), Data.AddWell(Data.Dzo1, drillEnd: new DateTime(y, 4, 2)), Data.AddWell(Data.Dzo2));
		Data.AddDrilling(w1, new DateTime(y, 3, 10), 100, 86400);
		// Starts at 23:00 on the last day of the period and is still counted: 86400 s plus 43200 s
		// is 1.5 days of balance time.
		Data.AddDrilling(w1, new DateTime(y, 3, 31, 23, 0, 0), 20, 43200);
		Data.AddDrilling(w2, new DateTime(y, 4, 1), 40, 0);
		Data.AddDrilling(w2, new DateTime(y, 2, 28), 5, 0);
		Data.AddDrilling(other, new DateTime(y, 3, 15), 70, 0);
		var zbs = Guid.Parse("9F7FB794-7A94-47FA-BDBC-0DF73E72BBE6");
		// The second penetration parameter uses a different drill type from the wells, whose type
		// AddDrilling sets to Eb, so its sum is 0.
		var (pen, time, drilled, penZbs, unknown, sap) = (Param("penetration", Eb), Param("balanceDuration", Eb), Param("drilledCount", Eb), Param("penetration", zbs), Param("nosuch", Eb), Param("sapTotalCost", Eb));
		// без роли финансов финансовый показатель не считается
		var reader = Data.User(("ДЗО " + Data.Dzo1, Data.Dzo1), (Data.PhysicReader, null));

		// The random pid matches no parameter and is not in the answer; the unknown measure and
		// sapTotalCost are also absent for this reader.
		var values = Ratings(await Site.Json(await Site.Client(reader).GetAsync(
			$"api/dzo_rating_calc_val/{Data.Dzo1}/{y}-03-01/{y}-03-31?pid={pen}&pid={time}&pid={drilled}&pid={penZbs}&pid={unknown}&pid={sap}&pid={Guid.NewGuid()}")),
			pen, time, drilled, penZbs, unknown, sap);
		// Doubled braces keep {0} as a placeholder for string.Format below.
		var at = $"{Data.Dzo1} {{0}} {y}-03-01";
		Assert.Equal(new Dictionary<string, double?>
		{
			[string.Format(at, pen)] = 120,
			[string.Format(at, time)] = 1.5,
			[string.Format(at, drilled)] = 1,
			[string.Format(at, penZbs)] = 0,
		}, values);
	}
}
