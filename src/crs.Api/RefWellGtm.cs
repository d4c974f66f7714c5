using System;
using Crs.Db;

namespace crs.Api
{
	/// <summary>ГТМ скважины для справочника; набор OData «RefWellGtm»</summary>
	public class RefWellGtm
	{
		/// <summary>ГТМ (CRS_smb_well.uidSmbGtm); ключ OData</summary>
		public Guid Id { get; set; }

		public string DzoName { get; set; }

		public string LocalityName { get; set; }

		public string ClusterName { get; set; }

		public string WellName { get; set; }

		public Dn7WellTypeEnum WellType { get; set; }
	}
}
