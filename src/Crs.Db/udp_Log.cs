/*
 * Maps the udp_Log audit table: module, application id, user, action code, message or error text
 * and event time.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Запись журнала аудита</summary>
	[Table("udp_Log")]
	public class udp_Log
	{
		/// <summary>
		/// Identity means the database assigns id on insert, so new rows are written without
		/// setting it.
		/// </summary>
		[Column, PrimaryKey, Identity] public long id { get; set; }
		/// <summary>udp_Modules.id</summary>
		[Column, NotNull] public int idModule { get; set; }
		/// <summary>Идентификатор приложения (udp_Modules.idf)</summary>
		[Column, NotNull] public Guid appId { get; set; }
		[Column, Nullable] public string moduleName { get; set; }
		[Column, Nullable] public string userName { get; set; }
		/// <summary>(int)UDSLogAction</summary>
		[Column, NotNull] public int action { get; set; }
		[Column, Nullable] public string msgText { get; set; }
		[Column, Nullable] public string errText { get; set; }
		[Column, NotNull] public DateTime timeEvent { get; set; }
	}
}
