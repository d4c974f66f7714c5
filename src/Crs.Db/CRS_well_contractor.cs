using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Подрядчик, выполнявший работу на скважине по направлению деятельности</summary>
	[Table("CRS_well_contractor")]
	public class CRS_well_contractor
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>wsr_well_work.dbid</summary>
		[Column, NotNull] public Guid uidWellWork { get; set; }
		/// <summary>Подрядчик (REF_company.dbid)</summary>
		[Column, NotNull] public Guid uidCompany { get; set; }
		/// <summary>Направление деятельности (ref_company_line)</summary>
		[Column, NotNull] public Guid uidCompanyLine { get; set; }
	}
}
