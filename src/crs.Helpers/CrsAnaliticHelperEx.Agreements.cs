using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using crs.Api;
using Crs.Db;
using crs.reports;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Все договоры (без фильтра по пользователю)</summary>
		public static AgreementItem[] GetAgreementItems()
		{
			throw new NotImplementedException();
		}

		/// <summary>Порядок договоров по умолчанию для выгрузки</summary>
		public static AgreementItem[] DefaultSort(IEnumerable<AgreementItem> items)
		{
			throw new NotImplementedException();
		}
	}
}
