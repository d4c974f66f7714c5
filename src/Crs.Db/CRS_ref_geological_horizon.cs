/*
 * Maps a geological horizon of an SMB field and exposes that field through a linq2db association.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Геологический горизонт месторождения СМБ</summary>
	[Table("CRS_ref_geological_horizon")]
	public class CRS_ref_geological_horizon
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// Required field key, matched to CRS_ref_field.dbid by the association below.
		/// </summary>
		[Column, NotNull] public Guid uidField { get; set; }
		/// <summary>
		/// Required horizon text.
		/// </summary>
		[Column, NotNull] public string value { get; set; }

		/// <summary>
		/// CanBeNull = false tells linq2db the field row exists, so a query that uses ref_field can
		/// join it as an inner join.
		/// </summary>
		[Association(ThisKey = nameof(uidField), OtherKey = nameof(CRS_ref_field.dbid), CanBeNull = false)]
		public CRS_ref_field ref_field { get; set; }
	}
}
