/*
 * Checks caller identity and auditing. api/user reports the roles and company ids of a user built
 * from role/company pairs. Anonymous, unknown, expired and profile-less callers get 401 from
 * protected endpoints. The test also checks the udp_Log rows written by api/log and by the
 * authentication service's GetUser. LogRows polls the log table, so a row written shortly after
 * the response is still found.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Кто вызывает, его роли, доступ к компаниям и журнал аудита.</summary>
public class IdentityTests
{

	[Fact]
	public async Task UserInfoGivesRolesAndAnonymousGets401()
	{
		// The pair with a null company adds a plain role; the ДЗО-1 pair adds that role and makes
		// Dzo1 the single company in the answer.
		var user = Data.User((Data.PhysicReader, null), ("ДЗО-1", Data.Dzo1));
		var info = await Site.Json(await Site.Client(user).GetAsync("api/user"));
		Assert.Equal(user, info.GetProperty("name").GetString());
		Assert.Equal("Имя " + user, info.GetProperty("displayName").GetString());
		// Both sides are sorted first, so the order of roles in the response is not part of what
		// is checked.
		Assert.Equal(new[] { Data.PhysicReader, "ДЗО-1" }.OrderBy(f => f), info.GetProperty("roles").EnumerateArray().Select(f => f.GetString()).OrderBy(f => f));
		Assert.Equal(new[] { Data.Dzo1 }, info.GetProperty("companies").EnumerateArray().Select(f => f.GetGuid()));

		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client().GetAsync("api/user")).StatusCode);
	}

	static StringContent Body(object value) => new(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");

	/// <summary>
	/// Polls up to 50 times, 100 ms apart (about 5 s), and returns the first non-empty result; an
	/// empty array means nothing arrived in time, which then fails Assert.Single in the callers.
	/// </summary>
	static async Task<(string msg, int module)[]> LogRows(string user)
	{
		for (var i = 0; i < 50; i++)
		{
			using var cn = Site.Db("udpsys");
			using var cmd = new Npgsql.NpgsqlCommand("SELECT l.\"msgText\", l.\"idModule\" FROM \"udp_Log\" l WHERE l.\"userName\" = @p0 ORDER BY l.id", cn);
			cmd.Parameters.AddWithValue("p0", user);
			using var r = cmd.ExecuteReader();
			var rows = new List<(string, int)>();
			while (r.Read()) rows.Add((r.GetString(0), r.GetInt32(1)));
			if (rows.Count > 0) return rows.ToArray();
			await Task.Delay(100);
		}
		return [];
	}

	[Fact]
	public async Task PostLogWritesTheMessageAndLogoffTheFixedText()
	{
		var web = Guid.Parse("8A83D981-0196-4207-9856-2E17383686CB");
		var user = Data.User((Data.PhysicReader, null));
		var client = Site.Client(user);
		(await client.PostAsync("api/log", Body(new { EventType = 1, AppID = web, Message = "Открыт отчёт" }))).EnsureSuccessStatusCode();
		var rows = await LogRows(user);
		Assert.Equal("Открыт отчёт", Assert.Single(rows).msg);
		// The logged module id is the id of the udp_Modules row whose idf equals the posted AppID.
		Assert.Equal(Site.Sql("udpsys", "SELECT id FROM \"udp_Modules\" WHERE idf = @p0", web), rows[0].module);

		var other = Data.User((Data.PhysicReader, null));
		(await Site.Client(other).PostAsync("api/log", Body(new { EventType = 0, AppID = web, Message = "игнорируется" }))).EnsureSuccessStatusCode();
		Assert.Equal($"Пользователь [{other}] вышел из системы.", Assert.Single(await LogRows(other)).msg);

		var unknown = Site.Unique("nobody");
		// A name not made through Data.User gets 401 even for a well-formed log post.
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(unknown).PostAsync("api/log", Body(new { EventType = 1, AppID = web, Message = "x" }))).StatusCode);
	}

	[Fact]
	public async Task ExpiredUserAndUserWithoutProfilesAreNotAuthorized()
	{
		// The Admin role is paired with yesterday's date, so this case checks that the date alone
		// is enough to deny access.
		var expired = Data.User(DateTime.Today.AddDays(-1), (Data.Admin, null));
		var none = Data.User();
		foreach (var user in new[] { expired, none, Site.Unique("nobody") })
		{
			Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(user).GetAsync("api/ru/company")).StatusCode);
			// api/user still answers these callers, but with an empty role list.
			Assert.Empty((await Site.Json(await Site.Client(user).GetAsync("api/user"))).GetProperty("roles").EnumerateArray());
		}
	}

	[Fact]
	public async Task AuthenticationServiceGetUserForKnownAndUnknownUser()
	{
		const string url = "Services/WSReport-Web-Services-AuthenticationService.svc/json/GetUser";
		var user = Data.User((Data.FinReader, null));
		var known = await Site.Json(await Site.Client(user).GetAsync(url));
		Assert.Equal(user, known.GetProperty("Name").GetString());
		Assert.Equal(Data.FinReader, Assert.Single(known.GetProperty("Roles").EnumerateArray()).GetString());
		// A successful GetUser also writes the login message for that user to udp_Log.
		Assert.Equal($"Пользователь [{user}] вошел в систему.", Assert.Single(await LogRows(user)).msg);

		var unknown = await Site.Json(await Site.Client(Site.Unique("nobody")).GetAsync(url));
		// An unknown caller is answered with an empty Name and an empty Roles array.
		Assert.Equal("", unknown.GetProperty("Name").GetString());
		Assert.Empty(unknown.GetProperty("Roles").EnumerateArray());
	}
}
