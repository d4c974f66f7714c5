/*
 * Wraps CrsDzoRatingHelper in HTTP endpoints for reading DZO rating data, merging posted items,
 * and calculating values for one DZO over a date range. Every action opens a data context, passes
 * it with the caller's identity to the helper, and returns the helper's result.
 */
using System;
using System.Security.Principal;
using System.Web.Http;
using NLog;
using Crs.Db;
using crs.Helpers;

namespace WSReport.Web.Controllers {
	[Authorize]
	public class DzoRatingController : BaseApiController {
		private static readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();

		[HttpGet]
		[Route("api/dzo_rating")]
		public IHttpActionResult ReadDzoRating() {
			try {
				// The using block disposes the context even when Ok is returned from inside it.
				using (var dc = CreateDataContext()) {
					var identity = GetIdentity();

					var data = CrsDzoRatingHelper.Read(dc, identity);

					return Ok(data);
				}
			} catch (Exception ex) {
				// Any helper or context failure is logged, then sent back as a 500 response that
				// carries the exception.
				Log.Error(ex);
				return InternalServerError(ex);
			}
		}

		[HttpPost]
		[Route("api/dzo_rating")]
		public IHttpActionResult MergeDzoRating(CrsDzoRatingHelper.DzoRatingDataItem[] data) {
			try {
				using (var dc = CreateDataContext()) {
					var identity = GetIdentity();

					var result = CrsDzoRatingHelper.Merge(dc, identity, data);

					return Ok(result);
				}
			} catch (Exception ex) {
				Log.Error(ex);
				return InternalServerError(ex);
			}
		}

		[HttpGet]
		[Route("api/dzo_rating_calc_val/{dzoId:guid}/{dateFrom:datetime}/{dateTo:datetime}")]
		public IHttpActionResult CalcValues(Guid dzoId, DateTime dateFrom, DateTime dateTo, [FromUri(Name = "pid")] Guid[] paramId) {
			try {
				using (var dc = CreateDataContext()) {
					var identity = GetIdentity();

					var data = CrsDzoRatingHelper.Calculate(dc, identity, dzoId, dateFrom, dateTo, paramId);

					return Ok(data);
				}
			} catch (Exception ex) {
				Log.Error(ex);
				return InternalServerError(ex);
			}
		}
	}
}
