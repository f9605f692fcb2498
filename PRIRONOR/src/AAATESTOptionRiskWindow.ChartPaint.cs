/*
 * Connects the option risk grid, the payoff chart overlay and the mouse to one shared set of lines
 * and prices. Quantity and price cells get numeric editors that write straight into the row's
 * OptionRiskInfo and rebuild the chart. Painting copies the chart bitmap and then draws the
 * last-price marker, the trace line and its readouts, the legend, the gear button and the error
 * icon. While painting, it also stores the hit rectangles (LegendRect, the per-line legend
 * rectangles, GearRect, ErrorRectangle) that the mouse handlers test later, so clicks only hit
 * what the last paint laid out. A mouse down picks a drag mode, and the mouse up finishes that
 * drag.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Config;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// Form for the option payoff charting
    /// </summary>
    public partial class AAATESTOptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        #region Load & Constructor

        /// <summary>
        /// Bounds-checked lookup: an index below zero or past the last row returns false instead of
        /// throwing.
        /// </summary>
        private bool IsRowOptionRiskInfo(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Grid.Rows.Count) return false;
            return IsRowOptionRiskInfo(Grid.Rows[rowIndex]);
        }

        /// <summary>
        /// A row counts only when its UserData is a QuoteRowManager whose GridSymbol is an
        /// OptionRiskInfo; a null row or any other UserData gives false.
        /// </summary>
        private bool IsRowOptionRiskInfo(Row row)
        {
            var ri = (row?.UserData as QuoteRowManager)?.GridSymbol;
            var rtn = ri is OptionRiskInfo;
            return rtn;
        }

        /// <summary>
        /// Same test as IsRowOptionRiskInfo, but returns the OptionRiskInfo itself, or null when
        /// the row does not qualify.
        /// </summary>
        private OptionRiskInfo? GetRowOptionRiskInfo(Row row)
        {
            var ri = (row?.UserData as QuoteRowManager)?.GridSymbol;
            var rtn = ri as OptionRiskInfo;
            return rtn;
        }

        /// <summary>
        /// An out-of-range index returns null, so callers only need a null check.
        /// </summary>
        private OptionRiskInfo? GetRowOptionRiskInfo(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= Grid.Rows.Count) return null;
            return GetRowOptionRiskInfo(Grid.Rows[rowIndex]);
        }

        /// <summary>
        /// _editRow is recorded before any check, so it is set even when the edit is cancelled.
        /// Columns not named in the switch are left to the grid's default editing.
        /// </summary>
        private void Grid_StartEdit(object sender, RowColEventArgs e)
        {
            _editRow = e.Row;
            if (e.Col < 0 || e.Col >= Grid.Cols.Count)
            {
                e.Cancel = true;
                return;
            }
            // Expiry, call/put and strike are never typed into the cell. The edit is cancelled,
            // and only option rows open EditOptionRow; on other rows these cells stay read-only.
            switch (Grid.Cols[e.Col].Name)
            {
                case "EXPDATE":
                case "CALLPUT":
                case "STRIKEPRICE":
                    e.Cancel = true;
                    var gridSymbol = GetRowOptionRiskInfo(e.Row);
                    if (gridSymbol != null  && gridSymbol.IsOption)
                        EditOptionRow(e.Row);
                    break;
                case "QUANTITY":
                    var ri = GetRowOptionRiskInfo(e.Row);
                    if (ri is null)
                    {
                        e.Cancel = true;
                        break;
                    }
                    // A new editor is built for every edit. Its properties are set between
                    // BeginInit and EndInit.
                    var numQTY = new MTNumericEdit();
                    numQTY.BeginInit();
                    numQTY.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
                    numQTY.CustomFormat = "#,###,###,##0.##";
                    numQTY.DelayInitialEdit = true;
                    numQTY.ImagePadding = new Padding(0);
                    numQTY.DataType = typeof(int);
                    numQTY.MaxValue = 99999999;
                    numQTY.Name = "numQTY";
                    numQTY.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.Type;
                    numQTY.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
                    // Option rows accept 1 or more, stepping by the configured spin increments;
                    // other rows start at 100 and step by 100.
                    if (ri.IsOption)
                    {
                        numQTY.MinValue = 1;
                        numQTY.SetCustomIncrements(MTSettings.DEFAULT_QTY_Spins);
                    }
                    else
                    {
                        numQTY.MinValue = 100;
                        numQTY.SetCustomIncrement(100);
                    }
                    numQTY.EndInit();
                    // The value is assigned before ValueChanged is subscribed, so the initial
                    // assignment does not call numQTY_ValueChanged. Tag carries the row's
                    // OptionRiskInfo to that handler.
                    numQTY.Value = ri.Qty;
                    numQTY.ValueChanged += numQTY_ValueChanged;
                    numQTY.Tag = ri;
                    Grid.Editor = numQTY;
                    break;
                case "PRICE":
                    // Rows without an OptionRiskInfo cancel the edit. Otherwise the price editor
                    // allows 0 to 99999999, showing two to six decimals.
                    var ri2 = GetRowOptionRiskInfo(e.Row);
                    if (ri2 is null)
                    {
                        e.Cancel = true;
                        break;
                    }
                    var editPrice = new MTNumericEdit();
                    editPrice.BeginInit();
                    editPrice.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
                    editPrice.CustomFormat = "#,###,###,##0.00####";
                    editPrice.DelayInitialEdit = true;
                    editPrice.ImagePadding = new Padding(0);
                    editPrice.MaxValue = 99999999;
                    editPrice.MinValue = 0;
                    editPrice.Name = "numPrice";
                    editPrice.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.Type;
                    editPrice.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
                    editPrice.SetCustomIncrements(MTSettings.DEFAULT_OPTION_PRICE_Spins);
                    editPrice.EndInit();
                    // As with quantity, the value is set before the handler is attached, and Tag
                    // carries the OptionRiskInfo that receives changes.
                    editPrice.Value = ri2.AtPrice;
                    editPrice.ValueChanged += editPrice_ValueChanged;
                    editPrice.Tag = ri2;
                    Grid.Editor = editPrice;
                    break;
            }
        }
        private void numQTY_ValueChanged(object? sender, EventArgs e)
        {
            // Reads the editor value, falling back to the current Qty, and casts it to int. The
            // chart is only rebuilt on a real change: Qty 5 with editor 7 sets Qty to 7 and calls
            // ResetTheChart, while a repeat of 7 does nothing.
            var numQTY = sender as MTNumericEdit;
            var ri = (numQTY?.Tag as OptionRiskInfo);
            if (numQTY is null || ri is null) return;
            int val = (int)numQTY.GetValue((decimal)ri.Qty); //make sure the quantities are all ints.
            if (ri.Qty != val)
            {
                ri.Qty = val;
                ResetTheChart();
            }
        }
        private void editPrice_ValueChanged(object? sender, EventArgs e)
        {
            // Falls back to the current AtPrice and compares exactly. Only a different value is
            // written and triggers ResetTheChart.
            var editPrice = sender as MTNumericEdit;
            var ri = (editPrice?.Tag as OptionRiskInfo);
            if (editPrice is null || ri is null) return;
            double val = (double)editPrice.GetValue((decimal)ri.AtPrice);
            if (ri.AtPrice != val)
            {
                ri.AtPrice = val;
                ResetTheChart();
            }
        }
        #endregion

        #region Show trace
        /// <summary>
        /// Draws a value callout whose pointer tip sits at (xx, yy). The box goes 3 px to the right
        /// of the point unless its right edge would pass Chart.Rect.Right, in which case it goes to
        /// the left. It goes above the point unless its top would rise past Chart.Rect.Top, in
        /// which case it goes below. The polygon runs from the tip to the box's near side, forming
        /// a wedge between that side's middle and its corner nearest the point.
        /// </summary>
        public void ShowTraceValue(Graphics g, int xx, int yy, string ValueString, Color PenCol)
        {
            var strsz = ValueString.Measure(g, Chart.GridFont);
            // The box is 2 px wider and 1 px taller than the text; for example, text measuring 40
            // by 12 gives a box of 42 by 13.
            var rect = new Rectangle(0, 0, Convert.ToInt32(strsz.Width + 2), Convert.ToInt32(strsz.Height + 1));
            System.Drawing.Point[] polygon;
            if (xx + strsz.Width + 4 < Chart.Rect.Right)
            {
                rect.X = xx + 3;
                if (yy - strsz.Height - 4 > Chart.Rect.Top)
                {
                    rect.Y = yy - 3 - rect.Height;
                    polygon = new Point[] {
                        new Point(xx, yy),
                        new Point(rect.Left, rect.Bottom - rect.Height / 2),
                        new Point(rect.Left, rect.Top),
                        new Point(rect.Right, rect.Top),
                        new Point(rect.Right, rect.Bottom),
                        new Point(rect.Left, rect.Bottom)
                    };
                }
                else
                {
                    rect.Y = yy + 3;
                    polygon = new Point[] {
                        new Point(xx, yy),
                        new Point(rect.Left, rect.Top),
                        new Point(rect.Right, rect.Top),
                        new Point(rect.Right, rect.Bottom),
                        new Point(rect.Left, rect.Bottom),
                        new Point(rect.Left, rect.Top + rect.Height / 2)
                    };
                }
            }
            else
            {
                rect.X = xx - rect.Width - 3;
                if (yy - strsz.Height - 4 > Chart.Rect.Top)
                {
                    rect.Y = yy - 3 - rect.Height;
                    polygon = new System.Drawing.Point[] {
                        new Point(xx, yy),
                        new Point(rect.Right, rect.Bottom - rect.Height / 2),
                        new Point(rect.Right, rect.Top),
                        new Point(rect.Left, rect.Top),
                        new Point(rect.Left, rect.Bottom),
                        new Point(rect.Right, rect.Bottom)
                    };
                }
                else
                {
                    rect.Y = yy + 3;
                    polygon = new System.Drawing.Point[] {
                    new Point(xx, yy),
                    new Point(rect.Right, rect.Top),
                    new Point(rect.Left, rect.Top),
                    new Point(rect.Left, rect.Bottom),
                    new Point(rect.Right, rect.Bottom),
                    new Point(rect.Right, rect.Top + rect.Height / 2)
                };
                }
            }
            // The callout is filled with the background brush, outlined in the series pen colour,
            // and the text is inset 1 px.
            g.FillPolygon(OverBackBrush, polygon);
            g.DrawPolygon(Paintbox.Pen(PenCol), polygon);
            g.DrawString(ValueString, OverFontNormal, OverFontBrush, rect.Left + 1, rect.Top + 1);
        }
        #endregion

        #region Controls

        internal void Overlay_Paint(object? sender, PaintEventArgs e)
        {
            // Overlay fonts, brushes and pens are created once, on the first paint, from the
            // ChartColors in effect at that moment. ChartColors must therefore be non-null by the
            // first paint.
            if (OverFontBold is null)
            {
                OverFontBold = Paintbox.Font(Chart.GridFont.Name, Chart.GridFont.Size, FontStyle.Bold);
                OverFontNormal = Paintbox.Font(Chart.GridFont.Name, Chart.GridFont.Size);
                Wingdings = Paintbox.Font("Wingdings", Chart.GridFont.Size + 3, FontStyle.Bold);
                OverFontBrush = Paintbox.SolidBrush(ChartColors!.Text);
                OverBackBrush = Paintbox.SolidBrush(ChartColors!.Back);
                OverFontBrushHigh = Paintbox.SolidBrush(ChartColors!.Back);
                OverBackBrushHigh = Paintbox.SolidBrush(ChartColors!.Text);
                var calcWatermark = ChartColors!.Back;
                // The configured watermark colour is used unless it is Color.Empty, in which case
                // a calculated one is used.
                var realWatermark = ChartColors!.Watermark != Color.Empty ? ChartColors!.Watermark: ChartColors!.CalcWatermarkColor();
                OverBackgndBrush = Paintbox.SolidBrush(realWatermark);
                OverTextPen = Paintbox.Pen(ChartColors!.Text);
                OverLastPricePen = Paintbox.Pen(ChartColors.Positive);
                OverTracePen = Paintbox.Pen(ChartColors.Text, 1f, System.Drawing.Drawing2D.DashStyle.Dot);
                OverLastPriceBrush = Paintbox.Brush(ChartColors.Positive);
            }
            // The closed check comes after the lazy setup, so the resources exist even if painting
            // stops here.
            if (IsClosed) return;
            try
            {
                var g = e.Graphics;
                // The chart is drawn into Chart.bmp elsewhere, so each paint only copies that
                // bitmap and draws the cheaper overlay on top. Exceptions are caught and ignored,
                // so a failing paint leaves a partial image instead of throwing out of the paint
                // event.
                if (Chart != null && Chart.bmp != null)
                    g.DrawImage(Chart.bmp, new Point(0, 0));

                Overlay_PaintMain(g);
            }
            catch (Exception) { }
        }
        public System.Drawing.Bitmap GetChart
        {
            get
            {
                // Temporarily switches to the "PURE" colour set and redraws. It then renders the
                // chart plus overlay into a new bitmap the size of the chart control, restores the
                // previous colour set and redraws again. The caller receives the new bitmap.
                var saveColor = ColorSetID;
                ColorSetID = "PURE";
                RedrawChart();
                var bm = new System.Drawing.Bitmap(chart.Width, chart.Height);
                var g = Graphics.FromImage(bm);
                PaintEventArgs e = new PaintEventArgs(g, new Rectangle(0, 0, chart.Width, chart.Height));
                Overlay_Paint(null, e);
                ColorSetID = saveColor;
                RedrawChart();
                return bm;
            }
        }
        public System.Drawing.Bitmap GetGreeksBM
        {
            get
            {
                // Same colour-set swap as GetChart, but it renders the greeks panel through
                // panGreeks_Paint into a bitmap sized like GreeksPB.
                var saveColor = ColorSetID;
                ColorSetID = "PURE";
                RedrawChart();
                var bm = new System.Drawing.Bitmap(GreeksPB.Width, GreeksPB.Height);
                var g = Graphics.FromImage(bm);
                PaintEventArgs e = new PaintEventArgs(g, new Rectangle(0, 0, bm.Width, bm.Height));
                panGreeks_Paint(null, e);
                ColorSetID = saveColor;
                RedrawChart();
                return bm;
            }
        }

        private void Overlay_PaintMain(System.Drawing.Graphics g)
        {
            // With no data, or with an empty Opt, nothing is drawn and the stored hit rectangles
            // keep their previous values. Drawing order is: last price, trace, legend, gear, then
            // error icon. Later items paint over earlier ones.
            if (!HasDataToDisplayGraph) return;
            try
            {
                if (Opt.Count == 0) return;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // A ChartLastPrice of zero, or one outside XMin..XMax, draws no marker.
                if ((ChartLastPrice != 0) && (ChartLastPrice >= Chart.XMin) && (ChartLastPrice <= Chart.XMax))
                {
                    var px = Chart.GetXPix(ChartLastPrice);

                    g.DrawLine(OverLastPricePen, px, (float)Chart.Rect.Top, px, (float)Chart.Rect.Bottom);

                    // A small triangle, 8 px wide and 4 px tall, points up from the bottom edge of
                    // the plot at the last price. The price label is placed just to its right.
                    var pt = new System.Drawing.Point[] {
                        new Point(px - 4, Chart.Rect.Bottom - 1),
                        new Point(px, Chart.Rect.Bottom - 5),
                        new Point(px + 4, Chart.Rect.Bottom - 1)};
                    g.FillPolygon(OverLastPriceBrush, pt);
                    g.DrawPolygon(OverLastPricePen, pt);
                    var str = ChartLastPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
                    var sz = "0".Measure(Chart.GridFont);
                    g.DrawString(str, Chart.GridFont, OverLastPriceBrush, px + 1, Chart.Rect.Bottom - sz.Height - 1);
                }
                // The trace appears only for a nonzero TracePrice inside the visible X range. It
                // draws a dotted vertical line and stores TraceRect around it.
                if ((TracePrice != 0) && (TracePrice >= Chart.XMin) && (TracePrice <= Chart.XMax))
                {
                    var px = Chart.GetXPix(TracePrice);
                    g.DrawLine(OverTracePen, px, (float)Chart.Rect.Top, px, (float)Chart.Rect.Bottom);
                    TraceRect = new Rectangle(px - 3, Chart.Rect.Top, px + 3, Chart.Rect.Bottom);
                    for(int i = 0; i < Chart.Series.Count; i++)
                    {
                        // Only the first series whose LineNumber equals SelectedLine gets a value
                        // callout at the trace price.
                        if(Chart.Series[i].LineNumber == SelectedLine)
                        {
                            var val = Chart.Series[i].GetYforX(Chart, TracePrice);
                            // The Y value is shown as a whole number with group separators; for
                            // example, 12345.6 becomes "12,346".
                            var str = val.ToString("###,###,###,###", MiscUtil.AppCulture);
                            ShowTraceValue(g, px, Chart.GetYPix(val),
                            str, Chart.Series[i].LinePen.Color);
                            break;
                        }
                    }
                    var pen = Paintbox.Pen(Chart.ChartColors.Text);
                    var brush = Paintbox.Brush(Chart.ChartColors.Text);
                    using (var brush2 = new SolidBrush(System.Drawing.ColorExtensions.Fade(Chart.ChartColors.Back1, Chart.ChartColors.Text, 0.2)))
                    {
                        // The trace price label sits just under the plot, centred on the line, on
                        // a background faded 20% from Back1 toward Text.
                        var str = TracePrice.ToString("###,###.##", MiscUtil.AppCulture);
                        var sz = str.Measure(Chart.GridFont);
                        var rect = new Rectangle(
                            px - Convert.ToInt32(sz.Width / 2 - 1),
                            Chart.Rect.Bottom, Convert.ToInt32(sz.Width + 1),
                            Convert.ToInt32(sz.Height));
                        //Adjust if bar goes off the edge.
                        if (rect.X < 1)
                            rect.X = 1;
                        // The left clamp runs first and the right clamp second, so if the label is
                        // wider than the plot, the right edge wins.
                        if (rect.Right > Chart.Rect.Right)
                            rect.X = Chart.Rect.Right - rect.Width;
                        g.FillRectangle(brush2, rect);
                        g.DrawRectangle(pen, rect);
                        g.DrawString(str, Chart.GridFont, brush, rect.Left + 1, rect.Top + 1);
                    }
                }

                // The legend needs at least one series with a pen, because the second pass draws
                // with Chart.Series pens.
                if (Chart.Series.Count == 0) return;
                if (Chart.Series[0].LinePen == null) return;
                int Idxs = 0;
                int wid1 = 0;
                int wid2 = 0;
                int wid3 = 0;
                int wid4 = 0;
                // LinesByDate chooses between the date-line set and the volatility-line set.
                // SelectedLine and the legend rectangles index the chosen set.
                OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                // First pass, measurement only. wid3 is the widest Label plus 25 px for the line
                // sample. wid4 is the widest Label2 plus 3. wid1 is a row height. Idxs counts the
                // active lines.
                for (int i = 0; i < Lines.Length; i++)
                {
                    if (Lines[i].Active)
                    {
                        string label = Lines[i].Label;
                        var sz = label.Measure(g, OverFontNormal);
                        wid3 = Math.Max(wid3, Convert.ToInt32(sz.Width + 25));
                        wid1 = Convert.ToInt32(sz.Height);
                        string label2 = Lines[i].Label2;
                        if (label2 != null)
                        {
                            sz = label2.Measure(g, OverFontNormal);
                            wid4 = Math.Max(wid4, Convert.ToInt32(sz.Width) + 3);
                        }
                        Idxs++;
                    }
                }
                var htOne = wid1;
                wid1 *= Idxs;
                wid3 += 2;
                wid1++;
                Point p;
                // Normally LegendPos places the legend inside Chart.Rect. During a legend drag
                // that has started moving, the position is the pre-drag origin plus the drag
                // offset, clamped to stay inside the plot with a 2 px margin at the left and top.
                if (Dragging != Drag.Legend || !DragStarted)
                    p = LegendPos.GetPosition(Chart.Rect, wid3 + wid4, wid1);
                else
                {
                    p = new Point(LegendRectBeforeDrag.X + DragOffX, LegendRectBeforeDrag.Y + DragOffY);
                    if (p.X + LegendRectBeforeDrag.Width > Chart.Rect.Right)
                        p.X = Chart.Rect.Right - LegendRectBeforeDrag.Width;
                    if (p.X < Chart.Rect.Left + 2)
                        p.X = Chart.Rect.Left + 2;
                    if (p.Y + LegendRectBeforeDrag.Height > Chart.Rect.Bottom)
                        p.Y = Chart.Rect.Bottom - LegendRectBeforeDrag.Height;
                    if (p.Y < Chart.Rect.Top + 2)
                        p.Y = Chart.Rect.Top + 2;
                }
                LegendRect = new Rectangle(p.X, p.Y, wid3 + wid4, wid1);
                g.FillRectangle(OverBackBrush, LegendRect);
                g.DrawRectangle(OverTextPen, LegendRect);
                // The gear image is created once, in the text colour of the first paint that
                // reaches this point.
                if (gear is null)
                {
                    gear = PRIRONOR.Shared.MTUtil.GetSmallGear(ChartColors.Text, true);
                }
                Idxs = 0;
                int ky = LegendRect.Top + 1;
                // Second pass, drawing. Chart.Series is indexed by the running count of active
                // lines (Idxs), while the hit rectangles are indexed by i, the line's position in
                // Lines.
                for (int i = 0; i < Lines.Length; i++)
                {
                    if (Lines[i].Active)
                    {
                        string label = Lines[i].Label;
                        string? label2 = Lines[i].Label2;
                        //draw line
                        g.DrawLine(Chart.Series[Idxs].LinePen, LegendRect.X + 3, ky + htOne / 2,
                            LegendRect.X + 23, ky + htOne / 2);
                        // Hit areas per row: the 26 px line sample, then the Label2 column (wid4
                        // wide), then the Label column, which takes the rest of the width.
                        LegendLineRect[i] = new Rectangle(LegendRect.X, ky, 26, htOne);

                        if (label2 == null)
                            LegendVal2Rect[i] = Rectangle.Empty;
                        else
                            LegendVal2Rect[i] = new Rectangle(LegendRect.X + 26, ky, wid4, htOne);
                        LegendValRect[i] = new Rectangle(LegendRect.X + wid4 + 26, ky,
                            LegendRect.Right - LegendRect.X - wid4 - 26, htOne);
                        // The selected row gets a vertical gradient: half-faded text colour at the
                        // edges and full text colour in the middle. Its labels are drawn in the
                        // background colour so they stay readable.
                        if (SelectedLine == i)
                        {
                            using (var gb = new System.Drawing.Drawing2D.LinearGradientBrush(LegendValRect[i],
                                Color.Black, Color.Black, 90))
                            {
                                var clrBlendT = new System.Drawing.Drawing2D.ColorBlend();
                                clrBlendT.Positions = new float[] { 0F, 0.5F, 1F };
                                var tranColor = ChartColors.Text.Fade(ChartColors.Back, 0.5);
                                clrBlendT.Colors = new Color[] { tranColor, ChartColors.Text, tranColor };
                                gb.InterpolationColors = clrBlendT;
                                g.FillRectangle(gb, LegendValRect[i]);

                                if (label2 != null)
                                {
                                    g.FillRectangle(gb, LegendVal2Rect[i]);  //highlight the Value area 
                                    g.DrawString(label2, OverFontNormal, OverFontBrushHigh, LegendRect.X + 26, ky);
                                }
                                g.DrawString(label, OverFontNormal, OverFontBrushHigh, LegendRect.X + wid4 + 26, ky);
                            }
                        }
                        else
                        {
                            if (label2 != null)
                                g.DrawString(label2, OverFontNormal, OverFontBrush, LegendRect.X + 26, ky);
                            g.DrawString(label, OverFontNormal, OverFontBrush, LegendRect.X + wid4 + 26, ky);
                        }
                        ky += htOne;
                        Idxs++;
                    }
                    else
                    {
                        // Inactive lines get empty rectangles here, so a legend click can never
                        // select them.
                        LegendValRect[i] = Rectangle.Empty;
                        LegendLineRect[i] = Rectangle.Empty;
                    }
                }
                // The gear box is attached to the legend's top-right corner, overlapping its
                // border by 1 px. It is outlined only on its top, right and bottom so it joins the
                // legend. GearRect is stored for chart_MouseDown and chart_MouseUp.
                var px2 = LegendRect.Right;
                var py2 = LegendRect.Top;
                var rc = new Rectangle(px2 - 1, py2, gear.Width + 4, gear.Height + 4);
                g.FillRectangle(OverBackBrush, rc);
                rc.X += 1;
                rc.Width -= 1;
                GearRect = rc;

                g.DrawLine(OverTextPen, rc.Left, rc.Top, rc.Right, rc.Top);
                g.DrawLine(OverTextPen, rc.Right, rc.Top, rc.Right, rc.Bottom);
                g.DrawLine(OverTextPen, rc.Left, rc.Bottom, rc.Right, rc.Bottom);
                g.DrawImage(gear, rc.Left + 2, rc.Top + 2);

                // A non-empty Chart.ErrorString puts an error triangle at (3, 3) and records its
                // bounds; otherwise ErrorRectangle is cleared.
                if (!string.IsNullOrEmpty(Chart.ErrorString))
                {
                    var img = Properties.Resources.ErrorTriangleSmall;
                    g.DrawImageUnscaled(img, 3, 3);
                    ErrorRectangle = new Rectangle(3, 3, img.Width, img.Height);
                }
                else
                    ErrorRectangle = Rectangle.Empty;
            }
            catch (Exception x)
            {
                // Errors during overlay drawing are logged with high severity instead of being
                // propagated.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, x);
            }
        }

        /// <summary>
        /// Each line set keeps its own selection: slot 0 for date lines and slot 1 for volatility
        /// lines. Toggling LinesByDate therefore switches to that set's remembered selection.
        /// </summary>
        private int SelectedLine { get => _selectedLine[LinesByDate ? 0 : 1]; set => _selectedLine[LinesByDate ? 0 : 1] = value; }

        private void RedrawChart(bool DoGreeks = true)
        {
            // Does nothing until the form is loaded, or once it is disposed or closed. Chart.Draw
            // renders into its bitmap, and chart.Refresh then repaints through Overlay_Paint.
            if (!IsLoaded || IsDisposed || IsClosed) return;
            Chart.ChartColors = ChartColors!;
            Chart.Draw(new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height), HasDataToDisplayGraph, LastTimeSubscribed);
            chart.Refresh();
            // The greeks panel is refreshed only when requested and visible. When the X labels
            // were reset, the greeks are recalculated for the new range.
            if (DoGreeks)
                if (panGreeks.Visible)
                {
                    panGreeks.Refresh();
                }
            if (Chart.XLabelReset)
                RecalcGreeksForChart();
        }

        private void chart_Resize(object sender, System.EventArgs e)
        {
            RedrawChart();
        }
        #endregion

        #region Mouse Actions

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!HasOpt) return;
            if (MTLogging.Level(11))
                System.Diagnostics.Debug.WriteLine(string.Format("e.Button={0}, e.Clicks={1}, e.Delta={2}, e.Location={3} MouseWheelScrollDelta={4}, MouseWheelScrollLines={5}",
                    e.Button, e.Clicks, e.Delta, e.Location, SystemInformation.MouseWheelScrollDelta, SystemInformation.MouseWheelScrollLines), nameof (OnMouseWheel));
            // The wheel movement is accumulated in notches in _scrollWheelDelta. The adjustments
            // below use e.Delta / 120 in integer arithmetic, so they count whole notches.
            var s = (double)e.Delta / SystemInformation.MouseWheelScrollDelta;
            _scrollWheelDelta += s;
            // With Ctrl held, each notch changes PriceRadius by 2% of spot. The result is kept
            // between 5% and 95% of spot and then raised to at least MINSPAN / 2. For example,
            // spot 100 and radius 20 with one notch up give 22.
            if (ControlPressed)
            {
                double UnderlyingPrice = SpotValue;
                PriceRadius = Math.Max(MINSPAN / 2, Math.Min(UnderlyingPrice * 0.95, Math.Max(UnderlyingPrice * 0.05, 
                    PriceRadius + (e.Delta / 120) * UnderlyingPrice * 0.02)));
                ResetTheChart();
            }
            else
            {
                // Without Ctrl, each notch moves SpotValue by 1%, rounded to cents: spot 50 with
                // +120 gives 50.50, and -240 gives 49.00.
                var val = SpotValue;
                if (e.Delta > 0)
                    val += (e.Delta / 120) * (double)val / 100;
                else
                    val += (e.Delta / 120) * (double)val / 100;
                val = Math.Round(val / 0.01) * .01;
                SpotValue = val;
                ResetTheChart();
            }
        }

        /// <summary>
        /// The drag mode chosen on mouse down, which chart_MouseUp acts on.
        /// </summary>
        private enum Drag { None, Legend, Gear, Chart, Trace, Name };

        /// <summary>
        /// Resets the drag state and releases mouse capture.
        /// </summary>
        private void CancelDrag()
        {
            Dragging = Drag.None;
            DragStarted = false;
            chart.Capture = false;
        }
        /// <summary>
        /// Records the start point in both pixels and chart units, and captures the mouse so the
        /// mouse up still reaches the chart. DragStarted stays false, which chart_MouseUp reads as
        /// a click without movement.
        /// </summary>
        private void StartDrag(Drag what, int X, int Y)
        {
            Dragging = what;
            DragStartXPix = X; DragStartYPix = Y;
            DragStartX = Chart.GetX(X); DragStartY = Chart.GetY(Y);
            DragStarted = false;
            chart.Capture = true;
        }
        /// <summary>
        /// Commits any visible inline number or date editor by hiding it, re-sorting the lines and
        /// rebuilding the chart. The colour picker is always hidden.
        /// </summary>
        private void FinishedEditingLine()
        {
            if (numEdit.Visible || dtEdit.Visible)
            {
                numEdit.Visible = false;
                dtEdit.Visible = false;
                SortLines();
                ResetTheChart();
            }
            colPicker.Visible = false;
        }

        //Mouse Down - determine if object or trace line is being dragged
        private void chart_MouseDown(object sender, MouseEventArgs e)
        {
            // Any inline edit is finished first. Hit order is legend, then gear, then Shift for a
            // chart drag, then a plain press for the trace; Ctrl without Shift starts nothing.
            FinishedEditingLine();
            if (!HasOpt) return;
            if (LegendRect.Contains(e.Location))
            {
                // The legend rectangle is kept from before the drag, because Overlay_PaintMain
                // positions the dragged legend from it.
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
                // For a chart drag, DragStartX is replaced with SpotValue, so the drag is measured
                // from the spot price rather than the clicked X.
                DragStartX = SpotValue;
            }
            else if (!ShiftPressed && !ControlPressed)
            {
                // The trace starts at once with DragStarted set and redraws so the line shows
                // under the cursor.
                TracePrice = Chart.GetX(e.X);
                StartDrag(Drag.Trace, e.X, e.Y);
                DragStarted = true;
                RedrawChart();
            }
        }

        private void SortLines()
        {
            // Each line is tagged with its current index in Order, and the selected indices are
            // remembered before Chart.SortLines reorders the arrays. The selection is then
            // re-found by Order. For example, a selected line at index 2 that sorts to the front
            // makes the selection 0. With no match, the stored index is kept.
            for (int i = 0; i < Chart.DateLines.Length; i++) Chart.DateLines[i].Order = i;
            for (int i = 0; i < Chart.VolLines.Length; i++) Chart.VolLines[i].Order = i;
            int dateSel = _selectedLine[0];
            int volSel = _selectedLine[1];
            Chart.SortLines();
            for (var i = 0; i < Chart.DateLines.Length; i++)
                if (Chart.DateLines[i].Order == dateSel)
                {
                    _selectedLine[0] = i;
                    break;
                }
            for (int i = 0; i < Chart.VolLines.Length; i++)
                if (Chart.VolLines[i].Order == volSel)
                {
                    _selectedLine[1] = i;
                    return;
                }
        }
        //Mouse Up - Complete whatever drag is in progress 
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            // A chart drag needs no action on release. Every branch ends in CancelDrag below.
            if (Dragging == Drag.Chart)
            {
            }
            else if (Dragging == Drag.Legend && !DragStarted)
            {
                // A legend press without movement selects the line whose sample, label or Label2
                // rectangle contains the point, then rebuilds the chart.
                var Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                for (var i = 0; i < Lines.Length; i++)
                {
                    //if legend is clicked and no movement, select that line
                    if (LegendLineRect[i].Contains(e.X, e.Y)
                        || LegendValRect[i].Contains(e.X, e.Y)
                        || LegendVal2Rect[i].Contains(e.X, e.Y))
                    {
                        SelectedLine = i;
                        ResetTheChart();
                    }
                }
            }
            else if (Dragging == Drag.Legend && DragStarted)
            {
                // A moved legend stores its new position relative to the plot, for later
                // LegendPos.GetPosition calls.
                LegendPos.Set(Chart.Rect, LegendRect, false);
            }
            else if (Dragging == Drag.Gear)
            {
                // The editor opens only if the button is released inside the gear.
                if (GearRect.Contains(e.Location))
                {
                    CancelDrag();
                    //open Editor
                    var Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                    // The editor works on the Lines array in place. The copies let the callback
                    // restore every line when the dialog is not confirmed with OK, and both
                    // outcomes re-sort the lines and rebuild the chart.
                    LinesCopy = new OptLineDefinition[Lines.Length];
                    for (var i = 0; i < LinesCopy.Length; i++)
                        LinesCopy[i] = Lines[i]?.Copy()!;
                    Action<bool> callBack = (bool HitOK) =>
                    {
                        if (!HitOK)
                        {
                            for (var i = 0; i < LinesCopy.Length; i++)
                                Lines![i] = LinesCopy[i];
                        }
                        SortLines();
                        ResetTheChart();
                    };
                    // The editor opens at the mouse position with the current colour set.
                    OptRiskLinesEditor.ShowEditor(chart, Lines, callBack, e.Location, ColorSetID);
                }
            }
            // This is reached after every branch, including the gear branch, which has already
            // cancelled; repeating it only resets the same fields.
            CancelDrag();
        }

        #endregion
    }
}
