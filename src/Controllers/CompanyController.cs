/*
 * Exposes the company list as an OData collection. Each GET opens a wellsite context, fetches the
 * companies through the data helper and returns them, with every query option and function allowed
 * at class level.
 */
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Linq;
using System.ServiceModel;

using crs.Helpers;
using Crs.Db;
using crs.Api;

namespace WSReport.Web.Controllers
{
    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;

    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.AllFunctions)]
    public class CompanyController : BaseODataController
    {
        public IHttpActionResult Get()
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                var companies = CrsDataHelper.GetCompanies(db);
                return Ok(companies);
            }
        }
    }
}
