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

		/// <summary>Направления деятельности на скважинах (ref_company_line)</summary>
		public Guid[] Lines { get; set; }

		/// <summary>Коды подрядчика в SAP (CRS_SapVendor.code), сопоставленные с ним</summary>
		public string[] SapCodes { get; set; }
	}
}
