/*
 * Plots, for each candle, the percent rank of that candle's relative price change within a rolling
 * window of recent changes, plus an EMA signal line of that rank. SetValues reads the parameters
 * and binds the two line series, and ClearState allocates the change buffer. DoCalcAndPlaceValue
 * then runs per candle, storing the relative change before ranking it against the buffer.
 * SaveState and RestoreState copy the running state and buffer contents together so a candle can
 * be recomputed.
 */
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ChangePercentRank : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;

        /// <summary>
        /// Holds the EMA and the previous price. Being a struct, it is copied by value in SaveState
        /// and RestoreState.
        /// </summary>
        struct State
        {
            public double lastEMA;
            public double PrevVal;
        };
        State SavedState, CurrentState;

        public static IndFileHeader CurrentIndFileHeaderREF {
           get {
                IndFileHeader header = new IndFileHeader();
                header.ID = "CPR";
                header.Name = "Change Percent Rank";
                header.ShortName = "CPR";
                header.CompiledType = typeof(Ind_ChangePercentRank);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Change Percent Rank - shows the Percent Rank of each candle's change from previous candle for the period specified.";
                header.ValueNames = new List<string>() { "Line", "Signal" };
                return header;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        /// <summary>
        /// Holds the last period relative changes; SavedBuff is the snapshot restored by
        /// RestoreState.
        /// </summary>
        FIFOQueue Buff, SavedBuff;
        FastLine MainSeries, SigSeries;
        int period, signal;
        int basedOn;
        double EmaMult = 0;

        //---------------CONSTRUCTOR---------------
        public Ind_ChangePercentRank()
        {
            //-----> PARAM DEFINITION
            IndParamCollection iParams = new IndParamCollection();

            iParams.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
            iParams.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 2, 1, "12345678"));

            iParams.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            iParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
            iParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = iParams;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        //-------------------------------------------

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("CPR(^1{0},^2{1}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString()); }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[1].IntValue;
            signal = ParamValues[2].IntValue;
            basedOn = ParamValues[3].IntValue;
            // For example, signal 2 gives 2/3. Signal 1 gives 1, so the signal line would repeat
            // the main line exactly.
            EmaMult = 2.0 / (signal + 1);

            MainSeries = (FastLine)PassedSeries[0];
            SigSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
            // A signal of 1 would duplicate the main line, so it is drawn fully transparent.
            if (signal == 1) SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
        }
        
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.PrevVal = 0;
            //MUST REALLOCATE - SOMEHOW THE OPERATION "=" DOES NOT CREATE NEW OBJECT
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
            // The warm-up must cover the longer of the rank window and the EMA settling time for
            // the signal length.
            return Math.Max(ParamValues[1].IntValue, AdjustForEMA(ParamValues[2].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double val = GetCandleValue(candle, basedOn);

            double change = 0;
            // The first candle after ClearState, or a previous price of exactly 0, yields a change
            // of 0, so nothing is ever divided by zero. For example, a previous price of 50 and a
            // value of 51 give 0.02.
            if (Buff.Count != 0 && CurrentState.PrevVal != 0)
                change = (val - CurrentState.PrevVal) / CurrentState.PrevVal;
            // The change is stored before ranking, so the current candle is ranked against a
            // window that includes itself.
            Buff.Add(change);
            CurrentState.PrevVal = val;

            change = Buff.GetPercentRank(change);

            // With a single entry there is nothing to rank against, so both the line and the EMA
            // start at 100. The update below then leaves the EMA at 100.
            if (Buff.Count == 1)
            {
                CurrentState.lastEMA = 100;
                change = 100;
            }
            CurrentState.lastEMA += EmaMult * (change - CurrentState.lastEMA);
            SetLinePoint(MainSeries, xCoord, change);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The rank axis is fixed to 0..100 regardless of visible data.
            min = 0;
            max = 100;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] num = {0, 50, 100 };
            SpecialFormat = "0";
            return num;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // Values are read from the series list passed in, and a missing or empty series shows
            // as 0.
            ValueToShow[0] = (series.Count > 0 && series[0].Count>0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = Ind_ChangePercentRank.ID_ColorMain;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = Ind_ChangePercentRank.ID_ColorSig;
        }
    }
}
