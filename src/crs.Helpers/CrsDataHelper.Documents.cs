/*
 * Serves documents kept in the database and documents kept as plain files. Database documents are
 * joined to their links and to the wells the identity may see, then grouped into one item per
 * document or into per-well cards that pick the latest document of each type. Folder documents get
 * ids from GetFsId, which encodes the path relative to a root. GetFsDocumentContent decodes such
 * an id under the same root, so both must be given the same root.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using crs.Api;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Папка документов ПСД/РД (настройка PsdRoot, иначе App_Data/psd)</summary>
		public static string PsdRoot => GetFolderSetting("PsdRoot", "psd");

		/// <summary>Папка обучающих материалов с подпапками docs и videos (настройка LessonsRoot, иначе App_Data/lessons)</summary>
		public static string LessonsRoot => GetFolderSetting("LessonsRoot", "lessons");

		/// <summary>Папка НМД (настройка NmdRoot, иначе App_Data/nmd)</summary>
		public static string NmdRoot => GetFolderSetting("NmdRoot", "nmd");

		/// <summary>
		/// The app setting named key wins when present; otherwise defaultFolder under the
		/// application's DataDirectory, e.g. PsdRoot unset gives DataDirectory\psd.
		/// </summary>
		internal static string GetFolderSetting(string key, string defaultFolder)
		{
			return ConfigurationManager.AppSettings[key] ?? Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), defaultFolder);
		}

		#region Документы в БД

		/// <summary>
		/// Document ids come from CRS_doc_project, and key, when given, narrows the result to one
		/// document. WellId is the first linked accessible well, and WellIds joins them all with
		/// commas.
		/// </summary>
		public static PsdOdataItem[] GetPsdOdataItems(CrsContext ctx, IIdentity identity, Guid? key = null)
		{
			return GetDocItems(ctx, identity, ctx.CRS_doc_project.Select(f => f.dbid), key, null)
				.Select(f => new PsdOdataItem
				{
					objUID = f.DocId,
					branchId = f.BranchId.ToString().ToUpperInvariant(),
					branchName = f.BranchName,
					localityId = f.localityId.ToString().ToUpperInvariant(),
					localityName = f.LocalityName,
					clusterId = f.clusterId.ToString().ToUpperInvariant(),
					clusterName = f.ClusterName,
					wellName = f.WellName,
					WellId = f.WellIds.First(),
					WellIds = string.Join(",", f.WellIds),
					documentName = f.DocName,
					documentType = f.DocumentTypeName,
					projectNumber = f.ProjectNumber,
					developmentDate = f.DocDate,
					UploadDate = f.UploadDate,
					UploaderUserName = f.UploaderUserName,
				})
				.ToArray();
		}

		/// <summary>Документы РД на скважинах, доступных пользователю (uidWell — только документы этой скважины)</summary>
		public static IQueryable<RdItem> GetRdItemsQuery(CrsContext ctx, IIdentity identity, Guid? uidWell = null)
		{
			// The result is an in-memory array wrapped as IQueryable, so any further operators run
			// over the array, not in the database.
			return GetDocItems(ctx, identity, ctx.CRS_doc_sanction.Select(f => f.dbid), null, uidWell).AsQueryable();
		}

		/// <summary>Строка на документ из docIds, привязанный к доступным скважинам; адрес — по первой из них</summary>
		private static RdItem[] GetDocItems(CrsContext ctx, IIdentity identity, IQueryable<Guid> docIds, Guid? docId, Guid? uidWell)
		{
			// Gives one row per accessible well linked to a document, and typeName is null when
			// the type row is missing. The uidWell test only requires a link to that well, so the
			// document still carries every other accessible well it is linked to.
			var rows = (from d in ctx.CRS_doc_object
						join l in ctx.CRS_document2object on d.dbid equals l.uidDocument
						join w in ctx.GetTableSmbWell(identity) on l.uidObject equals w.uidSmbWell
						from t in ctx.CRS_ref_doc_type.Where(t => t.dbid == d.uidDocType).DefaultIfEmpty()
						where docIds.Contains(d.dbid) && (docId == null || d.dbid == docId)
							&& (uidWell == null || ctx.CRS_document2object.Any(f => f.uidDocument == d.dbid && f.uidObject == uidWell))
						select new
						{
							d.dbid, d.name, typeName = t.value, d.docDate, d.projectNumber, d.timeUpload, d.uploaderName,
							w.uidSmbCompany, w.dzoName, w.uidSmbLocality, w.localityName, w.uidSmbCluster, w.clusterName, w.wellName, w.uidSmbWell, w.profileType,
						})
				.ToArray();

			// Example: a document linked to accessible wells A and B gives two rows and one item
			// with WellIds [A, B]. The address fields come from whichever row comes first, since
			// the query sets no order.
			return rows.GroupBy(f => f.dbid)
				.Select(g =>
				{
					var f = g.First();
					return new RdItem
					{
						DocId = f.dbid,
						DocName = f.name,
						DocumentTypeName = f.typeName,
						DocDate = f.docDate,
						ProjectNumber = f.projectNumber,
						BranchId = f.uidSmbCompany,
						BranchName = f.dzoName,
						localityId = f.uidSmbLocality,
						LocalityName = f.localityName,
						clusterId = f.uidSmbCluster,
						ClusterName = f.clusterName,
						WellName = f.wellName,
						WellIds = g.Select(x => x.uidSmbWell).Distinct().ToArray(),
						profileType = f.profileType,
						UploadDate = f.timeUpload,
						UploaderUserName = f.uploaderName,
					};
				})
				.ToArray();
		}

		/// <summary>Карточки доступных скважин в РД: номер проекта, ввод в ОФ, СПП и последний документ каждого типа РД</summary>
		public static WellDocOdataItem[] GetWellDocOdataItems(CrsContext ctx, IIdentity identity, Guid? key = null)
		{
			var wells = ctx.GetTableSmbWell(identity).Where(f => key == null || f.uidSmbWell == key);

			// A well with no SPP gets an empty sequence from the lookup and so an empty spp
			// string.
			var spp = ctx.GetWellSpp(wells).ToArray().ToLookup(f => f.uidSmbWell, f => f.uidSpp);

			var rdTypes = new Guid?[] { RefDocObject.АктГорногоНадзора, RefDocObject.Кс11, RefDocObject.Кс14, RefDocObject.Кс23 };
			// For each well and type, the latest document is kept: the highest docDate, with
			// timeUpload breaking ties.
			var docs = (from l in ctx.CRS_document2object
						join d in ctx.CRS_doc_object on l.uidDocument equals d.dbid
						where rdTypes.Contains(d.uidDocType) && wells.Any(w => w.uidSmbWell == l.uidObject)
						select new { l.uidObject, d.uidDocType, d.dbid, d.docDate, d.timeUpload })
				.ToArray()
				.GroupBy(f => new { f.uidObject, f.uidDocType })
				.ToDictionary(g => g.Key, g => (Guid?)g.OrderByDescending(f => f.docDate).ThenByDescending(f => f.timeUpload).First().dbid);

			// The probe is an anonymous type with the dictionary key's member names and types;
			// type is cast to Guid? to match uidDocType, so the keys compare equal. No match gives
			// null.
			Guid? LastDoc(Guid wellId, Guid type) => docs.CrsGetValueOrDefault(new { uidObject = wellId, uidDocType = (Guid?)type });

			// Keeps one row per uidSmbWell, as the well table can hold several rows for one well.
			return wells.ToArray()
				.GroupBy(f => f.uidSmbWell)
				.Select(g => g.First())
				.Select(f => new WellDocOdataItem
				{
					wellId = f.uidSmbWell,
					wellName = f.wellName,
					clusterId = f.uidSmbCluster,
					clusterName = f.clusterName,
					localityId = f.uidSmbLocality,
					localityName = f.localityName,
					branchId = f.uidSmbCompany,
					branchName = f.dzoName,
					projectNumber = f.projectNumber,
					dataVvodaVOsnovnyeFondy = f.dataVvodaVOsnovnyeFondy,
					spp = string.Join(";", spp[f.uidSmbWell].OrderBy(s => s)),
					ActGornyNadzorId = LastDoc(f.uidSmbWell, RefDocObject.АктГорногоНадзора),
					Ks11Id = LastDoc(f.uidSmbWell, RefDocObject.Кс11),
					Ks14Id = LastDoc(f.uidSmbWell, RefDocObject.Кс14),
					Ks23Id = LastDoc(f.uidSmbWell, RefDocObject.Кс23),
				})
				.ToArray();
		}

		/// <summary>Удалить документ с его привязками и отметками ПСД/РД; в log — что удалено</summary>
		public static void DeleteDocumentById(CrsContext ctx, Guid id, StringBuilder log)
		{
			// Name, file type and linked wells are read before deleting, since the log needs them
			// afterwards. An unknown id logs an empty name and zero counts.
			var doc = ctx.CRS_doc_object.Where(f => f.dbid == id).Select(f => new { f.name, f.fileType }).FirstOrDefault();
			var wellIds = ctx.CRS_document2object.Where(f => f.uidDocument == id).Select(f => f.uidObject).ToArray();

			// The four deletes commit together, with the links and the PSD/RD marks removed before
			// the document row.
			using (var tr = ctx.BeginTransaction())
			{
				var links = ctx.CRS_document2object.Delete(f => f.uidDocument == id);
				var sanctions = ctx.CRS_doc_sanction.Delete(f => f.dbid == id);
				var projects = ctx.CRS_doc_project.Delete(f => f.dbid == id);
				var objects = ctx.CRS_doc_object.Delete(f => f.dbid == id);
				tr.Commit();

				log.AppendFormat("Документ {0}: {1}{2}", id, doc?.name, doc?.fileType).AppendLine();
				log.AppendFormat("Удалено: документов {0}, РД {1}, ПСД {2}, привязок {3}", objects, sanctions, projects, links).AppendLine();
				foreach (var name in GetWellPathName(ctx, wellIds))
				{
					log.AppendLine(name);
				}
			}
		}

		#endregion

		#region Документы в папках

		/// <summary>Карточки папки root: её подпапки с их документами и её файлы</summary>
		public static FsEntry[] ParseDir(string root)
		{
			return ParseDir(root, root);
		}

		/// <summary>Карточки подпапки subFolder обучающих материалов; идентификаторы — от LessonsRoot</summary>
		public static FsEntry[] GetLessonsEntities(string subFolder)
		{
			var dir = Path.Combine(LessonsRoot, subFolder);
			// Ids are taken relative to LessonsRoot, not to dir, so they include subFolder and
			// resolve through GetFsDocumentContent(LessonsRoot, id).
			return Directory.Exists(dir) ? ParseDir(LessonsRoot, dir) : new FsEntry[0];
		}

		/// <summary>Файл docId (идентификатор FsEntry) внутри root; null, если такого файла в root нет</summary>
		public static CRS_doc_object GetFsDocumentContent(string root, string docId)
		{
			string path;
			try
			{
				// Reverses GetFsId: it restores '+' and '/' and pads with '=' to a multiple of
				// four, e.g. a 6-character id becomes 8 characters.
				var base64 = docId.Replace('-', '+').Replace('_', '/');
				var relative = Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight((base64.Length + 3) / 4 * 4, '=')));
				// GetFullPath resolves '..' segments, so the check below sees the real target. A
				// rooted relative path replaces the root in Path.Combine and then fails that
				// check.
				path = Path.GetFullPath(Path.Combine(GetFullRoot(root), relative));
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException)
			{
				return null;
			}

			// A file is returned only if it exists and its resolved path starts with the root plus
			// separator. The comparison is ordinal, so it is case-sensitive.
			if (!path.StartsWith(GetFullRoot(root), StringComparison.Ordinal) || !File.Exists(path))
			{
				return null;
			}

			return new CRS_doc_object
			{
				name = Path.GetFileNameWithoutExtension(path),
				fileType = Path.GetExtension(path),
				frontPage = File.ReadAllBytes(path),
			};
		}

		private static FsEntry[] ParseDir(string root, string dir)
		{
			// Goes one level deep: each subfolder with only its direct files comes first, then the
			// files of dir itself, each group sorted by path.
			var folders = Directory.GetDirectories(dir).OrderBy(f => f).Select(f => new FsEntry
			{
				Id = GetFsId(root, f),
				Name = Path.GetFileName(f),
				Documents = Directory.GetFiles(f).OrderBy(x => x).Select(x => GetFileEntry(root, x)).ToArray(),
			});
			return folders.Concat(Directory.GetFiles(dir).OrderBy(f => f).Select(f => GetFileEntry(root, f))).ToArray();
		}

		private static FsEntry GetFileEntry(string root, string file)
		{
			return new FsEntry { Id = GetFsId(root, file), Name = Path.GetFileNameWithoutExtension(file) };
		}

		/// <summary>Путь от корня в base64url: годится для сегмента адреса</summary>
		private static string GetFsId(string root, string path)
		{
			// Example: root C:\data\psd and file C:\data\psd\a\b.pdf give a\b.pdf, whose UTF-8
			// bytes are base64-encoded with '=' dropped and '+', '/' turned into '-', '_'.
			var relative = Path.GetFullPath(path).Substring(GetFullRoot(root).Length);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(relative)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private static string GetFullRoot(string root)
		{
			// Normalizes to exactly one trailing separator, so ids carry no leading separator. It
			// also stops StartsWith from matching a sibling folder such as psd2 for psd.
			return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		#endregion

		/// <summary>Хеш данных шестнадцатеричной строкой</summary>
		public static string ComputeHashAsString(HashAlgorithm algorithm, byte[] data)
		{
			// Each byte becomes two lower-case hex digits, e.g. 10 gives "0a".
			return string.Concat(algorithm.ComputeHash(data).Select(f => f.ToString("x2")));
		}
	}
}
