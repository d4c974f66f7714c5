using System;

namespace crs.Api
{
	/// <summary>Точка положения долота: сутки от начала бурения, дата и глубина долота</summary>
	public class BitDepthPoint
	{
		/// <summary>Сутки от начала бурения</summary>
		public double Day { get; set; }

		/// <summary>Дата и время</summary>
		public DateTime Date { get; set; }

		/// <summary>Глубина долота, м</summary>
		public double? Depth { get; set; }
	}
}
