/*
 * Maps the udp_IntegrationLog table: one row per run of an integration service, with start and
 * optional end times, a status code, log text and a description of changes.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Запуск службы интеграции</summary>
	[Table("udp_IntegrationLog")]
	public class udp_IntegrationLog
	{
		[Column, PrimaryKey] public Guid id { get; set; }
		[Column, NotNull] public Guid serviceId { get; set; }
		[Column, Nullable] public string serviceName { get; set; }
		[Column, NotNull] public DateTime startDate { get; set; }
		[Column, Nullable] public DateTime? endDate { get; set; }
		/// <summary>1 — выполняется, 0 — завершён, 2 — ошибка</summary>
		[Column, Nullable] public int? status { get; set; }
		[Column, Nullable] public string logInfo { get; set; }
		[Column, Nullable] public string changes { get; set; }
	}
}
