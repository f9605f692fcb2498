/*
 * Converts times between UTC and one system time zone using a table of daylight-saving transitions
 * built once per converter, and converts to and from Unix epoch values. TimeConverterFactory keeps
 * one converter per zone ID. The constructor looks up the zone and fills the transition table for
 * a span of years ending with the current one. UTCToLocal and LocalToUTC both call
 * GetOffsetFromUTC, which searches that table. The caller keeps a nullable index across calls, and
 * the search updates it so nearby times skip the scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;



namespace PRIRONOR.Util
{
    public static class TimeConverterFactory
    {

        /// <summary>
        /// Converters built so far, one per zone ID; GetTimeConverter searches and appends to it
        /// only while holding Lock.
        /// </summary>
        public static List<TimeConverter> Converters = new List<TimeConverter>();
        public static object Lock = new object();
        public static TimeConverter GetTimeConverter(string localTimezoneID)
        {
            lock (Lock)
            {
                // Matches on LocalZoneID, which is the Id reported by the zone found at
                // construction. Reusing a converter avoids rebuilding its transition table, which
                // covers 100 years by default.
                TimeConverter zone = Converters.Find(C => C.LocalZoneID == localTimezoneID);
                if (zone == null)
                {
                    // If the ID is not a known system zone, FindSystemTimeZoneById throws
                    // TimeZoneNotFoundException, which propagates and adds nothing to the list.
                    zone = new TimeConverter(localTimezoneID);
                    Converters.Add(zone);
                }
                return zone;
            }
        }
    }

    public class TimeConverter
    {
        /// <summary>
        /// Unix epoch at midnight with DateTimeKind.Unspecified; every Unix helper below adds to or
        /// subtracts from it.
        /// </summary>
        public static readonly DateTime UnixBaseDate = new DateTime(1970, 1, 1, 0, 0, 0);
        private System.TimeZoneInfo LocalZone = null;
        public string LocalZoneID { get { return LocalZone.Id; } }
        /// <summary>
        /// Transitions sorted by DateStart, where each entry's offset applies from its DateStart
        /// until the next entry. DateStart values are local clock times, built by InitDSTDates.
        /// </summary>
        private List<DateTimeAndOffset> DSTDate;

        /// <summary>
        /// One row of the transition table: the local time a period begins and the full UTC offset
        /// (base plus any daylight delta) in force from then on.
        /// </summary>
        private class DateTimeAndOffset
        {
            public DateTime DateStart;
            public TimeSpan OffsetFromUTC;
            public DateTimeAndOffset(DateTime DT, TimeSpan offset)
            {
                DateStart = DT;
                OffsetFromUTC = offset;
            }
        }

        public TimeConverter() :this("Eastern Standard Time", 100)
        {
            
        }

        public TimeConverter(string TimeZoneID):this(TimeZoneID,100)
        {

        }

        /// <summary>
        /// numYears counts the current year and the numYears-1 years before it, so 100 covers the
        /// current year and the previous 99.
        /// </summary>
        public TimeConverter(string TimeZoneID, int numYears)
        {
            LocalZone = System.TimeZoneInfo.FindSystemTimeZoneById(TimeZoneID);
            InitDSTDates(numYears);
        }

        /// <summary>
        /// The table is keyed by local time, so the lookup uses UTC shifted by the standard base
        /// offset as an approximate local time, then adds the full offset found. Example with base
        /// -5h: UTC 12:00 on a summer day is looked up as 07:00, finds a daylight entry of -4h, and
        /// returns 08:00.
        /// </summary>
        public DateTime UTCToLocal(DateTime utcDateTime, ref int? CachedIndex)
        {
            TimeSpan baseOffset = this.LocalZone.BaseUtcOffset;
            // Within |base offset| ticks of DateTime.MinValue, adding a negative offset would
            // throw ArgumentOutOfRangeException, so such values are returned unchanged.
            if (utcDateTime.Ticks < DateTime.MinValue.Ticks + Math.Abs(baseOffset.Ticks)) return utcDateTime;//ensure we dont get rollover
            return utcDateTime.Add(GetOffsetFromUTC(utcDateTime.Add(baseOffset), ref CachedIndex));
        }
        /// <summary>
        /// Treats the ticks as a UTC DateTime and forwards to the DateTime overload with the same
        /// cache.
        /// </summary>
        public DateTime UTCToLocal(long utcDateTimeTicks, ref int? CachedIndex)
        {
            DateTime utcDateTime = new DateTime(utcDateTimeTicks);
            return UTCToLocal(utcDateTime, ref CachedIndex);
        }
        /// <summary>
        /// The input is already local, so it is looked up directly and the offset is subtracted:
        /// local 08:00 with a -4h entry gives 12:00 UTC. DateTime.MinValue is returned as is rather
        /// than shifted.
        /// </summary>
        public DateTime LocalToUTC(DateTime localDateTime, ref int? CachedIndex)
        {
            if (localDateTime == DateTime.MinValue) return localDateTime;
            return localDateTime.Add(-GetOffsetFromUTC(localDateTime, ref CachedIndex));
        }
        /// <summary>
        /// Asks TimeZoneInfo directly instead of the transition table, so results can differ from
        /// UTCToLocal outside the table's years.
        /// </summary>
        public TimeSpan GetOffset(DateTime D)
        {
            return this.LocalZone.GetUtcOffset(D);
        }
        public static DateTime UnixTimeToDateTime(double unixSeconds)
        {
            return UnixBaseDate.AddSeconds(unixSeconds);
        }
        public static DateTime UnixTimeToDateTimeMilliseconds(double unixMilliSeconds)
        {
            return UnixBaseDate.AddMilliseconds(unixMilliSeconds);
        }
        /// <summary>
        /// Adds whole or fractional days first and then seconds to the epoch.
        /// </summary>
        public static DateTime UnixTimeToDateTime(double unixDays, double unixSeconds)
        {
            return UnixBaseDate.AddDays(unixDays).AddSeconds(unixSeconds);
        }
        /// <summary>
        /// Same computation as UnixTimeToDateTimeMilliseconds.
        /// </summary>
        public static DateTime UnixMillisecondsToDateTime(double unixTime)
        {
            return UnixBaseDate.AddMilliseconds(unixTime);
        }
        public static DateTime UnixDaysToDateTime(double unixDays)
        {
            return UnixBaseDate.AddDays(unixDays);
        }
        /// <summary>
        /// Times before the epoch give 0 instead of a negative value. The result is fractional
        /// seconds, so milliseconds appear after the decimal point.
        /// </summary>
        public static double DateTimeToUnixTime(DateTime dateTime)
        {
            if (dateTime < TimeConverter.UnixBaseDate) return 0;
            return (dateTime - TimeConverter.UnixBaseDate).TotalSeconds;
        }
        public static double DateTimeToUnixMilliseconds(DateTime dateTime)
        {
            if (dateTime < TimeConverter.UnixBaseDate) return 0;
            return (dateTime - TimeConverter.UnixBaseDate).TotalMilliseconds;
        }
        /// <summary>
        /// Finds the nth given weekday of a month; a numberOfSundays of 1–4 picks that occurrence
        /// and anything higher picks the last one. Example: if the 1st is a Friday (5) and the
        /// target is Sunday (0), delta is -5+7 = 2; week 2 adds 7, giving day 10.
        /// </summary>
        private static DateTime GetRelativeDate(int year, int month, int targetDayOfWeek, int numberOfSundays)
        {
            DateTime ret;
            if (numberOfSundays <= 4)
            {
                // move to the target day of the week for this month
                ret = new DateTime(year, month, 1);
                int currentDayOfWeek = (int)ret.DayOfWeek;
                int delta = targetDayOfWeek - currentDayOfWeek;
                if (delta < 0)
                {
                    delta += 7;
                }
                // When the 1st already is the target weekday and the week is 1, delta stays 0 and
                // the 1st itself is returned.
                delta += 7 * (numberOfSundays - 1);
                if (delta > 0)
                {
                    ret = ret.AddDays(delta);
                }
            }
            else
            {
                // Move to the last occurence of the desired day in this month
                int daysInMonth = DateTime.DaysInMonth(year, month);
                ret = new DateTime(year, month, daysInMonth);
                int currentDayOfWeek = (int)ret.DayOfWeek;
                // Walks back from the month's last day. Example: if it is a Wednesday (3) and the
                // target is Sunday (0), delta 3 moves back three days.
                int delta = currentDayOfWeek - targetDayOfWeek;
                if (delta < 0)
                {
                    delta += 7;
                }
                if (delta > 0)
                {
                    ret = ret.AddDays(-delta);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the offset of the last entry whose DateStart is at or before testDateTime, which
        /// is expected to be a local time. LastIndex is the caller's cache: it is tried first and
        /// is only rewritten when the full scan finds an entry.
        /// </summary>
        private TimeSpan GetOffsetFromUTC(DateTime testDateTime, ref int? LastIndex)
        {
            int startIndex = LastIndex ?? -1;
            // Pulls an out-of-range cached index back to the last entry so the indexing below
            // stays in bounds.
            if (startIndex > DSTDate.Count - 1) startIndex = DSTDate.Count - 1;
            // The cached entry is accepted when the time lies between its DateStart and the next
            // entry's DateStart, both inclusive, or is at or after the final entry.
            if (startIndex >= 0 && testDateTime >= DSTDate[startIndex].DateStart &&
                (startIndex >= DSTDate.Count - 1 || testDateTime <= DSTDate[startIndex + 1].DateStart))
            { //we already have the right date
                return DSTDate[startIndex].OffsetFromUTC;
            }

            // Scans from the newest entry down, so the first hit is the latest transition not
            // after the test time.
            for (int i = DSTDate.Count - 1; i >= 0; i--)
            {
                if (testDateTime >= DSTDate[i].DateStart)
                {
                    startIndex = i;
                    LastIndex = i;
                    return DSTDate[startIndex].OffsetFromUTC;
                }
            }

            //for some reason we couldn't find the date, return the LAST local DST
            return DSTDate[DSTDate.Count - 1].OffsetFromUTC;
        }

        /// <summary>
        /// Builds diagnostic text: the zone's names, the current time converted through the table,
        /// up to the last four table entries newest first, and every adjustment rule with its start
        /// and end transitions.
        /// </summary>
        public string DebugLog()
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendFormat("TimeConverter DEBUG LOG: Id={0}, StandardName={1}, DaylightName={2}, DisplayName={3}",
                this.LocalZone.Id, this.LocalZone.StandardName, this.LocalZone.DaylightName, this.LocalZone.DisplayName);
            ret.AppendLine();

            // A cache index of 0 is passed, so the lookup takes the fast path only if the current
            // time falls within the first entry's range; otherwise it scans.
            int? ic=0;
            ret.AppendFormat("\t Current Computer Time: Local={0} UTC={1}, UTC Converted to this timezone:{2}", DateTime.Now, DateTime.UtcNow, this.UTCToLocal(DateTime.UtcNow,ref ic));
            ret.AppendLine();

            if (DSTDate == null) ret.AppendFormat("\t DSTDate IS NULL ");
            else
            {
                ret.AppendFormat("\t DSTDate.Count={0}", DSTDate.Count);
                ret.AppendLine();
                if(DSTDate.Count>0)
                {
                    for(int i=DSTDate.Count-1;i>=Math.Max(0,DSTDate.Count-4);i--)
                    {
                        ret.AppendFormat("\t\t {0}: DateStart={1}, OffsetFromUTC={2}", i, DSTDate[i].DateStart, DSTDate[i].OffsetFromUTC);
                        ret.AppendLine();
                    }
                }
                ret.AppendLine();
                var rules = this.LocalZone.GetAdjustmentRules();
                ret.AppendFormat("\t RULES.Count={0}", rules == null ? "NULL" : rules.Length.ToString());
                ret.AppendLine();
                if (rules != null && rules.Length > 0)
                {
                    for (int i = 0; i < rules.Length; i++)
                    {
                        ret.AppendFormat("\t\tRule {0}: DateStart={1}, DateEnd={2}, DaylightDelta={3}", i, rules[i].DateStart, rules[i].DateEnd, rules[i].DaylightDelta);
                        ret.AppendLine();
                        ret.AppendFormat("\t\t\t {0}: DaylightTransitionStart: IsFixedDateRule={1}, Day={2}, DayOfWeek={3}, Month={4}, Week={5}, TimeOfDay={6}"
                            , i, rules[i].DaylightTransitionStart.IsFixedDateRule, rules[i].DaylightTransitionStart.Day, rules[i].DaylightTransitionStart.DayOfWeek, rules[i].DaylightTransitionStart.Month, rules[i].DaylightTransitionStart.Week, rules[i].DaylightTransitionStart.TimeOfDay);
                        ret.AppendLine();
                        ret.AppendFormat("\t\t\t {0}: DaylightTransitionEnd: IsFixedDateRule={1}, Day={2}, DayOfWeek={3}, Month={4}, Week={5}, TimeOfDay={6}"
                            , i, rules[i].DaylightTransitionEnd.IsFixedDateRule, rules[i].DaylightTransitionEnd.Day, rules[i].DaylightTransitionEnd.DayOfWeek, rules[i].DaylightTransitionEnd.Month, rules[i].DaylightTransitionEnd.Week, rules[i].DaylightTransitionEnd.TimeOfDay);
                        ret.AppendLine();
                    }

                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// For each year in the span, takes every adjustment rule whose date range contains 1 June
        /// of that year. Each such rule adds a daylight-start entry (base plus DaylightDelta) and
        /// an end entry (base). A rule that begins or ends after 1 June therefore counts only from
        /// a year in which it covers that day.
        /// </summary>
        private void InitDSTDates(int numYears)
        {
            System.TimeZoneInfo.AdjustmentRule[] rules = LocalZone.GetAdjustmentRules();
            this.DSTDate = new List<DateTimeAndOffset>();
            // Example: numYears 100 in year Y starts at Y-99, and the loop below runs through Y.
            var year = DateTime.Now.Year - numYears+1;
            if (rules == null || rules.Length == 0)
            {
                System.Diagnostics.Trace.WriteLine($"TimeConverter: NULL RULES for {LocalZoneID} : {LocalZone.DisplayName} : {LocalZone.BaseUtcOffset}", "~INF~");
                // With no rules, a single base-offset entry at the start of the first year makes
                // every lookup return the base offset.
                DSTDate.Add(new DateTimeAndOffset(new DateTime(year,1,1), LocalZone.BaseUtcOffset));
            }
            while(numYears>0)
            {
                DateTime mid = new DateTime(year, 6, 1);
                foreach (System.TimeZoneInfo.AdjustmentRule adjustment in rules)
                {
                    if (mid >= adjustment.DateStart && mid<=adjustment.DateEnd)
                    {
                        System.TimeZoneInfo.TransitionTime startTime;
                        System.TimeZoneInfo.TransitionTime endTime;
                        startTime = adjustment.DaylightTransitionStart;
                        if (startTime.IsFixedDateRule)
                        {
                            // A fixed-date rule gives month and day directly. TimeOfDay is the
                            // transition's local clock time and is added as ticks to midnight of
                            // that day.
                            DSTDate.Add(new DateTimeAndOffset(new DateTime(year, startTime.Month, startTime.Day).AddTicks(startTime.TimeOfDay.Ticks),LocalZone.BaseUtcOffset+adjustment.DaylightDelta));
                        }
                        else
                        {
                            // A floating rule gives month, weekday and week, and Week 5 selects
                            // the last such weekday through GetRelativeDate.
                            DSTDate.Add(new DateTimeAndOffset(GetRelativeDate(year, startTime.Month, (int)startTime.DayOfWeek, startTime.Week).AddTicks(startTime.TimeOfDay.Ticks), LocalZone.BaseUtcOffset + adjustment.DaylightDelta));
                        }
                        endTime = adjustment.DaylightTransitionEnd;
                        if (endTime.IsFixedDateRule)
                        {
                            DSTDate.Add(new DateTimeAndOffset(new DateTime(year, endTime.Month, endTime.Day).AddTicks(endTime.TimeOfDay.Ticks) , LocalZone.BaseUtcOffset));
                        }
                        else
                        {
                            DSTDate.Add(new DateTimeAndOffset(GetRelativeDate(year, endTime.Month, (int)endTime.DayOfWeek, endTime.Week).AddTicks(endTime.TimeOfDay.Ticks), LocalZone.BaseUtcOffset));
                        }
                    }
                }
                year++;
                numYears--;
            }
            // Years are appended in order, but within a year the end entry can fall before the
            // start entry (for example in southern-hemisphere zones). Sorting keeps the table
            // ordered for GetOffsetFromUTC's scans.
            DSTDate.Sort((x, y) => x.DateStart.CompareTo(y.DateStart));
        }
    }

}
