using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Defines a market period from a start date/time to the end date/time.  There may be 1 break in the session.
    /// The only thing tricky about this class is that it can be re-zoned - all the start/end time variables are really DateTimes - but only the Hour/Minute/Second is of concern.
    /// When SetTimeZone() is set then the public properties are assumed to be in the passed timezone, the calculated private variables are all in UTC.
    /// </summary>
    [Serializable]
    public class TimeFrame : IEquatable<TimeFrame>, IEqualityComparer<TimeFrame>
    {
        /// <summary>
        /// Defines the ID for the markt is America/New York with 9:30-4:00pm.
        /// </summary>
        public const string USMARKET = "USMKT";
        /// <summary>
        /// Defines the ID for the market in New York with extended hours 7:00am - 9:00pm.
        /// </summary>
        public const string USMARKETExt = "USMKTEXT";

        private string _name;
        /// <summary>
        /// The public name of this TimeFrame
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { if ((Flags & MiscRecFlag.IsMinorRevision) > 0 || string.IsNullOrWhiteSpace(_name)) _name = value; }
        }


        private string _tzID;

        private DateTime _tzCalcDate;



        //3.0.67.28: make sure that the rollover time aligns with the hours on the hour - so if it ends in 59 then normalize by adding 1 minute
        public void NormalizeRollover()
        {
            // Only a rollover that ends at :59 or :29 past the hour is moved forward by one
            // minute, so 17:59 becomes 18:00 and 9:29 becomes 9:30. Both the UTC and the time-zone
            // copies are shifted so that they stay one offset apart.
            if (UTCRollover.Ticks % TimeSpan.TicksPerHour == TimeSpan.TicksPerMinute * 59 || UTCRollover.Ticks % TimeSpan.TicksPerHour == TimeSpan.TicksPerMinute * 29)
            {
                _UTCRollover = UTCRollover.Add(new TimeSpan(TimeSpan.TicksPerMinute));
                _TZRollover = TZRollover.Add(new TimeSpan(TimeSpan.TicksPerMinute));
            }
        }

        /// <summary>
        /// Defines the timezone that the start/stop dates/times are represented in.
        /// </summary>
        public string tzID
        {
            get { return _tzID; }
            set
            {
                _tzID = value;
                // "Turkey Standard Time" walks a chain of fallback zones that share its offset,
                // and only the last lookup may raise. Every other ID gets a single lookup that may
                // raise when ShowTimezoneErrors is set.
                if (_tzID == "Turkey Standard Time")
                {
                    _TZ = GetTimeZoneByID(_tzID, false);
                    if (_TZ == null)
                        _TZ = GetTimeZoneByID("Arabic Standard Time", false);
                    if (_TZ == null)
                        _TZ = GetTimeZoneByID("Arab Standard Time", false);
                    if (_TZ == null)
                        _TZ = GetTimeZoneByID("E. Africa Standard Time", false);
                    if (_TZ == null)
                        _TZ = GetTimeZoneByID("Russian Standard Time", true);
                }
                else
                    _TZ = GetTimeZoneByID(_tzID, true);
                // If every lookup returns null, the zone falls back to UTC so that the SetTimeZone
                // calls below never receive null.
                if (_TZ == null)
                    _TZ = TimeZoneInfo.Utc;

                // Session, Break and Break2 are always re-zoned, even when NumberOfBreaks is zero.
                // This is why all three must be non-null before tzID is assigned.
                Session.SetTimeZone(_TZ);
                Break.SetTimeZone(_TZ);
                Break2.SetTimeZone(_TZ);

                //3.0.65.25: make sure the value stays in the correct timezone
                TZRollover = _TZRollover;
            }
        }

        static public bool ShowTimezoneErrors = true;

        private TimeZoneInfo GetTimeZoneByID(string ID, bool ThrowException)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(ID);
            }
            catch (Exception ex)
            {
                // The failure is logged and null is returned. It only escalates to a thrown
                // exception when both ShowTimezoneErrors and ThrowException are true.
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                                                (ShowTimezoneErrors && ThrowException) ? MTErrorObj.Actions.Log : MTErrorObj.Actions.ShowToUser,
                                                null, $"Current Stacktrace = {MiscUtil.StackTrace}", ex, null));
                return null;
            }
        }

        public string Group { get; set; }

        public bool InternalOnly { get; set; }

        /// <summary>
        /// Returns the duration of the current Session (RTH/Underlying session) option for whether you want to calculate with breaks or not.
        /// </summary>
        /// <param name="IncludeBreaks"></param>
        /// <returns></returns>
        public int GetSessionDuration(bool IncludeBreaks = false)
        {
            int tmpSDur = Session.DurationInMinutes;

            if (IncludeBreaks)
            {
                // Each break is subtracted only while NumberOfBreaks says it is in use, so a stale
                // Break2 left behind after a reduction is never counted.
                if (NumberOfBreaks > 0)
                    tmpSDur -= Break.DurationInMinutes;
                if (NumberOfBreaks > 1)
                    tmpSDur -= Break2.DurationInMinutes;
            }
            return tmpSDur;
        }

        /// <summary>
        /// Defines the format of the current DayOfWeek in the time displayed
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DateTime tzCalcDate
        {
            get { return _tzCalcDate; }
            set
            {
                try
                {
                    _tzCalcDate = value;

                    // The periods are re-zoned before TZCalcDate is set, so that the date's UTC
                    // offset is applied against the current zone.
                    Session.SetTimeZone(_TZ);
                    Break.SetTimeZone(_TZ);
                    Break2.SetTimeZone(_TZ);

                    Session.TZCalcDate = value;
                    Break.TZCalcDate = value;
                    Break2.TZCalcDate = value;

                    // Reassigning the rollover through its own setter recomputes _UTCRollover with
                    // the offset that holds on the new calculation date.
                    TZRollover = _TZRollover;


                    //3.0.67.28: changed to move rollovers from 6:00pm to 5:59pm and back to 6:00pm to get all the Thursdays in a series and resort to make sure that the Start/End ranges for the day will align as expected
                    Session.Normalize(new TimeSpan(TimeSpan.TicksPerDay * -2));
                    // The order matters here: Break is normalized against the session start, and
                    // Break2 against the end of Break. Changing this order would let a break land
                    // a day away from its session.
                    if (NumberOfBreaks > 0)
                        Break.Normalize(Session.UTCStart);
                    if (NumberOfBreaks > 1)
                        Break2.Normalize(Break.UTCEnd);
                    // The loops reduce the rollover to within one day and then push it forward
                    // past the session end. For example, a session ending at 21:00 UTC with a
                    // 02:00 rollover gives a rollover of 1.02:00.
                    while (_UTCRollover.Ticks > TimeSpan.TicksPerDay)
                        _UTCRollover = _UTCRollover.Subtract(new TimeSpan(TimeSpan.TicksPerDay));
                    while (_UTCRollover < Session.UTCEnd)
                        _UTCRollover = _UTCRollover.Add(new TimeSpan(TimeSpan.TicksPerDay));

                    #region 3.0.67.22: set UTCDayOfWeek since it doesn't rely on tzCalcDate to set it but, need tzCalcDate in pst to make the decision
                    // The offset is taken at _tzCalcDate, so the weekday shift below follows
                    // daylight saving time. When the zone start converted to UTC falls before
                    // 00:00, the UTC days shift one slot earlier; when it falls at or after 24:00,
                    // they shift one slot later.
                    TimeSpan utcOffset = _TZ.GetUtcOffset(_tzCalcDate);
                    if (Session.TZStart.Add(-utcOffset).Ticks < 0)
                    {
                        //we are rolling back to the previous day
                        for (int i = 0; i < (7 - 1); i++)
                            UTCDayOfWeek[i] = TZDayOfWeek[i + 1];
                        UTCDayOfWeek[(7 - 1)] = TZDayOfWeek[0];
                    }
                    else if (Session.TZStart.Add(-utcOffset).Ticks >= TimeSpan.TicksPerDay)
                    {
                        //we are rolling forwards to the next day
                        for (int i = 1; i < 7; i++)
                            UTCDayOfWeek[i] = TZDayOfWeek[i - 1];
                        UTCDayOfWeek[0] = TZDayOfWeek[(7 - 1)];
                    }
                    else
                    {
                        //same day
                        for (int i = 0; i < 7; i++)
                            UTCDayOfWeek[i] = TZDayOfWeek[i];
                    }
                    // If no UTC day is left, Sunday (index 0) is forced on, because later
                    // calculations need at least one trading day.
                    bool falseNoDays = true;
                    for (int i = 0; i < 7; i++)
                        if (UTCDayOfWeek[i])
                            falseNoDays = false;
                    if (falseNoDays)
                        UTCDayOfWeek[0] = true; //always make sure that there is at least 1 valid day
                    #endregion
                }
                catch (Exception ex)
                {
                    MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex, string.Format("TimeFrame({0}.tzCalcDate SET ERROR: _UTCRollover={1}, Session.UTCStart={2}, Session.UTCEnd={3}"
                                                                                                                                                                , ID, _UTCRollover, Session.UTCStart, Session.UTCEnd)));
                    // The exception is rethrown through ExceptionDispatchInfo so that the caller
                    // keeps the original stack trace after it has been logged.
                    ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                    capture.Throw();
                }
            }
        }

        /// <summary>
        /// Use this property to get and set the rollover DateTime for candles to start in the provided timezone
        /// </summary>
        [XmlElement(Type = typeof(XmlTimeSpan))]
        public TimeSpan TZRollover
        {
            get { return _TZRollover; }
            set
            {
                _TZRollover = value;
                // The UTC copy is derived through the Session's conversion, so _TZ and Session
                // must already be set up before this setter is used.
                _UTCRollover = Session.ConvertTZtoUTC(_TZ, _TZRollover);
            }
        }

        /// <summary>
        /// Use this property if just getting the equivalent of the TZRollover time converted to UTC
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public TimeSpan UTCRollover
        {
            get { return _UTCRollover; }
        }

        /// <summary>
        /// Decides whether this is a valid timeframe so that calcs will run properly - do not operate off of invalid timeframes!  bool[] must exist and hold at least 1 valid day.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A valid TimeFrame needs exactly seven weekday flags, indexed Sunday through
                // Saturday, with at least one of them true.
                if (TZDayOfWeek == null || TZDayOfWeek.Length != 7)
                    return false;
                return TZDayOfWeek.Contains(true);
            }
        }

        private TimeSpan _TZRollover;
        private TimeSpan _UTCRollover;


        /// <summary>
        /// This must be unique for each Time frame - unlike the name which just communicates what the Time Frame is supposed to be.
        /// </summary>
        public string ID { get; set; }
        public TimeFrameTimePeriod Session;
        public int NumberOfBreaks;
        /// <summary>
        /// If starting a new timeframe object start, breaks need to be created to allow the UI to later show them...
        /// </summary>
        public TimeFrameTimePeriod Break;
        public TimeFrameTimePeriod Break2;

        /// <summary>
        /// Defines the days of the week where this TimeFrame is valid.  Subsequent Timeframes that create the same offset panels must specify the inverse days, otherwise we don't deal with it and the market will have double/partial offset candles...
        /// </summary>
        public bool[] TZDayOfWeek;
        /// <summary>
        /// This must be the same as the TZ days unless across a midnight time wrap.  If the wrap causes the start and end to cross days then they must be inverted.  Monday 6pm - Tuesday 5:59pm
        /// becomes Monday - Monday...  But there's a problem is that the user sees Sunday 7pm on their screen in Monday 12:01 a.m.  So we show the TZ from Monday to Monday and the UTC from Sunday to Sunday.
        /// The only other option is to go 30-45 minutes in the future to make this TZ fully Monday TZ issue...
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool[] UTCDayOfWeek;


        public void ChangeToHourIntervals()
        {
            Session.ChangeToHourIntervals(true);
            if (NumberOfBreaks > 0)
                Break.ChangeToHourIntervals(false);
            if (NumberOfBreaks > 1)
                Break2.ChangeToHourIntervals(false);
            long ticksPerHour = TimeSpan.TicksPerHour;
            // The rollover is rounded up to the next whole hour, and an exact hour still moves
            // forward. For example, 17:59 becomes 18:00, and 18:00 becomes 19:00.
            TZRollover = new TimeSpan(TZRollover.Ticks / ticksPerHour * ticksPerHour + ticksPerHour);
            // Invalid breaks are dropped after rounding. If only the first break is invalid,
            // Break2 moves into its slot and a fresh empty Break2 takes its place.
            if (NumberOfBreaks > 1 && Break2.IsInvalid)
                NumberOfBreaks = 1;
            if (NumberOfBreaks > 0 && Break.IsInvalid)
            {
                if (NumberOfBreaks == 1)
                    NumberOfBreaks = 0;
                else
                {
                    NumberOfBreaks = 1;
                    Break = Break2;
                    Break2 = new TimeFrameTimePeriod();
                }
            }
        }

        public TimeFrame Copy()
        {
            // MemberwiseClone shares the arrays and any breaks not in use. Only Session and the
            // active breaks are deep-copied, so TZDayOfWeek and UTCDayOfWeek are shared between
            // the original and the copy.
            TimeFrame copy = (TimeFrame)MemberwiseClone();
            copy.Session = Session.Copy();
            if (NumberOfBreaks > 0)
                copy.Break = Break.Copy();
            if (NumberOfBreaks > 1)
                copy.Break2 = Break2.Copy();
            return copy;
        }


        private long _validDTNextBreak;
        private DateTime _validDTCachedValue;
        public DateTime GetLatestValidDateTime(DateTime timestamp)
        {
            // Results are cached until the next milestone. When _validDTNextBreak is 0, any
            // non-negative timestamp forces a recalculation.
            if (timestamp.Ticks >= _validDTNextBreak) //_validDTNextBreak is set to 0 if unknown or not applicable - which will trigger the calc if timestamp in UTC is 0
            {
                TimeOffset[] offsetsAll = MTUtil.CalcTimeOffsets(timestamp, 2, this, ChartExtendedHoursDisplay.Always, 1, false, true, true);
                _validDTNextBreak = 0;
                if (offsetsAll.Length > 0)
                {
                    TimeOffset offsets = offsetsAll[offsetsAll.Length - 1];

                    //we want to know if we are the provided timestamp is within the breakEnd->sessionend or sessionstart->breakstart (in which case we want to show the break time forward or sessionend)
                    TimeOffset offsetPlus1 = offsets;
                    if (!offsetPlus1.StartDay)
                    {
                        //backup 1 to see if we are in the session to calc limits...
                        for (int i = offsetsAll.Length - 2; i >= 0; i--)
                        {
                            if (offsetsAll[i].StartDay)
                            {
                                offsetPlus1 = offsetsAll[i];
                                break;
                            }
                        }
                    }

                    _validDTCachedValue = new DateTime(offsets.OrigSessionEnd);
                    _validDTNextBreak = GetMilestone(timestamp, out TimeFrameMilestone dummy).Ticks;
                }
            }
            // A timestamp after the last session end is clamped to that end; any earlier timestamp
            // is returned unchanged.
            return (timestamp > _validDTCachedValue ? _validDTCachedValue : timestamp);
        }


        private DateTime _lastGetMTestDT = DateTime.MinValue;
        private DateTime _lastGetMResult = DateTime.MinValue;
        private TimeFrameMilestone _lastGetMMilestone = TimeFrameMilestone.None;
        private TimeFrameMilestone _lastGetMIncludeMilestones = TimeFrameMilestone.None;
        private object _lastGetMLock = new object();

        /// <summary>
        /// Retrieves the timestamp of the next milestone in the TimeFrame - which should be the start or end of a session or break...
        /// </summary>
        /// <param name="currentDT"></param>
        /// <param name="IgnoreSessionStartDuration">If we want the session end - but skip the start of the session for anything within the session.</param>
        /// <param name="includeMilestones">TimeFrameMilestone.Standard: considers the next milestone as the market open, breaks and market close</param>
        public DateTime GetMilestone(DateTime currentDT, out TimeFrameMilestone milestone, long IgnoreSessionStartDuration = 0, TimeFrameMilestone includeMilestones = TimeFrameMilestone.Default, int callDepth = 0)
        {
            if (includeMilestones == TimeFrameMilestone.None)
            {
                milestone = TimeFrameMilestone.None;
                return DateTime.MaxValue;
            }

            if (currentDT == DateTime.MinValue)
                currentDT = MTUtil.UtcNowSynced;


            //3.0.97.5: add performance improvement for multiple calls to the same milestone function...
            lock (_lastGetMLock)
            {
                // The cache applies only to top-level calls that use the same milestone mask and
                // no session-start skip, and only while currentDT is in the range [last test time,
                // last result).
                if (callDepth == 0 &&
                    includeMilestones == _lastGetMIncludeMilestones &&
                    IgnoreSessionStartDuration == 0 &&
                    currentDT < _lastGetMResult && currentDT >= _lastGetMTestDT)
                {
                    milestone = _lastGetMMilestone;
                    return _lastGetMResult;
                }
            }

            DateTime utc = DateTime.MinValue;


            //orderby startDay wants to top the sessionstart for an active session...
            long nowTicks = currentDT.Ticks;
            bool needsRollover = (includeMilestones & TimeFrameMilestone.Rollover) != 0;
            // Offsets are computed from one day past currentDT, so the sessions that follow it are
            // included. The candidate chosen is the earliest one that has not yet ended, or that
            // still has a rollover ahead.
            var offsets = MTUtil.CalcTimeOffsets(currentDT.AddDays(1), 4, this, ChartExtendedHoursDisplay.Never/*needed to say 'Ever' to avoid deadlock*/, 1, true/*3.0.98.5 - setting to true for all users*/);
            // Across a weekend (or other days without a session) one day past currentDT reaches no
            // session yet: the days are taken from further on until the session that comes next is among them.
            for (int ahead = 2; ahead < 21 && !offsets.Any(val => val.OrigTo >= nowTicks); ahead++)
                offsets = MTUtil.CalcTimeOffsets(currentDT.AddDays(ahead), 4, this, ChartExtendedHoursDisplay.Never, 1, true);
            TimeOffset next = needsRollover
                ? offsets
                  .Where(val => val.OrigTo >= nowTicks || (val.EndDay && val.Rollover >= nowTicks))
                  .OrderBy(val => val.OrigFrom)
                  .FirstOrDefault()
                : offsets
                  .Where(val => val.OrigTo >= nowTicks)
                  .OrderBy(val => val.OrigFrom)
                  .FirstOrDefault();
            //3.0.97.4: the MT_UnderlyingExtra#471 TimeFrame had an interesting bug.  The Session started at 8:20am rather than 8:30 - so the details can be a bit off.  Hopefully this isn't going to be an issue with the TimeFrame results...
            long skipSessionStart = (next.StartDay ? IgnoreSessionStartDuration : 0);
            // When now is past the start (plus any skip), the session or break has begun, and the
            // answer is its end. A rollover is chosen instead only at a day's end, once the close
            // has passed or the rollover coincides with the close.
            if (nowTicks > (next.OrigFrom + skipSessionStart))
            {
                if (needsRollover && next.EndDay && ((nowTicks >= next.OrigTo && next.Rollover > next.OrigTo || (next.Rollover == next.OrigTo))))
                {
                    utc = new DateTime(next.Rollover);
                    milestone = TimeFrameMilestone.Rollover;
                }
                else
                {
                    utc = next.OrigToDT;
                    if (next.EndDay)
                        milestone = TimeFrameMilestone.MarketClose;
                    else
                        milestone = TimeFrameMilestone.BreakStart;
                }
            }
            else if (needsRollover && (nowTicks < (next.Rollover - TimeSpan.TicksPerDay)))
            {
                utc = new DateTime(next.Rollover - TimeSpan.TicksPerDay);
                milestone = TimeFrameMilestone.Rollover;
            }
            else
            {
                utc = new DateTime(next.OrigFrom + skipSessionStart);
                if (next.StartDay)
                    milestone = TimeFrameMilestone.MarketOpen;
                else
                    milestone = TimeFrameMilestone.BreakEnd;
            }

            //3.0.95.18: these occur if we are using a TimeFrame that doesn't use midnight as Sessionend on a weekend and we have an hour symbol with midnight set as "always checked"...?!?!
            if (callDepth < 10 && (includeMilestones & milestone) == 0)
            {
                utc = GetMilestone(utc.AddSeconds(1), out milestone, IgnoreSessionStartDuration, includeMilestones, ++callDepth);
            }

            //3.0.97.5: add performance improvement for multiple calls to the same milestone function...
            lock (_lastGetMLock)
            {
                // Results found with a session-start skip are not cached, so that they cannot
                // answer later calls made without a skip.
                if (IgnoreSessionStartDuration == 0)
                {
                    _lastGetMTestDT = currentDT;
                    _lastGetMResult = utc;
                    _lastGetMMilestone = milestone;
                    _lastGetMIncludeMilestones = includeMilestones;
                }
            }
            return utc;
        }


        /// <summary>
        /// Returns True if the provided time is within the regular trading hours for the market
        /// </summary>
        /// <param name="testDT">Has to be a UTC DateTime</param>
        public bool IsRTH(DateTime testDT, long IgnoreSessionStartDuration = 0)
        {
            bool result = false;
            DateTime next = GetMilestone(testDT, out TimeFrameMilestone milestone, IgnoreSessionStartDuration);
            switch (milestone)
            {
                // A time counts as regular hours when the next milestone is a close or the start
                // of a break, which places the time inside a session.
                case TimeFrameMilestone.MarketClose:
                case TimeFrameMilestone.BreakStart:
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Returns True if the provided time is within the premarket hours for the market
        /// </summary>
        /// <param name="testDT">Has to be a UTC DateTime</param>
        public bool IsPremarket(DateTime testDT, long IgnoreSessionStartDuration = 0)
        {
            DateTime next = GetMilestone(testDT, out TimeFrameMilestone milestone, IgnoreSessionStartDuration);
            switch (milestone)
            {
                case TimeFrameMilestone.MarketOpen:
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Returns True if the provided time is within the aftermarket hours for the market
        /// </summary>
        /// <param name="testDT">Has to be a UTC DateTime</param>
        public bool IsAftermarket(DateTime testDT, long IgnoreSessionStartDuration = 0)
        {
            DateTime next = GetMilestone(testDT, out TimeFrameMilestone milestone, IgnoreSessionStartDuration);
            switch (milestone)
            {
                case TimeFrameMilestone.Rollover:
                    return true;
            }
            return false;
        }


        //3.0.70.16
        public DateTime GetCurrentDayStartSession(DateTime LastTickTime, int DaysBack = 1)
        {
            var offsets = MTUtil.CalcTimeOffsets(DateTime.UtcNow
                                     , (int)Math.Round(DaysBack * 1.4, 0, MidpointRounding.AwayFromZero) + 4
                                     , this
                                     , ChartExtendedHoursDisplay.Always, 1, false, true, true);
            for (int i = offsets.Length - 1; i >= 0; i--)
            {
                if (offsets[i].OrigSessionStart <= LastTickTime.Ticks)
                {
                    DaysBack--;
                    // Each offset starting at or before LastTickTime uses up one day. The earliest
                    // offset is returned if the count has not run out by the time the loop reaches
                    // it.
                    if (DaysBack <= 0 || i == 0) return new DateTime(offsets[i].OrigSessionStart);
                }
            }
            // Returns ticks 0 when no session starts at or before LastTickTime.
            return new DateTime(0);
        }


        //3.0.42.0
        //3.0.34.16: Return the current day start/end session so that the Subscriptions will return the right values...?
        public void GetCurrentDaySessionForMTUtil(DateTime LastTickTime, out long start, out long end)
        {
            start = 0;
            end = 0;

            var offsets = MTUtil.CalcTimeOffsets(DateTime.UtcNow, 6, this
                                        , ChartExtendedHoursDisplay.Always, 1, false, true, true);
            for (int i = offsets.Length - 1; i >= 0; i--)
            {
                // The scan runs backward to find the latest offset beginning at or before
                // LastTickTime. If none matches, both outputs stay 0.
                if (offsets[i].OrigFrom <= LastTickTime.Ticks)
                {
                    start = offsets[i].OrigSessionStart;
                    end = offsets[i].OrigSessionEnd;
                    break;
                }
            }
        }


        /// <summary>
        /// Currently unsupported for [Display] and [DB] purposes - but is intended for future use!
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public MiscRecFlag Flags = MiscRecFlag.None;


        //Internal arrays/vars to help with DST boundary calculations - since there are DateTime comparisons being made against Timezone strings (clutch!)
        private TimeZoneInfo _TZ;

        public TimeFrame()
        {
            Session = new TimeFrameTimePeriod(new TimeSpan(9, 30, 0), new TimeSpan(16, 0, 0));
            NumberOfBreaks = 0;
            Break = new TimeFrameTimePeriod();
            Break2 = new TimeFrameTimePeriod();
            // tzID is assigned only after Session and both breaks exist, because its setter
            // re-zones all three.
            tzID = "Eastern Standard Time";
            TZDayOfWeek = new[] { false, true, true, true, true, true, false };
            UTCDayOfWeek = new[] { false, true, true, true, true, true, false };

            // Rollover is assigned last, because its setter needs both Session and _TZ.
            TZRollover = new TimeSpan(0, 0, 0);
        }


        public TimeFrame(string timeframeID,
                         string _tzid = null,
                         TimeFrameTimePeriod _session = null,
                         TimeSpan? _rollover = null,
                         bool[] _dayofweek = null,
                         int _numbreaks = 0,
                         TimeFrameTimePeriod _break = null,
                         TimeFrameTimePeriod _break2 = null) : this()
        {
            ID = timeframeID;
            if (_session != null)
                Session = _session;
            if (_rollover != null)
                TZRollover = (TimeSpan)_rollover;
            // A weekday array without exactly seven entries is ignored, and the Mon–Fri default is
            // kept. An accepted array is used for TZDayOfWeek, and UTCDayOfWeek gets its own copy
            // until tzCalcDate rebuilds the UTC flags.
            if ((_dayofweek != null) && (_dayofweek.Length == 7))
            {
                TZDayOfWeek = _dayofweek;
                UTCDayOfWeek = (bool[])_dayofweek.Clone();
            }
            // Break counts outside the range 1–2 leave NumberOfBreaks at 0, although the break
            // arguments are still checked against _numbreaks.
            if ((_numbreaks > 0) && (_numbreaks < 3))
                NumberOfBreaks = _numbreaks;
            if ((_numbreaks > 0) && (_break != null))
                Break = _break;
            if ((_numbreaks > 1) && (_break2 != null))
                Break2 = _break2;
            // tzID is applied last so that the re-zoning covers the supplied session and breaks.
            if (_tzid != null)
                tzID = _tzid;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as TimeFrame);
        }

        public bool Equals(TimeFrame other)
        {
            return Equals(this, other);
        }

        public bool Equals(TimeFrame S1, TimeFrame S2)
        {
            // Null is never equal here, even to another null. The == operator handles the
            // both-null case itself.
            if ((object)S1 == null)
                return false;
            if ((object)S2 == null)
                return false;
            if ((object)S1 == (object)S2)
                return true;
            // Name and ID are left out, and breaks are compared only while they are counted as in
            // use.
            return S1._tzID == S2._tzID &&
                   S1.Session == S2.Session &&
                   S1.TZRollover == S2.TZRollover &&
                   S1.NumberOfBreaks == S2.NumberOfBreaks &&
                   (S1.NumberOfBreaks <= 0 || S1.Break == S2.Break) &&
                   (S1.NumberOfBreaks <= 1 || S1.Break2 == S2.Break2) &&
                   S1.TZDayOfWeek.SequenceEqual(S2.TZDayOfWeek);
        }

        public static bool operator ==(TimeFrame S1, TimeFrame S2)
        {
            if ((object)S1 == null)
                return (object)S2 == null;
            return S1.Equals(S2);
        }

        public static bool operator !=(TimeFrame S1, TimeFrame S2)
        {
            return !(S1 == S2);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        public int GetHashCode(TimeFrame S)
        {
            //NOTE: Setting name ignored for a HashCode.  'cuz the name coming from another source like 'Rithmic' is going to be different than a named TimeFrame within the program...
            //    Break and Break2 Hash Values set to 'zero'ed if not in use.
            int hash = S._tzID.GetHashCode() + S.Session.GetHashCode() + S.TZRollover.GetHashCode() << 2 + S.NumberOfBreaks << 5;
            if (S.NumberOfBreaks > 0)
                hash = hash | S.Break.GetHashCode() << 3;
            if (S.NumberOfBreaks > 1)
                hash = hash | S.Break.GetHashCode() << 1;
            return hash;
        }

        public override string ToString()
        {
            return $"{ID}|{Name}";
        }

        public int MarketDaysToCalendarDays(DateTime DT, int NumDays, DateTime MinimumDT = default(DateTime))
        {
            //Note: Don't use MTUtil.Math.Abs() because it throws an error when the time frame is delayed like 30yr.
            TimeOffset[] offsets = MTUtil.CalcTimeOffsets(DT, NumDays, this, ChartExtendedHoursDisplay.Always);
            if ((offsets == null) || (offsets.Length == 0))
                return NumDays;
            if ((MinimumDT == default(DateTime)) || (offsets[0].OrigTo >= MinimumDT.Ticks))
            {
                // This counts the calendar days from the first offset's start up to DT, rounding
                // up. For example, 2.1 days gives 3.
                return (int)((DT.Ticks - offsets[0].OrigFrom + MTUtil.TicksPerDay - 1) / MTUtil.TicksPerDay);
            }

            for (int i = 0; i < offsets.Length; i++)
            {
                // The first offset that ends at or after MinimumDT becomes the starting point of
                // the count.
                if (MinimumDT.Ticks <= offsets[i].OrigTo)
                {
                    return (int)((DT.Ticks - offsets[i].OrigFrom + MTUtil.TicksPerDay - 1) / MTUtil.TicksPerDay);
                }
            }
            return (int)((DT.Ticks - offsets[0].OrigFrom + MTUtil.TicksPerDay - 1) / MTUtil.TicksPerDay);
        }


        //3.0.93.7
        /// <summary>
        /// Expect a timestamp & the number of days/sessions - and this will return a list of Sessionstarts that appropriately covers the provided timeframes and timeframe offsets (between days!)
        /// </summary>
        /// <param name="timeframe">The timeframe that matches the execution ribbon</param>
        /// <returns></returns>
        public List<DateTime> SessionStarts(DateTime DT, int numMarketDays, DateTime MinimumDT = default(DateTime))
        {
            TimeOffset[] offsets = MTUtil.CalcTimeOffsets(DT, numMarketDays, this, ChartExtendedHoursDisplay.Never);
            if ((offsets == null) || (offsets.Length == 0))
                return null;
            List<DateTime> dts = new List<DateTime>();
            // The scan walks backward from the newest offset and keeps only session starts,
            // stopping once numMarketDays of them have been gathered. The list ends up
            // oldest-first, and returns null when there are no offsets.
            for (int i = offsets.Length - 1; i >= 0; i--)
            {
                if (!offsets[i].StartDay)
                    continue;
                dts.Insert(0, new DateTime(offsets[i].OrigSessionStart));
                if (--numMarketDays == 0)
                    break;
            }
            return dts;
        }

        /// <summary>
        /// Expect a timestamp & the number of days/sessions - and this will return a list of SessionDatetimes that match the Sessions in the MarketDays method...
        /// </summary>
        /// <param name="DT">The timestamp</param>
        /// <param name="NumDays">The number sessions/days represented</param>
        /// <returns>A list of the session DateTimes that were counted in the provide timeframe</returns>
        public List<DateTime> MarketDays(DateTime DT, int NumDays)
        {
            TimeOffset[] offsets = MTUtil.CalcTimeOffsets(DT, NumDays, this, ChartExtendedHoursDisplay.Always);
            if ((offsets == null) || (offsets.Length == 0))
                return null;
            List<DateTime> dts = new List<DateTime>();
            for (int i = offsets.Length - 1; i >= 0; i--)
            {
                if (!offsets[i].StartDay)
                    continue;
                dts.Insert(0, offsets[i].OrigFromDT);
                if (--NumDays == 0)
                    break;
            }
            return dts;
        }

        //3.0.74.14
        public int MarketDaysToMarketDays(DateTime DT, int NumDays, DateTime MinimumDT = default(DateTime))
        {
            //Note: Don't use MTUtil.Math.Abs() because it throws an error when the time frame is delayed like 30yr.
            var offsets = MTUtil.CalcTimeOffsets(DT, NumDays, this, ChartExtendedHoursDisplay.Always
                    , TimeSpan.TicksPerMinute * 10, false, true, true);
            if ((offsets == null) || (offsets.Length == 0))
                return NumDays;
            for (int i = 0; i < offsets.Length; i++)
            {
                // Each session-starting day that ends before MinimumDT is subtracted, up to the
                // first one that reaches it.
                if (offsets[i].StartDay)
                {
                    if (MinimumDT.Ticks <= offsets[i].OrigTo)
                    {
                        break;
                    }
                    else
                        NumDays--;
                }
            }
            return NumDays;
        }

        //3.0.74.14:
        public int CalendarDaysToMarketDays(DateTime DT, int NumDays)
        {
            TimeOffset[] offsets = MTUtil.CalcTimeOffsets(DT, NumDays, this, ChartExtendedHoursDisplay.Always);
            if ((offsets == null) || (offsets.Length == 0))
                return 0;

            int totalDays = 0;
            long minTime = DT.AddDays(-NumDays).Ticks;
            for (int i = offsets.Length - 1; i >= 0; i--)
            {
                if (offsets[i].StartDay)
                {
                    totalDays++;
                    // Session starts are counted backward until one begins at or before DT minus
                    // NumDays, and that one is included in the count.
                    if (minTime >= offsets[i].OrigFrom)
                        break;
                }
            }
            return totalDays;
        }

        //3.0.86.30: get the next rollover that the Underlying should disappear from the chart...
        public DateTime GetNextRollover(DateTime currentDT)
        {
            // Setting tzCalcDate refreshes the UTC rollover for currentDT's daylight saving time,
            // and it also changes the shared state of this object.
            tzCalcDate = currentDT; //update DSTs if not already done...

            DateTime rollover = currentDT.Date + UTCRollover;
            // Forward and then back: the result falls in the range [currentDT, currentDT + 1 day].
            for (; rollover < currentDT; rollover = rollover.AddDays(1)) { }
            for (; rollover > currentDT.AddDays(1); rollover = rollover.AddDays(-1)) { }
            return rollover;
        }
        public DateTime GetNextRolloverNoTZ(DateTime currentDT)
        {
            //Warning tzCalcDate NOT SET: typically meant to be used after _TZRollover has been initialized...
            DateTime rollover = currentDT.Date + UTCRollover;
            for (; rollover < currentDT; rollover = rollover.AddDays(1)) { }
            for (; rollover > currentDT.AddDays(1); rollover = rollover.AddDays(-1)) { }
            return rollover;
        }

        //3.0.81.7
        public DateTime GetDayStart(DateTime currentDT)
        {
            tzCalcDate = currentDT; //update DSTs if not already done...

            DateTime rollover = currentDT.Date + UTCRollover;
            // The result steps back to the last rollover at or before currentDT. The day begins
            // one tick after it, and GetDayEnd ends one tick before the following rollover.
            for (; rollover > currentDT; rollover = rollover.AddDays(-1)) { }
            return rollover.AddTicks(1);
        }

        //3.0.81.7
        public DateTime GetDayEnd(DateTime currentDT)
        {
            tzCalcDate = currentDT; //update DSTs if not already done...

            DateTime rollover = currentDT.Date + UTCRollover;
            for (; rollover > currentDT; rollover = rollover.AddDays(-1)) { }
            return rollover.AddDays(1).AddTicks(-1);
        }
    }
}
