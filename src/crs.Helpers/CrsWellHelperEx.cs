using System;
using System.Collections.Generic;

namespace crs.Helpers
{
	/// <summary>Справочные сведения по атрибутам скважины</summary>
	public static class CrsWellHelperEx
	{
		/// <summary>Справочник атрибутов скважины: код атрибута → наименование</summary>
		public static IDictionary<string, string> RefAttributes
		{
			get { throw new NotImplementedException(); }
		}
	}
}
