/*
 * Computes bull and bear power around one exponential moving average of the chosen price. Each bar
 * updates the EMA in State, then plots the candle high minus the EMA as the bull line and the
 * candle low minus the EMA as the bear line. The two lines therefore differ by exactly the bar's
 * high-low range. The Period parameter sets the EMA length, and State holds only that EMA, which
 * SaveState and RestoreState copy whole.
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
    public class Ind_ElderRay : Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = @"ElRay";
                h.Name = @"Elder Ray";
                h.ShortName = @"ElRay";
                h.CompiledType = typeof(Ind_ElderRay);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = @"Elder Ray - Developed by Alexander Elder. A ""Bull Power"" vs ""Bear Power"" oscillator.";
                h.MoreInfoURL = @"http://www.investopedia.com/articles/trading/03/022603.asp";
                h.ValueNames = new List<string>(new string[] { @"Bull", @"Bear" });
                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        //
        // Custom Indicator - Elder Ray.
        //
        // Ref: http://www.investopedia.com/articles/trading/03/022603.asp
        //
        // For more background on this indicator from Alexander Elder himself, 
        // see here: http://www.kitchtrading.com/elders-guides/video-tutorial-market-eye-elders-views/
        //
        // Alexander Elder's indicator which is a "Bull and Bear" power indicator.
        //
        //    By taking a 13-day exponential moving average of the closing price (13 EMA), we determine the "consensus" of the current fair price.
        //    By taking the High minus the 13-dat EMA, we see how far that "insiders" were able to push the price during the day.
        //    The sum of their two numbers (High - 13 EMA) forms the Bull histogram. The Bear histogram is formed by adding their two numbers (Low - 13 EMA).

        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int Ind_ColorBull = 100200;
        public const int Ind_ColorBear = 100201;

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// The running EMA. A value of zero also marks that the EMA has not started yet.
        /// </summary>
        private struct State
        {
            public double PrevSig;
        }

        private FastLine BullSeries;
        private FastLine BearSeries;

        /// <summary>
        /// Holds the Period parameter, which here is the EMA length.
        /// </summary>
        private int signal;
        private int basedOn;
        private double SigMult = 0.0;

        public Ind_ElderRay()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1));
            pc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorBull, "Bull", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ColorBear, "Bear", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = pc;

            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("^^ElRay({0})", ParamsString()); } }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0}", ParamValues[ID_Period].IntValue.ToString());
        }

        protected override void SetValues()
        {
            this.basedOn = ParamValues[ID_BasedOn].IntValue;
            this.signal = ParamValues[ID_Period].IntValue;
            // A period of 14 gives 2/15, about 0.133.
            this.SigMult = 2.0 / ((double)signal + 1.0);
            this.BullSeries = (FastLine)PassedSeries[0];
            this.BearSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(BullSeries, Ind_ColorBull, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(BearSeries, Ind_ColorBear, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            // Zeroing the EMA makes the next bar seed it with its own price.
            this.CurrentState.PrevSig = 0.0; 
        }

        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
        }

        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            // Warm-up is the period as adjusted by AdjustForEMA.
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, this.basedOn);

            // Seeding with the first price avoids a ramp up from zero; an EMA that lands on
            // exactly zero also reseeds on the next bar. Otherwise, an EMA of 100 with a price of
            // 103 and a weight of 2/15 becomes 100.4.
            if (this.CurrentState.PrevSig == 0.0) this.CurrentState.PrevSig = value;
            else this.CurrentState.PrevSig += this.SigMult * (value - this.CurrentState.PrevSig);

            // With the EMA at 100.4, a high of 102 and a low of 99 plot bull 1.6 and bear −1.4.
            // Either line can cross zero when the whole bar sits above or below the EMA.
            SetLinePoint(BullSeries, xCoord, candle.High - this.CurrentState.PrevSig);
            SetLinePoint(BearSeries, xCoord, candle.Low - this.CurrentState.PrevSig);
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // One zero grid value, formatted with no decimals.
            double[] YVal = new double[1];
            SpecialFormat = "0";
            return YVal;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // Display slots take the last Y of each series, or 0.0 when the series is missing or
            // empty. The color slots hold the parameter IDs.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = Ind_ElderRay.Ind_ColorBull;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[1] = Ind_ElderRay.Ind_ColorBear;
        }
    }
}
