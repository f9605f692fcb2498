/*
 * Draws a channel from the highest and lowest values over a rolling window of bars, with an
 * optional midline. Each candle pushes either its high and low or only its close into a FIFOQueue
 * sized to hold Period bars of values. The channel for a bar is read from the queue before or
 * after the current bar is added, depending on Use Current Bar. Points can be shifted sideways by
 * a fractional number of bars, and the queue can be emptied at each session start. SaveState and
 * RestoreState copy the State struct and the queue together, and Recalculate copies the newest
 * top, bottom and center values into the readout arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_PriceChannels : Indicator
    {
        #region ALWAYS USED CODE

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
              IndFileHeader h =new IndFileHeader();
              h.ID="PriceChannels";
              h.Name="Price Channels";
              h.ShortName="PrChan";
              h.CompiledType=typeof(Ind_PriceChannels);
              h.Version=new Version(1,0,0,2);
              h.Description="Price Channels - developed by Richard Donchian. Shows highest high and lowest low (or highest close/lowest close, if picked) for the selected period.";
              h.MoreInfoURL="http://en.wikipedia.org/wiki/Donchian_channel";
              h.ValueNames = new List<string>
              {"Top", "Bottom", "Center" };
              return h;
            }
        }
		/// <summary>
		/// True only for the Fill Band shading parameter.
		/// </summary>
		public static bool IsColorIDREF(int ID) { return ID == ID_ShadeBand; }
   	    public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

        #endregion
        
      
        #region CONSTRUCTOR
        public Ind_PriceChannels() : base()
        {
           IndParamCollection paramDefs = new IndParamCollection();

            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period",1,20000,20,1,"12345678", null)); //ID=1
            paramDefs.Add(IndParamDef.NewFloatSpinParam(ID_Shift,"Shift",-100,100,0,1,"12345678", null)); //ID=5
            // Index 0 pushes both high and low for each bar and index 1 only the close; ClearState
            // sizes the queue from this choice.
            IndComboItem[] ti ={ new IndComboItem(0,"High/Low"),new IndComboItem(1,"Close") };
            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,"Based On", 0, ti, null));
            paramDefs.Add(IndParamDef.NewCheckBoxParam(ID_CurrentBar, "Use Current Bar", 0, null)); //ID=6
            paramDefs.Add(IndParamDef.NewCheckBoxParam(ID_ResetStartOfDay, "Reset each session", 0, null)); //ID=7
            paramDefs.Add(IndParamDef.NewMiscParam(ID_Misc, 0)); // ID = 8
            paramDefs.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", System.Drawing.Color.Empty, 30, true,false)); // ID = 3
            paramDefs.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));

            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam( ID_ColorThickTop, "Top Line", System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid,false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam( ID_ColorThickBot, "Btm Line", System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam( ID_ColorThickCent, "Center", System.Drawing.Color.Empty,0, System.Drawing.Drawing2D.DashStyle.Solid, false));

            ParamDefinitions = paramDefs;

            // Series 0 is the high/low band holding top and bottom, and series 1 is the center
            // line; SetValues and Recalculate cast them in this order.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Three readout slots, in the order Top, Bottom, Center of the header's value names.
            ValueToShow = new double[3 ];
            ColorForValueToShow = new int[3];
        }
      
        #endregion

         #region PROPERTIES
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        { get {
                double fvalShift = ParamValues[ID_Shift].FloatValue; 
                if (fvalShift == 0) return string.Format("^^PrChan({0})", ParamsString()); else return string.Format("^^PrChan({0})", ParamsString()); }
        }

        /// <summary>
        /// A positive shift gets an explicit plus sign, and a negative shift keeps the minus sign
        /// from ToString. With period 20, shift 0 gives "20", shift 2 gives "20+2", and shift 0.5
        /// gives "20+.5" because the "#" format drops the leading zero.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
           double fvalShift = ParamValues[ID_Shift].FloatValue;
            long   lvalPeriod= ParamValues[ID_Period].LongValue;
            if (fvalShift == 0) return string.Format("{0}",  lvalPeriod);
            else return string.Format("{0}{1}{2}",  lvalPeriod, (fvalShift > 0 ? "+" : ""), fvalShift.ToString("####.###", culture));
        }

        #endregion  PROPERTIES

        #region  STATE
        struct State
        {
            public double lastEMA;
        }
        State SavedState, CurrentState;

        FIFOQueue SavedBuffer,Buffer;
        #endregion

        #region  METHODS

        int period;
        /// <summary>
        /// Passed from FinalizeSeries. 
        /// Use SERIES defined here.
        /// </summary>
        Steema.TeeChart.Styles.HighLow TheSeries;
        Steema.TeeChart.Styles.FastLine CenterSeries;
        double shift;

        bool UseCurrentBar;
        int basedon;
        bool showCenterLine;
        bool showAsBand;
        
        protected override void SetValues()
        {
            TheSeries = ((Steema.TeeChart.Styles.HighLow)PassedSeries[0]);
            CenterSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            period = ParamValues[ID_Period].IntValue;
            //Get SHIFT value as float, so user can say 1.236 (bars) or -2.0 bars, whatever. 
            shift = ParamValues[ID_Shift].FloatValue;
            UseCurrentBar = ParamValues[ID_CurrentBar].BooleanValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
            // The third value of the shading parameter is its on/off flag; DrawLegendLines reads
            // the same flag.
            showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
            showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;
            ResetDay = ParamValues[ID_ResetStartOfDay].IntValue != 0;

            TheSeries.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;

            SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot,ID_ShadeBand, false);
            SetColorThicknessStyle(CenterSeries, ID_ColorThickCent, false);

            
            // DoCalcAndPlaceValue still fills the center series; this line only hides it when the
            // checkbox is off.
            CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
            
        }

        bool ResetDay = false;
        /// <summary>
        /// Recreates both queues, so SetValues must have set period and basedon first. In High/Low
        /// mode each bar adds two values, so a capacity of period × 2 still spans Period bars; for
        /// example, 20 bars need 40 slots.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            if (basedon == 0) //HL
            {
                Buffer = new FIFOQueue(period * 2);
                SavedBuffer = new FIFOQueue(period  * 2);
            }
            else
            {
                Buffer = new FIFOQueue(period);
                SavedBuffer = new FIFOQueue(period);
            }
           
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // Copies the saved contents into the live queue rather than swapping references, so
            // the two queues stay separate objects.
            SavedBuffer.CopyTo(Buffer);
            
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
           
        }

        public override int BarsNeededForAccurateValue() { return ParamValues[ID_Period].IntValue; }




        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc )
        {
           
            if (ResetDay)
            {
                // Only the queue is emptied at a session start. The first bar of the session then
                // falls back to its own values, or to its close if the current bar is not
                // included.
                if (candle.IsFirstInOffset)
                {
                    Buffer.Clear();
                }
            }
            
            // With Use Current Bar the channel includes this bar's own values. Without it, the
            // channel is built from earlier bars only, and this bar is pushed further down after
            // the high and low are read.
            if(UseCurrentBar)
            {
                if (basedon == 0)
                {
                    Buffer.Add(candle.High);
                    Buffer.Add(candle.Low);
                }
                else
                {
                    Buffer.Add(candle.Close);
                }
            }

           

            double maxh,minl;
            // The queue is empty on the very first bar, or on the first bar of a session after a
            // reset, when the current bar is not included. The channel then collapses to the
            // close, with top equal to bottom.
            if(Buffer.Count==0)
            {
                minl = candle.Close;
                maxh= candle.Close;
	        } else Buffer.GetHighLow(out maxh, out minl);
            //we did the two UseCurrenBar above instead of below (after) 
            if(!UseCurrentBar)
            {
                if (basedon == 0)
                {
                    Buffer.Add(candle.High);
                    Buffer.Add(candle.Low);
                }
                else
                {
                    Buffer.Add(candle.Close);
                }
            }

            // Shift is measured in bars, so it is scaled by the bar interval: shift 1.5 with
            // interval 60 moves the point 90 X units to the right. The center is the midpoint, so
            // top 110 and bottom 100 give 105.
            SetBandPoint(TheSeries,xCoord + shift * interval, maxh, minl);
            SetLinePoint(CenterSeries, xCoord + shift * interval, (maxh + minl) / 2.0);
          
           
        }
        
         // the graphic image to draw on, the Rectangle area
        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, System.Drawing.Rectangle R)
        {   
           // Draws a small legend sample inside R: an optional filled band first, then thin bars
           // for the top and bottom lines, and a center bar when the center line is shown.
           g.Pen.Visible = false;
            ParVal pv;
            //if showing as band, do the band fill first
            if (ParamValues[ID_ShadeBand].Values[2].Boolean)
            {
                pv = ParamValues[ID_ShadeBand];

                // Opacity is a percentage, so 30 passes 1 − 0.30 = 0.7 to Fade toward the chart
                // background color.
                g.Brush.Color = pv.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor,1d - (pv.Values[1].Double/100.0));
                g.Rectangle(R);
            }
            //now, do the 3 lines
            //adjust center height based on whether no band or center line is shown
            int chtadjust = 3;
            // The top and bottom bars sit 3 pixels in from the edges, or 2 pixels when a band or
            // center line is also drawn.
            if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue !=0 )
                chtadjust = 2;

            pv = ParamValues[ID_ColorThickTop];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            // The top and bottom bars are each 2 pixels tall.
            g.Rectangle(R.Left, R.Top + chtadjust, R.Right, R.Top + 2 + chtadjust);
            
            pv = ParamValues[ID_ColorThickBot];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - chtadjust, R.Right, R.Bottom -  chtadjust);

            
            if (ParamValues[ID_ShowCenterLine].IntValue != 0)
            {
                pv = ParamValues[ID_ColorThickCent];
                // The center bar spans one pixel above and one below the vertical midpoint of R.
                int _htsplit = (R.Top + R.Bottom) / 2;
                g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left, _htsplit - 1, R.Right, _htsplit + 1);
            }
            
           
        }
       
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc  ) 
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Series 0 is read again from the list passed in, because the readouts below come from
            // its last point.
            TheSeries = (Steema.TeeChart.Styles.HighLow)series[0];

            ValueToShow[0] = TheSeries.Count > 0 ? TheSeries.HighValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickTop;
            ValueToShow[1] = TheSeries.Count > 0 ? TheSeries.LowValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickBot;
            // The center readout is Double.MinValue when the center series is absent, empty or
            // hidden, while top and bottom fall back to 0 when the band is empty.
            ValueToShow[2] = series.Count > 1 && series[1].Count > 0 && series[1].Visible ? series[1].YValues[series[1].Count - 1] : Double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickCent;
        }
        #endregion

        #region  PARAMETER_IDS
        public const int ID_Period = 1;
        public const int ID_Shift = 5;
        public const int ID_CurrentBar = 6;
        public const int ID_ResetStartOfDay = 7;
        public const int ID_Misc = 8;
	    public const int ID_ColorThickTop = 100200; 
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickCent = 100203;

        public const int ID_BasedOn = 2;
        public const int ID_ShadeBand = 3;
        public const int ID_ShowCenterLine = 4;
        #endregion

    }// end of  Class

}//end of Namespace
