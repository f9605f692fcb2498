using System.Globalization;
using System.Text.RegularExpressions;

namespace System
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// Makes the culture's short date show day and month with two digits ("M/d/yyyy" becomes
        /// "MM/dd/yyyy"). A read-only culture can't be changed and is left as it is.
        /// </summary>
        public static void Force2DigitDayMonth(this CultureInfo culture)
        {
            if (culture == null || culture.IsReadOnly) return;
            string pattern = culture.DateTimeFormat.ShortDatePattern;
            pattern = Regex.Replace(pattern, "(?<!d)d(?!d)", "dd");
            pattern = Regex.Replace(pattern, "(?<!M)M(?!M)", "MM");
            culture.DateTimeFormat.ShortDatePattern = pattern;
        }
    }
}
