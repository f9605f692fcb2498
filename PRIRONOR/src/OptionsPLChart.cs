/*
 * Draws option P&L curves into a cached bitmap over a price axis, with one curve per option line.
 * OptionsPLChart owns the shared price list XP, the value range and the plot rectangle. Each
 * OptionPLSeries holds only P&L values indexed like XP and maps them to pixels through the chart.
 * XMin/XMax and YMin/YMax must be set first, for example by SetMinMax. Draw then sizes margins and
 * bitmap, paints the background, and draws the X grid, the Y grid (which reuses the label height
 * the X grid measured) and every series, with X labels recorded in XLabels.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace PRIRONOR
{
    // Series that are displayed
    class OptionPLSeries
    {
        /// <summary>
        /// The line definition supplies color, thickness and dash style; LineNumber is only stored
        /// here.
        /// </summary>
        public OptLineDefinition Line;          // each band has a single line
        public int LineNumber;                  // which line are we?
        public Pen LinePen = null;
        /// <summary>
        /// One P&amp;L value per entry of the chart's XP at the same index.
        /// </summary>
        public List<double> YP = new List<double>();            // P&L values

        public OptionPLSeries(OptLineDefinition _line, int _linenum)
        {
            Line = _line;
            LineNumber = _linenum;
        }

        public void Draw(OptionsPLChart chart, Graphics G)
        {
            // exit if there is no data
            if (YP.Count == 0)
                return;

            G.SmoothingMode = SmoothingMode.AntiAlias;
            Point[] P = new Point[YP.Count];


            // ---- Create a list of the X pixels for each P -----
            bool NeedToAdd = (chart.XPix.Count == 0);

            // The first series drawn after Draw clears XPix fills it with one pixel column per XP
            // entry; later series reuse it, so every series must share the XP indexing.
            for (int i = 0; i < YP.Count; i++)
            {
                if (NeedToAdd)
                {
                    chart.XPix.Add(chart.GetXPix(chart.XP[i]));
                }

                // A NaN value stops the loop, and for the first series it also stops XPix from
                // being filled past that point.
                if (double.IsNaN(YP[i]))
                {
                    break;
                }

                P[i] = new Point(chart.XPix[i], chart.GetYPix(YP[i]));
            }


            // The color is resolved against the chart color set's node, and the pen is kept in
            // LinePen.
            LinePen = Paintbox.Pen(Line.LineColor.GetColor(chart.ChartColors.NodeID), (float)Line.LineThick, Line.LineStyle);
            G.DrawLines(LinePen, P);
        }


        /// <summary>
        /// Get actual Y value
        /// </summary>
        /// <param name="X">Price that we are interested in</param>
        /// <returns></returns>
        public double GetYforX(OptionsPLChart chart, double X)
        {
            // List.BinarySearch needs XP sorted ascending; a miss returns the bitwise complement
            // of the next larger element's index. Example: XP = [10, 20, 30], YP = [1, 3, 7], X =
            // 25 gives ~2, so idx = 2 and the result is 3 + (25 - 20) * (7 - 3) / (30 - 20) = 5.
            // Prices outside the range clamp to the first or last value.
            int idx = chart.XP.BinarySearch(X);

            // if the index is less than zero, X doesn't directly correspond with the data point
            if (idx < 0)
            {
                // so, interpolate:
                idx = ~idx;

                // if the point is past the end, just return the Y pos
                if (idx >= YP.Count)
                    return YP[YP.Count - 1];

                // if the point isn't past the beginning, return the Y pox
                if (idx <= 0)
                    return YP[0];

                // return an interpolated Y position
                return YP[idx - 1] + (X - chart.XP[idx - 1]) * (YP[idx] - YP[idx - 1]) / (chart.XP[idx] - chart.XP[idx - 1]);
            }

            // the X point matches a data point exactly, return its value.
            return YP[idx];
        }

    } // OptionPLSeries

    /// <summary>
    /// Chart object
    /// </summary>
    class OptionsPLChart
    {
        /// <summary>
        /// Supplies background, grid and text colors and the node ID used to resolve line colors.
        /// </summary>
        public ChartColorSet ChartColors;

        /// <summary>
        /// Number of volatility and date line slots; Draw also uses it as the minimum bitmap width
        /// and height in pixels.
        /// </summary>
        public const int MAXLINES = 10;

        /// <summary>
        /// Drawing target, reused across Draw calls while its size matches the requested rectangle.
        /// </summary>
        public Bitmap bmp;

        public double MinimumX;
        public double MaximumX;

        /// <summary>
        /// Puts active lines first, each group ascending by date for date lines and by volatility
        /// for vol lines. New arrays replace the fields, so any reference to the old arrays keeps
        /// the old order.
        /// </summary>
        public void SortLines()
        {
            // sort lines ascending by date, active lines first
            List<OptLineDefinition> recs = DateLines.ToList();

            recs.Sort((a, b) =>
            {
                if (a.Active && !b.Active)
                    return -1;
                else if (!a.Active && b.Active)
                    return 1;
                else
                    return a.Date.CompareTo(b.Date);
            });

            DateLines = recs.ToArray();

            // sort lines ascending by volatility
            recs = VolLines.ToList();

            recs.Sort((a, b) =>
            {
                if (a.Active && !b.Active)
                    return -1;
                else if (!a.Active && b.Active)
                    return 1;
                else
                    return a.Volatility.CompareTo(b.Volatility);
            });

            VolLines = recs.ToArray();
        }

        /// <summary>
        /// Chart lines
        /// </summary>
        public OptLineDefinition[] VolLines = new OptLineDefinition[MAXLINES];       // Volatility adder lines
        public OptLineDefinition[] DateLines = new OptLineDefinition[MAXLINES];      // Date lines


        public Font GridFont = new Font("Arial", 8);
        /// <summary>
        /// Value axis range; SetMinMax replaces it with the data range, and Draw stops before the
        /// grids if either end is NaN.
        /// </summary>
        public double YMin = 0.0;
        public double YMax = 100.0;
        public double XMin = 0.0;
        public double XMax = 0.0;

        /// <summary>
        /// List of series.
        /// </summary>
        public List<OptionPLSeries> Series = new List<OptionPLSeries>();

        /// <summary>
        /// List of X data points taken from option P&L graph
        /// </summary>
        public List<double> XP = new List<double>();

        /// <summary>
        /// List of X data points in pixels, taken from option P&L graph
        /// </summary>
        public List<int> XPix = new List<int>();

        /// <summary>
        /// FullRect is the whole area painted by the background; Rect is the plot area inside the
        /// margins, and all pixel conversions use it.
        /// </summary>
        public Rectangle FullRect = Rectangle.Empty;
        public Rectangle Rect = Rectangle.Empty;

        /// <summary>
        /// RightMargin and BottomMargin are recomputed on every Draw from a measured sample label.
        /// </summary>
        public int RightMargin = 40;
        public int LeftMargin = 2;
        public int TopMargin = 2;
        public int BottomMargin = 16;
        /// <summary>
        /// Height of an X label as last measured by DrawXGrid; DrawYGrid divides the plot height by
        /// it to choose how many Y labels fit.
        /// </summary>
        private float GridHeight = 1;

        public String ErrorString = null;

        // Update all the variables so as to run faster inner loop
        public struct LabelColumn
        {
            /// <summary>
            /// Price and Center are written by DrawXGrid; the other fields survive redraws only
            /// while the label at that slot keeps the same price.
            /// </summary>
            public double Price;
            public int Center;
            public double PandL;
            public double Delta;
            public double Gamma;
            public double Theta;
            public double Vega;
            public double Maint;
        }

        /// <summary>
        /// One entry per X label from left to right; NumXLabels counts the filled entries, and
        /// XLabelReset reports that the last DrawXGrid replaced some entry. Writes lock on the
        /// array.
        /// </summary>
        public LabelColumn[] XLabels = new LabelColumn[300];
        public int XLabelWidth = 0;
        public int NumXLabels = 0;
        public bool XLabelReset = false;

        /// <summary>
        /// Fills all ten slots of both arrays in pairs, so volatility slot i and date slot i get
        /// the same color and dash style. Colors cycle through LightGreen and three user colors,
        /// and some later slots switch to dotted or dashed styles. Every slot starts inactive.
        /// </summary>
        public OptionsPLChart()
        {
            OptLineDefinition OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            VolLines[0] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            DateLines[0] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            VolLines[1] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            DateLines[1] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 1);
            VolLines[2] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 1);
            DateLines[2] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 2);
            VolLines[3] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 2);
            DateLines[3] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            OLD.LineStyle = DashStyle.Dot;
            VolLines[4] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            OLD.LineStyle = DashStyle.Dot;
            DateLines[4] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            OLD.LineStyle = DashStyle.Dot;
            VolLines[5] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            OLD.LineStyle = DashStyle.Dot;
            DateLines[5] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 1);
            OLD.LineStyle = DashStyle.Dot;
            VolLines[6] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 1);
            OLD.LineStyle = DashStyle.Dot;
            DateLines[6] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 2);
            VolLines[7] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor + 2);
            DateLines[7] = OLD;


            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            OLD.LineStyle = DashStyle.Dash;
            VolLines[8] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.LightGreen);
            OLD.LineStyle = DashStyle.Dash;
            DateLines[8] = OLD;

            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            OLD.LineStyle = DashStyle.Dash;
            VolLines[9] = OLD;
            OLD = new OptLineDefinition();
            OLD.LineColor = new MTColor(MTColor.BuiltIn.UserColor);
            OLD.LineStyle = DashStyle.Dash;
            DateLines[9] = OLD;

        }


        /// <summary>
        /// With no prices, X falls back to 0..100 and Y keeps its last range. Otherwise Y spans all
        /// series plus 10% of that span at each end: values from 0 to 200 give -20..220.
        /// </summary>
        public void SetMinMax()
        {
            if (XP.Count == 0)
            {
                XMax = 100.0;
                XMin = 0.0;
            }
            else
            {
                XMin = XP.Min();
                XMax = XP.Max();

                YMin = double.MaxValue;
                YMax = double.MinValue;

                foreach (OptionPLSeries Ser in Series)
                {
                    YMax = Math.Max(YMax, Ser.YP.Max());
                    YMin = Math.Min(YMin, Ser.YP.Min());
                }

                // give a 10% headroom on the top and bottom
                var Offset = (YMax - YMin) * 0.1;
                YMin -= Offset;
                YMax += Offset;
            }
        }


        /// <summary>
        ///	Convert a price to an X screen position
        /// </summary>
        public int GetXPix(double X)
        {
            try
            {
                // Linear map from XMin..XMax onto Rect, e.g. Rect.Left 2, width 400, range
                // 90..110: price 100 maps to 2 + 10 * 400 / 20 = 202. When XMax equals XMin the
                // division yields infinity or NaN, Convert.ToInt32 throws OverflowException, and
                // the catch returns 0.
                return Convert.ToInt32(Rect.Left + (X - XMin) * Rect.Width / (XMax - XMin));
            }
            catch (Exception)
            {
                return 0;
            }
        }


        public double GetX(int X)
        {
            // Inverse of GetXPix, without rounding.
            return XMin + (X - Rect.Left) * (XMax - XMin) / (double)Rect.Width;
        }


        public int GetYPix(double Y)
        {
            try
            {
                // A flat range would divide by zero, so every value maps to pixel 0.
                if (YMax == YMin)
                    return 0;

                // Screen Y grows downward, so YMin lands on Rect.Bottom and YMax on Rect.Top.
                return Convert.ToInt32(Rect.Bottom - (Y - YMin) * Rect.Height / (YMax - YMin));
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, "Should not happen often at all", null, ex);
            }


            return 0;
        }


        public double GetY(int Y)
        {
            // Inverse of GetYPix, measured up from Rect.Bottom.
            return YMin + (Rect.Bottom - Y) * (YMax - YMin) / Rect.Height;
        }

        private void DrawBackground(Graphics G)
        {
            // The gradient runs vertically at 90 degrees, from Back1 at the top to Back2 at the
            // bottom of the whole area.
            if (ChartColors.Gradient)
            {
                using (var GradientBrush = new LinearGradientBrush(FullRect, ChartColors.Back1, ChartColors.Back2, 90.0f))
                {
                    G.FillRectangle(GradientBrush, FullRect);
                }
            }
            else
            {
                using (var SolidBrush = new SolidBrush(ChartColors.Back1))
                {
                    G.FillRectangle(SolidBrush, FullRect);
                }
            }
        }


        private static double[] IncrementArray;
        /// <summary>
        /// Rounds a step up to a 1-2-2.5-5 value. The step's absolute value is raised to at least
        /// smallestInc, and the first table entry not below it (within 1e-9) is returned, so 0.37
        /// becomes 0.5 and 3 becomes 5. A step larger than every entry comes back unchanged.
        /// </summary>
        public static double AdjustIncrement(double Inc, double smallestInc)
        {
            // sanity checks
            Inc = Math.Abs(Inc);
            if (Inc < smallestInc)
                Inc = smallestInc;

            // generate the list of increments
            if (IncrementArray == null)
            {
                // The table is built once on first use and kept in a static field, with four
                // entries per decade from 1e-7 up to about 1e12.
                double Factor = 0.0000001;
                var IncList = new List<double>();
                while (Factor < 1.0e12)
                {
                    IncList.Add(1 * Factor);
                    IncList.Add(2 * Factor);
                    IncList.Add(2.5 * Factor);
                    IncList.Add(5 * Factor);

                    Factor *= 10;
                }

                IncrementArray = IncList.ToArray();
            }


            // find the smallest increment that we need
            foreach (double nextInc in IncrementArray)
            {
                if (Inc < (nextInc + 0.000000001))
                {
                    Inc = nextInc;
                    break;
                }
            }

            return Inc;
        }

        public void DrawXGrid(Graphics G)
        {
            XLabelReset = false;
            double smallestInc = 0.1;

            // Label width is estimated from the widest expected text (the maximum price rounded
            // down to a multiple of 0.1, formatted like the labels) plus 2 pixels, and is never
            // narrower than "-000.000"; the plot width divided by it gives how many labels fit.
            int XSize = Convert.ToInt32((Math.Floor((XMax + smallestInc - 0.0001) / smallestInc) * smallestInc).ToString("###,###,###.0##").Measure(GridFont).Width) + 2;
            XSize = Convert.ToInt32(Math.Max((float)XSize, "-000.000".Measure(GridFont).Width));
            int NumLabels = Rect.Width / XSize;

            // adjust the Increment to be one of the standard values, and not so small as to make overlapping labels
            double Increment = AdjustIncrement((XMax - XMin) / NumLabels, smallestInc);

            // The first label price is the first multiple of Increment at or just above XMin: XMin
            // 97.3 with Increment 5 gives floor(102.2999 / 5) * 5 = 100.
            double Price = Math.Floor((XMin + Increment - 0.0001) / Increment) * Increment;

            var FirstPass = true;
            NumXLabels = 0;
            // Pixel spacing of one Increment, published in XLabelWidth.
            XLabelWidth = GetXPix(Price + Increment) - GetXPix(Price);
            while (Price < XMax)
            {
                int X = GetXPix(Price);

                using (var GridPen = new Pen(ChartColors.Grid, 1))
                {
                    using (var Brush = new SolidBrush(ChartColors.Text))
                    {
                        // The bottom axis line is drawn once, before the first tick.
                        if (FirstPass)
                        {
                            FirstPass = false;
                            G.DrawLine(GridPen, Rect.Left, Rect.Bottom, Rect.Right, Rect.Bottom);
                        }

                        // Each label gets a short solid tick below the axis; the same pen then
                        // switches to dashed for the grid line up to Rect.Top.
                        G.DrawLine(GridPen, X, Rect.Bottom, X, Rect.Bottom + 3);
                        GridPen.DashStyle = DashStyle.Dash;
                        G.DrawLine(GridPen, X, Rect.Bottom, X, Rect.Top);

                        string S = Price.ToString("###,###,###.0##");
                        var Size = G.MeasureString(S, GridFont);
                        // Saved for DrawYGrid, which must therefore run after this method.
                        GridHeight = Size.Height;
                        G.DrawString(S, GridFont, Brush, X - Size.Width / 2, Rect.Bottom + 2);
                        // Slots are matched by position: if the price at this slot changed, the
                        // slot is rebuilt from empty, dropping its stored values, and XLabelReset
                        // is set.
                        lock (XLabels)
                        {
                            LabelColumn PriceCol;
                            // if saved price isn't quite up to date, reset along with what was saved
                            if (XLabels[NumXLabels].Price != Price)
                            {
                                PriceCol = new LabelColumn();
                                XLabelReset = true;
                            }
                            else
                                PriceCol = XLabels[NumXLabels];

                            // save where we are
                            PriceCol.Price = Price;
                            PriceCol.Center = X;
                            XLabels[NumXLabels] = PriceCol;
                            NumXLabels++;
                        }
                    }
                }

                Price += Increment;
            }
        }

        public void DrawYGrid(Graphics G)
        {
            // Fits one label per measured text height, leaving one spare.
            float NumLabels = Rect.Height / GridHeight - 1f;

            double Increment = AdjustIncrement((YMax - YMin) / NumLabels, 0.1);
            double Price = Math.Floor((YMin + Increment - 0.0001) / Increment) * Increment;

            var FirstPass = true;
            while (Price < YMax)
            {
                int Y = GetYPix(Price);
                using (var GridPen = new Pen(ChartColors.Grid, 1))
                {
                    using (var BoldLine = new Pen(ChartColors.Text, 1))
                    {
                        using (var Brush = new SolidBrush(ChartColors.Text))
                        {
                            if (FirstPass)
                            {
                                FirstPass = false;
                                G.DrawLine(GridPen, Rect.Right, Rect.Bottom, Rect.Right, Rect.Top);
                            }

                            GridPen.DashStyle = DashStyle.Dash;
                            // The zero P&L line is drawn solid in the text color; other values get
                            // dashed grid lines.
                            if (Math.Abs(Price) < 0.0001)
                                G.DrawLine(BoldLine, Rect.Left, Y, Rect.Right, Y);
                            else
                                G.DrawLine(GridPen, Rect.Left, Y, Rect.Right, Y);

                            // Labels go in the right margin, vertically centered on their grid
                            // line.
                            string S = ChartWindow.FormatLabel(false, false, Price, Increment, "###,###,###", false, false, 0, false, double.MinValue);
                            G.DrawString(S, GridFont, Brush, Rect.Right + 2, Y - GridHeight / 2);
                        }
                    }
                }
                Price += Increment;
            }
        }

        public void Draw(Rectangle R, bool HasEnoughData)
        {
            // The default DateTime makes the elapsed time far above 20 seconds, so a chart without
            // enough data drawn through this overload always says "Couldn't get data".
            Draw(R, HasEnoughData, new DateTime());
        }

        public void Draw(Rectangle R, bool HasEnoughData, DateTime LastDataRequested)
        {
            try
            {
                // Margins are sized from the sample text "2,000M", so that Y labels fit on the
                // right and X labels fit below.
                SizeF RightSize = "2,000M".Measure(GridFont);
                RightMargin = Convert.ToInt32(RightSize.Width + 4);
                BottomMargin = Convert.ToInt32(RightSize.Height + 1f);

                // make sure that the totals don't come back negative
                if (R.Width < MAXLINES)
                    R.Width = MAXLINES;
                if (R.Height < MAXLINES)
                    R.Height = MAXLINES;

                // The bitmap is recreated only when the size changes; otherwise the old one is
                // painted over.
                if ((bmp == null) || (bmp.Width != R.Width) || (bmp.Height != R.Height))
                    bmp = new Bitmap(R.Width, R.Height);

                FullRect = R;

                // Example: an R of 500 x 300 with right margin 44 and bottom margin 14 gives a 454
                // x 284 plot rect offset 2 pixels from R's top-left corner.
                Rect = new Rectangle(R.Left + LeftMargin,
                                     R.Top + TopMargin,
                                     R.Width - LeftMargin - RightMargin,
                                     R.Height - TopMargin - BottomMargin);

                Graphics G = Graphics.FromImage(bmp);
                // The background is painted before the early returns, so an empty or too small
                // chart still shows a cleared bitmap.
                DrawBackground(G);
                if (XMin == XMax || Series.Count == 0)
                    return;

                // make sure the image is big enough to do a good job
                if (R.Width < 12)
                    return;

                // If we don't have any data, just show a waiting message rather then a chart
                if (!HasEnoughData)
                {
                    // Once 20 seconds have passed since the last request, the waiting box reports
                    // failure instead.
                    string S = (DateTime.Now - LastDataRequested > TimeSpan.FromSeconds(20)) ? "Couldn't get data" : "Getting data...";
                    var S2 = S.Measure(GridFont);

                    int NewH = Convert.ToInt32(S2.Height + 10);
                    int NewW = Convert.ToInt32(S2.Width + 10);
                    R = new Rectangle(R.Left + R.Width / 2 - NewW / 2, R.Top + R.Height / 2 - NewH / 2, NewW, NewH);
                    using (var Pen = new Pen(ChartColors.Text, 1))
                    {
                        using (var Brush = new SolidBrush(ChartColors.Text))
                        {
                            using (var BackBrush = new SolidBrush(ChartColors.Back.Fade(ChartColors.Text, 0.2)))
                            {
                                G.FillRectangle(BackBrush, R);
                                G.DrawRectangle(Pen, R);
                                G.DrawString(S, GridFont, Brush, R.Left + 5, R.Top + 5);
                            }
                        }
                    }
                    return;
                }


                if (Double.IsNaN(YMax) || Double.IsNaN(YMin))
                    return;

                DrawXGrid(G);
                DrawYGrid(G);

                // Clear existing XPix list
                XPix.Clear();
                // XPix was just cleared, so the first series rebuilds it for the current Rect and
                // later series reuse it.
                foreach (OptionPLSeries OPS in Series)
                        OPS.Draw(this, G);

            }
            catch (Exception ex)
            {
                // Drawing errors are logged rather than shown, and whatever was painted so far
                // stays in the bitmap.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
    } // OptionsPLChart
}
