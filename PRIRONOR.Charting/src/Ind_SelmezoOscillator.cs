/*
 * Measures buying and selling pressure by placing each candle's close within its high-low range
 * and weighting that by volume. It smooths the result with a short and a long exponential moving
 * average and plots their difference as one line. SetValues caches the two EMA factors and the
 * target series before any candle is processed. CurrentState carries both averages between calls.
 * Recalculate then copies the last plotted value into ValueToShow.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using Steema.TeeChart;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_SelmezoOscillator : Indicator
    {
        #region Private Definitions

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader fh = new IndFileHeader();
                fh.ID = "MedOsc";
                fh.Name = "Selmezo Oscillator";
                fh.ShortName = "MedOsc";
                fh.CompiledType = typeof(Ind_SelmezoOscillator);
                fh.Version = new System.Version(1, 0, 0, 0);
                fh.ValueNames = new List<string>() { "Line" };
                return fh;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }
        #endregion
        public Ind_SelmezoOscillator()
        {
            IndParamCollection newParams = new IndParamCollection();
            newParams.Add(IndParamDef.NewIntegerSpinParam(ID_ShortEMA, "Short EMA", 1, 5000, 3, 1, "12345678"));
            newParams.Add(IndParamDef.NewIntegerSpinParam(ID_LongEMA, "Long EMA", 1, 5000, 10, 1, "12345678"));
            newParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line"));
            ParamDefinitions = newParams;
            // Only one line series is requested, matching the single cast of PassedSeries[0] in
            // SetValues.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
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
                return string.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}",
                ParamValues[ID_ShortEMA].LongValue.ToString(),
                ParamValues[ID_LongEMA].LongValue.ToString()
            );
        }

        #region Recalculate

        public const int ID_ShortEMA = 1;
        public const int ID_LongEMA = 2;
        public const int ID_ColorThick = 100200;

        protected override void SetValues()
        {
            // Each period n becomes an EMA weight of 2/(n+1): the default short period 3 gives 0.5
            // and the long period 10 gives about 0.18.
            fShortEMA = 2.0 / (ParamValues[ID_ShortEMA].IntValue + 1.0);
            fLongEMA = 2.0 / (ParamValues[ID_LongEMA].IntValue + 1.0);
            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
        }

        public override void ClearState()
        { CurrentState.lastEMAShort = 0; CurrentState.lastEMALong = 0; }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// A struct, so the plain assignments in SaveState and RestoreState copy both averages.
        /// </summary>
        private struct State
        {
            public double lastEMAShort;
            public double lastEMALong;
        };
        State SavedState, CurrentState;

        FastLine theSeries;
        private double fShortEMA = 0;
        private double fLongEMA = 0;

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Returns a single gridline at 0, the level where the short and long averages are
            // equal.
            double[] ret = new double[1];
            SpecialFormat = "0";
            return ret;
        }

        public override int BarsNeededForAccurateValue()
        {
            // The slower of the two averages decides how much history is needed, so the larger of
            // the two adjusted counts is used.
            return Math.Max(AdjustForEMA(ParamValues[ID_ShortEMA].IntValue), AdjustForEMA(ParamValues[ID_LongEMA].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            //Volume
            double bullBearPower = (candle.High != candle.Low) ? (((candle.Close - candle.Low) - (candle.High - candle.Close)) / (candle.High - candle.Low)) : 0;
            // The ratio runs from -1 (close at the low) to +1 (close at the high). For example,
            // high 10, low 8 and close 9.5 give (1.5 - 0.5) / 2 = 0.5, and with volume 1000 that
            // becomes 500. A candle with equal high and low contributes 0.
            bullBearPower *= candle.Volume;

            //Calc EMA
            if (FullRecalc && theSeries.XValues.Count == 0)
            {
                // Both averages are seeded with the same first value, so the plotted difference
                // starts at 0.
                CurrentState.lastEMAShort = bullBearPower;
                CurrentState.lastEMALong = bullBearPower;
            }
            else
            {
                // Both averages take the same input each candle and differ only in their weights,
                // so the short one reacts faster.
                CurrentState.lastEMAShort = CurrentState.lastEMAShort + fShortEMA * (bullBearPower - CurrentState.lastEMAShort);
                CurrentState.lastEMALong = CurrentState.lastEMALong + fLongEMA * (bullBearPower - CurrentState.lastEMALong);
            }
            // A positive value means the recent volume-weighted pressure is above its longer-term
            // level.
            SetLinePoint(theSeries, xCoord, (CurrentState.lastEMAShort-CurrentState.lastEMALong));
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // The value shown is the last y value of the first series, or 0 when nothing has been
            // plotted yet.
            if (series.Count > 0 && series[0].Count > 0)
                ValueToShow[0] = series[0].YValues[series[0].Count - 1];
            else ValueToShow[0] = 0;

            // The parameter ID is stored here, not a colour value.
            ColorForValueToShow[0] = ID_ColorThick;
        }
        #endregion
    }
}
