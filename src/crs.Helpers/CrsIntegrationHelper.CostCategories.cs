using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Наборы и статьи классификации затрат SAP: сохранённые и установки по умолчанию, которых среди них нет</summary>
		public static SapCalculationSetInfo GetSapCalculationSetInfo(CrsContext db, IIdentity identity)
		{
			var sets = db.TblSapCalculationSet.ToArray();
			var defaults = TblSapCalculationSet.DefaultSets.Expand(f => f.Sets ?? Enumerable.Empty<TblSapCalculationSet>())
				.Where(d => sets.All(s => s.dbid != d.dbid))
				.Select(d => new TblSapCalculationSet { dbid = d.dbid, uidParent = d.uidParent, name = d.name, uidCompanyLine = d.uidCompanyLine });
			return new SapCalculationSetInfo
			{
				Sets = defaults.Concat(sets).ToArray(),
				SetItems = db.TblSapCalculationSetItems.ToArray(),
				DeletedSets = new Guid[0],
				DeletedSetsItems = new Guid[0],
			};
		}

		/// <summary>Пересчитать категории затрат по сохранённой классификации (фоновая задача): проводке — установка её статьи</summary>
		public static void UpdateCostCategories()
		{
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				db.CommandTimeout = 0;
				db.CRS_sap_transaction
					.Set(t => t.uidCalculationSet, t => db.TblSapCalculationSetItems
						.Where(i => i.CostItem == t.CostItem && i.EkubrdService == t.EkubrdService && i.CostCategoryItem == t.CostCategoryItem)
						.Select(i => (Guid?)i.uidSet).FirstOrDefault())
					.Update();
			}
		}
	}
}
