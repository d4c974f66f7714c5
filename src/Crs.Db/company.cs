using System;

namespace Crs.Db
{
	/// <summary>Идентификаторы отдельных организаций (REF_company.dbid)</summary>
	public static class company
	{
		/// <summary>ДЗО «Пельдания-Оренбург»</summary>
		public static readonly Guid PeldaniaОренбург = new Guid("424F1EFD-4B64-4A73-950E-C90D6158E8F4");
	}
}
