/*
 * Static helpers for text encoding. They cover URL query and path encoding and decoding written
 * with regular expressions, pass-throughs to Uri and WebUtility that return null for null input,
 * and HTML attribute encoding. They also produce hex dumps, convert between bytes and a reversible
 * mixed text/hex display form, resolve relative URLs, and encode base64url.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PRIRONOR.Util
{
    public class UrlHelper
    {
        #region URL Encoding/Decoding

        /// <summary>
        /// Every character outside letters, digits and -_.!*() becomes % plus its character code in
        /// hex, and a space becomes +. If the result is longer than MaxEncodedLength, 10 characters
        /// are cut from the end of the input and encoding repeats until the result fits or the
        /// input is empty. Example: max 20 and twelve commas encode to 36 characters; the retry
        /// with two commas gives 6.
        /// </summary>
        public static string UrlEncode(string str, int MaxEncodedLength= Int32.MaxValue, bool UpperCaseHex=false)
        {
            if (str == null) return null;
            
            string result = null;
            string LastStr = str;
            string strRegex = string.Format(@"[^0-9a-zA-Z{0}]", Regex.Escape("-_.!*()"));
            MatchEvaluator evaluator=null;
            if(UpperCaseHex) evaluator = new MatchEvaluator(UrlEncodeEvaluatorUpper);
            else evaluator = new MatchEvaluator(UrlEncodeEvaluator);

            while (true)
            {
                result = Regex.Replace(LastStr, strRegex, evaluator);
                if (result.Length <= MaxEncodedLength || LastStr.Length == 0) break;
                LastStr = LastStr.Substring(0, Math.Max(0, LastStr.Length - 10));
            }

            return result;
        }
        static string UrlEncodeEvaluator(Match match)
        {
            // The x2 format gives at least two hex digits of the UTF-16 code unit, so a character
            // above 0xFF produces more digits (the euro sign gives %20ac).
            return match.Value == " " ? "+" : string.Format("%{0:x2}", Convert.ToInt32(match.Value[0], CultureInfo.InvariantCulture));
        }
        static string UrlEncodeEvaluatorUpper(Match match)
        {
            return match.Value == " " ? "+" : string.Format("%{0:X2}", Convert.ToInt32(match.Value[0], CultureInfo.InvariantCulture));
        }
        public static string UrlDecode(string str)
        {
            if (str == null) return null;
            // + is turned into a space before %hh escapes are decoded, so an encoded %2b still
            // decodes to a literal plus.
            return Regex.Replace(str.Replace('+', ' '), "%[0-9a-fA-F][0-9a-fA-F]", new MatchEvaluator(UrlDecodeEvaluator));
        }
        static string UrlDecodeEvaluator(Match match)
        {
            // Each escape becomes the single character with that code (0–255); multi-byte UTF-8
            // sequences are not combined.
            return Convert.ToChar(int.Parse(match.Value.Substring(1), NumberStyles.HexNumber)).ToString();
        }

        /// <summary>
        /// Keeps a much wider set than UrlEncode, including / : ? &amp; # % and brackets, so a path
        /// or an already-escaped string passes through. A space becomes %20 instead of +, for
        /// example "a b" gives "a%20b".
        /// </summary>
        public static string UrlPathEncode(string str, bool UpperCaseHex=false)
        {
            if (str == null) return null;
            string strRegex = string.Format("0-9a-zA-Z{0}\\[\\]\\\\", Regex.Escape("-`{|}^~/:;<=>?@_'+.!$%#*()&\""));
            MatchEvaluator evaluator = null;
            if (UpperCaseHex) evaluator = new MatchEvaluator(UrlPathEncodeEvaluatorUpper);
            else evaluator = new MatchEvaluator(UrlPathEncodeEvaluator);
            return Regex.Replace(str, string.Format("[^{0}]", strRegex), evaluator);
        }
        static string UrlPathEncodeEvaluator(Match match)
        {
            return string.Format("%{0:x2}", Convert.ToInt32(match.Value[0], CultureInfo.InvariantCulture));
        }
        static string UrlPathEncodeEvaluatorUpper(Match match)
        {
            return string.Format("%{0:X2}", Convert.ToInt32(match.Value[0], CultureInfo.InvariantCulture));
        }
        public static string UrlPathDecode(string str)
        {
            if (str == null) return null;
            // Unlike UrlDecode, + is left as is.
            return Regex.Replace(str, "%[0-9a-fA-F][0-9a-fA-F]", new MatchEvaluator(UrlPathDecodeEvaluator));
        }
        static string UrlPathDecodeEvaluator(Match match)
        {
            return Convert.ToChar(int.Parse(match.Value.Substring(1), NumberStyles.HexNumber)).ToString();
        }


        public static string EscapeDataString(string str)
        {
            if (str == null) return null;
            return Uri.EscapeDataString(str);
        }
        public static string UnescapeDataString(string str)
        {
            if (str == null) return null;
            return Uri.UnescapeDataString(str);
        }
        public static string EscapeUriString(string str)
        {
            if (str == null) return null;
            return Uri.EscapeUriString(str);
        }
        public static string UnescapeUriString(string str)
        {
            if (str == null) return null;
            // Uses Uri.UnescapeDataString, the same call as UnescapeDataString above.
            return Uri.UnescapeDataString(str);
        }
        #endregion
        
        #region HTML Encoding/Decoding
        public static string HtmlEncode(string str)
        {
            if (str == null) return null;
            return WebUtility.HtmlEncode(str);
        }
        public static string HtmlDecode(string str)
        {
            if (str == null) return null;
            // A bare "&nbsp" not followed by a semicolon gets one added, so WebUtility decodes it
            // to a non-breaking space.
            return WebUtility.HtmlDecode(Regex.Replace(str, "&nbsp(?!;)", "&nbsp;"));
        }
        /// <summary>
        /// Returns an empty string for null or empty input. If none of &amp; " &lt; ' occur, the
        /// input string is returned as is. Otherwise those four characters are replaced by
        /// entities, and &gt; is left unchanged.
        /// </summary>
        public static string HtmlAttributeEncode(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            bool hasAmpersands = false;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '&' || c == '"' || c == '<' || c == '\'')
                {
                    hasAmpersands = true;
                    break;
                }
            }
            if (!hasAmpersands)
                return str;
            StringBuilder stringBuilder = new StringBuilder();
            int length = str.Length;
            for (int index = 0; index < length; ++index)
                switch (str[index])
                {
                    case '"':
                        stringBuilder.Append("&quot;");
                        break;
                    case '&':
                        stringBuilder.Append("&amp;");
                        break;
                    case '\'':
                        stringBuilder.Append("&#39;");
                        break;
                    case '<':
                        stringBuilder.Append("&lt;");
                        break;
                    default:
                        stringBuilder.Append(str[index]);
                        break;
                }
            return stringBuilder.ToString();
        }
        public static string HtmlAttributeDecode(string str)
        {
            if (str == null) return null;
            return WebUtility.HtmlDecode(str);
        }
        #endregion
        public static string HexEscape(char chr)
        {
            return Uri.HexEscape(chr);
        }
        /// <summary>
        /// Each character becomes %XX through Uri.HexEscape, which throws for characters above
        /// 0xFF; null or empty input gives an empty string.
        /// </summary>
        public static string HexEscape(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            StringBuilder str1 = new StringBuilder();
            for (int i = 0; i < str.Length; ++i)
            {
                str1.Append(Uri.HexEscape(str[i]));
            }
            return str1.ToString();
        }
        /// <summary>
        /// Writes two uppercase hex digits per byte with no separators, so {0x0A, 0xFF} gives
        /// "0AFF". An empty array returns null because offset 0 is not below length 0.
        /// </summary>
        public static string HexEscape(byte[] buffer)
        {
            if (buffer == null) return null;
            int offset = 0;
            int count = buffer.Length;
            if (buffer == null || offset >= buffer.Length)
                return null;
            if ((offset + count) > buffer.Length)
            {
                count = buffer.Length - offset;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = offset; i < count; ++i)
            {
                stringBuilder.AppendFormat("{0}", buffer[i].ToString("X2"));
            }
            return stringBuilder.ToString();
        }

        public static string BinToMixedDisplay(string buffer)
        {
            if (buffer == null) return null;
            // The string is dumped as its UTF-8 bytes.
            var b = Encoding.UTF8.GetBytes(buffer);
            return BinToMixedDisplay(b, 0, b.Length);
        }
        public static string BinToMixedDisplay(byte[] buffer)
        {
            if (buffer == null) return null;
            return BinToMixedDisplay(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// Byte 0 prints as ~. Control bytes, bytes above 126, and the brace bytes print as {HH}.
        /// Other printable ASCII prints as itself, so the bytes 41 00 7B 0A give "A~{7B}{0A}". An
        /// offset at or past the end returns null, and count is clipped to the bytes available.
        /// </summary>
        public static string BinToMixedDisplay(byte[] buffer, int offset, int count)
        {
            if (buffer == null || offset >= buffer.Length) return null;
            if ((offset + count) > buffer.Length)
            {
                count = buffer.Length - offset;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = offset; i < offset + count; ++i)
            {
                if (buffer[i] == 0) stringBuilder.Append('~');
                else if (buffer[i] < 32 || buffer[i] > 126 || buffer[i]==123 || buffer[i]==125)
                {
                    stringBuilder.AppendFormat("{{{0}}}", buffer[i].ToString("X2"));
                }
                else stringBuilder.Append(Encoding.UTF8.GetChars(buffer,i,1));
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Reverses the brace notation: text between { and } is parsed as one hex byte, and every
        /// other character becomes its own code through Convert.ToByte, which throws
        /// OverflowException above 255. Example: "A{0A}" gives 41 0A. Empty input returns null.
        /// </summary>
        public static byte[] MixedDisplayToBin(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            var ret = new List<byte>();
            string hex = "";
            bool isHex = false;
            foreach (var c in value)
            {
                if (c == '{') isHex = true;
                else if (c == '}')
                {
                    if (isHex) ret.Add(Convert.ToByte(hex, 16));
                    isHex = false;hex = "";
                }
                else if (isHex)
                {
                    hex += c.ToString();
                }
                else
                {
                    ret.Add(Convert.ToByte(c));
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Resolves newPath against currentURL with Uri, so a relative path is joined to the base
        /// and an absolute URL replaces it. currentURL must be absolute, or the Uri constructor
        /// throws UriFormatException. A blank currentURL returns newPath unchanged.
        /// </summary>
        public static string BuildURL(string currentURL, string newPath)
        {
            string RetValue = newPath;
            if (!string.IsNullOrWhiteSpace(currentURL))
            {
                RetValue = new Uri(new Uri(currentURL), RetValue).ToString();
            }
            return RetValue;
        }
        /// <summary>
        /// Uses the URL-safe base64 alphabet with - and _ and drops trailing padding, so a single
        /// zero byte gives "AA" instead of "AA==".
        /// </summary>
        public static string Base64UrlEncode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Standard base64 encoder
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Base64UrlDecode(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            return Convert.FromBase64String(
                Base64UrlPad(text.Replace('-', '+').Replace('_', '/')));
        }

        /// <summary>
        /// Restores padding to a multiple of four: length 2 gets "==", length 3 gets "=", length 4
        /// gets none. An impossible length such as 5 gets three, and FromBase64String then throws
        /// FormatException.
        /// </summary>
        private static string Base64UrlPad(string text)
        {
            int leven = 3 - ((text.Length + 3) % 4);
            if (leven == 0)
            {
                return text;
            }
            return text + new string('=', leven);
        }

    }
}
