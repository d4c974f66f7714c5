using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using Crs.Db;

namespace crs.Helpers
{
	/// <summary>Чтение документов из БД</summary>
	public static class CrsDocHelper
	{
		/// <summary>Документ по идентификатору; по нескольким — zip найденных; null, если ничего не найдено</summary>
		public static CRS_doc_object GetDocumnetsFromDb(CrsContext db, IIdentity identity, Guid[] ids)
		{
			var docs = db.CRS_doc_object.Where(f => ids.Contains(f.dbid)).ToArray();
			if (docs.Length == 0)
			{
				return null;
			}

			if (ids.Length == 1)
			{
				return docs[0];
			}

			using (var stream = new MemoryStream())
			{
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					foreach (var doc in docs.Where(f => f.frontPage != null))
					{
						using (var entry = zip.CreateEntry((doc.name ?? doc.title ?? doc.dbid.ToString()) + doc.fileType).Open())
						{
							entry.Write(doc.frontPage, 0, doc.frontPage.Length);
						}
					}
				}

				return new CRS_doc_object { name = "Документы", fileType = ".zip", frontPage = stream.ToArray() };
			}
		}
	}
}
