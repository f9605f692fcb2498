/*
 * Defines three chart indicators, STARC bands, the Stochastic Momentum Index and a smoothed moving
 * average, each built on the same Indicator life cycle. The constructor declares parameters and
 * the series types the indicator draws into. SetValues reads the parameter values into fields and
 * styles the passed series. ClearState resets the running state, and SaveState and RestoreState
 * copy it to and from a saved snapshot. DoCalcAndPlaceValue advances that state by one candle and
 * plots a point, and Recalculate runs BaseRecalculate and then records each series' last value in
 * ValueToShow with the parameter ID that supplies its colour.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System.Drawing;
using System.Xml.Serialization;
using System.Globalization;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting {
    #region Stock Indicators
    /// <summary>
    /// An envelope around a simple moving average whose half-width is Width times the average true
    /// range over the same Period; it draws a band series (upper/lower) plus an optional centre
    /// line.
    /// </summary>
    [Serializable]
    public class Ind_STARCBands : Indicator {
        /// <summary>
        /// Builds a new header on every access; ValueNames lists Upper, Lower, Center in the same
        /// order Recalculate fills ValueToShow.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF {
            get {
                IndFileHeader Hdr = new IndFileHeader();
                Hdr.ID = "STARCBands"; Hdr.Name = "STARC Bands"; Hdr.ShortName = "STARC";
                Hdr.CompiledType = typeof(Ind_STARCBands); Hdr.Version = new Version(1,0,0,2);
                Hdr.Description = "Stoller Average Range Channels Bands - developed by Manning Stoller, this is an "+
                    "envelope plotted several ATRs from an SMA.";
                Hdr.MoreInfoURL = "http://www.investopedia.com/terms/s/starc.asp";
                Hdr.ValueNames = new List<string> { "Upper", "Lower", "Center" };
                return Hdr;
            }
        }
        public static new IndicatorShowType ShowTypeREF {
            get { return IndicatorShowType.OnMain; }
        }

        /// <summary>
        /// Parameter IDs index ParamValues; the 1002xx IDs are the style parameters, and they
        /// double as the colour keys stored in ColorForValueToShow.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Width = 2;
        public const int ID_Shift = 3;
        public const int ID_BasedOn = 4;
        public const int ID_ShadeBand = 5;
        public const int ID_ShowCenterLine = 7;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickCent = 100203;

        /// <summary>
        /// Each running buffer has a saved twin so SaveState and RestoreState can copy contents
        /// between them; Buffer feeds the centre average and BufferATR the true-range average.
        /// </summary>
        FIFOQueue SavedBuffer;
        FIFOQueue Buffer;
        FIFOQueue SavedBufferATR; FIFOQueue BufferATR;

        /// <summary>
        /// Returns true only for 5, which is the value of ID_ShadeBand.
        /// </summary>
        public static new bool IsColorIDREF(int ID) {
            return ID == 5;
        }

        /// <summary>
        /// Series order matters: SetValues casts PassedSeries[0] to HighLow for the band and
        /// PassedSeries[1] to FastLine for the centre line, matching the two SeriesTypeList
        /// entries.
        /// </summary>
        public Ind_STARCBands() {
            IndParamCollection Params = new IndParamCollection();
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678", null));
            Params.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1, "12345678", null));
            Params.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0, 20, 2, 0.1, "12345678", null));
            Params.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", Color.Empty, 30, true));
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            ParamDefinitions = Params;

            #region Series Types
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion

            // Three slots for upper, lower and centre values, filled in Recalculate.
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        }
        public override string LongNameWithParams {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams {
            get { return String.Format("^^STARC({0})", ParamsString()); }
        }
        /// <summary>
        /// Period and width always appear; shift is appended only when non-zero, e.g. Period 20,
        /// Width 2.5, Shift 0 gives "20,2.5", and width is formatted with up to three decimals in
        /// the given culture.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null) {
            if (culture == null) culture = CultureInfo.CurrentCulture;
            double Shift = ParamValues[ID_Shift].FloatValue;
            long Period = ParamValues[ID_Period].LongValue;
            double Width = ParamValues[ID_Width].FloatValue;
            if (Shift == 0)
                return String.Format("{0},{1}", Period, Width.ToString("##0.###", culture));
            else
                return String.Format("{0},{1},{2}{3}", Period, Width.ToString("##0.###", culture), Shift > 0 ? "+" : "-", Shift.ToString("##0.###", culture));
        }

        HighLow TheSeries;
        FastLine CenterSeries;
        int period;
        double shift;
        double bwidth;
        int basedOn;
        bool showCenterLine;
        bool showAsBand;

        #region State
        /// <summary>
        /// lastVal holds the previous candle's close for the true-range calculation; being a
        /// struct, assigning it to SavedState copies the value.
        /// </summary>
        struct State {
            public double lastVal;
        }
        State SavedState;
        State CurrentState;
        #endregion

        /// <summary>
        /// Must run before ClearState, because ClearState sizes the buffers from the period field
        /// set here.
        /// </summary>
        protected override void SetValues() {
            // set values only - no drawing
            TheSeries = (HighLow)PassedSeries[0];
            CenterSeries = (FastLine)PassedSeries[1];
            period = ParamValues[ID_Period].IntValue;
            shift = ParamValues[ID_Shift].FloatValue;
            bwidth = ParamValues[ID_Width].FloatValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            // Values[2] of the shading parameter is its on/off flag; Values[0] is the colour and
            // Values[1] the opacity percent, as DrawLegendLines also reads them.
            showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
            showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;
            // Forces the band's X values to be kept in ascending order.
            TheSeries.XValues.Order = ValueListOrder.Ascending;
            SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand);
            SetColorThicknessStyle(CenterSeries, ID_ColorThickCent);
            CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
        }
        /// <summary>
        /// Recreates all four buffers with capacity Period, so a Period change takes effect only
        /// after SetValues and then ClearState.
        /// </summary>
        public override void ClearState() {
            // Internal state that needs to be remembered from candle to candle
            CurrentState.lastVal = 0;
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);
            BufferATR = new FIFOQueue(period);
            SavedBufferATR = new FIFOQueue(period);
        }

        /// <summary>
        /// Copies saved into current, the reverse direction of SaveState, for both the scalar state
        /// and both buffers.
        /// </summary>
        protected override void RestoreState() {
            CurrentState = SavedState;
            SavedBuffer.CopyTo(Buffer);
            SavedBufferATR.CopyTo(BufferATR);
        }

        protected override void SaveState() {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
            BufferATR.CopyTo(SavedBufferATR);
        }

        /// <summary>
        /// Both averages span Period candles, so Period bars are requested before values count as
        /// accurate.
        /// </summary>
        public override int BarsNeededForAccurateValue() {
            return ParamValues[ID_Period].IntValue;
        }

        /// <summary>
        /// Band edges are Average ± ATR × Width; e.g. average 50, ATR 2 and Width 2 give upper 54
        /// and lower 46, both placed at xCoord shifted by Shift whole intervals.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
            // The centre line is the simple moving average over Period of the candle value chosen
            // by Based On, taken from Buffer.
            double Average = GetCandleValue(candle, basedOn);
            Buffer.Add(Average);
            Average = Buffer.Average;

            // A zero lastVal means no previous candle since ClearState, so the current close
            // stands in for the previous one on the first candle.
            if (CurrentState.lastVal == 0) CurrentState.lastVal = candle.Close;
            double TR = GetTrueRange(candle.High, candle.Low, CurrentState.lastVal);
            CurrentState.lastVal = candle.Close;
            BufferATR.Add(TR);

            // ATR here is the plain mean of the true ranges in BufferATR, not an exponential
            // average.
            double ATR = BufferATR.Average;
            SetBandPoint(TheSeries, xCoord + shift * interval, Average + ATR * bwidth, Average - ATR * bwidth);
            SetLinePoint(CenterSeries, xCoord + shift * interval, Average);
        }

        /// <summary>
        /// Paints a legend swatch: a filled background when shading is on, then thin top and bottom
        /// bars and an optional centre bar.
        /// </summary>
        public override void DrawLegendLines(Graphics3D g, Rectangle R) {
            g.Pen.Visible = false;
            ParVal pv;
            if (ParamValues[ID_ShadeBand].Values[2].Boolean) {
                pv = ParamValues[ID_ShadeBand];
                // Opacity percent becomes a fade amount of 1 − percent/100; the default of 30
                // gives 0.7 toward the chart background.
                g.Brush.Color = pv.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor, 1 - (pv.Values[1].Double / 100.0));
                g.Rectangle(R);
            }
            // The top and bottom bars sit 3 pixels in from the edges, or 2 when fill or centre
            // line is shown.
            int halfLineWidth = 3;
            if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0)
                halfLineWidth = 2;
            pv = (ParamValues[ID_ColorThickTop]);
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            // Each edge bar is 2 pixels tall: from Top+inset to Top+2+inset, mirrored at the
            // bottom.
            g.Rectangle(R.Left, R.Top+halfLineWidth, R.Right, R.Top + 2+halfLineWidth);
            pv = (ParamValues[ID_ColorThickBot]);
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2-halfLineWidth, R.Right, R.Bottom- halfLineWidth);
            if (ParamValues[ID_ShowCenterLine].IntValue != 0) {
                pv = (ParamValues[ID_ColorThickCent]);
                // The centre bar spans 2 pixels around the vertical midpoint, e.g. Top 10 and
                // Bottom 30 give rows 19 to 21.
                int yCent = (R.Top + R.Bottom) / 2;
                g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left, yCent - 1, R.Right, yCent + 1);
            }
        }

        /// <summary>
        /// ValueToShow takes the latest high and low of the band, or 0 if the band is empty.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
            // same as calc at last candle
            BaseRecalculate(candles, interval, series, FullRecalc);

            TheSeries = (HighLow)series[0];
            ValueToShow[0] = TheSeries.Count > 0 ? TheSeries.HighValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickTop;
            ValueToShow[1] = TheSeries.Count > 0 ? TheSeries.LowValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickBot;
            // The centre value uses Double.MinValue rather than 0 when the line series is missing,
            // empty or not visible.
            ValueToShow[2] = (series.Count > 1 && series[1].Count > 0 && series[1].Visible) ? series[1].YValues[series[1].Count - 1] : Double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickCent;
        }

    }

    /// <summary>
    /// Stochastic Momentum Index: the close's distance from the midpoint of the Period high/low
    /// range, doubly EMA-smoothed and scaled to −100..100, with an EMA signal line and a histogram
    /// of their difference.
    /// </summary>
    [Serializable]
    public class Ind_StochasticMomentumIndex : Indicator {
        public static IndFileHeader CurrentIndFileHeaderREF {
            get {
                IndFileHeader Hdr = new IndFileHeader();
                Hdr.ID = "SMI"; Hdr.Name = "Stochastic Momentum Index"; Hdr.ShortName = "SMI";
                Hdr.CompiledType = typeof(Ind_StochasticMomentumIndex); Hdr.Version = new Version(1,0,0,0);
                Hdr.ValueNames = new List<string> { "Line", "Signal", "Histogram" };
                // ValueSeries maps Line, Signal, Histogram to series indexes 1, 2, 0, because the
                // histogram bar series is first in SeriesTypeList.
                Hdr.ValueSeries = new List<int> { 1, 2, 0 };
                return Hdr;
            }
        }
        public static new IndicatorShowType ShowTypeREF {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public const int ID_Period = 1;
        public const int ID_EMA1 = 2;
        public const int ID_EMA2 = 3;
        public const int ID_Signal = 4;
        public const int ID_ShowHist = 5;
        public const int ID_ColorMain = 100200;
        public const int ID_ColorSig = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;

        /// <summary>
        /// EMA multipliers computed in SetValues as 2/(n+1); e.g. EMA1 25 gives about 0.0769 and
        /// EMA2 3 gives 0.5.
        /// </summary>
        double SigMult = 0;
        double EMA1Mult = 0;
        double EMA2Mult = 0;

        /// <summary>
        /// Series order is Bar (histogram), then Line (SMI), then Line (signal), and SetValues
        /// casts PassedSeries by that order.
        /// </summary>
        public Ind_StochasticMomentumIndex() {
            IndParamCollection Params = new IndParamCollection();
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 13, 1, "12345678", null));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_EMA1, "EMA1", 1, 5000, 25, 1, "12345678", null));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_EMA2, "EMA2", 1, 5000, 3, 1, "12345678", null));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 3, 1, "12345678", null));
            Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowHist, "Show Histogram", 0, true));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            Params.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1)));
            Params.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2)));
            ParamDefinitions = Params;

            #region Series Types
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion
            HighlightFlag_DetectBand = true;
            // Places the histogram series on axis 1 and both lines on axis 0.
            SeriesAxes = new List<int> { 1, 0, 0 };
            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

        }

        public override string LongNameWithParams {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams {
            get { return String.Format("SMI(^1{0},{1},{2},^2{3}^0)", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_EMA1].IntValue.ToString(), ParamValues[ID_EMA2].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString()); }
        }
        public override string ParamsString(CultureInfo culture = null) {
            return String.Format("{0},{1},{2},{3}",
                ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_EMA1].IntValue.ToString(), ParamValues[ID_EMA2].IntValue.ToString(), ParamValues[ID_Signal].IntValue.ToString()
            );
        }

        int period;
        int EMA1;
        int EMA2;
        int signal;

        Color NegColor;
        Color PosColor;

        #region State
        struct State {
            public double PrevCM1;
            public double PrevCM2;
            public double PrevHL1;
            public double PrevHL2;
            public double PrevSig;
        }
        State SavedState;
        State CurrentState;

        FIFOQueue BuffH;
        FIFOQueue SavedBuffH;
        FIFOQueue BuffL;
        FIFOQueue SavedBuffL;
        #endregion

        FastLine MainSeries;
        FastLine SigSeries;
        Steema.TeeChart.Styles.Bar BarSeries;

        protected override void SetValues() {
            // set values only - no drawing
            period = ParamValues[ID_Period].IntValue;
            EMA1 = ParamValues[ID_EMA1].IntValue;
            EMA2 = ParamValues[ID_EMA2].IntValue;
            signal = ParamValues[ID_Signal].IntValue;

            // With Signal 1 the multiplier is 1, so the signal equals the SMI and the histogram is
            // always zero.
            SigMult = 2.0 / (signal + 1);
            EMA1Mult = 2.0 / (EMA1 + 1);
            EMA2Mult = 2.0 / (EMA2 + 1);

            MainSeries = (FastLine)PassedSeries[1];
            SigSeries = (FastLine)PassedSeries[2];
            BarSeries = (Steema.TeeChart.Styles.Bar)PassedSeries[0];

            SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
            // Histogram colours come from the highlight colour when UseColorHighlightBand is set,
            // else black when IsForScan, else the user's positive and negative colours.
            NegColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            PosColor = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            BarSeries.HiddenByIndividualIndicator = ParamValues[ID_ShowHist].IntValue == 0;

            // A fully transparent pen leaves the signal series in place but invisible.
            if (signal == 1) // erase the signal - we are using the bars to show it
            {
                SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
            }
        }
        /// <summary>
        /// Zeroed EMAs are overwritten on the first candle after this because BuffH is recreated
        /// empty, which makes DoCalcAndPlaceValue see FirstRun.
        /// </summary>
        public override void ClearState() {
            // Internal state that needs to be remembered from candle to candle
            CurrentState.PrevCM1 = 0;
            CurrentState.PrevCM2 = 0;
            CurrentState.PrevHL1 = 0;
            CurrentState.PrevHL2 = 0;
            CurrentState.PrevSig = 0;
            BuffH = new FIFOQueue(period);
            SavedBuffH = new FIFOQueue(period);
            BuffL = new FIFOQueue(period);
            SavedBuffL = new FIFOQueue(period);
        }
        protected override void RestoreState() {
            CurrentState = SavedState;
            SavedBuffH.CopyTo(BuffH);
            SavedBuffL.CopyTo(BuffL);
        }
        /// <summary>
        /// Saves the four smoothed values, the signal and both high/low buffers together;
        /// RestoreState copies them back in the opposite direction.
        /// </summary>
        protected override void SaveState() {
            SavedState = CurrentState;
            BuffH.CopyTo(SavedBuffH);
            BuffL.CopyTo(SavedBuffL);
        }
        public override int BarsNeededForAccurateValue() {
            // Takes the largest of the Period window and the three EMA lengths, each EMA length
            // first passed through AdjustForEMA.
            return Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_EMA1].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_EMA2].IntValue), ParamValues[ID_Period].IntValue)));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
            // Captured before Add, so it is true only on the first candle after ClearState.
            bool FirstRun = BuffH.Count == 0;
            BuffH.Add(candle.High);
            BuffL.Add(candle.Low);
            double maxmax, minmin, unused;
            // Only the highest high from BuffH and the lowest low from BuffL are kept; the other
            // output of each call is discarded into unused.
            BuffH.GetHighLow(out maxmax, out unused);
            BuffL.GetHighLow(out unused, out minmin);


            // CM is the close's distance from the range midpoint and HL the full range; e.g.
            // highest 110, lowest 90, close 105 gives CM 5 and HL 20.
            double CM = candle.Close - ((maxmax + minmin) / 2.0);
            double HL = maxmax - minmin;

            // Seeds both EMA stages with the raw values so the first SMI is unsmoothed.
            if (FirstRun) {
                CurrentState.PrevCM1 = CM;
                CurrentState.PrevCM2 = CM;
                CurrentState.PrevHL1 = HL;
                CurrentState.PrevHL2 = HL;
            }
            else {
                // Double smoothing: stage 1 smooths the raw value with EMA1, and stage 2 smooths
                // stage 1's new output with EMA2, so stage 1 must update first.
                CurrentState.PrevCM1 = CurrentState.PrevCM1 + EMA1Mult * (CM - CurrentState.PrevCM1);
                CurrentState.PrevCM2 = CurrentState.PrevCM2 + EMA2Mult * (CurrentState.PrevCM1 - CurrentState.PrevCM2);
                CurrentState.PrevHL1 = CurrentState.PrevHL1 + EMA1Mult * (HL - CurrentState.PrevHL1);
                CurrentState.PrevHL2 = CurrentState.PrevHL2 + EMA2Mult * (CurrentState.PrevHL1 - CurrentState.PrevHL2);
            }

            // Since |CM| ≤ HL/2, the result stays within ±100; with the example above on the first
            // candle it is 100 × (5 × 2 / 20) = 50. A zero smoothed range, e.g. flat prices,
            // yields 0.
            double smi = CurrentState.PrevHL2 != 0 ? 100 * (CurrentState.PrevCM2 * 2 / CurrentState.PrevHL2) : 0;

            // The signal is an EMA of SMI with multiplier SigMult, seeded with the first SMI.
            if (FirstRun) CurrentState.PrevSig = smi;
            else CurrentState.PrevSig = (CurrentState.PrevSig + SigMult * (smi - CurrentState.PrevSig));

            SetLinePoint(MainSeries, xCoord, smi) ;
            SetLinePoint(SigSeries, xCoord, CurrentState.PrevSig);

            // The histogram is SMI minus signal, coloured positive at zero or above, negative
            // below.
            SetBarPoint(BarSeries, xCoord, smi - CurrentState.PrevSig, (smi - CurrentState.PrevSig) >= 0 ? PosColor : NegColor);

        }

        /// <summary>
        /// Fixes the axis to −100..100 whatever the data, matching the SMI's bounded range.
        /// </summary>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1) {
            min = -100;
            max = 100;
        }
        /// <summary>
        /// Fixed grid at every 50 from −100 to 100, labelled as whole numbers.
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat) {
            double[] list = new double[] { -100, -50, 0, 50, 100 };
            SpecialFormat = "0";
            return list;
        }

        /// <summary>
        /// ValueToShow[0] is the last SMI from series 1 and ValueToShow[1] the last signal from
        /// series 2; each is 0 if its series is absent or empty.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
            // same as calc at last candle
            BaseRecalculate(candles, interval, series, FullRecalc);

            // values to show
            ValueToShow[0] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
            ValueToShow[1] = (series.Count > 2 && series[2].Count > 0) ? series[2].YValues[series[2].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorSig;
        }

    }

    /// <summary>
    /// Smoothed moving average: each value moves the previous one 1/Period of the way toward the
    /// new candle value, plotted as one line optionally shifted in time.
    /// </summary>
    [Serializable]
    public class Ind_SmMA : Indicator {
        public static IndFileHeader CurrentIndFileHeaderREF {
            get {
                IndFileHeader Hdr = new IndFileHeader();
                Hdr.ID = "SmMA"; Hdr.Name = "SmMA"; Hdr.ShortName = "SmMA";
                Hdr.CompiledType = typeof(Ind_SmMA); Hdr.Version = new Version(1, 0, 0, 0);
                Hdr.Description = "Smoothed Moving Average - similar to the SMA, but tries to take previous prices to the N period into account as well";
                Hdr.MoreInfoURL = "https://www.forex.in.rs/smoothed-moving-average/";
                Hdr.ValueNames = new List<string> { "Line" };
                return Hdr;
            }
        }
        public static new IndicatorShowType ShowTypeREF {
            get { return IndicatorShowType.OnMain; }
        }

        public const int ID_Period = 1;
        public const int ID_Shift = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorThick = 100200;

        public Ind_SmMA() {
            IndParamCollection Params = new IndParamCollection();
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678", null));
            Params.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1, "12345678", null));
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
            ParamDefinitions = Params;

            #region Series Types
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }
        public override string LongNameWithParams {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams {
            get {
                double Shift = ParamValues[ID_Shift].FloatValue;
                if (Shift == 0)
                    return String.Format("^1SmMA^1({0})", ParamsString());
                else
                    return String.Format("^1SmMA({0})", ParamsString());
            }
        }
        /// <summary>
        /// Shift is appended after Period with an explicit '+' for positive values; a null culture
        /// makes ToString use the current culture.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null) {
            double Shift = ParamValues[ID_Shift].FloatValue;
            if (Shift == 0)
                return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
            else
                return String.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue.ToString(), Shift > 0 ? "+" : "", Shift.ToString("##0.###", culture));
        }

        #region State
        /// <summary>
        /// lastSmMA carries the previous average between candles; being a struct, it is copied by
        /// the assignments in SaveState and RestoreState.
        /// </summary>
        struct State {
            public double lastSmMA;
        }
        State SavedState;
        State CurrentState;
        #endregion

        FastLine theSeries;
        int period;
        double shift;
        int basedOn;

        protected override void SetValues() {
            // set values only - no drawing
            period = ParamValues[ID_Period].IntValue;
            shift = ParamValues[ID_Shift].FloatValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            theSeries = (FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick);
        }
        /// <summary>
        /// Only the scalar is reset; the seeding in DoCalcAndPlaceValue also depends on the line
        /// series being empty.
        /// </summary>
        public override void ClearState() {
            // Internal state that needs to be remembered from candle to candle
            CurrentState.lastSmMA = 0;
        }
        protected override void RestoreState() {
            CurrentState = SavedState;
        }
        protected override void SaveState() {
            SavedState = CurrentState;
        }
        public override int BarsNeededForAccurateValue() {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }
        /// <summary>
        /// Reads the candle value chosen by Based On and blends it into lastSmMA, then plots the
        /// result at xCoord shifted by Shift intervals.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
            double Source = GetCandleValue(candle, basedOn);
            // The first point of a full recalculation, when the line is still empty, is seeded
            // with the raw value; otherwise the formula is applied to whatever lastSmMA holds.
            if (FullRecalc && theSeries.XValues.Count == 0)
                CurrentState.lastSmMA = Source; // First Value
            else
                CurrentState.lastSmMA = ((CurrentState.lastSmMA) * (period -1) + Source) / period;

            SetLinePoint(theSeries, xCoord + shift * interval, CurrentState.lastSmMA);
        }

        /// <summary>
        /// ValueToShow[0] is the last Y value of the line, or 0 when the series is missing or
        /// empty.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
            // same as calc at last candle
            BaseRecalculate(candles, interval, series, FullRecalc);

            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }

    }

    #endregion
}
