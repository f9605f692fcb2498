/*
 * Keeps a daily time window given as local times of day in a time zone, and keeps the matching UTC
 * times of day alongside. Every write to TZStart, TZEnd, the zone or TZCalcDate goes through the
 * setters, which call ConvertTZtoUTC so the UTC fields follow. Add20MinToSessionStart, Normalize
 * and ChangeToHourIntervals then adjust that state in place. Normalize changes only the UTC
 * fields, so any later setter call recomputes them from the local times and discards that
 * adjustment. Equality and hashing look only at the local start and end.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
    public class TimeFrameTimePeriod : IEquatable<TimeFrameTimePeriod>, IEqualityComparer<TimeFrameTimePeriod>
    {
        /// <summary>
        /// Zero ticks means there is no calculation date, so conversion uses the zone's base offset
        /// and ignores daylight saving.
        /// </summary>
        private DateTime _TZCalcDate;
        /// <summary>
        /// The zone the local times are in. The parameterless constructor sets it to "Eastern
        /// Standard Time"; the constructors that take a zone replace it after the times were first
        /// converted with that default.
        /// </summary>
        private TimeZoneInfo _TZ;
        private static TimeZoneInfo _UTC;
        private TimeSpan _TZStart;
        private TimeSpan _TZEnd;
        /// <summary>
        /// UTC time of day derived from _TZStart. It can be negative or reach 24 hours or more
        /// until Normalize folds it: 20:00 at a base offset of -5 h gives 1.01:00.
        /// </summary>
        private TimeSpan _UTCStart;
        private TimeSpan _UTCEnd;

        /// <summary>
        /// 
        /// The benefit of having a class is this conversion. You feel free to set this value has many time as you want. 
        /// The TZStart and TZEnd values will be automatically converted to UTC
        /// 
        /// By default it's 0 (or MinValue) which means that daylight saving is not considered. 
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime TZCalcDate
        {
            get
            {
                return this._TZCalcDate;
            }

            set
            {
                this._TZCalcDate = value;
                // Re-runs both conversions so the UTC values use the offset in force on the new
                // date.
                this.SetTimeZone(this._TZ);
            }
        }

        [XmlElement(Type = typeof(XmlTimeSpan))]
        public TimeSpan TZStart
        {
            get
            {
                return this._TZStart;
            }

            set
            {
                this._TZStart = value;
                // Uses the current _TZ, so a start assigned before the zone is set is converted
                // with the old zone until SetTimeZone runs.
                this._UTCStart = this.ConvertTZtoUTC(this._TZ, this._TZStart);
            }
        }

        [XmlElement(Type = typeof(XmlTimeSpan))]
        public TimeSpan TZEnd
        {
            get
            {
                return this._TZEnd;
            }

            set
            {
                this._TZEnd = value;
                this._UTCEnd = this.ConvertTZtoUTC(this._TZ, this._TZEnd);
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int DurationInMinutes
        {
            get
            {
                // Minutes from start to end, folded into 1..1440. Start 18:00 and end 17:00 give
                // -60, which is raised to 1380; equal times give 0, which is read as a full day of
                // 1440.
                int tempDur = (int)(this.TZEnd - this.TZStart).TotalMinutes;
                if (tempDur <= 0)
                    tempDur += 1440;
                if (tempDur > 1440)
                    tempDur -= 1440;
                return tempDur;
            }
        }

        public void Add20MinToSessionStart()
        {
            // Writes the fields directly instead of using the setters, so the UTC start moves by
            // the same 20 minutes rather than being reconverted. Calling it twice moves the start
            // 40 minutes.
            this._UTCStart = this._UTCStart.Add(new TimeSpan(20 * TimeSpan.TicksPerMinute));
            this._TZStart = this._TZStart.Add(new TimeSpan(20 * TimeSpan.TicksPerMinute));
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan UTCStart
        {
            get
            {
                return this._UTCStart;
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan UTCEnd
        {
            get
            {
                return this._UTCEnd;
            }
        }

        /// <summary>
        /// Tick differences written by ChangeToHourIntervals: the rounded time minus the original,
        /// negative when the time moved earlier. They keep their previous value when the time was
        /// already on the hour.
        /// </summary>
        public long SessionStartHourOffset = 0;
        public long SessionEndHourOffset = 0;
        public TimeFrameTimePeriod()
        {
            _UTC = TimeZoneInfo.Utc;
            _TZ = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            // Zero ticks selects the base-offset branch in ConvertTZtoUTC.
            _TZCalcDate = new DateTime(0);
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end)
            : this()
        {
            // Goes through the setters, so the UTC values are computed here with the default zone
            // and computed again by the chained constructors that pass a zone.
            this.TZStart = start;
            this.TZEnd = end;
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, TimeZoneInfo timezone)
            : this(start, end)
        {
            this.SetTimeZone(timezone);
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, string timezoneID)
            : this(start, end)
        {
            this.SetTimeZone(TimeZoneInfo.FindSystemTimeZoneById(timezoneID));
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, string timezoneID, DateTime CalcDate)
            : this(start, end, timezoneID)
        {
            // Assigned through the property, after the UTC values were already converted without
            // a date, so UTCStart and UTCEnd are recomputed against the calculation date.
            this.TZCalcDate = CalcDate;
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, TimeZoneInfo timezone, DateTime CalcDate)
            : this(start, end, timezone)
        {
            this.TZCalcDate = CalcDate;
        }

        public TimeSpan ConvertTZtoUTC(TimeZoneInfo TZ, TimeSpan TS)
        {
            // Reads the instance's calculation date, not a parameter. With a base offset of -5 h,
            // 09:30 local becomes 14:30 UTC; on a date where GetUtcOffset returns -4 h, it becomes
            // 13:30.
            if (this._TZCalcDate.Ticks == 0)
                return TS.Add(-TZ.BaseUtcOffset); //Not correct because it does not consider daylight saving. Only for its use in days spanning multiple days.
            else
                return TS.Add(-TZ.GetUtcOffset(this._TZCalcDate));
        }

        public void SetTimeZone(TimeZoneInfo timezone)
        {
            this._TZ = timezone;
            // Assigning each value to itself through the setters is what reconverts both with the
            // new zone.
            this.TZStart = this._TZStart;
            this.TZEnd = this._TZEnd;
        }

        public TimeFrameTimePeriod Copy()
        {
            // shallow copy. Should suffice, since there's no implicit references here. 
            TimeFrameTimePeriod p = (TimeFrameTimePeriod)this.MemberwiseClone();
            // The copy carries the UTC values as they stand, including any adjustments from
            // Normalize or Add20MinToSessionStart that a reconversion would lose.
            return p;
        }

        public TimeSpan Normalize(TimeSpan PrevMin)
        {
            // First folds each UTC value below 24 h. Then it moves the start forward a day at a
            // time until it is at least PrevMin, and the end until it is not before the start.
            // Example: start 23:00, end 1.01:00, PrevMin 0; the end drops to 01:00, the start
            // stays, and the end is raised back to 1.01:00 and returned. Negative values are
            // raised only by the last two loops.
            while (this._UTCStart.Ticks >= (24 * 60 * 60 * TimeSpan.TicksPerSecond))
                this._UTCStart = this._UTCStart.Subtract(new TimeSpan(24 * 60 * 60 * TimeSpan.TicksPerSecond));
            while (this._UTCEnd.Ticks >= (24 * 60 * 60 * TimeSpan.TicksPerSecond))
                this._UTCEnd = this._UTCEnd.Subtract(new TimeSpan(24 * 60 * 60 * TimeSpan.TicksPerSecond));
            while (this._UTCStart < PrevMin)
                this._UTCStart = this._UTCStart.Add(new TimeSpan(24 * 60 * 60 * TimeSpan.TicksPerSecond));

            while (this._UTCEnd < this._UTCStart)
                this._UTCEnd = this._UTCEnd.Add(new TimeSpan(24 * 60 * 60 * TimeSpan.TicksPerSecond));

            return this._UTCEnd;
        }

        public void ChangeToHourIntervals(bool grow)
        {
            long d = TimeSpan.TicksPerMinute * 60;
            // With grow the window widens to whole hours (start floored, end ceiled); otherwise it
            // narrows (start ceiled, end floored). Example: start 09:30 with grow gives 09:00 and
            // a SessionStartHourOffset of minus 30 minutes in ticks; without grow it gives 10:00
            // and plus 30 minutes.
            if (this.TZStart.Ticks % d != 0)
            {
                long originalStart = this.TZStart.Ticks;
                if (grow) 
                    this.TZStart = new TimeSpan(this.TZStart.Ticks / d * d);
                else
                    this.TZStart = new TimeSpan((this.TZStart.Ticks / d * d) + d);
                this.SessionStartHourOffset = this.TZStart.Ticks - originalStart;
            }

            if (this.TZEnd.Ticks % d != 0)
            {
                long originalEnd = this.TZEnd.Ticks;
                if (grow)
                    this.TZEnd = new TimeSpan((this.TZEnd.Ticks / d * d) + d);
                else
                    this.TZEnd = new TimeSpan(this.TZEnd.Ticks / d * d);
                this.SessionEndHourOffset = this.TZEnd.Ticks - originalEnd;
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsInvalid
        {
            get
            {
                // Compares local times only, so a window that crosses midnight, such as 18:00 to
                // 17:00, reports true even though DurationInMinutes gives it 1380 minutes.
                return (this.TZStart.Ticks >= this.TZEnd.Ticks);
            }
        }

        public override bool Equals(object obj)
        {
            // An argument of another type becomes null through the as cast and compares unequal.
            return Equals(obj as TimeFrameTimePeriod);
        }

        public bool Equals(TimeFrameTimePeriod other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            if (object.ReferenceEquals(this, other)) return true;

            return this.Equals(this, other);
        }

        public bool Equals(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            if (object.ReferenceEquals(S1, null))
                return false;
            if (object.ReferenceEquals(S2, null))
                return false;

            if (object.ReferenceEquals(S1, S2))
                return true;

            // Only the local start and end count. Zone, calculation date, UTC values and hour
            // offsets do not, so the same local hours in two zones are equal.
            return S1._TZStart == S2._TZStart && S1._TZEnd == S2._TZEnd;
        }

        public static bool operator ==(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            if (object.ReferenceEquals(S1, null))
            {
                // Two null operands are equal. A null right operand with a non-null left goes to
                // Equals, which returns false.
                return object.ReferenceEquals(S2, null);
            }
            return S1.Equals(S2);
        }
        public static bool operator !=(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            return !(S1 == S2);
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(this);
        }

        public int GetHashCode(TimeFrameTimePeriod S)
        {
            // Division binds tighter than the shift, so this is the start minutes OR'd with the
            // end minutes times four. It is built from the same two fields Equals compares, so
            // equal periods hash alike.
            return (int)(S._TZStart.Ticks / TimeSpan.TicksPerMinute) | (int)(S._TZEnd.Ticks / TimeSpan.TicksPerMinute << 2);
        }

    }
}
