using System;

namespace Crs.Db
{
	/// <summary>Модули ИС «Церера» в udpsys (udp_Modules.idf) и их имена в журнале</summary>
	public static class CeresModule
	{
		/// <summary>Веб-модуль (этот сайт)</summary>
		public static readonly Guid WebId = new Guid("8A83D981-0196-4207-9856-2E17383686CB");

		/// <summary>Имя веб-модуля в журнале</summary>
		public const string WebName = "Церера";

		/// <summary>Служба интеграции (СМБ, НСИ, OIS, SAP); её настройки APP_settings — запросы обновления</summary>
		public static readonly Guid SvcId = new Guid("6AA84100-C443-4C04-B60D-BB73B3727C98");

		/// <summary>Интеграция договоров (Lotus, ТЭБД)</summary>
		public static readonly Guid AgreementServiceAppId = new Guid("9FBCEFD2-33CB-4DA8-A040-972EA6C45E15");

		/// <summary>Интеграция транзакций SAP (СМБ-Транзакции)</summary>
		public static readonly Guid SapTransactionServiceAppId = new Guid("2107171F-313C-41E9-8DE1-866D0801AA5B");

		/// <summary>Интеграция СМБ-ЭРА (планы бурения и капремонта)</summary>
		public static readonly Guid EraServiceAppId = new Guid("89BBB10C-27EF-4A2E-8FC3-6D00DAA81AF8");

		/// <summary>Интеграция СМБ-НСИ</summary>
		public static readonly Guid NsiServiceAppId = new Guid("2E8C3C6E-1CCD-422F-9576-00374E35409C");

		/// <summary>Интеграция СМБ</summary>
		public static readonly Guid SmbServiceAppId = new Guid("B519241A-7108-46D3-9A68-C5CA91E02264");
	}
}
