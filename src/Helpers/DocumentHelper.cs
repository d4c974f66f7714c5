/*
 * Decides edit rights on ПСД/РД documents and stores uploaded РД documents with their well links.
 * CanEditOrDeleteDocument checks admin first, then an unknown document, then the uploader name,
 * then company access over every well linked to the document. InsertSanctionDocument upserts the
 * document row and adds the sanction row and well link only when absent, so repeating a call for
 * the same document and well adds no duplicates.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using Crs.Db;
using crs.Helpers;
using LinqToDB;

namespace WSReport.Web.Helpers
{
	/// <summary>Документы ПСД/РД: права на изменение и сохранение загруженного документа</summary>
	internal static class DocumentHelper
	{
		/// <summary>Может ли пользователь изменять или удалять документ docId (новый документ — по правам на создание)</summary>
		public static bool CanEditOrDeleteDocument(CrsContext db, IIdentity identity, Guid docId)
		{
			if (CrsDataHelper.IsAdmin(identity))
			{
				return true;
			}

			var doc = db.CRS_doc_object.Where(f => f.dbid == docId).Select(f => new { f.uploaderName }).FirstOrDefault();
			if (doc == null)
			{
				return CrsDataHelper.GetRolesForUser(identity).Any();
			}

			// Names that differ only in letter case count as the same uploader.
			if (string.Equals(doc.uploaderName, identity.Name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// Пользователь видит компании всех скважин документа
			var companies = (from l in db.CRS_document2object
							 join w in db.CRS_smb_well on l.uidObject equals w.uidSmbWell
							 where l.uidDocument == docId
							 select w.uidSmbCompany)
				.Distinct()
				.ToArray();
			var acl = DomainQueryHelper.GetUserAcl(db, identity);
			// With no linked wells the array is empty and the result is false; All alone would
			// return true on an empty set.
			return companies.Any() && companies.All(acl.Allows);
		}

		/// <summary>Сохранить загруженный документ РД (fileData может быть null) и привязать его к скважине; выполняется в транзакции вызывающего</summary>
		public static void InsertSanctionDocument(CrsContext db, Guid docId, string documentType, Guid idTypeDoc, DateTime developmentDate, string projectNumber,
			DateTime timeLastAccess, string editorName, Guid wellId, MultipartFileData fileData)
		{
			// An existing row keeps its uploaderName and timeUpload; only a new row takes them
			// from editorName and timeLastAccess.
			var doc = db.CRS_doc_object.FirstOrDefault(f => f.dbid == docId)
				?? new CRS_doc_object { dbid = docId, uploaderName = editorName, timeUpload = timeLastAccess };

			if (fileData != null)
			{
				// FileNameStar is preferred and surrounding quotes are trimmed; with neither
				// header set, name and fileType become empty strings.
				var fileName = (fileData.Headers.ContentDisposition.FileNameStar ?? fileData.Headers.ContentDisposition.FileName ?? "").Trim('"');
				doc.frontPage = File.ReadAllBytes(fileData.LocalFileName);
				doc.name = Path.GetFileNameWithoutExtension(fileName);
				doc.fileType = Path.GetExtension(fileName);
			}

			// Guid.Empty means no type and is stored as null.
			doc.uidDocType = idTypeDoc == Guid.Empty ? (Guid?)null : idTypeDoc;
			doc.docDate = developmentDate;
			doc.projectNumber = projectNumber;
			doc.editorName = editorName;
			doc.timeEditing = timeLastAccess;
			db.InsertOrReplace(doc);

			if (!db.CRS_doc_sanction.Any(f => f.dbid == docId))
			{
				db.Insert(new CRS_doc_sanction { dbid = docId });
			}

			if (!db.CRS_document2object.Any(f => f.uidDocument == docId && f.uidObject == wellId))
			{
				db.Insert(new CRS_document2object { dbid = Guid.NewGuid(), uidDocument = docId, uidObject = wellId });
			}
		}
	}
}
