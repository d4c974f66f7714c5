using System;
using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>Книга .xlsx с графиком показателей: по одной группе рядов на профиль</summary>
		public static byte[] CreateAnalylicChart(int level, ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, IEnumerable<ParameterOut[]> data)
		{
			throw new NotImplementedException();
		}

		/// <summary>Имя файла выгрузки графика; targetObjectName == null на уровне 0</summary>
		public static string GetExcelName(int level, DrillTypeEnum drillType, WellStateEnum wellState, DateTime end, string[] parameter,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject, Guid? id, string sectionCaption, string targetObjectName)
		{
			throw new NotImplementedException();
		}
	}
}
