namespace crs.Api
{
	/// <summary>Описание показателя для списков параметров (физика, затраты)</summary>
	public class ParameterInfo
	{
		/// <summary>Код показателя (передаётся в ?parameter=)</summary>
		public string Name { get; set; }

		/// <summary>Подпись показателя</summary>
		public string Caption { get; set; }

		/// <summary>Единица измерения</summary>
		public string Unit { get; set; }
	}
}
