/*
 * Paints the option-risk chart overlay and handles mouse, wheel, keyboard and ribbon input that
 * moves, zooms or edits that chart. RedrawChart renders the base chart, and each repaint of the
 * chart control copies that image and draws the overlay over it: the last-price marker, the trace
 * line, the legend with its gear button and an error triangle. Painting stores the legend, gear,
 * trace and error rectangles, and the mouse handlers hit-test against them, so a paint must happen
 * before clicks can find these areas. Dragging goes through StartDrag, a 3-pixel threshold in
 * chart_MouseMove, and CancelDrag on mouse-up. Double-clicking the legend opens an inline editor,
 * and its ValueChanged handler writes into the line whose index is in NumLineEditing.
 */
using System;
using C1.Win.C1Ribbon;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Properties;

namespace PRIRONOR
{
    public partial class OptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Paint handler for the chart control. GetChart also calls it with a null sender, so it
        /// must not use sender. Fonts, brushes and pens are built only while OverFontBold is null,
        /// so they take the ChartColors in effect at that first paint. The "High" brushes swap text
        /// and background colours to draw the selected legend row inverted. The base chart bitmap
        /// is copied at the origin first, then the overlay is drawn on top. Any exception thrown
        /// while painting is caught and dropped here.
        /// </summary>
        internal void Overlay_Paint(object sender, PaintEventArgs e)
        {
            if (OverFontBold == null)
            {
                OverFontBold = Chart.GridFont.Name.Font(Chart.GridFont.Size, style: FontStyle.Bold);
                OverFontNormal = Chart.GridFont.Name.Font(Chart.GridFont.Size);
                Wingdings = "Wingdings".Font(Chart.GridFont.Size + 3f, style: FontStyle.Bold);
                OverFontBrush = ChartColors.Text.SolidBrush();
                OverBackBrush = ChartColors.Back.SolidBrush();
                OverFontBrushHigh = ChartColors.Back.SolidBrush();
                OverBackBrushHigh = ChartColors.Text.SolidBrush();

                var c1 = ChartColors.Back;
                var c2 = ChartColors.Watermark == Color.Empty ? ChartColors.CalcWatermarkColor() : ChartColors.Watermark;
                OverBackgndBrush = c2.SolidBrush();

                OverTextPen = ChartColors.Text.Pen();
                OverLastPricePen = ChartColors.Positive.Pen();
                OverTracePen = ChartColors.Text.Pen(dashStyle: System.Drawing.Drawing2D.DashStyle.Dash);
                OverLastPriceBrush = ChartColors.Positive.Brush();
            }
            if (IsClosed) return;

            try
            {
                Graphics G = e.Graphics;

                if ((Chart != null) && (Chart.bmp != null))
                    G.DrawImage(Chart.bmp, new Point(0, 0));

                Overlay_PaintMain(G);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a new bitmap of the chart plus overlay, drawn with the "PURE" colour set. The
        /// colour set is switched and the chart redrawn, the overlay is painted into an offscreen
        /// Graphics, then the previous set is restored and the chart redrawn again. The caller owns
        /// the returned bitmap.
        /// </summary>
        public System.Drawing.Bitmap GetChart
        {
            get
            {
                var PrevColorSetID = ColorSetID;

                ColorSetID = "PURE"; // Always create a white chart
                RedrawChart();

                var bitmap = new System.Drawing.Bitmap(chart.Width, chart.Height);
                var g = System.Drawing.Graphics.FromImage(bitmap);
                PaintEventArgs pea = new PaintEventArgs(g, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));
                Overlay_Paint(null, pea);

                // reset chart to preexisting state
                ColorSetID = PrevColorSetID;
                RedrawChart();
                return bitmap;
            }
        }

        /// <summary>
        /// Same switch, render and restore sequence as GetChart, but it renders the greeks panel
        /// through panGreeks_Paint into a bitmap sized to GreeksPB.
        /// </summary>
        public System.Drawing.Bitmap GetGreeksBM
        {
            get
            {
                var PrevColorSetID = ColorSetID;

                ColorSetID = "PURE"; // Always create a white chart
                RedrawChart();

                var bitmap = new System.Drawing.Bitmap(GreeksPB.Width, GreeksPB.Height);
                var g = System.Drawing.Graphics.FromImage(bitmap);
                PaintEventArgs pea = new PaintEventArgs(g, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
                panGreeks_Paint(null, pea);

                // reset chart to preexisting state
                ColorSetID = PrevColorSetID;
                RedrawChart();
                return bitmap;
            }
        }
        
        /// <summary>
        /// Draws every overlay element and records the rectangles that the mouse handlers hit-test.
        /// It returns early with nothing drawn when there is no graph data, no options, no series,
        /// or a first series without a pen. Any failure is reported to MTError with high severity
        /// and a shutdown action.
        /// </summary>
        private void Overlay_PaintMain(Graphics g)
        {
            if (!HasDataToDisplayGraph) return;
            try
            {
                if (Opt.Count == 0)
                    return;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // display last price arrow
                if ((ChartLastPrice != 0) && (ChartLastPrice >= Chart.XMin) && (ChartLastPrice <= Chart.XMax))
                {
                    int xl = Chart.GetXPix(ChartLastPrice);
                    g.DrawLine(OverLastPricePen, xl, Chart.Rect.Top, xl, Chart.Rect.Bottom);
                    var pg = new Point[3] { new Point(xl - 4, Chart.Rect.Bottom - 1), new Point(xl, Chart.Rect.Bottom - 5), new Point(xl + 4, Chart.Rect.Bottom - 1) };
                    g.FillPolygon(OverLastPriceBrush, pg);
                    g.DrawPolygon(OverLastPricePen, pg);
                    var s = ChartLastPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
                    SizeF sf = "0".Measure(Chart.GridFont);
                    g.DrawString(s, Chart.GridFont, OverLastPriceBrush, xl + 1, Chart.Rect.Bottom - sf.Height - 1);
                }

                // display trace line
                if ((TracePrice != 0) && (TracePrice >= Chart.XMin) && (TracePrice <= Chart.XMax))
                {
                    int xt = Chart.GetXPix(TracePrice);
                    g.DrawLine(OverTracePen, xt, Chart.Rect.Top, xt, Chart.Rect.Bottom);
                    TraceRect = Rectangle.FromLTRB(xt - 3, Chart.Rect.Top, xt + 3, Chart.Rect.Bottom);

                    for (int i = 0; i < Chart.Series.Count; ++i)
                    {
                        if (Chart.Series[i].LineNumber == SelectedLine)
                        {
                            double py = Chart.Series[i].GetYforX(Chart, TracePrice);
                            string s = py.ToString("###,###,###,###", MiscUtil.AppCulture);
                            ShowTraceValue(g, xt, Chart.GetYPix(py), s, Chart.Series[i].LinePen.Color);
                            break;
                        }
                    }

                    Pen p = Paintbox.Pen(Chart.ChartColors.Text);
                    var b = Paintbox.Brush(Chart.ChartColors.Text);
                    using (var bb = new SolidBrush(Chart.ChartColors.Back1.Fade(Chart.ChartColors.Text, 0.2)))
                    {
                        string s = TracePrice.ToString("###,###.##", MiscUtil.AppCulture);
                        SizeF sf = s.Measure(Chart.GridFont);
                        // Price label box centred under the trace line below the plot area, then
                        // clamped horizontally. Example: with text 40 wide at xt = 10, X = 10 - 19
                        // = -9, which the next check pulls to 1. With xt near the right edge, X is
                        // moved so the box ends at Chart.Rect.Right.
                        Rectangle r = new Rectangle(xt - Convert.ToInt32((sf.Width / 2.0f) - 1), Chart.Rect.Bottom, Convert.ToInt32(sf.Width + 1), Convert.ToInt32(sf.Height));
                        if (r.X < 1)
                            r.X = 1;
                        if (r.Right > Chart.Rect.Right)
                            r.X = Chart.Rect.Right - r.Width;
                        g.FillRectangle(bb, r);
                        g.DrawRectangle(p, r);
                        g.DrawString(s, Chart.GridFont, b, r.Left + 1, r.Top + 1);
                    }

                }

                // Draw the legend for this chart, if needed
                if (Chart.Series.Count == 0) return;
                if (Chart.Series[0].LinePen == null) return;
                int nl = 0, szl = 0;
                int lw = 0;             // Longest string width
                int vw2 = 0;            // Longest 2nd string width
                OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                for (int i = 0; i < Lines.Length; ++i)
                { 
                    if (Lines[i].Active)
                    {
                        var s = Lines[i].Label;
                        var size = s.Measure(g,OverFontNormal);
                        lw = Math.Max(lw,Convert.ToInt32(size.Width + 25));
                        szl = Convert.ToInt32(size.Height);

                        var s2 = Lines[i].Label2;
                        if(s2 != null)
                        {
                            size = s2.Measure(g, OverFontNormal);
                            vw2 = Math.Max(vw2, Convert.ToInt32(size.Width) + 3);
                        }

                        ++nl;
                    }
                }

                // Example: 3 active lines of height 14 give lineheight 14 and a legend height of
                // 42 + 1 = 43. With no active lines the height is 1.
                int lineheight = szl; // Height of single line
                szl *= nl;            // Total height of all lines
                lw += 2;
                szl += 1;
                
                Point ct;
                // Outside a started legend drag, LegendPos places the legend. During a drag, the
                // legend sits at its pre-drag rectangle moved by the mouse offset, clamped so it
                // stays inside Chart.Rect with a 2-pixel margin on the left and top.
                if (Dragging != Drag.Legend || !DragStarted)
                    ct = LegendPos.GetPosition(Chart.Rect, lw + vw2, szl);
                else
                {
                    ct = new Point(LegendRectBeforeDrag.X + DragOffX, LegendRectBeforeDrag.Y + DragOffY);
                    if (ct.X + LegendRectBeforeDrag.Width > Chart.Rect.Right)
                        ct.X = Chart.Rect.Right - LegendRectBeforeDrag.Width;
                    if (ct.X < Chart.Rect.Left + 2)
                        ct.X = Chart.Rect.Left + 2;
                    if (ct.Y + LegendRectBeforeDrag.Height > Chart.Rect.Bottom)
                        ct.Y = Chart.Rect.Bottom - LegendRectBeforeDrag.Height;
                    if (ct.Y < Chart.Rect.Top + 2)
                        ct.Y = Chart.Rect.Top + 2;
                }
                LegendRect = new Rectangle(ct.X, ct.Y, lw + vw2, szl);

                g.FillRectangle(OverBackBrush, LegendRect);
                g.DrawRectangle(OverTextPen, LegendRect);

                // The gear image is created once and reused on every later paint.
                if (gear == null)
                {
                    gear = MTUtil.GetSmallGear(ChartColors.Text, true);
                }
                
                nl = 0;
                int yl = LegendRect.Top + 1;
                // The second pass draws the rows and records per-row hit areas indexed by line
                // index i. The series pen is taken by nl, the count of active lines so far, so
                // Chart.Series must be in the same order as the active lines. The three rectangle
                // arrays must hold at least Lines.Length entries.
                for (int i = 0; i < Lines.Length; ++i)
                {
                    if (Lines[i].Active)
                    {
                        var s = Lines[i].Label;
                        var s2 = Lines[i].Label2;
                        g.DrawLine(Chart.Series[nl].LinePen, LegendRect.X + 3, yl + lineheight / 2, LegendRect.X + 23, yl + lineheight / 2);

                        // Each row has three columns: a 26-pixel line sample (colour picker
                        // target), a Label2 column vw2 wide (empty when Label2 is null), and the
                        // Label column filling the rest.
                        LegendLineRect[i] = new Rectangle(LegendRect.X, yl, 26, lineheight);
                        LegendVal2Rect[i] = s2 == null ? Rectangle.Empty : new Rectangle(LegendRect.X + 26, yl, vw2, lineheight);
                        LegendValRect[i] = new Rectangle(LegendRect.X + vw2 + 26, yl, LegendRect.Right - LegendRect.X - vw2 - 26, lineheight);

                        // The selected row is filled with a vertical gradient from faded text
                        // colour to full text colour and back, and its text is drawn in the
                        // inverted brush.
                        if (SelectedLine == i)
                        {
                            using (var gb = new System.Drawing.Drawing2D.LinearGradientBrush(LegendValRect[i], Color.Black, Color.Black, 90F))
                            {
                                System.Drawing.Drawing2D.ColorBlend cBlend = new System.Drawing.Drawing2D.ColorBlend();
                                cBlend.Positions = new[] { 0F, 0.5F, 1F };
                                var gc = ChartColors.Text.Fade(ChartColors.Back, 0.5);
                                cBlend.Colors = new[] { gc, ChartColors.Text, gc };
                                gb.InterpolationColors = cBlend;
                                g.FillRectangle(gb, LegendValRect[i]);
                                if (s2 != null)
                                {
                                    g.FillRectangle(gb, LegendVal2Rect[i]);
                                    g.DrawString(s2, OverFontNormal, OverFontBrushHigh, LegendRect.X + 26, yl);
                                }
                                g.DrawString(s, OverFontNormal, OverFontBrushHigh, LegendRect.X + vw2 + 26, yl);
                            }
                        }
                        else
                        {
                            if (s2 != null)
                                g.DrawString(s2, OverFontNormal, OverFontBrush, LegendRect.X + 26, yl);
                            g.DrawString(s, OverFontNormal, OverFontBrush, LegendRect.X + vw2 + 26, yl);
                        }
                        yl += lineheight;
                        ++nl;
                    }
                    else
                    {
                        // Inactive lines get empty rectangles, so clicks and double-clicks never
                        // match them.
                        LegendValRect[i] = Rectangle.Empty;
                        LegendVal2Rect[i] = Rectangle.Empty;
                        LegendLineRect[i] = Rectangle.Empty;
                    }        
                }

                // The gear box is attached to the legend's right edge and is 4 pixels larger than
                // the image. It overlaps the legend border by one pixel and draws only its top,
                // right and bottom edges. GearRect keeps the adjusted box for chart_MouseDown and
                // chart_MouseUp.
                int gr = LegendRect.Right;
                int gt = LegendRect.Top;
                var gearrect = new Rectangle(gr - 1, gt, gear.Width + 4, gear.Height + 4);
                g.FillRectangle(OverBackBrush, gearrect);
                gearrect.X += 1;
                gearrect.Width -= 1;
                GearRect = gearrect;
                g.DrawLine(OverTextPen, gearrect.Left, gearrect.Top, gearrect.Right, gearrect.Top);
                g.DrawLine(OverTextPen, gearrect.Right, gearrect.Top, gearrect.Right, gearrect.Bottom);
                g.DrawLine(OverTextPen, gearrect.Left, gearrect.Bottom, gearrect.Right, gearrect.Bottom);
                g.DrawImage(gear, gearrect.Left + 2, gearrect.Top + 2);

                // When the chart reports an error string, a warning triangle is drawn at the
                // top-left. ErrorRectangle drives the hover tooltip in chart_MouseMove and is
                // emptied when there is no error.
                if(!string.IsNullOrEmpty(Chart.ErrorString))
                {
                    var triangle = Resources.ErrorTriangleSmall;
                    g.DrawImageUnscaled(triangle, 3, 3);
                    ErrorRectangle = new Rectangle(3, 3, triangle.Width, triangle.Height);
                }
                else ErrorRectangle = Rectangle.Empty;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex, null);
            }
        }


        /// <summary>
        /// Selection is kept separately per line set: slot 0 for date lines and slot 1 for
        /// volatility lines. Switching LinesByDate therefore restores that set's own selection.
        /// </summary>
        private int SelectedLine
        {
            get { return _selectedLine[LinesByDate ? 0 : 1]; }
            set { _selectedLine[LinesByDate ? 0 : 1] = value; }
        }

        /// <summary>
        /// Does nothing until the form is loaded and while it is disposed or closed. Chart.Draw
        /// renders with the current colours into the chart's image, and chart.Refresh then repaints
        /// the control through Overlay_Paint.
        /// </summary>
        private void RedrawChart(bool DoGreeks = true)
        {
            if (!IsLoaded || IsDisposed || IsClosed)
                return;
            Chart.ChartColors = ChartColors;
            Chart.Draw(new Rectangle(0, 0, chart.Width, chart.Height), HasDataToDisplayGraph, LastTimeSubscribed);

            chart.Refresh();
            // DoGreeks covers only the greeks panel refresh. The XLabelReset check below runs
            // either way.
            if(DoGreeks)
            if (panGreeks.Visible)
            {
                panGreeks.Refresh();
            }
            if (Chart.XLabelReset)      // If new chart min/max due to chart resize, refresh greeks
                RecalcGreeksForChart();
        }

        private void chart_Resize(object sender, EventArgs e)
        {
            RedrawChart();
        }

        /// <summary>
        /// Wheel input is converted to notches, where one MouseWheelScrollDelta equals one notch.
        /// The adjustments below use e.Delta / 120 in integer arithmetic, so only whole multiples
        /// of 120 change the result.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!HasOpt) return;

            if (MTLogging.Level(11)) Debug.WriteLine(string.Format("e.Button={0}, e.Clicks={1}, e.Delta={2}, e.Location={3} MouseWheelScrollDelta={4}, MouseWheelScrollLines={5}", e.Button,e.Clicks,e.Delta,e.Location,SystemInformation.MouseWheelScrollDelta,SystemInformation.MouseWheelScrollLines), "OnMouseWheel");

            double wheel = (double)e.Delta / SystemInformation.MouseWheelScrollDelta;
            _scrollWheelDelta += wheel;

            if (ControlPressed)
            {
                // Zoom for control down
                var Spot = SpotValue;
                // Ctrl+wheel zooms by 2% of spot per notch. The radius is kept between 5% and 95%
                // of spot, then raised to at least MINSPAN / 2. Example: spot 100, radius 10, one
                // notch up gives 12, which is within 5..95.
                PriceRadius = Math.Max(MINSPAN / 2, Math.Min(Spot * 0.95, Math.Max(Spot * 0.05, PriceRadius + ((e.Delta / 120) * Spot * 0.02))));
                ResetTheChart();
            }
            else
            {
                // Like a spot move for no control down
                double Spot = SpotValue;
                // Without Ctrl, each notch moves spot by 1% of itself, and the result is rounded
                // to cents. Example: spot 250 with one notch up becomes 252.50, and one notch down
                // becomes 247.50.
                if (e.Delta > 0)
                {
                    Spot += (e.Delta / 120) * ( Spot / 100.0);
                }
                else
                {
                    Spot += (e.Delta / 120) * ( Spot / 100.0);
                }
                Spot = Math.Round(Spot / 0.01) * 0.01;
                SpotValue = Spot;
                ResetTheChart();
            }
        }

