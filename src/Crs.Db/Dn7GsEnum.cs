using System.ComponentModel.DataAnnotations;

namespace Crs.Db
{
	/// <summary>Подтип ДН-7 горизонтальной скважины (Dn7WellTypeEnum.Wellsight); 0 — не задан</summary>
	public enum Dn7GsEnum
	{
		[Display(Name = "ГС")]
		Гс = 1,
		[Display(Name = "ГС с пилотным стволом")]
		ГсСПилотнымСтволом = 2,
		[Display(Name = "МЗС")]
		Мзс = 3,
	}
}
