using System;
using System.Globalization;

namespace PRIRONOR
{
    /// <summary>
    /// The date and time forms of the HTTP API's arguments (GETTIMESALES, GETHISTORY): dates as
    /// M/D/YYYY (or M/D/YY, or YYYYMMDD), times as H:MM or H:MM:SS (optionally with milliseconds).
    /// </summary>
    internal static class QTDateTimeExtensions
    {
        private static readonly string[] DateFormats = { "M/d/yyyy", "M/d/yy", "yyyyMMdd", "yyyy-M-d" };
        private static readonly string[] TimeFormats = { @"h\:mm", @"h\:mm\:ss", @"h\:mm\:ss\.fff", "hhmmss", "hhmm" };

        /// <summary>The date; DateTime.MinValue when the text is no date.</summary>
        public static DateTime QTGetDate(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParseExact(value.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                return d.Date;
            return DateTime.MinValue;
        }

        /// <summary>The time of day; TimeSpan.Zero when the text is no time.</summary>
        public static TimeSpan QTGetTime(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParseExact(value.Trim(), TimeFormats, CultureInfo.InvariantCulture, out TimeSpan t))
                return t;
            return TimeSpan.Zero;
        }
    }
}
