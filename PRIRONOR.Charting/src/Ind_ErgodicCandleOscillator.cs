/*
 * Computes a candle-body oscillator. For each candle it smooths Close minus Open twice, and
 * separately High minus Low twice, using two exponential averages, and plots 100 times their ratio
 * as the main line, with an exponential signal line of that ratio. SetValues turns the three
 * periods into smoothing factors and binds the two line series. DoCalcAndPlaceValue then updates
 * the five running averages in State for each candle. SaveState and RestoreState save and restore
 * that State as one value-type copy, and Recalculate records each line's latest value after the
 * base pass.
 */
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_ErgodicCandleOscillator : Indicator
    {
        #region Constants
        public const int ID_EMA1 = 1;
        public const int ID_EMA2 = 2;
        public const int ID_Signal = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSignal = 100201;
        #endregion

        #region Config Params
        private FastLine MainSeries, SigSeries;
        private double EMA1Mult, EMA2Mult, EMAMult;
        #endregion

        #region State Save Restore
        //State for restoring
        private State SavedState, CurrentState;
        //State
        private struct State
        {
            /// <summary>
            /// prevEMA1 and prevEMA2 are the first and second smoothing of Close minus Open;
            /// prevEMA3 and prevEMA4 are the same two stages for High minus Low.
            /// </summary>
            public double prevEMA1, prevEMA2, prevEMA3, prevEMA4;
            /// <summary>
            /// Signal-line average; a value of exactly 0 is also taken to mean that no candle has
            /// been processed yet.
            /// </summary>
            public double prevEMA;
        }
        #endregion

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader headerToUse = new IndFileHeader();
                headerToUse.ID = "ECO";
                headerToUse.Name = "Ergodic Candle Oscillator";
                headerToUse.ShortName = "ECO";
                headerToUse.CompiledType = typeof(Ind_ErgodicCandleOscillator);
                headerToUse.Version = new Version(1, 0, 0, 0);
                headerToUse.Description = "Ergodic Candle Oscillator - Created by William Blau. It is a double smoothed ratio of the difference between the Close and Open of each bar to the difference between its High and Low.";
                headerToUse.ValueNames = new List<string> { "Line", "Signal" };
                return headerToUse;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        public Ind_ErgodicCandleOscillator()
        {
            IndParamCollection paramsToUse = new IndParamCollection();
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_EMA1, "EMA1", 1, 5000, 11, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_EMA2, "EMA2", 1, 5000, 4, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 5, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Main", Color.Empty, 0, DashStyle.Solid, false));
            paramsToUse.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions = paramsToUse;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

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
                return string.Format("ECO({0})", ColorParamsString());
            }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture=null)
        {
            return string.Format("{0},{1},{2}", ParamValues[ID_EMA1].LongValue.ToString(), ParamValues[ID_EMA2].LongValue.ToString(), ParamValues[ID_Signal].LongValue.ToString());
        }

        public string ColorParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("^1{0},{1},^2{2}", ParamValues[ID_EMA1].LongValue.ToString(), ParamValues[ID_EMA2].LongValue.ToString(), ParamValues[ID_Signal].LongValue.ToString());
        }

        protected override void SetValues()
        {
            // Standard EMA factors of 2/(n+1); the defaults 11, 4 and 5 give about 0.167, 0.4 and
            // 0.333.
            EMA1Mult = 2.0 / (ParamValues[ID_EMA1].IntValue + 1.0);
            EMA2Mult = 2.0 / (ParamValues[ID_EMA2].IntValue + 1.0);
            int signal = ParamValues[ID_Signal].IntValue;
            EMAMult = 2.0 / (signal + 1.0);

            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSignal, ParamValues.OnChart == IndicatorShowType.OnMain);
            // Signal 1 makes EMAMult equal 1, so the signal repeats the main line and its pen is
            // made transparent.
            if (signal == 1)
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }
        public override void ClearState()
        {
            CurrentState.prevEMA1 = 0;
            CurrentState.prevEMA2 = 0;
            CurrentState.prevEMA3 = 0;
            CurrentState.prevEMA4 = 0;
            CurrentState.prevEMA = 0;
        }

        protected override void RestoreState()
        {
            // State is a struct, so assignment copies all five fields and the snapshot stays
            // independent of later updates.
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        #region Calc Value
        public override int BarsNeededForAccurateValue()
        {
            // Every stage is exponential, so each period goes through AdjustForEMA and the largest
            // result is used.
            return Math.Max(Math.Max(AdjustForEMA(ParamValues[ID_EMA1].IntValue), AdjustForEMA(ParamValues[ID_EMA2].IntValue)), AdjustForEMA(ParamValues[ID_Signal].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double NV1 = candle.Close - candle.Open;
            double NV2 = candle.High - candle.Low;
            // A zero signal average is read as the first bar, so both stages of each chain start
            // at the raw value instead of smoothing up from 0. Because the test looks at the
            // signal value, a signal that lands exactly on 0 also re-seeds the chains on the next
            // candle.
            if (CurrentState.prevEMA == 0)
            {
                CurrentState.prevEMA1 = NV1;
                CurrentState.prevEMA2 = NV1;
                CurrentState.prevEMA3 = NV2;
                CurrentState.prevEMA4 = NV2;
            }
            else
            {
                CurrentState.prevEMA1 = CurrentState.prevEMA1 + EMA1Mult * (NV1 - CurrentState.prevEMA1);
                // The second stage smooths the first stage's value as already updated for this
                // candle, which gives the double smoothing; EMA1Mult drives the first stage of
                // both chains and EMA2Mult the second.
                CurrentState.prevEMA2 = CurrentState.prevEMA2 + EMA2Mult * (CurrentState.prevEMA1 - CurrentState.prevEMA2);
                CurrentState.prevEMA3 = CurrentState.prevEMA3 + EMA1Mult * (NV2 - CurrentState.prevEMA3);
                CurrentState.prevEMA4 = CurrentState.prevEMA4 + EMA2Mult * (CurrentState.prevEMA3 - CurrentState.prevEMA4);
            }
            // Ratio of the smoothed body to the smoothed range, scaled to percent: seeded with
            // Close−Open of 2 and High−Low of 4, Res is 2 × 100 / 4 = 50. A smoothed range of
            // zero, as with candles whose High equals their Low, yields 0 instead of a division by
            // zero.
            double Res = (CurrentState.prevEMA4 != 0) ? (CurrentState.prevEMA2 * 100 / CurrentState.prevEMA4) : 0;

            // The signal is seeded with the first ratio and then moved toward each new ratio by
            // EMAMult.
            if (CurrentState.prevEMA == 0)
                CurrentState.prevEMA = Res;
            else
                CurrentState.prevEMA = CurrentState.prevEMA + EMAMult * (Res - CurrentState.prevEMA);
            SetLinePoint(MainSeries, xCoord, Res);
            SetLinePoint(SigSeries, xCoord, CurrentState.prevEMA);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Latest point of each series for the readout, or 0 when a series is missing or empty;
            // the colour slots hold parameter IDs used to find each line's colour.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorMain;
			ColorForValueToShow[1] = ID_ColorSignal;
		}
		#endregion
	}

}
