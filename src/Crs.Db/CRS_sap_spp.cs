/*
 * Maps an SAP WBS element keyed by the text uidSpp, which
 * CRS_sap_transaction.WorkBreakdownStructure references. Deposit, cluster and well names come in
 * three forms: raw, Parsed and Manual. The row links to a well work through uidSmbGtm, flagged by
 * manualSmbWell, and keeps its transaction date range.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>СПП-элемент SAP (WBS) и его сопоставление со скважиной</summary>
	[Table("CRS_sap_spp")]
	public class CRS_sap_spp
	{
		/// <summary>
		/// Text primary key, matched against WorkBreakdownStructure of transactions.
		/// </summary>
		[Column, PrimaryKey] public string uidSpp { get; set; }
		[Column, Nullable] public string SppName { get; set; }
		/// <summary>Код бизнес-единицы SAP (REF_company.sapBeCode)</summary>
		[Column, Nullable] public string DzoCode { get; set; }
		[Column, Nullable] public string DepositName { get; set; }
		/// <summary>
		/// Parsed and Manual variants sit beside the raw name; this mapping does not choose between
		/// them.
		/// </summary>
		[Column, Nullable] public string ParsedDepositName { get; set; }
		[Column, Nullable] public string ManualDepositName { get; set; }
		[Column, Nullable] public string ClusterName { get; set; }
		[Column, Nullable] public string ParsedClusterName { get; set; }
		[Column, Nullable] public string ManualClusterName { get; set; }
		[Column, Nullable] public string WellName { get; set; }
		[Column, Nullable] public string ParsedWellName { get; set; }
		[Column, Nullable] public string ManualWellName { get; set; }
		/// <summary>
		/// NotNull flag; it marks elements as not cost elements.
		/// </summary>
		[Column, NotNull] public bool notCostSpp { get; set; }
		/// <summary>
		/// Linked well work (wsr_well_work.dbid); null when no well is matched.
		/// </summary>
		[Column, Nullable] public Guid? uidSmbGtm { get; set; }
		/// <summary>
		/// NotNull flag set together with the well link; the mapping itself does not tie the two.
		/// </summary>
		[Column, NotNull] public bool manualSmbWell { get; set; }
		/// <summary>(byte)Dn7WellTypeEnum</summary>
		[Column, NotNull] public byte dn7Type { get; set; }
		/// <summary>
		/// Subtype byte next to dn7Type; stored as is.
		/// </summary>
		[Column, NotNull] public byte dn7SubType { get; set; }
		/// <summary>
		/// Earliest and latest transaction dates; nullable, for example when no transactions are
		/// present.
		/// </summary>
		[Column, Nullable] public DateTime? minTransactionDate { get; set; }
		[Column, Nullable] public DateTime? maxTransactionDate { get; set; }
		[Column, Nullable] public Guid? uidSmbLocality { get; set; }
		/// <summary>
		/// Nullable exclusion date.
		/// </summary>
		[Column, Nullable] public DateTime? dateExcludeFromNzs { get; set; }
		[Column, Nullable] public string designSolution { get; set; }
		/// <summary>
		/// Editor and edit time of the last change.
		/// </summary>
		[Column, Nullable] public string editorName { get; set; }
		[Column, Nullable] public DateTime? timeEditing { get; set; }
	}
}
