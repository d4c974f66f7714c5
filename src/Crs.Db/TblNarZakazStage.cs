/*
 * Maps the TblNarZakazStage table: a stage column of one well sheet, named by its header cell.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Этап скважины наряд-заказа</summary>
	[Table("TblNarZakazStage")]
	public class TblNarZakazStage
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidNarZakazWell { get; set; }
		[Column, Nullable] public string stageName { get; set; }
		[Column, Nullable] public Guid? uidStageKind { get; set; }
		/// <summary>
		/// The sum of all numeric position values in this stage's column. It is 0 when the column
		/// has no numbers.
		/// </summary>
		[Column, NotNull] public double stageCost { get; set; }
		[Column, Nullable] public double? sheetStageCost { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
