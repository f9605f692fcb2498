/*
 * Plots where the current price stands among the last Period prices as a percent rank from 0 to
 * 100, with a signal line that is an exponential average of that rank. Each candle's chosen price
 * goes into a FIFOQueue sized to Period, and the rank of that price is read back from the queue.
 * The signal is then advanced from the EMA value kept in State. SaveState and RestoreState copy
 * the state and the queue together. The vertical axis is fixed to 0–100, with grid lines at 0, 50
 * and 100.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_PricePercentRank : Indicator
    {
        #region ALWAYS USED CODE

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
              IndFileHeader h =new IndFileHeader();
              h.ID="PPR";
              h.Name="Price Percent Rank";
              h.ShortName="PPR";
              h.CompiledType=typeof(Ind_PricePercentRank);
              h.Version=new Version(1,0,0,0);
              h.ValueNames = new List<string>
              {"Line", "Signal" };
              return h;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

        #region CONSTRUCTOR
        public Ind_PricePercentRank() : base()
        {
           IndParamCollection paramDefs = new IndParamCollection();


            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period",1,20000,20,1,"12345678", null)); //ID=1
            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal",1,5000,2,1,"12345678", null)); //ID=2
            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,"Based On",0, StandardBasedOnItems, null)); //ID=3

            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            
            ParamDefinitions = paramDefs;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[2 ];
            ColorForValueToShow = new int[2];
        }
      
        #endregion

        #region PROPERTIES
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        { get { return String.Format("PPR(^1{0},^2{1}^0)", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString()); } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        { return String.Format("{0},{1}",  ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString()); }
        #endregion PROPERTIES

        #region  STATE
        struct State
        {   // used for EMA calcs
            public double lastEMA;
        }
        State SavedState,CurrentState;
       
        FIFOQueue Buff,SavedBuff;
        #endregion

        #region  METHODS

        int period;
        int signal;
        int basedOn;
        /// <summary>
        /// Passed from FinalizeSeries. 
        /// Use SERIES defined here.
        /// </summary>
        Steema.TeeChart.Styles.FastLine MainSeries;
        Steema.TeeChart.Styles.FastLine SigSeries;

        double EmaMult = 0;

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            signal = ParamValues[ID_Signal].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            // The usual EMA weight: signal 2 gives 2/3, signal 9 gives 0.2, and signal 1 gives 1,
            // so the signal then simply equals the rank.
            EmaMult = 2.0 / (signal+ 1.0);

            MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            // The last argument is true only when the indicator is placed on the main price chart.
            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);

            // With a weight of 1 the signal line would lie exactly on the main line, so it is
            // drawn with zero alpha.
            if(signal==1)
            {
                SigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }


        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            // The queue size depends on period, so SetValues must run before ClearState.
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

        /// <summary>
        /// The warm-up length is whichever is longer: the rank window, or the bar count
        /// AdjustForEMA gives for the signal length.
        /// </summary>
        public override int BarsNeededForAccurateValue() { return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_Signal].IntValue)); }


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc  )
        {
            
            double value = GetCandleValue(candle, basedOn);
            Buff.Add(value);
            // The current price is added before ranking, so it is ranked against itself and up to
            // Period − 1 earlier prices.
            double res = Buff.GetPercentRank(value);

            // The first value has nothing to compare against, so rank and EMA are both set to 100;
            // the EMA step then keeps the signal at 100 rather than rising from 0.
            if (Buff.Count == 1)
            {
                CurrentState.lastEMA = 100.0;
                res = 100.0;
            }

            //ema
            CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (res - CurrentState.lastEMA);

            
            // The signal point uses the EMA just updated: previous 50, rank 80 and weight 2/3 give
            // 50 + 2/3 × 30 = 70.
            SetLinePoint(MainSeries, xCoord, res);
            SetLinePoint(SigSeries, xCoord, CurrentState.lastEMA);
            

        }

        /// <summary>
        /// Ignores the series and the X range and always reports 0 to 100, the full range a percent
        /// rank can take.
        /// </summary>
        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            min = 0;
            max = 100;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines at the bottom, middle and top of the fixed range, shown with no decimals.
            double[] dbls = new double[] { 0, 50, 100 };
            SpecialFormat = "0";
            return dbls;
        }


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc  ) 
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Each readout falls back to 0 when its series is missing or empty.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0  ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] =  ID_ColorSig;
        }
        #endregion

        #region  PARAMETER_IDS
        public const int ID_Period = 1;
        public const int ID_Signal = 2;
        public const int ID_BasedOn = 3;
	    public const int ID_ColorMain = 100200; 
        public const int ID_ColorSig = 100201;
        #endregion

    }// end of  Class

}//end of Namespace
