using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace WSReport.Web.Controllers
{
    using crs.Api;
    using Crs.Db;
    using Helpers;
    using crs.reports;
    using crs.Helpers;

    /// <summary>
    /// Предоставляет методы доступа к данным договоров
    /// </summary>
    public class AgreementDocumentController : BaseDocumentController
    {
        #region methods
        /// <summary>
        /// Возвращает общее количество договоров
        /// </summary>
        [HttpGet, Route("api/agreement/count")]
        public IHttpActionResult GetAggreementCount()
        {
            return Ok(CrsAnaliticHelperEx.GetAgreementItems().Count());
        }

        /// <summary>
        /// Returns each service code once with its name, ordered by name.
        /// </summary>
        [HttpGet, Route("api/agreement/services")]
        public IHttpActionResult GetAggreementServices()
        {
            // Names and codes are trimmed with null read as empty, so entries that differ only by
            // spaces share one key, and all null codes merge into one entry. Distinct by
            // serviceCode keeps only the first name met for each code.
            var items = CrsAnaliticHelperEx.GetAgreementItems().Select(f => new { serviceName = (f.serviceName ?? "").Trim(), serviceCode = (f.serviceCode ?? "").Trim() })
                .Distinct(f => f.serviceCode)
                .OrderBy(f => f.serviceName).ToArray();
            return Ok(items);
        }

        [HttpGet, Route("api/agreement/years")]
        public IHttpActionResult GetAggreementYears()
        {
            var items = CrsAnaliticHelperEx.GetAgreementItems().Where(f => f.startDate.HasValue && f.finalDate.HasValue).ToArray();
            // Only contracts with both dates set take part. Start and end years are pooled before
            // Distinct, so a contract from 2019 to 2021 gives 2019 and 2021 but not 2020, and the
            // result is not sorted.
            var distinctYears = items.Select(f => f.startDate.Value.Year).Concat(items.Select(f => f.finalDate.Value.Year)).Distinct().ToArray();
            return Ok(distinctYears);
        }


        /// <summary>
        /// Предоставляет список договоров
        /// <param name="filter">OData $filter statement</param>
        /// <param name="orderby">OData $orderby statement</param>
        /// <param name="top">OData $top statement</param>
        /// <param name="skip">OData $skip statement</param>
        /// </summary>
        [HttpGet, Route("api/agreement/report")]
        public HttpResponseMessage GetAgreementAsXls(
            [FromUri(Name = "$filter")] string filter = null,
            [FromUri(Name = "$orderby")] string orderby = null,
            [FromUri(Name = "$top")] string top = null,
            [FromUri(Name = "$skip")] string skip = null)
        {
            var queryString = CreateOdataQueryString(filter, orderby, top, skip);
            // As with the agreement list, a user without the agreement reader role exports no rows.
            var identity = GetIdentity();
            var items = (CrsDataHelper.IsAgreementReader(identity) ? AgreementsController.GetAgreementItems(identity) : new AgreementItem[0]).ApplyODataQueryString(queryString);
            // The request URL is taken from the current HTTP context, which is only set while a
            // request is being served.
            var url = HttpContext.Current.Request.Url;
            var context = new CrsReportHelper.ReportContextBase
            {
                UriBuilder = new UriBuilder(url)
            };
            // Default sorting is applied after the OData query, on the already filtered and paged
            // set, and only when the caller gave no $orderby of its own.
            var sortedItems = string.IsNullOrEmpty(orderby) ? CrsAnaliticHelperEx.DefaultSort(items) : items;
            var stream = CrsReportHelper.ExportAgreements(sortedItems, context);
            var file = new CRS_doc_object
            {
                fileType = ".xls",
                name = "Договоры",
                frontPage = stream
            };
            return CreateContentHttpResponseMessage(file);
        }
        #endregion
    }
}
