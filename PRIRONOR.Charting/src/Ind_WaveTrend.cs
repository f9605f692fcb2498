/*
 * Plots a WaveTrend oscillator: a main line that smooths how far the chosen candle value sits from
 * its own exponential average, scaled by the average size of that gap, and a signal line taken as
 * the average of a queue of recent main-line values. SetValues reads lengths and levels, builds
 * the EMA multipliers and styles the band and two lines; DoCalcAndPlaceValue chains three
 * exponential averages per candle. Running state is a struct plus the queue, both copied by
 * SaveState and restored by RestoreState. ClearState must run before any save, restore or
 * calculation, since the queue is null until it is created there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using Series = Steema.TeeChart.Styles.Series;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_WaveTrend : Indicator
    {
        public const int ID_Chan = 1;
        public const int ID_Ave = 2;
        public const int ID_BasedOn = 3;
        public const int ID_OverB1 = 4;
        public const int ID_OverB2 = 5;
        public const int ID_Misc = 8;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSig = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = "WTR";
                h.Name = "WaveTrend";
                h.ShortName = "WTR";
                h.CompiledType = typeof(Ind_WaveTrend);
                h.Version = new Version(1, 0, 0, 0);
                h.ValueNames = new List<string> { "Line", "Signal" };
                return h;
            }
        }
        /// <summary>
        /// EMA weights 2 / (length + 1): Channel Length 10 gives about 0.182, Average Length 21
        /// about 0.091.
        /// </summary>
        private double EmaMult1 = 0;
        private double EmaMult2 = 0;
        private int OverB1;
        private int OverB2;
        /// <summary>
        /// lastEMA1 smooths the based-on value, lastEMA2 its absolute distance from lastEMA1, and
        /// lastEMA3 the scaled distance that becomes the main line.
        /// </summary>
        private struct State
        {
            public double lastEMA1;
            public double lastEMA2;
            public double lastEMA3;
        }

        State SavedState;
        State CurrentState;

        
        /// <summary>
        /// Holds recent main-line values; its Average is the signal line.
        /// </summary>
        StateFIFOQueue Sig;
        FastLine MainSeries;
        FastLine SigSeries;
        private int basedOn;
        HighLow BandLine;

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public Ind_WaveTrend()
        {
            IndParamCollection pd = new IndParamCollection();
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Chan, "Channel Length", 1.0, 5000.0, 10, 1.0));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Ave, "Average Length", 1.0, 5000.0, 21, 1.0));
            // Item 6 of the standard list is the default value passed to GetCandleValue for
            // smoothing.
            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 6, StandardBasedOnItems));
            pd.Add(IndParamDef.NewMiscParam(ID_Misc, 10));
            // The two levels are used only as the mirrored grid lines in GetYAxisGrid.
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_OverB1, "Level 1", 1.0, 5000.0, 60, 1.0));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_OverB2, "Level 2", 1.0, 5000.0, 53, 1.0));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSig, "Signal", Color.Empty, 0, DashStyle.Solid));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1),100));
            pd.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100));
            HighlightFlag_DetectBand = true;

            ParamDefinitions = pd;
            // Order matters: PassedSeries[0] is the HighLow band, 1 the main line and 2 the
            // signal, as SetValues and Recalculate index them.
            SeriesTypeList.Add(IndSeriesTypes.Area);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new Int32[2];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("WTR({0})", ColorParamsString()); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[ID_Chan].LongValue.ToString(), ParamValues[ID_Ave].LongValue.ToString());
        }
        
        public string ColorParamsString()
        {
            return string.Format("^1{0},^2{1}^0", ParamValues[ID_Chan].LongValue.ToString(), ParamValues[ID_Ave].LongValue.ToString());
        }
        
        protected override void SetValues()
        {
            OverB1 = ParamValues[ID_OverB1].IntValue;
            OverB2 = ParamValues[ID_OverB2].IntValue;
            int lastInd = ParamValues[ID_Chan].IntValue;
            EmaMult1 = 2.0 / ((double)lastInd + 1);
            int lastInd2 = ParamValues[ID_Ave].IntValue;
            EmaMult2 = 2.0 / ((double)lastInd2 + 1);
            basedOn = ParamValues[ID_BasedOn].IntValue;

            MainSeries = (FastLine)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];
            bool onMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetColorThicknessStyle(MainSeries, ID_ColorThickMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorThickSig, ParamValues.OnChart == IndicatorShowType.OnMain);
        
            BandLine = (HighLow)PassedSeries[0];

            // get pure color
            Color lowColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            // fade it out
            lowColor = lowColor.Fade(ChartColors.Back1, (100 - ParamValues[ID_ColorNegative].ExtraIntValue) / 100.0);

            Color highColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            // fade it out
            highColor = highColor.Fade(ChartColors.Back1, (100 - ParamValues[ID_ColorPositive].ExtraIntValue) / 100.0);

            Color highLightColor = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
            
            // On the main price chart every colour is faded a further half toward the background.
            if (onMain)
            {
                lowColor = lowColor.Fade(ChartColors.Back1, 0.5f);
                highColor = highColor.Fade(ChartColors.Back1, 0.5f);
                highLightColor = highLightColor.Fade(ChartColors.Back1, 0.5f);
            }
            if (BandLine != null && Parent != null)
            {
                BandLine.Pen.Visible = false;
                BandLine.HighBrush.Visible = true;
                BandLine.HighPen.Color = highLightColor;
                BandLine.HighPen.Width = highlightwidth(1);
                BandLine.LowPen.Color = highLightColor;
                BandLine.LowPen.Width = highlightwidth(1);
                BandLine.LowPen.Visible = false;
                
                BandLine.HighBrush.Color = highColor;
                BandLine.HighBrush.Visible = true;
                BandLine.LowBrush.Color = lowColor;
                BandLine.LowBrush.Visible = true;
            }
        }



        public override void ClearState()
        {
            // Recreated with 4, dropping earlier values; CurrentState is not reset here but seeded
            // on the first candle of a full recalculation.
            Sig = new StateFIFOQueue(4);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            Sig.RestoreState();
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Sig.SaveState();
        }

        public override int BarsNeededForAccurateValue()
        {
            // The larger EMA-adjusted length, but never fewer than the 4 also passed to the signal
            // queue.
            return Math.Max(AdjustForEMA(ParamValues[ID_Chan].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_Ave].IntValue), 4));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double basedOnValue = GetCandleValue(candle, basedOn);
            double Line = 0;
            double Signal = 0;

            // The first candle of a full recalculation seeds the first EMA with the value itself
            // and the others with zero; it plots 0 for both lines and the band and adds nothing to
            // the queue.
            if (FullRecalc && MainSeries.XValues.Count == 0)
            {
                CurrentState.lastEMA1 = basedOnValue;
                CurrentState.lastEMA2 = 0;
                CurrentState.lastEMA3 = 0;
            }
            else
            {
                CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (basedOnValue - CurrentState.lastEMA1);

                double ema1 = CurrentState.lastEMA1;
                double absDelta = Math.Abs(basedOnValue - ema1);

                CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult1 * (absDelta - CurrentState.lastEMA2);

                double esa = CurrentState.lastEMA2;
                // The 0.015 scale turns the gap into a multiple of its average size: value 105,
                // EMA 100 and esa 2 give 5 / 0.03 ≈ 166.7; a zero esa gives 0 instead of dividing
                // by zero.
                double d = esa == 0 ? 0 : (basedOnValue - ema1) / (0.015 * esa);

                CurrentState.lastEMA3 = CurrentState.lastEMA3 + EmaMult2 * (d - CurrentState.lastEMA3);

                double tci = CurrentState.lastEMA3;

                Line = tci;
                Sig.Add(tci);
                Signal = Sig.Average;
            }

            SetLinePoint(MainSeries, xCoord, Line);
            SetLinePoint(SigSeries, xCoord, Signal);
            // Band height Signal − Line, drawn by the HighLow series with the brushes set in
            // SetValues.
            SetAreaPoint(BandLine, xCoord, Signal-Line);
        }
        
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Levels mirrored around zero: −60, −53, 0, 53, 60 with the defaults.
            double[] grids = { 
                -OverB1, -OverB2, 0, OverB2, OverB1
            };
            SpecialFormat = "0";
            return grids;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Last main and signal values, or 0 when a series is missing or empty.
            ValueToShow[0] = (series.Count>1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = (series.Count>2 && series[2].Count > 0) ? series[2].YValues[series[2].Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorThickSig;
        }
    }

}
