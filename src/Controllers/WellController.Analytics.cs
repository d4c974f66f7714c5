/*
 * Serves two read-only GET endpoints for drilling analytics: bit position points for a well, and
 * daily depth data compared against similar wells. Each request opens its own data context, passes
 * the caller's identity to CrsAnaliticHelperEx and disposes the context before returning.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using Crs.Db;
using crs.Helpers;
using LinqToDB;
using LinqToDB.Data;
using NLog;
using WSReport.Web.Model;
using WSReport.Web.Resources;
using UidType = System.Guid;

namespace WSReport.Web.Controllers
{
	public partial class WellController
	{
		[HttpGet]
		[Route("api/{cultureName}/well/{uidWell:guid}/bitposition")]
		public IHttpActionResult GetBitDepthPoints(string cultureName, Guid uidWell)
		{
			using (var ctx = CreateDataContext())
			{
				var result = CrsAnaliticHelperEx.GetBitDepthPoints(ctx, GetIdentity(), uidWell);
				return Ok(result);
			}
		}
		
		[HttpGet]
		[Route("api/{cultureName}/well/{uidWell:guid}/daydepth")]
		// http://localhost:53184/api/ru/well/fa93da21-9920-4fa2-9e3b-6779df08f84e/daydepth
		public IHttpActionResult GetDayDepth(
			string cultureName, Guid uidWell, [FromUri] bool sameCompany = true, [FromUri] bool sameLocality = true, [FromUri] bool sameKind = true,
			[FromUri] bool sameLayer = true, [FromUri] bool sameRig = true, [FromUri] double? depthDelta = null, [FromUri] double? offsetDelta = null,
			[FromUri] double? penetrationDelta = null, [FromUri] double? stageLenDelta = null, [FromUri] double? stageMaxRateDelta = null, [FromUri] double? stageAvgRateDelta = null,
			[FromUri] bool? withBitDepth = null)
		{
			using (var ctx = CreateDataContext())
			{
				var identity = GetIdentity();
				var roles = CrsDataHelper.GetRolesForUser(identity);
				// Logs the caller's name with the comma-joined roles, for example "user: r1, r2",
				// before the query runs.
				CrsHelper.WriteEntry(Log, $"{identity.Name}: {string.Join(", ", roles)}");
				// The same* flags and the nullable delta values are passed through unchanged, so
				// an omitted delta reaches the helper as null rather than as a default number.
				var dayDepth = CrsAnaliticHelperEx.GetDailyData(ctx, identity, cultureName,
					uidWell, sameCompany, sameLocality, sameKind, sameLayer, sameRig,
					depthDelta, offsetDelta, penetrationDelta, stageLenDelta, stageMaxRateDelta, stageAvgRateDelta);
				// A null result from the helper is answered with 404 NotFound.
				if (dayDepth != null)
				{
					// withBitDepth is nullable: only an explicit true adds bit positions, while
					// null and false skip that query. The points are fetched with dayDepth.Actual
					// as an extra argument, using the same open context.
					if (withBitDepth == true)
					{
						dayDepth.BitPositions = CrsAnaliticHelperEx.GetBitDepthPoints(ctx, GetIdentity(), uidWell, dayDepth.Actual);
					}
					return Ok(dayDepth);
				}
				return NotFound();
			}
		}
	}
}
