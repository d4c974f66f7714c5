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

		/// <summary>Наименование фактической кривой</summary>
		public string ActualName { get; set; }

		/// <summary>Фактическая кривая скважины</summary>
		public DayDepthPoint[] Actual { get; set; }

		/// <summary>Кривые скважин-аналогов, отобранных по признакам запроса</summary>
		public DayDepthSeries[] Similar { get; set; }

		/// <summary>Плановая кривая (от нуля до плановой глубины за плановую продолжительность); null без плана</summary>
		public DayDepthSeries Plan { get; set; }

		/// <summary>Средняя глубина скважин-аналогов по суткам; null без аналогов</summary>
		public DayDepthSeries Average { get; set; }

		/// <summary>Самая быстрая из скважин-аналогов; null без аналогов</summary>
		public DayDepthSeries Best { get; set; }

		/// <summary>Положения долота; заполняются только по запросу (withBitDepth)</summary>
		public BitDepthPoint[] BitPositions { get; set; }
	}
}
