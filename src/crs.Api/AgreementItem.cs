using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Договор (из Lotus); набор OData «Agreements»</summary>
	public class AgreementItem
	{
		/// <summary>Идентификатор документа Lotus; ключ OData</summary>
		[Key, Required]
		public string DocId { get; set; }

		/// <summary>Идентификатор основного документа (для доп. соглашений)</summary>
		public string BaseDocId { get; set; }

		/// <summary>Тип документа</summary>
		public string DocTypeName { get; set; }

		/// <summary>Внешний идентификатор</summary>
		public string externalID { get; set; }

		/// <summary>Филиал (ДЗО): Guid строкой</summary>
		public string branchUID { get; set; }

		public string branchName { get; set; }

		/// <summary>Подрядчик</summary>
		public string contractorName { get; set; }

		/// <summary>Код услуги (КТ020)</summary>
		public string serviceCode { get; set; }

		public string serviceName { get; set; }

		public DateTime? signatureDate { get; set; }

		/// <summary>Начало действия</summary>
		public DateTime? startDate { get; set; }

		/// <summary>Окончание действия</summary>
		public DateTime? finalDate { get; set; }
	}
}
