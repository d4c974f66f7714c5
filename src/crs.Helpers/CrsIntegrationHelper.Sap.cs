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
		/// <summary>Компания СМБ по коду балансовой единицы SAP; null, если код неизвестен</summary>
		public static Guid? TryGetSmbCompanyFromSapBe(string sapBeCode)
		{
			throw new NotImplementedException();
		}
	}
}
