/*
 * Computes a relative strength index from successive closes. Each bar splits the close-to-close
 * move into a gain and a loss, averages them by one of three methods, and turns their ratio into a
 * 0 to 100 value with an exponential signal line. The value is drawn as two band series carrying
 * the same point, one shaded against the upper level and one against the lower, plus a line for
 * the signal. ClearState sizes the queues from the period that SetValues stores. SaveState and
 * RestoreState snapshot the averages, the previous close and both queues together.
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
    public class Ind_RSI : Indicator {
        #region Constants
        //---------------------------------------------------------------
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_WildersEMA = 3;
        public const int ID_Levels = 4;
        public const int ID_RSIType = 5;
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
                fh.ID = "RSI";
                fh.Name = "RSI";
                fh.ShortName = "RSI";
                fh.CompiledType = typeof(Ind_RSI);
                fh.Version = new Version(1, 0, 0, 0);
                fh.ValueNames = new List<string>() { "Line", "Signal" };
                // Maps the two value names to series indexes: Line reads band series 0 and Signal
                // reads line series 2, skipping the second band.
                fh.ValueSeries = new List<int>() { 0, 2 };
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
        //-------------------------------------------------------------------
        private double EmaMultMain = 0;
        private double EmaMultSig = 0;

        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Windows of recent gains and losses used by the Cutler and Harris types; the standard
        /// type leaves them untouched. Each has a saved twin for RestoreState.
        /// </summary>
        private FIFOQueue BufferPos;
        private FIFOQueue SavedBufferPos;
        private FIFOQueue BufferNeg;
        private FIFOQueue SavedBufferNeg;
        /// <summary>
        /// 0 is standard, 1 is Cutler and 2 is Harris, following the combo items in the
        /// constructor.
        /// </summary>
        private int RSIType;
        private HighLow Upper;
        private HighLow Lower;
        private FastLine SigSeries;

        //used copies of indparams
        private int period;
        private int signal;
        private bool wilders;
        private double HighLevel;
        private double LowLevel;
        #endregion



        //------------------------------------------------------------
        public Ind_RSI() : base() {
            IndParamCollection pd = new IndParamCollection();

            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));
            // A default of 1 means Wilder's smoothing is on unless the user clears it.
            pd.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));

            //RSI Type
            IndComboItem[] rsitypes = new IndComboItem[] { 
                new IndComboItem(0, "Standard"), 
                new IndComboItem(1, "Cutler"), 
                new IndComboItem(2, "Harris")
            };

            pd.Add(IndParamDef.NewComboBoxParam(ID_RSIType, "RSI Type", 0, rsitypes));

            //high and low levels
            IndComboItem[] levelTypes = new IndComboItem[] { 
                new IndComboItem(0, "None"), 
                new IndComboItem(1, "90/10"), 
                new IndComboItem(2, "80/20"), 
                new IndComboItem(3, "70/30"), 
                new IndComboItem(4, "60/40"),
                new IndComboItem(5, "50"),
            };
            // A default index of 3 selects 70/30. The index is later used directly into the level
            // arrays in SetValues, so item order must match those arrays.
            pd.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 3, levelTypes, false));

            //colors
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true));
            this.ParamDefinitions = pd;


            // Series 0 and 1 are bands and series 2 is the signal line; SetValues casts
            // PassedSeries in this same order.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Series 1 is excluded from tracing. It carries the same value as series 0 and differs
            // only in the level it is shaded against.
            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        //---------------------------------------------------------------
        public override string LongNameWithParams {
            get {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        //---------------------------------------------------------------
        public override string ShortNameWithParams {
            get {
                return string.Format("RSI(^1{0},^2{1}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
            }
        }

        //---------------------------------------------------------------
        public override string ParamsString(System.Globalization.CultureInfo culture = null) {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
        }

        //---------------------------------------------------------------
        protected override void SetValues() {
            //high and low levels
            int[] high = new int[] { 100, 90, 80, 70, 60, 50 };
            // The level choice indexes both arrays: choice 3 gives 70 and 30, choice 5 gives 50
            // for both, and choice 0 gives 100 and 0.
            HighLevel = high[ParamValues[4].IntValue];
            int[] low = new int[] { 0, 10, 20, 30, 40, 50 };
            LowLevel = low[ParamValues[4].IntValue];

            //save a local copy of params
            period = ParamValues[1].IntValue;
            RSIType = ParamValues[5].IntValue;
            signal = ParamValues[2].IntValue;
            // Any nonzero checkbox value turns Wilder's smoothing on.
            wilders = ParamValues[3].IntValue == 0 ? false : true;

            // With period 14 the weight is 2/15, about 0.133. Wilder's form in DoCalcAndPlaceValue
            // instead gives the new change a weight of 1/14.
            EmaMultMain = 2.0 / (period + 1.0);
            EmaMultSig = 2.0 / (signal + 1.0);

            //convert series
            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];

            //colors
            bool nonOver = ParamValues.OnChart == IndicatorShowType.OnMain;
            // The upper band gets the positive shading ID and the lower band the negative one, and
            // both take their line style from ID_ColorThickMain.
            SetHighLowColors(Upper, ParamValues[Ind_RSI.ID_ColorPositive].Values[2].Boolean,
                ID_ColorThickMain, -1, ID_ColorPositive, -1, nonOver);
            SetHighLowColors(Lower, ParamValues[Ind_RSI.ID_ColorNegative].Values[2].Boolean,
                ID_ColorThickMain, -1, -1, ID_ColorNegative, nonOver);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSignal, nonOver);

            //hide line if no EMA
            if (signal == 1)
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        //---------------------------------------------------------------
        public override void ClearState() {
            // Zeroing prevClose makes the next bar a seeding bar, on which the averages are set to
            // zero rather than updated.
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastEMA = 0;
            CurrentState.prevClose = 0;
            BufferPos = new FIFOQueue(period);
            SavedBufferPos = new FIFOQueue(period);
            BufferNeg = new FIFOQueue(period);
            SavedBufferNeg = new FIFOQueue(period);
        }

        //---------------------------------------------------------------
        protected override void RestoreState() {
            CurrentState = SavedState;
            SavedBufferPos.CopyTo(BufferPos);
            SavedBufferNeg.CopyTo(BufferNeg);
        }

        //---------------------------------------------------------------
        protected override void SaveState() {
            SavedState = CurrentState;
            BufferPos.CopyTo(SavedBufferPos);
            BufferNeg.CopyTo(SavedBufferNeg);
        }

        //---------------------------------------------------------------
        public override int BarsNeededForAccurateValue() {
            // The standard type is recursive and keeps memory of old bars, so it asks for ten
            // periods. The window-based Cutler and Harris types ask for two. Both take the larger
            // figure with the signal's AdjustForEMA count.
            if (RSIType == 0) //standard
                return Math.Max(AdjustForEMA(ParamValues[2].IntValue), ParamValues[1].IntValue * 10);
            else //cutler, harris
                return Math.Max(AdjustForEMA(ParamValues[2].IntValue), ParamValues[1].IntValue * 2);
        }

        //--------------------------------------------------------
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
            // A zero previous close marks the first bar after ClearState, so averages are seeded
            // with zero instead of updated; a genuine close of exactly 0 would also re-seed.
            if (CurrentState.prevClose == 0) {
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
                CurrentState.lastEMA = 0;
            }
            else { //change
                // change and dchange start as the same move with opposite signs, and the branches
                // below keep only the positive side. For example, a close going from 10 to 12
                // leaves change 2 and dchange 0, and an unchanged close zeroes both.
                double change = candle.Close - CurrentState.prevClose;
                double dchange = CurrentState.prevClose - candle.Close;

                if (candle.Close > CurrentState.prevClose) {
                    dchange = 0;
                }
                else if (candle.Close < CurrentState.prevClose) {
                    change = 0;
                }
                else {
                    change = 0;
                    dchange = 0;
                }

                if (RSIType == 0) {
                    if (wilders == true) {
                        // Wilder's smoothing multiplies the previous average by (period-1), adds
                        // the new move and divides by period. With period 14, an average of 1 and
                        // a gain of 3, this gives (13+3)/14 ≈ 1.143.
                        CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + change) / period;
                        CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + dchange) / period;
                    }
                    else {
                        CurrentState.lastEMAUp += EmaMultMain * (change - CurrentState.lastEMAUp);
                        CurrentState.lastEMADown += EmaMultMain * (dchange - CurrentState.lastEMADown);
                    }
                }
                else if (RSIType == 1) { //cutler
                    // Cutler: every bar's gain and loss enters the window, zeros included, so each
                    // average is a simple mean over the last bars in the queue.
                    BufferPos.Add(change);
                    BufferNeg.Add(dchange);
                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }
                else { //harris
                    // Harris: only nonzero moves are queued, so gains are averaged over up bars
                    // only and losses over down bars only. A flat bar changes neither queue.
                    if (change != 0)
                        BufferPos.Add(change);

                    if (dchange != 0)
                        BufferNeg.Add(dchange);

                    CurrentState.lastEMAUp = BufferPos.Average;
                    CurrentState.lastEMADown = BufferNeg.Average;
                }
            }

            // Stored after the averages so that the next bar compares against this close.
            CurrentState.prevClose = candle.Close;

            //calc value
            double value;
            value = 100;
            // With no losses the value stays 100 (or 50 when there are no gains either) rather than
            // dividing by zero; for example up 2 and down 1 gives RS 2 and value 66.7.
            double RS = (CurrentState.lastEMADown == 0) ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            if (CurrentState.lastEMADown != 0 || CurrentState.lastEMAUp == 0)
                value = 100.0 * RS / (1 + RS);


            //calc ema
            CurrentState.lastEMA += EmaMultSig * (value - CurrentState.lastEMA);

            //add points
            SetBandPoint(Upper, xCoord, value, HighLevel); //second value to color to
            // Both bands receive the same value; only the second argument, the level each one is
            // shaded against, differs.
            SetBandPoint(Lower, xCoord, value, LowLevel); //second value to color to
            // The signal starts from 0 after ClearState, so its first points ramp toward the
            // value. With weight 2/3 and a first value of 50, the first signal point is 33.3.
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }

        //------------------------------------------------------------
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1) {
            // A fixed range of -1 to 101 regardless of the data, one unit beyond the 0 to 100 that
            // the value can reach.
            max = 101;
            min = -1;
        }

        //--------------------------------------------------------
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat) {
            // Grid lines sit at the chosen levels and the midline. With level choice 5, all three
            // are 50, and with choice 0 they are 0, 50 and 100.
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
            // The color slots hold parameter IDs rather than colors.
            ColorForValueToShow[0] = Ind_RSI.ID_ColorThickMain;

            // The line readout above comes from the upper band, which carries the index value. The
            // signal readout is the last EMA point, or 0 before any bar is drawn.
            if (SigSeries.Count > 0)
                ValueToShow[1] = SigSeries.YValues[SigSeries.Count - 1];
            else
                ValueToShow[1] = 0;
            ColorForValueToShow[1] = Ind_RSI.ID_ColorThickSignal;
        }

        #region Structs
        //---------------------------------------------------------------
        private struct State {
            /// <summary>
            /// lastEMAUp and lastEMADown hold the averaged gain and loss for every type, including
            /// the window-averaged Cutler and Harris types. A prevClose of 0 marks the seeding bar.
            /// </summary>
            public double lastEMAUp;
            public double lastEMADown;
            public double lastEMA;
            public double prevClose;
        }
        #endregion
    }
}
