/*
 * Maps the TblNarZakazWell table: one sheet of a work order, with the sheet's stated totals and
 * its parse warnings.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина наряд-заказа</summary>
	[Table("TblNarZakazWell")]
	public class TblNarZakazWell
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidNarZakaz { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>
		/// The total cost columns are read from column D of the matching totals rows. They stay
		/// null when the row is absent or its value is not numeric.
		/// </summary>
		[Column, Nullable] public double? sheetTotalCost { get; set; }
		[Column, Nullable] public double? sheetDrillingCost { get; set; }
		[Column, Nullable] public double? sheetVmrCost { get; set; }
		[Column, Nullable] public double? sheetExplorationCost { get; set; }
		[Column, Nullable] public double? sheetMaterialCost { get; set; }
		/// <summary>
		/// Newline-separated warnings about non-numeric cells on this sheet. It is null when none
		/// were found.
		/// </summary>
		[Column, Nullable] public string warnWhileParse { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
