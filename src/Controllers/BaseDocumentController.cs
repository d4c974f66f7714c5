/*
 * Static helpers shared by the document actions. One turns a CRS_doc_object into a file-download
 * HTTP response, and the other joins optional OData options into a query string.
 */
using Crs.Db;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using crs.Api;

namespace WSReport.Web.Controllers
{
    public class BaseDocumentController : BaseApiController
    {
        
        internal static HttpResponseMessage CreateContentHttpResponseMessage(CRS_doc_object doc)
        {
            // 404 is returned when doc is null or when it has no frontPage bytes.
            if (doc?.frontPage == null)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            var stream = new MemoryStream(doc.frontPage);
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(stream) };

            response.Content.Headers.ContentType = new MediaTypeHeaderValue(GetMimeType(doc.fileType));

            // name is preferred over title. When both are null, a fixed default label is used.
            var name = doc.name ?? doc.title ?? "Документ";

            // Every character that Path reports as invalid in file names is removed. For example,
            // a/b becomes ab.
            foreach (var t in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(new string(t, 1), "");
            }

            // The extension is appended only when it is missing, compared case-insensitively, so
            // Report.XLSX stays as it is for .xlsx.
            if (!string.IsNullOrWhiteSpace(doc.fileType) && !name.EndsWith(doc.fileType, StringComparison.InvariantCultureIgnoreCase))
            {
                name += doc.fileType;
            }

            try
            {
                // The escaped file name goes into content-disposition. If adding the header
                // throws, the catch uses document plus the extension instead.
                var value = $"attachment; filename={Uri.EscapeDataString(name)}";
                response.Content.Headers.Add("content-disposition", value);
            }
            catch (Exception)
            {
                var value = $"attachment; filename=document{doc.fileType}";
                response.Content.Headers.Add("content-disposition", value);
            }

            return response;
        }

        internal static string CreateOdataQueryString(string filter, string orderby, string top, string skip)
        {
            // Only the non-blank options are kept, joined with &. For example, filter a eq 1 with
            // top 10 gives $filter=a eq 1&$top=10, and values are inserted as given.
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                parts.Add("$filter=" + filter);
            }

            if (!string.IsNullOrWhiteSpace(orderby))
            {
                parts.Add("$orderby=" + orderby);
            }

            if (!string.IsNullOrWhiteSpace(top))
            {
                parts.Add("$top=" + top);
            }

            if (!string.IsNullOrWhiteSpace(skip))
            {
                parts.Add("$skip=" + skip);
            }

            return string.Join("&", parts);
        }

    }
}
