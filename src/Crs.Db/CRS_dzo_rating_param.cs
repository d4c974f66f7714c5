using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Показатель рейтинга ДЗО: какой показатель сводной (CrsAnaliticHelperEx.Measures) он считает</summary>
	[Table("CRS_dzo_rating_param")]
	public class CRS_dzo_rating_param
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public string name { get; set; }
		/// <summary>Код показателя сводной (Measure.Name)</summary>
		[Column, NotNull] public string measure { get; set; }
		/// <summary>Вид бурения (ref_drill_type)</summary>
		[Column, NotNull] public Guid uidDrillType { get; set; }
	}
}
