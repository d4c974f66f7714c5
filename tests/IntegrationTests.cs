/*
 * Drives the integration runs over HTTP as an Admin user. CSV files are dropped into the App_Data
 * exchange folders (sap, nsi, smb), a run is started with POST api/integration/{serviceId}, and
 * results are read back from wellsite tables and from the newest udp_IntegrationLog row of that
 * service. Other tests cover the ERA plan load from era/plans.json, 400 for a service with a
 * running log row and 404 for an unknown id, the text download of a run's log, and
 * GetIntegrationStat with the update request stored by SwitchOnIntegation. Files written by a test
 * are deleted in finally blocks.
 */
using System.Net;
using System.Text.Json;

namespace WSReport.Tests;

/// <summary>Интеграции: запуск служб, их журнал, состояние по системам, запрос обновления.</summary>
public class IntegrationTests
{
	/// <summary>
	/// Four levels up from the test binaries folder is src/App_Data, the root of the exchange
	/// folders and of era/plans.json.
	/// </summary>
	static readonly string AppData = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/App_Data"));
	/// <summary>
	/// Service ids as matched against udp_IntegrationLog.serviceId; Run posts them as the last path
	/// segment.
	/// </summary>
	const string Sap = "2107171F-313C-41E9-8DE1-866D0801AA5B", Era = "89BBB10C-27EF-4A2E-8FC3-6D00DAA81AF8",
		Nsi = "2E8C3C6E-1CCD-422F-9576-00374E35409C", Smb = "B519241A-7108-46D3-9A68-C5CA91E02264", Agreement = "9FBCEFD2-33CB-4DA8-A040-972EA6C45E15";
	const string Stat = "Services/WSReport-Web-Services-PivotDataService.svc/json/GetIntegrationStat";

	/// <summary>
	/// One Admin client shared by all tests of the class.
	/// </summary>
	static readonly HttpClient Admin = Site.Client(Data.User((Data.Admin, null)));

	static Task<HttpResponseMessage> Run(string service) => Admin.PostAsync("api/integration/" + service, null);

	/// <summary>Файл папки обмена (sap, nsi, smb): строки через «;», первая — имена столбцов.</summary>
	static string Put(string folder, string name, params string[] lines)
	{
		// Creates the folder when missing and overwrites a file of the same name; the returned
		// path is what the caller deletes afterwards.
		var file = Path.Combine(AppData, folder, name + ".csv");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllLines(file, lines);
		return file;
	}

	/// <summary>Столбец последнего запуска службы в udp_IntegrationLog.</summary>
	static object LastRun(string service, string column) =>
		Site.Sql("udpsys", $"SELECT \"{column}\" FROM \"udp_IntegrationLog\" WHERE \"serviceId\" = @p0 ORDER BY \"startDate\" DESC LIMIT 1", Guid.Parse(service));

	static object Count(string sql, params object[] args) => Site.Sql("wellsite", "SELECT count(*) FROM " + sql, args);

