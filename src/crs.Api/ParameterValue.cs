using System;

namespace crs.Api
{
	/// <summary>Значение параметра за период</summary>
	public class ParameterValue
	{
		/// <summary>Начало периода</summary>
		public DateTime Period { get; set; }

		public double Value { get; set; }
	}
}
