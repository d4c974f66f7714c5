using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Подрядчик SAP и его сопоставление с организацией СМБ</summary>
	[Table("CRS_SapVendor")]
	public class CRS_SapVendor
	{
		[Column, PrimaryKey] public string code { get; set; }
		[Column, Nullable] public string VendorName { get; set; }
		/// <summary>REF_company.dbid</summary>
		[Column, Nullable] public Guid? uidSmbCompany { get; set; }
	}
}
