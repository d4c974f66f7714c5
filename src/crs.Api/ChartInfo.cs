namespace crs.Api
{
	/// <summary>Описание графика аналитики: код, подпись и показатели на нём</summary>
	public class ChartInfo
	{
		/// <summary>Код графика</summary>
		public string Name { get; set; }

		/// <summary>Заголовок графика</summary>
		public string Caption { get; set; }

		/// <summary>Коды показателей графика</summary>
		public string[] Parameters { get; set; }
	}
}
