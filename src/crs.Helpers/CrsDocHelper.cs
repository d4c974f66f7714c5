/*
 * Loads documents by id, keeping only those linked to a well the user may see; one requested id
 * returns that document, several return an in-memory zip of their contents.
 */
using System;
using System.Collections.Generic;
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
		/// <summary>
		/// Документ по идентификатору; по нескольким — zip найденных; только документы, привязанные к доступным скважинам;
		/// null, если ничего не найдено
		/// </summary>
		public static CRS_doc_object GetDocumnetsFromDb(CrsContext db, IIdentity identity, Guid[] ids)
		{
			var wells = db.GetTableSmbWell(identity);
			var docs = db.CRS_doc_object.Where(f => ids.Contains(f.dbid)
				&& db.CRS_document2object.Any(l => l.uidDocument == f.dbid && wells.Any(w => w.uidSmbWell == l.uidObject))).ToArray();
			if (docs.Length == 0)
			{
				return null;
			}

			// Tests the requested count: two ids with one match still produce a zip.
			if (ids.Length == 1)
			{
				return docs[0];
			}

			using (var stream = new MemoryStream())
			{
				// leaveOpen keeps the stream usable after disposing the archive, which writes the
				// zip directory before ToArray.
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					// Повторное имя получает номер: «имя (2)»
					var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					// Documents without content are skipped, so the zip may have no entries.
					foreach (var doc in docs.Where(f => f.frontPage != null))
					{
						var name = doc.name ?? doc.title ?? doc.dbid.ToString();
						var entryName = name + doc.fileType;
						for (var i = 2; !names.Add(entryName); i++)
							entryName = $"{name} ({i}){doc.fileType}";
						using (var entry = zip.CreateEntry(entryName).Open())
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
