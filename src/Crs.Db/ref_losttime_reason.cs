using System;

namespace Crs.Db
{
	/// <summary>Идентификаторы справочника причин потерь времени (REF_losttime_reason.dbid)</summary>
	public static class ref_losttime_reason
	{
		/// <summary>Корневая причина «Аварии»; инциденты — она и все её потомки</summary>
		public static readonly Guid Аварии = new Guid("44534E6A-4F38-4153-B1BD-94A81A4F9E72");
	}
}
