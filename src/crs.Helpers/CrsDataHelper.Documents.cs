using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using crs.Api;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;
using WSReport.Web.Model;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		public static string PsdRoot => throw new NotImplementedException();

		public static string LessonsRoot => throw new NotImplementedException();

		public static string NmdRoot => throw new NotImplementedException();

		public static PsdOdataItem[] GetPsdOdataItems(CrsContext ctx, IIdentity identity, Guid? key = null)
		{
			throw new NotImplementedException();
		}

		public static IQueryable<RdItem> GetRdItemsQuery(CrsContext ctx, IIdentity identity, Guid? uidWell = null)
		{
			throw new NotImplementedException();
		}

		public static WellDocOdataItem[] GetWellDocOdataItems(CrsContext ctx, IIdentity identity, Guid? key = null)
		{
			throw new NotImplementedException();
		}

		public static void DeleteDocumentById(CrsContext ctx, Guid id, StringBuilder log)
		{
			throw new NotImplementedException();
		}

		public static FsEntry[] ParseDir(string root)
		{
			throw new NotImplementedException();
		}

		public static FsEntry[] GetLessonsEntities(string subFolder)
		{
			throw new NotImplementedException();
		}

		public static CRS_doc_object GetFsDocumentContent(string root, string docId)
		{
			throw new NotImplementedException();
		}

		public static string ComputeHashAsString(HashAlgorithm algorithm, byte[] data)
		{
			throw new NotImplementedException();
		}
	}
}
