/*
 * Computes a stochastic oscillator with an added J line and draws it as a band plus a line. Each
 * candle's high and low enter a rolling window, and fast %K places the close between that window's
 * extremes. Fast %K is smoothed into slow %K and then D, either by simple averages in FIFO queues
 * or, with Use EMA, by two exponential averages kept in State. The band carries D and slow %K, and
 * J is DMult·D minus KMult·slow %K clamped to 0..100. SetValues must run before ClearState,
 * because queue sizes and the mode come from fields it fills.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Drawing;
using System.Globalization;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_KDJ : Indicator
    {
        /// <summary>
        /// Running EMA values, used only when UseEMA is set; copied by value in SaveState and
        /// RestoreState.
        /// </summary>
        private struct State
        {
            public double lastEMASlowK;
            public double lastEMAD;
        }

        #region Parameters
        public const int ID_PeriodK = 1;
        public const int ID_PeriodKSlow = 2;
        public const int ID_PeriodD = 3;
        public const int ID_UseEMA = 4;
        public const int ID_ShowBand = 5;
        public const int ID_DMult = 6;
        public const int ID_KMult = 7;
        public const int ID_Spacer = 8;

        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorThickJLine = 100204;

        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        #endregion

        public static IndFileHeader CurrentIndFileHeaderREF { get { IndFileHeader header = new IndFileHeader(); header.ID = "KDJ"; header.Name = "KDJ"; header.ShortName = "KDJ"; header.CompiledType = typeof(Ind_KDJ); header.Version = new Version(1, 0, 0, 0); header.Description = "KDJ - a modified Full Stochastic, with a J line added."; header.ValueNames = new List<string> { "Signal", "Line", "JLine" }; return header; } }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        
        #region STATE

        private State SavedState;
        private State CurrentState;

        private HighLow BandLine;
        private FastLine JLine;

        /// <summary>
        /// Each live queue has a Saved twin: SaveState copies live into saved and RestoreState
        /// copies back. SlowK, D and their twins are created only in simple-average mode, and the
        /// save and restore pair touch them only in that mode.
        /// </summary>
        private FIFOQueue K;
        private FIFOQueue SavedK;
        private FIFOQueue SlowK;
        private FIFOQueue SavedSlowK;
        private FIFOQueue D;
        private FIFOQueue SavedD;

        #endregion

        protected int KPeriod, KSlowPeriod, DPeriod, DMult, KMult;
        private bool UseEMA, ShowBand;

        /// <summary>
        /// Smoothing factors 2/(n+1), set only in EMA mode: a slow period of 3 gives 0.5 and a D
        /// period of 7 gives 0.25.
        /// </summary>
        public double SmoothSlowK, SmoothD;

        /// <summary>
        /// Defaults are K 14, slow K 3, D 7, D multiplier 3 and K multiplier 2. Series types are
        /// added in the order SetValues reads them: the band at PassedSeries[0] and the J line at
        /// [1].
        /// </summary>
        public Ind_KDJ()
        {
            IndParamCollection pd = new IndParamCollection();
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodK, "K%", 1, 5000, 14));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodKSlow, "K% Slow", 1, 5000, 3));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodD, "D% Slow", 1, 5000, 7));
            pd.Add(IndParamDef.NewMiscParam(ID_Spacer, 0.0));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_DMult, "D Mult", 1, 20, 3));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_KMult, "K Mult", 1, 20, 2));
            pd.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 0));
            pd.Add(IndParamDef.NewCheckBoxParam(ID_ShowBand, "Show Band", 1, false));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", System.Drawing.Color.Empty));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", System.Drawing.Color.Empty));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickJLine, "JLine", System.Drawing.Color.Empty));
            pd.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive", new MTColor(1)));
            pd.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative", new MTColor(2)));
            ParamDefinitions = pd;


            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            HighlightFlag_DetectBand = true;

            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("KDJ({0})", ParamsStringWithColors()); } }
        public override string ParamsString(CultureInfo culture = null) { return String.Format("{0},{1},{2},{3},{4}", ParamValues[ID_PeriodK].IntValue.ToString(), ParamValues[ID_PeriodKSlow].IntValue.ToString(), ParamValues[ID_PeriodD].IntValue.ToString(), ParamValues[ID_DMult].IntValue.ToString(), ParamValues[ID_KMult].IntValue.ToString()); }
        /// <summary>
        /// Same five values as ParamsString, with ^ markers placed between them.
        /// </summary>
        public string ParamsStringWithColors(CultureInfo culture = null) { return String.Format("^1{0},{1},^2{2},^3{3},{4}^0", ParamValues[ID_PeriodK].IntValue.ToString(), ParamValues[ID_PeriodKSlow].IntValue.ToString(), ParamValues[ID_PeriodD].IntValue.ToString(), ParamValues[ID_DMult].IntValue.ToString(), ParamValues[ID_KMult].IntValue.ToString()); }
        
        #region Functions used by the core

        protected override void SetValues()
        {
            KPeriod = ParamValues[ID_PeriodK].IntValue;
            KSlowPeriod = ParamValues[ID_PeriodKSlow].IntValue;
            DPeriod = ParamValues[ID_PeriodD].IntValue;

            BandLine = (HighLow)PassedSeries[0];
            JLine = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(JLine, ID_ColorThickJLine, ParamValues.OnChart == IndicatorShowType.OnMain);

            UseEMA = ParamValues[ID_UseEMA].IntValue != 0;
            ShowBand = ParamValues[ID_ShowBand].IntValue != 0;
            DMult = ParamValues[ID_DMult].IntValue;
            KMult = ParamValues[ID_KMult].IntValue;

            // Each color is the highlight color while highlighting is active, black for a scan,
            // and otherwise the parameter's color in the parent's color set. The two fill colors
            // follow the separate band-highlight flag.
            Color a = UseColorHighlight ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorThickMain].ColorValue.GetColor(Parent.ColorSetID));
            int at = ParamValues[ID_ColorThickMain].ExtraIntValue;
            Color a1 = UseColorHighlight ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorThickSignal].ColorValue.GetColor(Parent.ColorSetID));
            int a1t = ParamValues[ID_ColorThickSignal].ExtraIntValue;
            Color b = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID));
            Color c = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID));

            Color jcol = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;

            //do a special coloring on the main chart
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                // On the main chart the line and fill colors are faded halfway toward the
                // background color Back1.
                a = a.Fade(ChartColors.Back1, .50);
                a1 = a1.Fade(ChartColors.Back1, .50);
                b = b.Fade(ChartColors.Back1, .50);
                c = c.Fade(ChartColors.Back1, .50);
                jcol = jcol.Fade(ChartColors.Back1, .50);
            }

            if (BandLine != null && Parent != null)
            {
                // The outline pen is hidden. The low edge is drawn in the main line color and the
                // high edge in the signal color. Fills show only with Show Band, the high fill in
                // the negative color and the low fill in the positive.
                BandLine.Pen.Visible = false;

                BandLine.LowPen.Color = a;
                BandLine.LowPen.Width = highlightwidth(at);
                BandLine.LowPen.Visible = true;

                BandLine.HighPen.Color = a1;
                BandLine.HighPen.Width = highlightwidth(a1t);
                BandLine.HighPen.Visible = true;

                BandLine.HighBrush.Color = b;
                BandLine.HighBrush.Visible = ShowBand;
                BandLine.LowBrush.Color = c;
                BandLine.LowBrush.Visible = ShowBand;

                SetBandStyle(BandLine, ID_ColorThickSignal, ID_ColorThickMain);
            }
        }

        #region State Functions

        public override void ClearState()
        {
            // K receives two entries per bar, high and low, so 2*KPeriod entries span KPeriod
            // bars.
            K = new FIFOQueue(KPeriod * 2);
            SavedK = new FIFOQueue(KPeriod * 2);

            if (!UseEMA)
            {
                SlowK = new FIFOQueue(KSlowPeriod);
                SavedSlowK = new FIFOQueue(KSlowPeriod);

                D = new FIFOQueue(DPeriod);
                SavedD = new FIFOQueue(DPeriod);
            }
            else
            {
                SmoothSlowK = 2.0 / ((double)KSlowPeriod + 1.0);
                SmoothD = 2.0 / ((double)DPeriod + 1.0);
            }
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedK.CopyTo(K);

            if (!UseEMA)
            {
                SavedSlowK.CopyTo(SlowK);
                SavedD.CopyTo(D);
            }
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            K.CopyTo(SavedK);

            if (!UseEMA)
            {
                SlowK.CopyTo(SavedSlowK);
                D.CopyTo(SavedD);
            }
        }

        #endregion

        #region Functions used by the core
        
        public override int BarsNeededForAccurateValue()
        {
            // Takes the largest of twice each period, with the slow-K term passed through
            // AdjustForEMA. With defaults the K term is 28 and the D term 14. A missing parameter
            // counts as 0.
            int fk = ParamValues[ID_PeriodK] != null ? ParamValues[ID_PeriodK].IntValue * 2 : 0;
            int sd = ParamValues[ID_PeriodD] != null ? ParamValues[ID_PeriodD].IntValue * 2 : 0;
            int ssk = ParamValues[ID_PeriodKSlow] != null ? ParamValues[ID_PeriodKSlow].IntValue * 2 : 0;
            return Math.Max(Math.Max(fk, sd), AdjustForEMA(ssk));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Adding high then low lets GetHighLow return the highest high and lowest low of the
            // last KPeriod bars, this one included.
            K.Add(candle.High);
            K.Add(candle.Low);
            double htmp, ltmp;
            K.GetHighLow(out htmp, out ltmp);
            // With a window high of 110, a low of 90 and a close of 105 this gives 75. A flat
            // window gives 0 rather than dividing by zero. A close inside its candle keeps the
            // result within 0..100.
            double fastK = htmp == ltmp ? 0.0 : ((candle.Close - ltmp) * 100.0 / (htmp - ltmp));
            if (!UseEMA)
            {
                SlowK.Add(fastK);
                // D averages the running slow-K average rather than raw fast K.
                D.Add(SlowK.Average);
                // D goes in as the band's first value and slow K as the second. Recalculate reads
                // them back as the high and low values.
                SetBandPoint(BandLine, xCoord, D.Average, SlowK.Average);
                // With multipliers 3 and 2, D 60 and slow K 70 give 180-140 = 40, while D 80 and K
                // 50 give 140, clamped to 100.
                double jval = (DMult * D.Average) - (KMult * SlowK.Average);
                jval = Math.Min(Math.Max(0.0, jval), 100.0);
                SetLinePoint(JLine, xCoord, jval);
            }
            else
            {
                double jval = 0;
                // On the first bar of a full recalculation, while the band has no points, both
                // averages are seeded with fast K instead of continuing from the values left in
                // CurrentState.
                if (FullRecalc && BandLine.XValues.Count == 0)
                {
                    CurrentState.lastEMASlowK = fastK;
                    CurrentState.lastEMAD = fastK;
                }
                else
                {
                    // The averages are chained, with D following the just-updated slow K. With
                    // factors 0.5 and 0.25, slow K 40 and fast K 60 give 50, and D 40 moves to
                    // 42.5.
                    CurrentState.lastEMASlowK = CurrentState.lastEMASlowK + SmoothSlowK * (fastK - CurrentState.lastEMASlowK);
                    CurrentState.lastEMAD = CurrentState.lastEMAD + SmoothD * (CurrentState.lastEMASlowK - CurrentState.lastEMAD);


                }
                SetBandPoint(BandLine, xCoord, CurrentState.lastEMAD, CurrentState.lastEMASlowK);
                jval = (DMult * CurrentState.lastEMAD) - (KMult * CurrentState.lastEMASlowK);
                jval = Math.Min(Math.Max(0.0, jval), 100.0);
                SetLinePoint(JLine, xCoord, jval);
            }
        }

        #endregion

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The axis is fixed at -1..101 whatever the data, a point of margin around the 0..100
            // range that J is clamped to.
            min = -1;
            max = 101;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines at 20, 50 and 80, labelled as whole numbers.
            double[] vals = new double[] { 20.0, 50.0, 80.0 };
            SpecialFormat = "0";
            return vals;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Reports the latest band high as the signal, the band low as the line and the latest
            // J value, each paired with its color parameter ID. A value is 0 when its series is
            // missing or empty.
            ValueToShow[0] = (BandLine != null && BandLine.Count > 0) ? BandLine.HighValues[BandLine.Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickSignal;
            ValueToShow[1] = (BandLine != null && BandLine.Count > 0) ? BandLine.LowValues[BandLine.Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorThickMain;
            ValueToShow[2] = (JLine != null && JLine.Count > 0) ? JLine.YValues[JLine.Count - 1] : 0.0;
            ColorForValueToShow[2] = ID_ColorThickJLine;
        }
        #endregion
    }
}
