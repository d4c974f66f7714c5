namespace WSReport.Web.Model
{
	/// <summary>Предопределённые группы показателей отображения</summary>
	static class DisplayGroups
	{
		/// <summary>Глубины</summary>
		internal const string GRP_DEPTHS = "GRP_DEPTHS";

		/// <summary>Продолжительности</summary>
		internal const string GRP_DURATIONS = "GRP_DURATIONS";

		/// <summary>Атрибуты скважины</summary>
		internal const string GRP_WELL_ATTRIBUTES = "GRP_WELL_ATTRIBUTES";

		/// <summary>Оборудование</summary>
		internal const string GRP_EQUIPMENTS = "GRP_EQUIPMENTS";

		/// <summary>Подрядчики</summary>
		internal const string GRP_CONTRACTORS = "GRP_CONTRACTORS";

		/// <summary>Времена строительства</summary>
		internal const string GRP_BUILDTIMERANGE = "GRP_BUILDTIMERANGE";

		/// <summary>Конструкция</summary>
		internal const string GRP_CONSTRUCTION = "GRP_CONSTRUCTION";
	}
}
