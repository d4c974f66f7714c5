using System;

namespace Crs.Db
{
	/// <summary>Идентификатор ГТМ: скважина СМБ и её фаза (работа)</summary>
	public class GtmId
	{
		/// <summary>Скважина (CRS_nsi_well.uidSmbObject)</summary>
		public Guid WellId { get; set; }

		/// <summary>Фаза/ГТМ (CRS_smb_well.uidSmbGtm = wsr_well_work.dbid)</summary>
		public Guid PhaseId { get; set; }
	}
}
