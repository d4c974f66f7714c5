using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Месторождение СМБ (ref_field) с привязкой к месторождению WS</summary>
	[Table("CRS_ref_field")]
	public class CRS_ref_field
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>REF_locality.dbid</summary>
		[Column, Nullable] public Guid? uidWSLocality { get; set; }
	}
}
