/*
 * Maps user-to-profile membership; the two-part key lets each user and profile pair appear once.
 */
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Членство пользователя в профиле</summary>
	[Table("udp_UserProfiles")]
	public class udp_UserProfiles
	{
		[Column, PrimaryKey(0)] public int idUser { get; set; }
		[Column, PrimaryKey(1)] public int idProfile { get; set; }
	}
}
