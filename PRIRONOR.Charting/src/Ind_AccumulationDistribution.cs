/*
 * Builds a running accumulation/distribution total from each candle's close position within its
 * range, weighted by volume. It plots that total together with an EMA signal line. SetValues
 * caches the EMA weight and binds the two series. DoCalcAndPlaceValue then adds one term per
 * candle to CurrentState.TotADL and moves the signal toward the new total. SaveState and
 * RestoreState copy the two-value state struct.
 */
using System;
using System.Drawing;
using Steema.TeeChart.Styles;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_AccumulationDistribution : Indicator
    {
        public const int ID_EMA = 1;
        public const int ID_ColorThick = 100200;
        public const int ID_ColorThickSignal = 100201;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                return new IndFileHeader()
                {
                    ID = "AccDis",
                    Name = "Accumulation/Distribution",
                    ShortName = "AccDis",
                    CompiledType = typeof(Ind_AccumulationDistribution),
                    Version = new Version(1, 0, 0, 0),
                    Description =
                        "Accumulation/Distribution - a momentum indicator that shows whether " +
                        "the security is being generally accumulated (bought) or distributed " +
                        "(sold). It seeks to identify divergences betweenthe price and volume " +
                        "flow. Its formula:\r\n\r\nAcc/Dist = ((Close – Low) – (High – Close))" +
                        " / (High – Low) * Volume",
                    ValueNames = new List<string> { "Main", "Signal" }
                };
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
        /// Signal Period defaults to 3 within 1 to 5000. Series indexes 0 and 1 are both listed in
        /// SeriesNotToTrace.
        /// </summary>
        public Ind_AccumulationDistribution()
        {
            IndParamCollection parameters = new IndParamCollection();

            parameters.Add(IndParamDef.NewIntegerSpinParam(
                ID_EMA,
                "Signal Period",
                1, 5000, 3, 1,
                "12345678",
                null));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Main", Color.Empty, 0, DashStyle.Solid, false));
            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = parameters;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Let other classes know what value this indicator is showing
            ValueToShow = null; // default is the first value on the main series
            ColorForValueToShow = null;

            SeriesNotToTrace = new List<Int32> { 0, 1 };
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^1{1}(^2{0}^1)", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_EMA].LongValue.ToString());
        }

        private double fEMA = 0;

        protected override void SetValues()
        {
            int iEMA = ParamValues[ID_EMA].IntValue;

            // EMA weight 2/(n+1), which is 0.5 with the default period of 3.
            fEMA = 2.0 / (iEMA + 1);
            
            theSeries = (FastLine)PassedSeries[0];
            sigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
            SetColorThicknessStyle(sigSeries, ID_ColorThickSignal, false);

            // A period of 1 gives a weight of 1, so the signal equals the main line. Its pen gets
            // alpha 0, leaving only the main line visible.
            if (iEMA == 1) { sigSeries.LinePen.Color = Color.FromArgb(0, Color.White); }
        }

        /// <summary>
        /// TotADL is the running total across all processed candles, and lastEMA is its smoothed
        /// signal.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            public double TotADL;
        }

        private State SavedState;
        private State CurrentState;

        private FastLine theSeries;
        private FastLine sigSeries;

        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.TotADL = 0;
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// A single grid line at 0, labelled without decimals.
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] result = new double[1] { 0.0 };
            SpecialFormat = "0";
            return result;
        }

        public override int BarsNeededForAccurateValue()
        {
            //AccDis never needs extra bars;
            return -10;
        }

        /// <summary>
        /// Nothing is computed or plotted when onCandle is false.
        /// </summary>
        protected override void DoCalcAndPlaceValue(
            double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            if (!onCandle)
            {
                seriesIndex--; //do not advance series
            }
            else
            {
                // Close-location value times volume: High 12, Low 10 and Close 11.5 give (1.5 -
                // 0.5) / 2 = 0.5, and a volume of 1000 turns that into 500. A zero range (High
                // equals Low) adds 0 instead of dividing by zero.
                double thisADL = candle.High == candle.Low ? 0 : (candle.Close - candle.Low - (candle.High - candle.Close)) / (candle.High - candle.Low);
                thisADL *= candle.Volume;

                CurrentState.TotADL += thisADL;

                // always calc EMA in full recalc (so that graph is plotted from first indicator value)
                if (FullRecalc && theSeries.XValues.Count == 0) 
                    CurrentState.lastEMA = CurrentState.TotADL;
                else 
                    CurrentState.lastEMA += fEMA * (CurrentState.TotADL - CurrentState.lastEMA);

                // The main line plots the running total, not this candle's own term.
                SetLinePoint(theSeries, xCoord, CurrentState.TotADL);
                SetLinePoint(sigSeries, xCoord, CurrentState.lastEMA);
            }
        }

        public override void Recalculate(
          List<ChartCandle> candles,
          long interval,
          List<Series> series,
          bool FullRecalc)
        {
            // ValueToShow is null for this indicator, so nothing is copied after the base pass.
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }

}
