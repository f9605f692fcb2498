/*
 * Two lower-panel chart indicators that turn candles into plotted values one bar at a time.
 * Ind_RSILG smooths open, high, low and close with a four-term recursive filter and measures a
 * fractal energy from the smoothed ranges. It then uses that energy as the damping factor of a
 * four-stage Laguerre cascade, whose stage differences give an RSI in the range 0 to 1.
 * Ind_Sinewave estimates the dominant cycle length of the bar midpoints from phase steps, then
 * plots the sine of the measured cycle phase and a copy advanced by 45 degrees. In both classes
 * SetValues reads the parameters and series and ClearState builds the queues, both before any bar
 * is computed, and SaveState/RestoreState snapshot every queue and the State struct together.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using System.Linq;

namespace PRIRONOR.Charting
{
    #region Indicator RSILG
    [Serializable()]
    public class Ind_RSILG : Indicator
    {
        /// <summary>
        /// Laguerre stage outputs from the previous bar, copied as a whole struct between
        /// CurrentState and SavedState so a snapshot is a plain value copy.
        /// </summary>
        private new struct State
        {
            public double PrevL0;
            public double PrevL1;
            public double PrevL2;
            public double PrevL3;
        }

        public const int ID_FE = 1;
        public const int ID_GLength = 2;
        public const int ID_Beta = 3;
        public const int ID_Levels = 4;
        public const int ID_ColorThickFE = 100200;
        public const int ID_ColorThickRSI = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        /// <summary>
        /// SavedState is the snapshot that RestoreState copies back; CurrentState is read and
        /// overwritten by each DoCalcAndPlaceValue call.
        /// </summary>
        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Filtered open, high, low and close histories; the filter reads their entries before Add,
        /// so those reads are the outputs of earlier bars.
        /// </summary>
        private StateFIFOQueue Go;
        private StateFIFOQueue Gh;
        private StateFIFOQueue Gl;
        private StateFIFOQueue Gc;

        /// <summary>
        /// Holds the last nFE range ratios; its Sum feeds the fractal-energy logarithm.
        /// </summary>
        private StateFIFOQueue Sum;

        /// <summary>
        /// Upper and Lower pair the RSI with the overbought and oversold level, and SigSeries
        /// carries the fractal energy; they are PassedSeries 0, 1 and 2.
        /// </summary>
        private HighLow Upper;   
        private HighLow Lower;   
        private FastLine SigSeries;   

        private int nFE;
        private double logFE;
        private int GLength;
        private int Beta;
        private double HighLevel;
        private double LowLevel;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader H = new IndFileHeader();

                H.ID = "RSILGFE";
                H.Name = "RSI Laguerre Time w/Fractal Energy";
                H.ShortName = "RSI";
                H.CompiledType = typeof(PRIRONOR.Charting.Ind_RSILG);
                H.Version = new Version(1, 0, 0, 0);
                // ValueSeries maps each value name to a series index, so RSI is read from the
                // upper band (0) and FE from the line (2).
                H.ValueNames = new List<string> { "RSI", "FE" };
                H.ValueSeries = new List<int> { 0, 2 };
                H.Description = "Laguerre RSI with Fractal Energy - designed by John Ehlers, the Laguerre Relative Strength Index attempts to avoid whipsaws and lag, which traditional RSI tends to show. The Laguerre Relative Strength Index uses a four-element filter in order to provide a “time warp”, such that the low frequency elements are delayed much more than the high frequency elements.";
                H.MoreInfoURL = "https://www.tradingpedia.com/forex-trading-indicators/ehlers-laguerre-relative-strength-index";

                return H;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #region constructor
        public Ind_RSILG()
        {
            {
                IndParamCollection P = new IndParamCollection();

                // Parameter IDs 1 to 4 are the indices SetValues reads through ParamValues, so an
                // ID must not change without updating those reads.
                P.Add(IndParamDef.NewIntegerSpinParam(1, "Fractal Energy", 1, 1000, 8, 1));
                P.Add(IndParamDef.NewIntegerSpinParam(2, "GLength", 1, 1000, 13, 1));
                P.Add(IndParamDef.NewIntegerSpinParam(3, "Beta", 1, 1000, 8, 1));
                P.Add(IndParamDef.NewComboBoxParam(4, "Overbought/Oversold", 3, new IndComboItem[] {
                                                    new IndComboItem(0, "None"),
                                                    new IndComboItem(1, "0.90/0.10"),
                                                    new IndComboItem(2, "0.80/0.20"),
                                                    new IndComboItem(3, "0.70/0.30"),
                                                    new IndComboItem(4, "0.60/0.40"),
                                                    new IndComboItem(5, "0.50") }));
                P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickRSI, "RSI", (MTColor)Color.Empty));
                P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickFE, "FE", (MTColor)Color.Empty));
                P.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(MTColor.ID_Positive), 60));
                P.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(MTColor.ID_Negative), 60));

                ParamDefinitions = P;

                // The order here fixes PassedSeries indices: two bands at 0 and 1, then the line
                // at 2, matching the casts in SetValues.
                SeriesTypeList.Add(IndSeriesTypes.Band);
                SeriesTypeList.Add(IndSeriesTypes.Band);
                SeriesTypeList.Add(IndSeriesTypes.Line);
                HighlightFlag_DetectBand = true;
                
                SeriesNotToTrace = new List<int>();
                // Series 1, the lower band, is left out of tracing because it carries the same RSI
                // as the upper band.
                SeriesNotToTrace.Add(1);
                ValueToShow = new double[2];
                ColorForValueToShow = new int[2];
            }
        }
        #endregion

        #region overrides and implentation of abstract functions

        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return string.Format("RSI_LGFE(^2{0},^1{1},{2}^0)", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString(), ParamValues[3].IntValue.ToString()); } }
        public override string ParamsString(CultureInfo culture = null) { return string.Format("{0},{1},{2}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString(), ParamValues[3].IntValue.ToString()); }


        protected override void SetValues()
        {
            int[] OversoldOverboughtLevels = { 100, 90, 80, 70, 60, 50 };
            // The combo index picks matching entries from both tables: index 3 gives 0.70/0.30,
            // index 0 gives 1.00/0.00 and index 5 gives 0.50 for both levels.
            HighLevel = OversoldOverboughtLevels[ParamValues[4].IntValue] / 100.0;
            int[] OversoldOverboughtLevels2 = { 0, 10, 20, 30, 40, 50 };
            LowLevel = OversoldOverboughtLevels2[ParamValues[4].IntValue] / 100.0;
            nFE = ParamValues[1].IntValue;
            // ln(nFE) normalises the energy so a ratio sum equal to nFE maps to 1; with the
            // default 8 this is about 2.079.
            logFE = Math.Log(nFE + 0.0);

            GLength = ParamValues[2].IntValue;
            Beta = ParamValues[3].IntValue;

            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];

            Boolean Positive = ParamValues[ID_ColorPositive].Values[2].Boolean;
            Boolean Negative = ParamValues[ID_ColorNegative].Values[2].Boolean;

            Boolean Plot = ParamValues.OnChart == IndicatorShowType.OnMain;
            // The upper band takes the positive shading and the lower band the negative shading,
            // and both take the RSI line style.
            SetHighLowColors(Upper, Positive, ID_ColorThickRSI, -1, ID_ColorPositive, -1, Plot);
            SetHighLowColors(Lower, Negative, ID_ColorThickRSI, -1, -1, ID_ColorNegative, Plot);
            SetColorThicknessStyle(SigSeries, ID_ColorThickFE, Plot);
        }

        public override void ClearState()
        {
            // The filter reads entries 0 to 3, so each queue needs at least four slots; beyond
            // that it keeps nFE + 1 values for the high/low search, e.g. 9 for nFE = 8 and 4 for
            // nFE = 2.
            Go = new StateFIFOQueue(Math.Max(4, nFE + 1));
            Gh = new StateFIFOQueue(Math.Max(4, nFE + 1));
            Gl = new StateFIFOQueue(Math.Max(4, nFE + 1));
            Gc = new StateFIFOQueue(Math.Max(4, nFE + 1));

            Sum = new StateFIFOQueue(nFE);
        }

        protected override void RestoreState()
        {
            // Every queue and the State struct must be rolled back together; a queue left out here
            // would let a recomputed bar see values from a previous pass.
            CurrentState = SavedState;
            Go.RestoreState();
            Gh.RestoreState();
            Gl.RestoreState();
            Gc.RestoreState();

            Sum.RestoreState();

        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Go.SaveState();
            Gh.SaveState();
            Gl.SaveState();
            Gc.SaveState();

            Sum.SaveState();

        }

        public override int BarsNeededForAccurateValue()
        {
            // With the defaults this is the larger of AdjustForEMA(8 + 13) and 2 × 8 = 16.
            return Math.Max(AdjustForEMA(ParamValues[1].IntValue + ParamValues[2].IntValue), ParamValues[3].IntValue * 2);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, Boolean onCandle, Boolean FullRecalc)
        {
            double close = candle.Close;

            // gamma is one cycle of GLength bars in radians; the derived a for GLength 13 and Beta
            // 8 is about 0.767, so one_min_a is about 0.233.
            double gamma = 2 * Math.PI / GLength;
            double alpha = (1 - Math.Cos(gamma)) / (Math.Pow(1.414, 2.0 / Beta) - 1);
            double a = -alpha + Math.Sqrt(alpha * alpha + 2 * alpha);
            double one_min_a = (1 - a);
            double one_min_a2 = one_min_a * one_min_a;
            double one_min_a3 = one_min_a2 * one_min_a;
            double one_min_a4 = one_min_a3 * one_min_a;

            // Each new filtered value weights the raw price by (1 - a)^4 and the previous four
            // outputs by binomial coefficients 4, -6, 4, -1 times rising powers of (1 - a).
            double d = one_min_a4 * candle.Open + 4 * one_min_a * Go.item(0) - 6 * one_min_a2 * Go.item(1) + 4 * (one_min_a3) * Go.item(2) - one_min_a4 * Go.item(3);
            Go.Add(d);
            d = one_min_a4 * candle.High + 4 * one_min_a * Gh.item(0) - 6 * one_min_a2 * Gh.item(1) + 4 * (one_min_a3) * Gh.item(2) - one_min_a4 * Gh.item(3);
            Gh.Add(d);
            d = one_min_a4 * candle.Low + 4 * one_min_a * Gl.item(0) - 6 * one_min_a2 * Gl.item(1) + 4 * (one_min_a3) * Gl.item(2) - one_min_a4 * Gl.item(3);
            Gl.Add(d);
            d = one_min_a4 * candle.Close + 4 * one_min_a * Gc.item(0) - 6 * one_min_a2 * Gc.item(1) + 4 * (one_min_a3) * Gc.item(2) - one_min_a4 * Gc.item(3);
            Gc.Add(d);

            // Apply one-tap Kalman filter
            double O = (Go[0] + Gc[1]) / 2.0;
            double H = Math.Max(Gh[0], Gc[1]);
            double L = Math.Min(Gl[0], Gc[1]);
            // HL2 is computed but not used by anything below.
            double HL2 = (O + H + L + Gc[0]) / 4.0;

            double highestHigh, lowestLow, ignored;
            // Each call returns both extremes; only the highest of the filtered highs and the
            // lowest of the filtered lows are kept, over the queue's whole window.
            Gh.GetHighLow(out highestHigh, out ignored);
            Gl.GetHighLow(out ignored, out lowestLow);
            // The ratio of this bar's range to the window's total range is 1 when one bar spans
            // the window and small when many bars share it.
            d = (H - L) / (highestHigh - lowestLow);
            Sum.Add(d);

            // Example with nFE = 8: a ratio sum of 4 gives ln 4 / ln 8 = 2/3; a sum of 8 gives 1
            // and a sum of 1 gives 0.
            double FE = Math.Log(Sum.Sum) / logFE;

            // FE acts as the Laguerre damping: near 1 the stages barely move, near 0 L0 follows
            // the filtered close directly.
            double L0 = (1 - FE) * Gc[0] + FE * CurrentState.PrevL0;
            double L1 = -FE * L0 + CurrentState.PrevL0 + FE * CurrentState.PrevL1;
            double L2 = -FE * L1 + CurrentState.PrevL1 + FE * CurrentState.PrevL2;
            double L3 = -FE * L2 + CurrentState.PrevL2 + FE * CurrentState.PrevL3;

            // The new stage outputs become next bar's inputs, so this must happen only after all
            // four stages are computed from the old values.
            CurrentState.PrevL0 = L0;
            CurrentState.PrevL1 = L1;
            CurrentState.PrevL2 = L2;
            CurrentState.PrevL3 = L3;

            double CUD;
            double CDD = 0.0;
            double lastCU = 0.0, lastCD = 0.0;
            double CU = 0.0, CD = 0.0;
            // Each pair of adjacent stages adds its gap to CU when rising and to CD when falling.
            // Example L0..L3 = 5, 4, 4.5, 3: CU = 1 + 1.5 = 2.5, CD = 0.5, RSI = 2.5 / 3 ≈ 0.833.
            if (L0 >= L1)
            {
                lastCU = L0 - L1;
                lastCD = 0.0;
            }
            else
            {
                lastCD = L1 - L0;
                lastCU = 0.0;
            }

            if (L1 >= L2)
            {
                CUD = lastCU + L1 - L2;
                CDD = lastCD;
            }
            else
            {
                CDD = lastCD + L2 - L1;
                CUD = lastCU;
            }
            if (L2 >= L3)
            {
                CU = (CUD + L2 - L3);
                CD = CDD;
            }
            else
            {
                CD = (CDD + L3 - L2);
                CU = CUD;
            }

            // When all four stages are equal, CU and CD are both zero and the RSI is set to 0
            // rather than dividing by zero.
            double RSI = CU + CD != 0.0 ? CU / (CU + CD) : 0.0;
            SetBandPoint(Upper, xCoord, RSI, HighLevel);
            SetBandPoint(Lower, xCoord, RSI, LowLevel);
            SetLinePoint(SigSeries, xCoord, FE);
        }

        public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // The axis is fixed to 0..1 whatever the plotted values are.
            min = 0;
            max = 1;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines sit at the oversold level, the midpoint and the overbought level; with
            // the 0.50 option all three coincide.
            double[] a = { LowLevel, 0.50, HighLevel };
            SpecialFormat = "0";
            return a;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Reads the last high value of the upper band and the last FE point for the value
            // display, showing 0 when a series is still empty.
            ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickRSI;
            ValueToShow[1] = SigSeries.Count > 0 ? SigSeries.YValues[SigSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickFE;
        }
        #endregion
    }
    #endregion


    #region Indicator Sinewave
    [Serializable()]
    public class Ind_Sinewave : Indicator
    {
        /// <summary>
        /// Phase, raw period and smoothed period from the previous bar, carried between bars and
        /// saved or restored as one value.
        /// </summary>
        private new struct State
        {
            public double PrevPhase;
            public double PrevInstPeriod;
            public double PrevValue5;            
        }

        public const int ID_Hilbert = 1;
        public const int ID_ColorSine = 100200;
        public const int ID_ColorLead = 100201;
        public const int ID_ColorAbove = 100202;
        public const int ID_ColorBelow = 100203;

        /// <summary>
        /// Cloud is the only output series: one band holding the sine and the lead sine.
        /// </summary>
        private HighLow Cloud;
        private Boolean Hilbert;
        /// <summary>
        /// Price holds bar midpoints; Value3 the 7-bar midpoint change; InPhase and Quadrature the
        /// two cycle components; DeltaPhase the recent clamped phase steps.
        /// </summary>
        private StateFIFOQueue Price;
        private StateFIFOQueue Value3;
        private StateFIFOQueue DeltaPhase;
        private StateFIFOQueue InPhase;
        private StateFIFOQueue Quadrature;
        private State SavedState;
        private State CurrentState;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader H = new IndFileHeader();

                H.ID = "Sinewave";
                H.Name = "Sinewave";
                H.ShortName = "Sine";
                H.CompiledType = typeof(PRIRONOR.Charting.Ind_Sinewave);
                H.Version = new Version(1, 0, 0, 0);
                H.Description = "John Ehler's Sinewave Indicator (with a possible Hilbert Transform)";
                H.MoreInfoURL = "http://research.example/Ehlers/Ehlers%20(Market%20Mode%20Strategies).doc";
                H.ValueNames = new List<string> { "Sine", "LeadSine"};

                return H;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #region constructor
        public Ind_Sinewave()
        {
            {
                IndParamCollection P = new IndParamCollection();

                P.Add(IndParamDef.NewCheckBoxParam(1, "Use Hilbert Transform", 1));
                P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSine, "Sine", (MTColor)Color.Empty));
                P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLead, "Lead", (MTColor)Color.Empty));
                P.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorAbove, "Above", new MTColor(MTColor.ID_Positive), 40));
                P.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorBelow, "Below", new MTColor(MTColor.ID_Negative), 40));
                ParamDefinitions = P;

                // A single band series, so PassedSeries[0] is the Cloud used everywhere below.
                SeriesTypeList.Add(IndSeriesTypes.Band);
                ValueToShow = new double[2];
                ColorForValueToShow = new int[2];
                HighlightFlag_DetectBand = true;
            }
        }
        #endregion

        #region overrides and implentation of abstract functions

        /// <summary>
        /// Only the indicator name is placed in the format, so the long name never shows the
        /// Hilbert flag.
        /// </summary>
        public override string LongNameWithParams { get { return string.Format("{1}", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return string.Format("{0}{1}", "Sine", ColorParamsString()); } }
        /// <summary>
        /// The suffix "(H)" marks the Hilbert option being checked; otherwise the suffix is empty.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null) { return ParamValues[Ind_Sinewave.ID_Hilbert].IntValue == 1 ? "(H)" : ""; }
        public string ColorParamsString(CultureInfo culture = null) { return ParamsString(culture); }

        /// <summary>
        /// Makes a single color from the passed color ID
        /// </summary>
        /// <param name="ID">The ID of the color to make</param>
        /// <returns>The color</returns>
        public Color MakeColor(int ID)
        {
            ParVal p = ParamValues[ID];
            // Values[0] holds the colour and Values[1] a percentage shading; 40 percent becomes 40
            // × 255 / 100 = 102 for the overlay on the chart background. Scans get plain black.
            Color color = IsForScan ? Color.Black : p.Values[0].Color.GetColor(Parent.ColorSetID);
            double Value = p.Values[1].Double;
            color = IsForScan ? Color.Black : Parent.ChartBackgroundColor.Overlay(color, Convert.ToInt32(Value * 255 / 100.0));
            return color;
        }

        /// <summary>
        /// Sets up the variables/values used in the calcs
        /// </summary>
        protected override void SetValues()
        {
            Hilbert = ParamValues[Ind_Sinewave.ID_Hilbert].IntValue == 1;

            Cloud = (HighLow)PassedSeries[0];
            // The band edges follow the highlight colour when highlighting is on, black for scans,
            // and otherwise the Lead and Sine parameter colours.
            Color HighColor = UseColorHighlight ? SettingsSelectedColor :
                              (IsForScan ? Color.Black : ParamValues[ID_ColorLead].ColorValue.GetColor(Parent.ColorSetID));
            int HighWidth = highlightwidth(ParamValues[ID_ColorLead].ExtraIntValue);

            Color LowColor = UseColorHighlight ? SettingsSelectedColor : 
                             (IsForScan ? Color.Black : ParamValues[ID_ColorSine].ColorValue.GetColor(Parent.ColorSetID));

            int LowWidth = highlightwidth(ParamValues[ID_ColorSine].ExtraIntValue);

            Color ColorAbove = MakeColor(ID_ColorAbove);
            Color ColorBelow = MakeColor(ID_ColorBelow);

            // Only the high and low pens are drawn, and the fill above and below uses the shaded
            // Above and Below colours unless band highlighting overrides them.
            Cloud.Pen.Visible = false;

            Cloud.HighPen.Color = HighColor;
            Cloud.HighPen.Width = highlightwidth(HighWidth);
            Cloud.HighPen.Visible = true;

            Cloud.LowPen.Color = LowColor;
            Cloud.LowPen.Width = highlightwidth(LowWidth);
            Cloud.LowPen.Visible = true;

            Cloud.HighBrush.Color = UseColorHighlightBand ? SettingsSelectedColor : ColorBelow;
            Cloud.HighBrush.Visible = true;
            Cloud.LowBrush.Color = UseColorHighlightBand ? SettingsSelectedColor : ColorAbove;
            Cloud.LowBrush.Visible = true;
            SetBandStyle(Cloud, ID_ColorLead, ID_ColorSine);
        }

        public override void ClearState()
        {
            // Unlike the state struct in Ind_RSILG, this one is zeroed on every clear, so phase
            // and period start from 0.
            CurrentState = new State();
            // Sizes match the deepest reads: Price index 7 and up to 40 for the DC sum, Value3
            // index 6, DeltaPhase indices 0 to 40, InPhase index 2, Quadrature index 1.
            Price = new StateFIFOQueue(50);
            Value3 = new StateFIFOQueue(7);
            DeltaPhase = new StateFIFOQueue(41);
            InPhase = new StateFIFOQueue(5);
            Quadrature = new StateFIFOQueue(3);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            Price.RestoreState();
            Value3.RestoreState();
            DeltaPhase.RestoreState();
            InPhase.RestoreState();
            Quadrature.RestoreState();
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Price.SaveState();
            Value3.SaveState();
            DeltaPhase.SaveState();
            InPhase.SaveState();
            Quadrature.SaveState();
        }
        public override int BarsNeededForAccurateValue()
        {
            // The period search looks back over 41 phase steps, so about 40 bars pass before it
            // can work.
            return 40;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, Boolean onCandle, Boolean FullRecalc)
        {
            double a1 = 0.635;
            double b1 = 0.338;      // magic Ehlers number

            // The bar midpoint (high + low) / 2 is the only price input.
            Price.Add((candle.High + candle.Low) / 2.0);

            // Hilbert transform
            if (Hilbert)
            {
                // Both branches work on the 7-bar change of the midpoint, which removes the trend
                // before phase is measured.
                Value3.Add(Price.item(0) - Price.item(7));
                double I1 = Value3.item(3);
                double Q1 = (.75 * (Value3.item(0) - Value3.item(6)) + .25 * (Value3.item(2) - Value3.item(4)));
                // In the Hilbert branch the components are smoothed with weights 0.33/0.67 and
                // 0.2/0.8 of their previous values.
                InPhase.Add(0.33 * I1 + 0.67 * InPhase.item(0));
                Quadrature.Add(0.2 * Q1 + 0.8 * Quadrature.item(0));
            }
            else
            {
                // cyclic advance of data computed
                Value3.Add(Price.item(0) - Price.item(7));
                // Here the in-phase term uses the value from two bars back and the quadrature term
                // the value from one bar back, with the a1 and b1 weights.
                InPhase.Add(1.25 * (Value3.item(4) - (a1 * Value3.item(2))) + a1 * InPhase.item(2));
                Quadrature.Add(Value3.item(2) - b1 * Value3.item(0) + b1 * Quadrature.item(1));
            }

            double phase = 0;
            if (Math.Abs(InPhase.item(0) + InPhase.item(1)) > 0)
            {
                // The angle from atan of the absolute ratio lies between 0 and 90 degrees; when
                // the in-phase sum is zero the phase stays 0.
                double x = Math.Abs((Quadrature.item(0) + Quadrature.item(1)) / (InPhase.item(0) + InPhase.item(1)));
                phase = Math.Atan(x) * 180 / Math.PI;
            }

            // The signs of the latest components move the angle into its quadrant: 30 degrees with
            // I < 0 and Q > 0 becomes 150, with both negative 210, and with I > 0 and Q < 0 330.
            if (InPhase.item(0) < 0 && Quadrature.item(0) > 0) phase = 180 - phase;
            else if (InPhase.item(0) < 0 && Quadrature.item(0) < 0) phase += 180;
            else if (InPhase.item(0) > 0 && Quadrature.item(0) < 0) phase = 360 - phase;

            double PrevPhase = CurrentState.PrevPhase;
            double deltaphase = PrevPhase - phase;
            // Handles the wrap through 0: a previous phase of 10 and a new one of 350 give a step
            // of 360 + 10 - 350 = 20 instead of -340.
            if (PrevPhase < 90 && phase > 270) deltaphase = 360 + PrevPhase - phase;
            // Clamping to 1..60 degrees keeps each step positive and limits a single jump, so at
            // least 6 and at most 41 steps are needed to reach 360.
            if (deltaphase < 1) deltaphase = 1;
            if (deltaphase > 60) deltaphase = 60;
            DeltaPhase.Add(deltaphase);

            double instperiod = 0;
            double start = 0;
            // The period is the index at which the running sum of steps first reaches 360;
            // constant 20-degree steps reach it at c = 17.
            for (int c = 0; c <= 40; c++)
            {
                start += DeltaPhase.item(c);
                if (start >= 360 && instperiod == 0)
                {
                    instperiod = c;
                    break;
                }
            }

            // If 41 steps do not complete a cycle, the previous bar's period is reused.
            if (instperiod == 0) instperiod = CurrentState.PrevInstPeriod;
            // Smoothing the period as 0.25 new plus 0.75 old keeps DCPeriod between 0 and 40,
            // within the 50 prices held.
            double Value5 = 0.25 * instperiod + 0.75 * CurrentState.PrevValue5;
            int DCPeriod = Convert.ToInt32(Math.Round(Value5));
            double RealPart = 0;
            double ImagPart = 0;
            // A single-frequency Fourier sum over the last DCPeriod midpoints. With DCPeriod 0
            // nothing is summed, both parts stay 0, and DCPhase ends at 180, giving sine 0 and
            // lead about -0.707.
            for (int c = 0; c < DCPeriod; c++)
            {
                RealPart = RealPart + Math.Sin(360.0 * c / DCPeriod * Math.PI / 180) * Price.item(c);
                ImagPart = ImagPart + Math.Cos(360.0 * c / DCPeriod * Math.PI / 180) * Price.item(c);
            }

            double DCPhase;
            // Near-zero ImagPart would blow up the ratio, so the phase is set to ±90 from the sign
            // of RealPart instead.
            if (Math.Abs(ImagPart) > .001) DCPhase = Math.Atan(RealPart / ImagPart) * 180 / Math.PI; else DCPhase = RealPart < 0 ? -90 : 90;
            DCPhase = DCPhase + 90;
            if (ImagPart < 0) DCPhase = DCPhase + 180;
            // Shifting by 90, adding 180 for a negative imaginary part and wrapping values above
            // 315 keeps DCPhase in -45..315.
            if (DCPhase > 315) DCPhase = DCPhase - 360;

            // Stored only after both loops, because the step and period calculations above need
            // last bar's values.
            CurrentState.PrevInstPeriod = instperiod;
            CurrentState.PrevPhase = phase;
            CurrentState.PrevValue5 = Value5;

            // The first value is the sine of the cycle phase and the second the sine 45 degrees
            // later, the lead line.
            SetBandPoint(Cloud, xCoord, Math.Sin(DCPhase * Math.PI / 180), Math.Sin((DCPhase + 45) * Math.PI / 180));
        }
        #endregion override
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // The display values are the last high and low of the band, or 0 while no series or
            // point exists.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? ((HighLow)series[0]).HighValues[series[0].Count - 1] : 0;
            ValueToShow[1] = series.Count > 0 && series[0].Count > 0 ? ((HighLow)series[0]).LowValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorSine;
            ColorForValueToShow[1] = ID_ColorLead;
        }
    }
    #endregion
}