        /// <summary>
        /// Ends any drag and releases mouse capture. chart_MouseUp calls it on every release.
        /// </summary>
        private void CancelDrag()
        {
            Dragging = Drag.None;
            DragStarted = false;
            chart.Capture = false;
        }

        /// <summary>
        /// Records the press position in pixels and in chart coordinates, and captures the mouse so
        /// moves outside the control still arrive. DragStarted stays false until chart_MouseMove
        /// sees a movement of 3 pixels or more.
        /// </summary>
        private void StartDrag(Drag what, int X, int Y)
        {
            Dragging = what;
            DragStartXPix = X;
            DragStartYPix = Y;
            DragStartX = Chart.GetX(X);
            DragStartY = Chart.GetY(Y);
            DragStarted = false;
            chart.Capture = true;
        }

        /// <summary>
        /// Hides the inline editors. Lines are re-sorted and the chart rebuilt only when the number
        /// or date editor was showing, because a changed date, TPlus or volatility can change the
        /// line order. Values typed into an editor were already applied by its ValueChanged
        /// handler, so closing the editor, including with Escape, keeps them.
        /// </summary>
        private void FinishedEditingLine()
        {
            if (numEdit.Visible || dtEdit.Visible)              // We got here from numedit or datepicker change
            {
                numEdit.Visible = false;
                dtEdit.Visible = false;
                SortLines();            // Rearrange them in Date/Vol/Strike order as needed
                ResetTheChart();
            }
            colPicker.Visible = false;  // Doesn't need to trigger ResetTheChart() because colPicker_ValueChanged does that already
        }

