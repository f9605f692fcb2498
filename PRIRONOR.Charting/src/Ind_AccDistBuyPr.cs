/*
 * Indicator that accumulates a per-candle buy/sell pressure into a running total and plots it with
 * an EMA signal line. SetValues turns the signal period into the EMA factor and styles both
 * series. DoCalcAndPlaceValue then takes each candle in turn, updating the total, the previous
 * close and the EMA held in CurrentState. SaveState and RestoreState copy that struct, and
 * ClearState zeroes it before a fresh pass.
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
    public class Ind_AccDistBuyPr : Indicator
    {
        // Parameters
        public const int ID_EMA = 1;
        public const int ID_ColorThick = 100200;
        public const int ID_ColorThickSignal = 100201;

        private State SavedState, CurrentState;
        private FastLine theSeries;       
        private FastLine sigSeries;
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = "AccDisPr";
                h.Name = "Acc/Dist Pressure";
                h.ShortName = "AccDisPr";
                h.CompiledType = typeof(Ind_AccDistBuyPr);
                h.Version = new Version(1, 0, 0, 0);

                h.Description = "Accumulation/Distribution Pressure - a momentum indicator that determines whether the security is being generally accumulated (bought) or distributed (sold) based solely on price action:\r\n\r\n it sums up all if close > close[1] then close - Min(close[1], low) else if close < close[1] then close - Max(close[1], high) else 0";
                h.ValueNames = new List<string> { "Main", "Signal" };
                return h;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        private double fEMA = 0;
        

        /* Indicator definition */
        #region  Indicator definition
        public Ind_AccDistBuyPr()
        {
            IndParamCollection ParamDefs = new IndParamCollection();
            ParamDefs.Add(IndParamDef.NewIntegerSpinParam(ID_EMA,           "Signal Period"
                                                                           ,1, 5000, 3, 1, "12345678"));//here is custom, step=1

            ParamDefs.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AccDistBuyPr.ID_ColorThick, "Main", System.Drawing.Color.Empty, 0, 0, false));
            ParamDefs.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AccDistBuyPr.ID_ColorThickSignal, "Signal", System.Drawing.Color.Empty, 0, 0, false));

            this.ParamDefinitions = ParamDefs;
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.ValueToShow = null;
            this.ColorForValueToShow = null;

            this.SeriesNotToTrace = new List<int> { 0, 1 };
        }
        #endregion

        #region  Base Props

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("^1{1}(^2{0}^1)", ParamsString(), CurrentIndFileHeaderREF.ShortName); }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            // ovde se odredjuje sta ce da se prikazuje u Params placeholderu u labeli u charts dodeljenom grafiku
            return string.Format("{0}", this.ParamValues[ID_EMA].LongValue.ToString());
        }
        protected override void SetValues()
        {
            int nPeriod = this.ParamValues[ID_EMA].IntValue;
            // EMA smoothing factor. For example, a period of 3 gives 2 / 4 = 0.5, and a period of
            // 1 gives 1, so the signal would simply repeat the main line.
            fEMA = 2.0 / (nPeriod + 1);

            theSeries = (FastLine)this.PassedSeries[0];
            sigSeries = (FastLine)this.PassedSeries[1];

            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
            SetColorThicknessStyle(sigSeries, ID_ColorThickSignal, false);
            // With a period of 1 the signal line is drawn with zero alpha, which hides it.
            if (nPeriod == 1)
            {
                this.sigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }
        #endregion Base Props

        #region Processing
        public override void ClearState()
        {
            // Zeroing PrevClose makes the next candle count as the first one, so it contributes no
            // pressure.
            this.CurrentState.lastEMA = 0;
            this.CurrentState.TotADL = 0;
            this.CurrentState.PrevClose = 0;
        }
        protected override void RestoreState()
        {
            this.CurrentState = this.SavedState;
        }
        protected override void SaveState()
        {
            this.SavedState = this.CurrentState;
        }
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Use when returns special y axiss
            double[] DefY = new double[1];
            // Returns a single grid value of 0 with an integer format.
            SpecialFormat = "0"; // if NULL overridde it with indicator Int32 0 format

            return DefY;
        }
        public override int BarsNeededForAccurateValue() { return -20; } // always does not need previous values cached
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle,
                                                    bool FullRecalc)
        {
            // Positions that are not on a candle get no point, and the series index is stepped
            // back.
            if (!onCandle)
            {
                this.seriesIndex--;
                return;
            }

            double MoneyFlow = 0;

            // A PrevClose of 0 means there is no earlier candle, so the first candle adds nothing.
            // An up close adds close minus the lower of previous close and low; a down close adds
            // close minus the higher of previous close and high. For example, previous close 10,
            // close 11 and low 9.5 give 1.5, and close 9 with high 10.5 gives -1.5.
            if (CurrentState.PrevClose != 0)
            {
                if (candle.Close > CurrentState.PrevClose)
                    MoneyFlow = candle.Close - Math.Min(CurrentState.PrevClose, candle.Low);
                else if (candle.Close < CurrentState.PrevClose)
                    MoneyFlow = candle.Close - Math.Max(CurrentState.PrevClose, candle.High);
                else
                    MoneyFlow = 0;
            }

            // Stored before the next candle reads it, so each candle is compared with the one just
            // before it.
            CurrentState.PrevClose = candle.Close;

            CurrentState.TotADL += MoneyFlow;

            // get ema average of Buy/Sell pressure
            // lastEMA = lastEMA + (TotADL - lastEMA) * ((2.0 / (Periods + 1)))

            if (FullRecalc && ((theSeries as Series).XValues.Count == 0))
            {
                // seed
                this.CurrentState.lastEMA = CurrentState.TotADL;
            }
            else
            {
                // Standard EMA step: with factor 0.5, EMA 2 and total 4, the EMA moves to 3. The
                // seed branch above instead sets the EMA to the total on the first point of a full
                // recalculation, while the main series is still empty.
                this.CurrentState.lastEMA += this.fEMA * (CurrentState.TotADL - CurrentState.lastEMA);
            }

            // Both points use the same x, which keeps the main and signal lines aligned.
            SetLinePoint(this.theSeries, xCoord, CurrentState.TotADL);
            SetLinePoint(this.sigSeries, xCoord, CurrentState.lastEMA);
        }
        public override void Recalculate(List<ChartCandle> candles, long interval,
                                         List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
        #endregion

   
        /// <summary>
        /// A value type, so the assignments in SaveState and RestoreState copy all three fields.
        /// </summary>
        private struct State
        {
            // parameters
            public double lastEMA; // to ad for accuracy
            public double TotADL;
            public double PrevClose;
        }
    }
}
