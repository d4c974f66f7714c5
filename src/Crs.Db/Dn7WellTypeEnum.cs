using System.ComponentModel.DataAnnotations;

namespace Crs.Db
{
	/// <summary>
	/// Тип (профиль) скважины по ДН-7; хранится числом в CRS_smb_well.profileType и CRS_sap_spp.dn7Type
	/// (0 — не задан). Подтипы Manager перечислены в Dn7NnsEnum, подтипы Wellsight — в Dn7GsEnum.
	/// </summary>
	public enum Dn7WellTypeEnum
	{
		[Display(Name = "ННС")]
		Manager = 1,
		[Display(Name = "ГС")]
		Wellsight = 2,
	}
}
