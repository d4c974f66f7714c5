/*
 * Integration tests that drive the running site over HTTP and check the outcome in the returned
 * JSON or file and directly in the wellsite and udpsys databases. AddDoc seeds document rows
 * straight into SQL. Files for the psd, nmd and lessons folders are written under AppData, which
 * the tests expect the server to read. The file tests remove or restore what they wrote in finally
 * blocks. Users are tied to a company through a (name, company) tuple, and company filtering is
 * checked by seeing a Dzo1 document and not a Dzo2 one. The static constructor seeds the three
 * document types that the type ids refer to, and it runs before any member of the class is used.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using NPOI.HSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Документы ПСД и РД, карточки скважин в РД, выдача документов, папки НМД и обучения, «что нового».</summary>
public class DocumentTests
{
	/// <summary>
	/// Fixed ids of three document types used as uidDocType. The tests compare type names the
	/// server returns, such as КС-11 and Индивидуальный проект, against these seeded rows.
	/// </summary>
	static readonly Guid Ks11 = Guid.Parse("C65C1F2A-CB07-4BBB-9DB4-E75876B1BDAE");
	static readonly Guid Ks14 = Guid.Parse("7FE4EF31-B64E-4B85-882E-AD0A6AC38FC9");
	static readonly Guid Project = Guid.Parse("B2C8B391-56A2-4F1D-9DF7-555F37874271");
	/// <summary>
	/// Goes four directories above the test binaries to the project's src/App_Data. The tests place
	/// files there and expect the server's psd, nmd and lessons endpoints to see them, so both must
	/// resolve to the same folder.
	/// </summary>
	static readonly string AppData = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/App_Data"));

	/// <summary>
	/// Runs once before the class is first used. ON CONFLICT DO NOTHING leaves rows already present
	/// from an earlier run instead of raising an error.
	/// </summary>
	static DocumentTests()
	{
		foreach (var (id, name) in new[] { (Ks11, "КС-11"), (Ks14, "КС-14"), (Project, "Индивидуальный проект") })
			Site.Sql("wellsite", "INSERT INTO \"CRS_ref_doc_type\"(dbid, value) VALUES (@p0, @p1) ON CONFLICT DO NOTHING", id, name);
	}

	/// <summary>Документ ПСД или РД на скважине.</summary>
	static Guid AddDoc(Guid wellId, bool rd, Guid? type = null, string uploader = null, byte[] content = null, DateTime? date = null, string name = null)
	{
		var id = Guid.NewGuid();
		// Every document gets this common row. By default it has a name from Site.Unique, no
		// content (frontPage null, which the content endpoint answers with 204), the date
		// 2023-05-01 and no type. Its fileType is fixed to .pdf, so downloads are named name.pdf.
		Site.Sql("wellsite", "INSERT INTO \"CRS_doc_object\"(dbid, name, \"fileType\", \"frontPage\", \"docDate\", \"uidDocType\", \"uploaderName\", \"timeUpload\") VALUES (@p0, @p1, '.pdf', @p2, @p3, @p4, @p5, now())",
			id, name ?? Site.Unique("d"), content, date ?? new DateTime(2023, 5, 1), type, uploader);
		// The same dbid goes into CRS_doc_sanction when rd is true or CRS_doc_project otherwise.
		// The list tests find the first kind under odata/Rd and the second under odata/Psd.
		Site.Sql("wellsite", $"INSERT INTO \"{(rd ? "CRS_doc_sanction" : "CRS_doc_project")}\"(dbid) VALUES (@p0)", id);
		// Without this link the document belongs to no well. The tests rely on it when they expect
		// another company's user not to list or download the document.
		Site.Sql("wellsite", "INSERT INTO \"CRS_document2object\"(dbid, \"uidDocument\", \"uidObject\") VALUES (@p0, @p1, @p2)", Guid.NewGuid(), id, wellId);
		return id;
	}

	/// <summary>
	/// Table and column are spliced into the text because identifiers can't be bound as parameters;
	/// only the id is bound. PostgreSQL count(*) is bigint, hence the cast to long.
	/// </summary>
	static long Count(string table, string column, Guid id) => (long)Site.Sql("wellsite", $"SELECT count(*) FROM \"{table}\" WHERE \"{column}\" = @p0", id);

	/// <summary>
	/// Sends a GET as the given user and parses the JSON body. The nmd, lessons and whats_new tests
	/// pass null as the user.
	/// </summary>
	static async Task<JsonElement> Get(string user, string url) => await Site.Json(await Site.Client(user).GetAsync(url));

	/// <summary>
	/// Collects one GUID property from each row of an OData value array. A row without the key, or
	/// with a non-GUID value, throws instead of being skipped.
	/// </summary>
	static Guid[] Ids(JsonElement odata, string key) => odata.GetProperty("value").EnumerateArray().Select(f => f.GetProperty(key).GetGuid()).ToArray();

	/// <summary>
	/// Builds a multipart form from the text fields and always adds the same single file part, so
	/// every POST in these tests carries one upload.
	/// </summary>
	static async Task<HttpResponseMessage> PostForm(string user, string url, params (string key, string value)[] fields)
	{
		var form = new MultipartFormDataContent();
		foreach (var (key, value) in fields)
			form.Add(new StringContent(value), key);
		// The part is named file, with file name Акт приёмки.pdf and the UTF-8 bytes of
		// содержимое. PostRd reads these back as name Акт приёмки, fileType .pdf and frontPage
		// bytes, so the server stores the name and the extension apart.
		form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("содержимое")), "file", "Акт приёмки.pdf");
		return await Site.Client(user).PostAsync(url, form);
	}

	[Fact]
	public async Task PsdListFilterAndKeyShowOnlyTheCompaniesOfTheUser()
	{
		var (well1, well2) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var name = Site.Unique("psd");
		// doc1 is on a Dzo1 well and gets a Site.Unique name so the $filter below can match one
		// row. doc2 is on a Dzo2 well and is the document this user must not see.
		var (doc1, doc2) = (AddDoc(well1.WellId, false, Project, name: name), AddDoc(well2.WellId, false, Project));
		// The user is tied only to Data.Dzo1, so the list should hold doc1 and not doc2.
		var user = Data.User(("ДЗО-1", Data.Dzo1));

		var all = Ids(await Get(user, "odata/Psd"), "objUID");
		Assert.Contains(doc1, all);
		Assert.DoesNotContain(doc2, all);
		// Assert.Single requires the filter by name to return exactly this row. Its type name
		// comes from the seeded Project row and its well from the link.
		var filtered = Assert.Single((await Get(user, $"odata/Psd?$filter=documentName eq '{name}'")).GetProperty("value").EnumerateArray());
		Assert.Equal("Индивидуальный проект", filtered.GetProperty("documentType").GetString());
		Assert.Equal(well1.WellId, filtered.GetProperty("WellId").GetGuid());
		// The key form odata/Psd(id) returns the entity itself, not a value array.
		Assert.Equal(doc1, (await Get(user, $"odata/Psd({doc1})")).GetProperty("objUID").GetGuid());
	}

	[Fact]
	public async Task RdListByRolesAndDeleteWithItsFolder()
	{
		var (well1, well2) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var (doc1, doc2) = (AddDoc(well1.WellId, true, Ks11), AddDoc(well2.WellId, true, Ks11));
		var user = Data.User(("ДЗО-1", Data.Dzo1));
		var rd = (await Get(user, "odata/Rd")).GetProperty("value").EnumerateArray().ToArray();
		Assert.DoesNotContain(rd, f => f.GetProperty("objUID").GetGuid() == doc2);
		var row = Assert.Single(rd, f => f.GetProperty("objUID").GetGuid() == doc1);
		// The server gives the company id as upper-case text, while Guid.ToString gives lower
		// case, so the expected value is upper-cased.
		Assert.Equal(Data.Dzo1.ToString().ToUpperInvariant(), row.GetProperty("branchId").GetString());
		// WellIds comes back as text; with one linked well it equals that well's id.
		Assert.Equal(well1.WellId.ToString(), row.GetProperty("WellIds").GetString());

		// The document's folder under psd is named by the id in braces format (B). A file is
		// written into it so the delete must remove a non-empty directory.
		var folder = Path.Combine(AppData, "psd", doc1.ToString("B"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
		// A Dzo2 user gets 401, and the next count shows the document row is still there.
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(Data.User(("ДЗО-2", Data.Dzo2))).DeleteAsync($"odata/Rd({doc1})")).StatusCode);
		Assert.Equal(1, Count("CRS_doc_object", "dbid", doc1));
		// The admin tuple carries no company, and a delete by that user must succeed.
		var response = await Site.Client(Data.User((Data.Admin, null))).DeleteAsync($"odata/Rd({doc1})");
		Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
		// The sum is zero only if the link row, the RD subtype row and the common row are all
		// gone.
		Assert.Equal(0, Count("CRS_document2object", "uidDocument", doc1) + Count("CRS_doc_sanction", "dbid", doc1) + Count("CRS_doc_object", "dbid", doc1));
		Assert.False(Directory.Exists(folder));
	}

	[Fact]
	public async Task WellDocShowsLatestDocumentsAndPostWellDocChangesTheCard()
	{
		var well = Data.AddWell(Data.Dzo1);
		AddDoc(well.WellId, true, Ks14, date: new DateTime(2022, 1, 1));
		// Two KS-14 documents on one well are dated 2022-01-01 and 2023-01-01, and the card must
		// point to the later one.
		var latest = AddDoc(well.WellId, true, Ks14, date: new DateTime(2023, 1, 1));
		var user = Data.User(("ДЗО-1", Data.Dzo1));

		// Fetched raw rather than through Get because the X-Total-Count header is also checked. It
		// must equal the number of rows in this response.
		var response = await Site.Client(user).GetAsync("odata/WellDoc");
		var all = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("value");
		Assert.Equal(all.GetArrayLength().ToString(), Assert.Single(response.Headers.GetValues("X-Total-Count")));
		Assert.All(all.EnumerateArray(), f => Assert.Equal(Data.Dzo1, f.GetProperty("branchId").GetGuid()));
		var card = await Get(user, $"odata/WellDoc({well.WellId})");
		Assert.Equal(latest, card.GetProperty("Ks14Id").GetGuid());

		// The spp value is inserted into CRS_sap_spp before it is posted, so the card can refer to
		// an existing row.
		var spp = Site.Unique("spp");
		Site.Sql("wellsite", "INSERT INTO \"CRS_sap_spp\"(\"uidSpp\") VALUES (@p0)", spp);
		// The wellName field carries the well id. A Dzo2 user posting to a Dzo1 well is refused
		// with 401.
		var other = await PostForm(Data.User(("ДЗО-2", Data.Dzo2)), "api/welldoc", ("wellName", well.WellId.ToString()), ("projectNumber", "чужой"));
		Assert.Equal(HttpStatusCode.Unauthorized, other.StatusCode);
		var post = await PostForm(user, "api/welldoc", ("wellName", well.WellId.ToString()), ("projectNumber", "П-7"), ("dataVvodaVOsnovnyeFondy", "2024-02-03"), ("spp", spp));
		Assert.True(post.IsSuccessStatusCode, await post.Content.ReadAsStringAsync());
		card = await Get(user, $"odata/WellDoc({well.WellId})");
		Assert.Equal("П-7", card.GetProperty("projectNumber").GetString());
		// Only the date prefix is compared, since the value is read back as a date-time string.
		Assert.StartsWith("2024-02-03", card.GetProperty("dataVvodaVOsnovnyeFondy").GetString());
		Assert.Equal(spp, card.GetProperty("spp").GetString());
	}

	[Fact]
	public async Task RdReportIsAnXlsOfWellDocRows()
	{
		var well = Data.AddWell(Data.Dzo1);
		// The filter on the new well's name limits the report to one well. The body is opened with
		// HSSFWorkbook, so the report is in the binary .xls format.
		var response = await Site.Client(Data.User((Data.Admin, null))).GetAsync($"api/rd/report?$filter=wellName eq '{well.Name}'&$orderby=wellName");
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		var sheet = new HSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheet("РД");
		// Header texts in row 0 locate the wellName column by name rather than by position.
		var header = Enumerable.Range(0, sheet.GetRow(0).LastCellNum).Select(i => sheet.GetRow(0).GetCell(i).StringCellValue).ToList();
		// LastRowNum is the zero-based index of the last row, so 1 means the header plus exactly
		// one data row.
		Assert.Equal(1, sheet.LastRowNum);
		Assert.Equal(well.Name, sheet.GetRow(1).GetCell(header.IndexOf("wellName")).StringCellValue);
	}

	[Fact]
	public async Task DocTypesYearsAndWellRd()
	{
		var well = Data.AddWell(Data.Dzo1);
		var doc = AddDoc(well.WellId, true, Ks11, date: new DateTime(2019, 7, 1));
		var user = Data.User(("ДЗО-1", Data.Dzo1));

		// The type list arrives as serialized tuples with fields Item1 (the type id) and Item3.
		// For КС-11, Item3 is Ks11Id, the same naming as the Ks14Id card property checked in the
		// WellDoc test.
		var types = (await Get(user, "api/rd/doctype")).EnumerateArray().ToArray();
		Assert.Equal("Ks11Id", Assert.Single(types, f => f.GetProperty("Item1").GetGuid() == Ks11).GetProperty("Item3").GetString());
		// The Project type is expected to be absent from the RD types.
		Assert.DoesNotContain(types, f => f.GetProperty("Item1").GetGuid() == Project);
		// The years list must include 2019 because of the document dated 2019-07-01.
		Assert.Contains(2019, (await Get(user, "api/rd/years")).EnumerateArray().Select(f => f.GetInt32()));
		var item = Assert.Single((await Get(user, $"api/well/{well.WellId}/rd")).EnumerateArray());
		Assert.Equal(doc, item.GetProperty("DocId").GetGuid());
		Assert.Equal("КС-11", item.GetProperty("DocumentTypeName").GetString());
	}

	[Fact]
	public async Task PostRdWritesTheDocumentAndOnlyPermittedUsersMayReplaceIt()
	{
		var well = Data.AddWell(Data.Dzo1);
		// The uploader belongs to Dzo2 while the well is Dzo1. A new document without objUID is
		// still accepted, whereas replacing it later needs the well's company.
		var uploader = Data.User(("ДЗО-2", Data.Dzo2));
		// The test checks only that some type was set on the row, not which one.
		var fields = new[] { ("developmentDate", "2024-03-01"), ("wellName", well.WellId.ToString()), ("documentType", "КС-1_"), ("projectNumber", "P-1") };
		Assert.Equal(HttpStatusCode.OK, (await PostForm(uploader, "api/rd", fields)).StatusCode);
		// The well is new, so its only link row points to the uploaded document.
		var id = (Guid)Site.Sql("wellsite", "SELECT \"uidDocument\" FROM \"CRS_document2object\" WHERE \"uidObject\" = @p0", well.WellId);
		// Reads the row with Npgsql to check the stored values. These include the file bytes in
		// frontPage and uploaderName, which must equal the user string passed to Site.Client.
		using (var cn = Site.Db("wellsite"))
		using (var cmd = new Npgsql.NpgsqlCommand("SELECT name, \"fileType\", \"frontPage\", \"uidDocType\" IS NOT NULL, \"projectNumber\", \"uploaderName\" FROM \"CRS_doc_object\" WHERE dbid = @p0", cn))
		{
			cmd.Parameters.AddWithValue("p0", id);
			using var r = cmd.ExecuteReader();
			Assert.True(r.Read());
			Assert.Equal(("Акт приёмки", ".pdf", "содержимое", true, "P-1", uploader), (r.GetString(0), r.GetString(1), Encoding.UTF8.GetString((byte[])r[2]), r.GetBoolean(3), r.GetString(4), r.GetString(5)));
		}
		Assert.Equal(1, Count("CRS_doc_sanction", "dbid", id));
		// The udpsys log must hold one success message for this uploader; count(*) is bigint,
		// hence 1L.
		Assert.Equal(1L, Site.Sql("udpsys", "SELECT count(*) FROM \"udp_Log\" WHERE \"userName\" = @p0 AND \"msgText\" LIKE 'Загрузка РД%успешно%'", uploader));

		// An empty wellName, and in the next call a documentType of a single space, are both
		// rejected with 400.
		Assert.Equal(HttpStatusCode.BadRequest, (await PostForm(uploader, "api/rd", ("developmentDate", "2024-03-01"), ("wellName", ""), ("documentType", "КС-11"))).StatusCode);
		Assert.Equal(HttpStatusCode.BadRequest, (await PostForm(uploader, "api/rd", ("developmentDate", "2024-03-01"), ("wellName", well.WellId.ToString()), ("documentType", " "))).StatusCode);

		// Чужой документ: нельзя без компании его скважин; можно с ней и администратору
		var replace = fields.Append(("objUID", id.ToString())).ToArray();
		// With objUID set, the post replaces the existing document. The Dzo2 uploader now gets
		// 401, while a Dzo1 user and the admin get 200. The document still has one link row
		// afterwards.
		Assert.Equal(HttpStatusCode.Unauthorized, (await PostForm(Data.User(("ДЗО-2", Data.Dzo2)), "api/rd", replace)).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await PostForm(Data.User(("ДЗО-1", Data.Dzo1)), "api/rd", replace)).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await PostForm(Data.User((Data.Admin, null)), "api/rd", replace)).StatusCode);
		Assert.Equal(1, Count("CRS_document2object", "uidDocument", id));
	}

	[Fact]
	public async Task DeleteDocumentAndDocumentContent()
	{
		var well = Data.AddWell(Data.Dzo1);
		// a and a2 share the name a, so the archive has to rename one. b is a PSD document, and
		// empty has no content.
		var (a, b, empty) = (AddDoc(well.WellId, true, content: [1, 2], name: "a"), AddDoc(well.WellId, false, content: [3], name: "b"), AddDoc(well.WellId, true));
		var a2 = AddDoc(well.WellId, true, content: [4], name: "a");
		var user = Data.User(("ДЗО-1", Data.Dzo1));
		var client = Site.Client(user);

		var one = await client.GetAsync($"api/document/{a}/content");
		Assert.Equal(new byte[] { 1, 2 }, await one.Content.ReadAsByteArrayAsync());
		// The attachment file name is the stored name plus fileType.
		Assert.Equal("attachment; filename=a.pdf", one.Content.Headers.GetValues("Content-Disposition").Single());
		// Four ids give three entries: the random id matches no document, and the request still
		// succeeds.
		var zip = new System.IO.Compression.ZipArchive(await (await client.GetAsync($"api/document/content?id={a}&id={b}&id={a2}&id={Guid.NewGuid()}")).Content.ReadAsStreamAsync());
		// Entries are sorted before comparing, so their order in the archive doesn't matter. The
		// repeated name gets the suffix (2).
		Assert.Equal(new[] { "a (2).pdf", "a.pdf", "b.pdf" }, zip.Entries.Select(f => f.FullName).Order());
		Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/document/{Guid.NewGuid()}/content")).StatusCode);
		// A document with null content answers 204, while an unknown id answers 404.
		Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync($"api/document/{empty}/content")).StatusCode);
		// Документы чужой скважины не выдаются ни по одному, ни архивом; администратору — выдаются
		var other = Site.Client(Data.User(("ДЗО-2", Data.Dzo2)));
		// For another company's well the answer is 404, the same as for an unknown id, both for
		// one document and for the archive.
		Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"api/document/{a}/content")).StatusCode);
		Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"api/document/content?id={a}&id={b}")).StatusCode);
		Assert.Equal(new byte[] { 1, 2 }, await Site.Client(Data.User((Data.Admin, null))).GetByteArrayAsync($"api/document/{a}/content"));

		// Deleting needs the well's company: Dzo2 gets 401 and Dzo1 gets 200. After that the link,
		// PSD and common rows are gone.
		Assert.Equal(HttpStatusCode.Unauthorized, (await other.DeleteAsync($"api/document/{b}")).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/document/{b}")).StatusCode);
		Assert.Equal(0, Count("CRS_document2object", "uidDocument", b) + Count("CRS_doc_project", "dbid", b) + Count("CRS_doc_object", "dbid", b));
		// The LIKE pattern requires the log line to contain the document id and then the well
		// name.
		Assert.Equal(1L, Site.Sql("udpsys", "SELECT count(*) FROM \"udp_Log\" WHERE \"userName\" = @p0 AND \"msgText\" LIKE @p1", user, $"Удаление документа%{b}%{well.Name}%"));
	}

	[Fact]
	public async Task ClientDocIsServedByTheReturnedId()
	{
		var client = Site.Client(Data.User((Data.PhysicReader, null)));
		var data = Encoding.UTF8.GetBytes(Site.Unique("pdf"));
		// The document is sent as JSON with base64 data, and the response body is the new id.
		var post = await client.PostAsJsonAsync("api/clientdoc", new { name = "Справка.v2", ext = "pdf", data = Convert.ToBase64String(data) });
		var id = await post.Content.ReadFromJsonAsync<Guid>();
		var content = await client.GetAsync($"api/document/{id}/content");
		Assert.Equal(data, await content.Content.ReadAsByteArrayAsync());
		// The content type follows ext (pdf here), even though the name itself contains a dot.
		Assert.Equal("application/pdf", content.Content.Headers.ContentType.MediaType);
		// Empty data is rejected with 400.
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/clientdoc", new { name = "x", ext = "pdf", data = "" })).StatusCode);
	}

	[Fact]
	public async Task NmdAndLessonsFoldersServeTheirFilesOnly()
	{
		var name = Site.Unique("f");
		// A Site.Unique file name in nmd and folder name in lessons/videos keep these entries
		// apart from anything else in the listings.
		var nmd = Path.Combine(AppData, "nmd", name + ".pdf");
		var lessons = Path.Combine(AppData, "lessons", "videos", name);
		Directory.CreateDirectory(Path.GetDirectoryName(nmd));
		Directory.CreateDirectory(lessons);
		File.WriteAllText(nmd, "nmd");
		File.WriteAllText(Path.Combine(lessons, "Урок.mp4"), "video");
		try
		{
			var client = Site.Client(Data.User((Data.PhysicReader, null)));
			// The listing is fetched without a user. The card's title is the file name without
			// .pdf, and its id is the key the content URL takes.
			var card = Assert.Single((await Get(null, "api/document/nmd")).EnumerateArray(), f => f.GetProperty("title").GetString() == name);
			Assert.Equal("nmd", await client.GetStringAsync($"api/document/nmd/{card.GetProperty("id").GetString()}/content"));

			// Video folders are listed with their files under Documents, and a file's Name drops
			// the .mp4 extension.
			var folder = Assert.Single((await Get(null, "api/lessons/videos")).EnumerateArray(), f => f.GetProperty("Name").GetString() == name);
			var video = Assert.Single(folder.GetProperty("Documents").EnumerateArray());
			Assert.Equal("Урок", video.GetProperty("Name").GetString());
			Assert.Equal("video", await client.GetStringAsync($"api/lessons/videos/{video.GetProperty("Id").GetString()}/content"));

			// Идентификаторы вне корня («../wellsite.sql» в base64url) и не из base64url ничего не дают
			foreach (var url in new[] { "document/nmd/Li4vd2VsbHNpdGUuc3Fs", "lessons/docs/Li4vd2VsbHNpdGUuc3Fs", "document/nmd/x~y" })
				Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/{url}/content")).StatusCode);
		}
		finally
		{
			// Removes what the test wrote even when an assertion fails; Directory.Delete with true
			// also removes the folder's file.
			File.Delete(nmd);
			Directory.Delete(lessons, true);
		}
	}

	[Fact]
	public async Task WhatsNewIsShownUntilTheCurrentFileIsRead()
	{
		var file = Path.Combine(AppData, "lessons", "docs", "WhatsNew.pdf");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		var client = Site.Client(Data.User((Data.PhysicReader, null)));
		// Any WhatsNew.pdf already present is kept in memory and restored in finally, so the test
		// can delete and rewrite it freely.
		var deployed = File.Exists(file) ? File.ReadAllBytes(file) : null;
		try
		{
			File.Delete(file);
			// With no file present, the flag is false.
			Assert.False((await Get(null, "api/whats_new")).GetBoolean());
			File.WriteAllText(file, Site.Unique("v1"));
			var doc = Assert.Single((await Get(null, "api/lessons/docs")).EnumerateArray(), f => f.GetProperty("Name").GetString() == "WhatsNew");
			// Reading the file through lessons/docs doesn't count as reading it, because the flag
			// is still true right after.
			Assert.Equal(File.ReadAllText(file), await client.GetStringAsync($"api/lessons/docs/{doc.GetProperty("Id").GetString()}/content"));
			Assert.True((await client.GetFromJsonAsync<bool>("api/whats_new")));
			// Fetching api/whats_new/content returns the file and clears the flag for this user.
			Assert.Equal(File.ReadAllText(file), await client.GetStringAsync("api/whats_new/content"));
			Assert.False((await client.GetFromJsonAsync<bool>("api/whats_new")));
			// Rewriting the file with new contents makes the flag true again, even though this
			// user read the earlier version.
			File.WriteAllText(file, Site.Unique("v2"));
			Assert.True((await client.GetFromJsonAsync<bool>("api/whats_new")));
		}
		finally
		{
			// Puts the deployed file back, or removes the test's copy if there was none before.
			if (deployed == null)
				File.Delete(file);
			else
				File.WriteAllBytes(file, deployed);
		}
	}
}
