namespace crs.model.Api
{
	/// <summary>Профиль (роль) udpsys с его пользователями</summary>
	public class ProfileDto
	{
		/// <summary>udp_Profiles.id</summary>
		public int Id { get; set; }

		public string Name { get; set; }

		public UserDto[] Users { get; set; }
	}
}
