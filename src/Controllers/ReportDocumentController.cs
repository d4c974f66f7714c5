/*
 * Exposes the report endpoints: listing the reports the caller may use, reading one report's data,
 * starting report creation, computing a report name, and downloading stored report bytes. Every
 * action checks IsAuthorized first and answers 401 when it fails. The list, create and name
 * actions log exceptions through NLog and return 500.
 */
using crs.Api;
using crs.reports;
using Crs.Db;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using NLog;
using CodeJam;
using crs.Helpers;
using LinqToDB;

namespace WSReport.Web.Controllers
{
	public class ReportDocumentController : BaseDocumentController
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		[HttpGet]
		[Route("api/report")]
		public IHttpActionResult GetReportsList()
		{

			if (!IsAuthorized())
			{
				return Unauthorized();
			}

			try
			{
				// The allowed list is computed from the caller's identity.
				var rc = CrsReportHelper.GetAllowedReports(GetIdentity());
				return Ok(rc);
			}
			catch (Exception ex)
			{
				CrsHelper.WriteException(_log, ex, TraceEventType.Error, ex.ToDiagnosticString());
				CrsHelper.FlushLog();
				return InternalServerError(ex);
			}
		}

		[HttpGet]
		[Route("api/report/{idReport:guid}")]
		public IHttpActionResult GetReport(Guid idReport)
		{

			if (!IsAuthorized())
			{
				return Unauthorized();
			}

			// A null result from GetReport becomes 404.
			ReportData rc = CrsReportHelper.GetReport(idReport);

			if (rc == null) return NotFound();
			return Ok(rc);
		}


		[HttpPost]
		[Route("api/report")]
		public IHttpActionResult PostReport(ReportData report)
		{
			try
			{
				if (!IsAuthorized())
				{
					return Unauthorized();
				}

				// Both null and empty Objects are refused before any work starts.
				if (report.Objects == null) return BadRequest("Objects is null");

				if (report.Objects.Length == 0) return BadRequest("Objects not provided");

				// A null response becomes a bare 400; otherwise the Location is api/report/{Dbid},
				// the route GetReport serves.
				var response = CrsReportHelper.BeginCreateReport(GetIdentity(), report);

				if (response == null)
				{
					return BadRequest();
				}

				return Created("api/report/" + response.Dbid, response);
			}
			catch (Exception e)
			{
				CrsHelper.WriteException(_log, e, TraceEventType.Error, e.ToString());
				CrsHelper.FlushLog();
				return InternalServerError(e);
			}
		}

		[HttpPost]
		[Route("api/reportname")]
		public IHttpActionResult PostReportName(ReportData report)
		{
			try
			{

				if (!IsAuthorized())
				{
					return Unauthorized();
				}

				if (report.Objects == null) return BadRequest("Objects is null");

				if (report.Objects.Length == 0) return BadRequest("Objects not provided");


				using (CrsContext  context = CrsDataHelper.CreateWellsiteContext())
				{
					// Returns the name CreateReportName builds from the same report data
					// PostReport accepts, validated the same way.
					string name = CrsReportHelper.CreateReportName(context, GetIdentity() , report);
					return Ok(name);
				}
				
			}
			catch (Exception e)
			{
				CrsHelper.WriteException(_log, e, TraceEventType.Error, e.ToString());
				CrsHelper.FlushLog();
				return InternalServerError(e);
			}
		}

		[HttpGet]
		[Route("api/report/{idReport:guid}/content")]
		public HttpResponseMessage GetReportContent(Guid idReport)
		{

			if (!IsAuthorized())
			{
				return new HttpResponseMessage(HttpStatusCode.Unauthorized);
			}

			using (var context = CrsDataHelper.CreateWellsiteContext())
			{
				// Only the name, extension and bytes are selected, as title, fileType and
				// frontPage.
				CRS_doc_object document = context.CRS_report
						.Where(f => f.dbid == idReport)
						.Select(f => new CRS_doc_object
						{
							title = f.name,
							fileType = f.reportExtension,
							frontPage = f.reportBytes,
						})
						.FirstOrDefault()
					;
				// Each download stamps the caller's name and the current time on the report row;
				// with an unknown id the update matches no rows.
				context.CRS_report
					.Where(f => f.dbid == idReport)
					.Set(f => f.lastAccessName, GetIdentity().Name)
					.Set(f => f.timeLastAccess, DateTime.Now)
					.Update()
					;

				return CreateContentHttpResponseMessage(document);
			}
		}
	}
}
