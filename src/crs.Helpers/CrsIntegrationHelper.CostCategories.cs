using System;
using System.Linq;
using System.Linq.Expressions;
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

		/// <summary>Проводка относится к статье классификации: совпадают статья затрат, услуга ЕКУБРД и категория (переводится linq2db в запрос)</summary>
		[ExpressionMethod(nameof(IsOfItemExpression))]
		public static bool IsOfItem(this CRS_sap_transaction t, TblSapCalculationSetItems i)
		{
			return IsOfItemExpression().Compile()(t, i);
		}

		private static Expression<Func<CRS_sap_transaction, TblSapCalculationSetItems, bool>> IsOfItemExpression()
		{
			return (t, i) => i.CostItem == t.CostItem && i.EkubrdService == t.EkubrdService && i.CostCategoryItem == t.CostCategoryItem;
		}

		/// <summary>Пересчитать категории затрат по сохранённой классификации (фоновая задача): проводке — установка её статьи</summary>
		public static void UpdateCostCategories()
		{
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				db.CommandTimeout = 0;
				db.CRS_sap_transaction
					.Set(t => t.uidCalculationSet, t => db.TblSapCalculationSetItems
						.Where(i => t.IsOfItem(i))
						.Select(i => (Guid?)i.uidSet).FirstOrDefault())
					.Update();
			}
		}
	}
}
