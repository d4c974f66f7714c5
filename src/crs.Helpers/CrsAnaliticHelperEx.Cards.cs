using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using crs.Api;
using Crs.Db;
using WSReport.Web.Resources;
using Mode = WSReport.Web.Controllers.PivotDataController.TimeAnalyzeMode;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Конец «всего срока» скважины для показателей карточки и кривых</summary>
		private static readonly DateTime WholeEnd = new DateTime(9999, 1, 1);

		/// <summary>Карточка подрядчика за период с фильтрами (пустой или null фильтр не ограничивает); null, если подрядчик не найден</summary>
		public static ContractorCard GetContractorCard2(CrsContext db, IIdentity identity, Guid uidContractor, DateTime start, DateTime end, string sapContractor,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId)
		{
			return GetContractorCard2(db, identity, uidContractor, start, end, sapContractor == null ? null : new[] { sapContractor },
				drillType, line, branchId, localityId, clusterId, wellId);
		}

		/// <summary>
		/// Карточка подрядчика: скважины, на работах которых он служил (CRS_well_contractor) и чьё бурение шло в периоде
		/// [start, end], с показателями за период и их итогами; sapContractors — коды SAP подрядчика (null — все его коды)
		/// </summary>
		public static ContractorCard GetContractorCard2(CrsContext db, IIdentity identity, Guid uidContractor, DateTime start, DateTime end, string[] sapContractors,
			DrillTypeEnum[] drillType, Guid[] line, Guid[] branchId, Guid[] localityId, Guid[] clusterId, Guid[] wellId)
		{
			var company = db.REF_company.FirstOrDefault(f => f.dbid == uidContractor);
			if (company == null)
				return null;

			var endExcl = end.Date.AddDays(1);
			var services = db.GetTable<CRS_well_contractor>().Where(f => f.uidCompany == uidContractor);
			if (line?.Length > 0)
				services = services.Where(f => line.Contains(f.uidCompanyLine));
			var works = services.Select(f => f.uidWellWork);
			var query = db.GetTableSmbWell(identity).Where(f => works.Contains(f.uidSmbGtm)
				&& f.drillBeginActual < endExcl && (f.drillEndActual == null || f.drillEndActual >= start.Date));
			if (drillType?.Length > 0)
			{
				var codes = drillType.Select(f => (int)f % 10).ToArray();
				query = query.Where(f => codes.Contains(f.drillType));
			}
			if (branchId?.Length > 0)
				query = query.Where(f => branchId.Contains(f.uidSmbCompany));
			if (localityId?.Length > 0)
				query = query.Where(f => localityId.Contains(f.uidSmbLocality));
			if (clusterId?.Length > 0)
				query = query.Where(f => clusterId.Contains(f.uidSmbCluster));
			if (wellId?.Length > 0)
				query = query.Where(f => wellId.Contains(f.uidSmbWell));

			var wells = query.OrderBy(f => f.localityName).ThenBy(f => f.clusterName).ThenBy(f => f.wellName).ToArray()
				.GroupBy(f => f.uidSmbGtm).Select(f => f.First()).ToArray();
			var gtms = wells.Select(f => f.uidSmbGtm).ToArray();
			var measures = Measures.Where(f => !f.Fin || CrsDataHelper.IsFinReader(identity)).ToArray();
			var parameters = GetCardParameters(db, measures, start.Date, endExcl, gtms);
			var contractors = GetDrillingContractors(db, gtms);
			var cards = wells.Select(f => CreateWellCard(f, contractors, parameters[f.uidSmbGtm])).ToList();

			return new ContractorCard
			{
				ContractorId = company.dbid,
				Name = company.abbrName ?? company.name,
				FullName = company.fullName,
				SapContractor = string.Join(", ", sapContractors ?? db.CRS_SapVendor.Where(f => f.uidSmbCompany == uidContractor).Select(f => f.code).ToArray()),
				Start = start,
				End = end,
				WellCount = cards.Count,
				Wells = cards,
				Parameters = measures.Select((m, i) => new CardParameter
				{
					Name = m.Name,
					Caption = m.Caption + ", " + m.Unit,
					Value = cards.Select(f => f.Parameters[i].Value).Where(f => f != null).Sum(),
				}).ToList(),
			};
		}

		/// <summary>
		/// Карточка скважины (ГТМ); null, если скважина не найдена или недоступна. Выполняется синхронно: под Mono продолжение
		/// await в действии контроллера может потерять HttpContext.Current, которым действие пишет заголовок
		/// </summary>
		public static Task<WellCard> GetWellCardAsync(CrsContext db, IIdentity identity, Guid uidWell)
		{
			var well = db.GetTableSmbWell(identity).FirstOrDefault(f => f.uidSmbGtm == uidWell);
			var gtms = new[] { uidWell };
			return Task.FromResult(well == null
				? null
				: CreateWellCard(well, GetDrillingContractors(db, gtms), GetCardParameters(db, Measures.Where(f => !f.Fin), DateTime.MinValue, WholeEnd, gtms)[uidWell]));
		}

		/// <summary>Дописать в карточку плановые физические показатели; card == null допускается (ничего не делает)</summary>
		public static void GetPhysPlanParameters(CrsContext db, IIdentity identity, WellCard card, Guid uidWell)
		{
			if (card == null)
				return;

			var plan = GetPlanWell(db, identity, card.WellId);
			card.Parameters.Add(new CardParameter { Name = "depthPlan", Caption = "Глубина (план), м", Value = plan?.depthPlan });
			card.Parameters.Add(new CardParameter { Name = "durationPlan", Caption = "Продолжительность бурения (план), сут", Value = plan?.durationPlan });
		}

		/// <summary>Дописать в карточку финансовые показатели (только читателям финансов); card == null допускается (ничего не делает)</summary>
		public static void GetFinParameters(CrsContext db, IIdentity identity, WellCard card, Guid uidWell)
		{
			if (card == null || !CrsDataHelper.IsFinReader(identity))
				return;

			card.Parameters.AddRange(GetCardParameters(db, Measures.Where(f => f.Fin), DateTime.MinValue, WholeEnd, new[] { uidWell })[uidWell]);
		}

		/// <summary>Положения долота по скважине (после каждой операции бурения — пройденная глубина); при заданной кривой actual — только в её сутках</summary>
		public static BitDepthPoint[] GetBitDepthPoints(CrsContext db, IIdentity identity, Guid uidWell, DayDepthPoint[] actual = null)
		{
			if (!db.GetTableSmbWell(identity).Any(f => f.uidSmbGtm == uidWell))
				return new BitDepthPoint[0];

			var rows = GetDrillRows(db, new[] { uidWell })[uidWell].ToArray();
			var start = (actual?.FirstOrDefault()?.Date ?? rows.FirstOrDefault()?.Time ?? DateTime.MinValue).Date;
			var depth = 0.0;
			var points = rows.Select(f => new BitDepthPoint { Date = f.Time.AddSeconds(f.Seconds), Depth = depth += f.Penetration }).ToArray();
			foreach (var point in points)
				point.Day = (point.Date - start).TotalDays;
			return actual == null ? points : points.Where(f => f.Day >= 0 && f.Day < actual.Length).ToArray();
		}

		/// <summary>
		/// Кривая «глубина-день» скважины и скважин-аналогов: доступных пользователю, совпадающих по отмеченным признакам
		/// (ДЗО, месторождение, вид бурения, целевой пласт, буровой подрядчик) и отличающихся не более чем на допуски
		/// (глубина, м; сдвиг начала бурения, сут; средняя проходка, м/сут; средняя длина этапа, м; наибольшая и средняя
		/// скорость этапа, м/сут); их средняя и самая быстрая кривые. null, если скважина не найдена или не бурилась
		/// </summary>
		public static DailyDataOut GetDailyData(CrsContext db, IIdentity identity, string cultureName, Guid uidWell,
			bool sameCompany, bool sameLocality, bool sameKind, bool sameLayer, bool sameRig,
			double? depthDelta, double? offsetDelta, double? penetrationDelta, double? stageLenDelta, double? stageMaxRateDelta, double? stageAvgRateDelta)
		{
			var visible = db.GetTableSmbWell(identity);
			var well = visible.FirstOrDefault(f => f.uidSmbGtm == uidWell);
			if (well == null)
				return null;

			var query = visible.Where(f => f.uidSmbGtm != uidWell);
			if (sameCompany)
				query = query.Where(f => f.uidSmbCompany == well.uidSmbCompany);
			if (sameLocality)
				query = query.Where(f => f.uidSmbLocality == well.uidSmbLocality);
			if (sameKind)
				query = query.Where(f => f.drillType == well.drillType);
			if (sameLayer)
				query = query.Where(f => f.uidGeoTarget == well.uidGeoTarget);
			if (sameRig)
				query = query.Where(f => f.drillingContractor == well.drillingContractor);
			var wells = new[] { well }.Concat(query.ToArray()).GroupBy(f => f.uidSmbGtm).Select(f => f.First()).ToArray();
			var gtms = wells.Select(f => f.uidSmbGtm).ToArray();

			var rows = GetRowsByGtm(db, GetMeasure("penetration"), DateTime.MinValue, WholeEnd, gtms);
			if (!rows.Contains(uidWell))
				return null;

			var drill = GetDrillRows(db, gtms);
			var target = new DayDepthFeatures(rows[uidWell], drill[uidWell]);
			var similar = wells.Skip(1).Where(f => rows.Contains(f.uidSmbGtm))
				.Select(f => new { Well = f, Features = new DayDepthFeatures(rows[f.uidSmbGtm], drill[f.uidSmbGtm]) })
				.Where(f => Near(f.Features.Depth, target.Depth, depthDelta)
					&& Near((f.Features.Start - target.Start).TotalDays, 0, offsetDelta)
					&& Near(f.Features.Rate, target.Rate, penetrationDelta)
					&& Near(f.Features.StageLength, target.StageLength, stageLenDelta)
					&& Near(f.Features.StageMaxRate, target.StageMaxRate, stageMaxRateDelta)
					&& Near(f.Features.StageAvgRate, target.StageAvgRate, stageAvgRateDelta))
				.ToArray();
			var names = CrsDataHelper.GetWellPathName(db, wells.Select(f => f.uidSmbWell).ToArray()).ToArray();
			var culture = CultureInfo.GetCultureInfo(cultureName);
			Func<string, string> caption = key => strings.ResourceManager.GetString("Shell_WellChartView_" + key, culture);

			var result = new DailyDataOut
			{
				GtmId = uidWell,
				WellName = names[0],
				ActualName = caption("actual"),
				Actual = target.Points,
				Similar = similar.Select(f => new DayDepthSeries { GtmId = f.Well.uidSmbGtm, Name = names[Array.IndexOf(wells, f.Well)], Points = f.Features.Points }).ToArray(),
			};

			var plan = GetPlanWell(db, identity, well.uidSmbWell);
			if (plan?.depthPlan != null && plan.durationPlan != null)
			{
				result.Plan = new DayDepthSeries
				{
					GtmId = uidWell,
					Name = caption("plan"),
					Points = new[]
					{
						new DayDepthPoint { Day = 0, Date = target.Start, Depth = 0 },
						new DayDepthPoint { Day = plan.durationPlan.Value, Date = target.Start.AddDays(plan.durationPlan.Value), Depth = plan.depthPlan },
					},
				};
			}

			if (similar.Length > 0)
			{
				var days = similar.Max(f => f.Features.Points.Length);
				result.Average = new DayDepthSeries
				{
					Name = caption("average"),
					Points = Enumerable.Range(0, days).Select(d => new DayDepthPoint
					{
						Day = d,
						Date = target.Start.AddDays(d),
						// законченная скважина остаётся на своей глубине
						Depth = similar.Average(f => f.Features.Points[Math.Min(d, f.Features.Points.Length - 1)].Depth),
					}).ToArray(),
				};
				var best = similar.OrderByDescending(f => f.Features.Rate).First();
				result.Best = new DayDepthSeries { GtmId = best.Well.uidSmbGtm, Name = caption("best"), Points = best.Features.Points };
			}

			return result;
		}

		/// <summary>Значение в пределах допуска от образца; без допуска — всегда</summary>
		private static bool Near(double value, double sample, double? delta)
		{
			return delta == null || Math.Abs(value - sample) <= delta.Value;
		}

		/// <summary>Признаки скважины для сравнения кривых «глубина-день»</summary>
		private class DayDepthFeatures
		{
			/// <summary>Глубина на конец каждых суток от первых суток проходки до последних</summary>
			public readonly DayDepthPoint[] Points;
			public readonly DateTime Start;
			public readonly double Depth;
			/// <summary>Средняя проходка за сутки бурения, м/сут</summary>
			public readonly double Rate;
			public readonly double StageLength;
			public readonly double StageMaxRate;
			public readonly double StageAvgRate;

			public DayDepthFeatures(IEnumerable<MeasureRow> penetration, IEnumerable<DrillRow> activities)
			{
				var byDay = penetration.GroupBy(f => f.Date.Value.Date).ToDictionary(f => f.Key, f => f.Sum(r => r.Value));
				Start = byDay.Keys.Min();
				var depth = 0.0;
				Points = Enumerable.Range(0, (int)(byDay.Keys.Max() - Start).TotalDays + 1)
					.Select(d => new DayDepthPoint { Day = d, Date = Start.AddDays(d), Depth = depth += byDay.TryGetValue(Start.AddDays(d), out var v) ? v : 0 })
					.ToArray();
				Depth = depth;
				Rate = depth / Points.Length;

				// этап: проходка и время его операций по балансу
				var stages = activities.GroupBy(f => f.StageId)
					.Select(g => new { Length = g.Sum(f => f.Penetration), Days = g.Sum(f => f.Seconds) / 86400 })
					.ToArray();
				var rates = stages.Where(f => f.Days > 0).Select(f => f.Length / f.Days).DefaultIfEmpty(0).ToArray();
				StageLength = stages.Length == 0 ? 0 : stages.Average(f => f.Length);
				StageMaxRate = rates.Max();
				StageAvgRate = rates.Average();
			}
		}

		/// <summary>Операция бурения: этап, начало, проходка и время по балансу, с</summary>
		private class DrillRow
		{
			public Guid GtmId;
			public Guid StageId;
			public DateTime Time;
			public double Penetration;
			public double Seconds;
		}

		/// <summary>Операции бурения работ gtms по времени начала</summary>
		private static ILookup<Guid, DrillRow> GetDrillRows(CrsContext db, Guid[] gtms)
		{
			return db.wsr_drill_base_work
				.Where(f => gtms.Contains(f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase))
				.Select(f => new DrillRow
				{
					GtmId = f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
					StageId = f.drill_activity.drill_stage_fact.uidDrillStage,
					Time = f.drill_activity.activity.timeBegin,
					Penetration = f.penetration ?? 0,
					Seconds = db.wsr_drill_time_balance.Where(b => b.uidDrillBaseWork == f.dbid).Sum(b => (double?)b.duration) ?? 0,
				})
				.OrderBy(f => f.Time)
				.ToArray()
				.ToLookup(f => f.GtmId);
		}

		/// <summary>Строки показателя по ГТМ за [start, end) по календарю; вид бурения — у каждой работы свой</summary>
		private static ILookup<Guid, MeasureRow> GetRowsByGtm(CrsContext db, Measure measure, DateTime start, DateTime end, Guid[] gtms)
		{
			return db.wsr_well_work.Where(f => gtms.Contains(f.dbid)).Select(f => new { f.dbid, f.uidType }).ToArray()
				.GroupBy(f => f.uidType)
				.SelectMany(g => GetMeasureRows(db, measure, Mode.Calendar, start, end, g.Key, g.Select(f => f.dbid).ToArray()))
				.ToLookup(f => f.GtmId);
		}

		/// <summary>Показатели карточек ГТМ за [start, end): по ГТМ — суммы показателей в их порядке (null — строк нет)</summary>
		private static Dictionary<Guid, List<CardParameter>> GetCardParameters(CrsContext db, IEnumerable<Measure> measures, DateTime start, DateTime end, Guid[] gtms)
		{
			var rows = measures.Select(m => new { Measure = m, Rows = GetRowsByGtm(db, m, start, end, gtms) }).ToArray();
			return gtms.ToDictionary(g => g, g => rows.Select(r => new CardParameter
			{
				Name = r.Measure.Name,
				Caption = r.Measure.Caption + ", " + r.Measure.Unit,
				Value = r.Rows.Contains(g) ? r.Rows[g].Sum(f => f.Value) : (double?)null,
			}).ToList());
		}

		/// <summary>Буровые подрядчики работ (CRS_well_contractor, направление «бурение скважин»)</summary>
		private static ILookup<Guid, string> GetDrillingContractors(CrsContext db, Guid[] gtms)
		{
			return (from c in db.GetTable<CRS_well_contractor>()
					join r in db.REF_company on c.uidCompany equals r.dbid
					where gtms.Contains(c.uidWellWork) && c.uidCompanyLine == ref_company_line.бурение_скважин
					select new { c.uidWellWork, Name = r.abbrName ?? r.name })
				.ToLookup(f => f.uidWellWork, f => f.Name);
		}

		private static WellCard CreateWellCard(CRS_smb_well w, ILookup<Guid, string> contractors, List<CardParameter> parameters)
		{
			return new WellCard
			{
				GtmId = w.uidSmbGtm,
				WellId = w.uidSmbWell,
				CompanyId = w.uidSmbCompany,
				CompanyName = w.dzoName,
				LocalityName = w.localityName,
				ClusterName = w.clusterName,
				WellName = w.wellName,
				// коды CRS_smb_well.drillType: Well, Embankment, DrillCluster
				DrillType = CrsDataHelper.GetDrillTypeName(w.drillType),
				Profile = ((Dn7WellTypeEnum)w.profileType).GetEnumDisplayName(false),
				DrillBegin = w.drillBeginActual,
				DrillEnd = w.drillEndActual,
				ExplorationBegin = w.explorationBeginActual,
				ExplorationEnd = w.explorationEndActual,
				EnterDate = w.dataVvodaVOsnovnyeFondy,
				Contractor = contractors[w.uidSmbGtm].FirstOrDefault() ?? w.drillingContractor,
				Parameters = parameters,
			};
		}

		/// <summary>Планируемая скважина последнего доступного плана, где заданы плановые глубина или продолжительность</summary>
		private static CRS_v_drill_plan_well GetPlanWell(CrsContext db, IIdentity identity, Guid? wellId)
		{
			return (from w in db.GetTable<CRS_v_drill_plan_well>()
					join p in db.CRS_v_drill_plan.FilterByAcl(DomainQueryHelper.GetUserAcl(db, identity), f => f.uidCompany) on w.uidPlan equals p.dbid
					where w.uidWell == wellId && (w.depthPlan != null || w.durationPlan != null)
					orderby p.date1 == null, p.date1 descending
					select w)
				.FirstOrDefault();
		}
	}
}