	[Fact]
	public async Task SapRunLoadsEachFileOnceAndKeepsUnnamedColumns()
	{
		// Unique values keep rows of other runs out of the counts; the three files share one name
		// stem, with spp replaced to form the transaction and vendor file names.
		var (spp, old, vendor, name) = (Site.Unique("SPP-"), Site.Unique("SPP-"), Site.Unique("V"), Site.Unique("CRS_sap_spp_"));
		// The existing SPP row carries a ManualWellName that is not in the file, so the run must
		// update this row without clearing that column.
		Site.Sql("wellsite", "INSERT INTO \"CRS_sap_spp\"(\"uidSpp\", \"SppName\", \"ManualWellName\") VALUES (@p0, 'было', 'ручное')", old);
		// The file name prefix decides the target table: CRS_sap_spp_, CRS_sap_transaction_ and
		// CRS_SapVendor_ files fill CRS_sap_spp, CRS_sap_transaction and CRS_SapVendor.
		var files = new[]
		{
			Put("sap", name, "uidSpp;SppName;DzoCode", $"{spp};Скв 1;BE1", $"{old};стало;BE1"),
			Put("sap", name.Replace("spp", "transaction"), "WorkBreakdownStructure;PostingDate;Ammount;VendorCode", $"{spp};2026-03-01;1500,50;{vendor}", $"{spp};2026-03-02;100.25;{vendor}"),
			Put("sap", name.Replace("sap_spp", "SapVendor"), "code;VendorName", $"{vendor};Подрядчик"),
		};
		try
		{
			Assert.Equal(HttpStatusCode.OK, (await Run(Sap)).StatusCode);
			Assert.Equal(2L, Count("\"CRS_sap_transaction\" WHERE \"WorkBreakdownStructure\" = @p0 AND \"VendorCode\" = @p1", spp, vendor));
			// One amount uses a decimal comma and one a point; 1500.50 + 100.25 = 1600.75 only if
			// both forms are read as the same decimal.
			Assert.Equal(1600.75m, Site.Sql("wellsite", "SELECT sum(\"Ammount\") FROM \"CRS_sap_transaction\" WHERE \"WorkBreakdownStructure\" = @p0", spp));
			Assert.Equal("Подрядчик", Site.Sql("wellsite", "SELECT \"VendorName\" FROM \"CRS_SapVendor\" WHERE code = @p0", vendor));
			// Известный СПП-элемент: обновлены столбцы файла, ручное сопоставление осталось
			Assert.Equal("стало|ручное", Site.Sql("wellsite", "SELECT \"SppName\" || '|' || \"ManualWellName\" FROM \"CRS_sap_spp\" WHERE \"uidSpp\" = @p0", old));
			// status 0 is a finished run; the last test also sees 1 for a run in progress and 2
			// for a failed one.
			Assert.Equal(0, LastRun(Sap, "status"));
			// For each file, changes lists inserted (+) and updated (~) rows: here the new SPP and
			// the changed old one.
			Assert.Contains(name + ".csv: +1 ~1", (string)LastRun(Sap, "changes"));
			Assert.Equal("Интеграция транзакций SAP", LastRun(Sap, "serviceName"));

			// Второй запуск: загруженные файлы не загружаются снова
			Assert.Equal(HttpStatusCode.OK, (await Run(Sap)).StatusCode);
			Assert.Equal(2L, Count("\"CRS_sap_transaction\" WHERE \"WorkBreakdownStructure\" = @p0", spp));
			// With nothing new in the folder the run still answers 200 and logs this text.
			Assert.Equal("файлов нет", LastRun(Sap, "changes"));
		}
		finally
		{
			// Загруженные файлы перенесены в sap/loaded; после неудачного запуска — остались в sap
			foreach (var file in files)
			{
				File.Delete(file);
				File.Delete(Path.Combine(AppData, "sap", "loaded", Path.GetFileName(file)));
			}
		}
	}

	[Fact]
	public async Task NsiAndSmbRunsWriteTheirRows()
	{
		// gtm is the SMB row the assertions look up; name keeps the file names and the locality,
		// cluster and well names unique.
		var (code, gtm, name) = (Site.Unique("N"), Guid.NewGuid(), Site.Unique("t"));
		var files = new[]
		{
			Put("nsi", "CRS_nsi_field_" + name, "Code;Name;uidUsoi", $"{code};Месторождение;U1"),
			Put("nsi", "CRS_nsi_well_" + name, "Code;Name;FieldCode;ClusterCode", $"{code};Скв 1;{code};К1"),
			Put("smb", "CRS_smb_well_" + name, "uidSmbGtm;uidSmbWell;uidSmbCompany;uidSmbLocality;uidSmbCluster;dzoName;localityName;clusterName;wellName;drillType;profileType",
				$"{gtm};{Guid.NewGuid()};{Data.Dzo1};{Guid.NewGuid()};{Guid.NewGuid()};ДЗО-1;М-{name};К-{name};{name};1;2"),
		};
		// Повторяющийся ГТМ в таблице не мешает загрузке
		Site.Sql("wellsite", "INSERT INTO \"CRS_smb_well\"(dbid, \"uidSmbGtm\", \"uidSmbWell\", \"uidSmbCompany\", \"uidSmbLocality\", \"uidSmbCluster\", \"localityName\", \"isDeleted\") " +
			"VALUES (@p0, @p2, @p2, @p2, @p2, @p2, @p3, true), (@p1, @p2, @p2, @p2, @p2, @p2, @p3, true)", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Site.Unique("М-"));
		try
		{
			Assert.Equal(HttpStatusCode.OK, (await Run(Nsi)).StatusCode);
			// Joining on FieldCode checks that the field file and the well file produced matching
			// rows.
			Assert.Equal("Скв 1", Site.Sql("wellsite", "SELECT w.\"Name\" FROM \"CRS_nsi_well\" w JOIN \"CRS_nsi_field\" f ON f.\"Code\" = w.\"FieldCode\" WHERE w.\"Code\" = @p0", code));
			// +1 ~0: the well row was new and nothing was updated.
			Assert.Contains("CRS_nsi_well_" + name + ".csv: +1 ~0", (string)LastRun(Nsi, "changes"));

			Assert.Equal(HttpStatusCode.OK, (await Run(Smb)).StatusCode);
			// wellName, dzoName and profileType come straight from the SMB line.
			Assert.Equal(name + "|ДЗО-1|2", Site.Sql("wellsite", "SELECT \"wellName\" || '|' || \"dzoName\" || '|' || \"profileType\" FROM \"CRS_smb_well\" WHERE \"uidSmbGtm\" = @p0", gtm));
			Assert.Equal(0, LastRun(Smb, "status"));
		}
		finally
		{
			foreach (var file in files)
				File.Delete(file);
		}
	}

