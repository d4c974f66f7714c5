/*
 * Serves a GET endpoint that returns pivot data on well drilling, pairing physical indicators with
 * cost figures for one drill type, one dating mode and a date range. The action checks the well
 * state and the drill type, then hands an exclusive end bound to GetCrsFinAndPhysDataAsync. The
 * physical part first prepares ID lists: reasons under Аварии, ACL-permitted well work IDs for
 * Calendar mode, or ACL-permitted wells whose end date falls in range for Drilled and Builded. It
 * then runs duration, penetration and incident fetches concurrently and merges them into a shared
 * ConcurrentDictionary keyed by GTM and month. Each query builder switches on the mode: Calendar
 * dates rows by activity start and filters them by the range, while Drilled and Builded keep only
 * the prefetched wells and date every row by that well's end date. The pivot field list also
 * depends on the caller's reader rights.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.model.Extensions;
using LinqToDB;
using NLog;
using static Crs.Db.DomainQueryHelper;
// ReSharper disable InconsistentNaming

namespace WSReport.Web.Controllers
{
    public partial class PivotDataController : BaseApiController
    {
        /// <summary>
        /// A single logger shared by all instances; here it only records the requested route at
        /// debug level.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

#pragma warning disable 1998
        /// <summary>
        /// Answers the daily cost pivot route. The well state chooses how rows are dated and the
        /// drill type becomes its reference Guid. A value outside the three cases handled in either
        /// switch returns 400 Bad Request before any data is read.
        /// </summary>
        [HttpGet]
        [Route("api/dailycost/pivot/{drillType:drilltypeenum}/{wellState:wellstateenum}/{start:datetime}/{end:datetime}")]
        public async Task<IHttpActionResult> GetParameterActionResult(DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end)
#pragma warning restore 1998
        {
            // The identity is passed down to the physical and financial reader checks, which
            // decide which blocks of data and which pivot fields are built.
            var identity = GetIdentity();

            Logger.Debug($"api/dailycost/pivot/{drillType}/{wellState}/{start}/{end}");

            TimeAnalyzeMode timeMode;
            // Well state to time mode: Начато dates rows by activity start (Calendar), Закончено
            // by the well's actual drilling end (Drilled), and Построено by its actual exploration
            // end (Builded).
            switch (wellState)
            {
                case WellStateEnum.Начато:
                    timeMode = TimeAnalyzeMode.Calendar;
                    break;
                case WellStateEnum.Закончено:
                    timeMode = TimeAnalyzeMode.Drilled;
                    break;
                case WellStateEnum.Построено:
                    timeMode = TimeAnalyzeMode.Builded;
                    break;
                default:
                    return BadRequest($"Не поддерживается: {wellState}");
            }

	        Guid drillTypeGuid;
            // Each supported drill type maps to a ref_drill_type constant, which the queries
            // compare with the well phase's uidType.
            switch (drillType)
            {
                case DrillTypeEnum.ЭБ:
                    drillTypeGuid = ref_drill_type.ЭБ;
                    break;
                case DrillTypeEnum.ЗБС:
                    drillTypeGuid = ref_drill_type.ЗБС;
                    break;
                case DrillTypeEnum.ПРБ:
                    drillTypeGuid = ref_drill_type.ПРБ;
                    break;
                default:
                    return BadRequest($"Не поддерживается: {drillType}");
            }

            // время end в памяти формируется на текущий день начало
            //// как правило на клиенте это время фильтра + 1 день
            //// поэтому для корректной обработки выседнего условия в фильтрах используем operator <
            return await GetCrsFinAndPhysDataAsync(identity, timeMode, start, end.Date.AddDays(1), drillTypeGuid).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes balance, NPV and incident durations, the incident count and penetration into
        /// dailyItems, one entry per GTM and calendar month. An identity that is not a physical
        /// reader returns at once and leaves dailyItems untouched. Entries already in the
        /// dictionary keep all their other members.
        /// </summary>
        private async Task FillDailyItemsIfIsPhysicReaderAsync(IIdentity identity,
            TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
            Acl acl, ConcurrentDictionary<ItemKey, DailyCostItemBase> dailyItems)
        {
            if (!CrsDataHelper.IsPhysicReader(identity))
            {
                return;
            }

            // Reason IDs for Аварии and every descendant. Both the duration fetch and the incident
            // fetch use them, so they are read once before either starts.
            var refIncidents = GetRefIncidents();

            // Empty unless the mode is Calendar. In that mode it holds the ACL-permitted well work
            // IDs, which the Calendar queries match against the well phase ID.
            var wwDbid = GetWsrWellWorkDbidsIfCalendar(mode, acl);

            // Null unless the mode is Drilled or Builded. In those modes it holds the
            // ACL-permitted wells whose end date lies in [start, end), and the query builders rely
            // on it for their date filtering.
            var crsSmbWellUidSmbGtms = GetCrsSmbWellsAsQueryableIfMode(mode, acl, start, end);

            // All three fetches are started before any await, so they run on the thread pool
            // concurrently and get the same prepared arrays.
            var durationsTask = Task.Run(
                    () => GetDurations(mode, start, end, drillType, refIncidents, wwDbid, crsSmbWellUidSmbGtms, acl));

            var penetrationsTask = Task.Run(() => GetPenetrations(mode, start, end, drillType, wwDbid, crsSmbWellUidSmbGtms));

            var incidentsTask = Task.Run(
                    () => GetIncidents(mode, start, end, drillType, refIncidents, wwDbid, crsSmbWellUidSmbGtms));

            // Awaiting in sequence does not serialise the work, because every task is already
            // running. If the first awaited task that faulted throws, the method ends before the
            // remaining tasks are awaited.
            var penetrations = await penetrationsTask.ConfigureAwait(false);
            var durations = await durationsTask.ConfigureAwait(false);
            var incidents = await incidentsTask.ConfigureAwait(false);

            // так как кол-во инцидентов меньше проходки и  НПВ
            // то объединим список проходки и НПВ в динамический словарь 
            // и после этомиз этого динамического словаря пройдёмся 
            // по списку инцидентов и множественные записи  count 
            // добавим в итоговый block dailycost
            foreach (var item in durations
                .LeftJoin(penetrations,
                    pk => new { pk.GtmId, pk.Year, pk.Month },
                    fk => new { fk.GtmId, fk.Year, fk.Month },
                    (duration, penetration) => (duration, penetration))
                .LeftJoin(incidents,
                    pk => new { pk.Item1.GtmId, pk.Item1.Year, pk.Item1.Month },
                    fk => new { fk.GtmId, fk.Year, fk.Month },
                    (dpPair, incident) => new
                    {
                        dpPair.Item1.GtmId,
                        dpPair.Item1.Year,
                        dpPair.Item1.Month,
                        Duration = dpPair.Item1.Value,
                        dpPair.Item1.NpvDuration,
                        dpPair.Item1.IncidentDuration,
                        IncidentCount = incident?.Count ?? 0,
                        Penetration = dpPair.Item2?.Value ?? 0f
                    }))
            {
                // Durations drive the loop. Both joins are left joins on GTM, year and month, so a
                // month with penetration or incidents but no duration row produces no entry, and a
                // missing penetration or incident match becomes 0. The key date is midnight on day
                // 1 of the row's month, so every row of one GTM in one month shares a key.
                ItemKey itemKey = default(ItemKey);
                itemKey.GtmId = item.GtmId;
                itemKey.Date = new DateTime(item.Year, item.Month, 1);

                // Durations are read as seconds and stored as days: 86400 gives 1.0 and 129600
                // gives 1.5.
                DailyCostItemBase dailyCostItemBase = new DailyCostItemBase
                {
                    gtmId = item.GtmId,
                    date = itemKey.Date,
                    balanceDuration = TimeSpan.FromSeconds(item.Duration).TotalDays,
                    npvDuration = TimeSpan.FromSeconds(item.NpvDuration).TotalDays,
                    incidentCount = item.IncidentCount,
                    incidentDuration = TimeSpan.FromSeconds(item.IncidentDuration).TotalDays,
                    penetration = item.Penetration
                };

                // Adds a new entry, or on an existing key overwrites only the five physical
                // members, so names, costs and other counts set elsewhere survive. If the joins
                // yield several rows for one key, the last row processed decides the values.
                dailyItems.AddOrUpdate(
                    key: itemKey, 
                    addValue: dailyCostItemBase,
                    updateValueFactory:
                    (key, existing) =>
                        {
                            existing.balanceDuration = TimeSpan.FromSeconds(item.Duration).TotalDays;
                            existing.npvDuration = TimeSpan.FromSeconds(item.NpvDuration).TotalDays;
                            existing.incidentCount = item.IncidentCount;
                            existing.incidentDuration = TimeSpan.FromSeconds(item.IncidentDuration).TotalDays;
                            existing.penetration = item.Penetration;
                            return existing;
                        }
                    );
            }

            return;
        }

        /// <summary>
        /// Запрос получения идентификаторов заказа скважин в зависимости от режима времени
        /// </summary>
        /// <param name="mode">Режим</param>
        /// <param name="acl">Контроль доступа</param>
        /// <param name="start">Начало</param>
        /// <param name="end">Конец</param>
        /// <returns>Идентификаторы скважин</returns>
        private Guid[] GetCrsSmbWellsAsQueryableIfMode(TimeAnalyzeMode mode, Acl acl, DateTime start, DateTime end)
        {
            // Any mode other than Drilled or Builded gets null. The query builders read this array
            // only in those two modes.
            if (mode != TimeAnalyzeMode.Drilled && mode != TimeAnalyzeMode.Builded)
            {
                return null;
            }

            using (var db = CreateDataContext())
            {
                // Wells visible under the ACL. Both branches keep wells whose actual end date
                // falls in the half-open range [start, end) and return their uidSmbGtm, the ID the
                // query builders match against a well phase.
                var provider = db.CRS_smb_well.NoLock().FilterByAcl(acl);

                switch (mode)
                {
                    case TimeAnalyzeMode.Calendar:
                        return null;

                    case TimeAnalyzeMode.Drilled:
                        return provider.Where(sw => sw.drillEndActual != null && sw.drillEndActual >= start && sw.drillEndActual < end)
                            .Select(z => z.uidSmbGtm).ToArray();

                    case TimeAnalyzeMode.Builded:
                        // A null explorationEndActual fails both comparisons, so wells without an
                        // exploration end drop out here even without an explicit null test.
                        return provider.Where(sw => sw.explorationEndActual >= start && sw.explorationEndActual < end)
                            .Select(z => z.uidSmbGtm)
                            .ToArray();

                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                }
            }
        }

        /// <summary>
        /// Зарос данных о производственном циклебурения скважин в СУБД с множестовом ограничений
        /// </summary>
        /// <param name="mode">Режим</param>
        /// <param name="acl">Контроль доступа</param>
        /// <returns>Идентификаторы ScReportingObject</returns>
        private Guid[] GetWsrWellWorkDbidsIfCalendar(TimeAnalyzeMode mode, Acl acl)
        {
            // Starts as an empty array, so the result is never null, even in non-Calendar modes.
            var wwDbid = new Guid[0];

            if (mode != TimeAnalyzeMode.Calendar)
            {
                return wwDbid;
            }

            using (var db = CreateDataContext())
            {
                // All ACL-permitted well work IDs with no date filter; the Calendar queries apply
                // the date range to their own rows.
                wwDbid = db.wsr_well_work.NoLock().FilterByAcl(acl).Select(f => f.dbid).ToArray();
            }

            return wwDbid;
        }

        /// <summary>
        /// Идентификаторы причин потерь времени, относящихся к авариям, включая дочерние
        /// </summary>
        /// <returns>Идентификаторы причин аварий</returns>
        private Guid[] GetRefIncidents()
        {
            Guid[] refIncidents;

            using (var db = CreateDataContext())
            {
                // The anchor is the Аварии reason, and the CTE adds each descendant, so an
                // incident filed under a sub-reason still counts as an incident.
                refIncidents = GetIncidentHierarchyCte(db, f => f.dbid == ref_losttime_reason.Аварии)
                    .Select(f => f.dbid).ToArray();
            }

            return refIncidents;
        }

        /// <summary>
        /// Builds the pivot layout: location and well fields on rows, specifics in their own
        /// folder, the date split into year, quarter and month columns, and the physical and
        /// financial measures only for identities allowed to read them. Each dataField names a
        /// member of DailyCostItemBase.
        /// </summary>
        private static List<PivotField> CreateFinAndPhysPivotFields(IIdentity identity, CrsContext ctx)
        {
            // Four entries share dataField date. One is ungrouped, and the other three group the
            // same value by year, quarter and month on the column area.
            var fields = new List<PivotField>
                {
                    new PivotField { caption = "ДО", dataField = "dzoName", area = Area.row.ToString()},
                    new PivotField { caption = "Тип скважины", dataField = "wellKind", area = Area.row.ToString()},
                    new PivotField
                    {
                        caption = "Месторождение",
                        dataField = "localityName",
                        area = Area.row.ToString()
                    },
                    new PivotField { caption = "Куст", dataField = "clusterName", area = Area.row.ToString()},
                    new PivotField { caption = "Скважина", dataField = "wellName", area = Area.row.ToString()},
                    new PivotField { caption = "Подрядчик по бурению", dataField = "drillingContractor", displayFolder = "Специфика" },
                    new PivotField { caption = "Верхний привод", dataField = "useTopDrive", displayFolder = "Специфика" },
                    new PivotField { caption = "Тех. специфика", dataField = "techSpecific", displayFolder = "Специфика" },
                    new PivotField { caption = "Геол. специфика", dataField = "geoSpecific", displayFolder = "Специфика" },
                    new PivotField { caption = "Дата", dataField = "date", dataType = DataType.date.ToString(), displayFolder = "Дата"},
                    new PivotField { caption = "Год", dataField = "date", dataType = DataType.date.ToString(), area = Area.column.ToString(), groupInterval = GroupInterval.year.ToString(), displayFolder = "Дата" },
                    new PivotField { caption = "Квартал", dataField = "date", dataType = DataType.date.ToString(), area = Area.column.ToString(), groupInterval = GroupInterval.quarter.ToString(), displayFolder = "Дата" },
                    new PivotField { caption = "Месяц", dataField = "date", dataType = DataType.date.ToString(), area = Area.column.ToString(), groupInterval = GroupInterval.month.ToString(), displayFolder = "Дата" }
                };

            // This is the same check FillDailyItemsIfIsPhysicReaderAsync uses, so for a given
            // identity the physical measures are offered when the physical members get filled.
            if (CrsDataHelper.IsPhysicReader(identity))
            {
                fields.AddRange(new[]
                    {
                        new PivotField
                            {
                                // The pattern #0.0# asks for one to two decimals. The three counts
                                // at the end of this block set area to data, while these measures
                                // set no area.
                                caption = "Проходка, м",
                                dataField = "penetration",
                                dataType = DataType.number.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика",
                                format = "#0.0#"
                            },

                        new PivotField
                            {
                                caption = "Т Общее, сут",
                                dataField = "balanceDuration",
                                dataType = DataType.number.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика",
                                format = "#0.0#"
                            },
                        new PivotField
                            {
                                caption = "Т НПВ, сут",
                                dataField = "npvDuration",
                                dataType = DataType.number.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика",
                                format = "#0.0#"
                            },
                         new PivotField
                            {
                                caption = "Т Аварий, сут",
                                dataField = "incidentDuration",
                                dataType = DataType.number.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика",
                                format = "#0.0#"
                            },
                        new PivotField
                            {
                                caption = "Кол-во аварий, шт",
                                dataField = "incidentCount",
                                dataType = DataType.number.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика",
                                format = null
                            },
                        new PivotField
                            {
                                caption = "Зак. бурением, шт",
                                dataField = "drilledCount",
                                dataType = DataType.number.ToString(),
                                area = Area.data.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика"
                            },
                        new PivotField
                            {
                                caption = "Зак. стр-вом, шт",
                                dataField = "buildedCount",
                                dataType = DataType.number.ToString(),
                                area = Area.data.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика"
                            },
                        new PivotField
                            {
                                caption = "Введено, шт",
                                dataField = "enteredCount",
                                dataType = DataType.number.ToString(),
                                area = Area.data.ToString(),
                                summaryType = SummaryType.sum.ToString(),
                                displayFolder = "Физика"
                            }
                    });
            }

            //сводные Факт только для ПФС
            if (CrsDataHelper.IsFinReader(identity))
            {
                // Checked independently of the physical block, so an identity can receive both
                // blocks, either one or neither.
                fields.AddRange(new[]
                        {
                            new PivotField
                                {
                                    caption = "(SAP) Стоимость, руб",
                                    dataField = "sapTotalCost",
                                    dataType = DataType.number.ToString(),
                                    summaryType = SummaryType.sum.ToString(),
                                    displayFolder = "Экономика",
                                    format = "#0.0#"
                                },
                            new PivotField
                                {
                                    caption = "(Ст-Д) Стоимость (факт), руб",
                                    dataField = "dcFactCost",
                                    dataType = DataType.number.ToString(),
                                    summaryType = SummaryType.sum.ToString(),
                                    displayFolder = "Экономика",
                                    format = "#0.0#"
                                },
                            new PivotField
                                {
                                    caption = "(Ст-Д) Стоимость (план), руб",
                                    dataField = "dcPlanCost",
                                    dataType = DataType.number.ToString(),
                                    summaryType = SummaryType.sum.ToString(),
                                    displayFolder = "Экономика",
                                    format = "#0.0#"
                                }
                        });
            }

            return fields;
        }

        /// <summary>
        /// Запрос выборки проходки
        /// </summary>
        /// <param name="db">Контекст</param>
        /// <param name="mode">Режим времени</param>
        /// <param name="start">Начало</param>
        /// <param name="end">Окончание</param>
        /// <param name="drillType">Тип бурения</param>
        /// <param name="wwDbid">Активность</param>
        /// <param name="crsSmbWells">Скважины</param>
        /// <returns>Выборка проходки</returns>
        internal static IQueryable<PenetrationDataItem> GetPenetrationQuery(CrsContext db, TimeAnalyzeMode mode,
            DateTime start, DateTime end, Guid drillType, Guid[] wwDbid, Guid[] crsSmbWells)
        {
            // Wellbores liquidated for geological or technological reasons are excluded in every
            // mode; GetOpsQuery applies the same list for Drilled and Builded.
            var liqReason = new[] { REF_liquidation_reason.ПО_ГЕОЛОГИЧЕСКИМ_ПРИЧИНАМ, REF_liquidation_reason.ПО_ТЕХНОЛОГИЧЕСКИМ_ПРИЧИНАМ };

            switch (mode)
            {
                // Calendar: each drilling work row is dated by its activity's start. A row is kept
                // when that start lies in [start, end) and its well phase is among wwDbid; the
                // date test runs on the projected Date.
                case TimeAnalyzeMode.Calendar:
                    return db.wsr_drill_base_work.NoLock()
                        .Where(f => f.drill_activity.drill_stage_fact.drill_stage.stage.complex.well_phase.uidType ==
                            drillType)
                        .Where(f => !liqReason.Contains(f.wellbore.uidLiquidationReason.Value))
                        .Where(f => f.penetration != null)
                        .Where(f => wwDbid.Contains(f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                        .Select(f => new PenetrationDataItem
                        {
                            GtmId = f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                            Penetration = f.penetration.Value,
                            Date = f.drill_activity.activity.timeBegin,
                        })
                        .Where(f => f.Date >= start && f.Date < end);

                // Drilled: there is no date filter here, because the range was applied when
                // crsSmbWells was built. Every penetration row of a listed well takes that well's
                // drillEndActual, so the well's whole penetration lands in the month drilling
                // finished.
                case TimeAnalyzeMode.Drilled:
                    return from bw in GetOpsQuery(db, drillType, liqReason)
                               .InnerJoin(f => crsSmbWells.Contains(f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                           from dbCrsSmbWell in db.CRS_smb_well
                           where dbCrsSmbWell.uidSmbGtm == bw.drill_activity.drill_stage_fact.drill_stage.stage
                                     .complex.uidWellPhase
                           select new PenetrationDataItem
                           {
                               GtmId = bw.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                               Penetration = bw.penetration.Value,
                               Date = dbCrsSmbWell.drillEndActual
                           };

                // Builded follows the Drilled branch, but dates each row by the well's
                // explorationEndActual.
                case TimeAnalyzeMode.Builded:
                    return from bw in GetOpsQuery(db, drillType, liqReason)
                               .InnerJoin(f => crsSmbWells.Contains(f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                           from sw in db.CRS_smb_well
                           where sw.uidSmbGtm == bw.drill_activity.drill_stage_fact.drill_stage.stage.complex
                                     .uidWellPhase
                           select new PenetrationDataItem
                           {
                               GtmId = bw.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                               Penetration = bw.penetration.Value,
                               Date = sw.explorationEndActual
                           };

                default:
                    throw new NotSupportedException(mode.ToString());
            }
        }

        /// <summary>
        /// Base penetration rows for the Drilled and Builded branches: the requested drill type,
        /// not liquidated for the listed reasons, and penetration present. The Calendar branch
        /// repeats these three filters inline.
        /// </summary>
        private static IQueryable<wsr_drill_base_work> GetOpsQuery(CrsContext db, Guid drillType, Guid[] liqReason)
        {
            return db.wsr_drill_base_work.NoLock()
                .Where(f => f.drill_activity.drill_stage_fact.drill_stage.stage.complex.well_phase.uidType == drillType)
                .Where(f => !liqReason.Contains(f.wellbore.uidLiquidationReason.Value))
                .Where(f => f.penetration != null);
        }

        /// <summary>
        /// Запрос выборки баланса времени
        /// </summary>
        /// <param name="db">Контекст</param>
        /// <param name="mode">Режим времени</param>
        /// <param name="start">Начало</param>
        /// <param name="end">Окончание</param>
        /// <param name="drillType">Тип бурения</param>
        /// <param name="refIncidents">Аварии</param>
        /// <param name="wwDbid">Активность</param>
        /// <param name="crsSmbWells">Скважины</param>
        /// <returns>Выборка баланса времени</returns>
        internal static IQueryable<BalanceDataItem> GetDurationQuery(CrsContext db, TimeAnalyzeMode mode, DateTime start,
            DateTime end, Guid drillType, Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells)
        {
            // Every mode starts from time balance rows of the requested drill type.
            var timeBalanceRaw = db.wsr_drill_time_balance.NoLock()
                .Where(f => f.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.well_phase.uidType == drillType);

            switch (mode)
            {
                // Calendar: NpvDuration copies the whole duration when the work row has any
                // incident, and IncidentDuration does so only when that incident's reason is in
                // refIncidents. For example, a row of 5400 with an incident of another reason
                // gives Duration 5400, NpvDuration 5400 and IncidentDuration 0.
                case TimeAnalyzeMode.Calendar:
                    return timeBalanceRaw
                        .Where(f => wwDbid.Contains(f.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                        .Where(f => f.drill_base_work.drill_activity.activity.timeBegin >= start && f.drill_base_work.drill_activity.activity.timeBegin < end)
                        .Select(f => new BalanceDataItem
                        {
                            GtmId = f.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                            Duration = (int)f.duration,
                            Date = f.drill_base_work.drill_activity.activity.timeBegin,
                            NpvDuration = f.drill_base_work.uidIncident != null ? (int)f.duration : 0,
                            IncidentDuration = refIncidents.Contains(f.drill_base_work.losttime_incident.uidReason) ? (int)f.duration : 0
                        });

                // Each duration is cast to int. The Date comes from a correlated subquery that
                // takes the first matching well's end date, and it is null when no well row
                // matches.
                case TimeAnalyzeMode.Drilled:
                    // The Drilled and Builded branches select only wells from crsSmbWells. Rows
                    // are dated by the well's actual drilling (exploration) end, as in the penetration query.
                    return timeBalanceRaw
                        .InnerJoin(crs => crsSmbWells.Contains(crs.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                        .Select(b => new BalanceDataItem
                            {
                                GtmId = b.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                                Duration = (int)b.duration,
                                Date = db.CRS_smb_well.Where(w => w.uidSmbGtm == b.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase).Select(w => w.drillEndActual).FirstOrDefault(),
                                NpvDuration = b.drill_base_work.uidIncident != null ? (int)b.duration : 0,
                                IncidentDuration = refIncidents.Contains(b.drill_base_work.losttime_incident.uidReason) ? (int)b.duration : 0
                            });

                // Same shape as the Drilled branch, with the date taken from explorationEndActual.
                case TimeAnalyzeMode.Builded:
                    return timeBalanceRaw
                        .InnerJoin(crs => crsSmbWells.Contains(crs.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
                        .Select(b => new BalanceDataItem
                            {
                                GtmId = b.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                                Duration = (int)b.duration,
                                Date = db.CRS_smb_well.Where(w => w.uidSmbGtm == b.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase).Select(w => w.explorationEndActual).FirstOrDefault(),
                                NpvDuration = b.drill_base_work.uidIncident != null ? (int)b.duration : 0,
                                IncidentDuration = refIncidents.Contains(b.drill_base_work.losttime_incident.uidReason) ? (int)b.duration : 0
                            });

                default:
                    throw new NotSupportedException(mode.ToString());
            }
        }

        /// <summary>
        /// Получение выборки аварий
        /// </summary>
        /// <param name="db">Контекст соединения с БД</param>
        /// <param name="mode">Режим времени</param>
        /// <param name="start">Начало</param>
        /// <param name="end">Конец</param>
        /// <param name="drillType">Тип бурения</param>
        /// <param name="refIncidents">Аварии</param>
        /// <param name="wwDbid">Активность</param>
        /// <param name="crsSmbWells">Скважины</param>
        /// <returns>Выборка аварий</returns>
        internal static IQueryable<IncidentDataItem> GetIncidentQuery(CrsContext db, TimeAnalyzeMode mode, DateTime start,
            DateTime end, Guid drillType, Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells)
        {
            {
                // Keeps only work rows whose incident reason is in refIncidents, then collapses
                // them to one row per well phase and incident, dated by the earliest activity
                // start. For example, an incident recorded on three activities yields one row at
                // the first activity's start, so it is counted once.
                var incidentsQ = db.wsr_drill_base_work.NoLock()
                    .Where(f => f.drill_activity.drill_stage_fact.drill_stage.stage.complex.well_phase.uidType == drillType)
                    .Where(f => refIncidents.Contains(f.losttime_incident.uidReason))
                    .Select(f =>
                        new
                        {
                            f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
                            f.uidIncident,
                            f.drill_activity.activity.timeBegin
                        })
                    .GroupBy
                    (f => new { f.uidWellPhase, f.uidIncident }, f => f,
                        (key, f) => new { WellPhaseGtm = key.uidWellPhase, key.uidIncident, TimeIncident = f.Min(g => g.timeBegin) });

                switch (mode)
                {
                    // Calendar filters on the incident's first date, so an incident that began
                    // before start is excluded even if later rows fall inside the range.
                    case TimeAnalyzeMode.Calendar:
                        return incidentsQ
                            .Where(f => wwDbid.Contains(f.WellPhaseGtm))
                            .Where(f => f.TimeIncident >= start && f.TimeIncident < end)
                            .Select(f => new IncidentDataItem
                            {
                                GtmId = f.WellPhaseGtm,
                                Date = f.TimeIncident
                            });

                    // Drilled and Builded keep the incidents of listed wells whatever their own
                    // dates and date them by the well's end. A phase with no matching CRS_smb_well
                    // row gets a null Date.
                    case TimeAnalyzeMode.Drilled:
                        return incidentsQ
                            .InnerJoin(f => crsSmbWells.Contains(f.WellPhaseGtm))
                            .Select(f => new IncidentDataItem
                            {
                                GtmId = f.WellPhaseGtm,
                                Date = db.CRS_smb_well.Where(w => w.uidSmbGtm == f.WellPhaseGtm).Select(w => w.drillEndActual).FirstOrDefault()
                            });

                    case TimeAnalyzeMode.Builded:
                        return incidentsQ
                            .InnerJoin(f => crsSmbWells.Contains(f.WellPhaseGtm))
                            .Select(f => new IncidentDataItem
                            {
                                GtmId = f.WellPhaseGtm,
                                Date = db.CRS_smb_well.Where(w => w.uidSmbGtm == f.WellPhaseGtm).Select(w => w.explorationEndActual).FirstOrDefault()
                            });

                    default:
                        throw new NotSupportedException(mode.ToString());
                }
            }
        }

        /// <summary>
        /// Запрос каскадом на сущность и иерархию WSR Reason
        /// </summary>
        /// <param name="ctx">Контекст генерации запроса</param>
        /// <param name="firstLevelFilter">Фильтр для сущности родителя каскада</param>
        /// <returns>WSR Reason с иерархией</returns>
        internal static IQueryable<HierarchyCte> GetIncidentHierarchyCte(CrsContext ctx,
            Expression<Func<REF_losttime_reason, bool>> firstLevelFilter = null)
        {
            // A null filter makes every reason a root. The CTE then lists each reason once at
            // level 1 and again beneath each of its ancestors.
            var firstLevelQuery = firstLevelFilter == null
                ? ctx.REF_losttime_reason.NoLock()
                : ctx.REF_losttime_reason.NoLock().Where(firstLevelFilter);

            // Anchor rows get HierarchyLevel 1. The recursive part joins reasons whose parentDBID
            // equals a dbid already in the CTE and adds one level, giving root 1, child 2 and
            // grandchild 3. Recursion stops when a level finds no children.
            return ctx.GetCte<HierarchyCte>
            (
                f => firstLevelQuery.Select(e => new HierarchyCte
                {
                    dbid = e.dbid,
                    HierarchyLevel = 1
                })

                    .AsQueryable().Concat(
                    ctx.REF_losttime_reason.NoLock()
                        .InnerJoin(f,
                            (e, parent) => e.parentDBID == parent.dbid,
                            (e, parent) => new { Entity = e, parent })
                        .Select(e => new HierarchyCte
                        {
                            dbid = e.Entity.dbid,
                            HierarchyLevel = e.parent.HierarchyLevel + 1
                        }))

            );
        }

        /// <summary>
        /// Common row shape keyed by GTM. Date is nullable because the Drilled and Builded
        /// subqueries can return no well end date.
        /// </summary>
        internal class PivotDataItem
        {
            public Guid GtmId;
            public DateTime? Date;
        }

        /// <summary>
        /// Has the same members as PivotDataItem but does not derive from it; each row stands for
        /// one incident of one well phase.
        /// </summary>
        internal class IncidentDataItem
        {
            public Guid GtmId;
            public DateTime? Date;
        }

        private class TransactionDataItem : PivotDataItem
        {
            public decimal Amount;
            public string Contractor;
            public string Category;
            public string SubCategory;
        }

        internal class PenetrationDataItem : PivotDataItem
        {
            public float Penetration;
        }

        /// <summary>
        /// Integers in the unit of the time balance duration, which the query casts to int.
        /// NpvDuration and IncidentDuration are each either 0 or equal to Duration.
        /// </summary>
        internal class BalanceDataItem : PivotDataItem
        {
            public int Duration;
            public int NpvDuration;
            public int IncidentDuration;
        }

        private class DailyCostDataItem : PivotDataItem
        {
            public decimal PlanCost;
            public decimal FactCost;
        }

        /// <summary>
        /// Selects how rows are dated and filtered: Calendar by activity start within the range,
        /// Drilled by the well's actual drilling end, Builded by its actual exploration end.
        /// </summary>
        internal enum TimeAnalyzeMode
        {
            Calendar,
            Drilled,
            Builded
        }

        /// <summary>
        /// Member names reach PivotField through ToString, so renaming a member changes the stored
        /// string; the same holds for DataType, SummaryType and GroupInterval.
        /// </summary>
        private enum Area
        {
            row,
            column,
            data
        }

        /// <summary>
        /// Key of dailyItems. It relies on default struct equality over both fields, and
        /// FillDailyItemsIfIsPhysicReaderAsync sets Date to the first of a month, so days within a
        /// month never split a key.
        /// </summary>
        private struct ItemKey
        {
            public Guid GtmId;
            public DateTime Date;
        }

        private enum DataType
        {
            number,
            date
        }

        private enum SummaryType
        {
            sum
        }

        private enum GroupInterval
        {
            year,
            quarter,
            month,
            day
        }

        /// <summary>
        /// One pivot field definition, with every value held as a string. Members left unset stay
        /// null, as with format on the incident count.
        /// </summary>
        private class PivotField
        {
            public string area;
            public string caption;
            public string dataField;
            public string dataType;
            public string format;
            public string groupInterval;
            public string summaryType;

            public string displayFolder;
            public string groupName;

            public int? groupIndex;
        }

        /// <summary>
        /// One pivot row for a GTM and a month; the dataField strings in
        /// CreateFinAndPhysPivotFields name its members. FillDailyItemsIfIsPhysicReaderAsync writes
        /// the physical members, either on a new instance or on one already in the dictionary.
        /// </summary>
        private sealed class DailyCostItemBase
        {
            /// <summary>
            /// Internal, unlike the row members, and no pivot field names it.
            /// </summary>
            internal Guid gtmId;

            public string wellName { get; set; }
            public string clusterName { get; set; }
            public string localityName { get; set; }

            public string dzoName { get; set; }

            public string wellKind { get; set; }

            public DateTime? date { get; set; }

            public float penetration { get; set; }
            public double balanceDuration { get; set; }
            public double npvDuration { get; set; }
            public double incidentDuration { get; set; }
            public long incidentCount { get; set; }

            /// <summary>
            /// These three are fields, not properties. FillDailyItemsIfIsPhysicReaderAsync leaves
            /// them at whatever values they already hold.
            /// </summary>
            public int drilledCount;
            public int buildedCount;
            public int enteredCount;

            public decimal sapTotalCost { get; set; }
            public decimal? dcPlanCost { get; set; }
            public decimal? dcFactCost { get; set; }


            /// <summary>
            /// Readonly fixes only the reference; entries can still be added and removed.
            /// </summary>
            public readonly IDictionary<string, object> DynamicData = new Dictionary<string, object>();

            public string techSpecific { get; internal set; }
            public string geoSpecific { get; internal set; }
            public string drillingContractor { get; set; }
            public string useTopDrive { get; set; }
        }

        /// <summary>
        /// Row shape of the reason hierarchy CTE: the reason's dbid and its depth below the anchor,
        /// starting at 1.
        /// </summary>
        internal class HierarchyCte
        {
            public Guid dbid;
            public int HierarchyLevel;
        }

        private class FinStructureCte : HierarchyCte
        {
            public string serviceName;
            public Guid? uidContractor;
            public Guid? uidAgreementItem;
            public decimal? price;
            public int ItemKind;
            public int num;
            public string name;
        }
    }
}
