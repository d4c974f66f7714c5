using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Настройка приложения (и пользователя, если задан userName)</summary>
	[Table("APP_settings")]
	public class APP_settings
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidApp { get; set; }
		/// <summary>Шаблон LIKE имени пользователя; null — общая настройка</summary>
		[Column, Nullable] public string userName { get; set; }
		[Column, NotNull] public string key { get; set; }
		[Column, Nullable] public string contents { get; set; }
	}
}
