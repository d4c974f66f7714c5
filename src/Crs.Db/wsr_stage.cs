/*
 * Maps a stage of a work complex; complex joins uidComplex to wsr_complex.dbid, so queries can
 * walk drill stage, stage, complex, well work.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Этап комплекса</summary>
	[Table("wsr_stage")]
	public class wsr_stage
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidComplex { get; set; }
		[Column, Nullable] public string name { get; set; }

		[Association(ThisKey = nameof(uidComplex), OtherKey = nameof(wsr_complex.dbid), CanBeNull = false)]
		public wsr_complex complex { get; set; }
	}
}
