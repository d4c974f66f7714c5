/*
 * Fixed Guid ids of document types, compared against CRS_ref_doc_type.dbid. A type outside
 * PsdDocTypes is treated as РД, so a new ПСД type needs both its field and an entry in that array.
 */
using System;

namespace crs.Api
{
	/// <summary>Идентификаторы типов документов (CRS_ref_doc_type.dbid), как их отдаёт api/ref_data</summary>
	public static class RefDocObject
	{
		/// <summary>
		/// These fields must stay above PsdDocTypes: static initializers run in text order, and an
		/// array built first would hold Guid.Empty.
		/// </summary>
		public static readonly Guid ИндивидуальныйПроект = new Guid("B2C8B391-56A2-4F1D-9DF7-555F37874271");

		public static readonly Guid ГрупповойПроект = new Guid("3DCFFC1D-3FC4-4EF2-8626-E4C3D613A321");

		public static readonly Guid ГлавГосЭкспертиза = new Guid("39075B74-48A8-4F46-916B-AF8F8373144B");

		public static readonly Guid ЭкологическаяЭкспертиза = new Guid("67BDC351-9298-496E-A432-0D0814871CEE");

		public static readonly Guid ПромышленнаяЭкспертиза = new Guid("F9BF0DE4-DA4F-42F4-845E-FACECDCBBDD7");

		/// <summary>
		/// Кс11, Кс14, Кс23 and АктГорногоНадзора are not in PsdDocTypes, so they count as РД.
		/// </summary>
		public static readonly Guid Кс11 = new Guid("C65C1F2A-CB07-4BBB-9DB4-E75876B1BDAE");

		public static readonly Guid Кс14 = new Guid("7FE4EF31-B64E-4B85-882E-AD0A6AC38FC9");

		public static readonly Guid Кс23 = new Guid("FB4C4A9A-8A5B-4C33-BE88-7FADDF8D19E3");

		public static readonly Guid АктГорногоНадзора = new Guid("ADEE0339-E0B0-4034-8342-83378BA8147B");

		/// <summary>Типы документов ПСД (проекты и экспертизы); все прочие типы — РД</summary>
		public static readonly Guid[] PsdDocTypes =
		{
			ИндивидуальныйПроект,
			ГрупповойПроект,
			ГлавГосЭкспертиза,
			ЭкологическаяЭкспертиза,
			ПромышленнаяЭкспертиза,
		};
	}
}
