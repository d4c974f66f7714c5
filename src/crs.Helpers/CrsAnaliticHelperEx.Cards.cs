using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using crs.Api;
using Crs.Db;
using crs.reports;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Карточка подрядчика за период с фильтрами (пустой или null фильтр не ограничивает); null, если подрядчик не найден</summary>
		public static ContractorCard GetContractorCard2(CrsContext db, IIdentity identity, Guid uidContractor, DateTime start, DateTime end, string sapContractor,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId)
		{
			throw new NotImplementedException();
		}

		/// <summary>Карточка скважины (ГТМ); null, если скважина не найдена или недоступна</summary>
		public static Task<WellCard> GetWellCardAsync(CrsContext db, IIdentity identity, Guid uidWell)
		{
			throw new NotImplementedException();
		}

		/// <summary>Дописать в карточку плановые физические показатели; card == null допускается (ничего не делает)</summary>
		public static void GetPhysPlanParameters(CrsContext db, IIdentity identity, WellCard card, Guid uidWell)
		{
			throw new NotImplementedException();
		}

		/// <summary>Дописать в карточку финансовые показатели; card == null допускается (ничего не делает)</summary>
		public static void GetFinParameters(CrsContext db, IIdentity identity, WellCard card, Guid uidWell)
		{
			throw new NotImplementedException();
		}

		/// <summary>Положения долота по скважине; при заданной кривой actual — только в её пределах</summary>
		public static BitDepthPoint[] GetBitDepthPoints(CrsContext db, IIdentity identity, Guid uidWell, DayDepthPoint[] actual = null)
		{
			throw new NotImplementedException();
		}

		/// <summary>Кривая «глубина-день» скважины и скважин-аналогов по заданным признакам и допускам; null, если скважина не найдена</summary>
		public static DailyDataOut GetDailyData(CrsContext db, IIdentity identity, string cultureName, Guid uidWell,
			bool sameCompany, bool sameLocality, bool sameKind, bool sameLayer, bool sameRig,
			double? depthDelta, double? offsetDelta, double? penetrationDelta, double? stageLenDelta, double? stageMaxRateDelta, double? stageAvgRateDelta)
		{
			throw new NotImplementedException();
		}
	}
}
