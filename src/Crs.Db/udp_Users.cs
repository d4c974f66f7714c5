/*
 * Maps user rows for linq2db: name holds a LIKE pattern matched against login names, beginDate is
 * required, and expiredDate may be null.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Пользователь udpsys</summary>
	[Table("udp_Users")]
	public class udp_Users
	{
		[Column, PrimaryKey, Identity] public int id { get; set; }
		/// <summary>Шаблон LIKE имени входа (DOMAIN\user)</summary>
		[Column, NotNull] public string name { get; set; }
		[Column, Nullable] public string displayName { get; set; }
		[Column, NotNull] public DateTime beginDate { get; set; }
		[Column, Nullable] public DateTime? expiredDate { get; set; }
	}
}
