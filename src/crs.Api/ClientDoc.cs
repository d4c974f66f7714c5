namespace crs.Api
{
	/// <summary>Документ, присланный клиентом для временной выдачи</summary>
	public class ClientDoc
	{
		/// <summary>Имя файла</summary>
		public string name { get; set; }

		/// <summary>Расширение, с точкой или без</summary>
		public string ext { get; set; }

		/// <summary>Содержимое в base64</summary>
		public string data { get; set; }
	}
}
