/*
 * Extends string with GDI+ text measurement and font fitting, search, replace and substring
 * helpers, lenient parsers that fall back to a default, and a CSV splitter. The measuring methods
 * share SharedG, a per-thread Graphics that the first call to Measure2 or the font-only Measure on
 * a thread fills from Paintbox.SharedGraphics. FontSizeToFit and FontSizeToFit2 search for a point
 * size by calling Measure and Measure2 over and over. The comparison overload of ReplaceAll builds
 * its result with the index-based SubstringBefore and SubstringAfter, and Count relies on the
 * repeating ReplaceAll. Parsers default to the invariant culture.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Because the field is ThreadStatic, each thread has its own slot, which stays null until
        /// that thread's first call to Measure2 or the font-only Measure assigns
        /// Paintbox.SharedGraphics.
        /// </summary>
        [ThreadStatic]
        public static System.Drawing.Graphics SharedG = null;

        /// <summary>
        /// Collects the start of each non-overlapping match and resumes the search just past the
        /// previous match, so "aaaa" with "aa" gives [0, 2], not [0, 1, 2]. An empty value is
        /// rejected because IndexOf would find it at every position and the index would never
        /// advance. The search is culture-sensitive, as string.IndexOf(string, int) is.
        /// </summary>
        public static List<int> AllIndexesOf(this string str, string value)
        {
            if (String.IsNullOrEmpty(value))
                throw new ArgumentException("the string to find may not be empty", "value");
            List<int> indexes = new List<int>();
            int index = 0;
            for (; ; )
            {
                index = str.IndexOf(value, index);
                if (index == -1)
                {
                    return indexes;
                }

                indexes.Add(index);
                index += value.Length;
            }
        }

        public static System.Drawing.SizeF Measure(this string value, System.Drawing.Graphics g, System.Drawing.Font font)
        {
            System.Drawing.SizeF SF1 = new System.Drawing.SizeF();
            try
            {
                // A null argument gives an empty size, and an exception from MeasureString is
                // logged and also yields the empty size SF1 started with.
                if ((value == null) || (g == null) || (font == null)) return new System.Drawing.SizeF();
                SF1 = g.MeasureString(value, font);
            }
            catch (Exception ex)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("Measuretring: value={0}", value)));
            }
            return SF1;
        }

        /// <summary>
        /// Measures the bounds of the whole text as one character range, laid out in a 1000 by 1000
        /// box, with trailing spaces counted. An ArgumentException is logged and then rethrown with
        /// its original stack through ExceptionDispatchInfo, and other exceptions are not caught.
        /// </summary>
        public static System.Drawing.RectangleF Measure2(this string text, System.Drawing.Font font)
        {
            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, 0, 1000, 1000);
            System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
            try
            {
                if (string.IsNullOrEmpty(text)) return new System.Drawing.RectangleF(); // Can not call this with a empty string.
                stringFormat.FormatFlags |= System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
                System.Drawing.CharacterRange[] ranges = { new System.Drawing.CharacterRange(0, text.Length) };
                System.Drawing.Region[] regions = new System.Drawing.Region[1];
                if (SharedG == null) SharedG = Paintbox.SharedGraphics;
                stringFormat.SetMeasurableCharacterRanges(ranges);
                regions = SharedG.MeasureCharacterRanges(text, font, rect, stringFormat);
                rect = regions[0].GetBounds(SharedG);
            }
            catch (ArgumentException AE)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, AE,
                    string.Format("Measure2 ERROR: Parameter={0}, text={1} font={2}, fontSize={3}, rect={4}", AE.ParamName, 0, font?.Name, font?.Size, rect)));
                ExceptionDispatchInfo.Capture(AE).Throw();
            }
            return rect;
        }

        /// <summary>
        /// Does the same measurement inside the caller's rectangle, but without the empty-text
        /// guard, the trailing-space flag or any error handling; null text throws when its Length
        /// is read.
        /// </summary>
        public static System.Drawing.RectangleF Measure2(this string text, System.Drawing.Font font, System.Drawing.Rectangle proposedRect)
        {
            System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
            System.Drawing.RectangleF rect = proposedRect;
            System.Drawing.CharacterRange[] ranges = { new System.Drawing.CharacterRange(0, text.Length) };
            System.Drawing.Region[] regions = new System.Drawing.Region[1];
            if (SharedG == null) SharedG = Paintbox.SharedGraphics;

            stringFormat.SetMeasurableCharacterRanges(ranges);
            regions = SharedG.MeasureCharacterRanges(text, font, rect, stringFormat);
            rect = regions[0].GetBounds(SharedG);

            return rect;
        }

        /// <summary>
        /// Estimates a size from one measurement at 20 points, then steps down one point at a time
        /// until the text fits strictly inside R, stopping at 8. The start is 20 points scaled by
        /// the tighter of the width and height ratios, plus 10 points of headroom. Example: text
        /// measuring 200 by 20 at 20 points in an R of 100 by 40 gives ratios 0.5 and 2, so the
        /// search starts at 20 and stops at the first size narrower than 100.
        /// </summary>
        public static float FontSizeToFit(this string value, System.Drawing.Graphics g, System.Drawing.Font originalFont, System.Drawing.Rectangle R)
        {
            System.Drawing.Font currentFont = null;

            currentFont = new System.Drawing.Font(originalFont.Name, 20, originalFont.Style);
            System.Drawing.SizeF sizeStr = Measure(value, g, currentFont);
            // An empty measurement, as for null arguments or a failed MeasureString, would leave
            // the ratios dividing by zero, so the caller's own font size is returned instead.
            if (sizeStr.Width <= 0 || sizeStr.Height <= 0) return originalFont.Size;

            float ratioX = R.Width / sizeStr.Width;
            float ratioY = R.Height / sizeStr.Height;

            float start = 20 * Math.Min(ratioX, ratioY) + 10;  // starting point.

            // A start below 8 skips the loop and the method returns 8 directly.
            for (float i = start; i >= 8f; i -= 1.0f)
            {
                currentFont = new System.Drawing.Font(originalFont.Name, i, originalFont.Style);
                sizeStr = Measure(value, g, currentFont);

                if (R.Width > sizeStr.Width && R.Height > sizeStr.Height)
                {
                    return i;
                }
            }
            return 8.0F;
        }

        /// <summary>
        /// Runs the same search as FontSizeToFit but measures through Measure2 on SharedG, so no
        /// Graphics is passed in. Empty text measures as an empty rectangle and returns the
        /// original size.
        /// </summary>
        public static float FontSizeToFit2(this string value, System.Drawing.Font originalFont, System.Drawing.Rectangle R)
        {
            System.Drawing.Font currentFont = null;

            currentFont = new System.Drawing.Font(originalFont.Name, 20, originalFont.Style);
            System.Drawing.RectangleF sizeStr = Measure2(value, currentFont);
            if (sizeStr.Width <= 0 || sizeStr.Height <= 0) return originalFont.Size;

            float ratioX = R.Width / sizeStr.Width;
            float ratioY = R.Height / sizeStr.Height;

            float start = 20 * Math.Min(ratioX, ratioY) + 10;  // starting point.

            for (float i = start; i >= 8f; i -= 1.0f)
            {
                currentFont = new System.Drawing.Font(originalFont.Name, i, originalFont.Style);
                sizeStr = Measure2(value, currentFont);

                if (R.Width > sizeStr.Width && R.Height > sizeStr.Height)
                {
                    return i;
                }
            }
            return 8.0F;
        }

        /// <summary>
        /// A first failure replaces SharedG with a fresh read of Paintbox.SharedGraphics and
        /// retries once. If the retry also throws, the error is logged with a stack trace and an
        /// empty size is returned.
        /// </summary>
        public static System.Drawing.SizeF Measure(this string value, System.Drawing.Font font)
        {
            if ((value == null) || font == null) return new System.Drawing.SizeF();
            try
            {
                if (SharedG == null) SharedG = Paintbox.SharedGraphics;
                try
                {
                    return SharedG.MeasureString(value, font);
                }
                catch (Exception)
                {
                    SharedG = Paintbox.SharedGraphics;
                    return SharedG.MeasureString(value, font);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex,
                    "String Extensions: MeasureString: value=" + value + " StackTrace\r\n" + MiscUtil.StackTrace));
            }
            return new System.Drawing.SizeF();
        }

        /// <summary>
        /// Turns text into a C# verbatim literal by doubling each quote and wrapping the result in
        /// @"...", so say "hi" becomes @"say ""hi""". Backslashes and line breaks need no escaping
        /// in that form.
        /// </summary>
        public static string Verbatim(this string str)
        {
            StringBuilder builder = new StringBuilder(str);
            builder.Replace("\"", "\"\"");
            builder.Insert(0, "@\"");
            builder.Append("\"");
            return builder.ToString();
        }

        public static string RemoveWhiteSpace(this string str)
        {
            return new string(str.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Counts line breaks rather than lines, taking CR LF or LF CR as one break: "a\r\nb\r\n"
        /// gives 2, "a\nb" gives 1, and text without breaks gives 0.
        /// </summary>
        public static int CountLines(this string str)
        {
            int count = 0;
            char last = '\0';
            for (int i = 0; i < str.Length; i++)
            {
                switch (str[i])
                {
                    case '\r':
                        // The continue skips the update of last, so the second character of a pair
                        // is not counted again.
                        if (last == '\n') continue;
                        count++;
                        break;
                    case '\n':
                        if (last == '\r') continue;
                        count++;
                        break;
                }
                last = str[i];
            }
            return count;
        }

        /// <summary>
        /// Rewrites tokens like 1.5E-07 as plain decimals with up to 15 places, so "x=1.5E-07"
        /// becomes "x=0.00000015". A token that decimal cannot parse, such as one outside decimal's
        /// range, is left as it was.
        /// </summary>
        public static string FixScientificNotation(this string str)
        {
            string RegExPattern = @"[0-9]+.[0-9]+E[+/-][0-9]+";
            MatchCollection matches = new System.Text.RegularExpressions.Regex(RegExPattern).Matches(str);
            for (int i = matches.Count - 1; i >= 0; i--) // Run this backwards so if replacement is a different length doesn't mess up the index.
            {
                var mval = matches[i].Value;
                try
                {
                    mval = decimal.Parse(mval, System.Globalization.NumberStyles.Float).ToString("#0.###############");
                    str = str.Remove(matches[i].Index, matches[i].Length);
                    str = str.Insert(matches[i].Index, mval); // the value is long decimal so convert it with the format of #...
                }
                catch (Exception) { }
            }
            return str;
        }

        /// <summary>
        /// Repeats the ordinal StringBuilder.Replace until a pass changes nothing, so occurrences
        /// created by earlier replacements are replaced too: "aaab" with "aa" to "a" becomes "aab",
        /// then "ab", then stops. A null or empty oldValue returns the text unchanged, and a null
        /// newValue removes the matches.
        /// </summary>
        public static string ReplaceAll(this string str, string oldValue, string newValue)
        {
            if (oldValue == null || oldValue.Length == 0) return str;
            if (newValue == null) newValue = "";
            // If newValue contains oldValue, every pass would create a new match and the loop
            // would not end, so a single pass through the comparison overload is used instead.
            if (newValue.Contains(oldValue)) return ReplaceAll(str, oldValue, newValue, StringComparison.Ordinal);

            StringBuilder builder = new StringBuilder(str);
            int lastLength = builder.Length;
            bool lengthsEqual = oldValue.Length == newValue.Length;
            string lastBuilderStr = lengthsEqual ? str : null;

            while (true)
            {
                builder.Replace(oldValue, newValue);

                // When the two lengths differ, every replacement changes the length, so an
                // unchanged length proves the pass replaced nothing. With equal lengths only
                // comparing the full text can tell, which is why lastBuilderStr is kept only in
                // that case.
                if (!lengthsEqual && lastLength == builder.Length)
                {
                    break;
                }
                else
                {
                    string newBuilderStr = builder.ToString();
                    if (lastBuilderStr == newBuilderStr)
                    {
                        break;
                    }
                    else
                    {
                        lastBuilderStr = newBuilderStr;
                        lastLength = builder.Length;
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Replaces from left to right in a single pass and resumes after the inserted text, so
        /// newValue is never rescanned: "a.b" with "." to ".." gives "a..b". A null or empty
        /// oldValue returns str, and a null newValue acts as empty.
        /// </summary>
        public static string ReplaceAll(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            int foundAt;
            int searchStart = 0;
            int oldLength = oldValue?.Length ?? 0;
            if (oldLength == 0) return str;
            int newLength = newValue?.Length ?? 0;
            while ((foundAt = str.IndexOf(oldValue, searchStart, comparison)) >= 0)
            {
                // SubstringAfter(int) skips the character at its index, hence the -1, and
                // SubstringBefore(int) returns "" at index 0. A match at either end of the text
                // therefore still joins correctly.
                str = str.SubstringBefore(foundAt) + newValue + str.SubstringAfter(foundAt+ oldLength - 1);
                searchStart = foundAt + newLength;
            }
            return str;
        }


        /// <summary>
        /// "Hello World".ReplaceAt(6, "world", "There") gives "Hello There" under the default
        /// ignore-case comparison. An index out of range, text too short to hold oldValue there, or
        /// a mismatch returns str unchanged.
        /// </summary>
        public static string ReplaceAt(this string str,
                          int index, string oldValue, string newValue,
                          StringComparison comparison = StringComparison.InvariantCultureIgnoreCase)
        {
            if (string.IsNullOrEmpty(oldValue) || index < 0) return str;
            if (index > str.Length - 1) return str;

            int oldValueLen = oldValue.Length;
            if (str.Length < index + oldValueLen) return str;

            if (oldValue.Equals(str.Substring(index, oldValueLen), comparison))
                return str.Substring(0, index) + newValue + str.Substring(index + oldValueLen);
            else
                return str;
        }

        /// <summary>
        /// Only checks that the trimmed text starts and ends with a matching pair of braces or
        /// brackets. Nothing inside is parsed, so "{x}" passes and "{" alone fails.
        /// </summary>
        public static bool IsJSON(this string source)
        {
            if (source == null) return false;
            source = source.Trim(' ', '\t', '\r', '\n');
            if (source.StartsWith("{") && source.EndsWith("}")) return true;
            if (source.StartsWith("[") && source.EndsWith("]")) return true;
            return false;
        }

        /// <summary>
        /// NumberStyles.Any with the invariant culture also accepts thousands separators,
        /// exponents, parentheses and surrounding spaces, so "1,234.5", "1e3" and "(5)" all count
        /// as numeric.
        /// </summary>
        public static bool IsNumeric(this string source)
        {
            if (source == null) return false;
            double output = 0.0;
            if (double.TryParse(source, NumberStyles.Any, CultureInfo.InvariantCulture, out output)) return true;
            return false;
        }

        /// <summary>
        /// A null source gives false, and the default comparison is culture-sensitive.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp = StringComparison.CurrentCulture)
        {
            return source != null && source.IndexOf(toCheck, comp) >= 0;
        }

        public static bool Contains(this string value, IEnumerable<string> containsList, StringComparison comp = StringComparison.CurrentCulture)
        {
            return -1 != value.ContainsIndexOf(containsList, comp);
        }

        /// <summary>
        /// Returns the position in containsList of the first entry found in value, not a position
        /// inside value: "disk full" with ["warn", "disk"] gives 1. A null entry reached before any
        /// match makes IndexOf throw, which is logged and turned into -1.
        /// </summary>
        public static int ContainsIndexOf(this string value, IEnumerable<string> containsList, StringComparison comp = StringComparison.CurrentCulture)
        {
            if (value == null || containsList == null) return -1;
            try
            {
                int i = 0;
                foreach (var v in containsList)
                {
                    if (value.IndexOf(v, comp) >= 0) return i;
                    i++;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex, string.Format("ContainsIndexOf: value={0}", value)));
            }
            return -1;
        }

        public static int Count(this string source, string target)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) return 0;
            // Counts occurrences from how much shorter the text gets when target is removed:
            // "a-b-c" loses 2 characters when "-" is removed, so the count is 2.
            int lenDiff = (source.Length - source.ReplaceAll(target, "").Length) / target.Length;
            return lenDiff;
        }

        public static bool Equals(this string source, string toCheck, StringComparison comp)
        {
            // Uses the static String.Equals, so two nulls compare equal and a single null does
            // not.
            return String.Equals(source, toCheck, comp);
        }

        /// <summary>
        /// A null source gives null and a missing target gives ""; otherwise it returns the text
        /// after the first match, so "key=value" with "=" gives "value".
        /// </summary>
        public static string SubstringAfter(this string source, string target, StringComparison comp = StringComparison.CurrentCulture)
        {
            int index = -1;
            if (source != null)
            {
                if (0 <= (index = source.IndexOf(target, comp)))
                    return source.Substring(index + target.Length);
                else
                    return "";
            }
            return null;
        }

        /// <summary>
        /// Unlike SubstringAfter, a missing target returns the whole source rather than "".
        /// </summary>
        public static string SubstringBefore(this string source, string target, StringComparison comp = StringComparison.CurrentCulture)
        {
            int index = -1;
            if (source != null && 0 <= (index = source.IndexOf(target, comp)))
                return index == 0 ? "" : source.Substring(0, index);
            else
                return source;
        }

        /// <summary>
        /// An index outside 0 to Length - 1 returns the whole source, as does a null source.
        /// </summary>
        public static string SubstringBefore(this string source, int index)
        {
            if (source != null && index >= 0 && index < source.Length)
                return index == 0 ? "" : source.Substring(0, index);
            else
                return source;
        }

        /// <summary>
        /// The character at index is left out: "abc" with 1 gives "c". An out-of-range index gives
        /// "", and a null source stays null.
        /// </summary>
        public static string SubstringAfter(this string source, int index)
        {
            if (source != null && index >= 0 && index < source.Length)
                return source.Substring(index + 1);
            else
                return source == null ? null : "";
        }

        /// <summary>
        /// Returns the last index characters: "abcdef" with 2 gives "ef" and with 6 the whole
        /// string; any other count returns source.
        /// </summary>
        public static string SubstringLast(this string source, int index)
        {
            if (source != null && index >= 0 && index <= source.Length)
                return source.Substring(source.Length - index, index);
            else
                return source;
        }

        /// <summary>
        /// Writes with StreamWriter's default UTF-8 encoding and rewinds to 0 so the caller reads
        /// from the start. The writer is flushed but not disposed, since disposing it would also
        /// close the returned stream.
        /// </summary>
        public static Stream ToSteam(this string source)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(source);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Writes at the stream's current position and leaves the position there; rewinding and
        /// disposing stay with the caller.
        /// </summary>
        public static Stream ToSteam(this string source, Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(source);
            writer.Flush();
            return stream;
        }

        /// <summary>
        /// Capitalizes only the first character of the whole text and lowercases the rest, so
        /// "hELLO wORLD" becomes "Hello world"; culture defaults to invariant.
        /// </summary>
        public static string ToTitle(this string source, CultureInfo culture = null)
        {
            if (string.IsNullOrEmpty(source)) return source;
            return source.Length == 1 ? source.ToUpper(culture ?? CultureInfo.InvariantCulture) : source[0].ToString().ToUpper(culture ?? CultureInfo.InvariantCulture) + source.Substring(1).ToLower(culture ?? CultureInfo.InvariantCulture);
        }

        public static string ToSentence(this string source, CultureInfo culture = null)
        {
            return source.ToTitle(culture);
        }

        /// <summary>
        /// The defaulting parsers return defaultValue on bad or null text instead of throwing.
        /// Those for decimal, double and float accept NumberStyles.Any, while those for int and
        /// long use NumberStyles.Number.
        /// </summary>
        public static decimal TryParse(this string source, decimal defaultValue, CultureInfo culture = null)
        {
            decimal output = 0;
            return decimal.TryParse(source, NumberStyles.Any, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : (decimal)defaultValue;
        }

        public static double TryParse(this string source, double defaultValue, CultureInfo culture = null)
        {
            double output = 0.0;
            return double.TryParse(source, NumberStyles.Any, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : defaultValue;
        }

        public static float TryParse(this string source, float defaultValue, CultureInfo culture = null)
        {
            float output = 0;
            return float.TryParse(source, NumberStyles.Any, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : defaultValue;
        }

        /// <summary>
        /// The whole number in the text, 0 when there is none.
        /// </summary>
        public static int TryParse(this string source)
        {
            // The literal 0 binds to the int overload, so "1,234" gives 1234 and "12.5" gives 0,
            // since Number allows a decimal point only when the fraction digits are zero.
            return source.TryParse(0);
        }

        public static int TryParse(this string source, int defaultValue, CultureInfo culture = null)
        {
            int output = 0;
            return int.TryParse(source, NumberStyles.Number, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : defaultValue;
        }

        public static long TryParse(this string source, long defaultValue, CultureInfo culture = null)
        {
            long output = 0;
            return long.TryParse(source, NumberStyles.Number, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : defaultValue;
        }

        /// <summary>
        /// Accepts "true" and "false" in any letter case, plus "1" and "0"; anything else, such as
        /// "yes" or null, gives defaultValue.
        /// </summary>
        public static bool TryParse(this string source, bool defaultValue)
        {
            bool output = false;
            return bool.TryParse(source, out output)
                            ? output
                            : source == "1"
                                ? true
                                : source == "0"
                                    ? false
                                    : defaultValue;
        }

        /// <summary>
        /// A blank source returns the default at once. With ExactFormat the exact parse is tried
        /// first; if it fails, the error is logged unless noLog is set and a general parse follows
        /// with the same culture and styles.
        /// </summary>
        public static DateTime TryParse(this string source, DateTime defaultValue, string ExactFormat = null, CultureInfo culture = null, DateTimeStyles timeStyles = DateTimeStyles.None, bool noLog = false)
        {
            if (string.IsNullOrWhiteSpace(source)) return defaultValue;
            DateTime output = defaultValue;
            if (!string.IsNullOrEmpty(ExactFormat))
            {
                try
                {
                    output = DateTime.ParseExact(source, ExactFormat, culture ?? CultureInfo.InvariantCulture, timeStyles);
                    return output;
                }
                catch (Exception ex)
                {
                    if (!noLog) MTLogging.DebugWriteLine("DateTime.TryParse ERROR.  source:{0} format:{1} Error: {2}", source, ExactFormat, ex.Message);
                }
            }
            return DateTime.TryParse(source, culture ?? CultureInfo.InvariantCulture, timeStyles, out output)
                            ? output
                            : defaultValue;
        }

        /// <summary>
        /// Follows the same order as the DateTime parser, but a failed exact parse is always
        /// logged.
        /// </summary>
        public static TimeSpan TryParse(this string source, TimeSpan defaultValue, string ExactFormat = null, CultureInfo culture = null)
        {
            if (string.IsNullOrWhiteSpace(source)) return defaultValue;
            TimeSpan output = defaultValue;
            if (!string.IsNullOrEmpty(ExactFormat))
            {
                try
                {
                    output = TimeSpan.ParseExact(source, ExactFormat, culture ?? CultureInfo.InvariantCulture);
                    return output;
                }
                catch (Exception ex)
                {
                    MTLogging.DebugWriteLine("DateTime.TryParse ERROR.  source:{0} format:{1} Error: {2}", source, ExactFormat, ex.Message);
                }
            }
            return TimeSpan.TryParse(source, culture ?? CultureInfo.InvariantCulture, out output)
                            ? output
                            : defaultValue;
        }

        /// <summary>
        /// Parses the text as a date and time and keeps only its time of day, so "14:30" gives
        /// 14:30:00 and any date part is dropped. A failed exact parse leaves the default with no
        /// general retry. The general path uses the current culture, since it calls
        /// DateTime.TryParse without one.
        /// </summary>
        public static TimeSpan TryParseTime(this string source, TimeSpan defaultValue, string ExactFormat = null, CultureInfo culture = null)
        {
            if (string.IsNullOrWhiteSpace(source)) return defaultValue;
            TimeSpan output = defaultValue;
            DateTime temp = DateTime.MinValue;
            if (!string.IsNullOrEmpty(ExactFormat))
            {
                try
                {
                    temp = DateTime.ParseExact(source, ExactFormat, culture ?? CultureInfo.InvariantCulture);
                    output = new TimeSpan(0, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                }
                catch (Exception ex)
                {
                    MTLogging.DebugWriteLine("DateTime.TryParse ERROR.  source:{0} format:{1} Error: {2}", source, ExactFormat, ex.Message);
                }
            }
            else if (DateTime.TryParse(source, out temp))
            {
                output = new TimeSpan(0, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
            }
            return output;
        }


        /// <summary>
        /// These out overloads report success instead of substituting a default; on failure the
        /// runtime parsers set result to 0 or false.
        /// </summary>
        public static bool TryParse(this string source, out double result)
        {
            return double.TryParse(source, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParse(this string source, out float result)
        {
            return float.TryParse(source, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParse(this string source, out int result)
        {
            return int.TryParse(source, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParse(this string source, out long result)
        {
            return long.TryParse(source, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParse(this string source, out bool result)
        {
            return bool.TryParse(source, out result);
        }

        public static bool TryParse(this string source, out decimal result)
        {
            return decimal.TryParse(source, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// With ExactFormat, a failure is logged, result is set to DateTime.MinValue and false is
        /// returned without trying a general parse.
        /// </summary>
        public static bool TryParse(this string source, out DateTime result, string ExactFormat = null, CultureInfo culture = null, DateTimeStyles timeStyles = DateTimeStyles.None)
        {
            if (!string.IsNullOrEmpty(ExactFormat))
            {
                try
                {
                    result = DateTime.ParseExact(source, ExactFormat, culture ?? CultureInfo.InvariantCulture, timeStyles);
                    return true;
                }
                catch (Exception ex)
                {
                    MTLogging.DebugWriteLine("DateTime.TryParse ERROR.  source:{0} format:{1} Error: {2}", source, ExactFormat, ex.Message);
                }
                result = DateTime.MinValue;
                return false;
            }

            return DateTime.TryParse(source, CultureInfo.InvariantCulture, timeStyles, out result);
        }

        /// <summary>
        /// Cuts the text at the first occurrence of afterSearch and drops that occurrence too:
        /// "name.txt" with "." gives "name". The search is culture-sensitive, and a missing match
        /// returns source.
        /// </summary>
        public static string RemoveAfter(this string source, string afterSearch)
        {
            int pos = source.IndexOf(afterSearch);
            if (pos >= 0) return source.Substring(0, pos);
            return source;
        }

        /// <summary>
        /// Each thread builds its own compiled regex on its first call to SplitCSV.
        /// </summary>
        [ThreadStatic]
        private static Regex csvSplit;
        /// <summary>
        /// Splits a CSV string and keeps quoted text together.
        /// </summary>
        /// <param name="input">String to split</param>
        /// <returns>string[] with each value</returns>
        public static string[] SplitCSV(this string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return new string[] { };
            // Each match is a field start, either the start of the text or a comma, followed by a
            // quoted run with no inner quotes or a run of non-commas. Commas inside quotes
            // therefore stay in their field.
            if (csvSplit == null) csvSplit = new Regex("(?:^|,)(\"[^\"]*\"|[^,]*)", RegexOptions.Compiled);
            var matches = csvSplit.Matches(input);
            var retV = new string[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                retV[i] = matches[i].Value.TrimStart(',');
                // Trimming commas and quotes from both ends leaves the bare field: a,"b,c",d gives
                // a, b,c and d, and a,,b keeps an empty middle field.
                retV[i] = matches[i].Value.Trim(',', '"');
            }
            return retV;
        }

    }
}
