using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using crs.Api;
using Crs.Db;
using crs.Helpers;
using NLog;
using WSReport.Web.Helpers;
using ApiClientDoc = crs.Api.ClientDoc; // ClientDoc - то, что мы получаем от клиента и передаем в АЦПВ. Нельзя обьединить их имена - это сделает вывод в лог (сериализатор) кривым

namespace WSReport.Web.Controllers
{
	[Authorize]
	public class DocumentController : BaseDocumentController
	{
		#region Constants

		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		#endregion

		#region API Методы

		/// <summary> Удаление документа ПСД или РД </summary>
		[HttpDelete]
		[Route("api/document/{id:guid}")]
		public IHttpActionResult DeleteDocument(Guid id)
		{
			if (!IsAuthorized())
				return Unauthorized();

			var identity = GetIdentity();

			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				var eventBuilder = new StringBuilder();
				eventBuilder.AppendLine("Удаление документа ПСД или РД");

				// The permission check runs inside the context so that it and the delete use the
				// same database context.
				if (!DocumentHelper.CanEditOrDeleteDocument(db, identity, id))
					return Unauthorized();

				// The helper appends its own details to eventBuilder, so the log entry is built
				// before it is written.
				CrsDataHelper.DeleteDocumentById(db, id, eventBuilder);
				// Логирование удаления документа
				CrsDataHelper.LogEvent(identity, CeresModuleId, CeresModuleName, eventBuilder.ToString());
				// Сохраняем записи в БД
				CrsDataHelper.FlushDbLog();
			}

			return Ok();
		}

		/// <summary> Получение документа согласно его идентификатора </summary>
		[HttpGet]
		[Route("api/document/{id:guid}/content")]
		public HttpResponseMessage GetDocument(Guid id) =>
			IsAuthorized()
				? GetDocuments(new[] { id })
				: new HttpResponseMessage(HttpStatusCode.Unauthorized);

		/// <summary> Получение документов согласно их идентификатора </summary>
		[HttpGet]
		[Route("api/document/content")]
		public HttpResponseMessage GetDocuments([FromUri(Name = "id")]Guid[] ids)
		{
			//если переданный id это id временного джа то берем его
			ApiClientDoc tempDoc = CrsHelper.CrsGetData<ApiClientDoc>(MemoryCache.Default, CreateClientDocCacheId(ids[0]));
			// A cached upload is served before any database lookup, and no identity check is made
			// for it.
			if (tempDoc != null)
			{
				var resDoc = new CRS_doc_object
				{
					dbid = ids[0],
					name = tempDoc.name.Replace(".", ""),
					title = tempDoc.name.Replace(".", ""),
					fileType = tempDoc.ext,
					frontPage = System.Convert.FromBase64String(tempDoc.data)
				};
				// A bare extension such as "pdf" becomes ".pdf". An empty string would fail here
				// on index 0.
				if (resDoc.fileType != null && resDoc.fileType[0] != '.')
					resDoc.fileType = "." + resDoc.fileType;
				return CreateContentHttpResponseMessage(resDoc);
			}
			var identity = GetIdentity();
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				// The database branch covers only ids that are not cached uploads.
				var document = CrsDocHelper.GetDocumnetsFromDb(db, identity, ids);
				if (document == null)
				{
					return new HttpResponseMessage(HttpStatusCode.NotFound);
				}
				// The record exists but has no content, so the response is 204 rather than 404.
				if (document.frontPage == null)
				{
					return new HttpResponseMessage(HttpStatusCode.NoContent);
				}
				return CreateContentHttpResponseMessage(document);
			}
		}

		/// <summary> Получение списка документов контруктивной части скважины </summary>
		[HttpGet]
		[Route("api/well/{wellId:guid}/contract")]
		public IHttpActionResult GetWellContracts(Guid uidWell)
		{
			return InternalServerError();
		}

		[HttpPost]
		[Route("api/clientdoc")]
		public IHttpActionResult PostClientDoc(ApiClientDoc clientDoc)
		{
			_log.WriteEntry(clientDoc.FormatJson());
			if (clientDoc == null)
				return BadRequest();
			if (string.IsNullOrWhiteSpace(clientDoc.data))
				return BadRequest();
			using (var md5 = MD5.Create())
			{
				// The key comes from the content, so re-posting the same data returns the same id
				// instead of adding another entry.
				Guid idCacheKey = ComputeHashAsGuid(md5, clientDoc.data);
				// The upload stays only 30 seconds, so GetDocuments can serve it by the returned
				// id shortly after it is posted. If the key already exists, Add leaves the
				// existing entry as it is.
				MemoryCache.Default.Add(CreateClientDocCacheId(idCacheKey), clientDoc, DateTimeOffset.Now.AddSeconds(30));
				return Ok(idCacheKey);
			}
		}

		/// <summary> Создание первичного ключа для кеша </summary>
		/// <param name="guid">Идентификатор документа</param>
		/// <returns>Первичный ключ</returns>
		private static string CreateClientDocCacheId(Guid guid) => guid.ToString("N").ToLower();

		/// <summary> Создание первичного ключа для кеша </summary>
		/// <param name="hashAlgorithm">Алгоритм хеширования строки</param>
		/// <param name="strValue">Строка-значение</param>
		/// <returns>Первичный ключ</returns>
		private static Guid ComputeHashAsGuid(HashAlgorithm hashAlgorithm, string strValue)
		{
			byte[] betes = Encoding.UTF8.GetBytes(strValue);
			byte[] hash = hashAlgorithm.ComputeHash(betes);
			// MD5 always yields 16 bytes, exactly what the Guid constructor needs, so identical
			// upload data always maps to the same id.
			return new Guid(hash);
		}

		#endregion
	}
}
