using System;

namespace crs.Api
{
	/// <summary>Кривая «глубина-день» одной скважины-аналога</summary>
	public class DayDepthSeries
	{
		/// <summary>Идентификатор ГТМ скважины</summary>
		public Guid GtmId { get; set; }

		/// <summary>Наименование скважины (месторождение, куст, скважина)</summary>
		public string WellName { get; set; }

		/// <summary>Точки кривой</summary>
		public DayDepthPoint[] Points { get; set; }
	}
}
