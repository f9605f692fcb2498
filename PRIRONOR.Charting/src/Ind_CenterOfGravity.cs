/*
 * Plots the negated FIFOQueue.COG of the last period candle values, together with a signal line
 * that is an EMA of it. The queue holds the windowed values and CurrentState holds the signal EMA;
 * SaveState and RestoreState copy both together. SetValues must run before ClearState, which sizes
 * the queue from period.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_CenterOfGravity : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;

        private struct State
        {
            /// <summary>
            /// Signal EMA value; it starts at 0 after ClearState, so the signal line moves from 0
            /// toward the main line instead of starting on it.
            /// </summary>
            public double lastEMASig;
        }

        private State SavedState;
        private State CurrentState;

        private FIFOQueue Buff;
        private FIFOQueue SavedBuff;

        private FastLine MainSeries;
        private FastLine SigSeries;

        private int period;
        private double signal;
        private int basedon;

        private double EmaMultSig = 0;

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader ifh = new IndFileHeader();
                ifh.ID = "COG";
                ifh.Name = "Center of Gravity";
                ifh.ShortName = "COG";
                ifh.CompiledType = typeof(Ind_CenterOfGravity);
                ifh.Version = new Version(1, 0, 0, 0);
                ifh.Description = "Center of Gravity - created by John F. Ehlers";
                ifh.MoreInfoURL = null;

                ifh.ValueNames = new List<string> { "Line", "Signal"};

                return ifh;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public Ind_CenterOfGravity()
        {
            IndParamCollection ipc = new IndParamCollection();
            ipc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
            // Signal is a float spin from 1 to 5000 (default 3), while the name strings format its
            // integer value.
            ipc.Add(IndParamDef.NewFloatSpinParam(ID_Signal, "Signal", 1, 5000, 3, 1, "12345678"));
            ipc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 6, StandardBasedOnItems));

            ipc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            ipc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            ParamDefinitions = ipc;
            
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return String.Format("CoG(^1{0},^2{1}^0)", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString()); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            signal = ParamValues[ID_Signal].FloatValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
            // Default signal 3 gives 2 / 4 = 0.5; signal 1 gives 1, which makes the signal equal
            // to the main line.
            EmaMultSig = (double)2 / (signal + 1);

            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, ID_ColorMain,  ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // With signal 1 the signal line duplicates the main line, so its pen is made fully
            // transparent.
            if(signal == 1)
            {
                SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0,System.Drawing.Color.White);
            }
        }

        public override void ClearState()
        {
            CurrentState.lastEMASig = 0;
            Buff = new FIFOQueue(period);
            SavedBuff = new FIFOQueue(period);
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuff.CopyTo(Buff);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buff.CopyTo(SavedBuff);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Convert.ToInt32 rounds to the nearest integer with halves to even, so a signal of
            // 2.5 counts as 2.
            return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(Convert.ToInt32(ParamValues[ID_Signal].FloatValue)));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double val = GetCandleValue(candle, basedon);

            Buff.Add(val);

            // Until the queue is full the line holds at -(period + 1) / 2, which is -7.5 for
            // period 14; after that it is the negated COG of the window.
            double curCOG = Buff.Full ? -Buff.COG : -((period+1)/(double)2);

            // EMA step: with factor 0.5, signal 0 and COG -7.5, the first step gives -3.75.
            CurrentState.lastEMASig += EmaMultSig * (curCOG - CurrentState.lastEMASig);

            SetLinePoint(MainSeries, xCoord, curCOG);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMASig);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Last values of the main and signal lines, or 0 where a series is missing or empty.
            ValueToShow[0] = series.Count <= 0 || series[0].Count <= 0 ? 0 : series[0].YValues[series[0].Count - 1];
            ColorForValueToShow[0] = ID_ColorMain;

            ValueToShow[1] = series.Count <= 1 || series[1].Count <= 0 ? 0 : series[1].YValues[series[1].Count - 1];
            ColorForValueToShow[1] = ID_ColorSig;
        }
    }
}
