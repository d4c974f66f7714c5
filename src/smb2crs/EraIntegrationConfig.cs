namespace smb2crs
{
	/// <summary>Подключение к API ЭРА (appSettings ApiUrlEra, User, Password); относительный адрес — от папки сайта</summary>
	public class EraIntegrationConfig
	{
		public string Url { get; set; }

		public string User { get; set; }

		public string Password { get; set; }
	}
}
