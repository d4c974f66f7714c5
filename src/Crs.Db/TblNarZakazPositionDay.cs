/*
 * Maps the TblNarZakazPositionDay table: an amount for one position-stage link on one SMB well,
 * with the date split into year, month and day.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Суточная стоимость позиции на этапе скважины</summary>
	[Table("TblNarZakazPositionDay")]
	public class TblNarZakazPositionDay
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// Refers to TblNarZakazPosition2Stage.dbid, tying the daily amount to a planned position
		/// value on a stage.
		/// </summary>
		[Column, NotNull] public Guid uidNarZakazPosition2Stage { get; set; }
		[Column, NotNull] public Guid uidSmbWell { get; set; }
		[Column, NotNull] public int year { get; set; }
		[Column, NotNull] public int month { get; set; }
		[Column, NotNull] public int day { get; set; }
		[Column, NotNull] public double amount { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }
	}
}
