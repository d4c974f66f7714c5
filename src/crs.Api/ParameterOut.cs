using System;

namespace crs.Api
{
	/// <summary>Ряд значений одного параметра аналитики для одного объекта</summary>
	public class ParameterOut
	{
		/// <summary>Группировка по периоду</summary>
		public enum PeriodGroupModeEnum
		{
			Month = 0,
			Quarter = 1,
			HalfYear = 2,
			Year = 3,
		}

		/// <summary>Группировка по объекту</summary>
		public enum ObjectGroupModeEnum
		{
			/// <summary>Филиал (ДЗО)</summary>
			Branch = 0,
			/// <summary>Месторождение</summary>
			Locality = 1,
			/// <summary>Куст</summary>
			Cluster = 2,
			/// <summary>Скважина</summary>
			Well = 3,
		}

		/// <summary>Имя объекта для показа</summary>
		public string DisplayName { get; set; }

		/// <summary>Объект (филиал, месторождение, куст или скважина); null — итог по всем</summary>
		public Guid? ObjectId { get; set; }

		/// <summary>Имя параметра, как в запросе</summary>
		public string ParameterName { get; set; }

		/// <summary>Значения по периодам</summary>
		public ParameterValue[] Values { get; set; }
	}
}
