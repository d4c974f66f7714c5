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

		/// <summary>
		/// Карточки скважин СМБ, доступных пользователю и прошедших фильтры; companyIds и wellIds (REF_well.dbid),
		/// если заданы, ограничивают ДЗО и скважины; withComplexes и withSap добавляют комплексы и СПП-элементы
		/// </summary>
		public static WellInfo[] GetWellInfos(CrsContext ctx, IIdentity identity, bool withDeleted, bool withComplexes,
			Expression<Func<CRS_smb_well, bool>>[] filters, Guid[] companyIds, bool withSap, Guid[] wellIds)
		{
			var query = ctx.CRS_smb_well.FilterByAcl(DomainQueryHelper.GetUserAcl(ctx, identity));
			if (!withDeleted)
				query = query.Where(f => !f.isDeleted);
			foreach (var filter in filters)
				query = query.Where(filter);
			if (companyIds != null)
				query = query.Where(f => companyIds.Contains(f.uidSmbCompany));
			if (wellIds != null)
				query = query.Where(f => wellIds.Contains(f.uidSmbWell));

			var wells = (from w in query
					from n in ctx.CRS_nsi_well.Where(n => n.Code == w.uidNsi).DefaultIfEmpty()
					from nf in ctx.CRS_nsi_field.Where(nf => nf.Code == n.FieldCode).DefaultIfEmpty()
					select new { w, n.FieldCode, n.ClusterCode, nf.uidUsoi })
				.ToArray();
			var gtms = wells.Select(f => f.w.uidSmbGtm).Distinct().ToArray();
			var sapIds = withSap
				? ctx.CRS_sap_spp.Where(f => gtms.Contains(f.uidSmbGtm.Value)).Select(f => new { f.uidSmbGtm, f.uidSpp }).ToLookup(f => f.uidSmbGtm.Value, f => f.uidSpp)
				: null;
			var complexes = withComplexes
				? ctx.wsr_complex.Where(f => gtms.Contains(f.uidWellPhase)).ToLookup(f => f.uidWellPhase)
				: null;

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
					// Обратное тому, как WellController пишет вид бурения
					DrillTarget = w.drillType == (int)DrillTypeEnum.DrillCluster
						? strings.DrillType_Prb
						: w.drillType == (int)DrillTypeEnum.Embankment ? strings.DrillType_Zbs : strings.DrillType_Eb,
					GrpCount = w.grpCount,
					Complexis = complexes?[w.uidSmbGtm].Select(c => new ComplexInfo { UidComplex = c.dbid, UidWell = c.uidWellPhase, RefComplex = c.uidType, TimeBegin = c.timeBegin, TimeEnd = c.timeEnd }).ToArray(),
					SapIds = sapIds?[w.uidSmbGtm].ToArray(),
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
