namespace smb2crs
{
	/// <summary>Подключение к API ЭРА (appSettings ApiUrlEra, User, Password)</summary>
	public class EraIntegrationConfig
	{
		public string Url { get; set; }

		public string User { get; set; }

		public string Password { get; set; }
	}
}
