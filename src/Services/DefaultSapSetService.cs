/*
 * Holds a fixed catalogue of Guid identifiers and a static two-level tree of TblSapCalculationSet
 * records built from them. The Guid fields are parsed once, when the type is first used.
 * DefaultSets then reuses those same values in two roles: as each record's dbid, and as the
 * uidParent that links a child to the entry whose Sets array contains it. Seven top-level entries
 * hold their children in Sets, and some children also carry uidCompanyLine arrays of
 * ref_company_line values. Nothing here reads or writes storage; the class only exposes these
 * values for other code to consume.
 */
using System;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.ServiceModel;
using System.ServiceModel.Web;
using Crs.Db;
using Crs.Db.Integration;
using Crs.Db.Integration.Smb;
using Crs.Reports;

namespace WSReport.Web.Services
{
    /// <summary>
    /// The class has only static members, so all readers share one set of values, created by the
    /// type initializer on first access; constructing an instance adds nothing.
    /// </summary>
    public class DefaultSapSetService
    {
        /// <summary>
        /// Each identifier is static readonly and a value type, so it is fixed after type
        /// initialization and compared by value. A Guid.Parse failure in any of these initializers
        /// would surface as a TypeInitializationException on the first touch of the class, making
        /// every field and DefaultSets unusable.
        /// </summary>
        public static readonly Guid СтроительствоСксважины = Guid.Parse("{704AF9E4-E562-421A-BF02-BA28DF8BC0A1}");
        /// <summary>
        /// The order in which identifiers are declared has no effect on DefaultSets; only the field
        /// each record references matters.
        /// </summary>
        public static readonly Guid СтроительствоСкважиныПрочие = Guid.Parse("{3BF59A73-77F5-4E61-90BD-2E91A03A785E}");
        /// <summary>
        /// Освоение, Бурение, Вмр, Грп, ПодКлюч and Оборудование each serve twice in DefaultSets:
        /// as the dbid of a top-level entry and as the uidParent of that entry's children.
        /// </summary>
        public static readonly Guid Освоение = Guid.Parse("{77534A5B-9D80-4704-B75A-A3D7DA7A61D4}");
        public static readonly Guid Бурение = Guid.Parse("{5A24B873-6D8D-465D-887A-BD96BE2EE379}");
        public static readonly Guid Вмр = Guid.Parse("{F5E6CF24-D84B-4441-8144-617DD2460C56}");
        public static readonly Guid Грп = Guid.Parse("{39848EBD-52A5-4F9E-9F46-8607FACD98E2}");
        public static readonly Guid ПодКлюч = Guid.Parse("{EB680C02-C8AE-4CFA-BA37-5209F592F096}");
        public static readonly Guid ПодготовкаПлощадки = Guid.Parse("{9A0BF8B8-BE38-4607-9B2B-F985A954FDED}");
        public static readonly Guid Оборудование = Guid.Parse("{6988A4C8-CAB7-47B2-A7EA-A08AFCF130F7}");
        /// <summary>
        /// The Вмр-prefixed values below are the dbid of the six children of the Вмр entry, each of
        /// which sets uidParent to Вмр.
        /// </summary>
        public static readonly Guid ВмрМобилизация = Guid.Parse("{D45CC356-927D-49F1-9EF7-03F9154A06D8}");
        public static readonly Guid ВмрПереезд = Guid.Parse("{CC82AFC3-A5F3-48CA-A9A3-19FF104F324D}");
        public static readonly Guid ВмрМонтаж = Guid.Parse("{C36AD3EA-D833-4472-A86D-509F4ED3A799}");
        public static readonly Guid ВмрДемонтаж = Guid.Parse("{D5163A32-5A7E-4560-B894-33948FA16473}");
        public static readonly Guid ВмрПередвижки = Guid.Parse("{C4136A4F-E53D-4DFD-B124-59BB407E295F}");
        public static readonly Guid ВмрПрочие = Guid.Parse("{70BF19D2-A2ED-4FF5-993C-ECCA6F042528}");
        /// <summary>
        /// The Бурение-prefixed values are the dbid of the Бурение entry's children, the largest
        /// group in DefaultSets. Several of those children also list ref_company_line values in
        /// uidCompanyLine.
        /// </summary>
        public static readonly Guid БурениеАвиэс = Guid.Parse("{7DB0DAFB-1FB5-4EB4-9FD3-AE0CA87F20B7}");
        public static readonly Guid БурениеНнбТелеметрия = Guid.Parse("{0D51AF72-C840-452D-9417-E9987B7F52BA}");
        public static readonly Guid БурениеГис = Guid.Parse("{43EB1330-E6C0-47A7-BD15-A9880F647A37}");
        public static readonly Guid БурениеЦементирование = Guid.Parse("{C580CB34-B571-43DA-ACE5-AFCC31B7D51F}");
        public static readonly Guid БурениеРастворноеСопровождение = Guid.Parse("{CE0C931C-FDD8-467A-B0E6-D3D7885558C1}");
        public static readonly Guid БурениеДолотноеСопровождение = Guid.Parse("{4BC91B80-171A-4031-BC06-96E592572E96}");
        /// <summary>
        /// Guid.Parse accepts this unbraced form as well as the braced one used on most lines, and
        /// it ignores letter case. Mixing formats therefore yields ordinary Guid values that
        /// compare equal to the same digits written any other way.
        /// </summary>
        public static readonly Guid БурениеКерноотбор = Guid.Parse("7A426E77-EBB7-4CAE-982D-6C498F413230");
        public static readonly Guid БурениеОборудованиеМгрп = Guid.Parse("{9B9792BD-125F-417E-A6C0-C48BD1CDC07D}");
        public static readonly Guid БурениеПодвескаХвостовика = Guid.Parse("{9E3E68B7-A82B-46DB-9FAF-3DE371A1EF48}");
        public static readonly Guid БурениеПеревозкаХранениеУтилизация = Guid.Parse("{B710C1B9-F80D-430E-B684-31B44B9C5514}");
        public static readonly Guid БурениеМтоОбсТрубаИОснастка = Guid.Parse("{8AA239C8-7BD9-45A9-86C7-5663FD2ADD57}");
        public static readonly Guid БурениеАвиаПеревозкиЗаСчетЗаказчика = Guid.Parse("{55CA5B78-63FF-4EF4-918A-1AF82377C7D8}");
        public static readonly Guid БурениеВодныеПеревозкиЗаСчетЗаказчика = Guid.Parse("{BE7DBD0C-259B-4366-84DB-7808F5552F8D}");
        public static readonly Guid БурениеЭкологическиеПлатежиВБюджет = Guid.Parse("{549A3321-B943-468A-9E8A-DC6AE81434F3}");
        public static readonly Guid БурениеПрочиеЗатраты = Guid.Parse("CCA0CF76-A4F5-48CD-9AA1-A39759AB9BAA");
        public static readonly Guid БурениеПодрядчикПоБурению = Guid.Parse("{1986A644-F65F-427E-91A2-22434380403A}");
        /// <summary>
        /// The record using БурениеГти carries two ref_company_line values, ГТИ and
        /// ГТИ_на_скважине, where most records with uidCompanyLine carry one.
        /// </summary>
        public static readonly Guid БурениеГти = Guid.Parse("{3A1BD615-D6AD-4C9D-A5BC-B61651795BF0}");
        public static readonly Guid БурениеПодрядчикПоСупервайзингу = Guid.Parse("{F69B53F7-6339-4F95-91FA-92EDFB5D5481}");
        public static readonly Guid БурениеУслугиПоВырезкеокна = Guid.Parse("{FEE153F7-5182-456D-9289-DD0600CD65C9}");
        /// <summary>
        /// Underscore-separated field names are used as they stand; the Guid value, not the field
        /// name, is what ends up in dbid.
        /// </summary>
        public static readonly Guid БурениеМТО_ТЗР = Guid.Parse("5262ACAC-A832-4322-8996-76371E29C816");
        public static readonly Guid БурениеМТО_ДизТопливо = Guid.Parse("72F8F559-5ADA-4100-B0C3-255764C224FD");
        public static readonly Guid БурениеМТО_Цемент = Guid.Parse("{1F320548-F277-4A44-8282-06BD55D270EB}");
        public static readonly Guid БурениеМТО_НефтьНаТехничекиеНужды = Guid.Parse("{88026260-5063-4977-812F-67BFCAF1A04C}");
        /// <summary>
        /// The record using this value sits under Бурение, not under the ПодКлюч entry; ПодКлюч is
        /// a separate top-level entry with its own children.
        /// </summary>
        public static readonly Guid БурениеПодрядчик_по_бурению_под_ключ = Guid.Parse("{E1AEF61F-C5D2-4024-AB16-873F0C3F69D9}");
        public static readonly Guid БурениеПодрядчик_ЗБС = Guid.Parse("{169C342F-169C-4D23-A382-764955F01EED}");
        public static readonly Guid БурениеПодрядчик_ЗБС_под_ключ = Guid.Parse("{5EBF65B3-D54F-4834-8ADE-5C3EB9ACC041}");
        public static readonly Guid БурениеКонсультационные_услуги_НТЦ = Guid.Parse("{7B42BFF4-8E74-417D-957B-2A623012FD8D}");
        public static readonly Guid БурениеПроектная_документация = Guid.Parse("{5F44C753-363A-47F1-9C4B-142242BD9385}");
        public static readonly Guid БурениеМТО_Галит = Guid.Parse("{3992a8a0-073e-4675-97c8-7037a27baf25}");
        public static readonly Guid БурениеМТО_Протектор = Guid.Parse("{6962c0a2-e0f5-4a58-9bdb-9e58b47c77c1}");
        public static readonly Guid БурениеМТО_КолоннаяГоловка = Guid.Parse("{543716AE-1914-4111-94C6-24CC352E87FA}");
        public static readonly Guid БурениеТехСопровождБурНаДепрессии = Guid.Parse("{87BDC04A-E790-4426-B6BA-33614DFA795B}");
        public static readonly Guid БурениеМТО_прочие_материалы = Guid.Parse("{5FF51E60-3C07-4D41-8C17-BE4426E84D9F}");
        /// <summary>
        /// ОсвоениеПодрядчикПоСупервайзингу and БурениеПодрядчикПоСупервайзингу are separate
        /// values, so records with similar roles under different parents remain distinguishable by
        /// dbid.
        /// </summary>
        public static readonly Guid ОсвоениеПодрядчикПоСупервайзингу = Guid.Parse("{C2313F6B-A0C8-4502-BE2D-A1E5F33E5978}");
        /// <summary>
        /// The Освоение-prefixed values are the dbid of the fourteen children of the Освоение
        /// entry, none of which sets uidCompanyLine.
        /// </summary>
        public static readonly Guid ОсвоениеСтоимостьУслугБригадОсвоенияТкрс = Guid.Parse("{D55D2675-0BA8-48D0-9B12-A02339CAD7AA}");
        public static readonly Guid ОсвоениеОсвоениеСкважинСтруйнымиНасосами = Guid.Parse("{05E20763-20B2-47BC-80DA-57A17A520C01}");
        public static readonly Guid ОсвоениеУслугиПоГлушениюПриготовлениюРаствораГлушенияТчРастворПромывкеОпз = Guid.Parse("{9F715A31-BAC2-4265-9D91-370CF6E75024}");
        public static readonly Guid ОсвоениеСтоимостьГисПриОсвоенииВключаяПерфорацию = Guid.Parse("{3F4DE6FD-B6B6-4F78-B4BB-C27F0FF31765}");
        public static readonly Guid ОсвоениеКРС_ГТМ = Guid.Parse("{931b5ced-4af2-46d0-b47d-f98ceeda9f7b}");
        /// <summary>
        /// ГрпСтоимостьПроппанта is declared among the Освоение fields but is placed under the Грп
        /// entry; placement is decided only by uidParent and by the Sets array in DefaultSets.
        /// </summary>
        public static readonly Guid ГрпСтоимостьПроппанта = Guid.Parse("{79EE1910-B47F-4997-96E5-1C47D52605BA}");
        public static readonly Guid ГрпГрп = Guid.Parse("{1C5DE93E-7C41-4D53-B689-3658BACCF316}");
        public static readonly Guid ОсвоениеЗатратыНаГнкт = Guid.Parse("{176E863B-57D4-43BE-A48B-C02D05153AF6}");
        public static readonly Guid ОсвоениеМтоЖидкостьДляГлушения = Guid.Parse("{33018314-4124-4495-88FF-C44FB2177B90}");
        public static readonly Guid ОсвоениеМтоПрочие = Guid.Parse("{72B0C1B2-7052-4D2D-B0F4-878FC31B2AE0}");
        public static readonly Guid ОсвоениеМтоТзр = Guid.Parse("{04E59E66-53C5-4574-9495-3B5116834A63}");
        /// <summary>
        /// ГрпСупервайзинг and ГрпМтоКварцевыйПесок, together with ГрпГрп and
        /// ГрпСтоимостьПроппанта, make up the four children of the Грп entry.
        /// </summary>
        public static readonly Guid ГрпСупервайзинг = Guid.Parse("{0E5FAB3C-C3EA-4311-B085-1848BF990BE3}");
        public static readonly Guid ГрпМтоКварцевыйПесок = Guid.Parse("{bad422f9-25a5-4771-b624-2ec72ec81666}");
        /// <summary>
        /// Lower-case, unbraced text is also accepted by Guid.Parse, and the resulting value cannot
        /// be told apart from one parsed from upper-case braced text.
        /// </summary>
        public static readonly Guid ОсвоениеМтоКислотаСоляная = Guid.Parse("8db8057b-e19d-427d-a2e8-03ddb2ec3362");
        public static readonly Guid ОсвоениеМтоПакер = Guid.Parse("b4f4107a-b7b6-497a-a5ba-fbf75de1c149");
        public static readonly Guid ОсвоениеМтоХимреагенты = Guid.Parse("CF6F8DDB-1D88-4D38-9AFF-7684065EF91A");
        public static readonly Guid ОсвоениеПрочие = Guid.Parse("6C507BBF-1EC3-4195-A581-7368263247A9");
        /// <summary>
        /// The ПодКлюч-prefixed values are the dbid of the ten children of the "ПРБ под ключ"
        /// entry. ПодКлючВМР is a different value from Вмр, so this child is not linked to the
        /// top-level Вмр entry.
        /// </summary>
        public static readonly Guid ПодКлючБуровой_подрядчик = Guid.Parse("{649D8F31-411C-490D-8B69-C80156B45954}");
        public static readonly Guid ПодКлючКерноотбор = Guid.Parse("FBF01660-6E51-4E61-A3AC-41C7C6D76019");
        public static readonly Guid ПодКлючПрочие_ГИС = Guid.Parse("1B19CCA0-596F-4DBD-ADFA-06BDD98E39CD");
        public static readonly Guid ПодКлючКонсервация = Guid.Parse("2B455365-330C-489E-BC69-5E0FC32912D2");
        public static readonly Guid ПодКлючЛиквидация = Guid.Parse("7E76A45C-97ED-4605-92AF-E489D7375C75");
        public static readonly Guid ПодКлючПодготовительные_работы = Guid.Parse("553C287C-8801-497D-995B-ABDAB0AE68F1");
        public static readonly Guid ПодКлючРекультивация = Guid.Parse("ABD9718E-1BCA-4CF0-BF8B-78923D0542B4");
        public static readonly Guid ПодКлючИспытание = Guid.Parse("D4C97F03-2AD8-4720-BEF8-1553EABFF529");
        public static readonly Guid ПодКлючВМР = Guid.Parse("56964BC8-068C-4636-9B02-2DF49E52C5F1");
        public static readonly Guid ПодКлючПрочиеПриБурении = Guid.Parse("E03064BF-BEE8-4109-9B95-2216B49D8403");
        /// <summary>
        /// Оборудование_НКТ_ФА and ОборудованиеПО are the two children of the Оборудование entry.
        /// </summary>
        public static readonly Guid Оборудование_НКТ_ФА = Guid.Parse("{DBF4D489-FB86-4AC6-9652-AC283DD2C695}");
        public static readonly Guid ОборудованиеПО = Guid.Parse("{9CC60FFE-A0CE-406D-965B-2700CF9ACD06}");
        /// <summary>
        /// ПодготовкаПлощадкиПодгПлощ is the dbid of the only top-level entry with no Sets, and no
        /// record in DefaultSets uses it as uidParent.
        /// </summary>
        public static readonly Guid ПодготовкаПлощадкиПодгПлощ = Guid.Parse("{9AD45583-D91E-4587-970B-C910B07ECEE7}");

