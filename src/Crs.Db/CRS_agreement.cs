/*
 * Maps the CRS_agreement table with linq2db attributes, one row per Lotus document keyed by
 * DocumentId, carrying branch, counterparty, service and validity dates.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Договор, полученный из Lotus</summary>
	[Table("CRS_agreement")]
	public class CRS_agreement
	{
		/// <summary>Идентификатор документа Lotus</summary>
		[Column, PrimaryKey] public string DocumentId { get; set; }
		/// <summary>
		/// Another document id, kept as plain text; no association is declared for it.
		/// </summary>
		[Column, Nullable] public string BaseDocumentId { get; set; }
		[Column, Nullable] public string DocumentTypeName { get; set; }
		[Column, Nullable] public string ExternalID { get; set; }
		/// <summary>Филиал (ДЗО), как его назвал Lotus</summary>
		[Column, Nullable] public string BranchName { get; set; }
		/// <summary>REF_company.dbid филиала</summary>
		[Column, Nullable] public Guid? uidBranch { get; set; }
		[Column, Nullable] public string Contragent { get; set; }
		/// <summary>
		/// Kept as stored text; nothing in this mapping interprets it.
		/// </summary>
		[Column, Nullable] public string Code_KT020 { get; set; }
		[Column, Nullable] public string ServiceName { get; set; }
		/// <summary>
		/// The signing date may be absent, unlike the validity bounds below.
		/// </summary>
		[Column, Nullable] public DateTime? SignDate { get; set; }
		/// <summary>
		/// BeginDate and EndDate are NotNull, so linq2db treats every agreement as having a
		/// validity period.
		/// </summary>
		[Column, NotNull] public DateTime BeginDate { get; set; }
		[Column, NotNull] public DateTime EndDate { get; set; }
	}
}
