using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Оператор работ на скважинах (ДЗО); dbid совпадает с dbid его организации</summary>
	[Table("REF_operator")]
	public class REF_operator
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidCompany { get; set; }
		/// <summary>Порядок в списках</summary>
		[Column, NotNull] public int num { get; set; }

		[Association(ThisKey = nameof(uidCompany), OtherKey = nameof(REF_company.dbid), CanBeNull = false)]
		public REF_company company { get; set; }
	}
}
