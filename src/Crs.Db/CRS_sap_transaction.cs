/*
 * Maps an SAP posting: the WBS element it belongs to, posting date, amount, vendor and cost
 * classification fields.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Проводка SAP по СПП-элементу</summary>
	[Table("CRS_sap_transaction")]
	public class CRS_sap_transaction
	{
		/// <summary>
		/// Guid key; transactions carry no natural text key here.
		/// </summary>
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>СПП-элемент (CRS_sap_spp.uidSpp)</summary>
		[Column, NotNull] public string WorkBreakdownStructure { get; set; }
		/// <summary>
		/// NotNull posting date, so every transaction can be placed in a period.
		/// </summary>
		[Column, NotNull] public DateTime PostingDate { get; set; }
		/// <summary>Сумма, руб</summary>
		[Column, NotNull] public decimal Ammount { get; set; }
		/// <summary>
		/// Company code as text, kept on the posting as well as on the WBS element.
		/// </summary>
		[Column, Nullable] public string DzoCode { get; set; }
		/// <summary>Подрядчик (CRS_SapVendor.code)</summary>
		[Column, Nullable] public string VendorCode { get; set; }
		/// <summary>
		/// Cost item, EKUBR service and cost category are kept as received text; uidCalculationSet
		/// below holds the derived category.
		/// </summary>
		[Column, Nullable] public string CostItem { get; set; }
		[Column, Nullable] public string EkubrdService { get; set; }
		[Column, Nullable] public string CostCategoryItem { get; set; }
		/// <summary>Категория классификации затрат (TblSapCalculationSet.dbid), UpdateCostCategories</summary>
		[Column, Nullable] public Guid? uidCalculationSet { get; set; }
	}
}
