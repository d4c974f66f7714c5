using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Карточка скважины в .xls</summary>
		public static byte[] GetWellCardXls(GtmReportContext context)
		{
			throw new NotImplementedException();
		}

		/// <summary>Карточка подрядчика за период с фильтрами в .xls</summary>
		public static byte[] GetContractorCardXls(IIdentity identity, Guid uidContractor, DateTime start, DateTime end,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId, Uri url)
		{
			throw new NotImplementedException();
		}
	}
}
