/*
 * Serves project-document items over OData for the caller's identity, either as the whole
 * collection or as one item by key. It also maps a project id to its folder under the document
 * root. Every request opens its own wellsite context.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Linq;
using crs.Helpers;
using Crs.Db;
using crs.Api;
using System.Security.Principal;
using System.IO;

using static LinqToDB.LinqExtensions;

namespace WSReport.Web.Controllers
{
    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;

    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.AllFunctions)]
    public class PsdController : BaseODataController
    {
        [EnableQuery()]
        public IHttpActionResult Get()
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                var items = CrsDataHelper.GetPsdOdataItems(db, GetIdentity());
                return Ok(items);
            }
        }

        [EnableQuery()]
        public SingleResult<PsdOdataItem> GetPsdOdataItem([FromODataUri] Guid key)
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                // The key overload still yields a sequence, which SingleResult wraps so OData
                // answers with the one match, or with not-found when it is empty.
                var item = CrsDataHelper.GetPsdOdataItems(db, GetIdentity(), key);
                return SingleResult.Create(item.AsQueryable());
            }
        }

        /// <summary>
        /// The B format puts the id in braces with hyphens, e.g.
        /// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}. RdController.Delete builds the same path inline
        /// when it removes a document's files.
        /// </summary>
        internal static string GetRootFolder(Guid projId)
        {
            return Path.Combine(CrsDataHelper.PsdRoot, projId.ToString("B"));
        }

        public HttpResponseMessage Put([FromODataUri] Guid key, [FromBody] PsdOdataItem item)
        {
            return null;
        }
    }
}
