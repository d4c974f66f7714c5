namespace crs.model.Api
{
	/// <summary>Новая настройка рассылки для пользователя или профиля</summary>
	public class DashboardMailingItemDto
	{
		public DashboardReportType Report { get; set; }

		/// <summary>Время отправки: строки TimeSpan через «;»</summary>
		public string Times { get; set; }

		/// <summary>udp_Users.id; null — настройка профиля</summary>
		public int? UserId { get; set; }

		/// <summary>udp_Profiles.id; null — настройка пользователя</summary>
		public int? RoleId { get; set; }
	}
}
