using System;

namespace crs.Api
{
	/// <summary>Узел структуры компании из справочника кодов УСОИ</summary>
	public class UsoiCompanyStructureItem
	{
		/// <summary>Код узла</summary>
		public string Dbid { get; set; }

		/// <summary>Наименование</summary>
		public string Name { get; set; }

		/// <summary>Код родителя; у корня пусто</summary>
		public string UidParent { get; set; }

		/// <summary>Тип узла</summary>
		public Guid UidType { get; set; }
	}
}
