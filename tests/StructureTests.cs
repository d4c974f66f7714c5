/*
 * Checks the company, structure and reference-data endpoints of the running site. Most tests check
 * that answers are cut down to the companies in the caller's profiles, while an admin sees more.
 * Tests add wells with chosen drilling periods, then compare the returned trees and lists by id.
 * Get fails the test on any non-success status, so the one refusal check calls Site.Client
 * directly.
 */
using System.Net;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Компании, структура ДЗО и справочники, ограниченные компаниями профилей пользователя.</summary>
public class StructureTests
{
	static async Task<JsonElement> Get(string user, string url) => await Site.Json(await Site.Client(user).GetAsync(url));

	/// <summary>
	/// The datatype endpoints return ids as uppercase strings, so Guids are turned into that form
	/// before comparing.
	/// </summary>
	static string Id(Guid id) => id.ToString().ToUpperInvariant();

	[Fact]
	public async Task CompaniesOverApiAndOData()
	{
		var user = Data.User((Data.PhysicReader, null));
		var all = await Get(user, "api/ru/company");
		// The company list is not limited by profile: a reader with no company still sees Dzo2.
		Assert.Contains(all.EnumerateArray(), f => f.GetProperty("dbid").GetGuid() == Data.Dzo2);
		var filtered = await Get(user, "odata/Company?$filter=name eq 'ДЗО-2'");
		// The OData answer wraps its rows in "value", and the $filter on the name leaves exactly
		// one company.
		Assert.Equal(Data.Dzo2, Assert.Single(filtered.GetProperty("value").EnumerateArray()).GetProperty("dbid").GetGuid());
	}

	[Fact]
	public async Task StructureAndDataTypesShowOnlyTheCompaniesOfTheProfiles()
	{
		var now = DateTime.Now;
		// drilling1 started five days ago and has no end. finished1 ran from 30 to 10 days ago.
		// drilling2 started five days ago in the other company.
		var drilling1 = Data.AddWell(Data.Dzo1, now.AddDays(-5));
		var finished1 = Data.AddWell(Data.Dzo1, now.AddDays(-30), now.AddDays(-10));
		var drilling2 = Data.AddWell(Data.Dzo2, now.AddDays(-5));
		var user = Data.User(("ДЗО-1", Data.Dzo1));
		var admin = Data.User((Data.Admin, null));

		var nodes = (await Get(user, "api/ru/company_structure")).EnumerateArray().ToArray();
		// The root node is returned with an empty uidParent string rather than null.
		Assert.Equal("", nodes.Single(f => f.GetProperty("dbid").GetString() == Data.Root.ToString()).GetProperty("uidParent").GetString());
		var structure = nodes.Select(f => f.GetProperty("dbid").GetString()).ToArray();
		Assert.Contains(drilling1.WellId.ToString(), structure);
		Assert.Contains(drilling1.Cluster.ToString(), structure);
		Assert.Contains(Data.Dzo1.ToString(), structure);
		// A Dzo1 user's structure lacks the Dzo2 well, while the admin's structure includes it.
		Assert.DoesNotContain(drilling2.WellId.ToString(), structure);
		Assert.Contains(drilling2.WellId.ToString(), (await Get(admin, "api/ru/company_structure")).EnumerateArray().Select(f => f.GetProperty("dbid").GetString()));

		var type10 = (await Get(user, "api/datatype_10")).GetProperty("json").GetProperty("sub").EnumerateArray().Select(f => f.GetProperty("objUID").GetString());
		// The Dzo1 user gets only Dzo1 under "sub", while the admin gets two entries.
		Assert.Equal(new[] { Id(Data.Dzo1) }, type10);
		Assert.Equal(2, (await Get(admin, "api/datatype_10")).GetProperty("json").GetProperty("sub").GetArrayLength());

		var type9 = (await Get(user, "api/datatype_9")).EnumerateArray().ToArray();
		Assert.Equal(Id(Data.Dzo1), Assert.Single(type9).GetProperty("data_id").GetString());
		// Walks json, then localities, clusters and wells, down to each well's gtmUid.
		var wells9 = type9[0].GetProperty("json").EnumerateArray().SelectMany(d => d.GetProperty("localities").EnumerateArray())
			.SelectMany(l => l.GetProperty("clusters").EnumerateArray()).SelectMany(c => c.GetProperty("wells").EnumerateArray())
			.Select(w => w.GetProperty("gtmUid").GetString()).ToArray();
		Assert.Contains(Id(drilling1.Gtm), wells9);
		// Type 9 lists finished wells as well as drilling ones.
		Assert.Contains(Id(finished1.Gtm), wells9);

		var type8 = (await Get(user, "api/datatype_8")).EnumerateArray().ToArray();
		Assert.Equal(8, Assert.Single(type8).GetProperty("data_type").GetInt32());
		var wells8 = type8[0].GetProperty("json").EnumerateArray().SelectMany(d => d.GetProperty("localities").EnumerateArray())
			.SelectMany(l => l.GetProperty("clusters").EnumerateArray()).SelectMany(c => c.GetProperty("wells").EnumerateArray())
			.Select(w => w.GetProperty("gtmUid").GetString()).ToArray();
		Assert.Contains(Id(drilling1.Gtm), wells8);
		// Type 8 leaves out the well that ended ten days ago and the well of Dzo2.
		Assert.DoesNotContain(Id(finished1.Gtm), wells8);
		Assert.DoesNotContain(Id(drilling2.Gtm), wells8);
	}

