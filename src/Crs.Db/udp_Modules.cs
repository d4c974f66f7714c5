/*
 * Maps the udp_Modules table, which pairs an application id with a numeric module id and a name.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Модуль (приложение) udpsys</summary>
	[Table("udp_Modules")]
	public class udp_Modules
	{
		/// <summary>
		/// Assigned by the database on insert. udp_Log.idModule refers to this value.
		/// </summary>
		[Column, PrimaryKey, Identity] public int id { get; set; }
		/// <summary>Идентификатор приложения (CeresModule.*)</summary>
		[Column, NotNull] public Guid idf { get; set; }
		[Column, Nullable] public string name { get; set; }
	}
}
