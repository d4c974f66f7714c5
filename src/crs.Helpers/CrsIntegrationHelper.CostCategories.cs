using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Наборы и статьи классификации затрат SAP</summary>
		public static SapCalculationSetInfo GetSapCalculationSetInfo(CrsContext db, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Пересчитать категории затрат по сохранённой классификации (фоновая задача)</summary>
		public static void UpdateCostCategories()
		{
			throw new NotImplementedException();
		}
	}
}
