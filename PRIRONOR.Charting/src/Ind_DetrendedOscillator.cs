/*
 * Computes a detrended price oscillator and an exponential signal line, one candle at a time.
 * SetValues caches the period, signal length and price source and binds the two FastLine series;
 * it must run before ClearState, which sizes the queues from the cached period.
 * DoCalcAndPlaceValue pushes each price into BuffVal, stores the running average in BuffAve,
 * subtracts the oldest stored average from the price, and smooths that difference into the signal.
 * SaveState and RestoreState copy the State struct and both queues to and from their Saved twins,
 * so the running values can be put back to the snapshot. Recalculate then exposes the last value
 * of each line for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_DetrendedOscillator : Indicator
    {
        /// <summary>
        /// Builds a new header on every read, with this type as the compiled type and the two value
        /// names in the same order as the two series added in the constructor.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = @"DO";
                h.Name = @"Detrended Oscillator";
                h.ShortName = @"DO";
                h.CompiledType = typeof(Ind_DetrendedOscillator);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = @"Detrended Price Oscillator";
                h.MoreInfoURL = @"http://en.wikipedia.org/wiki/Detrended_price_oscillator";
                h.ValueNames = new List<string>(new string[] { @"Line", @"Signal" });
                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        //
        // Custom Indicator - Detrended Price Oscillator.
        //
        // Ref: http://www.linnsoft.com/tour/indicators-and-signals/detrended-oscillator-do
        //
        //DO = Price - SMA[p][Price] taken (p / 2 + 1) bars ago
        //Signal = EMA[P_sig][DO]
        //Where:
        //    p     = Number of periods for the moving average
        //    Price = Price (Based on price type setting below)
        //    P_sig = Signal line Length in periods

        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;

        /// <summary>
        /// Live and saved pairs: State holds the signal line's last value, BuffVal is sized to
        /// period for the SMA, and BuffAve keeps recent averages for the lag. Each Saved field
        /// mirrors its live one for SaveState and RestoreState.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        private FIFOQueue BuffVal;
        private FIFOQueue SavedBuffVal; 
        private FIFOQueue BuffAve; 
        private FIFOQueue SavedBuffAve;

        private FastLine MainSeries;
        private FastLine SigSeries;

        private int period;
        private int signal;
        private int basedOn;
        private double SigMult = 0.0;

        private struct State
        {
            public double PrevSig;
        }

        public Ind_DetrendedOscillator()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Preiod", 1, 5000, 14, 1));
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 3, 1));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = pc;

            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("DO(^1{0},^2{1}^0)", ParamValues[ID_Period].IntValue.ToString(),
                                                                                            ParamValues[ID_Signal].IntValue.ToString()); } }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
        }

        protected override void SetValues()
        {
            this.period = ParamValues[ID_Period].IntValue;
            this.basedOn = ParamValues[ID_BasedOn].IntValue;
            this.signal = ParamValues[ID_Signal].IntValue;
            // Standard EMA weight. A signal of 3 gives 2/4 = 0.5, so each new difference moves the
            // signal halfway from its last value.
            this.SigMult = 2.0 / ((double)signal + 1.0);
            this.MainSeries = (FastLine)PassedSeries[0];
            this.SigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // With signal 1 the weight is 2/2 = 1, so the signal line equals the main line, and
            // its pen is made fully transparent instead of drawing a duplicate.
            if (this.signal == 1) this.SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        public override void ClearState()
        {
            this.CurrentState.PrevSig = 0.0; 

            // Queue length for the lag, computed with integer division. The oldest slot is
            // period/2+1 bars back. Example: period 5 gives 5/2+2 = 4.
            int hp = (period / 2) + 2;

            this.BuffVal = new FIFOQueue(period);
            this.SavedBuffVal = new FIFOQueue(period);
            this.BuffAve = new FIFOQueue(hp);
            this.SavedBuffAve = new FIFOQueue(hp);
        }

        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
            this.SavedBuffVal.CopyTo(this.BuffVal);
            this.SavedBuffAve.CopyTo(this.BuffAve);
        }

        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
            this.BuffVal.CopyTo(this.SavedBuffVal);
            this.BuffAve.CopyTo(this.SavedBuffAve);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up is the longer of the SMA length and whatever AdjustForEMA returns for the
            // signal length. Both are read from ParamValues, not from the cached fields.
            return Math.Max(ParamValues[ID_Period].IntValue, this.AdjustForEMA(ParamValues[ID_Signal].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, this.basedOn);
            // An empty BuffVal marks the first bar after ClearState. The flag must be taken before
            // the Add below fills the queue.
            bool firstVal = this.BuffVal.Count == 0;

            this.BuffVal.Add(value); 

            this.BuffAve.Add(this.BuffVal.Average);

            // The SMA is read from the oldest slot of BuffAve, which holds up to period/2+2
            // averages, so the value is compared with the average from period/2+1 bars back.
            // Example: period 14 gives hp 9, so once full the price is compared with the SMA from
            // 8 bars earlier.
            double dPrice = value - this.BuffAve.First;

            // The first difference seeds the signal directly, so the EMA does not ramp up from the
            // zero set by ClearState. Later, PrevSig 1.0 with dPrice 3.0 and SigMult 0.5 gives 1.0
            // + 0.5 × 2.0 = 2.0.
            if (firstVal) this.CurrentState.PrevSig = dPrice;
            else this.CurrentState.PrevSig += this.SigMult * (dPrice - this.CurrentState.PrevSig);

            SetLinePoint(MainSeries, xCoord, dPrice);
            SetLinePoint(SigSeries, xCoord, this.CurrentState.PrevSig);
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Returns one grid value of zero, the default of a new double array, formatted with no
            // decimals, so the axis gets a single zero line.
            double[] YVal = new double[1];
            SpecialFormat = "0";
            return YVal;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // After the base pass, each display slot takes the last Y of its series, or 0.0 when
            // the series is missing or empty. The color slots hold parameter IDs, not colors.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = Ind_DetrendedOscillator.ID_ColorMain;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[1] = Ind_DetrendedOscillator.ID_ColorSig;
        }
    }
}
