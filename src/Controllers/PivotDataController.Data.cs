/*
 * Builds the monthly pivot data for one user and the per-month sums behind it.
 * GetCrsFinAndPhysDataAsync fills one concurrent dictionary of items keyed by GTM and first day of
 * month. FillDailyItemsIfIsPhysicReaderAsync runs first, then readable counters and costs are
 * added on top, then well attributes are copied onto each item. The three Get* helpers run their
 * queries with a context created without an identity. They pull the rows into memory and group
 * them by GTM, year and month, so each returns one record per work and month.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using Crs.Db;
using crs.Helpers;
using WSReport.Web.Model;
using static Crs.Db.DomainQueryHelper;

namespace WSReport.Web.Controllers
{
    public partial class PivotDataController
    {
        /// <summary>Сводная таблица затрат и физических показателей по месяцам для пользователя</summary>
        private async Task<IHttpActionResult> GetCrsFinAndPhysDataAsync(IIdentity identity, TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType)
        {
            // A concurrent dictionary is used so it can be handed to the fill method and still be
            // extended here; the key is the GTM plus the first day of a month, which merges every
            // row of one work in one month.
            var dailyItems = new ConcurrentDictionary<ItemKey, DailyCostItemBase>();
            // The context is disposed when the method returns, so everything the response needs is
            // materialized inside this block: the store by ToArray and the fields by the call made
            // here.
            using (var db = CrsDataHelper.CreateWellsiteContext(identity))
            {
                // After ConfigureAwait(false) the continuation may run off the request context, so
                // the rest of the method works from the identity parameter and the open context
                // rather than from HttpContext; the ACL is read before the call.
                await FillDailyItemsIfIsPhysicReaderAsync(identity, mode, start, end, drillType, GetUserAcl(db, identity), dailyItems).ConfigureAwait(false);

                // скважины вида бурения, доступные пользователю
                var wells = (from w in db.GetTableSmbWell(identity)
                        join ww in db.wsr_well_work on w.uidSmbGtm equals ww.dbid
                        where ww.uidType == drillType
                        select w)
                    .ToArray()
                    .GroupBy(f => f.uidSmbGtm)
                    .ToDictionary(f => f.Key, f => f.First());
                // GroupBy plus First keeps one CRS_smb_well per uidSmbGtm: two rows sharing a GTM
                // collapse to the first one read. The key array then limits every measure query to
                // the user's wells of this drill type.
                var gtms = wells.Keys.ToArray();

                // счётчики скважин и затраты — общие показатели аналитики, каждый только своему читателю
                var measures = new Dictionary<string, Action<DailyCostItemBase, double>>
                {
                    { "drilledCount", (item, value) => item.drilledCount += (int)value },
                    { "buildedCount", (item, value) => item.buildedCount += (int)value },
                    { "enteredCount", (item, value) => item.enteredCount += (int)value },
                    { "sapTotalCost", (item, value) => item.sapTotalCost += (decimal)value },
                    { "dcPlanCost", (item, value) => item.dcPlanCost = (item.dcPlanCost ?? 0) + (decimal)value },
                    { "dcFactCost", (item, value) => item.dcFactCost = (item.dcFactCost ?? 0) + (decimal)value },
                };
                // A measure the user cannot read is skipped whole, so its field keeps its default
                // (0 for counters, null for the nullable plan and fact costs).
                foreach (var measure in measures.Where(f => CrsAnaliticHelperEx.CanRead(identity, CrsAnaliticHelperEx.GetMeasure(f.Key))))
                {
                    // Rows come already limited to the mode, the start-end period, the drill type
                    // and the GTMs collected above.
                    foreach (var row in CrsAnaliticHelperEx.GetMeasureRows(db, CrsAnaliticHelperEx.GetMeasure(measure.Key), mode, start, end, drillType, gtms))
                    {
                        // Days are dropped, so rows on the 3rd and the 17th of one month land on
                        // the same key with day 1; a row whose Date is null would throw on Value.
                        var key = new ItemKey { GtmId = row.GtmId, Date = new DateTime(row.Date.Value.Year, row.Date.Value.Month, 1) };
                        // GetOrAdd creates the item from the key only when none exists yet, so
                        // values already filled above are added to, not replaced. Counters
                        // truncate the double (2.9 adds 2), while plan and fact costs start from 0
                        // when still null.
                        measure.Value(dailyItems.GetOrAdd(key, k => new DailyCostItemBase { gtmId = k.GtmId, date = k.Date }), row.Value);
                    }
                }

                // Items can exist for GTMs missing from the wells map, for example ones added by
                // the fill method. Those keep empty descriptive fields and still stay in the
                // store.
                foreach (var item in dailyItems.Values)
                {
                    CRS_smb_well w;
                    // No matching well means no attributes: the item is left as it is rather than
                    // removed.
                    if (!wells.TryGetValue(item.gtmId, out w))
                    {
                        continue;
                    }

                    item.dzoName = w.dzoName;
                    // profileType is stored as an int and shown as the display name of its
                    // Dn7WellTypeEnum value.
                    item.wellKind = ((Dn7WellTypeEnum)w.profileType).GetEnumDisplayName(false);
                    item.localityName = w.localityName;
                    item.clusterName = w.clusterName;
                    item.wellName = w.wellName;
                    item.drillingContractor = w.drillingContractor;
                    // Three-state mapping: null stays null, true becomes "Да", false becomes
                    // "Нет".
                    item.useTopDrive = w.useTopDrive == null ? null : w.useTopDrive.Value ? "Да" : "Нет";
                    item.techSpecific = w.techSpecific;
                    item.geoSpecific = w.geoSpecific;
                }

                // The store is sorted by well name, then month; items left without a well name
                // have a null name and sort first under the default string comparer.
                return Ok(new
                {
                    fields = CreateFinAndPhysPivotFields(identity, db),
                    store = dailyItems.Values.OrderBy(f => f.wellName).ThenBy(f => f.date).ToArray()
                });
            }
        }

        /// <summary>Продолжительности (баланс, НПВ, аварии) по работе на скважине, году и месяцу</summary>
        private IEnumerable<Duration> GetDurations(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
            Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells, Acl acl)
        {
            // вызывается из Task.Run: без HttpContext, поэтому контекст без текущего пользователя
            using (var db = CrsDataHelper.CreateWellsiteContext())
            {
                // ToArray runs the SQL, and the grouping and sums happen in memory. For example,
                // three rows of one GTM in one month with durations 5, 7 and 12 give one Duration
                // with Value 24; NPV and incident durations are summed the same way.
                return GetDurationQuery(db, mode, start, end, drillType, refIncidents, wwDbid, crsSmbWells).ToArray()
                    .GroupBy(f => new { f.GtmId, f.Date.Value.Year, f.Date.Value.Month })
                    .Select(g => new Duration
                    {
                        GtmId = g.Key.GtmId,
                        Year = g.Key.Year,
                        Month = g.Key.Month,
                        Value = g.Sum(f => f.Duration),
                        NpvDuration = g.Sum(f => f.NpvDuration),
                        IncidentDuration = g.Sum(f => f.IncidentDuration)
                    })
                    .ToArray();
            }
        }

        /// <summary>Проходка по работе на скважине, году и месяцу</summary>
        private IEnumerable<Penetration> GetPenetrations(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
            Guid[] wwDbid, Guid[] crsSmbWells)
        {
            // Like the durations helper, this opens its own context with no identity argument and
            // closes it before returning.
            using (var db = CrsDataHelper.CreateWellsiteContext())
            {
                // Same grouping as the durations: penetration of all rows of one GTM in one month
                // is summed into one Penetration.
                return GetPenetrationQuery(db, mode, start, end, drillType, wwDbid, crsSmbWells).ToArray()
                    .GroupBy(f => new { f.GtmId, f.Date.Value.Year, f.Date.Value.Month })
                    .Select(g => new Penetration { GtmId = g.Key.GtmId, Year = g.Key.Year, Month = g.Key.Month, Value = g.Sum(f => f.Penetration) })
                    .ToArray();
            }
        }

        /// <summary>Число аварий по работе на скважине, году и месяцу</summary>
        private IEnumerable<Incident> GetIncidents(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
            Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells)
        {
            using (var db = CrsDataHelper.CreateWellsiteContext())
            {
                // Count counts rows, not a column value, so three incident rows of one GTM in one
                // month give Count 3; rows with a null Date would throw in the grouping key.
                return GetIncidentQuery(db, mode, start, end, drillType, refIncidents, wwDbid, crsSmbWells).ToArray()
                    .GroupBy(f => new { f.GtmId, f.Date.Value.Year, f.Date.Value.Month })
                    .Select(g => new Incident { GtmId = g.Key.GtmId, Year = g.Key.Year, Month = g.Key.Month, Count = g.Count() })
                    .ToArray();
            }
        }
    }
}
