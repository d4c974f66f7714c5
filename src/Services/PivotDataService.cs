/*
 * Exposes callable domain-service operations over the wellsite, udp and settings databases, plus
 * builders that turn flat table data into workbook bytes. Work-order upload runs in two steps:
 * BeginInsertNarZakaz checks the file and passes InsertNarZakaz and its arguments to Begin_, and
 * TryCompleteInsertNarZakaz later passes the returned string handle to Complete_. Most data
 * methods open their own context per call and dispose it before returning. Several write events
 * through CrsDataHelper and flush them. The export methods read ExportDataTable.Data as one flat
 * row-major array, cut into rows of ColumnNames.Length values, and type each cell by its column's
 * TypeCode or by parsing the text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.Text;
using System.Threading;
using System.Web;
using Crs.Db;
using Crs.Db.Api;
using Crs.Db.Integration.Smb;
using LinqToDB;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using OfficeOpenXml;
using DalroLix.Web.Model;
using WSReport.Web.Controllers;
using WSReport.Web.Model;
using crs.Helpers;
using NLog;
using Convert = BLToolkit.Common.Convert;

namespace WSReport.Web.Services
{
    [EnableClientAccess(RequiresSecureEndpoint = false)]
    public partial class PivotDataService : Draledex.ServiceModel.DomainServices.Server.BaseDomainService
    {
#pragma warning disable 169
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
#pragma warning restore 169

        /// <summary>
        /// Reads the whole table of T into an array. ToArray must run inside the using block: a
        /// deferred query enumerated after the context is disposed would have no connection left to
        /// run on.
        /// </summary>
        private static T[] GetT<T>()
            where T : class
        {
            using (var db = CrsDataHelper.CreateWellsiteContext())
                return db.GetTable<T>().ToArray();
        }

        /// <summary>
        /// Opens a fresh context and delegates to the three-argument overload with the calling
        /// user's identity, so the result is shaped by who asks.
        /// </summary>
        [Invoke]
        public NarZakaz GetNarZakaz(Guid uidWell)
        {
            using (var db = CrsDataHelper.CreateWellsiteContext())
                return GetNarZakaz(db, ServiceContext.User.Identity, uidWell);
        }

        /// <summary>
        /// Picks a per-stage cost from the well by testing complexName against wildcard patterns in
        /// a fixed order; the first match wins and anything unmatched falls back to SheetTotalCost.
        /// For example, a name containing "бурен" matches "*буре*" and returns SheetDrillingCost
        /// before the later patterns are tried.
        /// </summary>
        private static double? GetSheetStageCost(string complexName, NarZakazWell w)
        {
            if (CrsHelper.CrsVbLike(complexName, "*буре*"))
                return w.SheetDrillingCost;
            if (CrsHelper.CrsVbLike(complexName, "*ВМР*"))
                return w.SheetVmrCost;
            if (CrsHelper.CrsVbLike(complexName, "*Освое*"))
                return w.SheetExplorationCost;
            if (CrsHelper.CrsVbLike(complexName, "*обору*"))
                return w.SheetExplorationCost;
            return w.SheetTotalCost;
        }

        /// <summary>
        /// Body of the background insert scheduled by BeginInsertNarZakaz. It resolves the caller,
        /// finds the well's cluster and company, binds the document to the cluster, then reads the
        /// result back. The log builder collects the identity and any exception text, and the
        /// finally block writes it whether the insert succeeds or fails.
        /// </summary>
        private NarZakaz InsertNarZakaz(Guid uidWell, NarZakaz docInfo, string identityName)
        {
            // Resolved through the fallback chain in GetIdentity, because the service context may
            // not be usable from the thread this runs on.
            var identity = GetIdentity(identityName);

            StringBuilder log = new StringBuilder();
            log.AppendLine(identity.Name);

            try
            {
                using (var taskDb = CrsDataHelper.CreateWellsiteContext())
                {
                    // Distinct collapses many work rows in the same cluster to one value: three
                    // rows all in cluster A give just A. Single then throws if the well has no
                    // work row with a cluster, or if its rows span two or more clusters.
                    var clusterId = taskDb.GetTable<wsr_well_work>()
                        .Where(f => f.uidWell == uidWell && f.well.uidCluster != null).Select(f => f.well.uidCluster)
                        .Distinct().Single();
                    var smbDzoId = taskDb.GetTable<CRS_smb_well>().Where(f => f.uidSmbWell == uidWell).Select(f => f.uidSmbCompany).FirstOrDefault();
                    // An empty company id is treated as a missing well, so nothing is bound.
                    if (smbDzoId == Guid.Empty)
                        throw new ArgumentOutOfRangeException("uidWell", "Не найдена скважина");
                    // The last argument is true only when the well's company equals one fixed
                    // constant on company; the document name and bytes are passed through
                    // unchanged.
                    NzHelper.AddOrBindNarZakaz(taskDb, identity, clusterId, docInfo.Name, docInfo.Bytes, smbDzoId == company.PeldaniaОренбург);

                    // Reads back through the same context so the returned document reflects the
                    // binding just made.
                    return GetNarZakaz(taskDb, identity, uidWell);
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes into the same log entry as the
                // identity, and the bare throw keeps the original stack for the caller.
                log.AppendLine(ex.ToString());
                throw;
            }
            finally
            {
                // Logging failures are caught here because an exception thrown from a finally
                // block would replace the insert's own exception or discard its return value.
                try
                {
                    CrsHelper.WriteEntry(Log, log.ToString());
                    CrsHelper.FlushLog();

                    // The event is recorded after every attempt, successful or not, under the
                    // resolved identity.
                    CrsDataHelper.LogEvent(identity, BaseApiController.CeresModuleId, BaseApiController.CeresModuleName,
                        "Загрузка наряд-заказа.");
                    CrsDataHelper.FlushDbLog();
                }
                catch (Exception logError)
                {
                    CrsHelper.WriteException(Log, logError);
                    CrsHelper.FlushLog();
                }
            }
        }

        /// <summary>
        /// Resolves the acting identity in three steps. If ServiceContext.User is null, a
        /// GenericIdentity is built from the supplied name. If reading ServiceContext throws, the
        /// current HTTP request's user is used. If that also throws, for instance because
        /// HttpContext.Current is null off a request thread, the supplied name is used again.
        /// </summary>
        private IIdentity GetIdentity(string identityName)
        {
            try
            {
                return ServiceContext.User == null ? new GenericIdentity(identityName) : ServiceContext.User.Identity;
            }
            catch (Exception)
            {
                try
                {
                    return HttpContext.Current.User.Identity;
                }
                catch (Exception)
                {
                    return new GenericIdentity(identityName);
                }
            }
        }

        [Invoke]
        public string BeginInsertNarZakaz(Guid uidWell, NarZakaz docInfo, string identityName)
        {
            // Checked here rather than in InsertNarZakaz so a missing file fails the caller at
            // once, before any background work is scheduled.
            if (docInfo.Bytes == null)
                throw new ArgumentNullException("docInfo", "Не прикреплен файл Наряд-Заказа");

            // The method group is wrapped in a typed delegate for Begin_; the object array must
            // list the values in the delegate's parameter order: Guid, NarZakaz, string.
            Func<Guid, NarZakaz, string, NarZakaz> insert = InsertNarZakaz;
            return Begin_<NarZakaz>(insert, new object[] { uidWell, docInfo, identityName });
        }

        /// <summary>
        /// Takes the string handle returned by BeginInsertNarZakaz and passes it to Complete_ with
        /// true, returning whatever NarZakaz that yields.
        /// </summary>
        [Invoke]
        public NarZakaz TryCompleteInsertNarZakaz(string hTask)
        {
            return Complete_<NarZakaz>(hTask, true);
        }

        /// <summary>
        /// The delete and the event log share one transaction that is committed only at the end, so
        /// an exception in either step leaves the transaction uncommitted.
        /// </summary>
        [Invoke]
        public void DelNarZakaz(Guid uidWell, string identityName)
        {
            using (var db = CrsDataHelper.CreateWellsiteContext())
            {
                db.BeginTransaction();

                DelNarZakaz(db, uidWell);

                CrsDataHelper.LogEvent(GetIdentity(identityName), BaseApiController.CeresModuleId, BaseApiController.CeresModuleName, "Удаление наряд-заказа");
                CrsDataHelper.FlushDbLog();

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Removes every work order bound to the well's cluster, then clears the work-order link on
        /// this well's CRS_smb_well rows. The cluster comes from REF_well, not from work rows as in
        /// InsertNarZakaz.
        /// </summary>
        private static void DelNarZakaz(CrsContext ctx, Guid uidWell)
        {
            Guid clusterId = ctx.REF_well.Where(f => f.dbid == uidWell)
                .Where(f => f.uidCluster != null).Select(f => f.uidCluster).FirstOrDefault();

            // No REF_well row with a cluster gives Guid.Empty, and the method returns before
            // touching anything, including the CRS_smb_well link.
            if (clusterId == Guid.Empty)
                return;
            // Collects all work-order ids attached to the cluster; an empty array is passed on
            // unchanged.
            Guid[] nzIds = ctx.GetTable<TblNarZakaz2Object>().Where(f => clusterId == f.uidObject).Select(f => f.uidNarZakaz).ToArray();

            NzHelper.RemoveNarZakazFromObject(ctx, clusterId, nzIds);


            // The cast to Guid? lets the Set call write SQL NULL into the column; it runs as a
            // single UPDATE without loading rows.
            ctx.GetTable<CRS_smb_well>().Where(f => f.uidSmbWell == uidWell).Set(f => f.uidNarZakazWell, (Guid?)null).Update();
        }

        /// <summary>
        /// Points the chosen CRS_smb_well rows at one work-order well in a single UPDATE. Only rows
        /// visible through GetTableSmbWell for the current user can match, so ids outside that set
        /// are skipped silently, and an empty array updates nothing.
        /// </summary>
        [Invoke]
        public void BindNzWell2SmbWell(Guid uidNzWell, Guid[] uidSmbWells)
        {
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
                ctx.GetTableSmbWell(ServiceContext.User.Identity, null)
                    .Where(f => uidSmbWells.Contains(f.uidSmbWell))
                    .Update(f => new CRS_smb_well() { uidNarZakazWell = uidNzWell });
        }

        /// <summary>
        /// Lists OIS wells with a display name built from three parts; for example, locality A,
        /// cluster 12 and well 345 give "м. A, к. 12, скв. 345". Any exception is logged and an
        /// empty array is returned, so callers see a failure and an empty table the same way.
        /// </summary>
        [Invoke]
        public ExternalWellInfo[] GetOisWells()
        {
            try
            {
                using (var ctx = CreateDataContext())
                    return ctx.CRS_ois_well.Select(w => new ExternalWellInfo
                    {
                        Id = w.wellId,
                        Name = "м. " + w.localityName + ", к. " + w.clusterName + ", скв. " + w.wellName
                    }).ToArray();
            }
            catch (Exception ex)
            {
                CrsHelper.WriteException(Log, ex);

                return new ExternalWellInfo[0];
            }
        }

        [Invoke]
        public ExternalWellInfo[] GetSapWells()
        {
            // The identity is read once and passed to GetTableSapSpp, which limits the rows to
            // what this user may see.
            var identity = ServiceContext.User.Identity;
            using (var ctx = CreateDataContext())
            {
                // Rows with a null SppName are dropped in the query itself, before they are
                // materialised.
                ExternalWellInfo[] sppList = ctx.GetTableSapSpp(identity).Where(f => f.SppName != null).Select(f => new ExternalWellInfo()
                {
                    Id = f.uidSpp,
                    Name = f.SppName,
                    DzoCode = f.DzoCode
                }).ToArray();

                // The company lookup runs in memory after ToArray because it is an ordinary method
                // that the query provider would not translate; each item's DzoCode is mapped on
                // its own.
                foreach (var sapSpp in sppList)
                    sapSpp.SmbDzoId = CrsIntegrationHelper.TryGetSmbCompanyFromSapBe(sapSpp.DzoCode);

                return sppList;
            }
        }

        /// <summary>
        /// Fills one status item per integration channel, each looked up independently in the same
        /// udp context. Lotus is matched against a different module id from the other four. Any
        /// channel with no matching log row is left null.
        /// </summary>
        [Invoke]
        public IntegrationStat GetIntegrationStat()
        {
            using (var udpctx = CrsDataHelper.CreateUdpsysContext())
            {
                var stat = new IntegrationStat();

                stat.Smb = GetIntegrationStat(udpctx, "[Интеграция]%СМБ%", CeresModule.SvcId);
                stat.Lotus = GetIntegrationStat(udpctx, "[Интеграция]%Lotus%", CeresModule.AgreementServiceAppId);
                stat.Nsi = GetIntegrationStat(udpctx, "[Интеграция]%НСИ%", CeresModule.SvcId);
                stat.Ois = GetIntegrationStat(udpctx, "[Интеграция]%OIS%", CeresModule.SvcId);
                stat.Sap = GetIntegrationStat(udpctx, "[Интеграция] с SAP%", CeresModule.SvcId);

                return stat;
            }
        }

        /// <summary>
        /// Joins modules to their log rows, keeps rows from the given modules whose text matches
        /// the SQL LIKE pattern, and returns the newest as a status item. If nothing matches, the
        /// result is null. IsError is computed in SQL from the length of errText.
        /// </summary>
        private static IntegrationStatItem GetIntegrationStat(UdpContext ctx, string likePattern, params Guid[] moduleIds)
        {
            return (from m in ctx.udp_Modules
                    join l in ctx.udp_Log on m.id equals l.idModule
                    where moduleIds.Contains(m.idf) && Sql.Like(l.msgText, likePattern)
                    orderby l.timeEvent descending
                    select new IntegrationStatItem()
                    {
                        Message = l.msgText,
                        Date = l.timeEvent,
                        IsError = Sql.Length(l.errText) > 0
                    }
                ).FirstOrDefault();
        }

        [Invoke]
        public void SwitchOnIntegation(string key)
        {
            // The request is logged and flushed before the settings write, so it is recorded even
            // if the upsert below fails.
            var u = ServiceContext.User.Identity;
            CrsDataHelper.LogEvent(u, CeresModule.WebId, CeresModule.WebName,
                $"Пользователь [{u.Name}] запросил обновление данных {key}");
            CrsDataHelper.FlushDbLog();
            // Upserts one APP_settings row for the service app, with a null userName and the given
            // key, setting its contents to "1". The third lambda gives the fields used to find the
            // row. Both the insert and the update assign a new dbid.
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                var val = "1";
                ctx.APP_settings.InsertOrUpdate(
                    () => new APP_settings { uidApp = CeresModule.SvcId, key = key, contents = val, dbid = Guid.NewGuid() },
                    f => new APP_settings() { uidApp = CeresModule.SvcId, key = key, contents = val, dbid = Guid.NewGuid() },
                    () => new APP_settings { uidApp = CeresModule.SvcId, userName = null, key = key });
            }
        }

        /// <summary>
        /// Re-points existing vendor records at the company chosen by the client. Only vendors
        /// already present whose company differs are updated, and codes unknown to the table are
        /// ignored. For example, vendor V1 stored with company X and sent with Y is updated and
        /// logged; sent with X it is skipped; sent with null its company is cleared without a log
        /// line.
        /// </summary>
        [Invoke]
        public void UpdateSmb2SapContractor(SapVendor[] sapVendors)
        {
            try
            {
                using (var ctx = CrsDataHelper.CreateWellsiteContext())
                {
                    StringBuilder logBuilder = new StringBuilder();

                    // Both lookups are loaded in full before the transaction starts; ToDictionary
                    // throws if two rows share a code or a dbid.
                    var sapContractors = ctx.GetTable<CRS_SapVendor>().ToDictionary(f => f.code);
                    var smbContractors = ctx.GetTable<REF_company>().ToDictionary(f => f.dbid);

                    ctx.BeginTransaction();

                    foreach (SapVendor sv in sapVendors)
                    {
                        CRS_SapVendor ownSapContractor = sapContractors.CrsGetValueOrDefault(sv.Code);
                        if (ownSapContractor != null && ownSapContractor.uidSmbCompany != sv.UidSmbCompany)
                        {
                            ctx.GetTable<CRS_SapVendor>().Where(f => f.code == sv.Code).Set(f => f.uidSmbCompany,
                                sv.UidSmbCompany).Update();

                            // A log line is written only when the new company is non-null and
                            // exists in REF_company. AppendFormat adds no newline, so several
                            // matches are joined into one event text.
                            if (sv.UidSmbCompany != null)
                            {
                                REF_company smbOwnCompany = smbContractors.CrsGetValueOrDefault(sv.UidSmbCompany.Value);

                                if (smbOwnCompany != null)
                                {
                                    logBuilder.AppendFormat(
                                        "Произведено сопоставление подрядчика САП ({0}) и СМБ ({1})",
                                        ownSapContractor.VendorName,
                                        smbOwnCompany.name);
                                }
                            }
                        }
                    }

                    // The event is logged only after the commit, and only if at least one vendor
                    // produced a message.
                    ctx.CommitTransaction();

                    if (logBuilder.Length > 0)
                    {
                        CrsDataHelper.LogEvent(ServiceContext.User.Identity, CeresModule.WebId, CeresModule.WebName,
                            logBuilder.ToString());
                        CrsDataHelper.FlushDbLog();
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged here and rethrown, so the client still receives it.
                CrsHelper.WriteException(Log, exception);
                throw;
            }
        }

        /// <summary>
        /// Opens a context and returns the helper's classification view for the current user.
        /// </summary>
        [Invoke]
        public SapCalculationSetInfo GetSapCalculationSetInfo()
        {
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                return CrsIntegrationHelper.GetSapCalculationSetInfo(ctx, ServiceContext.User.Identity);
            }
        }

        /// <summary>
        /// Saves the cost classification in one transaction. It deletes the sets and items the
        /// client removed, inserts new non-default sets, and updates or inserts each item. It then
        /// touches one set's edit time, commits, and queues a cost-category refresh in the
        /// background.
        /// </summary>
        [Invoke]
        public void UpdateSapCalculationSetInfo(SapCalculationSetInfo setInfo)
        {
            // The caller's own identity overwrites any IdentityName sent by the client, so the
            // creator and editor fields always name the real user.
            setInfo.IdentityName = ServiceContext.User.Identity.Name;
            try
            {
                using (var ctx = CrsDataHelper.CreateWellsiteContext())
                {
                    CrsDataHelper.LogEvent(new GenericIdentity(setInfo.IdentityName), BaseApiController.CeresModuleId, BaseApiController.CeresModuleName,
                        "Сохранение классификации затрат.");
                    CrsDataHelper.FlushDbLog();
                    // Worked values: the default -1 gives Math.Max(-1, 30) = 30, then 30 * 1000 =
                    // 30000; an existing timeout of 60 gives 60000.
                    ctx.CommandTimeout = Math.Max(ctx.CommandTimeout, 30) * 1000; //HACK (linq2db: -1 = таймаут по умолчанию, 30 с) для крутой обработки5+ минут

                    ctx.BeginTransaction();

                    //Удаление установок и ее деталей
                    ctx.GetTable<TblSapCalculationSetItems>().Delete(
                        f => setInfo.DeletedSetsItems.Contains(f.dbid));
                    // Items listed for deletion are removed before the sets listed for deletion,
                    // with both deletes inside the same transaction.
                    ctx.GetTable<TblSapCalculationSet>().Delete(
                        f => setInfo.DeletedSets.Contains(f.dbid));

                    //Удаление и сохранение установок по умолчанию
                    var existingSetInfo = Guid.Empty;

                    // Expand walks the DefaultSets tree through each node's Sets, treating a null
                    // Sets as having no children, and collects every default set id so those sets
                    // are never inserted from client data.
                    var defSets = TblSapCalculationSet.DefaultSets.Expand(
                        f => f.Sets ?? Enumerable.Empty<TblSapCalculationSet>()).Select(f => f.dbid).ToArray();

                    // Existing sets are loaded once as (uidParent, name) pairs. Sets inserted by
                    // the loop below are not added to this array.
                    var exstSets =
                        ctx.GetTable<TblSapCalculationSet>()
                            .Select(f => new { f.uidParent, f.name }).ToArray();


                    //Из всех установок по умолчанию , сохраненных клиентом, отбираем ТОЛЬКО те, что нужно создать.
                    //Исключаются установки по умолчанию (обн), и те, которые уже существуют                    
                    foreach (var set in setInfo.Sets)
                    {
                        // Root categories, matched by their Item1 id, and default sets are
                        // skipped.
                        if(
                            TblSapCalculationSet.RootCategories.Any(css => css.Item1 == set.dbid) ||
                            defSets.Contains(set.dbid)
                        )
                            continue;

                        // Anonymous types compare by value, so Contains matches on the parent and
                        // name together regardless of dbid: a client set with a new id but the
                        // same parent and name as a stored one is skipped.
                        var refRow = new { set.uidParent, set.name };
                        if (exstSets.Contains(refRow))
                            continue;

                            // New sets get both creator and editor set to the caller; if the
                            // insert path finds a matching row, only the editor, edit time, parent
                            // and name change.
                            ctx.GetTable<TblSapCalculationSet>().InsertOrUpdate(
                                () => new TblSapCalculationSet
                                {
                                    dbid = set.dbid,
                                    creatorName = setInfo.IdentityName,
                                    editorName = setInfo.IdentityName,
                                    timeCreation = DateTime.Now,
                                    timeEditing = DateTime.Now,
                                    uidParent = set.uidParent,
                                    name = set.name,
                                },
                                f => new TblSapCalculationSet()
                                {
                                    editorName = setInfo.IdentityName,
                                    timeEditing = DateTime.Now,
                                    uidParent = set.uidParent,
                                    name = set.name,
                                });
                        
                    }

                    //Перебираем стоимости из установок по умолчанию
                    foreach (var setItem in setInfo.SetItems)
                    {
                     
                        //находим установку категории для сохраняемых стоимостей
                        if (ctx.GetTable<TblSapCalculationSetItems>().Where(
                            f => f.CostCategoryItem == setItem.CostCategoryItem &&
                                 f.CostItem == setItem.CostItem &&
                                 f.EkubrdService == setItem.EkubrdService)
                            .Set(f => f.timeEditing, DateTime.Now)
                            .Set(f => f.uidSet, setItem.uidSet)
                            .Set(f => f.editorName, setInfo.IdentityName)
                            .Update() == 0)
                        {
                            // Runs only when the update above touched no rows. Existing items are
                            // found by the triple CostCategoryItem, CostItem and EkubrdService,
                            // not by dbid, so the client's dbid is used only for new rows.
                            ctx.GetTable<TblSapCalculationSetItems>().Insert(
                                () => new TblSapCalculationSetItems
                                {
                                    dbid = setItem.dbid,
                                    creatorName = setInfo.IdentityName,
                                    timeCreation = DateTime.Now,
                                    editorName = setInfo.IdentityName,
                                    timeEditing = DateTime.Now,
                                    uidSet = setItem.uidSet,
                                    CostItem = setItem.CostItem,
                                    EkubrdService = setItem.EkubrdService,
                                    CostCategoryItem = setItem.CostCategoryItem
                                });
                        }

                    }


                    // FirstOrDefault has no ordering, so which set's edit time is refreshed is
                    // left to the database. With an empty table the id is Guid.Empty and the
                    // update matches nothing.
                    existingSetInfo = ctx.GetTable<TblSapCalculationSet>().Select(f => f.dbid).FirstOrDefault();

                    ctx.GetTable<TblSapCalculationSet>().Where(f => f.dbid == existingSetInfo).Set(
                        f => f.timeEditing,
                        DateTime.Now).Update();

                    ctx.CommitTransaction();

                    // Queued only after the commit, so the background refresh sees the committed
                    // rows. It runs after this method returns, and SafeExecute handles its
                    // failures at the error level, so they never reach the caller.
                    ThreadPool.QueueUserWorkItem(f =>
                        CrsHelper.SafeExecute(CrsIntegrationHelper.UpdateCostCategories, TraceEventType.Error));
                }
            }
            catch (Exception exception)
            {
                // The caller's name is logged with the exception before it is rethrown.
                CrsHelper.WriteException(Log, exception, TraceEventType.Error, setInfo.IdentityName);
                throw;
            }
        }

        [Invoke]
        public byte[] CreateXlsTable(ExportDataTable dataTable, string worksheetName)
        {
            // The invariant culture set here governs the Convert parsing below, so "1.5" parses as
            // 1.5 whatever the server's regional settings are.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (dataTable == null)
                throw new ArgumentOutOfRangeException();

            // HSSFWorkbook writes the binary .xls format. Row 0 holds the column names, and data
            // rows start at 1.
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(worksheetName);

            var dateCellStyle = workbook.CreateCellStyle();
            // One shared date style using a built-in format, applied only to cells that parse as
            // dates.
            dateCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");

            int rowIndex = 0;
            int cellIdrx = 0;
            var headerRow = sheet.CreateRow(rowIndex++);
            foreach (var s in dataTable.ColumnNames)
                headerRow.CreateCell(cellIdrx++).SetCellValue(s);

            // Buffer splits the flat Data array into rows of ColumnNames.Length values; for
            // example, 6 values with 3 columns give two rows. Each value's column position indexes
            // ColumnTypes.
            foreach (var row in dataTable.Data.Buffer(dataTable.ColumnNames.Length))
            {
                IRow dataRow = sheet.CreateRow(rowIndex++);
                cellIdrx = 0;
                foreach (var s in row)
                {
                    var tCode = dataTable.ColumnTypes[cellIdrx];
                    // Every value gets a cell even if it fails to parse; such cells stay blank.
                    var cell = dataRow.CreateCell(cellIdrx++);
                    switch (tCode)
                    {
                        case TypeCode.Boolean:
                            {
                                var tryVal = Convert.ToNullableBoolean(s);
                                if (tryVal.HasValue)
                                    cell.SetCellValue(tryVal.Value);
                                break;
                            }
                        case TypeCode.DateTime:
                            {
                                var tryVal = Convert.ToNullableDateTime(s);
                                if (tryVal.HasValue)
                                {
                                    cell.SetCellValue(tryVal.Value);
                                    cell.CellStyle = dateCellStyle;
                                }
                                break;
                            }
                        // Object and String columns are written as text without any parsing.
                        case TypeCode.Object:
                        case TypeCode.String:
                            {
                                cell.SetCellValue(s);
                                break;
                            }
                        // All other type codes, such as numeric codes, go through
                        // ToNullableDouble; unparseable text leaves the cell blank.
                        default:
                            {
                                var tryVal = Convert.ToNullableDouble(s);
                                if (tryVal.HasValue)
                                    cell.SetCellValue(tryVal.Value);
                                break;
                            }
                    }
                }
            }

            var memStm = new MemoryStream();
            workbook.Write(memStm);

            return memStm.ToArray();
        }

        /// <summary>
        /// Same layout as CreateXlsTable, but isXlsx selects .xlsx or .xls, and cells are created
        /// only when there is a value to write. Because cellIdrx advances after every value, a
        /// skipped cell leaves a gap and later values stay in their own columns.
        /// </summary>
        [Invoke]
        public byte[] CreateXlsxTable(ExportDataTable dataTable, string worksheetName, bool isXlsx)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (dataTable == null)
                throw new ArgumentOutOfRangeException();

            var workbook = !isXlsx ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            var sheet = workbook.CreateSheet(worksheetName);

            int rowIndex = 0;
            int cellIdrx = 0;
            var headerRow = sheet.CreateRow(rowIndex++);
            foreach (var s in dataTable.ColumnNames)
                headerRow.CreateCell(cellIdrx++).SetCellValue(s);

            // The date format is registered through the workbook's own data-format table, so the
            // custom pattern works in both .xls and .xlsx.
            var style = workbook.CreateDataFormat().GetFormat("dd.MM.yyyy HH:mm");
            var dateCellStyle = workbook.CreateCellStyle();
            dateCellStyle.DataFormat = style;

            var numberCellStyle = workbook.CreateCellStyle();
            // The number style uses the built-in "#,##0.00" format index.
            numberCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("#,##0.00");

            foreach (var row in dataTable.Data.Buffer(dataTable.ColumnNames.Length))
            {
                IRow dataRow = sheet.CreateRow(rowIndex++);
                cellIdrx = 0;
                foreach (var s in row)
                {
                    var tCode = dataTable.ColumnTypes[cellIdrx];
                    switch (tCode)
                    {
                        case TypeCode.Boolean:
                            {
                                var tryVal = Convert.ToNullableBoolean(s);
                                if (tryVal.HasValue)
                                    dataRow.CreateCell(cellIdrx).SetCellValue(tryVal.Value);
                                break;
                            }
                        case TypeCode.DateTime:
                            {
                                var tryVal = Convert.ToNullableDateTime(s);
                                if (tryVal != null)
                                {
                                    var cell = dataRow.CreateCell(cellIdrx);
                                    cell.SetCellValue(tryVal.Value);
                                    cell.CellStyle = dateCellStyle;
                                }

                                break;
                            }
                        case TypeCode.Object:
                        case TypeCode.String:
                            {
                                var cell = dataRow.CreateCell(cellIdrx);
                                // Text in a String or Object column that parses as a double gets
                                // the number style. Under the invariant culture with default
                                // number styles, "1,234.5" parses, as 1234.5.
                                if (Double.TryParse(s, out Double dblParseRes))
                                {
                                    cell.SetCellType(CellType.Numeric);
                                    cell.CellStyle = numberCellStyle;
                                }
                                cell.SetCellValue(s);
                                break;
                            }
                        // A value that fails ToNullableDouble creates no cell at all, unlike in
                        // CreateXlsTable.
                        default:
                            {
                                var tryVal = Convert.ToNullableDouble(s);
                                if (tryVal.HasValue)
                                {
                                    var cell = dataRow.CreateCell(cellIdrx);
                                    cell.SetCellType(CellType.Numeric);
                                    cell.CellStyle = numberCellStyle;
                                    cell.SetCellValue(tryVal.Value);
                                }
                                break;
                            }
                    }
                    cellIdrx++;
                }
            }

            var memStm = new MemoryStream();
            workbook.Write(memStm);

            return memStm.ToArray();
        }

        /// <summary>
        /// Writes the table without a header row, starting at cell (1,1) because this package's
        /// cells are 1-based, then adds one chart whose series come from columns 2 to N. An
        /// unlisted chartType leaves serialLinePieChart null, and no chart is added.
        /// </summary>
        [Invoke]
        public byte[] CreateXlsxTable2(ExportDataTable dataTable, string worksheetName, ChartTypeEnum chartType)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (dataTable == null)
                throw new ArgumentOutOfRangeException();

            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add(worksheetName);
                var rowIndex = 1;

                foreach (var row in dataTable.Data.Buffer(dataTable.ColumnNames.Length))
                {
                    int cellIdx = 1;
                    foreach (var s in row)
                    {
                        // cellIdx is 1-based, so ColumnTypes is read at cellIdx - 1.
                        var tCode = dataTable.ColumnTypes[cellIdx - 1];
                        switch (tCode)
                        {
                            case TypeCode.Boolean:
                                {
                                    var tryVal = Convert.ToNullableBoolean(s);
                                    if (tryVal.HasValue)
                                        ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                    break;
                                }
                            case TypeCode.DateTime:
                                {
                                    var tryVal = Convert.ToNullableDateTime(s);
                                    if (tryVal.HasValue)
                                        ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                    break;
                                }
                            case TypeCode.Object:
                            case TypeCode.String:
                                {
                                    ws.Cells[rowIndex, cellIdx].Value = s;
                                    break;
                                }
                            default:
                                {
                                    var tryVal = Convert.ToNullableDouble(s);
                                    if (tryVal.HasValue)
                                        ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                    break;
                                }
                        }
                        cellIdx++;
                    }
                    rowIndex++;
                }

                OfficeOpenXml.Drawing.Chart.ExcelChart serialLinePieChart = null;
                switch (chartType)
                {
                    case ChartTypeEnum.Column:
                        serialLinePieChart = ws.Drawings.AddChart(
                            "chart", OfficeOpenXml.Drawing.Chart.eChartType.ColumnClustered);
                        break;
                    // InvertedPie and Pie both produce the same pie chart type.
                    case ChartTypeEnum.InvertedPie:
                        serialLinePieChart = ws.Drawings.AddChart("chart", OfficeOpenXml.Drawing.Chart.eChartType.Pie);
                        break;
                    case ChartTypeEnum.Pie:
                        serialLinePieChart = ws.Drawings.AddChart("chart", OfficeOpenXml.Drawing.Chart.eChartType.Pie);
                        break;
                    case ChartTypeEnum.Stacked100Column:
                        serialLinePieChart = ws.Drawings.AddChart("chart", OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked100);
                        break;
                    case ChartTypeEnum.StackedColumn:
                        serialLinePieChart = ws.Drawings.AddChart("chart", OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        break;
                }

                if (serialLinePieChart != null)
                {
                    serialLinePieChart.SetSize(800, 400);
                    // Integer division gives the data row count: 12 values over 3 columns give 4
                    // rows. Column 1 then feeds the x range A1:A4, and columns 2 and 3 feed B1:B4
                    // and C1:C4.
                    var xSerial = dataTable.Data.Length / dataTable.ColumnNames.Length;
                    for (var i = 2; i <= dataTable.ColumnNames.Length; i++)
                    {
                        string xRange = ExcelCellBase.GetAddress(1, 1, xSerial, 1);
                        string yRange = ExcelCellBase.GetAddress(1, i, xSerial, i);
                        // Series titles come from ColumnNames because the sheet itself has no
                        // header row.
                        serialLinePieChart.Series.Add(yRange, xRange)
                            .Header =
                            dataTable.ColumnNames[i - 1];
                    }
                }

                // The extra braces only form a block; the package's SaveAs fills the stream, and
                // ToArray copies its bytes out.
                var msOut = new MemoryStream();
                {
                    package.SaveAs(msOut);
                    return msOut.ToArray();
                }
            }
        }

        /// <summary>
        /// Stacks several tables on one sheet. Each table gets a title row and its data rows, each
        /// row carrying an extra total column, followed by one blank row. Each table also gets its
        /// own chart, titled like the table. Names run chart_1, chart_2 and so on, so they never
        /// collide within the package.
        /// </summary>
        [Invoke]
        public byte[] CreateXlsxTable3(ChartDataTable[] dataTables, string worksheetName, ChartTypeEnum chartType)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (dataTables == null)
                throw new ArgumentOutOfRangeException();

            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add(worksheetName);
                var rowIndex = 1;
                var chartCounter = 1;

                foreach (var tableChart in dataTables)
                {
                    ws.Cells[rowIndex++, 1].Value = tableChart.ChartTitle;
                    foreach (var row in tableChart.Data.Buffer(tableChart.ColumnNames.Length))
                    {
                        // The row total adds only values parsed in the default numeric branch;
                        // Boolean, DateTime and text cells are left out.
                        double total = 0;
                        int cellIdx = 1;
                        foreach (var s in row)
                        {
                            var tCode = tableChart.ColumnTypes[cellIdx - 1];
                            switch (tCode)
                            {
                                case TypeCode.Boolean:
                                    {
                                        var tryVal = Convert.ToNullableBoolean(s);
                                        if (tryVal != null)
                                            ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                        break;
                                    }
                                case TypeCode.DateTime:
                                    {
                                        var tryVal = Convert.ToNullableDateTime(s);
                                        if (tryVal.HasValue)
                                            ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                        break;
                                    }
                                case TypeCode.Object:
                                case TypeCode.String:
                                    {
                                        ws.Cells[rowIndex, cellIdx].Value = s;
                                        break;
                                    }
                                default:
                                    {
                                        var tryVal = Convert.ToNullableDouble(s);
                                        if (tryVal.HasValue)
                                        {
                                            ws.Cells[rowIndex, cellIdx].Value = tryVal.Value;
                                            total += tryVal.Value;
                                        }
                                        break;
                                    }
                            }
                            cellIdx++;
                        }
                        // After the loop cellIdx is one past the last value, so for a full row the
                        // total lands in column ColumnNames.Length + 1.
                        ws.Cells[rowIndex, cellIdx++].Value = total;
                        rowIndex++;
                    }

                    OfficeOpenXml.Drawing.Chart.ExcelChart serialLinePieChart = null;
                    var chartName = "chart_" + chartCounter++;
                    switch (chartType)
                    {
                        case ChartTypeEnum.Column:
                            serialLinePieChart = ws.Drawings.AddChart(
                                chartName, OfficeOpenXml.Drawing.Chart.eChartType.ColumnClustered);
                            break;
                        case ChartTypeEnum.InvertedPie:
                            serialLinePieChart = ws.Drawings.AddChart(chartName, OfficeOpenXml.Drawing.Chart.eChartType.Pie);
                            break;
                        case ChartTypeEnum.Pie:
                            serialLinePieChart = ws.Drawings.AddChart(chartName, OfficeOpenXml.Drawing.Chart.eChartType.Pie);
                            break;
                        case ChartTypeEnum.Stacked100Column:
                            serialLinePieChart = ws.Drawings.AddChart(chartName,
                                OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked100);
                            break;
                        case ChartTypeEnum.StackedColumn:
                            serialLinePieChart = ws.Drawings.AddChart(chartName,
                                OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                            break;
                    }

                    if (serialLinePieChart != null)
                    {
                        serialLinePieChart.Title.Text = tableChart.ChartTitle;
                        serialLinePieChart.SetSize(800, 400);
                        // chartCounter has already been incremented for this chart, so the first
                        // chart goes at 400 * 0 = 0 and the second at 400. This matches the
                        // 400-high size, so the charts stack without overlapping.
                        serialLinePieChart.SetPosition(400 * (chartCounter - 2), 0);
                        // rowIndex is now one past this table's last data row. With the title in
                        // row 1 and 3 data rows in rows 2 to 4, rowIndex is 5 and xSerial is 3, so
                        // the ranges below cover rows 2 to 4.
                        var xSerial = tableChart.Data.Length / tableChart.ColumnNames.Length;
                        if (chartType == ChartTypeEnum.Pie || chartType == ChartTypeEnum.InvertedPie)
                        {
                            // A pie gets one series, the total column plotted against the labels
                            // in column 1, titled "sum".
                            string sfRange = ExcelCellBase.GetAddress(rowIndex - xSerial, 1, rowIndex - 1, 1);
                            string sgRange = ExcelCellBase.GetAddress(rowIndex - xSerial, tableChart.ColumnNames.Length + 1, rowIndex - 1, tableChart.ColumnNames.Length + 1);
                            serialLinePieChart.Series.Add(sgRange, sfRange).Header = "sum";
                        }
                        else
                        {
                            // Other chart types get one series per data column from 2 to
                            // ColumnNames.Length; the total column is not charted.
                            for (var i = 2; i <= tableChart.ColumnNames.Length; i++)
                            {
                                string xRange = ExcelCellBase.GetAddress(rowIndex - xSerial, 1, rowIndex - 1, 1);
                                string yRange = ExcelCellBase.GetAddress(rowIndex - xSerial, i, rowIndex - 1, i);
                                serialLinePieChart.Series.Add(yRange, xRange)
                                    .Header =
                                    tableChart.ColumnNames[i - 1];
                            }
                        }
                    }
                    // Leaves one empty row before the next table's title.
                    rowIndex++;
                }

                var msOut = new MemoryStream();
                {
                    package.SaveAs(msOut);
                    return msOut.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes a .xls workbook that ignores ColumnTypes and infers each cell's type from its
        /// text. The checks run in order: blank, boolean, integer, number, date in ru-RU form, then
        /// plain text.
        /// </summary>
        [Invoke]
        public byte[] CreateXlsxTable4(ExportDataTable dataTable, string worksheetName)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (dataTable == null)
                throw new ArgumentOutOfRangeException();

            
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(worksheetName);

            int rowIndex = 0;
            int cellIdrx = 0;
            var headerRow = sheet.CreateRow(rowIndex++);
            foreach (var s in dataTable.ColumnNames)
                headerRow.CreateCell(cellIdrx++).SetCellValue(s);

            // One date style for every date cell: a .xls workbook holds at most 4000 styles.
            var dateCellStyle = workbook.CreateCellStyle();
            dateCellStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd.MM.yyyy");

            foreach (var row in dataTable.Data.Buffer(dataTable.ColumnNames.Length))
            {
                IRow dataRow = sheet.CreateRow(rowIndex++);
                cellIdrx = 0;
                foreach (var s in row)
                {
                    bool boolParseRes = false;
                    int intParseRes = 0;
                    double dblParseRes = 0;
                    DateTime dateTimeParseRes = DateTime.MinValue;

                    var value = s;

                    if (!String.IsNullOrWhiteSpace(value))
                    {
                        // Both separators are mapped to the current culture's decimal separator,
                        // which is "." after the culture switch above, so "3,5" becomes "3.5".
                        // Only the double test uses this rewritten value; the boolean, integer and
                        // date tests read the original text.
                        value = value.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                        value = value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    }

                    var cell = dataRow.CreateCell(cellIdrx++);
                    // Blank or whitespace values get a cell with no value.
                    if (String.IsNullOrWhiteSpace(s))
                        cell.SetCellType(CellType.Unknown);
                    else if (Boolean.TryParse(s, out boolParseRes))
                    {
                        cell.SetCellType(CellType.Boolean);
                        cell.SetCellValue(boolParseRes);
                    }
                    else if (Int32.TryParse(s, out intParseRes))
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(intParseRes);
                    }
                    else if (Double.TryParse(value, out dblParseRes))
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(dblParseRes);
                    }
                    else if(DateTime.TryParse(s, CultureInfo.GetCultureInfo("ru-Ru"), DateTimeStyles.None, out dateTimeParseRes))
                    {
                        cell.SetCellValue(dateTimeParseRes);

                        // The shared date style is reused instead of creating one per cell.
                        cell.CellStyle = dateCellStyle;
                    }
                    else
                    {                        
                        cell.SetCellType(CellType.String);
                        cell.SetCellValue(s);
                    }
                }
            }

            var memStm = new MemoryStream();
            workbook.Write(memStm);

            return memStm.ToArray();
        }

        /// <summary>
        /// Returns a workbook holding one sheet with the image anchored at A1. isXls set to true
        /// chooses .xls and false chooses .xlsx, the reverse sense of CreateXlsxTable's flag. The
        /// sheet is named "Скважины", and the image bytes are registered with the JPEG picture
        /// type.
        /// </summary>
        [Invoke]
        public byte[] CreateXlsReportWithImage(byte[] imageData, string sheetName, bool isXls)
        {
            var wb = !isXls ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();

            //Create sheet
            ISheet sheet = wb.CreateSheet("Скважины");

            //Add picture data to this workbook.
            int pictureIdx = wb.AddPicture(imageData, PictureType.JPEG);
            // The creation helper supplies a client anchor that matches this workbook's format.
            ICreationHelper helper = wb.GetCreationHelper();

            //Create the drawing patriarch.  This is the top level container for all shapes. 
            IDrawing drawing = sheet.CreateDrawingPatriarch();

            //add a picture shape
            IClientAnchor anchor = helper.CreateClientAnchor();
            // Column 0 and row 0 pin the picture's top-left corner to cell A1.
            anchor.Col1 = 0;
            anchor.Row1 = 0;

            //auto-size picture relative to its top-left corner
            IPicture pict = drawing.CreatePicture(anchor, pictureIdx);
            // Resize with no arguments sizes the picture to its natural dimensions from that
            // corner.
            pict.Resize();

            // The bytes are copied out with ToArray before the stream is disposed at the end of
            // the using block.
            using (var memStream = new MemoryStream())
            {
                wb.Write(memStream);

                return memStream.ToArray();
            }
        }
    }
}
