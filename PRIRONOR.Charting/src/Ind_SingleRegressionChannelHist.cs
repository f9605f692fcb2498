/*
 * Fits a least-squares line through the last period candles of a chosen price and draws it with an
 * upper and a lower band offset by width times the RMS of the residuals. Each DoCalcAndPlaceValue
 * call pushes the previously held candle's x, y, x² and xy into FIFO queues, holds back the new
 * candle, and marks the fit dirty. DoLineRecalc turns the queue totals into slope B, intercept A
 * and band offset RCOff. The drawing, tracing and axis-range methods call it lazily when the fit
 * is dirty. SaveState and RestoreState copy the queues and the State struct to and from their
 * Saved twins, so a pass can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.ExceptionServices;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Globalization;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_SingleRegressionChannelHist : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Width = 2;
        public const int ID_BasedOn = 3;
        /// <summary>
        /// These IDs are also stored in ColorForValueToShow, so each shown value points back to its
        /// line's color-style setting.
        /// </summary>
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickMid = 100202;

        /// <summary>
        /// CurrentState carries the held-back candle and the last fitted A, B and RCOff. Being a
        /// struct, assigning it to SavedState copies every field, so snapshots are by value.
        /// </summary>
        State SavedState, CurrentState;
        const double sub = 60000000000000.0;
        /// <summary>
        /// Coords keeps raw chart x values for placing pixels and bounding traces. SumX through
        /// SumXY keep per-candle adjusted x, y, x² and xy. Each queue's Sum is the window total
        /// used in the fit, and SumX and SumY are also read element by element for the residuals.
        /// </summary>
        public FIFOQueue Coords;
        public FIFOQueue SumX;
        public FIFOQueue SumY;
        public FIFOQueue SumXX;
        public FIFOQueue SumXY;

        /// <summary>
        /// Written only by SaveState and read back only by RestoreState.
        /// </summary>
        public FIFOQueue SavedCoords;
        public FIFOQueue SavedSumX;
        public FIFOQueue SavedSumY;
        public FIFOQueue SavedSumXX;
        public FIFOQueue SavedSumXY;
        int period;
        double width;
        int basedon;
        /// <summary>
        /// Outputs of DoLineRecalc: the line y = B·x + A in adjusted x units, the band half-height
        /// RCOff, and the line's y at its left and right adjusted x ends.
        /// </summary>
        double A, B, RCOff, valLeft, valRight, leftX, rightX;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "SingleRegChannelHist";
                result.Name = "Single Regression Channel";
                result.ShortName = "SRC";
                result.CompiledType = typeof(Ind_SingleRegressionChannelHist);
                result.Version = new Version(1, 0, 0, 0);
                result.Description = "Single Regression Channel - calculates a regression channel line for the period and shows the channel on it based on standard deviation.";
                // The order Middle, Upper, Lower matches ValueToShow indices 0, 1 and 2 set in
                // Recalculate.
                result.ValueNames = new List<string>(new string[] { "Middle", "Upper", "Lower" });
                return result;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnlyOnMain;
            }
        }

        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.HistOnly;
            }
        }

        public Ind_SingleRegressionChannelHist()
        {
            IndParamCollection paramDefs = new IndParamCollection();
            // Period also sets the capacity of every FIFO queue created in ClearState. Width is
            // the multiplier applied to the residual RMS in DoLineRecalc.
            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 2147483647, 50, 1));
            paramDefs.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0.1D, 15, 2, 0.1));
            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMid, "Mid Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Upper Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Lower Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = paramDefs;

            // One shown value per channel line, filled from the right end of the channel in
            // Recalculate.
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        }

        public override string LongNameWithParams
        {
            get
            {
                // With period 50 and width 2 this gives "Single Regression Channel(50,2)".
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^^SRC({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture == null ? CultureInfo.CurrentCulture : culture;

            const string format = "##0.##";

            // Width uses the format ##0.## with the given culture, so 2 prints as 2 and 2.5 as
            // 2.5. The Based On choice is not included.
            return string.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Width].FloatValue.ToString(format, culture));
        }

        protected override void SetValues()
        {
            // ClearState sizes its queues from period, so these fields must be set before it runs.
            period = ParamValues[ID_Period].IntValue;
            width = ParamValues[ID_Width].FloatValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
        }

        public override void ClearState()
        {
            // Fresh queues discard any window built under earlier parameters, and all ten share
            // the capacity period.
            SumX = new FIFOQueue(period);
            SumY = new FIFOQueue(period);
            SumXX = new FIFOQueue(period);
            SumXY = new FIFOQueue(period);
            Coords = new FIFOQueue(period);

            SavedSumX = new FIFOQueue(period);
            SavedSumY = new FIFOQueue(period);
            SavedSumXX = new FIFOQueue(period);
            SavedSumXY = new FIFOQueue(period);
            SavedCoords = new FIFOQueue(period);

            // -1 marks that no candle is held back yet, so the next DoCalcAndPlaceValue skips
            // adding to the queues.
            CurrentState.prevX = -1.0;
            CurrentState.prevY = -1.0;
        }

        protected override void RestoreState()
        {
            // Copies each saved queue back into its live queue and overwrites CurrentState,
            // undoing the candles added since the last SaveState.
            SavedSumX.CopyTo(SumX);
            SavedSumY.CopyTo(SumY);
            SavedSumXX.CopyTo(SumXX);
            SavedSumXY.CopyTo(SumXY);
            SavedCoords.CopyTo(Coords);

            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            // Must mirror RestoreState field for field; a queue left out here would not roll back.
            SumX.CopyTo(SavedSumX);
            SumY.CopyTo(SavedSumY);
            SumXX.CopyTo(SavedSumXX);
            SumXY.CopyTo(SavedSumXY);
            Coords.CopyTo(SavedCoords);

            SavedState = CurrentState;
        }

        /// <summary>
        /// 0.0 doubles as "not yet anchored": DoCalcAndPlaceValue takes the x and interval of the
        /// next candle it sees, and Recalculate clears the value on a full recalc.
        /// </summary>
        double InitX = 0.0; // date of first in chart
        double Inter = 1.0; // interval

        // keeps calculated doubles nice values for regression
        private double Adjust(double x)
        {
            // Maps a chart x onto a candle index counted from the first candle. With InitX 1000
            // and Inter 10, x 1030 becomes 3, so squares and products in the sums stay small.
            return (x - InitX) / Inter;
        }

        public override int BarsNeededForAccurateValue()
        {
            // The fit needs a full window of period candles.
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Anchors adjusted x on the first candle after construction or after a full recalc.
            if (InitX == 0.0)
            {
                InitX = xCoord;
                Inter = interval;
            }

            // the set is the PREVIOUS candle
            if (CurrentState.prevX > -1)
            {
                // Pushes the held-back candle's terms. Coords gets the raw x, while the sums use
                // adjusted x.
                Coords.Add(CurrentState.prevCoord);
                SumX.Add(CurrentState.prevX);
                SumY.Add(CurrentState.prevY);
                SumXX.Add(CurrentState.prevX * CurrentState.prevX);
                SumXY.Add(CurrentState.prevX * CurrentState.prevY);
            }

            // current are saved here
            CurrentState.prevX = Adjust(xCoord);
            CurrentState.prevY = GetCandleValue(candle, basedon);
            CurrentState.prevCoord = xCoord;

            // Invalidates the fit, so the next draw, trace or range query recomputes it.
            dirty = true;
        }

        /// <summary>
        /// Starts true so the first reader runs DoLineRecalc. It is cleared only when DoLineRecalc
        /// reaches its end, not on its early returns.
        /// </summary>
        bool dirty = true;

        // do the regression calculation based on the running sums we're keeping
        private void DoLineRecalc()
        {
            // we are called before DoCalcAndPlaceValue for the _next_ candle
            // so Count is still one less than the number of candles to use

            if (SumX == null) return; // may be in FullRecalc

            // n counts the candles actually queued, which can be fewer than period early in the
            // data.
            int n = SumX.Count;
            if (n == 0) return;

            // Normal-equation denominator n·Σx² − (Σx)². It is zero when all x are equal, as with
            // n = 1, and then B is forced to 0 so A becomes the mean of y.
            double d = n * SumXX.Sum - SumX.Sum * SumX.Sum;

            // For points (0,1), (1,3) and (2,5): n = 3, Σx = 3, Σy = 9, Σx² = 5 and Σxy = 13. That
            // gives d = 6, B = (39 − 27)/6 = 2 and A = (9 − 6)/3 = 1.
            B = d == 0 ? 0.0 : (n * SumXY.Sum - SumX.Sum * SumY.Sum) / d;
            A = (SumY.Sum - B * SumX.Sum) / n;

            // to calculate standard deviation, first calc the square of the difference between each y and its
            // corresponding y on the channel line

            double sum = 0.0f;
            // Residuals use each stored x,y pair. In the example above every residual is 0, so
            // RCOff is 0.
            for (int i = 0; i < n; i++)
            {
                d = SumY[i] - (SumX[i] * B + A);
                sum += d * d;
            }

            // Dividing by n gives the population RMS of the residuals, which width scales into the
            // band half-height.
            RCOff = width * Math.Sqrt(sum / n);

            // The line spans from the oldest fitted candle to the held-back newest one, both in
            // adjusted units.
            leftX = SumX.First;
            rightX = CurrentState.prevX;
            valLeft = leftX * B + A;
            valRight = rightX * B + A;

            // Kept in CurrentState so GetTraceValues reads values that SaveState and RestoreState
            // roll back together with the queues.
            CurrentState.B = B;
            CurrentState.A = A;
            CurrentState.RCOff = RCOff;

            dirty = false;
        }

        void ClipPixels(ref int X1, ref int Y1, ref int X2, ref int Y2, Rectangle R)
        {
            // A vertical segment has no slope, so it is left unclipped rather than dividing by
            // zero.
            if (X1 == X2) return;

            // first check to see if the entire line if out of vertical bounds
            // if so, move the X values way off the screen so that the line disappears
            // 400 is about as big as WebChart can get
            if (X1 > R.Right && X2 > R.Right)
            {
                X1 = X1 + 400;
                X2 = X2 + 400;
            }
            else if (X1 < R.Left && X2 < R.Left)
            {
                X1 = X1 - 400;
                X2 = X2 - 400;
            }
            else
            {
                // calculate the line in slope-intercept form (don't like the high slopes,
                // but this is quick).
                double m = (1.0 * Y2 - Y1) / (X2 - X1);
                double b = Y1 - X1 * m;

                // now clip
                if (X1 < R.Left)
                {
                    X1 = R.Left;
                    // For (−50,100) to (150,200) with R.Left 0: m = 0.5 and b = 125, so the left
                    // end becomes (0,125).
                    Y1 = Convert.ToInt32(m * R.Left + b);
                }
                if (X2 > R.Right)
                {
                    X2 = R.Right;
                    Y2 = Convert.ToInt32(m * R.Right + b);
                }
            }
        }

        public override PRIRONOR.Charting.Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            // Returns no traces when either boolean parameter 100001 or 100006 is set, except for
            // paint-bar requests.
            if (!ForPaintbar && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)) return null;

            if (dirty) DoLineRecalc();

            // slope-intercept form

            if (SumX == null || SumX.Count == 0) return null;

            // Values exist only between the oldest windowed candle and the held-back newest one.
            if (XCoord < Coords.First || XCoord > CurrentState.prevCoord) return null;

            List<Indicator.TraceValue> result = new List<Indicator.TraceValue>();

            ParVal Obj;
            Obj = ParamValues[ID_ColorThickMid];

            // The middle value is taken from the fitted line at the adjusted x. The next two
            // entries add and subtract RCOff, giving the order middle, upper, lower.
            double mval = Adjust(XCoord) * CurrentState.B + CurrentState.A;
            result.Add(new TraceValue(mval, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            Obj = ParamValues[ID_ColorThickTop];
            result.Add(new TraceValue(mval + CurrentState.RCOff, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            Obj = ParamValues[ID_ColorThickBot];
            result.Add(new TraceValue(mval - CurrentState.RCOff, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            return result.ToArray();
        }

        /// <summary>
        /// Pixel endpoints of a drawn, already clipped segment, kept for hit testing in Detect.
        /// </summary>
        struct Line
        {
            public int x1;
            public int y1;
            public int x2;
            public int y2;
            public Line(int _x1, int _y1, int _x2, int _y2)
            {
                x1 = _x1; y1 = _y1; x2 = _x2; y2 = _y2;
            }
        }

        /// <summary>
        /// Per-pass state: the held-back candle as adjusted x, value and raw x, plus the last
        /// fitted line and offset.
        /// </summary>
        struct State
        {
            public double prevX;
            public double prevY;
            public double prevCoord;
            public double B;
            public double A;
            public double RCOff;
        }

        public override bool Detect(Indicator.Layer layer, List<Series> series, int x, int y)
        {
            // Only the line layer can be hit.
            if (layer != Indicator.Layer.Line) return false;

            try
            {
                foreach (Line l in Lines)
                {
                    // A click counts only within the segment's x extent and within 9 pixels of the
                    // line.
                    if (x < l.x1 || x > l.x2) continue;

                    // A cheap bounding-band rejection before the exact distance call.
                    if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9) continue;

                    double n = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2, true);

                    if (n <= 9.0) return true;
                }

                return false;
            }
            catch
            {
                // Any failure during hit testing counts as a miss.
                return false;
            }
        }

        /// <summary>
        /// Refilled on each overlay draw with the middle, upper and lower segments, in that order.
        /// </summary>
        List<Line> Lines = new List<Line>();

        PointF[] P1 = new PointF[3], P2 = new PointF[3];

        public override void DrawCustomOnOverlay(Graphics g, Rectangle R)
        {
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;

            if (dirty) DoLineRecalc();

            if (SumX == null || SumX.Count == 0) return;

            // Cleared before drawing, so Detect tests only this paint's segments.
            Lines.Clear();

            int X1 = XAxis.CalcXPosValue(Coords.First);
            int Y1 = YAxis.CalcYPosValue(valLeft);
            int X2 = XAxis.CalcXPosValue(CurrentState.prevCoord);
            int Y2 = YAxis.CalcYPosValue(valRight);

            ParVal Obj;
            Obj = ParamValues[ID_ColorThickMid];

            // ClipPixels rewrites X1 and X2 by ref, so the unclipped pixels are kept to restart
            // each band from them.
            int _X1 = X1;
            int _X2 = X2;

            try
            {
                // The selection highlight color overrides the configured color. The pen width is
                // highlightwidth applied to the stored thickness.
                using (Pen P = new Pen(UseColorHighlight ? SettingsSelectedColor : Obj.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(Obj.ExtraIntValue)))
                {
                    // Values[2] of the color-style parameter supplies the dash style.
                    MTUtil.SetLineStyle(P, (DashStyle)(Obj.Values[2].Int));

                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(P, X1, Y1, X2, Y2);
                    Lines.Add(new Line(X1, Y1, X2, Y2));
                }

                X1 = _X1;
                X2 = _X2;
                // The bands shift valLeft and valRight by the constant RCOff, so they stay
                // parallel to the middle line.
                Y1 = YAxis.CalcYPosValue(valLeft + RCOff);
                Y2 = YAxis.CalcYPosValue(valRight + RCOff);

                Obj = ParamValues[ID_ColorThickTop];

                using (Pen P = new Pen(UseColorHighlight ? SettingsSelectedColor : Obj.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(Obj.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(P, (DashStyle)(Obj.Values[2].Int));

                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(P, X1, Y1, X2, Y2);
                    Lines.Add(new Line(X1, Y1, X2, Y2));
                }

                X1 = _X1;
                X2 = _X2;
                Y1 = YAxis.CalcYPosValue(valLeft - RCOff);
                Y2 = YAxis.CalcYPosValue(valRight - RCOff);

                Obj = ParamValues[ID_ColorThickBot];

                using (Pen P = new Pen(UseColorHighlight ? SettingsSelectedColor : Obj.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(Obj.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(P, (DashStyle)(Obj.Values[2].Int));

                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(P, X1, Y1, X2, Y2);
                    Lines.Add(new Line(X1, Y1, X2, Y2));
                }
            }
            catch (Exception ex)
            {
                // Logs both the current and the unclipped pixel values, then rethrows with the
                // original stack trace.
                string s = string.Format("ERROR-Ind_SingleRegressionChannelHist: X1={0}, Y1={1}, X2={2}, Y2={3}, XX1={4}, XX2={5}", X1, Y1, X2, Y2, _X1, _X2);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, s);
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Makes DoCalcAndPlaceValue re-anchor adjusted x on the first candle of the rebuilt
            // pass.
            if (FullRecalc) InitX = 0.0;

            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // Fits after the pass so the shown values reflect the latest window.
            DoLineRecalc();

            // Shown values are taken at the channel's right end. The color slots hold parameter
            // IDs, not colors.
            ValueToShow[0] = valRight;
            ColorForValueToShow[0] = ID_ColorThickMid;
            ValueToShow[1] = valRight + RCOff;
            ColorForValueToShow[1] = ID_ColorThickTop;
            ValueToShow[2] = valRight - RCOff;
            ColorForValueToShow[2] = ID_ColorThickBot;
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // With the pen hidden, each line is a filled 2-pixel bar. For R from top 0 to bottom
            // 20, the bars span 2–4, 16–18 and 9–11.
            g.Pen.Visible = false;

            ParVal Obj;
            int vert;

            vert = 2;

            Obj = ParamValues[ID_ColorThickTop];
            g.Brush.Color = Obj.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + vert, R.Right, R.Top + 2 + vert);

            Obj = ParamValues[ID_ColorThickBot];
            g.Brush.Color = Obj.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - vert, R.Right, R.Bottom - vert);

            Obj = ParamValues[ID_ColorThickMid];
            int mid = (R.Top + R.Bottom) / 2;
            g.Brush.Color = Obj.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, mid - 1, R.Right, mid + 1);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // When integer parameter 100002 is 0, the channel does not widen the axis range.
            if (ParamValues[100002].IntValue == 0) return;

            if (dirty) DoLineRecalc();

            // Clamps the view to the fitted span in adjusted units. Because the channel is
            // straight, its extremes lie at the span ends, so two evaluations suffice: span 0..49
            // with view −10..30 evaluates at 0 and 30.
            double _xmin = Adjust(xmin);
            if (_xmin < leftX) _xmin = leftX;

            double val;

            // Skipped when the view starts to the right of the line.
            if (_xmin <= rightX)
            {
                val = _xmin * B + A;
                min = Math.Min(val - RCOff, min);
                max = Math.Max(val + RCOff, max);
            }

            double _xmax = Adjust(xmax);
            if (_xmax > rightX) _xmax = rightX;

            if (_xmax >= leftX)
            {
                val = _xmax * B + A;
                min = Math.Min(val - RCOff, min);
                max = Math.Max(val + RCOff, max);
            }
        }
    }
}
