using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Добавить или обновить договоры, полученные из Lotus, в пределах периода [from, to]</summary>
		public static void InsertOrUpdate(crs.model.Integration.Lotus.AgreementItem[] items, DateTime from, DateTime to)
		{
			throw new NotImplementedException();
		}
	}
}
