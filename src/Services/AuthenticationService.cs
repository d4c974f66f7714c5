/*
 * Authenticates callers for WCF RIA Services by mapping Windows identities to User objects.
 * GetAuthenticatedUser keeps the base result unless the principal is a WindowsIdentity; in that
 * case CreateUser decides. CreateUser looks for an active udp_Users row whose name pattern matches
 * the login. On a match it loads the user's roles; otherwise it falls back to the base anonymous
 * user. Either way it queues a login event on the thread pool. GetAnonymousUser returns the "sa"
 * user on machines whose names match either of two patterns, and most other overrides only forward
 * to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.ServiceModel.DomainServices.Server.ApplicationServices;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using System.Web.Security;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.model;
using crs.Web.UserService;
using LinqToDB;
using LinqToDB.Data;
using NLog;
using WSReport.Web.Model;

namespace WSReport.Web.Services
{
	[EnableClientAccess]
	public class AuthenticationService : AuthenticationBase<User>
	{
		public AuthenticationService()
		{
		}

		private static readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();

		private static IncomingWebRequestContext IncomingRequest
		{
			get { return WebOperationContext.Current.IncomingRequest; }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// The exception is written through CrsHelper.WriteException before the base class handles
		/// the error.
		/// </summary>
		protected override void OnError(DomainServiceErrorInfo errorInfo)
		{
			CrsHelper.WriteException(Log, errorInfo.Error);
			// ReSharper disable once BaseMethodCallWithDefaultParameter
			base.OnError(errorInfo);
		}

		protected override User GetAuthenticatedUser(IPrincipal principal)
		{
			var authenticatedUser = base.GetAuthenticatedUser(principal);

			// Non-Windows principals keep whatever user the base class built.
			var identity = principal.Identity as WindowsIdentity;
			if (identity != null)
			{
				var userName = identity.Name;
				authenticatedUser = CreateUser(userName);
			}

			return authenticatedUser;
		}

		/// <summary>
		/// Each call opens its own udpsys context and disposes it when the method returns. The
		/// login event is logged in the background, so returning the user does not wait on the log
		/// write.
		/// </summary>
		private User CreateUser(string userName)
		{
			using (var dc = CrsDataHelper.CreateUdpsysContext())
			{
				// A row counts as active when beginDate <= now and expiredDate is null or later
				// than now. This is local server time. Example: beginDate yesterday and
				// expiredDate null gives an active row.
				var currDate = DateTime.Now;
				User user;

				// проверяем  БД udpsys на доступ пользователя
				if (!dc.GetTable<udp_Users>().Any(f => f.beginDate <= currDate
				                                       && (f.expiredDate == null || f.expiredDate > currDate)
				                                       && Sql.Like(userName, f.name)))
				{
					// This calls base.GetAnonymousUser, not the override. That matters because the
					// override calls CreateUser("sa"); calling it here would loop back into this
					// method with no end when "sa" has no active row.
					user = base.GetAnonymousUser();
				}
				else
				{
					// выдергиваем группы и роли пользователя
					var roles = CrsDataHelper.GetRolesForUser(userName);

					user = new User
					{
						Name = userName,
						Roles = roles,
					};
				}

				// The user is passed as the work item's state. A user with no roles is logged as
				// an unauthorized access attempt rather than a login; this covers both an
				// anonymous fallback and a matched user whose role lookup returned none.
				ThreadPool.QueueUserWorkItem(f =>
				{
					var u = (User)f;
					var name = u.Name;
					var roles = u.Roles.ToArray();

					var message = "Пользователь [" + name + "] вошел в систему.";

					if (roles.CrsEmptyIfNull().IsEmpty())
					{
						message = "Попытка неавторизированного доступа. Пользователь [" + name + "].";
					}

					CrsHelper.SafeExecute(() =>
					{
						// The event is recorded under the login name passed to CreateUser, with
						// the web module and the Login action. The log is flushed right away, so
						// the entry does not wait for session end.
						CrsDataHelper.LogEvent(new GenericIdentity(userName),
							CeresModule.WebId, CeresModule.WebName, message, null, null, UDSLogAction.Login);

						CrsDataHelper.FlushDbLog();
					});
				}, user);

				return user;
			}
		}

		protected override void IssueAuthenticationToken(IPrincipal principal, bool isPersistent)
		{
			// ReSharper disable once BaseMethodCallWithDefaultParameter
			base.IssueAuthenticationToken(principal, isPersistent);
		}

		public override void Initialize(DomainServiceContext context)
		{
			base.Initialize(context);
		}

		public override Object Invoke(InvokeDescription invokeDescription, out IEnumerable<ValidationResult> validationErrors)
		{
			return base.Invoke(invokeDescription, out validationErrors);
		}

		public override System.Collections.IEnumerable Query(QueryDescription queryDescription, out IEnumerable<ValidationResult> validationErrors,
			out Int32 totalCount)
		{
			return base.Query(queryDescription, out validationErrors, out totalCount);
		}

		protected override bool AuthorizeChangeSet()
		{
			return base.AuthorizeChangeSet();
		}

		protected override void ClearAuthenticationToken()
		{
			base.ClearAuthenticationToken();
		}

		protected override User CreateUser()
		{
			// ReSharper disable once BaseMethodCallWithDefaultParameter
			return base.CreateUser();
		}

		protected override User GetAnonymousUser()
		{
			// The machine name is checked with CrsVbLike against each pattern. "sa" still goes
			// through the udp_Users check in CreateUser, so it becomes the base anonymous user if
			// no active row matches it.
			var isPerf = new[] { "s*mobile*", "*midano2014*" }.Any(f => Environment.MachineName.CrsVbLike(f));
			if (isPerf)
			{
				return CreateUser("sa");
			}
			return base.GetAnonymousUser();
		}

		protected override bool ValidateUser(string userName, string password)
		{
			return base.ValidateUser(userName, password);
		}
	}
}
