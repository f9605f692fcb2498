using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.ExceptionServices;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Globalization;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Splits the chart, counting back from the last candle, into blocks of Period candles and
    /// fits a least-squares line through each block, drawn with parallel lines Width standard
    /// deviations above and below, spanning only the bars of its block.
    /// </summary>
    [Serializable]
    public class Ind_RegressionChannels : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Width = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickMid = 100202;

        // The candles seen so far: chart x, x as a bar index (see Adjust) and value.
        List<double> Coords = new List<double>();
        List<double> Xs = new List<double>();
        List<double> Ys = new List<double>();
        // How many candles were stored when SaveState ran; RestoreState cuts the lists back to it.
        int SavedCount;
        int period;
        double width;
        int basedon;

        /// <summary>
        /// One fitted block: the line is A + B * x over leftX..rightX (bar indexes), drawn from
        /// leftCoord to rightCoord, with the outer lines RCOff above and below.
        /// </summary>
        struct Channel
        {
            public double leftCoord, rightCoord, leftX, rightX, A, B, RCOff;
        }

        // Oldest first; rebuilt by FitChannels after every recalc.
        List<Channel> Channels = new List<Channel>();

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "RegChannels";
                result.Name = "Regression Channels";
                result.ShortName = "RCs";
                result.CompiledType = typeof(Ind_RegressionChannels);
                result.Version = new Version(1, 0, 0, 0);
                result.Description = "Regression Channels - splits the chart into consecutive periods, counting back from the last bar, and shows a regression channel line for each period with the channel on it based on standard deviation.";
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
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public Ind_RegressionChannels()
        {
            IndParamCollection paramDefs = new IndParamCollection();
            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 2, 2147483647, 50, 1));
            paramDefs.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0.1D, 15, 2, 0.1));
            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMid, "Mid Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Upper Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Lower Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = paramDefs;

            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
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
                return string.Format("^^RCs({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture == null ? CultureInfo.CurrentCulture : culture;

            const string format = "##0.##";

            return string.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_Width].FloatValue.ToString(format, culture));
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            width = ParamValues[ID_Width].FloatValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
        }

        public override void ClearState()
        {
            Coords = new List<double>();
            Xs = new List<double>();
            Ys = new List<double>();
            Channels = new List<Channel>();
            SavedCount = 0;
        }

        protected override void RestoreState()
        {
            // Drops the candles stored after SaveState, i.e. the still-forming bar, which the
            // incremental pass then adds again.
            int n = Coords.Count - SavedCount;
            if (n > 0)
            {
                Coords.RemoveRange(SavedCount, n);
                Xs.RemoveRange(SavedCount, n);
                Ys.RemoveRange(SavedCount, n);
            }
        }

        protected override void SaveState()
        {
            SavedCount = Coords.Count;
        }

        double InitX = 0.0; // x of the first candle stored
        double Inter = 1.0; // interval

        // keeps calculated doubles nice values for regression
        private double Adjust(double x)
        {
            // Converts a chart x coordinate into a bar index relative to the first candle, e.g.
            // InitX=1000, Inter=10, x=1050 gives 5, which keeps the sums small enough to stay
            // precise.
            return (x - InitX) / Inter;
        }

        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Only real candles are counted, so each block holds Period candles.
            if (!onCandle) return;

            // InitX is taken from the first candle stored, so its bar index is 0.
            if (Coords.Count == 0)
            {
                InitX = xCoord;
                Inter = interval;
            }

            Coords.Add(xCoord);
            Xs.Add(Adjust(xCoord));
            Ys.Add(GetCandleValue(candle, basedon));
        }

        // Fits one channel through the stored candles first..last (inclusive).
        private Channel Fit(int first, int last)
        {
            int n = last - first + 1;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = first; i <= last; i++)
            {
                sx += Xs[i];
                sy += Ys[i];
                sxx += Xs[i] * Xs[i];
                sxy += Xs[i] * Ys[i];
            }

            // d is zero only when all x are equal, e.g. n=1, and then the slope is forced to zero
            // so A becomes the mean of y.
            double d = n * sxx - sx * sx;

            Channel c = new Channel();
            c.B = d == 0 ? 0.0 : (n * sxy - sx * sy) / d;
            c.A = (sy - c.B * sx) / n;

            // RCOff is Width times the population standard deviation of the residuals, e.g.
            // residuals 1,-1,1,-1 with Width 2 give 2*1=2.
            double sum = 0.0;
            for (int i = first; i <= last; i++)
            {
                double r = Ys[i] - (Xs[i] * c.B + c.A);
                sum += r * r;
            }
            c.RCOff = width * Math.Sqrt(sum / n);

            c.leftX = Xs[first];
            c.rightX = Xs[last];
            c.leftCoord = Coords[first];
            c.rightCoord = Coords[last];
            return c;
        }

        // Rebuilds the channels, counting blocks of Period candles back from the last candle, so
        // the latest channel is always a full one and only the oldest may be shorter.
        private void FitChannels()
        {
            List<Channel> result = new List<Channel>();
            for (int last = Coords.Count - 1; last >= 0; last -= period)
                result.Insert(0, Fit(Math.Max(0, last - period + 1), last));
            Channels = result;
        }

        // The channel whose span holds XCoord, or -1.
        private int FindChannel(double XCoord)
        {
            for (int i = Channels.Count - 1; i >= 0; i--)
                if (XCoord >= Channels[i].leftCoord && XCoord <= Channels[i].rightCoord)
                    return i;
            return -1;
        }

        void ClipPixels(ref int X1, ref int Y1, ref int X2, ref int Y2, Rectangle R)
        {
            // A vertical segment has no slope, so it is drawn unclipped.
            if (X1 == X2) return;

            // When both ends lie past the same edge, both are pushed 400 pixels further out so the
            // drawn line falls outside the visible area.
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
                // calculate the line in slope-intercept form, then clip to the rectangle's sides
                double m = (1.0 * Y2 - Y1) / (X2 - X1);
                double b = Y1 - X1 * m;

                if (X1 < R.Left)
                {
                    X1 = R.Left;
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
            // Parameters 100001 and 100006 suppress the trace values unless they are requested for
            // a paint bar.
            if (!ForPaintbar && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)) return null;

            // Outside every channel's span there is no channel value.
            int i = FindChannel(XCoord);
            if (i < 0) return null;
            Channel c = Channels[i];

            List<Indicator.TraceValue> result = new List<Indicator.TraceValue>();

            ParVal Obj;
            Obj = ParamValues[ID_ColorThickMid];

            double mval = Adjust(XCoord) * c.B + c.A;
            result.Add(new TraceValue(mval, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            Obj = ParamValues[ID_ColorThickTop];
            result.Add(new TraceValue(mval + c.RCOff, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            Obj = ParamValues[ID_ColorThickBot];
            result.Add(new TraceValue(mval - c.RCOff, IsForScan ? Color.Black : Obj.ColorValue.GetColor(Parent.ColorSetID)));

            return result.ToArray();
        }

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

        public override bool Detect(Indicator.Layer layer, List<Series> series, int x, int y)
        {
            if (layer != Indicator.Layer.Line) return false;

            try
            {
                foreach (Line l in Lines)
                {
                    // A click counts only within the segment's x extent and within 9 pixels of the
                    // line.
                    if (x < l.x1 || x > l.x2) continue;

                    if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9) continue;

                    double n = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2, true);

                    if (n <= 9.0) return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        List<Line> Lines = new List<Line>();

        // Draws one line of channel c, offset from the mid line, with the pen of parameter id.
        private void DrawChannelLine(Graphics g, Rectangle R, Channel c, double offset, int id)
        {
            int X1 = XAxis.CalcXPosValue(c.leftCoord);
            int Y1 = YAxis.CalcYPosValue(c.leftX * c.B + c.A + offset);
            int X2 = XAxis.CalcXPosValue(c.rightCoord);
            int Y2 = YAxis.CalcYPosValue(c.rightX * c.B + c.A + offset);

            ParVal Obj = ParamValues[id];

            using (Pen P = new Pen(UseColorHighlight ? SettingsSelectedColor : Obj.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(Obj.ExtraIntValue)))
            {
                MTUtil.SetLineStyle(P, (DashStyle)(Obj.Values[2].Int));

                ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                g.DrawLine(P, X1, Y1, X2, Y2);
                Lines.Add(new Line(X1, Y1, X2, Y2));
            }
        }

        public override void DrawCustomOnOverlay(Graphics g, Rectangle R)
        {
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;

            // Hit-test segments are rebuilt on each paint, so Detect uses the last drawn
            // positions.
            Lines.Clear();

            foreach (Channel c in Channels)
            {
                // Channels wholly off the visible x range are not drawn.
                if (c.rightCoord < XAxis.Minimum || c.leftCoord > XAxis.Maximum) continue;

                try
                {
                    DrawChannelLine(g, R, c, 0, ID_ColorThickMid);
                    DrawChannelLine(g, R, c, c.RCOff, ID_ColorThickTop);
                    DrawChannelLine(g, R, c, -c.RCOff, ID_ColorThickBot);
                }
                catch (Exception ex)
                {
                    string s = string.Format("ERROR-Ind_RegressionChannels: left={0}, right={1}", c.leftCoord, c.rightCoord);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, s);
                    // The error is logged and then rethrown with its original stack trace.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            FitChannels();

            // Readouts are the values at the right end of the latest channel.
            if (Channels.Count > 0)
            {
                Channel c = Channels[Channels.Count - 1];
                double valRight = c.rightX * c.B + c.A;
                ValueToShow[0] = valRight;
                ValueToShow[1] = valRight + c.RCOff;
                ValueToShow[2] = valRight - c.RCOff;
            }
            ColorForValueToShow[0] = ID_ColorThickMid;
            ColorForValueToShow[1] = ID_ColorThickTop;
            ColorForValueToShow[2] = ID_ColorThickBot;
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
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
            // When parameter 100002 is zero the channels do not widen the axis range.
            if (ParamValues[100002].IntValue == 0) return;

            double _xmin = Adjust(xmin), _xmax = Adjust(xmax);

            foreach (Channel c in Channels)
            {
                // Each channel's span is clamped to the visible x range; the lines being
                // straight, the clamped ends give the extremes.
                double left = Math.Max(_xmin, c.leftX), right = Math.Min(_xmax, c.rightX);
                if (left > right) continue;

                double val = left * c.B + c.A;
                min = Math.Min(val - c.RCOff, min);
                max = Math.Max(val + c.RCOff, max);

                val = right * c.B + c.A;
                min = Math.Min(val - c.RCOff, min);
                max = Math.Max(val + c.RCOff, max);
            }
        }
    }
}
