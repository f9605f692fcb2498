using PRIRONOR.Util;
using System;

namespace System
{
    public static class SingleExtensions
    {
        /// <summary>
        /// Shows fewer decimals as the magnitude grows: up to 12 below 1e-10, 3 at powers 0 to 3,
        /// and 2 from 10,000 upward. Below power 0 it adds one place per power down, except that -6
        /// and -7 share 9. Every '#' is optional, so trailing zeros are dropped: 1234.5678f has
        /// power 3 and prints as 1234.568, while 2.5f prints as 2.5.
        /// </summary>
        public static string NiceFormat(this float value, System.Globalization.CultureInfo culture = null, bool Commas = false, float BasedOn = float.MaxValue)
        {
            if (culture == null) culture = MiscUtil.AppCulture;
            try
            {
                // The grouped pattern adds the culture's group separator, so 12345f with Commas
                // prints as 12,345 in a culture that groups with commas. Both patterns end in "0",
                // so at least one integer digit is always written and 0.5f prints as 0.5, not .5.
                string sFormat = Commas ? "###,###,###,##0" : "#0";  // Cache
                // When BasedOn is given, its magnitude picks the precision instead of the value's,
                // so a column of numbers can share one decimal count: 0.5f with BasedOn 1000 uses
                // power 3 and three places. float.MaxValue is the marker for "not given", so it
                // cannot itself serve as a base. For a zero input Log10 gives negative infinity,
                // which lands in the first branch.
                double iPower = Math.Floor(Math.Log10(BasedOn == float.MaxValue ? Math.Abs(value) : Math.Abs(BasedOn)));
                if (iPower < -10) // value smaller is better than presision floating point uses!
                {
                    return value.ToString(sFormat + ".############", culture);
                }
                else if (iPower > 7) // This value is quite large.
                {
                    return value.ToString(sFormat + ".##", culture);
                }
                else
                {
                    switch ((int)iPower)
                    {
                        // From Largest to Smallest
                        case 7: return value.ToString(sFormat + ".##", culture);
                        case 6: return value.ToString(sFormat + ".##", culture);
                        case 5: return value.ToString(sFormat + ".##", culture);
                        case 4: return value.ToString(sFormat + ".##", culture);
                        case 3: return value.ToString(sFormat + ".###", culture);
                        case 2: return value.ToString(sFormat + ".###", culture);
                        case 1: return value.ToString(sFormat + ".###", culture);
                        case 0: return value.ToString(sFormat + ".###", culture);
                        case -1: return value.ToString(sFormat + ".####", culture);
                        case -2: return value.ToString(sFormat + ".#####", culture);
                        case -3: return value.ToString(sFormat + ".######", culture);
                        case -4: return value.ToString(sFormat + ".#######", culture);
                        case -5: return value.ToString(sFormat + ".########", culture);
                        case -6: return value.ToString(sFormat + ".#########", culture);
                        case -7: return value.ToString(sFormat + ".#########", culture);
                        case -8: return value.ToString(sFormat + ".##########", culture);
                        case -9: return value.ToString(sFormat + ".###########", culture);
                        // This last value is quite small.
                        case -10: return value.ToString(sFormat + ".############", culture);
                        default: return value.ToString(sFormat + ".#####", culture);
                    }
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Keeps about the same number of significant digits at every magnitude. Power 0 gets 7
        /// decimals, with one fewer per power up to a single decimal at powers 6 and 7, and one
        /// more per power down to 17 at power -10. Above power 7 it uses two decimals and below -10
        /// twelve, with the same optional digits, grouping and BasedOn rules as NiceFormat.
        /// </summary>
        public static string NiceFormatFull(this float value, System.Globalization.CultureInfo culture = null, bool Commas = false, float BasedOn = float.MaxValue)
        {
            if (culture == null) culture = MiscUtil.AppCulture;
            try
            {
                string sFormat = Commas ? "###,###,###,##0" : "#0";  // Cache
                double iPower = Math.Floor(Math.Log10(BasedOn == float.MaxValue ? Math.Abs(value) : Math.Abs(BasedOn)));
                if (iPower < -10) // value smaller is better than presision floating point uses!   be safer and change < -15 to < -10
                {
                    return value.ToString(sFormat + ".############", culture);
                }
                else if (iPower > 7) // This value is quite large.
                {
                    return value.ToString(sFormat + ".##", culture);
                }
                else
                {
                    switch ((int)iPower)   // From Largest to Smallest
                    {
                        case 0: return value.ToString(sFormat + ".#######", culture);
                        case 1: return value.ToString(sFormat + ".######", culture);
                        case 2: return value.ToString(sFormat + ".#####", culture);
                        case 3: return value.ToString(sFormat + ".####", culture);
                        case 4: return value.ToString(sFormat + ".###", culture);
                        case 5: return value.ToString(sFormat + ".##", culture);
                        case 6: return value.ToString(sFormat + ".#", culture);
                        case 7: return value.ToString(sFormat + ".#", culture);
                        case -1: return value.ToString(sFormat + ".########", culture);
                        case -2: return value.ToString(sFormat + ".#########", culture);
                        case -3: return value.ToString(sFormat + ".##########", culture);
                        case -4: return value.ToString(sFormat + ".###########", culture);
                        case -5: return value.ToString(sFormat + ".############", culture);
                        case -6: return value.ToString(sFormat + ".#############", culture);
                        case -7: return value.ToString(sFormat + ".##############", culture);
                        case -8: return value.ToString(sFormat + ".###############", culture);
                        case -9: return value.ToString(sFormat + ".################", culture);
                        case -10: return value.ToString(sFormat + ".#################", culture);  // This last value is quite small. 
                        default: return value.ToString(sFormat + ".#####", culture);
                    }
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Widens a float to double and rounds away the binary noise that the widening exposes,
        /// keeping about seven significant digits. The number of decimals falls by one per power of
        /// ten, from 11 below 0.0001 to none at 1,000,000 and above. For example, 0.1f widens to
        /// 0.100000001490116..., falls in the band below 1, is rounded to 7 places and returns 0.1.
        /// </summary>
        public static double ToDouble(this float value)
        {
            int end = 0;
            double val = Math.Abs((double)value);
            if (val < 0.0001) end = 11;
            else if (val < 0.001) end = 10;
            else if (val < 0.01) end = 9;
            else if (val < 0.1) end = 8;
            else if (val < 1) end = 7;
            else if (val < 10) end = 6;
            else if (val < 100) end = 5;
            else if (val < 1000) end = 4;
            else if (val < 10000) end = 3;
            else if (val < 100000) end = 2;
            else if (val < 1000000) end = 1;
            return Math.Round(value, end);
        }

        /// <summary>
        /// Rounds to Min(15, |power - 4|) decimals below 10,000,000 and to a whole number from
        /// there up. For example, 123.456789f has power 2, so it gets |2 - 4| = 2 places and
        /// becomes 123.46, while 0.001234f has power -3 and keeps 7 places.
        /// </summary>
        public static float Normalize(this float value)
        {
            // Zero and NaN are returned unchanged because Log10 would give negative infinity or
            // NaN, and Convert.ToInt32 throws on both.
            if (value == 0 || float.IsNaN(value)) return value;
            int iPower = Convert.ToInt32(Math.Floor(Math.Log10(Math.Abs(value))));
            if (iPower >= 7) return (float)Math.Round(value);
            // The cap of 15 is the largest digit count Math.Round accepts; powers of -12 and below
            // would otherwise ask for more.
            return (float)Math.Round(value, Math.Min(15, Math.Abs(iPower - 4)));
        }

        /// <summary>
        /// Three-way comparison with a tolerance. It returns 0 when the two values differ by less
        /// than a threshold chosen from value1's magnitude alone, and otherwise -1 or 1 by plain
        /// order. The thresholds run from 1 at power 7 and above down to 1e-15 below power -10, as
        /// listed in the switch.
        /// </summary>
        public static int CompareIt(this float value1, float value2)
        {
            if (value1 == value2) return 0;
            float Diff = Math.Abs(value2 - value1);
            int iRet = (value1 < value2) ? -1 : 1;
            try
            {
                // Only value1 sets the scale, so the order of the arguments can matter near a
                // power of ten. 100f.AlmostEqualTo(99.99995f) uses power 2 and tolerance 1e-4, so
                // it is true. 99.99995f.AlmostEqualTo(100f) uses power 1 and tolerance 1e-5, so it
                // is false, the gap being about 5e-5. When value1 is 0 the power is negative
                // infinity and the 1e-15 branch applies.
                double iPower = Math.Floor(Math.Log10(Math.Abs(value1)));
                if (iPower < -10)
                {
                    // value smaller is better than presision floating point uses!
                    if (Diff < 0.000000000000001) iRet = 0;
                }
                else if (iPower > 7)
                {
                    //This value is quite large.
                    if (Diff < 1f) iRet = 0;
                }
                else
                {
                    // Example: 100.00001f against 100f has power 2 and threshold 1e-4, and the gap
                    // is near 1e-5, so the result is 0.
                    switch ((int)iPower)
                    {
                        case 0: if (Diff < 0.000001) iRet = 0; break;
                        case 1: if (Diff < 0.00001) iRet = 0; break;
                        case 2: if (Diff < 0.0001) iRet = 0; break;
                        case 3: if (Diff < 0.0001) iRet = 0; break;
                        case 4: if (Diff < 0.001) iRet = 0; break;
                        case 5: if (Diff < 0.01) iRet = 0; break;
                        case 6: if (Diff < 0.1) iRet = 0; break;
                        case 7: if (Diff < 1f) iRet = 0; break;
                        case -1: if (Diff < 0.00001) iRet = 0; break;
                        case -2: if (Diff < 0.000001) iRet = 0; break;
                        case -3: if (Diff < 0.0000001) iRet = 0; break;
                        case -4: if (Diff < 0.00000001) iRet = 0; break;
                        case -5: if (Diff < 0.000000001) iRet = 0; break;
                        case -6: if (Diff < 0.0000000001) iRet = 0; break;
                        case -7: if (Diff < 0.00000000001) iRet = 0; break;
                        case -8: if (Diff < 0.000000000001) iRet = 0; break;
                        case -9: if (Diff < 0.0000000000001) iRet = 0; break;
                        //This last value is quite small.
                        case -10: if (Diff < 0.00000000000001) iRet = 0; break;
                    }
                }
            }
            catch (Exception ex)
            {
                // If the tolerance step throws, the error is logged with the ShowToUser action and
                // a stack trace goes to Trace. The sign-only result set before the try is still
                // returned.
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.ShowToUser, null, null, ex,
                    string.Format("AlmostEqualTo: value1={0}  value2={1}", value1, value2)));
                System.Diagnostics.Trace.WriteLine(string.Format("AlmostEqualTo: value1={0}  value2={1}: STACK TRACE: {2}", value1, value2, MiscUtil.GetStackTrace(15)));
            }
            return iRet;
        }

        /// <summary>
        /// All five helpers read CompareIt, so values within tolerance count as equal:
        /// 100f.LessThan(100.00001f) is false while 100f.LessOrEqualTo(100.00001f) is true.
        /// </summary>
        public static bool AlmostEqualTo(this float value1, float value2)
        {
            return CompareIt(value1, value2) == 0;
        }
        public static bool LessOrEqualTo(this float value1, float value2)
        {
            return CompareIt(value1, value2) <= 0;
        }
        public static bool GreaterOrEqualTo(this float value1, float value2)
        {
            return CompareIt(value1, value2) >= 0;
        }
        public static bool LessThan(this float value1, float value2)
        {
            return CompareIt(value1, value2) < 0;
        }
        public static bool GreaterThan(this float value1, float value2)
        {
            return CompareIt(value1, value2) > 0;
        }

    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// The object as the given type, or null when it is not one.
        /// </summary>
        public static T As<T>(this object o) where T : class
        {
            return o as T;
        }

        /// <summary>
        /// Checks the runtime type of a boxed value against the eleven built-in numeric type codes;
        /// null, char, bool, string and DateTime give false. Type.GetTypeCode reports an enum by
        /// its underlying integer type, so a boxed enum value also gives true.
        /// </summary>
        public static bool IsNumericType(this object o)
        {
            if (o == null) return false;
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }
    }
}
