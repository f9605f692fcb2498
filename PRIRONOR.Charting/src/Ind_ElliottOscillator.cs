/*
 * Computes an oscillator as the difference between a short and a long moving average of a chosen
 * candle value. A signal line exponentially smooths that difference. The constructor declares the
 * parameters and two line series, SetValues reads the parameters and binds the series, and
 * ClearState sizes the averaging queues from those periods. DoCalcAndPlaceValue then runs for each
 * candle it is given, pushing the value into both queues and plotting both lines. SaveState and
 * RestoreState take and restore a snapshot of the signal value and both queues together, and
 * Recalculate runs the base pass and then records each line's latest value for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ElliottOscillator : Indicator
    {
        #region Constants
        public const int ID_EMA1 = 1;
        public const int ID_EMA2 = 2;
        public const int ID_Signal = 3;
        public const int ID_BasedOn = 11;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;
        #endregion

        #region State Save Restore
        //State for restoring
        private State SavedState, CurrentState;
        /// <summary>
        /// Rolling windows sized to the EMA1 and EMA2 periods; each has a Saved twin that SaveState
        /// writes to and RestoreState reads from.
        /// </summary>
        private FIFOQueue Buff1, SavedBuff1;
        private FIFOQueue Buff2, SavedBuff2;
        //State
        private struct State
        {
            /// <summary>
            /// Last signal-line value, carried from bar to bar as the starting point of the next
            /// exponential step.
            /// </summary>
            public double PrevSig;
        }
        #endregion

        #region Config Params
        private FastLine MainSeries, SigSeries;
        private int EMA1, EMA2;
        private int signal;
        private int basedOn;
        #endregion

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader headerToUse = new IndFileHeader();
                headerToUse.ID = "ElOsc";
                headerToUse.Name = "Elliott Oscillator";
                headerToUse.ShortName = "ElOsc";
                headerToUse.CompiledType = typeof(Ind_ElliottOscillator);
                headerToUse.Version = new Version(1, 0, 0, 0);
                headerToUse.Description = "Elliott Oscillator - A simple oscillator that is the difference between two SMAs of different periods.";
                headerToUse.MoreInfoURL = @"http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:force_index";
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

        public Ind_ElliottOscillator()
        {
            IndParamCollection paramsToUse = new IndParamCollection();
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_EMA1, "MA1", 1, 5000, 5, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_EMA2, "MA2", 1, 5000, 34, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 5, 1, "12345678"));
            paramsToUse.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            paramsToUse.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
            paramsToUse.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty, 0, DashStyle.Solid, false));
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
                return string.Format("ElOsc(^1{0},{1},^2{2}^0)", ParamValues[ID_EMA1].IntValue.ToString(), ParamValues[ID_EMA2 ].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
            }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}", ParamValues[ID_EMA1].IntValue.ToString(), ParamValues[ID_EMA2].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
        }

        private double SigMult = 0;

        protected override void SetValues()
        {
            EMA1 = ParamValues[ID_EMA1].IntValue;
            EMA2 = ParamValues[ID_EMA2].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            // Exponential smoothing factor for the signal line: signal 5 gives 2/6 ≈ 0.333, and
            // signal 1 gives 1, where the signal just repeats the oscillator.
            SigMult = 2.0 / (signal + 1);

            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart== IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
            // With a factor of 1 the signal line would sit exactly on the main line, so its pen is
            // made fully transparent.
            if (signal == 1)
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }

        public override void ClearState()
        {
            CurrentState.PrevSig = 0;
            // Queue capacities come from the EMA1 and EMA2 fields, so SetValues must already have
            // run, or the queues are sized for period 0.
            Buff1 = new FIFOQueue(EMA1);
            SavedBuff1 = new FIFOQueue(EMA1);
            Buff2 = new FIFOQueue(EMA2);
            SavedBuff2 = new FIFOQueue(EMA2);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // The live queues are filled from the saved ones, which stay in place, so the same
            // snapshot can be restored again.
            SavedBuff1.CopyTo(Buff1);
            SavedBuff2.CopyTo(Buff2);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buff1.CopyTo(SavedBuff1);
            Buff2.CopyTo(SavedBuff2);
        }

        #region Calc Value
        public override int BarsNeededForAccurateValue()
        {
            // Each average needs a full window of its own period, while the signal period is
            // widened by AdjustForEMA; with the defaults 5, 34 and 5 the result is at least 34.
            return Math.Max(Math.Max(ParamValues[ID_EMA1].IntValue, ParamValues[ID_EMA2].IntValue), AdjustForEMA(ParamValues[ID_Signal].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double NewVal = GetCandleValue(candle, basedOn);
            // Checked before the add so that the first candle after ClearState can be recognised.
            bool first = Buff1.Count == 0;
            Buff1.Add(NewVal);
            Buff2.Add(NewVal);
            double Osc = Buff1.Average - Buff2.Average;
            // The first oscillator value seeds the signal directly, and later bars move it toward
            // the new value: a previous value of 1.0, an oscillator of 4.0 and a factor of 0.333
            // give 1.0 + 0.333 × 3 = 2.0.
            if (first)
                CurrentState.PrevSig = Osc;
            else
                CurrentState.PrevSig += SigMult * (Osc - CurrentState.PrevSig);
            SetLinePoint(MainSeries, xCoord, Osc);
            SetLinePoint(SigSeries, xCoord, CurrentState.PrevSig);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // After the base pass, the last Y value of each series is kept for the value readout,
            // or 0 when that series is missing or empty. ColorForValueToShow stores parameter IDs
            // rather than colours, so the readout can look up each line's configured colour.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;
        }
        #endregion
    }

}
