using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Книга .xls со списком договоров</summary>
		public static byte[] ExportAgreements(IEnumerable<AgreementItem> items, ReportContextBase context)
		{
			throw new NotImplementedException();
		}
	}
}
