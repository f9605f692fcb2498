/*
 * Computes a stochastic of a relative volatility index. Each close enters a period-long window,
 * and the window's standard deviation is credited to the up side when the close rose or to the
 * down side when it fell. The two sides are averaged with Wilder's smoothing or an EMA and
 * combined into an RSI-style value. That value is rescaled to 0–100 against the high and low of
 * the last St. Period values, and its EMA forms the signal line. SetValues binds parameters and
 * series before ClearState sizes the queues. SaveState and RestoreState snapshot the state and
 * both queues around each bar.
 */
namespace PRIRONOR.Charting
{
    using PRIRONOR.Shared;
    using PRIRONOR.Util;
    using Steema.TeeChart.Styles;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Globalization;

    [Serializable]
    public class Ind_StochRVI : Indicator
    {
        /// <summary>
        /// ValueNames pair with ValueSeries by position: "Line" comes from series 0 (Upper) and
        /// "Signal" from series 2.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header1 = new IndFileHeader();
                header1.ID = "StochRVI";
                header1.Name = "StochRVI";
                header1.ShortName = "StochRVI";
                header1.CompiledType = typeof(Ind_StochRVI);
                header1.Version = new Version(1, 0, 0, 0);
                header1.ValueNames = new List<string> { "Line", "Signal" };
                header1.ValueSeries = new List<int> { 0, 2 };
                return header1;
            }
        }

        public static IndicatorShowType ShowTypeREF =>
            IndicatorShowType.OnMainLowerThird;

        public const int ID_Period = 1;
        public const int ID_StPeriod = 2;
        public const int ID_Signal = 3;
        public const int ID_WildersEMA = 4;
        public const int ID_Levels = 5;
        public const int ID_ColorThickMain = 0x186a4;
        public const int ID_ColorThickSignal = 0x186a5;
        public const int ID_ColorPositive = 0x186a6;
        public const int ID_ColorNegative = 0x186a7;
        /// <summary>
        /// CurrentState and both working queues have Save twins used by SaveState and RestoreState.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// RVIValues is the St. Period window for the stochastic high/low. CloseValues is the
        /// Period window whose standard deviation supplies each bar's volatility.
        /// </summary>
        private FIFOQueue RVIValues;
        private FIFOQueue SaveRVIValues;
        private FIFOQueue CloseValues;
        private FIFOQueue SaveCloseValues;
        private Steema.TeeChart.Styles.HighLow Upper;
        private Steema.TeeChart.Styles.HighLow Lower;
        private FastLine SigSeries;
        private int period;
        private int stperiod;
        private int signal;
        /// <summary>
        /// Set from the checkbox parameter. Its default 1 enables Wilder's smoothing; otherwise the
        /// EMA path with EmaMultMain is used.
        /// </summary>
        private bool wilders;
        private double HighLevel;
        private double LowLevel;
        private double EmaMultMain;
        private double EmaMultSig;

        public Ind_StochRVI()
        {
            this.EmaMultMain = 0.0;
            this.EmaMultSig = 0.0;
            IndParamCollection coll1 = new IndParamCollection();
            coll1.Add(IndParamDef.NewIntegerSpinParam(1, "Period", 1.0, 20000.0, 20.0, 1.0, "12345678", null));
            coll1.Add(IndParamDef.NewIntegerSpinParam(2, "St. Period", 2.0, 5000.0, 14.0, 1.0, "12345678", null));
            coll1.Add(IndParamDef.NewIntegerSpinParam(3, "Signal", 1.0, 5000.0, 1.0, 1.0, "12345678", null));
            // The checkbox value is later read as an integer, where non-zero means Wilder's.
            coll1.Add(IndParamDef.NewCheckBoxParam(4, "Use Wilder's Smoothing", 1, null));
            IndComboItem[] items1 = new IndComboItem[] { new IndComboItem(0, "None"), new IndComboItem(1, "90/10"), new IndComboItem(2, "80/20"), new IndComboItem(3, "70/30"), new IndComboItem(4, "60/40"), new IndComboItem(5, "50") };
            coll1.Add(IndParamDef.NewComboBoxParam(5, "Overbought/Oversold", 2, items1, false));
            coll1.Add(IndParamDef.NewColorStyleThicknessParam(0x186a4, "Line", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
            coll1.Add(IndParamDef.NewColorStyleThicknessParam(0x186a5, "Signal", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
            coll1.Add(IndParamDef.NewColorShadingParam(0x186a6, "Positive", new MTColor(1), 100.0, true, false));
            coll1.Add(IndParamDef.NewColorShadingParam(0x186a7, "Negative", new MTColor(2), 100.0, true, false));
            this.ParamDefinitions = coll1;
            // Series order band, band, line matches the PassedSeries casts in SetValues.
            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.HighlightFlag_DetectBand = true;
            this.SeriesNotToTrace = new List<int>();
            this.SeriesNotToTrace.Add(1);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        /// <summary>
        /// Emptying CloseValues is what DoCalcAndPlaceValue uses to detect the first bar. prevVal
        /// starts at 0, so the first positive close counts as an up move.
        /// </summary>
        public override void ClearState()
        {
            this.CurrentState.lastEMAUp = 0.0;
            this.CurrentState.lastEMADown = 0.0;
            this.CurrentState.lastEMA = 0.0;
            this.CurrentState.prevVal = 0.0;
            this.RVIValues = new FIFOQueue(this.stperiod);
            this.SaveRVIValues = new FIFOQueue(this.stperiod);
            this.CloseValues = new FIFOQueue(this.period);
            this.SaveCloseValues = new FIFOQueue(this.period);
        }

        /// <summary>
        /// Unlike StochRSI, both queues are always copied, since both are read on every bar.
        /// </summary>
        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
            this.SaveRVIValues.CopyTo(this.RVIValues);
            this.SaveCloseValues.CopyTo(this.CloseValues);
        }

        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
            this.RVIValues.CopyTo(this.SaveRVIValues);
            this.CloseValues.CopyTo(this.SaveCloseValues);
        }

        /// <summary>
        /// Takes the largest of the adjusted Signal length, the adjusted Period length and the raw
        /// St. Period window.
        /// </summary>
        public override int BarsNeededForAccurateValue() =>
            Math.Max(base.AdjustForEMA(this.ParamValues[3].IntValue), Math.Max(base.AdjustForEMA(this.ParamValues[1].IntValue), this.ParamValues[2].IntValue));

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double num = 0.0;
            // An empty close buffer marks the first bar after ClearState, and the averages are
            // seeded with zero.
            if (this.CloseValues.Count == 0)
            {
                this.CurrentState.lastEMAUp = 0.0;
                this.CurrentState.lastEMADown = 0.0;
                this.CurrentState.lastEMA = 0.0;
            }
            // The close is added before the deviation is taken, so the current bar is part of its
            // own volatility window.
            this.CloseValues.Add(candle.Close);
            num = this.CloseValues.GetStDev(true);
            double num2 = 0.0;
            double num3 = 0.0;
            // The deviation goes wholly to one side. An unchanged close leaves both sides at 0,
            // which pulls the averages toward zero.
            if (candle.Close > this.CurrentState.prevVal)
            {
                num2 = num;
            }
            else if (candle.Close < this.CurrentState.prevVal)
            {
                num3 = num;
            }
            // Wilder's example with period 20: a previous up average of 1 and a new value of 3
            // give (1·19+3)/20 = 1.1.
            if (this.wilders)
            {
                this.CurrentState.lastEMAUp = ((this.CurrentState.lastEMAUp *(period - 1)) + num2) / period;
                this.CurrentState.lastEMADown = ((this.CurrentState.lastEMADown *(period - 1)) + num3) / period;
            }
            else
            {
                this.CurrentState.lastEMAUp = this.CurrentState.lastEMAUp + (this.EmaMultMain * (num2 - this.CurrentState.lastEMAUp));
                this.CurrentState.lastEMADown = this.CurrentState.lastEMADown + (this.EmaMultMain * (num3 - this.CurrentState.lastEMADown));
            }
            // Stored after the averages so the next bar compares against this close.
            this.CurrentState.prevVal = candle.Close;
            num = 100.0;
            // A zero down average forces the ratio to 1 instead of a division by zero; the RVI is
            // then 100 if the up average is non-zero, otherwise 50.
            double num4 = (this.CurrentState.lastEMADown == 0.0) ? 1.0 : (this.CurrentState.lastEMAUp / this.CurrentState.lastEMADown);
            num = ((this.CurrentState.lastEMADown == 0.0) && (this.CurrentState.lastEMAUp != 0.0)) ? 100.0 : ((100.0 * num4) / (1.0 + num4));
            // The value enters the window before its high and low are read. Window high 80, low 40
            // and value 60 give 100·20/40 = 50; a flat window gives 0.
            this.RVIValues.Add(num);
            this.RVIValues.GetHighLow(out double num5, out double num6);
            num = (num5 == num6) ? 0.0 : ((100.0 * (num - num6)) / (num5 - num6));
            // The signal is an EMA of the stochastic value directly. With Signal 1 the multiplier
            // is 1, so it equals that value.
            this.CurrentState.lastEMA = this.CurrentState.lastEMA + (this.EmaMultSig * (num - this.CurrentState.lastEMA));
            // The main line is plotted unsmoothed; both bands take the same value, paired with the
            // high and low level.
            base.SetBandPoint(this.Upper, xCoord, num, this.HighLevel);
            base.SetBandPoint(this.Lower, xCoord, num, this.LowLevel);
            base.SetLinePoint(this.SigSeries, xCoord, this.CurrentState.lastEMA);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1.0, double xmax = -1.0)
        {
            // The axis range is always 0–100.
            min = 0.0;
            max = 100.0;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines at the low level, 50 and the high level, for example 20/50/80 by default.
            double[] baseLines = new double[] { this.LowLevel, 50.0, this.HighLevel };
            SpecialFormat = "0";
            return baseLines;
        }

        public override string LongNameWithParams =>
            string.Format("{1}({0})", this.ParamsString(null), CurrentIndFileHeaderREF.Name);

        public override string ParamsString(CultureInfo culture = null)
        {
            // Only Period, St. Period and Signal are shown, for example "20,14,1". The smoothing
            // choice and levels are omitted.
            object[] args = new object[] { this.ParamValues[1].IntValue.ToString(), this.ParamValues[2].IntValue.ToString(), this.ParamValues[3].IntValue.ToString() };
            return string.Format("{0},{1},{2}", args);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Shows the last Upper high value as Line and the last SigSeries point as Signal, or 0
            // for an empty series.
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            this.ValueToShow[0] = (this.Upper.Count > 0) ? this.Upper.HighValues[this.Upper.Count - 1] : 0.0;
            this.ColorForValueToShow[0] = 0x186a4;
            this.ValueToShow[1] = (this.SigSeries.Count > 0) ? this.SigSeries.YValues[this.SigSeries.Count - 1] : 0.0;
            this.ColorForValueToShow[1] = 0x186a5;
        }

        public override string ShortNameWithParams =>
            string.Format("StochRVI(^1{0},{1},^2{2}^0)", this.ParamValues[1].IntValue.ToString(), this.ParamValues[2].IntValue.ToString(), this.ParamValues[3].IntValue.ToString());

        protected override void SetValues()
        {
            // Both level arrays use the combo value as index; for example, 4 gives 60/40.
            int[] highLevelValues = new int[] { 100, 90, 80, 70, 60, 50 };
            this.HighLevel = highLevelValues[this.ParamValues[5].IntValue];
            int[] lowLevelValues = new int[] { 0, 10, 20, 30, 40, 50 };
            this.LowLevel = lowLevelValues[this.ParamValues[5].IntValue];
            this.period = this.ParamValues[1].IntValue;
            this.stperiod = this.ParamValues[2].IntValue;
            this.signal = this.ParamValues[3].IntValue;
            // Any non-zero checkbox value selects Wilder's smoothing.
            this.wilders = this.ParamValues[4].IntValue != 0;
            this.EmaMultMain = 2.0 / ((double)(this.period + 1));
            this.EmaMultSig = 2.0 / ((double)(this.signal + 1));
            this.Upper = (Steema.TeeChart.Styles.HighLow) this.PassedSeries[0];
            this.Lower = (Steema.TeeChart.Styles.HighLow) this.PassedSeries[1];
            this.SigSeries = (FastLine) this.PassedSeries[2];
            bool onMain = this.ParamValues.OnChart == IndicatorShowType.OnMain;
            base.SetHighLowColors(this.Upper, this.ParamValues[0x186a6].Values[2].Boolean, 0x186a4, -1, 0x186a6, -1, onMain);
            base.SetHighLowColors(this.Lower, this.ParamValues[0x186a7].Values[2].Boolean, 0x186a4, -1, -1, 0x186a7, onMain);
            base.SetColorThicknessStyle(this.SigSeries, 0x186a5, onMain);
            // With Signal 1 the signal duplicates the main line, so its pen is made transparent.
            if (this.signal == 1)
            {
                this.SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        private struct State
        {
            public double lastEMAUp;
            public double lastEMADown;
            public double lastEMA;
            public double prevVal;
        }
    }
}