        /// <summary>
        /// Mouse-down targets are checked in priority order: legend, gear, Shift (pan), then a
        /// plain click. A Ctrl-click outside the legend and gear starts nothing.
        /// </summary>
        private void chart_MouseDown(object sender, MouseEventArgs e)
        {
            FinishedEditingLine();
            if (!HasOpt) return;
            if (LegendRect.Contains(e.Location))
            {
                LegendRectBeforeDrag = LegendRect;
                StartDrag(Drag.Legend, e.X, e.Y);
            }
            else if (GearRect.Contains(e.Location))
            {
                StartDrag(Drag.Gear, e.X, e.Y);
            }
            else if (ShiftPressed)
            {
                StartDrag(Drag.Chart, e.X, e.Y);
                // A pan measures movement from the spot value at press time, not from the chart X
                // under the cursor, so DragStartX is replaced after StartDrag.
                DragStartX = SpotValue;
            }
            else if (!ShiftPressed && !ControlPressed)
            {
                // A plain click places the trace line at once. DragStarted is set so the trace
                // follows the mouse without waiting for the 3-pixel threshold.
                TracePrice = Chart.GetX(e.X);
                StartDrag(Drag.Trace, e.X, e.Y);
                DragStarted = true;
                RedrawChart();
            }
        }

