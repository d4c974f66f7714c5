using System.ComponentModel.DataAnnotations;

namespace Crs.Db
{
	/// <summary>Подтип ДН-7 наклонно-направленной скважины (Dn7WellTypeEnum.Manager); 0 — не задан</summary>
	public enum Dn7NnsEnum
	{
		[Display(Name = "ННС")]
		Ннс = 1,
		[Display(Name = "ННС с пилотным стволом")]
		НнсСПилотнымСтволом = 2,
	}
}
