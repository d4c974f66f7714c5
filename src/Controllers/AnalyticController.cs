/*
 * Serves the analytics API under api/: each action reads the caller's identity, passes it with the
 * route and query filters to CrsAnaliticHelperEx or CrsReportHelper, and wraps what comes back.
 * Data actions answer with Ok. Some of them answer NotFound when the helper gives null or an empty
 * array, and a few catch exceptions, log them and answer 500 with the exception. Download actions
 * build a CRS_doc_object around the spreadsheet bytes and hand it to
 * BaseDocumentController.CreateContentHttpResponseMessage, which sets the file name and content
 * type. The chart reports collect one ParameterOut array per requested profile, or a single array
 * when no profile is given, before building an .xlsx file. Nothing is kept between requests except
 * the static logger.
 */
using crs.Api;
using Crs.Db;
using crs.Helpers;
using crs.reports;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace WSReport.Web.Controllers
{
    /// <summary>
    /// Web API's Authorize filter applies to every action here. Four actions also call IsAuthorized
    /// themselves and answer 401 when it is false.
    /// </summary>
    [Authorize]
    public class AnalyticController : BaseApiController
    {
        /// <summary>
        /// One NLog logger is shared by all requests. It is used only in the catch blocks, to
        /// record the exception before the 500 answer.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        #region [===== WARM UP =====]

        [HttpGet]
        [Route("api/warmup")]
        public IHttpActionResult WarmUp()
        {
            // WapmUp is called only for its effect, before GetPhysParams is read. The response
            // body is that parameter list materialized with ToArray.
            CrsAnaliticHelperEx.WapmUp();

            return Ok(CrsAnaliticHelperEx.GetPhysParams().ToArray());
        }

        #endregion

        #region [===== USER =====]

        [HttpGet]
        [Route("api/user")]
        public IHttpActionResult GetUserResult()
        {
            // There is no try/catch here, so any exception from the lookup goes to Web API's
            // default error handling instead of the logger.
            var d = CrsDataHelper.GetUserInfo(GetIdentity()); 

            return Ok(d);
        }

        #endregion

        #region [===== CONTRACTORS =====]

        [HttpGet]
        [Route("api/contractors")]
        public IHttpActionResult GetContractorResult()
        {
            try
            {
                IIdentity identity = GetIdentity();

                // The wellsite context is created with a null argument and is disposed when the
                // method returns from inside the using block. That happens before Web API
                // serializes the Ok content.
                using (var db = CrsDataHelper.CreateWellsiteContext(null))
                {
                    return Ok(CrsAnaliticHelperEx.GetContractorInfos(db, identity));
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and sent back as a 500 carrying the exception, including
                // failures in GetIdentity or in creating the context.
                Logger.Error(e);
                return InternalServerError(e);
            }
        }

        [HttpPost]
        [Route("api/contractor/{code}")]
        public IHttpActionResult TryMatchSapSmb(string code)
        {
            try
            {
                // MatchSapSmb takes a batch of codes, so the single route code is wrapped in a
                // one-element array. No request body is read, although the route is a POST.
                var d = CrsAnaliticHelperEx.MatchSapSmb(new[] { code });
                return Ok(d);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return InternalServerError(e);
            }
        }

        #endregion

        #region [===== WELL CARD =====]

        #region [ === GTM CARD == ]
        /// <summary>
        /// Отчет по карточкке скважины
        /// </summary>
        [HttpGet]
        [Route("api/well/{uidWell:guid}/card")]
        public async Task<IHttpActionResult> GetWellCard (Guid uidWell)
        {
            try
            {
                using (var cn = CreateDataContext())
                {
                    // Each stage is timed with its own Stopwatch: identity lookup, card load, phys
                    // plan parameters and fin parameters. The timings are later joined into one
                    // Server-Timing header.
                    var td1 = Stopwatch.StartNew();
                    var identity = GetIdentity();
                    td1.Stop();
                    // Each entry uses the Server-Timing form name;dur=milliseconds, for example
                    // id;dur=2.
                    var idDuration = $"id;dur={td1.ElapsedMilliseconds}";


                    var ts1 = Stopwatch.StartNew();
                    // Only the card load is awaited. The two calls after it are synchronous, take
                    // the same result object and uidWell, and their return values are not used.
                    var result = await CrsAnaliticHelperEx.GetWellCardAsync(cn, identity, uidWell);
                    ts1.Stop();
                    var sumCard = $"card;dur={ts1.ElapsedMilliseconds}";

                    var ts2 = Stopwatch.StartNew();
                    CrsAnaliticHelperEx.GetPhysPlanParameters(cn, identity, result, uidWell);
                    ts2.Stop();

                    var sumPhys = $"phys;dur={ts2.ElapsedMilliseconds}";


                    var ts3 = Stopwatch.StartNew();
                    CrsAnaliticHelperEx.GetFinParameters(cn, identity, result, uidWell);
                    ts3.Stop();
                    var sumFin = $"fin;dur={ts3.ElapsedMilliseconds}";
                    

                    // Joined with ", ", a header value looks like id;dur=2, card;dur=140,
                    // phys;dur=35, fin;dur=20.
                    var sumStr = string.Join(", ", new [] { idDuration, sumCard, sumPhys, sumFin });
                    // The header is written through HttpContext.Current rather than through the
                    // returned result, and this happens before the null check below.
                    HttpContext.Current.Response.Headers.Add("Server-Timing", sumStr);

                    // A missing card gives 404. The timings have already been measured and added
                    // by this point.
                    if (result == null)
                    {
                        return this.NotFound();
                    }

                    return Ok(result);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// Отчет по карточкке скважины
        /// </summary>
        [HttpGet]
        [Route("api/well/{uidWell:guid}/card/report")]
        public HttpResponseMessage GetWellCardReport (Guid uidWell)
        {
            // There is no try/catch here, so exceptions from the lookup or from building the
            // spreadsheet go to Web API's default handling.
            using (var cn = CreateDataContext())
            {
                // The route guid is matched against uidSmbGtm. The first matching row supplies the
                // well, cluster and locality names for the file title.
                var well = cn.CRS_smb_well.FirstOrDefault(f => f.uidSmbGtm == uidWell);

                if (well == null)
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                
                // The report helper receives the caller identity, the current request URL wrapped
                // in a UriBuilder, and the same route guid as GtmId.
                var context = new CrsReportHelper.GtmReportContext
                {
                    Identity = GetIdentity(),
                    UriBuilder = new UriBuilder(HttpContext.Current.Request.Url),
                    GtmId = uidWell
                };

                // Only title is set, not name, so CreateContentHttpResponseMessage names the
                // download after this title. It strips characters invalid in file names and
                // appends .xls. Null bytes from GetWellCardXls give 404 there.
                var doc = new CRS_doc_object
                {
                    frontPage = CrsReportHelper.GetWellCardXls(context),
                    fileType = ".xls",
                    title = "Карточка скважины №" + well.wellName + " куст №" + well.clusterName + " " + well.localityName
                };

                return BaseDocumentController.CreateContentHttpResponseMessage(doc);
            }
        }

        #endregion

        #region [ === CONTRACTOR === ]

        [HttpGet]
        [Route("api/contractor2/{start:datetime}/{end:datetime}/{uidContractor:guid}/card")]
        public IHttpActionResult GetContractorCard2(DateTime start, DateTime end, Guid uidContractor,
            [FromUri]
            DrillTypeEnum[] drillType,
            [FromUri]
            Guid[] line,
            [FromUri]
            Guid[] branchId,
            [FromUri]
            Guid[] localityId,
            [FromUri]
            Guid[] clusterId,
            [FromUri]
            Guid[] wellId)
        {
            using (var cn = CreateDataContext())
            {
                // The argument after end is passed as a null typed as string. The filter arrays
                // from the query string are passed through unchanged, in the helper's own order.
                var card = CrsAnaliticHelperEx.GetContractorCard2(cn, GetIdentity(), uidContractor, start, end, (string)null, drillType, line, branchId, localityId, clusterId, wellId);

                // A null card gives 404. Otherwise the card object is returned as it is.
                if (card == null) return NotFound();

                return Ok(card);
            }
        }

        [HttpGet]
        [Route("api/contractor2/{start:datetime}/{end:datetime}/report")]
        public HttpResponseMessage GetContractorCardReportXls (DateTime start, DateTime end,
            [FromUri]
            Guid uidContractor,
            [FromUri]
            DrillTypeEnum[] drillType,
            [FromUri]
            Guid[] line,
            [FromUri]
            Guid[] branchId,
            [FromUri]
            Guid[] localityId,
            [FromUri]
            Guid[] clusterId,
            [FromUri]
            Guid[] wellId,
            [FromUri]
            string uidSapContractor = null)
        {
            using (var cn = CreateDataContext())
            {
                // The company row is read only to check that it exists and to build the file
                // title. The spreadsheet helper is given uidContractor itself, not this row.
                var contractor = cn.GetTable<REF_company>().FirstOrDefault(f => f.dbid == uidContractor);

                if (contractor == null)
                    return new HttpResponseMessage(HttpStatusCode.NotFound);

                var identity = GetIdentity();
                var url = HttpContext.Current.Request.Url;
                // Unlike the well card report, this helper takes the raw request Uri and the
                // filter arrays directly, not a context object.
                var fileBytes = CrsReportHelper.GetContractorCardXls(identity, uidContractor, start, end, drillType, line, branchId, localityId, clusterId, wellId, url);
                // The title uses abbrName when it is not null and falls back to name otherwise.
                var doc = new CRS_doc_object { frontPage = fileBytes, fileType = ".xls", title = "Карточка подрядчика " + (contractor.abbrName ?? contractor.name) };
                return BaseDocumentController.CreateContentHttpResponseMessage(doc);
            }
        }

        #endregion

        #endregion

        #region [===== CHART PARAMETERS =====]

        [HttpGet]
        [Route("api/fin/paramlist")]
        public IHttpActionResult GetFinParListActionResult()
        {
            // The cost parameter list is requested with nothing but the caller identity.
            return Ok(CrsAnaliticHelperEx.GetCostParameters(GetIdentity()));
        }

        #endregion

        #region [===== CHART INFO =====]

        [HttpGet]
        [Route("api/fin/charts")]
        public IHttpActionResult GetFinChartsActionResult()
        {
            // The fin and phys chart descriptions come from separate helper methods. Each is keyed
            // only by identity.
            var chartInfos = CrsAnaliticHelperEx.GetFinChartInfos(GetIdentity());

            return Ok(chartInfos);
        }

        [HttpGet]
        [Route("api/phys/charts")]
        public IHttpActionResult GetPhysChartsActionResult()
        {
            var chartInfos = CrsAnaliticHelperEx.GetPhysChartInfos(GetIdentity());

            return Ok(chartInfos);
        }

        #endregion

        #region [===== CHART DATA =====]

        /// <summary>
        /// This is the single-parameter form of the chart data query. The path segment becomes a
        /// one-element array, and the last helper argument is fixed to false. Unlike the array form
        /// below, this action does not call IsAuthorized.
        /// </summary>
        [HttpGet]
        [Route("api/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}/{parameterName}")]
        public IHttpActionResult GetParameterActionResult(
            DrillTypeEnum drillType,
            WellStateEnum wellState,
            DateTime start,
            DateTime end,
            string parameterName,
            [FromUri] 
            Dn7GsEnum? dn7Gs = null,
            [FromUri] 
            Dn7NnsEnum? dn7Nns = null,
            [FromUri] 
            WellCategoryEnum? categories = null,
            [FromUri] 
            Dn7WellTypeEnum? profiles = null,
            [FromUri]
            ParameterOut.PeriodGroupModeEnum periodBy = ParameterOut.PeriodGroupModeEnum.Month,
            [FromUri]
            ParameterOut.ObjectGroupModeEnum targetObject = ParameterOut.ObjectGroupModeEnum.Branch,
            [FromUri]
            Guid? branchId = null, 
            [FromUri]
            Guid? localityId = null,
            [FromUri]
            Guid? clusterId = null, 
            [FromUri]
            Guid? wellId = null)
        {
            var parameterOutArray = CrsAnaliticHelperEx.GetParameterOuts(
                GetIdentity(),
                drillType,
                wellState,
                start,
                end,
                new [] { parameterName },
                periodBy,
                targetObject,
                branchId,
                localityId,
                clusterId,
                wellId,
                dn7Gs,
                dn7Nns,
                categories,
                profiles,
                false);

            // An empty array from the helper gives 404 rather than an empty body.
            if (parameterOutArray.IsEmpty())
            {
                return NotFound();
            }

            // Only element 0 is returned, even if the helper gives back more than one
            // ParameterOut.
            return Ok(parameterOutArray[0]);
        }

        /// <summary>
        /// Names arrive as repeated query keys. For example, ?parameter=a&amp;parameter=b binds to
        /// an array of a and b, and every name is queried in one helper call.
        /// </summary>
        [HttpGet]
        [Route("api/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}")]
        public IHttpActionResult GetParametersActionResult(
            DrillTypeEnum drillType,
            WellStateEnum wellState,
            DateTime start,
            DateTime end,
            [FromUri]
            string[] parameter,
            [FromUri] 
            Dn7GsEnum? dn7Gs = null,
            [FromUri] 
            Dn7NnsEnum? dn7Nns = null,
            [FromUri] 
            WellCategoryEnum? categories = null,
            [FromUri] 
            Dn7WellTypeEnum? profiles = null,
            [FromUri]
            ParameterOut.PeriodGroupModeEnum periodBy = ParameterOut.PeriodGroupModeEnum.Month,
            [FromUri]
            ParameterOut.ObjectGroupModeEnum targetObject = ParameterOut.ObjectGroupModeEnum.Branch,
            [FromUri]
            Guid? branchId = null,
            [FromUri]
            Guid? localityId = null,
            [FromUri]
            Guid? clusterId = null,
            [FromUri]
            Guid? wellId = null,
            [FromUri]
            bool? lastParValueOnly = false)
        {
            if (!IsAuthorized())
                return Unauthorized();

            // A null or empty name list is rejected with 400 and the message parameterName before
            // any query runs.
            if (parameter == null || !parameter.Any())
            {
                return BadRequest("parameterName");
            }

            // lastParValueOnly is forwarded as given, with false when the query omits it.
            var parameterOutArray = CrsAnaliticHelperEx.GetParameterOuts(
                GetIdentity(),
                drillType,
                wellState,
                start,
                end,
                parameter,
                periodBy,
                targetObject,
                branchId,
                localityId,
                clusterId,
                wellId,
                dn7Gs,
                dn7Nns,
                categories,
                profiles,
                lastParValueOnly);

            // Unlike the single-parameter form, an empty result here is still sent back as Ok.
            return Ok(parameterOutArray);
        }

        /// <summary>
        /// This runs the same query shape as GetParametersActionResult but through
        /// GetFinParameterOuts. That helper takes the dn7Gs, dn7Nns, categories and profiles
        /// filters before the four object ids, so the argument order differs from GetParameterOuts.
        /// </summary>
        [HttpGet]
        [Route("api/fin/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}")]
        public IHttpActionResult GetFinParametersActionResult(
            DrillTypeEnum drillType,
            WellStateEnum wellState,
            DateTime start,
            DateTime end,
            [FromUri]
            string[] parameter,
            [FromUri]
            ParameterOut.PeriodGroupModeEnum periodBy = ParameterOut.PeriodGroupModeEnum.Month,
            [FromUri]
            ParameterOut.ObjectGroupModeEnum targetObject = ParameterOut.ObjectGroupModeEnum.Branch,
            [FromUri] 
            Dn7GsEnum? dn7Gs = null,
            [FromUri] 
            Dn7NnsEnum? dn7Nns = null,
            [FromUri] 
            WellCategoryEnum? categories = null,
            [FromUri] 
            Dn7WellTypeEnum? profiles = null,
            [FromUri]
            Guid? branchId = null,
            [FromUri]
            Guid? localityId = null,
            [FromUri]
            Guid? clusterId = null,
            [FromUri]
            Guid? wellId = null,
            [FromUri]
            bool? lastParValueOnly = false)
        {
            if (!IsAuthorized())
                return Unauthorized();

            ParameterOut[] finParameterOuts = CrsAnaliticHelperEx.GetFinParameterOuts(
                GetIdentity(),
                drillType,
                wellState,
                start,
                end,
                parameter,
                periodBy,
                targetObject,
                dn7Gs,
                dn7Nns,
                categories,
                profiles,
                branchId,
                localityId,
                clusterId,
                wellId,
                lastParValueOnly);

            // ToArray is applied to the array before it is returned, so the response gets a new
            // array.
            return Ok(finParameterOuts.ToArray());
        }

        #endregion

        #region [===== REPORT =====]

        /// <summary>
        /// level goes to both the chart builder and the file-name builder. A level of 0 also leaves
        /// the target object name null.
        /// </summary>
        [HttpGet]
        [Route("api/physreport/{level:int}/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}")]
        public HttpResponseMessage GetPhysChart(
            int level, 
            DrillTypeEnum drillType,
            WellStateEnum wellState,
            DateTime start,
            DateTime end,
            [FromUri]
            string[] parameter,
            [FromUri]
            ParameterOut.PeriodGroupModeEnum periodBy = ParameterOut.PeriodGroupModeEnum.Month,
            [FromUri]
            ParameterOut.ObjectGroupModeEnum targetObject = ParameterOut.ObjectGroupModeEnum.Branch,
            [FromUri]
            Dn7WellTypeEnum[] profiles = null,
            [FromUri]
            Dn7GsEnum? dn7Gs = null,
            [FromUri]
            Dn7NnsEnum? dn7Nns = null,
            [FromUri]
            Guid? branchId = null,
            [FromUri]
            Guid? localityId = null,
            [FromUri]
            Guid? clusterId = null,
            [FromUri]
            Guid? wellId = null
        )
        {
            if (!IsAuthorized())
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);

            // A missing or empty parameter list gives a bare 400 with no message.
            if (parameter == null || !parameter.Any())
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            // b holds one ParameterOut[] per query. With no profiles it has one entry. Otherwise
            // it has one per profile in request order, so profiles=P1&profiles=P2 gives two
            // arrays.
            var b = new List<ParameterOut[]>();

            if (profiles == null || profiles.IsEmpty())
            {
                // Without profiles, the categories, profile and lastParValueOnly arguments of
                // GetParameterOuts are not passed.
                b.Add(CrsAnaliticHelperEx.GetParameterOuts(
                    GetIdentity(),
                    drillType,
                    wellState,
                    start,
                    end,
                    parameter,
                    periodBy,
                    targetObject,
                    branchId,
                    localityId,
                    clusterId,
                    wellId,
                    dn7Gs,
                    dn7Nns));
            }
            else
            {
                foreach (var profile in profiles)
                {
                    // Each profile is queried separately, with categories null and that profile as
                    // the only profile filter. GetIdentity is called again on every iteration.
                    b.Add(CrsAnaliticHelperEx.GetParameterOuts(
                        GetIdentity(),
                        drillType,
                        wellState,
                        start,
                        end,
                        parameter,
                        periodBy,
                        targetObject,
                        branchId,
                        localityId,
                        clusterId,
                        wellId,
                        dn7Gs,
                        dn7Nns,
                        null,
                        profile));
                }
            }

            // The chart builder receives the whole list at once, in the order it was built above.
            var fileBytes = CrsReportHelper.CreateAnalylicChart(level, periodBy, targetObject, b);
            // Only the first given of these is kept, with branch first. If branchId and wellId
            // are both given, the branch id names the file.
            var id = branchId ?? localityId ?? clusterId ?? wellId;
            // For any level other than 0, the name is the DisplayName of the first ParameterOut
            // across all arrays. If every array is empty, FirstOrDefault gives null.
            var targetObjectName = level == 0 
                ? null 
                : b.SelectMany(f => f).Select(f => f.DisplayName).FirstOrDefault();

            // Only name is set here, from GetExcelName with the literal section label and the
            // chosen id. CreateContentHttpResponseMessage uses it as the download name and keeps
            // the .xlsx extension.
            var doc = new CRS_doc_object
            {
                fileType = ".xlsx",
                name = CrsReportHelper.GetExcelName(level, drillType, wellState, end, parameter, periodBy, targetObject, id, "Физика", targetObjectName),
                frontPage = fileBytes
            };
                
            return BaseDocumentController.CreateContentHttpResponseMessage(doc);
        }

        [HttpGet]
        [Route("api/finreport/{level:int}/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}")]
        public HttpResponseMessage GetFinChart(
            int level,
            DrillTypeEnum drillType,
            WellStateEnum wellState,
            DateTime start,
            DateTime end,
            [FromUri]
            string[] parameter,
            [FromUri]
            ParameterOut.PeriodGroupModeEnum periodBy = ParameterOut.PeriodGroupModeEnum.Month,
            [FromUri]
            ParameterOut.ObjectGroupModeEnum targetObject = ParameterOut.ObjectGroupModeEnum.Branch,
            [FromUri]
            Dn7WellTypeEnum[] profiles = null,
            [FromUri]
            Dn7GsEnum? dn7Gs = null,
            [FromUri]
            Dn7NnsEnum? dn7Nns = null,
            [FromUri]
            Guid? branchId = null,
            [FromUri]
            Guid? localityId = null,
            [FromUri]
            Guid? clusterId = null,
            [FromUri]
            Guid? wellId = null
        )
        {
            if (!IsAuthorized())
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);

            if (parameter == null || !parameter.Any())
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            // Identity is read once and reused for every profile query below.
            var identity = GetIdentity();

            var b = new List<ParameterOut[]>();

            if (profiles == null || profiles.IsEmpty())
            {
                // The two nulls fill the categories and profiles slots of GetFinParameterOuts, and
                // lastParValueOnly is not passed.
                b.Add(CrsAnaliticHelperEx.GetFinParameterOuts(
                    identity,
                    drillType,
                    wellState,
                    start,
                    end,
                    parameter,
                    periodBy,
                    targetObject,
                    dn7Gs,
                    dn7Nns,
                    null,
                    null,
                    branchId,
                    localityId,
                    clusterId,
                    wellId));
            }
            else
            {
                foreach (var profile in profiles)
                {
                    // Per profile, only the profiles slot changes. The other filters are the same
                    // as in the query without a profile.
                    b.Add(CrsAnaliticHelperEx.GetFinParameterOuts(
                        identity,
                        drillType,
                        wellState,
                        start,
                        end,
                        parameter,
                        periodBy,
                        targetObject,
                        dn7Gs,
                        dn7Nns,
                        null,
                        profile,
                        branchId,
                        localityId,
                        clusterId,
                        wellId));
                }
            }

            var fileBytes = CrsReportHelper.CreateAnalylicChart(level, periodBy, targetObject, b);
            // The same precedence applies as in GetPhysChart. For example, with only localityId
            // and wellId given, localityId is used.
            var id = branchId ?? localityId ?? clusterId ?? wellId;
            var targetObjectName = level == 0 
                ? null 
                : b.SelectMany(f => f).Select(f => f.DisplayName).FirstOrDefault();

            // This differs from the phys report only in the section label passed to GetExcelName
            // and in using fin data.
            var doc = new CRS_doc_object
            {
                fileType = ".xlsx",
                name = CrsReportHelper.GetExcelName(level, drillType, wellState, end, parameter, periodBy, targetObject, id, "Экономика", targetObjectName),
                frontPage = fileBytes
            };


            return BaseDocumentController.CreateContentHttpResponseMessage(doc);
        }

        #endregion
    }
}
