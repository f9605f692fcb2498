/*
 * Mouse moves and releases on any chart of the window continue the gesture that the press recorded
 * in shared fields such as PendingDrawingItem, IsDrawingItem, DragZooming, DragScrolling, the axis
 * drag flags, Dragging, DraggingAlert and IsDraggingBead. mainChart_MouseMove checks these in a
 * fixed order and lets the first active one handle the move and return. Only when none applies
 * does it update the trace and the cursor. mainChart_MouseUp clears each active gesture and
 * commits its result: FinishDrawingItem stores a drawing, a drag zoom sets the X range,
 * FinishCapsulePriceDrag turns a capsule drag into an order action, and a dragged alert takes its
 * new price. Both handlers log exceptions instead of letting them escape.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;

namespace PRIRONOR
{
    /// <summary>
    /// The chart's mouse moves and releases: they carry on and finish what mainChart_MouseDown began -
    /// a new or edited drawing, a capsule, box, alert line or trade bead drag, a drag zoom, a drag
    /// scroll, an axis drag - and otherwise move the trace.
    /// </summary>
    public partial class ChartWindow
    {
        /// <summary>Pixels the mouse must move before a press on the chart becomes a new drawing.</summary>
        private const int DrawStartDistance = 3;

        /// <summary>
        /// The chart index comes from the control's Tag when it holds an int; any other sender
        /// counts as chart 0, the main chart.
        /// </summary>
        private static int ChartNumberOf(object sender)
        {
            return (sender as Control)?.Tag is int ? (int)((Control)sender).Tag : 0;
        }

        /// <summary>The price at a pixel row of a chart's price axis (un-negated on an inverted main chart).</summary>
        private double PriceAtY(int Which, int y)
        {
            TChart chart = Charts[Which].TheChart;
            // The price is read from whichever price axis is showing, the left one taking
            // precedence.
            Axis axis = chart.Axes.Left.Visible ? chart.Axes.Left : chart.Axes.Right;
            double p = axis.CalcPosPoint(y);
            // An inverted main chart plots negated prices, so negating again gives the real price:
            // a row the axis maps to -105.5 returns 105.5.
            return IsInverted && Which == 0 ? -p : p;
        }

        /// <summary>
        /// Rounds to the nearest multiple of the placing tick, then to 10 decimals to drop floating
        /// residue. With a tick of 0.25, 100.37 gives 401.48 ticks, which rounds to 401 and so to
        /// 100.25.
        /// </summary>
        private double RoundToPlacingTick(double price)
        {
            UpdatePlaceOrderTickSize();   // sets the tick size (it returns the last price)
            double tick = PlacingOrderTickSize;
            // A zero or negative tick leaves the price as it is, which also avoids dividing by
            // zero.
            if (tick <= 0) return price;
            return Math.Round(Math.Round(price / tick) * tick, 10);
        }

        /// <summary>
        /// The checks run in priority order: pending drawing, drawing, drag zoom, drag scroll, axis
        /// drag, box, anchor, capsules, alert line, trade bead. Each returns once handled, except
        /// the interest tree highlight, which falls through to the trace.
        /// </summary>
        private void mainChart_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves after the window closed or before charts exist are ignored.
            if (Charts == null || IsClosed) return;
            int Which = ChartNumberOf(sender);
            // A sender whose index lies outside the window's chart range is ignored.
            if (Which < Charts.LowChartNum || Which >= Charts.HighChartNum || Charts[Which] == null) return;
            try
            {
                // Position and time are recorded on every move, even one that a gesture below
                // consumes, so auto-scroll sees the latest activity.
                MouseXY = e.Location;
                MouseOnChart = true;
                LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

                // a press on empty chart becomes a new drawing once the mouse moved a little
                if (PendingDrawingItem && e.Button == MouseButtons.Left)
                {
                    // Either axis reaching 3 pixels starts the drawing. A move of 2 right and 2
                    // down stays pending, and the else branch returns so that nothing else reacts
                    // to the jitter.
                    if (Math.Abs(e.X - PendingDrawingItemStart.X) >= DrawStartDistance || Math.Abs(e.Y - PendingDrawingItemStart.Y) >= DrawStartDistance)
                    {
                        // If the press did not record a chart, the sender becomes the chart the
                        // drawing belongs to.
                        if (MouseActionChart == null) MouseActionChart = sender as TChart;
                        StartDrawItem();
                    }
                    else
                        return;
                }

                // Anchors follow the mouse only while the left button is held.
                if (IsDrawingItem && DrawingItem != null && e.Button == MouseButtons.Left)
                {
                    MoveDrawingItem(Which, e);
                    return;
                }

                if (DragZooming)
                {
                    // ZoomEnd holds the chart X value, not the pixel, so mainChart_MouseUp can
                    // compare it with ZoomStart in axis units.
                    ZoomEnd.X = (int)Charts.GetChartXFromPixel(e.X);
                    Charts.RefreshOverlays();
                    return;
                }

                if (DragScrolling && DragScrollChart != null)
                {
                    Rectangle r = DragScrollChart.Chart.AdjustedChartRect;
                    // A zero-width plot rectangle or an empty span is skipped, since the width
                    // divides the shift.
                    if (r.Width > 0 && DragScrollSpan > 0)
                    {
                        // Pixels become data units by span over width, and dragging right moves
                        // back in time. With a span of 100, a width of 500 and a 50-pixel move
                        // right, the position drops by 10.
                        double newPos = DragScrollStartPos - (e.X - DragScrollStartPixX) * DragScrollSpan / r.Width;
                        // The window is clamped so that it stays wholly inside the scrollbar's
                        // range.
                        newPos = Math.Max(MainScrollBar.Minimum, Math.Min(newPos, MainScrollBar.Maximum - DragScrollSpan));
                        MainScrollBar.SetRange(MainScrollBar.Minimum, MainScrollBar.Maximum, newPos, DragScrollSpan);
                        ScrollBarChange(newPos, DragScrollSpan, false, false);
                    }
                    return;
                }

                // the interest tree bar under the mouse shows its numbers (Overlay_PaintInterestTree)
                if (Which == 0 && ShowInterestTree)
                {
                    // (0, false) means no bar is highlighted, and the first touch rectangle
                    // containing the mouse wins.
                    Tuple<double, bool> hit = new Tuple<double, bool>(0, false);
                    for (int i = 0; i < InterestTreeNumRect; i++)
                    {
                        if (InterestTreeTouch[i].Rect.Contains(e.Location))
                        {
                            hit = new Tuple<double, bool>(InterestTreeTouch[i].Price, InterestTreeTouch[i].IsCall);
                            break;
                        }
                    }
                    // The overlays are repainted only when the highlighted bar changes.
                    if (hit.Item1 != InterestTreeHighlighted.Item1 || hit.Item2 != InterestTreeHighlighted.Item2)
                    {
                        InterestTreeHighlighted = hit;
                        Charts.RefreshOverlays();
                    }
                }

                // An axis drag starts only after the mouse moves more than 2 pixels on either
                // axis, and it starts from the press point rather than the current one.
                if (PendingAxisDragging && e.Button == MouseButtons.Left &&
                    (Math.Abs(e.X - PendingAxisDraggingStart.X) > 2 || Math.Abs(e.Y - PendingAxisDraggingStart.Y) > 2))
                {
                    StartAxisDrag(PendingAxisDraggingStart.X, PendingAxisDraggingStart.Y);
                }
                if (IsAxisDragging)
                {
                    // The previous point is kept so that DoAxisDragging gets both the last and the
                    // current position.
                    LastAxisDraggingPoint = AxisDraggingPoint;
                    AxisDraggingPoint = e.Location;
                    DoAxisDragging();
                    return;
                }

                // Dragging values strictly between None and MaxBoxIndex double as indexes into
                // DragBoxes.
                if (Which == 0 && Dragging > ChartDragItemType.None && Dragging < ChartDragItemType.MaxBoxIndex)
                {
                    // an on-chart box follows the mouse
                    ChartBoxBase box = DragBoxes[(int)Dragging];
                    // The box keeps its offset from the press. A box at (200,40) pressed at
                    // (210,50), with the mouse now at (230,45), moves to (220,35).
                    box.SetLocationAndPosition(DraggingRectangle.X + e.X - DraggingStart.X, DraggingRectangle.Y + e.Y - DraggingStart.Y);
                    Charts[0].RefreshOverlay(false);
                    return;
                }

                // MaxBoxIndex itself stands for the anchor line rather than a box, and only its X
                // follows the mouse.
                if (Which == 0 && Dragging == ChartDragItemType.MaxBoxIndex)
                {
                    AnchorShowingX = e.X;
                    Charts[0].RefreshOverlay(false);
                    return;
                }

                if (Which == 0 && (Dragging == ChartDragItemType.TradeCapsulePrice || Dragging == ChartDragItemType.TradeCapsule))
                {
                    MoveDraggedCapsule(e);
                    return;
                }

                if (Which == 0 && Dragging == ChartDragItemType.PosCapsule)
                {
                    // The index is bounds-checked, so a stale index only repaints.
                    if (PlacingOrderDragIndex >= 0 && PlacingOrderDragIndex < VTR.PosCapsuleList.Count)
                        VTR.PosCapsuleList[PlacingOrderDragIndex].XPixPos = e.X;
                    Charts[0].RefreshOverlay(false);
                    return;
                }

                if (DraggingAlert != null && e.Button == MouseButtons.Left)
                {
                    // the alert line moves by the price distance the mouse moved
                    DraggingAlert.IsDragged = true;
                    // The shift is measured in price, not pixels, so the grip point on the line
                    // does not matter. With a start price of 50, a start row reading 50.2 and the
                    // current row reading 51.0, the line moves to 50.8.
                    DraggingAlert.Price = DraggingAlertStartPrice + PriceAtY(0, e.Y) - PriceAtY(0, DraggingAlertStartY);
                    Charts[0].RefreshOverlay(false);
                    return;
                }

                // A value of -1 means no bead is being dragged, and otherwise only the mouse row
                // is tracked until release.
                if (IsDraggingBead != -1)
                {
                    CurrentTradeBeadDragY = e.Y;
                    Charts[0].RefreshOverlay(false);
                    return;
                }

                // plain move: the trace follows the mouse, and the cursor tells what lies under it
                if (Tracing)
                {
                    TraceChartIndex = Which;
                    TraceX = e.X;
                    TraceY = e.Y;
                    if (ChartData != null && ChartData.ChartCandles.Count > 0)
                    {
                        // TraceValue is updated only for a candle index inside the list, so a
                        // mouse beyond the candles keeps the last time while TraceIndex still
                        // takes the raw index.
                        int candle = GetCandleFromX(e.X);
                        TraceIndex = candle;
                        if (candle >= 0 && candle < ChartData.ChartCandles.Count)
                            TraceValue = ChartData.ChartCandles[candle].OrigTimestamp;
                    }
                }
                // The cursor comes from the first drawing whose Detect returns zero or more, and
                // the cross is used when none is hit.
                if (ShowAnnotations && !IsDraggingCapsulePlacement)
                {
                    Rectangle CRect = Charts[Which].TheChart.Chart.AdjustedChartRect;
                    Cursor cursor = null;
                    foreach (ChartDrawItem item in Charts[Which].ChartDrawItems)
                    {
                        Cursor c;
                        if (item.Detect(CRect, e.X, e.Y, out c) >= 0) { cursor = c; break; }
                    }
                    Charts[Which].TheChart.Cursor = cursor ?? Cursors.Cross;
                }
                Charts.RefreshOverlays();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "CHART.MAIN_MOUSEMOVE");
            }
        }

        /// <summary>Moves the dragged anchor (0-3), the whole drawing (5) or its turn (10) to the mouse.</summary>
        private void MoveDrawingItem(int Which, MouseEventArgs e)
        {
            // Snapping applies only on the main chart and only to anchors (points below 5), not to
            // whole moves or turns.
            int x = e.X, y = e.Y;
            if (DrawSnapToCandles && Which == 0 && DrawingItemPoint < 5)
                SnapDrawToCandles(ref x, ref y, out double _);

            ChartDrawItem item = DrawingItem;
            // No anchor is edited in this branch. A new drawing, with DrawingItemNum at -1, finds
            // no original and so stays where it is.
            if (DrawingItemPoint == 5 || DrawingItemPoint == 99)
            {
                // the whole drawing moves (a risk/reward tool's body answers 99) from where it was when the press began
                ChartDrawItem orig = DrawingItemNum >= 0 && DrawingItemNum < Charts[Which].ChartDrawItems.Count ? Charts[Which].ChartDrawItems[DrawingItemNum] : null;
                if (orig != null)
                {
                    // The offset is taken from the press point and added to the stored original,
                    // so repeated moves do not add up their errors.
                    float dx = x - DrawingItemStartPoint.X, dy = y - DrawingItemStartPoint.Y;
                    for (int i = 0; i < item.RelevantCoords; i++)
                        item.PixelCoord[i] = new PointF(orig.PixelCoord[i].X + dx, orig.PixelCoord[i].Y + dy);
                }
            }
            else if (DrawingItemPoint == 10)
            {
                // the turn follows the mouse around the drawing's centre
                double a0 = Math.Atan2(DrawingItemStartPoint.Y - item.CenterPoint.Y, DrawingItemStartPoint.X - item.CenterPoint.X);
                // The turn adds the angle swept around the centre, in degrees, to the angle at the
                // press. A press due right of the centre with the mouse now straight below adds
                // 90.
                double a1 = Math.Atan2(y - item.CenterPoint.Y, x - item.CenterPoint.X);
                item.RotateAngle = (float)(DrawingItemStartAngle + (a1 - a0) * 180 / Math.PI);
            }
            else if (DrawingItemPoint >= 0 && DrawingItemPoint < ChartDrawItem.MAX_COORDS)
            {
                item.PixelCoord[DrawingItemPoint] = new PointF(x, y);
                // Every anchor of a horizontal line takes the mouse row, so it stays level.
                if (item is ChartDrawItem_HLine)
                    for (int i = 0; i < item.RelevantCoords; i++) item.PixelCoord[i].Y = y;
                // a new three-anchor drawing (started with two) gets its third anchor from the first two while the second is dragged
                if (DrawingItemNum == -1 && DrawingItemPoint == 1 && item.DefiningCoords == 3)
                {
                    // In an example with the entry at row 100 and the target at 60, a risk/reward
                    // stop goes to 140. A channel width is half the anchor height but at least 10
                    // pixels, so anchors at 100 and 160 put the third at 130. Any other drawing
                    // gets the corner at the second anchor's X and the first anchor's Y.
                    item.RelevantCoords = 3;
                    if (item is ChartDrawItem_RiskReward) // the stop as far from the entry as the target
                        item.PixelCoord[2] = new PointF(item.PixelCoord[0].X, 2 * item.PixelCoord[0].Y - item.PixelCoord[1].Y);
                    else if (item is ChartDrawItem_Channel)
                        item.PixelCoord[2] = new PointF(item.PixelCoord[0].X, item.PixelCoord[0].Y + Math.Max(10, Math.Abs(item.PixelCoord[1].Y - item.PixelCoord[0].Y) / 2));
                    else
                        item.PixelCoord[2] = new PointF(item.PixelCoord[1].X, item.PixelCoord[0].Y);
                }
                // Told which anchor moved, ResetPixelCoords can rebuild any coordinates that
                // depend on it.
                item.ResetPixelCoords(DrawingItemPoint);
            }
            // The rotated coordinates are rebuilt for every anchor after any change, because
            // painting and hit testing can use them.
            item.CalcRotation();
            for (int i = 0; i < item.RelevantCoords; i++)
                item.RotatedPixelCoord[i] = item.RotatePoint(item.PixelCoord[i]);
            Charts[Which].RefreshOverlay(false);
        }

        /// <summary>Moves a dragged order capsule: its price (or its second price) to the mouse's row, or the whole capsule sideways.</summary>
        private void MoveDraggedCapsule(MouseEventArgs e)
        {
            // The capsule list is locked while the capsule is read and changed.
            lock (VTR.TradeCapsuleList)
            {
                if (PlacingOrderDragIndex < 0 || PlacingOrderDragIndex >= VTR.TradeCapsuleList.Count) return;
                TradeCapsule cap = VTR.TradeCapsuleList[PlacingOrderDragIndex];
                if (Dragging == ChartDragItemType.TradeCapsule)
                {
                    // A sideways drag moves only the capsule's X and changes no price.
                    cap.XPixPos = e.X;
                }
                else
                {
                    // CapsuleMouseYDiff keeps the gap between the press and the capsule's price
                    // row, and -10000 means no gap was recorded.
                    double price = RoundToPlacingTick(PriceAtY(0, e.Y - (CapsuleMouseYDiff == -10000 ? 0 : CapsuleMouseYDiff)));
                    // On a chart that is not inverted, a price of zero or below leaves the capsule
                    // unchanged.
                    if (price <= 0 && !IsInverted) return;
                    PlacingOrderPrice = price;
                    // In an example with PositionPrice 100 and the mouse at 103, a Conditional
                    // order's Price2 becomes 3.
                    if (PlacingOrderDraggingStopLimitPrice)
                    {
                        // for ONEOTO the second price is kept relative to the first
                        cap.Price2 = cap.OrderType == OrderType.Conditional ? price - cap.PositionPrice : price;
                    }
                    else if (PlacingOrderDraggingCapsule && cap.Price2 != 0 && cap.Price2 != double.MinValue && cap.OrderType != OrderType.Conditional)
                    {
                        // the whole capsule keeps the distance between its two prices
                        double d = price - cap.Price;
                        // With Price 100 and Price2 98, dragging to 105 gives d = 5 and a Price2
                        // of 103.
                        cap.Price = price;
                        cap.Price2 += d;
                        cap.PositionPrice = price;
                    }
                    else
                    {
                        cap.Price = price;
                        cap.PositionPrice = price;
                    }
                }
            }
            Charts[0].RefreshOverlay(false);
        }

        /// <summary>
        /// The handler ends the chart's mouse capture and then closes each gesture in turn, except
        /// a finished drawing, which returns at once.
        /// </summary>
        private void mainChart_MouseUp(object sender, MouseEventArgs e)
        {
            if (Charts == null || IsClosed) return;
            int Which = ChartNumberOf(sender);
            try
            {
                if (MouseActionChart != null) MouseActionChart.Capture = false;

                // a click without a drag: a horizontal line is placed where clicked, the Text tool opens the box its text is typed in
                if (PendingDrawingItem)
                {
                    // The pending flag is cleared first, so a click that was never dragged cannot
                    // start a drawing later.
                    PendingDrawingItem = false;
                    if (e.Button == MouseButtons.Left && SelectedDrawType == DrawType.Text)
                        StartFixedFontTextOnClick();
                    else if (e.Button == MouseButtons.Left && SelectedDrawType == DrawType.HLine)
                    {
                        if (MouseActionChart == null) MouseActionChart = sender as TChart;
                        StartDrawItem();
                    }
                }

                if (IsDrawingItem && DrawingItem != null)
                {
                    // The drawing is finished on the released chart when its index is valid, and
                    // otherwise on the selected drawing's chart.
                    FinishDrawingItem(Which >= Charts.LowChartNum && Which < Charts.HighChartNum ? Which : DrawingItemSelectedChartNum);
                    return;
                }
                // The flag is cleared even when no drawing object exists.
                IsDrawingItem = false;

                if (DragZooming)
                {
                    DragZooming = false;
                    // The order of the two ends does not matter. The zoom applies only to a
                    // nonzero width more than 100 ms after ZoomDT, so a quick click does not zoom.
                    double x1 = Math.Min(ZoomStart.X, ZoomEnd.X), x2 = Math.Max(ZoomStart.X, ZoomEnd.X);
                    if (x2 - x1 > 0 && (DateTime.Now - ZoomDT).TotalMilliseconds > 100)
                    {
                        Charts.ChartXMin = x1;
                        Charts.ChartXMax = x2;
                        SaveXAxisSettings();
                        ChartDataUpdated(false, false);
                    }
                    Charts.RefreshOverlays();
                }

                if (DragScrolling)
                {
                    DragScrolling = false;
                    // The cross cursor is restored on the scrolled chart before the reference is
                    // dropped.
                    if (DragScrollChart != null) DragScrollChart.Cursor = Cursors.Cross;
                    DragScrollChart = null;
                    SaveXAxisSettings();
                }

                if (IsAxisDragging || PendingAxisDragging)
                {
                    IsAxisDragging = false;
                    PendingAxisDragging = false;
                    Charts.RefreshOverlays();
                }

                // The upper bound includes MaxBoxIndex, so the anchor line ends here along with
                // the boxes.
                if (Dragging > ChartDragItemType.None && Dragging <= ChartDragItemType.MaxBoxIndex)
                {
                    Dragging = ChartDragItemType.None;
                    Charts[0].RefreshOverlay(false);
                }
                else if (Dragging == ChartDragItemType.TradeCapsulePrice || IsDraggingCapsulePlacement)
                    FinishCapsulePriceDrag();
                else if (Dragging == ChartDragItemType.TradeCapsule || Dragging == ChartDragItemType.PosCapsule)
                {
                    Dragging = ChartDragItemType.None;
                    // PreserveCapPositions runs after a sideways capsule or position capsule move.
                    PreserveCapPositions();
                    Charts[0].RefreshOverlay(false);
                }

                if (DraggingAlert != null)
                {
                    // the alert takes the price its line was dropped at
                    MTAlertBase alert = MTSettings.Alerts[DraggingAlert.ID];
                    // The price is written back only when the line really moved, so a plain click
                    // leaves the alert as it was.
                    if (alert != null && DraggingAlert.IsDragged)
                    {
                        alert.MainPrice = DraggingAlert.Price;
                        MTSettings.Alerts[alert.ID] = alert;
                        DisplayedAlerts.SetPrice(DraggingAlert.ID, DraggingAlert.Price);
                    }
                    // The dragged line is cleared even if no alert with its ID was found.
                    DraggingAlert = null;
                    RefreshAllOverlays();
                }

                if (IsDraggingBead != -1)
                {
                    IsDraggingBead = -1;
                    CurrentTradeBeadDragY = 0;
                    // The beads are rebuilt after the release, with the drag row reset to 0.
                    UpdateTradeBeads();
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "CHART.MAIN_MOUSEUP");
            }
        }

        /// <summary>
        /// Ends a drawing: its anchors are turned into prices and times, a new drawing joins the chart's
        /// drawings and the symbol's stored ones (an alert line also becomes a trendline alert), an edited
        /// one replaces its old self.
        /// </summary>
        private void FinishDrawingItem(int Which)
        {
            ChartInfo ci = Charts[Which];
            ChartDrawItem item = DrawingItem;
            // Drawing mode is cleared before the try, so a failure below still leaves the chart
            // out of drawing mode.
            IsDrawingItem = false;
            DrawingItem = null;
            try
            {
                // Zero size means more than one coordinate, not a horizontal line, and first two
                // anchors within 2 pixels on both axes.
                bool zeroSize = item.RelevantCoords > 1 && !(item is ChartDrawItem_HLine) &&
                    Math.Abs(item.PixelCoord[0].X - item.PixelCoord[1].X) < 2 && Math.Abs(item.PixelCoord[0].Y - item.PixelCoord[1].Y) < 2;
                // Only a new drawing is discarded for having no size; an edited drawing is kept.
                if (DrawingItemNum == -1 && zeroSize)
                {
                    // a click that made no shape adds nothing
                    ci.RefreshOverlay(false);
                    return;
                }

                ci.SetDrawingItem(item, true);
                item.Flags |= DrawItemFlags.IsModified;

                if (DrawingItemNum == -1)
                {
                    // Storage happens under SDRAWLock. A new drawing goes in on page 0, and an
                    // edited one uses its FilePage.
                    lock (MTSettings.SDRAWLock)
                    {
                        SDraw sdraw = MTSettings.SDRAW;
                        if (sdraw != null) sdraw.AddDrawItem(DrawListSymbol, item, 0);
                    }
                    ci.ChartDrawItems.Add(item);
                    DrawingItemSelectedChartNum = Which;
                    // The new drawing, as the last in the list, becomes the selected one.
                    DrawingItemSelectedNum = ci.ChartDrawItems.Count - 1;
                    DrawingItemSelectedDrawingID = ci.DrawingID;
                    // An alert line is made only for line drawings while the alert draw option is
                    // on.
                    if (SelectedDrawAlert && item is ChartDrawItem_Line)
                        MakeCurrentLineAnAlert(true);
                }
                else if (DrawingItemNum < ci.ChartDrawItems.Count)
                {
                    // An edit whose index is no longer inside the list is neither replaced nor
                    // stored.
                    ci.ChartDrawItems[DrawingItemNum] = item;
                    lock (MTSettings.SDRAWLock)
                    {
                        SDraw sdraw = MTSettings.SDRAW;
                        if (sdraw != null) sdraw.AddDrawItem(DrawListSymbol, item, item.FilePage);
                    }
                    // a moved alert line's alert takes the line's new place
                    MTAlertTrendline alert = string.IsNullOrEmpty(item.AlertID) ? null : UpdateTrendlineAlert(item, false);
                    if (alert != null) MTSettings.Alerts[alert.ID] = alert;
                }

                NotifyDrawItemChanges();
                DrawItemSelectedChanged();
            }
            finally
            {
                // All charts are refreshed in every case, including the early return for a drawing
                // with no size.
                Charts.RefreshAll(true);
            }
        }

        /// <summary>
        /// Ends a capsule price drag. A capsule placed from the ribbon stays at its price (and is sent when
        /// auto-transmit is on); a moved order is modified at once when auto-transmit is on and otherwise
        /// waits as an unsent change; an order let go where it started is put back.
        /// </summary>
        private void FinishCapsulePriceDrag()
        {
            // The capsule is taken under the list lock, and a missing index stops the drag without
            // any order action.
            TradeCapsule cap = null;
            lock (VTR.TradeCapsuleList)
            {
                if (PlacingOrderDragIndex >= 0 && PlacingOrderDragIndex < VTR.TradeCapsuleList.Count)
                    cap = VTR.TradeCapsuleList[PlacingOrderDragIndex];
            }
            if (cap == null)
            {
                StopDraggingCapsule();
                return;
            }

            if (ResetPlacingOrderDraggingCapsuleOnMouseUp)
            {
                // a new capsule from the ribbon buttons
                ResetPlacingOrderDraggingCapsuleOnMouseUp = false;
                Dragging = ChartDragItemType.None;
                IsDraggingCapsulePlacement = false;
                // The ribbon quantity is restored when the placement recorded a nonzero one.
                if (placementInitialRibQTY != 0) ribTradeQty.Value = placementInitialRibQTY;
                GetOrderFromTradeCapsule(cap, false, false, false);   // the order takes the price it was dropped at
                if (TradeAutoTransmit) TradeCapAutoTransmit(cap);
            }
            else
            {
                // The price compared with the start is the one being dragged: Price2 for the
                // stop/limit price, otherwise PositionPrice.
                double moved = PlacingOrderDraggingStopLimitPrice ? cap.Price2 : cap.PositionPrice;
                if (moved == PlacingOrderStartPrice || cap.Price == 0)
                {
                    StopDraggingCapsule();
                    return;
                }
                Dragging = ChartDragItemType.None;
                // A capsule with only client-side state becomes an order through
                // GetOrderFromTradeCapsule instead of a modify.
                if (cap.IsClientOnly)
                    GetOrderFromTradeCapsule(cap, false, false, false);
                else if (TradeAutoTransmit)
                    TRADE_ModifyOrder(cap);
                else
                    cap.IsUnsentModify = true;
            }
            // The main chart's cursor goes back to the cross after any completed capsule drag.
            Charts[0].TheChart.Cursor = Cursors.Cross;
            Charts[0].RefreshOverlay(false);
        }
    }
}
