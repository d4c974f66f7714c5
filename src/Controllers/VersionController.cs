/*
 * On GET api/version, returns the version of the assembly this controller is compiled into.
 */
using System;
using System.Reflection;
using System.Web.Http;

namespace WSReport.Web.Controllers
{
	[Route("api/version")]
	public class VersionController : BaseApiController
	{
		/// <summary>
		/// Получает номер версии сервиса
		/// </summary>
		[HttpGet]
		public IHttpActionResult GetAssemblyVersion()
		{
			// Version.ToString() gives all four parts, for example 1.2.0.0.
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return Ok(version);
		}
	}
}
