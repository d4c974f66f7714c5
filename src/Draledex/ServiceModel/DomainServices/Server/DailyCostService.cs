/*
 * Works out the daily costs of drilling a well against the positions of its order (нарзаказ),
 * writes them, and lets clients read or clear them. GetDailyCostInfo loads one snapshot: the
 * order's stages, positions, position-to-stage plan rows and daily rows, plus the well's drilling
 * operations read from the activity tables. CalcCost clears the requested range through ClearCost,
 * reloads the snapshot and walks the range day by day. It matches normalized position names
 * against the constant groups below to choose how each position is priced. SetPositionValue finds
 * or creates the stage, plan row and daily row, and appends each new one to the snapshot arrays so
 * later days reuse it. It stores them through the Insert methods, and each of those opens its own
 * context and stamps the current user and time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.Web;
using System.Xml;
using crs;
using crs.Helpers;
using Crs.Db;
using Crs.Reports.Models;
using Crs.Reports.Models.Api;
using LinqToDB;
using NLog;

namespace Draledex.ServiceModel.DomainServices.Server
{
    [EnableClientAccess(RequiresSecureEndpoint = false)]
    public class DailyCostService : BaseDomainService
    {
        /// <summary>
        /// The names are kept already normalized: lowercase, with no spaces, dots or hyphens.
        /// CalcCost compares them by substring against GetName output, so "Этап бурения" in an
        /// order becomes "этапбурения" and matches.
        /// </summary>
        const string Position_StageBuild = "этапбурения"; //название позиции в нарзаказе
        //суточные ставки
        const string Position_Ops_РаботаБурБригады = "суточнаяставкаработыбуровойбригады"; //название позиции в нарзаказе
        const string Position_Ops_УЦМС = "установкацеммоставпилотномстволе"; //название позиции в нарзаказе
        const string Position_Ops_БурениеСОтборомНеизКерна = "отборнеизолированногокерна"; //название позиции в нарзаказе
        const string Position_Ops_БурениеСОтборомИзКерна = "отборизолированногокерна"; //название позиции в нарзаказе
        const string Position_Ops_Передвижка = "передвижка"; //название позиции в нарзаказе
        const string Position_Ops_ДолотоБурение = "долотодлябурения"; //название позиции в нарзаказе
        const string Position_Ops_Расширитель = "расширительраздвижной"; //название позиции в нарзаказе
        const string Position_Ops_ГИС = "гиспод"; //название позиции в нарзаказе
        const string Position_Ops_ОЗЦ = "оплатапорезервнойставке"; //название позиции в нарзаказе
        const string Position_Ops_АвИЭС = "суточнаяставкаавиэс"; //название позиции в нарзаказе
        const string Position_Ops_ПВО_ФА = "демонтпвоифа"; //название позиции в нарзаказе
        const string Position_Ops_РезервННБ = "резервнаяставкапоннб"; //название позиции в нарзаказе
        const string Position_Ops_РаботаННБ = "ставкаработыпоннб"; //название позиции в нарзаказе
        const string Position_Ops_Мобилизация = "мобилизациянаобъектработ"; //название позиции в нарзаказе
        const string Position_Ops_Демобилизация = "демобилизация"; //название позиции в нарзаказе
        const string Position_Ops_ИнженерноеСопровождение = "инженерногосопровождения"; //название позиции в нарзаказе
        const string Position_Ops_операционнаяставкаврежимеработы = "операционнаяставкаврежимеработы"; //название позиции в нарзаказе
        const string Position_Ops_операционнаяставкаврежимеожидания = "операционнаяставкаврежимеожидания"; //название позиции в нарзаказе
        const string Position_Ops_сттьраствора = "сттьраствора"; //название позиции в нарзаказе
        //работы по завершению
        const string Position_Plan_WellEnd_СеткиДляВибросит = "сетокдлявибросит"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_фиксированнаяставканнс = "фиксированнаяставканнс"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_фиксированнаяставкагс = "фиксированнаяставкагс"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_интерпритацияданныхгисвоткрытомстволе = "интерпритацияданныхгисвоткрытомстволе"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_услугинтц = "услугинтц"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_госэкспертиза = "госэкспертиза"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_услугиумтс = "услугиумтс"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_комплектацияобсадныхколонн = "комплектацияобсадныхколонн"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_платазабуровыеотходы = "платазабуровыеотходы"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_платазавывозбуровогошлама = "платазавывозбуровогошлама"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_заутилизацию = "заутилизацию"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_экологическиеплатежи = "экологическиеплатежи"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_капитализациязатратусс = "капитализациязатратусс"; //название позиции в нарзаказе
        const string Position_Plan_WellEnd_консультационныеуслуги = "консультационныеуслуги"; //название позиции в нарзаказе
        //работники
        const string Position_Employees_ГТИ = "суточнаяставкаработыстанциигти"; //название позиции в нарзаказе    
        const string Position_Employees_СуперПоБурению = "супервайзерпобурению"; //название позиции в нарзаказе
        //закачка тампонажа (в ведомость не проставлялся тампонаж, только работа)
        const string Position_Injection1 = "направлениетампонажныйраствор"; //закачка тампонажа
        const string Position_Injection2 = "кондуктортампонажныйраствор"; //закачка тампонажа
        const string Position_Injection3 = "эксплколоннатампонажныйраствор"; //закачка тампонажа
        const string Position_Injection4 = "направлениебуфер"; //закачка тампонажа
        const string Position_Injection5 = "кондукторбуфер"; //закачка тампонажа
        const string Position_Injection6 = "эксплколоннабуфер"; //закачка тампонажа
        const string Position_CasingKind_Экспл = "экспл"; // Вид Тмп
        const string Position_CasingKind_Направление = "направление";
        const string Position_CasingKind_Кондуктор = "кондуктор";
        const string Position_CasingKind_Хвостовик = "хвостовик";
        const string Position_CasingKind_Технич = "технич";
        const string Position_Fluid_Тампонаж = "тампонаж"; //вид жидкости тампонажа (Tmp)
        const string Position_Fluid_Буфер = "буфер"; //вид жидкости буфер (Buf)
        /// <summary>
        /// стоимость оснастки устьевой головки - указывается идля каждой колонны. 
        /// Для колонны, которая идет до поверхности - указывается общая стоимость, а для остальных - 10% от этой стоимости
        /// </summary>
        const string Position_Plan_ЭтапСтоимостьОснатки = "стоимостьоснастки";//название позиции в нарзаказе
        /// <summary>
        /// по этапам
        /// </summary>
        const string Position_Plan_ЭтапНаправл = "направление";//название позиции в нарзаказе
        const string Position_Plan_ЭтапКондукт = "кондуктор";//название позиции в нарзаказе
        const string Position_Plan_ЭтапКолонна = "колонна";//название позиции в нарзаказе
        const string Position_Plan_ЭтапЦеммост = "цеммост";//название позиции в нарзаказе
        /// <summary>
        /// оборудование
        /// </summary>
        const string Position_Оборудование_подвескахвостовика = "подвескахвостовика";//название позиции в нарзаказе
        const string Position_Оборудование_стингер = "стингер";//название позиции в нарзаказе
        const string Position_Оборудование_инженерноесопровождение = "инженерноесопровождение";//название позиции в нарзаказе
        const string Position_Оборудование_оборудованиемгрп = "оборудованиемгрп";//название позиции в нарзаказе
        const string Position_Оборудование_циркуляционныйклапан = "циркуляционныйклапан";//название позиции в нарзаказе
        const string Position_Оборудование_обсадныетрубы = "обсадныетрубы";//название позиции в нарзаказе
        const string Position_Оборудование_трубаобсадная = "трубаобсадная";//название позиции в нарзаказе
        const string Position_Оборудование_труба = "труба";//название позиции в нарзаказе
        const string Position_Оборудование_фильтр = "фильтр";//название позиции в нарзаказе
        const string Position_Оборудование_пхцз = "пхцз";//название позиции в нарзаказе
        const string Position_Оборудование_центратор = "центратор";//название позиции в нарзаказе
        const string Position_Оборудование_пакр = "пакр";//название позиции в нарзаказе
        const string Position_Оборудование_пакер = "пакер";//название позиции в нарзаказе
        const string Position_OK_нецементируемыехвостовики = "нецементируемыехвостовики";//название позиции в нарзаказе

        /// <summary>
        /// Positions charged per day of work. CalcCost prices them at price × hours / 24, where the
        /// hours are those of the operations that start that day, summed per drilling stage.
        /// </summary>
        private readonly string[] Position_Ops = {
            Position_Ops_УЦМС,
            Position_Ops_РаботаБурБригады,Position_Ops_Передвижка,Position_Ops_ДолотоБурение,Position_Ops_БурениеСОтборомНеизКерна,Position_Ops_БурениеСОтборомИзКерна,Position_Ops_ГИС,Position_Ops_ОЗЦ,Position_Ops_АвИЭС,Position_Ops_ПВО_ФА,Position_Ops_РезервННБ,Position_Ops_РаботаННБ,Position_Ops_Мобилизация,Position_Ops_Демобилизация,Position_Ops_ИнженерноеСопровождение,
            Position_Ops_операционнаяставкаврежимеработы,Position_Ops_операционнаяставкаврежимеожидания,Position_Ops_сттьраствора
        };
        /// <summary>
        /// Well-completion positions. Each is charged once, at its full remaining plan value, on
        /// the day the latest-ending operation finishes, under that operation's stage.
        /// </summary>
        private readonly string[] Position_Plan_WellEnd = {
            Position_Plan_WellEnd_СеткиДляВибросит,Position_Plan_WellEnd_фиксированнаяставканнс,Position_Plan_WellEnd_фиксированнаяставкагс,Position_Plan_WellEnd_интерпритацияданныхгисвоткрытомстволе,Position_Plan_WellEnd_услугинтц,Position_Plan_WellEnd_госэкспертиза,
            Position_Plan_WellEnd_услугиумтс,Position_Plan_WellEnd_комплектацияобсадныхколонн,Position_Plan_WellEnd_платазабуровыеотходы,Position_Plan_WellEnd_платазавывозбуровогошлама,Position_Plan_WellEnd_заутилизацию,Position_Plan_WellEnd_экологическиеплатежи,Position_Plan_WellEnd_капитализациязатратусс,
            Position_Plan_WellEnd_консультационныеуслуги
        };
        /// <summary>
        /// Priced exactly like Position_Ops, in the same loop of CalcCost.
        /// </summary>
        private readonly string[] Position_Employees = {
            Position_Employees_ГТИ, Position_Employees_СуперПоБурению
        };
        private readonly string[] Position_Injections = {
            Position_Injection1, Position_Injection2, Position_Injection3, Position_Injection4, Position_Injection5, Position_Injection6
        };
        /// <summary>
        /// Positions charged on the day a stage finishes. Matching is by substring, so
        /// "направление", "кондуктор" and "колонна" also catch any longer position name that
        /// contains them.
        /// </summary>
        private readonly string[] Position_Plan_Этап = {
            Position_Plan_ЭтапСтоимостьОснатки,
            Position_Plan_ЭтапНаправл, Position_Plan_ЭтапКондукт, Position_Plan_ЭтапКондукт, Position_Plan_ЭтапКолонна, Position_Plan_ЭтапЦеммост,
            Position_Оборудование_подвескахвостовика, Position_Оборудование_инженерноесопровождение, Position_Оборудование_оборудованиемгрп, Position_Оборудование_стингер,
            Position_Оборудование_циркуляционныйклапан
        };
        /// <summary>
        /// Pipe and casing items, charged on the stage-finish day. When the name carries a diameter
        /// in mm, it must equal the stage's diameter; otherwise a plan row for that stage is
        /// needed.
        /// </summary>
        private readonly string[] Position_Оборудование = {
            Position_Оборудование_обсадныетрубы, Position_Оборудование_трубаобсадная, Position_Оборудование_труба, Position_Оборудование_фильтр,
            Position_Оборудование_пхцз
        };
        /// <summary>
        /// Equipment classes matched by substring, such as "пакер". They are priced by the same
        /// stage-finish rule as Position_Оборудование.
        /// </summary>
        private readonly string[] Position_Оборудование_Класс = {
            Position_Оборудование_центратор, Position_Оборудование_пакр, Position_Оборудование_пакер,
        };

        private static readonly NLog.ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passes the caller's identity to the shared well query with a null third argument.
        /// GetDailyCostInfo takes its well from this query.
        /// </summary>
        static IQueryable<CRS_smb_well> GetTableSmbWell(CrsContext ctx, System.Security.Principal.IIdentity identity)
        {
            return DomainQueryHelper.GetTableSmbWell(ctx, identity, null);
        }

        [Invoke]
        public DailyCostWellInfo GetDailyCostInfo(Guid uidWell)
        {
            // The client entry discards the operations. CalcCost calls the private overload so it
            // can reuse them.
            return GetDailyCostInfo(uidWell, out _);
        }

        /// <summary>Сведения о суточных затратах скважины и её операции бурения (null, если наряд-заказа нет)</summary>
        private DailyCostWellInfo GetDailyCostInfo(Guid uidWell, out List<BuildingOperation> ops)
        {
            // Set first so the out parameter is assigned when the method returns null early.
            ops = null;
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                // Wells without a linked order well are filtered out here, so a null result means
                // the well has no order.
                var well = GetTableSmbWell(ctx, ServiceContext.User.Identity).FirstOrDefault(f => f.uidSmbWell == uidWell && f.uidNarZakazWell != null);
                var nzWell = well == null ? null : ctx.TblNarZakazWell.FirstOrDefault(f => f.dbid == well.uidNarZakazWell);
                if (nzWell == null)
                    return null;
                ops = GetBuildingOperations(ctx, uidWell);
                var kinds = ops.Select(o => o.uidKindStage).Distinct().ToArray();
                // Stage names are looked up only for the stage kinds that occur in the operations.
                // StageDay below indexes this dictionary by those same keys.
                var names = ctx.wsr_drill_stage.Where(f => kinds.Contains(f.dbid)).ToDictionary(f => f.dbid, f => f.name);
                return new DailyCostWellInfo
                {
                    NzWell = nzWell,
                    NzStages = ctx.TblNarZakazStage.Where(f => f.uidNarZakazWell == nzWell.dbid).ToArray(),
                    NzPositions = ctx.TblNarZakazPosition.Where(f => f.uidNarZakaz == nzWell.uidNarZakaz).OrderBy(f => f.num).ToArray(),
                    NzPositionsStages = ctx.TblNarZakazPosition2Stage.Where(f => f.uidNarZakazWell == nzWell.dbid).ToArray(),
                    NzDailyItems = (from d in ctx.TblNarZakazPositionDay
                                    join p in ctx.TblNarZakazPosition2Stage on d.uidNarZakazPosition2Stage equals p.dbid
                                    where p.uidNarZakazWell == nzWell.dbid && d.uidSmbWell == uidWell
                                    select d).ToArray(),
                    StageDay = ops.GroupBy(o => o.uidKindStage).Select(g => new StageDay
                    {
                        // There is one StageDay per stage kind, spanning from the earliest start
                        // to the latest end of its operations. GetBuildingOperations fills
                        // timeBegin and timeEnd for every operation, so both .Value calls have a
                        // value. CalcCost uses DateFinish to find each stage's finish day.
                        DateBegin = g.Min(o => o.timeBegin.Value),
                        DateFinish = g.Max(o => o.timeEnd.Value),
                        uidStageKind = g.Key,
                        StageName = names[g.Key]
                    }).OrderBy(f => f.DateBegin).ToArray(),
                    UidWell = uidWell,
                    WellName = well.wellName
                };
            }
        }

        /// <summary>
        /// Операции бурения скважины по времени: этап бурения — вид этапа; конец операции без timeEnd — начало плюс баланс времени
        /// </summary>
        private static List<BuildingOperation> GetBuildingOperations(CrsContext ctx, Guid uidWell)
        {
            // The filter follows the navigation chain from the activity up to the well phase.
            // Seconds are summed as double? so that an activity with no time-balance rows gives
            // null rather than failing. AsEnumerable moves the sorting into memory, so num is each
            // operation's index in start-time order. A missing end is its start plus the balance:
            // start 08:00 with 3600 s and 1800 s of balance gives an end of 09:30.
            return ctx.GetTable<wsr_drill_activity>()
                .Where(a => a.drill_stage_fact.drill_stage.stage.complex.well_phase.uidWell == uidWell)
                .Select(a => new
                {
                    a.activity,
                    a.drill_stage_fact.uidDrillStage,
                    a.drill_stage_fact.drill_stage.stage.complex,
                    seconds = ctx.wsr_drill_time_balance.Where(t => t.drill_base_work.uidDrillActivity == a.dbid).Sum(t => (double?)t.duration)
                })
                .AsEnumerable()
                .OrderBy(a => a.activity.timeBegin)
                .Select((a, i) => new BuildingOperation
                {
                    timeBegin = a.activity.timeBegin,
                    timeEnd = a.activity.timeEnd ?? a.activity.timeBegin.AddSeconds(a.seconds ?? 0),
                    uidKindStage = a.uidDrillStage,
                    num = i,
                    uidAction = a.activity.dbid,
                    uidKind = a.complex.uidType,
                    endComplex = a.complex.timeEnd
                })
                .ToList();
        }


        /// <summary>
        /// вставляем Stage в бд
        /// </summary>
        /// <param name="stage"></param> 
        [Invoke]
        public void InsertNarZakazStage(TblNarZakazStage stage)
        {
            // Each insert opens its own context. Creator and editor are both set to the calling
            // user, and both times are set to the same moment.
            using (var c = CrsDataHelper.CreateWellsiteContext(null))
            {
                stage.creatorName = ServiceContext.User.Identity.Name;
                stage.editorName = stage.creatorName;
                stage.timeCreation = DateTime.Now;
                stage.timeEditing = stage.timeCreation;

                c.Insert(stage);
            }
        }

        /// <summary>
        /// вставляем Position2Stage в бд
        /// </summary>
        /// <param name="position2stage"></param> 
        [Invoke]
        public void InsertNarZakazPosition2Stage(TblNarZakazPosition2Stage position2stage)
        {
            // Same stamping as InsertNarZakazStage, applied to the row that links a position to a
            // stage.
            using (var c = CrsDataHelper.CreateWellsiteContext(null))
            {
                position2stage.creatorName = ServiceContext.User.Identity.Name;
                position2stage.editorName = position2stage.creatorName;
                position2stage.timeCreation = DateTime.Now;
                position2stage.timeEditing = position2stage.timeCreation;

                c.Insert(position2stage);
            }
        }

        /// <summary>
        /// вставляем или обновляем ставку position2stage в бд
        /// </summary>
        /// <param name="position"></param> 
        [Invoke]
        public void InsertOrUpdateNarZakazPositionDay(TblNarZakazPositionDay position)
        {
            using (var c = CrsDataHelper.CreateWellsiteContext(null))
            {
                // The stored row, if there is one, keeps its original creator and creation time.
                // For a new row, or one without them, the current user and time are used. Editor
                // and edit time always become the current ones.
                var stored = c.GetTable<TblNarZakazPositionDay>().FirstOrDefault(p => p.dbid == position.dbid);
                position.creatorName = stored != null && stored.creatorName != null
                    ? stored.creatorName
                    : ServiceContext.User.Identity.Name;
                position.editorName = ServiceContext.User.Identity.Name;
                position.timeCreation = stored != null && stored.timeCreation != DateTime.MinValue
                    ? stored.timeCreation
                    : DateTime.Now;
                position.timeEditing = DateTime.Now;

                // Writes the whole row keyed by dbid. It inserts when no row exists and replaces
                // every column when one does.
                c.InsertOrReplace(position);
            }
        }

        /// <summary>
        /// Очистка
        /// </summary>
        [Invoke]
        public Boolean ClearCost(Guid uidWell, DateTime dateFrom, DateTime dateTo, Guid[] narZakazPosition)
        {
            // Works on the same snapshot as the client read. Each deletion runs on a separate
            // context from the one that loaded it.
            var costs = GetDailyCostInfo(uidWell);
            if (costs != null)
            {
                using (var c = CrsDataHelper.CreateWellsiteContext(null))
                {
                    foreach (var dailyItem in costs.NzDailyItems)
                    {
                        DateTime cDate = new DateTime(dailyItem.year, dailyItem.month, dailyItem.day);
                        // A row is removed when its day falls from dateFrom's day through dateTo.
                        // Because the row's day is at midnight, a dateTo of midnight on day D
                        // still includes day D.
                        if (cDate >= dateFrom.Date && cDate <= dateTo) 
                        {
                            var position2Stage =
                                costs.NzPositionsStages.FirstOrDefault(
                                    i => i.dbid == dailyItem.uidNarZakazPosition2Stage);
                            // Daily rows whose plan row is not in the snapshot are left in place.
                            if (position2Stage != null)
                            {
                                // An empty filter clears every position. Otherwise the ids are
                                // order-position ids, the same ids CalcCost filters on, so both
                                // methods act on the same set.
                                if (!narZakazPosition.Any() ||
                                    narZakazPosition.Contains(position2Stage.uidNarZakazPosition))
                                {
                                    c.Delete(dailyItem);
                                }
                            }
                        }
                    }
                }
            }
            // The result is true whether or not anything was deleted or an order exists.
            return true;
        }


        /// <summary>
        /// One drilling activity in time order. uidKindStage is the drilling-stage id that CalcCost
        /// groups by and matches against StageDay and the order stages.
        /// </summary>
        private class BuildingOperation
        {
            public DateTime? timeBegin { get; set; }

            public DateTime? timeEnd { get; set; }

            public double? mdBottom { get; set; }

            public double? mdTop { get; set; }

            public string abbrValue { get; set; }

            public Guid uidKindStage { get; set; }

            public int num { get; set; }

            public Guid uidAction { get; set; }

            public Guid? uidRun { get; set; }

            public Guid? uidDetail { get; set; }

            public Guid? uidKind { get; set; }

            public DateTime? endComplex { get; set; }
        }

        /// <summary>
        /// Расчёт суточных затрат за [dayFrom, dayTo] по операциям бурения: суточные ставки — в дни операций этапа
        /// по доле отработанных часов, позиции этапов и оборудования — в день окончания этапа планом этого этапа (по диаметру, если он в названии),
        /// позиции завершения — в день окончания последней операции
        /// </summary>
        [Invoke]
        public Boolean CalcCost(Guid uidWell, DateTime dayFrom, DateTime dayTo, Guid[] narZakazPosition)
        {
            // The range is cleared before reloading. This lets SetPositionValue recreate the rows,
            // and it means GetPlanPositions no longer counts plan rows whose only daily rows lay
            // inside the range as already charged. Plan rows charged outside the range stay
            // excluded, so their value is not charged again.
            ClearCost(uidWell, dayFrom, dayTo, narZakazPosition);
            var costs = GetDailyCostInfo(uidWell, out var ops);
            if (costs == null)
                return false;
            // The filter compares against position dbid. Names are normalized once here, and a
            // null name becomes an empty string, which matches no constant.
            var positions = costs.NzPositions
                .Where(p => !narZakazPosition.Any() || narZakazPosition.Contains(p.dbid))
                .Select(p => new { pos = p, name = GetName(p.name ?? "") })
                .ToArray();
            // The operation with the latest end. Its end day triggers the well-completion
            // positions, and its stage receives them.
            var last = ops.OrderBy(o => o.timeEnd).LastOrDefault();
            // Both ends of the range are included, by whole days.
            for (var date = dayFrom.Date; date <= dayTo.Date; date = date.AddDays(1))
            {
                foreach (var dayOps in GetOperations(ops, date))
                {
                    var stageName = costs.StageDay.First(s => s.uidStageKind == dayOps.Key).StageName;
                    // Operations are counted wholly on the day they start, even when they run past
                    // midnight. Example: price 48000 with operations 06:00–12:00 and 13:00–16:00
                    // gives 9 h, and 48000 × 9 / 24 = 18000.
                    var hours = dayOps.Sum(o => (o.timeEnd.Value - o.timeBegin.Value).TotalHours);
                    foreach (var p in positions.Where(p => EqualName(p.name, Position_Ops) || EqualName(p.name, Position_Employees)))
                        SetPositionValue(date.Year, date.Month, date.Day, (p.pos.price ?? 0) * hours / 24, costs, p.pos, dayOps.Key, stageName);
                }
                foreach (var stage in costs.StageDay.Where(s => s.DateFinish.Date == date))
                {
                    // The stage's diameter comes from its normalized name, such as
                    // "кондуктор324мм", which gives 0.324. It is null when the name has no
                    // diameter.
                    var stageDiameter = GetDiameter(GetName(stage.StageName ?? ""));
                    foreach (var p in positions.Where(p => EqualName(p.name, Position_Plan_Этап) || EqualName(p.name, Position_Оборудование) || EqualName(p.name, Position_Оборудование_Класс)))
                    {
                        var diameter = GetDiameter(p.name);
                        // Remaining plan rows of this position whose order stage is this stage,
                        // matched either by stage kind or by equal normalized stage name.
                        var planned = GetPlanPositions(costs, p.pos)
                            .Where(n2s => costs.NzStages.Any(s => s.dbid == n2s.uidNarZakazStage && (s.uidStageKind == stage.uidStageKind || GetName(s.stageName ?? "") == GetName(stage.StageName ?? ""))))
                            .ToList();
                        // A position with a diameter is charged only when it equals the stage's
                        // diameter within 1e-6 m, even if no plan row exists. A position without a
                        // diameter needs at least one remaining plan row for this stage.
                        var match = diameter != null
                            ? stageDiameter != null && Math.Abs(diameter.Value - stageDiameter.Value) < 1e-6
                            : planned.Any();
                        if (match)
                            SetPositionValue(date.Year, date.Month, date.Day, planned.Any() ? planned.Sum(n2s => n2s.positionValue) : GetPlanValue(costs, p.pos), costs, p.pos, stage.uidStageKind, stage.StageName);
                    }
                }
                // Runs on the calendar day the last operation ends. If that day is outside the
                // range, completion positions are not written.
                if (last != null && last.timeEnd.Value.Date == date)
                {
                    var stageName = costs.StageDay.First(s => s.uidStageKind == last.uidKindStage).StageName;
                    foreach (var p in positions.Where(p => EqualName(p.name, Position_Plan_WellEnd)))
                        SetPositionValue(date.Year, date.Month, date.Day, GetPlanValue(costs, p.pos), costs, p.pos, last.uidKindStage, stageName);
                }
            }
            return true;
        }

        private double? GetDiameter(string posName)
        {
            // The casing form is tried first, since it needs a casing word before the number. The
            // bit form needs the name to start with the number.
            return GetCasingDiameter(posName) ?? GetBitDiameter(posName);
        }

        private IEnumerable<IGrouping<Guid, BuildingOperation>> GetOperations(List<BuildingOperation> ops, DateTime date)
        {
            // Only operations starting on the given day are taken. Each group holds one stage
            // kind's operations for that day.
            return from i in ops where i.timeBegin != null && i.timeEnd != null && i.timeBegin.Value.Date == date 
                   group i by i.uidKindStage;
        }

        private double GetPlanValue(DailyCostWellInfo costs, TblNarZakazPosition pos)
        {
            // Total of the position's remaining plan rows over all stages. It is 0 when none
            // remain.
            return GetPlanPositions(costs, pos).Sum(p => p.positionValue);
        }
        private List<TblNarZakazPosition2Stage> GetPlanPositions(DailyCostWellInfo costs, TblNarZakazPosition pos)
        {
            // A plan row counts only while it has a positive value and no daily row yet. Once
            // SetPositionValue appends a daily row for it, the row drops out, so later stages or
            // days do not charge the same plan value again.
            var items = from p in costs.NzPositionsStages
                where p.uidNarZakazPosition == pos.dbid && p.positionValue > 0 && costs.NzDailyItems.All(d => d.uidNarZakazPosition2Stage != p.dbid)
                select p;
            return items.ToList();
        }

        private double? GetBitDiameter(string posName)
        {
            // The whole text before "мм" has to be a number. "215,9мм" gives 215.9 mm, which is
            // 0.2159 m, while "долото215,9мм" fails to parse and gives null.
            var end = posName.IndexOf("мм");
            if (end < 0) return null;

            var strValue = posName.Substring(0, end);
            double? val = null;
            try
            {
                // Names coming from CalcCost have had their dots stripped by GetName, so a decimal
                // separator can arrive only as a comma. It is turned into the dot that
                // XmlConvert's invariant format expects. A parse error is swallowed and leaves
                // null.
                val = XmlConvert.ToDouble(strValue.Replace(',', '.'));
                val = val/1000;
            }
            catch
            {
            }
            return val;
        }

        private double? GetCasingDiameter(string posName)
        {
            // The templates are tried in order, and the first one found before "мм" decides the
            // result. The number is the text between that template and "мм": "кондуктор324мм"
            // gives 0.324 m. If that text does not parse, the result is null and no later template
            // is tried.
            string[] strTemplates = { "направление", "кондуктор", "колонну", Position_CasingKind_Хвостовик, "хвостовики", "диаметром" };
            var end = posName.IndexOf("мм");
            if (end < 0)
                return null;

            foreach (var strTemplate in strTemplates)
            {
                var pos = posName.IndexOf(strTemplate);
                if (pos >= 0 && pos < end)
                {
                    var strValue = posName.Substring(pos + strTemplate.Length, end - pos - strTemplate.Length);

                    double? val = null;
                    try
                    {
                        val = XmlConvert.ToDouble(strValue.Replace(',', '.'));
                        val = val/1000;
                    }
                    catch
                    {
                    }
                    return  val;
                }
            }
            return null;
        }

        private void SetPositionValue(int year, int month, int day, double amount, DailyCostWellInfo costs, TblNarZakazPosition pos, Guid uidStageKind, string stageName)
        {
            // The order stage is looked up by stage kind only. An order stage that was matched by
            // name alone in CalcCost still causes a new stage of this kind to be created here.
            var stage = costs.NzStages.FirstOrDefault(s => (s.uidStageKind == null && uidStageKind == null) || s.uidStageKind == uidStageKind);
            if (stage == null)
            {
                stage = new TblNarZakazStage
                {
                    dbid = Guid.NewGuid(),
                    stageName = stageName,
                    uidStageKind = uidStageKind,
                    uidNarZakazWell = costs.NzWell.dbid
                };
                // The new stage is stored at once and appended to the snapshot, so later calls in
                // the same CalcCost run find it instead of creating another.
                InsertNarZakazStage(stage);
                costs.NzStages = costs.NzStages.Concat(new[] { stage }).ToArray();
            }
            var n2s = costs.NzPositionsStages.FirstOrDefault(
                            i => i.uidNarZakazPosition == pos.dbid && i.uidNarZakazStage == stage.dbid);
            if (n2s == null)
            {
                n2s = new TblNarZakazPosition2Stage
                {
                    dbid = Guid.NewGuid(),
                    uidNarZakazPosition = pos.dbid,
                    uidNarZakazWell = costs.NzWell.dbid,
                    uidNarZakazStage = stage.dbid
                };
                // The position-to-stage row is created with no plan value and appended for reuse,
                // just like the stage above.
                InsertNarZakazPosition2Stage(n2s);
                costs.NzPositionsStages = costs.NzPositionsStages.Concat(new[] { n2s }).ToArray();
            }
            // There is at most one daily row per plan row and calendar day. A second call for the
            // same day overwrites its amount rather than adding to it.
            var d = costs.NzDailyItems.FirstOrDefault(
                i => i.year == year && i.month == month && i.day == day && i.uidNarZakazPosition2Stage == n2s.dbid);
            if (d == null)
            {
                d = new TblNarZakazPositionDay
                    {
                        dbid = Guid.NewGuid(),
                        uidNarZakazPosition2Stage = n2s.dbid,
                        uidSmbWell = costs.UidWell,
                        year = year,
                        month = month,
                        day = day
                    };
                // The new row joins the snapshot before it is stored. That excludes its plan row
                // from GetPlanPositions for the rest of the run.
                costs.NzDailyItems = costs.NzDailyItems.Concat(new[] { d }).ToArray();
            }
            // The row is written only when the amount differs, so a rerun that produces the same
            // value leaves the stored editor and edit time unchanged.
            if (d.amount != amount)
            {
                d.amount = amount;
                InsertOrUpdateNarZakazPositionDay(d);
            }
        }

        private String GetName(String name)
        {
            // Lowercases, trims, and removes spaces, dots and hyphens: "Этап бурения - 1." becomes
            // "этапбурения1". Both sides of every name comparison in CalcCost pass through here.
            return name.ToLower().Trim().Replace(" ", "").Replace(".", "").Replace("-", "");
        }

        private bool EqualName(String name1, String name2)
        {
            // A plain ordinal substring test. The first argument is expected to be already
            // normalized.
            return name1.Contains(name2);
        }

        private bool EqualName(String name1, String[] names, bool checkFirstPosition = false)
        {
            // With checkFirstPosition set, a constant counts only when the name starts with it.
            // Otherwise it may occur anywhere, which is the form CalcCost uses.
            if (checkFirstPosition)
            {
                return names.Any(i => name1.IndexOf(i, System.StringComparison.Ordinal) == 0);
            }
            else
            {
                return names.Any(name1.Contains);
            }
        }
    }
}
