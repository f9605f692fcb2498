/*
 * Plots a moving average of each candle's size, measured as high minus low, signed close minus
 * open, or absolute close minus open. The average is either an EMA kept in CurrentState.lastEMA or
 * an SMA over a FIFOQueue of sizes. The queues are created only in SMA mode, so ClearState,
 * SaveState, RestoreState and the calculation all check UseEMA before touching them. SetValues
 * must run before ClearState, because ClearState reads period and UseEMA.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System.Globalization;
using System.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_AverageCandleRange : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int ID_UseEMA = 3;
        public const int ID_ColorMain = 100200;

        private struct State
        {
            /// <summary>
            /// Current average in either mode; a value of 0 also serves as the mark that no candle
            /// has been processed.
            /// </summary>
            public double lastEMA;
        }

        private State SavedState;
        private State CurrentState;

        private FIFOQueue Buff;
        private FIFOQueue SavedBuff;

        private FastLine MainSeries;

        private int period;
        private int basedon;
        private bool UseEMA;

        private double EmaMult = 0;

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader ifh = new IndFileHeader();
                ifh.ID = "ACR";
                ifh.Name = "Average Candle Range";
                ifh.ShortName = "ACR";
                ifh.CompiledType = typeof(Ind_AverageCandleRange);
                ifh.Version = new Version(1, 0, 0, 0);
                ifh.Description = "Average Candle Range. Moving average of the candle range - High-Low or Open-Close";

                ifh.ValueNames = new List<string> { "Line" };

                return ifh;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public Ind_AverageCandleRange()
        {
            IndParamCollection ipc = new IndParamCollection();
            // Period is 1 to 20000 (default 20); the Use EMA box defaults to checked.
            ipc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678", true));
            IndComboItem[] BasedOnItems = { new IndComboItem(0, "High-Low"), new IndComboItem(1, "Close-Open") , new IndComboItem(2, "Abs(Close-Open)") };
            ipc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, BasedOnItems, true));
            ipc.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 1, true));

            ipc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            ParamDefinitions = ipc;
            
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams
        {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return String.Format("^1ACR({0})", ParamValues[ID_Period].IntValue.ToString()); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0}", ParamValues[ID_Period].IntValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
            UseEMA = ParamValues[ID_UseEMA].IntValue != 0;
            // Default period 20 gives 2 / 21 ≈ 0.0952; the cast to double avoids integer division.
            EmaMult = (double)2 / (period + 1);

            MainSeries = (FastLine)PassedSeries[0];
            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        /// <summary>
        /// In EMA mode Buff and SavedBuff are not created.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            if (!UseEMA)
            {
                Buff = new FIFOQueue(period);
                SavedBuff = new FIFOQueue(period);
            }
           
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            if (!UseEMA)
                SavedBuff.CopyTo(Buff);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            if (!UseEMA)
                Buff.CopyTo(SavedBuff);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The period, passed through AdjustForEMA.
            return AdjustForEMA(Math.Max(ParamValues[ID_Period].IntValue, ParamValues[ID_Period].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double cur = 0;

            switch (basedon)
            {
                case 0: // (hi-low)
                    cur = candle.High - candle.Low; 
                    break;
                case 1: // (close-open)
                    // Signed, so bearish candles give negative sizes and the line can go below
                    // zero.
                    cur = candle.Close - candle.Open;
                    break;
                case 2: // abs (close-open)
                    cur = Math.Abs(candle.Close - candle.Open);
                    break;                
            }            

            // Seeds from the first size. Because the test is on the value 0, any candle that
            // follows an average of exactly 0 also restarts from its own size instead of
            // averaging.
            if (CurrentState.lastEMA == 0)
            {
                CurrentState.lastEMA = cur;
                if(!UseEMA)
                   Buff.Add(CurrentState.lastEMA);
            }
            else
            {
                if (!UseEMA) 
                { 
                    Buff.Add(cur);
                    // SMA: the queue's average after adding this size.
                    CurrentState.lastEMA = Buff.Average;
                }
                else
                {
                    // EMA step: last 1.0, size 2.0 and factor 0.0952 give 1.0 + 0.0952 × 1.0 ≈
                    // 1.095.
                    CurrentState.lastEMA += EmaMult * (cur - CurrentState.lastEMA);
                }
                
            }
            SetLinePoint(MainSeries, xCoord, CurrentState.lastEMA);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last plotted value, or 0 when there is no series or it is empty.
            ValueToShow[0] = series.Count <= 0 || series[0].Count <= 0 ? 0 : series[0].YValues[series[0].Count - 1];
            ColorForValueToShow[0] = ID_ColorMain;
        }
    }
}
