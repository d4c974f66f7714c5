/*
 * Serves a What's New PDF and tracks, per user and module, whether the user has seen its current
 * version. The flag endpoint compares the MD5 hash stored in the application settings with the
 * file's own hash. The content endpoint returns the file and stores its hash, so replacing the
 * file makes it show as unread again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Http;
using Crs.Db;
using crs.Helpers;
using LinqToDB;

namespace WSReport.Web.Controllers
{
	public class WhatsNewDocumentController : BaseDocumentController
	{
		#region Constants

		private const string WHATS_NEW_HASH_KEY = "whats_new_hash";
		private const string WHATS_NEW_FILE_NAME = "WhatsNew.pdf";

		#endregion

		#region API Methods

		[HttpGet]
		[Route("api/whats_new")]
		public IHttpActionResult GetWhatsNew()
		{
			var identity = GetIdentity();
			string file = GetWhatsNewFile();
			if (!File.Exists(file))
				//ознакомлен - нету файла- ничего не показываем
				return Ok(false);

			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				// The stored userName is the one the content download writes: equal to the user's name.
				string hashFromDb = db.APP_settings
					.Where(x => x.userName == identity.Name && x.uidApp == CeresModuleId && x.key == WHATS_NEW_HASH_KEY)
					.Select(x => x.contents)
					.FirstOrDefault();
				// A missing or empty stored hash means the user never downloaded the file, so it
				// is reported as new.
				if (hashFromDb == null || !hashFromDb.Any())
				{
					//hash не найден - показываем
					return Ok(true);
				}

				using (var md5 = MD5.Create())
				{
					string hashFromFile = CrsDataHelper.ComputeHashAsString(md5, File.ReadAllBytes(file));
					// A hash that differs, for example after the file is replaced, returns true
					// (show it), while an equal hash returns false.
					bool isRead = hashFromDb.SequenceEqual(hashFromFile);
					return Ok(!isRead);
				}
			}
		}

		[HttpGet]
		[Route("api/whats_new/content")]
		public HttpResponseMessage GetWhatsNewContent()
		{
			var identity = GetIdentity();
			string file = GetWhatsNewFile();
			if (!File.Exists(file))
				return new HttpResponseMessage(HttpStatusCode.NotFound);

			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				var document = new CRS_doc_object
				{
					name = "Что нового в ИС 'Церера'",
					fileType = Path.GetExtension(file),
					frontPage = File.ReadAllBytes(file)
				};
				//для того, чтоб записать в базу, что пользователь ознакомился
				//надо сгенерить хэш тек. файла и записать его в таблицу настроек
				using (var md5 = MD5.Create())
				{
					// This id is used only when no row exists yet; an update keeps the existing
					// row's dbid.
					Guid guid = Guid.NewGuid();
					string hash = CrsDataHelper.ComputeHashAsString(md5, document.frontPage);
					// Upserts on user, module and key: the first download inserts the full row,
					// and later downloads only overwrite contents with the new hash.
					db.APP_settings.InsertOrUpdate(
						() => new APP_settings() { dbid = guid, userName = identity.Name, uidApp = CeresModuleId, key = WHATS_NEW_HASH_KEY, contents = hash },
						f => new APP_settings() { contents = hash },
						() => new APP_settings() { userName = identity.Name, uidApp = CeresModuleId, key = WHATS_NEW_HASH_KEY });
				}

				return CreateContentHttpResponseMessage(document);
			}
		}

		private static string GetWhatsNewFile()
		{
			// Both endpoints read this same path, LessonsRoot/docs/WhatsNew.pdf, so their hashes
			// refer to one file.
			return Path.Combine(CrsDataHelper.LessonsRoot, "docs", WHATS_NEW_FILE_NAME);
		}

		#endregion
	}
}
