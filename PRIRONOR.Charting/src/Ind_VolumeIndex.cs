/*
 * Plots a positive or negative volume index, plus an EMA signal line, from candle closes and
 * volumes. The index starts at the first candle's close. It then changes only on candles whose
 * volume rose (positive mode) or fell (negative mode) compared with the previous candle, and it
 * changes by the percentage move in close. The signal is an exponential moving average of the
 * index, using the factor 2/(period+1) computed in SetValues. The previous close, volume, index
 * and EMA live in a State struct that SaveState and RestoreState copy whole. Recalculate copies
 * the last value of each line for display.
 */
namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using PRIRONOR.StoredData;
    using PRIRONOR.Util;
    using Steema.TeeChart.Styles;
    
    [Serializable]
    public class Ind_VolumeIndex : Indicator
    {        

        /// <summary>
        /// Parameter keys for the signal period, the positive/negative choice and the styles of the
        /// two lines.
        /// </summary>
        public const int ID_EMA = 1;                
        public const int ID_PosNeg = 2;
     
        public const int ID_ColorThick = 100200;
        public const int ID_ColorThickSignal = 100201;

        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return new IndFileHeader
                {
                    ID = "VolInd",
                    Name = "Volume Index",
                    ShortName = "VInd",
                    CompiledType = typeof(Ind_VolumeIndex),
                    Version = new Version(1, 0, 0, 0),
                    ValueNames =new List<string>() { "Line", "Signal"}
                };
            }
        }

        public new static IndicatorShowType ShowTypeREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// fEMA is the smoothing factor set in SetValues from the signal period; for a period of 3
        /// it is 2/4 = 0.5. Positive is true when combo item 0 is chosen.
        /// </summary>
        private double fEMA=0;
        private bool Positive = false;

        private State SavedState;
        private State CurrentState;

        private Steema.TeeChart.Styles.FastLine theSeries;        
        private Steema.TeeChart.Styles.FastLine sigSeries;

        /// <summary>
        /// lastEMA is the signal value and PrevVal is the index. PrevClose and PrevVol are the
        /// previous candle's close and volume, which the next candle is compared against.
        /// </summary>
        private struct State
        {    
            public double lastEMA;
            public double PrevVol;
            public double PrevVal;
            public double PrevClose;
        };
        
        
        public Ind_VolumeIndex()
        {            
            IndParamCollection temp = new IndParamCollection();                        
            // Item value 0 means positive mode and 1 means negative. The name properties and
            // SetValues both test for 0.
            IndComboItem[] temporaryArray = 
            {
                new IndComboItem(0, "Positive"),
                new IndComboItem(1, "Negative")
            }; 
            
            // The signal period runs from 1 to 5000 with a default of 3.
            temp.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "Signal Period", 1, 5000, 3, 1, "12345678"));
            temp.Add(IndParamDef.NewComboBoxParam(ID_PosNeg, "Pos/Neg",0 , temporaryArray, null));                        
            temp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Main", System.Drawing.Color.Empty, 0, 0, false));            
            temp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", System.Drawing.Color.Empty, 0, 0, false));            
            ParamDefinitions = temp;

            // Two line series, the index first and then the signal, matching PassedSeries[0] and
            // PassedSeries[1] in SetValues.
            this.SeriesTypeList.Add(IndSeriesTypes.Line);          
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

        }

        public override string LongNameWithParams
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return (CurrentIndFileHeaderREF.Name + "(" + ParamsString() + ")");
            }
        }
        
        public override string ShortNameWithParams
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // In positive mode with a period of 3 this gives "^1VInd(Pos,^23^1)". ParamsString
                // gives "Pos,3", and the long name is "Volume Index(Pos,3)".
                return "^1" + CurrentIndFileHeaderREF.ShortName + "(" + (ParamValues[ID_PosNeg].IntValue==0?"Pos":"Neg")+ ",^2" + ParamValues[ID_EMA].LongValue.ToString() + "^1)";
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {        
            return (ParamValues[ID_PosNeg].IntValue==0?"Pos":"Neg") + "," + ParamValues[ID_EMA].LongValue.ToString();
        }
        
        protected override void SetValues()
        {                        
            int temp = ParamValues[ID_EMA].IntValue;          
            fEMA = 2.0 / (temp + 1.0);
            Positive = (ParamValues[ID_PosNeg].IntValue == 0);            
            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];            
            sigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];                            
            
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
            SetColorThicknessStyle(sigSeries, ID_ColorThickSignal, false);            

            // With a period of 1 the factor is 2/2 = 1, so the signal always equals the index. Its
            // pen is made fully transparent so only one line shows.
            if (temp == 1)
            {
                sigSeries.LinePen.Color = System.Drawing.Color.FromArgb(0, System.Drawing.Color.White);
            }
        }

        public override void ClearState()
        {                                    
            // Zeroing PrevClose and PrevVol means the first candle after a clear is not compared
            // against any earlier candle.
            CurrentState.lastEMA = 0;	        
            CurrentState.PrevVol = 0;
            CurrentState.PrevVal = 0;            
            CurrentState.PrevClose = 0;
        }

        protected override void RestoreState()
        {
            // Struct assignment copies every field, so the snapshot and the current state never
            // share values.
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }
      
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Returns a single grid value of 0 with whole-number formatting, whatever the visible
            // range is.
            double[] ret = new double[1];
            SpecialFormat = "0";
            
            return ret;
        }
        public override int BarsNeededForAccurateValue()
        {
            // The number of warm-up bars depends only on the signal period, through the inherited
            // AdjustForEMA.
            return AdjustForEMA(ParamValues[ID_EMA].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {                                                                       
            double vol = candle.Volume;
            // When no points have been placed yet, the index is seeded with the candle's close.
            if (theSeries.XValues.Count == 0)
                CurrentState.PrevVal = candle.Close;
            else if (CurrentState.PrevClose != 0 && CurrentState.PrevVol != 0)
            {	

                // && binds tighter than ||, so this reads as (positive mode and volume rose) or
                // (negative mode and volume fell). Equal volume changes the index in neither mode.
                if (Positive && (vol > CurrentState.PrevVol) || !Positive && (vol < CurrentState.PrevVol))
                {                    
                    // The index moves by the close's percentage change. For example, an index of
                    // 100 with the close going from 50 to 51 becomes 100 × 1.02 = 102.
                    CurrentState.PrevVal = CurrentState.PrevVal * (1 + (candle.Close - CurrentState.PrevClose) / CurrentState.PrevClose);                    
                }
            }

            // These are stored on every candle, whether or not the index changed, so each
            // comparison is with the candle just before.
            CurrentState.PrevClose = candle.Close;
            CurrentState.PrevVol = vol;                                        
            // A full recalculation that starts on an empty series seeds the signal with the index.
            // Otherwise the signal moves toward the index by the factor; for example, signal 100,
            // index 102 and factor 0.5 give 101.
            if (FullRecalc && (theSeries.XValues.Count == 0))
            {
                CurrentState.lastEMA = CurrentState.PrevVal;
            }
            else
            {                
                CurrentState.lastEMA += fEMA * (CurrentState.PrevVal - CurrentState.lastEMA);
            }
            SetLinePoint(theSeries,xCoord,CurrentState.PrevVal);
            SetLinePoint(sigSeries, xCoord, CurrentState.lastEMA);            
        }       
        
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {        
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Each slot takes the last Y value of its series, or 0 when the series is missing or
            // empty. The color slots hold parameter keys.
            ValueToShow[0] = ((series.Count > 0) && (series[0].Count > 0)) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;

            ValueToShow[1] = ((series.Count > 1) && (series[1].Count > 0)) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;            
        }
    }   
}
