using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Значение показателя рейтинга ДЗО за период</summary>
	[Table("CRS_dzo_rating")]
	public class CRS_dzo_rating
	{
		/// <summary>ДЗО (REF_company.dbid)</summary>
		[Column, PrimaryKey(0)] public Guid uidDzo { get; set; }
		/// <summary>Показатель (CRS_dzo_rating_param.dbid)</summary>
		[Column, PrimaryKey(1)] public Guid uidParam { get; set; }
		[Column, PrimaryKey(2)] public DateTime period { get; set; }
		[Column, Nullable] public double? value { get; set; }
	}
}
