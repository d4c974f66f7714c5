namespace crs.Api
{
	/// <summary>Один показатель карточки (скважины или подрядчика): код, подпись и значение</summary>
	public class CardParameter
	{
		/// <summary>Код показателя</summary>
		public string Name { get; set; }

		/// <summary>Подпись показателя для вывода</summary>
		public string Caption { get; set; }

		/// <summary>Значение; null, если данных нет</summary>
		public double? Value { get; set; }
	}
}
