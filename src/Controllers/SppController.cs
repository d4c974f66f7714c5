/*
 * Serves spp records for reading and editing. The read endpoint joins the spp table with company
 * names, well types, localities, well path data and summed transaction amounts. The write endpoint
 * rewrites the editable columns of each posted record inside one transaction and logs the saved
 * ids. Two more endpoints return the dn7 type list and an Excel cost-classification workbook. A
 * single SppService instance gives the read and write paths sub-type names, well path and locality
 * names, and lookup entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using CodeJam;
using CodeJam.Collections;
using crs.Api;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.reports.FactReports;
using LinqToDB;
using WSReport.Web.Model;
using WSReport.Web.Services;

namespace WSReport.Web.Controllers
{
	[Authorize]
	public class SppController : BaseApiController
	{
		/// <summary>
		/// Created with the controller and used by every endpoint except the classification
		/// download.
		/// </summary>
		private readonly SppService _sppService = new SppService();

		[HttpGet]
		[Route("api/{cultureName}/spp")]
		public IHttpActionResult GetWells(string cultureName)
		{
			if (!IsAuthorized())
				return Unauthorized();

			using (var db = CreateDataContext())
			{
				var dzoDic = db.REF_company
					.Select(f => new { f.dbid, f.name, f.fullName, f.abbrName })
					.ToDictionary(f => f.dbid);

				// DistinctBy keeps one row per well id, so ToDictionary gets no duplicate keys.
				var smbGtms = db.CRS_smb_well.Where(f => !f.isDeleted).Select(f => new { uidSmbGtm = f.uidSmbGtm, uidSmbLocality = f.uidSmbLocality }).DistinctBy(f => f.uidSmbGtm)
					.ToDictionary(f => f.uidSmbGtm, f => (Guid?) f.uidSmbLocality);
				var wellType = db.CRS_smb_well.Where(f => !f.isDeleted).Select(f => new { uidSmbGtm = f.uidSmbGtm, dn7Type = (Dn7WellTypeEnum) f.profileType }).DistinctBy(f => f.uidSmbGtm)
					.ToDictionary(f => f.uidSmbGtm, f => f.dn7Type);
				var identity = GetIdentity();
				var sapSpp = CrsDataHelper.GetTableSapSpp(db, identity).ToList();
				// A lazy projection over the loaded list, used in the well filter so only wells
				// that spp rows point to are fetched.
				var sapWells = sapSpp.Select(t => t.uidSmbGtm);

				var wellInfos = CrsDataHelper.GetWellInfos(db, identity, false, false,
					new Expression<Func<CRS_smb_well, bool>>[] { well => sapWells.Contains(well.uidSmbGtm) },
					null, true, null);

				var result = sapSpp.Select(f =>
				{
					var item = new SppInfo
					{
						SppId = f.uidSpp,
						SppName = f.SppName,
						DepositName = f.DepositName,
						ParsedDepositName = f.ParsedDepositName,
						ManualDepositName = f.ManualDepositName,
						ClusterName = f.ClusterName,
						ParsedClusterName = f.ParsedClusterName,
						ManualClusterName = f.ManualClusterName,
						WellName = f.WellName,
						ParsedWellName = f.ParsedWellName,
						ManualWellName = f.ManualWellName,
						NotCostSpp = f.notCostSpp,
						SmbWellId = f.uidSmbGtm,
						Dn7WellType = (Dn7WellTypeEnum)f.dn7Type,
						Dn7SubType = f.dn7SubType,
						DzoName = f.DzoCode,
						MinTransactionDate = f.minTransactionDate,
						MaxTransactionDate = f.maxTransactionDate,
						SmbLocalityId = f.uidSmbLocality,
						DateExcludeFromNzs = f.dateExcludeFromNzs,
						DesignSolution = f.designSolution,
						Dn7SubTypeName = _sppService.GetSubTypeName((Dn7WellTypeEnum) f.dn7Type, f.dn7SubType)
					};

					var sapDzo = item.DzoName;
					// The company code from the row is mapped to a company id. When no id or
					// company is found, DzoName keeps the raw code. Otherwise it shows the
					// abbreviation, falling back to the name and then the full name.
					var dzoId = CrsIntegrationHelper.TryGetSmbCompanyFromSapBe(sapDzo);
					var dzo = dzoDic.CrsGetValueOrDefault(dzoId ?? Guid.Empty, null);
					if (dzo != null)
						item.DzoName = dzo.abbrName ?? dzo.name ?? dzo.fullName;

					// The well's locality is used only when the spp row has none of its own.
					if (!item.SmbLocalityId.HasValue && item.SmbWellId != null)
						item.SmbLocalityId = smbGtms.GetValueOrDefault(item.SmbWellId.Value);

					if (item.SmbWellId != null)
					{
						if (wellType.ContainsKey(item.SmbWellId.Value))
							item.SmbDn7WellTypeName = wellType[item.SmbWellId.Value].GetEnumDisplayName(true);
					}

					// SingleOrDefault throws if wellInfos holds two entries with the same
					// SmbGtmId. Rows without a well get a null wellInfo.
					var wellInfo = f.uidSmbGtm == null ? null : wellInfos.SingleOrDefault(t => t.SmbGtmId == f.uidSmbGtm);

					item.WellPathName = _sppService.GetWellPathName(wellInfo);
					item.LocalityName = _sppService.GetLocalityName(item, wellInfos);

					return item;
				}).ToArray();

				// Amounts are summed per WorkBreakdownStructure and looked up below by SppId. For
				// example, 10.5 and 2.25 give 12.75.
				var sapLocalData = CrsDataHelper.GetTableSapTransaction(db, identity).Select(f => new
				{
					f.WorkBreakdownStructure,
					f.Ammount,
				})
					.GroupBy(f => f.WorkBreakdownStructure)
					.Select(g => new
					{
						Key = g.Key,
						Ammount = g.Sum(f => f.Ammount)
					})
					.ToDictionary(f => f.Key, f => (double) f.Ammount);

				foreach (var item in result)
				{
					// An spp with no transactions gets 0.
					item.TotalAmmount = FloatHelper.Round(sapLocalData.CrsGetValueOrDefault(item.SppId, 0d), 2);
				}

				return Ok(result);
			}
		}

		[HttpGet]
		[Route("api/spp/dn7")]
		public IHttpActionResult GetDn7()
		{
			var result = _sppService.GetEntities();
			return Ok(result);
		}

		[Obsolete("Поддержка старой админки")]
		[HttpPost]
		[Route("api/{cultureName}/batch/spp")]
		public IHttpActionResult UpdateWellBatch(string cultureName, [FromBody] SppInfoBatch sppBatch)
		{
			// Older route. It forwards only ModItems to the same update logic.
			return UpdateWell(cultureName, sppBatch.ModItems);
		}

		[HttpPost]
		[Route("api/{cultureName}/spp")]
		public IHttpActionResult UpdateWell(string cultureName, [FromBody] SppInfo[] updatedSppElements)
		{
			var identity = GetIdentity();
			// Only users with the fin writer or fin manager role may save.
			if (!CrsDataHelper.IsFinWriter(identity) && !CrsDataHelper.IsFinManager(identity))
				return Unauthorized();

			using (var db = CreateDataContext())
			{
				var well2Locality = db.CRS_smb_well.Select(f => new { f.uidSmbGtm, f.uidSmbLocality })
					.Distinct()
					.ToDictionary(f => f.uidSmbGtm, f => f.uidSmbLocality);
				// A name shared by several localities picks the first; a locality without a name has no key.
				var localities = db.CRS_smb_well.Where(t => t.localityName != null).Select(t => new { t.uidSmbLocality, t.localityName })
					.Distinct()
					.ToArray();
				// The first locality met for a name wins, so names shared by several localities
				// map to one id.
				var locality2Name = localities.GroupBy(t => t.localityName)
					.ToDictionary(t => t.Key, x =>x.First().uidSmbLocality);

				db.BeginTransaction();

				foreach (var spp in updatedSppElements)
				{
					// A non-empty LocalityName missing from the dictionary makes the indexer
					// throw. A known well then overrides the name-based locality. For example,
					// name "A" plus a well in locality L gives L.
					var locId = !string.IsNullOrEmpty(spp.LocalityName) ? (Guid?)locality2Name[spp.LocalityName] : null;
					if (spp.SmbWellId != null && well2Locality.ContainsKey(spp.SmbWellId.Value))
						locId = well2Locality[spp.SmbWellId.Value];

					// A blank DepositName becomes the resolved locality's name, or an empty string
					// when no locality was found.
					var depositName = string.IsNullOrEmpty(spp.DepositName)
									? locId == null
											? String.Empty
											: localities.FirstOrDefault(t => t.uidSmbLocality == locId)?.localityName
									: spp.DepositName;

					// One lookup by sub-type name gives both the dn7 type (EnumValue) and the
					// sub-type (Id), stored below as bytes.
					var nameIdEntity = _sppService.GetEntityByName(spp.Dn7SubTypeName);
					// Matches by uidSpp. An unknown id updates no rows without raising an error.
					db.CRS_sap_spp.Where(f => f.uidSpp == spp.SppId)
						.Set(f => f.ManualDepositName, spp.ManualDepositName)
						.Set(f => f.ManualClusterName, spp.ManualClusterName)
						.Set(f => f.ManualWellName, spp.ManualWellName)
						.Set(f => f.DepositName, depositName)
						.Set(f => f.notCostSpp, spp.NotCostSpp)
						.Set(f => f.timeEditing, DateTime.Now)
						.Set(f => f.editorName, identity.Name)
						.Set(f => f.uidSmbGtm, spp.SmbWellId)
						.Set(f => f.dn7Type, (byte)nameIdEntity.EnumValue)
						.Set(f => f.dn7SubType, (byte)nameIdEntity.Id)
						.Set(f => f.uidSmbLocality, locId)
						.Set(f => f.dateExcludeFromNzs, spp.DateExcludeFromNzs)
						.Set(f => f.designSolution, spp.DesignSolution)
						.Update();
				}
				var sppIds = updatedSppElements.Select(f => f.SppId).ToArray();
				// The log entry and its flush happen before the commit, so they run even though
				// the data is not yet committed.
				CrsDataHelper.LogEvent(identity, CeresModuleId, CeresModuleName, $"Сохранение данных по скважинам: {string.Join(Environment.NewLine, sppIds)}");
				CrsDataHelper.FlushDbLog();
				db.CommitTransaction();
			}

			return Created(Request.RequestUri, "Ok");
		}

		[HttpGet]
		[Route("api/sap/classification")]
		public HttpResponseMessage GetSapClassification()
		{
			var identity = GetIdentity();
			using (var db = CrsDataHelper.CreateWellsiteContext(null))
			{
				// Builds the workbook stream for the caller's identity, then wraps it as an .xlsx
				// document response.
				var stm = CrsСтатьиЗатратЦерера.CreateUncatExcelStm(db, identity, false);
				return BaseDocumentController.CreateContentHttpResponseMessage(new CRS_doc_object() { fileType = ".xlsx", name = "Классификация затрат", frontPage = stm.ToArray() });
			}
		}
	}
}
