/*
 * Report period lengths, numbered from zero in order of increasing length.
 */
namespace Crs.Db
{
	/// <summary>Длина периода отчёта</summary>
	public enum PeriodTypeEnum
	{
		Day = 0,
		/// <summary>
		/// Here Month is 1, but in ParameterOut.PeriodGroupModeEnum it is 0, so casting between the
		/// two enums shifts each value by one.
		/// </summary>
		Month = 1,
		Quarter = 2,
		HalfYear = 3,
		Year = 4,
	}
}
