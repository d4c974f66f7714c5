/*
 * Builds the work order (NarZakaz) of a well's cluster. The well is first filtered through
 * GetTableSmbWell with the caller's identity, then its REF_well row supplies uidCluster, which is
 * matched to the order's object link; only the first match is kept. The order's wells are loaded
 * sorted by name, and their stages are then attached in memory.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using WSReport.Web.Model;

namespace WSReport.Web.Services
{
    public partial class PivotDataService
    {
        /// <summary>Наряд-заказ, привязанный к кусту скважины, с её скважинами и этапами; null, если его нет</summary>
        private static NarZakaz GetNarZakaz(CrsContext db, IIdentity identity, Guid uidWell)
        {
            // Куст — REF_well.uidCluster, как при загрузке и удалении
            var nz = (from w in db.GetTableSmbWell(identity, f => f.uidSmbWell == uidWell)
                      join r in db.REF_well on w.uidSmbWell equals r.dbid
                      join b in db.TblNarZakaz2Object on r.uidCluster equals b.uidObject
                      join n in db.TblNarZakaz on b.uidNarZakaz equals n.dbid
                      select new NarZakaz { Id = n.dbid, ClusterId = b.uidObject, Name = n.name, UserCreator = n.creatorName, CreationTime = n.timeCreation })
                .FirstOrDefault();
            if (nz == null)
                return null;
            // Stage rows come from GetT with no filter and are grouped by uidNarZakazWell; a
            // lookup returns an empty sequence for a missing key, so a well without stages gets an
            // empty Stages array.
            var stages = GetT<TblNarZakazStage>().ToLookup(f => f.uidNarZakazWell);
            nz.Wells = db.TblNarZakazWell.Where(f => f.uidNarZakaz == nz.Id).OrderBy(f => f.name).AsEnumerable()
                .Select(f => new NarZakazWell
                {
                    Id = f.dbid,
                    Name = f.name,
                    SheetTotalCost = f.sheetTotalCost,
                    SheetDrillingCost = f.sheetDrillingCost,
                    SheetVmrCost = f.sheetVmrCost,
                    SheetExplorationCost = f.sheetExplorationCost,
                    SheetMaterialCost = f.sheetMaterialCost,
                    WarnWhileParse = f.warnWhileParse,
                }).ToArray();
            foreach (var w in nz.Wells)
                w.Stages = stages[w.Id].Select(s => new NarZakazStage { StageName = s.stageName, StageCost = s.stageCost, SheetStageCost = GetSheetStageCost(s.stageName, w) }).ToArray();
            return nz;
        }
    }
}
