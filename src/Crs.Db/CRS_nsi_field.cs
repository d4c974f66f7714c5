using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Месторождение из НСИ</summary>
	[Table("CRS_nsi_field")]
	public class CRS_nsi_field
	{
		[Column, PrimaryKey] public string Code { get; set; }
		[Column, Nullable] public string Name { get; set; }
		/// <summary>Код месторождения в УСОИ</summary>
		[Column, Nullable] public string uidUsoi { get; set; }
	}
}
