/*
 * Computes a rate-of-change indicator bar by bar. Each candle's chosen price is pushed into a
 * fixed-size queue, the line is the percent change from the oldest queued value, and the signal
 * line is an exponential average of that line. The constructor declares the parameters and two
 * line series. SetValues copies the parameters into fields and binds the series, and ClearState
 * then sizes the queue from the copied period before DoCalcAndPlaceValue runs once per candle.
 * SaveState and RestoreState snapshot and roll back the EMA and the queue together, and
 * Recalculate publishes the last point of each series as the displayed values.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting {
    //================================================================
    [Serializable]
    //================================================================
    public class Ind_ROC : Indicator {
        #region Constants
        //---------------------------------------------------------------
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;
        #endregion

        #region Static Properties
        //---------------------------------------------------------------
        public static IndFileHeader CurrentIndFileHeaderREF {
            get {
                // A new header is built on every read. The order of ValueNames matches the
                // ValueToShow slots filled in Recalculate: 0 is the line and 1 is the signal.
                IndFileHeader fh = new IndFileHeader();
                fh.ID = "ROC";
                fh.Name = "ROC";
                fh.ShortName = "ROC";
                fh.CompiledType = typeof(Ind_ROC);
                fh.Version = new Version(1, 0, 0, 0);
                fh.ValueNames = new List<string>() { "Line", "Signal" };
                fh.Description = "Rate of Change";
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
        //---------------------------------------------------------------
        private double EmaMult = 0;

        /// <summary>
        /// CurrentState is updated on every bar, and SavedState is the snapshot that RestoreState
        /// returns to. Because State is a struct, assigning one to the other copies the EMA value
        /// rather than sharing it.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Rolling window of the based-on price, created with capacity period. Its oldest entry is
        /// the reference price for the percent change. SavedBuff mirrors it so RestoreState can
        /// roll the window back.
        /// </summary>
        private FIFOQueue Buff;
        private FIFOQueue SavedBuff;

        private FastLine MainSeries;
        private FastLine SigSeries;

        //used copies of indparams
        private int period;
        private int signal;
        private int basedOn;
        #endregion

        //---------------------------------------------------------------
        public Ind_ROC() : base() {
            IndParamCollection pd = new IndParamCollection();

            // Parameter IDs double as ParamValues indexes, so ParamValues[1] is period, [2] is
            // signal and [3] is the based-on choice. The defaults are period 20 and signal 2, each
            // limited by its spin range.
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));
            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty));
            this.ParamDefinitions = pd;

            // Series order matters: index 0 is the ROC line and index 1 is the signal, matching
            // the casts of PassedSeries in SetValues.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Two slots, for the line and signal readouts that Recalculate fills.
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
                // Only period and signal appear; the based-on choice is left out of both the short
                // name and ParamsString.
                return string.Format("ROC(^1{0},^2{1}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
            }
        }

        //---------------------------------------------------------------
        public override string ParamsString(System.Globalization.CultureInfo culture = null) {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
        }

        //---------------------------------------------------------------
        protected override void SetValues() {
            //save a local copy of params
            period = ParamValues[1].IntValue;
            basedOn = ParamValues[3].IntValue;
            signal = ParamValues[2].IntValue;

            // Standard EMA weight: signal 2 gives 2/3 and signal 9 gives 0.2. Signal 1 gives a
            // weight of 1, so the signal line would equal the ROC line.
            EmaMult = 2.0 / (signal + 1.0);

            //convert series
            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            //colors
            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            // Styling runs first so that the signal-1 check below can override this pen with a
            // fully transparent color, hiding a line that would coincide with the main one.
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            //hide line if no EMA
            if (signal == 1)
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        //---------------------------------------------------------------
        public override void ClearState() {
            // Returns to the no-bars-seen state. The queues are sized by period, so this relies on
            // SetValues having already stored the current period.
            CurrentState.lastEMA = 0;
            Buff = new FIFOQueue(period);
            SavedBuff = new FIFOQueue(period);
        }

        //---------------------------------------------------------------
        protected override void RestoreState() {
            // Rolls back the EMA and the price window together to the last SaveState snapshot.
            // Restoring only one of them would let the next bar mix a new window with an old
            // average.
            CurrentState = SavedState;
            SavedBuff.CopyTo(Buff);
        }

        //---------------------------------------------------------------
        protected override void SaveState() {
            SavedState = CurrentState;
            Buff.CopyTo(SavedBuff);
        }

        //---------------------------------------------------------------
        public override int BarsNeededForAccurateValue() {
            // Takes the larger of the bar count that AdjustForEMA returns for the signal and the
            // period needed to fill the window.
            return Math.Max(AdjustForEMA(ParamValues[2].IntValue), ParamValues[1].IntValue);
        }

        //--------------------------------------------------------
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
            //buffer
            double tmp = GetCandleValue(candle, basedOn);
            // The new price is added before First is read. For example, with 100 still the oldest
            // queued price and a new price of 105, the value is (105-100)*100/100 = 5.
            Buff.Add(tmp);
            double first = Buff.First;

            //calc
            double value = 0.0;
            // On the very first bar there is nothing to compare with, so the line starts at 0
            // (no change) and the EMA is seeded to the same value.
            if (Buff.Count == 1) {
                CurrentState.lastEMA = 0.0;
                value = 0.0;
            }
            else if (first == 0) {
                // A zero reference price would divide by zero, so the line reports no change
                // instead.
                value = 0.0;
            }
            else {
                value = (tmp - first) * 100.0 / first;
            }


            //calc ema
            CurrentState.lastEMA += EmaMult * (value - CurrentState.lastEMA);

            //draw
            SetLinePoint(MainSeries, xCoord, value);
            // The signal point is the EMA just updated from this bar's value. With weight 2/3, a
            // previous EMA of 0 and a value of 6, it becomes 4.
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }

        //--------------------------------------------------------
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat) {
            // The one-element array holds 0, so the only grid level is the no-change line. Labels
            // get the "0" numeric format, which shows no decimals.
            double[] levels = new double[1];
            SpecialFormat = "0";

            return levels;
        }

        //--------------------------------------------------------
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series,
            bool FullRecalc) {
            //actual calc and draw
            BaseRecalculate(candles, interval, series, FullRecalc);

            //find last val
            if (series.Count > 0 && series[0].Count > 0) {
                // The last Y value of the ROC line, or 0 when there is no series or no point. The
                // color slot receives the parameter ID, not a color.
                ValueToShow[0] = series[0].YValues[series[0].Count - 1];
            }
            else {
                ValueToShow[0] = 0;
            }
            ColorForValueToShow[0] = Ind_ROC.ID_ColorMain;

            if (series.Count > 1 && series[1].Count > 0) {
                ValueToShow[1] = series[1].YValues[series[1].Count - 1];
            }
            else {
                ValueToShow[1] = 0;
            }
            ColorForValueToShow[1] = Ind_ROC.ID_ColorSig;
        }

        #region Structs

        //---------------------------------------------------------------
        private struct State {
            /// <summary>
            /// The only running value carried between bars besides the queue; the main line itself
            /// is recomputed from the window on every bar.
            /// </summary>
            public double lastEMA;
        }

        #endregion
    }
}
