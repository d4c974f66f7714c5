using System;
using System.Collections.Generic;

namespace crs.Api
{
	/// <summary>Карточка скважины (ГТМ): атрибуты скважины и список показателей</summary>
	public class WellCard
	{
		/// <summary>Идентификатор ГТМ (CRS_smb_well.uidSmbGtm)</summary>
		public Guid GtmId { get; set; }

		/// <summary>Идентификатор скважины</summary>
		public Guid? WellId { get; set; }

		/// <summary>Идентификатор ДЗО</summary>
		public Guid? CompanyId { get; set; }

		/// <summary>Наименование ДЗО</summary>
		public string CompanyName { get; set; }

		/// <summary>Месторождение</summary>
		public string LocalityName { get; set; }

		/// <summary>Куст</summary>
		public string ClusterName { get; set; }

		/// <summary>Скважина</summary>
		public string WellName { get; set; }

		/// <summary>Вид бурения</summary>
		public string DrillType { get; set; }

		/// <summary>Профиль (тип по ДН-7)</summary>
		public string Profile { get; set; }

		/// <summary>Фактическое начало бурения</summary>
		public DateTime? DrillBegin { get; set; }

		/// <summary>Фактическое окончание бурения</summary>
		public DateTime? DrillEnd { get; set; }

		/// <summary>Фактическое начало освоения</summary>
		public DateTime? ExplorationBegin { get; set; }

		/// <summary>Фактическое окончание освоения</summary>
		public DateTime? ExplorationEnd { get; set; }

		/// <summary>Дата ввода в основные фонды</summary>
		public DateTime? EnterDate { get; set; }

		/// <summary>Буровой подрядчик</summary>
		public string Contractor { get; set; }

		/// <summary>Показатели карточки; плановые физические и финансовые дописываются отдельными вызовами</summary>
		public List<CardParameter> Parameters { get; set; } = new List<CardParameter>();
	}
}
