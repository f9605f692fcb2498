/*
 * Tracks a trailing stop-and-reverse level. Upward the level is fed by highs, downward by lows,
 * and its step grows each time a new extreme is made, up to a maximum. When price crosses the
 * level, the direction flips and the step resets. Each candle adds or updates one sarDot in the
 * dots list, which is kept in x order. GetTraceValues and GetMinMaxY read that list through a
 * binary search, and DrawCustomAfterSeries paints it directly as squares, with arrows at
 * qualifying reversals, instead of using chart series. CurrentState holds the running level,
 * extremes, direction and step, and SetValues must run before ClearState because ClearState seeds
 * the step from IncS.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using Steema.TeeChart;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_SelmezoSAR : Indicator
    {
        #region Private Definitions
        //Params
        public const int ID_Increment = 1;
        public const int ID_Maximum = 2;
        public const int ID_MinGapPercent = 3;
        public const int ID_DotColor = 100200;
        public const int ID_UpArrow = 100201;
        public const int ID_DnArrow = 100202;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader fh = new IndFileHeader();
                fh.ID = "SelmezoSAR";
                fh.Name = "Selmezo SAR";
                fh.ShortName = "MSAR";
                fh.CompiledType = typeof(Ind_SelmezoSAR);
                fh.Version = new System.Version(1, 0, 0, 0);
                fh.ValueNames = new List<string>() { "Dot", "Arrow" };
                return fh;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }
        #endregion
        public Ind_SelmezoSAR()
        {
            IndParamCollection newParams = new IndParamCollection();
            // Increment is added to the step on each new extreme, Maximum caps the step, and Min.
            // Gap % sets how far the flip candle must be from the old extreme before an arrow is
            // shown.
            newParams.Add(IndParamDef.NewFloatSpinParam(ID_Increment, "Increment", 0.001, 1.0, 0.02, 0.01, "1.00"));
            newParams.Add(IndParamDef.NewFloatSpinParam(ID_Maximum, "Maximum", 0.001, 2.0, 0.2, 0.01, "1.00"));
            newParams.Add(IndParamDef.NewFloatSpinParam(ID_MinGapPercent, "Min. Gap %", 0, 100, 0.5, 0.1, "100.0", false));
            newParams.Add(IndParamDef.NewColorThicknessParam(ID_DotColor, "Dots"));
            newParams.Add(IndParamDef.NewColorParam(ID_UpArrow, "Up Arrow", (MTColor)Color.Lime));
            newParams.Add(IndParamDef.NewColorParam(ID_DnArrow, "Down Arrow", (MTColor)Color.Red));
            ParamDefinitions = newParams;
            // With this flag set, the drawing code can switch the dots and arrows to the selection
            // colour through UseColorHighlightBarsAndShapes.
            HighlightFlag_ColorBarsAndShapes = true;
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^1MSAR({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            return string.Format("{0},{1}", ParamValues[ID_Increment].FloatValue.ToString("#0.0##", culture), ParamValues[ID_Maximum].FloatValue.ToString("#0.0##", culture));
        }

        protected override void SetValues()
        {
            // Caches the three parameters as plain fields so the per-candle code does not look
            // them up each time.
            IncS = ParamValues[ID_Increment].FloatValue;
            MaxS = ParamValues[ID_Maximum].FloatValue;
            MinGap = ParamValues[ID_MinGapPercent].FloatValue;
        }

        public override void ClearState()
        {
            // Starts from a zeroed state in the buy direction with the step at one increment, and
            // empties the dot list so a rebuild starts from scratch.
            CurrentState = new State();
            CurrentState.Step = IncS;
            CurrentState.Direction = 1; //Start with buy
            dots.Clear();
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Struct, so SaveState and RestoreState copy all fields by assignment. CandleBack1 and
        /// CandleBack2 hold the last two candles, newest first.
        /// </summary>
        private struct State
        {
            public double SAR;
            public double IntraHigh;
            public double IntraLow;
            public int Direction;
            public double Step;
            public int DirLength;
            public ChartCandle CandleBack1;
            public ChartCandle CandleBack2;
        };
        State SavedState, CurrentState;

        //Points on chart, sorted by xVal
        private List<sarDot> dots = new List<sarDot>();

        /// <summary>
        /// One plotted point: x coordinate, SAR level, and arrow code (1 for up, -1 for down, 0 for
        /// none).
        /// </summary>
        struct sarDot
        {
            public double xVal;
            public double yVal;
            public int arrow;
            public sarDot(double _xval, double _yval, int _arrow)
            {
                xVal = _xval; yVal = _yval;
                arrow = _arrow;
            }
        };

        /// <summary>
        /// Orders dots by x only, which lets List.BinarySearch find a dot from an x coordinate
        /// alone.
        /// </summary>
        class sarDotComparer : IComparer<sarDot>
        {
            public int Compare(sarDot left, sarDot right)
            {
                return left.xVal.CompareTo(right.xVal);
            }
        }
        private double IncS = 0, MaxS = 0, MinGap = 0;


        /// <summary>
        /// No warm-up history is requested; the indicator starts from its reset state on the first
        /// candle.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // An empty dot list during a full recalculation marks the first candle of a rebuild,
            // so the state is reset before it is processed.
            if (FullRecalc && dots.Count == 0)
            {   //when rebuild, recalc dots
                ClearState();
            }

            // Stays 0 unless this candle triggers a reversal that passes the minimum gap test.
            int arrow = 0; //-1: sell, 1: buy

            //Start
            if (CurrentState.Direction == 1) //Buy
            {
                // Upward phase: only the candle high is used. A new high raises IntraHigh and
                // grows the step.
                double _high = candle.High;
                if (_high > CurrentState.IntraHigh)
                {
                    CurrentState.IntraHigh = _high;
                    // With increment 0.02 and maximum 0.2 the step goes 0.02, 0.04, 0.06 and so
                    // on, and stops at 0.2 after enough new highs.
                    CurrentState.Step = Math.Min(MaxS, CurrentState.Step + IncS);
                }
                // New SAR
                if (CurrentState.SAR == 0)
                    CurrentState.SAR = CurrentState.IntraHigh;
                // The level moves by the current step times the distance between this high and the
                // low extreme kept from the previous phase.
                CurrentState.SAR = CurrentState.SAR + CurrentState.Step * (_high - CurrentState.IntraLow);
                // Once the level rises above the candle high, the direction flips to sell. The
                // level restarts at the recorded high extreme, the step resets to one increment,
                // and the low extreme starts at this candle's high.
                if (CurrentState.SAR > _high)
                {
                    // The arrow is shown only if the old high extreme is far enough from this
                    // high. For example, with a gap of 0.5%, an extreme of 101 and a high of 100
                    // give 1/100 = 0.01 ≥ 0.005, so a sell arrow (-1) is set.
                    if (Math.Abs(CurrentState.IntraHigh - _high) / _high >= MinGap / 100) arrow = -1;    //Check min gap
                    CurrentState.DirLength = 0;   //reset length
                    CurrentState.Direction = -1;  //Need to sell
                    CurrentState.SAR = CurrentState.IntraHigh;
                    CurrentState.Step = IncS;
                    CurrentState.IntraLow = _high;
                }
            }
            else if (CurrentState.Direction == -1) //Sell
            {
                // Downward phase mirrors the upward one: a new low lowers IntraLow and grows the
                // step, and the level moves by the step times (low - IntraHigh).
                double _low = candle.Low;
                if (_low < CurrentState.IntraLow)
                {
                    CurrentState.IntraLow = _low;
                    CurrentState.Step = Math.Min(MaxS, CurrentState.Step + IncS);
                }
                // New SAR
                CurrentState.SAR = CurrentState.SAR + CurrentState.Step * (_low - CurrentState.IntraHigh);
                // The level falling below the candle low flips back to buy. The level restarts at
                // the low extreme, the step resets, and IntraHigh starts at this low. The buy
                // arrow (1) uses the same relative gap test against the low.
                if (CurrentState.SAR < _low)
                {
                    if (Math.Abs(CurrentState.IntraLow - _low) / _low >= MinGap / 100) arrow = 1;
                    CurrentState.DirLength = 0;   //reset length
                    CurrentState.Direction = 1;  //Need to buy
                    CurrentState.SAR = CurrentState.IntraLow;
                    CurrentState.Step = IncS;
                    CurrentState.IntraHigh = _low;
                }
            }

            // Counts candles since the last flip; it was reset to 0 on a flip, so the flip candle
            // itself counts as 1.
            CurrentState.DirLength++;
            CurrentState.CandleBack2 = CurrentState.CandleBack1;
            CurrentState.CandleBack1 = candle;

            //Place it on chart
            if (seriesIndex < dots.Count)
            {
                // A dot already exists at this index, so only its level and arrow are replaced and
                // its x stays the same; this keeps the list sorted during incremental updates.
                sarDot eDot = dots[seriesIndex];
                eDot.yVal = CurrentState.SAR;
                eDot.arrow = arrow;
                dots[seriesIndex] = eDot;
            }
            else
            {
                // New candles are appended at the end, which keeps dots in rising x order as long
                // as candles arrive in time order.
                dots.Add(new sarDot(xCoord, CurrentState.SAR, arrow));
            }
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            {
                // Returns two values per point: the SAR level first and the arrow code second,
                // matching the header's value names.
                if (dots == null || dots.Count == 0) return null;
                TraceValue[] ret = new TraceValue[2];
                int iResult = dots.BinarySearch(new sarDot(XCoord, 0, 0), new sarDotComparer());
                if (iResult < 0)
                {
                    // On a miss, ~iResult is the insertion index, clamped to the last dot. A
                    // neighbour within 0.001 of the requested x is preferred; failing that, the
                    // dot at the insertion index is used.
                    iResult = Math.Min(~iResult, dots.Count - 1);
                    if (Math.Abs(dots[iResult].xVal - XCoord) < 0.001)
                    {
                    }
                    else if (iResult < dots.Count - 1 && Math.Abs(dots[iResult + 1].xVal - XCoord) < 0.001)
                        iResult++;
                    else if (iResult > 0 && Math.Abs(dots[iResult - 1].xVal - XCoord) < 0.001)
                        iResult--;
                }
                ret[0].value = dots[iResult].yVal;
                ret[1].value = dots[iResult].arrow;
                return ret;
            }
        }

        /// <summary>
        /// Cache of the last visible x range, the dot count and the first visible index, so redraws
        /// with an unchanged view skip the binary search.
        /// </summary>
        double prevxMin = 0, prevxMax = 0;
        int prevFirst = 0, prevNumDots = 0;
        /// <summary>
        /// Returns the index of the first dot with x ≥ xMin, or the last index when every dot is
        /// left of xMin. On an empty list it returns -1, which both callers guard against.
        /// </summary>
        private int FindNewFirstPoint(double xMin)
        {
            int iResult = dots.BinarySearch(new sarDot(xMin, 0, 0), new sarDotComparer());
            if (iResult < 0)
                iResult = ~iResult;
            if (!(iResult < dots.Count)) iResult = dots.Count - 1;
            return iResult;
        }

        public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
        {
            int _first = 0;
            int i = 0;
            // Hit-test rectangles are rebuilt from scratch on every paint, one for each square and
            // arrow drawn.
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;
            try
            {

                if (ParamValues[100001].BooleanValue ||
                    ParamValues[100006].BooleanValue
                    ) return false;
                if (dots == null) return false;

                double xmin = XAxis.Minimum;
                double xmax = XAxis.Maximum;
                // The search is repeated only when the axis range or the number of dots has
                // changed since the last paint.
                if (!(xmin == prevxMin && xmax == prevxMax && prevNumDots == dots.Count)) _first = FindNewFirstPoint(xmin);
                else _first = prevFirst;
                prevxMax = xmax; prevxMin = xmin;
                prevNumDots = dots.Count;
                prevFirst = _first;

                // Dot size is a third of the candle width, clamped to 2..9 pixels: width 12 gives
                // 4, width 30 gives 9, width 3 gives 2.
                int sizeSAR = Math.Max(Math.Min(CandleWidth / 3, 9), 2);
                Color dotColor = (UseColorHighlightBarsAndShapes) ? SettingsSelectedColor :
                    ParamValues[ID_DotColor].ColorValue.GetColor(Parent.ColorSetID);
                // An outline thickness of 0 in the parameter is treated as 1.
                int sizeDotThick = (ParamValues[ID_DotColor].ExtraIntValue == 0) ? 1 : ParamValues[ID_DotColor].ExtraIntValue;
                // When highlighted with selection thickness on, thin outlines become 3 and thicker
                // ones grow by half, so 4 becomes 6.
                if (Highlighted && Indicator.Chart_IndSelectThickness) sizeDotThick = (sizeDotThick <= 2) ? 3 : sizeDotThick * 3 / 2;
                Color arrowUpColor = (UseColorHighlightBarsAndShapes) ? SettingsSelectedColor :
                    ParamValues[ID_UpArrow].ColorValue.GetColor(Parent.ColorSetID);
                Color arrowDownColor = (UseColorHighlightBarsAndShapes) ? SettingsSelectedColor :
                    ParamValues[ID_DnArrow].ColorValue.GetColor(Parent.ColorSetID);

                // Walks from the first visible dot to the last dot whose x is within the axis
                // maximum.
                i = Math.Max(_first, 0);
                int prevDraw = -10;
                while (i < dots.Count && dots[i].xVal <= xmax)
                {
                    int sizeUadj = (sizeSAR < 3) ? 4 : sizeSAR + 1;
                    int xPos = XAxis.CalcXPosValue(dots[i].xVal);// calcXpos
                    int yPos = YAxis.CalcYPosValue(ShouldInvert ? -dots[i].yVal : dots[i].yVal);
                    // When several dots map to the same pixel column, only the first square is
                    // drawn, but arrows are still checked for every dot.
                    if (prevDraw != xPos)
                    {
                        DrawSquare(g, dotColor, xPos, yPos, sizeSAR, sizeDotThick);
                        DetectRects.Add(new Rectangle(xPos - sizeUadj / 2 - sizeDotThick, yPos - sizeUadj / 2 - sizeDotThick, sizeUadj + sizeDotThick * 2, sizeUadj + sizeDotThick * 2));
                    }
                    prevDraw = xPos;

                    sizeUadj += sizeDotThick + 2;
                    try
                    {
                        // Screen y grows downward, so a buy arrow is drawn below the dot (yPos +
                        // size) and a sell arrow above it. With an inverted axis, y values are
                        // negated and the arrow shapes swap.
                        if (dots[i].arrow == 1)
                        {
                            if (ShouldInvert)
                            {
                                DrawArrowDown(g, arrowUpColor, xPos, yPos - sizeSAR - 1, sizeUadj, sizeUadj);
                                DetectRects.Add(new Rectangle(xPos - sizeUadj / 2, yPos - sizeSAR - 1, sizeUadj, sizeUadj));
                            }
                            else
                            {
                                DrawArrowUp(g, arrowUpColor, xPos, yPos + sizeSAR + 1, sizeUadj, sizeUadj);
                                DetectRects.Add(new Rectangle(xPos - sizeUadj / 2, yPos + sizeSAR + 1, sizeUadj, sizeUadj));
                            }
                        }
                        else if (dots[i].arrow == -1)
                        {
                            if (ShouldInvert)
                            {
                                DrawArrowUp(g, arrowDownColor, xPos, yPos + sizeSAR + 1, sizeUadj, sizeUadj);
                                DetectRects.Add(new Rectangle(xPos - sizeUadj / 2, yPos + sizeSAR + 1, sizeUadj, sizeUadj));
                            }
                            else
                            {
                                DrawArrowDown(g, arrowDownColor, xPos, yPos - sizeSAR - 1, sizeUadj, sizeUadj);
                                DetectRects.Add(new Rectangle(xPos - sizeUadj / 2, yPos - sizeSAR - 1 - sizeUadj, sizeUadj, sizeUadj));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //bulk detectrects probably out of synch
                        var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, string.Format("MSAR Draw: {0} | index={1}, dots.Count={2}", ex.Message, i, dots.Count));
                        // A failure on one dot is logged and the loop moves on to the next dot
                        // rather than abandoning the paint.
                        MTError.AddError(err);
                    }

                    i++;
                }
                g.Pen.Width = 1;
            }
            catch (Exception ex)
            {
                //Detectrects probably out of synch
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, string.Format("MSAR Draw: {0} | index={1}, dots.Count={2}", ex.Message, i, dots.Count));
                MTError.AddError(err);
            }
            // Always returns false, both after a full paint and after an early exit.
            return false;
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Widens min and max with every dot level between xmin and xmax, negated when the axis
            // is inverted. On an exception it retries the scan once, and rethrows on the second
            // failure.
            bool hasTried = false;
            while (true)
            {
                try
                {
                    int _first = FindNewFirstPoint(xmin);
                    int i = _first;
                    // The i ≥ 0 check covers the -1 returned for an empty list.
                    while (i >= 0 && i < dots.Count && dots[i].xVal <= xmax)
                    {
                        double yVal = ShouldInvert ? -dots[i].yVal : dots[i].yVal;
                        min = Math.Min(min, yVal);
                        max = Math.Max(max, yVal);

                        i++;
                    }
                }
                catch (Exception ex)
                {
                    if (!hasTried)
                    {
                        hasTried = true;
                        continue;
                    }
                    // ExceptionDispatchInfo rethrows the second failure with its original stack
                    // trace.
                    var ed2 = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                    ed2.Throw();
                }
                break;
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // After recalculation the displayed value is the level of the newest dot, or 0 when
            // there are none, paired with the dot colour parameter ID.
            if (dots.Count > 0)
                ValueToShow[0] = dots[dots.Count - 1].yVal;
            else ValueToShow[0] = 0;

            ColorForValueToShow[0] = ID_DotColor;
        }
    }
}
