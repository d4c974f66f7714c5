using System;
using System.Linq;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Компания СМБ по коду балансовой единицы SAP; null, если код неизвестен</summary>
		public static Guid? TryGetSmbCompanyFromSapBe(string sapBeCode)
		{
			if (sapBeCode == null)
				return null;
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				return ctx.REF_company.Where(f => f.sapBeCode == sapBeCode).Select(f => (Guid?)f.dbid).FirstOrDefault();
			}
		}
	}
}
