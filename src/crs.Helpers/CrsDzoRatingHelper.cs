using System;
using System.Security.Principal;
using Crs.Db;

namespace crs.Helpers
{
	/// <summary>Рейтинг ДЗО: чтение, сохранение и расчёт значений показателей</summary>
	public static class CrsDzoRatingHelper
	{
		/// <summary>Значение показателя рейтинга ДЗО за период</summary>
		public class DzoRatingDataItem
		{
			/// <summary>Идентификатор ДЗО</summary>
			public Guid DzoId { get; set; }

			/// <summary>Идентификатор показателя</summary>
			public Guid ParamId { get; set; }

			/// <summary>Период (первое число месяца)</summary>
			public DateTime Period { get; set; }

			/// <summary>Значение; null, если не задано</summary>
			public double? Value { get; set; }
		}

		/// <summary>Сохранённые значения рейтинга ДЗО, доступные пользователю</summary>
		public static DzoRatingDataItem[] Read(CrsContext db, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Слить присланные значения с сохранёнными (добавить или обновить) и вернуть сохранённое состояние</summary>
		public static DzoRatingDataItem[] Merge(CrsContext db, IIdentity identity, DzoRatingDataItem[] data)
		{
			throw new NotImplementedException();
		}

		/// <summary>Расчётные значения показателей paramId по ДЗО за период [dateFrom, dateTo]</summary>
		public static DzoRatingDataItem[] Calculate(CrsContext db, IIdentity identity, Guid dzoId, DateTime dateFrom, DateTime dateTo, Guid[] paramId)
		{
			throw new NotImplementedException();
		}
	}
}
