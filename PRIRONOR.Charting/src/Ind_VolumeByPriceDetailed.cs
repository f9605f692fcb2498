/*
 * Builds a volume-by-price profile: traded volume is binned into horizontal price rows for each
 * period, and the rows at the value-area edges, the median volume and the largest volume (POC) are
 * marked. ClearState first splits the intraday offsets, or the daily quotes, into per-period
 * buckets. DoCalcAndPlaceValue is then called per candle and feeds that candle's ticks or quotes
 * into the matching bucket through OneDayData.Add. Recalculate derives the marked rows and the
 * output values, and DrawCustomBeforeSeries paints the rows while queuing extension lines that
 * DrawCustomAfterSeries repaints over the series. SaveState and RestoreState snapshot the newest
 * bucket together with the shared cursor OffNum and PrevTick.
 */
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// The constructor sets NeedsTickData because detailed mode sorts each trade into at-bid,
    /// at-ask or other volume by comparing the trade price with the bid and ask of the tick before
    /// it.
    /// </summary>
    [Serializable()]
    public class Ind_VolumeByPriceDetailed : Indicator
    {
        /// <summary>
        /// Parameter IDs are the keys into ParamValues and ParamDefinitions. ID_Period, ID_BasedOn,
        /// ID_Days, ID_ColorByTime and ID_RangeHighlightColor get no definition in this class's
        /// constructor, which is why SetValues reads the first four through null checks with
        /// fallback values.
        /// </summary>
        public const int ID_NumBars = 1;
        public const int ID_Increment = 2;
        public const int ID_RangePoint = 3;
        public const int ID_LastDayOnly = 4;
        public const int ID_ExtendMid = 6;
        public const int ID_ExtendRange = 7;
        public const int ID_ExtendNextDay = 8;
        public const int ID_UseNumBars = 9;
        public const int ID_Period = 10;
        public const int ID_BasedOn = 11;
        public const int ID_ExtendPOC = 12;
        public const int ID_Translucent = 13;
        public const int ID_Days = 14; // intraday only , hidden
        public const int ID_Placeholder = 15;
        public const int ID_ColorByTime = 16; 
        public const int ID_ShowOnRight = 17;
        /// <summary>
        /// ID_IntradayPeriod holds one of the Period_* codes from PeriodValues; SetValues copies it
        /// into DaysInPlot, so that field holds a period code rather than always a day count.
        /// </summary>
        public const int ID_IntradayPeriod = 18;
         public const int ID_PercentShow = 20;
        /// <summary>
        /// The colour IDs sit in their own numeric range. ID_HighlightColor also carries a
        /// thickness in ExtraIntValue, which DrawCustomBeforeSeries passes through highlightwidth
        /// to get the highlight pen width.
        /// </summary>
        public const int ID_BidColor = 100200;
        public const int ID_AskColor = 100201;
        public const int ID_NonBidAskColor = 100202;
        public const int ID_HighlightColor = 100203;
        public const int ID_RangeHighlightColor = 100204;
        public const int ID_POCHighlightColor = 100205;



        /// <summary>
        /// Builds a new header object on every read.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader FileHeader = new IndFileHeader();

                FileHeader.ID = "VolumeByPriceDetailed";
                FileHeader.Name = "Volume by Price Detailed";
                FileHeader.ShortName = "VbP Detailed";
                FileHeader.CompiledType = typeof(Ind_VolumeByPriceDetailed);
                FileHeader.Version = new Version(1, 0, 0, 0);
                FileHeader.Description = "Volume by Price - shows the amount of volume for every price range in the day " +
                    "or some historical period.";
                FileHeader.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:volume_by_price&gclid=CJbbloXawcUCFQsvaQoduw0AFA";
                FileHeader.CanBeUsedInPaintbar = true;
                // The order of ValueNames matches ValueToShow: Recalculate stores the hirangebar
                // price in slot 0, the lorangebar price in slot 1, the median row in slot 2 and
                // the POC row in slot 3.
                FileHeader.ValueNames = new List<string>() { "TopRange", "BotRange", "Mid", "POC" };

                return FileHeader;

            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
        public override Type GetParamEditorType()
        {
            return typeof(Editor_VbP);
        }
        /// <summary>
        /// Controls how each row is split. When true, every OneDayData keeps separate bids and asks
        /// arrays and the labels read VbPd. When false, only the other array is filled, Add always
        /// gets 0 for bid and ask, and the median, POC and range rows get their own brushes.
        /// </summary>
        protected bool IsDetailed = true;

        /// <summary>
        /// The ID_UseNumBars checkbox chooses between the two OneDayData constructors: when its
        /// value is 0, rows are sized by ID_Increment; otherwise ID_NumBars fixes the row count.
        /// </summary>
        public Ind_VolumeByPriceDetailed() : base()
        {
            IndParamCollection pdefs = new IndParamCollection();

            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_ShowOnRight, "Show on the right side", 0, false));
            pdefs.Add(IndParamDef.NewMiscParam(ID_Placeholder,0));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_LastDayOnly, "Last Period Only", 1, false));
            pdefs.Add(IndParamDef.NewComboBoxParam(ID_IntradayPeriod, "Period", 1, PeriodValues));
            pdefs.Add(IndParamDef.NewMiscParam(ID_Placeholder,0));
            pdefs.Add(IndParamDef.NewMiscParam(ID_Placeholder,0));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_UseNumBars, "", 1));
            pdefs.Add(IndParamDef.NewFloatSpinParam(ID_Increment, "Price Increment", 0.00000001, 1000, 0.1, 0.01, "1000.00"));
            pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_NumBars, "# of Bars", 2, 200, 30, 1, "300"));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_ExtendRange, "Extend Range", 0, false));
            pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_RangePoint, "Range Point %", 1, 100, 70, 1, "100"));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_ExtendMid, "Extend Mid", 1, false));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_Translucent, "Translucent", 0, false));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_ExtendPOC, "Extend POC", 0, false));
            pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_PercentShow, "Width %", 1, 100, 70, 1, "100", false));
            pdefs.Add(IndParamDef.NewCheckBoxParam(ID_ExtendNextDay, "Extend to Next Period", 0, false));
            pdefs.Add(IndParamDef.NewMiscParam(ID_Placeholder, 0));
            pdefs.Add(IndParamDef.NewColorShadingParamNoCB(ID_BidColor, "At Bid", new MTColor(5), 45, true, false));
            pdefs.Add(IndParamDef.NewColorShadingParamNoCB(ID_AskColor, "At Ask", new MTColor(6), 45, true, false));
            pdefs.Add(IndParamDef.NewColorShadingParamNoCB(ID_NonBidAskColor, "Non-Bid/Ask", new MTColor(7), 45, true, false));
            pdefs.Add(IndParamDef.NewColorThicknessParam(ID_HighlightColor, "Highlights", new MTColor(8), 0, false));
            pdefs.Add(IndParamDef.NewColorShadingParamNoCB(ID_POCHighlightColor, "POC", new MTColor(1), 45, true, false));

    
            ParamDefinitions = pdefs;

            ParamDefinitions[100002].HideParam = false;
            ParamDefinitions[100003].HideParam = false;
             
            // Four output slots, ordered as the header's ValueNames. ColorForValueToShow stores
            // the colour parameter ID for each slot, not a colour.
            ValueToShow = new double[4];
            ColorForValueToShow = new int[4];

            NeedsTickData = true;
        }
         
        /// <summary>
        /// Both name properties return the same text: a VbPd or VbP prefix, chosen by IsDetailed,
        /// around ParamsString.
        /// </summary>
        public override string LongNameWithParams
        {
            get
            {
                if (IsDetailed)
                    return string.Format("VbPd({0})", ParamsString());
                else
                    return string.Format("VbP({0})", ParamsString());

            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                if (IsDetailed)
                    return string.Format("VbPd({0})", ParamsString());
                else
                    return string.Format("VbP({0})", ParamsString()); 
            }
        }

        /// <summary>
        /// Formats the size setting and the range percent. With UseNumBars at 0, increment 0.25 and
        /// range 70, the result is 0.25,70%; with 30 rows it is 30b,70%. The backslash in the
        /// format escapes the percent sign, so the number is printed as is rather than multiplied
        /// by 100.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null )
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            if (ParamValues[ID_UseNumBars].IntValue == 0)
                return string.Format("{0},{1}", ParamValues[ID_Increment].FloatValue.ToString("#0.0#######", (IFormatProvider)culture), ParamValues[ID_RangePoint].IntValue.ToString("#\\%",culture));
            else
                return string.Format("{0}b,{1}", ParamValues[ID_NumBars].IntValue.ToString("#", culture), ParamValues[ID_RangePoint].IntValue.ToString("#\\%", culture));
        }

        /// <summary>
        /// Copies parameters into the fields that the calculation reads, so it must run before
        /// ClearState and DoCalcAndPlaceValue use them. Missing optional parameters fall back to 0,
        /// 1 or 75.
        /// </summary>
        protected override void SetValues()
        {
            barheight = ParamValues[ID_Increment].FloatValue;
            numbars = ParamValues[ID_NumBars].IntValue;

            if (Intraday)
            {
                // DaysInPlot starts from the hidden ID_Days value, or 1, and is then replaced by
                // the chosen period code unless that code is 0. Example: choosing 1 week makes
                // DaysInPlot 11 (Period_week), which ClearState treats as a calendar rule, not as
                // eleven days.
                if (ParamValues[ID_Days] != null)
                    DaysInPlot = ParamValues[ID_Days].IntValue;
                else
                    DaysInPlot = 1;

                int intradayPeriod = ParamValues[ID_IntradayPeriod].IntValue;
                if (intradayPeriod == 0)
                    intradayPeriod = DaysInPlot;
                DaysInPlot = intradayPeriod;
            }

            // ColorByTime is the slot length in minutes for the time breakdown. A value of 0 turns
            // the breakdown off and makes SlotsForTF return one slot.
            ColorByTime = ParamValues[ID_ColorByTime] == null ? 0 : ParamValues[ID_ColorByTime].IntValue;
            rangepoint = ParamValues[ID_RangePoint].IntValue;
            OnlyLast = ParamValues[ID_LastDayOnly].IntValue == 1;

            if (ParamValues[ID_ShowOnRight].BooleanValue)
                ShowOnRight = true;
            else
                ShowOnRight = false;

            // DrawCustomBeforeSeries sets ExtendNextDay to false for a visible-range daily
            // profile; the next SetValues call sets it from the parameter again.
            ExtendNextDay = ParamValues[ID_ExtendNextDay].IntValue != 0;
            period = (VbPPeriodType)(ParamValues[ID_Period] == null ? 0 : ParamValues[ID_Period].IntValue);
            basedOn = ParamValues[ID_BasedOn] == null ? 0 : ParamValues[ID_BasedOn].IntValue;
            Translucent = ParamValues[ID_Translucent].IntValue != 0;
            // WidthPer is the percent of a period's pixel width that the busiest row fills.
            WidthPer = ParamValues[ID_PercentShow] == null ? 75 : ParamValues[ID_PercentShow].IntValue;
        }


        /// <summary>
        /// barheight is the row height in price units and is used only when ID_UseNumBars is 0;
        /// numbars is the row count and is used otherwise.
        /// </summary>
        double barheight = 0;
        int numbars = 0;
        /// <summary>
        /// The value-area percent, handed to each OneDayData as rangepercent.
        /// </summary>
        double rangepoint = 0;
        bool OnlyLast = false;
        int LastDayNum = 0;    // the data num to be accessed when only showing last day.
        int DaysInPlot = 0;
        bool ExtendNextDay = false;
        bool ShowOnRight = false;
        int ColorByTime = 0;
        /// <summary>
        /// ClearState computes these visible candle indices for the visible-range daily profile;
        /// they are fields so that its error log can report them.
        /// </summary>
        int startviscandle = 0;
        int endviscandle = 0;

        VbPPeriodType period;
        int basedOn;
        bool Translucent;

        /// <summary>
        /// Extremes of the newest bucket after the last recalculation. Recalculate forces a full
        /// pass when the newest offset's day range goes beyond them.
        /// </summary>
        double lastHigh = 0;
        double lastLow = 0;
        int WidthPer = 0;


        int LastTickLookedAt = 0; // since we get all of the ticks in the candle, we want to skip if it's not a new tick when called multiple times.

        /// <summary>
        /// Brushes and pens are cached across paints; GetBrush and GetPen replace one only when its
        /// colour or width changes.
        /// </summary>
        SolidBrush BidBrush = null;
        SolidBrush AskBrush = null;
        SolidBrush OtherBrush = null;
        SolidBrush MidBrush = null;
        SolidBrush POCBrush = null;
        SolidBrush RangeBrush = null;

        Pen HighlightPen = null;
        Pen POCPen = null;
        Pen RangeHighlightPen = null;

        /// <summary>
        /// Per-slot gradient colours and brushes for the time breakdown, indexed like the second
        /// dimension of OneDayData.other; CreateBrushes leaves index 0 unset.
        /// </summary>
        Color[] OtherColors = null;
        SolidBrush[] OtherBrushes = new SolidBrush[0];

        Color[] RangeColors = null;
        SolidBrush[] RangeBrushes = new SolidBrush[0];

        Color[] MidColors = null;
        SolidBrush[] MidBrushes = new SolidBrush[0];

        Color[] POCColors = null;
        SolidBrush[] POCBrushes = new SolidBrush[0];

        /// <summary>
        /// The colours and slot length in use when the gradient arrays were last built, so that
        /// DrawCustomBeforeSeries rebuilds them only when one of these changes.
        /// </summary>
        Color PrevOtherCol;
        Color PrevRangeCol;
        Color PrevMidCol;
        int PrevColorByTime;
        Color PrevPOCCol;

        /// <summary>
        /// Time frame whose session bounds SlotsForTF reads; Recalculate loads it on a full
        /// intraday recalculation.
        /// </summary>
        protected TimeFrame TF;
        
        /// <summary>
        /// The tick before the one being added; its Bid and Ask classify the next trade.
        /// SavedPrevTick is the copy that RestoreState puts back.
        /// </summary>
        public PRIRONOR.StoredData.TickQuote PrevTick;
        public PRIRONOR.StoredData.TickQuote SavedPrevTick;

        OneDayData LastOneDay;  // only need to save the last one
        double PrevVol = 0;
        double SavePrevVol = 0;
 

        /// <summary>
        /// One bucket per period in chronological order, since ClearState walks backwards and
        /// inserts at the front. On intraday charts every entry is an object, blank until
        /// DoCalcAndPlaceValue sizes it. On daily charts the entries start as null and are built on
        /// the first quote of their period.
        /// </summary>
        List<OneDayData> data = new List<OneDayData>();

        /// <summary>
        /// OffNum is the forward cursor: an index into PassedOffsets on intraday charts and into
        /// periods on daily ones. LastOffset is its saved copy, and DayNum is the bucket last
        /// written on daily charts, kept for the error log.
        /// </summary>
        int LastOffset = 0;
        int OffNum = 0;
        int DayNum = 0;

        /// <summary>
        /// Session start, session end and slot length in ticks, all set by SlotsForTF. ColorSlot
        /// divides by TicksPerSlot, so SlotsForTF must have run first.
        /// </summary>
        protected long sStart;
        protected long sEnd;
        protected long TicksPerSlot;
        const long MillsPerDay = (long)60 * 60 * 24 * 1000;


        /// <summary>
        /// Combo entries for the period choice. Each day-count code equals its count, and every
        /// calendar code is above Period_day10, so the test code &lt;= Period_day10 means a plain
        /// count of sessions.
        /// </summary>
        public static IndComboItem[] PeriodValues = new IndComboItem[]
        {
            new IndComboItem(Period_day1, "1 day"),
            new IndComboItem(Period_day2, "2 days"),
            new IndComboItem(Period_day3, "3 days"),
            new IndComboItem(Period_day4, "4 days"),
            new IndComboItem(Period_day5, "5 days"),
            new IndComboItem(Period_day10, "10 days"),
            new IndComboItem(Period_week, "1 week"),
            new IndComboItem(Period_week2, "2 weeks"),
            new IndComboItem(Period_month, "1 month"),
            new IndComboItem(Period_month2, "2 months"),
            new IndComboItem(Period_quarter, "Quarter"),
            new IndComboItem(Period_optexp, "Option Expiration"),
        };

        public const int Period_day1 = 1;
        public const int Period_day2 = 2;
        public const int Period_day3 = 3;
        public const int Period_day4 = 4;
        public const int Period_day5 = 5;
        public const int Period_day10 = 10;
        /// <summary>
        /// For the week and month pairs, the code minus its base (Period_week or Period_month) is
        /// how many extra earlier units a bucket may span: 0 for one week, 1 for two weeks.
        /// </summary>
        public const int Period_week = 11;
        public const int Period_week2 = 12;
        public const int Period_month = 21;
        public const int Period_month2 = 22;
        public const int Period_quarter = 31;
        public const int Period_optexp = 41;



        /// <summary>
        /// A daily-chart period. start and end are day numbers in the unit of HistQuote.QuoteDate,
        /// since ClearState and DoCalcAndPlaceValue compare them with it; high and low bound the
        /// based-on values of its quotes.
        /// </summary>
        class HistPeriod
        {
            public long start = 0;
            public long end = 0;
            public double high = 0;
            public double low = 0;
        }

        /// <summary>
        /// One period's histogram. Rows run upward from low in steps of barheight. bids and asks
        /// exist only in detailed mode. other[row, slot] holds non-bid/ask volume, with slot 0 as
        /// the row total and higher slots as its split by time. OffsetNum and NumOffsets give the
        /// covered offsets on intraday charts; startX and endX give the x span in candle units on
        /// daily charts.
        /// </summary>
        class OneDayData
        {
            public int OffsetNum;
            public int NumOffsets;
            public int numbars;
            public double barheight;
            public double[] bids;
            public double[] asks;
            public double[,] other;
            public double rangepercent;
            public double high;
            public double low;
            public int lorangebar;
            public int hirangebar;
            public int midrangebar;
            public int POCbar;
            public double maxvol;
            public double totvol;
            public double startX;
            public double endX;
            /// <summary>
            /// Stays 0 until DoCalcAndPlaceValue replaces the blank entry with a sized one; Copy
            /// does not transfer it.
            /// </summary>
            public int created = 0;

            /// <summary>
            /// Blank placeholder used by ClearState. Its arrays are null and its high and low are
            /// 0, which GetMinMaxY skips.
            /// </summary>
            public OneDayData()
            {
            }

            /// <summary>
            /// Sizes by row count: barheight is the price range divided by bars. Example: high 110,
            /// low 100 and 20 rows give 0.5 per row. If high equals low, the height is 0 and Add
            /// rejects every trade.
            /// </summary>
            public OneDayData(bool IsDetailed, int SlotsForTF, int bars, double hi, double lo, double range)
            {
                high = hi;
                low = lo;
                numbars = bars;
                barheight = (hi - lo) / numbars;
                if (IsDetailed)
                {
                    bids = new double[numbars];
                    asks = new double[numbars];
                }
                other = new double[numbars, SlotsForTF];
                rangepercent = range;
                lorangebar = 0;
                hirangebar = 0;
                midrangebar = 0;
                POCbar = 0;
                totvol = 0;
                maxvol = 0;
                startX = -1;
                endX = -1;
            }

            /// <summary>
            /// Sizes by increment: the row count is the range divided by barh, rounded up. Example:
            /// high 101.3, low 100 and barh 0.25 give ceil(5.2) = 6 rows, the top one reaching past
            /// high. A zero barh gives one row of height 0, which Add rejects. A zero range gives
            /// zero rows, and Add then returns true without recording anything.
            /// </summary>
            public OneDayData(bool IsDetailed, int SlotsForTF, double barh, double hi, double lo, double range)
            {
                high = hi;
                low = lo;
                numbars = barh == 0 ? 1 : Convert.ToInt32(Math.Ceiling((hi - lo) / barh));
                barheight = barh;
                if (IsDetailed)
                {
                    bids = new double[numbars];
                    asks = new double[numbars];
                }
                other = new double[numbars, SlotsForTF];
                rangepercent = range;
                lorangebar = 0;
                hirangebar = 0;
                midrangebar = 0;
                POCbar = 0;
                totvol = 0;
                maxvol = 0;
                startX = -1;
                endX = -1;
            }

            /// <summary>
            /// Copies this bucket into result, reusing result's arrays when their length already
            /// matches, so repeated snapshots do not allocate. Array.Copy moves other as one flat
            /// run of GetLength(0) * GetLength(1) elements. The created flag is not copied.
            /// </summary>
            public void Copy(OneDayData result)
            {
                result.OffsetNum = OffsetNum;
                result.NumOffsets = NumOffsets;
                result.numbars = numbars;
                result.barheight = barheight;
                result.rangepercent = rangepercent;
                result.high = high;
                result.low = low;
                result.lorangebar = lorangebar;
                result.hirangebar = hirangebar;
                result.midrangebar = midrangebar;
                result.POCbar = POCbar;
                result.totvol = totvol;
                result.maxvol = maxvol;
                result.startX = startX;
                result.endX = endX;

                if (bids != null && (result.bids == null || result.bids.Length != bids.Length))
                    result.bids = new double[bids.Length];
                if (asks != null && (result.asks == null || result.asks.Length != asks.Length))
                    result.asks = new double[asks.Length];
                if (other != null && (result.other == null || result.other.Length != other.Length))
                    result.other = new double[other.GetLength(0), other.GetLength(1)];

                if (bids != null)
                    Array.Copy(bids, result.bids, bids.Length);
                if (asks != null)
                    Array.Copy(asks, result.asks, asks.Length);
                if (other != null)
                    Array.Copy(other, result.other, other.GetLength(0) * other.GetLength(1));
            }

            /// <summary>
            /// Walks the rows from low to high with a running volume total and marks the row whose
            /// interval (cumvol, cumvol + barvol] contains each threshold. lovol and hivol bound
            /// the central rangepercent of volume, and midvol is half of the total. Example: total
            /// 1000 and range 70 give lovol 150, midvol 500 and hivol 850. POCbar is the first row
            /// with the strictly largest volume, so ties keep the lower row.
            /// </summary>
            public void RecalcRanges()
            {
                double cumvol = 0;
                double midvol = totvol / 2;
                // Convert.ToInt64 rounds the thresholds to whole volume, with ties going to even.
                // With range 100, lovol is 0 and the strict test lovol > cumvol never holds, so
                // lorangebar keeps its previous value. With a zero total, none of the marked rows
                // change.
                double hivol = Convert.ToInt64(totvol * (50 + rangepercent / 2) / 100);
                double lovol = Convert.ToInt64(totvol * (50 - rangepercent / 2) / 100);
                double maxbarvol = 0;

                for (int b = 0; b < numbars; b++)
                {
                    // A row's volume is bids plus asks plus other[b, 0]. Slot 0 already includes
                    // the time slots, so they are not added again.
                    double barvol = (bids == null ? 0 : bids[b]) + (asks == null ? 0 : asks[b]) + other[b, 0];

                    if (lovol > cumvol && lovol <= cumvol + barvol)
                        lorangebar = b;
                    if (hivol > cumvol && hivol <= cumvol + barvol)
                        hirangebar = b;
                    if (midvol > cumvol && midvol <= cumvol + barvol)
                        midrangebar = b;
                    if (barvol > maxbarvol)
                    {
                        POCbar = b;
                        maxbarvol = barvol;
                    }
                    cumvol += barvol;
                }
            }

            /// <summary>
            /// Adds one trade and returns false only when the row height is 0. The row is
            /// floor((price - low) / barheight) plus a tiny epsilon, so a price sitting on a row
            /// boundary lands in the upper row despite rounding. Prices outside the range are
            /// clamped to the first or last row. Example: low 100, height 0.25 and price 100.75
            /// give 3.000001, which is row 3.
            /// </summary>
            public bool Add(float bid, float ask, float price, double vol, int colorslot)
            {
                if (barheight == 0)
                    return false;
                if (other.GetLength(0) == 0)
                    return true;

                int bar = Convert.ToInt32(Math.Floor((price - low) / barheight + 0.000001));
                if (bar >= other.GetLength(0))
                    bar = other.GetLength(0) - 1;
                else if (bar < 0)
                    bar = 0;

                // A differing bid and ask means a quote is known: trades at or below the bid go to
                // bids, trades at or above the ask go to asks, and trades in between go to other.
                // When bid equals ask, including both being 0 after a reset, the trade goes to
                // other with its colour slot.
                if (ask != bid)
                {
                    if (price <= bid)
                        bids[bar] += vol;
                    else if (price >= ask)
                        asks[bar] += vol;
                    else
                        other[bar, 0] += vol;
                }
                else
                {
                    // The colour slot is clamped to the last column, and any slot other than 0 is
                    // also added to slot 0, so slot 0 stays the row total. A failure here is
                    // logged, and the trade still counts toward totvol below.
                    int slots = 0;
                    try
                    {
                        slots = other.GetLength(1);
                        if (colorslot > slots - 1)
                            colorslot = slots - 1;
                        other[bar, colorslot] += vol;
                        if (colorslot != 0)
                            other[bar, 0] += vol;
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                            $"lengths = {slots}, {other.GetLength(1)} {bar} {colorslot}", null, ex, "DayData add");
                        MTError.AddError(err);
                    }
                }

                // maxvol is the largest row total seen, not the period total. Drawing divides each
                // row by it, so the busiest row gets the full width.
                totvol += vol;
                if (bids != null)
                    maxvol = Math.Max(maxvol, bids[bar] + asks[bar] + other[bar, 0]);
                else
                    maxvol = Math.Max(maxvol, other[bar, 0]);
                return true;
            }
        }

        /// <summary>
        /// Daily-chart periods in chronological order; data holds one slot for each entry.
        /// </summary>
        List<HistPeriod> periods = new List<HistPeriod>();

        /// <summary>
        /// Week of the year in the invariant calendar, with week 1 being the week that holds
        /// January 1 and weeks starting on the configured first day. The number restarts each year.
        /// </summary>
        private int weeknum(DateTime DT)
        { 
            return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(
                 DT,
                CalendarWeekRule.FirstDay, Indicator.StartOfWeekFromSettings);
                 
        }

        /// <summary>
        /// Resets the cursor and PrevTick, then lays out the buckets for the whole series before
        /// any candle is processed. Intraday with Last Period Only builds a single bucket. Other
        /// intraday charts split all offsets into consecutive buckets. Daily charts build the
        /// periods list and one null slot per period. Offsets and quotes are walked from newest to
        /// oldest, so the newest period's boundary is fixed first.
        /// </summary>
        public override void ClearState()
        {
            LastOneDay = null;
            LastOffset = 0;
            OffNum = 0;
            PrevTick = new PRIRONOR.StoredData.TickQuote();

            if (OnlyLast && Intraday)
            {
                data.Clear();
                data.Add(new OneDayData());

                // With no offsets, the single blank bucket remains and LastDayNum keeps its old
                // value.
                if (PassedOffsets == null || PassedOffsets.Length == 0)
                    return;

                int ndays = DaysInPlot;
                int LastWeekNum = -1;
                int LastQNum = -1;
                int LastMNum = -1;
                DateTime LastOE = new DateTime();
                int LastStart = -1;
                int ProposedFirstDay = -1;

                // Each offset visited is added to the bucket by moving its first index back and
                // raising its count. A session start (StartDay) is the only place where a period
                // boundary is tested.
                for (int i = PassedOffsets.Length - 1; i >= 0; i--)
                {
                    data[0].OffsetNum = i;
                    data[0].NumOffsets++;

                    if (PassedOffsets[i].StartDay)
                    {
                        DateTime offday = new DateTime(PassedOffsets[i].OrigSessionStart);
                        int offweeknum = weeknum(offday);
                        int offmonthnum = offday.Year * 12 + offday.Month;
                        int offqnum = (offmonthnum - 1) / 3;

                        // For option expiration, the first session start seen fixes LastOE: one
                        // day after offday.FindDay(Friday, 3), or, if the session is on or before
                        // that date, the same computed from one month earlier. Sessions before
                        // LastOE belong to the previous period.
                        if (ndays == Period_optexp && LastOE.Ticks == 0)
                        {
                            LastOE = offday.FindDay(DayOfWeek.Friday, 3).AddDays(1);
                            if (offday <= LastOE)
                            {
                                LastOE = offday.AddMonths(-1).FindDay(DayOfWeek.Friday, 3).AddDays(1);
                            }
                        }
                         
                        // Day counts just count session starts down. Example: for 2 days with
                        // offsets 0 to 5 and session starts at 3 and 0, the count drops to 1 at
                        // offset 3 and to 0 at offset 0. The loop then stops with the bucket
                        // covering offsets 0 to 5 and ProposedFirstDay at 0.
                        if (ndays <= Period_day10)
                        {
                            // we want to get the data for x full days
                            ndays--;
                            ProposedFirstDay = i;

                            if (ndays == 0)
                            {
                                break;
                            }
                        }
                        else if (ndays == Period_month || ndays == Period_month2)
                        {
                            // The first session start sets the reference month. An older start in
                            // an earlier month than allowed means the walk has gone one session
                            // too far. The bucket is therefore trimmed back to LastStart, the last
                            // start inside the period, since it has gained LastStart - i extra
                            // offsets since then. Month numbers are Year * 12 + Month, so they
                            // compare correctly across years.
                            if (LastMNum == -1)
                                LastMNum = offmonthnum;
                            else if (offmonthnum < LastMNum - (ndays - Period_month))
                            {
                                ProposedFirstDay = LastStart; 
                                data[0].OffsetNum = LastStart;
                                data[0].NumOffsets -= LastStart - i;
                                break;
                            }
                        }
                        else if (ndays == Period_week || ndays == Period_week2)
                        {
                            if (LastWeekNum == -1)
                                LastWeekNum = offweeknum;
                            else if (offweeknum < LastWeekNum - (ndays - Period_week))
                            {
                                ProposedFirstDay = LastStart; 
                                data[0].OffsetNum = LastStart;
                                data[0].NumOffsets -= LastStart - i;
                                break;
                            }
                        }
                        else if (ndays == Period_quarter)
                        {
                            if (LastQNum == -1)
                                LastQNum = offqnum;
                            else if (offqnum < LastQNum)
                            {
                                ProposedFirstDay = LastStart;
                                data[0].OffsetNum = LastStart;
                                data[0].NumOffsets -= LastStart - i;
                                break;
                            }
                        }
                        else if (ndays == Period_optexp)
                        {
                            if (offday < LastOE)
                            {
                                ProposedFirstDay = LastStart;
                                data[0].OffsetNum = LastStart;
                                data[0].NumOffsets -= LastStart - i;
                                LastOE = new DateTime();
                                break;
                            }
                        }

                        // Remembers the index of the oldest session start accepted so far, the
                        // point to trim back to.
                        LastStart = i;

                    }
                }
                // DoCalcAndPlaceValue skips every offset before this index. For calendar periods
                // that never reach a boundary it stays -1, so no offset is skipped. For day counts
                // that run out of offsets, it is the oldest session start seen.
                LastDayNum = ProposedFirstDay;
            }
            else
            {
                // All intraday periods. data[0] is always the bucket being grown, and each
                // boundary inserts a fresh bucket in front of it, which leaves the list
                // chronological when the walk ends.
                if (Intraday)
                {
                    int ndays = PassedOffsets[PassedOffsets.Length - 1].FullDayNum + 1;
                    int LastWeekNum = -1;
                    int LastQNum = -1;
                    int LastMNum = -1;
                    DateTime LastOE = new DateTime();

                    data.Clear();
                    data.Add(new OneDayData());

                    int LastStart = -1;
                    // ndayslook is the session countdown for day-count periods. For other codes it
                    // is the unchanged code, which the branches below compare against.
                    int ndayslook = DaysInPlot;
                    for (int i = PassedOffsets.Length - 1; i >= 0; i--)
                    {
                        data[0].OffsetNum = i;
                        data[0].NumOffsets++;

                        if (PassedOffsets[i].StartDay)
                        {
                            DateTime offday = new DateTime(PassedOffsets[i].OrigSessionStart);
                            int offweeknum = weeknum(offday);
                            int offmonthnum = offday.Year * 12 + offday.Month;
                            int offqnum = (offmonthnum - 1) / 3;

                            if (ndayslook == Period_optexp && LastOE.Ticks == 0)
                            {
                                LastOE = offday.FindDay(DayOfWeek.Friday, 3).AddDays(1);
                                if (offday <= LastOE)
                                {
                                    LastOE = offday.AddMonths(-1).FindDay(DayOfWeek.Friday, 3).AddDays(1);
                                }
                            }

                            // When the countdown reaches 0, the current bucket is complete at this
                            // session start. The countdown restarts and a new bucket is opened for
                            // older offsets, unless this is offset 0 and none remain. Example: 2
                            // days over six sessions gives buckets of sessions 1-2, 3-4 and 5-6.
                            if (ndayslook <= Period_day10)
                            {
                                ndayslook--;
                                if (ndayslook == 0)
                                {
                                    ndayslook = DaysInPlot;
                                    if (i!= 0)
                                    {
                                        data.Insert(0, new OneDayData());
                                    }
                                }
                            }
                            else if (ndayslook == Period_month || ndayslook == Period_month2)
                            {
                                // On crossing into an earlier month, the current bucket is trimmed
                                // back to LastStart, the reference moves to this month, and a new
                                // bucket starts at this session start with a count of 1.
                                if (LastMNum == -1)
                                {
                                    LastMNum = offmonthnum;
                                }
                                else if (offmonthnum < LastMNum - (ndayslook - Period_month))
                                {
                                    LastMNum = offmonthnum;
                                    data[0].OffsetNum = LastStart; 
                                    data[0].NumOffsets -= LastStart - i;

                                    data.Insert(0, new OneDayData());
                                    data[0].OffsetNum = i;
                                    data[0].NumOffsets = 1;
                                    data[0].OffsetNum = i;

                                }
                            }
                            else if (ndayslook == Period_week || ndayslook == Period_week2)
                            {
                                // Same handling as months, keyed on week numbers.
                                if (LastWeekNum == -1)
                                {
                                    LastWeekNum = offweeknum;
                                }
                                else if (offweeknum < LastWeekNum - (ndayslook - Period_week))
                                { 
                                    LastWeekNum = offweeknum;
                                    data[0].OffsetNum = LastStart;
                                    data[0].NumOffsets -= LastStart - i;

                                    data.Insert(0, new OneDayData());
                                    data[0].OffsetNum = i;
                                    data[0].NumOffsets = 1;
                                    data[0].OffsetNum = i;
                                }
                            }
                            else if (ndayslook == Period_quarter)
                            {
                                // Same handling, keyed on quarter numbers, where any earlier
                                // quarter starts a new bucket.
                                if (LastQNum == -1)
                                {
                                    LastQNum = offqnum;
                                }
                                else if (offqnum < LastQNum)
                                {
                                    LastQNum = offqnum;
                                    data[0].OffsetNum = LastStart;
                                    data[0].NumOffsets -= LastStart - i;

                                    data.Insert(0, new OneDayData());
                                    data[0].OffsetNum = i;
                                    data[0].NumOffsets = 1;
                                    data[0].OffsetNum = i;
                                }
                            }
                            else if (ndayslook == Period_optexp)
                            {
                                // Clearing LastOE makes the next older session start compute the
                                // expiration date for its own month.
                                if (offday < LastOE)
                                {
                                    data[0].OffsetNum = LastStart;
                                    data[0].NumOffsets -= LastStart - i;
                                    LastOE = new DateTime(); 
                                    data.Insert(0, new OneDayData());

                                    data[0].OffsetNum = i;
                                    data[0].NumOffsets = 1;
                                    data[0].OffsetNum = i;
                                }
                            }
                            // LastStart tracks the most recent session start processed, which is
                            // the trim point for calendar boundaries.
                            LastStart = i;
                        }
                    }
                }
                else
                {
                    // Daily charts: periods are rebuilt from quotes instead of offsets.
                    periods.Clear();

                    if (PassedCandles == null || PassedCandles.Count == 0 || PassedHistQuotes == null || PassedHistQuotes.Length == 0)
                        return;

                    int countinitC = PassedCandles.Count; // PassedCandles has been reduced to the visible region
                    int countinitQ = PassedHistQuotes.Length; // PassedHistQuotes is the whole thing                       

                    // Visible range: one period runs from the first visible candle (ceiling of
                    // BottomMin, at least 0) to the last (floor of BottomMax, at most the last
                    // candle), expanded to their first and last quote indices. If the range is
                    // empty or an index falls outside the quotes, the method returns with periods
                    // left empty.
                    if (period == VbPPeriodType.Visible)
                    {
                        int startvisquote = -123;
                        int endvisquote = -123;
                        try
                        {
                            startviscandle = Math.Max(Convert.ToInt32( Math.Ceiling(BottomMin) ), 0);
                            endviscandle = Math.Min(Convert.ToInt32(Math.Floor(BottomMax)), PassedCandles.Count - 1);
                            if (startviscandle > endviscandle)
                                return;
                            startvisquote  = PassedCandles[startviscandle].FirstCandleTick;
                            endvisquote = PassedCandles[endviscandle].LastCandleTick;
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"startvis={startviscandle} endvis={endviscandle} PassedC.Count={PassedCandles.Count}, BMin {BottomMin} BMax {BottomMax}, st {startvisquote} en {endvisquote}, {ex.Message}", null, ex, "VBPClearState");
                            MTError.AddError(err);
                        }

                        HistPeriod vh = new HistPeriod();                        
                        if (PassedHistQuotes.Length <= startvisquote)
                        {
                            MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 1 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={countinitQ}, initCandleCount={countinitC}, startQ={startvisquote}, endQ={endvisquote}", null, "VBP.ClearState");
                            return;
                        }
                        if (PassedHistQuotes.Length <= endvisquote)
                        {
                            MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 2 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={countinitQ}, initCandleCount={countinitC}, startQ={startvisquote}, endQ={endvisquote}", null, "VBP.ClearState");
                            return;
                        }

                        vh.start = PassedHistQuotes[startvisquote].QuoteDate;
                        vh.end = PassedHistQuotes[endvisquote].QuoteDate;

                        // high and low start at the opposite extremes, so the first value replaces
                        // both.
                        vh.high = double.MinValue;
                        vh.low = double.MaxValue;
                        for (int j = startvisquote; j <= endvisquote; j++)
                        {
                            double value = GetHistQuoteValue(PassedHistQuotes[j], basedOn);

                            vh.high = Math.Max(vh.high, value);
                            vh.low = Math.Min(vh.low, value);
                        }

                        periods.Insert(0, vh);
                    }
                    else
                    { 
                        // Calendar periods: the loop index moves only inside the body. Each pass
                        // takes the newest unassigned quote, computes the start of its period in
                        // whole days, then consumes older quotes while their date is on or after
                        // that start.
                        for (int i = PassedHistQuotes.Length - 1; i >= 0; )
                        {
                            DateTime d = PassedHistQuotes[i].QuoteDateTime;
                            long start = 0;
                            switch (period)
                            {
                                case VbPPeriodType.Yearly:
                                    // Each case sets start to the day number of the period's first
                                    // day and d to a date at its end; h.end becomes d's day
                                    // number.
                                    start = new DateTime(d.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
                                    d = new DateTime(start * TimeSpan.TicksPerDay).AddYears(1);
                                    break;
                                case VbPPeriodType.Monthly:
                                    start = new DateTime(d.Year, d.Month, 1).Ticks / TimeSpan.TicksPerDay;
                                    d = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(1);
                                    break;
                                case VbPPeriodType.Weekly:
                                    start = d.FindLastDay(Indicator.StartOfWeekFromSettings).Ticks / TimeSpan.TicksPerDay;
                                    // Weekly: 10000000 ticks is one second, so d is one second
                                    // before start + 7 days, whose day number is start + 6, the
                                    // week's last day.
                                    d = new DateTime(start * TimeSpan.TicksPerDay - 10000000).AddDays(7);
                                    break;
                                case VbPPeriodType.Quarterly:
                                    // Example: August gives (8 - 1) / 3 * 3 + 1 = 7, so the
                                    // quarter starts July 1 and ends at the day number of October
                                    // 1.
                                    int month = (d.Month - 1) / 3 * 3 + 1;
                                    start = new DateTime(d.Year, month, 1).Ticks / TimeSpan.TicksPerDay;
                                    d = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(3);
                                    break;
                                case VbPPeriodType.OptExp:
                                    // Option expiration: if the quote is after FindDay(Friday, 3)
                                    // of its month, the period starts the day after that date and
                                    // d stays the quote date. Otherwise the period ends the day
                                    // after that date and starts the day after the previous
                                    // month's date.
                                    DateTime dday = d.FindDay(DayOfWeek.Friday, 3);
                                    if (d > dday)
                                    {
                                        start = dday.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                                    }
                                    else
                                    {
                                        d = dday.AddDays(1);
                                        dday = dday.AddMonths(-1).FindDay(DayOfWeek.Friday, 3);
                                        start = dday.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                                    }
                                    break;
                            }

                            HistPeriod h = new HistPeriod();
                            h.start = start;
                            h.end = d.Ticks / TimeSpan.TicksPerDay; // this doesn't line up with the actual end of course as we just count dates, but not week or months

                            double first = GetHistQuoteValue(PassedHistQuotes[i], basedOn);
                            h.high = first;
                            h.low = first;
                            i--;
                            while (i >= 0 && PassedHistQuotes[i].QuoteDate >= start)
                            {
                                double value = GetHistQuoteValue(PassedHistQuotes[i], basedOn);
                                h.high = Math.Max(h.high, value);
                                h.low = Math.Min(h.low, value);

                                i--;
                            }
                           
                            periods.Insert(0, h);
                            // With Last Period Only, only the newest period is built.
                            if (OnlyLast)
                            {
                                break;
                            }
                        }
                    }
                    // One null slot per period; DoCalcAndPlaceValue builds each bucket on its
                    // first quote.
                    data = new List<OneDayData>();

                    for (int i = 0; i < periods.Count; i++)
                        data.Add(null);
                }
            }
            // PrevVol is saved and restored along with the rest of the cursor state.
            PrevVol = -1;
        }

        /// <summary>
        /// Rolls back to the last SaveState: copies the snapshot over the newest bucket and
        /// restores the cursor, PrevVol and PrevTick. Only the newest bucket is snapshotted, so
        /// volume added to earlier buckets since SaveState stays. LastTickLookedAt is not restored.
        /// </summary>
        protected override void RestoreState()
        {

            if (data != null && LastOneDay != null && data.Count > 0)
                LastOneDay.Copy(data[data.Count-1]);

            OffNum = LastOffset;
            PrevVol = SavePrevVol;
            PrevTick = SavedPrevTick;

        }

        /// <summary>
        /// Snapshots the newest bucket into LastOneDay, which is allocated on first use, and saves
        /// the cursor and the previous tick. A null newest slot, as on a daily chart before its
        /// first quote, is not copied and leaves the earlier snapshot in place.
        /// </summary>
        protected override void SaveState()
        {            
            if (data != null && data.Count > 0 )
                if( data[data.Count-1] != null)
                {
                    if (LastOneDay == null)
                        LastOneDay = new OneDayData();
                    data[data.Count-1].Copy(LastOneDay);
                }

            LastOffset = OffNum;
            SavePrevVol = PrevVol;
            SavedPrevTick = PrevTick;
        }

        /// <summary>
        /// Feeds one candle into its bucket. Intraday: advance OffNum to the offset holding the
        /// candle, pick the bucket covering it, size the bucket on first use from its offsets' day
        /// range, then add each tick. Daily: map each of the candle's quotes to its period, create
        /// the bucket lazily, extend its x span and add the quote.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            float Price = 0;

            try
            {
                if (Intraday)
                {
                     if (VTicks == null)
                        return;
                    
                    // candle.Timestamp times 10000 is compared with ChartTo, in the scale that the
                    // drawing code divides by 10000. Each offset passed resets the previous bid
                    // and ask to 0, so the first trade of a new offset counts as other volume.
                    while (OffNum < PassedOffsets.Length && candle.Timestamp*10000 >= PassedOffsets[OffNum].ChartTo)
                    {
                        OffNum++;
                        PrevTick.Bid = PrevTick.Ask = 0;
                    }

                    if (OffNum >= PassedOffsets.Length)
                        return;


                    int day = 0;
                    // Linear search for the bucket whose offset range holds OffNum; if none
                    // matches, day stays 0.
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (OffNum >= data[i].OffsetNum && OffNum <= data[i].OffsetNum + data[i].NumOffsets - 1)
                        {
                            day = i;
                            break;
                        }
                        
                    }

                    // either we found the day or we didn't
                    if (OnlyLast && OffNum < LastDayNum)
                        return; // out of range of last day to deal with

                    // Last Period Only keeps a single bucket, so every accepted offset goes to
                    // index 0.
                    if (OnlyLast)
                        day = 0;

                    bool Created = false;
                    if (day < 0 || day >= data.Count)
                        return;

                    // High and low are the extremes of DayHigh and DayLow across the bucket's
                    // offsets, so the row layout is fixed when the bucket is first used;
                    // Recalculate sets FullRecalc when the newest day range moves past it. lo > hi
                    // means the bucket covers no offsets. With ShouldInvert, the bounds are
                    // negated and swapped.
                    if (data[day].created == 0)
                    {
                         // need to create a new one
                        double lo = double.MaxValue;
                        double hi = double.MinValue;

                        int first = data[day].OffsetNum;
                        int num = data[day].NumOffsets;

                        for (int j = first; j < first + num; j++)
                        {
                            lo = Math.Min(lo, PassedOffsets[j].DayLow);
                            hi = Math.Max(hi, PassedOffsets[j].DayHigh);
                        }
                        if (lo > hi)
                            return;

                        if (ParamValues[ID_UseNumBars].IntValue == 0)
                            data[day] = new OneDayData(IsDetailed, SlotsForTF(TF), barheight, ShouldInvert ? -lo : hi, ShouldInvert ? -hi : lo, rangepoint);
                        else
                            data[day] = new OneDayData(IsDetailed, SlotsForTF(TF), numbars, ShouldInvert ? -lo : hi, ShouldInvert ? -hi : lo, rangepoint);
                        // The new bucket replaces the placeholder, so the offset range is copied
                        // over and the bucket is marked as created.
                        data[day].OffsetNum = first;
                        data[day].NumOffsets = num;
                        data[day].created = (int)1;
                        Created = FullRecalc;
                    }

                    StoredData.TickQuote tq = new StoredData.TickQuote();
 

                    Created = (candle.candlenum == PassedOffsets[OffNum].StartCandle);
                    // Each tick index in the candle is added once, and an index equal to the last
                    // one processed on the previous call is skipped. Filtered or deleted ticks are
                    // skipped entirely. Ticks without volume add nothing but still become
                    // PrevTick, so pure quote updates set the bid and ask used for the next trade.
                    for (int j = candle.FirstCandleTick; j <= candle.LastCandleTick; j++)
                    {
                        if (j == LastTickLookedAt)
                            continue;

                        LastTickLookedAt = j; // don't want to count the same tick in this candle twice.
                        tq = VTicks[j];
                        if (tq.IsFilteredOrDeleted)
                            continue;

                        double vol = tq.Volume;
                        if (vol > 0)
                        {
                            // Non-detailed mode passes 0 for bid and ask, so every trade goes to
                            // other with its time slot.
                            if (IsDetailed)
                                data[day].Add(PrevTick.Bid, PrevTick.Ask, tq.Price, vol, ColorSlot(OffNum, tq.QuoteTimeTicks));
                            else
                                data[day].Add(0, 0, tq.Price, vol, ColorSlot(OffNum, tq.QuoteTimeTicks));
                        }

                        PrevTick = tq;
                    }
              
                    
                        
                    
                }
                else
                {
                   // Daily: quotes before the current period's start are skipped, and quotes past
                   // its end move OffNum forward and mark the move as the start of a new span.
                   if (periods.Count == 0)
                        return;
                    for (int j = candle.FirstCandleTick; j <= candle.LastCandleTick; j++)
                    {
                        if (OffNum >= periods.Count)
                            return;
                        if (j < 0 || j >= PassedHistQuotes.Length)
                            return;

                        HistQuote hq = PassedHistQuotes[j];

                        bool created = false;
                        if (hq.QuoteDate < periods[OffNum].start)
                            continue;
                        while (OffNum < periods.Count && hq.QuoteDate > periods[OffNum].end)
                        {
                            OffNum++;
                            created = true;
                        }

                        if (OffNum >= periods.Count)
                            return;
                        DayNum = OffNum;

                        // With Last Period Only, data has one slot and periods one entry, so both
                        // indices are 0.
                        if (OnlyLast)
                            DayNum = 0;

                        if (data[DayNum] == null)
                        {
                            if (ParamValues[ID_UseNumBars].IntValue == 0)
                                data[DayNum] = new OneDayData(IsDetailed, SlotsForTF(TF), barheight, periods[OffNum].high, periods[OffNum].low, rangepoint);
                            else
                                data[DayNum] = new OneDayData(IsDetailed, SlotsForTF(TF), numbars, periods[OffNum].high, periods[OffNum].low, rangepoint);
                            data[DayNum].OffsetNum = OffNum;
                            created = true;
                        }

                        // startX and endX are candle-index coordinates, and a candle holding
                        // several quotes spreads them across its width. Example: candle 10 holds
                        // quotes 40 to 44. If quote 42 opens a period, startX is 10 - 0.49 + 2/4 =
                        // 10.01. If quote 42 falls in an open period, endX becomes 10.49 + 0.5 =
                        // 10.99. The first endX is startX + 1.
                        if (created)
                        {
                            if (candle.FirstCandleTick == candle.LastCandleTick)
                                data[DayNum].startX = candle.candlenum - 0.49;
                            else
                            { 
                                data[DayNum].startX = candle.candlenum - 0.49 + 
                                    ((j - candle.FirstCandleTick+0.0) / (candle.LastCandleTick - candle.FirstCandleTick));
                            }
                            data[DayNum].endX = data[DayNum].startX + 1;
                        }
                        else
                        { 
                            if (candle.FirstCandleTick == candle.LastCandleTick)
                                data[DayNum].endX = candle.candlenum + 0.49;
                            else
                            {
                                data[DayNum].endX = candle.candlenum + 0.49 +
                                    ((j - candle.FirstCandleTick + 0.0) / (candle.LastCandleTick - candle.FirstCandleTick));
                            }
                        }

                        // The quote value chosen by basedOn is added with bid and ask at 0, so
                        // daily volume always lands in other slot 0.
                        Price = (float)GetHistQuoteValue(hq, basedOn);
                        data[DayNum].Add(0, 0, Price, hq.Volume, 0);
                    } 
                }

            }
            catch (VirtualTicksException ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                    null,
                    null, ex, null);

            }
            catch (Exception ex)
            { 
                // The outer catch logs context, and the inner try guards the lookup of the bucket,
                // which may itself be what failed.
                double low = double.MinValue;
                double barh = double.MinValue;
                try
                {
                    low = data[DayNum].low;
                    barh = data[DayNum].barheight; 
                }
                catch (Exception )
                {
                    
                }
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                    $"Ind_VolByPrice error: {(Intraday? "INTRADAY" :"HISTORIOCAL")} Symbol={PassedSym?.Symbol} DayNum={DayNum}, price = {Price} low = {low}. dayBarHeight={barh}, barheight = {barheight}",
                    null, ex, "CALC ERROR");
            }
        }


        ~Ind_VolumeByPriceDetailed()
        {

        }

        /// <summary>
        /// Keeps the cached brush when its colour already matches; otherwise asks Paintbox for a
        /// new one. Because brush is passed by ref, array elements can be filled in place, as
        /// CreateBrushes does.
        /// </summary>
        private void GetBrush(ref SolidBrush brush, Color col)
        {
            if (brush == null)
                brush = Paintbox.SolidBrush(col);
            else if (brush.Color != col)
            {
                brush = Paintbox.SolidBrush(col);
            }
        }
        /// <summary>
        /// Same caching for pens, also keyed on width.
        /// </summary>
        private void GetPen(ref Pen pen, Color col, int Width)
        {
            if (pen == null)
                pen = Paintbox.Pen(col, Width);
            else if (pen.Color != col || pen.Width != Width)
            {
                pen = Paintbox.Pen(col, Width);
            }
        }

        /// <summary>
        /// Chooses black for scans, the settings highlight colour when UseColorHighlight is set,
        /// and otherwise the parameter's colour for the chart's colour set. With tr at -1, the
        /// shading percent in the parameter's second value is applied: blended into the chart
        /// background when not translucent, or as transparency when translucent. Example: 45
        /// percent gives Convert.ToInt32(45 * 255 / 100) = 115. Any other tr, such as the 100 that
        /// callers pass, returns the colour unshaded.
        /// </summary>
        public Color MakeColor(int ID, int tr = -1)
        {
            ParVal par = ParamValues[ID];
            Color c = (IsForScan ? Color.Black :
                UseColorHighlight ?
                SettingsSelectedColor : par.Values[0].Color.GetColor(Parent.ColorSetID));
            if (tr == -1)
            {
                double per = par.Values[1].Double;
                if (!Translucent)
                    c = (IsForScan ? Color.Black :
                        Parent.ChartBackgroundColor.Overlay(c, Convert.ToInt32((per * 255) / 100)));
                else                    
                    c =  (IsForScan ? Color.Black : 
                        c.Transpare( Convert.ToInt32((per * 255) / 100)));
            }
            return c;
        }

        /// <summary>
        /// Builds the time-slot palette. Index 1 and index 2 (before and after the session) and
        /// indices 3 onward (the session slots) get FromColor faded toward the chart background;
        /// index 0 is left empty. From index 3 onward, the fade amount steps down from 0.7 by 0.7 /
        /// (slots - 3), so 10 slots give 0.7, 0.6 and so on down to 0.1. It is called only when
        /// ColorByTime is non-zero, which gives at least 4 slots.
        /// </summary>
        public void CreateBrushes(ref Color[] gradcolors, ref SolidBrush[] gradbrushes,
            Color FromColor)
        {
            int slots = SlotsForTF(TF);
            gradcolors = new Color[slots];
            gradbrushes = new SolidBrush[slots];

            double interval = 0.7 / (slots - 3);   // will go from 0.2 through 0.9 and use the full range
            Color tobackground = Parent.ChartBackgroundColor;

            for (int i = 0; i < slots - 3; i++)
            {
                gradcolors[i + 3] = FromColor.Fade(tobackground, 0.7 - i * interval);
                GetBrush(ref gradbrushes[i + 3], gradcolors[i + 3]);
            }


            GetBrush(ref gradbrushes[1], FromColor.Fade(tobackground, 0.7));
            GetBrush(ref gradbrushes[2], FromColor.Fade(tobackground, 0.7));

        }

        /// <summary>
        /// Hit-test rectangles need a positive size, so a negative width from right-side drawing is
        /// flipped. Example: X 200 with W -50 gives a rectangle starting at 150 that is 50 wide.
        /// </summary>
        private Rectangle MakeRect(int X, int Y, int W, int H)
        {
            if (W > 0)
                return new Rectangle(X, Y, W, H);
            else
                return new Rectangle(X + W, Y, -W, H);
        }
        /// <summary>
        /// A horizontal line recorded during the background paint and drawn again after the series,
        /// so it shows on top of the candles. A non-zero Dotted gives equal dash and gap lengths.
        /// The pen and path are created and disposed on each draw.
        /// </summary>
        struct LinesToDrawAfter
        {
            public int X1;
            public int Y;
            public int X2;
            public Color color;
            float Dotted;
            float Width;

            public LinesToDrawAfter(int _X1, int _X2, int _Y, Color _color, float _Width, float _Dotted)
            {
                X1 = _X1;
                Y = _Y;
                X2 = _X2;
                color = _color;
                Dotted = _Dotted;
                Width = _Width;
            }

            public void Draw(Graphics3D g)
            {
                using (Pen pen = new Pen(color, Width))
                using (GraphicsPath ph = new GraphicsPath())
                {
                    if (Dotted != 0)
                        pen.DashPattern = new float[] { Dotted, Dotted };
                    ph.AddLine(X1, Y, X2, Y);
                    g.DrawPath(pen, ph);
                }
            }

        }
        /// <summary>
        /// Filled by DrawCustomBeforeSeries and cleared just before its per-period loop, so the
        /// after-series pass repeats the lines of the latest paint.
        /// </summary>
        private List<LinesToDrawAfter> AfterLines = new List<LinesToDrawAfter>();
        

        /// <summary>
        /// Replays the queued extension lines in the order they were added.
        /// </summary>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
        {
            foreach (LinesToDrawAfter l in AfterLines)
            {
                l.Draw(g);
            }
            return false;
        }


        double lastmin = 0;
        double lastmax = 0;
        /// <summary>
        /// Paints every bucket behind the series. Colours, brushes and pens are refreshed first.
        /// Then, for each bucket, the pixel span of its period is found and scaled to WidthPer, and
        /// every row is drawn as bars whose width is the row volume over the bucket's maxvol.
        /// Median, POC and range-edge rows get outlines and optional extension lines, which are
        /// also queued in AfterLines. DetectRects collects the drawn areas for hit testing.
        /// </summary>
        public override void DrawCustomBeforeSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
           // Returns early when either of two fixed-ID parameters is set; GetMinMaxY checks the
           // same pair.
           if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return;
           if (data == null || data.Count == 0)
                return;
            if (period == VbPPeriodType.Visible && periods.Count == 0)
                return;

            DetectRects.Clear();
            DetectRectLayer = Layer.Background;

            int i = 0;
            try
            {

                Color Bc = Color.Black;
                Color Ac = Color.Black;
                
                if (IsDetailed)
                {
                     
                    Bc = MakeColor(ID_BidColor);
                    Ac = MakeColor(ID_AskColor);
                }
                Color Dc = MakeColor(ID_NonBidAskColor);

                // A gradient is rebuilt only when its colour or the slot length has changed since
                // the last build. PrevColorByTime is updated only after all four of these checks,
                // so each gradient sees the change.
                if (ColorByTime != 0 && (Dc != PrevOtherCol || ColorByTime != PrevColorByTime))
                {
                    PrevOtherCol = Dc;
                    CreateBrushes(ref OtherColors, ref OtherBrushes, Dc);
                }

                // In detailed mode the highlight and POC colours are taken unshaded; in
                // non-detailed mode they are shaded and fill the median and POC rows. The NoT
                // colours, always unshaded, are used for the outline pens.
                Color mc = MakeColor(ID_HighlightColor, IsDetailed ? 100 : -1);
                Color poc = MakeColor(ID_POCHighlightColor, IsDetailed ? 100 : -1);
                Color HighlightColorNoT = MakeColor(ID_HighlightColor,100);
                Color POCHighlightColorNoT = MakeColor(ID_POCHighlightColor, 100);

                // make sure the highlight line is at least one pixel
                int hw = highlightwidth(ParamValues[ID_HighlightColor].ExtraIntValue);

                Color Rc = Color.Black;
                Color RcNoT = Color.Black;
                int rhw = highlightwidth(1);

                // Non-detailed mode adds the range colour and uses highlightwidth(1) for both line
                // widths instead of the parameter's thickness.
                if (!IsDetailed)
                {
                    Rc = MakeColor(ID_RangeHighlightColor );
                    RcNoT = MakeColor(ID_RangeHighlightColor,100);
                    rhw = highlightwidth(1);
                    hw = highlightwidth(1);
                }

                GetBrush(ref OtherBrush, Dc);
                if (IsDetailed)
                {
                    GetBrush(ref BidBrush, Bc);
                    GetBrush(ref AskBrush, Ac);
                } else
                {
                    GetBrush(ref MidBrush, mc);

                    if (ColorByTime != 0 && (mc != PrevMidCol || ColorByTime != PrevColorByTime))
                    {
                        PrevMidCol = mc;
                        CreateBrushes(ref MidColors, ref MidBrushes, mc);
                    }
                    GetBrush(ref RangeBrush, Rc);

                    if (ColorByTime != 0 && (Rc != PrevRangeCol || ColorByTime != PrevColorByTime))
                    {
                        PrevRangeCol = Rc;
                        CreateBrushes(ref RangeColors, ref RangeBrushes, Rc);
                    }
                    GetBrush(ref POCBrush, poc);

                    if (ColorByTime != 0 && (poc != PrevPOCCol || ColorByTime != PrevColorByTime))
                    {
                        PrevPOCCol = poc;
                        CreateBrushes(ref POCColors, ref POCBrushes, poc);
                    }

                }
                GetPen(ref HighlightPen, HighlightColorNoT, hw);
                GetPen(ref POCPen, POCHighlightColorNoT, hw); 
                if (!IsDetailed)
                 GetPen(ref RangeHighlightPen, RcNoT, rhw);
                


                PrevColorByTime = ColorByTime;
                // finally, draw every one of them 

                bool maxisbig = XAxis.Maximum > 10000000;

                AfterLines.Clear();
                for (i = 0; i < data.Count; i++)
                {
                    OneDayData D = data[i];
                    if (D == null)
                        continue;
                    // On an intraday chart an offset index outside the current offsets stops the whole
                    // paint, so none of the remaining periods are drawn; a daily chart's periods are its own.
                    if (PassedOffsets != null && Intraday)
                        if (D.OffsetNum < 0 || D.OffsetNum >= PassedOffsets.Length)
                            return; // blank out 

                    int StartPos = 0;
                    int EndPos = 0;
                    int NextPos = -1;

                    int RightSide;

                    // Daily, visible range: the profile spans from the left edge to BottomMax, and
                    // extension to a next period is turned off. Daily, calendar periods: the span
                    // runs from the bucket's startX to its endX. The next period, found at
                    // OffsetNum + 1 because data has one slot per period, supplies NextPos. The +1
                    // starts the bars one pixel after the period's left edge.
                    if (!Intraday)
                    {
                        if (period == VbPPeriodType.Visible)
                        {
                            StartPos = 0;
                            EndPos = XAxis.CalcXPosValue(BottomMax);
                            NextPos = 0;
                            ExtendNextDay = false;
                        }
                        else
                        {
                            double dStart = D.startX;
                            double dEnd = D.endX;
                            double dNext = 0;
                            if (ExtendNextDay)
                                if (D.OffsetNum < data.Count - 1 && data[D.OffsetNum + 1] != null)
                                    dNext = data[D.OffsetNum + 1].endX;

                            StartPos = XAxis.CalcXPosValue(dStart) + 1;
                            EndPos = XAxis.CalcXPosValue(dEnd);
                            if (dNext != 0)
                                NextPos = XAxis.CalcXPosValue(dNext);
                        }
                    }
                    else if (maxisbig)
                    {
                        // Time axis: the span starts at the first offset's ChartFrom. The end
                        // walks forward through each offset's ChartTo and stops at the bucket's
                        // last offset only if that offset ends a day; otherwise it runs on to the
                        // chart's last offset. The next bucket's end is found the same way.
                        double dStart = PassedOffsets[D.OffsetNum].ChartFrom / 10000;
                        double dEnd = 0;
                        double dNext = 0;
                        int j = D.OffsetNum;
                        while (j < PassedOffsets.Length)
                        {
                            dEnd = PassedOffsets[j].ChartTo / 10000;
                            if (j == D.OffsetNum + D.NumOffsets - 1)
                                if (PassedOffsets[j].EndDay)
                                    break;
                            j++;
                        }

                        if (ExtendNextDay)
                            if (i < data.Count - 1)
                            {
                                OneDayData NextD = data[i + 1];
                                if (NextD != null)
                                {
                                    j = NextD.OffsetNum;
                                    while (j < PassedOffsets.Length)
                                    {
                                        dNext = PassedOffsets[j].ChartTo / 10000;
                                        if (j == NextD.OffsetNum + NextD.NumOffsets - 1)
                                            if (PassedOffsets[j].EndDay)
                                                break;
                                        j++;
                                    }
                                }
                            }


                        StartPos = XAxis.CalcXPosValue(dStart) + 1;
                        EndPos = XAxis.CalcXPosValue(dEnd);
                        if (dNext != 0)
                            NextPos = XAxis.CalcXPosValue(dNext);
                    }
                    else
                    {
                        // Candle axis: the span starts 0.49 candle before the first candle. The
                        // end starts at the axis maximum and follows the EndCandle of each offset
                        // that has one, with the same stop rule. A span reaching past the last
                        // candle is drawn to the chart's right edge.
                        int j = D.OffsetNum;
                        double dStart = PassedOffsets[j].StartCandle - 0.49;
                        double dEnd = XAxis.Maximum;
                        double dNext = 0;
                        while (j < PassedOffsets.Length)
                        {
                            if (PassedOffsets[j].EndCandle >= 0)
                                dEnd = PassedOffsets[j].EndCandle + 0.49;
                            if (j == D.OffsetNum + D.NumOffsets - 1)
                                if (PassedOffsets[j].EndDay)
                                    break;

                            j++;
                        }

                        if (ExtendNextDay)
                            if (i < data.Count - 1)
                            {
                                OneDayData NextD = data[i + 1];
                                // The next period's end continues from the offset after the one
                                // where this bucket's walk stopped.
                                j++;
                                while (j < PassedOffsets.Length)
                                {
                                    if (PassedOffsets[j].EndCandle > 0)
                                        dNext = PassedOffsets[j].EndCandle + 0.49;
                                    if (j == NextD.OffsetNum + NextD.NumOffsets - 1)
                                        if (PassedOffsets[j].EndDay)
                                            break;
                                    j++;
                                }
                            }

                        StartPos = XAxis.CalcXPosValue(dStart) + 1;
                        EndPos = XAxis.CalcXPosValue(dEnd);
                        if (dEnd > PassedCandles.Count - 1)
                            EndPos = CRect.Right;
                        if (dNext != 0)
                            NextPos = XAxis.CalcXPosValue(dNext);
                    }

                    // A period is drawn only if its span or its extension reaches more than 5
                    // pixels past the left edge and it starts more than 5 pixels before the right
                    // edge. The span is then clamped to the chart rectangle.
                    if ((EndPos > CRect.Left + 5) || (NextPos > 0
                         && NextPos > CRect.Left + 5))
                        if (StartPos < CRect.Right - 5)
                        {

                            EndPos = Math.Min(CRect.Right, EndPos);
                            StartPos = Math.Max(CRect.Left, StartPos);

                            if (EndPos < 0)
                                StartPos = EndPos;

                            // RightSide is the far end of the full span, where extension lines
                            // stop. The bars take WidthPer percent of the span, growing right from
                            // StartPos or, with Show on the right, left from EndPos. Example: a
                            // span from 100 to 300 at 70 percent gives bars from 100 to 240, or
                            // from 300 back to 160 with widths negated by mult.
                            RightSide = (ShowOnRight ? StartPos : EndPos);
                            int tmp;
                            if (ShowOnRight)
                            {
                                tmp = Convert.ToInt32(EndPos - (((EndPos - StartPos) * (WidthPer + 0.0)) / 100));
                                StartPos = EndPos;
                                EndPos = tmp;
                            }
                            else
                                EndPos = Convert.ToInt32(StartPos + (((EndPos - StartPos) * (WidthPer + 0.0)) / 100));

                            if (EndPos < 0 && NextPos <= 0) // for negative widths
                                continue;


                            // Each row's pixel band comes from its lower and upper price edges,
                            // and rows more than 10000 pixels off are skipped. The band is ordered
                            // so that height is the top, capped at 12 pixels around its centre,
                            // widened by one pixel on each side when the indicator is selected,
                            // and kept at least 2 pixels tall. Example: edges at 300 and 260
                            // become 274 to 286.
                            for (int j = 0; j < D.numbars; j++)
                            {
                                int y = YAxis.CalcYPosValue(ShouldInvert ? -(D.low + j * D.barheight) : D.low + j * D.barheight);
                                int height;
                                if (ShouldInvert)
                                    height = YAxis.CalcYPosValue(-(D.low + (j + 1) * D.barheight)) - 1;
                                else
                                    height = YAxis.CalcYPosValue(D.low + (j + 1) * D.barheight) + 1;
                                if (Math.Abs(height) > 10000 || Math.Abs(y) > 10000)
                                {
                                    continue;
                                }
                                 if (height > y)
                                {
                                    int swap = height;
                                    height = y;
                                    y = swap;
                                }

                                if (y - height > 12)
                                {
                                    height = (height + y) / 2 - 6;
                                    y = height + 12;
                                }

                                if (Highlighted && Chart_IndSelectThickness)
                                {
                                    height--;
                                    y++;
                                }
                                int x = StartPos;
                                 
                                 int h = Math.Max(2, y - height); 

                                int w = 0;
                                int mult = ShowOnRight ? -1 : 1;
                                // Widths scale each part of a row by maxvol, the largest row
                                // total, so the busiest row fills the bar area. Example: a
                                // 140-pixel bar area, maxvol 1000 and 300 at the bid give 42
                                // pixels. In detailed mode the bid, ask and other parts sit side
                                // by side, each at least 1 pixel even when empty. A zero maxvol
                                // draws no bars.
                                double tVol = D.maxvol;
                                if (tVol != 0)
                                {
                                if (IsDetailed)
                                { 
                                    try
                                    {
                                        w = mult * Math.Max(Convert.ToInt32(Math.Abs(EndPos - StartPos) * D.bids[j] / (tVol)), 1);
                                        g.FillRectangle(BidBrush, x, height, w, h);
                                        DetectRects.Add(MakeRect(x, height, w, h));


                                        x += w;
                                        w = mult * Math.Max(Convert.ToInt32(Math.Abs(EndPos - StartPos) * D.asks[j] / (tVol )), 1);
                                        g.FillRectangle(AskBrush, x, height, w, h);
                                        DetectRects.Add(MakeRect(x, height, w, h));


                                        x += w;
                                    }
                                    catch (Exception ex)
                                    {

                                        // An error while drawing the bid and ask parts is logged
                                        // and ends the whole paint.
                                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                                            $"bar = {j}, D.bids = {D.bids[j]}, D.asks = {D.asks[j]} D.maxvol = {D.maxvol}, origMaxVol={tVol}, ex={ex.Message}", null, ex, "VBPDraw");
                                        MTError.AddError(err);
                                         return;
                                    }                                    
                                }

                                    // In non-detailed mode, other[j, 0] is the row's whole volume.
                                    w = mult * Math.Max(Convert.ToInt32(Math.Abs(EndPos - StartPos) * D.other[j,0] / (tVol)), 1);
                                    DetectRects.Add(MakeRect(x, height, w, h));

                                if (IsDetailed)
                                {                                    
                                    g.FillRectangle(OtherBrush, x, height, w, h);
                                }
                                else
                                {
                                    // Non-detailed rows are coloured by role: median row first,
                                    // then POC row, then range-edge rows, then all others. When
                                    // the median row is also the POC row, a POC band half the
                                    // row's height is drawn over its middle.
                                    if (j == D.midrangebar)
                                    {
                                        if (ColorByTime == 0)
                                            g.FillRectangle(MidBrush, x, height, w, h);
                                        else 
                                        { 
                                            // With a time breakdown, the row is split into
                                            // segments sized by each slot's share of the row
                                            // total. Before-session volume is drawn first, then
                                            // the session slots in time order, then after-session
                                            // volume: t = 1 maps to slot 1, the last t to slot 2,
                                            // and every other t to t + 1. A 2-pixel separator in
                                            // the slot-1 brush follows each segment.
                                            if (Math.Abs(w) > 1)
                                            {
                                                double curw = x;
                                                double thiswidth = D.other[j, 0];
                                                int timenum = D.other.GetLength(1);
                                                for (int t = 1; t < timenum; t++)
                                                {
                                                    int CIndx = (t == 1 ? 1 : t == D.other.GetLength(1) - 1 ? 2 : t + 1);

                                                    if (D.other[j, CIndx] != 0 )
                                                    {
                                                        double thisw = w * D.other[j, CIndx] / (thiswidth + 0.0);
                                                        g.FillRectangle(MidBrushes[CIndx], (int)curw, height, (int)thisw, h);
                                                        g.FillRectangle(MidBrushes[1], (int)(curw + thisw + mult), height, 2, h);
                                                        curw += thisw;
                                                    }
                                                }
                                            }
                                        }
                                        if (j == D.POCbar )
                                        {
                                            g.FillRectangle(POCBrush, x, height + h / 4, w, h / 2);
                                        }
                                    }
                                    else if (j == D.POCbar )
                                    {
                                        if (ColorByTime == 0)
                                            g.FillRectangle(POCBrush, x, height, w, h);
                                        else 
                                        {
                                            // Same time split as the median row, using the POC
                                            // palette.
                                            if (Math.Abs(w) > 1)
                                            {
                                                double curw = x;
                                                double thiswidth = D.other[j, 0];
                                                int timenum = D.other.GetLength(1);
                                                for (int t = 1; t < timenum; t++)
                                                {
                                                    int CIndx = (t == 1 ? 1 : t == D.other.GetLength(1) - 1 ? 2 : t + 1);

                                                    if (D.other[j,CIndx] != 0)
                                                    {
                                                        double thisw = w * D.other[j, CIndx] / (thiswidth + 0.0);
                                                        g.FillRectangle(POCBrushes[CIndx], (int)curw, height, (int)thisw, h);
                                                        g.FillRectangle(POCBrushes[1], (int)(curw + thisw + mult), height, 2, h);
                                                        curw += thisw;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (j == D.hirangebar || j == D.lorangebar)
                                    {
                                        if (ColorByTime == 0)
                                            g.FillRectangle(RangeBrush, x, height, w, h);
                                        else
                                        { 
                                            // Same time split, using the range palette.
                                            if (Math.Abs(w) > 1)
                                            {
                                                double curw = x;
                                                double thiswidth = D.other[j, 0];
                                                int timenum = D.other.GetLength(1);
                                                for (int t = 1; t < timenum; t++)
                                                {
                                                    int CIndx = (t == 1 ? 1 : t == D.other.GetLength(1) - 1 ? 2 : t + 1);

                                                    if (D.other[j, CIndx] != 0)
                                                    {
                                                        double thisw = w * D.other[j , CIndx] / (thiswidth + 0.0);
                                                        g.FillRectangle(RangeBrushes[CIndx], (int)curw, height, (int)thisw, h);
                                                        g.FillRectangle(RangeBrushes[1], (int)(curw + thisw + mult), height, 2, h);
                                                        curw += thisw;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ColorByTime == 0)
                                            g.FillRectangle(OtherBrush, x, height, w, h);
                                        else 
                                        {
                                            // Same time split, using the other-volume palette.
                                            if (Math.Abs(w) > 1)
                                            {
                                                double curw = x;
                                                double thiswidth = D.other[j, 0];
                                                int timenum = D.other.GetLength(1);
                                                for (int t = 1; t < timenum; t++)
                                                {
                                                    int CIndx = (t == 1 ? 1 : t == D.other.GetLength(1) - 1 ? 2 : t + 1);

                                                    if (D.other[j, CIndx] != 0)
                                                    {
                                                        double thisw = w * D.other[j, CIndx] / (thiswidth + 0.0);
                                                        g.FillRectangle(OtherBrushes[CIndx], (int)curw, height, (int)thisw, h);
                                                        g.FillRectangle(OtherBrushes[1], (int)(curw + thisw + mult), height, 2, h);
                                                        curw += thisw;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                 

                                // x ends at the far edge of the row's bars, where the outline and
                                // extension lines start.
                                x += w;
                                }

                                // Median, POC and range-edge rows get outlines and lines. In
                                // detailed mode the outline is a rectangle around the row's drawn
                                // bars. Extension lines run from the bar end to RightSide; with
                                // Extend to Next Period, a dashed piece continues to the next
                                // period's end. Each line is also queued in AfterLines and added
                                // to DetectRects as a 7-pixel strip.
                                if (j == D.midrangebar || j == D.POCbar || j == D.hirangebar
                                    || j == D.lorangebar)
                                {
                                      
                                    bool midline = false;
                                    using (GraphicsPath path = new GraphicsPath())
                                    using (GraphicsPath path2 = new GraphicsPath())
                                    { 
                                        if (IsDetailed)
                                        {
                                            path.AddRectangle(MakeRect(StartPos, height, x - StartPos, h));
                                            path.StartFigure();
                                        }

                                        // Detailed mode and the median row use the highlight pen;
                                        // other marked rows in non-detailed mode use the range
                                        // pen.
                                        Color lc;
                                        float width;
                                        if (IsDetailed || j == D.midrangebar)
                                        {
                                            lc = HighlightPen.Color;
                                            width = HighlightPen.Width;
                                        }
                                        else
                                        {
                                            lc = RangeHighlightPen.Color;
                                            width = RangeHighlightPen.Width;
                                        }

                                        if (ParamValues[ID_ExtendMid].IntValue != 0 && j == D.midrangebar)
                                        {
                                            midline = true;
                                             
                                            path.AddLine(x, (height + y) / 2, RightSide, (height + y) / 2);
                                            AfterLines.Add(new LinesToDrawAfter(x, RightSide, (height + y) / 2, lc, width, 0)); 
                                            DetectRects.Add(MakeRect(x, (height + y) / 2 - 3, RightSide - x, 7)); 

                                            if (ExtendNextDay && NextPos != -1)
                                            {
                                                path2.AddLine(RightSide, (height + y) / 2, NextPos, (height + y) / 2);
                                                AfterLines.Add(new LinesToDrawAfter(RightSide, NextPos, (height + y) / 2, lc, width, 4)); 
                                                DetectRects.Add(MakeRect(RightSide, (height + y) / 2 - 3, NextPos - RightSide, 7)); 
                                            }
                                        }

                                        if (ParamValues[ID_ExtendRange].IntValue != 0)
                                            if (j == D.hirangebar || j == D.lorangebar)
                                            {

                                            path.AddLine(x, (height + y) / 2, RightSide, (height + y) / 2);
                                            AfterLines.Add(new LinesToDrawAfter(x, RightSide, (height + y) / 2, lc, width, 0));
                                            DetectRects.Add(MakeRect(x, (height + y) / 2 - 3, RightSide - x, 7)); 

                                                if (ExtendNextDay && NextPos != -1)
                                                {
                                                    path2.AddLine(RightSide, (height + y) / 2, NextPos, (height + y) / 2);
                                                    AfterLines.Add(new LinesToDrawAfter(RightSide, NextPos, (height + y) / 2, lc, width, 4)); 
                                                    DetectRects.Add(MakeRect(RightSide, (height + y) / 2 - 3, NextPos - RightSide, 7)); 
                                                }
                                            }
                                        if (IsDetailed || j == D.midrangebar)
                                            g.DrawPath(HighlightPen, path);
                                        else
                                            g.DrawPath(RangeHighlightPen, path);

                                        // The continuation is drawn dashed 4 on 4, and the shared
                                        // cached pen is then set back to solid so later solid
                                        // draws are not dashed.
                                        if (path2.PointCount != 0)
                                        {
                                            if (IsDetailed || j == D.midrangebar)
                                            {
                                                HighlightPen.DashPattern = new float[] { 4, 4 };
                                                g.DrawPath(HighlightPen, path2);
                                                HighlightPen.DashStyle = DashStyle.Solid;

                                            }
                                            else
                                            {
                                                RangeHighlightPen.DashPattern = new float[] { 4, 4 };
                                                g.DrawPath(RangeHighlightPen, path2);
                                                RangeHighlightPen.DashStyle = DashStyle.Solid;
                                            }
                                        }
                                    }

                                    // The POC gets its own path and pen. When the median line was
                                    // drawn on the same row, the POC outline is inset and its line
                                    // raised by the highlight width so the two do not overlap. Its
                                    // continuation uses 6-pixel dashes.
                                    if (j == D.POCbar)
                                    {
                                        using (GraphicsPath path = new GraphicsPath())
                                        using (GraphicsPath path2 = new GraphicsPath())
                                        { 
                                            int extraoff = midline ? hw : 0;

                                            if (IsDetailed)
                                            {
                                                path.AddRectangle(MakeRect(StartPos + extraoff, height + extraoff, x - StartPos - extraoff * 2, h - extraoff * 2));
                                                path.StartFigure();
                                            }

                                            if (ParamValues[ID_ExtendPOC].IntValue != 0)
                                                if (j == D.POCbar)
                                                {
                                                    int POCh = (height + y) / 2 - extraoff;
                                                    path.AddLine(x, POCh, RightSide, POCh);
                                                    AfterLines.Add(new LinesToDrawAfter(x, RightSide, POCh, POCPen.Color, POCPen.Width, 0));
                                                    DetectRects.Add(MakeRect(x, POCh - 3, RightSide - x, 7)); 
 
                                                    if (ExtendNextDay && NextPos != -1)
                                                    {
                                                        path2.AddLine(RightSide, POCh, NextPos, POCh);
                                                        AfterLines.Add(new LinesToDrawAfter(RightSide, NextPos, POCh, POCPen.Color, POCPen.Width, 6));
                                                        DetectRects.Add(MakeRect(RightSide, POCh - 3, NextPos - RightSide, 7)); 
                                                    }
                                                }

                                            g.DrawPath(POCPen, path);

                                            if (path2.PointCount != 0)
                                            {
                                                POCPen.DashPattern = new float[] { 6, 6 };
                                                g.DrawPath(POCPen, path2);
                                                POCPen.DashStyle = DashStyle.Solid;
                                            }


                                        } 
                                    }
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // Any other drawing error is logged with the bucket index reached.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                                $"data.Count={data.Count}, day={i}, DetectRects.Count={DetectRects.Count} : {ex.Message}", null, ex, "VBPDraw");
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Widens min and max to include the price range of each bucket whose span overlaps xmin to
        /// xmax. Blank buckets, whose high or low is still 0, are skipped. Since buckets are
        /// chronological, the scan stops at the first one starting after xmax. Spans are found the
        /// same three ways as in drawing, and with ShouldInvert the bounds are negated and swapped.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
           // Skips entirely when either of the two fixed-ID flags checked in drawing is set, or
           // when a third fixed-ID parameter is 0.
           if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return;
           if (ParamValues[100002].IntValue == 0)
                return;
            if (data == null || data.Count == 0)
                return;
            if (period == VbPPeriodType.Visible && periods.Count == 0)
                return;

            try
            {
                // The time-axis case is chosen by comparing xmin with the same threshold that
                // drawing applies to the axis maximum.
                bool maxisbig = xmin > 10000000;

                foreach (OneDayData D in data)
                {

                    if (D == null)
                        continue;
                    if (D.high == 0 || D.low == 0)
                    {
                        continue;
                    }
                    if (!Intraday)
                    {
                        if (period == VbPPeriodType.Visible)
                        {
                            if (ShouldInvert)
                            {
                                min = Math.Min(-D.high, min);
                                max = Math.Max(-D.low, max);
                            }
                            else
                            {
                                min = Math.Min(D.low, min);
                                max = Math.Max(D.high, max);
                            }
                        }
                        else
                        {
                            if (D.endX >= xmin && D.startX <= xmax)
                            {
                                if (ShouldInvert)
                                {
                                    min = Math.Min(-D.high, min);
                                    max = Math.Max(-D.low, max);
                                }
                                else
                                {
                                    min = Math.Min(D.low, min);
                                    max = Math.Max(D.high, max);
                                }
                            }
                            else if (D.startX > xmax)
                            { 
                                break;
                            }
                        }
                    }
                    else if (maxisbig)
                    {
                        double dStart = PassedOffsets[D.OffsetNum].ChartFrom / 10000;
                        double dEnd = 0;
                        int j = D.OffsetNum;
                        while (j < PassedOffsets.Length)
                        {
                            dEnd = PassedOffsets[j].ChartTo / 10000;
                            if (j == D.OffsetNum + D.NumOffsets - 1)
                                if (PassedOffsets[j].EndDay)
                                    break;
                            j++;
                        }
                        if (dEnd >= xmin && dStart <= xmax)
                        {
                            if (ShouldInvert)
                            {
                                min = Math.Min(-D.high, min);
                                max = Math.Max(-D.low, max);
                            }
                            else
                            {
                                min = Math.Min(D.low, min);
                                max = Math.Max(D.high, max);
                            }
                        }
                        else if (dStart > xmax)
                        {
                            break;
                        }
                    }
                    else
                    {
                    int j = D.OffsetNum;
                    double dStart = PassedOffsets[j].StartCandle - 0.49;
                    double dEnd = XAxis.Maximum;
                    while (j < PassedOffsets.Length)
                    {
                        if (PassedOffsets[j].EndCandle > 0)
                            dEnd = PassedOffsets[j].EndCandle + 0.49;
                        if (j == D.OffsetNum + D.NumOffsets - 1)
                            if (PassedOffsets[j].EndDay)
                                break;
                        j++;
                    }
                    if (dEnd >= xmin && dStart <= xmax)
                    {
                        if (ShouldInvert)
                        {
                            min = Math.Min(-D.high, min);
                            max = Math.Max(-D.low, max);
                        }
                        else
                        {
                            min = Math.Min(D.low, min);
                            max = Math.Max(D.high, max);
                        }
                    }
                    else if (dStart > xmax)
                    { 
                        break;
                    }
                }
                }

                
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                    $"{ex.Message}", null, ex, "VBMinMax");
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Returns the number of columns in OneDayData.other. With no time breakdown this is 1.
        /// Otherwise the session length in ticks, plus a day when the session wraps past midnight,
        /// is split into ColorByTime-minute slots rounded up, and three columns are added for the
        /// total and the before and after edges. Example: a 390-minute session with 30-minute slots
        /// gives 13 + 3 = 16. It also stores the bounds and slot length that ColorSlot reads.
        /// </summary>
        protected int SlotsForTF(TimeFrame TF)
        {
            if (ColorByTime == 0)
                return 1;

            sStart = TF.Session.UTCStart.Ticks;
            sEnd = TF.Session.UTCEnd.Ticks;
            if (sEnd < sStart)
                sEnd += 24L * TimeSpan.TicksPerHour;

            TicksPerSlot = ColorByTime * TimeSpan.TicksPerMinute;
            int numslots = Convert.ToInt32((sEnd - sStart - 1) / TicksPerSlot + 1);
            numslots += 3; // 1 for base, 1 for front edge, 1 for back edge;
            return numslots;
        }

        /// <summary>
        /// Maps a tick time to its column: 0 with no breakdown, 1 before the offset's session
        /// start, 2 after its end, and otherwise 3 plus the whole slots since the start. Example: a
        /// 9:30 start, 30-minute slots and a tick at 10:45 give 75 / 30 = 2, so column 5. Values
        /// past the last column are clamped by OneDayData.Add.
        /// </summary>
        protected int ColorSlot(int OffNum, long timestamp)
        {
            if (ColorByTime == 0)
                return 0;

            TimeOffset offset = PassedOffsets[OffNum];

            if (timestamp < offset.OrigSessionStart)
                return 1;
            if (timestamp > offset.OrigSessionEnd)
                return 2;

            int j = Convert.ToInt32((timestamp - offset.OrigSessionStart) / TicksPerSlot);

            return j + 3;
        }

        /// <summary>
        /// On intraday charts, a full pass reloads the time frame. A full pass is also forced when
        /// the newest offset's day high or low moves beyond the newest bucket's bounds, since rows
        /// are laid out once per bucket. After the base pass, the marked rows are recomputed for
        /// every bucket on a full pass, or only for the newest otherwise, and the output values are
        /// taken from the newest bucket.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            if (Intraday)
            {
                if (FullRecalc)
                {
                    TF = PRIRONOR.Shared.MTUtil.GetTimeFrameOrDefault(PassedSymbolTimeFrameID);
                }
                int num = PassedOffsets.Length;
                // No offsets means nothing to lay out; lastHigh and lastLow stay as they were.
                if (num == 0)
                    return;

                if (PassedOffsets[num - 1].DayHigh > lastHigh
                    || PassedOffsets[num - 1].DayLow < lastLow)
                    FullRecalc = true;
            }

            BaseRecalculate(candles, interval, series, FullRecalc);

            if (data == null || data.Count == 0)
                return;
            if (data[data.Count - 1] == null)
                return;
            lastHigh = data[data.Count - 1].high;
            lastLow = data[data.Count - 1].low;

            if (FullRecalc)
            {
                // got to recalc every day's range
                foreach (OneDayData d in data)
                    if (d != null)
                        d.RecalcRanges();
            }
            else
            {
                data[data.Count - 1].RecalcRanges();
            }

            lastmin = BottomMin;
            lastmax = BottomMax;

            if (data == null || data.Count == 0)
            {
                ValueToShow = null;
                return;
            }

            // for output values
            if (ParamValues[ID_ExtendMid].IntValue != 0)
            {
                OneDayData d = data[data.Count - 1];
                // Output prices are row centres: low + (row + 0.5) * barheight. Example: low 100,
                // height 0.25 and row 6 give 101.625. Inverted charts store negated prices, so the
                // value is negated back. A disabled option outputs 0.
                ValueToShow[2] = (ShouldInvert ? -(d.low + (d.midrangebar + 0.5) * d.barheight) : d.low + (d.midrangebar + 0.5) * d.barheight);
                ColorForValueToShow[2] = ID_HighlightColor; 
            }
            else
            {
                ValueToShow[2] = 0;
            }

            if (ParamValues[ID_ExtendPOC].IntValue != 0)
            {
                OneDayData d = data[data.Count - 1];
                ValueToShow[3] = (ShouldInvert ? -(d.low + (d.POCbar + 0.5) * d.barheight) : d.low + (d.POCbar + 0.5) * d.barheight);
                ColorForValueToShow[3] = ID_POCHighlightColor;
            }
            else
            {
                ValueToShow[3] = 0;
            }

            if (ParamValues[ID_ExtendRange].IntValue != 0)
            {
                OneDayData d = data[data.Count - 1];
                ValueToShow[0] = (ShouldInvert ? -(d.low + (d.hirangebar + 0.5) * d.barheight) : d.low + (d.hirangebar + 0.5) * d.barheight);
                ValueToShow[1] = (ShouldInvert ? -(d.low + (d.lorangebar + 0.5) * d.barheight) : d.low + (d.lorangebar + 0.5) * d.barheight);
                // Both range values share one colour ID: the highlight colour in detailed mode,
                // the range colour otherwise.
                if (IsDetailed)
                    ColorForValueToShow[0] = ID_HighlightColor;
                else
                    ColorForValueToShow[0] = ID_RangeHighlightColor;
                ColorForValueToShow[1] = ColorForValueToShow[0];
            }
            else
            {
                ValueToShow[0] = 0;
                ValueToShow[1] = 0;
            }


        }

        /// <summary>
        /// Returns the four row-centre prices of the newest bucket whatever XCoord is, in TopRange,
        /// BotRange, Mid, POC order and without the negation applied to ValueToShow. Entries keep
        /// their default values when there is no bucket.
        /// </summary>
        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            Indicator.TraceValue[] ret = new TraceValue[4];
            if (data != null && data.Count > 0)
            {
                OneDayData d = data[data.Count - 1];
                if (d != null)
                {
                    ret[0].value = (d.low + (d.hirangebar + 0.5) * d.barheight);
                    ret[1].value = (d.low + (d.lorangebar + 0.5) * d.barheight);
                    ret[2].value = (d.low + (d.midrangebar + 0.5) * d.barheight);
                    ret[3].value = (d.low + (d.POCbar + 0.5) * d.barheight);
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the chosen period code to a negative count that grows in size with the period
        /// length. An unlisted code gives -2 and a missing parameter gives -1. Example: 1 week
        /// returns -6.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            if (ParamValues[ID_IntradayPeriod] == null)
                return -1;

            switch(ParamValues[ID_IntradayPeriod].IntValue)
            {
                case Period_day1:
                    return -2;
                case Period_day2:
                    return -2;
                case Period_day3:
                    return -3;
                case Period_day4:
                    return -4;
                case Period_day5:
                    return -5;
                case Period_day10:
                    return -11;
                case Period_week:
                    return -6;
                case Period_week2:
                    return -11;
                case Period_month:
                    return -22;
                case Period_month2:
                    return -44;
                case Period_quarter:
                    return -66;
                case Period_optexp:
                    return -24;
            }
            return -2;
        }
    }
}
