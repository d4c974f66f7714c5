/*
 * Serves drill plans for the current identity: a list, a single plan, an Excel report and a list
 * of planned wells. It also lets authorised users change a plan's review status. Reads go through
 * CrsPlanHelperEx. The status change checks roles, then writes directly to the CRS_v_drill_plan
 * table.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Crs.Db;
using crs.Helpers;
using crs.DrillPlan;
using crs.reports;
using crs.Api;
using System.Net.Http;
using System.Net;
using BLToolkit.Data.Linq;


namespace WSReport.Web.Controllers {
	[Authorize]
	public class PlanController : BaseApiController {
		[HttpGet]
		[Route("api/{cultureName}/plan")]
		public IHttpActionResult GetDrillPlans(string cultureName) {
			// The action checks IsAuthorized itself, on top of the class-level attribute, and
			// returns 401 when it fails.
			if (!IsAuthorized())
				return Unauthorized();

			var data = CrsPlanHelperEx.GetDrillPlans(GetIdentity()).ToArray();

			// Each user-name field is swapped for a display name. Blank fields are skipped. A name
			// missing from the lookup is kept as it is, because the fallback value is the name
			// itself.
			foreach (var item in data) {
				if (!string.IsNullOrWhiteSpace(item.DzoPublisherName))
					item.DzoPublisherName = CrsDataHelper.UserName2DisplayName.CrsGetValueOrDefault(item.DzoPublisherName, item.DzoPublisherName);
				if (!string.IsNullOrWhiteSpace(item.DzoApprovalName))
					item.DzoApprovalName = CrsDataHelper.UserName2DisplayName.CrsGetValueOrDefault(item.DzoApprovalName, item.DzoApprovalName);
				if (!string.IsNullOrWhiteSpace(item.HeadApprovalName))
					item.HeadApprovalName = CrsDataHelper.UserName2DisplayName.CrsGetValueOrDefault(item.HeadApprovalName, item.HeadApprovalName);
				if (!string.IsNullOrWhiteSpace(item.ReviewUserName))
					item.ReviewUserName = CrsDataHelper.UserName2DisplayName.CrsGetValueOrDefault(item.ReviewUserName, item.ReviewUserName);
			}

			return Ok(data);
		}

		[HttpGet]
		[Route("api/{cultureName}/plan/{planId:guid}")]
		public IHttpActionResult GetDrillPlan(string cultureName, Guid planId) {
			if (!IsAuthorized())
				return Unauthorized();

			var data = CrsPlanHelperEx.GetDrillPlan(GetIdentity(), planId);

			return data == null ? (IHttpActionResult)NotFound() : Ok(data);
		}

		[HttpGet]
		[Route("api/{cultureName}/plan/report")]
		public HttpResponseMessage GetDrillPlanReport(string cultureName, [FromUri] Guid planId) {
			if (!IsAuthorized())
				return new HttpResponseMessage(HttpStatusCode.Unauthorized);

			var data = CrsReportHelper.CreateDrillProjectReport(GetIdentity(), planId);
			var doc = new CRS_doc_object {
				title = "Планирование",
				frontPage = data,
				fileType = ".xlsx",
			};

			return BaseDocumentController.CreateContentHttpResponseMessage(doc);
		}

		[HttpPut]
		[Route("api/{cultureName}/plan/{planId:guid}")]
		public IHttpActionResult PutDrillPlan(string cultureName, Guid planId, [FromBody]DrillPlanItem plan) {
			if (!IsAuthorized())
				return Unauthorized();

			var identity = GetIdentity();

			if (!CrsDataHelper.IsPlanAcceptor(identity))
				return Unauthorized();

			var plan2 = CrsPlanHelperEx.GetDrillPlan(identity, planId);
			if (plan2 == null)
				return NotFound();

			// If the requested status equals the stored one, the action returns Ok and writes
			// nothing.
			if (plan2.PlanStatus == plan.PlanStatus)
				return Ok();

			// Admins skip these checks. A DO user may not set Accepted, and a head-office user may
			// not reset the status to None.
			if (!CrsDataHelper.IsAdmin(identity)) {
				if (CrsDataHelper.IsDoUser(identity) && plan.PlanStatus == DrillPlanStatusEnum.Accepted)
					return Unauthorized();
				if (CrsDataHelper.IsHeadOfficeUser(identity) && plan.PlanStatus == DrillPlanStatusEnum.None)
					return Unauthorized();
            }

			using (var dc = CrsDataHelper.CreateWellsiteContext(null)) {
				// This is only a filter on the plan id. Each Update below runs its own statement
				// against the rows it matches.
				var table = dc.GetTable<CRS_v_drill_plan>().Where(t => t.dbid == planId);

				// None is stored as a null reviewStatus, clearing it. Any other value is cast into
				// the stored status type.
				var planStatus =
					plan.PlanStatus != DrillPlanStatusEnum.None
						? (DrillPlanStatus?)plan.PlanStatus
						: (DrillPlanStatus?)null
					;

				table.Update(f => new CRS_v_drill_plan { reviewStatus = (int?)planStatus, reviewDate = DateTime.Now, reviewUser = identity.Name });

				// Approved also stamps date2/user2, and Accepted also stamps date3/user3. Any
				// other status changes only the review fields.
				switch (plan.PlanStatus) {
					case DrillPlanStatusEnum.Approved:
						table.Update(f => new CRS_v_drill_plan { date2 = DateTime.Now, user2 = identity.Name });
						break;
					case DrillPlanStatusEnum.Accepted:
						table.Update(f => new CRS_v_drill_plan { date3 = DateTime.Now, user3 = identity.Name });
						break;
				}
			}

			return Ok();
		}

		[HttpGet]
		[Route("api/{cultureName}/drillplan/well")]
		public IHttpActionResult GetPlannedWells(string cultureName) {
			if (!IsAuthorized())
				return Unauthorized();

			// Wells with status None are dropped. Distinct compares the anonymous objects field by
			// field, so a well listed more than once with the same values comes back once.
			// Dn7WellType is sent as its enum name.
			var data = CrsPlanHelperEx.GetPlannedWells(GetIdentity())
				.Where(f => f.PlanStatus != DrillPlanStatusEnum.None)
				.Select(f => new {
					f.PlanDzoId,
					f.LocalityId,
					f.PlannedClusterId,
					f.PlannedClusterName,
					f.PlannedWellId,
					f.PlannedWellName,
					Dn7WellType = f.Dn7WellType.ToString(),
				})
				.Distinct()
				.ToArray()
				;

			return Ok(data);
		}
	}
}
