using System;
using System.Globalization;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Formats numbers scaled to thousands, millions, billions or trillions: the format "K" followed
	/// by a numeric format ("{0:K#,##0.0#}") gives 1234567 as "1.23M". Other formats are passed on.
	/// </summary>
	public class ScaleFormatter : IFormatProvider, ICustomFormatter
	{
		public object GetFormat(Type formatType)
		{
			return formatType == typeof(ICustomFormatter) ? this : null;
		}

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			if (format == null || !format.StartsWith("K") || arg == null)
				return arg is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : arg?.ToString() ?? "";

			double value;
			if (arg is string s)
			{
				if (!double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out value)) return s;
			}
			else
			{
				try { value = Convert.ToDouble(arg, CultureInfo.InvariantCulture); }
				catch (Exception) { return arg.ToString(); }
			}

			string numberFormat = format.Length > 1 ? format.Substring(1) : "#,##0.##";
			string[] suffixes = { "", "K", "M", "B", "T" };
			int i = 0;
			while (Math.Abs(value) >= 1000 && i < suffixes.Length - 1)
			{
				value /= 1000;
				i++;
			}
			return value.ToString(numberFormat, CultureInfo.CurrentCulture) + suffixes[i];
		}
	}
}
