/*
 * Maps integration application ids to delegates that start an import or load run when invoked.
 * Nothing runs when the map is built; the caller invokes a delegate to start its work. Synchronous
 * helper calls are wrapped in Task.Run so they execute on the thread pool. One entry does no work
 * and returns an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using Crs.Db;
using crs.Helpers;
using smb2crs;

namespace WSReport.Web.Services
{
    /// <summary>
    /// Integrations is expression-bodied, so every read builds a fresh dictionary and fresh
    /// delegates.
    /// </summary>
    public class IntegrationRunnerService
    {
        /// <summary>
        /// Обратите внимание, что интеграция может запуститься однократно и постоянно!
        /// </summary>
        public IDictionary<Guid, Func<Task>> Integrations =>
            new Dictionary<Guid, Func<Task>>
            {
                // ТЭБД Агрегирование
                {
                    CeresModule.AgreementServiceAppId, () => Task.Delay(0)
                },
                // СМБ-Транзакции
                {
                    CeresModule.SapTransactionServiceAppId, () => Task.Run(() => CrsIntegrationHelper.CheckForNewDataFiles(null, true))
                },
                // СМБ-ЭРА (Планы бурения и капремонта)
                {
                    CeresModule.EraServiceAppId, () => Task.Run(() =>
                    {
                        // Settings are read when the delegate runs, not when the dictionary is
                        // built; a missing key yields null.
                        var apiUrlEra = ConfigurationManager.AppSettings["ApiUrlEra"];
                        var user = ConfigurationManager.AppSettings["User"];
                        var password = ConfigurationManager.AppSettings["Password"];

                        // The ERA load receives the URL and credentials read just above.
                        Smb2CrsHelper.ForceLoadEraInfo(new EraIntegrationConfig
                        {
                            Url = apiUrlEra,
                            Password = password,
                            User = user,
                        });
                    })
                },
                // СМБ-НСИ
                {
                    CeresModule.NsiServiceAppId, () => Task.Run(() => CrsIntegrationHelper.LoadNewNsiItems(null))
                },
                // СМБ
                {
                    CeresModule.SmbServiceAppId, () => Task.Run(() => Smb2CrsHelper.Load(null, null))
                },
            };
    }
}
