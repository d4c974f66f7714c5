namespace WSReport.Web.Controllers
{
	/// <summary> Источник текущих настроек </summary>
	public enum SettingsSource
	{
		/// <summary> Источник неопределен </summary>
		Unknown = 0,
		/// <summary>
		/// The settings come from the user's own record or from a profile.
		/// </summary>
		User = 1,
		Profile = 2
	}
}
