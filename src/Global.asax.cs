/*
 * Sets up the web application and logs its failures. On start it registers Web API routes, then
 * sets two process-wide query flags, then runs the warm-up. Unhandled errors are written to NLog.
 * The buffered database log is flushed on errors, session end and shutdown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using Crs.Db;
using crs.Helpers;
using Microsoft.AspNet.OData.Builder;
using Microsoft.OData.Edm;
using WSReport.Web.Services;
using LinqToDB.Common;
using LinqToDB.Data;
using NLog;

namespace WSReport.Web
{
	public class Global : HttpApplication
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		protected void Application_Start(object sender, EventArgs e)
		{
			// Routes and the OData model must be registered first. The flags and the warm-up below
			// run only after they are in place.
			System.Web.Http.GlobalConfiguration.Configure(WebApiConfig.Register);
			DomainQueryHelper.Acl.UseCeresWay = true;
			// This turns off LinqToDB's guard on grouping queries, so such queries run instead of
			// throwing.
			Configuration.Linq.GuardGrouping = false;
			
			CrsHelper.SafeExecute(CrsAnaliticHelperEx.WapmUp);
		}

		protected void Session_Start(object sender, EventArgs e)
		{
		
		}

		protected void Application_BeginRequest()
		{
			// A request with an Origin header and the OPTIONS method is a CORS preflight. Flushing
			// sends its headers to the client at once.
			if (Request.Headers.AllKeys.Contains("Origin", StringComparer.OrdinalIgnoreCase) && Request.HttpMethod == "OPTIONS")
			{
				Response.Flush();
			}
		}

		protected void Application_AuthenticateRequest(object sender, EventArgs e)
		{

		}

		protected void Application_Error(object sender, EventArgs e)
		{
			var lastError = Server.GetLastError();

			if (lastError != null)
			{
				// ToString keeps the stack trace and any inner exceptions, not just the message.
				Logger.Error(lastError.ToString());
			}

			CrsDataHelper.FlushDbLog();
		}

		protected void Session_End(object sender, EventArgs e)
		{
			CrsDataHelper.FlushDbLog();
		}

		protected void Application_End(object sender, EventArgs e)
		{
			CrsDataHelper.FlushDbLog();
		}
	}
}
