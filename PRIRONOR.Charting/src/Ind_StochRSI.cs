/*
 * Computes a stochastic of the RSI. Each bar's close change is split into an up move and a down
 * move, and each is averaged by SMA, Wilder's smoothing or EMA. The two averages give an RSI,
 * which is rescaled to 0–100 against the highest and lowest RSI of the last St. Period bars. That
 * value is smoothed into the main line and smoothed again into the signal line. SetValues reads
 * the parameters and binds the series, ClearState sizes the queues from those fields, and
 * DoCalcAndPlaceValue runs once per bar. SaveState and RestoreState snapshot CurrentState and the
 * queues so a bar can be recomputed from the same start.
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
    public class Ind_StochRSI : Indicator
    {
        /// <summary>
        /// ValueNames and ValueSeries pair up by position, so "Line" is read from series 0 (Upper)
        /// and "Signal" from series 2 (SigSeries), the same indices Recalculate uses.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header1 = new IndFileHeader();
                header1.ID = "StochRSI";
                header1.Name = "StochRSI";
                header1.ShortName = "StochRSI";
                header1.CompiledType = typeof(Ind_StochRSI);
                header1.Version = new Version(1, 0, 0, 0);
                header1.ValueNames = new List<string> { "Line", "Signal" };
                header1.ValueSeries = new List<int> { 0, 2 };
                return header1;
            }
        }

        public static IndicatorShowType ShowTypeREF =>
            IndicatorShowType.OnMainLowerThird;

        /// <summary>
        /// These IDs are the keys passed to ParamValues and given to ParamDefinitions. Their
        /// numeric order differs from the order the constructor adds the parameters, so lookups
        /// must go by ID, not by position.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_StPeriod = 2;
        public const int ID_Signal = 3;
        public const int ID_Smoothing = 7;
        public const int ID_MainMA = 4;
        public const int ID_Levels = 5;
        public const int ID_SecMA = 6;
        public const int ID_ColorThickMain = 0x186a4;
        public const int ID_ColorThickSignal = 0x186a5;
        public const int ID_ColorPositive = 0x186a6;
        public const int ID_ColorNegative = 0x186a7;
        /// <summary>
        /// Every working queue and the State have a Save twin that holds the snapshot taken by
        /// SaveState and put back by RestoreState.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// RSIValues holds the last stperiod RSI values used for the stochastic high/low.
        /// MainBufPos and MainBufNeg hold up and down moves and are read only in SMA main mode.
        /// </summary>
        private FIFOQueue RSIValues;
        private FIFOQueue SaveRSIValues;
        private FIFOQueue MainBufPos;
        private FIFOQueue SaveMainBufPos;
        private FIFOQueue MainBufNeg;
        private FIFOQueue SaveMainBufNeg;
        /// <summary>
        /// SmoothBuf and SignalBuf are read only when the secondary MA type is SMA (secma 0).
        /// </summary>
        private FIFOQueue SmoothBuf;
        private FIFOQueue SaveSmoothBuf;
        private FIFOQueue SignalBuf;
        private FIFOQueue SaveSignalBuf;
        /// <summary>
        /// Upper and Lower both receive the same main line value, paired with the high and low
        /// level respectively. SigSeries receives the signal.
        /// </summary>
        private Steema.TeeChart.Styles.HighLow Upper;
        private Steema.TeeChart.Styles.HighLow Lower;
        private FastLine SigSeries;
        private int period;
        private int stperiod;
        private int smoothperiod;
        private int signal;
        private int mainma;
        private int secma;
        private double HighLevel;
        private double LowLevel;
        /// <summary>
        /// EMA multipliers use 2/(n+1), so period 20 gives 2/21 ≈ 0.0952 and n = 1 gives 1, which
        /// makes the EMA equal its input.
        /// </summary>
        private double EmaMultMain;
        private double EmaMultSmooth;
        private double EmaMultSig;

        public Ind_StochRSI()
        {
            this.EmaMultMain = 0.0;
            this.EmaMultSmooth = 0.0;
            this.EmaMultSig = 0.0;
            IndParamCollection coll1 = new IndParamCollection();
            // Combo values are 0 SMA, 2 EMA and 1 Wilder's, listed in a different order than their
            // values. The default value 1 selects Wilder's, and these values are the cases of the
            // mainma switch in DoCalcAndPlaceValue.
            IndComboItem[] items1 = new IndComboItem[] { new IndComboItem(0, "SMA"), new IndComboItem(2, "EMA"), new IndComboItem(1, "Wilder's") };
            coll1.Add(IndParamDef.NewComboBoxParam(4, "Main MA Type", 1, items1, false));
            coll1.Add(IndParamDef.NewIntegerSpinParam(1, "Period", 1.0, 20000.0, 20.0, 1.0, "12345678", null));
            // Only values 0 (SMA) and 2 (EMA) are offered, matching the two cases handled for
            // secma.
            IndComboItem[] items2 = new IndComboItem[] { new IndComboItem(0, "SMA"), new IndComboItem(2, "EMA") };
            coll1.Add(IndParamDef.NewComboBoxParam(6, "Second. MA Type", 0, items2, false));
            coll1.Add(IndParamDef.NewIntegerSpinParam(2, "St. Period", 2.0, 5000.0, 14.0, 1.0, "12345678", null));
            coll1.Add(IndParamDef.NewIntegerSpinParam(7, "Smoothing", 1.0, 5000.0, 1.0, 1.0, "12345678", null));
            coll1.Add(IndParamDef.NewIntegerSpinParam(3, "Signal", 1.0, 5000.0, 1.0, 1.0, "12345678", null));
            // The selected index picks from the level arrays in SetValues; the default 2 gives
            // HighLevel 80 and LowLevel 20.
            IndComboItem[] items3 = new IndComboItem[] { new IndComboItem(0, "None"), new IndComboItem(1, "90/10"), new IndComboItem(2, "80/20"), new IndComboItem(3, "70/30"), new IndComboItem(4, "60/40"), new IndComboItem(5, "50") };
            coll1.Add(IndParamDef.NewComboBoxParam(5, "Overbought/Oversold", 2, items3, false));
            coll1.Add(IndParamDef.NewColorStyleThicknessParam(0x186a4, "Line", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
            coll1.Add(IndParamDef.NewColorStyleThicknessParam(0x186a5, "Signal", (MTColor)System.Drawing.Color.Empty, 0, DashStyle.Solid, false));
            coll1.Add(IndParamDef.NewColorShadingParam(0x186a6, "Positive", new MTColor(1), 100.0, true, false));
            coll1.Add(IndParamDef.NewColorShadingParam(0x186a7, "Negative", new MTColor(2), 100.0, true, false));
            this.ParamDefinitions = coll1;
            // The series are created in the order band, band, line, and SetValues casts
            // PassedSeries[0..2] in that same order.
            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.HighlightFlag_DetectBand = true;
            // Series index 1, the Lower band, is put in SeriesNotToTrace.
            this.SeriesNotToTrace = new List<int>();
            this.SeriesNotToTrace.Add(1);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        /// <summary>
        /// Zeroing prevClose makes the next bar take the first-bar branch. Queue sizes come from
        /// fields set in SetValues, so SetValues must run first. Buffers not read in the chosen
        /// mode get capacity 1, except MainBufPos, which is always sized to period.
        /// </summary>
        public override void ClearState()
        {
            this.CurrentState.lastEMAUp = 0.0;
            this.CurrentState.lastEMADown = 0.0;
            this.CurrentState.lastSignalEMA = 0.0;
            this.CurrentState.lastSmoothEMA = 0.0;
            this.CurrentState.prevClose = 0.0;
            this.RSIValues = new FIFOQueue(this.stperiod);
            this.SaveRSIValues = new FIFOQueue(this.stperiod);
            this.MainBufPos = new FIFOQueue(this.period);
            this.SaveMainBufPos = new FIFOQueue(this.period);
            this.MainBufNeg = new FIFOQueue((this.mainma == 0) ? this.period : 1);
            this.SaveMainBufNeg = new FIFOQueue((this.mainma == 0) ? this.period : 1);
            this.SmoothBuf = new FIFOQueue((this.secma == 0) ? this.smoothperiod : 1);
            this.SaveSmoothBuf = new FIFOQueue((this.secma == 0) ? this.smoothperiod : 1);
            this.SignalBuf = new FIFOQueue((this.secma == 0) ? this.signal : 1);
            this.SaveSignalBuf = new FIFOQueue((this.secma == 0) ? this.signal : 1);
        }

        /// <summary>
        /// State is a struct, so this assignment copies every field. Main buffers are restored only
        /// in SMA mode and smoothing buffers only when secma is 0, because other modes never read
        /// them. RSIValues is always restored.
        /// </summary>
        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
            this.SaveRSIValues.CopyTo(this.RSIValues);
            if (this.mainma == 0)
            {
                this.SaveMainBufPos.CopyTo(this.MainBufPos);
                this.SaveMainBufNeg.CopyTo(this.MainBufNeg);
            }
            if (this.secma == 0)
            {
                this.SaveSmoothBuf.CopyTo(this.SmoothBuf);
                this.SaveSignalBuf.CopyTo(this.SignalBuf);
            }
        }

        /// <summary>
        /// Mirrors RestoreState: same fields, same mode conditions, opposite copy direction.
        /// </summary>
        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
            this.RSIValues.CopyTo(this.SaveRSIValues);
            if (this.mainma == 0)
            {
                this.MainBufPos.CopyTo(this.SaveMainBufPos);
                this.MainBufNeg.CopyTo(this.SaveMainBufNeg);
            }
            if (this.secma == 0)
            {
                this.SmoothBuf.CopyTo(this.SaveSmoothBuf);
                this.SignalBuf.CopyTo(this.SaveSignalBuf);
            }
        }

        /// <summary>
        /// Takes the largest of the adjusted Signal length, the adjusted Period length, and the raw
        /// St. Period window.
        /// </summary>
        public override int BarsNeededForAccurateValue() =>
            Math.Max(base.AdjustForEMA(this.ParamValues[3].IntValue), Math.Max(base.AdjustForEMA(this.ParamValues[1].IntValue), this.ParamValues[2].IntValue));

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // A previous close of 0 is treated as "no previous bar". The first bar seeds the
            // averages with zero and adds no move.
            double a = 100.0;
            if (this.CurrentState.prevClose == 0.0)
            {
                this.CurrentState.lastEMAUp = 0.0;
                this.CurrentState.lastEMADown = 0.0;
                this.CurrentState.lastSignalEMA = 0.0;
                this.CurrentState.lastSmoothEMA = 0.0;
            }
            else
            {
                // Of the two differences only the positive one is kept. For example, prev 10 and
                // close 12 give up 2 and down 0, prev 12 and close 10 give up 0 and down 2, and an
                // unchanged close gives 0 for both.
                double num = candle.Close - this.CurrentState.prevClose;
                double num2 = this.CurrentState.prevClose - candle.Close;
                if (candle.Close > this.CurrentState.prevClose)
                {
                    num2 = 0.0;
                }
                else if (candle.Close < this.CurrentState.prevClose)
                {
                    num = 0.0;
                }
                else
                {
                    num = 0.0;
                    num2 = 0.0;
                }
                // For SMA, each side is the average of its last period moves. For Wilder's with
                // period 14, a previous up average of 1 and a move of 2 give (1·13+2)/14 ≈ 1.071.
                // EMA moves each average toward the new move by EmaMultMain.
                switch (this.mainma)
                {
                    case 0:
                        this.MainBufPos.Add(num);
                        this.MainBufNeg.Add(num2);
                        this.CurrentState.lastEMAUp = this.MainBufPos.Average;
                        this.CurrentState.lastEMADown = this.MainBufNeg.Average;
                        break;

                    case 1:
                        this.CurrentState.lastEMAUp = ((this.CurrentState.lastEMAUp *(period - 1)) + num) / period;
                        this.CurrentState.lastEMADown = ((this.CurrentState.lastEMADown * (period -1)) + num2) / period;
                        break;

                    case 2:
                        this.CurrentState.lastEMAUp = this.CurrentState.lastEMAUp + (this.EmaMultMain * (num - this.CurrentState.lastEMAUp));
                        this.CurrentState.lastEMADown = this.CurrentState.lastEMADown + (this.EmaMultMain * (num2 - this.CurrentState.lastEMADown));
                        break;
                }
            }
            // Saved only after the averages are updated, so the next bar measures its move against
            // this close.
            this.CurrentState.prevClose = candle.Close;
            a = 100.0;
            // When the down average is zero, the ratio is forced to 1 instead of a division by
            // zero; the RSI is then 100 if the up average is non-zero, otherwise 50.
            double num3 = (this.CurrentState.lastEMADown == 0.0) ? 1.0 : (this.CurrentState.lastEMAUp / this.CurrentState.lastEMADown);
            // Example: up average 2 and down average 1 give a ratio of 2 and an RSI of 100·2/3 ≈
            // 66.67.
            a = ((this.CurrentState.lastEMADown == 0.0) && (this.CurrentState.lastEMAUp != 0.0)) ? 100.0 : ((100.0 * num3) / (1.0 + num3));
            // The RSI joins the stperiod window before its high and low are taken, so the current
            // value is always inside the range.
            this.RSIValues.Add(a);
            this.RSIValues.GetHighLow(out double num4, out double num5);
            // Stochastic rescale: window high 70, low 30 and RSI 50 give 100·20/40 = 50. A flat
            // window, including the first bar alone, gives 0.
            a = (num4 == num5) ? 0.0 : ((100.0 * (a - num5)) / (num4 - num5));
            // The main line smooths the stochastic value by SMA over smoothperiod or by EMA. With
            // Smoothing 1, both modes pass the value through unchanged.
            switch (this.secma)
            {
                case 0:
                    this.SmoothBuf.Add(a);
                    this.CurrentState.lastSmoothEMA = this.SmoothBuf.Average;
                    break;

                case 2:
                    this.CurrentState.lastSmoothEMA = this.CurrentState.lastSmoothEMA + (this.EmaMultSmooth * (a - this.CurrentState.lastSmoothEMA));
                    break;
            }
            // The signal smooths the already smoothed main line, not the raw stochastic, using the
            // same secondary MA type with the Signal length.
            switch (this.secma)
            {
                case 0:
                    this.SignalBuf.Add(this.CurrentState.lastSmoothEMA);
                    this.CurrentState.lastSignalEMA = this.SignalBuf.Average;
                    break;

                case 2:
                    this.CurrentState.lastSignalEMA = this.CurrentState.lastSignalEMA + (this.EmaMultSig * (this.CurrentState.lastSmoothEMA - this.CurrentState.lastSignalEMA));
                    break;
            }
            // Both bands plot the smoothed main line; only the level each is paired with differs.
            base.SetBandPoint(this.Upper, xCoord, this.CurrentState.lastSmoothEMA, this.HighLevel);
            base.SetBandPoint(this.Lower, xCoord, this.CurrentState.lastSmoothEMA, this.LowLevel);
            base.SetLinePoint(this.SigSeries, xCoord, this.CurrentState.lastSignalEMA);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1.0, double xmax = -1.0)
        {
            // The axis is fixed to 0–100 whatever the series hold.
            min = 0.0;
            max = 100.0;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines sit at the low level, 50 and the high level, for example 20/50/80. With
            // "None" they fall at 0/50/100.
            double[] baseLines = new double[] { this.LowLevel, 50.0, this.HighLevel };
            SpecialFormat = "0";
            return baseLines;
        }

        /// <summary>
        /// With default parameters this yields "StochRSI(20,14,1)".
        /// </summary>
        public override string LongNameWithParams =>
            string.Format("{1}({0})", this.ParamsString(null), CurrentIndFileHeaderREF.Name);

        public override string ParamsString(CultureInfo culture = null)
        {
            // Only Period, St. Period and Signal appear. The MA types, Smoothing and levels are
            // left out, and culture is not used for these integers.
            object[] args = new object[] { this.ParamValues[1].IntValue.ToString(), this.ParamValues[2].IntValue.ToString(), this.ParamValues[3].IntValue.ToString() };
            return string.Format("{0},{1},{2}", args);
        }

        /// <summary>
        /// After the base pass, the last high value of Upper is shown as Line and the last
        /// SigSeries point as Signal, or 0 when a series is empty. Each is tagged with the ID of
        /// its color parameter.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            this.ValueToShow[0] = (this.Upper.Count > 0) ? this.Upper.HighValues[this.Upper.Count - 1] : 0.0;
            this.ColorForValueToShow[0] = 0x186a4;
            this.ValueToShow[1] = (this.SigSeries.Count > 0) ? this.SigSeries.YValues[this.SigSeries.Count - 1] : 0.0;
            this.ColorForValueToShow[1] = 0x186a5;
        }

        public override string ShortNameWithParams =>
            string.Format("StochRSI(^1{0},{1},^2{2}^0)", this.ParamValues[1].IntValue.ToString(), this.ParamValues[2].IntValue.ToString(), this.ParamValues[3].IntValue.ToString());

        protected override void SetValues()
        {
            // Both arrays are indexed by the Overbought/Oversold combo value; for example, 3 gives
            // HighLevel 70 and LowLevel 30.
            int[] highLevelValues = new int[] { 100, 90, 80, 70, 60, 50 };
            this.HighLevel = highLevelValues[this.ParamValues[5].IntValue];
            int[] lowLevelValues = new int[] { 0, 10, 20, 30, 40, 50 };
            this.LowLevel = lowLevelValues[this.ParamValues[5].IntValue];
            this.period = this.ParamValues[1].IntValue;
            this.stperiod = this.ParamValues[2].IntValue;
            // If reading either parameter throws, smoothing falls back to 1 with EMA. A smoothing
            // value read before the exception is replaced by 1.
            try
            {
                this.smoothperiod = this.ParamValues[7].IntValue;
                this.secma = this.ParamValues[6].IntValue;
            }
            catch
            {
                this.smoothperiod = 1;
                this.secma = 2;
            }
            this.signal = this.ParamValues[3].IntValue;
            this.mainma = this.ParamValues[4].IntValue;
            // Computed every time, though each multiplier is read only in its EMA mode.
            this.EmaMultMain = 2.0 / ((double)(this.period + 1));
            this.EmaMultSmooth = 2.0 / ((double)(this.smoothperiod + 1));
            this.EmaMultSig = 2.0 / ((double)(this.signal + 1));
            // These casts depend on the series order set up in SeriesTypeList by the constructor.
            this.Upper = (Steema.TeeChart.Styles.HighLow) this.PassedSeries[0];
            this.Lower = (Steema.TeeChart.Styles.HighLow) this.PassedSeries[1];
            this.SigSeries = (FastLine) this.PassedSeries[2];
            bool onMain = this.ParamValues.OnChart == IndicatorShowType.OnMain;
            // Upper takes the Positive shading and Lower the Negative; each shading parameter's
            // Values[2] flag is passed along.
            base.SetHighLowColors(this.Upper, this.ParamValues[0x186a6].Values[2].Boolean, 0x186a4, -1, 0x186a6, -1, onMain);
            base.SetHighLowColors(this.Lower, this.ParamValues[0x186a7].Values[2].Boolean, 0x186a4, -1, -1, 0x186a7, onMain);
            base.SetColorThicknessStyle(this.SigSeries, 0x186a5, onMain);
            // A Signal of 1 makes the signal equal the main line, so its pen is made fully
            // transparent (alpha 0).
            if (this.signal == 1)
            {
                this.SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        /// <summary>
        /// Holds everything carried from one bar to the next. As a value type it is copied whole by
        /// SaveState and RestoreState.
        /// </summary>
        private struct State
        {
            public double lastEMAUp;
            public double lastEMADown;
            public double lastSignalEMA;
            public double lastSmoothEMA;
            public double prevClose;
        }
    }
}
