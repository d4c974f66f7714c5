using System.ComponentModel.DataAnnotations;

namespace Crs.Db
{
	/// <summary>Геологическая цель скважины; хранится числом в CRS_smb_well.uidGeoTarget</summary>
	public enum GeoTargetEnum
	{
		[Display(Name = "Не задана")]
		None = 0,
		[Display(Name = "Баженовская свита")]
		Bazhen = 1,
		[Display(Name = "Палеозой")]
		Paleo = 2,
		[Display(Name = "Юра")]
		Yura = 3,
	}
}
