using System;

namespace Crs.Db
{
	/// <summary>Идентификаторы справочника видов бурения (значения well_phase.uidType)</summary>
	public static class ref_drill_type
	{
		/// <summary>Эксплуатационное бурение</summary>
		public static readonly Guid ЭБ = new Guid("C14EED9F-E6E2-49ED-829E-7968664A6151");

		/// <summary>Зарезка боковых стволов</summary>
		public static readonly Guid ЗБС = new Guid("9F7FB794-7A94-47FA-BDBC-0DF73E72BBE6");

		/// <summary>ПРБ</summary>
		public static readonly Guid ПРБ = new Guid("668432B2-5A14-4783-840D-4A00A13819D3");
	}
}
