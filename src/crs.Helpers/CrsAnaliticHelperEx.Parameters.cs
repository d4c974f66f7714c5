/*
 * Defines each pivot measure once and turns it into dated rows for charts, cards and parameter
 * series. Each Measure has a Rows delegate that queries one source (penetration, time balance,
 * incidents, well events, SAP postings or work-order positions) into MeasureRow values keyed by
 * GTM and date. GetMeasureRows cuts those rows to a half-open period, or in the Drilled and
 * Builded modes re-dates them to the well's drilling or construction end. GetOuts selects the
 * filtered wells, lays out period starts and sums each measure's rows per grouping object and
 * period. The Fin flag, checked against the user's reader rights, decides which measures each
 * list, chart set or series exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using Crs.Db;
using WSReport.Web.Controllers;
using Mode = WSReport.Web.Controllers.PivotDataController.TimeAnalyzeMode;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Значение показателя по ГТМ на дату</summary>
		internal class MeasureRow
		{
			/// <summary>
			/// Key used by the lookups in the card code and by the wells dictionary in GetOuts.
			/// </summary>
			public Guid GtmId;
			/// <summary>
			/// Can be null, for example a dcPlanCost position with no daily record. Null dates fail
			/// the lifted comparisons in GetMeasureRows, so they are dropped before GetOuts reads
			/// Date.Value.
			/// </summary>
			public DateTime? Date;
			/// <summary>
			/// Counters put 1 per row, durations are in days and costs are the source amounts
			/// converted to double.
			/// </summary>
			public double Value;
		}

		/// <summary>Показатель сводной (PivotDataController.CreateFinAndPhysPivotFields): код, подпись и его строки</summary>
		internal class Measure
		{
			/// <summary>
			/// The code clients send as a parameter name and GetMeasure looks up; matching is exact
			/// and case-sensitive.
			/// </summary>
			public string Name;
			/// <summary>
			/// Charts, cards and parameter lists show the caption as "Caption, Unit".
			/// </summary>
			public string Caption;
			public string Unit;
			/// <summary>
			/// Decides which reader right CanRead demands and whether the measure is in the
			/// financial or the physical lists.
			/// </summary>
			public bool Fin;
			/// <summary>Счётчик скважин: строки на дату своего события в любом режиме</summary>
			public bool OwnDate;
			/// <summary>(контекст, режим, начало, конец (не включая), вид бурения, ГТМ режима) → строки</summary>
			public Func<CrsContext, Mode, DateTime, DateTime, Guid, Guid[], IEnumerable<MeasureRow>> Rows;
		}

		/// <summary>Показатели сводной: одно определение на каждый, общее для графиков и карточек</summary>
		internal static readonly Measure[] Measures =
		{
			new Measure { Name = "penetration", Caption = "Проходка", Unit = "м", Rows = (db, mode, start, end, dt, gtms) =>
				PivotDataController.GetPenetrationQuery(db, mode, start, end, dt, gtms, gtms)
					.Select(f => new MeasureRow { GtmId = f.GtmId, Date = f.Date, Value = f.Penetration }).ToArray() },
			new Measure { Name = "balanceDuration", Caption = "Т Общее", Unit = "сут", Rows = (db, mode, start, end, dt, gtms) =>
				GetDurations(db, mode, start, end, dt, gtms, f => f.Duration) },
			new Measure { Name = "npvDuration", Caption = "Т НПВ", Unit = "сут", Rows = (db, mode, start, end, dt, gtms) =>
				GetDurations(db, mode, start, end, dt, gtms, f => f.NpvDuration) },
			new Measure { Name = "incidentDuration", Caption = "Т Аварий", Unit = "сут", Rows = (db, mode, start, end, dt, gtms) =>
				GetDurations(db, mode, start, end, dt, gtms, f => f.IncidentDuration) },
			new Measure { Name = "incidentCount", Caption = "Кол-во аварий", Unit = "шт", Rows = (db, mode, start, end, dt, gtms) =>
				PivotDataController.GetIncidentQuery(db, mode, start, end, dt, GetRefIncidents(db), gtms, gtms)
					.Select(f => new MeasureRow { GtmId = f.GtmId, Date = f.Date, Value = 1 }).ToArray() },
			new Measure { Name = "drilledCount", OwnDate = true, Caption = "Зак. бурением", Unit = "шт", Rows = (db, mode, start, end, dt, gtms) =>
				GetWellEvents(db, gtms, f => f.drillEndActual) },
			new Measure { Name = "buildedCount", OwnDate = true, Caption = "Зак. стр-вом", Unit = "шт", Rows = (db, mode, start, end, dt, gtms) =>
				GetWellEvents(db, gtms, f => f.explorationEndActual) },
			new Measure { Name = "enteredCount", OwnDate = true, Caption = "Введено", Unit = "шт", Rows = (db, mode, start, end, dt, gtms) =>
				GetWellEvents(db, gtms, f => f.dataVvodaVOsnovnyeFondy) },
			// Проводки SAP по СПП-элементам скважины
			new Measure { Name = "sapTotalCost", Caption = "(SAP) Стоимость", Unit = "руб", Fin = true, Rows = (db, mode, start, end, dt, gtms) =>
				(from t in db.CRS_sap_transaction
					join s in db.GetWellSpp(db.CRS_smb_well) on t.WorkBreakdownStructure equals s.uidSpp
					where gtms.Contains(s.uidSmbGtm.Value)
					select new MeasureRow { GtmId = s.uidSmbGtm.Value, Date = t.PostingDate, Value = (double)t.Ammount }).ToArray() },
			// Суточные суммы позиций наряд-заказа скважины по скважине наряд-заказа
			new Measure { Name = "dcFactCost", Caption = "(Ст-Д) Стоимость (факт)", Unit = "руб", Fin = true, Rows = (db, mode, start, end, dt, gtms) =>
				(from d in db.TblNarZakazPositionDay
					join p in db.TblNarZakazPosition2Stage on d.uidNarZakazPosition2Stage equals p.dbid
					join w in db.CRS_smb_well on p.uidNarZakazWell equals w.uidNarZakazWell
					where gtms.Contains(w.uidSmbGtm) && d.uidSmbWell == w.uidSmbWell
					select new { w.uidSmbGtm, d.year, d.month, d.day, d.amount }).ToArray()
					.Select(f => new MeasureRow { GtmId = f.uidSmbGtm, Date = new DateTime(f.year, f.month, f.day), Value = f.amount }) },
			// Плановая стоимость позиции на этапе, на дату первой суточной записи позиции
			new Measure { Name = "dcPlanCost", Caption = "(Ст-Д) Стоимость (план)", Unit = "руб", Fin = true, Rows = (db, mode, start, end, dt, gtms) =>
				(from p in db.TblNarZakazPosition2Stage
					join w in db.CRS_smb_well on p.uidNarZakazWell equals w.uidNarZakazWell
					where gtms.Contains(w.uidSmbGtm)
					select new
					{
						// The position's earliest daily record by year, month and day. A position
						// with no record gets null and hence a null Date.
						w.uidSmbGtm,
						Value = p.positionValue,
						First = db.TblNarZakazPositionDay.Where(d => d.uidNarZakazPosition2Stage == p.dbid)
							.OrderBy(d => d.year).ThenBy(d => d.month).ThenBy(d => d.day)
							.Select(d => new { d.year, d.month, d.day }).FirstOrDefault()
					}).ToArray()
					.Select(f => new MeasureRow { GtmId = f.uidSmbGtm, Date = f.First == null ? (DateTime?)null : new DateTime(f.First.year, f.First.month, f.First.day), Value = f.Value }) },
		};

		/// <summary>Может ли пользователь читать показатель: финансовый — читатель финансов, физический — читатель физики</summary>
		internal static bool CanRead(IIdentity identity, Measure measure)
		{
			// A measure needs exactly one right, chosen by its Fin flag.
			return measure.Fin ? CrsDataHelper.IsFinReader(identity) : CrsDataHelper.IsPhysicReader(identity);
		}

		/// <summary>Показатель по коду; null, если такого нет</summary>
		internal static Measure GetMeasure(string name)
		{
			// Linear search over the eleven measures. An unknown code gives null, which GetOuts
			// drops.
			return Measures.FirstOrDefault(f => f.Name == name);
		}

		/// <summary>
		/// Shared body of the three duration measures; the selector picks which seconds field of a
		/// balance item becomes the value.
		/// </summary>
		private static IEnumerable<MeasureRow> GetDurations(CrsContext db, Mode mode, DateTime start, DateTime end, Guid drillType, Guid[] gtms,
			Func<PivotDataController.BalanceDataItem, int> seconds)
		{
			// The query is materialized first, then seconds become days, e.g. 43200 s → 0.5.
			return PivotDataController.GetDurationQuery(db, mode, start, end, drillType, GetRefIncidents(db), gtms, gtms).ToArray()
				.Select(f => new MeasureRow { GtmId = f.GtmId, Date = f.Date, Value = TimeSpan.FromSeconds(seconds(f)).TotalDays });
		}

		/// <summary>Аварии: причина «Аварии» и все её потомки</summary>
		private static Guid[] GetRefIncidents(CrsContext db)
		{
			// Runs the hierarchy query on every call, so each duration or incident measure
			// evaluation repeats it.
			return PivotDataController.GetIncidentHierarchyCte(db, f => f.dbid == ref_losttime_reason.Аварии).Select(f => f.dbid).ToArray();
		}

		/// <summary>Скважины (неудалённые, по одной на ГТМ) с датой события (окончание бурения, строительства, ввод): по одной на дату события</summary>
		private static IEnumerable<MeasureRow> GetWellEvents(CrsContext db, Guid[] gtms, Func<CRS_smb_well, DateTime?> date)
		{
			// Deleted rows are excluded on the server. The date delegate is a plain Func, so it
			// runs in memory after ToArray. Grouping keeps the first row per GTM, so a GTM counts
			// once, and a well without the event date yields nothing.
			return db.CRS_smb_well.Where(f => !f.isDeleted && gtms.Contains(f.uidSmbGtm)).ToArray()
				.GroupBy(f => f.uidSmbGtm)
				.Select(f => f.First())
				.Where(f => date(f) != null)
				.Select(f => new MeasureRow { GtmId = f.uidSmbGtm, Date = date(f), Value = 1 });
		}

		/// <summary>Режим отнесения к дате по стадии скважины, как в сводной</summary>
		internal static Mode GetTimeMode(WellStateEnum wellState)
		{
			// Закончено maps to Drilled and Построено to Builded; every other state uses Calendar.
			return wellState == WellStateEnum.Закончено ? Mode.Drilled : wellState == WellStateEnum.Построено ? Mode.Builded : Mode.Calendar;
		}

		/// <summary>Идентификатор вида бурения (ref_drill_type) по имени маршрута или коду</summary>
		internal static Guid GetDrillTypeId(DrillTypeEnum drillType)
		{
			// Only the last decimal digit of the enum value is compared, e.g. 13 is read as 3.
			switch ((int)drillType % 10)
			{
				case (int)DrillTypeEnum.Embankment:
					return ref_drill_type.ЗБС;
				case (int)DrillTypeEnum.DrillCluster:
					return ref_drill_type.ПРБ;
				// Any remainder not matched above gets ЭБ.
				default:
					return ref_drill_type.ЭБ;
			}
		}

		/// <summary>
		/// Строки показателя по ГТМ gtms за [start, end): в режиме Calendar — на дату самой строки, в режимах
		/// Drilled и Builded — скважины, законченные бурением (построенные) в периоде, все их строки на эту дату
		/// (счётчики скважин — на дату своего события в периоде)
		/// </summary>
		internal static IEnumerable<MeasureRow> GetMeasureRows(CrsContext db, Measure measure, Mode mode, DateTime start, DateTime end, Guid drillType, Guid[] gtms)
		{
			// In Calendar mode each row keeps its own date.
			if (mode == Mode.Calendar)
			{
				// Start is inclusive and end exclusive.
				return measure.Rows(db, mode, start, end, drillType, gtms).Where(f => f.Date >= start && f.Date < end).ToArray();
			}

			// Drilled uses the drilling end and the other non-calendar mode uses the exploration
			// end. Only GTMs whose event lies in [start, end) remain, one entry each, because
			// GetWellEvents yields at most one row per GTM.
			var ends = GetWellEvents(db, gtms, f => mode == Mode.Drilled ? f.drillEndActual : f.explorationEndActual)
				.Where(f => f.Date >= start && f.Date < end)
				.ToDictionary(f => f.GtmId, f => f.Date);

			// The measure is queried only for those GTMs, not for the whole gtms argument.
			var rows = measure.Rows(db, mode, start, end, drillType, ends.Keys.ToArray());
			// Well counters keep only rows dated inside the period. Every other measure moves all
			// of a GTM's rows, whatever their own dates, onto its end date. So a well finished in
			// March puts its whole penetration into March.
			return (measure.OwnDate
					? rows.Where(f => f.Date >= start && f.Date < end)
					: rows.Select(f => new MeasureRow { GtmId = f.GtmId, Date = ends[f.GtmId], Value = f.Value }))
				.ToArray();
		}

		/// <summary>Список физических показателей</summary>
		public static ParameterInfo[] GetPhysParams()
		{
			// No rights check is made here; only the Fin flag selects.
			return GetParameterInfos(f => !f.Fin);
		}

		/// <summary>Список финансовых показателей (статей затрат), доступных пользователю</summary>
		public static ParameterInfo[] GetCostParameters(IIdentity identity)
		{
			// Financial entries are additionally limited to a user with the financial reader
			// right.
			return GetParameterInfos(f => f.Fin && CanRead(identity, f));
		}

		private static ParameterInfo[] GetParameterInfos(Func<Measure, bool> where)
		{
			// Keeps the order of the Measures array.
			return Measures.Where(where).Select(f => new ParameterInfo { Name = f.Name, Caption = f.Caption, Unit = f.Unit }).ToArray();
		}

		/// <summary>Описания финансовых графиков, доступных пользователю</summary>
		public static ChartInfo[] GetFinChartInfos(IIdentity identity)
		{
			return GetChartInfos(identity, true);
		}

		/// <summary>Описания физических графиков, доступных пользователю</summary>
		public static ChartInfo[] GetPhysChartInfos(IIdentity identity)
		{
			return GetChartInfos(identity, false);
		}

		/// <summary>По графику на показатель, который пользователь может читать</summary>
		private static ChartInfo[] GetChartInfos(IIdentity identity, bool fin)
		{
			// One chart per readable measure, and each chart lists only its own code as its
			// parameter.
			return Measures.Where(f => f.Fin == fin && CanRead(identity, f))
				.Select(f => new ChartInfo { Name = f.Name, Caption = f.Caption + ", " + f.Unit, Parameters = new[] { f.Name } }).ToArray();
		}

		/// <summary>Ряды физических показателей по периодам и объектам; по одному элементу на показатель и объект</summary>
		public static ParameterOut[] GetParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end, string[] parameters,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject,
			Guid? branchId, Guid? localityId, Guid? clusterId, Guid? wellId,
			Dn7GsEnum? dn7Gs, Dn7NnsEnum? dn7Nns, WellCategoryEnum? categories = null, Dn7WellTypeEnum? profiles = null, bool? lastParValueOnly = false)
		{
			// Runs with fin false, so codes of financial measures are silently dropped in GetOuts.
			return GetOuts(identity, false, drillType, wellState, start, end, parameters, periodBy, targetObject, branchId, localityId, clusterId, wellId, dn7Gs, dn7Nns, categories, profiles, lastParValueOnly);
		}

		/// <summary>Ряды финансовых показателей; фильтры dn7, категории и профиля идут до идентификаторов объектов</summary>
		public static ParameterOut[] GetFinParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end, string[] parameters,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject,
			Dn7GsEnum? dn7Gs, Dn7NnsEnum? dn7Nns, WellCategoryEnum? categories, Dn7WellTypeEnum? profiles,
			Guid? branchId, Guid? localityId, Guid? clusterId, Guid? wellId, bool? lastParValueOnly = false)
		{
			// Passes the filter arguments on in GetOuts order.
			return GetOuts(identity, true, drillType, wellState, start, end, parameters, periodBy, targetObject, branchId, localityId, clusterId, wellId, dn7Gs, dn7Nns, categories, profiles, lastParValueOnly);
		}

		private static ParameterOut[] GetOuts(IIdentity identity, bool fin, DrillTypeEnum drillType, WellStateEnum wellState, DateTime start, DateTime end, string[] parameters,
			ParameterOut.PeriodGroupModeEnum periodBy, ParameterOut.ObjectGroupModeEnum targetObject,
			Guid? branchId, Guid? localityId, Guid? clusterId, Guid? wellId,
			Dn7GsEnum? dn7Gs, Dn7NnsEnum? dn7Nns, WellCategoryEnum? categories, Dn7WellTypeEnum? profiles, bool? lastParValueOnly)
		{
			// A null parameter array, unknown codes, codes of the other kind and codes the user
			// cannot read are all dropped.
			var measures = (parameters ?? new string[0]).Select(GetMeasure).Where(f => f != null && f.Fin == fin && CanRead(identity, f)).ToArray();
			if (measures.Length == 0)
			{
				// Returns before any context is opened when nothing is left.
				return new ParameterOut[0];
			}

			// конец — дата включительно, как в сводной
			var endExcl = end.Date.AddDays(1);
			// Only the last digit of drillType counts (see GetDrillTypeId).
			var drillTypeId = GetDrillTypeId(drillType);
			var mode = GetTimeMode(wellState);
			// A null category means no category filter; otherwise it is compared with
			// ww.category.value.
			var category = categories?.GetEnumDisplayName(true);

			using (var db = CrsDataHelper.CreateWellsiteContext(identity))
			{
				// Each null filter drops its condition. dn7Gs and dn7Nns also require the profile
				// type they belong to. Rows are loaded and then grouped by GTM, keeping the first
				// one, so gtms holds each GTM once.
				var wells = (from w in db.GetTableSmbWell(identity)
						join ww in db.wsr_well_work on w.uidSmbGtm equals ww.dbid
						where ww.uidType == drillTypeId
							&& (branchId == null || w.uidSmbCompany == branchId)
							&& (localityId == null || w.uidSmbLocality == localityId)
							&& (clusterId == null || w.uidSmbCluster == clusterId)
							&& (wellId == null || w.uidSmbWell == wellId)
							&& (profiles == null || w.profileType == (int)profiles)
							&& (dn7Gs == null || w.profileType == (int)Dn7WellTypeEnum.Wellsight && w.dn7CodeActual == (int)dn7Gs)
							&& (dn7Nns == null || w.profileType == (int)Dn7WellTypeEnum.Manager && w.dn7CodeActual == (int)dn7Nns)
							&& (category == null || ww.category.value == category)
						select w)
					.ToArray()
					.GroupBy(f => f.uidSmbGtm)
					.ToDictionary(f => f.Key, f => f.First());
				var gtms = wells.Keys.ToArray();

				var periods = new List<DateTime>();
				// periodBy indexes PeriodMonths, so it must be 0 to 3. Starts run from the period
				// containing start up to endExcl; e.g. quarterly from 15 Feb to 30 Sep gives 1
				// Jan, 1 Apr and 1 Jul.
				for (var p = GetPeriod(start, periodBy); p < endExcl; p = p.AddMonths(PeriodMonths[(int)periodBy]))
				{
					periods.Add(p);
				}
				// With lastParValueOnly, only the final period is output, but rows are still
				// fetched for the whole range. An empty list stays empty.
				var shown = lastParValueOnly == true ? periods.Skip(periods.Count - 1).ToArray() : periods.ToArray();

				var result = new List<ParameterOut>();
				foreach (var measure in measures)
				{
					// Every row is mapped to its grouping object and to the start of its period.
					var rows = GetMeasureRows(db, measure, mode, start.Date, endExcl, drillTypeId, gtms)
						.Select(f => new { Object = GetObject(wells[f.GtmId], targetObject), Period = GetPeriod(f.Date.Value, periodBy), f.Value });

					// Rows are grouped by the (id, name) tuple, which compares by value, and
					// ordered by name. Each object gets one value per shown period, 0 where it has
					// no rows. An object with no rows for this measure produces no item.
					result.AddRange(rows.GroupBy(f => f.Object)
						.OrderBy(f => f.Key.Item2)
						.Select(g => new ParameterOut
						{
							ObjectId = g.Key.Item1,
							DisplayName = g.Key.Item2,
							ParameterName = measure.Name,
							Values = shown.Select(p => new ParameterValue { Period = p, Value = g.Where(f => f.Period == p).Sum(f => f.Value) }).ToArray()
						}));
				}

				return result.ToArray();
			}
		}

		/// <summary>
		/// Months per period, indexed by the PeriodGroupModeEnum value.
		/// </summary>
		private static readonly int[] PeriodMonths = { 1, 3, 6, 12 };

		/// <summary>Начало периода, в который попадает дата</summary>
		private static DateTime GetPeriod(DateTime date, ParameterOut.PeriodGroupModeEnum periodBy)
		{
			var months = PeriodMonths[(int)periodBy];
			// Rounds the month down to its period boundary and drops day and time; e.g. half-year
			// with September gives (9 − 1) / 6 * 6 + 1 = 7, so 1 July.
			return new DateTime(date.Year, (date.Month - 1) / months * months + 1, 1);
		}

		/// <summary>Объект группировки скважины: идентификатор и имя</summary>
		private static Tuple<Guid, string> GetObject(CRS_smb_well well, ParameterOut.ObjectGroupModeEnum targetObject)
		{
			// Locality, cluster and well group by their own id and name; any other mode groups by
			// branch.
			switch (targetObject)
			{
				case ParameterOut.ObjectGroupModeEnum.Locality:
					return Tuple.Create(well.uidSmbLocality, well.localityName);
				case ParameterOut.ObjectGroupModeEnum.Cluster:
					return Tuple.Create(well.uidSmbCluster, well.clusterName);
				case ParameterOut.ObjectGroupModeEnum.Well:
					return Tuple.Create(well.uidSmbWell, well.wellName);
				default:
					return Tuple.Create(well.uidSmbCompany, well.dzoName);
			}
		}
	}
}
