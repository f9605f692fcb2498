/*
 * Computes, from intraday tick data, each chart candle's buy volume minus its sell volume and
 * plots it as a bar colored by sign, with an exponential moving average of these deltas on a line
 * series. DoCalcAndPlaceValue checks each trade that passes the size filter against the previous
 * tick's bid and ask, using the same rules as Ind_CumulativeDelta, but every candle starts from
 * zero. From one candle to the next, CurrentState carries the EMA, the segment index into
 * PassedOffsets and the previous quote. SetValues must run first to set the filter limits, the
 * smoothing factor and both series references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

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
    /// The static ...REF members describe the indicator for registration; series 0 holds the delta
    /// bars and series 1 the EMA line.
    /// </summary>
    [Serializable]
    public class Ind_Delta : Indicator
    {
        public const int ID_ShowEMA = 1;
        public const int ID_Period = 2;
        public const int ID_MinTrade = 3;
        public const int ID_MaxTrade = 4;
        public const int ID_AtBidAsk = 6;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorEMA = 100202;

        /// <summary>
        /// Delta bars from PassedSeries[0] and the EMA line from PassedSeries[1], both assigned in
        /// SetValues.
        /// </summary>
        Bar Bars;
        FastLine EMA;
        bool AtBidAsk;
        bool ShowEMA;
        bool Faded;
        Color ColorUp;
        Color ColorDown;

        /// <summary>
        /// Snapshot of CurrentState written by SaveState and read back by RestoreState.
        /// </summary>
        State SavedState;

        /// <summary>
        /// lastEMA is the running average, OffNum is the current PassedOffsets segment, and
        /// PrevTick is the quote used to judge the next trade.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            public double PrevVol;
            public int OffNum;
            public TickQuote PrevTick;
        }

        State CurrentState;

        /// <summary>
        /// A MaxTrade of 0 turns off the upper size limit.
        /// </summary>
        long MinTrade, MaxTrade;

        /// <summary>
        /// ValueNames lists Value and then EMA, and ValueSeries maps them to series 0 and series 1.
        /// </summary>
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Ifh = new IndFileHeader();

                Ifh.ID = "Delta";
                Ifh.Name = "Delta";
                Ifh.ShortName = "Delta";
                Ifh.CompiledType = typeof(Ind_Delta);
                Ifh.Version = new System.Version(1, 0, 0, 0);

                Ifh.ValueNames = new List<string>() { "Value", "EMA" };
                Ifh.ValueSeries = new List<int>() { 0, 1 };

                Ifh.Description = "Shows the difference betweem the volume of trades that executed at ask (presumably buys)" +
                                    " and at bid (presumably sells).";

                return Ifh;
            }
        }


        static public IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.IntradayOnly; }
        }

        static public IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        /// <summary>
        /// Declares the same parameters as the cumulative indicator, a bar series for the delta and
        /// a line series for the EMA, plus two display slots, and requests tick data.
        /// </summary>
        public Ind_Delta()
        {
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

            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

            NeedsTickData = true;
        }

        /// <summary>
        /// Example: a size filter of &gt;=100 with the EMA shown at period 20 gives
        /// Delta(&gt;=100,20).
        /// </summary>
        public override string LongNameWithParams
        {
            get
            {
                string ts = Tradestring();
                string ps = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
                if (String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return "Delta";
                else if (String.IsNullOrEmpty(ts) && !String.IsNullOrEmpty(ps))
                    return String.Format("Delta({0})", ps);
                else if (!String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return String.Format("Delta({0})", ts);
                else
                    return String.Format("Delta({0},{1})", ts, ps);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                string ts = Tradestring();
                string ps = ParamValues[ID_ShowEMA].IntValue == 0 ? "" : ParamValues[ID_Period].IntValue.ToString();
                if (String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return "^^Dlt";
                else if (String.IsNullOrEmpty(ts) && !String.IsNullOrEmpty(ps))
                    return String.Format("^^Dlt({0})", ps);
                else if (!String.IsNullOrEmpty(ts) && String.IsNullOrEmpty(ps))
                    return String.Format("^^Dlt({0})", ts);
                else
                    return String.Format("^^Dlt({0},{1})", ts, ps);
            }
        }

        /// <summary>
        /// Empty when both limits are 0; otherwise &lt;=max, &gt;=min or min-max, depending on
        /// which limits are nonzero.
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
        /// Legend sample: a 2-pixel positive bar near the top of R and a negative bar near the
        /// bottom, each inset 3 pixels.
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
        /// EmaMult is 2/(N+1), so period 10 gives 2/11, about 0.18. On the main chart both colors
        /// are blended halfway toward the background color.
        /// </summary>
        protected override void SetValues()
        {
            MinTrade = ParamValues[ID_MinTrade].LongValue;
            MaxTrade = ParamValues[ID_MaxTrade].LongValue;

            EmaMult = 2.0 / (ParamValues[ID_Period].IntValue + 1.0);
            ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
            AtBidAsk = ParamValues[ID_AtBidAsk].IntValue == 1;


            string csid = "DEFAULT";

            if (Parent != null)
            {
                csid = Parent.ColorSetID;
                ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(csid);  
                ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor(csid);
            }

            Faded = false;

            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorUp = ColorUp.Fade(ChartColors.Back1, 0.50);
                ColorDown = ColorDown.Fade(ChartColors.Back1, 0.50);
                Faded = true;
            }

            Bars = (Bar)PassedSeries[0];
            // Bars is passed by ref, so Highlight can replace the reference.
            Highlight(ref Bars);

            EMA = (FastLine)PassedSeries[1];
            SetColorThicknessStyle(EMA, ID_ColorEMA, Faded);
            EMA.HiddenByIndividualIndicator = !ShowEMA;
        }

        /// <summary>
        /// Resets the EMA, the segment index and the previous quote; the delta itself is never
        /// carried between candles.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.PrevVol = 0.0;
            CurrentState.OffNum = 0;
            CurrentState.PrevTick = new TickQuote();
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
        /// Warm-up bar count from the EMA period through AdjustForEMA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        double EmaMult = 0;

        /// <summary>
        /// Each call starts buys and sells at 0, so the result is this candle's delta alone.
        /// Outside intraday mode both stay 0 and a zero delta is placed; with no tick data the
        /// method returns without placing anything.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
                                                        bool onCandle, bool FullRecalc)
        {
            double vol = 0.0;

            double buys = 0.0;
            double sells = 0.0;

            if (Intraday)
            {
                if (VTicks == null)
                    return;

                // Steps past every segment whose ChartTo the candle's timestamp, converted from
                // milliseconds to TimeSpan ticks, has reached. Each step zeroes the previous bid
                // and ask, so the first trade of a new segment is not classified.
                while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * TimeSpan.TicksPerMillisecond >= PassedOffsets[CurrentState.OffNum].ChartTo)
                {
                    CurrentState.OffNum++;
                    if (CurrentState.OffNum < PassedOffsets.Length && PassedOffsets[CurrentState.OffNum].StartDay)
                    {
                        CurrentState.PrevVol = 0;
                    }

                    CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0f;
                }

                TickQuote t = new TickQuote();

                for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                {
                    t = VTicks[i];
                    if (t.IsFilteredOrDeleted)
                        continue;

                    double curtradevol = (double)t.Volume;

                    // Out-of-range trades still become PrevTick, so the next trade is judged
                    // against the newest quote.
                    if (curtradevol < MinTrade || (MaxTrade != 0 && curtradevol > MaxTrade))
                    {
                        CurrentState.PrevTick = t;
                        continue;
                    }

                    vol += curtradevol;

                    // Classification needs a previous quote whose Bid differs from its Ask. In
                    // loose mode with a bid of 50.00 and an ask of 50.02, a 300-lot trade at 50.02
                    // adds 300 to buys and a 100-lot trade at 49.99 adds 100 to sells, giving a
                    // delta of 200.
                    if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
                    {

                        // Strict mode counts only prices exactly equal to the prior bid or ask.
                        if (AtBidAsk)
                        {
                            if (CurrentState.PrevTick.Bid != 0.0f && t.Price == CurrentState.PrevTick.Bid)
                                sells += curtradevol;
                            if (CurrentState.PrevTick.Ask != 0.0f && t.Price == CurrentState.PrevTick.Ask)
                                buys += curtradevol;
                        }
                        else
                        {
                            if (CurrentState.PrevTick.Bid != 0.0f && t.Price <= CurrentState.PrevTick.Bid)
                                sells += curtradevol;
                            if (CurrentState.PrevTick.Ask != 0.0f && t.Price >= CurrentState.PrevTick.Ask)
                                buys += curtradevol;
                        }
                    }
                    CurrentState.PrevTick = t;
                }
            }

            double delta = buys - sells;

            // The first value of a full pass seeds the EMA with the delta itself; after that each
            // delta moves it by EmaMult of the gap, so lastEMA 100, delta 200 and EmaMult 0.1 give
            // 110.
            if (FullRecalc && Bars.XValues.Count == 0)
            {
                // 1-st value
                CurrentState.lastEMA = delta;
            }
            else
            {
                //// Perform EMA calculation in normal cyrcumstances
                CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (delta - CurrentState.lastEMA);
            }

            // Only on-candle calls place the bar, colored by sign with zero counted as positive,
            // and the EMA point; other calls step seriesIndex back by one.
            if (onCandle)
            {
                SetBarPoint(Bars, xCoord, delta, delta >= 0 ? ColorUp : ColorDown);
                SetLinePoint(EMA, xCoord, CurrentState.lastEMA);
            }
            else
                seriesIndex--;
        }


        /// <summary>
        /// Folds every passed series into the y range, including the EMA line.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            foreach (Series s in series)
                GetSeriesMinMaxY(s, ref min, ref max, xmin, xmax);
        }

        
        /// <summary>
        /// Publishes the last y value of the bar series and of the EMA series for display, or
        /// double.MinValue when a series is hidden or empty; the bar value is colored by its sign.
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
