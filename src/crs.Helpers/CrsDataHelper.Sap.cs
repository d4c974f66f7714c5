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
		public static IQueryable<CRS_sap_spp> GetTableSapSpp(this CrsContext ctx, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		public static IQueryable<CRS_sap_transaction> GetTableSapTransaction(CrsContext ctx, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		public static WellInfo[] GetWellInfos(CrsContext ctx, IIdentity identity, bool withDeleted, bool withComplexes,
			Expression<Func<CRS_smb_well, bool>>[] filters, Guid[] companyIds, bool withSap, Guid[] wellIds)
		{
			throw new NotImplementedException();
		}
	}
}
