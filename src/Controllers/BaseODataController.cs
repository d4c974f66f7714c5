/*
 * Base for OData controllers that turns errors thrown while starting an action into a logged 500
 * response, and resolves the caller's identity from the current HTTP context.
 */
using System;
using System.Security.Principal;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using crs.Helpers;
using Microsoft.AspNet.OData;
using NLog;

namespace WSReport.Web.Controllers
{
    public abstract class BaseODataController : ODataController
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public override Task<System.Net.Http.HttpResponseMessage> ExecuteAsync(HttpControllerContext controllerContext, CancellationToken cancellationToken)
        {
            // Only exceptions thrown before the task is returned are caught here; a fault inside
            // the returned task travels with that task instead.
            try
            {
                return base.ExecuteAsync(controllerContext, cancellationToken);
            }
            catch (Exception ex)
            {
                try
                {
                    CrsHelper.WriteException(Log, ex);
                    CrsHelper.FlushLog();
                }
                catch (System.Exception) { }
                return Task.FromResult(Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, ex));
            }
        }

        /// <summary>Текущий аккаунт</summary>
        protected IPrincipal GetPrincipal()
        {
            return HttpContext.Current.User;
        }

        /// <summary>Текущий аккаунт</summary>
        protected IIdentity GetIdentity()
        {
            if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null && HttpContext.Current.User.Identity.IsAuthenticated)
            {
                return HttpContext.Current.User.Identity;
            }

            // When the request user is absent or unauthenticated, the Windows identity of the
            // running process is used instead.
            return WindowsIdentity.GetCurrent();
        }

    }
}
