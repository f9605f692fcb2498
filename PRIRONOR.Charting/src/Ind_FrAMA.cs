/*
 * Computes a fractal adaptive moving average, an exponential-style average whose smoothing factor
 * is derived each bar. The factor comes from comparing the price ranges of two adjacent
 * half-windows with the range over the whole window. Each bar adds its high and low to LastHalf;
 * once LastHalf is full, its entries at indices 0 and 1 are first copied into FirstHalf. Until
 * FirstHalf is also full, the output is simply the chosen price. SetValues must run before
 * ClearState, which sizes all queues from the adjusted period.
 */
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System.Globalization;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_FrAMA : Indicator
    {
        public new static IndFileHeader CurrentIndFileHeaderREF { get {
                IndFileHeader h = new IndFileHeader();
                h.ID = "FrAMA"; h.Name = "FrAMA"; h.ShortName = "FrAMA"; h.CompiledType = typeof(Ind_FrAMA);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Fractal Adaptive Moving Average -  uses fractal geometry to dynamically adjust its smoothing period to suit the changing price action over time. ";
                h.MoreInfoURL = "http://www.mesasoftware.com/papers/FRAMA.pdf";
                h.ValueNames = new List<string>() { "Line" };
                h.ValueHint = "";
                return (h); } }

        public new static IndicatorShowType ShowTypeREF { get { return (IndicatorShowType.OnMain); } }

        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int ID_ColorThick = 100200;

        public Ind_FrAMA() : base()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty));
            this.ParamDefinitions = pc;
            SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams { get { return (string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name)); } }
        public override string ShortNameWithParams { get { return (string.Format("^1FrAMA({0})", this.ParamsString())); } }
        public override string ParamsString(CultureInfo culture = null)
        {
            return (string.Format("{0}", this.ParamValues[ID_Period].LongValue.ToString()));
        }

        private struct State
        {
            public double lastFrAMA;
        }
        /// <summary>
        /// Each queue stores two entries per bar, a high and a low, so a capacity of period covers
        /// period / 2 bars.
        /// </summary>
        private FIFOQueue LastHalf, FirstHalf;
        private State SavedState, CurrentState;
        private FIFOQueue SavedLastHalf, SavedFirstHalf;
        FastLine theSeries;
        private int period;
        private int basedOn;
        /// <summary>
        /// Holds log10(2), used to turn a ratio of base-10 logarithms into a base-2 logarithm.
        /// </summary>
        private double Log2;  

        protected override void SetValues()
        {
            period = this.ParamValues[ID_Period].IntValue;
            basedOn = this.ParamValues[ID_BasedOn].IntValue;
            Log2 = Math.Log10(2);
            // Rounded up to even so the two halves split evenly: 21 becomes 22, with each half
            // then covering 11 bars.
            if (period % 2 != 0) period++;

            theSeries = (FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
        }

        public override void ClearState()
        {
            LastHalf = new FIFOQueue(period); FirstHalf = new FIFOQueue(period);
            SavedLastHalf = new FIFOQueue(period); SavedFirstHalf = new FIFOQueue(period);
            CurrentState.lastFrAMA = 0;
        }

        protected override void RestoreState()
        {
            SavedLastHalf.CopyTo(LastHalf); SavedFirstHalf.CopyTo(FirstHalf);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            LastHalf.CopyTo(SavedLastHalf); FirstHalf.CopyTo(SavedFirstHalf);
            SavedState = CurrentState;
        }

        /// <summary>
        /// Uses the raw parameter plus one, so a period of 20 gives 21.
        /// </summary>
        public override int BarsNeededForAccurateValue() { return (this.ParamValues[ID_Period].IntValue + 1); }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Start at the beginning - 2 periods are needed: a full one for the new xQueue and one more for the lastFrAMA update
            // initially start with 1 period so we can update I guess. Calculate one at a time til we get the 2 periods for the first one
            //
            double val = GetCandleValue(candle, basedOn);

            if (LastHalf.Count == LastHalf.Capacity)
            {
                // Copies the two entries at indices 0 and 1 before the new pair is added, so they
                // carry on into FirstHalf.
                FirstHalf.Add(LastHalf[0]); FirstHalf.Add(LastHalf[1]);
            }
            LastHalf.Add(candle.High); LastHalf.Add(candle.Low);

            if (FirstHalf.Count == FirstHalf.Capacity)
            {
                // more than a full period for first half of queue, have enough for calc 
                double lastHigh, lastLow;
                this.LastHalf.GetHighLow(out lastHigh, out lastLow);
                double firstHigh, firstLow;
                this.FirstHalf.GetHighLow(out firstHigh, out firstLow);

                // n1 and n2 are the range of each half per bar (integer division by period / 2),
                // and n3 is the combined range per bar over the whole window.
                double n1 = (lastHigh - lastLow) / (period / 2);
                double n2 = (firstHigh - firstLow) / (period / 2);
                double n3 = (Math.Max(lastHigh, firstHigh) - Math.Min(lastLow, firstLow)) / period;
                // A default factor of 1 makes the output equal the price whenever a divide by zero
                // would occur.
                double FrAMAPrev = 1;
                if (n1 + n2 != 0 && n3 != 0) // Don't do a divide by zero
                {
                    // The fractal dimension is log2((n1 + n2) / n3). For period 20, half ranges of
                    // 4 and 6 give n1 0.4 and n2 0.6, and an overall range of 8 gives n3 0.4. D is
                    // then log2(2.5), about 1.32, and the factor exp(-4.6 * 0.32) is about 0.227.
                    double ln = (Math.Log10(n1 + n2) - Math.Log10(n3)) / Log2;
                    FrAMAPrev = Math.Exp(-4.6 * (ln - 1));
                }
                // The factor is held between 0.01 and 1, so the average neither stalls completely
                // nor overshoots the price.
                FrAMAPrev = Math.Max(Math.Min(FrAMAPrev, 1), 0.01);
                // With the 0.227 factor, a previous average of 100 and a price of 104 give about
                // 100.91.
                val = CurrentState.lastFrAMA + FrAMAPrev * (val - CurrentState.lastFrAMA);
            }
            // Before both halves are full this stores the raw price, seeding the average for the
            // first adaptive bar.
            CurrentState.lastFrAMA = val;
            SetLinePoint(theSeries, xCoord, CurrentState.lastFrAMA);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // The last Y of the series, or 0 when nothing has been plotted.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
    }
}
