/*
 * Holds one chart day: its original tick range, the shifted range drawn on the chart, session
 * bounds and rollover. It also holds running open, high, low and close for the whole record and
 * for its regular, pre- and post-market parts, plus VWAP accumulators, candle indices and coloring
 * coordinates. The constructor fills every statistic with a sentinel that UpdateHighLow treats as
 * unset. The static UpdateHighLow classifies a quote against one record's session bounds and feeds
 * it to that record and, while records do not end their day, to up to two following ones. Because
 * this is a struct, changes made to a copy never reach the array slot it came from.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PRIRONOR.Shared
{
    [Serializable]
    public struct TimeOffset
    {
        /// <summary>
        /// Original range in ticks. IsTimeInsideOffset tests against these values, not against the
        /// chart values.
        /// </summary>
        public long OrigFrom;
        public long OrigTo;
        public long Offset; //Difference between OrigFrom and ChartFrom
        /// <summary>
        /// The constructor and ExtendToRollover keep the chart range equal to the original range
        /// plus Offset.
        /// </summary>
        public long ChartFrom;
        public long ChartTo;
        public bool StartDay; //True if this shows the day from the morning, false if it shows from some point from outside that day.
        public bool EndDay; //True if this shows the day until the end, false if it shows until some point inside the day.
        public long RealSessionStart; //Real session start.
        public long RealSessionEnd; //Real session end. It may differ from "OrigSessionEnd", because of teh hour roundings.
        public bool IsExtended;

        /// <summary>
        /// Copied from the resolved OrigSessionStart at construction; the static UpdateHighLow uses
        /// this value, not OrigSessionStart, to classify quotes.
        /// </summary>
        public long OrigSessionStartUnadjusted; // Session start. Valid only from StartDay. Used to know where does highlighting start.
        public long OrigSessionEndUnadjusted; //Session end. Valid only from EndDay. Used to know where does highlighting end.

        public long OrigSessionStart; //Session start. Valid only from StartDay. Used to know where does highlighting start.
        public long OrigSessionEnd; //Session end. Valid only from EndDay. Used to know where does highlighting end.

        public long Rollover; //Sesssion end+14hours=rollover time. 14 hours are settlement time (different depending on market.). After this time, the market becomes shows the next day as new.

        public int DayNum; //Day number. Increments for every offset. Starts at 0.
        public int FullDayNum; //Day number without extended hours
        public int FirstTick;
        public int LastTick;
        public float DayHighSingle; //Day's high including extended ticks
        /// <summary>
        /// DayHighX and DayLowX hold the tick of the quote that set the high or low, stored by the
        /// static UpdateHighLow as the quote time minus Offset.
        /// </summary>
        public long DayHighX;
        public float DayLowSingle; //Day's low including extended ticks. 
        public long DayLowX;
        public float DayOpenSingle; //Day's open, including extended ticks
        public float DayCloseSingle; //Day's close, including extended ticks

        public float DayHighSinglePreSession; //Day's high within this day. While plotting day in the context of a previous day, shows "DayHigh" as it was. 
        public float DayLowSinglePreSession; //Day's low within this day. While plotting day in the context of a previous day, shows "DayLow" as it was. 
        public float DayOpenSinglePreSession;
        public float DayCloseSinglePreSession;

        public float DayHighSinglePostSession; //Day's high within this day. While plotting day in the context of a previous day, shows "DayHigh" as it was. 
        public float DayLowSinglePostSession; //Day's low within this day. While plotting day in the context of a previous day, shows "DayLow" as it was. 
        public float DayOpenSinglePostSession;
        public float DayCloseSinglePostSession;

        public float DayHighSingleRegSession; //Day's high within this day. While plotting day in the context of a previous day, shows "DayHigh" as it was. 
        public float DayLowSingleRegSession; //Day's low within this day. While plotting day in the context of a previous day, shows "DayLow" as it was. 
        public float DayOpenSingleRegSession;
        public float DayCloseSingleRegSession;

        /// <summary>
        /// Start indices are -1 and end indices 0 after construction.
        /// </summary>
        public int StartCandle;
        public int SessionStartCandle;
        public int EndCandle;
        public int SessionEndCandle;

        /// <summary>
        /// -999 is the value that the constructor and ResetPrePostMarketColoring give all four
        /// coordinates.
        /// </summary>
        public double ChartCoordPremarketColorStart;
        public double ChartCoordPremarketColorEnd;
        public double ChartCoordPostmarketColorStart;
        public double ChartCoordPostmarketColorEnd;

        #region volume weighted avg price
        /// <summary>
        /// Zeroed by the constructor. Invert negates VWAPNum and VWAP but leaves VWAPDen, so the
        /// ratio of numerator to denominator changes sign along with VWAP.
        /// </summary>
        public double VWAP;
        public double VWAPNum;
        public double VWAPDen;
        #endregion

        public override string ToString()
        {
            return ForShow;
        }

        public TimeOffset(int day, long oFrom, long oTo, long offset = 0, bool start = true, bool end = true, long oSessionStart = -1, long oSessionEnd = -1, long rollOver = 0, long realSessionStart = 0, long realSessionEnd = 0, bool isExtended = false)
        {
            this.DayNum = day;
            this.OrigFrom = oFrom;
            this.OrigTo = oTo;

            this.Offset = offset;
            // Offset maps original ticks to chart ticks: OrigFrom 1000 with Offset 50 gives
            // ChartFrom 1050.
            this.ChartFrom = this.OrigFrom + this.Offset;
            this.ChartTo = this.OrigTo + this.Offset;
            this.StartDay = start;
            this.EndDay = end;
            // -1 means no session bound was passed, so the session spans the whole range edge on
            // that side.
            this.OrigSessionStart = oSessionStart == -1 ? this.OrigFrom : oSessionStart;
            this.OrigSessionEnd = oSessionEnd == -1 ? this.OrigTo : oSessionEnd;
            // The unadjusted copies start equal to the resolved session bounds.
            this.OrigSessionStartUnadjusted = this.OrigSessionStart;
            this.OrigSessionEndUnadjusted = this.OrigSessionEnd;
            this.RealSessionStart = realSessionStart;
            this.RealSessionEnd = realSessionEnd;
            this.IsExtended = isExtended;
            this.Rollover = rollOver;
            this.FirstTick = -1;
            this.LastTick = -1;
            this.FullDayNum = -1;
            // Highs start at Single.MinValue and lows at Single.MaxValue so the first price
            // replaces both. Opens and closes use Single.MinValue to mean not yet set.
            this.DayHighSingle = Single.MinValue;
            this.DayLowSingle = Single.MaxValue;
            this.DayHighX = 0;
            this.DayLowX = 0;
            this.DayOpenSingle = Single.MinValue;
            this.DayCloseSingle = Single.MinValue;
            this.DayHighSingleRegSession = Single.MinValue;
            this.DayLowSingleRegSession = Single.MaxValue;
            this.DayOpenSingleRegSession = Single.MinValue;
            this.DayCloseSingleRegSession = Single.MinValue;
            this.DayHighSinglePreSession = Single.MinValue;
            this.DayLowSinglePreSession = Single.MaxValue;
            this.DayOpenSinglePreSession = Single.MinValue;
            this.DayCloseSinglePreSession = Single.MinValue;
            this.DayHighSinglePostSession = Single.MinValue;
            this.DayLowSinglePostSession = Single.MaxValue;
            this.DayOpenSinglePostSession = Single.MinValue;
            this.DayCloseSinglePostSession = Single.MinValue;
            this.VWAPNum = 0;
            this.VWAPDen = 0;
            this.VWAP = 0;
            this.StartCandle = -1;
            this.SessionStartCandle = -1;
            this.EndCandle = 0;
            this.SessionEndCandle = 0;
            this.ChartCoordPremarketColorStart = -999;
            this.ChartCoordPremarketColorEnd = -999;
            this.ChartCoordPostmarketColorStart = -999;
            this.ChartCoordPostmarketColorEnd = -999;
        }

        public void Invert()
        {
            float bkpH = this.DayHighSingle;
            // The whole-record high and low swap as well as change sign, because the largest
            // negated price is minus the old low: high 12 and low 8 become high -8 and low -12.
            // Single.MinValue equals -Single.MaxValue, so unset sentinels come through the swap
            // unchanged.
            this.DayHighSingle = -this.DayLowSingle;
            this.DayLowSingle = -bkpH;
            this.DayOpenSingle = -this.DayOpenSingle;
            this.DayCloseSingle = -this.DayCloseSingle;

            // Session values change sign without swapping, so afterwards the high field holds the
            // smaller number, which is what the ShouldInvert branch of UpdateHighLow keeps there.
            // Post-session values are not changed here.
            this.DayHighSingleRegSession = -this.DayHighSingleRegSession;
            this.DayLowSingleRegSession = -this.DayLowSingleRegSession;
            this.DayOpenSingleRegSession = -this.DayOpenSingleRegSession;
            this.DayCloseSingleRegSession = -this.DayCloseSingleRegSession;

            this.DayHighSinglePreSession = -this.DayHighSinglePreSession;
            this.DayLowSinglePreSession = -this.DayLowSinglePreSession;
            this.DayOpenSinglePreSession = -this.DayOpenSinglePreSession;
            this.DayCloseSinglePreSession = -this.DayCloseSinglePreSession;

            this.VWAPNum = -this.VWAPNum;
            this.VWAP = -this.VWAP;
        }

        public void ExtendToRollover()
        {
            // Moves the end of both ranges to the rollover, keeping ChartTo equal to OrigTo plus
            // Offset.
            this.ChartTo = this.Rollover + this.Offset;
            this.OrigTo = this.Rollover;
            this.IsExtended = true;
        }

        public void ResetPrePostMarketColoring()
        {
            this.ChartCoordPremarketColorStart = -999;
            this.ChartCoordPremarketColorEnd = -999;
            this.ChartCoordPostmarketColorStart = -999;
            this.ChartCoordPostmarketColorEnd = -999;
        }

        public void UpdateHighLow(float price, bool RegSession, bool PreSession, bool PostSession, long QuoteTimeTicks, bool OnlyPreSession = false, bool ShouldInvert = false)
        {
            // OnlyPreSession skips only the whole-record statistics; the session groups are still
            // updated according to their flags.
            if (!OnlyPreSession)
            {
                if (!ShouldInvert)
                {
                    if (this.DayHighSingle < price)
                    {
                        this.DayHighSingle = price;
                        this.DayHighX = QuoteTimeTicks;
                    }
                    if (this.DayLowSingle > price)
                    {
                        this.DayLowSingle = price;
                        this.DayLowX = QuoteTimeTicks;
                    }
                }
                else
                {
                    // With ShouldInvert the high field tracks the smallest price and the low field
                    // the largest. The sentinel tests let the first price in, since a
                    // Single.MinValue high is never greater than any price. Fresh record, prices
                    // 10 then 8: high ends at 8, low at 10.
                    if (this.DayHighSingle > price || this.DayHighSingle == Single.MinValue)
                    {
                        this.DayHighSingle = price;
                        this.DayHighX = QuoteTimeTicks;
                    }
                    if (this.DayLowSingle < price || this.DayLowSingle == Single.MaxValue)
                    {
                        this.DayLowSingle = price;
                        this.DayLowX = QuoteTimeTicks;
                    }
                }

                // Open keeps the first price seen since construction; close is overwritten on
                // every call, so it holds the latest price.
                if (this.DayOpenSingle == Single.MinValue)
                    this.DayOpenSingle = price;
                this.DayCloseSingle = price;
            }

            // The three flags are tested separately, so a direct caller could set more than one;
            // the static overload sets exactly one.
            if (RegSession)
            {
                if (!ShouldInvert)
                {
                    if (this.DayHighSingleRegSession < price)
                        this.DayHighSingleRegSession = price;
                    if (this.DayLowSingleRegSession > price)
                        this.DayLowSingleRegSession = price;
                }
                else
                {
                    if (this.DayHighSingleRegSession > price || this.DayHighSingleRegSession == Single.MinValue)
                        this.DayHighSingleRegSession = price;
                    if (this.DayLowSingleRegSession < price || this.DayLowSingleRegSession == Single.MaxValue)
                        this.DayLowSingleRegSession = price;
                }
                
                if (this.DayOpenSingleRegSession == Single.MinValue)
                    this.DayOpenSingleRegSession = price;
                this.DayCloseSingleRegSession = price;
            }
            if (PreSession)
            {
                if (!ShouldInvert)
                {
                    if (this.DayHighSinglePreSession < price)
                        this.DayHighSinglePreSession = price;
                    if (this.DayLowSinglePreSession > price)
                        this.DayLowSinglePreSession = price;
                }
                else
                {
                    if (this.DayHighSinglePreSession < price || this.DayHighSinglePreSession == Single.MinValue)
                        this.DayHighSinglePreSession = price;
                    if (this.DayLowSinglePreSession > price || this.DayLowSinglePreSession == Single.MaxValue)
                        this.DayLowSinglePreSession = price;
                }

                if (this.DayOpenSinglePreSession == Single.MinValue)
                    this.DayOpenSinglePreSession = price;
                this.DayCloseSinglePreSession = price;
            }
            if (PostSession)
            {
                if (!ShouldInvert)
                {
                    if (this.DayHighSinglePostSession < price)
                        this.DayHighSinglePostSession = price;
                    if (this.DayLowSinglePostSession > price)
                        this.DayLowSinglePostSession = price;
                }
                else
                {
                    if (this.DayHighSinglePostSession < price || this.DayHighSinglePostSession == Single.MinValue)
                        this.DayHighSinglePostSession = price;
                    if (this.DayLowSinglePostSession > price || this.DayLowSinglePostSession == Single.MaxValue)
                        this.DayLowSinglePostSession = price;
                }

                if (this.DayOpenSinglePostSession == Single.MinValue)
                    this.DayOpenSinglePostSession = price;
                this.DayCloseSinglePostSession = price;
            }
        }

        public DateTime OrigFromDT
        {
            get
            {
                // Exposes the ticks as a DateTime. The setter changes only the original value, not
                // ChartFrom or ChartTo.
                return new DateTime(this.OrigFrom);
            }
            set
            {
                this.OrigFrom = value.Ticks;
            }
        }
        public DateTime OrigToDT
        {
            get
            {
                return new DateTime(this.OrigTo);
            }
            set
            {
                this.OrigTo = value.Ticks;
            }
        }
        public double DayHigh
        {
            get
            {
                return this.DayHighSingle.ToDouble();
            }
        }
        public double DayLow
        {
            get
            {
                return this.DayLowSingle.ToDouble();
            }
        }
        public double DayOpen
        {
            get
            {
                return this.DayOpenSingle.ToDouble();
            }
        }
        public double DayClose
        {
            get
            {
                return this.DayCloseSingle.ToDouble();
            }
        }

        public double DayHighRegSession
        {
            get
            {
                return this.DayHighSingleRegSession.ToDouble();
            }
        }
        public double DayLowRegSession
        {
            get
            {
                return this.DayLowSingleRegSession.ToDouble();
            }
        }
        public double DayOpenRegSession
        {
            get
            {
                return this.DayOpenSingleRegSession.ToDouble();
            }
        }
        public double DayCloseRegSession
        {
            get
            {
                return this.DayCloseSingleRegSession.ToDouble();
            }
        }

        public double DayHighPreSession
        {
            get
            {
                return this.DayHighSinglePreSession.ToDouble();
            }
        }
        public double DayLowPreSession
        {
            get
            {
                return this.DayLowSinglePreSession.ToDouble();
            }
        }
        public double DayOpenPreSession
        {
            get
            {
                return this.DayOpenSinglePreSession.ToDouble();
            }
        }
        public double DayClosePreSession
        {
            get
            {
                return this.DayCloseSinglePreSession.ToDouble();
            }
        }
        public double DayHighPostSession
        {
            get
            {
                return this.DayHighSinglePostSession.ToDouble();
            }
        }
        public double DayLowPostSession
        {
            get
            {
                return this.DayLowSinglePostSession.ToDouble();
            }
        }
        public double DayOpenPostSession
        {
            get
            {
                return this.DayOpenSinglePostSession.ToDouble();
            }
        }
        public double DayClosePostSession
        {
            get
            {
                return this.DayCloseSinglePostSession.ToDouble();
            }
        }

        public int IsTimeInsideOffset(DateTime time)
        {
            // Returns a three-way result like a comparer, using original ticks: -1 before the
            // range, 1 after it, 0 inside with both ends included. With OrigFrom 100 and OrigTo
            // 200, a time of 200 gives 0.
            if (time.Ticks < this.OrigFrom)
                return -1;
            if (time.Ticks > this.OrigTo)
                return 1;
            return 0;
        }

        public string ForShow
        {
            get
            {
                // Every time in the text is shifted back five hours. A rollover below five hours,
                // such as 0, is first moved a day ahead so the subtraction stays inside the
                // DateTime range, giving 19:00 on its first day. Zero fields print as
                // DateTime.MinValue for the same reason.
                DateTime ZDate = new DateTime(this.Rollover);
                if (Rollover < 5 * TimeSpan.TicksPerHour)
                    ZDate = ZDate.AddDays(1);
                ZDate = ZDate.AddHours(-5);
                return String.Format(
                    "day #{5}: Orig: {0} - {1}, offset: {2}, Chart: {3} - {4}, session {6} - {7}, rollover {8}, real session {9} - {10}",
                    this.OrigFromDT == DateTime.MinValue ? DateTime.MinValue : this.OrigFromDT.AddHours(-5),
                    this.OrigToDT == DateTime.MinValue ? DateTime.MinValue : this.OrigToDT.AddHours(-5),
                    new TimeSpan(this.Offset),
                    this.ChartFrom == 0 ? DateTime.MinValue : new DateTime(this.ChartFrom).AddHours(-5),
                    this.ChartTo == 0 ? DateTime.MinValue : new DateTime(this.ChartTo).AddHours(-5),
                    this.DayNum,
                    this.OrigSessionStart == 0 ? DateTime.MinValue : new DateTime(this.OrigSessionStart).AddHours(-5),
                    this.OrigSessionEnd == 0 ? DateTime.MinValue : new DateTime(this.OrigSessionEnd).AddHours(-5),
                    ZDate,
                    
                    this.RealSessionStart == 0 ? DateTime.MinValue : new DateTime(this.RealSessionStart).AddHours(-5),
                    this.RealSessionEnd == 0 ? DateTime.MinValue : new DateTime(this.RealSessionEnd).AddHours(-5));
            }
        }

        public static void UpdateHighLow(TimeOffset[] Offsets, int recIndex, float price, long QuoteTimeTicks, bool withChartOffsets = false, bool ShouldInvert = false)
        {
            // A copy of the record, used only for reading. The updates below index Offsets
            // directly, so they land in the array and not in this copy.
            TimeOffset to = Offsets[recIndex];
            //bump this Quote's time back to GMT-5 with offset:
            long OffsetTime = withChartOffsets ? to.Offset : 0;
            // The tick stored as DayHighX or DayLowX always has Offset subtracted, whatever
            // withChartOffsets says.
            long GMM5HourInTicks = QuoteTimeTicks - to.Offset;

            bool RegSession = true;
            bool PreSession = false;
            bool PostSession = false;
            // Pre-session is tested first and needs StartDay. Post-session needs EndDay and
            // includes the exact end tick. Everything else counts as regular, including every
            // quote of a record with neither flag set.
            if (to.StartDay && QuoteTimeTicks < (to.OrigSessionStartUnadjusted + OffsetTime))
            {
                RegSession = false;
                PreSession = true;
            }
            else if (to.EndDay && QuoteTimeTicks >= (to.OrigSessionEndUnadjusted + OffsetTime))
            {
                RegSession = false;
                PostSession = true;
            }
            Offsets[recIndex].UpdateHighLow(price, RegSession, PreSession, PostSession, GMM5HourInTicks, false, ShouldInvert);
            // A record whose EndDay is false does not close its day, so the price also goes into
            // the next record, and into the one after if that one does not end either; at most
            // three records change. The session flags computed for recIndex are reused for them.
            // With five records, recIndex 3 and EndDay false, records 3 and 4 are updated and the
            // array end stops it.
            if (recIndex < Offsets.Length - 1 && !Offsets[recIndex].EndDay)
            {
                Offsets[recIndex + 1].UpdateHighLow(price, RegSession, PreSession, PostSession, GMM5HourInTicks, false, ShouldInvert);

                if (recIndex < Offsets.Length - 2 && !Offsets[recIndex + 1].EndDay)
                {
                    Offsets[recIndex + 2].UpdateHighLow(price, RegSession, PreSession, PostSession, GMM5HourInTicks, false, ShouldInvert);
                }
            }
        }
    }
}
