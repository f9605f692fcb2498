/*
 * Computes a double-smoothed stochastic line on a 0 to 100 scale. Each candle's high and low go
 * into rolling queues, whose extremes give a raw stochastic of the close. That value is
 * exponentially smoothed and pushed into a third queue. The third queue's extremes give a second
 * stochastic of the smoothed value, which is smoothed again and plotted. Three working queues,
 * three saved queues and the State struct are copied back and forth by SaveState and RestoreState.
 * SetValues must run before ClearState, because the queues are sized from pPeriod.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Steema.TeeChart.Styles;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.Linq;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Bressert's Double-Smoothed Stochastic algorithm.
    /// </summary>
    [Serializable]
    public class Ind_BressertDSS: Indicator
    {
        #region Common

        public const int ID_Period = 1;
        public const int ID_Smooth = 2;
        public const int ID_ColorLine = 100200;


        /// <summary>
        /// Both fields use -999 as an unseeded marker, set in ClearState.
        /// </summary>
        struct State
        {
            public double prevDSS;
            public double prevAdd;
        }

        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "BressertDSS";
                header.Name = "Bressert DSS";
                header.ShortName = "BrDSS";
                header.CompiledType = typeof(Ind_BressertDSS);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = @"Bressert Double Smoothed Stochastic - developed by Walter Bressert. 
                                    Like other stochastic indicators, it is an overbought/oversold indicator, 
                                    with 20 and 80 being the oversold/overbought limits.";
                header.ValueNames = new List<string>() { "Line" };
                return header;
            }
        }
        static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }
        #endregion

        /// <summary>
        /// The indicator's constructor.
        /// </summary>
        public Ind_BressertDSS()
        {
            IndParamCollection p = new IndParamCollection();
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678", null));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 5000, 3, 1, "12345678", null));

            p.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLine, "Line"));
            ParamDefinitions = p;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        #region Common
        FIFOQueue HiBuffer;
        FIFOQueue LoBuffer;
        FIFOQueue AddBuffer;
        FIFOQueue SavedHiBuffer;
        FIFOQueue SavedLoBuffer;
        FIFOQueue SavedAddBuffer;

        State SavedState;
        State CurrentState;

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("^1BrDSS({0})", ParamsString()); } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Period].LongValue.ToString(), ParamValues[ID_Smooth].LongValue.ToString());
        }

        #endregion

        int pPeriod;
        double pSmooth;

        Steema.TeeChart.Styles.FastLine UpSeries = null;

        protected override void SetValues()
        {
            pPeriod = ParamValues[ID_Period].IntValue;
            pSmooth = ParamValues[ID_Smooth].IntValue;
            // The smoothing weight uses 2/(2n+1): Smooth 3 gives 2/7 ≈ 0.286. Smooth 1 is forced
            // to 1, so each EMA step then simply takes the new value.
            pSmooth = (pSmooth == 1) ? 1 : 2.0 / ((2.0 * pSmooth) + 1.0);

            UpSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];

            SetColorThicknessStyle(UpSeries, ID_ColorLine, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        public override void ClearState()
        {
            HiBuffer = new FIFOQueue(pPeriod);
            SavedHiBuffer = new FIFOQueue(pPeriod);
            LoBuffer = new FIFOQueue(pPeriod);
            SavedLoBuffer = new FIFOQueue(pPeriod);
            AddBuffer = new FIFOQueue(pPeriod);
            SavedAddBuffer = new FIFOQueue(pPeriod);
            // With -999, the first candle takes its raw stochastic values directly instead of
            // blending them with a starting value.
            CurrentState.prevDSS = -999;
            CurrentState.prevAdd = -999;
        }
        protected override void RestoreState()
        {
            //pass the saved FIFOQueues into the current ones and SavedState into CurrentState.
            SavedHiBuffer.CopyTo(HiBuffer);
            SavedLoBuffer.CopyTo(LoBuffer);
            SavedAddBuffer.CopyTo(AddBuffer);
            CurrentState = SavedState;
        }
        protected override void SaveState()
        {
            //pass FIFOQueue into saved and CurrentState into SavedState.
            HiBuffer.CopyTo(SavedHiBuffer);
            LoBuffer.CopyTo(SavedLoBuffer);
            AddBuffer.CopyTo(SavedAddBuffer);
            SavedState = CurrentState;
        }

        /// <summary>
        /// Returns how many periods... back from the max date of the chart is needed to get an accurate MA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            // The window needs pPeriod candles, while the smoothing length goes through
            // AdjustForEMA; the larger of the two is used.
            return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_Smooth].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The current candle is added before the extremes are read, so its own high and low
            // take part in the range.
            HiBuffer.Add(candle.High);
            LoBuffer.Add(candle.Low);
            double max,
                min,
                min1;
            //Calculating stochastic
            HiBuffer.GetHighLow(out max, out min1);
            LoBuffer.GetHighLow(out min1, out min);
            // A range narrower than 1e-8 returns 100 instead of dividing by almost zero. Example:
            // max 12, min 10, close 11.5 gives 100 × 1.5 / 2 = 75.
            double alpha = (Math.Abs(max - min) < 0.00000001) ? 100 : 100.0 * (candle.Close - min) / (max - min);
            //additional smoothing
            CurrentState.prevAdd = (CurrentState.prevAdd != -999) ? CurrentState.prevAdd + pSmooth * (alpha - CurrentState.prevAdd) : alpha;
            // The smoothed value, not the raw alpha, feeds the third queue, so the second
            // stochastic measures where the smoothed line sits within its own recent range.
            AddBuffer.Add(CurrentState.prevAdd);
            AddBuffer.GetHighLow(out max, out min);
            //second smoothing
            double aDSS = (Math.Abs(max - min) < 0.00000001) ? 100 : 100.0 * (CurrentState.prevAdd - min) / (max - min);
            // Second EMA with the same weight; the first candle seeds it directly with aDSS.
            CurrentState.prevDSS = (CurrentState.prevDSS != -999) ? CurrentState.prevDSS + pSmooth * (aDSS - CurrentState.prevDSS) : aDSS;
            SetLinePoint (UpSeries, xCoord, CurrentState.prevDSS);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The axis is fixed at 0 to 100 whatever the series contain, so the plotted values are
            // not scanned.
            min = 0;
            max = 100;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = (series.Count > 0) && (series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorLine;
        }
    }
}
