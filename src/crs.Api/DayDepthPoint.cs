using System;

namespace crs.Api
{
	/// <summary>Точка кривой «глубина-день»: сутки от начала бурения, дата и глубина забоя</summary>
	public class DayDepthPoint
	{
		/// <summary>Сутки от начала бурения</summary>
		public double Day { get; set; }

		/// <summary>Дата</summary>
		public DateTime Date { get; set; }

		/// <summary>Глубина забоя, м</summary>
		public double? Depth { get; set; }
	}
}
