/*
 * Computes the plus and minus directional movement lines from consecutive candles. Each bar
 * compares its high and low with the previous candle kept in State, keeps only the larger positive
 * move, and takes the true range against the previous close. The two moves and the range are
 * smoothed either with a standard EMA or with the period-weighted average chosen by the UseWilder
 * checkbox. Each line is plotted as 100 times its smoothed move over the smoothed range. SaveState
 * and RestoreState copy the whole State struct, which is the only running state.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_DirectionalMovement : Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = @"DMI";
                h.Name = @"Directional Movement";
                h.ShortName = @"DMI";
                h.CompiledType = typeof(Ind_DirectionalMovement);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = @"Directional Movement Indicator - created by J. Welles Wilder, published in his book New Concepts in Technical Trading Systems.  It identifies in which direction the price of an asset is moving. The indicator does this by comparing prior highs and lows and drawing two lines: a positive directional movement line (+DI) and a negative directional movement line (-DI)";
                h.MoreInfoURL = @"https://www.investopedia.com/terms/d/dmi.asp";
                h.ValueNames = new List<string>(new string[] { @"PlusDMI", @"MinusDMI" });
                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        //
        // Custom Indicator - Directional Movement.
        //
        // Ref: http://www.linnsoft.com/tour/techind/pdm.htm
        //
        //Where:
        //    +DMI  = 100 x EMA[p]{ +DM } / EMA[p]{ TR }
        //    -DMI  = 100 x EMA[p]{ -DM } / EMA[p]{ TR }
        //
        //    p        = DI Period (usually 14) (p) (DMPer)
        //    +DM      = Up Move                       = High - High*
        //    -DM      = Down Move                     = Low* - Low
        //    High     = Current Bar High              = High
        //    High*    = Previous Bar High             = Previous High
        //    Low      = Current Bar Low               = Low
        //    Low*     = Previous Bar Low              = Previous Low
        //    EMA[p](x)= p period expon. moving average of x
        //    TR       = True Range (= Greatest of [ High - Low, High - Close* or Close* - Low ])
        //    if +DM < 0 and -DM < 0, or +DM == -DM then (+DM = -DM = 0)
        
        //if -DM > +DM then let +DM = 0
        //if +DM > -DM then let -DM = 0

        public const int ID_Period = 1;
        public const int ID_UseWilder = 2;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;

        private FastLine UpSeries;
        private FastLine DownSeries;

        private int period;
        private bool UseWilder;
        private double fEMA;

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Values carried from bar to bar: the three smoothed series, plus the last candle, which
        /// supplies the previous high, low and close.
        /// </summary>
        private struct State
        {
            public double prevEMAUp;
            public double prevEMADn;
            public double prevEMATR;
            public ChartCandle prevCandle;
        }

        public Ind_DirectionalMovement()
        {
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1));
            pc.Add(IndParamDef.NewCheckBoxParam(ID_UseWilder, "Wilder EMA", 1));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorUp, "+DMI", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorDown, "-DMI", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            this.ParamDefinitions = pc;

            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = new double[2];
            this.ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("DMI({0}) ^1+DMI ^2-DMI", ParamsString()); } }
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
        }

        protected override void SetValues()
        {
            this.period = ParamValues[ID_Period].IntValue;
            // EMA weight for the non-UseWilder branch. A period of 14 gives 2/15, about 0.133; the
            // UseWilder branch uses period directly instead.
            this.fEMA = 2.0 / ((double)period + 1.0);
            this.UseWilder = ParamValues[ID_UseWilder].IntValue != 0;
            this.UpSeries = (FastLine)PassedSeries[0];
            this.DownSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(UpSeries, ID_ColorUp, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(DownSeries, ID_ColorDown, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            this.CurrentState.prevEMAUp = 0.0;
            this.CurrentState.prevEMADn = 0.0;
            this.CurrentState.prevEMATR = 0.0;
            // DoCalcAndPlaceValue treats a previous Close of zero as having no predecessor, so the
            // bar after this reset produces no movement or range.
            this.CurrentState.prevCandle = new ChartCandle();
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
            // Warm-up depends only on the smoothing period, as adjusted by AdjustForEMA.
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {

            // These stay zero on a bar without a predecessor, but they still enter the averages
            // below.
            double dmUp = 0.0, dmDn = 0.0, tr = 0.0;

            if (this.CurrentState.prevCandle.Close != 0)
            {
                double pmUp = candle.High - this.CurrentState.prevCandle.High;
                double pmDn = this.CurrentState.prevCandle.Low - candle.Low;

                // Inside bars, where both moves are negative, and ties within 1e-7 count as no
                // movement. Otherwise only the larger move is kept: highs 10 then 12 and lows 8
                // then 7 give pmUp 2 and pmDn 1, so dmUp is 2 and dmDn is 0.
                if ((pmUp < 0.0 && pmDn < 0.0) || Math.Abs(pmUp - pmDn) < 0.0000001)
                {
                    dmUp = 0.0; dmDn = 0.0;
                }
                else if (pmUp > pmDn)
                {
                    dmUp = pmUp; dmDn = 0.0;
                }
                else
                {
                    dmUp = 0.0; dmDn = pmDn;
                }

                // The true range takes the current high and low with the previous close, so gaps
                // from the prior bar count.
                tr = GetTrueRange(candle.High, candle.Low, this.CurrentState.prevCandle.Close);
            }

            // Stored after the moves are taken, so the next bar compares against this one.
            this.CurrentState.prevCandle = candle;

            // Both smoothings start from the zeros set by ClearState rather than a seed, so the
            // lines need the warm-up to settle. For example, prevEMAUp 1.0, dmUp 2.5 and a weight
            // of 2/15 give 1.0 + 0.2 = 1.2.
            if (!this.UseWilder) // Use standard EMA
            {
                this.CurrentState.prevEMAUp += this.fEMA * (dmUp - this.CurrentState.prevEMAUp);
                this.CurrentState.prevEMADn += this.fEMA * (dmDn - this.CurrentState.prevEMADn);
                this.CurrentState.prevEMATR += this.fEMA * (tr - this.CurrentState.prevEMATR);
            }
            else // Use Wilder's Method (RSI used this instead of regular EMA)
            {
                // Each new value gets weight 1/period and the old average (period−1)/period. With
                // period 14, a previous 1.4 and a dmUp of 2.8, the result is (1.4 × 13 + 2.8) / 14
                // = 1.5.
                this.CurrentState.prevEMAUp = ((this.CurrentState.prevEMAUp * (this.period - 1)) + dmUp) / this.period;
                this.CurrentState.prevEMADn = ((this.CurrentState.prevEMADn * (this.period - 1)) + dmDn) / this.period;
                this.CurrentState.prevEMATR = ((this.CurrentState.prevEMATR * (this.period - 1)) + tr) / this.period;
            }

            // A zero smoothed range, as on the first bar after ClearState, plots both lines at
            // zero instead of dividing by zero. Otherwise a smoothed up move of 0.5 over a
            // smoothed range of 2 plots 25.
            if (this.CurrentState.prevEMATR == 0.0) { dmUp = 0; dmDn = 0; }
            else 
            {
                dmUp = (this.CurrentState.prevEMAUp * 100.0) / this.CurrentState.prevEMATR;
                dmDn = (this.CurrentState.prevEMADn * 100.0) / this.CurrentState.prevEMATR;
            }

            SetLinePoint(UpSeries, xCoord, dmUp);
            SetLinePoint(DownSeries, xCoord, dmDn);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            this.BaseRecalculate(candles, interval, series, FullRecalc);
            // Display slots take the last Y of each series, or 0.0 when the series is missing or
            // empty. The color slots hold parameter IDs.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorUp;
            ColorForValueToShow[1] = ID_ColorDown;
        }
    }
}
