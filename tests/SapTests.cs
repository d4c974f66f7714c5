/*
 * Drives the SAP-related endpoints of the running site: well attribute updates, SPP element
 * listing and editing, export of uncategorized postings, vendor-to-company matching and contractor
 * lookup. Helpers insert fixtures straight into the wellsite database: a company with a BE code
 * together with a user whose profile points at it, SPP elements and postings. LogMessages reads
 * audit lines back from udp_Log in the udpsys database. Each test then calls the API as a chosen
 * user and checks both the HTTP status and the rows the call left behind. Unique names from
 * Site.Unique keep one test's rows apart from another's in the shared databases.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using NPOI.XSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Атрибуты скважин, СПП-элементы и проводки SAP, подрядчики SAP и их сопоставление с компаниями СМБ.</summary>
public class SapTests
{
	/// <summary>
	/// Role names used as profile names. Of the users tried below, only these two may post SPP
	/// changes.
	/// </summary>
	const string FinWriter = "Финансы: запись";
	const string FinManager = "Финансы: управление";

	/// <summary>
	/// Serializes the body with System.Text.Json and sends it as UTF-8 application/json.
	/// </summary>
	static StringContent Body(object value) => new(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");

	/// <summary>Компания с кодом БЕ SAP и пользователь с её профилем.</summary>
	static (Guid id, string be, string user) Company()
	{
		// The BE code is unique per call, so each company and its profile are distinct. The
		// abbreviation is the code plus " кр", which the SPP list returns as DzoName.
		var (id, be) = (Guid.NewGuid(), Site.Unique("BE"));
		Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, name, \"abbrName\", \"sapBeCode\") VALUES (@p0, @p1, @p1 || ' кр', @p1)", id, be);
		return (id, be, Data.User(("Профиль " + be, id)));
	}

	static string Spp(string be, Guid? gtm = null, string depositName = null)
	{
		var spp = Site.Unique("SPP");
		// Each SPP is created with dn7Type 2 and dn7SubType 3, which the list shows as МЗС. Its
		// name is the code plus " имя". A null gtm or depositName is stored as NULL, because
		// Site.Sql maps null to DBNull.
		Site.Sql("wellsite", "INSERT INTO \"CRS_sap_spp\"(\"uidSpp\", \"SppName\", \"DzoCode\", \"uidSmbGtm\", \"DepositName\", \"dn7Type\", \"dn7SubType\") VALUES (@p0, @p0 || ' имя', @p1, @p2, @p3, 2, 3)",
			spp, be, gtm, depositName);
		return spp;
	}

	/// <summary>
	/// Posts on 2024-03-01 for the given SPP and BE code. Without a given cost item, each posting
	/// gets a fresh one, so only the classification test groups postings by sharing a cost item.
	/// </summary>
	static void Transaction(string spp, string be, decimal amount, string costItem = null) =>
		Site.Sql("wellsite", "INSERT INTO \"CRS_sap_transaction\"(dbid, \"WorkBreakdownStructure\", \"PostingDate\", \"Ammount\", \"DzoCode\", \"CostItem\") VALUES (@p0, @p1, '2024-03-01', @p2, @p3, @p4)",
			Guid.NewGuid(), spp, amount, be, costItem ?? Site.Unique("ci"));

	static string[] LogMessages(string user, string like)
	{
		// The audit log lives in the udpsys database, not in wellsite.
		using var cn = Site.Db("udpsys");
		using var cmd = new Npgsql.NpgsqlCommand("SELECT \"msgText\" FROM \"udp_Log\" WHERE \"userName\" = @p0 AND \"msgText\" LIKE @p1", cn);
		cmd.Parameters.AddWithValue("p0", user);
		// Callers pass a LIKE pattern such as "prefix%" to match a message by its start.
		cmd.Parameters.AddWithValue("p1", like);
		using var r = cmd.ExecuteReader();
		var rows = new List<string>();
		while (r.Read())
			rows.Add(r.GetString(0));
		return rows.ToArray();
	}

	/// <summary>
	/// GtmId pairs the well with its phase. GrpCount 4, UnderRig 2024-05-01, GeoTarget 2 and OisId
	/// "OIS-" plus the name are fixed, so the update test can read them back as one joined string.
	/// </summary>
	static object WellInfo(Data.Well w, string drillTarget, object[] complexes, string nsiWell = null, string nsiLocality = null, string usoiLocality = null) => new
	{
		GtmId = new { WellId = w.WellId, PhaseId = w.Gtm },
		DrillTarget = drillTarget, GrpCount = 4, UnderRig = "2024-05-01T00:00:00", GeoTarget = 2, OisId = "OIS-" + w.Name,
		NsiWell = nsiWell, NsiLocality = nsiLocality, UsoiLocality = usoiLocality, Complexis = complexes,
	};

	[Fact]
	public async Task WellUpdateWritesSmbWellNsiWellComplexAndDrillType()
	{
		var w = Data.AddWell(Data.Dzo1);
		var nsi = Site.Unique("nsi");
		// The NSI well starts with only a code, so uidSmbObject stays NULL until an update links
		// it.
		Site.Sql("wellsite", "INSERT INTO \"CRS_nsi_well\"(\"Code\") VALUES (@p0)", nsi);
		var complex = Guid.NewGuid();
		var admin = Data.User((Data.Admin, null));
		var body = WellInfo(w, "ПРБ", new object[] { new { UidComplex = complex, UidWell = w.Gtm, RefComplex = Guid.NewGuid(), TimeBegin = "2024-01-01T00:00:00" } }, nsi);
		Assert.Equal(HttpStatusCode.Created, (await Site.Client(admin).PostAsync("api/ru/well", Body(body))).StatusCode);

		// concat_ws joins with "|" and skips NULLs. The expected row is drillType 2 for ПРБ,
		// grpCount 4, the date part of UnderRig, geo target 2, the NSI code as uidNsi, the OIS id
		// as uidProduction, and the admin as editor.
		Assert.Equal("2|4|2024-05-01|2|" + nsi + "|OIS-" + w.Name + "|" + admin, Site.Sql("wellsite",
			"SELECT concat_ws('|', \"drillType\", \"grpCount\", \"underDrillRig\"::date, \"uidGeoTarget\", \"uidNsi\", \"uidProduction\", \"editorName\") FROM \"CRS_smb_well\" WHERE \"uidSmbGtm\" = @p0", w.Gtm));
		// The update links the NSI well to the well object and attaches the complex to the well
		// phase.
		Assert.Equal(w.WellId, Site.Sql("wellsite", "SELECT \"uidSmbObject\" FROM \"CRS_nsi_well\" WHERE \"Code\" = @p0", nsi));
		Assert.Equal(w.Gtm, Site.Sql("wellsite", "SELECT \"uidWellPhase\" FROM wsr_complex WHERE dbid = @p0", complex));

		// Тот же комплекс обновляется, вид бурения ЗБС
		body = WellInfo(w, "ЗБС", new object[] { new { UidComplex = complex, UidWell = w.Gtm, RefComplex = Guid.NewGuid(), TimeBegin = "2024-01-01T00:00:00", TimeEnd = "2024-02-01T00:00:00" } });
		Assert.Equal(HttpStatusCode.Created, (await Site.Client(admin).PostAsync("api/ru/well", Body(body))).StatusCode);
		// ЗБС is stored as drillType 1, and the complex now has an end time.
		Assert.Equal(1, Site.Sql("wellsite", "SELECT \"drillType\" FROM \"CRS_smb_well\" WHERE \"uidSmbGtm\" = @p0", w.Gtm));
		Assert.Equal(new DateTime(2024, 2, 1), Site.Sql("wellsite", "SELECT \"timeEnd\" FROM wsr_complex WHERE dbid = @p0", complex));

		// Пользователь другого ДЗО не меняет ни скважину, ни её вид бурения, ни комплекс, ни скважину НСИ
		var other = Site.Unique("nsi");
		Site.Sql("wellsite", "INSERT INTO \"CRS_nsi_well\"(\"Code\") VALUES (@p0)", other);
		// The status is not checked here; only the unchanged rows matter. drillType stays 1,
		// timeEnd stays at 2024-02-01, and the second NSI well stays unlinked.
		await Site.Client(Data.User(("ДЗО-2", Data.Dzo2))).PostAsync("api/ru/well", Body(WellInfo(w, "ЭБ",
			new object[] { new { UidComplex = complex, UidWell = w.Gtm, RefComplex = Guid.NewGuid(), TimeBegin = "2024-01-01T00:00:00", TimeEnd = "2024-03-01T00:00:00" } }, other)));
		Assert.Equal(1, Site.Sql("wellsite", "SELECT \"drillType\" FROM \"CRS_smb_well\" WHERE \"uidSmbGtm\" = @p0", w.Gtm));
		Assert.Equal(new DateTime(2024, 2, 1), Site.Sql("wellsite", "SELECT \"timeEnd\" FROM wsr_complex WHERE dbid = @p0", complex));
		Assert.Equal(DBNull.Value, Site.Sql("wellsite", "SELECT \"uidSmbObject\" FROM \"CRS_nsi_well\" WHERE \"Code\" = @p0", other));
	}

	[Fact]
	public async Task BatchWellLinksNsiFieldsAndAuditNamesTheWells()
	{
		var (w1, w2) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var field = Site.Unique("fld");
		Site.Sql("wellsite", "INSERT INTO \"CRS_nsi_field\"(\"Code\") VALUES (@p0)", field);
		var user = Data.User((Data.Admin, null));
		// One batch holds wells of two companies. Only w1 carries an NSI field code and a USOI id.
		var batch = new { ModItems = new[] { WellInfo(w1, "ЭБ", new object[0], null, field, "USOI-" + field), WellInfo(w2, "ЭБ", new object[0]) } };
		Assert.Equal(HttpStatusCode.Created, (await Site.Client(user).PostAsync("api/ru/batch/well", Body(batch))).StatusCode);

		// The USOI id from the batch is written onto the matching NSI field row.
		Assert.Equal("USOI-" + field, Site.Sql("wellsite", "SELECT \"uidUsoi\" FROM \"CRS_nsi_field\" WHERE \"Code\" = @p0", field));
		// The whole batch writes a single audit record that names both wells, with w1 in its full
		// locality, cluster and well form.
		var log = Assert.Single(LogMessages(user, "Сохранение данных по скважинам%"));
		Assert.Contains($"М-{w1.Name}, куст К-{w1.Name}, скв. {w1.Name}", log);
		Assert.Contains($"скв. {w2.Name}", log);
	}

	[Fact]
	public async Task SppListShowsNamesDn7CompanyAndRoundedTotals()
	{
		var (_, be, _) = Company();
		var w = Data.AddWell(Data.Dzo1);
		// profileType 1 on the well is what the list reports as ННС in SmbDn7WellTypeName.
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"profileType\" = 1 WHERE \"uidSmbGtm\" = @p0", w.Gtm);
		var spp = Spp(be, w.Gtm);
		// This SPP's BE code matches no company and it has no well.
		var unknown = Spp(Site.Unique("NOBE"));
		Transaction(spp, be, 1234.5678m);
		Transaction(spp, be, 1m);
		var rows = (await Site.Json(await Site.Client(Data.User((Data.Admin, null))).GetAsync("api/ru/spp"))).EnumerateArray().ToArray();

		var item = rows.Single(f => f.GetProperty("SppId").GetString() == spp);
		Assert.Equal(spp + " имя", item.GetProperty("SppName").GetString());
		Assert.Equal(be + " кр", item.GetProperty("DzoName").GetString());
		// The two postings sum to 1234.5678 + 1 = 1235.5678, which is returned rounded to two
		// decimals as 1235.57.
		Assert.Equal(1235.57, item.GetProperty("TotalAmmount").GetDouble());
		Assert.Equal("МЗС", item.GetProperty("Dn7SubTypeName").GetString());
		Assert.Equal("ННС", item.GetProperty("SmbDn7WellTypeName").GetString());
		Assert.Equal(w.Locality, item.GetProperty("SmbLocalityId").GetGuid());
		Assert.Equal("М-" + w.Name, item.GetProperty("LocalityName").GetString());
		Assert.Equal($"М-{w.Name} куст К-{w.Name} Скважина {w.Name}", item.GetProperty("WellPathName").GetString());

		// Код БЕ без компании остаётся именем ДЗО, сумма без проводок — 0
		var other = rows.Single(f => f.GetProperty("SppId").GetString() == unknown);
		// With no company for the BE code, DzoName falls back to the code itself. A missing well
		// path is an empty string, not null.
		Assert.StartsWith("NOBE", other.GetProperty("DzoName").GetString());
		Assert.Equal(0, other.GetProperty("TotalAmmount").GetDouble());
		Assert.Equal("", other.GetProperty("WellPathName").GetString());
	}

	[Fact]
	public async Task SppAndTransactionsAreLimitedToTheCompaniesOfTheProfiles()
	{
		var (a, b) = (Company(), Company());
		var (sppA, sppB) = (Spp(a.be), Spp(b.be));
		Transaction(sppA, a.be, 10m);
		// This posting is on sppA but under b's BE code.
		Transaction(sppA, b.be, 5m);
		var rows = (await Site.Json(await Site.Client(a.user).GetAsync("api/ru/spp"))).EnumerateArray().ToArray();
		var item = Assert.Single(rows);
		Assert.Equal(sppA, item.GetProperty("SppId").GetString());
		// The 5 posted under b's code is not counted for a, so the total is 10, not 15.
		Assert.Equal(10, item.GetProperty("TotalAmmount").GetDouble());
		// Company b's user sees its own SPP, which company a's user did not.
		Assert.Contains((await Site.Json(await Site.Client(b.user).GetAsync("api/ru/spp"))).EnumerateArray(), f => f.GetProperty("SppId").GetString() == sppB);
	}

	[Fact]
	public async Task Dn7ListsTheSubtypeNames()
	{
		// The list is read with a financial reader that holds no company.
		var names = (await Site.Json(await Site.Client(Data.User((Data.FinReader, null))).GetAsync("api/spp/dn7"))).EnumerateArray().Select(f => f.GetString());
		// The tests below show how names map to type and subtype: ННС gives 1 and 1, ГС с пилотным
		// стволом gives 2 and 2, МЗС gives 2 and 3.
		Assert.Equal(new[] { "ННС", "ННС с пилотным стволом", "ГС", "ГС с пилотным стволом", "МЗС" }, names);
	}

	[Fact]
	public async Task SppUpdateNeedsFinWriterOrManagerAndFallsBackToTheLocalityName()
	{
		var w = Data.AddWell(Data.Dzo1);
		var (_, be, _) = Company();
		// byName is resolved through a locality name, byWell through a well phase, and keep has
		// its own deposit name and no locality.
		var (byName, byWell, keep) = (Spp(be), Spp(be), Spp(be, null, "Своё"));
		var elements = new object[]
		{
			new { SppId = byName, LocalityName = "М-" + w.Name, Dn7SubTypeName = "ГС с пилотным стволом", ManualWellName = "ручное", NotCostSpp = true },
			new { SppId = byWell, SmbWellId = w.Gtm, LocalityName = "", Dn7SubTypeName = "ННС" },
			new { SppId = keep, LocalityName = "", Dn7SubTypeName = "МЗС", DepositName = "Своё" },
		};
		// Neither a financial reader nor an admin may post SPP changes.
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(Data.User((Data.FinReader, null))).PostAsync("api/ru/spp", Body(elements))).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Client(Data.User((Data.Admin, null))).PostAsync("api/ru/spp", Body(elements))).StatusCode);
		// editorName still being NULL shows that the refused request wrote nothing.
		Assert.Equal(DBNull.Value, Site.Sql("wellsite", "SELECT \"editorName\" FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0", byName));

		// Два месторождения с одним именем и строка без имени не мешают сохранению
		var shared = Site.Unique("М");
		// Adds two deleted well rows sharing one locality name and one row with a NULL name. The
		// save that follows must still succeed despite the duplicate and the missing name.
		foreach (var name in new[] { shared, shared, null })
			Site.Sql("wellsite", "INSERT INTO \"CRS_smb_well\"(dbid, \"uidSmbGtm\", \"uidSmbWell\", \"uidSmbCompany\", \"uidSmbLocality\", \"uidSmbCluster\", \"localityName\", \"isDeleted\") " +
				"VALUES (gen_random_uuid(), gen_random_uuid(), gen_random_uuid(), gen_random_uuid(), gen_random_uuid(), gen_random_uuid(), @p0, true)", name);
		var writer = Data.User((FinWriter, null));
		Assert.Equal(HttpStatusCode.Created, (await Site.Client(writer).PostAsync("api/ru/spp", Body(elements))).StatusCode);
		const string row = "SELECT concat_ws('|', \"DepositName\", \"uidSmbLocality\", \"dn7Type\", \"dn7SubType\", \"ManualWellName\", \"notCostSpp\", \"editorName\") FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0";
		// The locality name becomes DepositName and resolves to w's locality id. ГС с пилотным
		// стволом gives 2 and 2, followed by the manual name, notCostSpp true, and the writer as
		// editor.
		Assert.Equal($"М-{w.Name}|{w.Locality}|2|2|ручное|t|{writer}", Site.Sql("wellsite", row, byName));
		// With an empty LocalityName, the deposit and locality come from the well given by
		// SmbWellId. ННС gives 1 and 1. The NULL ManualWellName is skipped by concat_ws.
		Assert.Equal($"М-{w.Name}|{w.Locality}|1|1|f|{writer}", Site.Sql("wellsite", row, byWell));
		// With no locality, the requested DepositName is kept, and МЗС leaves the type at 2 and
		// the subtype at 3.
		Assert.Equal($"Своё|2|3|f|{writer}", Site.Sql("wellsite", row, keep));
		Assert.Equal(w.Gtm, Site.Sql("wellsite", "SELECT \"uidSmbGtm\" FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0", byWell));

		// Пакет менеджера: неизвестное месторождение отменяет весь пакет
		var manager = Data.User((FinManager, null));
		// The first item is valid on its own. The second names a locality that exists nowhere.
		var batch = new { ModItems = new object[]
		{
			new { SppId = keep, LocalityName = "", Dn7SubTypeName = "ГС", DepositName = "Пакет" },
			new { SppId = byName, LocalityName = Site.Unique("нет"), Dn7SubTypeName = "ГС" },
		} };
		// The unknown locality fails the whole batch with a server error. The first item's
		// DepositName is not saved either, so the batch is applied all or nothing.
		Assert.Equal(HttpStatusCode.InternalServerError, (await Site.Client(manager).PostAsync("api/ru/batch/spp", Body(batch))).StatusCode);
		Assert.Equal("Своё", Site.Sql("wellsite", "SELECT \"DepositName\" FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0", keep));
		// Resending only the valid item succeeds and stamps the manager as editor.
		batch = new { ModItems = new object[] { batch.ModItems[0] } };
		Assert.Equal(HttpStatusCode.Created, (await Site.Client(manager).PostAsync("api/ru/batch/spp", Body(batch))).StatusCode);
		Assert.Equal($"Пакет|{manager}", Site.Sql("wellsite", "SELECT concat_ws('|', \"DepositName\", \"editorName\") FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0", keep));
	}

	[Fact]
	public async Task ClassificationListsTheUncategorizedTransactionsTheUserMaySee()
	{
		var (a, b) = (Company(), Company());
		var spp = Spp(a.be);
		// uncat gets two postings, cat gets one and is then added to a calculation set, and
		// foreign belongs to company b.
		var (uncat, cat, foreign) = (Site.Unique("ci"), Site.Unique("ci"), Site.Unique("ci"));
		Transaction(spp, a.be, 1m, uncat);
		Transaction(spp, a.be, 2m, uncat);
		Transaction(spp, a.be, 3m, cat);
		Transaction(spp, b.be, 4m, foreign);
		// Listing a cost item in TblSapCalculationSetItems is what makes it categorized.
		Site.Sql("wellsite", "INSERT INTO \"TblSapCalculationSetItems\"(dbid, \"uidSet\", \"CostItem\", \"timeCreation\", \"timeEditing\") VALUES (@p0, @p0, @p1, now(), now())", Guid.NewGuid(), cat);

		var response = await Site.Client(a.user).GetAsync("api/sap/classification");
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		// XSSFWorkbook reads the .xlsx format.
		var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
		// Reads column E (index 4) of each row from 1 to LastRowNum, skipping the header row.
		var cells = Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).GetCell(4).StringCellValue).ToArray();
		// One row per uncategorized posting, not one per cost item. The categorized item and the
		// item under company b's BE code are absent.
		Assert.Equal(new[] { uncat, uncat }, cells);
	}

	[Fact]
	public async Task Smb2SapLinksChangedVendorsInOneAuditRecord()
	{
		// Each code is paired with a company named "СМБ " plus the code and a SAP vendor named
		// "САП " plus the code.
		var (v1, v2) = (Site.Unique("V"), Site.Unique("V"));
		var (c1, c2) = (Guid.NewGuid(), Guid.NewGuid());
		foreach (var (v, c) in new[] { (v1, c1), (v2, c2) })
		{
			Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, name) VALUES (@p0, @p1)", c, "СМБ " + v);
			Site.Sql("wellsite", "INSERT INTO \"CRS_SapVendor\"(code, \"VendorName\") VALUES (@p0, @p1)", v, "САП " + v);
		}
		var user = Data.User((Data.Admin, null));
		// Код без строки подрядчика SAP пропускается
		var vendors = new[] { new { Code = Site.Unique("V"), UidSmbCompany = (Guid?)c1 }, new { Code = v1, UidSmbCompany = (Guid?)c1 }, new { Code = v2, UidSmbCompany = (Guid?)c2 } };
		Assert.Equal(HttpStatusCode.OK, (await Site.Client(user).PostAsync("api/smb2sap", Body(vendors))).StatusCode);
		Assert.Equal(c2, Site.Sql("wellsite", "SELECT \"uidSmbCompany\" FROM \"CRS_SapVendor\" WHERE code = @p0", v2));
		// Both changed pairs go into one audit record, each written with its SAP and SMB names.
		var log = Assert.Single(LogMessages(user, "Произведено сопоставление%"));
		Assert.Contains($"(САП {v1}) и СМБ (СМБ {v1})", log);
		Assert.Contains($"(САП {v2}) и СМБ (СМБ {v2})", log);

		// Sending the same mapping again changes nothing, so no second record is written. The "%"
		// pattern matches every message of this user, and only the first record is there.
		Assert.Equal(HttpStatusCode.OK, (await Site.Client(user).PostAsync("api/smb2sap", Body(vendors))).StatusCode);
		Assert.Single(LogMessages(user, "%"));
	}

	[Fact]
	public async Task ContractorsOfTheVisibleWellsAndTheVendorMatchByName()
	{
		var (w1, w2) = (Data.AddWell(Data.Dzo1), Data.AddWell(Data.Dzo2));
		var (c1, c2) = (Guid.NewGuid(), Guid.NewGuid());
		var name = Site.Unique("Подрядчик");
		var (v1, v2, v3) = (Site.Unique("V"), Site.Unique("V"), Site.Unique("V"));
		// c1 is named exactly as the vendors and has a full name. c2's name has a "-2" suffix and
		// no full name.
		Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, name, \"fullName\") VALUES (@p0, @p1, @p1 || ' ООО'), (@p2, @p1 || '-2', NULL)", c1, name, c2);
		var line = Guid.Parse("79F8217B-D938-4857-9A6C-D199F832751D");
		// c1 works on w1 of Dzo1 and c2 on w2 of Dzo2, both with the same company line.
		foreach (var (gtm, c) in new[] { (w1.Gtm, c1), (w2.Gtm, c2) })
			Site.Sql("wellsite", "INSERT INTO \"CRS_well_contractor\"(dbid, \"uidWellWork\", \"uidCompany\", \"uidCompanyLine\") VALUES (@p0, @p1, @p2, @p3)", Guid.NewGuid(), gtm, c, line);
		// v1 and v3 carry exactly the company's name. v2's name has a suffix, so it matches no
		// company.
		Site.Sql("wellsite", "INSERT INTO \"CRS_SapVendor\"(code, \"VendorName\") VALUES (@p0, @p3), (@p1, @p3 || ' нет'), (@p2, @p3)", v1, v2, v3, name);

		var user = Data.User(("ДЗО-1", Data.Dzo1));
		// The result is keyed by vendor code. v1 matches c1 by name, and c2 has a different name
		// and sits on a well of Dzo2.
		var matched = await Site.Json(await Site.Client(user).PostAsync($"api/contractor/{v1}", null));
		Assert.Equal(c1, matched.GetProperty(v1).GetGuid());
		// An unmatched vendor gets a JSON null, and no company is stored on its row.
		Assert.Equal(JsonValueKind.Null, (await Site.Json(await Site.Client(user).PostAsync($"api/contractor/{v2}", null))).GetProperty(v2).ValueKind);
		Assert.Equal(DBNull.Value, Site.Sql("wellsite", "SELECT \"uidSmbCompany\" FROM \"CRS_SapVendor\" WHERE code = @p0", v2));

		var list = (await Site.Json(await Site.Client(user).GetAsync("api/contractors"))).EnumerateArray().ToArray();
		var item = Assert.Single(list, f => f.GetProperty("Id").GetGuid() == c1);
		Assert.Equal(name + " ООО", item.GetProperty("FullName").GetString());
		// Lines holds the company line of the well link. SapCodes holds only v1, because v3 shares
		// the name but was never matched.
		Assert.Equal(new[] { line }, item.GetProperty("Lines").EnumerateArray().Select(f => f.GetGuid()));
		Assert.Equal(new[] { v1 }, item.GetProperty("SapCodes").EnumerateArray().Select(f => f.GetString()));
		// c2 is absent because its only well belongs to Dzo2, which this user does not hold.
		Assert.DoesNotContain(list, f => f.GetProperty("Id").GetGuid() == c2);
	}
}
