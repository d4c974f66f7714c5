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
		/// <summary>Интеграция транзакций SAP: найти новые файлы данных в папке (null — папка из настроек) и при load == true загрузить их</summary>
		public static void CheckForNewDataFiles(string dataDirectory, bool load)
		{
			throw new NotImplementedException();
		}

		/// <summary>Интеграция НСИ: загрузить новые элементы справочников; identity == null — от имени службы</summary>
		public static void LoadNewNsiItems(IIdentity identity)
		{
			throw new NotImplementedException();
		}
	}
}
