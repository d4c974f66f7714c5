using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using crs.Api;
using Crs.Db;
using crs.reports;

namespace crs.Helpers
{
	/// <summary>Аналитика: договоры, подрядчики, карточки скважин и подрядчиков, ряды показателей для графиков</summary>
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Прогрев кэшей справочников при старте</summary>
		public static void WapmUp()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				CrsDataHelper.GetCompaniesFromCache(ctx);
			}
		}

		#region Договоры

		/// <summary>Все договоры (без фильтра по пользователю)</summary>
		public static AgreementItem[] GetAgreementItems()
		{
			throw new NotImplementedException();
		}

		/// <summary>Порядок договоров по умолчанию для выгрузки</summary>
		public static AgreementItem[] DefaultSort(IEnumerable<AgreementItem> items)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Подрядчики

		/// <summary>Список подрядчиков, видимых пользователю</summary>
		public static ContractorInfo[] GetContractorInfos(CrsContext db, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Сопоставить коды подрядчиков SAP с компаниями СМБ: код → найденная компания или null</summary>
		public static IDictionary<string, Guid?> MatchSapSmb(string[] sapCodes)
		{
			throw new NotImplementedException();
		}

		/// <summary>Карточка подрядчика за период с фильтрами (пустой или null фильтр не ограничивает); null, если подрядчик не найден</summary>
		public static ContractorCard GetContractorCard2(CrsContext db, IIdentity identity, Guid uidContractor, DateTime start, DateTime end, string sapContractor,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Карточка скважины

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

		#endregion

		#region Глубина-день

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

		#endregion

		#region Списки показателей и графиков

		/// <summary>Список физических показателей</summary>
		public static ParameterInfo[] GetPhysParams()
		{
			throw new NotImplementedException();
		}

		/// <summary>Список финансовых показателей (статей затрат), доступных пользователю</summary>
		public static ParameterInfo[] GetCostParameters(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Описания финансовых графиков, доступных пользователю</summary>
		public static ChartInfo[] GetFinChartInfos(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Описания физических графиков, доступных пользователю</summary>
		public static ChartInfo[] GetPhysChartInfos(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Ряды показателей

		/// <summary>Ряды физических показателей по периодам и объектам; по одному элементу на показатель</summary>
		public static ParameterOut[] GetParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end, string[] parameters,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject,
			Guid? branchId, Guid? localityId, Guid? clusterId, Guid? wellId,
			Dn7GsEnum? dn7Gs, Dn7NnsEnum? dn7Nns, WellCategoryEnum? categories = null, Dn7WellTypeEnum? profiles = null, bool? lastParValueOnly = false)
		{
			throw new NotImplementedException();
		}

		/// <summary>Ряды финансовых показателей; фильтры dn7, категории и профиля идут до идентификаторов объектов</summary>
		public static ParameterOut[] GetFinParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end, string[] parameters,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject,
			Dn7GsEnum? dn7Gs, Dn7NnsEnum? dn7Nns, WellCategoryEnum? categories, Dn7WellTypeEnum? profiles,
			Guid? branchId, Guid? localityId, Guid? clusterId, Guid? wellId, bool? lastParValueOnly = false)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