	[Fact]
	public async Task ActiveWellsCountCountsAllCompanies()
	{
		var user = Data.User(("ДЗО-1", Data.Dzo1));
		// The count is read before and after adding wells, so rows left by other tests do not
		// matter.
		var before = (await Get(user, "api/active-wells-count")).GetInt32();
		Data.AddWell(Data.Dzo2, DateTime.Now.AddDays(-3));
		Data.AddWell(Data.Dzo2, DateTime.Now.AddDays(-30), DateTime.Now.AddDays(-1));
		Data.AddWell(Data.Dzo1, DateTime.Now.AddDays(3));
		// Of the three new wells, only the Dzo2 well started three days ago counts. It counts even
		// though the user holds only Dzo1. The well that ended yesterday and the Dzo1 well
		// starting in three days are not counted.
		Assert.Equal(before + 1, (await Get(user, "api/active-wells-count")).GetInt32());
	}

	[Fact]
	public async Task RefAttributesAndRefData()
	{
		var user = Data.User((Data.PhysicReader, null));
		var attributes = (await Get(user, "api/ref_attribute")).EnumerateArray().ToArray();
		var dzo = attributes.Single(f => f.GetProperty("name").GetString() == "CompanyName");
		Assert.Equal("ДЗО", dzo.GetProperty("caption").GetString());
		Assert.Equal("Атрибуты скважины", dzo.GetProperty("group").GetString());
		// GtmId is not offered as an attribute.
		Assert.DoesNotContain(attributes, f => f.GetProperty("name").GetString() == "GtmId");
		var refData = await Get(user, "api/ref_data");
		// ref_data repeats the attribute list of ref_attribute.
		Assert.Equal(attributes.Length, refData.GetProperty("refAttributes").GetArrayLength());
		Assert.Equal(9, refData.GetProperty("refData2").GetArrayLength());
	}

	[Fact]
	public async Task DictionariesOfCategoriesAndHorizons()
	{
		var user = Data.User((Data.PhysicReader, null));
		var (category, horizon, fieldHorizon, field, locality) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
		Site.Sql("wellsite", "INSERT INTO \"REF_well_category\"(dbid, value) VALUES (@p0, 'Добывающая')", category);
		Site.Sql("wellsite", "INSERT INTO \"REF_geo_horizon\"(dbid, name) VALUES (@p0, 'ЮВ1')", horizon);
		// The field is tied to a locality, and the field-level horizon is tied to the field. The
		// locality lookup below goes through this chain.
		Site.Sql("wellsite", "INSERT INTO \"CRS_ref_field\"(dbid, name, \"uidWSLocality\") VALUES (@p0, 'НГДУ', @p1)", field, locality);
		Site.Sql("wellsite", "INSERT INTO \"CRS_ref_geological_horizon\"(dbid, \"uidField\", value) VALUES (@p0, @p1, 'БС10')", fieldHorizon, field);

		Assert.Contains((await Get(user, "api/ref-well-category")).EnumerateArray(), f => f.GetProperty("Id").GetGuid() == category && f.GetProperty("Value").GetString() == "Добывающая");
		Assert.Contains((await Get(user, "api/ref-geo-horizon")).EnumerateArray(), f => f.GetProperty("Id").GetGuid() == horizon);
		var byLocality = (await Get(user, $"api/ref-geo-horizon/{locality}")).EnumerateArray().ToArray();
		Assert.Equal("БС10", Assert.Single(byLocality).GetProperty("Name").GetString());
		// An unknown locality gives an empty list, not NotFound.
		Assert.Empty((await Get(user, $"api/ref-geo-horizon/{Guid.NewGuid()}")).EnumerateArray());
	}

	[Fact]
	public async Task RefWellGtmIsLimitedByCompanyAndFiltered()
	{
		var mine = Data.AddWell(Data.Dzo1);
		var other = Data.AddWell(Data.Dzo2);
		var user = Data.User(("ДЗО-1", Data.Dzo1));
		// RefWellGtm lists the phases of Dzo1 wells only.
		var all = (await Get(user, "odata/RefWellGtm")).GetProperty("value").EnumerateArray().Select(f => f.GetProperty("Id").GetGuid()).ToArray();
		Assert.Contains(mine.Gtm, all);
		Assert.DoesNotContain(other.Gtm, all);
		// The OData filter on WellName narrows the list to the single phase of that well.
		var one = (await Get(user, $"odata/RefWellGtm?$filter=WellName eq '{mine.Name}'")).GetProperty("value");
		Assert.Equal(mine.Gtm, Assert.Single(one.EnumerateArray()).GetProperty("Id").GetGuid());
	}

	[Fact]
	public async Task UsoiCompanyStructureFromTheShippedWorkbook()
	{
		var user = Data.User((Data.PhysicReader, null));
		// The nodes come from a shipped workbook rather than the database, so the count stays
		// fixed at six.
		var nodes = (await Get(user, "api/ru/usoi/company_structure")).EnumerateArray().ToArray();
		Assert.Equal(6, nodes.Length);
		var field = nodes.Single(f => f.GetProperty("dbid").GetString() == "1112");
		// Node ids and parents are returned as strings such as "1112" under "1111".
		Assert.Equal("1111", field.GetProperty("uidParent").GetString());
		Assert.Equal(Guid.Parse("8b220287-2a60-461e-834c-6a09052514b0"), field.GetProperty("uidType").GetGuid());
		// A user created with no profiles is refused with Unauthorized.
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(Data.User()).GetAsync("api/ru/usoi/company_structure")).StatusCode);
	}
}
