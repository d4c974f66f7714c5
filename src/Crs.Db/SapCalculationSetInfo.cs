using System;

namespace Crs.Db
{
	/// <summary>Классификация затрат SAP: установки, их статьи и удалённые клиентом записи</summary>
	public class SapCalculationSetInfo
	{
		/// <summary>Кто сохраняет</summary>
		public string IdentityName { get; set; }

		/// <summary>Удалённые статьи установок (TblSapCalculationSetItems.dbid)</summary>
		public Guid[] DeletedSetsItems { get; set; }

		/// <summary>Удалённые установки (TblSapCalculationSet.dbid)</summary>
		public Guid[] DeletedSets { get; set; }

		/// <summary>Установки</summary>
		public TblSapCalculationSet[] Sets { get; set; }

		/// <summary>Статьи установок</summary>
		public TblSapCalculationSetItems[] SetItems { get; set; }
	}
}
