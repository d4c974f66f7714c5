/*
 * Drives the running site over HTTP as users built by Data.User from pairs of a name and an
 * optional id. The tests post agreements to odata/Agreements, then read them through OData
 * queries, the api/agreement endpoints and the .xls report. Stored rows are checked directly in
 * the "wellsite" database with Site.Sql. Add gives every agreement a DocId from Site.Unique, and
 * most tests filter on a contractor or code of their own, so rows left by other tests do not
 * change their results.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using NPOI.HSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Договоры Lotus: список, набор OData, запись по DocId и выгрузка .xls.</summary>
public class AgreementTests
{
	const string Reader = "Договоры: чтение";
	/// <summary>
	/// Poster holds only the reader role, which the server requires before it stores a posted
	/// agreement, as the 401 case below shows.
	/// </summary>
	static readonly string Poster = Data.User((Reader, null));

	static Task<HttpResponseMessage> Post(object body, string user = null) =>
		Site.Client(user ?? Poster).PostAsync("odata/Agreements", new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));

	/// <summary>Договор через POST odata/Agreements; даты — yyyy-MM-dd.</summary>
	static async Task<string> Add(string branch, string contractor, string sign = null, string code = "K1", string service = "Услуга", string start = null, string end = null)
	{
		var id = Site.Unique("doc");
		// A yyyy-MM-dd date becomes UTC midnight, so "2024-03-01" is sent as
		// "2024-03-01T00:00:00Z"; a date left null is sent as JSON null.
		var response = await Post(new { DocId = id, branchName = branch, contractorName = contractor, serviceCode = code, serviceName = service,
			signatureDate = sign == null ? null : sign + "T00:00:00Z", startDate = start == null ? null : start + "T00:00:00Z", finalDate = end == null ? null : end + "T00:00:00Z" });
		// The response body is the failure message, so a rejected post shows the server's reason.
		Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
		return id;
	}

	static async Task<string[]> Ids(string user, string query)
	{
		var json = await Site.Json(await Site.Client(user).GetAsync("odata/Agreements?" + query));
		// Ids keep the order of the OData "value" array, so the tests below also check the
		// server's sort order.
		return json.GetProperty("value").EnumerateArray().Select(f => f.GetProperty("DocId").GetString()).ToArray();
	}

	[Fact]
	public async Task PostInsertsThenReplacesTheRowWithTheSameDocIdAndInvalidBodyGives400()
	{
		var id = await Add("ДЗО-1", "Подрядчик", "2024-03-01", start: "2024-01-01", end: "2025-12-31");
		// This post reuses the DocId with another branch, written in lower case with spaces and
		// without dates; the row is replaced rather than duplicated, and " дзо-2 " still resolves
		// to the Data.Dzo2 id.
		var second = await Post(new { DocId = id, branchName = " дзо-2 ", contractorName = "Другой", serviceCode = "K2" });
		Assert.True(second.IsSuccessStatusCode);
		Assert.Equal(1L, Site.Sql("wellsite", "SELECT count(*) FROM \"CRS_agreement\" WHERE \"DocumentId\" = @p0", id));
		Assert.Equal(Data.Dzo2, Site.Sql("wellsite", "SELECT \"uidBranch\" FROM \"CRS_agreement\" WHERE \"DocumentId\" = @p0", id));
		// concat_ws with coalesce keeps an empty slot for the null SignDate. The Begin and End
		// dates expected here are the values stored for a body without dates, not the first post's
		// dates.
		Assert.Equal("Другой|K2||2006-05-13|2099-12-31", Site.Sql("wellsite",
			"SELECT concat_ws('|', \"Contragent\", \"Code_KT020\", coalesce(\"SignDate\"::text, ''), \"BeginDate\"::date, \"EndDate\"::date) FROM \"CRS_agreement\" WHERE \"DocumentId\" = @p0", id));

		var bad = Site.Unique("doc");
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(new { DocId = bad, signatureDate = "не дата" })).StatusCode);
		// A body without a DocId is rejected as well.
		Assert.Equal(HttpStatusCode.BadRequest, (await Post(new { branchName = "ДЗО-1" })).StatusCode);
		// Без роли чтения договоров записи нет
		Assert.Equal(HttpStatusCode.Unauthorized, (await Post(new { DocId = bad, branchName = "ДЗО-1" }, Data.User((Data.PhysicReader, null)))).StatusCode);
		// Neither rejected post that carried this DocId left a row.
		Assert.Equal(0L, Site.Sql("wellsite", "SELECT count(*) FROM \"CRS_agreement\" WHERE \"DocumentId\" = @p0", bad));
	}

	[Fact]
	public async Task ReaderSeesAgreementsOfHisCompaniesSortedAndOthersNothing()
	{
		var who = Site.Unique("c");
		var a = await Add("ДЗО-1", who, "2023-05-01");
		var b = await Add("ДЗО-1", who, "2024-05-01");
		var c = await Add("ДЗО-2", who, "2025-05-01");
		// A row whose branch matches no company is stored, but none of the users below gets it.
		await Add("Неизвестный филиал", who, "2025-05-01");
		var filter = $"$filter=contractorName eq '{who}'";

		// Rows group by branch, ДЗО-1 before ДЗО-2, with the latest signature first within a
		// branch: b (2024) comes before a (2023), and c comes after them although it is the
		// newest.
		Assert.Equal(new[] { b, a }, await Ids(Data.User((Reader, null), ("ДЗО-1", Data.Dzo1)), filter));
		// Adding the Admin pair gives rows of every known branch.
		Assert.Equal(new[] { b, a, c }, await Ids(Data.User((Reader, null), (Data.Admin, null)), filter));
		// An explicit $orderby replaces the default order, so ascending by date gives a, b, c.
		Assert.Equal(new[] { a, b, c }, await Ids(Data.User((Reader, null), (Data.Admin, null)), filter + "&$orderby=signatureDate"));
		Assert.Equal(new[] { c }, await Ids(Data.User((Reader, null), (Data.Admin, null)), filter + " and signatureDate gt 2024-06-01T00:00:00Z"));
		// Company access without the reader role yields an empty list, not an error.
		Assert.Empty(await Ids(Data.User((Data.Admin, null), ("ДЗО-1", Data.Dzo1)), filter));
	}

	[Fact]
	public async Task CountGivesEveryStoredAgreement()
	{
		var before = (await Site.Json(await Site.Client(Poster).GetAsync("api/agreement/count"))).GetInt32();
		await Add("ДЗО-1", "x");
		await Add("Неизвестный филиал", "x");
		// The count includes the unknown-branch row that no list shows, so the total grows by 2.
		Assert.Equal(before + 2, (await Site.Json(await Site.Client(Poster).GetAsync("api/agreement/count"))).GetInt32());
	}

	[Fact]
	public async Task ServicesGiveOneEntryPerTrimmedCodeOrderedByName()
	{
		var (code1, code2) = (Site.Unique("S"), Site.Unique("S"));
		var name = Site.Unique("Я");
		// code1 is posted twice, once padded with spaces and with a trailing space in the name.
		// After trimming, both posts make one entry, and name+"а" sorts before name+"б".
		await Add("ДЗО-1", "x", code: " " + code1 + " ", service: name + "б ");
		await Add("ДЗО-1", "x", code: code1, service: name + "б");
		await Add("ДЗО-2", "x", code: code2, service: name + "а");
		var items = (await Site.Json(await Site.Client(Poster).GetAsync("api/agreement/services"))).EnumerateArray()
			.Select(f => (f.GetProperty("serviceCode").GetString(), f.GetProperty("serviceName").GetString()))
			.Where(f => f.Item1 == code1 || f.Item1 == code2);
		Assert.Equal(new[] { (code2, name + "а"), (code1, name + "б") }, items);
	}

	[Fact]
	public async Task YearsGiveStartAndEndYearsOfAgreements()
	{
		await Add("ДЗО-1", "x", start: "1911-02-01", end: "1913-03-01");
		var years = (await Site.Json(await Site.Client(Poster).GetAsync("api/agreement/years"))).EnumerateArray().Select(f => f.GetInt32()).ToArray();
		Assert.Contains(1911, years);
		Assert.Contains(1913, years);
		// Only the start and end years appear, never a year between them, and each year is listed
		// once.
		Assert.DoesNotContain(1912, years);
		Assert.Equal(years.Distinct().Count(), years.Length);
	}

	[Fact]
	public async Task ReportHoldsOnlyTheFilteredRowsInDefaultOrder()
	{
		var who = Site.Unique("c");
		var a = await Add("ДЗО-2", who, "2023-05-01");
		var b = await Add("ДЗО-1", who, "2022-05-01");
		var c = await Add("ДЗО-1", who, "2024-05-01");
		await Add("ДЗО-1", Site.Unique("c"), "2024-05-01");
		async Task<NPOI.SS.UserModel.ISheet> Report(string user)
		{
			var response = await Site.Client(user).GetAsync($"api/agreement/report?$filter=contractorName eq '{who}'");
			Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType?.MediaType);
			return new HSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
		}
		// A user with Admin but no reader role still gets a workbook, but it holds only the header
		// row (LastRowNum 0).
		Assert.Equal(0, (await Report(Data.User((Data.Admin, null)))).LastRowNum);
		var sheet = await Report(Data.User((Reader, null), (Data.Admin, null)));
		var header = sheet.GetRow(0).Cells.Select(f => f.StringCellValue).ToList();
		Assert.Contains("Подрядчик", header);
		// Columns are found by their header text, not by position.
		var docColumn = header.IndexOf("Документ");
		// Rows follow the default order: c and b of ДЗО-1, newest first, then a of ДЗО-2. The
		// fourth agreement has another contractor and is filtered out.
		Assert.Equal(new[] { c, b, a }, Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).GetCell(docColumn).StringCellValue));
		// The signing date comes back as a date cell, not as text.
		Assert.Equal(new DateTime(2024, 5, 1), sheet.GetRow(1).GetCell(header.IndexOf("Дата подписания")).DateCellValue);
	}
}
