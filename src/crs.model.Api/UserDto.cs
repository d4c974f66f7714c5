/*
 * Carries a udpsys user's id and name, as listed in ProfileDto.Users.
 */
namespace crs.model.Api
{
	/// <summary>Пользователь udpsys</summary>
	public class UserDto
	{
		/// <summary>udp_Users.id</summary>
		public int Id { get; set; }

		public string Name { get; set; }
	}
}