        /// <summary>
        /// Keeps each set's selected line attached to the same line across Chart.SortLines. Each
        /// line's Order is set to its current index, the selected indices are remembered as those
        /// Order values, and after sorting the line carrying the old Order is searched for.
        /// Example: the selected date line at index 2 that sorts to index 0 makes _selectedLine[0]
        /// = 0. If no line matches, the stored index is left as it was.
        /// </summary>
        private void SortLines()
        {
            for (int n = 0; n < Chart.DateLines.Length; ++n) Chart.DateLines[n].Order = n;
            for (int n = 0; n < Chart.VolLines.Length; ++n) Chart.VolLines[n].Order = n;

            int SelectedDateLineOrder = _selectedLine[0];
            int SelectedVolLineOrder = _selectedLine[1];

            Chart.SortLines();

            for (int n = 0; n < Chart.DateLines.Length; ++n)
                if (Chart.DateLines[n].Order == SelectedDateLineOrder) { _selectedLine[0] = n; break; }

            for (int n = 0; n < Chart.VolLines.Length; ++n)
                if (Chart.VolLines[n].Order == SelectedVolLineOrder) { _selectedLine[1] = n; return; }
        }
        

        /// <summary>
        /// What happens on release depends on the drag type. CancelDrag at the end always clears
        /// the drag state.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
       {
            if (Dragging == Drag.Chart)
            {
                // nothing needed just on mouse move so that if tiny move it's no biggy
            }
            else if (Dragging == Drag.Legend && !DragStarted)
            {
                OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;

                for (int i = 0; i < Lines.Length; ++i)
                {
                    if (LegendLineRect[i].Contains(e.X, e.Y) || LegendValRect[i].Contains(e.X, e.Y) || LegendVal2Rect[i].Contains(e.X, e.Y))
                    {
                        SelectedLine = i;
                        ResetTheChart();
                    }
                }
            }
            else if (Dragging == Drag.Legend && DragStarted)
            {
                // After a real legend drag, the final rectangle is stored in LegendPos so later
                // paints place the legend there.
                LegendPos.Set(Chart.Rect, LegendRect, false);
            }
            else if (Dragging == Drag.Gear)
            {
                // The gear opens the editor only if the button is released still over the gear.
                if (GearRect.Contains(e.Location))
                {
                    CancelDrag();
                    OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;

                    // Copy lines in case user cancels
                    LinesCopy = new OptLineDefinition[Lines.Length];
                    for (int i = 0; i < LinesCopy.Length; ++i) LinesCopy[i] = Lines[i]?.Copy();

                    Action<bool> DialogResult = (bool HitOK) =>
                    {
                        if (!HitOK)
                        {
                            for (int i = 0; i < LinesCopy.Length; ++i) Lines[i] = LinesCopy[i];
                        }
                        SortLines();        // Sort lines by date / volatility
                        ResetTheChart();
                    };

                    OptRiskLinesEditor.ShowEditor(chart, Lines, DialogResult,e.Location, ColorSetID);
                }
            }
            CancelDrag();
        }

