using System;
using System.IO;
using System.Security.Principal;
using Crs.Db;

namespace crs.reports.FactReports
{
	/// <summary>Статьи затрат «Цереры»: выгрузка классификации затрат</summary>
	public static class CrsСтатьиЗатратЦерера
	{
		/// <summary>Книга .xlsx классификации затрат; onlyUncategorized — только статьи без категории</summary>
		public static MemoryStream CreateUncatExcelStm(CrsContext db, IIdentity identity, bool onlyUncategorized)
		{
			throw new NotImplementedException();
		}
	}
}
