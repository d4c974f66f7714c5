/*
 * Smoke tests for the hosted site. The OData metadata must declare each of the seven entity sets.
 * A JSON POST to the RIA-style PivotDataService CreateXlsTable endpoint must return a base64 BIFF
 * workbook whose first sheet holds the header row followed by the data rows.
 */
using System.Text;
using NPOI.HSSF.UserModel;

namespace WSReport.Tests;

/// <summary>Сборка, хост и обработчик RIA: то, на чём стоит весь сайт.</summary>
public class HostTests
{
	[Fact]
	public async Task MetadataListsTheSevenEntitySets()
	{
		var xml = await Site.Client().GetStringAsync("odata/$metadata");
		foreach (var set in new[] { "Agreements", "Psd", "Rd", "WellDoc", "Company", "RefWellGtm", "FsEntry" })
			Assert.Contains($"EntitySet Name=\"{set}\"", xml);
	}

	[Fact]
	public async Task CreateXlsTableThroughTheRiaHandlerGivesTheCells()
	{
		// Data is a flat row-major list: with two column names, the four values make two rows,
		// 101/2500 and 102/3100.5, which the test expects back as sheet rows 1 and 2 under header
		// row 0.
		var body = "{\"dataTable\":{\"ColumnNames\":[\"Скважина\",\"Глубина\"],\"ColumnTypes\":[18,14],\"Data\":[\"101\",\"2500\",\"102\",\"3100.5\"]},\"worksheetName\":\"Лист1\"}";
		var response = await Site.Client().PostAsync("Services/WSReport-Web-Services-PivotDataService.svc/json/CreateXlsTable",
			new StringContent(body, Encoding.UTF8, "application/json"));
		Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
		// The response body is a JSON string literal, so it is deserialized to a plain string
		// before base64 decoding.
		var bytes = Convert.FromBase64String(System.Text.Json.JsonSerializer.Deserialize<string>(await response.Content.ReadAsStringAsync()));
		var sheet = new HSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0);
		var cells = Enumerable.Range(0, 3).Select(r => sheet.GetRow(r)).Select(row => string.Join("|", row.Cells.Select(c => c.ToString()))).ToArray();
		Assert.Equal(new[] { "Скважина|Глубина", "101|2500", "102|3100.5" }, cells);
	}
}
