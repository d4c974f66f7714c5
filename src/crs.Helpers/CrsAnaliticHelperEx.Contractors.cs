/*
 * Lists the contractors found on works the user can see. It also links SAP vendor codes to
 * companies by exact name and stores each link on the vendor row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Подрядчики, работавшие на скважинах ДЗО, доступных пользователю: направления и коды SAP</summary>
		public static ContractorInfo[] GetContractorInfos(CrsContext db, IIdentity identity)
		{
			// This is left as an unexecuted query and used as a subquery, so the ACL filter runs
			// inside the single contractor query.
			var works = db.wsr_well_work.FilterByAcl(DomainQueryHelper.GetUserAcl(db, identity)).Select(f => f.dbid);
			// Distinct company-and-line pairs are taken on the server, then grouped into company →
			// lines.
			var lines = db.GetTable<CRS_well_contractor>()
				.Where(f => works.Contains(f.uidWellWork))
				.Select(f => new { f.uidCompany, f.uidCompanyLine })
				.Distinct()
				.ToArray()
				.ToLookup(f => f.uidCompany, f => f.uidCompanyLine);
			var ids = lines.Select(f => f.Key).ToArray();
			// SAP codes grouped by company; a contractor without codes gets an empty array from
			// the lookup.
			var sapCodes = db.CRS_SapVendor.Where(f => ids.Contains(f.uidSmbCompany.Value)).ToLookup(f => f.uidSmbCompany.Value, f => f.code);
			return db.REF_company.Where(f => ids.Contains(f.dbid))
				.OrderBy(f => f.name)
				.AsEnumerable()
				.Select(f => new ContractorInfo
				{
					Id = f.dbid,
					Name = f.abbrName ?? f.name,
					FullName = f.fullName,
					Lines = lines[f.dbid].ToArray(),
					SapCodes = sapCodes[f.dbid].ToArray(),
				})
				.ToArray();
		}

		/// <summary>
		/// Сопоставить подрядчиков SAP с компаниями СМБ по наименованию: коду подрядчика SAP ставится компания,
		/// чьё наименование равно наименованию подрядчика. Код → сопоставленная компания или null
		/// </summary>
		public static IDictionary<string, Guid?> MatchSapSmb(string[] sapCodes)
		{
			// Uses a context without an identity, so matching covers all vendors and companies.
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				// For each vendor with a requested code, at most one company whose name equals the
				// vendor name is taken. Two vendor rows sharing a code would make ToDictionary
				// throw.
				var matches = (from v in db.CRS_SapVendor.Where(f => sapCodes.Contains(f.code))
						from c in db.REF_company.Where(c => c.name == v.VendorName).Take(1)
						select new { v.code, c.dbid })
					.ToDictionary(f => f.code, f => f.dbid);
				// Issues one UPDATE per matched code. Unmatched vendors keep whatever
				// uidSmbCompany they already had.
				foreach (var match in matches)
					db.CRS_SapVendor.Where(f => f.code == match.Key).Set(f => f.uidSmbCompany, match.Value).Update();
				// Distinct keeps repeated input codes from breaking ToDictionary. Codes with no
				// match map to null.
				return sapCodes.Distinct().ToDictionary(f => f, f => matches.ContainsKey(f) ? matches[f] : (Guid?)null);
			}
		}
	}
}
