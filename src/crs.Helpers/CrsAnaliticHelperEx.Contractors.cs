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
		/// <summary>Список подрядчиков, видимых пользователю</summary>
		public static ContractorInfo[] GetContractorInfos(CrsContext db, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Сопоставить коды подрядчиков SAP с компаниями СМБ: код → найденная компания или null</summary>
		public static IDictionary<string, Guid?> MatchSapSmb(string[] sapCodes)
		{
			throw new NotImplementedException();
		}
	}
}
