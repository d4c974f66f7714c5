using System;
using System.Security.Principal;

namespace smb2crs
{
	/// <summary>Загрузка данных СМБ и ЭРА в БД «Цереры»</summary>
	public static class Smb2CrsHelper
	{
		/// <summary>Принудительно загрузить планы бурения и капремонта из API ЭРА</summary>
		public static void ForceLoadEraInfo(EraIntegrationConfig config)
		{
			throw new NotImplementedException();
		}

		/// <summary>Загрузка СМБ; identity == null — от имени службы, gtmIds == null — все ГТМ</summary>
		public static void Load(IIdentity identity, Guid[] gtmIds)
		{
			throw new NotImplementedException();
		}
	}
}
