/*
 * Maps the TblNarZakazPosition2Stage table: the value of one position in one stage column of one
 * well sheet.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Плановая стоимость позиции на этапе скважины</summary>
	[Table("TblNarZakazPosition2Stage")]
	public class TblNarZakazPosition2Stage
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidNarZakazPosition { get; set; }
		[Column, NotNull] public Guid uidNarZakazWell { get; set; }
		[Column, NotNull] public Guid uidNarZakazStage { get; set; }
		/// <summary>
		/// A numeric cell value. NzHelper creates a row only for non-empty numeric cells, and each
		/// value also adds to the stage's stageCost.
		/// </summary>
		[Column, NotNull] public double positionValue { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
