global using Xunit;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Npgsql;

// Тесты кладут строки в общие базы и считают их: по одному
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WSReport.Tests;

/// <summary>Запущенный сайт (scripts/start.sh) и его базы: клиент HTTP и строки, которые тест кладёт сам.</summary>
public static class Site
{
	public static readonly string Url = Environment.GetEnvironmentVariable("WSREPORT_URL") ?? "http://127.0.0.1:8080/";

	/// <summary>Клиент без учётных данных (аноним) или с Basic-учёткой пользователя.</summary>
	public static HttpClient Client(string user = null)
	{
		var client = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
		if (user != null)
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":x")));
		return client;
	}

	public static NpgsqlConnection Db(string name)
	{
		var cn = new NpgsqlConnection($"Host=127.0.0.1;Database={name};Username=wsreport;Password=wsreport");
		cn.Open();
		return cn;
	}

	/// <summary>Выполнить SQL с параметрами @p0, @p1, ...; вернуть первое значение.</summary>
	public static object Sql(string db, string sql, params object[] args)
	{
		using var cn = Db(db);
		using var cmd = new NpgsqlCommand(sql, cn);
		for (var i = 0; i < args.Length; i++)
			cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
		return cmd.ExecuteScalar();
	}

	/// <summary>Тело успешного ответа как JSON (иначе тест падает с адресом, кодом и текстом ответа).</summary>
	public static async Task<JsonElement> Json(HttpResponseMessage response)
	{
		var text = await response.Content.ReadAsStringAsync();
		Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage?.RequestUri} {(int)response.StatusCode}: {text}");
		return JsonDocument.Parse(text).RootElement;
	}

	/// <summary>Уникальное имя для строк одного теста.</summary>
	public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];
}
