/*
 * Builds a volume-weighted running total of price change and plots it as one line. Each bar's
 * price, picked by the Based On setting, is compared with the previous bar's price, and the
 * difference times the bar's volume is added to a cumulative sum. SetValues reads the settings and
 * the target series, ClearState zeroes the running values, and DoCalcAndPlaceValue moves them
 * forward one candle at a time and plots the total. SaveState and RestoreState copy the whole
 * State struct, so a snapshot can be taken and later put back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_PVTrend : Indicator
    {
        #region ALWAYS USED CODE

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
              IndFileHeader h =new IndFileHeader();
              h.ID="PVTrend";
              h.Name="PV Trend";
              h.ShortName="PVT";
              h.CompiledType=typeof(Ind_PVTrend);
              h.Version=new Version(1,0,0,0);
              h.ValueNames = new List<string>
              {"Line" };
              return h;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

         #region CONSTRUCTOR
        public Ind_PVTrend() : base()
        {
           IndParamCollection paramDefs = new IndParamCollection();

            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,"Based On",0, StandardBasedOnItems, null)); //ID=1
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            
            ParamDefinitions = paramDefs;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            
            //series not to color
            SeriesNotToTrace.Add(0);

            paramDefs[100002].HideParam = true;
            paramDefs[100003].HideParam = true;

            // Both readout arrays are null and Recalculate here does not fill them, so this
            // indicator shows no last-value readout.
            ValueToShow = null;
            ColorForValueToShow =null;
        }
      
        #endregion

        #region PROPERTIES
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        { get { return String.Format("PVT"); } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        { return String.Format(""); }
        #endregion PROPERTIES

        #region  STATE
        /// <summary>
        /// prevVal holds the last bar's price and cumul the running total; ClearState sets both to
        /// 0.
        /// </summary>
        struct State
        {   
            public double prevVal;
            public double cumul;
        }
        State SavedState,CurrentState;
        #endregion

        #region  METHODS

        
        /// <summary>
        /// Passed from FinalizeSeries. 
        /// Use SERIES defined here.
        /// </summary>
        Steema.TeeChart.Styles.FastLine MainSeries;

        int basedOn;

        protected override void SetValues()
        {
            basedOn = ParamValues[ID_BasedOn].IntValue;
            MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
           
            SetColorThicknessStyle(MainSeries, ID_ColorThickMain, false);
         
        }


        public override void ClearState()
        {
            CurrentState.prevVal = 0.0;
            CurrentState.cumul = 0.0;
        }

        protected override void RestoreState()
        {
            // Struct assignment copies both fields at once, so the live state and the saved state
            // never share storage.
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue() { return -5; }


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc  )
        {
            
            double value = GetCandleValue(candle, basedOn);
            // A zero prevVal means no bar has been seen yet, so the first bar only records its
            // price and plots 0; a real price of exactly 0 is handled the same way. Example:
            // previous 10, price 10.5 and volume 1000 add 0.5 × 1000 = 500 to the total.
            if(CurrentState.prevVal != 0.0)
            {
                CurrentState.cumul = CurrentState.cumul + (value - CurrentState.prevVal) * candle.Volume;
            }
             // The price is stored after the total is updated, so the next bar is measured against
             // this one.
             CurrentState.prevVal = value;
             SetLinePoint(MainSeries, xCoord, CurrentState.cumul);
        }
        #endregion
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc  ) 
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }

        #region  PARAMETER_IDS
        public const int ID_BasedOn = 1;
        public const int ID_ColorThickMain = 100200;
        #endregion

    }// end of  Class
}//end of Namespace
