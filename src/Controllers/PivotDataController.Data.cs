using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using Crs.Db;
using WSReport.Web.Model;
using static Crs.Db.DomainQueryHelper;

namespace WSReport.Web.Controllers
{
	public partial class PivotDataController
	{
		/// <summary>Сводная таблица затрат и физических показателей по месяцам для пользователя</summary>
		private Task<IHttpActionResult> GetCrsFinAndPhysDataAsync(IIdentity identity, TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType)
		{
			throw new NotImplementedException();
		}

		/// <summary>Продолжительности (баланс, НПВ, аварии) по работе на скважине, году и месяцу</summary>
		private IEnumerable<Duration> GetDurations(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
			Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells, Acl acl)
		{
			throw new NotImplementedException();
		}

		/// <summary>Проходка по работе на скважине, году и месяцу</summary>
		private IEnumerable<Penetration> GetPenetrations(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
			Guid[] wwDbid, Guid[] crsSmbWells)
		{
			throw new NotImplementedException();
		}

		/// <summary>Число аварий по работе на скважине, году и месяцу</summary>
		private IEnumerable<Incident> GetIncidents(TimeAnalyzeMode mode, DateTime start, DateTime end, Guid drillType,
			Guid[] refIncidents, Guid[] wwDbid, Guid[] crsSmbWells)
		{
			throw new NotImplementedException();
		}
	}
}
