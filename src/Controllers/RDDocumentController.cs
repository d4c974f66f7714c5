/*
 * Serves the RD document endpoints: an Excel export of the document list filtered by OData-style
 * query parameters, the list of document types with client keys, the years that have dated
 * documents, the documents of one well, and two multipart uploads. PostRd stores one sanction
 * document with its file, and PostWellDoc edits a well's project number, development date and
 * linked spp rows. Both uploads follow one shape: the form is buffered to App_Data, a step trail
 * goes into a StringBuilder, and database writes run inside a transaction. Temporary files are
 * deleted in an inner finally, and the trail and any error text are logged in an outer finally.
 */
using crs;
using Crs.Db;
using CodeJam;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using NLog;
using LinqToDB;
using WSReport.Web.Helpers;
using crs.Api;
using crs.Helpers;
using crs.reports;

namespace WSReport.Web.Controllers
{
	public class RDDocumentController : BaseDocumentController
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		[HttpGet]
		[Route("api/rd/report")]
		public HttpResponseMessage GetRdAsXls([FromUri(Name = "$filter")] string filter = null, [FromUri(Name = "$orderby")] string orderby = null, [FromUri(Name = "$top")] string top = null, [FromUri(Name = "$skip")] string skip = null)
		{
			// Combines the four raw $filter, $orderby, $top and $skip values into one query
			// string, so the options the client sent can be applied to the server-side item query.
			var queryString = CreateOdataQueryString(filter, orderby, top, skip);

			var identity = GetIdentity();
			using (CrsContext context = CrsDataHelper.CreateWellsiteContext())
			{

				// The item query is built on this context, so the sheet is produced inside the
				// using block before the context is disposed.
				var items = CrsDataHelper.GetWellDocOdataItems(context, identity, null)
					.ApplyODataQueryString(queryString)
					;

				// The report context carries the current request URL, taken from the ASP.NET
				// HttpContext, to the sheet builder.
				var rc = new CrsReportHelper.ReportContextBase()
				{
					UriBuilder = new UriBuilder(System.Web.HttpContext.Current.Request.Url),
				};

				return CreateContentHttpResponseMessage(new CRS_doc_object
				{
					fileType = ".xls",
					name = "РД",
					frontPage = CrsReportHelper.GetSimpleExcelSheet(rc, "РД", items),
				});
			}
		}

		[HttpGet]
		[Route("api/rd/doctype")]
		public IHttpActionResult GetRdDocTypes()
		{
			// Document types come from the cached table, minus those listed in PsdDocTypes, sorted
			// by their display value.
			var data = CrsDataHelper.CrsGetTableFromCache<CRS_ref_doc_type>(f => f).Where(f => !RefDocObject.PsdDocTypes.Contains(f.dbid)).OrderBy(f => f.value)
			.Select(f =>
			{
				// Four known types get fixed string keys; each result is a triple of id, display
				// value and key.
				if (f.dbid == RefDocObject.АктГорногоНадзора)
				{
					return new bf<Guid, string, string>(f.dbid, f.value, "ActGornyNadzorId");
				}

				else if (f.dbid == RefDocObject.Кс11)
				{
					return new bf<Guid, string, string>(f.dbid, f.value, "Ks11Id");
				}

				else if (f.dbid == RefDocObject.Кс14)
				{
					return new bf<Guid, string, string>(f.dbid, f.value, "Ks14Id");
				}

				else if (f.dbid == RefDocObject.Кс23)
				{
					return new bf<Guid, string, string>(f.dbid, f.value, "Ks23Id");
				}

				else
				{
					// Any other type's key is its id in "N" format, which is 32 hex digits with no
					// hyphens.
					return new bf<Guid, string, string>(f.dbid, f.value, f.dbid.ToString("N"));
				}
			}).ToArray();

			return Ok(data);
		}

