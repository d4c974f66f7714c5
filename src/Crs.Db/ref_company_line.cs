/*
 * Gives fixed ids of contractor activity lines as named static readonly Guids, parsed once when
 * the class initialises. Arrays such as TblSapCalculationSet.uidCompanyLine hold ids from this
 * reference.
 */
using System;

namespace Crs.Db
{
	/// <summary>Идентификаторы справочника направлений деятельности подрядчиков</summary>
	public static class ref_company_line
	{
		/// <summary>
		/// The field names follow the reference entries. Adding a line means adding a field with
		/// the dbid of an existing reference row.
		/// </summary>
		public static readonly Guid бурение_скважин = new Guid("79F8217B-D938-4857-9A6C-D199F832751D");
		public static readonly Guid супервайзинг = new Guid("7227337B-43D7-4BD2-8AE1-81B0FF4E8CA9");
		public static readonly Guid ГТИ = new Guid("3B78311D-12B9-42FF-B4BF-085E3D98FA1D");
		public static readonly Guid ГТИ_на_скважине = new Guid("A21FF152-5258-4C4D-A743-DD57B40BB409");
		public static readonly Guid ГИС_НА_СКВАЖИНЕ = new Guid("7DD3E7A4-8B09-4754-A30E-0F7AD9960188");
		public static readonly Guid проведение_ГФР = new Guid("00019224-58A8-4134-8710-09E0431B6072");
		public static readonly Guid поставщик_долот = new Guid("2F8CFDD3-9B85-4F0B-A2C8-E6CD6B0851DF");
		public static readonly Guid ННБ = new Guid("65BA3162-0FF1-430E-A8AA-D09A493039AB");
		public static readonly Guid телеметрия = new Guid("27F8B0FA-38B2-41E4-B720-3EAFAFB31D1D");
		public static readonly Guid оснастка_хвостовика = new Guid("E55CC6F3-C9E0-4185-980F-F269575821EB");
		public static readonly Guid подвеска_колонн = new Guid("C0BCF3E9-870E-46A9-9BE2-C235F0A41DFF");
		public static readonly Guid работа_с_буровым_раствором = new Guid("771DB73C-DC5A-4429-854C-D979AEDED838");
		public static readonly Guid цементирование_колонн = new Guid("B664760F-6FC7-4E5B-A970-8C9DED9B4DB2");
	}
}