        private void chart_MouseMove(object sender, MouseEventArgs e)
        {
            // The error tooltip opens only when not dragging and stays up until the pointer leaves
            // ErrorRectangle. _tooltipShown prevents it from being reopened on every move inside
            // the rectangle.
            if (Dragging == Drag.None && ErrorRectangle.Contains(e.Location))
            {
                if(!_tooltipShown)
                {
                    _tooltipShown = true;
                    ToolTip.HitTestVisible = true;
                    ToolTip.Show("Greeks calc problems for <B>" + Chart.ErrorString + "</B><BR> <BR>Some parameters may be invalid. Usually the Yield (in the <B>Chart</B> on ribbon menu) is wrong.",
                        chart, new Point(ErrorRectangle.Right, ErrorRectangle.Top), 999999);
                    ToolTip.ReshowDelay = 0;
                }
            }
            else
            if (_tooltipShown)      // if mouse moves off the boundary, then hide the message
            {
                _tooltipShown = false;
                ToolTip.Hide();
            }

            // A pending drag becomes a real drag only after moving 3 pixels or more on either
            // axis. Until then, mouse moves are ignored.
            if (Dragging != Drag.None)
            {
                if (!DragStarted)
                {
                    if (Math.Abs(e.X - DragStartXPix) < 3 && Math.Abs(e.Y - DragStartYPix) < 3)
                    {
                        return;         // Early out, not sure if enough yet to actually drag
                    }
                    else
                    {
                        DragStarted = true;
                    }
                }
            }

            if (Dragging == Drag.Chart && DragStarted)
            {
                // Pixel movement is converted into price with the current price-per-pixel scale.
                // Example: X range 90..110 over 400 pixels is 0.05 per pixel, so a 40-pixel drag
                // to the right gives 2 and sets spot to start spot minus 2.
                double priceMove = (e.X - DragStartXPix) * (Chart.XMax - Chart.XMin) / Chart.Rect.Width;
                SpotValue = DragStartX - priceMove;

                ResetTheChart();
            }
            else if (Dragging == Drag.Legend && DragStarted)
            {
                // A legend drag only stores the offset and repaints the overlay. The legend's new
                // position is computed in Overlay_PaintMain, and the base chart is not redrawn.
                DragOffX = e.X - DragStartXPix;
                DragOffY = e.Y - DragStartYPix;
                chart.Refresh();
            }
            else if (Dragging == Drag.Trace && DragStarted)
            {
                // Moving the trace repaints the overlay and the visible greeks panel, with no full
                // chart redraw.
                TracePrice = Chart.GetX(e.X);
                chart.Refresh();
              if (panGreeks.Visible) panGreeks.Refresh();
            }
        }


