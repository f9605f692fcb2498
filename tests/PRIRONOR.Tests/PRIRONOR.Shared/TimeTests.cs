/*
 * Covers the chart's time parsing and market-calendar math. ChartFrequency and ChartPeriod turn
 * user text into a value and a kind, and DateDifference splits a span into years, months and days.
 * TimeFrame describes a session by zone, open and close, an extended-hours end, trading days and
 * optional breaks. Most calendar tests build it through UtcMarket, so weekend skipping and break
 * splitting are checked in UTC without zone shifts. The last group checks that an exception thrown
 * inside MTDelayedAction reaches MTError.OnError.
 */
using System;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class TimeTests
    {
        [Theory]
        [InlineData("1h 30m", 90d, MTChartFreqType.Time)]
        [InlineData("90s", 1.5d, MTChartFreqType.Time)]
        [InlineData("1 week", 1d, MTChartFreqType.Weeks)]
        public void FrequencyTextIsParsed(string text, double value, MTChartFreqType type)
        {
            var f = new ChartFrequency(text);
            Assert.False(f.IsInvalid);
            // Time frequencies come out in minutes: "1h 30m" is 90 and "90s" is 1.5. Weeks keep
            // their own kind, with value 1.
            Assert.Equal(value, f.Value, 6);
            Assert.Equal(type, f.FreqType);
        }

        [Theory]
        [InlineData("2 weeks")]
        [InlineData("soon")]
        [InlineData("day")]
        public void BadFrequencyIsInvalid(string text)
        {
            // A count of two weeks, a plain word, and a unit with no number all come out invalid.
            Assert.True(new ChartFrequency(text).IsInvalid);
        }

        [Fact]
        public void PeriodKeywordsAndJunk()
        {
            Assert.Equal(ChartPeriod.PeriodCategory.All, new ChartPeriod("all").PeriodType);
            var ytd = new ChartPeriod("YTD");
            Assert.False(ytd.IsInvalid);
            Assert.Equal(ChartPeriod.PeriodCategory.HistYearToDate, ytd.PeriodType);
            // A keyword that names no period, and an empty string, both mark the period invalid.
            Assert.True(new ChartPeriod("nochange").IsInvalid);
            Assert.True(new ChartPeriod("").IsInvalid);
        }

        [Fact]
        public void PeriodFromADateAtAnAfternoonTime()
        {
            // The text reads as a two-digit year, then month and day, with a 24-hour time. The
            // period is a From at that moment, and a "from" prefix with slashes and no time gives
            // midnight of the same day.
            var p = new ChartPeriod("21-05-03 14:30");
            Assert.False(p.IsInvalid);
            Assert.Equal(ChartPeriod.PeriodCategory.From, p.PeriodType);
            Assert.Equal(new DateTime(2021, 5, 3, 14, 30, 0), p.TimeValue);
            Assert.Equal(new DateTime(2021, 5, 3), new ChartPeriod("from 21/05/03").TimeValue);
            // All Data is one period whatever its unit, so it hashes alike too.
            var all = new ChartPeriod(ChartPeriod.PeriodCategory.All, ChartPeriod.PeriodUnit.Time);
            var allBars = new ChartPeriod(ChartPeriod.PeriodCategory.All, ChartPeriod.PeriodUnit.Bars);
            Assert.Equal(all, allBars);
            Assert.Equal(all.GetHashCode(), allBars.GetHashCode());
        }

        [Fact]
        public void DateDifferenceCountsYearsMonthsDays()
        {
            // A year from the start reaches January 10, two more months reach March 10, and five
            // days remain: (1, 2, 5).
            var d = new DateDifference(new DateTime(2020, 1, 10), new DateTime(2021, 3, 15));
            Assert.Equal((1, 2, 5), (d.Years, d.Months, d.Days));
        }

        /// <summary>
        /// The session is open 9:30 to 16:00 UTC, with extended hours ending at 20:00 and null
        /// trading days. The breaks count goes in with a 12:00–13:00 period, and only the offsets
        /// test passes a nonzero count.
        /// </summary>
        private static TimeFrame UtcMarket(int breaks = 0) =>
            new TimeFrame("T", "UTC", new TimeFrameTimePeriod(new TimeSpan(9, 30, 0), new TimeSpan(16, 0, 0)), new TimeSpan(20, 0, 0), null,
                breaks, new TimeFrameTimePeriod(new TimeSpan(12, 0, 0), new TimeSpan(13, 0, 0)));

        [Fact]
        public void SessionStartsSkipTheWeekend()
        {
            // Monday 2024-03-11 noon: the three sessions are Thu, Fri and Mon.
            var starts = UtcMarket().SessionStarts(new DateTime(2024, 3, 11, 12, 0, 0), 3);
            // Counting three starts back from Monday noon includes Monday's own 9:30. It then
            // skips Sunday and Saturday to reach Friday and Thursday, and returns them oldest
            // first.
            Assert.Equal(new[] { new DateTime(2024, 3, 7, 9, 30, 0), new DateTime(2024, 3, 8, 9, 30, 0), new DateTime(2024, 3, 11, 9, 30, 0) }, starts);
        }

        [Fact]
        public void OffsetsJoinDaysAndSplitAtBreaks()
        {
            var dt = new DateTime(2024, 3, 12, 18, 0, 0);
            // Tuesday 18:00 is past the close, so the two days are Monday and Tuesday. One break
            // splits each day, giving four pieces, and each piece's chart end is the next piece's
            // chart start.
            var offsets = MTUtil.CalcTimeOffsets(dt, 2, UtcMarket(1), ChartExtendedHoursDisplay.Never, 1, false, true);
            Assert.Equal(4, offsets.Length);
            Assert.True(offsets[0].StartDay && !offsets[0].EndDay);
            // The first piece is Monday's morning: it starts the day, does not end it, and stops
            // at the 12:00 break.
            Assert.Equal(new DateTime(2024, 3, 11, 12, 0, 0).Ticks, offsets[0].OrigTo);
            Assert.Equal(offsets[0].ChartTo, offsets[1].ChartFrom);
            Assert.Equal(offsets[1].ChartTo, offsets[2].ChartFrom);

            // With extended hours always shown, the one day begins at Monday's 20:00 extended end,
            // not at an open. OrigSessionStart still marks Tuesday's 9:30 open, and asking for
            // zero days gives an empty array.
            var ext = MTUtil.CalcTimeOffsets(dt, 1, UtcMarket(), ChartExtendedHoursDisplay.Always);
            Assert.Single(ext);
            Assert.Equal(new DateTime(2024, 3, 11, 20, 0, 0).Ticks, ext[0].OrigFrom);
            Assert.Equal(new DateTime(2024, 3, 12, 9, 30, 0).Ticks, ext[0].OrigSessionStart);
            Assert.Empty(MTUtil.CalcTimeOffsets(dt, 0, UtcMarket(), ChartExtendedHoursDisplay.Always));
        }

        [Fact]
        public void MilestoneOnAWeekendIsMondaysOpen()
        {
            // Saturday 2024-03-09 10:30, as the status bar's countdown asks: Monday's open comes next.
            var next = UtcMarket().GetMilestone(new DateTime(2024, 3, 9, 10, 30, 0), out TimeFrameMilestone milestone);
            // The out parameter says which kind of milestone the returned time is.
            Assert.Equal((new DateTime(2024, 3, 11, 9, 30, 0), TimeFrameMilestone.MarketOpen), (next, milestone));
        }

        [Fact]
        public void EveningSessionMovesTheUtcDaysNotTheZoneDays()
        {
            // A 20:00 Eastern start is 01:00 UTC the next day in winter.
            var days = new[] { false, true, true, true, true, true, false };
            var night = new TimeFrame("N", "Eastern Standard Time", new TimeFrameTimePeriod(new TimeSpan(20, 0, 0), new TimeSpan(16, 0, 0)), new TimeSpan(17, 0, 0), days);
            // tzCalcDate fixes the date whose offset is used, here a winter one. The zone flags
            // stay on Monday to Friday, while the UTC flags move one place later to Tuesday to
            // Saturday.
            night.tzCalcDate = new DateTime(2024, 1, 10);
            Assert.Equal(new[] { false, true, true, true, true, true, false }, night.TZDayOfWeek);
            Assert.Equal(new[] { false, false, true, true, true, true, true }, night.UTCDayOfWeek);
        }

        [Fact]
        public void DelayedActionThatThrowsOnTheContextIsReported()
        {
            var reported = new ManualResetEventSlim();
            // The handler checks both the code given to MTDelayedAction and the exception type, so
            // errors reported by other code do not set the event.
            MTError.OnErrorHandler onError = e => { if (e.Code == "DelayedThrow" && e.Exception is FormatException) reported.Set(); };
            MTError.OnError += onError;
            try
            {
                // A zero delay with a plain SynchronizationContext posts the action to the thread
                // pool. The test therefore waits up to five seconds for the report instead of
                // catching the exception itself.
                new MTDelayedAction(0, "DelayedThrow", new SynchronizationContext()).ActionDelayedRestart(() => throw new FormatException("bad"));
                Assert.True(reported.Wait(5000));
            }
            finally { MTError.OnError -= onError; }
        }

        [Fact]
        public void MarketDaysToCalendarDaysCountsBackOverWeekends()
        {
            // Two market days back from Monday 17:00 are Monday and Friday. They span Friday to
            // Monday, which is four calendar days.
            Assert.Equal(4, UtcMarket().MarketDaysToCalendarDays(new DateTime(2024, 3, 11, 17, 0, 0), 2));
        }
    }
}
