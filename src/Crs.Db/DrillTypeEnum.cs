namespace Crs.Db
{
	/// <summary>
	/// Вид бурения. Код пользуется двумя наборами имён, и оба должны проходить ограничение маршрута
	/// drilltypeenum (WebApiConfig строит список допустимых имён через Enum.GetValues(...).ToString(),
	/// а у псевдонимов с равным значением ToString() даёт только одно имя на значение). Поэтому все шесть
	/// членов имеют разные значения:
	/// - Well, Embankment, DrillCluster (0, 1, 2) — коды, которые WellController пишет как (int) в
	///   CRS_smb_well.drillType (0 — значение по умолчанию: обычное эксплуатационное бурение);
	/// - ЭБ, ЗБС, ПРБ (10, 11, 12) — имена маршрутов сводной и аналитики (api/dailycost/pivot/ЭБ/...).
	/// Соответствие (по WellController: DrillType_Prb → DrillCluster, DrillType_Zbs → Embankment, иначе Well):
	/// ЭБ ↔ Well, ЗБС ↔ Embankment, ПРБ ↔ DrillCluster; значение имени маршрута = код + 10.
	/// </summary>
	public enum DrillTypeEnum
	{
		/// <summary>Эксплуатационное бурение (код в CRS_smb_well.drillType)</summary>
		Well = 0,
		/// <summary>Зарезка боковых стволов (код в CRS_smb_well.drillType)</summary>
		Embankment = 1,
		/// <summary>ПРБ (код в CRS_smb_well.drillType)</summary>
		DrillCluster = 2,
		/// <summary>Эксплуатационное бурение (имя маршрута), соответствует Well</summary>
		ЭБ = 10,
		/// <summary>Зарезка боковых стволов (имя маршрута), соответствует Embankment</summary>
		ЗБС = 11,
		/// <summary>ПРБ (имя маршрута), соответствует DrillCluster</summary>
		ПРБ = 12,
	}
}
