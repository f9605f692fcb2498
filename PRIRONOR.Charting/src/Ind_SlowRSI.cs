/*
 * Computes a slow RSI: each close is compared with an exponential moving average of the close
 * instead of the previous close. The gains and losses against that average are smoothed in one of
 * three ways and turned into a 0–100 value, and a signal EMA of that value is also computed. The
 * value is written to two band series, one against the overbought level and one against the
 * oversold level, and the signal goes to a line series. SetValues reads the parameters and
 * factors, and ClearState resets the running State and the period-sized queues, which SaveState
 * and RestoreState copy so a bar can be computed again. Recalculate runs the base pass and picks
 * the last values to display, while GetMinMaxY and GetYAxisGrid fix the vertical scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using PRIRONOR.Shared;
using System.Drawing;
using System.Globalization;


namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_SlowRSI : Indicator
    {

        // Identifier constants

        public const int ID_Period = 1;

        public const int ID_Signal = 2;

        public const int ID_WildersEMA = 3;

        public const int ID_Levels = 4;

        public const int ID_RSIType = 5;

        public const int ID_RSIPeriod = 6;

        /// <summary>
        /// Color IDs live in their own range apart from the numeric parameter IDs. Recalculate tags
        /// the displayed values with the main and signal IDs.
        /// </summary>
        public const int ID_ColorThickMain = 100200;

        public const int ID_ColorThickSignal = 100201;

        public const int ID_ColorPositive = 100202;

        public const int ID_ColorNegative = 100203;

        // Indicator specific structures

        private struct State
        {
            public double lastRSIEMA;			// EMA of Close
            public double lastEMAUp;			// corresponding ups
            public double lastEMADown;			// corresponding downs
            /// <summary>
            /// Signal line value: an EMA of the computed RSI, smoothed with EmaMultSig.
            /// </summary>
            public double lastEMA;
            /// <summary>
            /// Zero means no bar processed yet; DoCalcAndPlaceValue uses it to seed the price EMA
            /// from the first close and the other averages with zero.
            /// </summary>
            public double prevClose;
        }

        // Variables for current state and state save/restore

        private State SavedState, CurrentState;

        // Indicator buffers

        private FIFOQueue BufferPos, SavedBufferPos, BufferNeg, SavedBufferNeg;

        /// <summary>
        /// Combo index 0 Standard, 1 Cutler, 2 Harris. It selects the smoothing in
        /// DoCalcAndPlaceValue and the warm-up in BarsNeededForAccurateValue.
        /// </summary>
        private int RSIType = 0;

        /// <summary>
        /// Upper is compared against HighLevel and Lower against LowLevel. Both are fed the same
        /// RSI value.
        /// </summary>
        private HighLow Upper, Lower;
        private FastLine SigSeries;

        /// <summary>
        /// RSIperiod smooths the close, period smooths gains and losses and sizes the queues, and
        /// signal smooths the RSI.
        /// </summary>
        private int RSIperiod = 0;
        private int period = 0;
        private int signal = 0;
        private bool wilders = false;
        /// <summary>
        /// Taken from the level combo in SetValues. "None" gives 100/0 and "50" gives 50/50.
        /// </summary>
        private double HighLevel, LowLevel;


        // calculation values

        private double EmaMultMain = 0.0;
        /// <summary>
        /// All three factors are 2/(n+1). With the defaults, EMA period 10 gives 2/11 ≈ 0.1818,
        /// period 20 gives 2/21 ≈ 0.0952, and signal 2 gives 2/3.
        /// </summary>
        private double EmaMultSig = 0.0;
        private double RSIEmaMult = 0.0;

        //'Standard','Cutler','Harris'

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader FH1 = new IndFileHeader();
                FH1.ID = "SlowRSI";
                FH1.Name = "Slow RSI";
                FH1.ShortName = "SlRSI";
                FH1.CompiledType = typeof(Ind_SlowRSI);
                FH1.Version = new Version(1, 0, 0, 0);
                FH1.Description = "Slow RSI - The Slow Relative Strength Index is a version of the classic Relative Strength Index (RSI), adapted for usage on longer-term charts. While closely resembling the RSI, its calculation mechanism involves comparing the close price with its exponential moving average instead of its previous value. The overall sense of the indicator, though, remains the same: it compares the magnitude of a stock's recent gains to the magnitude of its recent losses on the scale from 0 to 100.";
                FH1.ValueNames = new List<string>() { "Line", "Signal" };
                // Pairs with ValueNames: Line maps to series 0 and Signal to series 2, so the
                // lower band, series 1, gets no name.
                FH1.ValueSeries = new List<int>() { 0, 2 };

                return FH1;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Defaults are EMA period 10, period 20, signal 2, Wilder smoothing on, Standard type and
        /// levels index 3 (70/30). The series order, two bands and then a line, matches the casts
        /// in SetValues.
        /// </summary>
        public Ind_SlowRSI()
            : base()
        {
            IndParamCollection Params1 = new IndParamCollection();
            Params1.Add(IndParamDef.NewIntegerSpinParam(Ind_SlowRSI.ID_RSIPeriod, "EMA Period", 1, 20000, 10, 1, "12345678"));
            Params1.Add(IndParamDef.NewIntegerSpinParam(Ind_SlowRSI.ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            Params1.Add(IndParamDef.NewIntegerSpinParam(Ind_SlowRSI.ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));
            Params1.Add(IndParamDef.NewCheckBoxParam(Ind_SlowRSI.ID_WildersEMA, "Use Wilder's Smoothing", 1)); //1=true
            IndComboItem[] RsiItems = new IndComboItem[3];
            RsiItems[0] = new IndComboItem(0, "Standard");
            RsiItems[1] = new IndComboItem(1, "Cutler");
            RsiItems[2] = new IndComboItem(2, "Harris");
            Params1.Add(IndParamDef.NewComboBoxParam(Ind_SlowRSI.ID_RSIType, "RSI Type", (int)(0), RsiItems));
            IndComboItem[] LevelItems = new IndComboItem[6];
            LevelItems[0] = new IndComboItem(0, "None");
            LevelItems[1] = new IndComboItem(1, "90/10");
            LevelItems[2] = new IndComboItem(2, "80/20");
            LevelItems[3] = new IndComboItem(3, "70/30");
            LevelItems[4] = new IndComboItem(4, "60/40");
            LevelItems[5] = new IndComboItem(5, "50");
            Params1.Add(IndParamDef.NewComboBoxParam(Ind_SlowRSI.ID_Levels, "Overbought/Oversold", (int)(3), LevelItems, false));
            Params1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line"));
            Params1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal"));
            Params1.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1)));
            Params1.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2)));

            this.ParamDefinitions = Params1;

            this.SeriesTypeList.Add(IndSeriesTypes.Band);	// First 2 are both bands for Upper/Lower
            this.SeriesTypeList.Add(IndSeriesTypes.Band);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);

            HighlightFlag_DetectBand = true;

            SeriesNotToTrace = new List<int>();
            // Series 1 is excluded. It is the lower band, which carries the same RSI value as
            // series 0.
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get
            {
                return (string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name));
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                // Lists EMA period, period and signal, with the ^1, ^2 and ^0 markers placed
                // around them.
                return (string.Format("SlRSI(^1{0},{1},^2{2}^0)", ParamValues[ID_RSIPeriod].IntValue, ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue));
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return (string.Format("{0},{1},{2}", ParamValues[ID_RSIPeriod].IntValue, ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue));
        }

        protected override void SetValues()
        {
            // The overbought and oversold tables are indexed by the same combo value, so index 3
            // gives 70 and 30.
            int[] OB = new int[] { 100, 90, 80, 70, 60, 50 };
            HighLevel = OB[ParamValues[Ind_SlowRSI.ID_Levels].IntValue];
            int[] OS = new int[] { 0, 10, 20, 30, 40, 50 };
            LowLevel = OS[ParamValues[Ind_SlowRSI.ID_Levels].IntValue];
            RSIperiod = ParamValues[Ind_SlowRSI.ID_RSIPeriod].IntValue;
            period = ParamValues[Ind_SlowRSI.ID_Period].IntValue;
            RSIType = ParamValues[Ind_SlowRSI.ID_RSIType].IntValue;
            signal = ParamValues[Ind_SlowRSI.ID_Signal].IntValue;
            wilders = (ParamValues[Ind_SlowRSI.ID_WildersEMA].IntValue != 0);

            RSIEmaMult = 2.0 / (RSIperiod + 1.0);
            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            Upper = (HighLow)PassedSeries[0]; //Positive
            Lower = (HighLow)PassedSeries[1]; //Negative
            SigSeries = (FastLine)PassedSeries[2]; //signal;

            // Whether the indicator is drawn on the main chart is passed to every color helper
            // below.
            bool onmain = (this.ParamValues.OnChart == IndicatorShowType.OnMain);
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, onmain);
            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, onmain);

            SetColorThicknessStyle(SigSeries, ID_ColorThickSignal, onmain);

            // With signal 1 the factor is 2/2 = 1, so the signal equals the RSI on every bar. Its
            // pen is then given alpha 0, which makes it invisible.
            if (signal == 1)
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        /// <summary>
        /// Setting prevClose to 0 makes the next candle take the first-bar branch. The queues are
        /// rebuilt with the current period, so SetValues must run first.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastRSIEMA = 0.0;
            CurrentState.lastEMAUp = 0.0;
            CurrentState.lastEMADown = 0.0;
            CurrentState.lastEMA = 0.0;
            CurrentState.prevClose = 0.0;

            BufferPos = new FIFOQueue(period);
            SavedBufferPos = new FIFOQueue(period);
            BufferNeg = new FIFOQueue(period);
            SavedBufferNeg = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufferPos.CopyTo(BufferPos);
            SavedBufferNeg.CopyTo(BufferNeg);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufferPos.CopyTo(SavedBufferPos);
            BufferNeg.CopyTo(SavedBufferNeg);
        }

        /// <summary>
        /// Standard mode needs ten times the period because its averages are recursive, while
        /// Cutler and Harris need only twice the period. With the defaults that is at least 200
        /// bars for Standard and 40 for the other two.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            if (RSIType == 0)   // standard
                return Math.Max(AdjustForEMA(ParamValues[ID_RSIPeriod].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue),
                                ParamValues[ID_Period].IntValue * 10));     // extra buffering
            else  // cutler or harris
                return Math.Max(AdjustForEMA(ParamValues[ID_RSIPeriod].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue),
                                ParamValues[ID_Period].IntValue * 2));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double up;

            // compute EMA ... somewhere someone made a mistake in Tulip so first computed ema will be off!

            if (CurrentState.prevClose == 0.0)
            {
                // First bar: the price EMA starts at the close and the other averages at zero, so
                // the first RSI is 50.
                CurrentState.lastEMAUp = 0.0;
                CurrentState.lastEMADown = 0.0;
                CurrentState.lastEMA = 0.0;
                CurrentState.lastRSIEMA = candle.Close;
            }
            else
            {
                // Add to ema 
                CurrentState.lastRSIEMA += RSIEmaMult * (candle.Close - CurrentState.lastRSIEMA);

                // Gains and losses are measured against the EMA that already includes this close.
                // Example: EMA 100, close 111 and factor 2/11 move the EMA to 102, giving diff 9
                // and refdiff 0.
                double diff = candle.Close - CurrentState.lastRSIEMA;
                double refdiff = CurrentState.lastRSIEMA - candle.Close;

                // After this branch at most one of diff and refdiff is nonzero. A close equal to
                // the EMA counts as neither a gain nor a loss.
                if (candle.Close > CurrentState.lastRSIEMA)
                {
                    refdiff = 0.0;
                }
                else if (candle.Close < CurrentState.lastRSIEMA)
                {
                    diff = 0.0;
                }
                else
                {
                    diff = 0.0;
                    refdiff = 0.0;
                }

                if (RSIType == 0)   // standard RSI - the fastest because it's an EMA!
                {   // see http://www.fmlabs.com/reference/default.htm?url=RSI.htm
                    if (wilders)    // Wilders smoothing
                    {
                        // Example: with period 20, lastEMAUp 1 and diff 9, the result is (1 × 19 +
                        // 9) / 20 = 1.4.
                        CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + diff) / period;
                        CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + refdiff) / period;
                    }
                    else
                    {
                        // Plain EMA of gains and losses with factor 2/(period+1). Zero entries
                        // pull both averages down.
                        CurrentState.lastEMAUp += EmaMultMain * (diff - CurrentState.lastEMAUp);
                        CurrentState.lastEMADown += EmaMultMain * (refdiff - CurrentState.lastEMADown);
                    }
                }
                else if (RSIType == 1)  // this version is believed to be Tulip's original version (as per ta_RVI_Cutler)
                {   // this calc is different, because cutler's rsi performs SMA over values instead of EMA
                    // Every bar is added, including zeros, so each average is a simple mean over
                    // the last period bars.
                    BufferPos.Add(diff);
                    BufferNeg.Add(refdiff);

                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }
                else
                {   // works as per ta_RVI_Harris
                    // Only nonzero moves are queued. Each average therefore covers the most recent
                    // period gains or period losses, however many bars that spans.
                    if (diff != 0.0)
                        BufferPos.Add(diff);
                    if (refdiff != 0.0)
                        BufferNeg.Add(refdiff);

                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }
            }

            // Stored after the branch so that only the very first candle sees the zero set by
            // ClearState.
            CurrentState.prevClose = candle.Close;

            up = 100;

            // With no losses the ratio falls back to 1 rather than dividing by zero; the RSI is
            // then 100 if there are gains and 50 if there are none.
            double vDown = CurrentState.lastEMADown == 0.0 ? 1.0 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            // Example: up average 1.4 and down average 0.6 give a ratio of 2.333 and an RSI of 100
            // × 2.333 / 3.333 = 70.
            up = (CurrentState.lastEMADown == 0.0 && CurrentState.lastEMAUp > 0.0) ? 100.0 : 100.0 * (vDown / (1.0 + vDown));

            // calculate signal - it's always an EMA though
            CurrentState.lastEMA += EmaMultSig * (up - CurrentState.lastEMA);

            // Set bands/lines and send
            SetBandPoint(Upper, xCoord, up, HighLevel);
            // Both bands receive the same RSI, paired with opposite thresholds. The signal line
            // receives the updated signal EMA.
            SetBandPoint(Lower, xCoord, up, LowLevel);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }


        /// <summary>
        /// The range is fixed at -1 to 101 whatever the data, which leaves a margin of one unit
        /// around the 0–100 scale.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            min = -1;
            max = 101;
        }


        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] grid;

            // Grid lines sit at the oversold level, 50 and the overbought level: 30, 50, 70 by
            // default, or 0, 50, 100 for "None".
            grid = new double[] { LowLevel, 50D, HighLevel };
            SpecialFormat = "0";
            return grid;
        }


        /// <summary>
        /// After the base pass, the displayed Line value is the last HighValues entry of the upper
        /// band and the Signal value is the last signal point. Each is 0 when its series is empty.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Interval is in seconds
            // series is the list of TeeChart series that the indicator needs to draw
            // each series is a Line series
            // The function needs to create the apropriate points in the series (XValues, YValues and Marks)
            // It could need to recalculate the candles, but it should not change them

            BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0D;
            ColorForValueToShow[1] = ID_ColorThickSignal;
        }
    }
}
