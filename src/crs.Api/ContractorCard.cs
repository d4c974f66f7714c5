using System;
using System.Collections.Generic;

namespace crs.Api
{
	/// <summary>Карточка подрядчика за период: реквизиты и список показателей</summary>
	public class ContractorCard
	{
		/// <summary>Идентификатор подрядчика (REF_company.dbid)</summary>
		public Guid ContractorId { get; set; }

		/// <summary>Краткое наименование</summary>
		public string Name { get; set; }

		/// <summary>Полное наименование</summary>
		public string FullName { get; set; }

		/// <summary>Код подрядчика в SAP</summary>
		public string SapContractor { get; set; }

		/// <summary>Начало периода</summary>
		public DateTime Start { get; set; }

		/// <summary>Конец периода</summary>
		public DateTime End { get; set; }

		/// <summary>Число скважин подрядчика в периоде (с учётом фильтров)</summary>
		public int WellCount { get; set; }

		/// <summary>Скважины подрядчика в периоде с их показателями</summary>
		public List<WellCard> Wells { get; set; } = new List<WellCard>();

		/// <summary>Показатели карточки: итоги по скважинам</summary>
		public List<CardParameter> Parameters { get; set; } = new List<CardParameter>();
	}
}
