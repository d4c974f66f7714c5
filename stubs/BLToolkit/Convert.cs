// Stand-in for BLToolkit (BLToolkit.Common.Convert), which no registry serves: only the members this project calls.
using System;
using System.Globalization;

namespace BLToolkit.Common
{
	/// <summary>
	/// Text to nullable values: null when the text is empty or cannot be read. Text is read in the
	/// invariant culture and in the current culture.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// true/false (any case) or 1/0.
		/// </summary>
		public static bool? ToNullableBoolean(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return null;
			value = value.Trim();
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			bool result;
			return bool.TryParse(value, out result) ? result : (bool?)null;
		}

		/// <summary>
		/// The current culture is tried first: the invariant culture reads "05.03.2024" as May 3,
		/// where a Russian culture reads March 5. ISO dates read the same in both.
		/// </summary>
		public static DateTime? ToNullableDateTime(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return null;
			DateTime result;
			if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
				return result;
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
				return result;
			return null;
		}

		/// <summary>
		/// No thousands separators are read, so "1,5" is not 15 in the invariant culture but 1.5
		/// where the current culture's decimal separator is a comma.
		/// </summary>
		public static double? ToNullableDouble(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return null;
			double result;
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
				return result;
			return null;
		}
	}
}
