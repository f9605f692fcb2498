/*
 * Plots the average of close minus open over the last Period bars as an area, colored differently
 * above and below zero. Each candle pushes its body size into a FIFOQueue sized to Period and
 * plots the queue's Average. The State struct has no fields, so SaveState and RestoreState in
 * effect snapshot only the queue. SetValues chooses the fill and outline colors, and Recalculate
 * chooses the readout color from the sign of the last value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{

    [Serializable]
    public class Ind_QStick : Indicator
    {
        #region ALWAYS USED CODE

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
              IndFileHeader h = new IndFileHeader();
              h.ID="QSt";
              h.Name="QStick";
              h.ShortName="QSt";
              h.CompiledType=typeof(Ind_QStick);
              h.Version=new Version(1,0,0,0);
              h.ValueNames = new List<string>
              {"Line" };
              return h;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

         #region CONSTRUCTOR
        public Ind_QStick() : base()
        {
           IndParamCollection paramDefs = new IndParamCollection();

            paramDefs.Add(IndParamDef.NewIntegerSpinParam( ID_Period,"Period",1,20000,20,1,"12345678", null)); //ID=1
            // Default colors are given as MTColor indexes 1 and 2; SetValues resolves them through
            // Parent.ColorSetID.
            paramDefs.Add(IndParamDef.NewColorParam( ID_ColorPositive, "Positive", new MTColor(1), false));
            paramDefs.Add(IndParamDef.NewColorParam( ID_ColorNegative, "Negative", new MTColor(2), false));


            ParamDefinitions = paramDefs;
            SeriesTypeList.Add(IndSeriesTypes.Area);

            ValueToShow = new double[1 ];
            ColorForValueToShow = new int[1];
        }
      
        #endregion

         #region PROPERTIES
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams
        { get { return String.Format("^0{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        { return String.Format("{0}",  ParamValues[ID_Period].LongValue.ToString()); }

        #endregion  PROPERTIES

        #region  STATE
  
        struct State
        {
        }
        State SavedState, CurrentState;

        FIFOQueue SavedBuffer,Buffer;
        #endregion

        #region  METHODS

        int Period;

        /// <summary>
        /// do the series[0] is High and series[1] is low thing
        /// </summary>
        Steema.TeeChart.Styles.HighLow BandLine;

        protected override void SetValues()
        {
            Period = ParamValues[ID_Period].IntValue;
            BandLine = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
          
            // Highlight-band mode overrides both fills. Scans, or an indicator with no Parent, get
            // black, because resolving the parameter colors needs Parent.ColorSetID.
            var _neg = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan || Parent == null ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID));
            var _pos = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan || Parent == null ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID));
            var _col = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
            //if onMain, fade 50%
            if (ParamValues.OnChart== IndicatorShowType.OnMain)
            {
                            // On the main chart, all three colors are faded halfway toward the
                            // first chart background color.
                            _neg = _neg.Fade(ChartColors.Back1,.5);
                            _pos = _pos.Fade(ChartColors.Back1, .5);
                            _col = _col.Fade(ChartColors.Back1, 0.5);
            }

            // Styling is skipped entirely when there is no series or no Parent.
            if (BandLine != null && Parent != null)
            {
                // Only the high outline pen stays visible; the series pen and the low pen are
                // hidden.
                BandLine.Pen.Visible = false;
                BandLine.HighBrush.Visible = true;
                BandLine.HighPen.Color = _col;
                BandLine.HighPen.Width =  highlightwidth(1);
                BandLine.LowPen.Color = _col;
                BandLine.LowPen.Width = highlightwidth(1);
                BandLine.LowPen.Visible = false;

                // Above zero the area fills with the positive color, and below zero with the
                // negative one.
                BandLine.HighBrush.Color = _pos;
                BandLine.HighBrush.Visible = true;
                BandLine.LowBrush.Color = _neg;
                BandLine.LowBrush.Visible = true;
            }
        }


        public override void ClearState()
        {
            // The queue size depends on Period, so SetValues must run before ClearState.
            Buffer = new FIFOQueue(Period);
            SavedBuffer = new FIFOQueue(Period);
        }

        protected override void RestoreState()
        {
            SavedBuffer.CopyTo(Buffer);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            Buffer.CopyTo(SavedBuffer);
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue() { return ParamValues[ID_Period].IntValue; }


        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle , bool FullRecalc )
        {
            // Example with Period 3: bodies of +2, −1 and +5 average to 2, which is plotted at
            // this bar.
            Buffer.Add(candle.Close - candle.Open);

            SetAreaPoint(BandLine, xCoord, Buffer.Average);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc ) 
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            // A value of exactly zero counts as positive for the readout color.
            ColorForValueToShow[0] = ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
        }
        #endregion

        #region  PARAMETER_IDS
        public const int ID_Period = 1;
        public const int ID_ColorPositive = 100200;
        public const int ID_ColorNegative = 100201;
        #endregion

    }// end of  Class

}//end of Namespace
