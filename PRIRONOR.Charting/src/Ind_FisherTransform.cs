/*
 * Computes the Fisher transform of a chosen price together with a signal line taken from the same
 * values. Each bar pushes its high and low into rolling queues sized by Period and places the
 * price within that range. The result is smoothed with the previous normalized value, and the
 * logarithmic Fisher step is then smoothed with the previous Fisher value. SetValues must run
 * before ClearState, because ClearState sizes the queues from the period and signal that SetValues
 * stores. SaveState and RestoreState copy the running state and all three queues to and from their
 * saved twins, so calculation can resume from the last saved bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_FisherTransform : Indicator
    {
        public new static IndFileHeader CurrentIndFileHeaderREF { get {
                IndFileHeader h = new IndFileHeader();
                h.ID = "FTR"; h.Name = "Fisher Transform"; h.ShortName = "FTR"; h.CompiledType = typeof(Ind_FisherTransform);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Fisher Transform - published by John Ehlers in the Stocks and Commodity Magazine Nov. 2002. " +
                    "It is used to identify price reversals and is based on the assumption that prices behave like a " +
                    "square wave and do not follow a Gaussian or normal distribution.";
                h.MoreInfoURL = "http://www.binarytribune.com/forex-trading-indicators/ehlers-fisher-transform";
                h.ValueNames = new List<string>() { "Line", "Signal" };
                return (h); } }

        public new static IndicatorShowType ShowTypeREF { get { return (IndicatorShowType.OnMainLowerThird); } }

        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;

        public Ind_FisherTransform() : base()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 9));
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 4, StandardBasedOnItems));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty));
            this.ParamDefinitions = pc;
            // Two line series, main first and signal second, in the order SetValues reads them
            // from PassedSeries.
            SeriesTypeList.Add(IndSeriesTypes.Line); SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams { get { return (string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name)); } }
        public override string ShortNameWithParams { get { return (string.Format("FTR(^1{0},^2{1}^0)", ParamValues[ID_Period].IntValue.ToString(),
                                    ParamValues[ID_Signal].IntValue.ToString())); } }
        public override string ParamsString(CultureInfo culture = null)
        {
            return (string.Format("{0},{1}", this.ParamValues[ID_Period].IntValue.ToString(), this.ParamValues[ID_Signal].IntValue.ToString()));
        }

        private struct State
        {
            /// <summary>
            /// The previous smoothed normalized price and the previous Fisher value, both carried
            /// from one bar into the next.
            /// </summary>
            public double PrevVal, PrevFish;  
        }
        private State SavedState, CurrentState;

        /// <summary>
        /// The high and low queues hold Period bars; BuffFish holds Signal Fisher values for the
        /// signal line.
        /// </summary>
        private FIFOQueue BuffHigh, BuffLow, BuffFish;
        private FIFOQueue SavedBuffHigh, SavedBuffLow, SavedBuffFish;

        FastLine MainSeries, SigSeries;
        private int period, signal;
        private int basedon;

        protected override void SetValues()
        {
            period = this.ParamValues[ID_Period].IntValue;
            signal = this.ParamValues[ID_Signal].IntValue;
            // Guards against a zero signal so the Fisher queue gets at least one slot.
            if (signal == 0) signal = 1;
            basedon = ParamValues[ID_BasedOn].IntValue;

            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];
            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
            // With a signal of 1 the signal pen is given zero alpha, which hides that line.
            if (this.signal == 1) SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        public override void ClearState()
        {
            CurrentState.PrevVal = 0.0; CurrentState.PrevFish = 0;
            BuffHigh = new FIFOQueue(period); SavedBuffHigh = new FIFOQueue(period); 
            BuffLow = new FIFOQueue(period); SavedBuffLow = new FIFOQueue(period); 
            BuffFish = new FIFOQueue(signal); SavedBuffFish = new FIFOQueue(signal);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffHigh.CopyTo(BuffHigh);
            SavedBuffLow.CopyTo(BuffLow);
            SavedBuffFish.CopyTo(BuffFish);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            BuffHigh.CopyTo(SavedBuffHigh);
            BuffLow.CopyTo(SavedBuffLow);
            BuffFish.CopyTo(SavedBuffFish);
        }

        /// <summary>
        /// Whichever window is longer, so a period of 9 and a signal of 2 give 9.
        /// </summary>
        public override int BarsNeededForAccurateValue() { return (Math.Max(ParamValues[ID_Period].IntValue, ParamValues[ID_Signal].IntValue)); }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double val = GetCandleValue(candle, basedon);
            BuffHigh.Add(candle.High); 
            BuffLow.Add(candle.Low);
            double high, low, unused;
            // Only the low of the low queue and the high of the high queue are used, giving the
            // lowest low and highest high over the window.
            BuffLow.GetHighLow(out unused, out low);
            BuffHigh.GetHighLow(out high, out unused);
            if (high == low) high = low + 0.00001;  // So the divide won't go to zero

            // The price's position in the range is shifted to -0.5..0.5, scaled by 0.66 and added
            // to 0.67 of the previous value. Example: a price of 105 in a 100 to 110 range with a
            // previous value of 0.3 gives 0 + 0.201 = 0.201.
            double nV = 0.66 * ((val - low) / (high - low) - 0.5) + 0.67 * CurrentState.PrevVal;  // Val2 in TS
            // Clamping keeps (1 + nV) / (1 - nV) positive and finite for the logarithm below.
            if (nV < -0.99) nV = -0.999;  // Check for limits
            else if (nV > 0.99) nV = 0.999;
            CurrentState.PrevVal = nV;  // Proper sequence 
            // With nV 0.201 and a previous Fisher value of 0, 0.5 * ln(1.201 / 0.799) is about
            // 0.204.
            double nF = 0.5 * Math.Log((1 + nV) / (1 - nV)) + 0.5 * CurrentState.PrevFish;
            CurrentState.PrevFish = nF;
            BuffFish.Add(nF); 
            SetLinePoint(MainSeries, xCoord, nF);
            // The signal plots whichever value BuffFish reports as First, not the newest Fisher
            // value.
            SetLinePoint(SigSeries, xCoord, BuffFish.First);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // Shows the last Y of each series, or 0 when the series list or that series is empty.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;
        }
    }
}
