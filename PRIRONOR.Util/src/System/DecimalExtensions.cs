using System.Globalization;
using PRIRONOR.Util;

namespace System
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// A null culture falls back to MiscUtil.AppCulture; Commas adds group separators, and the
        /// # placeholders drop trailing zeros, so 2.50 prints as 2.5.
        /// </summary>
        public static string NiceFormat(this decimal value, CultureInfo culture = null, bool Commas = false)
        {
            if (culture == null) culture = MiscUtil.AppCulture;
            try
            {
                string CommasFormat = Commas ? "###,###,###,##0" : "#0";
                // Zero gives a log of negative infinity, which takes the first branch and prints
                // 0; e.g. 1234.5678 has order 3 and prints 1234.57.
                double Order = Math.Floor(Math.Log10(Convert.ToDouble(Math.Abs(value))));
                if (Order < -10)
                {
                    return value.ToString(CommasFormat + ".############", culture);
                }
                else if (Order > 7)
                {
                    return value.ToString(CommasFormat + ".##", culture);
                }
                switch ((int)Order)
                {
                    case 0: return value.ToString(CommasFormat + ".###", culture); //1
                    case 1: //10
                    case 2: //100
                    // These counts differ from the double overload, which shows one more place for
                    // orders 1 to 5.
                    case 3: return value.ToString(CommasFormat + ".##", culture); //1000
                    case 4: //10000
                    case 5: return value.ToString(CommasFormat + ".#", culture); //100000
                    case 6: //1000000
                    case 7: return value.ToString(CommasFormat + ".##", culture); //10000000

                    case -1: return value.ToString(CommasFormat + ".####", culture); //0.1
                    case -2: return value.ToString(CommasFormat + ".#####", culture); //0.01
                    case -3: return value.ToString(CommasFormat + ".######", culture); //0.001
                    case -4: return value.ToString(CommasFormat + ".#######", culture); //0.0001
                    case -5: return value.ToString(CommasFormat + ".########", culture); //0.00001
                    case -6: return value.ToString(CommasFormat + ".#########", culture); //0.000001
                    case -7: return value.ToString(CommasFormat + ".#########", culture); //0.0000001
                    case -8: return value.ToString(CommasFormat + ".##########", culture); //0.00000001
                    case -9: return value.ToString(CommasFormat + ".###########", culture); //0.000000001
                    case -10: return value.ToString(CommasFormat + ".############", culture); //0.0000000001
                    default: return value.ToString(CommasFormat + ".#####", culture);
                }
            }
            finally { }
        }
        public static decimal ToDecimal(this decimal value, MidpointRounding roundingMode = MidpointRounding.ToEven, int maxDigits = 10)
        {
            int digits = 0;
            decimal comp = Math.Abs(value);
            // Places kept fall from 9 below 0.01 to 3 below 1,000,000 and are 0 from there up;
            // maxDigits can only lower them, e.g. 12345.678912 keeps 4 and becomes 12345.6789.
            if (comp < 0.01M) digits = 9;
            else if (comp < 0.1M) digits = 8;
            else if (comp < 1M) digits = 7;
            else if (comp < 1000M) digits = 6;
            else if (comp < 10000M) digits = 5;
            else if (comp < 100000M) digits = 4;
            else if (comp < 1000000M) digits = 3;
            // Math.Round on decimal accepts 0 to 28 places, so a negative maxDigits throws
            // ArgumentOutOfRangeException.
            return Math.Round(value, Math.Min(maxDigits, digits), roundingMode);
        }
        public static double ToDouble(this decimal value, MidpointRounding roundingMode = MidpointRounding.ToEven, int maxDigits = 10)
        {
            int digits = 0;
            decimal comp = Math.Abs(value);
            if (comp < 0.01M) digits = 9;
            else if (comp < 0.1M) digits = 8;
            else if (comp < 1M) digits = 7;
            else if (comp < 1000M) digits = 6;
            else if (comp < 10000M) digits = 5;
            else if (comp < 100000M) digits = 4;
            else if (comp < 1000000M) digits = 3;
            // Rounding happens after the cast, on the double value.
            return Math.Round((double)value, Math.Min(maxDigits, digits), roundingMode);
        }
    }
}
