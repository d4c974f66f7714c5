/*
 * Serves stored integration logs as downloadable text files and starts registered integration runs
 * by service id. A run is refused while the newest log for that service still has the running
 * status. The runner service that holds the registered integrations is shared by all requests
 * through a static field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using crs.Helpers;
using Crs.Db;
using WSReport.Web.Services;

namespace WSReport.Web.Controllers
{
    [Authorize]
    public class IntegrationController : BaseApiController
    {
        private const int HistoryDaysLength = 30;

        private static readonly IntegrationRunnerService IntegrationRunnerService = new IntegrationRunnerService();

        [HttpGet]
        [Route("api/integration/logs/{id}")]
        public HttpResponseMessage GetTxtLog(Guid id)
        {
            using (var udpContext = CrsDataHelper.CreateUdpsysContext())
            {
                var log = udpContext.udp_IntegrationLog.FirstOrDefault(log1 => log1.id == id);

                if (log == null)
                {
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                // The log text is sent as UTF-8 bytes from an in-memory stream, so the response
                // does not depend on the database context disposed at the end of the block.
                var stream = new MemoryStream(Encoding.UTF8.GetBytes(log.logInfo));
                var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(stream) };
                result.Content.Headers.ContentType = new MediaTypeHeaderValue(GetMimeType("txt"));

                var fileName = log.serviceName + ".txt";
                // Characters not allowed in file names are removed, so a service named
                // "Load/Daily" downloads as "LoadDaily.txt".
                fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(new string(c, 1), ""));
                
                
                try
                {
                    var contentDispositionValue = $"attachment; filename=" + Uri.EscapeDataString(fileName);
                    result.Content.Headers.Add("content-disposition", contentDispositionValue);
                }
                catch (Exception)
                {
                    // If the header cannot be added with the escaped name, a fixed file name is
                    // used instead.
                    var contentDispositionValue = $"attachment; filename=" + "document.txt";
                    result.Content.Headers.Add("content-disposition", contentDispositionValue);
                }

                return result;
            }
        }

        [HttpPost]
        [Route("api/integration/{serviceId}")]
        public async Task<IHttpActionResult> RunIntergration([FromUri] Guid serviceId)
        {
            // Ids not registered with the runner return 404 before the database is touched.
            if (!IntegrationRunnerService.Integrations.ContainsKey(serviceId))
            {
                return NotFound();
            }

            using (var udpContext = CrsDataHelper.CreateUdpsysContext())
            {
                // Only the log with the latest start date decides whether a run is still in
                // progress.
                var lastLog = udpContext.udp_IntegrationLog
                    .Where(log => log.serviceId == serviceId)
                    .OrderByDescending(t => t.startDate).FirstOrDefault();

                if (lastLog != null && lastLog.status == CrsIntegrationHelper.RunningStatus)
                {
                    return BadRequest("Процесс интеграции не завершен!");
                }
            }

            // The context is already disposed at this point, and the request waits until the
            // integration delegate completes.
            await IntegrationRunnerService.Integrations[serviceId].Invoke();
            return Ok();
        }
    }
}
