/*
 * Covers the ru plan API over rows inserted directly into CRS_v_drill_plan and
 * CRS_v_drill_plan_well. The tests check the plan list with publisher display names, one plan with
 * its wells, the xlsx report, PUT of the review status under role rules, and the planned-well
 * list. A reader with only the ДЗО-1 role sees Dzo1 plans and gets 404 for others, while head
 * office and Admin users also see other companies' plans. Approved comes from a DO user of the
 * plan's company and Accepted from head office. None is accepted from a user with the Admin role
 * and refused for head office alone.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Планы бурения: список, план, книга Excel, статус рассмотрения, планируемые скважины.</summary>
public class PlanTests
{
	/// <summary>
	/// Role names used by the status rules; a HeadOffice user without Acceptor is refused.
	/// </summary>
	const string Acceptor = "Планирование: согласование";
	const string DoUser = "Пользователь ДО";
	const string HeadOffice = "Головной офис";

	/// <summary>План ДЗО (статус reviewStatus, опубликовал publisher) и его скважины (id, имя).</summary>
	static Guid AddPlan(Guid dzo, string publisher = null, int? status = null, params (Guid id, string name)[] wells)
	{
		// A null status leaves reviewStatus null, the unreviewed state that an admin's None also
		// produces.
		var plan = Guid.NewGuid();
		Site.Sql("wellsite", "INSERT INTO \"CRS_v_drill_plan\"(dbid, \"uidCompany\", \"companyName\", name, date1, user1, \"reviewStatus\") VALUES (@p0, @p1, 'ДЗО', @p2, '2026-01-15', @p3, @p4)",
			plan, dzo, Site.Unique("План "), publisher, status);
		foreach (var (id, name) in wells)
			Site.Sql("wellsite", "INSERT INTO \"CRS_v_drill_plan_well\"(dbid, \"uidPlan\", \"uidLocality\", \"localityName\", \"uidCluster\", \"clusterName\", \"uidWell\", \"wellName\", \"dn7Type\") VALUES (@p0, @p1, @p2, 'М', @p2, 'К', @p3, @p4, 2)",
				Guid.NewGuid(), plan, Guid.Empty, id, name);
		return plan;
	}

	/// <summary>
	/// Sends the status by name; the stored reviewStatus is numeric (Approved 1, Accepted 2, None
	/// null).
	/// </summary>
	static Task<HttpResponseMessage> Put(string user, Guid plan, string status) =>
		Site.Client(user).PutAsync($"api/ru/plan/{plan}", new StringContent(JsonSerializer.Serialize(new { PlanStatus = status }), Encoding.UTF8, "application/json"));

	static object Review(Guid plan, string column) => Site.Sql("wellsite", $"SELECT \"{column}\" FROM \"CRS_v_drill_plan\" WHERE dbid = @p0", plan);

	[Fact]
	public async Task ListGivesVisiblePlansWithDisplayNames()
	{
		var publisher = Data.User();
		var plan1 = AddPlan(Data.Dzo1, publisher);
		// A publisher name with no user behind it is returned unchanged as the display name.
		var plan2 = AddPlan(Data.Dzo2, "нет-такого");

		var all = (await Site.Json(await Site.Client(Data.User((HeadOffice, null))).GetAsync("api/ru/plan"))).EnumerateArray().ToDictionary(f => f.GetProperty("Id").GetGuid());
		// A known publisher is shown by display name, which for test users is 'Имя ' + login.
		Assert.Equal("Имя " + publisher, all[plan1].GetProperty("DzoPublisherName").GetString());
		Assert.Equal("нет-такого", all[plan2].GetProperty("DzoPublisherName").GetString());

		var dzo1 = (await Site.Json(await Site.Client(Data.User(("ДЗО-1", Data.Dzo1))).GetAsync("api/ru/plan"))).EnumerateArray().Select(f => f.GetProperty("Id").GetGuid()).ToArray();
		Assert.Contains(plan1, dzo1);
		Assert.DoesNotContain(plan2, dzo1);
	}

	[Fact]
	public async Task OnePlanWithItsWellsOr404()
	{
		var well = Guid.NewGuid();
		var plan = AddPlan(Data.Dzo2, null, 1, (well, "101"));
		// PlanStatus is the stored number, and Wells lists each uidWell as PlannedWellId.
		var item = await Site.Json(await Site.Client(Data.User((Data.Admin, null))).GetAsync($"api/ru/plan/{plan}"));
		Assert.Equal(1, item.GetProperty("PlanStatus").GetInt32());
		Assert.Equal(Data.Dzo2, item.GetProperty("DzoId").GetGuid());
		var w = Assert.Single(item.GetProperty("Wells").EnumerateArray());
		Assert.Equal(well, w.GetProperty("PlannedWellId").GetGuid());

		// Чужой ДЗО и неизвестный план — 404
		var dzo1 = Site.Client(Data.User(("ДЗО-1", Data.Dzo1)));
		// A plan of another company answers 404, the same as a plan that does not exist.
		Assert.Equal(HttpStatusCode.NotFound, (await dzo1.GetAsync($"api/ru/plan/{plan}")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await dzo1.GetAsync($"api/ru/plan/{Guid.NewGuid()}")).StatusCode);
	}

	[Fact]
	public async Task ReportIsAWorkbookWithTheWellsOr404()
	{
		var wellName = Site.Unique("скв");
		var plan = AddPlan(Data.Dzo1, null, null, (Guid.NewGuid(), wellName));
		var client = Site.Client(Data.User((Data.Admin, null)));
		var response = await client.GetAsync($"api/ru/plan/report?planId={plan}");
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		Assert.Equal("Планирование.xlsx", Uri.UnescapeDataString(response.Content.Headers.ContentDisposition.FileName));
		using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
		// An xlsx is a zip; the well name and the text 'ГС' must both be in its shared string
		// table.
		var strings = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd();
		Assert.Contains(wellName, strings);
		Assert.Contains("ГС", strings);

		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/ru/plan/report?planId={Guid.NewGuid()}")).StatusCode);
	}

	[Fact]
	public async Task PutApprovesThenAcceptsAndWritesTheStages()
	{
		var plan = AddPlan(Data.Dzo1);
		var doUser = Data.User((Acceptor, null), (DoUser, null), ("ДЗО-1", Data.Dzo1));
		// Approval fills the review columns and the stage columns user2/date2 together.
		Assert.Equal(HttpStatusCode.OK, (await Put(doUser, plan, "Approved")).StatusCode);
		Assert.Equal(1, Review(plan, "reviewStatus"));
		Assert.Equal(doUser, Review(plan, "reviewUser"));
		Assert.Equal(doUser, Review(plan, "user2"));
		var reviewed = Review(plan, "reviewDate");
		Assert.IsType<DateTime>(reviewed);
		Assert.IsType<DateTime>(Review(plan, "date2"));

		// Тот же статус ещё раз ничего не пишет
		Assert.Equal(HttpStatusCode.OK, (await Put(doUser, plan, "Approved")).StatusCode);
		// Repeating the same status answers 200 but leaves reviewDate unchanged.
		Assert.Equal(reviewed, Review(plan, "reviewDate"));

		var head = Data.User((Acceptor, null), (HeadOffice, null));
		Assert.Equal(HttpStatusCode.OK, (await Put(head, plan, "Accepted")).StatusCode);
		// Acceptance fills the stage 3 columns and keeps user2 from the approval.
		Assert.Equal(2, Review(plan, "reviewStatus"));
		Assert.Equal(head, Review(plan, "user3"));
		Assert.Equal(doUser, Review(plan, "user2"));
		Assert.IsType<DateTime>(Review(plan, "date3"));
	}

	[Fact]
	public async Task PutStatusRules()
	{
		var plan = AddPlan(Data.Dzo1, null, 1);
		var doUser = Data.User((Acceptor, null), (DoUser, null), ("ДЗО-1", Data.Dzo1));
		var head = Data.User((Acceptor, null), (HeadOffice, null));
		// A DO user cannot accept, head office cannot reset to None, and HeadOffice without
		// Acceptor cannot accept; each gets 401, while an unknown plan gets 404.
		Assert.Equal(HttpStatusCode.Unauthorized, (await Put(doUser, plan, "Accepted")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Put(head, plan, "None")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Put(Data.User((HeadOffice, null)), plan, "Accepted")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await Put(head, Guid.NewGuid(), "Accepted")).StatusCode);
		// None of the refused calls changed the stored status or reviewUser.
		Assert.Equal(1, Review(plan, "reviewStatus"));
		Assert.Equal(DBNull.Value, Review(plan, "reviewUser"));

		// Администратор снимает статус: None хранится как null
		var admin = Data.User((Acceptor, null), (HeadOffice, null), (Data.Admin, null));
		Assert.Equal(HttpStatusCode.OK, (await Put(admin, plan, "None")).StatusCode);
		Assert.Equal(DBNull.Value, Review(plan, "reviewStatus"));
		Assert.Equal(admin, Review(plan, "reviewUser"));
	}

	[Fact]
	public async Task PlannedWellsLeaveOutUnreviewedPlansAndDuplicates()
	{
		var (shared, draft) = (Guid.NewGuid(), Guid.NewGuid());
		// The same well in an approved (1) and an accepted (2) plan must appear once; the well of
		// the unreviewed plan must not appear.
		AddPlan(Data.Dzo2, null, 1, (shared, "201"));
		AddPlan(Data.Dzo2, null, 2, (shared, "201"));
		AddPlan(Data.Dzo2, null, null, (draft, "202"));
		var wells = (await Site.Json(await Site.Client(Data.User((HeadOffice, null))).GetAsync("api/ru/drillplan/well"))).EnumerateArray().ToArray();
		var row = Assert.Single(wells, f => f.GetProperty("PlannedWellId").GetGuid() == shared);
		// The stored dn7Type 2 is returned by name as 'Wellsight'.
		Assert.Equal("Wellsight", row.GetProperty("Dn7WellType").GetString());
		Assert.Equal(Data.Dzo2, row.GetProperty("PlanDzoId").GetGuid());
		Assert.DoesNotContain(wells, f => f.GetProperty("PlannedWellId").GetGuid() == draft);
	}
}
