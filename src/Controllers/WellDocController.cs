/*
 * Serves well-document items for the caller over OData, either as a full list or as one item by
 * key. The list also records its count in the request properties under X-Total-Count, which is the
 * key named by the AddCustomHeader attribute.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Http;

using Crs.Db;
using crs.Api;
using crs.Helpers;
using WSReport.Web.Attributes;

using static LinqToDB.LinqExtensions;

namespace WSReport.Web.Controllers
{
    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;

    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.AllFunctions)]
    public class WellDocController : BaseODataController
    {
        [AddCustomHeader("X-Total-Count")]
        public IHttpActionResult Get()
        {
            var identity = GetIdentity();
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                var docs = CrsDataHelper.GetWellDocOdataItems(db, identity);
                // The count comes from the whole result before OData applies filtering or paging.
                // With 250 items and $top=20, it still reports 250.
                Request.Properties["X-Total-Count"] = docs.Length;
                return Ok(docs.AsQueryable());
            }
        }

        public SingleResult<WellDocOdataItem> Get(Guid key)
        {
            var identity = GetIdentity();
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                // When no item matches the key, SingleResult turns the empty result into a
                // not-found response.
                return SingleResult.Create(CrsDataHelper.GetWellDocOdataItems(db, identity, key).AsQueryable());
            }
        }
    }
}
