using LinqToDB.Mapping;

namespace crs.model.Db
{
	/// <summary>Настройки рассылки дашборда пользователю или профилю</summary>
	[Table("udp_DashboardMailingSettings")]
	public class udp_DashboardMailingSettings
	{
		[Column, PrimaryKey, Identity] public int id { get; set; }
		/// <summary>udp_Users.id</summary>
		[Column, Nullable] public int? idUser { get; set; }
		/// <summary>udp_Profiles.id</summary>
		[Column, Nullable] public int? idProfile { get; set; }
		/// <summary>XML массива DashboardMailingData</summary>
		[Column, Nullable] public string dataContent { get; set; }
	}
}
