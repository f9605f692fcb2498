/*
 * Builds a running buy-minus-sell volume total from intraday tick data and draws it as candles in
 * a lower chart pane. DoCalcAndPlaceValue walks each chart candle's ticks and checks every trade
 * that passes the size filter against the previous tick's bid and ask. It carries the running
 * total in CurrentState from one candle to the next. For each candle it stores the starting total,
 * the extremes and the ending total in HACandles, and sends an exponential moving average of the
 * ending total to the FastLine series. GetMinMaxY, GetTraceValues and DrawCustomAfterSeries look
 * candles up in HACandles by x coordinate with binary search, so the list must stay in ascending
 * xVal order, and SetValues must run before calculation to fill the filter limits, EmaMult and the
 * EMA series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// The static ...REF members describe the indicator for registration; per-instance results live
    /// in CurrentState and the HACandles list.
    /// </summary>
    [Serializable]
    public class Ind_CumulativeDelta : Indicator
    {
        /// <summary>
        /// Parameter IDs used as keys into ParamValues; the color IDs are also what Recalculate
        /// places in ColorForValueToShow.
        /// </summary>
        public const int ID_ShowEMA = 1;
        public const int ID_Period = 2;
        public const int ID_MinTrade = 3;
        public const int ID_MaxTrade = 4;
        public const int ID_AtBidAsk = 6;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorEMA = 100202;

        /// <summary>
        /// Line series for the moving average, taken from PassedSeries[0] in SetValues.
        /// </summary>
        FastLine EMA;
        bool AtBidAsk;
        bool ShowEMA;
        /// <summary>
        /// True when the colors were blended toward the background for the main chart; passed on to
        /// the EMA line's style.
        /// </summary>
        bool Faded;
        Color ColorUp;
        Color ColorDown;

        /// <summary>
        /// Snapshot of CurrentState written by SaveState and read back by RestoreState.
        /// </summary>
        State SavedState;


        /// <summary>
        /// One stored candle of the running total: Open is the total carried in from the previous
        /// candle, High and Low are the extremes reached while adding this candle's trades, Close
        /// is the total after them, and xVal is the chart x coordinate.
        /// </summary>
        private struct HACandle
        {
            public double xVal;
            public double Open;
            public double High;
            public double Low;
            public double Close;

            public HACandle(double _x, double _open, double _high, double _low, double _close)
            {
                xVal = _x;
                Open = _open;
                High = _high;
                Low = _low;
                Close = _close;
            }
        }

        /// <summary>
        /// Orders candles by xVal only, so BinarySearch can be given a probe candle whose other
        /// fields are zero.
        /// </summary>
        private class HACandleComparer : IComparer<HACandle>
        {
            public int Compare(HACandle left, HACandle right)
            {
                return left.xVal.CompareTo(right.xVal);
            }
        }

        /// <summary>
        /// Values carried from candle to candle; as a struct it is copied field by field when
        /// SaveState and RestoreState assign it.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            /// <summary>
            /// Running total at the end of the previous processed candle, which becomes the next
            /// candle's Open.
            /// </summary>
            public double PrevVol;
            /// <summary>
            /// Index of the current segment in PassedOffsets.
            /// </summary>
            public int OffNum;
            /// <summary>
            /// Last tick seen, including size-filtered ones; its Bid and Ask are used to judge the
            /// next trade.
            /// </summary>
            public TickQuote PrevTick;
        }

        State CurrentState;

        /// <summary>
        /// Trade size limits set in SetValues; a MaxTrade of 0 means there is no upper limit.
        /// </summary>
        long MinTrade, MaxTrade;

        /// <summary>
        /// Registration metadata; ValueSeries gives the series index for each entry of ValueNames.
        /// </summary>
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Ifh = new IndFileHeader();

                Ifh.ID = "CDelta";
                Ifh.Name = "Cumulative Delta";
                Ifh.ShortName = "CDelta";
                Ifh.CompiledType = typeof(Ind_CumulativeDelta);
                Ifh.Version = new System.Version(1, 0, 0, 0);

                Ifh.ValueNames = new List<string>() { "EMA", "Value" };
                Ifh.ValueSeries = new List<int>() { 0, 1 };

                Ifh.Description = "Accumulates the difference betweem the volume of trades that executed at ask (presumably buys)" +
                                    " and at bid (presumably sells).";

                return Ifh;
            }
        }


        /// <summary>
        /// Intraday only, which matches DoCalcAndPlaceValue: it computes nothing outside intraday
        /// mode.
        /// </summary>
        static public IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.IntradayOnly; }
        }

        static public IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        /// <summary>
        /// Declares the parameters: an EMA period from 1 to 5000 with default 20, and trade size
        /// limits from 0 to 100000000 in steps of 100. Also adds one line series for the EMA,
        /// creates two slots for the values shown on screen, and requests tick data, which
        /// DoCalcAndPlaceValue reads through VTicks.
        /// </summary>
        public Ind_CumulativeDelta()
        {
            IndComboItem[] LineStyles = new IndComboItem[2]
            {
                new IndComboItem(0,"Percent"),
                new IndComboItem(1,"Absolute")
            };

            IndParamCollection Pars = new IndParamCollection();

            Pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowEMA, "Show EMA", 0, false));
            Pars.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "EMA Period", 1.0, 5000.0, 20.0, 1.0, "12345678"));

            Pars.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0.0, 100000000.0, 0.0, 100.0, "12345678"));
            Pars.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0.0, 100000000.0, 0.0, 100.0, "12345678"));
            Pars.Add(IndParamDef.NewCheckBoxParam(ID_AtBidAsk, "Only exactly at Bid or Ask", 0));

            Pars.Add(IndParamDef.NewColorParam(ID_ColorUp, "Positive", new MTColor(MTColor.ID_Positive), false));
            Pars.Add(IndParamDef.NewColorParam(ID_ColorDown, "Negative", new MTColor(MTColor.ID_Negative), false));
            Pars.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorEMA, "EMA", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = Pars;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

            NeedsTickData = true;
        }

        /// <summary>
        /// Builds the name from the size filter and, only when the EMA is shown, from its period; a
        /// 100 to 500 filter with period 20 gives CDelta(100-500,20), and no filter with the EMA
        /// hidden gives plain CDelta.
        /// </summary>
        public override string LongNameWithParams
        {
            get
            {
                string ts = Tradestring();
                string ps = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
                if (String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return "CDelta";
                else if (String.IsNullOrEmpty(ts) && !String.IsNullOrEmpty(ps))
                    return String.Format("CDelta({0})", ps);
                else if (!String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return String.Format("CDelta({0})", ts);
                else
                    return String.Format("CDelta({0},{1})", ts, ps);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                string ts = Tradestring();
                string ps = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
                if (String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return "^^CDlt";
                else if (String.IsNullOrEmpty(ts) && !String.IsNullOrEmpty(ps))
                    return String.Format("^^CDlt({0})", ps);
                else if (!String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return String.Format("^^CDlt({0})", ts);
                else
                    return String.Format("^^CDlt({0},{1})", ts, ps);
            }
        }

        /// <summary>
        /// Describes the size filter, where 0 leaves that side open: min 0 and max 500 gives
        /// &lt;=500, min 100 and max 0 gives &gt;=100, both set gives 100-500, and both 0 gives an
        /// empty string.
        /// </summary>
        public string Tradestring()
        {
            int min = ParamValues[ID_MinTrade].IntValue;
            int max = ParamValues[ID_MaxTrade].IntValue;
            if (min == 0 && max != 0)
                return String.Format("<={0}", max);
            else if (max == 0 && min != 0)
                return String.Format(">={0}", min);
            else if (max != 0 && min != 0)
                return String.Format("{0}-{1}", min, max);
            else
                return "";
        }

        /// <summary>
        /// Draws the legend sample as two 2-pixel bars inset 3 pixels from the top and bottom of R,
        /// positive color above and negative color below.
        /// </summary>
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;

            int yoffs = 3;
            g.Brush.Color = ParamValues[ID_ColorUp].ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + yoffs, R.Right, R.Top + 2 + yoffs);

            g.Brush.Color = ParamValues[ID_ColorDown].ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - yoffs, R.Right, R.Bottom - yoffs);
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return "";
        }

        /// <summary>
        /// Copies parameters into fields before calculation. EmaMult is the usual 2/(N+1) smoothing
        /// factor: period 20 gives 2/21, about 0.095, so each candle moves the average about 9.5
        /// percent of the way toward the new total.
        /// </summary>
        protected override void SetValues()
        {
            MinTrade = ParamValues[ID_MinTrade].LongValue;
            MaxTrade = ParamValues[ID_MaxTrade].LongValue;

            EmaMult = 2.0 / (ParamValues[ID_Period].IntValue + 1.0);
            ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
            AtBidAsk = ParamValues[ID_AtBidAsk].IntValue == 1;


            string csid = "DEFAULT";

            // Without a Parent the color set cannot be resolved, so ColorUp and ColorDown keep
            // their earlier values.
            if (Parent != null)
            {
                csid = Parent.ColorSetID;
                ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(csid);
                ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(csid);
            }

            Faded = false;

            // On the main chart both colors are blended 50 percent toward the background color,
            // and Faded makes the EMA line style follow suit.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorUp = ColorUp.Fade(ChartColors.Back1, 0.50);
                ColorDown = ColorDown.Fade(ChartColors.Back1, 0.50);
                Faded = true;
            }

            EMA = (FastLine)PassedSeries[0];
            SetColorThicknessStyle(EMA, ID_ColorEMA, Faded);
            // The EMA is always calculated; ShowEMA only controls whether the series is hidden.
            EMA.HiddenByIndividualIndicator = !ShowEMA;

        }

        /// <summary>
        /// Resets the running total, the EMA, the segment index and the previous quote, and empties
        /// HACandles so the next full pass rebuilds every candle.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.PrevVol = 0.0;
            CurrentState.OffNum = 0;
            CurrentState.PrevTick = new TickQuote();

            HACandles.Clear();
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Warm-up bar count derived from the EMA period through AdjustForEMA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        /// <summary>
        /// Smoothing factor set in SetValues; while it is 0 the EMA update leaves lastEMA at its
        /// seed.
        /// </summary>
        double EmaMult = 0;

        /// <summary>
        /// Running-total candles in ascending xVal order; the binary searches in GetTraceValues and
        /// FindNewFirstPoint depend on this order.
        /// </summary>
        List<HACandle> HACandles = new List<HACandle>();

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
                                                        bool onCandle, bool FullRecalc)
        {
            // A full pass that begins with no stored candles starts from a cleared state; a full
            // pass with candles already stored keeps the current state.
            if (FullRecalc && HACandles.Count == 0)
            {
                ClearState();
            }

            if (Intraday)
            {
                // Without tick data nothing is computed and no point is placed for this candle.
                if (VTicks == null)
                    return;

                // Timestamp is in milliseconds, so multiplying by TicksPerMillisecond (10,000)
                // puts it in TimeSpan ticks before comparing with ChartTo; for example 1,500 ms
                // becomes 15,000,000. The loop steps past every segment the candle has reached,
                // possibly several at once.
                while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * TimeSpan.TicksPerMillisecond >= PassedOffsets[CurrentState.OffNum].ChartTo)
                {
                    CurrentState.OffNum++;
                    // Entering a segment flagged StartDay restarts the running total at 0; other
                    // segment changes keep it.
                    if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
                    {
                        CurrentState.PrevVol = 0;
                    }

                    // Zeroing the previous quote leaves the first trade of the new segment
                    // unclassified, because the check below skips a quote whose Bid equals its
                    // Ask.
                    CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0f;
                }

                TickQuote t = new TickQuote();

                double vol = 0.0;
                double maxvol = 0.0;
                double minvol = 0.0;
                double xvol = 0.0;

                // vol keeps the candle's opening total while volx accumulates. maxvol, minvol and
                // xvol also start at the opening total, so a candle with no qualifying trades is
                // flat at the carried total.
                vol = CurrentState.PrevVol;
                double volx = vol;
                maxvol = vol;
                minvol = vol;
                xvol = vol;

                for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                {
                    t = VTicks[i];
                    // Filtered or deleted ticks are skipped without becoming PrevTick.
                    if (t.IsFilteredOrDeleted)
                        continue;


                    double curtradevol = (double)t.Volume;

                    // Trades outside the size limits add nothing but still become PrevTick, so the
                    // next trade is judged against the latest quote. With MinTrade 100 and
                    // MaxTrade 0, a 50-lot trade is dropped and any trade of 100 or more is kept.
                    if (curtradevol < MinTrade || (MaxTrade != 0 && curtradevol > MaxTrade))
                    {
                        CurrentState.PrevTick = t;
                        continue;
                    }

                    double currentbuys = 0.0;
                    double currentsells = 0.0;

                    // A trade is classified only when the previous quote's Bid differs from its
                    // Ask, which also excludes the zeroed quote left after a segment change.
                    if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
                    {

                        // Strict mode counts only trades at exactly the prior bid (a sell) or the
                        // prior ask (a buy); trades between them count as neither.
                        if (AtBidAsk)
                        {
                            if (CurrentState.PrevTick.Bid != 0.0f && t.Price == CurrentState.PrevTick.Bid)
                                currentsells = curtradevol;
                            if (CurrentState.PrevTick.Ask != 0.0f && t.Price == CurrentState.PrevTick.Ask)
                                currentbuys = curtradevol;
                        }
                        else
                        {
                            // Loose mode also counts trades through the quote. With a prior bid of
                            // 100.00 and ask of 100.25, a trade at 100.25 or higher is a buy, one
                            // at 100.00 or lower is a sell, and one at 100.10 is neither. A bid or
                            // ask of 0 is treated as missing.
                            if (CurrentState.PrevTick.Bid != 0.0f && t.Price <= CurrentState.PrevTick.Bid)
                                currentsells = curtradevol;
                            if (CurrentState.PrevTick.Ask != 0.0f && t.Price >= CurrentState.PrevTick.Ask)
                                currentbuys = curtradevol;
                        }
                    }

                    // Example: an opening total of 500, then a 200-lot buy and a 50-lot sell,
                    // gives totals of 700 and then 650, so the candle becomes Open 500, High 700,
                    // Low 500, Close 650.
                    volx += currentbuys;
                    volx -= currentsells;
                    xvol = volx;
                    maxvol = Math.Max(maxvol, xvol);
                    minvol = Math.Min(minvol, xvol);
                    CurrentState.PrevTick = t;
                }

                // Carries the closing total into the next candle.
                CurrentState.PrevVol = xvol;

                // On a full pass with an empty EMA series, the average is seeded with the first
                // total instead of being blended up from 0.
                if (FullRecalc && EMA.XValues.Count == 0)
                {
                    // 1-st value
                    CurrentState.lastEMA = xvol;
                }
                else
                {
                    //// Perform EMA calculation in normal cyrcumstances
                    CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (xvol - CurrentState.lastEMA);
                }

                // Only on-candle calls store a candle and an EMA point; other calls step
                // seriesIndex back by one.
                if (onCandle)
                {
                    // When seriesIndex already lies inside the list, the latest candle is being
                    // recalculated and its entry is replaced; otherwise a new candle is appended.
                    // Either way the list stays in x order as long as candles arrive in x order.
                    if (seriesIndex < HACandles.Count)
                    {
                        HACandles[HACandles.Count - 1] = new HACandle(xCoord, vol, maxvol, minvol, xvol);
                    }
                    else
                        HACandles.Add(new HACandle(xCoord, vol, maxvol, minvol, xvol));

                    SetLinePoint(EMA, xCoord, CurrentState.lastEMA);
                }
                else
                    seriesIndex--;
            }
        }

        /// <summary>
        /// Returns the closing total of the candle at XCoord in both slots, or null when no candles
        /// are stored. The color comes from colorpos and colorneg, which DrawCustomAfterSeries
        /// sets, so it is Color.Empty before the first draw; here a flat candle counts as positive.
        /// </summary>
        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            if (HACandles == null || HACandles.Count == 0)
                return null;

            TraceValue[] res = new TraceValue[2];

            int resindex = HACandles.BinarySearch(new HACandle(XCoord, 0, 0, 0, 0), new HACandleComparer());

            // On a miss, ~resindex is the insertion point, clamped to the last candle, and a
            // neighbor within 0.001 is then preferred. With xVals 10, 20 and 30, XCoord 19.9995
            // lands on 20 within tolerance, XCoord 25 matches no neighbor and uses the candle at
            // 30, and XCoord 35 is clamped to 30.
            if (resindex < 0)
            {
                resindex = Math.Min(~resindex, HACandles.Count - 1);

                if (Math.Abs(HACandles[resindex].xVal - XCoord) < 0.001)
                {
                    // exact comparison is producing some ocasional inconsistencies
                }
                else if (resindex < HACandles.Count - 1 && Math.Abs(HACandles[resindex + 1].xVal - XCoord) < 0.001)
                    resindex++;
                else if (resindex > 0 && Math.Abs(HACandles[resindex - 1].xVal - XCoord) < 0.001)
                    resindex--;
            }

            res[0].value = HACandles[resindex].Close;
            Color candlecolor = (HACandles[resindex].Open <= HACandles[resindex].Close) ? colorpos : colorneg;
            res[0].color = candlecolor;

            res[1] = res[0];

            return res;
        }

        /// <summary>
        /// Returns the index of the first candle with xVal at or after xMin, clamped to the last
        /// candle; on an empty list it returns -1, which stops the callers' i &gt;= 0 loop checks.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            int startindex = HACandles.BinarySearch(new HACandle(xMin, 0, 0, 0, 0), new HACandleComparer());
            if (startindex < 0)
                startindex = ~startindex;
            if (startindex >= HACandles.Count)
                startindex = HACandles.Count - 1;

            return startindex;
        }

        /// <summary>
        /// Cache kept by DrawCustomAfterSeries: the axis range, first index and candle count from
        /// the last draw.
        /// </summary>
        double prevxMin = 0, prevxMax = 0;
        int prevFirst = 0;
        int prevNumCandles = 0;

        /// <summary>
        /// Widens min and max with the Low and High of each candle, starting at the first candle at
        /// or after xmin and going up to xmax. With ShouldInvert the values are negated, so the
        /// negated High becomes the lower bound and the negated Low the upper one.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            int i = 0;

            try
            {
                i = FindNewFirstPoint(xmin);

                while (i >= 0 && i < HACandles.Count && HACandles[i].xVal <= xmax)
                {
                    double y = ShouldInvert ? -HACandles[i].High : HACandles[i].Low;

                    min = Math.Min(min, y);

                    y = ShouldInvert ? -HACandles[i].Low : HACandles[i].High;

                    max = Math.Max(max, y);

                    i++;
                }
            }
            catch (Exception E)
            {
                // An index past the end returns quietly; any other failure is logged and rethrown
                // with its original stack trace.
                if (i >= HACandles.Count)
                    return;                  // this commonly happens regardless and is harmless

                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser
                                                        , null, null, E, "SmHA: " + E.Message + " | " + string.Format("index={0}, dots.Count={1}", i, HACandles.Count));
                MTError.AddError(err);
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(E).Throw();
            }
        }




        /// <summary>
        /// Candle colors chosen in DrawCustomAfterSeries and reused by GetTraceValues.
        /// </summary>
        Color colorneg = Color.Empty;
        Color colorpos = Color.Empty;

        /// <summary>
        /// Draws each stored candle in the visible x range as a body from Open to Close, with thin
        /// wicks to High and Low, and records a hit rectangle for each drawn candle. It always
        /// returns false; errors are logged and not rethrown.
        /// </summary>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            int procStart = 0;
            int procEnd = 0;

            DetectRects.Clear();
            DetectRectLayer = Indicator.Layer.Shape;

            try
            {
                // If either of these boolean parameters is set, nothing is drawn.
                if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                    return false;

                if (HACandles == null)
                    return false;

                double xmin = XAxis.Minimum;
                double xmax = XAxis.Maximum;

                // When the axis range and the candle count match the last draw, the cached first
                // index is reused and the binary search is skipped.
                if (xmin == prevxMin && xmax == prevxMax && prevNumCandles == HACandles.Count)
                    procStart = prevFirst;
                else
                    procStart = FindNewFirstPoint(xmin);

                prevxMax = xmax;
                prevxMin = xmin;
                prevNumCandles = HACandles.Count;
                prevFirst = procStart;


                // cw3 is CandleWidth/3 clamped to 1..12, and bodies span cx-cw3 to cx+cw3+1. cw2
                // is 1 once cw3 exceeds 5, otherwise 0, and wicks span cx-cw2 to cx+cw2+1. For
                // example, CandleWidth 9 gives cw3 3 and cw2 0, so the body runs from cx-3 to
                // cx+4. Highlighting widens only the body, because cw2 is fixed first.
                int cw3 = Math.Max(Math.Min(CandleWidth / 3, 12), 1);
                int cw = Math.Max(Math.Min(CandleWidth, 12), 4);
                int cw2 = cw3 > 5 ? 1 : 0;
                if (Highlighted && Indicator.Chart_IndSelectThickness) cw3++;

                // In highlight mode a single selection color is used for both directions.
                if (UseColorHighlightBarsAndShapes)
                    colorneg = SettingsSelectedColor;
                else
                {
                    colorneg = ParamValues[ID_ColorDown].ColorValue.GetColor(Parent.ColorSetID);
                }

                if (UseColorHighlightBarsAndShapes)
                    colorpos = SettingsSelectedColor;
                else
                {
                    colorpos = ParamValues[ID_ColorUp].ColorValue.GetColor(Parent.ColorSetID);
                }

                // procStart is -1 on an empty list; clamping it to 0 lets the loop condition end
                // the loop at once.
                procEnd = Math.Max(procStart, 0);
                int prevcx = -10;

                while (procEnd >= 0 && procEnd < HACandles.Count && HACandles[procEnd].xVal <= xmax)
                {
                    int cx = XAxis.CalcXPosValue(HACandles[procEnd].xVal);
                    int chigh = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[procEnd].High : HACandles[procEnd].High);
                    int clow = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[procEnd].Low : HACandles[procEnd].Low);

                    // A candle that lands on the same pixel column as the previous one is not
                    // drawn again and gets no hit rectangle.
                    if (cx != prevcx)
                    {
                        int cy1 = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[procEnd].Open : HACandles[procEnd].Open);
                        int cy2 = YAxis.CalcYPosValue(ShouldInvert ? -HACandles[procEnd].Close : HACandles[procEnd].Close);
                        // A flat candle, with Open equal to Close, takes the negative color here.
                        DrawRectangle(g, HACandles[procEnd].Open < HACandles[procEnd].Close ? colorpos : colorneg,
                                         cx - cw3, Math.Min(cy1, cy2), cx + cw3 + 1, Math.Max(cy1, cy2) + 1);

                        // Screen y grows downward, so the larger body edge is the bottom; a lower
                        // wick is drawn only when Low maps to a different pixel.
                        int headdn = Math.Max(cy1, cy2);
                        if (headdn != clow)                              // if this time there is a tail below
                        {
                            DrawRectangle(g, HACandles[procEnd].Open < HACandles[procEnd].Close ? colorpos : colorneg,
                                         cx - cw2, clow, cx + cw2 + 1, headdn);
                            DrawRectangle(g, HACandles[procEnd].Open < HACandles[procEnd].Close ? colorpos : colorneg,
                                         cx - cw2, clow, cx + cw2 + 1, headdn);
                        }

                        // Likewise the smaller y is the body top, and an upper wick is drawn only
                        // when High maps to a different pixel.
                        int headup = Math.Min(cy1, cy2);
                        if (headup != chigh)                              // if this time there is a tail above
                        {
                            DrawRectangle(g, HACandles[procEnd].Open < HACandles[procEnd].Close ? colorpos : colorneg,
                                         cx - cw2, chigh, cx + cw2 + 1, headup);
                            DrawRectangle(g, HACandles[procEnd].Open < HACandles[procEnd].Close ? colorpos : colorneg,
                                         cx - cw2, chigh, cx + cw2 + 1, headup);
                        }

                        // Highlighting extension
                        DetectRects.Add(new Rectangle(cx - cw3, chigh, cw3 * 2, clow - chigh));
                    }

                    prevcx = cx;

                    procEnd++;
                }

                g.Pen.Width = 1;
            }
            catch (Exception E)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser
                                                        , null, null, E, "PSAR Draw: " + E.Message + " | " + string.Format("index={0}, dots.Count={1}", procEnd, HACandles.Count));
                MTError.AddError(err);
            }

            return false;
        }




        /// <summary>
        /// After the base recalculation, publishes the last y value of each visible, non-empty
        /// series for display, or double.MinValue when there is none; slot 0 is colored by its sign
        /// and slot 1 with the EMA color.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = series.Count > 0 && series[0].Visible && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : double.MinValue;
            ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorUp : ID_ColorDown;
            ValueToShow[1] = series.Count > 1 && series[1].Visible && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : double.MinValue;
            ColorForValueToShow[1] = ID_ColorEMA;
        }
    }
}