	[Fact]
	public async Task EraRunWritesPlansAndReplacesTheirWells()
	{
		// Expected values come from the first plan in the same plans.json the ERA run loads, so
		// the test follows that file's contents.
		var plan = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppData, "era", "plans.json"))).RootElement[0];
		var id = plan.GetProperty("dbid").GetGuid();
		// Removes the plan and its wells (matched by uidPlan) so the run has to insert them again.
		Site.Sql("wellsite", "DELETE FROM \"CRS_v_drill_plan_well\" WHERE \"uidPlan\" = @p0; DELETE FROM \"CRS_v_drill_plan\" WHERE dbid = @p0", id);

		Assert.Equal(HttpStatusCode.OK, (await Run(Era)).StatusCode);
		Assert.Equal(plan.GetProperty("name").GetString(), Site.Sql("wellsite", "SELECT name FROM \"CRS_v_drill_plan\" WHERE dbid = @p0", id));
		// 3 is this plan's well count in plans.json, re-checked below after one well is removed.
		Assert.Equal(3L, Count("\"CRS_v_drill_plan_well\" WHERE \"uidPlan\" = @p0", id));

		// Повторная загрузка: согласование плана остаётся, скважины берутся из ЭРА
		Site.Sql("wellsite", "UPDATE \"CRS_v_drill_plan\" SET \"reviewStatus\" = 2 WHERE dbid = @p0; DELETE FROM \"CRS_v_drill_plan_well\" WHERE dbid = @p1", id, plan.GetProperty("wells")[0].GetProperty("dbid").GetGuid());
		Assert.Equal(HttpStatusCode.OK, (await Run(Era)).StatusCode);
		Assert.Equal(2, Site.Sql("wellsite", "SELECT \"reviewStatus\" FROM \"CRS_v_drill_plan\" WHERE dbid = @p0", id));
		Assert.Equal(3L, Count("\"CRS_v_drill_plan_well\" WHERE \"uidPlan\" = @p0", id));
		// План без скважин и скважины без dbid загружаются
		Assert.Equal("планов 2, скважин 3", LastRun(Era, "changes"));
	}

	[Fact]
	public async Task RunningServiceGives400AndUnknownGives404()
	{
		// The agreements service first runs normally and answers 200.
		Assert.Equal(HttpStatusCode.OK, (await Run(Agreement)).StatusCode);
		var running = Guid.NewGuid();
		// This row with status 1 and a start date one day ahead stands for a run in progress; it
		// is deleted in finally so it cannot block later runs.
		Site.Sql("udpsys", "INSERT INTO \"udp_IntegrationLog\"(id, \"serviceId\", \"startDate\", status) VALUES (@p0, @p1, now() + interval '1 day', 1)", running, Guid.Parse(Agreement));
		try
		{
			Assert.Equal(HttpStatusCode.BadRequest, (await Run(Agreement)).StatusCode);
		}
		finally
		{
			Site.Sql("udpsys", "DELETE FROM \"udp_IntegrationLog\" WHERE id = @p0", running);
		}
		// A random id names no service, giving 404.
		Assert.Equal(HttpStatusCode.NotFound, (await Run(Guid.NewGuid().ToString())).StatusCode);
	}

	[Fact]
	public async Task LogIsATxtDownloadOr404()
	{
		Assert.Equal(HttpStatusCode.OK, (await Run(Nsi)).StatusCode);
		// The id of the run just made; its log is served as a text file named after the service.
		var response = await Admin.GetAsync($"api/integration/logs/{LastRun(Nsi, "id")}");
		Assert.Equal(HttpStatusCode.OK, response.StatusCode);
		Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
		Assert.Equal("Интеграция НСИ.txt", Uri.UnescapeDataString(response.Content.Headers.ContentDisposition.FileName));
		// The body is exactly the logInfo column of that run.
		Assert.Equal(LastRun(Nsi, "logInfo"), await response.Content.ReadAsStringAsync());
		Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync($"api/integration/logs/{Guid.NewGuid()}")).StatusCode);

		// Идущий запуск (загрузка ждёт блокировки таблицы): журнал пока пуст
		var file = Put("nsi", Site.Unique("CRS_nsi_field_"), "Code;Name", $"{Site.Unique("F")};М");
		var before = LastRun(Nsi, "id");
		try
		{
			Task<HttpResponseMessage> run;
			using (var cn = Site.Db("wellsite"))
			using (var tx = cn.BeginTransaction())
			{
				// ACCESS EXCLUSIVE inside the open transaction blocks the run's access to
				// CRS_nsi_field until the transaction is disposed at the end of the using block.
				new Npgsql.NpgsqlCommand("LOCK TABLE \"CRS_nsi_field\" IN ACCESS EXCLUSIVE MODE", cn, tx).ExecuteNonQuery();
				// The run is started but not awaited here; awaiting it while this transaction
				// holds the lock would never return.
				run = Run(Nsi);
				// Waits up to 100 × 100 ms (10 s) for a newer log row, meaning the run has
				// registered itself.
				for (var i = 0; i < 100 && LastRun(Nsi, "id").Equals(before); i++)
					await Task.Delay(100);
				Assert.Equal(1, LastRun(Nsi, "status"));
				response = await Admin.GetAsync($"api/integration/logs/{LastRun(Nsi, "id")}");
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				// While the run is in progress its log download is 200 with an empty body.
				Assert.Equal("", await response.Content.ReadAsStringAsync());
			}
			// Disposing the transaction without commit releases the lock; only then can the run
			// finish with 200.
			Assert.Equal(HttpStatusCode.OK, (await run).StatusCode);
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public async Task StatShowsFailedAndLastRunsAndSwitchOnRequestsUpdate()
	{
		var key = Site.Unique("key");
		// A unique key lets the APP_settings row and the udp_Log messages of this test be found by
		// it.
		var switchOn = "Services/WSReport-Web-Services-PivotDataService.svc/json/SwitchOnIntegation?key=" + key;
		Assert.Equal(HttpStatusCode.OK, (await Admin.GetAsync(switchOn)).StatusCode);
		// contents is reset to '0' between the two calls; the string_agg result '1' shows that the
		// second call set the same single row back to 1, whereas two rows would give '1,1'.
		Site.Sql("wellsite", "UPDATE \"APP_settings\" SET contents = '0' WHERE key = @p0", key);
		Assert.Equal(HttpStatusCode.OK, (await Admin.GetAsync(switchOn)).StatusCode);
		Assert.Equal("1", Site.Sql("wellsite", "SELECT string_agg(contents, ',') FROM \"APP_settings\" WHERE key = @p0 AND \"uidApp\" = '6AA84100-C443-4C04-B60D-BB73B3727C98' AND \"userName\" IS NULL", key));

		// Файл с неверной датой: запуск — ошибка, в журнале — её текст
		var bad = Put("sap", Site.Unique("CRS_sap_transaction_"), "WorkBreakdownStructure;PostingDate;Ammount", "X;не дата;1");
		try
		{
			Assert.Equal(HttpStatusCode.InternalServerError, (await Run(Sap)).StatusCode);
		}
		finally
		{
			File.Delete(bad);
		}
		// status 2 marks the failed run, and its logInfo keeps the exception text.
		Assert.Equal(2, LastRun(Sap, "status"));
		Assert.Contains("FormatException", (string)LastRun(Sap, "logInfo"));
		var stat = JsonDocument.Parse(await Admin.GetStringAsync(Stat)).RootElement;
		Assert.True(stat.GetProperty("Sap").GetProperty("IsError").GetBoolean());
		Assert.Equal("[Интеграция] с SAP: ошибка", stat.GetProperty("Sap").GetProperty("Message").GetString());
		// Two log messages end with the key, one for each SwitchOnIntegation call above.
		Assert.Equal(2L, Site.Sql("udpsys", "SELECT count(*) FROM \"udp_Log\" WHERE \"msgText\" LIKE '%данных ' || @p0", key));

		// With the bad file deleted, the next SAP run succeeds with no files, which clears IsError
		// in the stat.
		Assert.Equal(HttpStatusCode.OK, (await Run(Sap)).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await Run(Nsi)).StatusCode);
		stat = JsonDocument.Parse(await Admin.GetStringAsync(Stat)).RootElement;
		Assert.False(stat.GetProperty("Sap").GetProperty("IsError").GetBoolean());
		Assert.Equal("[Интеграция] с SAP: файлов нет", stat.GetProperty("Sap").GetProperty("Message").GetString());
		Assert.StartsWith("[Интеграция] Справочники НСИ: ", stat.GetProperty("Nsi").GetProperty("Message").GetString());
		// Date is the time of the NSI run just made, hence within the last five minutes.
		Assert.True(stat.GetProperty("Nsi").GetProperty("Date").GetDateTime() > DateTime.Now.AddMinutes(-5));
	}
}
