using System;
using System.Security.Principal;
using Crs.Db;

namespace crs.Helpers
{
	/// <summary>Чтение документов из БД</summary>
	public static class CrsDocHelper
	{
		/// <summary>Документ по идентификаторам (содержимое, имя, тип); null, если не найден или недоступен</summary>
		public static CRS_doc_object GetDocumnetsFromDb(CrsContext db, IIdentity identity, Guid[] ids)
		{
			throw new NotImplementedException();
		}
	}
}
