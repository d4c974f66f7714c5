using System;

namespace crs.Api
{
	/// <summary>Кривая «глубина-день»: скважины-аналога, плановая, средняя или лучшая</summary>
	public class DayDepthSeries
	{
		/// <summary>Идентификатор ГТМ скважины (у средней кривой — пустой)</summary>
		public Guid GtmId { get; set; }

		/// <summary>Наименование: скважины (месторождение, куст, скважина) или кривой</summary>
		public string Name { get; set; }

		/// <summary>Точки кривой</summary>
		public DayDepthPoint[] Points { get; set; }
	}
}
