using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using LinqToDB;
using Mode = WSReport.Web.Controllers.PivotDataController.TimeAnalyzeMode;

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
			return db.CRS_dzo_rating.FilterByAcl(DomainQueryHelper.GetUserAcl(db, identity), f => f.uidDzo)
				.OrderBy(f => f.uidDzo).ThenBy(f => f.uidParam).ThenBy(f => f.period)
				.Select(f => new DzoRatingDataItem { DzoId = f.uidDzo, ParamId = f.uidParam, Period = f.period, Value = f.value })
				.ToArray();
		}

		/// <summary>Слить присланные значения с сохранёнными (добавить или заменить по ДЗО, показателю и периоду) и вернуть сохранённое состояние</summary>
		public static DzoRatingDataItem[] Merge(CrsContext db, IIdentity identity, DzoRatingDataItem[] data)
		{
			var acl = DomainQueryHelper.GetUserAcl(db, identity);
			foreach (var item in data.Where(f => acl.Allows(f.DzoId)))
			{
				db.InsertOrReplace(new CRS_dzo_rating { uidDzo = item.DzoId, uidParam = item.ParamId, period = item.Period, value = item.Value });
			}
			return Read(db, identity);
		}

		/// <summary>Расчётные значения показателей paramId, которые пользователь может читать, по фактам скважин ДЗО за период [dateFrom, dateTo]</summary>
		public static DzoRatingDataItem[] Calculate(CrsContext db, IIdentity identity, Guid dzoId, DateTime dateFrom, DateTime dateTo, Guid[] paramId)
		{
			if (!DomainQueryHelper.GetUserAcl(db, identity).Allows(dzoId))
			{
				return new DzoRatingDataItem[0];
			}

			var ids = paramId ?? new Guid[0];
			// конец — дата включительно, как в сводной
			var endExcl = dateTo.Date.AddDays(1);
			return db.CRS_dzo_rating_param.Where(f => ids.Contains(f.dbid)).ToArray()
				.Select(f => new { Param = f, Measure = CrsAnaliticHelperEx.GetMeasure(f.measure) })
				.Where(f => f.Measure != null && CrsAnaliticHelperEx.CanRead(identity, f.Measure))
				.Select(f =>
				{
					var gtms = (from w in db.GetTableSmbWell(identity, w => w.uidSmbCompany == dzoId)
							join ww in db.wsr_well_work on w.uidSmbGtm equals ww.dbid
							where ww.uidType == f.Param.uidDrillType
							select w.uidSmbGtm)
						.Distinct()
						.ToArray();
					var rows = CrsAnaliticHelperEx.GetMeasureRows(db, f.Measure, Mode.Calendar, dateFrom.Date, endExcl, f.Param.uidDrillType, gtms);
					return new DzoRatingDataItem { DzoId = dzoId, ParamId = f.Param.dbid, Period = dateFrom.Date, Value = rows.Sum(r => r.Value) };
				})
				.ToArray();
		}
	}
}
