using System;
using System.Security.Principal;
using Crs.Db;
using WSReport.Web.Model;

namespace WSReport.Web.Services
{
	public partial class PivotDataService
	{
		/// <summary>Наряд-заказ, привязанный к кусту скважины, с её скважинами и этапами; null, если его нет</summary>
		private static NarZakaz GetNarZakaz(CrsContext db, IIdentity identity, Guid uidWell)
		{
			throw new NotImplementedException();
		}
	}
}
