/*
 * Plots a running total of ask-side trade volume minus bid-side trade volume, built from the tick
 * quotes inside each candle, together with an EMA signal line of that total. For each candle,
 * DoCalcAndPlaceValue first walks PassedOffsets up to the candle's time, resetting quote and, at
 * day starts, optional totals. It then scans the candle's tick range in VTicks, classifying each
 * trade by comparing its price with the previous tick's bid and ask. The offset index, running
 * total, EMA and previous tick are carried across candles in the State struct, which SaveState and
 * RestoreState copy as a whole. Trade-size limits filter which ticks count at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;
using System.Linq;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Computes the 'force' of buyers vs. sellers from tick bid/ask data.<para/>
    /// The difference between volume of trades occurring at the ask price, and at the bid price, by tick.
    /// </summary>
    [Serializable]
    public class Ind_BAVTrend : Indicator
    {
        #region Common

        public const int ID_EMA = 1;
        public const int ID_MinTrade = 2;
        public const int ID_MaxTrade = 3;
        public const int ID_ResetEOD = 4;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;

        /// <summary>
        /// OffNum indexes PassedOffsets and only moves forward; PrevTick is the quote that the next
        /// trade is classified against, even across candle boundaries.
        /// </summary>
        struct State
        {
            public int OffNum;
            public double PrevVol;
            public double PrevEMA;
            public double Cumulative;

            public TickQuote PrevTick;
        }

        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "BAVT";
                header.Name = "BAV Trend";
                header.ShortName = "BAVT";
                header.CompiledType = typeof(Ind_BAVTrend);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = @"Bid/Ask Volume Trend - for each candle, shows the difference between volume of trades at ask (buys) and volume of trades at bid (sells). 
                    NOTE: is only accurate for tick quote data, not on backfilled one-minute charts.";
                header.ValueNames = new List<string>() { "Line", "Signal" };
                return header;
            }
        }
        static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }
        #endregion
        /// <summary>
        /// Restricts the indicator to intraday charts; the tick scan below also runs only when
        /// Intraday is set.
        /// </summary>
        static public IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }

        /// <summary>
        /// The indicator's constructor.
        /// </summary>
        public Ind_BAVTrend()
        {
            IndParamCollection p = new IndParamCollection();
            p.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0, 1000000, 0, 100, "12345678"));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0, 1000000, 0, 100, "12345678"));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "Signal EMA", 0, 1000, 9, 1, "12345678"));
            p.Add(IndParamDef.NewCheckBoxParam(ID_ResetEOD, "Reset at EOD", 1));
            p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line"));
            p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal"));
            ParamDefinitions = p;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

            // The calculation reads per-candle tick ranges from VTicks, so the indicator is marked
            // as needing tick data.
            NeedsTickData = true;
        }

        #region Common

        State SavedState;
        State CurrentState;

        public override string LongNameWithParams { get { return String.Format("{0}({1})", CurrentIndFileHeaderREF.Name, ParamsString()); } }
        public override string ShortNameWithParams
        {
            get
            {
                string tradestring = Tradestring();
                string emastring = ParamValues[ID_EMA].IntValue.ToString();
                if (string.IsNullOrEmpty(tradestring))
                    return String.Format("^1{0}(^2{1}^0)", CurrentIndFileHeaderREF.ShortName, emastring);
                else
                    return String.Format("^1{0}({1},^2{2}^0)", CurrentIndFileHeaderREF.ShortName, tradestring, emastring);
            }
        }
        /// <summary>
        /// Builds the trade-size part of the name: min 0 / max 500 gives "&lt;=500", min 100 / max
        /// 0 gives "&gt;=100", both set gives "100-500", and both 0 gives an empty string, which
        /// callers then leave out.
        /// </summary>
        public string Tradestring()
        {
            int mintrade = ParamValues[ID_MinTrade].IntValue;
            int maxtrade = ParamValues[ID_MaxTrade].IntValue;
            if (mintrade == 0 && maxtrade != 0)
                return string.Format("<={0}", maxtrade);
            else if (maxtrade == 0 && mintrade != 0)
                return string.Format(">={0}", mintrade);
            else if (maxtrade != 0 && mintrade != 0)
                return string.Format("{0}-{1}", mintrade, maxtrade);
            else
                return "";
        }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            string tradestring = Tradestring();
            string emastring = ParamValues[ID_EMA].IntValue.ToString();
            if (string.IsNullOrEmpty(tradestring))
                return emastring;
            else
                return String.Format("{0},{1}", tradestring, emastring);
        }
        #endregion

        int MinTrade;
        int MaxTrade;
        bool ResetEOD;

        Steema.TeeChart.Styles.FastLine theSeries = null;
        Steema.TeeChart.Styles.FastLine SignalSeries = null;
        double fEMA;

        protected override void SetValues()
        {
            MinTrade = ParamValues[ID_MinTrade].IntValue;
            MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            ResetEOD = ParamValues[ID_ResetEOD].IntValue != 0;
            int ema = ParamValues[ID_EMA].IntValue;
            // EMA weight for the signal: an EMA length of 9 gives 2/10 = 0.2.
            fEMA = 2.0 / (ema + 1.0);

            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SignalSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            SetColorThicknessStyle(theSeries, ID_ColorThickMain, false);
            SetColorThicknessStyle(SignalSeries, ID_ColorThickSignal, false);

            // An EMA length of 1 gives a weight of 1, so the signal would duplicate the main line;
            // its pen is given zero alpha instead.
            if (ema == 1)
            {
                SignalSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }
        public override void ClearState()
        {
            // PrevEMA starts at 0, but a full recalculation overwrites it with the first
            // cumulative value.
            CurrentState.PrevEMA = 0; //start first ema with first value of difference
            CurrentState.OffNum = 0;
            CurrentState.PrevVol = 0;
            CurrentState.Cumulative = 0;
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
        /// Returns how many periods... back from the max date of the chart is needed to get an accurate MA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            // Only the signal EMA length sets the warm-up; the cumulative line itself has no
            // window.
            return AdjustForEMA(ParamValues[ID_EMA].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Slots that are not on a candle get no point, and seriesIndex is stepped back before
            // returning.
            if (!onCandle)
            {
                seriesIndex--;
                return;
            }

            double AskVolTotal = 0;
            double BidVolTotal = 0;
            double TotalVol = 0;
            int i;
            // Outside intraday mode all sums stay 0, so the previous Cumulative and PrevEMA are
            // plotted again unchanged.
            if (Intraday)
            {
                if (VTicks == null) return;
                // Advances OffNum past every offset whose ChartTo is at or before the candle's
                // timestamp scaled by 10000. Several offsets can be crossed for one candle.
                while (CurrentState.OffNum < PassedOffsets.Length && candle.Timestamp * 10000 >= PassedOffsets[CurrentState.OffNum].ChartTo)
                {
                    CurrentState.OffNum++;
                    // Landing on an offset flagged StartDay begins a new day: PrevVol is cleared,
                    // and with Reset at EOD checked the running total and the EMA restart from 0.
                    if ((CurrentState.OffNum < PassedOffsets.Length) && PassedOffsets[CurrentState.OffNum].StartDay)
                    {
                        CurrentState.PrevVol = 0;
                        if (ResetEOD)
                        {
                            CurrentState.Cumulative = 0;
                            CurrentState.PrevEMA = 0;
                        }
                    }
                    // Each crossed offset blanks the remembered quote, so the first trade after
                    // the boundary has bid equal to ask and is not classified.
                    CurrentState.PrevTick.Bid = CurrentState.PrevTick.Ask = 0;
                }

                TickQuote tick = new TickQuote();
                for (i = candle.FirstCandleTick; i <= candle.LastCandleTick; ++i)
                {
                    tick = VTicks[i];
                    // Filtered or deleted ticks are skipped completely and do not even replace
                    // PrevTick.
                    if (tick.IsFilteredOrDeleted) continue;
                    double vol = tick.Volume;
                    // Size filter: below MinTrade, or above a non-zero MaxTrade, is skipped. With
                    // Min 100 and Max 0, a 50-lot is skipped and a 5000-lot counts. Skipped trades
                    // still become PrevTick, so their quote is used for the next trade.
                    if ((vol < MinTrade) || ((MaxTrade != 0) && (vol > MaxTrade)))
                    {
                        CurrentState.PrevTick = tick;
                        continue;
                    }
                    TotalVol += vol;
                    // A locked or blank quote (bid equal to ask) leaves the trade unclassified;
                    // its volume still goes into TotalVol.
                    if (CurrentState.PrevTick.Bid != CurrentState.PrevTick.Ask)
                    {
                        // A price at or below the prior bid counts as selling, and at or above the
                        // prior ask as buying. Example: prior quote 10.00/10.02 with a 300-lot
                        // trade at 10.02 adds 300 to AskVolTotal, while a trade at 10.01 adds to
                        // neither.
                        if ((CurrentState.PrevTick.Bid != 0) && (tick.Price <= CurrentState.PrevTick.Bid)) BidVolTotal += vol;
                        if ((CurrentState.PrevTick.Ask != 0) && (tick.Price >= CurrentState.PrevTick.Ask)) AskVolTotal += vol;
                    }
                    CurrentState.PrevTick = tick;
                }

                // The net of this candle is added to a total that keeps growing across candles
                // until a day-start reset.
                CurrentState.Cumulative += (AskVolTotal - BidVolTotal);

                //Set the first value of the Signal EMA to the first value of the indicator, so the two lines cross at that point.
                if (FullRecalc && (theSeries.XValues.Count == 0)) CurrentState.PrevEMA = CurrentState.Cumulative;
                else CurrentState.PrevEMA += fEMA * (CurrentState.Cumulative - CurrentState.PrevEMA);
            }

            SetLinePoint(theSeries, xCoord, CurrentState.Cumulative);
            SetLinePoint(SignalSeries, xCoord, CurrentState.PrevEMA);
        }

        /// <summary>
        /// Returns a single-entry grid for the indicator's Y axis.<para/>
        /// Sets SpecialFormat to "0".
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // A new double array holds 0, so the single grid entry sits at zero, the level where
            // bid and ask volume balance.
            double[] r = new double[1];
            SpecialFormat = "0";
            return r;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);

            // The last Y of each series, or 0 when that series is missing or empty, becomes the
            // shown value; the colour slots hold parameter IDs.
            ValueToShow[0] = (series.Count > 0) && (series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;

            ValueToShow[1] = (series.Count > 1) && (series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;

        }
    }
}
