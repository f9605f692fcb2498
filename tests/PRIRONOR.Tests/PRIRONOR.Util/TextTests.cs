using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Util
{
    public class TextTests
    {
        /// <summary>
        /// The variable "pricetwo" holds a string, and its prefix "price" is also a variable, so
        /// the order of substitution matters.
        /// </summary>
        private static readonly Dictionary<string, object> Vars = new Dictionary<string, object>
        {
            { "price", 2.5 }, { "qty", 4 }, { "pricetwo", "10" }, { "name", "IBM" }
        };
        /// <summary>
        /// Unknown names map to ExpVarValue.Empty, which the evaluator reports as an invalid
        /// variable, as the error theory below shows.
        /// </summary>
        private static ExpVarValue Get(string v) => Vars.TryGetValue(v, out var o) ? new ExpVarValue(o) : ExpVarValue.Empty;

        /// <summary>
        /// Worked values: 2.5 * 4 + 1 = 11, and "10" - 2.5 = 7.5.
        /// </summary>
        [Theory]
        [InlineData("price * qty + 1", 11)]
        [InlineData("pricetwo - price", 7.5)]        // longer name replaced first; "10" is read as a number
        [InlineData("name = 'ibm' and qty > 3", 1)]  // case-insensitive compare, boolean result as 1
        public void ExpressionEval_SubstitutesVariables(string exp, double expected)
        {
            // The result is compared to six decimal places, and a successful evaluation leaves err
            // null.
            Assert.Equal(expected, ExpressionEval.Evaluate(exp, out string err, Get), 6);
            Assert.Null(err);
        }

        [Theory]
        [InlineData("price * volume", "volume")]
        [InlineData("price +* 2", null)]
        public void ExpressionEval_ReportsErrors(string exp, string badVar)
        {
            // A failed evaluation returns double.MinValue instead of throwing, and its message
            // starts with the expression in quotes.
            Assert.Equal(double.MinValue, ExpressionEval.Evaluate(exp, out string err, Get));
            Assert.StartsWith("Expression '" + exp + "': Error", err);
            // Only the unknown-variable row names a variable; the syntax-error row passes null, so
            // this check is skipped.
            if (badVar != null) Assert.Contains("Invalid variable '" + badVar + "'", err);
        }

        [Fact]
        public void ExpressionEval_ShortNamesAndQuotesInValues()
        {
            var vars = new Dictionary<string, object> { { "a", 2 }, { "co", "O'Neil" } };
            ExpVarValue get(string v) => vars.TryGetValue(v, out var o) ? new ExpVarValue(o) : ExpVarValue.Empty;
            Assert.Equal(1, ExpressionEval.Evaluate("a > 1 and a < 5", out string err, get)); // "a" is not replaced inside "and"
            Assert.Null(err);
            // A value that holds a single quote must still compare equal to a literal written with
            // a doubled quote, so the substituted text cannot end the string literal early.
            Assert.Equal(1, ExpressionEval.Evaluate("co = 'o''neil'", out err, get));
            Assert.Null(err);
        }

        /// <summary>
        /// Matching ignores case, "not" and "~" negate, a trailing "*" matches any word starting
        /// with the prefix, and a quoted phrase needs its words to be consecutive, though any run
        /// of spaces may separate them.
        /// </summary>
        [Theory]
        [InlineData("cat and dog", "The Cat and the dog", true)]
        [InlineData("cat and not dog", "the cat", true)]
        [InlineData("~cat", "the cat", false)]
        [InlineData("cat* or bird", "two cats", true)]
        [InlineData("cat dog", "just a cat", false)]          // adjacent words are ANDed
        [InlineData("\"big dog\"", "a big   dog barks", true)]
        [InlineData("\"big dog\"", "big red dog", false)]
        public void TextExpressionEval_MatchesWords(string filter, string title, bool expected)
        {
            Assert.Equal(expected, TextExpressionEval.CheckFilter(filter, title));
        }

        /// <summary>
        /// "~cat dog" reads as (not cat) and dog, so a title needs "dog" and must not contain
        /// "cat".
        /// </summary>
        [Theory]
        [InlineData("~cat dog", "a bird", false)]
        [InlineData("~cat dog", "the cat", false)]
        [InlineData("~cat dog", "a dog", true)]
        public void TextExpressionEval_NegationTakesOnlyTheNextWord(string filter, string title, bool expected)
        {
            Assert.Equal(expected, TextExpressionEval.CheckFilter(filter, title));
        }

        [Fact]
        public void TextExpressionEval_BlankMatchesNothing_BadSyntaxThrows()
        {
            // A blank filter matches nothing, while a dangling operator throws ArgumentException
            // instead of returning false.
            Assert.False(TextExpressionEval.CheckFilter("  ", "anything"));
            Assert.Throws<ArgumentException>(() => TextExpressionEval.CheckFilter("cat or", "cat"));
        }

        /// <summary>
        /// The FIX checksum is the sum of all character codes modulo 256, written below as three
        /// digits.
        /// </summary>
        private static int Checksum(string s) => s.Sum(c => (int)c) % 256;

        [Theory]
        [InlineData(true, "8=FIX.4.4\x01", "\x01")]
        [InlineData(false, "8=FIX4.2\x01", "\n")]
        public void FixMessage_WritesTagsLengthAndChecksum(bool fix44, string begin, string end)
        {
            MBTFixMessage msg = fix44 ? new FixMessage(".4.2") : new MBTFixMessage("4.2");
            msg.SetField(FixField.Symbol, "IBM");
            msg.SetField(FixField.Price, 12.5m);
            msg.SetField(FixField.OrderQty, 100);
            // Repeated AddToField calls join the values with one space, which gives "58=first
            // second".
            msg.AddToField(FixField.Text, "first");
            msg.AddToField(FixField.Text, "second");
            msg.SetField(FixField.Account, "gone");
            msg.RemoveField(FixField.Account);
            msg.RemoveField(FixField.Side); // absent field: nothing happens

            // The body is 7 + 8 + 7 + 16 = 38 characters, so the header reads "9=38", and the
            // checksum covers everything from "8=" through the SOH after the body.
            string body = "55=IBM\x01" + "44=12.5\x01" + "38=100\x01" + "58=first second\x01";
            string head = begin + "9=" + body.Length + "\x01" + body;
            Assert.Equal(head + "10=" + Checksum(head).ToString("000") + end, msg.ToString());
            // ToStringPretty writes tag names instead of numbers, at least for BeginString and
            // BodyLength.
            Assert.StartsWith(begin.Replace("8=", "BeginString=") + "BodyLength=", msg.ToStringPretty());
        }

        /// <summary>
        /// "aaaa" becomes "aa" and then "a", and a third pass finds nothing. When the new text
        /// contains the old, one pass is expected. An empty old value returns the input unchanged.
        /// </summary>
        [Theory]
        [InlineData("aaaa", "aa", "a", "a")]          // repeats until nothing changes
        [InlineData("a-b-c", "-", "--", "a--b--c")]   // new text holding the old: one pass
        [InlineData("abc", "", "x", "abc")]
        public void ReplaceAll(string s, string oldV, string newV, string expected)
        {
            Assert.Equal(expected, s.ReplaceAll(oldV, newV));
        }

        [Fact]
        public void StringExtensions_SubstringsCountsAndParsing()
        {
            Assert.Equal("value", "key=value".SubstringAfter("="));
            Assert.Equal("", "key".SubstringAfter("="));
            Assert.Equal("key", "key=value".SubstringBefore("="));
            Assert.Equal("lue", "value".SubstringLast(3));
            // Three segments give 2, so the count is of line breaks, with "\r\n" counted once.
            Assert.Equal(2, "a\r\nb\nc".CountLines());
            // The matches are at indexes 0, 5 and 9.
            Assert.Equal(3, "a,b,,a,b,a,b".Count("a,b"));
            // The text at the index is matched ignoring case ("A" matches "a"); where it is not
            // found at that index, the string comes back unchanged.
            Assert.Equal("xbc", "abc".ReplaceAt(0, "A", "x"));
            Assert.Equal("abc", "abc".ReplaceAt(1, "c", "x"));
            // Quotes group a field that contains commas and are removed from the result.
            Assert.Equal(new[] { "a", "b, c", "d" }, "a,\"b, c\",d".SplitCSV());
            // Only the first character of the whole string is raised, and the rest is lowered.
            Assert.Equal("Hello world", "hELLO WORLD".ToTitle());
            Assert.True(" [1,2] ".IsJSON());
            Assert.False("{1,2".IsJSON());
            // The default's type chooses what to parse. Unparsable text or null gives the default,
            // and "1" parses as true.
            Assert.Equal(12.5, "12.5".TryParse(-1.0));
            Assert.Equal(-1.0, "not a number".TryParse(-1.0)); // falls back to the default
            Assert.Equal(-7, ((string)null).TryParse(-7));
            Assert.True("1".TryParse(false));
        }

        [Fact]
        public void Extensions_NegativeTinyAndUnusualInput()
        {
            Assert.Equal("", "abc".SubstringAfter(3));
            // The value is rounded to two decimals with no group separator, and the sign is kept.
            Assert.Equal("-1234.57", (-1234.5678m).NiceFormat(CultureInfo.InvariantCulture));
            Assert.Equal("1234.57", 1234.5678m.NiceFormat(CultureInfo.InvariantCulture));
            Assert.Equal(1e-12f, 1e-12f.Normalize());
            Assert.True(float.IsNaN(float.NaN.Normalize()));
            // A malformed escape such as "%zz" is kept as written and "+" becomes a space; the
            // path decoder keeps "+" and decodes only percent escapes.
            Assert.Equal("100%zz 1", UrlHelper.UrlDecode("100%zz+1"));
            Assert.Equal("/a+b c", UrlHelper.UrlPathDecode("/a+b%20c"));
            // Decoding runs once, so "&amp;nbsp;" gives "&nbsp;"; an entity without its semicolon
            // still decodes to a non-breaking space.
            Assert.Equal("a&nbsp;b", UrlHelper.HtmlDecode("a&amp;nbsp;b"));
            Assert.Equal("a\u00A0b\u00A0c", UrlHelper.HtmlDecode("a&nbspb&nbsp;c"));
        }

        /// <summary>
        /// In New York in 2021, clocks went forward at 07:00 UTC on 14 March, so 06:30 UTC is 01:30
        /// (UTC−5) and 07:30 UTC is 03:30 (UTC−4). They went back at 06:00 UTC on 7 November, so
        /// 07:00 UTC is 02:00.
        /// </summary>
        [Theory]
        [InlineData("America/New_York", "2021-03-14 06:30", "2021-03-14 01:30")]
        [InlineData("America/New_York", "2021-03-14 07:30", "2021-03-14 03:30")] // after the DST start
        [InlineData("America/New_York", "2021-07-01 16:00", "2021-07-01 12:00")]
        [InlineData("America/New_York", "2021-11-07 07:00", "2021-11-07 02:00")] // after the DST end
        [InlineData("Europe/London", "2020-06-15 08:00", "2020-06-15 09:00")]
        [InlineData("Asia/Tokyo", "2020-06-15 08:00", "2020-06-15 17:00")]
        public void TimeConverter_UtcToLocalAndBack(string zone, string utc, string local)
        {
            var conv = TimeConverterFactory.GetTimeConverter(zone);
            Assert.Same(conv, TimeConverterFactory.GetTimeConverter(zone));
            DateTime u = DateTime.Parse(utc, CultureInfo.InvariantCulture), l = DateTime.Parse(local, CultureInfo.InvariantCulture);
            // The hint is passed by ref so a later call can reuse the index that an earlier call
            // found.
            int? hint = null;
            Assert.Equal(l, conv.UTCToLocal(u, ref hint));
            Assert.Equal(l, conv.UTCToLocal(u.Ticks, ref hint)); // again with the cached index
            // Converting back must give the original UTC time, including just after each DST
            // change.
            Assert.Equal(u, conv.LocalToUTC(l, ref hint));
        }

        [Fact]
        public void TimeConverter_UnixTimes_BeforeEpochGivesZero()
        {
            // One day after the epoch is 86400 seconds, and 1e9 seconds is 2001-09-09 01:46:40.
            Assert.Equal(86400, TimeConverter.DateTimeToUnixTime(new DateTime(1970, 1, 2)));
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40), TimeConverter.UnixTimeToDateTime(1e9));
            Assert.Equal(1500, TimeConverter.DateTimeToUnixMilliseconds(TimeConverter.UnixMillisecondsToDateTime(1500)));
            // Dates before the epoch give 0 instead of a negative count.
            Assert.Equal(0, TimeConverter.DateTimeToUnixTime(new DateTime(1969, 12, 31)));
        }

        /// <summary>
        /// The day of the given date is ignored and counting starts on the 1st: May 2024 Sundays
        /// are the 5th and 12th, March's first Monday is the 4th, and its fifth Friday is the 29th.
        /// </summary>
        [Theory]
        [InlineData("2024-05-20", DayOfWeek.Sunday, 2, "2024-05-12")]
        [InlineData("2024-03-01", DayOfWeek.Monday, 1, "2024-03-04")]
        [InlineData("2024-03-31", DayOfWeek.Friday, 5, "2024-03-29")]
        public void DateTimeHelper_FindDay(string month, DayOfWeek day, int nth, string expected)
        {
            Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture), DateTime.Parse(month, CultureInfo.InvariantCulture).FindDay(day, nth));
        }

        [Fact]
        public void DateTimeHelper_LastDays_AndMissingOccurrenceThrows()
        {
            var feb = new DateTime(2024, 2, 10);
            Assert.Equal(new DateTime(2024, 2, 29), feb.FindLastDayInMonth(DayOfWeek.Thursday));
            Assert.Equal(new DateTime(2024, 2, 23), feb.FindLastDayInMonth(DayOfWeek.Friday));
            // FindLastDay looks back from the date itself: from Saturday the 10th it gives Friday
            // the 9th, and for Saturday it gives the same day.
            Assert.Equal(new DateTime(2024, 2, 9), feb.FindLastDay(DayOfWeek.Friday));
            Assert.Equal(new DateTime(2024, 2, 10), feb.FindLastDay(DayOfWeek.Saturday));
            Assert.Equal(new DateTime(2024, 2, 29), feb.LastDayOfMonth());
            // Assert.Throws needs the exact type, so a plain Exception is expected here; an nth of
            // 0 is refused as well.
            Assert.Throws<Exception>(() => feb.FindDay(DayOfWeek.Monday, 5)); // Feb 2024 has four Mondays
            Assert.Throws<Exception>(() => feb.FindDay(DayOfWeek.Monday, 0));
        }
    }
}
