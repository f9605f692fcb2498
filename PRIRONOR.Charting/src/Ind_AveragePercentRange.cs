/*
 * Indicator that plots each candle's high/low range as a percent. The value is smoothed either by
 * an EMA or by a simple moving average over a FIFOQueue of Period values, chosen by the Use EMA
 * parameter. ClearState uses the period and mode set by SetValues, and builds the queues only in
 * moving-average mode. SaveState and RestoreState copy the state struct and, in that mode, the
 * queue, and Recalculate publishes the last plotted value for display.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;


namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_AveragePercentRange : Indicator
    {
        // Parameters
        public const int ID_Period = 1;
        public const int ID_UseEMA = 3;
        public const int ID_ColorMain = 100200;

        private State SavedState, CurrentState;

        private FIFOQueue Buff, SavedBuff;
        private FastLine MainSeries;
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = "ACRP";
                h.Name = "Average Candle Range %";
                h.ShortName = "ACRP";
                h.CompiledType = typeof(Ind_AveragePercentRange);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Average Candle Range Percent. Moving average of the High/Low candle range - ((High/Low)-1)*100";
                h.ValueNames = new List<string> { "Line" };
                return h;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        private int period;
        private double EmaMult = 0;
        private bool UseEMA = false;

        /* Indicator definition */
        #region  Indicator definition
        public Ind_AveragePercentRange()
        {
            IndParamCollection ParamDefs = new IndParamCollection();
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678", true));
            ParamDefs.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 1, true));
            ParamDefs.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AveragePercentRange.ID_ColorMain, "Line", System.Drawing.Color.Empty, 0, 0, false));

            this.ParamDefinitions = ParamDefs;
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }
        #endregion

        #region  Base Props

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("^1ACR({0})", this.ParamValues[ID_Period].IntValue.ToString()); }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            // ovde se odredjuje sta ce da se prikazuje u Params placeholderu u labeli u charts dodeljenom grafiku
            return string.Format("{0}", this.ParamValues[ID_Period].IntValue.ToString());
        }
        protected override void SetValues()
        {
            period = this.ParamValues[ID_Period].IntValue;
            UseEMA = this.ParamValues[ID_UseEMA].IntValue != 0;
            // EMA multiplier. For example, period 20 gives 2 / 21, about 0.095.
            EmaMult = 2.0 / (period + 1.00);

            MainSeries = (FastLine)this.PassedSeries[0];
            SetColorThicknessStyle(MainSeries, ID_ColorMain, this.ParamValues.OnChart == IndicatorShowType.OnMain);
        }
        #endregion Base Props

        #region Processing
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;

            if (!UseEMA)
            {
                Buff = new FIFOQueue(period);
                // Both queues get the same capacity, which CopyTo requires in SaveState and
                // RestoreState.
                SavedBuff = new FIFOQueue(period);
            }
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            if (!UseEMA)
                SavedBuff.CopyTo(Buff);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            if (!UseEMA)
                Buff.CopyTo(SavedBuff);
        }
        public override int BarsNeededForAccurateValue()
        {
            // Both arguments to Math.Max are the period, so the period itself is passed on.
            return AdjustForEMA(Math.Max(ParamValues[ID_Period].IntValue, ParamValues[ID_Period].IntValue));
        }
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle,
                                                    bool FullRecalc)
        {
            double val = 0;
            // A zero Low gives 0 instead of dividing by zero. Otherwise, for example, High 105 and
            // Low 100 give (1.05 - 1) * 100 = 5.
            if (candle.Low == 0)
                val = 0;
            else
                val = (candle.High / candle.Low - 1) * 100;

            // A lastEMA of 0 stands for "no value yet". So the first candle, or any candle after a
            // zero result, seeds the line with its own value. In moving-average mode the seed also
            // goes into the queue.
            if (CurrentState.lastEMA == 0)
            {
                CurrentState.lastEMA = val;
                if (!UseEMA)
                    Buff.Add(CurrentState.lastEMA);

            }
            else
            {
                if (!UseEMA)
                {
                    Buff.Add(val);
                    // Average of the queued values, up to period of them, because Add drops the
                    // oldest value once the queue is full.
                    CurrentState.lastEMA = Buff.Average;
                }
                else
                {
                    // For example, multiplier 0.5, previous value 4 and new value 6 give 5.
                    CurrentState.lastEMA += EmaMult * (val - CurrentState.lastEMA);
                }
            }

            SetLinePoint(MainSeries, xCoord, CurrentState.lastEMA);
        }
        public override void Recalculate(List<ChartCandle> candles, long interval,
                                         List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Takes the newest Y of the first series, or 0 when there is none.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
        }
        #endregion

   
        /// <summary>
        /// A value type, so SaveState and RestoreState copy it by assignment.
        /// </summary>
        private struct State
        {
            // parameters
            public double lastEMA; // to ad for accuracy
        }
    }
}
