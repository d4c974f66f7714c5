namespace crs.model.Api
{
	/// <summary>Рассылка, время которой попало в запрошенный интервал</summary>
	public class ActualDashboardMailingItem
	{
		public DashboardReportType Report { get; set; }

		public DashboardFrequencyType Frequency { get; set; }

		/// <summary>udp_Users.id, если настройка пользователя</summary>
		public int? UserId { get; set; }

		/// <summary>udp_Profiles.id, если настройка профиля</summary>
		public int? RoleId { get; set; }
	}
}