        /// <summary>
        /// Opens an inline editor for the legend area under the pointer. NumLineEditing records the
        /// line so the ValueChanged handlers know which line to change. Each editor is centred
        /// vertically in its row and then pulled inside the chart.
        /// </summary>
        private void chart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CancelDrag();
            for (int i = 0; i < LegendValRect.Length; ++i)
            {
                if (LegendValRect[i].Contains(e.X, e.Y))
                {
                    NumLineEditing = i;
                    OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                    // In date mode the value column edits the line's Date. In volatility mode it
                    // edits Volatility shown as a percent in -100..100, for example 0.25 is shown
                    // as 25.
                    if (LinesByDate)
                    {
                        dtEdit.Font = Chart.GridFont;
                        dtEdit.Width = Convert.ToInt32("00/00/00".Measure(Chart.GridFont).Width) + 20;
                        dtEdit.Value = Lines[i].Date;
                        dtEdit.Location = new Point(LegendValRect[i].Left, LegendValRect[i].Top + ((LegendValRect[i].Height - dtEdit.Height)/2));
                        AdjustLocOnChart(dtEdit);
                        dtEdit.Visible = true;
                        dtEdit.BringToFront();
                    }
                    else
                    {
                        numEdit.DataType = typeof(double);
                        numEdit.SetCustomIncrement((decimal)1);
                        numEdit.MaxValue = 100;
                        numEdit.MinValue = -100;
                        numEdit.Font = Chart.GridFont;
                        numEdit.Width = (Convert.ToInt32("00.00".Measure(Chart.GridFont).Width) + 20);
                        numEdit.Value = Lines[i].Volatility * 100.0;
                        numEdit.Location = new Point(LegendValRect[i].Left, LegendValRect[i].Top + ((LegendValRect[i].Height - numEdit.Height)/2));
                        AdjustLocOnChart(numEdit);
                        numEdit.Visible = true;
                        numEdit.BringToFront();
                    }
                }
                else if (LegendVal2Rect[i].Contains(e.X, e.Y))
                {
                    NumLineEditing = i;
                    OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                    // The Label2 column is editable only in date mode, where it holds the integer
                    // TPlus in -999..999.
                    if (LinesByDate)
                    {
                        numEdit.DataType = typeof(Int32);
                        numEdit.MaxValue = 999;
                        numEdit.MinValue = -999;
                        numEdit.SetCustomIncrement((decimal)1);
                        numEdit.Font = Chart.GridFont;
                        numEdit.Width = (Convert.ToInt32("000".Measure(Chart.GridFont).Width) + 20);
                        numEdit.Value = Lines[i].TPlus;
                        numEdit.Location = new Point(LegendVal2Rect[i].Left, LegendVal2Rect[i].Top + ((LegendVal2Rect[i].Height - numEdit.Height)/2));
                        AdjustLocOnChart(numEdit);
                        numEdit.Visible = true;
                        numEdit.BringToFront();
                    }
                }

                // The line-sample column opens the colour, thickness and style picker. DoNotEdit
                // is raised while the picker is loaded, so colPicker_ValueChanged does not write
                // these values back into the line or rebuild the chart as each one is assigned.
                if (LegendLineRect[i].Contains(e.X, e.Y))
                {
                    NumLineEditing = i;
                    OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                    DoNotEdit = true;
                    colPicker.ColorSetID = ColorSetID;
                    colPicker.ChartBackgroundColor = ChartColors.Back1;
                    colPicker.ValueColor = Lines[i].LineColor;
                    colPicker.ValueThickness = Lines[i].LineThick;
                    colPicker.ValueLineStyle = Lines[i].LineStyle;
                    colPicker.Location = new Point(LegendValRect[i].Right - colPicker.Width, LegendValRect[i].Top + ((LegendValRect[i].Height - colPicker.Height)/2));
                    AdjustLocOnChart(colPicker);
                    colPicker.Visible = true;
                    colPicker.BringToFront();
                    DoNotEdit = false;
                }
            }
        }

        /// <summary>
        /// Moves a control so it lies within the chart area. The right and bottom checks run after
        /// the left and top ones, so a control larger than the chart ends up with a negative Left
        /// or Top.
        /// </summary>
        private void AdjustLocOnChart(Control C)
        {
            if (C.Left < 0) C.Left = 0;
            if (C.Right > chart.Width) C.Left = chart.Width - C.Width;
            if (C.Top < 0) C.Top = 0;
            if (C.Bottom > chart.Height) C.Top = chart.Height - C.Height;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                FinishedEditingLine();
            }
        }

        /// <summary>
        /// The meaning of numEdit depends on the mode. In date mode it is TPlus. In volatility mode
        /// it is a percent divided by 100, so 25 stores 0.25. The chart is rebuilt only when the
        /// stored value actually changes.
        /// </summary>
        private void numEdit_ValueChanged(object sender, EventArgs e)
        {
            if (LinesByDate)
            {
                OptLineDefinition[] Lines = Chart.DateLines;
                Int32 newValue = Convert.ToInt32(numEdit.Value);
                Int32 oldValue = Lines[NumLineEditing].TPlus;
                if(newValue != oldValue)
                {
                    Lines[NumLineEditing].TPlus = newValue;
                    ResetTheChart();
                }
            }
            else
            {
                OptLineDefinition[] Lines = Chart.VolLines;
                double newValue = Convert.ToDouble(numEdit.Value) / 100.0;
                double oldValue = Lines[NumLineEditing].Volatility;
                if (newValue != oldValue)
                {
                    Lines[NumLineEditing].Volatility = newValue;
                    ResetTheChart();
                }
            }
        }
        
        /// <summary>
        /// Stores the picked date on the line being edited and rebuilds the chart on every change.
        /// </summary>
        private void dtEdit_ValueChanged(object sender, EventArgs e)
        {
            OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
            Lines[NumLineEditing].Date = dtEdit.Value;
            ResetTheChart();
        }

        /// <summary>
        /// Writes the picker's colour, thickness and style to the line being edited, except while
        /// DoNotEdit is set during picker setup.
        /// </summary>
        private void colPicker_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
	        if (DoNotEdit) return;
            OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
            Lines[NumLineEditing].LineColor = colPicker.ValueColor;
            Lines[NumLineEditing].LineThick = colPicker.ValueThickness;
            Lines[NumLineEditing].LineStyle = colPicker.ValueLineStyle;
            ResetTheChart();
        }

        /// <summary>
        /// Zoom-in shrinks the price radius by 2% of spot, with the same clamps as Ctrl+wheel.
        /// Example: spot 200, radius 20 becomes 16, which is within 10..190.
        /// </summary>
        private void rbZoomIn_Click(object sender, EventArgs e)
        {
            var Spot = SpotValue;
            PriceRadius = Math.Max(MINSPAN/2, Math.Min(Spot*0.95, Math.Max(Spot*0.05, PriceRadius - (Spot*0.02))));
            ResetTheChart();
        }

        private void rbZoomOut_Click(object sender, EventArgs e)
        {
            var Spot = SpotValue;
            // Zoom-out grows the price radius by 2% of spot, kept within 5%..95% of spot and no
            // smaller than MINSPAN / 2.
            PriceRadius = Math.Max(MINSPAN/2, Math.Min(Spot*0.95, Math.Max(Spot*0.05, PriceRadius + (Spot*0.02))));
            ResetTheChart();
        }

        private void ribRecenter_Click(object sender, EventArgs e)
        {
            SpotValue = 0;  // Show baseline spot
            ResetTheChart();
        }
    }
}
