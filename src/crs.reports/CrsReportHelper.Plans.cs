using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Проект плана бурения в .xlsx</summary>
		public static byte[] CreateDrillProjectReport(IIdentity identity, Guid planId)
		{
			throw new NotImplementedException();
		}
	}
}
