using System;
using System.Globalization;

namespace Ralvidor.Essentials
{
	/// <summary>
	/// Constants and conversions shared by the Ralvidor libraries.
	/// </summary>
	public static class EssentialsConst
	{
		/// <summary>
		/// Parses a number written with either a dot or a comma as the decimal separator, whatever
		/// the current culture, so "4.5" and "4,5" both give 4.5. Null, empty or unparsable text
		/// gives null.
		/// </summary>
		public static double? StringToDoubleUniversal(string Value)
		{
			if (string.IsNullOrWhiteSpace(Value))
				return null;
			double result;
			if (double.TryParse(Value.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return null;
		}
	}

	/// <summary>
	/// Values of the integer "Enabled" attributes of stored settings.
	/// </summary>
	public static class EnabledState
	{
		public const int Enabled = 1;
	}
}
