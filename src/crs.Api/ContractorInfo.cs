using System;

namespace crs.Api
{
	/// <summary>Строка списка подрядчиков</summary>
	public class ContractorInfo
	{
		/// <summary>Идентификатор подрядчика (REF_company.dbid)</summary>
		public Guid Id { get; set; }

		/// <summary>Краткое наименование</summary>
		public string Name { get; set; }

		/// <summary>Полное наименование</summary>
		public string FullName { get; set; }

		/// <summary>Код подрядчика в SAP, если сопоставлен</summary>
		public string SapCode { get; set; }
	}
}
