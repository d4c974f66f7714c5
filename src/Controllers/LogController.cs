/*
 * Records log events sent by clients. PostLog checks authorization, reads the caller's identity
 * name and queues the work on the thread pool, answering 200 before the event is written. The
 * queued item rebuilds an identity from that name. It lets LogEvent choose a message by event type
 * and write it through CrsDataHelper, then flushes the database log.
 */
using System;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using NLog;
using crs.Api;

namespace WSReport.Web.Controllers
{
	/// <summary>
	/// Контроллер для регистрации событий в логах ЦЕРЕСа
	/// </summary>
	public class LogController : BaseApiController
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Произвести логирование
		/// </summary>
		/// <param name="logEvent">событие</param>
		[HttpPost]
		[Route("api/log")]
		public IHttpActionResult PostLog(LogEvent logEvent)
		{
			try
			{
				if (!IsAuthorized())
					return Unauthorized(new AuthenticationHeaderValue[0]);
				// The name is read here on the request thread and passed to the work item as its
				// state argument f.
				var identityName = GetIdentity().Name;
				ThreadPool.QueueUserWorkItem(f =>
				{
					// The outer catch cannot see exceptions thrown on the pool thread, so failures
					// of the queued work are left to SafeExecute at Error level.
					CrsHelper.SafeExecute(() =>
					{
						var identity = new GenericIdentity(f.ToString());
						LogEvent(logEvent, identity);
						CrsDataHelper.FlushDbLog();
					}, TraceEventType.Error);
				}, identityName);
				return Ok();
			}
			catch (Exception ex)
			{
				CrsHelper.WriteException(_log, ex, TraceEventType.Error, ex.ToString());
				CrsHelper.FlushLog();
				return InternalServerError(ex);
			}
		}

		/// <summary>
		/// Returns CrsDataHelper's result, or 0 for TVFactEmail and unlisted types. PostLog
		/// discards the value.
		/// </summary>
		private static int LogEvent(LogEvent logEvent, IIdentity identity)
		{
			var result = 0;
			switch (logEvent.EventType)
			{
				case crs.Api.LogEvent.LogEventTypeEnum.Logoff:
					var message = $"Пользователь [{identity.Name}] вышел из системы.";
					result = CrsDataHelper.LogEvent(identity, logEvent.AppID, CeresModuleName, message, null, null, UDSLogAction.Выполнение);
					break;
				case crs.Api.LogEvent.LogEventTypeEnum.Logging:
					result = CrsDataHelper.LogEvent(identity, logEvent.AppID, CeresModuleName, logEvent.Message);
					break;
				case crs.Api.LogEvent.LogEventTypeEnum.TVFactEmail:
					break;
			}
			return result;
		}
	}
}
