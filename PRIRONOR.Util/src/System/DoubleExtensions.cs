using System.Diagnostics;
using System.Globalization;
using System.Runtime.ExceptionServices;
using PRIRONOR.Util;

namespace System
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// BasedOn lets the caller size the digit count from another value; its default,
        /// Double.MaxValue, is a marker meaning the value itself is used.
        /// </summary>
        public static string NiceFormat(this double value, CultureInfo culture = null, bool Commas = false, double BasedOn = Double.MaxValue)
        {
            if (culture == null) culture = MiscUtil.AppCulture;
            try
            {
                string CommasFormat = Commas ? "###,###,###,##0" : "#0";
                // E.g. 0.123456 with BasedOn 1000 gives order 3 and prints 0.123 under ".###",
                // while on its own it has order -1 and prints 0.1235.
                double Order = Math.Floor(Math.Log10(BasedOn == Double.MaxValue ? Math.Abs(value) : Math.Abs(BasedOn)));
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
                    case 3: return value.ToString(CommasFormat + ".###", culture); //1000
                    case 4: //10000
                    case 5: return value.ToString(CommasFormat + ".##", culture); //100000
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

        public static double Normalize(this double value)
        {
            // Returned early because Log10(0) is negative infinity, which Convert.ToInt32 rejects
            // with OverflowException, and so is NaN; infinite input still throws there.
            if (value == 0 || double.IsNaN(value)) return value;
            // n is the power of ten of the magnitude; e.g. 123.456789 gives n = 2, which keeps 5
            // places and returns 123.45679.
            int n = Convert.ToInt32(Math.Floor(Math.Log10(Math.Abs(value))));
            if (n > 7) return Math.Round(value, 2);
            // Places kept drop from 11 at n = -6 to 2 at n = 7, and any n above 7 keeps 2.
            switch (n)
            {
                case -6: return Math.Round(value, Math.Abs(11));
                case -5: return Math.Round(value, Math.Abs(10));
                case -4: return Math.Round(value, Math.Abs(9));
                case -3: return Math.Round(value, Math.Abs(8));
                case -2: return Math.Round(value, Math.Abs(7));
                case -1: return Math.Round(value, Math.Abs(6));
                case 0: return Math.Round(value, Math.Abs(6));
                case 1: return Math.Round(value, Math.Abs(5));
                case 2: return Math.Round(value, Math.Abs(5));
                case 3: return Math.Round(value, Math.Abs(4));
                case 4: return Math.Round(value, Math.Abs(4));
                case 5: return Math.Round(value, Math.Abs(3));
                case 6: return Math.Round(value, Math.Abs(3));
                case 7: return Math.Round(value, Math.Abs(2));
            }
            // Magnitudes below 1e-6 (n under -6) also reach this line and keep 2 places, so for
            // example 3e-9 rounds to 0.
            return Math.Round(value, Math.Abs(2));
        }

        /// <summary>
        /// Returns -1, 0 or 1 like a comparer, but also 0 when the values are within a tolerance;
        /// the sign comes first from a plain comparison and is only ever overwritten with 0.
        /// </summary>
        public static int CompareIt(this double value1, double value2)
        {
            if (value1 == value2) return 0;
            double V1IsBigger = Math.Abs(value1 - value2);
            double V2IsBigger = Math.Abs(value2 - value1);
            int Reply = value1 < value2 ? -1 : 1;
            try
            {
                // Only value1 sets the magnitude, so swapping the arguments can change the result
                // near a power of ten: 0.999998 and 1.000003 differ by 5e-6, under the 1e-5
                // allowed at order -1 but not the 1e-6 at order 0.
                double Order = Math.Floor(Math.Log10(Math.Abs(value1)));
                // A zero value1 gives negative infinity here and takes this branch, so a
                // difference under 1e-15 is needed for equality.
                if (Order < -10)
                {
                    if (V2IsBigger < 1e-15) Reply = 0;
                }
                else if (Order > 7)
                {
                    if (V2IsBigger < 1e-2) Reply = 0;
                }
                else
                {
                    // Tolerances are 1e-6 at order 0, 1e-5 at 1, 1e-4 at 2-3, 1e-3 at 4-5 and 1e-2
                    // at 6-7 and above; below zero they are 1e-5 at -1, shrinking tenfold per
                    // order to 1e-14 at -10.
                    switch ((int)Order)
                    {
                        case 0: //1.0
                            if (V2IsBigger < 1e-6) Reply = 0;
                            break;
                        case 1: //10
                            if (V2IsBigger < 1e-5) Reply = 0;
                            break;
                        case 2: //100
                        case 3: //1000
                            // E.g. 100.00001 against 100 differs by 1e-5, which is under 1e-4, so
                            // the two compare equal.
                            if (V2IsBigger < 1e-4) Reply = 0;
                            break;
                        case 4: //10000
                        case 5: //100000   
                            if (V2IsBigger < 1e-3) Reply = 0;
                            break;
                        case 6: //1000000
                        case 7: //10000000   
                            if (V2IsBigger < 1e-2) Reply = 0;
                            break;
                        case -1: //0.1
                            if (V2IsBigger < 1e-5) Reply = 0;
                            break;
                        case -2: //0.01
                            if (V2IsBigger < 1e-6) Reply = 0;
                            break;
                        case -3: //0.001
                            if (V2IsBigger < 1e-7) Reply = 0;
                            break;
                        case -4: //0.0001
                            if (V2IsBigger < 1e-8) Reply = 0;
                            break;
                        case -5: //0.00001
                            if (V2IsBigger < 1e-9) Reply = 0;
                            break;
                        case -6: //0.000001
                            if (V2IsBigger < 1e-10) Reply = 0;
                            break;
                        case -7: //0.0000001
                            if (V2IsBigger < 1e-11) Reply = 0;
                            break;
                        case -8: //0.00000001
                            if (V2IsBigger < 1e-12) Reply = 0;
                            break;
                        case -9: //0.000000001
                            if (V2IsBigger < 1e-13) Reply = 0;
                            break;
                        case -10: //0.0000000001
                            if (V2IsBigger < 1e-14) Reply = 0;
                            break;
                    }
                }
            }
            catch (Exception Y)
            {
                // A failure is reported through MTError to be shown to the user and traced with a
                // 15-frame stack, and the sign-based Reply set before the try is still returned.
                MTErrorObj ErrorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, Y,
                    string.Format("AlmostEqualTo: value1={0}  value2={1}", value1, value2));
                MTError.AddError(ErrorObj);
                Trace.WriteLine(string.Format("AlmostEqualTo: value1={0}  value2={1}: STACK TRACE: {2}", value1, value2, MiscUtil.GetStackTrace(15)));
            }
            return Reply;
        }
        /// <summary>
        /// All five predicates inherit CompareIt's tolerance, so GreaterThan(100.00001, 100) is
        /// false while GreaterOrEqualTo is true.
        /// </summary>
        public static bool AlmostEqualTo(this double value1, double value2)
        {
            return CompareIt(value1, value2) == 0;
        }
        public static bool LessOrEqualTo(this double value1, double value2)
        {
            return CompareIt(value1, value2) <= 0;
        }
        public static bool GreaterOrEqualTo(this double value1, double value2)
        {
            return CompareIt(value1, value2) >= 0;
        }
        public static bool LessThan(this double value1, double value2)
        {
            return CompareIt(value1, value2) < 0;
        }
        public static bool GreaterThan(this double value1, double value2)
        {
            return CompareIt(value1, value2) > 0;
        }
        public static decimal ToDecimal(this double value, MidpointRounding roundingMode = MidpointRounding.ToEven, int maxDigits = 10)
        {
            try
            {
                if (Double.IsNaN(value)) return decimal.Zero;
                // Double's extremes lie outside decimal's range, so they map to decimal's extremes
                // rather than overflowing the cast; other out-of-range values, infinities
                // included, still throw OverflowException there.
                if (value == Double.MinValue) return Decimal.MinValue;
                if (value == Double.MaxValue) return Decimal.MaxValue;
                int digits = 0;
                double comp = Math.Abs(value);
                // Same thresholds as the decimal overloads; e.g. 0.0123456789 keeps 8 places and
                // becomes 0.01234568.
                if (comp < 0.01) digits = 9;
                else if (comp < 0.1) digits = 8;
                else if (comp < 1) digits = 7;
                else if (comp < 1000) digits = 6;
                else if (comp < 10000) digits = 5;
                else if (comp < 100000) digits = 4;
                else if (comp < 1000000) digits = 3;
                return Math.Round((decimal)value, Math.Min(maxDigits, digits), roundingMode);
            }
            catch (Exception Y)
            {
                // Capture and Throw rethrow the original exception with its stack trace kept, so
                // callers see the overflow as raised by the cast.
                ExceptionDispatchInfo Z = ExceptionDispatchInfo.Capture(Y);
                Z.Throw();
            }
            return decimal.Zero;
        }
        public static double ToDouble(this double value, MidpointRounding roundingMode = MidpointRounding.ToEven, int maxDigits = 10)
        {
            // Unlike ToDecimal there is no decimal cast, so large values round to 0 places without
            // overflowing.
            if (Double.IsNaN(value)) return 0;
            int digits = 0;
            double comp = Math.Abs(value);
            if (comp < 0.01) digits = 9;
            else if (comp < 0.1) digits = 8;
            else if (comp < 1) digits = 7;
            else if (comp < 1000) digits = 6;
            else if (comp < 10000) digits = 5;
            else if (comp < 100000) digits = 4;
            else if (comp < 1000000) digits = 3;
            return Math.Round(value, Math.Min(maxDigits, digits), roundingMode);
        }
    }
}
