using System;
using System.Security.Principal;
using crs.Api;
using Crs.Db;

namespace crs.Helpers
{
	/// <summary>Интеграции: договоры Lotus, SAP (БЕ, транзакции, классификация затрат), НСИ, структура УСОИ</summary>
	public static class CrsIntegrationHelper
	{
		/// <summary>Добавить или обновить договоры, полученные из Lotus, в пределах периода [from, to]</summary>
		public static void InsertOrUpdate(crs.model.Integration.Lotus.AgreementItem[] items, DateTime from, DateTime to)
		{
			throw new NotImplementedException();
		}

		/// <summary>Компания СМБ по коду балансовой единицы SAP; null, если код неизвестен</summary>
		public static Guid? TryGetSmbCompanyFromSapBe(string sapBeCode)
		{
			throw new NotImplementedException();
		}

		/// <summary>Наборы и статьи классификации затрат SAP</summary>
		public static SapCalculationSetInfo GetSapCalculationSetInfo(CrsContext db, IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Пересчитать категории затрат по сохранённой классификации (фоновая задача)</summary>
		public static void UpdateCostCategories()
		{
			throw new NotImplementedException();
		}

		/// <summary>Интеграция транзакций SAP: найти новые файлы данных в папке (null — папка из настроек) и при load == true загрузить их</summary>
		public static void CheckForNewDataFiles(string dataDirectory, bool load)
		{
			throw new NotImplementedException();
		}

		/// <summary>Интеграция НСИ: загрузить новые элементы справочников; identity == null — от имени службы</summary>
		public static void LoadNewNsiItems(IIdentity identity)
		{
			throw new NotImplementedException();
		}

		/// <summary>Прочитать структуру компании из XLS-файла кодов УСОИ</summary>
		public static UsoiCompanyStructureItem[] GetUsoiCompanyStructure(string filePath)
		{
			throw new NotImplementedException();
		}
	}
}
