using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using Crs.Db;
using crs.Helpers;

namespace WSReport.Web.Controllers
{
	/// <summary>Общая основа контроллеров Web API: кто вызывает, его права, контекст БД, журнал.</summary>
	public abstract class BaseApiController : ApiController
	{
		/// <summary>Идентификатор этого веб-модуля в журнале udpsys</summary>
		public static readonly Guid CeresModuleId = CeresModule.WebId;

		/// <summary>Имя этого веб-модуля в журнале udpsys</summary>
		public static readonly string CeresModuleName = CeresModule.WebName;

		/// <summary>Текущий аккаунт</summary>
		protected IIdentity GetIdentity()
		{
			if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null && HttpContext.Current.User.Identity.IsAuthenticated)
			{
				return HttpContext.Current.User.Identity;
			}

			return WindowsIdentity.GetCurrent();
		}

		/// <summary>Действующий пользователь udpsys хотя бы с одной ролью</summary>
		protected bool IsAuthorized()
		{
			return CrsDataHelper.GetRolesForUser(GetIdentity()).Any();
		}

		/// <summary>Контекст БД wellsite для текущего пользователя</summary>
		protected CrsContext CreateDataContext()
		{
			return CrsDataHelper.CreateWellsiteContext(GetIdentity());
		}

		/// <summary>MIME-тип по расширению файла, с точкой или без</summary>
		public static string GetMimeType(string fileExtension)
		{
			return MimeMapping.GetMimeMapping("file." + (fileExtension ?? "").TrimStart('.'));
		}

		/// <summary>Запись журнала операции с её ошибками</summary>
		protected void LogEvent(IIdentity identity, string text, string errors)
		{
			CrsDataHelper.LogEvent(identity, CeresModuleId, CeresModuleName, text, errors);
			CrsDataHelper.FlushDbLog();
		}
	}
}
