/*
 * Maps a lost-time incident; reason resolves uidReason to REF_losttime_reason.dbid as a required
 * link, while description may be null.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Инцидент (потеря времени)</summary>
	[Table("wsr_losttime_incident")]
	public class wsr_losttime_incident
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidReason { get; set; }
		[Column, Nullable] public string description { get; set; }

		[Association(ThisKey = nameof(uidReason), OtherKey = nameof(REF_losttime_reason.dbid), CanBeNull = false)]
		public REF_losttime_reason reason { get; set; }
	}
}
