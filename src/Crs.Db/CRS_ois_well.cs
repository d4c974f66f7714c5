/*
 * Maps a production (OIS) well row keyed by wellId: names plus the nullable dates of its
 * exploration, VNR and entry phases.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина из OIS (добыча)</summary>
	[Table("CRS_ois_well")]
	public class CRS_ois_well
	{
		/// <summary>
		/// Text key; CRS_smb_well.uidProduction stores this value.
		/// </summary>
		[Column, PrimaryKey] public string wellId { get; set; }
		[Column, Nullable] public string localityName { get; set; }
		[Column, Nullable] public string clusterName { get; set; }
		[Column, Nullable] public string wellName { get; set; }
		/// <summary>
		/// Each begin/end pair may be null independently; nothing here checks that begin precedes
		/// end.
		/// </summary>
		[Column, Nullable] public DateTime? explorationTimeBegin { get; set; }
		[Column, Nullable] public DateTime? explorationTimeEnd { get; set; }
		[Column, Nullable] public DateTime? vnrTimeBegin { get; set; }
		[Column, Nullable] public DateTime? vnrTimeEnd { get; set; }
		/// <summary>
		/// Entry date; nullable like the other phase dates.
		/// </summary>
		[Column, Nullable] public DateTime? enterDate { get; set; }
	}
}
