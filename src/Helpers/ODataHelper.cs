/*
 * Filters and sorts an in-memory array using an OData query string. It builds a one-entity EDM
 * model for T, then a GET request to a local URI carrying the query. It attaches an
 * HttpConfiguration with dependency injection enabled so the OData query options can be parsed
 * from that request. Only $filter and $orderby are applied to the array before it is returned.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace WSReport.Web.Helpers
{
    internal static class ODataHelper
    {
        public static T[] ApplyODataQueryString<T>(this T[] result, string odataQuery) where T : class
        {
            var builder = new Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder();
            builder.EntitySet<T>(typeof(T).Name);
            var edmModel = builder.GetEdmModel();
            // The entity set segment uses the type name registered above. The query is appended
            // after "?" as given, so for T = Duration and "$filter=Month eq 3" the URI ends with
            // "/odata/Duration?$filter=Month eq 3".
            var uri = string.Format("http://localhost/site/odata/{0}?" + odataQuery, typeof(T).Name);

            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri);
            System.Web.Http.HttpConfiguration config = new System.Web.Http.HttpConfiguration();
            Microsoft.AspNet.OData.Extensions.HttpConfigurationExtensions.EnableDependencyInjection(config);
            // The configuration must be initialized with dependency injection before it is
            // attached, because the path and query options below resolve their services from the
            // request's container.
            config.EnsureInitialized();
            request.SetConfiguration(config);
            Microsoft.AspNet.OData.Routing.ODataPath path = Microsoft.AspNet.OData.Extensions.HttpRequestMessageExtensions.ODataProperties(request).Path;

            Microsoft.AspNet.OData.ODataQueryContext odataQueryContext = new Microsoft.AspNet.OData.ODataQueryContext(edmModel, typeof(T), path);
            odataQueryContext.DefaultQuerySettings.EnableCount = true;
            odataQueryContext.DefaultQuerySettings.EnableExpand = true;
            odataQueryContext.DefaultQuerySettings.EnableFilter = true;
            odataQueryContext.DefaultQuerySettings.EnableOrderBy = true;
            odataQueryContext.DefaultQuerySettings.EnableSelect = true;
            odataQueryContext.DefaultQuerySettings.MaxTop = System.Int32.MaxValue;
            IQueryable queryable = result.AsQueryable();
            var sett = new Microsoft.AspNet.OData.Query.ODataQuerySettings();
            var opts = new Microsoft.AspNet.OData.Query.ODataQueryOptions<T>(odataQueryContext, request);
            if (opts.Filter != null)
            {
                queryable = opts.Filter.ApplyTo(queryable, sett);
            }
            if (opts.OrderBy != null)
            {
                queryable = opts.OrderBy.ApplyTo(queryable, sett);
            }
            // ApplyTo returns a non-generic IQueryable, so the elements are cast back to T and
            // materialized; an empty input gives an empty array.
            return queryable.Cast<T>().ToArray();
        }
    }
}
