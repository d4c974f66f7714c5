using System;
using System.Linq;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Добавить или обновить (по DocumentId) договоры, полученные из Lotus за период [from, to]</summary>
		public static void InsertOrUpdate(crs.model.Integration.Lotus.AgreementItem[] items, DateTime from, DateTime to)
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// Филиал Lotus — компания с таким кратким, обычным или полным именем (не из кэша: он может отстать)
				var companies = ctx.REF_company.ToArray();
				foreach (var item in items)
				{
					var branch = (item.BranchName ?? "").Trim();
					var company = companies.FirstOrDefault(c => new[] { c.abbrName, c.name, c.fullName }
						.Any(n => string.Equals(n?.Trim(), branch, StringComparison.OrdinalIgnoreCase)));
					ctx.InsertOrReplace(new CRS_agreement
					{
						DocumentId = item.DocumentId,
						BaseDocumentId = item.BaseDocumentId,
						DocumentTypeName = item.DocumentTypeName,
						ExternalID = item.ExternalID,
						BranchName = item.BranchName,
						uidBranch = company?.dbid,
						Contragent = item.Contragent,
						Code_KT020 = item.Code_KT020,
						ServiceName = item.ServiceName,
						SignDate = item.SignDate,
						BeginDate = item.BeginDate,
						EndDate = item.EndDate,
					});
				}
			}
		}
	}
}
