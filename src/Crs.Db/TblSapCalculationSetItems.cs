/*
 * Maps the TblSapCalculationSetItems table: it assigns a SAP cost item, by its text fields, to one
 * classification set through uidSet.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Отнесение статьи затрат SAP к категории классификации</summary>
	[Table("TblSapCalculationSetItems")]
	public class TblSapCalculationSetItems
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>TblSapCalculationSet.dbid</summary>
		[Column, NotNull] public Guid uidSet { get; set; }
		[Column, Nullable] public string CostItem { get; set; }
		[Column, Nullable] public string EkubrdService { get; set; }
		[Column, Nullable] public string CostCategoryItem { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
