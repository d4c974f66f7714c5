/*
 * Maps the TblNarZakazPosition table: a priced line of a work order, shared by every well sheet of
 * that file.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Позиция (расценка) наряд-заказа</summary>
	[Table("TblNarZakazPosition")]
	public class TblNarZakazPosition
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidNarZakaz { get; set; }
		/// <summary>
		/// Taken from column A, or the running position count plus one when that cell is not
		/// numeric.
		/// </summary>
		[Column, NotNull] public int num { get; set; }
		[Column, Nullable] public string name { get; set; }
		[Column, Nullable] public string unitName { get; set; }
		/// <summary>
		/// Taken from column D. It is null when the cell is blank or not a number.
		/// </summary>
		[Column, Nullable] public double? price { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
