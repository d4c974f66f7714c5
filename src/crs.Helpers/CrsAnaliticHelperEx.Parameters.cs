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
	}
}
