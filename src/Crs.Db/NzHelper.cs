using System;
using System.Security.Principal;

namespace Crs.Db
{
	/// <summary>Наряд-заказы: загрузка и привязка к объекту (кусту), отвязка</summary>
	public static class NzHelper
	{
		/// <summary>Сохранить файл наряд-заказа и привязать его к кусту clusterId; isOrenburg — формат ДЗО «Оренбург»</summary>
		public static void AddOrBindNarZakaz(CrsContext db, IIdentity identity, Guid clusterId, string name, byte[] bytes, bool isOrenburg)
		{
			throw new NotImplementedException();
		}

		/// <summary>Отвязать наряд-заказы nzIds от объекта objectId</summary>
		public static void RemoveNarZakazFromObject(CrsContext db, Guid objectId, Guid[] nzIds)
		{
			throw new NotImplementedException();
		}
	}
}
