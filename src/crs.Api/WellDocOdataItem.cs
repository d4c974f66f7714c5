using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>
	/// Карточка скважины в РД; набор OData «WellDoc». Поля projectNumber, dataVvodaVOsnovnyeFondy и spp
	/// названы как поля формы api/welldoc; ActGornyNadzorId, Ks11Id, Ks14Id, Ks23Id — ключи типов
	/// документов из api/rd/doctype.
	/// </summary>
	public class WellDocOdataItem
	{
		/// <summary>Скважина (CRS_smb_well.uidSmbWell); ключ OData</summary>
		[Key]
		public Guid wellId { get; set; }

		public string wellName { get; set; }

		public Guid? clusterId { get; set; }

		public string clusterName { get; set; }

		public Guid? localityId { get; set; }

		public string localityName { get; set; }

		/// <summary>Филиал (ДЗО)</summary>
		public Guid? branchId { get; set; }

		public string branchName { get; set; }

		/// <summary>Номер проекта</summary>
		public string projectNumber { get; set; }

		/// <summary>Обеспечение первичного ввода в основные фонды</summary>
		public DateTime? dataVvodaVOsnovnyeFondy { get; set; }

		/// <summary>Элементы СПП скважины (CRS_sap_spp.uidSpp) через «;»</summary>
		public string spp { get; set; }

		/// <summary>Акт горного надзора</summary>
		public Guid? ActGornyNadzorId { get; set; }

		/// <summary>КС-11</summary>
		public Guid? Ks11Id { get; set; }

		/// <summary>КС-14</summary>
		public Guid? Ks14Id { get; set; }

		/// <summary>КС-23</summary>
		public Guid? Ks23Id { get; set; }
	}
}
