using System;

namespace crs.model.Integration.Lotus
{
	/// <summary>Договор в виде, принятом интеграцией с Lotus</summary>
	public class AgreementItem
	{
		public string DocumentId { get; set; }

		public string BaseDocumentId { get; set; }

		public string DocumentTypeName { get; set; }

		public string ExternalID { get; set; }

		/// <summary>Филиал (ДЗО)</summary>
		public string BranchName { get; set; }

		/// <summary>Подрядчик</summary>
		public string Contragent { get; set; }

		/// <summary>Код услуги КТ020</summary>
		public string Code_KT020 { get; set; }

		public string ServiceName { get; set; }

		public DateTime? SignDate { get; set; }

		/// <summary>Начало действия</summary>
		public DateTime BeginDate { get; set; }

		/// <summary>Окончание действия</summary>
		public DateTime EndDate { get; set; }
	}
}