		[HttpGet]
		[Route("api/rd/years")]
		public IHttpActionResult GetRdYears()
		{
			using (var context = CrsDataHelper.CreateWellsiteContext())
			{
				// ToArray runs the query for dated rows first, so taking Year and removing
				// duplicates happen in memory; three documents from two different years give two
				// entries.
				var years = CrsDataHelper.GetRdItemsQuery(context, GetIdentity(), null).Where(f => f.DocDate != null).ToArray().Select(f => f.DocDate.Value.Year).Distinct()
					.ToArray()
					;
				return Ok(years);
			}
		}

		[HttpPost]
		[Route("api/rd")]
		public async Task<IHttpActionResult> PostRd()
		{
			var identity = GetIdentity();

			// sb collects the step trail written to the log and to LogEvent; errorBuilder holds
			// only exception text.
			StringBuilder sb = new StringBuilder();

			StringBuilder errorBuilder = new StringBuilder();

			try
			{
				sb.AppendLine("Загрузка РД");
				sb.AppendFormat("Пользователь: {0}", identity.Name).AppendLine();

				// обработка post запроса
				// получение временной папки
				string fileSaveLocation = System.Web.HttpContext.Current.Server.MapPath("~/App_Data");
				// The provider writes each uploaded file part to a temporary file under App_Data
				// and keeps the plain fields in FormData.
				var provider = new MultipartFormDataStreamProvider(fileSaveLocation);
				try
				{
					await Request.Content.ReadAsMultipartAsync(provider);

					var editorName = identity.Name;
					var timeLastAccess = DateTime.Now;
					// A missing or unparsable developmentDate throws here and is turned into a 500
					// by the inner catch.
					var developmentDate = DateTime.Parse(provider.FormData["developmentDate"]);
					var wellName = provider.FormData["wellName"];
					var documentType = provider.FormData["documentType"];
					var projectNumber = provider.FormData["projectNumber"];

					// Only the first file part is passed on to be stored; any further parts are
					// only deleted in the finally.
					var fileData = provider.FileData.FirstOrDefault();

					if (string.IsNullOrWhiteSpace(wellName))
					{
						sb.AppendLine("wellName is empty");
						// Early returns still pass through both finally blocks, so temporary files
						// are removed and the trail is logged.
						return BadRequest("wellName is empty");
					}

					if (string.IsNullOrWhiteSpace(documentType))
					{
						sb.AppendLine("documentType is empty");
						return BadRequest("documentType is empty");
					}

					// When objUID is absent or not a Guid, a fresh id is generated, so the upload
					// proceeds under a new id instead of failing.
					var uidStr = provider.FormData.GetValues("objUID").CrsEmptyIfNull().FirstOrDefault();
					if (uidStr == null || !Guid.TryParse(uidStr, out var uid))
					{
						uidStr = Guid.NewGuid().ToString();
					}

					using (CrsContext context = CrsDataHelper.CreateWellsiteContext())
					{
						// Получаем права на редактирование документа с id = guid
						if (!DocumentHelper.CanEditOrDeleteDocument(context, identity, Guid.Parse(uidStr)))
						{
							sb.AppendLine("!CanEditOrDeleteDocument");
							return Unauthorized();
						}

						// wellName carries the well's Guid, not a name; if no path name comes
						// back, First throws and the inner catch answers 500.
						var wellPathName = CrsDataHelper.GetWellPathName(context, new []{Guid.Parse(wellName)}).First();
						sb.AppendLine(wellPathName);
						// documentType is used as a LIKE pattern against type names; with no match
						// idTypeDoc stays the default Guid and is passed on as is.
						var idTypeDoc = context.GetTable<CRS_ref_doc_type>().Where(f => Sql.Like(f.value, documentType)).Select(f => f.dbid).FirstOrDefault();

						// The insert sits between BeginTransaction and CommitTransaction, so it is
						// committed only when InsertSanctionDocument returns without throwing.
						context.BeginTransaction();
						DocumentHelper.InsertSanctionDocument(context, Guid.Parse(uidStr), documentType, idTypeDoc, developmentDate, projectNumber, timeLastAccess, editorName, Guid.Parse(wellName), fileData);
						context.CommitTransaction();
					}

					sb.AppendLine("Загрузка РД успешно завершена");
					return Ok();
				}
				catch (Exception ex)
				{
					// The inner catch handles failures from the multipart read onward; the outer
					// catch covers earlier steps such as MapPath or creating the provider.
					errorBuilder
						.AppendLine("Неожиданная ошибка:")
						.AppendLine(CodeJam.ExceptionExtensions.ToDiagnosticString(ex))
						;
					return InternalServerError(ex);
				}
				finally
				{
					if (provider.FileData != null)
					{
						foreach (var fileData in provider.FileData)
						{
							// Each temporary file from the multipart read is deleted, whether the
							// request succeeded or not.
							CrsHelper.SafeExecute(() => File.Delete(fileData.LocalFileName), TraceEventType.Error, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				errorBuilder
					.AppendLine("Неожиданная ошибка:")
					.AppendLine(CodeJam.ExceptionExtensions.ToDiagnosticString(ex))
					;
				return InternalServerError(ex);
			}
			finally
			{
				// Runs on every exit path, writing the trail to NLog, flushing it, then recording
				// it with the error text through LogEvent.
				CrsHelper.WriteEntry(_log, sb.ToString());
				CrsHelper.FlushLog();
				LogEvent(identity, sb.ToString(), errorBuilder.ToString());
			}
		}

		[HttpPost]
		[Route("api/welldoc")]
		public async Task<IHttpActionResult>
				PostWellDoc()
		{
			var identity = GetIdentity();


			StringBuilder sb = new StringBuilder();

			StringBuilder errorBuilder = new StringBuilder();

			try
			{
				sb.AppendLine("Изменение карточки скважины в РД");
				sb.AppendFormat("Пользователь: {0}", identity.Name).AppendLine();

				// обработка post запроса
				// получение временной папки
				string fileSaveLocation = System.Web.HttpContext.Current.Server.MapPath("~/App_Data");
				var provider = new MultipartFormDataStreamProvider(fileSaveLocation);
				try
				{
					await Request.Content.ReadAsMultipartAsync(provider);

					// wellName again carries a Guid; Guid.Parse below throws on anything else,
					// which ends in a 500.
					var wellIdStr = provider.FormData["wellName"];
					var projectNumberStr = provider.FormData["projectNumber"];
					var developmentDateStr = provider.FormData["dataVvodaVOsnovnyeFondy"];

					using (CrsContext context = CrsDataHelper.CreateWellsiteContext())
					{
						var wellId = Guid.Parse(wellIdStr);
						// Карточку меняет только тот, кому видна скважина
						if (!DomainQueryHelper.GetTableSmbWell(context, identity).Any(f => f.uidSmbWell == wellId))
						{
							sb.AppendLine("!CanEditWell");
							return Unauthorized();
						}
						var wellPathName = CrsDataHelper.GetWellPathName(context, new[] { wellId }).First();
						sb.AppendLine(wellPathName);

						// One timestamp is shared by the project number and date update of the
						// well row.
						var currTime = DateTime.Now;

						context.BeginTransaction();

						// `Номер проекта`, `Обеспечение первичного ввода в основные фонды`
						if (!string.IsNullOrWhiteSpace(projectNumberStr) || !string.IsNullOrWhiteSpace(developmentDateStr))
						{
							// The update is built up step by step: timeEditing and editorName are
							// always set, and each field is added only when its form value is
							// non-blank, so a blank value never clears a stored one.
							var updatableItem = context.GetTable<CRS_smb_well>()
								.Where(f => f.uidSmbWell == wellId)
								.Set(f => f.timeEditing, currTime)
								.Set(f => f.editorName, identity.Name)
								;

							if (!string.IsNullOrWhiteSpace(projectNumberStr))
							{
								updatableItem = updatableItem.Set(f => f.projectNumber, projectNumberStr);
							}


							if (!string.IsNullOrWhiteSpace(developmentDateStr))
							{
								updatableItem = updatableItem.Set(f => f.dataVvodaVOsnovnyeFondy, DateTime.Parse(developmentDateStr));
							}

							updatableItem.Update();
						}

						// spp

						var sppPropName = provider.FormData.AllKeys.FirstOrDefault(f => f.Equals("spp", StringComparison.InvariantCultureIgnoreCase));

						// The spp key is matched case-insensitively; when the form has no such
						// key, the spp links and isSapCodeManualSet are left untouched.
						if (!string.IsNullOrWhiteSpace(sppPropName))
						{
							var sppValue = provider.FormData[sppPropName];
							// A present but blank spp value detaches every spp row linked to this
							// well and marks those rows as not manually set.
							if (string.IsNullOrWhiteSpace(sppValue))
							{
								context.GetTable<CRS_sap_spp>()
									.Where(f => f.uidSmbGtm == wellId)
									.Set(f => f.uidSmbGtm, (Guid?)null)
									.Set(f => f.timeEditing, DateTime.Now)
									.Set(f => f.editorName, identity.Name)
									.Set(f => f.manualSmbWell, false)
									.Update()
									;
							}
							else
							{
								// The value may list several spp ids separated by '|' or ';', with
								// duplicates dropped ignoring case: "A|b;a" yields "A" and "b".
								var sppArr = sppValue.Split('|', ';').Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();

								// Each listed spp row is linked to this well, marked manual and
								// given notCostSpp false; rows linked earlier but not listed keep
								// their link.
								context.GetTable<CRS_sap_spp>()
									.Where(f => sppArr.Contains(f.uidSpp))
									.Set(f => f.uidSmbGtm, (Guid?)wellId)
									.Set(f => f.notCostSpp, false)
									.Set(f => f.timeEditing, DateTime.Now)
									.Set(f => f.editorName, identity.Name)
									.Set(f => f.manualSmbWell, true)
									.Update()
									;
							}

							// The well's isSapCodeManualSet mirrors whether a non-blank spp value
							// was sent.
							context.GetTable<CRS_smb_well>()
								.Where(f => f.uidSmbWell == wellId)
								.Set(f => f.isSapCodeManualSet, !string.IsNullOrWhiteSpace(sppValue))
								.Update()
								;
						}

						// All well and spp updates are committed together here.
						context.CommitTransaction();
					}

					sb.AppendLine("Изменение карточки скважины в РД успешно завершена");
					return Ok();
				}
				catch (Exception ex)
				{
					errorBuilder
						.AppendLine("Неожиданная ошибка:")
						.AppendLine(ex.ToString())
						;
					return InternalServerError(ex);
				}
				finally
				{
					if (provider.FileData != null)
					{
						foreach (var fileData in provider.FileData)
						{
							CrsHelper.SafeExecute(() => File.Delete(fileData.LocalFileName), TraceEventType.Error, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				errorBuilder
					.AppendLine("Неожиданная ошибка:")
					.AppendLine(ex.ToString())
					;
				return InternalServerError(ex);
			}
			finally
			{
				CrsHelper.WriteEntry(_log, sb.ToString());
				CrsHelper.FlushLog();
				LogEvent(identity, sb.ToString(), errorBuilder.ToString());
			}
		}

		[HttpGet]
		[Route("api/well/{uidWell:guid}/rd")]
		public IHttpActionResult GetWellRd(Guid uidWell)
		{
			// Uses CreateDataContext, unlike the other actions, and passes the route's uidWell
			// where GetRdYears passes null.
			using (var context = CreateDataContext())
			{
				var rdItems = CrsDataHelper.GetRdItemsQuery(context, GetIdentity(), uidWell);

				return Ok(rdItems.ToArray());
			}
		}
	}
}
