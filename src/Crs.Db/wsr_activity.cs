/*
 * Maps a daily-report operation keyed by a Guid with no Identity flag, so the caller sets dbid
 * before insert; only timeBegin is required.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Операция (запись суточного рапорта)</summary>
	[Table("wsr_activity")]
	public class wsr_activity
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public DateTime timeBegin { get; set; }
		[Column, Nullable] public DateTime? timeEnd { get; set; }
		[Column, Nullable] public string description { get; set; }
	}
}
