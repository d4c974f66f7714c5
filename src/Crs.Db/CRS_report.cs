/*
 * Maps a generated report: its request parameters as JSON, the file extension and bytes, and
 * creation and last-access audit.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Сформированный отчёт</summary>
	[Table("CRS_report")]
	public class CRS_report
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// Display name; nullable.
		/// </summary>
		[Column, Nullable] public string name { get; set; }
		/// <summary>Параметры отчёта (JSON ReportData)</summary>
		[Column, Nullable] public string requestData { get; set; }
		/// <summary>Расширение с точкой</summary>
		[Column, Nullable] public string reportExtension { get; set; }
		/// <summary>null, пока отчёт формируется</summary>
		[Column, Nullable] public byte[] reportBytes { get; set; }
		/// <summary>
		/// Creator name; the creation time beside it is NotNull, so every row carries one.
		/// </summary>
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		/// <summary>
		/// Last reader and last read time, both nullable until the report is first accessed.
		/// </summary>
		[Column, Nullable] public string lastAccessName { get; set; }
		[Column, Nullable] public DateTime? timeLastAccess { get; set; }
	}
}
