using System;
using System.Security.Principal;

namespace crs.DrillPlan
{
	/// <summary>Планы бурения: список планов, план по идентификатору, планируемые скважины</summary>
	public static class CrsPlanHelperEx
	{
		/// <summary>Планы бурения, доступные пользователю</summary>
		public static DrillPlanItem[] GetDrillPlans(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>План бурения по идентификатору; null, если не найден или недоступен</summary>
		public static DrillPlanItem GetDrillPlan(IIdentity identity, Guid planId)
		{
			throw new NotImplementedException();
		}

		/// <summary>Планируемые скважины всех доступных пользователю планов</summary>
		public static PlannedWellItem[] GetPlannedWells(IIdentity identity)
		{
			throw new NotImplementedException();
		}
	}
}
