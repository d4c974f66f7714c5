using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Профиль (роль) udpsys</summary>
	[Table("udp_Profiles")]
	public class udp_Profiles
	{
		[Column, PrimaryKey, Identity] public int id { get; set; }
		[Column, NotNull] public string name { get; set; }
		[Column, Nullable] public string annotation { get; set; }
		/// <summary>Компания, к данным которой профиль даёт доступ</summary>
		[Column, Nullable] public Guid? uidCompany { get; set; }
	}
}
