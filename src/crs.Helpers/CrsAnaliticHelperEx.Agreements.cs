/*
 * Loads every agreement row and maps it to the export item. Callers can then apply the default
 * branch-and-signing-date order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using Crs.Db;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Все договоры (без фильтра по пользователю)</summary>
		public static AgreementItem[] GetAgreementItems()
		{
			// The context is created without an identity.
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// AsEnumerable pulls all rows before mapping. A null uidBranch stays null rather
				// than becoming a string.
				return ctx.CRS_agreement.AsEnumerable().Select(f => new AgreementItem
				{
					DocId = f.DocumentId,
					BaseDocId = f.BaseDocumentId,
					DocTypeName = f.DocumentTypeName,
					externalID = f.ExternalID,
					branchUID = f.uidBranch?.ToString(),
					branchName = f.BranchName,
					contractorName = f.Contragent,
					serviceCode = f.Code_KT020,
					serviceName = f.ServiceName,
					signatureDate = f.SignDate,
					startDate = f.BeginDate,
					finalDate = f.EndDate,
				}).ToArray();
			}
		}

		/// <summary>Порядок договоров по умолчанию для выгрузки: филиал, затем дата подписания, новые первыми</summary>
		public static AgreementItem[] DefaultSort(IEnumerable<AgreementItem> items)
		{
			// OrderBy is stable, so rows with equal branch and date keep their loaded order. Null
			// branch names sort before all others.
			return items.OrderBy(f => f.branchName).ThenByDescending(f => f.signatureDate).ToArray();
		}
	}
}
