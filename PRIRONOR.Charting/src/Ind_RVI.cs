/*
 * Computes a relative volatility index. It works like an RSI, but each bar contributes the
 * standard deviation of a rolling price window instead of the size of its move, counted as upward
 * or downward volatility by whether the price rose or fell. With the High/Low choice, the same
 * calculation runs separately on highs and on lows with their own state, and the two results are
 * averaged. The averages use Wilder's smoothing or an exponential weight, an exponential signal
 * line follows the value, and the output goes to two bands shaded against the chosen levels plus a
 * signal line. ClearState sizes the windows from the period stored by SetValues, and SaveState and
 * RestoreState snapshot the state and both windows together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting {
    //================================================================
    [Serializable]
    //================================================================
    public class Ind_RVI : Indicator {
        #region Constants
        //---------------------------------------------------------------
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_WildersEMA = 3;
        public const int ID_Levels = 4;
        public const int ID_BasedOn = 5;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        #endregion

        #region Static Properties
        //---------------------------------------------------------------
        public static IndFileHeader CurrentIndFileHeaderREF {
            get {
                IndFileHeader fh = new IndFileHeader();
                fh.ID = "RVI";
                fh.Name = "RVI";
                fh.ShortName = "RVI";
                fh.CompiledType = typeof(Ind_RVI);
                fh.Version = new Version(1, 0, 0, 0);
                fh.ValueNames = new List<string>() { "Line", "Signal" };
                // Line reads band series 0 and Signal reads line series 2; band series 1
                // duplicates the value and is skipped.
                fh.ValueSeries = new List<int>() { 0, 2 };
                fh.Description = "Relative Volatility Index";
                return fh;
            }
        }
        //---------------------------------------------------------------
        public static IndicatorShowType ShowTypeREF {
            get {
                return IndicatorShowType.OnMainLowerThird;
            }
        }
        #endregion

        #region Private/Protected
        //----------------------------------------------------------
        private double EmaMultMain = 0;
        private double EmaMultSig = 0;

        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Holds closes in Close mode and highs in High/Low mode. LowValues is filled only in
        /// High/Low mode. Each window has a Save twin for RestoreState.
        /// </summary>
        private FIFOQueue CloseValues;
        private FIFOQueue SaveCloseValues;
        private FIFOQueue LowValues;
        private FIFOQueue SaveLowValues;
        private HighLow Upper;
        private HighLow Lower;
        private FastLine SigSeries;

        //used copies of indparams
        private int period;
        private int signal;
        /// <summary>
        /// 0 uses closes and 1 uses highs and lows, following the combo items in the constructor.
        /// </summary>
        private int BasedOn;
        private bool wilders;
        private double HighLevel;
        private double LowLevel;
        #endregion



        //--------------------------------------------------------
        public Ind_RVI() : base() {
            IndParamCollection pd = new IndParamCollection();

            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));
            // A default of 1 means Wilder's smoothing is on unless the user clears it.
            pd.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));

            //based on
            IndComboItem[] rsitypes = new IndComboItem[] { 
                new IndComboItem(0, "Close"), 
                new IndComboItem(1, "High/Low")
            };
            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, rsitypes));

            //high and low levels
            IndComboItem[] levelTypes = new IndComboItem[] { 
                new IndComboItem(0, "None"), 
                new IndComboItem(1, "90/10"), 
                new IndComboItem(2, "80/20"), 
                new IndComboItem(3, "70/30"), 
                new IndComboItem(4, "60/40"),
                new IndComboItem(5, "50"),
            };
            // A default index of 3 selects 70/30. SetValues uses this index directly into its
            // level arrays, so item order must match them.
            pd.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 3, levelTypes, false));

            //colors
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true));
            this.ParamDefinitions = pd;


            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Series 1 is excluded from tracing because it repeats series 0's value.
            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        //--------------------------------------------------------
        public override string LongNameWithParams {
            get {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        //--------------------------------------------------------
        public override string ShortNameWithParams {
            get { return string.Format("RVI(^1{0},^2{1}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString()); }
        }

        //--------------------------------------------------------
        public override string ParamsString(System.Globalization.CultureInfo culture = null) {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
        }

        //--------------------------------------------------------
        protected override void SetValues() {
            //high and low levels
            int[] high = new int[] { 100, 90, 80, 70, 60, 50 };
            // The level choice indexes both arrays: choice 3 gives 70 and 30, choice 5 gives 50
            // for both, and choice 0 gives 100 and 0.
            HighLevel = high[ParamValues[4].IntValue];
            int[] low = new int[] { 0, 10, 20, 30, 40, 50 };
            LowLevel = low[ParamValues[4].IntValue];

            //save a local copy of params
            BasedOn = ParamValues[5].IntValue;
            period = ParamValues[1].IntValue;
            signal = ParamValues[2].IntValue;
            // Any nonzero checkbox value turns Wilder's smoothing on.
            wilders = ParamValues[3].IntValue == 0 ? false : true;

            // With period 20 the main weight is 2/21, about 0.095. Wilder's smoothing instead
            // weights each new input by 1/20.
            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            //convert series
            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];

            //colors
            bool nonOver = ParamValues.OnChart == IndicatorShowType.OnMain;
            // These lookups use Ind_RSI's shading constants, which have the same values as this
            // class's ID_ColorPositive and ID_ColorNegative.
            SetHighLowColors(Upper, ParamValues[Ind_RSI.ID_ColorPositive].Values[2].Boolean,
                ID_ColorThickMain, -1, ID_ColorPositive, -1, nonOver);
            SetHighLowColors(Lower, ParamValues[Ind_RSI.ID_ColorNegative].Values[2].Boolean,
                ID_ColorThickMain, -1, -1, ID_ColorNegative, nonOver);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSignal, nonOver);

            //hide line if no EMA
            if (signal == 1)
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        //--------------------------------------------------------
        public override void ClearState() {
            // Resets both the high side and the low side so that a switch between Close and
            // High/Low starts clean. The windows are sized by the period that SetValues stored.
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastEMAUpLow = 0;
            CurrentState.lastEMADownLow = 0;
            CurrentState.lastEMA = 0;
            CurrentState.prevVal = 0;
            CurrentState.prevValLow = 0;
            CloseValues = new FIFOQueue(period);
            SaveCloseValues = new FIFOQueue(period);
            LowValues = new FIFOQueue(period);
            SaveLowValues = new FIFOQueue(period);
        }

        //--------------------------------------------------------
        protected override void RestoreState() {
            CurrentState = SavedState;
            SaveCloseValues.CopyTo(CloseValues);
            SaveLowValues.CopyTo(LowValues);
        }

        //--------------------------------------------------------
        protected override void SaveState() {
            SavedState = CurrentState;
            CloseValues.CopyTo(SaveCloseValues);
            LowValues.CopyTo(SaveLowValues);
        }

        //--------------------------------------------------------
        public override int BarsNeededForAccurateValue() {
            // Asks for ten periods because the smoothed averages are recursive, or for the
            // signal's AdjustForEMA count if that is larger.
            return Math.Max(AdjustForEMA(ParamValues[2].IntValue), ParamValues[1].IntValue * 10);
        }

        //--------------------------------------------------------
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc) {

            //calc changes
            double StDev = 0;
            double val = 0;
            // Close mode feeds closes. High/Low mode feeds highs into CloseValues and lows into
            // LowValues, and val follows the high.
            if (BasedOn == 0) { //only close
                CloseValues.Add(candle.Close);
                val = candle.Close;
            }
            else { // high low
                CloseValues.Add(candle.High);
                val = candle.High;

                LowValues.Add(candle.Low);
            }
            // Volatility is the standard deviation of the whole window after the new price is
            // added. The same figure goes to either direction; only the slot it lands in changes.
            StDev = CloseValues.GetStDev(true);

            //calculate the one sided stdevs
            double up = 0;
            double down = 0;
            // A rise puts the deviation into up and a fall puts it into down. For example, a
            // deviation of 1.5 with the price going from 10 to 11 gives up 1.5 and down 0. An
            // unchanged price leaves both at 0, so both averages decay.
            if (val > CurrentState.prevVal) {
                up = StDev;
            }
            else if (val < CurrentState.prevVal) {
                down = StDev;
            }

            if (CloseValues.Count == 0) {
                CurrentState.lastEMAUp = up;
                CurrentState.lastEMADown = down;
            }
            else if (wilders == true) {
                // Wilder's smoothing: with period 20, an average of 2 and a new up of 4, the
                // result is (2*19+4)/20 = 2.1.
                CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + up) / period;
                CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + down) / period;
            }
            else {
                CurrentState.lastEMAUp += EmaMultMain * (up - CurrentState.lastEMAUp);
                CurrentState.lastEMADown += EmaMultMain * (down - CurrentState.lastEMADown);
            }
            // Stored only after the comparison so that the next bar measures its direction against
            // this bar.
            CurrentState.prevVal = val;

            //calc value
            double value = 100;
            // Zero downward volatility forces the ratio to 1, which avoids division by zero; the
            // value is then 100 with upward volatility and 50 without.
            double RS = (CurrentState.lastEMADown == 0) ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            value = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100 : 100.0 * RS / (1 + RS);


            if (BasedOn == 1) { //second one for low
                // Repeats the same steps for lows, using separate averages and prevValLow, so the
                // high and low sides never share state.
                StDev = LowValues.GetStDev(true);

                //calculate the one sided stdevs
                up = 0;
                down = 0;
                if (candle.Low > CurrentState.prevValLow) {
                    up = StDev;
                }
                else if (candle.Low < CurrentState.prevValLow) {
                    down = StDev;
                }

                if (CloseValues.Count == 0) {
                    CurrentState.lastEMAUpLow = up;
                    CurrentState.lastEMADownLow = down;
                }
                else if (wilders == true) {
                    CurrentState.lastEMAUpLow = (CurrentState.lastEMAUpLow * (period - 1) + up) / period;
                    CurrentState.lastEMADownLow = (CurrentState.lastEMADownLow * (period - 1) + down) / period;
                }
                else {
                    CurrentState.lastEMAUpLow += EmaMultMain * (up - CurrentState.lastEMAUpLow);
                    CurrentState.lastEMADownLow += EmaMultMain * (down - CurrentState.lastEMADownLow);
                }
                CurrentState.prevValLow = candle.Low;

                //calc value
                double valueLow = 100;
                RS = (CurrentState.lastEMADownLow == 0) ? 1 : CurrentState.lastEMAUpLow / CurrentState.lastEMADownLow;
                valueLow = (CurrentState.lastEMADownLow == 0 && CurrentState.lastEMAUpLow > 0) ? 100 : 100.0 * RS / (1 + RS);

                // The final value is the mean of the two sides. For example, 60 from the highs and
                // 40 from the lows gives 50.
                value = (value + valueLow) / 2.0;
            }


            //calc ema
            if (CloseValues.Count == 0)
                CurrentState.lastEMA = value;
            else
                CurrentState.lastEMA += EmaMultSig * (value - CurrentState.lastEMA);

            //add points
            SetBandPoint(Upper, xCoord, value, HighLevel); //second value to color to
            SetBandPoint(Lower, xCoord, value, LowLevel); //second value to color to
            // The signal point is the EMA of the final value, taken after any high/low averaging.
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }

        //------------------------------------------------------------
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1) {
            // A fixed 0 to 100 range regardless of the data, the span the value can reach.
            min = 0;
            max = 100;
        }

        //--------------------------------------------------------
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat) {
            // Grid lines sit at the chosen levels and the midline. With level choice 5, all three
            // are 50.
            double[] levels = new double[] { LowLevel, 50, HighLevel };
            SpecialFormat = "0";

            return levels;
        }

        //--------------------------------------------------------
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series,
            bool FullRecalc) {
            //actual calc and draw
            BaseRecalculate(candles, interval, series, FullRecalc);

            //find last val
            if (Upper.Count > 0)
                ValueToShow[0] = Upper.HighValues[Upper.Count - 1];
            else
                ValueToShow[0] = 0;
            // The line readout comes from the upper band's last value, or 0 when it is empty. The
            // color slots hold parameter IDs rather than colors.
            ColorForValueToShow[0] = Ind_RVI.ID_ColorThickMain;

            // The signal readout is the last EMA point, or 0 before any bar is drawn.
            if (SigSeries.Count > 0)
                ValueToShow[1] = SigSeries.YValues[SigSeries.Count - 1];
            else
                ValueToShow[1] = 0;
            ColorForValueToShow[1] = Ind_RVI.ID_ColorThickSignal;
        }

        #region structs
        //---------------------------------------------------------------
        private struct State {
            /// <summary>
            /// The plain fields serve the close or high side. The Low fields and prevValLow are
            /// updated only in High/Low mode, and prevVal starts at 0 after ClearState.
            /// </summary>
            public double lastEMAUp;
            public double lastEMADown;
            public double lastEMAUpLow;
            public double lastEMADownLow;
            public double lastEMA;
            public double prevVal;
            public double prevValLow;
        }
        #endregion
    }
}
