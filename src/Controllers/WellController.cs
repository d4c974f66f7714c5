/*
 * Serves the well controller's authorized Web API: company structure lookups, fixed reference
 * lists, the typed snapshots (data types 8, 9 and 10) that wrap a JSON-ready tree in ApiResult,
 * and POST endpoints that save edited well data. Read endpoints open a per-request CrsContext,
 * filter rows through the user's ACL from DomainQueryHelper, and shape results as operator,
 * locality, cluster and well hierarchies. Write endpoints load OIS wells, open a transaction and
 * run UpdateSmbWell for each WellInfo, which limits its changes to wells visible to the identity.
 * ActiveWellWorkIds defines "currently drilling" for both the active count and data type 8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using CodeJam;
using CodeJam.Collections;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using LinqToDB;
using LinqToDB.Data;
using NLog;
using WSReport.Web.Model;
using WSReport.Web.Resources;
using UidType = System.Guid;

namespace WSReport.Web.Controllers
{
	[Authorize]
	public partial class WellController : BaseApiController
	{
		/// <summary>
		/// Shared by every action of this partial class, including the analytics endpoints in the
		/// other file.
		/// </summary>
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		[HttpGet]
		[Route("api/{cultureName}/company")]
		public IHttpActionResult GetCompanies(string cultureName)
		{
			// IsAuthorized is checked on top of the class-level [Authorize]; a false result
			// returns 401 before any database context is opened.
			if (!IsAuthorized())
				return Unauthorized();
			using (var ctx = CreateDataContext())
			{
				var companies = CrsDataHelper.GetCompanies(ctx);
				return Ok(companies);
			}
		}

		[HttpGet]
		[Route("api/{cultureName}/company_structure")]
		public IHttpActionResult GetCompanyStructure(string cultureName)
		{
			if (!IsAuthorized())
				return Unauthorized();

			using (var ctx = CreateDataContext())
			{
				// Guid ids and parents are turned into strings for CompanyStructure, and uidType
				// is copied as is. ToArray runs the query while ctx is still open, before the
				// using block disposes it.
				var result = CrsDataHelper
					.GetCompanyStructure(ctx, GetIdentity())
					.Select(sw => new CompanyStructure
					{
						dbid = sw.dbid.ToString(),
						name = sw.name,
						uidParent = sw.uidParent.ToString(),
						uidType = sw.uidType,
					})
					.ToArray();
				return Ok(result);
			}
		}

		[HttpGet]
		[Route("api/datatype_10")]
		public IHttpActionResult GetDatatype10()
		{
			// The identity is read before the context opens and drives the ACL filtering inside
			// InternalGetDataType10.
			var identity = GetIdentity();
			using (var ctx = CreateDataContext())
			{
				var model = InternalGetDataType10(identity, ctx);
				return Ok(model);
			}
		}

		[HttpGet]
		[Route("api/datatype_8")]
		public IHttpActionResult GetDatatype8()
		{
			var identity = GetIdentity();
			using (var ctx = CreateDataContext())
			{
				var model = InternalGetDataType8(identity, ctx);
				return Ok(model);
			}
		}

		[HttpGet]
		[Route("api/active-wells-count")]
		public IHttpActionResult GetActiveWellsCount()
		{
			// Any exception while counting is logged and returned as a 500 response carrying the
			// exception, instead of propagating to the framework.
			try
			{
				using (var ctx = CreateDataContext())
				{
					var count = ActiveWellsCount(ctx);
					return Ok(count);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return InternalServerError(ex);
			}
		}

		[HttpGet]
		[Route("api/datatype_9")]
		public IHttpActionResult GetDatatype9()
		{
			try
			{
				var identity = GetIdentity();
				using (var ctx = CreateDataContext())
				{
					var model = InternalGetDataType9(identity, ctx);
					return Ok(model);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return InternalServerError(ex);
			}
		}

		internal static int ActiveWellsCount(CrsContext ctx)
		{
			// Distinct is needed because the join with CRS_smb_well can yield one row per matching
			// smb record; a work with two smb rows that are both in drilling counts once.
			return ActiveWellWorkIds(ctx)
				.Distinct()
				.Count();
		}

		/// <summary>Работы на скважинах участвующих ДЗО, которые сейчас в бурении</summary>
		private static IQueryable<Guid> ActiveWellWorkIds(CrsContext ctx)
		{
			// A work is active when its operator's company is a direct child of RootCompany, the
			// operator is in IncludedSmbDzo, drilling began strictly before now, and the actual
			// end is either null or after now. Example: a start yesterday with a null end is
			// active, while an end one hour ago is not. The result stays an IQueryable, so callers
			// compose it into their own queries and nothing runs until they enumerate.
			return ctx.wsr_well_work
				.Join(ctx.CRS_smb_well, ww => ww.dbid, f => f.uidSmbGtm, (ww, smbw) => new {ww, smbw})
				.Where(h1 => h1.ww.@operator.company.uidParent == CrsDataHelper.RootCompany)
				.Where(h1 => CrsDataHelper.IncludedSmbDzo.Contains(h1.ww.@operator.dbid))
				.Where(h1 => h1.smbw.drillBeginActual < DateTime.Now)
				.Where(h1 => h1.smbw.drillEndActual == null || h1.smbw.drillEndActual > DateTime.Now)
				.Select(h => h.ww.dbid);
		}

		private const string StrВБурении = "В бурении";
		private const string StrВмр = "ВМР";
		private const string StrЗаконченные = "Законченные";

		/// <summary>
		/// Builds one ApiResult per operator for the works the user's ACL allows. Its tree lists
		/// localities, and under each locality both clusters and standalone wells. Drilling dates
		/// are not joined in SQL; they come from an in-memory map of ACL-filtered smb wells.
		/// </summary>
		internal static ApiResult[] InternalGetDataType9(IIdentity identity, CrsContext ctx)
		{
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
			var gtms = DomainQueryHelper.FilterByAcl(ctx.wsr_well_work, acl);
			// Only smb wells with an actual drilling start are kept. DistinctBy leaves one row per
			// uidSmbGtm, so ToDictionary below does not meet a duplicate key.
			var smbWells = DomainQueryHelper
				.FilterByAcl(ctx.CRS_smb_well, acl)
				.Where(s => s.drillBeginActual != null)
				.Select(s => s)
				.DistinctBy(s => s.uidSmbGtm);
			Log.Debug(smbWells);
			// The map is loaded fully into memory; works without an entry get null drilling dates
			// through GetValueOrDefault.
			var drillBeginEndMap = smbWells.ToDictionary(f => f.uidSmbGtm);
			// Same operator rule as ActiveWellWorkIds but without the date conditions, ordered by
			// operator num so the in-memory grouping keeps that order.
			var cn = gtms
				.Where(f => f.@operator.company.uidParent == CrsDataHelper.RootCompany)
				.Where(f => CrsDataHelper.IncludedSmbDzo.Contains(f.@operator.dbid))
				.OrderBy(f => f.@operator.num);
			// The projection runs in SQL up to AsEnumerable; the date lookup, grouping and
			// formatting run in memory. uidGeoTarget and grpType are emitted as the constant 0.
			// Only works with a drilling start appear: those with isCluster go under their
			// cluster, clusters sorted by their latest start descending, and the rest go to the
			// locality's own wells list, newest first. A locality whose works have no start date
			// still appears, with empty lists. Dates are formatted as dd.MM.yyyy.
			var result =
				from gtm in cn.Select(f => new
					{
						gtmId = f.dbid,
						dzoId = f.@operator.dbid, dzoName = f.@operator.company.name, dzoFullName = f.@operator.company.fullName,
						uidLocality = f.well.well_cluster.uidLocality, localityName = f.well.well_cluster.locality.name,
						uidCluster = f.well.uidCluster, clusterName = f.well.well_cluster.name, isCluster = f.well.well_cluster.isCluster,
						gtmName = f.well_phase.name,
						drillType = f.well_phase.uidType,
						categoryType = f.well_phase.uidCategory,
						profileType = f.well_phase.uidType,
						uidGeoTarget = 0,
						grpType = 0,
						withPilot = f.well_phase.drill_schema.pilotCount > 0,
					})
					.AsEnumerable()
					.Select(f => new
					{
						f.gtmId,
						f.dzoId, f.dzoName, f.dzoFullName,
						f.uidLocality, f.localityName,
						f.uidCluster, f.clusterName, f.isCluster,
						f.gtmName,
						f.drillType,
						f.categoryType,
						f.profileType,
						f.uidGeoTarget,
						f.grpType,
						f.withPilot,
						drillBeginActual = drillBeginEndMap.GetValueOrDefault(f.gtmId)?.drillBeginActual,
						drillEndActual = drillBeginEndMap.GetValueOrDefault(f.gtmId)?.drillEndActual,
					})
					.ToLookup(f => new {f.dzoId, f.dzoName, f.dzoFullName})
					.Select(dzo => new
					{
						objUID = dzo.Key.dzoId.ToString().ToUpperInvariant(),
						dzoName = dzo.Key.dzoName,
						dzoFullName = dzo.Key.dzoFullName,
						localities = dzo
							.ToLookup(f => new {f.uidLocality, f.localityName})
							.AsEnumerable()
							.Select(fld => new
							{
								objUID = fld.Key.uidLocality.ToString().ToUpperInvariant(),
								localityName = fld.Key.localityName,
								clusters = fld
									.Where(f => f.isCluster)
									.Where(f => f.drillBeginActual.HasValue)
									.ToLookup(f => new {f.uidCluster, f.clusterName})
									.OrderByDescending(g => g.Max(f => f.drillBeginActual))
									.Select(wc => new
									{
										objUID = wc.Key.uidCluster.ToString().ToUpperInvariant(),
										clusterName = wc.Key.clusterName,
										wells = wc
											.Where(f => f.isCluster)
											.OrderByDescending(f => f.drillBeginActual)
											.Select(iGtm => new
											{
												gtmUid = iGtm.gtmId.ToString().ToUpperInvariant(),
												gtmName = iGtm.gtmName,
												categoryType = iGtm.categoryType,
												drillType = iGtm.drillType,
												grpType = iGtm.grpType,
												profileType = iGtm.profileType,
												withPilot = iGtm.withPilot,
												drillBeginActual = iGtm.drillBeginActual == null ? null : iGtm.drillBeginActual.Value.ToString("dd.MM.yyyy"),
												drillEndActual = iGtm.drillEndActual == null ? null : iGtm.drillEndActual.Value.ToString("dd.MM.yyyy"),
											}).ToArray()
									})
									.ToArray(),
								wells = fld
									.Where(f => !f.isCluster)
									.Where(f => f.drillBeginActual.HasValue)
									.OrderByDescending(f => f.drillBeginActual)
									.Select(iGtm => new
									{
										gtmUid = iGtm.gtmId.ToString().ToUpperInvariant(),
										gtmName = iGtm.gtmName,
										categoryType = iGtm.categoryType,
										drillType = iGtm.drillType,
										grpType = iGtm.grpType,
										profileType = iGtm.profileType,
										withPilot = iGtm.withPilot,
										drillBeginActual = iGtm.drillBeginActual == null ? null : iGtm.drillBeginActual.Value.ToString("dd.MM.yyyy"),
										drillEndActual = iGtm.drillEndActual == null ? null : iGtm.drillEndActual.Value.ToString("dd.MM.yyyy"),
									}).ToArray()
							}).ToArray()
					})
					.ToLookup(f => f.objUID)
				select new ApiResult()
				{
					// The outer lookup keys on objUID, which is already one per operator, so each
					// result holds a one-element json array. data_id is the upper-case operator
					// id, and changeTime and year are read from the clock for each result.
					data_id = gtm.Key.ToString().ToUpperInvariant(), data_type = 9,
					json = gtm.ToArray(), changeTime = DateTime.Now, year = DateTime.Now.Year,
				};
			return result.ToArray();
		}

		internal static ApiResult[] InternalGetDataType8(IIdentity identity, CrsContext ctx)
		{
			// Скважины в бурении сейчас, по правилу ActiveWellsCount, в доступных пользователю ДЗО
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
			// now is captured once, so every ApiResult of one call shares the same changeTime and
			// year.
			var now = DateTime.Now;
			// active is not executed here; Contains turns it into a subquery of the wells query
			// below.
			var active = ActiveWellWorkIds(ctx);
			// The join with CRS_smb_well can repeat a work, so DistinctBy after AsEnumerable keeps
			// the first row per gtmId in memory, still in operator num order.
			var wells = DomainQueryHelper.FilterByAcl(ctx.wsr_well_work, acl)
				.Where(ww => active.Contains(ww.dbid))
				.Join(ctx.CRS_smb_well, ww => ww.dbid, f => f.uidSmbGtm, (ww, smbw) => new {ww, smbw})
				.OrderBy(h => h.ww.@operator.num)
				.Select(h => new
				{
					gtmId = h.ww.dbid, gtmName = h.ww.well_phase.name,
					dzoId = h.ww.@operator.dbid, dzoName = h.ww.@operator.company.name, dzoFullName = h.ww.@operator.company.fullName,
					uidLocality = h.ww.well.well_cluster.uidLocality, localityName = h.ww.well.well_cluster.locality.name,
					uidCluster = h.ww.well.uidCluster, clusterName = h.ww.well.well_cluster.name,
					h.smbw.drillBeginActual,
				})
				.AsEnumerable()
				.DistinctBy(f => f.gtmId);
			// GroupBy keeps first-seen order, so operators come out by num. Unlike type 9, every
			// well sits under a cluster group keyed by uidCluster and clusterName, with no
			// separate standalone list, and a null drillBeginActual is emitted as null.
			return wells
				.GroupBy(f => new {f.dzoId, f.dzoName, f.dzoFullName})
				.Select(dzo => new ApiResult
				{
					data_id = dzo.Key.dzoId.ToString().ToUpperInvariant(), data_type = 8,
					json = new[]
					{
						new
						{
							// Ids are upper-cased Guid strings, matching data_id of the same
							// result.
							objUID = dzo.Key.dzoId.ToString().ToUpperInvariant(),
							dzoName = dzo.Key.dzoName,
							dzoFullName = dzo.Key.dzoFullName,
							localities = dzo.GroupBy(f => new {f.uidLocality, f.localityName}).Select(fld => new
							{
								objUID = fld.Key.uidLocality.ToString().ToUpperInvariant(),
								localityName = fld.Key.localityName,
								clusters = fld.GroupBy(f => new {f.uidCluster, f.clusterName}).Select(wc => new
								{
									objUID = wc.Key.uidCluster.ToString().ToUpperInvariant(),
									clusterName = wc.Key.clusterName,
									wells = wc.OrderByDescending(f => f.drillBeginActual).Select(iGtm => new
									{
										gtmUid = iGtm.gtmId.ToString().ToUpperInvariant(),
										gtmName = iGtm.gtmName,
										drillBeginActual = iGtm.drillBeginActual?.ToString("dd.MM.yyyy"),
									}).ToArray()
								}).ToArray()
							}).ToArray()
						}
					},
					changeTime = now, year = now.Year,
				})
				.ToArray();
		}

		private static Dictionary<string, CRS_ois_well> GetOisWells(CrsContext ctx)
		{
			// Reads wellId and the date columns of every CRS_ois_well row into a dictionary keyed
			// by wellId; ToDictionary throws if two rows share a wellId.
			var oisWells = ctx.CRS_ois_well
				.Select(f => new CRS_ois_well()
				{
					wellId = f.wellId,
					explorationTimeBegin = f.explorationTimeBegin,
					explorationTimeEnd = f.explorationTimeEnd,
					vnrTimeBegin = f.vnrTimeBegin,
					vnrTimeEnd = f.vnrTimeEnd,
					enterDate = f.enterDate
				})
				.ToDictionary(f => f.wellId, f => f);
			return oisWells;
		}

		/// <summary>
		/// Applies one WellInfo inside the caller's transaction in this order: NSI well link,
		/// complex plans, drill type, then the smb_well fields. Each step is limited to
		/// visibleWells. The NSI link is set only when NsiWell is not blank and the PhaseId work is
		/// visible. Complexes are inserted with all fields, but an existing complex gets only its
		/// begin and end times updated.
		/// </summary>
		private static void UpdateSmbWell(CrsContext ctx, IIdentity identity, WellInfo wi, IDictionary<string, CRS_ois_well> oisWells)
		{
			// Скважины, доступные пользователю: только их данные и меняются
			var visibleWells = DomainQueryHelper.GetTableSmbWell(ctx, identity);
			// Update nsi_well
			if (!string.IsNullOrWhiteSpace(wi.NsiWell))
				ctx
					.GetTable<CRS_nsi_well>()
					.Where(f => f.Code == wi.NsiWell && visibleWells.Any(w => w.uidSmbGtm == wi.GtmId.PhaseId))
					.Update(f => new CRS_nsi_well()
					{
						editorName = identity.Name,
						timeEditing = DateTime.Now,
						uidSmbObject = wi.GtmId.WellId,
					});
			// Insert or update complex plans
			foreach (var complex in wi.Complexis.Where(c => visibleWells.Any(w => w.uidSmbGtm == c.UidWell)))
				ctx.GetTable<wsr_complex>()
					.InsertOrUpdate(() => new wsr_complex
					{
						dbid = complex.UidComplex,
						uidWellPhase = complex.UidWell,
						uidType = complex.RefComplex,
						timeBegin = complex.TimeBegin,
						timeEnd = complex.TimeEnd,
					},
						f => new wsr_complex
						{
							timeBegin = complex.TimeBegin,
							timeEnd = complex.TimeEnd,
						});
			// Update drill type
			var drillType = wi.DrillTarget == strings.DrillType_Prb
				? DrillTypeEnum.DrillCluster
				: wi.DrillTarget == strings.DrillType_Zbs
					? DrillTypeEnum.Embankment
					: DrillTypeEnum.Well;
			// drillType is mapped from DrillTarget: the Prb resource string gives DrillCluster,
			// the Zbs string gives Embankment, and anything else gives Well. This update touches
			// rows only when the stored drillType differs. The full smb_well update that follows
			// writes drillType again, with the editor name, edit time and every listed WellInfo
			// field, for the same PhaseId.
			visibleWells.Where(f => f.uidSmbGtm == wi.GtmId.PhaseId && f.drillType != (int) drillType)
				.Set(f => f.drillType, (int) drillType)
				.Update();
			// Update smb_well
			visibleWells
				.Where(f => f.uidSmbGtm == wi.GtmId.PhaseId)
				.Update(f => new CRS_smb_well
				{
					editorName = identity.Name,
					timeEditing = DateTime.Now,
					isEnergyStandalone = wi.IsEnergyStandalone,
					isRoadStandalone = wi.IsRoadStandalone,
					vmrOpsCount = wi.VmrOpsCount,
					underDrillRig = wi.UnderRig,
					grpCount = wi.GrpCount,
					drillType = (int) drillType,
					uidGeoTarget = (int) wi.GeoTarget,
					uidNsi = wi.NsiWell,
					uidProduction = wi.OisId,
					isOisCodeManualSet = wi.IsOisManualSet,
					vmrDemontageCountActual = wi.VmrDemontageCountActual,
					vmrMobilizationCountActual = wi.VmrMobilizationCountActual,
					vmrMontageCountActual = wi.VmrMontageCountActual,
					vmrPeredvizkiCountActual = wi.VmrPeredvizkiCountActual,
					vmrPereezdCountActual = wi.VmrPereezdCountActual,
					vmrPrimaryMontageCountActual = wi.VmrPrimaryMontageCountActual,
					dataVvodaVOsnovnyeFondy = wi.EnterOfDate,
				});
		}

		/// <summary>
		/// Envelope for the data_type snapshots: json holds the anonymous-type tree that is
		/// serialized in the response, and data_id is the upper-case id of the root object of that
		/// tree.
		/// </summary>
		internal class ApiResult
		{
			public object json { get; set; }
			public DateTime changeTime { get; set; }
			public int year { get; set; }
			public int hashValue { get; set; }
			public Guid? rootUID { get; set; }
			public string data_id { get; set; }
			public int data_type { get; set; }
		}

		[HttpGet]
		[Route("api/{cultureName}/usoi/company_structure")]
		public IHttpActionResult GetUsoiCompanyStructure(string cultureName)
		{
			if (!IsAuthorized())
				return Unauthorized();

			// The USOI structure is read from UsoiCodes.xls in the app domain DataDirectory, not
			// from the database, so no context is opened. The Select is lazy and is enumerated
			// when the response is serialized.
			var filePath = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "UsoiCodes.xls");
			var csCodes = CrsIntegrationHelper.GetUsoiCompanyStructure(filePath);
			var structures = csCodes.Select(f => new CompanyStructure
			{
				dbid = f.Dbid,
				name = f.Name,
				uidParent = f.UidParent,
				uidType = f.UidType,
			});
			return Ok(structures);
		}

		[HttpPost]
		[Route("api/{cultureName}/well")]
		public IHttpActionResult UpdateWell(string cultureName, [FromBody] WellInfo wi)
		{
			var identity = GetIdentity();
			using (var ctx = CreateDataContext())
			{
				// OIS wells are loaded before the transaction begins. The update commits only if
				// UpdateSmbWell returns normally; an exception leaves it uncommitted when the
				// context is disposed.
				var oisWells = GetOisWells(ctx);
				ctx.BeginTransaction();
				UpdateSmbWell(ctx, identity, wi, oisWells);
				ctx.CommitTransaction();
			}

			// Answers 201 Created with the request URI as location and the string "Ok" as body.
			return Created(Request.RequestUri, "Ok");
		}

		[HttpPost]
		[Route("api/{cultureName}/batch/well")]
		public IHttpActionResult UpdateWell(string cultureName, [FromBody] WellInfoBatch batch)
		{
			var identity = GetIdentity();
			using (var ctx = CreateDataContext())
			{
				var oisWells = GetOisWells(ctx);
				ctx.BeginTransaction();
				// All ModItems share one transaction, so an exception in any item stops the
				// request before the commit.
				foreach (var wi in batch.ModItems)
					UpdateSmbWell(ctx, identity, wi, oisWells);

				// Only items with both NSI and USOI locality codes are kept, and Distinct removes
				// repeated pairs. For example, three items with the same pair give one update. Two
				// USOI codes for one NSI code give two updates, and the one that comes later in
				// the array is applied last.
				var toUpdateAssignment = batch.ModItems
					.Where(f => !string.IsNullOrWhiteSpace(f.NsiLocality) && !string.IsNullOrWhiteSpace(f.UsoiLocality))
					.Select(f => new {f.NsiLocality, f.UsoiLocality})
					.Distinct()
					.ToArray();
				for (var i = 0; i < toUpdateAssignment.Length; i++)
				{
					var p = toUpdateAssignment[i];
					// Sets uidUsoi on every CRS_nsi_field row with that Code.
					ctx.GetTable<CRS_nsi_field>()
						.Where(f => f.Code == p.NsiLocality)
						.Set(f => f.uidUsoi, p.UsoiLocality)
						.Update();
				}

				// The well path names of all submitted items are joined by newlines into one audit
				// event. The log is flushed before CommitTransaction is called.
				var updated = CrsDataHelper.GetWellPathName(ctx, batch.ModItems.Select(f => f.GtmId.WellId).ToArray());
				CrsDataHelper.LogEvent(identity, BaseApiController.CeresModuleId, BaseApiController.CeresModuleName, "Сохранение данных по скважинам: " + string.Join(Environment.NewLine, updated));
				CrsDataHelper.FlushDbLog();
				ctx.CommitTransaction();
			}

			return Created(Request.RequestUri, "Ok");
		}

		internal static ApiResult InternalGetDataType10(IIdentity identity, CrsContext ctx)
		{
			// Builds a single ApiResult for RootCompany: its name and full name, with sub listing
			// the operators whose company is a direct child of the root, ACL-filtered by operator
			// dbid and ordered by num.
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
			var rootId = CrsDataHelper.RootCompany.ToString().ToUpperInvariant();
			// Name and full name come from two separate queries. SingleOrDefault gives null if the
			// root row is missing and throws if more than one row matches.
			var rootName = ctx.REF_company
				.SingleOrDefault(f => f.dbid == CrsDataHelper.RootCompany)?.name;
			var rootFullName = ctx.REF_company
				.SingleOrDefault(f => f.dbid == CrsDataHelper.RootCompany)?.fullName;
			var query = DomainQueryHelper.FilterByAcl(ctx.REF_operator
					.Where(f => f.company.uidParent == CrsDataHelper.RootCompany), acl, f => f.dbid)
				.OrderBy(f => f.num);
			// ToArray below runs this query while ctx is still open; sub ids are upper-case Guid
			// strings, like gguid.
			var child = query.Select(f => new {objUID = f.dbid.ToString().ToUpperInvariant(), f.company.name, fullName = f.company.fullName});
			var result = new
			{
				gguid = rootId,
				name = rootName,
				fullName = rootFullName,
				sub = child.ToArray()
			};

			return new ApiResult()
			{
				data_id = CrsDataHelper.RootCompany.ToString().ToUpperInvariant(), data_type = 10,
				json = result,
				changeTime = DateTime.Now,
				year = DateTime.Now.Year,
			};
		}

		[HttpGet]
		[Route("api/ref_attribute")]
		public IHttpActionResult GetRefAttribute()
		{
			// RefAttributes comes straight from CrsWellHelperEx, with no database context or
			// identity.
			var refAttributes = CrsWellHelperEx.RefAttributes;
			return Ok(refAttributes);
		}

		[HttpGet]
		[Route("api/ref_data")]
		public IHttpActionResult GetRefData()
		{
			var refAttributes = CrsWellHelperEx.RefAttributes;
			// Fixed lookup lists are returned together with refAttributes. refData1 and refData3
			// use numeric ids, and refData2 uses Guid strings.
			var refData1 = new[]
			{
				new {id = 1, name = "dashboard"},
				new {id = 2, name = "Данные по объекту"},
				new {id = 3, name = "Договора"},
				new {id = 9, name = "Структура ДО"},
				new {id = 10, name = "Структура PELDEREN"},
				new {id = 4, name = "ПСД"},
				new {id = 5, name = "РД"},
				new {id = 6, name = "Данные по подрядчикам"}
			};
			var refData2 = new[]
			{
				new {uid = "B2C8B391-56A2-4F1D-9DF7-555F37874271", name = "Индивидуальный проект"},
				new {uid = "3DCFFC1D-3FC4-4EF2-8626-E4C3D613A321", name = "Групповой проект"},
				new {uid = "39075B74-48A8-4F46-916B-AF8F8373144B", name = "ГлавГосЭкспертиза"},
				new {uid = "C65C1F2A-CB07-4BBB-9DB4-E75876B1BDAE", name = "КС-11"},
				new {uid = "FB4C4A9A-8A5B-4C33-BE88-7FADDF8D19E3", name = "КС-23"},
				new {uid = "7FE4EF31-B64E-4B85-882E-AD0A6AC38FC9", name = "КС-14"},
				new {uid = "ADEE0339-E0B0-4034-8342-83378BA8147B", name = "Акт горного надзора"},
				new {uid = "67BDC351-9298-496E-A432-0D0814871CEE", name = "Экол. экспертиза"},
				new {uid = "F9BF0DE4-DA4F-42F4-845E-FACECDCBBDD7", name = "Пром. экспертиза"}
			};
			var refData3 = new[]
			{
				new {id = 22, name = "Нормализация диам.скв."},
				new {id = 23, name = "КНБК"},
				new {id = 28, name = "Наращивание"},
				new {id = 51, name = "Мех.бурение"},
				new {id = 73, name = "Цементирование"},
				new {id = 158, name = "СПО"},
				new {id = 15801, name = "Подъем бурильного инструмента"},
				new {id = 15802, name = "Спуск бурильного инструмента"},
				new {id = 238, name = "Промывка, ОБР"},
				new {id = 269, name = "Вспом.работы при бурении"},
				new {id = 280, name = "Спуск обсадной колонны"},
			};
			return Ok(new {refAttributes, refData1, refData2, refData3});
		}
	}
}
