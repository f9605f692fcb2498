/*
 * Handles mouse-driven editing on the chart window. It starts new drawing items, drags the price
 * (Y) and time (X) axes to change their padding or range, paints the overlays that give drag
 * feedback, and snaps drawing points to nearby candle prices. StartAxisDrag takes a copy of
 * AxisParams and the visible price span. DoAxisDragging then recomputes padding, absolute range or
 * window size from that copy and the offset between AxisDraggingStart and AxisDraggingPoint, and
 * ends with ChartDataUpdated. Overlay_PaintAxisDragger stores AxisDraggerRect on each paint, and
 * StartAxisDrag later hit-tests against it. StartDrawItem builds DrawingItem from
 * SelectedDrawType, applies saved or fallback styling, and seeds its first two coordinates at the
 * click point, snapped when enabled.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using C1.Win.C1Command;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
#endregion

namespace PRIRONOR
{
    /*********************************************************************************************************************
     * Suspension of disbelief: The x-values in the chart (chart x-values) are the ordinal number of the candle, e.g.
     * the first candle has x-value 0, the second candle has x-value 1 and so on. The conversion between chart x-value and
     * candle-index is done purely in the ChartDataFuncs code. Most of the rest of the ChartWindow codebase is unaware of this.
     *********************************************************************************************************************/

    /// <summary>
    /// Main chart window
    /// </summary>
    public partial class ChartWindow 
    {
        /// <summary>
        /// Cursor of the chart at index CursorChart. Reading it logs a critical error and returns
        /// null if the chart list or that chart cannot be reached.
        /// </summary>
        public Cursor ChartCursor
        {
            get
            {
                try
                {
                    return Charts[CursorChart].TheChart.Cursor;
                }
                catch (Exception e)
                {
                    MTErrorObj err = new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                        null, null, e,
                        $"ChartCursor GET error: , CursorChart={CursorChart}, Charts is {(Charts==null ? "" : "not ")}null");
                    MTError.AddError(err);
                    return null;
                }
            }
            // Setting is ignored for Cursors.No, after the window is closed, and when CursorChart
            // is past the end of Charts. Any other failure is logged unless the window is closed
            // or disposed by the time it is caught.
            set
            {
                try
                {
                    if (value != Cursors.No && IsClosed==false)
                    {
                        if (CursorChart < Charts.Count)
                            Charts[CursorChart].TheChart.Cursor = value;
                    }
                }
                catch (Exception e)
                {
                    if (IsClosed || IsDisposed)
                        return;
                    // These record which link in Charts[CursorChart].TheChart was null, so the log
                    // entry shows where the lookup failed. They stay null, and print as empty
                    // text, when Charts itself is null.
                    string c_cursor=null;
                    string t_chart=null;
                    if (Charts!=null)
                    {
                        c_cursor = Charts[CursorChart] == null ? "null" : "not null";
                        if (Charts[CursorChart] != null)
                        {
                            t_chart = Charts[CursorChart].TheChart == null ? "null" : "not null";
                        }
                    }
                     
                    MTErrorObj err = new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                        null, null, e,
                        $"ChartCursor SET error: , CursorChart={CursorChart}, Charts is {(Charts == null ? "" : "not ")}null, cursorChart={c_cursor}, theChart={t_chart}");
                    MTError.AddError(err);
                }
            }
        }
        /// <summary>
        /// Turns the pending mouse-down into a live drawing item on MouseActionChart. Trading tools
        /// never start here. A draw type that is not listed in the switch leaves DrawingItem
        /// holding whatever it held before.
        /// </summary>
        protected void StartDrawItem()
        {
            if (SelectedDrawType == DrawType.Trading_Tool)
                return;

            // Cleared before the Tag check, so every path except the trading-tool return clears
            // it, even the early return below.
            PendingDrawingItem = false;

            int chartIndex;
            try
            {
                // The chart's Tag holds its index into Charts. The cast throws, and the method
                // returns, if the Tag is missing or not an int, and in that case IsDrawingItem is
                // never set.
                chartIndex = (int)MouseActionChart.Tag;
            }
            catch
            {
                return;
            }

            IsDrawingItem = true;
            // Selected drawing ID before this item is set up. It is compared at the end to decide
            // whether all charts need a refresh.
            long UniqueID = DrawingItemSelectedDrawingID;
            // Capturing the mouse keeps move and up events coming to this chart while the item is
            // dragged out, even past its edge.
            MouseActionChart.Capture = true;
            DrawCursor = SetToCursor;
            switch (SelectedDrawType)
            {
                case DrawType.TrendLine:
                case DrawType.Channel_Base:
                    DrawingItem = new ChartDrawItem_Line();
                    break;
                case DrawType.HLine:
                    DrawingItem = new ChartDrawItem_HLine();
                    break;
                case DrawType.Andrew_PitchFork:
                    DrawingItem = new ChartDrawItem_Pitchfork();
                    // These types set RelevantCoords to 2 right after construction; the other
                    // types keep whatever their constructor set.
                    DrawingItem.RelevantCoords = 2;
                    break;
                case DrawType.Other_Channel:
                    DrawingItem = new ChartDrawItem_Channel();
                    DrawingItem.TextColor = (MTColor)ChartColors.Annotations;
                    DrawingItem.RelevantCoords = 2;
                    break;
                case DrawType.Other_Triangle:
                    DrawingItem = new ChartDrawItem_Triangle();
                    DrawingItem.RelevantCoords = 2;
                    break;
                case DrawType.RiskReward_Ratio:
                    DrawingItem = new ChartDrawItem_RiskReward();
                    DrawingItem.RelevantCoords = 2;
                    break;
                case DrawType.Rectangle:
                    DrawingItem = new ChartDrawItem_Box();
                    break;
                case DrawType.Text:
                    DrawingItem = new ChartDrawItem_Text();
                    DrawingItem.TextColor = (MTColor)ChartColors.Text;
                    break;
                case DrawType.FibonacciTrace:
                    DrawingItem = new ChartDrawItem_FibTrace();
                    break;
                case DrawType.FibonacciExp_Oct:
                    DrawingItem = new ChartDrawItem_FibExpansion();
                    DrawingItem.RelevantCoords = 2;
                    break;
                case DrawType.FibonacciFan:
                    DrawingItem = new ChartDrawItem_FibFan();
                    break;
                case DrawType.FibTime:
                    DrawingItem = new ChartDrawItem_FibTime();
                    break;
                case DrawType.Oval:
                    DrawingItem = new ChartDrawItem_Oval();
                    break;
                case DrawType.Gann_Circle360:
                    DrawingItem = new ChartDrawItem_Circle();
                    break;
                case DrawType.Gann_Spiral:
                    DrawingItem = new ChartDrawItem_Spiral();
                    break;
            }

            bool paramsSetByUser = false;//A flag to check for user Settings
            // Saved defaults are applied only when the settings hold an entry under this draw
            // type's name and the editor manages to load them. Only then are the fallback colours
            // below skipped.
            if (MTSettings.IndicatorDefaults.ContainsKey(SelectedDrawType.ToString()))
            {
                AnnotationParamEditor paramEditor = new AnnotationParamEditor();
                paramEditor.DrawingType = SelectedDrawType;
                if (paramEditor.LoadDefaults())
                {
                    // taking last used values from the user account as defaults
                    paramEditor.GetParams(this.DrawingItem);
                    paramsSetByUser = true;
                }                
            }
            // The absolute-size text flag is read before the next line clears it. A text item
            // therefore takes SetTextFixedSize from the user's defaults, while the item itself
            // starts without the flag.
            SetTextFixedSize = SelectedDrawType == DrawType.Text &&
                               (((DrawingItem.Flags & DrawItemFlags.TextAbsSize) != 0) ? true : false);

            DrawingItem.Flags &= ~DrawItemFlags.TextAbsSize; //Removing the torn text style validation            
            if (paramsSetByUser == false)
            {
                // Fallback styling when no saved defaults were applied. Fibonacci tools fill with
                // their line colour. Risk/reward keeps its constructor colours. Every other type
                // fills with the chart background colour. All types except risk/reward get DoFill
                // 0 and FillOpacity 30.
                DrawingItem.LineColor = new MTColor(9);

                switch (DrawingItem.DrawType)
                {
                    case DrawType.FibonacciTrace:
                    case DrawType.FibonacciFan:
                    case DrawType.FibonacciExp_Oct:
                        DrawingItem.FillColor = DrawingItem.LineColor;
                        DrawingItem.DoFill = 0;
                        DrawingItem.FillOpacity = 30;
                        break;
                    case DrawType.RiskReward_Ratio:
                        break;
                    default:
                        DrawingItem.FillColor = new MTColor(ChartColors.Back);
                        DrawingItem.DoFill = 0;
                        DrawingItem.FillOpacity = 30;
                        break;
                }
            }
            // Flags are copied before IsModified is cleared, so DrawingItemOrigFlags still holds
            // that bit if the defaults had set it.
            DrawingItemOrigFlags = DrawingItem.Flags;
            DrawingItem.Flags &= ~PRIRONOR.StoredData.DrawItemFlags.IsModified;   // reset the save flag for this new item

            // Ties the item to its chart through that chart's DrawingID rather than its index in
            // Charts.
            DrawingItem.WhichChart = Charts[chartIndex].DrawingID;
            // Start time in ticks of DateTime.Now, which are 100-nanosecond units.
            DrawingItemStartTime = DateTime.Now.Ticks;

            int startX = PendingDrawingItemStart.X;
            int startY = PendingDrawingItemStart.Y;
            // Only the main chart (index 0) snaps. Ovals, circles and spirals are left out, so their
            // start point stays where the user clicked.
            if (DrawSnapToCandles && chartIndex == 0 && DrawingItem.DrawType != DrawType.Oval && DrawingItem.DrawType != DrawType.Circle && DrawingItem.DrawType != DrawType.Spiral)
                SnapDrawToCandles(ref startX, ref startY, out double _);

            // The start point is kept both as drawn and as passed through
            // DrawingItem.UnrotatePoint, together with the item's RotateAngle at this moment.
            DrawingItemStartPoint = new Point(startX, startY);
            DrawingItemStartPointUnrotated = DrawingItem.UnrotatePoint(DrawingItemStartPoint);
            DrawingItemStartAngle = DrawingItem.RotateAngle;
            // Both coordinates start at the same point, so the item has zero size until the mouse
            // moves. CalcRotation runs on these pixel coordinates, and the rotated copies are then
            // overwritten with the same values.
            DrawingItem.PixelCoord[0] = (PointF)DrawingItemStartPoint;
            DrawingItem.PixelCoord[1] = (PointF)DrawingItemStartPoint;
            DrawingItem.CalcRotation();
            DrawingItem.RotatedPixelCoord[0] = DrawingItem.PixelCoord[0];
            DrawingItem.RotatedPixelCoord[1] = DrawingItem.PixelCoord[1];

            // A new item carries DrawingItemNum -1 and starts with DrawingItemPoint 1, which is
            // the index of the second seeded coordinate.
            DrawingItemNum = -1;

            DrawingItemPoint = 1;

            // All charts are refreshed only if the selected drawing ID changed while the item was
            // being built. Otherwise only the selection-changed handler runs.
            if (UniqueID != DrawingItemSelectedDrawingID)
            {
                Charts.RefreshAll();
            }

            DrawItemSelectedChanged();
        }        

        /// <summary>
        /// Switches from a pending to an active axis drag. With Force true the drag always counts
        /// as a grab of the Y-axis handle. Otherwise it counts only when (X, Y) lies in
        /// AxisDraggerRect, the rectangle saved by the last Overlay_PaintAxisDragger.
        /// </summary>
        protected void StartAxisDrag(int X, int Y, bool Force = false)
        {
            PendingAxisDragging = false;
            IsAxisDragging = true;
            // An X drag tracks the bottom axis rectangle; any other value tracks the vertical one.
            if (WhichAxisDragging == 'X')
                MouseOverAxisRect = BottomAxisRectangle;
            else
                MouseOverAxisRect = VertAxisRectangle;
            IsAxisDragger = Force ? true : AxisDraggerRect.Contains(X, Y);
            AxisDraggingStart = PendingAxisDraggingStart;
            // DoAxisDragging computes each new value from this copy plus the total mouse offset
            // since the drag began, so repeated move events do not add up.
            DragStartAxisParams = AxisParams.Copy();
            Steema.TeeChart.Axis minMaxAxis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
            // Price span of the first axis of chart 0 when the drag starts. Pixel offsets are
            // scaled by this fixed value, so the drag's sensitivity does not change as the axis
            // range changes mid-drag.
            AxisDraggingInitRange = Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin;   // NOTE this will have to be adjusted for log charts
            if (MouseActionChart != null)
            {
                MouseActionChart.Capture = true;
            }
            // The current point starts equal to the start, so the first DoAxisDragging call sees a
            // zero offset. The Y branch returns without a refresh, while the X branch still stores
            // a padding and refreshes.
            AxisDraggingPoint = AxisDraggingStart;
            DoAxisDragging();
        }

        /// <summary>
        /// Draws the Y-axis drag handle: a vertical bar between two triangles. It is centred on
        /// half the axis height and shifted by the drag offset while IsAxisDragger is set. It sits
        /// at the left edge when the axis rectangle starts at x 0, otherwise 10 pixels in from the
        /// right edge. Unless hovered or dragged, it is drawn faint, at alpha 80.
        /// </summary>
        private void Overlay_PaintAxisDragger(Graphics g)
        {
            if (WhichAxisDragging == 'Y') // we don't drag the x axis
            {
                int width = 10;
                int height = 7;
                int dist = 5;
                int left = VertAxisRectangle.Left == 0 ? 0 : VertAxisRectangle.Right-width;
                int top = VertAxisRectangle.Height / 2;
                if (IsAxisDragger)
                    top = top + AxisDraggingPoint.Y - AxisDraggingStart.Y;
                Color c = ChartColors.Text;
                if (!MouseOverAxisDragger && !IsAxisDragger)
                    c = Color.FromArgb(128 - 48, c.R, c.G, c.B);

                // The hit area spans the full axis width and is 14 pixels tall, centred on the
                // handle. It is rebuilt on every paint, so StartAxisDrag tests against the
                // position last drawn.
                AxisDraggerRect = new Rectangle(VertAxisRectangle.Left, top - height, VertAxisRectangle.Width, height * 2);
                // The smoothing mode is swapped for the handle and restored afterwards, so later
                // overlay painting keeps its own setting.
                SmoothingMode oldsmoothingMode = g.SmoothingMode;
                g.SmoothingMode = (SETTINGS_AntiAliasLines) ? MTSettings.DoAntialiasing : MTSettings.NoAntialiasing;
                using (SolidBrush brush = new SolidBrush(c))
                {
                    using (Pen P = new Pen(c))
                    {
                        // Upper triangle: apex at top - 7, with a base 5 pixels lower and 10 wide.
                        // The second triangle mirrors it below, and the 2-pixel bar joins the two
                        // bases from top - 2 to top + 2.
                        Point[] points = new Point[]
                        {
                            new Point(left + width / 2 + dist, top - height + dist),
                            new Point(left + width / 2 - dist, top - height + dist),
                            new Point(left + width / 2, top - height),
                        };
                        g.FillPolygon(brush, points);
                        points = new Point[]
                        {
                            new Point(left + width / 2 + dist, top + height - dist),
                            new Point(left + width / 2 - dist, top + height - dist),
                            new Point(left + width / 2, top + height),
                        };
                        g.FillPolygon(brush, points);
                        g.FillRectangle(brush, left + width / 2 - 1, top - height + dist, 2, height * 2 - dist * 2);
                    }
                }
                g.SmoothingMode = oldsmoothingMode;
            }
        }

        /// <summary>
        /// Paints a label box naming the current axis setting during an axis drag. For Y the box is
        /// vertically centred on the plot area, against the left edge when the left axis is visible
        /// and against the right edge otherwise. For X it is centred horizontally, with its top
        /// three label heights plus 3 pixels above the plot bottom.
        /// </summary>
        private void Overlay_PaintAxisDrag(Graphics g)
        {
            Rectangle chartRect = mainChart.Chart.AdjustedChartRect;
            string s = null,
                   s2 = null;
            // s is the text that gets drawn. s2 is only measured to size the box and mostly uses
            // zero-padded four-decimal formats.
            if (WhichAxisDragging == 'Y')
            {
                switch (AxisParams.AxisType)
                {
                    case ChartAxisParams.AxisTypeEnum.Dynamic:
                        if (AxisParams.PaddingType == ChartAxisParams.PaddingTypeEnum.Points)
                        {
                            // Points padding is formatted through FormatLabel with the chart's
                            // value format string. For BTC symbols the label itself sizes the box;
                            // otherwise a four-decimal template does.
                            s = "Dynamic: Padding " + FormatLabel(ChartData.Symbol.IsCryptoCurrency, ChartData.IsBTC, AxisParams.Padding, 1, Charts[0].ChartValueFormatString);
                            s2 = ChartData.IsBTC ? s : "Dynamic: Padding " + AxisParams.Padding.ToString("#,##0.0000", MTSettings.AppCulture);
                        }
                        else
                        {
                            s = "Dynamic: Padding " + AxisParams.Padding.ToString("##0.####", MTSettings.AppCulture) + "%";
                            s2 = "Dynamic: Padding 00.0000%"; // for the 'box'
                        }
                        break;
                    case ChartAxisParams.AxisTypeEnum.Absolute:
                        s = "Absolute: " + AxisParams.AbsFrom.ToString("##,##0.####", MTSettings.AppCulture) + " to " +
                            AxisParams.AbsTo.ToString("##,##0.####", MTSettings.AppCulture);
                        s2 = "Absolute: " + AxisParams.AbsFrom.ToString("##,#00.0000", MTSettings.AppCulture) + " to " +
                             AxisParams.AbsTo.ToString("##,#00.0000", MTSettings.AppCulture);
                        break;
                    case ChartAxisParams.AxisTypeEnum.SlidingWindow:
                        s = "Sliding Window: " + AxisParams.WindowSize.ToString("#,##0.####", MTSettings.AppCulture) +
                            (AxisParams.WindowSizePercent ? "%" : "");
                        s2 = "SlidingWindow: " + AxisParams.Padding.ToString("#,##0.0000", MTSettings.AppCulture);
                        break;
                }

                // Auto and any other unlisted axis type leave s null, so nothing is drawn for
                // them.
                if (!string.IsNullOrEmpty(s))
                {
                    Font TickFont = mainChart.Chart.Axes.Bottom.Labels.Font.DrawingFont;
                    using (Pen P = new Pen(ChartColors.Text))
                    {
                        // This alpha-230 background brush is disposed in the finally block rather
                        // than in a using block.
                        SolidBrush br = new SolidBrush(Color.FromArgb(230, ChartColors.Back.R, ChartColors.Back.G,
                                                                      ChartColors.Back.B));
                        try
                        {
                            using (SolidBrush sbr = new SolidBrush(ChartColors.Text))
                            {
                                SizeF sz = s2.Measure(TickFont);
                                int w = Convert.ToInt32(sz.Width) + 10;
                                int h = Convert.ToInt32(sz.Height) + 2;
                                // The box is as wide as the measured template plus 10 and as tall
                                // as the text plus 2. The text is inset 5 pixels from the left and
                                // 1 pixel from the top.
                                Rectangle rc = mainChart.Axes.Left.Visible ? new Rectangle(chartRect.Left, chartRect.Top + chartRect.Height/2 - h/2, w, h) 
                                    : new Rectangle(chartRect.Right - w, chartRect.Top + chartRect.Height / 2 - h / 2, w, h);
                                g.FillRectangle(br, rc);
                                g.DrawRectangle(P, rc);
                                g.DrawString(s, TickFont, sbr, rc.Left + 5, rc.Top + 1);
                            }
                        }
                        finally
                        {
                            if (br != null) ((IDisposable) br).Dispose();
                        }
                    }
                }
            }
            else if (WhichAxisDragging == 'X')
            {
                if (ChartData.ChartIsTimeBased && TimeBasedXPaddingByTime)
                {
                    // Time padding is held in ticks, and whole days are folded into the hours, so
                    // 1 day 2 hours 5 minutes shows as Padding 26:05.
                    TimeSpan ts = new TimeSpan(AxisParams.XTimePadding);
                    s = $"Padding {ts.Days * 24 + ts.Hours}:{ts.Minutes.ToString("00")}";
                }
                else
                {
                    s = $"Padding {AxisParams.XBarPadding} bars";
                }

                Font TickFont = mainChart.Chart.Axes.Bottom.Labels.Font.DrawingFont;
                using (Pen P = new Pen(ChartColors.Text))
                {
                    using (SolidBrush br = new SolidBrush(Color.FromArgb(230, ChartColors.Back.R, ChartColors.Back.G,
                           ChartColors.Back.B)))
                    {
                        using (SolidBrush sbr = new SolidBrush(ChartColors.Text))
                        {
                            SizeF sz = s.Measure(TickFont);
                            int w = Convert.ToInt32(sz.Width) + 10;
                            int h = Convert.ToInt32(sz.Height) + 2;
                            Rectangle rc = new Rectangle((chartRect.Left + chartRect.Right - w) / 2, chartRect.Bottom - 3 - h*3, w, h);
                            g.FillRectangle(br, rc);
                            g.DrawRectangle(P, rc);
                            g.DrawString(s, TickFont, sbr, rc.Left + 5, rc.Top + 1);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// In Absolute mode, shifts the range up by the price span of 15 pixels. With a visible
        /// span of 100 over a 300-pixel axis, both AbsFrom and AbsTo rise by 5. Other axis types
        /// are left unchanged, but the chart data is refreshed either way.
        /// </summary>
        protected void ScrollUp()
        {
            if (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Absolute)
            {
                double value = 15 * (Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin) / (VertAxisRectangle.Bottom - VertAxisRectangle.Top);
                AxisParams.AbsTo += value;
                AxisParams.AbsFrom += value;
            }
            ChartDataUpdated(false, false);
        }
        
        /// <summary>
        /// Mirror of ScrollUp, except the range moves down only while AbsFrom is greater than the
        /// 15-pixel step, so AbsFrom stays above zero. With a step of 5 and AbsFrom at 4, nothing
        /// moves.
        /// </summary>
        protected void ScrollDown()
        {
            if (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Absolute)
            {
                double value = 15 * (Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin) / (VertAxisRectangle.Bottom - VertAxisRectangle.Top);
                if (AxisParams.AbsFrom > +value)
                {
                    AxisParams.AbsTo -= value;
                    AxisParams.AbsFrom -= value;
                }
            }
            ChartDataUpdated(false, false);
        }
        
        /// <summary>
        /// Applies the mouse offset since StartAxisDrag to the axis settings, then refreshes the
        /// chart. X drags change XTimePadding or XBarPadding. Y drags change dynamic padding, the
        /// absolute range, or the sliding window size. Each value is computed from the values saved
        /// when the drag started, not from the previous move.
        /// </summary>
        protected void DoAxisDragging()
        {
            // An X drag needs at least one candle. Without ChartData or candles nothing changes,
            // but the chart is still refreshed at the end.
            if (WhichAxisDragging == 'X' && ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0)
            {
                // NOTE 1. hmm...the paddings aren't really coordinates..they resolve relative to the chart? 
                int deltaX = (AxisDraggingPoint.X - AxisDraggingStart.X);
                // Half this width is the scale: dragging that far right adds one full unit of the
                // chosen measure.
                int axisWidth = BottomAxisRectangle.Width;
                if (ChartData.ChartIsTimeBased)
                {
                    if (TimeBasedXPaddingByTime)
                    {
                        // Upper bound in ticks: from the last candle's timestamp to the rollover
                        // of the last offset, plus the length of each future session, capped at
                        // the visible x-span times 10000.
                        TimeOffset offset = ChartData.Offsets[ChartData.Offsets.Length - 1];
                        long lastTime = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].OrigTimestamp;
                        long values = offset.Rollover;
                        for (int i = 0; i < ChartData.FutureOffset.Length; i++)
                            values += ChartData.FutureOffset[i].OrigSessionEnd - ChartData.FutureOffset[i].OrigSessionStart;
                        values -= lastTime;
                        values = Math.Min(values, Convert.ToInt64((Charts.ChartXMax - Charts.ChartXMin) * 10000));
                        // Dragging right grows the padding up to that bound, and dragging left
                        // shrinks it toward 0. With a bound of 8000, an 800-pixel axis and deltaX
                        // 100, the pad grows by 8000*100/400 = 2000. A zero offset leaves
                        // BottomAxisTimePad at its previous value.
                        if (deltaX > 0)
                            BottomAxisTimePad = Math.Min(values, AxisDraggingXTimePaddingStart + (values * deltaX) / (axisWidth / 2));
                        else if (deltaX < 0)
                            BottomAxisTimePad = Math.Max(0, AxisDraggingXTimePaddingStart + (values * deltaX) / (axisWidth / 2));
                        AxisParams.XTimePadding = BottomAxisTimePad;
                    }
                    else
                    {
                        TimeOffset offset = ChartData.Offsets[ChartData.Offsets.Length - 1];
                        long lastTime = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].OrigTimestamp;
                        // The same span, divided by CandleSize, gives the number of candles that
                        // bounds the bar padding.
                        long values = offset.Rollover - lastTime;
                        for (int i = 0; i < ChartData.FutureOffset.Length; i++)
                            values += ChartData.FutureOffset[i].OrigSessionEnd - ChartData.FutureOffset[i].OrigSessionStart;
                        values = values / ChartData.CandleSize;
                        // Bars are added in proportion to the candles visible at mouse-down. With
                        // 120 visible, an 800-pixel axis and deltaX 100, it adds 120*100/400 = 30
                        // bars. Integer division truncates toward zero, so a small leftward move
                        // such as deltaX -3 changes nothing.
                        if (deltaX > 0)
                            BottomAxisTimePad = Math.Min(values, AxisDraggingXBarPaddingStart + (VisCandlesAtMouseDown * deltaX) / (axisWidth / 2));
                        else if (deltaX <= 0)
                            BottomAxisTimePad = Math.Max(0, AxisDraggingXBarPaddingStart + (VisCandlesAtMouseDown * deltaX / (axisWidth / 2)));
                        // BottomAxisTimePad holds a bar count on this path before it is copied
                        // into XBarPadding.
                        AxisParams.XBarPadding = BottomAxisTimePad;
                    }
                }
                else
                {
                    // On this path the padding is capped at a fixed 1400 candles instead of a
                    // bound taken from session data.
                    long maxCandles = 1400;
                    long visibleCandles = VisCandlesAtMouseDown;

                    // the padding can only be used in integer-width chunks, that are the width of a candle
                    // NOTE use the saved sizes at the time the dragging was started
                    if (deltaX > 0)
                        BottomAxisTimePad = Math.Min(maxCandles, AxisDraggingXBarPaddingStart + (visibleCandles * deltaX) / (axisWidth / 2));
                    else if (deltaX <= 0)
                        BottomAxisTimePad = Math.Max(0, AxisDraggingXBarPaddingStart + (visibleCandles * deltaX / (axisWidth / 2)));
                    AxisParams.XBarPadding = BottomAxisTimePad;
                }
            }
            else if (WhichAxisDragging == 'Y')
            {
                // For Y, moving the mouse up gives a positive deltaY. Off the handle, a drag that
                // starts above the axis midpoint has its sign flipped, so dragging down from the
                // upper half is positive as well.
                int chartMiddle = (VertAxisRectangle.Top + VertAxisRectangle.Bottom) / 2;
                bool justAboveMiddle = AxisDraggingStart.Y < chartMiddle;
                int deltaY = -(AxisDraggingPoint.Y - AxisDraggingStart.Y);
                if (justAboveMiddle && !IsAxisDragger)
                    deltaY = -deltaY;
                if (deltaY == 0)
                    return;
                // Padding with a magnitude above 1e15 is reset to 0 before it is used.
                if (Math.Abs(AxisParams.Padding) > 1000000000000000)
                    AxisParams.Padding = 0;
                LastAxisDraggingPoint.Y = AxisDraggingPoint.Y;    
                // at this point, the drag can only result in a specified dynamic padding or a specified absolute range. if specified as percent, we work with the converted points value (if vert range is zero (single point value), the middle text toolbar (+0->0.0000%) is the only way to leave this position
                switch (AxisParams.AxisType)
                {
                    // A drag in Auto mode converts the axis to Dynamic and starts from a padding
                    // of 0 instead of the saved one.
                    case ChartAxisParams.AxisTypeEnum.Dynamic:
                    case ChartAxisParams.AxisTypeEnum.Auto:
                        AxisParams.AxisType = ChartAxisParams.AxisTypeEnum.Dynamic;
                        double originalPadding = DragStartAxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Auto ? 0 :
                          DragStartAxisParams.Padding;
                        // Points padding grows by 2.5 times the drag's share of twice the
                        // midpoint, times the start range. With deltaY 40, range 100 and midpoint
                        // 200, it adds 2.5*40*100/400 = 25. Percent padding uses 50 in place of
                        // the range, so the same drag adds 12.5 percent. Neither kind can drop
                        // below 0.
                        if (AxisParams.PaddingType == ChartAxisParams.PaddingTypeEnum.Points)
                        {
                            AxisParams.Padding = Math.Max(0, originalPadding + 2.5 * deltaY * AxisDraggingInitRange / (chartMiddle * 2));
                        }
                        else
                        {
                            AxisParams.Padding = Math.Max(0, originalPadding + 2.5 * deltaY * 50d / (chartMiddle * 2));
                        }
                        break;
                    case ChartAxisParams.AxisTypeEnum.Absolute:
                        // Grabbing the handle moves the whole range. Each pixel is worth the start
                        // range divided by the axis height, and moving the mouse up lowers both
                        // ends. With range 100 over 400 pixels, a 20-pixel upward drag takes 5 off
                        // both AbsFrom and AbsTo.
                        if (IsAxisDragger)
                        {
                            // Downward moves always apply. An upward move applies only while the
                            // current AbsFrom is larger than the shift it would make.
                            if (deltaY < 0 || (AxisParams.AbsFrom > (deltaY * AxisDraggingInitRange / (VertAxisRectangle.Bottom - VertAxisRectangle.Top)) ))
                            {
                                // note only drag-move is allowed to work below 0 (and will stay parallel), but we also reduce from the top if drag-move goes down
                                AxisParams.AbsTo = DragStartAxisParams.AbsTo - deltaY * AxisDraggingInitRange / (VertAxisRectangle.Bottom - VertAxisRectangle.Top);
                                AxisParams.AbsFrom = DragStartAxisParams.AbsFrom - deltaY * AxisDraggingInitRange / (VertAxisRectangle.Bottom - VertAxisRectangle.Top);
                            }
                        }
                        else
                        {
                            // Off the handle, a drag that starts above the middle moves only
                            // AbsTo, and one that starts below moves only AbsFrom. Each end is
                            // kept at least 0.001 away from the other.
                            if (justAboveMiddle)
                                AxisParams.AbsTo = Math.Max(AxisParams.AbsFrom + 0.001, DragStartAxisParams.AbsTo + deltaY * AxisDraggingInitRange / (VertAxisRectangle.Bottom - VertAxisRectangle.Top));
                            else
                                AxisParams.AbsFrom = Math.Min(AxisParams.AbsTo - 0.001, DragStartAxisParams.AbsFrom - deltaY * AxisDraggingInitRange / (VertAxisRectangle.Bottom - VertAxisRectangle.Top));
                        }
                        break;
                    case ChartAxisParams.AxisTypeEnum.SlidingWindow:
                        // The sliding window grows by the drag's share of twice the midpoint times
                        // the start range, never below 0. From then on it is an absolute size
                        // rather than a percentage.
                        double originalwindowsize = DragStartAxisParams.WindowSize;
                        AxisParams.WindowSize = Math.Max(0, originalwindowsize + deltaY * AxisDraggingInitRange / (chartMiddle * 2));
                        AxisParams.WindowSizePercent = false;
                        break;
                }
            }
            // Every path ends in this refresh, including an X drag with no candles; only a zero Y
            // offset returns before it.
            ChartDataUpdated(false, false);
        }

        /// <summary>
        /// When the mouse leaves a chart, hides the price tooltip and clears hover state. While the
        /// drag-box menu is showing, it stops right after hiding the tooltip. Unless the trace is
        /// frozen, it also drops the trace, releases mouse capture, restores the general cursor and
        /// updates the linked trace group. Exceptions are logged at low severity, not rethrown.
        /// </summary>
        private void mainChart_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                PriceTooltipHide();
                if (DragBoxesMenuIsShowing())
                    return;
                MouseOnChart = false;

                HighlightIndicator(MouseOverLegendChartNum, MouseOverLegend, false);
                MouseOverLegend = -1;
                MouseOverAxisDragger = false;
                // Sentinel values clear the anchor position and the legend chart number.
                AnchorShowingX = Int32.MinValue;
                MouseOverLegendChartNum = -100;
                if (Charts == null)
                    return;

                Steema.TeeChart.TChart potentialNull = sender as Steema.TeeChart.TChart;
                // Only a chart whose Tag is an int index into Charts goes on to the trace and drag
                // reset below.
                if (!(potentialNull.Tag is Int32))
                    return;

                if (!IsTraceFrozen)
                {
                    TraceShowManual = false;
                    _traceIndex = -1;
                    _tracePointIndex = -1;
                    if (MouseActionChart != null)
                    {
                        MouseActionChart.Capture = false;
                        MouseActionChart = null;
                    }
                    ChartCursor = GeneralChartCursor;
                    ResetDragBoxMaxWidths();
                    int chartIndex = (int) potentialNull.Tag;
                    if (Charts[chartIndex] == null)
                        return;

                    if (TraceLinkColor != MTLinkColor.None)
                    {
                        // This window's trace link colour, when it has one, gets its shared group
                        // value updated as the mouse leaves.
                        MTSettings.TraceLinkMgr.SetGroupValue(TraceLinkColor, 0, true, null, 0, false);
                        TraceShowManual = false;
                    }
                }

                // NOTE never interrupt the placement because of this
                if (!IsDraggingCapsulePlacement)
                    Dragging = ChartDragItemType.None;

                MouseOverAxis = false;
                // Off the GUI thread, the clearing below is logged at low severity but still
                // carried out.
                if (InvokeRequired)
                    MTError.AddError(new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None,
                        null, null, null, "DrawingItem is being nulled NOT in GUI context - 11!"));
                // Any item being drawn is abandoned on leave. The DrawingItem object itself is
                // kept while a prompt is open.
                IsDrawingItem = false;
                if (!IsInPrompt)
                    DrawingItem = null;
                // Overlays are repainted so hover and drag feedback disappear from the chart.
                Charts.RefreshOverlays();
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                    null, null, ex, "CHART.MAIN_MOUSELEAVE");
                MTError.AddError(err);
            }
        }
        
        /// <summary>
        /// Created on first use with a delay of 50 and a name used in its errors. CompareExchange
        /// stores the new instance only if the field is still null. Only the caller whose instance
        /// was stored sets its sync context and error action, so concurrent first calls share one
        /// instance.
        /// </summary>
        public MTDelayedAction DelayedActionShowPriceTooltip
        {
            get
            {
                if (_delayedActionShowPriceTooltip == null)
                {
                    if (Interlocked.CompareExchange(ref _delayedActionShowPriceTooltip, new MTDelayedAction(50, "ChartWindow.Code-ShowPriceTooltip"), null) == null)
                    {
                        _delayedActionShowPriceTooltip.GetSyncContext = GetSyncContext;
                        _delayedActionShowPriceTooltip.ErrorAction = MTErrorObj.Actions.Log;
                    }
                }

                return _delayedActionShowPriceTooltip;
            }
        }

        /// <summary>
        /// Snaps the given pixel position to the nearest price of a nearby candle; returns true if the position changed
        /// </summary>
        public bool SnapDrawToCandles(ref int XX, ref int YY, out double fY)
        {
            // The snapped position starts as the input. With no hit in range, the method returns
            // false, leaves XX and YY unchanged and reports fY as 0.
            int snapX = XX;
            int snapY = YY;

            fY = 0;

            // Fewer than three candles, or a bar chart, end the method without snapping.
            if (!(ChartData != null && ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 2))
                return false;

            if (ChartType == MTChartType.BarCharts)
                return false;

            // GetCandleFromX gives the candle index under the mouse. The loop checks that candle
            // and two on each side, skipping indexes outside the list, so at most 5 candles are
            // tested.
            int checkingChartNumber = GetCandleFromX(XX, false);
            bool mouseChanged;

            // Candle data and axis positions are read while holding ChartWindowLock.
            lock (ChartWindowLock)
            {
                Steema.TeeChart.Axis minMaxAxis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
                // Distances are squared pixels. A point snaps only if its distance is under 180,
                // about 13.4 pixels, and closer than every earlier point; on a tie the first point
                // checked wins.
                int closestSquareDistance = Int32.MaxValue;
                for (int i = checkingChartNumber - 2; i <= checkingChartNumber + 2; i++)
                {
                    if (i >= 0 && i <= ChartData.ChartCandles.Count - 1)
                    {
                        int gMenuX=0, gMenuY=0;
                        switch (ChartData.ChartType)
                        {
                            // Line charts offer only the close, placed at the candle's timestamp.
                            case MTChartType.LineCharts:
                                gMenuY = minMaxAxis.CalcYPosValue(ChartData.ChartCandles[i].Close);
                                gMenuX = mainChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles[i].Timestamp);
                                int sqDist = ((gMenuX - XX) * (gMenuX - XX) + (gMenuY - YY) * (gMenuY - YY));
                                if (sqDist < 180 && sqDist < closestSquareDistance)
                                {
                                    closestSquareDistance = sqDist;
                                    snapY = gMenuY; snapX = gMenuX;
                                    fY = ChartData.ChartCandles[i].Close;
                                }
                                break;
                            case MTChartType.BarCharts:
                                break;
                            case MTChartType.Candlesticks:
                            case MTChartType.HollowCandles:
                            case MTChartType.OpenCloseSticks:
                            case MTChartType.CloseOnlySticks:
                            case MTChartType.OpenOnlySticks:
                            case MTChartType.Renko:
                            case MTChartType.PNF:
                            case MTChartType.RangeBars:
                            case MTChartType.DualTrend:
                            case MTChartType.Tick:
                            case MTChartType.SecondBars:
                                // Candle-like types offer close, open, high and low in that order.
                                // Intraday candlesticks, hollow candles and second bars are placed
                                // by timestamp; the others are placed by candle index.
                                for (int n = 0; n < 4; n++)
                                {
                                    double itemY = 0;
                                    switch (n)
                                    {
                                        case 0:
                                            itemY = ChartData.ChartCandles[i].Close;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                        case 1:
                                            itemY = ChartData.ChartCandles[i].Open;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                        case 2:
                                            itemY = ChartData.ChartCandles[i].High;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                        case 3:
                                            itemY = ChartData.ChartCandles[i].Low;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                    }
                                    if (Intraday && (ChartData.ChartType == MTChartType.Candlesticks || ChartData.ChartType == MTChartType.HollowCandles || ChartData.ChartType == MTChartType.SecondBars))
                                        gMenuX = mainChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles[i].Timestamp);
                                    else
                                        gMenuX = mainChart.Axes.Bottom.CalcXPosValue(i);
                                    sqDist = ((gMenuX - XX) * (gMenuX - XX) + (gMenuY - YY) * (gMenuY - YY));
                                    if (sqDist < 180 && sqDist < closestSquareDistance)
                                    {
                                        closestSquareDistance = sqDist;
                                        snapY = gMenuY; snapX = gMenuX;
                                        fY = itemY;
                                    }
                                }
                                break;
                            case MTChartType.FootprintCandles:
                            case MTChartType.FootprintBidAsk:
                                // Footprint charts offer only close and open, both placed by
                                // timestamp.
                                for (int n = 0; n < 2; n++)
                                {
                                    double itemY = 0;
                                    switch (n)
                                    {
                                        case 0:
                                            itemY = ChartData.ChartCandles[i].Close;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                        case 1:
                                            itemY = ChartData.ChartCandles[i].Open;
                                            gMenuY = minMaxAxis.CalcYPosValue(itemY);
                                            break;
                                    }
                                    gMenuX = mainChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles[i].Timestamp);
                                    sqDist = ((gMenuX - XX) * (gMenuX - XX) + (gMenuY - YY) * (gMenuY - YY));
                                    if (sqDist < 180 && sqDist < closestSquareDistance)
                                    {
                                        closestSquareDistance = sqDist;
                                        snapY = gMenuY; snapX = gMenuX;
                                        fY = itemY;
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // True when either coordinate moved. XX and YY then hold the snapped point, and fY
            // holds its price.
            mouseChanged = (XX != snapX || YY != snapY);
            XX = snapX;
            YY = snapY;
            return mouseChanged;
        }

        /// <summary>
        /// Created on first use. When calls race, CompareExchange keeps the first stored instance,
        /// and any other new instance is dropped.
        /// </summary>
        public ScaleFormatter VolumeFormatter
        {
            get
            {
                if (_volumeFormatter == null)
                {
                    Interlocked.CompareExchange(ref _volumeFormatter, new ScaleFormatter(), null);
                }
                return _volumeFormatter;
            }
        }
    }
}