        /// <summary>
        /// Static field initializers run in textual order, so this array must stay below every Guid
        /// field it reads; placed above them, each dbid and uidParent would be built from
        /// Guid.Empty. The field is public and not readonly, and the array and its records are
        /// single instances shared by all readers, so reassigning the field or altering a record
        /// changes what every later reader sees. Top-level entries appear in array order: ВМР,
        /// Бурение, Освоение, ГРП, Подготовка площадки, Оборудование, ПРБ под ключ.
        /// </summary>
        public static TblSapCalculationSet[] DefaultSets =
        {
            new TblSapCalculationSet
            {
                // Top-level entries set only dbid, name and Sets. Each child repeats its parent's
                // field in uidParent, so changing a parent's dbid field means changing every
                // child's uidParent to keep the link. Names need not be unique: "Прочие при
                // бурении" and "МТО: ТЗР" each appear under two parents with different dbid
                // values, so dbid is the only reliable key. Children with uidCompanyLine carry one
                // or two ref_company_line values; the rest leave it unset.
                dbid = Вмр,
                name = "ВМР",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = ВмрМобилизация, uidParent = Вмр, name = "Мобилизация" },
                    new TblSapCalculationSet { dbid = ВмрПереезд, uidParent = Вмр, name = "Переезд" },
                    new TblSapCalculationSet { dbid = ВмрМонтаж, uidParent = Вмр, name = "Монтаж" },
                    new TblSapCalculationSet { dbid = ВмрДемонтаж, uidParent = Вмр, name = "Демонтаж" },
                    new TblSapCalculationSet { dbid = ВмрПередвижки, uidParent = Вмр, name = "Передвижки" },
                    new TblSapCalculationSet { dbid = ВмрПрочие, uidParent = Вмр, name = "Прочие" },
                }
            },
            new TblSapCalculationSet
            {
                dbid = Бурение,
                name = "Бурение",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = БурениеПодрядчикПоБурению, uidParent = Бурение, name = "Подрядчик по бурению", uidCompanyLine = new[] { ref_company_line.бурение_скважин } },
                    new TblSapCalculationSet { dbid = БурениеПодрядчикПоСупервайзингу, uidParent = Бурение, name = "Услуги супервайзинга", uidCompanyLine = new[] { ref_company_line.супервайзинг } },
                    new TblSapCalculationSet { dbid = БурениеГти, uidParent = Бурение, name = "Услуги ГТИ", uidCompanyLine = new[] { ref_company_line.ГТИ, ref_company_line.ГТИ_на_скважине } },
                    new TblSapCalculationSet { dbid = БурениеАвиаПеревозкиЗаСчетЗаказчика, uidParent = Бурение, name = "Авиа перевозки" },
                    new TblSapCalculationSet { dbid = БурениеАвиэс, uidParent = Бурение, name = "АвИЭС" },
                    new TblSapCalculationSet { dbid = БурениеВодныеПеревозкиЗаСчетЗаказчика, uidParent = Бурение, name = "Водные перевозки" },
                    new TblSapCalculationSet { dbid = БурениеГис, uidParent = Бурение, name = "Услуги ГИС", uidCompanyLine = new[] { ref_company_line.ГИС_НА_СКВАЖИНЕ, ref_company_line.проведение_ГФР } },
                    new TblSapCalculationSet { dbid = БурениеДолотноеСопровождение, uidParent = Бурение, name = "Долотное сопровождение", uidCompanyLine = new[] { ref_company_line.поставщик_долот } },
                    new TblSapCalculationSet { dbid = БурениеМтоОбсТрубаИОснастка, uidParent = Бурение, name = "МТО: Обсадная труба и оснастка" },
                    new TblSapCalculationSet { dbid = БурениеМТО_ТЗР, uidParent = Бурение, name = "МТО: ТЗР" },
                    new TblSapCalculationSet { dbid = БурениеПрочиеЗатраты, uidParent = Бурение, name = "Прочие при бурении" },
                    new TblSapCalculationSet { dbid = БурениеМТО_ДизТопливо, uidParent = Бурение, name = "МТО: Диз. топливо" },
                    new TblSapCalculationSet { dbid = БурениеМТО_Цемент, uidParent = Бурение, name = "МТО: Цемент" },
                    new TblSapCalculationSet { dbid = БурениеМТО_НефтьНаТехничекиеНужды, uidParent = Бурение, name = "МТО: Нефть на техничекие нужны" },
                    new TblSapCalculationSet { dbid = БурениеМТО_прочие_материалы, uidParent = Бурение, name = "МТО: прочие материалы" },
                    new TblSapCalculationSet { dbid = БурениеМТО_Галит, uidParent = Бурение, name = "МТО: Галит" },
                    new TblSapCalculationSet { dbid = БурениеМТО_КолоннаяГоловка, uidParent = Бурение, name = "МТО: Колонная головка" },
                    new TblSapCalculationSet { dbid = БурениеМТО_Протектор, uidParent = Бурение, name = "МТО: Протектор" },
                    new TblSapCalculationSet { dbid = БурениеМТО_прочие_материалы, uidParent = Бурение, name = "МТО: прочие материалы" },
                    new TblSapCalculationSet { dbid = БурениеНнбТелеметрия, uidParent = Бурение, name = "ННБ, Телеметрия, ВЗД", uidCompanyLine = new[] { ref_company_line.ННБ, ref_company_line.телеметрия } },
                    new TblSapCalculationSet { dbid = БурениеОборудованиеМгрп, uidParent = Бурение, name = "Оборудование МГРП" },
                    new TblSapCalculationSet { dbid = БурениеПеревозкаХранениеУтилизация, uidParent = Бурение, name = "Перевозка, хранение и утилизация бурового шлама" },
                    new TblSapCalculationSet { dbid = БурениеПодвескаХвостовика, uidParent = Бурение, name = "Подвеска хвостовика", uidCompanyLine = new[] { ref_company_line.оснастка_хвостовика, ref_company_line.подвеска_колонн } },
                    new TblSapCalculationSet { dbid = БурениеРастворноеСопровождение, uidParent = Бурение, name = "Растворное сопровождение", uidCompanyLine = new[] { ref_company_line.работа_с_буровым_раствором } },
                    new TblSapCalculationSet { dbid = БурениеЦементирование, uidParent = Бурение, name = "Цементирование", uidCompanyLine = new[] { ref_company_line.цементирование_колонн } },
                    new TblSapCalculationSet { dbid = БурениеЭкологическиеПлатежиВБюджет, uidParent = Бурение, name = "Экологические платежи в бюджет" },
                    new TblSapCalculationSet { dbid = БурениеУслугиПоВырезкеокна, uidParent = Бурение, name = "Услуги по вырезке окна" },
                    new TblSapCalculationSet { dbid = БурениеТехСопровождБурНаДепрессии, uidParent = Бурение, name = "Тех сопровождение бурения на депрессии" },
                    new TblSapCalculationSet { dbid = БурениеКонсультационные_услуги_НТЦ, uidParent = Бурение, name = "Консультационные услуги (в т.ч. услуги НТЦ)" },
                    new TblSapCalculationSet { dbid = БурениеКерноотбор, uidParent = Бурение, name = "Отбор керна" },
                    new TblSapCalculationSet { dbid = БурениеПодрядчик_по_бурению_под_ключ, uidParent = Бурение, name = "Подрядчик по бурению под ключ" },
                    new TblSapCalculationSet { dbid = БурениеПодрядчик_ЗБС_под_ключ, uidParent = Бурение, name = "Подрядчик по ЗБС под ключ" },
                    new TblSapCalculationSet { dbid = БурениеПодрядчик_ЗБС, uidParent = Бурение, name = "Подрядчик по ЗБС" },
                    new TblSapCalculationSet { dbid = БурениеПроектная_документация, uidParent = Бурение, name = "Проектная документация" },
                }
            },
            new TblSapCalculationSet
            {
                dbid = Освоение,
                name = "Освоение",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = ОсвоениеПодрядчикПоСупервайзингу, uidParent = Освоение, name = "Подрядчик по супервайзингу" },
                    new TblSapCalculationSet { dbid = ОсвоениеЗатратыНаГнкт, uidParent = Освоение, name = "Затраты на ГНКТ" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоЖидкостьДляГлушения, uidParent = Освоение, name = "МТО: Жидкость глушения" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоПрочие, uidParent = Освоение, name = "МТО: Прочие" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоТзр, uidParent = Освоение, name = "МТО: ТЗР" },
                    new TblSapCalculationSet { dbid = ОсвоениеОсвоениеСкважинСтруйнымиНасосами, uidParent = Освоение, name = "Освоение скважин струйными насосами" },
                    new TblSapCalculationSet { dbid = ОсвоениеСтоимостьГисПриОсвоенииВключаяПерфорацию, uidParent = Освоение, name = "Стоимость ГИС при освоении (включая перфорацию)" },
                    new TblSapCalculationSet { dbid = ОсвоениеСтоимостьУслугБригадОсвоенияТкрс, uidParent = Освоение, name = "Стоимость услуг бригад освоения ТКРС" },
                    new TblSapCalculationSet { dbid = ОсвоениеУслугиПоГлушениюПриготовлениюРаствораГлушенияТчРастворПромывкеОпз, uidParent = Освоение, name = "Услуги по глушению, приготовлению раствора глушения (в т.ч. раствор промывки ОПЗ)" },
                    new TblSapCalculationSet { dbid = ОсвоениеКРС_ГТМ, uidParent = Освоение, name = "КРС (ГТМ)" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоКислотаСоляная, uidParent = Освоение, name = "МТО: Кислота соляная" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоПакер, uidParent = Освоение, name = "МТО: Пакер" },
                    new TblSapCalculationSet { dbid = ОсвоениеМтоХимреагенты, uidParent = Освоение, name = "МТО: Химреагенты" },
                    new TblSapCalculationSet { dbid = ОсвоениеПрочие, uidParent = Освоение, name = "Прочие при освоении" },
                }
            },
            new TblSapCalculationSet
            {
                dbid = Грп,
                name = "ГРП",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = ГрпГрп, uidParent = Грп, name = "ГРП" },
                    new TblSapCalculationSet { dbid = ГрпМтоКварцевыйПесок, uidParent = Грп, name = "МТО: Кварцевый песок" },
                    new TblSapCalculationSet { dbid = ГрпСтоимостьПроппанта, uidParent = Грп, name = "Стоимость проппанта" },
                    new TblSapCalculationSet { dbid = ГрпСупервайзинг, uidParent = Грп, name = "Супервайзинг ГРП" },
                }
            },
            new TblSapCalculationSet
            {
                dbid = ПодготовкаПлощадкиПодгПлощ,
                name = "Подготовка площадки",
            },
            new TblSapCalculationSet
            {
                dbid = Оборудование,
                name = "Оборудование",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = Оборудование_НКТ_ФА, uidParent = Оборудование, name = "НКТ и ФА" },
                    new TblSapCalculationSet { dbid = ОборудованиеПО, uidParent = Оборудование, name = "ПО" },
                }
            },
            new TblSapCalculationSet
            {
                dbid = ПодКлюч,
                name = "ПРБ под ключ",
                Sets = new []
                {
                    new TblSapCalculationSet { dbid = ПодКлючБуровой_подрядчик, uidParent = ПодКлюч, name = "Буровой подрядчик" },
                    new TblSapCalculationSet { dbid = ПодКлючВМР, uidParent = ПодКлюч, name = "ВМР" },
                    new TblSapCalculationSet { dbid = ПодКлючИспытание, uidParent = ПодКлюч, name = "Испытание" },
                    new TblSapCalculationSet { dbid = ПодКлючКерноотбор, uidParent = ПодКлюч, name = "Керн (Отбор, исследование)" },
                    new TblSapCalculationSet { dbid = ПодКлючКонсервация, uidParent = ПодКлюч, name = "Консервация" },
                    new TblSapCalculationSet { dbid = ПодКлючЛиквидация, uidParent = ПодКлюч, name = "Ликвидация" },
                    new TblSapCalculationSet { dbid = ПодКлючПодготовительные_работы, uidParent = ПодКлюч, name = "Подготовительные работы" },
                    new TblSapCalculationSet { dbid = ПодКлючПрочие_ГИС, uidParent = ПодКлюч, name = "Прочие ГИС" },
                    new TblSapCalculationSet { dbid = ПодКлючПрочиеПриБурении, uidParent = ПодКлюч, name = "Прочие при бурении" },
                    new TblSapCalculationSet { dbid = ПодКлючРекультивация, uidParent = ПодКлюч, name = "Рекультивация" },
                }
            },
        };
    }
}
