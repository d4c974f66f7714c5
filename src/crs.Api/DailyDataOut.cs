using System;

namespace crs.Api
{
	/// <summary>Данные «глубина-день» по скважине: фактическая кривая, кривые скважин-аналогов и положения долота</summary>
	public class DailyDataOut
	{
		/// <summary>Идентификатор ГТМ скважины</summary>
		public Guid GtmId { get; set; }

		/// <summary>Наименование скважины</summary>
		public string WellName { get; set; }

		/// <summary>Фактическая кривая скважины</summary>
		public DayDepthPoint[] Actual { get; set; }

		/// <summary>Кривые скважин-аналогов, отобранных по признакам запроса</summary>
		public DayDepthSeries[] Similar { get; set; }

		/// <summary>Положения долота; заполняются только по запросу (withBitDepth)</summary>
		public BitDepthPoint[] BitPositions { get; set; }
	}
}
