/*
 * Computes a MACD indicator one candle at a time. Each candle price feeds two moving averages
 * built with one of four methods (EMA, SMA, ZLMA, ZeroLag). Their difference is the main line,
 * which is smoothed into a signal line, and main minus signal is plotted as both an area histogram
 * and a bar histogram. SetValues must run first to cache periods, multipliers, colours and series
 * references; ClearState then sizes the FIFO buffers that the SMA and ZLMA methods read. SaveState
 * and RestoreState snapshot the running values so a candle can be recomputed from a saved point,
 * and Recalculate fills the three legend values after the base loop.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using RegWin;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Series order is fixed by the constructor: index 0 is the histogram area, 1 the histogram
    /// bars, 2 the signal line and 3 the main line. SetValues, Recalculate and the header's value
    /// order all rely on it.
    /// </summary>
    [Serializable]
    public class Ind_MACD : Indicator
    {
        #region Params
        /// <summary>
        /// Parameter IDs key both ParamDefinitions and ParamValues. The small IDs hold periods and
        /// options, and the 1002xx IDs hold colour settings.
        /// </summary>
        public const int ID_MA1 = 1;
        public const int ID_MA2 = 2;
        public const int ID_Smooth = 3;
        public const int ID_UseMA = 4;
        public const int ID_BasedOn = 5;
        public const int ID_ShowHistogram = 6;
        public const int ID_BarHistogram = 7;
        public const int ID_Placeholder = 8;
        public const int ID_SameScale = 9;
        public const int ID_PosNegColor = 10;

        /// <summary>
        /// These colour IDs also serve as legend colour keys, because Recalculate stores them in
        /// ColorForValueToShow rather than actual colours.
        /// </summary>
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;
        #endregion

        /// <summary>
        /// (Traded) Header describing the indicator.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                // A new header object is built on every read, so LongNameWithParams gets a fresh
                // instance each time. The order of ValueNames matches legend slots 0, 1 and 2 as
                // filled in Recalculate.
                var result = new IndFileHeader();
                result.ID = "MACD";
                result.Name = "MACD";
                result.ShortName = "MACD";
                result.CompiledType = typeof(Ind_MACD);
                result.Version = new System.Version(1, 0, 0, 0);
                result.Description = "Moving Average Convergence Divergence - created by Gerald Appel. All-purpose indicator that is supposed to show the direction, strength and momentum of price movement.";
                result.MoreInfoURL = "http://en.wikipedia.org/wiki/MACD";
                result.ValueNames = new List<string>() { "Main", "Signal", "Histogram" };
                result.ValueSeries = new List<int>() { 3, 2, 1 };

                return result;
            }
        }
        /// <summary>
        /// The default OnChart setting for this indicator.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        /// <summary>
        /// Both colours are copied from the positive and negative histogram colours in SetValues
        /// and chosen per bar by the sign of main minus signal. A difference of exactly zero counts
        /// as up.
        /// </summary>
        private System.Drawing.Color ColorUp;       // Color for Main >= Signal line
        private System.Drawing.Color ColorDown;     // Color for Main < Signal line
        private bool PosNegColor = false;
        /// <summary>
        /// These references are cast from PassedSeries by index in SetValues and are written to on
        /// every candle.
        /// </summary>
        private FastLine MainLine;
        private FastLine SignalLine;
        private HighLow BandLine;
        private Bar Bars;
        #region Params caching
        /// <summary>
        /// SetValues clamps every period to at least 1, so buffer capacities and EMA multipliers
        /// stay positive.
        /// </summary>
        int MA1period;      // Cache for ParamValues[ID_MA1].IntValue
        int MA2period;      // Cache for ParamValues[ID_MA2].IntValue
        int SmoothPeriod;   // Cache for ParamValues[ID_Smooth].IntValue

        /// <summary>
        /// Each multiplier is 2/(n+1) for its period. ZLMA uses the same multipliers, applied to
        /// de-lagged input.
        /// </summary>
        double EmaMult1;    // Cache for EMA1 indices
        double EmaMult2;    // Cache for EMA2 indices
        double EmaSmooth;   // Cache for SmoothSignal indices

        MAType UseMA;       // Cache for ParamValues[ID_UseMA].IntValue
        int basedOn;        // Cache for ParamValues[ID_BasedOn].IntValue
        #endregion

        #region State handling
        /// <summary>
        /// Because State is a struct, the plain assignments in SaveState and RestoreState copy all
        /// six fields as a snapshot. lastEMA12, lastEMA22 and lastSig2 are an EMA of the EMA and
        /// are read only by the ZeroLag method.
        /// </summary>
        private struct State
        {
            public double lastEMA1;
            public double lastEMA12;
            public double lastEMA2;
            public double lastEMA22;    // second-stage EMAs for ZeroLag recalculation
            public double lastSig;
            public double lastSig2;     // for ZeroLag
        }
        /// <summary>
        /// The live and saved buffers are only (re)allocated in ClearState for SMA and ZLMA. Under
        /// EMA and ZeroLag, DoCalcAndPlaceValue never reads them.
        /// </summary>
        private FIFOQueue SavedBuffer1;
        private FIFOQueue SavedBuffer2;
        private FIFOQueue SavedBuffer3;
        private FIFOQueue Buffer1;
        private FIFOQueue Buffer2;
        private FIFOQueue Buffer3;
        private State SavedState;   // For backtracking
        private State CurrentState; // Current recursive state
        #endregion

        /// <summary>
        /// The constructor registers the parameters, the four series types in their fixed order,
        /// the default axis split and three legend slots.
        /// </summary>
        public Ind_MACD()
        {
            #region Setup Params
            IndParamCollection def = new IndParamCollection();
            // Each period may range from 1 to 10000, with defaults of 12, 26 and 9.
            def.Add(IndParamDef.NewIntegerSpinParam(ID_MA1, "MA1", 1, 10000, 12, 1, "12345678"));
            def.Add(IndParamDef.NewIntegerSpinParam(ID_MA2, "MA2", 1, 10000, 26, 1, "12345678"));
            def.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 10000, 9, 1, "12345678"));
            def.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            // Each combo item's ID is the MAType value itself, so SetValues can cast the stored
            // integer straight back to MAType.
            IndComboItem[] MATypes = new IndComboItem[] {new IndComboItem((int)MAType.EMA, EnumUtil.GetEnumString(MAType.EMA)),
                                        new IndComboItem((int)MAType.SMA, EnumUtil.GetEnumString(MAType.SMA)),
                                        new IndComboItem((int)MAType.ZLMA, EnumUtil.GetEnumString(MAType.ZLMA)),
                                        new IndComboItem((int)MAType.ZeroLag, EnumUtil.GetEnumString(MAType.ZeroLag))
            };

            def.Add(IndParamDef.NewComboBoxParam(ID_UseMA, "MA Type", 0, MATypes));
            def.Add(IndParamDef.NewCheckBoxParam(ID_ShowHistogram, "Show Histogram", 1, false));
            def.Add(IndParamDef.NewCheckBoxParam(ID_SameScale, "Use Same Scale", 0, false));
            def.Add(IndParamDef.NewCheckBoxParam(ID_BarHistogram, "Bar Histogram", 0, false));
            def.Add(IndParamDef.NewCheckBoxParam(ID_PosNegColor, "Use Pos/Neg for Line values", 0, false));
            def.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Main"));
            def.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal"));
            def.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1)));
            def.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2)));
            ParamDefinitions = def;
            #endregion Setup Params

            #region Setup Series
            // The order of these Add calls sets the PassedSeries indexes read in SetValues: 0 is
            // the HighLow area, 1 the Bar, 2 the signal FastLine and 3 the main FastLine.
            SeriesTypeList.Add(IndSeriesTypes.Area); // first series is always used as indicator of which seriestype this indicator is
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            #endregion
            HighlightFlag_DetectBand = true;

            // The two histogram series go on axis 1 and the two lines on axis 0.
            SeriesAxes = new List<int>() { 1, 1, 0, 0 }; // default Axes for the series
            // There are three legend slots: main, signal and histogram.
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
            SeriesForShow = new Series[3];
        }
        /// <summary>
        /// Names with recent param settings.
        /// </summary>
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        /// <summary>
        /// Return a short name including key parameters in a format suitable for tables
        /// </summary>
        public override string ShortNameWithParams { get { return string.Format("MACD({0})", ParamsStringWithColors()); } }

        /// <summary>
        /// Return a string describing the key parameters used for Quik tables.
        /// </summary>
        /// <returns></returns>
        public override string ParamsString(CultureInfo culture = null)
        {
            // With the defaults this returns "12,26,9", so LongNameWithParams becomes
            // "MACD(12,26,9)".
            return string.Format(@"{0},{1},{2}", ParamValues[ID_MA1].LongValue.ToString(), ParamValues[ID_MA2].LongValue.ToString(), ParamValues[ID_Smooth].LongValue.ToString());
        }
        /// <summary>
        /// Return a string describing the key parameters used for Quik tables.
        /// </summary>
        /// <returns></returns>
        private string ParamsStringWithColors(CultureInfo culture = null)
        {
            // The string carries the same three values as ParamsString, with caret codes inserted.
            // For the defaults it is "^112,26,^29^0".
            return string.Format(@"^1{0},{1},^2{2}^0", ParamValues[ID_MA1].LongValue.ToString(), ParamValues[ID_MA2].LongValue.ToString(), ParamValues[ID_Smooth].LongValue.ToString());
        }

        #region Main Indicator routines

        protected override void SetValues()
        {
            #region Setup params
            // A period below 1 is treated as 1, which gives a multiplier of 1.0, so the EMA then
            // simply equals the price.
            MA1period = Math.Max(ParamValues[ID_MA1].IntValue, 1);
            MA2period = Math.Max(ParamValues[ID_MA2].IntValue, 1);
            SmoothPeriod = Math.Max(ParamValues[ID_Smooth].IntValue, 1);
            basedOn = ParamValues[ID_BasedOn].IntValue;
            UseMA = (MAType)ParamValues[ID_UseMA].IntValue;
            PosNegColor = ParamValues[ID_PosNegColor].IntValue != 0;
            // With both same-scale and histogram on, the per-series axis list is emptied.
            // Otherwise the default split is rebuilt, so turning the option off takes effect on
            // the next SetValues.
            if (ParamValues[ID_SameScale].BooleanValue && ParamValues[ID_ShowHistogram].BooleanValue)
                SeriesAxes.Clear();
            else SeriesAxes = new List<int>() { 1, 1, 0, 0 }; // default Axes for the series
            #endregion

            #region Setup Series
            // The casts depend on the series order set in the constructor. If a cast fails or the
            // list is too short, the exception is only traced, and any field not yet reached keeps
            // its previous value.
            try
            {
                MainLine = (FastLine)PassedSeries[3];
                SignalLine = (FastLine)PassedSeries[2];
                BandLine = (HighLow)PassedSeries[0];
                Bars = (Bar)PassedSeries[1];
            }
            catch (Exception Ex)
            { System.Diagnostics.Trace.WriteLine(string.Format("Passed Series Count={0} Exception {1}", PassedSeries.Count, Ex.Message)); }

            #endregion Setup Series

            // Cache common values
            EmaMult1 = 2.0 / (MA1period + 1.0);
            // The multiplier is 2/(n+1). Examples: n=12 gives about 0.1538, n=26 about 0.0741, and
            // n=9 exactly 0.2.
            EmaMult2 = 2.0 / (MA2period + 1.0);
            EmaSmooth = 2.0 / (SmoothPeriod + 1.0);

            #region color styles
            // Colour precedence is highlight colour first, then black for scans, then the
            // parameter colour for the chart's colour set. The lines follow UseColorHighlight and
            // the histogram colours follow UseColorHighlightBand.
            Color thickColor = UseColorHighlight ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorThickMain].ColorValue.GetColor(Parent.ColorSetID);
            Color thickColorSignal = UseColorHighlight ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorThickSignal].ColorValue.GetColor(Parent.ColorSetID);
            Color colorNeg = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
            Color colorPos = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
            Color colorOverlay = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
            // When the indicator is drawn on the main price chart, every colour is faded halfway
            // toward the chart background.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                thickColor = thickColor.Fade(ChartColors.Back1, 0.5);
                thickColorSignal = thickColorSignal.Fade(ChartColors.Back1, 0.5);
                colorNeg = colorNeg.Fade(ChartColors.Back1, 0.5);
                colorPos = colorPos.Fade(ChartColors.Back1, 0.5);
                colorOverlay = colorOverlay.Fade(ChartColors.Back1, 0.5);
            }

            if (MainLine != null && Parent != null)
            {
                var ps = ParamValues[ID_ColorThickMain];
                MainLine.LinePen.Color = thickColor;
                // The line width comes from the parameter's extra integer value, passed through
                // highlightwidth.
                MainLine.LinePen.Width = highlightwidth(ps.ExtraIntValue);
                // A temporary pen converts the stored dash index into a DashStyle and its pattern,
                // and the using block disposes it. The custom pattern is copied only for non-solid
                // styles.
                using (System.Drawing.Pen pn = new System.Drawing.Pen(Color.White))
                {
                    MTUtil.SetLineStyle(pn, (System.Drawing.Drawing2D.DashStyle)ps.Values[2].Int);
                    MainLine.LinePen.Style = pn.DashStyle;
                    if (pn.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid) MainLine.LinePen.DashPattern = pn.DashPattern;
                }
            }
            if (SignalLine != null && Parent != null)
            {
                var ps = ParamValues[ID_ColorThickSignal];
                SignalLine.LinePen.Color = thickColorSignal;
                SignalLine.LinePen.Width = highlightwidth(ps.ExtraIntValue);
                using (System.Drawing.Pen pn = new System.Drawing.Pen(Color.White))
                {
                    MTUtil.SetLineStyle(pn, (System.Drawing.Drawing2D.DashStyle)ps.Values[2].Int);
                    SignalLine.LinePen.Style = pn.DashStyle;
                    if (pn.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid) SignalLine.LinePen.DashPattern = pn.DashPattern;
                }
            }
            // If the histogram is off, both histogram series are hidden. If it is on, BarHistogram
            // 0 shows only the area and 1 shows only the bars. Example: Show=1 and Bar=1 hide
            // BandLine (1 != 0) and show Bars (1 == 1).
            BandLine.HiddenByIndividualIndicator = (ParamValues[ID_ShowHistogram].IntValue == 0) || (ParamValues[ID_BarHistogram].IntValue != 0);
            Bars.HiddenByIndividualIndicator = (ParamValues[ID_ShowHistogram].IntValue == 0) || (ParamValues[ID_BarHistogram].IntValue != 1);

            ColorUp = colorPos;
            ColorDown = colorNeg;
            if (BandLine != null && Parent != null)
            {
                // The area is styled as a filled band. Positive values fill with HighBrush in the
                // positive colour, negative values with LowBrush in the negative colour, and the
                // outline pens are hidden.
                BandLine.Pen.Visible = false; // no line around the top or bottom
                BandLine.HighBrush.Visible = true;
                BandLine.HighPen.Color = colorOverlay;
                BandLine.HighPen.Width = highlightwidth(1);
                BandLine.LowPen.Color = colorOverlay;
                BandLine.LowPen.Width = highlightwidth(1);
                BandLine.LowPen.Visible = false;
                ParVal ps = ParamValues[ID_ColorPositive];
                BandLine.HighBrush.Color = colorPos;
                BandLine.HighBrush.Visible = true;       // fill above
                ps = ParamValues[ID_ColorNegative];
                BandLine.LowBrush.Color = colorNeg;      // use lowbrush for [EMA1-EMA2]
                BandLine.LowBrush.Visible = true;        // fill below
            }
            #endregion
        }

        /// <summary>
        /// Set current state back to "process candle at offset zero".
        /// </summary>
        public override void ClearState()
        {
            // CurrentState is not reset here. The EMA-style paths instead reseed from the first
            // price when a full recalculation starts with an empty main line. SMA buffers hold a
            // full period window.
            if (UseMA == MAType.SMA)
            {
                Buffer1 = new FIFOQueue(MA1period);
                Buffer2 = new FIFOQueue(MA2period);
                Buffer3 = new FIFOQueue(SmoothPeriod);
                SavedBuffer1 = new FIFOQueue(MA1period);
                SavedBuffer2 = new FIFOQueue(MA2period);
                SavedBuffer3 = new FIFOQueue(SmoothPeriod);

            }
            else if (UseMA == MAType.ZLMA)
            {
                // A ZLMA buffer holds (n-1)/2+1 entries, so once full, its front entry is the
                // price from (n-1)/2 candles back. Examples: n=12 gives 3 entries and a lag of 2;
                // n=26 gives 13 entries and a lag of 12.
                Buffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
                Buffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
                Buffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);
                SavedBuffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
                SavedBuffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
                SavedBuffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);
            }
        }

        /// <summary>
        /// Restore the current state (used as a backtracking method.)
        /// </summary>
        protected override void RestoreState()
        {
            // The null checks cover the EMA and ZeroLag methods, for which ClearState allocates no
            // buffers.
            if (SavedBuffer1 != null) SavedBuffer1.CopyTo(Buffer1);
            if (SavedBuffer2 != null) SavedBuffer2.CopyTo(Buffer2);
            if (SavedBuffer3 != null) SavedBuffer3.CopyTo(Buffer3);
            CurrentState = SavedState;
        }
        /// <summary>
        /// Save the current state (used as a backtracking method.)
        /// </summary>
        protected override void SaveState()
        {
            // This mirrors RestoreState and must capture the same buffers and state for
            // backtracking to reproduce a candle exactly.
            if (Buffer1 != null) Buffer1.CopyTo(SavedBuffer1);
            if (Buffer2 != null) Buffer2.CopyTo(SavedBuffer2);
            if (Buffer3 != null) Buffer3.CopyTo(SavedBuffer3);
            SavedState = CurrentState;
        }

        /// <summary>
        /// Return how many offsets we have to go back so that all buffers can be loaded before the value to be calculated.
        /// +ve means offset, -ve means periods; 0 is default.
        /// </summary>
        /// <returns></returns>
        public override int BarsNeededForAccurateValue()
        {
            // The longest lookback among the three periods, after AdjustForEMA, decides how far
            // back loading must start.
            return Math.Max(Math.Max(AdjustForEMA(ParamValues[ID_MA1].IntValue), AdjustForEMA(ParamValues[ID_MA2].IntValue)), AdjustForEMA(ParamValues[ID_Smooth].IntValue));
        }

        /// <summary>
        /// Calculate the indicator value at idx
        /// </summary>
        /// <param name="xCoord"></param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // basedOn is the index chosen from StandardBasedOnItems and selects which candle value
            // feeds every average.
            double Price = GetCandleValue(candle, basedOn);

            #region Calculate EMA1 & EMA2

            // Each buffer keeps the last n prices, and its Average is used directly as the simple
            // moving average.
            if (UseMA == MAType.SMA)
            {
                Buffer1.Add(Price);
                Buffer2.Add(Price);
                CurrentState.lastEMA1 = Buffer1.Average;
                CurrentState.lastEMA2 = Buffer2.Average;
            }
            else if (UseMA == MAType.EMA)
            {
                // On the first point of a full recalculation (main line still empty), both EMAs
                // are seeded with the price so they do not start from 0. Later candles use prev +
                // k·(price − prev). Example: k=0.1538, prev 100 and price 113 give 102.
                if (FullRecalc && MainLine.XValues.Count == 0)
                {
                    CurrentState.lastEMA1 = Price;
                    CurrentState.lastEMA2 = Price;
                }
                else
                {
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (Price - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (Price - CurrentState.lastEMA2);
                }
            }
            else if (UseMA == MAType.ZeroLag)
            {
                // ZeroLag keeps an EMA and an EMA of that EMA for each period. The main line later
                // combines them as 2·EMA − EMA(EMA) per leg.
                if (FullRecalc && MainLine.XValues.Count == 0)
                {
                    CurrentState.lastEMA1 = Price;
                    CurrentState.lastEMA2 = Price;
                    CurrentState.lastEMA12 = Price;
                    CurrentState.lastEMA22 = Price;
                }
                else
                {
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (Price - CurrentState.lastEMA1);
                    CurrentState.lastEMA12 = CurrentState.lastEMA12 + EmaMult1 * (CurrentState.lastEMA1 - CurrentState.lastEMA12);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (Price - CurrentState.lastEMA2);
                    CurrentState.lastEMA22 = CurrentState.lastEMA22 + EmaMult2 * (CurrentState.lastEMA2 - CurrentState.lastEMA22);
                }
            }
            else if (UseMA == MAType.ZLMA)
            {
                // The price is added before the front entry is read, so the front is the lagged
                // price. The EMA input is 2·price − lagged price. Example: a lagged 100 and a
                // current 104 feed 108.
                Buffer1.Add(Price);
                Buffer2.Add(Price);
                if (FullRecalc && MainLine.XValues.Count == 0)
                {
                    CurrentState.lastEMA1 = Price;
                    CurrentState.lastEMA2 = Price;
                }
                else
                {
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * ((2 * Price - Buffer1.First) - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * ((2 * Price - Buffer2.First) - CurrentState.lastEMA2);
                }
            }

            #endregion

            #region MACD & Signal
            double Line;
            // For ZeroLag the main line is (2·EMA1 − EMA12) − (2·EMA2 − EMA22); for every other
            // method it is EMA1 − EMA2.
            if (UseMA == MAType.ZeroLag) Line = 2 * CurrentState.lastEMA1 - CurrentState.lastEMA12 - (2 * CurrentState.lastEMA2 - CurrentState.lastEMA22);
            else Line = CurrentState.lastEMA1 - CurrentState.lastEMA2;

            double Signal;
            // The signal applies the chosen method to the main line, using Buffer3 and EmaSmooth
            // in place of the price buffers and multipliers.
            if (UseMA == MAType.ZLMA)
            {
                Buffer3.Add(Line);
                if (FullRecalc && MainLine.XValues.Count == 0) CurrentState.lastSig = Line;
                else CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * ((2 * Line - Buffer3.First) - CurrentState.lastSig);
            }
            else if (UseMA == MAType.SMA)
            {
                Buffer3.Add(Line);
                // The first point of a full recalculation takes the main line value directly.
                // After that the signal is the average over the Smooth period held in Buffer3.
                if (FullRecalc && MainLine.XValues.Count == 0) CurrentState.lastSig = Line;
                else CurrentState.lastSig = Buffer3.Average;
            }
            else if (UseMA == MAType.ZeroLag)
            {
                if (FullRecalc && MainLine.XValues.Count == 0)
                {
                    CurrentState.lastSig = Line;
                    CurrentState.lastSig2 = Line;
                }
                else
                {
                    CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (Line - CurrentState.lastSig);
                    CurrentState.lastSig2 = CurrentState.lastSig2 + EmaSmooth * (CurrentState.lastSig - CurrentState.lastSig2);
                }
            }
            else
            {
                if (FullRecalc && MainLine.XValues.Count == 0) CurrentState.lastSig = Line;
                else CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (Line - CurrentState.lastSig);
            }

            SetLinePoint(MainLine, xCoord, Line);
            // For ZeroLag the plotted signal is 2·lastSig − lastSig2, matching how the main line
            // is built.
            if (UseMA == MAType.ZeroLag) Signal = 2 * CurrentState.lastSig - CurrentState.lastSig2;
            else Signal = CurrentState.lastSig;
            SetLinePoint(SignalLine, xCoord, Signal);
            SetAreaPoint(BandLine, xCoord, Line - Signal);
            SetBarPoint(Bars, xCoord, Line - Signal, (Line - Signal) >= 0 ? ColorUp : ColorDown);
            #endregion

        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // The base routine drives DoCalcAndPlaceValue for each candle. The legend values below
            // are read from the series it filled.
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Use band or barline second
            if (series[0].Active)
            {
                // Legend slot 2 prefers the area series, then the bar series. If neither is
                // active, the slot is cleared with colour key 0.
                ValueToShow[2] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
                ColorForValueToShow[2] = (ValueToShow[2] >= 0) ? ID_ColorPositive : ID_ColorNegative;
                SeriesForShow[2] = series[0];
            }
            else if (series[1].Active)
            {
                ValueToShow[2] = (series.Count > 1 && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0.0;
                ColorForValueToShow[2] = (ValueToShow[2] >= 0) ? ID_ColorPositive : ID_ColorNegative;
                SeriesForShow[2] = series[1];
            }
            else
            {
                ValueToShow[2] = 0.0;
                ColorForValueToShow[2] = 0;
                SeriesForShow[2] = null;
            }

            // Legend slot 0 reads series 3 (main) and slot 1 reads series 2 (signal), matching the
            // value order in the header.
            ValueToShow[0] = (series.Count > 3 && series[3].Count > 0) ? series[3].YValues[series[3].Count - 1] : 0.0;
            // With PosNegColor on, the legend colour key follows the value's sign. Otherwise it is
            // the line's own colour parameter ID.
            ColorForValueToShow[0] = PosNegColor ? (ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative) : ID_ColorThickMain;
            SeriesForShow[0] = series[3];
            ValueToShow[1] = (series.Count > 2 && series[2].Count > 0) ? series[2].YValues[series[2].Count - 1] : 0.0;
            ColorForValueToShow[1] = PosNegColor ? (ValueToShow[1] >= 0 ? ID_ColorPositive : ID_ColorNegative) : ID_ColorThickSignal;
            SeriesForShow[1] = series[2];
        }
        #endregion

    }
}
