/*
 * Limits SAP tables to the companies an identity may see, links SPP rows to wells, and builds well
 * cards. GetUserSapBeCodes turns the identity's ACL into a subquery of BE codes, or null when
 * every company is allowed. Both table getters filter DzoCode with that subquery. GetWellSpp and
 * GetWellInfos start from well queries, run their joins in the database, and map the rows in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using Crs.Db;
using LinqToDB;
using WSReport.Web.Model;
using WSReport.Web.Resources;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Коды БЕ SAP компаний, доступных пользователю; null — доступны все</summary>
		private static IQueryable<string> GetUserSapBeCodes(CrsContext ctx, IIdentity identity)
		{
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
			// Null, not an empty query, marks full access, so callers skip the filter. Otherwise
			// the codes stay an unexecuted subquery used inside Contains.
			return acl.All ? null : ctx.REF_company.FilterByAcl(acl, f => f.dbid).Select(f => f.sapBeCode);
		}

		/// <summary>СПП-элементы SAP компаний, доступных пользователю (DzoCode — код БЕ компании)</summary>
		public static IQueryable<CRS_sap_spp> GetTableSapSpp(this CrsContext ctx, IIdentity identity)
		{
			var codes = GetUserSapBeCodes(ctx, identity);
			return codes == null ? ctx.CRS_sap_spp : ctx.CRS_sap_spp.Where(f => codes.Contains(f.DzoCode));
		}

		/// <summary>Проводки SAP компаний, доступных пользователю</summary>
		public static IQueryable<CRS_sap_transaction> GetTableSapTransaction(CrsContext ctx, IIdentity identity)
		{
			var codes = GetUserSapBeCodes(ctx, identity);
			return codes == null ? ctx.CRS_sap_transaction : ctx.CRS_sap_transaction.Where(f => codes.Contains(f.DzoCode));
		}

		/// <summary>СПП-элемент скважины СМБ (строки CRS_smb_well)</summary>
		public class WellSpp
		{
			public Guid? uidSmbGtm { get; set; }

			public Guid uidSmbWell { get; set; }

			public string uidSpp { get; set; }
		}

		/// <summary>СПП-элементы скважин wells: CRS_sap_spp.uidSmbGtm — ГТМ скважины (SppController) или сама скважина (api/welldoc)</summary>
		public static IQueryable<WellSpp> GetWellSpp(this CrsContext ctx, IQueryable<CRS_smb_well> wells)
		{
			// An SPP row matches a well by the well's GTM id or by the well id itself. The Guid?
			// casts give the join keys the type of the nullable uidSmbGtm, and Union drops rows
			// found by both joins.
			return (from s in ctx.CRS_sap_spp
					join w in wells on s.uidSmbGtm equals (Guid?)w.uidSmbGtm
					select new WellSpp { uidSmbGtm = w.uidSmbGtm, uidSmbWell = w.uidSmbWell, uidSpp = s.uidSpp })
				.Union(from s in ctx.CRS_sap_spp
					join w in wells on s.uidSmbGtm equals (Guid?)w.uidSmbWell
					select new WellSpp { uidSmbGtm = w.uidSmbGtm, uidSmbWell = w.uidSmbWell, uidSpp = s.uidSpp });
		}

		/// <summary>Имя вида бурения по коду CRS_smb_well.drillType — обратное тому, как WellController его пишет</summary>
		public static string GetDrillTypeName(int drillType)
		{
			// DrillCluster gives the Prb name and Embankment the Zbs name; every other code, known
			// or not, gives the Eb name.
			return drillType == (int)DrillTypeEnum.DrillCluster
				? strings.DrillType_Prb
				: drillType == (int)DrillTypeEnum.Embankment ? strings.DrillType_Zbs : strings.DrillType_Eb;
		}

		/// <summary>
		/// Карточки не удалённых скважин СМБ, доступных пользователю и прошедших фильтры; остальные параметры —
		/// под вызов SppController (false, false, …, null, true, null): комплексы и СПП-элементы не заполняются
		/// </summary>
		public static WellInfo[] GetWellInfos(CrsContext ctx, IIdentity identity, bool withDeleted, bool withComplexes,
			Expression<Func<CRS_smb_well, bool>>[] filters, Guid[] companyIds, bool withSap, Guid[] wellIds)
		{
			// Each filter adds a Where, so all of them must hold. The array may be empty but must
			// not be null.
			var query = ctx.GetTableSmbWell(identity);
			foreach (var filter in filters)
				query = query.Where(filter);

			// Left joins to the NSI well and field leave FieldCode, ClusterCode and uidUsoi null
			// when nothing matches. Each well row becomes one card, with no grouping by well.
			var wells = (from w in query
					from n in ctx.CRS_nsi_well.Where(n => n.Code == w.uidNsi).DefaultIfEmpty()
					from nf in ctx.CRS_nsi_field.Where(nf => nf.Code == n.FieldCode).DefaultIfEmpty()
					select new { w, n.FieldCode, n.ClusterCode, nf.uidUsoi })
				.ToArray();

			return wells.Select(f =>
			{
				var w = f.w;
				return new WellInfo
				{
					GtmId = new GtmId { WellId = w.uidSmbWell, PhaseId = w.uidSmbGtm },
					SmbGtmId = w.uidSmbGtm,
					SmbWellId = w.uidSmbWell,
					SmbLocalityId = w.uidSmbLocality,
					DzoId = w.uidSmbCompany,
					LocalityId = w.uidSmbLocality,
					ClusterId = w.uidSmbCluster,
					IsSapManualSet = w.isSapCodeManualSet,
					IsOisManualSet = w.isOisCodeManualSet,
					WellName = w.wellName,
					ClusterName = w.clusterName,
					LocalityName = w.localityName,
					CompanyName = w.dzoName,
					ActiveComplex = w.activeComplex,
					DrillTarget = GetDrillTypeName(w.drillType),
					GrpCount = w.grpCount,
					NsiWell = w.uidNsi,
					NsiCluster = f.ClusterCode,
					NsiLocality = f.FieldCode,
					UsoiLocality = f.uidUsoi,
					UnderRig = w.underDrillRig,
					VmrOpsCount = w.vmrOpsCount,
					IsRoadStandalone = w.isRoadStandalone,
					IsEnergyStandalone = w.isEnergyStandalone,
					DrillBeginActual = w.drillBeginActual,
					DrillEndActual = w.drillEndActual,
					ExplorationBeginActual = w.explorationBeginActual,
					ExplorationEndActual = w.explorationEndActual,
					VnrBeginActual = w.vnrBeginActual,
					VnrEndActual = w.vnrEndActual,
					ExploitationBeginActual = w.exploitationBeginActual,
					EnterOfDate = w.dataVvodaVOsnovnyeFondy,
					UidNarZakazWell = w.uidNarZakazWell,
					DataSdachiActual = w.dataSdachiActual,
					IsAmbarDrilling = w.isAmbarDrilling,
					PressureByPlastSpravke = w.pressureByPlastSpravke,
					PressureActual = w.pressureActual,
					OisId = w.uidProduction,
					Dn7CodeActual = w.dn7CodeActual,
					VmrMobilizationCountActual = w.vmrMobilizationCountActual,
					VmrPereezdCountActual = w.vmrPereezdCountActual,
					VmrPrimaryMontageCountActual = w.vmrPrimaryMontageCountActual,
					VmrMontageCountActual = w.vmrMontageCountActual,
					VmrDemontageCountActual = w.vmrDemontageCountActual,
					VmrPeredvizkiCountActual = w.vmrPeredvizkiCountActual,
					ProfileType = (Dn7WellTypeEnum)w.profileType,
					GeoTarget = (GeoTargetEnum)w.uidGeoTarget,
				};
			}).ToArray();
		}
	}
}
