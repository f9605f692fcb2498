/*
 * Plots a stochastic of a money-flow oscillator on a 0 to 100 scale. Each bar's change in typical
 * price times volume is split into positive and negative flow, each side is smoothed by Wilder's
 * method or an EMA, and their ratio gives a 0 to 100 reading. That reading goes into a queue sized
 * by St. Period and is rescaled against the queue's high and low, and an EMA of the result forms
 * the signal line. The stochastic is drawn as two band series reaching to the chosen overbought
 * and oversold levels, plus the signal line. The smoothing seeds live in one State struct that
 * SaveState and RestoreState copy by value alongside the queue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.Util;
namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_StochMFI : Indicator
    {

        /// <summary>
        /// ValueSeries maps the two value names to series 0 and 2, the upper band and the signal
        /// line.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Retval = new IndFileHeader();
                Retval.ID = "StochMFI";
                Retval.Name = "StochMFI";
                Retval.ShortName = "StochMFI";
                Retval.CompiledType = typeof(Ind_StochMFI);
                Retval.Version = new System.Version(1, 0, 0, 0); ;
                Retval.ValueNames = new List<string> { "Line", "Signal" };
                Retval.ValueSeries = new List<int> { 0, 2 };  // for line
                return Retval;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        /// <summary>
        /// Parameter keys shared by the constructor, SetValues and the name properties.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_StPeriod = 2;
        public const int ID_Signal = 3;
        public const int ID_WildersEMA = 4;
        public const int ID_Levels = 5;

        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;

        /// <summary>
        /// State is a struct, so assigning it copies all four seeds; SavedState is a snapshot, not
        /// a shared reference.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Holds the recent oscillator readings used for the high/low rescaling; SaveMFIValues is
        /// its snapshot.
        /// </summary>
        private FIFOQueue MFIValues;
        private FIFOQueue SaveMFIValues;

        private int period;
        private int stperiod;
        private int signal;
        private bool wilders;

        private HighLow Upper;
        private HighLow Lower;
        private FastLine SigSeries;

        private double HighLevel;
        private double LowLevel;

        /// <summary>
        /// EMA multipliers of 2/(n+1), so period 20 gives about 0.095; both are set in SetValues.
        /// </summary>
        private double EmaMultMain = 0;
        private double EmaMultSig = 0;

        // ----------
        private struct State
        {
            public double lastEMAUp;
            public double lastEMADown;
            public double lastEMA;
            public double prevVal;
        }


        // -----------
        public Ind_StochMFI()
            : base()
        {

            IndParamCollection par = new IndParamCollection();
            // the params know what series they need and populate the chart's series list

            par.Add(IndParamDef.NewIntegerSpinParam(Ind_StochMFI.ID_Period, "Period", 1, 20000, 20));
            par.Add(IndParamDef.NewIntegerSpinParam(Ind_StochMFI.ID_StPeriod, "St. Period", 2, 5000, 14));
            par.Add(IndParamDef.NewIntegerSpinParam(Ind_StochMFI.ID_Signal, "Signal", 1, 5000, 1));
            par.Add(IndParamDef.NewCheckBoxParam(Ind_StochMFI.ID_WildersEMA, "Use Wilder's Smoothing", 1));
            // The combo index doubles as the index into the level arrays in SetValues.
            IndComboItem[] items = new[] {new IndComboItem(0, "None"),
                       new IndComboItem(1, "90/10"), 
                       new IndComboItem(2, "80/20"),
                       new IndComboItem(3, "70/30"),
                       new IndComboItem(4, "60/40"),
                       new IndComboItem(5, "50") };
            // Default index 2 selects 80/20.
            par.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 2, items, false));
            par.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", (MTColor)Color.Empty));
            par.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", (MTColor)Color.Empty));
            par.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true, false));
            par.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true, false));

            this.ParamDefinitions = par;

            // SetValues casts these by position: upper band, lower band, signal line.
            SeriesTypeList.Add(IndSeriesTypes.Band); // Above band
            SeriesTypeList.Add(IndSeriesTypes.Band); // Below band
            SeriesTypeList.Add(IndSeriesTypes.Line);  // Signal line

            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int> { 1 };

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }



        // -------
        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), Ind_StochMFI.CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("StochMFI(^1{0},{1},^2{2}^0)",
                this.ParamValues[ID_Period].IntValue.ToString(),
                this.ParamValues[ID_StPeriod].IntValue.ToString(),
                this.ParamValues[ID_Signal].IntValue.ToString()); }
        }

        // -------
        public override string ParamsString(CultureInfo culture = null)
        {
            // The culture argument is unused here, since all three values are integers.
            return string.Format("{0},{1},{2}", this.ParamValues[ID_Period].IntValue.ToString(),
                this.ParamValues[ID_StPeriod].IntValue.ToString(),
                this.ParamValues[ID_Signal].IntValue.ToString());
        }

        // --- set proper points/colors
        protected override void SetValues()
        {
            // Index 0 gives 100/0, index 3 gives 70/30, and index 5 puts both levels at 50.
            int[] HighLevels = new[] { 100, 90, 80, 70, 60, 50 };
            HighLevel = HighLevels[ParamValues[ID_Levels].IntValue];
            int[] LowLevels = new[] { 0, 10, 20, 30, 40, 50 };
            LowLevel = LowLevels[ParamValues[ID_Levels].IntValue];
            period = ParamValues[ID_Period].IntValue;
            stperiod = ParamValues[ID_StPeriod].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            wilders = ParamValues[ID_WildersEMA].IntValue != 0;
            // Computed even when Wilder's smoothing is chosen; the Wilder path uses period
            // directly instead.
            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];
            // overmain tells each color setter whether the indicator is drawn on the main chart.
            bool overmain = (ParamValues.OnChart == IndicatorShowType.OnMain);
            // Upper takes the Positive shading and Lower the Negative one, both with the main line
            // color, passing -1 in the slots they do not use.
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean,
                        ID_ColorThickMain, -1, ID_ColorPositive, -1, overmain);

            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean,
                        ID_ColorThickMain, -1, -1, ID_ColorNegative, overmain);

            SetColorThicknessStyle(SigSeries,
                        ID_ColorThickSignal, overmain);
            // With Signal 1 the multiplier is 2/2 = 1, so the signal equals the stochastic on
            // every bar; the line is made fully transparent instead of drawing a duplicate.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }

        // ------- Call this for Onscreen Clear
        public override void ClearState()
        {
            // Zeroes the seeds and replaces both queues, reading stperiod as last set by
            // SetValues; the empty queue also triggers reseeding on the next bar.
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastEMA = 0;
            CurrentState.prevVal = 0;

            MFIValues = new FIFOQueue(stperiod);
            SaveMFIValues = new FIFOQueue(stperiod);

        }

        protected override void RestoreState()
        {
            // The struct copy restores all four seeds at once; the queue is copied back
            // separately.
            CurrentState = SavedState;

            SaveMFIValues.CopyTo(this.MFIValues);

        }

        // ------
        public override int BarsNeededForAccurateValue()
        {
            // EMA-based periods go through AdjustForEMA, the stochastic window is taken as is, and
            // the largest of the three wins.
            return Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue),
                            Math.Max(AdjustForEMA(ParamValues[ID_Period].IntValue), ParamValues[ID_StPeriod].IntValue));
        }

        // ----- set savestate for next time
        protected override void SaveState()
        {
            // Takes a by-value snapshot of the seeds and copies the queue into its saved twin.
            SavedState = CurrentState;
            MFIValues.CopyTo(SaveMFIValues);
        }


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Typical price: close 10, high 12 and low 8 give 10.
            double price = (candle.Close + candle.High + candle.Low) / 3.0;
            double volume = candle.Volume;
            // On an empty window the smoothing seeds start at zero. prevVal is seeded with the
            // typical price, so the first bar adds no flow.
            if (MFIValues.Count == 0)
            {
                CurrentState.prevVal = price;
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
                CurrentState.lastEMA = 0;
            }

            // Positive fund
            double MoneyFlowP = (price - CurrentState.prevVal) * volume;
            // Negative fund
            double MoneyFlowN = (CurrentState.prevVal - price) * volume;
            // Only one side keeps the flow: a rise of 2 on volume 100 gives positive 200 and
            // negative 0, a drop gives the reverse, and an unchanged price zeroes both.
            if (price > CurrentState.prevVal)
            {
                MoneyFlowN = 0;
            }
            else if (price < CurrentState.prevVal)
            {
                MoneyFlowP = 0;
            }
            else
            {
                MoneyFlowP = 0;
                MoneyFlowN = 0;
            }
            if (wilders)
            {
                // Wilder's form: with period 14, a previous value of 10 and a flow of 24,
                // (10·13+24)/14 = 11.
                CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + MoneyFlowP) / (double)period;
                CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + MoneyFlowN) / (double)period;
            }
            else
            {
                // Standard EMA step: with period 14 the multiplier is 2/15, so from 10 with a flow
                // of 24 it moves to about 11.87.
                CurrentState.lastEMAUp += EmaMultMain * (MoneyFlowP - CurrentState.lastEMAUp);
                CurrentState.lastEMADown += EmaMultMain * (MoneyFlowN - CurrentState.lastEMADown);

            }

            // Stored after smoothing, so the next bar measures its change from this bar's typical
            // price.
            CurrentState.prevVal = price;
            double MFI = 100;
            // When there is no negative flow the ratio is set to 1 instead of dividing by zero; the
            // MFI then reads 100 if there is positive flow, otherwise 50.
            double mon_ratio = CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            // Otherwise MFI = 100·r/(1+r); smoothed up 30 and down 10 give r = 3 and MFI 75.
            MFI = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100 : 100.0 * mon_ratio / (1.0 + mon_ratio);
            MFIValues.Add(MFI);

            double maxgrid, mingrid;
            // The high and low include the current reading, which was just added.
            MFIValues.GetHighLow(out maxgrid, out mingrid);
            // Rescales to 0 to 100: a high of 80, a low of 40 and a current 70 give 75. A flat or
            // single-value queue gives 0 rather than dividing by zero.
            MFI = maxgrid == mingrid ? 0 : 100 * (MFI - mingrid) / (maxgrid - mingrid);

            // The signal is an EMA of the rescaled value, not of the raw MFI.
            CurrentState.lastEMA += EmaMultSig * (MFI - CurrentState.lastEMA);

            // Both bands start at the stochastic value; Upper reaches to the high level and Lower
            // to the low level, using the fills set in SetValues.
            SetBandPoint(Upper, xCoord, MFI, HighLevel);
            SetBandPoint(Lower, xCoord, MFI, LowLevel);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);

        } // end method


        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max,
            double xmin = -1, double xmax = -1)
        {
            // Fixed 0 to 100 range regardless of the data, matching the stochastic scale; the
            // arguments are ignored.
            min = 0;
            max = 100;
        }

        // extra yaxis lines
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines sit at both levels and the 50 midline; with the 50 option all three
            // coincide.
            double[] retval = new[] { LowLevel, 50, HighLevel };
            SpecialFormat = "0";
            return retval;
        }

        // -----------
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Reads the stochastic back from Upper's high values, where DoCalcAndPlaceValue passes
            // it first; it is 0 when nothing is plotted yet.
            ValueToShow[0] = Upper.Count > 0 ?
                 (double)Upper.HighValues[Upper.Count - 1]
                    : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = SigSeries.Count > 0 ?
                 (double)SigSeries.YValues[SigSeries.Count - 1]
                    : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;
        }
    } // end class


} // end namespace
