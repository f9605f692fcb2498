using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Parabolic SAR indicator drawn as dots with arrows at trend reversals.
    /// </summary>
    [Serializable]
    public class Ind_ParabolicSAR : Indicator
    {

        // Specific Fixed Param IDs
        public const int ID_Increment = 1;
        public const int ID_Maximum = 2;
        public const int ID_MinGapPercent = 3;
        public const int ID_DotColorBelow = 100200;
        public const int ID_UpArrow = 100201;
        public const int ID_DnArrow = 100202;
        public const int ID_DotColorAbove = 100203;

        /// <summary>
        /// Save the state to rollback when we have just the daily candles, not also the candle for
        /// the unclosed bar.
        /// </summary>
        private State SavedState;
        private State CurrentState;

        // Formerly static fields & properties -------------

        /// <summary>
        /// This static property must exist in every Indicator class.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Temp = new IndFileHeader();

                Temp.ID = "ParabolicSAR";
                Temp.Name = "Parabolic SAR";
                Temp.ShortName = "PSAR";
                Temp.CompiledType = typeof(Ind_ParabolicSAR);
                Temp.Version = new Version(1, 0, 0, 0);
                Temp.MoreInfoURL = "http://www.investopedia.com/articles/technical/02/042202.asp";
                Temp.ValueNames = new List<string>() { "Dot", "Arrow" };

                return Temp;
            }
        }

        /// <summary>
        /// This static property must exist in every Indicator class.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMain;
            }
        }



        // Constructors -----

        /// <summary>
        /// Constructor.
        /// </summary>
        public Ind_ParabolicSAR()
        {
            // Must View Param Table breakdown to properly set default line widths

            IndParamCollection Temp = new IndParamCollection();

            Temp.Add(IndParamDef.NewFloatSpinParam(ID_Increment, "Increment", 0.001, 1.0, 0.02, 0.01, "1.00"));
            Temp.Add(IndParamDef.NewFloatSpinParam(ID_Maximum, "Maximum", 0.001, 2.0, 0.2, 0.01, "1.00"));
            Temp.Add(IndParamDef.NewFloatSpinParam(ID_MinGapPercent, "Min. Gap %", 0.0, 100.0, 0.5, 0.1, "100.0", false));
            Temp.Add(IndParamDef.NewColorThicknessParam(ID_DotColorBelow, "Dots Below", new MTColor(Color.Blue), 0, false));
            Temp.Add(IndParamDef.NewColorThicknessParam(ID_DotColorAbove, "Dots Above", new MTColor(Color.Blue), 0, false));
            Temp.Add(IndParamDef.NewColorParam(ID_UpArrow, "Up Arrow", Color.Lime, false));
            Temp.Add(IndParamDef.NewColorParam(ID_DnArrow, "Down Arrow", Color.Red, false));

            ParamDefinitions = Temp;

            HighlightFlag_ColorBarsAndShapes = true;

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }



        // Computed Instance Properties ------

        /// <summary>
        /// A string containing the indicator's name and computed parameter values.
        /// </summary>
        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        /// <summary>
        /// A string containing the short name and computed parameter values.
        /// </summary>
        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^1PSAR({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            return string.Format("{0},{1}", ParamValues[ID_Increment].FloatValue.ToString("#0.0##", culture),
                ParamValues[ID_Maximum].FloatValue.ToString("#0.0##", culture));
        }


        // Base Method Implementations -----

        /// <summary>
        /// Test for parameters that are out of bounds and throw an exception.  Set the indicators param values.
        /// </summary>
        protected override void SetValues()
        {
            IncS = ParamValues[ID_Increment].FloatValue;
            MaxS = ParamValues[ID_Maximum].FloatValue;
            MinGap = ParamValues[ID_MinGapPercent].FloatValue;
        }
        private double IncS = 0.0, MaxS = 0.0, MinGap = 0.0;

        /// <summary>
        /// Reset whatever objects we are using to track the indicators state.
        /// </summary>
        public override void ClearState()
        {
            // Start in an uptrend with SAR zero. The first candle then seeds SAR from its high
            // through IntraHigh.
            CurrentState = new State();
            CurrentState.Step = IncS;
            CurrentState.Direction = 1;
            dots.Clear();
        }
        struct sarDot
        {
            public double xVal;
            public double yVal;
            public bool below;
            public int arrow;

            public sarDot(double _xval, double _yval, bool _below, int _arrow)
            {
                xVal = _xval;
                yVal = _yval;
                arrow = _arrow;
                below = _below;
            }
        }
        class sarDotComparer : IComparer<sarDot>
        {
            public int Compare(sarDot left, sarDot right) { return left.xVal.CompareTo(right.xVal); }
        }

        /// <summary>
        /// Read from the saved state object if we're using it to rollback.
        /// </summary>
        protected override void RestoreState()
        {
            // State is a struct, so this assignment copies the fields. The rollback therefore
            // cannot be changed by later calculation, though the ChartCandle references are
            // shared.
            CurrentState = SavedState;
        }

        /// <summary>
        /// Save the state object to rollback.
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// This indicator stores points in a List and is indifferent to when points are calculated.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        private List<sarDot> dots = new List<sarDot>();
        /// <summary>
        /// Called by <see cref="Recalculate"/> when it is proper to add or update a data point.
        /// Should call <see cref="UpdateSeriesPoint"/> to do the actual work, so that the existence
        /// of a corresponding Series Point and proper behavior with respect to FullRecalc and
        /// SeriesPointIndex is guaranteed.  Override this to look at more than one candle at a
        /// time--for example, the old candle and the new candle when there are duplicate OHLC times.
        /// </summary>
        /// <remarks>
        /// <para>This method is only called when <see cref="Inactive"/> is false, and
        /// <see cref="ValueIndex"/> is the proper offset into ValuesToShow and ColorForValuesToShow
        /// to use when calculating colors, etc.</para>
        /// </remarks>
        /// <param name="xCoord">The x-value (i.e. dateTime TotalSeconds value) of the point.</param>
        /// <param name="candle">(Optional) The candle at the date/time the point represents,
        /// provided if the indicator sets OnlyForCandles=true.</param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            // Indicate this FullRecalc is beginning by deleting the existing dots
            if (FullRecalc && dots.Count == 0)
            {
                ClearState();
            }

            int arrow = 0;

            if (CurrentState.Direction == 1)
            {
                double h = candle.High;
                if (h > CurrentState.IntraHigh)
                {
                    CurrentState.IntraHigh = h;
                    // Step grows by IncS only on a new extreme and is capped at MaxS. Example:
                    // IncS 0.02, MaxS 0.2 reaches the cap after nine new highs past the reset
                    // value.
                    CurrentState.Step = Math.Min(MaxS, CurrentState.Step + IncS);
                }
                if (CurrentState.SAR == 0.0)
                    CurrentState.SAR = CurrentState.IntraHigh;
                // Move SAR a fraction Step of the gap toward the extreme high. Example: SAR 100,
                // IntraHigh 110, Step 0.02 gives 100.2. A zero SAR is first seeded from IntraHigh
                // above, so the first move is zero.
                CurrentState.SAR = CurrentState.SAR + CurrentState.Step * (CurrentState.IntraHigh - CurrentState.SAR);

                // A low below the SAR flips the trend to down. The new SAR starts at the extreme
                // high, and Step resets to IncS.
                if (CurrentState.SAR > candle.Low)
                {
                    // Arrow only when the gap between the extreme high and this candle's high is
                    // at least MinGap percent of the high. Example: high 100, extreme 101, MinGap
                    // 0.5 gives 1% and an arrow. A zero high divides by zero.
                    if (Math.Abs(CurrentState.IntraHigh - h) / h >= MinGap / 100.0)
                        arrow = -1;
                    CurrentState.DirLength = 0;
                    CurrentState.Direction = -1;
                    CurrentState.SAR = CurrentState.IntraHigh;
                    CurrentState.Step = IncS;
                    CurrentState.IntraLow = CurrentState.IntraHigh;
                }
                else if (CurrentState.DirLength >= 1 && CurrentState.SAR > CurrentState.CandleBack1.Low)
                    CurrentState.SAR = CurrentState.CandleBack1.Low;
                if (CurrentState.DirLength >= 2 && CurrentState.SAR > CurrentState.CandleBack2.Low)
                    CurrentState.SAR = CurrentState.CandleBack2.Low;
            }
            else if (CurrentState.Direction == -1)
            {
                double l = candle.Low;
                if (l < CurrentState.IntraLow)
                {
                    CurrentState.IntraLow = l;
                    CurrentState.Step = Math.Min(MaxS, CurrentState.Step + IncS);
                }
                // Mirror of the uptrend step. SAR falls a fraction Step of the gap toward the
                // extreme low. No zero check is needed, because the flip seeds SAR from IntraHigh.
                CurrentState.SAR = CurrentState.SAR - CurrentState.Step * (CurrentState.SAR - CurrentState.IntraLow);

                // A high above the SAR flips the trend to up. The arrow test divides by this
                // candle's low.
                if (CurrentState.SAR < candle.High)
                {
                    if (Math.Abs(CurrentState.IntraLow - l) / l >= MinGap / 100.0)
                        arrow = 1;
                    CurrentState.DirLength = 0;
                    CurrentState.Direction = 1;
                    CurrentState.SAR = CurrentState.IntraLow;
                    CurrentState.Step = IncS;
                    CurrentState.IntraHigh = CurrentState.IntraLow;
                }
                else if (CurrentState.DirLength >= 1 && CurrentState.SAR < CurrentState.CandleBack1.High)
                    CurrentState.SAR = CurrentState.CandleBack1.High;
                if (CurrentState.DirLength >= 2 && CurrentState.SAR < CurrentState.CandleBack2.High)
                    CurrentState.SAR = CurrentState.CandleBack2.High;
            }
            // Shift happens after the flip test. The clamps above therefore always see the candles
            // before the current one.
            CurrentState.DirLength += 1;
            CurrentState.CandleBack2 = CurrentState.CandleBack1;
            CurrentState.CandleBack1 = candle;

            // A recomputed bar at an existing series index overwrites its dot in place. xVal and
            // below are kept, so a flip on an unclosed bar does not change the dot's side.
            if (seriesIndex < dots.Count)
            {
                sarDot tmpsar = dots[seriesIndex];
                tmpsar.yVal = CurrentState.SAR;
                tmpsar.arrow = arrow;
                dots[seriesIndex] = tmpsar;
            }
            else
            {
                // Dots are appended in candle order. BinarySearch on xVal relies on the list
                // staying sorted by time.
                dots.Add(new sarDot(xCoord, CurrentState.SAR, CurrentState.Direction == -1 ? false : true, arrow));
            }
        }

        /// <summary>
        /// Index of the first dot at or after xMin, clamped to the last dot. Returns -1 on an empty
        /// list, which the callers' loops reject with index &gt;= 0.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            int first = dots.BinarySearch(new sarDot(xMin, 0, false, 0), new sarDotComparer());
            if (first < 0) first = ~first;
            if (first >= dots.Count) first = dots.Count - 1;
            return first;
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            if (dots == null || dots.Count == 0) return null;
            TraceValue[] trace = new TraceValue[2];

            // Binary search for XCoord in dots
            int index = dots.BinarySearch(new sarDot(XCoord, 0, false, 0), new sarDotComparer());
            if (index < 0)
            {
                // Didn't find exact point, take a neighbouring one if it is within 0.001 seconds
                index = Math.Min(~index, dots.Count - 1);

                // Dots within 0.001 of XCoord are treated as matches. If no neighbour is that
                // close, the insertion-point dot is returned anyway.
                if (Math.Abs(dots[index].xVal - XCoord) < 0.001)
                {
                    // Happens to be spot on
                }
                else if (index < dots.Count - 1 && Math.Abs(dots[index + 1].xVal - XCoord) < 0.001)
                    ++index;
                else if (index > 0 && Math.Abs(dots[index - 1].xVal - XCoord) < 0.001)
                    --index;
            }

            trace[0].value = dots[index].yVal;
            // Slot 1 carries the arrow as 1 up, -1 down or 0 none, matching the "Arrow" value
            // name.
            trace[1].value = dots[index].arrow;
            return trace;
        }

        private double prevxMin = 0, prevxMax = 0;
        private int prevFirst = 0, prevNumDots = 0;

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            int first = 0;
            int index = 0;
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;
            try
            {
                if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;
                if (dots == null) return false;

                double xMin = XAxis.Minimum, xMax = XAxis.Maximum;

                // Search again only when the visible range or dot count changed. Otherwise reuse
                // the cached first index.
                if (xMin != prevxMin || xMax != prevxMax || prevNumDots != dots.Count)
                    first = FindNewFirstPoint(xMin);
                else first = prevFirst;
                prevxMax = xMax; prevxMin = xMin; prevNumDots = dots.Count; prevFirst = first;

                // Dot size is a third of the candle width, kept within 2..9 pixels.
                int wd = Math.Max(Math.Min(CandleWidth / 3, 9), 2);
                Color colorBelow = Color.Empty, colorAbove = Color.Empty;
                if (UseColorHighlightBarsAndShapes)
                    colorBelow = SettingsSelectedColor;
                else
                    colorBelow = ParamValues[ID_DotColorBelow].ColorValue.GetColor(Parent.ColorSetID);
                int pwBelow = ParamValues[ID_DotColorBelow].ExtraIntValue;
                pwBelow = highlightwidth(pwBelow);
                if (Highlighted && Chart_IndSelectThickness)
                    pwBelow = pwBelow <= 2 ? 3 : (pwBelow * 3 / 2); 

                if (UseColorHighlightBarsAndShapes)
                    colorAbove = SettingsSelectedColor;
                else
                    colorAbove = ParamValues[ID_DotColorAbove].ColorValue.GetColor(Parent.ColorSetID);
                    int pwAbove = ParamValues[ID_DotColorAbove].ExtraIntValue;
                // An empty above-color falls back to the below-color and width, so both sides
                // match.
                if (colorAbove == Color.Empty)
                {
                    colorAbove = colorBelow;
                    pwAbove = pwBelow;
                }
                pwAbove = highlightwidth(pwAbove);
                if (Highlighted && Chart_IndSelectThickness)
                    pwAbove = pwAbove <= 2 ? 3 : (pwAbove * 3 / 2);

                Color upArrow = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_UpArrow].ColorValue.GetColor(Parent.ColorSetID);
                Color dnArrow = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_DnArrow].ColorValue.GetColor(Parent.ColorSetID);

                index = Math.Max(first, 0);
                int prevxpos = -10;
                while (index >= 0 && index < dots.Count && dots[index].xVal <= xMax)
                {
                    int x = XAxis.CalcXPosValue(dots[index].xVal);
                    int y = YAxis.CalcYPosValue(ShouldInvert ? -dots[index].yVal : dots[index].yVal);
                    int sz = wd < 3 ? 4 : wd + 1;
                    int pw = pwBelow;
                    // Several dots on the same pixel column draw only one square. Arrows are still
                    // drawn for each.
                    if (x != prevxpos)
                    {
                        pw = dots[index].below ? pwBelow : pwAbove;
                        DrawSquare(g, dots[index].below ? colorBelow : colorAbove, x, y, wd, pw);
                        DetectRects.Add(new Rectangle(x - sz / 2 - pw, y - sz / 2 - pw, sz + pw * 2, sz + pw * 2));
                    }
                    prevxpos = x;
                    // Arrow size grows with the pen width, so arrows clear the thicker square
                    // outline.
                    sz += pw + 2;
                    if (dots[index].arrow == 1)
                    {
                        if (ShouldInvert)
                        {
                            DrawArrowDown(g, upArrow, x, y - wd - 1, sz, sz);
                            DetectRects.Add(new Rectangle(x - sz / 2, y - wd - 1, sz, sz));
                        }
                        else
                        {
                            DrawArrowUp(g, upArrow, x, y + wd + 1, sz, sz);
                            DetectRects.Add(new Rectangle(x - sz / 2, y + wd + 1, sz, sz));
                        }
                    }
                    else if (dots[index].arrow == -1)
                    {
                        if (ShouldInvert)
                        {
                            DrawArrowUp(g, dnArrow, x, y + wd + 1, sz, sz);
                            DetectRects.Add(new Rectangle(x - sz / 2, y + wd + 1, sz, sz));
                        }
                        else
                        {
                            DrawArrowDown(g, dnArrow, x, y - wd - 1, sz, sz);
                            // The down arrow's hit box sits above the dot, unlike the up arrow's
                            // box below it.
                            DetectRects.Add(new Rectangle(x-sz/2, y - wd - 1 - sz, sz, sz));
                        }
                    }
                    ++index;
                }

                // Reset the pen width shared through g after the thickened dots.
                g.Pen.Width = 1;
            }
            catch (Exception err)
            {
                MTErrorObj err1 = new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Low,
                    MTErrorObj.Actions.Log,
                    null, null, err,
                    string.Format("PSAR Draw: {0} | index={1}, dots.Count={2}",
                        err.Message, index, dots.Count));
                MTError.AddError(err1);
            }
            return false;
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            int first = 0;
            try
            {
                first = FindNewFirstPoint(xmin);
                while (first >= 0 && first < dots.Count && dots[first].xVal <= xmax)
                {
                    // Values are negated when the axis is inverted, matching the drawing code.
                    double val = ShouldInvert ? -dots[first].yVal : dots[first].yVal;
                    min = Math.Min(min, val);
                    max = Math.Max(max, val);
                    ++first;
                }
            }
            catch (Exception err)
            {
                // An index past the end is ignored quietly. Other errors are logged and rethrown.
                if (first >= dots.Count) return;
                MTErrorObj err1 = new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Low,
                    MTErrorObj.Actions.Log,
                    null, null, err,
                    string.Format("PSAR.GetMinMaxY: {0} | index={1}, dots.Count={2}",
                        err.Message, first, dots.Count));
                MTError.AddError(err1);
                throw;
            }
        }

        /// <summary>
        /// Recalculate the specified Series from the list of candles, without creating new Series or DataPoints.
        /// </summary>
        /// <param name="candles">A list of candles.</param>
        /// <param name="interval">The interval of the chart (in min?).</param>
        /// <param name="series">The collection of this Indicator's Series.</param>
        /// <param name="FullRecalc">If true, Clear and set all values from scratch.</param>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // The last dot's SAR is the live value. Its color id tells the display which side's
            // color param applies.
            ValueToShow[0] = dots.Count > 0 ? dots[dots.Count - 1].yVal : 0;
            ColorForValueToShow[0] = dots.Count > 0 ? (dots[dots.Count - 1].below ? ID_DotColorBelow : ID_DotColorAbove) : 0;
        }

        // SAR VARIABLES AND METHODS
        private struct State
        {
            /// <summary>
            /// SAR, extreme high or low of the current run, trend (+1 up, -1 down), acceleration
            /// Step, run length in candles, and the two previous candles used for clamping.
            /// </summary>
            public double SAR, IntraHigh, IntraLow;
            public int Direction;
            public double Step;
            public int DirLength;
            public ChartCandle CandleBack1, CandleBack2;
        }

    }
}
