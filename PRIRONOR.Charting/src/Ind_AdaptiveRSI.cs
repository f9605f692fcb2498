/*
 * Plots an adaptive moving average over price whose step toward each close is scaled by how far an
 * RSI of the closes sits from 50. DoCalcAndPlaceValue keeps the smoothed up and down moves and the
 * previous close in CurrentState. From these it derives RSI, then moves the average toward the
 * close by the resulting step size. SetValues has to run first, because it caches the period, the
 * smoothing mode and the single line series.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_AdaptiveRSI : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_WildersEMA = 2;
        public const int ID_ColorThickMain = 100200;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                return new IndFileHeader()
                {
                    ID = "ARSI",
                    Name = "Adaptive RSI",
                    ShortName = "ARSI",
                    CompiledType = typeof(Ind_AdaptiveRSI),
                    Version = new Version(1, 0, 0, 0),
                    Description =
                        "Adaptive RSI - a moving average that is similar to EMA, except it " +
                        "constantly adapts its period to the stock's volatility based on its RSI.",
                    MoreInfoURL = null,
                    ValueNames = new List<string> { "Line" }
        };
            }
        }


        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

        public Ind_AdaptiveRSI()
        {
            IndParamCollection parameters = new IndParamCollection();

            // Period ranges from 1 to 20000 and defaults to 20. A period of 1 makes both averages
            // equal the latest move.
            parameters.Add(IndParamDef.NewIntegerSpinParam(
                ID_Period, "Period",
                1, 20000, 20, 1,
                "12345678",
                null));

            parameters.Add(IndParamDef.NewCheckBoxParam(
                ID_WildersEMA,
                "Use Wilder's Smoothing",
                1, //checked by default
                null
            ));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(
                ID_ColorThickMain, "Line",
                        Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = parameters;

            // draw as a line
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
                // Shows the period only, for example "^1ARSI(20)" with the default.
                return string.Format("^1ARSI({0})", ParamValues[ID_Period].IntValue.ToString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_Period].IntValue.ToString());
        }

        private double EmaMultMain = 0;

        private Steema.TeeChart.Styles.FastLine SigSeries;

        private int period;
        private bool wilders;
        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            wilders = ParamValues[ID_WildersEMA].IntValue != 0;
            // EMA weight 2/(n+1), which is 2/21 for the default 20. It is used only when the
            // smoothing checkbox is off.
            EmaMultMain = 2.0 / (period + 1.0);
            
            SigSeries = (FastLine)PassedSeries[0];

            SetColorThicknessStyle(SigSeries, ID_ColorThickMain, false);
        }

        /// <summary>
        /// Holds all values carried between candles; SaveState and RestoreState copy it whole.
        /// </summary>
        private struct State
        {
            public double lastEMAUp, lastEMADown, lastARSI;
            public double prevClose;
        }

        private State SavedState;
        private State CurrentState;

        public override void ClearState()
        {
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.lastARSI = 0;
            CurrentState.prevClose = 0;
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(
            double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            // A zero previous close marks the first bar after ClearState, so the up and down
            // averages are seeded with zero and the adaptive average with this close; a real close
            // of exactly 0 would also re-seed them.
            if (CurrentState.prevClose == 0)
            {
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
                CurrentState.lastARSI = candle.Close;
            }
            else
            {
                // valUp and valDn end up as the gain and the loss, both non-negative. Previous
                // close 10 and close 10.5 give a gain of 0.5 and a loss of 0; an unchanged close
                // gives 0 for both.
                double valUp = candle.Close - CurrentState.prevClose;
                double valDn = CurrentState.prevClose - candle.Close;

                if (candle.Close > CurrentState.prevClose) valDn = 0;
                else if (candle.Close < CurrentState.prevClose) valUp = 0;
                else { valUp = 0; valDn = 0; }


                // The checked branch weights the old average by (period-1)/period; the other
                // branch is an EMA using EmaMultMain.
                if (wilders)
                {
                    CurrentState.lastEMAUp = (CurrentState.lastEMAUp * (period - 1) + valUp) / period;
                    CurrentState.lastEMADown = (CurrentState.lastEMADown * (period - 1) + valDn) / period;
                }
                else
                {
                    CurrentState.lastEMAUp += EmaMultMain * (valUp - CurrentState.lastEMAUp);
                    CurrentState.lastEMADown += EmaMultMain * (valDn - CurrentState.lastEMADown);
                }

            }
            CurrentState.prevClose = candle.Close;

            double rsi = 100.0;
            // When the down average is zero, the ratio is forced to 1 rather than dividing by
            // zero; RSI is then 100 if the up average is non-zero, otherwise 50.
            double t = CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;

            rsi = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100.0 : 100.0 * t / (1.0 + t);

            // vi maps RSI to a step size from 0 to 1: RSI 50 gives 0, RSI 75 or 25 gives 0.5, and
            // RSI 100 or 0 gives 1.
            double vi = Math.Abs((rsi / 100.0) - 0.5) * 2.0;

            // The average moves by vi of the gap to the close: an average of 100, a close of 110
            // and vi of 0.5 give 105. On the first bar both averages are 0, so RSI is 50 and vi is
            // 0, and the average stays at the seeded close.
            CurrentState.lastARSI += vi * (candle.Close - CurrentState.lastARSI);
            
            SetLinePoint(SigSeries, xCoord, CurrentState.lastARSI);
        }

        public override void Recalculate(
          List<ChartCandle> candles,
          long interval,
          List<Series> series,
          bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Last plotted value, or 0 when the series is empty.
            ValueToShow[0] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;
        }
    }
}
