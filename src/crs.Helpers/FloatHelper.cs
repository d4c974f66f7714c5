using System;

namespace crs.Helpers
{
	/// <summary>Округление чисел с плавающей точкой</summary>
	public static class FloatHelper
	{
		/// <summary>Округлить до digits знаков после запятой (1234.5678, 2 → 1234.57)</summary>
		public static double Round(double value, int digits)
		{
			return Math.Round(value, digits);
		}
	}
}
