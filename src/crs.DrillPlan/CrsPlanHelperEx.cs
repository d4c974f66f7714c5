/*
 * Builds drill plan objects for a user. Every public method goes through the private GetDrillPlans
 * overload. That overload opens a wellsite context for the identity and keeps CRS_v_drill_plan
 * rows whose company is in the user's ACL, then applies the caller's filter. It loads the wells of
 * the remaining plans in a single query and groups them into a lookup by plan. Plans are then
 * built in company and name order, each with its wells attached. The public methods differ only in
 * the filter they pass, or in flattening the wells of all plans.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using Crs.Db;
using crs.Helpers;
using LinqToDB;

namespace crs.DrillPlan
{
	/// <summary>Планы бурения: список планов, план по идентификатору, планируемые скважины</summary>
	public static class CrsPlanHelperEx
	{
		/// <summary>Планы бурения, доступные пользователю</summary>
		public static DrillPlanItem[] GetDrillPlans(IIdentity identity)
		{
			// The filter accepts every row, so the result is every plan that passes the ACL.
			return GetDrillPlans(identity, f => true);
		}

		/// <summary>План бурения по идентификатору; null, если не найден или недоступен</summary>
		public static DrillPlanItem GetDrillPlan(IIdentity identity, Guid planId)
		{
			// The id filter runs on top of the ACL filter, so a plan of an inaccessible company
			// gives null, exactly like a missing id.
			return GetDrillPlans(identity, f => f.dbid == planId).FirstOrDefault();
		}

		/// <summary>Планируемые скважины всех доступных пользователю планов</summary>
		public static PlannedWellItem[] GetPlannedWells(IIdentity identity)
		{
			// Wells come plan by plan in company and plan-name order, and within a plan in
			// locality, cluster and well-name order.
			return GetDrillPlans(identity).SelectMany(f => f.Wells).ToArray();
		}

		/// <summary>Планы компаний, доступных пользователю, с их скважинами</summary>
		private static DrillPlanItem[] GetDrillPlans(IIdentity identity, Expression<Func<CRS_v_drill_plan, bool>> filter)
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext(identity))
			{
				var plans = ctx.CRS_v_drill_plan
					.FilterByAcl(DomainQueryHelper.GetUserAcl(ctx, identity), f => f.uidCompany)
					.Where(filter);
				// The join reuses the filtered plans query, so only wells of visible, matching
				// plans are fetched. ToLookup keeps the ordered sequence within each plan.
				var wells = (from w in ctx.GetTable<CRS_v_drill_plan_well>()
							join p in plans on w.uidPlan equals p.dbid
							orderby w.localityName, w.clusterName, w.wellName
							select w)
					.ToLookup(f => f.uidPlan);

				// AsEnumerable moves the rest to memory so the statement lambda and lookup access
				// run client-side. A plan without wells gets an empty array, because the lookup
				// returns an empty sequence for a missing key.
				return plans
					.OrderBy(f => f.companyName).ThenBy(f => f.name)
					.AsEnumerable()
					.Select(f =>
					{
						// null в БД — статус None
						var status = (DrillPlanStatusEnum)(f.reviewStatus ?? 0);
						// Each well copies the plan's id, status and company, so it can be used on
						// its own once the wells are flattened.
						return new DrillPlanItem
						{
							Id = f.dbid,
							Name = f.name,
							DzoId = f.uidCompany,
							DzoName = f.companyName,
							PlanStatus = status,
							DzoPublisherName = f.user1,
							DzoPublishDate = f.date1,
							DzoApprovalName = f.user2,
							DzoApprovalDate = f.date2,
							HeadApprovalName = f.user3,
							HeadApprovalDate = f.date3,
							ReviewUserName = f.reviewUser,
							ReviewDate = f.reviewDate,
							Wells = wells[f.dbid].Select(w => new PlannedWellItem
							{
								PlanId = f.dbid,
								PlanStatus = status,
								PlanDzoId = f.uidCompany,
								LocalityId = w.uidLocality,
								LocalityName = w.localityName,
								PlannedClusterId = w.uidCluster,
								PlannedClusterName = w.clusterName,
								PlannedWellId = w.uidWell,
								PlannedWellName = w.wellName,
								Dn7WellType = (Dn7WellTypeEnum)w.dn7Type,
							}).ToArray(),
						};
					})
					.ToArray();
			}
		}
	}
}
