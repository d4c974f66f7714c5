/*
 * OData controller that allows every query option and function, though Get answers with an empty
 * 200 response, leaving no data for them to act on.
 */
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;

namespace WSReport.Web.Controllers
{
	[EnableQuery(
		AllowedQueryOptions = AllowedQueryOptions.All,
		AllowedFunctions = AllowedFunctions.AllFunctions)]
	public class FsEntryController : BaseODataController
	{
		public IHttpActionResult Get()
		{
			return Ok();
		}
		public void Delete([FromODataUri] string key)
		{
		}
	}
}
