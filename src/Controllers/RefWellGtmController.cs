/*
 * Returns the wells visible to the current HTTP user as reference items. Each item carries its id,
 * dzo name, locality, cluster, well name and well type.
 */
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Linq;
using crs.Helpers;
using Crs.Db;
using crs.Api;

namespace WSReport.Web.Controllers
{
    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;

    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.AllFunctions)]
    public class RefWellGtmController : BaseODataController
    {
        public IHttpActionResult Get()
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                // The identity here comes straight from HttpContext.Current rather than from
                // GetIdentity.
                var wells = DomainQueryHelper.GetTableSmbWell(db, HttpContext.Current.User.Identity)
                    .Select(f => new RefWellGtm()
                    {
                        Id = f.uidSmbGtm,
                        DzoName = f.dzoShortName ?? f.dzoName,
                        LocalityName = f.localityName,
                        ClusterName = f.clusterName,
                        WellName = f.wellName,
                        WellType = (Dn7WellTypeEnum)f.profileType
                    });
                // ToArray runs the query while the context is still open.
                return Ok(wells.ToArray());
            }
        }
    }
}
