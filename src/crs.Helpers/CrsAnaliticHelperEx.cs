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
	}
}
