using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using System.Globalization;
using System.Drawing;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// TTM Squeeze Indicator.  Subclass of Indicator class.
    /// </summary>
    [Serializable]
    public class Ind_TTMSqueeze : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_ATRPeriod = 2;
        public const int ID_BollWidth = 3;
        public const int ID_KeltWidth = 4;
        public const int ID_MomentumPeriod = 5;
        public const int ID_MomentumEMA = 6;
        public const int ID_BasedOn = 7;
        public const int ID_SqueezeColor = 100200;
        public const int ID_UnsqueezeColor = 100201;
        public const int ID_PosMomUp = 100202;
        public const int ID_PosMomDn = 100203;
        public const int ID_NegMomUp = 100204;
        public const int ID_NegMomDn = 100205;

        /// <summary>
        /// One squeeze flag per calculated candle: X is the candle's X coordinate and Col is 1 when
        /// the squeeze is on, 0 when it is off.
        /// </summary>
        private struct SqueezeVal {
            public double X;
            public int Col;
            public SqueezeVal(double x, int col) {
                this.X = x; this.Col = col;
            }
        }

        /// <summary>
        /// Compares squeeze values by X-coordinate
        /// </summary>
        class SqueezeValComparer : IComparer<SqueezeVal>
        {
            public int Compare(SqueezeVal left, SqueezeVal right)
            {
                return left.X.CompareTo(right.X);
            }
        }
        /// <summary>
        /// Compares squeeze values by X-coordinate
        /// </summary>
        class SqueezeComparer : IComparer<SqueezeVal>
        {
            public int Compare(SqueezeVal left, SqueezeVal right)
            {
                return left.X.CompareTo(right.X);
            }
        }
        /// <summary>
        /// Kept sorted by X because entries are added in candle order; BinarySearch relies on that.
        /// </summary>
        List<SqueezeVal> Squeeze = new List<SqueezeVal>();
        private struct State
        {
            public double lastEMA;
            public double prevClose;
        };

        // State variables, so that we can restore state when calculating backwards
        private State SavedState;
        /// <summary>
        /// Buffer holds prices for the Bollinger deviation, TRBuffer true ranges for the Keltner
        /// width, and MomBuffer prices for the momentum look-back.
        /// </summary>
        private FIFOQueue SavedBuffer;
        private FIFOQueue Buffer;
        private State CurrentState;

        private FIFOQueue SavedTRBuffer;
        private FIFOQueue TRBuffer;

        private FIFOQueue SavedMomBuffer;
        private FIFOQueue MomBuffer;

        /// <summary>
        /// File header describing this indicator.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Result = new IndFileHeader();
                Result.ID = "TTMSqueeze";
                Result.Name = "TTM Squeeze";
                Result.ShortName = "TTMSq";
                Result.CompiledType = typeof(Ind_TTMSqueeze);
                Result.Version = new Version(1, 0, 0, 0);
                Result.ValueNames = new List<string>() { "Bar", "Squeeze" };
                return Result;
            }
        }
        /// <summary>
        /// Used to test what kind of indicator this one is.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Ind_TTMSqueeze() : base()
        {
            // This list is built but the Based On parameter below uses StandardBasedOnItems.
            IndComboItem[] IndividualBasedOnItems = new IndComboItem[2] {
                               new IndComboItem(0, "Open/Close"),
                               new IndComboItem(1, "Prev. Close")
                           };
            IndParamCollection Params = new IndParamCollection();
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Boll/Kelt Period", 1, 5000, 20, 1, "12345678"));
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_ATRPeriod, "Kelt. ATR", 1, 5000, 10, 1, "12345678"));
            // Defaults give a Keltner width of 1.5 times the average true range against a
            // Bollinger width of 2 standard deviations.
            Params.Add(IndParamDef.NewFloatSpinParam(ID_KeltWidth, "Kelt. Width", 0D, 20D, 1.5, 0.1, "12345678"));
                                                                    Params.Add(IndParamDef.NewFloatSpinParam(ID_BollWidth, "Boll. Width", 0D, 20D, 2.0, 0.1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_MomentumPeriod, "Momentum Period", 1, 5000, 12, 1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_MomentumEMA, "Momentum EMA", 1, 5000, 5, 1, "12345678"));
            Params.Add(IndParamDef.NewColorShadingParamNoCB(ID_PosMomUp, "Pos. Mom. Up", new MTColor(1), 100D, true, false));
            Params.Add(IndParamDef.NewColorShadingParamNoCB(ID_NegMomUp, "Neg. Mom. Up", new MTColor(2), 100D, true, false));
            Params.Add(IndParamDef.NewColorShadingParamNoCB(ID_PosMomDn, "Pos. Mom. Dn", new MTColor(1), 45D, true, false));
            Params.Add(IndParamDef.NewColorShadingParamNoCB(ID_NegMomDn, "Neg. Mom. Dn", new MTColor(2), 45D, true, false));
            Params.Add(IndParamDef.NewColorThicknessParam(ID_SqueezeColor, "Squeeze", new MTColor(2), 2, false));
            Params.Add(IndParamDef.NewColorParam(ID_UnsqueezeColor, "Unsqueeze", new MTColor(1), false));
            ParamDefinitions = Params;
            SeriesTypeList.Add(IndSeriesTypes.Bar);
        }

        /// <summary>
        /// Get the long name with parameter values
        /// </summary>
        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        /// <summary>
        /// Get the short name with parameter values
        /// </summary>
        public override string ShortNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); } }
        /// <summary>
        /// Get a string of values of the indicator (for example 12,26,9 for MACD).
        /// Used for comparing indicators.
        /// </summary>
        /// <returns>Representative string of parameter values</returns>
        public override string ParamsString(CultureInfo culture = null)
        {
            // Culture decides the decimal separator of the two width values, so the same settings
            // can produce different strings under different cultures.
            culture = culture ?? CultureInfo.CurrentCulture;
            long period = ParamValues[ID_Period].LongValue;
            long atrperiod = ParamValues[ID_ATRPeriod].LongValue;
            double keltwidth = ParamValues[ID_KeltWidth].FloatValue;
            double bollwidth = ParamValues[ID_BollWidth].FloatValue;
            long momperiod = ParamValues[ID_MomentumPeriod].LongValue;
            long momema = ParamValues[ID_MomentumEMA].LongValue;
            long basedonval = ParamValues[ID_BasedOn].LongValue;

            return String.Format("{0},{1},{2},{3},{4},{5},{6}", period, atrperiod, keltwidth.ToString("##0.###", culture), bollwidth.ToString("##0.###", culture), momperiod, momema, basedonval);
        }

        private int SqueezeThick = 0;
        /// <summary>
        /// Alpha is stored as a percentage; 45 becomes Convert.ToInt32(45 * 255 / 100) = 115 before
        /// it is overlaid on the chart background. Scans always get black.
        /// </summary>
        public Color MakeColor(int ID)
        {
            ParVal pval = ParamValues[ID];
            Color clr = IsForScan ? Color.Black : pval.Values[0].Color.GetColor(Parent.ColorSetID);
            double alpha = pval.Values[1].Double;
            clr = IsForScan ? Color.Black : System.Drawing.ColorExtensions.Overlay(Parent.ChartBackgroundColor, clr, Convert.ToInt32(alpha * 255.0 / 100.0));
            return clr;
        }
        double EmaMult = 0.0;
        /// <summary>
        /// Setup the series and any variables to increase speed
        /// based on the parameters stored
        /// </summary>
        protected override void SetValues()
        {
            IndParamCollection Params = new IndParamCollection();
            period = ParamValues[ID_Period].IntValue;
            basedon = ParamValues[7].IntValue;
            ATRPeriod = ParamValues[2].IntValue;
            KeltWidth = ParamValues[4].FloatValue;
            BollWidth = ParamValues[3].FloatValue;
            MomPeriod = ParamValues[5].IntValue;
            MomEMA = ParamValues[6].IntValue;
            // The default momentum EMA of 5 gives 2 / 6 ≈ 0.333.
            EmaMult = 2.0 / (MomEMA + 1.0); // Smoothing constant for exponential moving average, per TradingView guide
            string colorset = "DEFAULT";
            // The squeeze colours are only set when there is a parent, so without one they keep
            // their previous values.
            if (Parent != null)
            {
                colorset = Parent.ColorSetID;
                ColorSqueeze = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_SqueezeColor].ColorValue.GetColor(colorset);
                ColorUnsqueeze = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_UnsqueezeColor].ColorValue.GetColor(colorset);
            }
            SqueezeThick = ParamValues[ID_SqueezeColor].ExtraIntValue;
            ColorPosMomUp = UseColorHighlight ? SettingsSelectedColor : MakeColor(ID_PosMomUp);
            ColorNegMomUp = UseColorHighlight ? SettingsSelectedColor : MakeColor(ID_NegMomUp);
            ColorPosMomDn = UseColorHighlight ? SettingsSelectedColor : MakeColor(ID_PosMomDn);
            ColorNegMomDn = UseColorHighlight ? SettingsSelectedColor : MakeColor(ID_NegMomDn);

            theSeries = (Bar)PassedSeries[0];
            Highlight(ref theSeries);
        }

        Bar theSeries;

        int period, basedon, ATRPeriod, MomPeriod, MomEMA;
        double KeltWidth, BollWidth;

        Color ColorSqueeze;
        Color ColorUnsqueeze;
        Color ColorPosMomUp;
        Color ColorNegMomUp;
        Color ColorPosMomDn;
        Color ColorNegMomDn;

        /// <summary>
        /// Clear the state variables.  Usually called when refreshing after scanning (either the full scan or a lazy refresh)
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.prevClose = 0.0;
            // Each buffer length follows its period, so SetValues must run first; the squeeze list
            // is also emptied here so it starts again with the series.
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);
            MomBuffer = new FIFOQueue(MomPeriod);
            SavedMomBuffer = new FIFOQueue(MomPeriod);
            TRBuffer = new FIFOQueue(ATRPeriod);
            SavedTRBuffer = new FIFOQueue(ATRPeriod);
            Squeeze = new List<SqueezeVal>();
        }
        /// <summary>
        /// Restore state variables to the latest save (so that we can calculate values for prior candles).
        /// </summary>
        protected override void RestoreState()
        {
            // Squeeze is not saved or restored here; the entry at seriesIndex is overwritten
            // instead when a candle is recalculated.
            CurrentState = SavedState;
            SavedBuffer.CopyTo(Buffer);
            SavedTRBuffer.CopyTo(TRBuffer);
            SavedMomBuffer.CopyTo(MomBuffer);
        }
        /// <summary>
        /// Save state variables for later restoration (when calculating values for prior candles).
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
            TRBuffer.CopyTo(SavedTRBuffer);
            MomBuffer.CopyTo(SavedMomBuffer);
        }
        /// <summary>
        /// How many bars are needed to have an accurate value for the final bar.
        /// </summary>
        /// <returns></returns>
        public override int BarsNeededForAccurateValue()
        {
            // The largest warm-up among the momentum EMA, band period, ATR period and momentum
            // period applies.
            return Math.Max(AdjustForEMA(ParamValues[ID_MomentumEMA].IntValue),
                             Math.Max(AdjustForEMA(ParamValues[ID_Period].IntValue),
                                    Math.Max(AdjustForEMA(ParamValues[ID_ATRPeriod].IntValue), AdjustForEMA(ParamValues[ID_MomentumPeriod].IntValue))));
        }

        /// <summary>
        /// Calculate a value for the indicator at a given candle
        /// </summary>
        /// <param name="xCoord">The X coordinate to use when placing the point in its series</param>
        /// <param name="candle">The candle itself</param>
        /// <param name="interval">The interval that the candle belongs to</param>
        /// <param name="onCandle">For future use - may be used to calculate the final value on a forming candle.</param>
        /// <param name="FullRecalc">Flag to indicate that a fully recalculation is proceeding (as opposed to a partial recalculation, that might be delayed)</param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            double price = GetCandleValue(candle, basedon);
            Buffer.Add(price);
            // Bollinger half-width is BollWidth times the standard deviation of the last period
            // prices.
            double Boll = BollWidth * Buffer.GetStDev(true);

            // A zero prevClose means no previous candle yet, so the plain high-low range is used
            // in place of the true range.
            double TRange = (CurrentState.prevClose == 0) ? candle.High - candle.Low : GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
            CurrentState.prevClose = candle.Close;
            TRBuffer.Add(TRange);

            double Kelt = KeltWidth * TRBuffer.Average;

            // The squeeze is on while the Bollinger half-width is narrower than the Keltner
            // half-width; with widths 2 and 1.5, a deviation of 1 and an average true range of 1.5
            // compare 2 < 2.25, so it is on.
            bool SqueezeOn = Boll < Kelt;

            // MomBuffer.First is taken as the oldest price in the window, so momentum is the
            // change from that price to the current one.
            MomBuffer.Add(price);
            // The previous EMA is kept to decide whether the bar is rising or falling.
            double prevEMA = CurrentState.lastEMA;
            // The first point of a full recalculation starts the momentum EMA at zero instead of
            // smoothing from stale state.
            if (FullRecalc && theSeries.XValues.Count == 0)
                CurrentState.lastEMA = 0.0;
            else
                CurrentState.lastEMA += EmaMult * (price - MomBuffer.First - CurrentState.lastEMA);

            // Now use the EMA to choose the color
            if (CurrentState.lastEMA > 0.0)
            {
                // Above zero, a bar that is equal or higher counts as rising; below zero, a bar
                // that is equal or lower gets the "Neg. Mom. Up" colour.
                if (CurrentState.lastEMA >= prevEMA)
                    SetBarPoint(theSeries, xCoord, CurrentState.lastEMA, ColorPosMomUp);
                else
                    SetBarPoint(theSeries, xCoord, CurrentState.lastEMA, ColorPosMomDn);
            }
            else
            {
                if (CurrentState.lastEMA <= prevEMA)
                    SetBarPoint(theSeries, xCoord, CurrentState.lastEMA, ColorNegMomUp);
                else
                    SetBarPoint(theSeries, xCoord, CurrentState.lastEMA, ColorNegMomDn);
            }

            // A recalculated candle replaces its entry, while a new candle is added, so there is
            // one entry per series index.
            if (seriesIndex < Squeeze.Count) {
               Squeeze[seriesIndex]=new SqueezeVal(xCoord, SqueezeOn ? 1 : 0);
            } else {
                Squeeze.Add(new SqueezeVal(xCoord, SqueezeOn ? 1 : 0));
            }
        }

        /// <summary>
        /// Get the min and max Y-values of the series
        /// </summary>
        /// <param name="series">List of series that will be considered for min and max</param>
        /// <param name="min">Chart-lowest Y-value (only decreased in this method, not initialized)</param>
        /// <param name="max">Chart-highest Y-value (only increased in this method, not initialized)</param>
        /// <param name="xmin">The minimum X-value to use</param>
        /// <param name="xmax">The maximum X-value to use</param>
        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            base.GetMinMaxY(series, ref min, ref max, xmin, xmax);
            // The range always includes zero so that the histogram base and the squeeze dots at
            // zero stay visible.
            if (min > 0) min = 0;
            if (max < 0) max = 0;
        }

        private int FindNewFirstPoint(double xMin) {
      int firstPoint=Squeeze.BinarySearch(new SqueezeVal(xMin, 0), new SqueezeValComparer());
            // No exact match gives the complement of the insertion point, which is the first entry
            // at or after xMin.
            if (firstPoint < 0) firstPoint = ~firstPoint; 
      // Past the end, the last entry is used; an empty list gives -1, which the caller raises to
      // 0.
      if (firstPoint >= Squeeze.Count) firstPoint = Squeeze.Count - 1; // last one
      return firstPoint;
        }

        /// <summary>
        /// Get the X- and Y-value trace points for a given X-Coordinate
        /// </summary>
        /// <param name="XCoord">X-Coordinate - converted from mouse X-position</param>
        /// <param name="AddIndex">change to this from series index to get next lower (-1) or higher (+1), used to hide/show a value in the trace</param>
        /// <param name="ForPaintbar">True if this search is for a paintbar (which will possibly need special handling)</param>
        /// <returns>Array of TraceValue (one element)</returns>
        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            Indicator.TraceValue[] result = new Indicator.TraceValue[1];
            result[0].value = 0;
            // Trace values come only from paintbar searches; otherwise a single value of 0 is
            // returned.
            if (!ForPaintbar) return result;
            if (Squeeze == null || Squeeze.Count == 0) return result;

            // Find exact X-Coordinate that matches.
            int index = Squeeze.BinarySearch(new SqueezeVal(XCoord, 0), new SqueezeComparer());

            // If we can't find an exact match, use the coodinates to find the closest match.
            if (index < 0) {
                // from MSDN doc:  The index of the specified value in the sorted array, if value is found; 
                // otherwise, a negative number that is the bitwise complement of the index of the next element that is larger than value 
                // or, if there is no larger element, the bitwise complement of Length.
                index = ~(index);
                // An X beyond the last entry yields Count, so it is clamped to the final index.
                if (index > Squeeze.Count - 1) index = Squeeze.Count - 1; // just in case
                // Not a match yet - check below
                if (Math.Abs(Squeeze[index].X - XCoord) < 0.001) {
                    // close enough - use it
                } else if (index < Squeeze.Count - 1 && (Math.Abs(Squeeze[index + 1].X - XCoord) < 0.001)) {
                    index++; // it's the higher one
                } else if (index > 0 && (Math.Abs(Squeeze[index - 1].X - XCoord) < 0.001)) {
                    index--;
                }
            }
            result[0].value = Squeeze[index].Col;
            return result;
        }

        /// <summary>
        /// Draw additional elements after the regular series
        /// </summary>
        /// <param name="g">Chart graphics object</param>
        /// <param name="series">List of series</param>
        /// <param name="CRect">The chart rectangle</param>
        /// <param name="align">True if this is aligned (Y-axes are in proper locations)</param>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            int firstPoint = 0, point;

            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;

            try
            {
                // do not draw when using behind bar colors
                if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;
                if (Squeeze == null) return false;
                double xMin = XAxis.Minimum, xMax = XAxis.Maximum;
                firstPoint = FindNewFirstPoint(xMin);

                // Dot size is two thirds of the candle width less 2, clamped to 2 to 9 pixels,
                // then adjusted for highlight width and the squeeze thickness setting.
                int width = Math.Max(Math.Min(CandleWidth * 2 / 3 - 2, 9), 2) + highlightwidth(2) - 2 + SqueezeThick;

                point = Math.Max(firstPoint, 0);
                // Dots sit on the zero line of the momentum histogram.
                int yZero = YAxis.CalcYPosValue(0.0);
                int CurXPos = 0;
                while (point < Squeeze.Count && Squeeze[point].X <= xMax)
                {
                    int xpos = XAxis.CalcXPosValue(Squeeze[point].X);
                    // Only one box is drawn per pixel column, so crowded candles do not overdraw.
                    if (xpos == CurXPos) { point++; continue; }  // Only one box per pixel
                    CurXPos = xpos;

                    Color value = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : Squeeze[point].Col == 0 ? ColorUnsqueeze : ColorSqueeze;
                    DrawSquare(g, value, xpos, yZero, width, 1);
                    // Save for potential clicking actions
                    int DetectWidth = (width < 3) ? 4 : width + 1;
                    DetectRects.Add(new Rectangle(xpos - (DetectWidth / 2) - 5, yZero - (DetectWidth / 2) - 5, DetectWidth + 2 + 10, DetectWidth + 2 + 10));
                    point++;
                }
                g.Pen.Width = 1;
            } catch (Exception ex)
            {
                // A drawing failure is logged with low severity and not thrown, so the chart keeps
                // painting.
                MTErrorObj codeerror = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                   String.Format("{0}", ex.Message), null, ex, "TTMSquese Draw");
                MTError.AddError(codeerror);
            }
            return false;
        }

        /// <summary>
        /// Trigger a recalculation for this indicator
        /// </summary>
        /// <param name="candles"></param>
        /// <param name="interval"></param>
        /// <param name="series"></param>
        /// <param name="FullRecalc"></param>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
    }
}
