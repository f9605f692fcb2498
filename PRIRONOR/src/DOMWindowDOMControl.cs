/*
 * Handles mouse and keyboard input and automatic scrolling for a price-ladder grid and the two
 * side panels beside it. ScrollTimer_Tick clears expired filled or errored trade capsules about
 * once a second. It then either scrolls while a capsule or link is dragged past the grid's edge,
 * or scrolls to bring the quote or a requested price into view, and sets its own Interval to pace
 * the next step. The grid and panel handlers share drag state (MovingGridY, MovingCap,
 * DraggingLink); int.MinValue, null and 0 mean idle, and DraggingSomething checks all three.
 * CenterPrices only sets Centering and a 1 ms interval; the tick does the scrolling. Escape
 * cancels the current interaction, and a 150 ms MouseTimer replays the hover logic when Shift or
 * Ctrl changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;

namespace PRIRONOR
{
    public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Builds the tooltip on first read. If a step throws, the error is logged and the getter
        /// returns whatever _domToolTip holds by then. That may be null, and if so the next read
        /// tries again.
        /// </summary>
        public C1SuperTooltip DOMToolTip
        {
            get
            {
                if (_domToolTip == null)
                {
                    try
                    {
                        _domToolTip = new C1SuperTooltip();
                        // Links clicked inside tooltip content go to the application-wide link
                        // handler.
                        _domToolTip.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;
                        _domToolTip.InitialDelay = 0;
                        _domToolTip.ReshowDelay = 700;
                        _domToolTip.UseFading = false;
                        _domToolTip.AutomaticDelay = 0;
                        _domToolTip.AutoPopDelay = 50;
                        _domToolTip.HitTestVisible = false;
                        _domToolTip.IsBalloon = false;
                        _domToolTip.RoundedCorners = true;
                        _domToolTip.UseFading = false;
                        _domToolTip.MaximumWidth = 500;
                        // Applies the window's theme to the tooltip so it matches this form.
                        MTRibbonForm.ThemeTheControl(this, _domToolTip);
                    }
                    catch (System.Exception ex)
                    {
                        MTErrorObj mtErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log,
                           null, null, ex, null);
                        MTError.AddError(mtErr);
                    }
                }
                return _domToolTip;
            }
        }

        /// <summary>
        /// Does nothing, not even the base call, unless subType includes the SingleDetail flag. The
        /// UI work is queued with UIPost, while base.RemoveStreamerID is called directly and not
        /// from inside the posted delegate.
        /// </summary>
        public override void RemoveStreamerID(string streamerID, PRIRONOR.Shared.StreamerSymbolSubTypeFlags subType = PRIRONOR.Shared.StreamerSymbolSubTypeFlags.All)
        {
            if ((subType & PRIRONOR.Shared.StreamerSymbolSubTypeFlags.SingleDetail) == 0) return;
            UIPost((a) =>
            {
                // The window drops its streamer only if it was bound to the one being removed, but
                // the source list is repopulated in either case.
                if (StreamerID == streamerID)
                    StreamerID = null;
                PopulateSources(null);
            });
            base.RemoveStreamerID(streamerID, subType);
        }

        /// <summary>
        /// The tick size is updated on every call, but only positive volumes are added to the
        /// price/volume history.
        /// </summary>
        private void AddToPriceVolume(double Last, int vol, double MinInc)
        {
            _domhist.TickInc = MinInc;
            if(vol>0)
                _domhist.Add(Last, (double)vol);
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // Ticks are 100 ns units, so TimeSpan.TicksPerSecond (10,000,000) below means
            // housekeeping runs at most once per second.
            long Now = DateTime.UtcNow.Ticks;

            if (Now - LastFilledCheck > TimeSpan.TicksPerSecond)
            {
                // The setting is treated as seconds and scaled by 10,000,000 ticks. For example, 5
                // becomes 50,000,000 ticks, and a capsule filled more than 5 s ago expires.
                long FillHideDelay = MTSettings.TRADE_ChartFilledDisplayTime;
                long ErrorHideDelay = FillHideDelay;
                // The capsule list is also locked by the mouse-up handler, so purging and
                // redrawing happen under the same lock.
                lock (VTR.TradeCapsuleList)
                {
                    // Expired errored capsules are collected before removal so that a tooltip
                    // currently describing one of them can be hidden first.
                    var errs = VTR.TradeCapsuleList.FindAll(a => a.IsErrored && Now - a.MarkAsErrored.Ticks > ErrorHideDelay * 10000000);
                    foreach (var err in errs)
                    {
                        if (err.InfoHintShownID == DOMToolTipID)
                        {
                            DOMTooltipHide();
                            break;
                        }
                    }
                    if (VTR.TradeCapsuleList.RemoveAll(a => a.IsFilled && Now - a.MarkAsFilled.Ticks > FillHideDelay * 10000000) != 0 ||
                        VTR.TradeCapsuleList.RemoveAll(a => a.IsErrored && Now - a.MarkAsErrored.Ticks > ErrorHideDelay * 10000000) != 0)
                    {
                        // The list is re-sorted and redrawn only when something was actually
                        // removed.
                        VTR.SortTradeCapsuleList();
                        if (IsLoaded) RedrawDepth();

                    }
                }
                LastFilledCheck = Now;
            }

            // No scrolling at all while the tooltip is up, so the grid doesn't slide out from
            // under it.
            if (DOMToolTipShown)
                return;
            // dir is the number of rows the pointer is beyond the grid's top (positive) or bottom
            // (negative) during a drag. With RowHeight 20 and Y = -25: (20 + 25) / 20 + 1 = 3. Any
            // Y inside the top row gives 1. With Height 400 and Y = 430: -30 / 20 truncates to -1,
            // then minus 1 gives -2.
            int dir = 0;
            var clientPoint = Grid.PointToClient(Cursor.Position);
            // Edge scrolling applies only while a capsule or link drag has a valid price; a price
            // of 0 means the pointer is off the grid.
            if ((MovingCap != null && MovingCapPrice != 0)
                || (DraggingLink != 0 && DraggingLinkPrice != 0))
            {
                if (clientPoint.Y < Grid.RowHeight)
                {
                    dir = (Grid.RowHeight - clientPoint.Y) / Grid.RowHeight + 1;
                }
                else if (clientPoint.Y > Grid.Height)
                {
                    dir = (Grid.Height - clientPoint.Y) / Grid.RowHeight - 1;
                }
            }
            // With no edge scroll, automatic following is suppressed while the user is hovering,
            // panning or editing a quantity, unless an explicit centring request is pending. It is
            // always suppressed while a capsule is held.
            if (dir == 0)
            {
                if (Centering == 0 && (MouseOverWindow || StaticDOM))
                    return;
                if (Centering == 0 && MovingGridY != int.MinValue)
                    return;
                if (Centering == 0 && numQty != null && numQty.Visible)
                    return;
                if (MovingCap != null)
                    return;
            }

            int newTopRow = 0;
            int scrScroll = 0;
            int newScroll = 0;
            int yShift = 0;
            // Edge scroll moves dir pixels per tick at a 10 ms interval, so the scroll speeds up
            // the further past the edge the pointer goes.
            if (dir != 0)
            {
                scrScroll = dir;
                yShift = 10;
            }
            else
            {
                // rowsDisplayed counts whole visible rows minus one. For example, 400 / 20 - 1 =
                // 19.
                int rowsDisplayed = (Grid.Height / Grid.RowHeight) - 1;
                if (lastSymData == null)
                    return;

                // TopRowPrice is the price of grid row 0, so these are the prices at the first and
                // last visible rows.
                double topPrice = TopRowPrice - Grid.TopRow * dblPriceInc;
                double bottomPrice = TopRowPrice - (Grid.TopRow + rowsDisplayed - 1) * dblPriceInc;
                // 0=last, 1=topbid, 2=topask, 3=mid
                int[] shift = new int[4];
                double testPrice = 0;
                // shift[i] counts the rows a price lies outside the view: positive above, negative
                // below, zero when inside or when the price is 0. For example, with topPrice 100,
                // increment 0.25 and price 101, 101 > 100.25, so line = 1 / 0.25 = 4. A price
                // exactly one increment above the top still gives 0.
                for (int i = 0; i < 4; i++)
                {
                    double price = 0;
                    switch (i)
                    {
                        case 0: price = lastSymData.Last; break;
                        case 1: price = TopBid; break;
                        case 2: price = TopAsk; break;
                        case 3: price = (TopBid + TopAsk) / 2; break;
                    }
                    int line = 0;
                    if (price != 0)
                    {
                        testPrice = price;
                        if (testPrice > topPrice + dblPriceInc)
                            line = Convert.ToInt32((testPrice - topPrice) / dblPriceInc);
                        else if (testPrice < bottomPrice)
                            line = -Convert.ToInt32((bottomPrice - testPrice) / dblPriceInc) - 1;
                    }
                    shift[i] = line;
                }

                // When the spread is wider than the visible window, bid and ask cannot both be
                // shown, so neither is allowed to force a jump.
                if ((rowsDisplayed + 1) * dblPriceInc < Math.Abs(TopBid - TopAsk))
                {
                    shift[1] = 0;
                    shift[2] = 0;
                }

                // The last trade price is computed but never drives scrolling.
                shift[0] = 0;

                // Default target puts the bid/ask midpoint mid-screen. For example, TopRowPrice
                // 200, mid 150, PriceInc 0.5, rowsDisplayed 19 gives 50 / 0.5 + 1 - 9 = 92 (19 / 2
                // is integer division).
                newTopRow = Convert.ToInt32((decimal)(TopRowPrice - (TopBid + TopAsk) / 2) / PriceInc + 1 - rowsDisplayed / 2);
                scrScroll = 0;
                // A positive Centering is a target price. Near or above the top of the view it is
                // placed 3 rows below the top. Near or below the bottom it is placed 3 rows above
                // the bottom. Otherwise it is already comfortably visible, so the request is
                // cleared. The value -1 set by CenterPrices skips this block and keeps the
                // midpoint target.
                if (Centering > 0)
                {
                    if (Centering > PriceAtTop - 3 * (double)PriceInc)
                    {
                        newTopRow = Convert.ToInt32((decimal)(TopRowPrice - Centering) / PriceInc + 1 - 3);
                    }
                    else if (Centering < PriceAtBot + 3 * (double)PriceInc)
                    {
                        newTopRow = Convert.ToInt32((decimal)(TopRowPrice - Centering) / PriceInc + 1 - rowsDisplayed + 3);
                    }
                    else
                        Centering = 0;
                }

                // A distance of 0 or 1 rows counts as arrived: any centring request is cleared and
                // the tick returns without changing the interval.
                newScroll = Math.Abs(Grid.TopRow - newTopRow);
                if (newScroll > 1)
                {
                    // The next interval is picked by distance. Short moves of up to a sixth of the
                    // view get 2000, so the grid drifts slowly. Longer moves take their entry from
                    // AutoScrollTimes when the distance is within the table.
                    yShift = AutoScrollTimes[AutoScrollTimes.Length - 1];
                    if (newScroll > rowsDisplayed / 6 && newScroll < AutoScrollTimes.Length - 1)
                        yShift = AutoScrollTimes[newScroll];
                    else if (newScroll <= rowsDisplayed / 6)
                        yShift = 2000;
                    else
                        yShift = AutoScrollTimes[AutoScrollTimes.Length - 1];
                }
                else
                {
                    Centering = 0;
                    return;
                }

                // When bid, ask or mid has left the view and no centring is pending, that price
                // wins, in the order bid, ask, mid. The grid jumps the whole distance in one step
                // with a 1 ms interval.
                if (Centering == 0 && (shift[1] != 0 || shift[2] != 0 || shift[3] != 0))
                {
                    int use = shift[1];
                    if (use == 0)
                        use = shift[2];
                    if (use == 0)
                        use = shift[3];
                    if (use > 0)
                    {
                        // For example, topPrice 100, use 4, increment 0.25 gives price 101. The
                        // new top row is the row holding 101, so that price becomes the first
                        // visible row.
                        double price = topPrice + use * dblPriceInc;
                        newTopRow = Convert.ToInt32((TopRowPrice - price) / dblPriceInc);
                        newScroll = Math.Abs(Grid.TopRow - newTopRow);
                        yShift = 1;
                        scrScroll = newScroll * Grid.RowHeight;
                    }
                    else if (use < 0)
                    {
                        double price = bottomPrice + use * dblPriceInc;
                        // Subtracting rowsDisplayed puts the off-screen price at the bottom of the
                        // view instead of the top.
                        newTopRow = Convert.ToInt32((TopRowPrice - price) / dblPriceInc) - rowsDisplayed;
                        newScroll = Math.Abs(Grid.TopRow - newTopRow);
                        yShift = 1;
                        scrScroll = newScroll * Grid.RowHeight;
                    }
                }
                else if (IsCryptoCurrency)
                {
                    // Pixels per step follow the chosen interval: fast intervals (below 20) move
                    // more, slow ones move 1 pixel. Crypto symbols use larger steps, 7 and 3
                    // pixels instead of 3 and 2.
                    scrScroll = yShift < 30 ? (yShift < 20 ? 7 : 3) : 1;
                }
                else
                {
                    scrScroll = yShift < 30 ? (yShift < 20 ? 3 : 2) : 1;
                }

                // Centring overrides the step with a distance-based amount. For example, with
                // RowHeight 20: 50 rows away gives 200 pixels, 12 rows gives 8 rows, 6 rows gives
                // 1 row, 3 rows gives 8 pixels and 2 rows gives 5 pixels, always at a 1 ms
                // interval.
                if (Centering != 0)
                {
                    scrScroll = newScroll > 40 ? Grid.RowHeight * (newScroll - 40) :
                            newScroll > 10 ? Grid.RowHeight * 8 :
                                newScroll > 5 ? Grid.RowHeight :
                                    newScroll > 2 ? 8 : 5;
                    yShift = 1;
                }
            }

            // After an edge scroll, a left-button move is replayed at the cursor so the dragged
            // capsule or link takes the price now under the pointer.
            if (dir != 0)
            {
                Grid.ScrollPosition = new System.Drawing.Point(Grid.ScrollPosition.X, Grid.ScrollPosition.Y + scrScroll);
                Point p = Grid.PointToClient(Cursor.Position);
                Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
            }

            // The direction comes from comparing the current top row with the target top row;
            // equal rows leave the position unchanged.
            if (Grid.TopRow > newTopRow)
                Grid.ScrollPosition = new System.Drawing.Point(Grid.ScrollPosition.X, Grid.ScrollPosition.Y + scrScroll);
            else if (Grid.TopRow < newTopRow)
                Grid.ScrollPosition = new System.Drawing.Point(Grid.ScrollPosition.X, Grid.ScrollPosition.Y - scrScroll);
            // The interval chosen above sets how soon the next step happens.
            ScrollTimer.Interval = yShift;
        }

        /// <summary>
        /// True when the pointer is anywhere inside this window's screen rectangle, including over
        /// child controls.
        /// </summary>
        private bool MouseOverWindow
        {
            get
            {
                return RectangleToScreen(new System.Drawing.Rectangle(0, 0, Width, Height)).Contains(MousePosition);
            }
        }

        /// <summary>
        /// Records the pressed price, column and point; the move and up handlers measure the
        /// 3-pixel drag threshold from that point. A left press on PRICES starts panning. A press
        /// on an order column starts a capsule drag only if the capsule allows price dragging and
        /// is not an old copy.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                DOMToolTip.Hide();
                decimal rowPrice;
                string rowCol;
                GetRowColFromClick(e.Location, out rowPrice, out rowCol);
                MouseDownPrice = rowPrice;
                MouseDownCol = rowCol;

                MouseDownPoint = e.Location;
                if (e.Button == MouseButtons.Left)
                {
                    if (rowCol == "PRICES")
                    {
                        // Panning state: the start Y and the scroll offset at that moment;
                        // Grid_MouseMove applies the delta to them.
                        MovingGridY = e.Location.Y;
                        Grid.Capture = true;
                        MovingInitScrollPosition = Grid.ScrollPosition.Y;
                    }
                    else if (rowCol == "BIDORDERS" || rowCol == "ASKORDERS")
                    {
                        MovingCap = GetCapUnderMouse(e.Location);
                        if (MovingCap != null && MovingCap.CanDragEditPrice && !MovingCap.IsOldCopy)
                        {
                            Grid.Capture = true;
                            MovingCapPrice = (decimal)MovingCap.PositionPrice;
                            // A 1 ms interval lets the tick start edge-scrolling at once if the
                            // capsule is dragged past the grid edge.
                            ScrollTimer.Interval = 1;
                            HideCapsuleButtons();
                        }
                        else
                            MovingCap = null;
                    }
                }
            }
            catch (Exception)
            {
                // On any failure the pan is abandoned and the mouse is released, so the grid does
                // not stay captured.
                MovingGridY = int.MinValue;
                Grid.Capture = false;
            }
        }
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            // Capture and panning always end on release; a capsule drag is then either applied or
            // dropped.
            Grid.Capture = false;
            MovingGridY = int.MinValue;
            if (MovingCap != null)
            {
                Grid.Cursor = Cursors.Default;
                lock (VTR.TradeCapsuleList)
                {
                    // A drop only counts if the pointer moved at least 3 pixels on either axis.
                    // Because Grid_MouseMove sets MouseDownPoint to Point.Empty once the drag
                    // cursor appears, later drops are measured from (0,0).
                    if (Math.Abs(e.Location.X - MouseDownPoint.X) >= 3 || Math.Abs(e.Location.Y - MouseDownPoint.Y) >= 3)
                    {
                        // The capsule may have been purged by the timer during the drag; in that
                        // case nothing more is done here.
                        if (!VTR.TradeCapsuleList.Contains(MovingCap))
                            return;
                        decimal rowPrice;
                        string rowCol;
                        GetRowColFromClick(e.Location, out rowPrice, out rowCol);
                        if (!string.IsNullOrEmpty(rowCol))
                            ModifyCap(VTR.TradeCapsuleList, rowPrice);
                        // A drop outside the visible price range asks CenterPrices to bring that
                        // price into view.
                        if ((double)rowPrice > PriceAtTop || (double)rowPrice < PriceAtBot)
                            CenterPrices((double)rowPrice);
                    }
                    MovingCap = null;

                    RedrawDepth();

                    // Capsule buttons and side lines are recalculated after the redraw, through
                    // UIPost.
                    UIPost(DoCapsuleButtons);
                    UIPost(CalcSideLines);
                }
            }
        }

        private void btCenter_Click(object sender, EventArgs e)
        {
            CenterPrices();
            Grid.Focus();
        }

        /// <summary>
        /// double.MinValue means no target, which leads to following the midpoint (Centering = -1).
        /// A target is clamped between 4 rows below row 0 and 4 rows above the last row. For
        /// example, TopRowPrice 200, increment 0.5, 1000 rows clamps to between -298 and 198.
        /// Without a target and without symbol data nothing happens.
        /// </summary>
        private void CenterPrices(double TargetPrice = double.MinValue)
        {
            if (TargetPrice != double.MinValue)
            {   // Set target
                if (TargetPrice > TopRowPrice - 4 * dblPriceInc)
                    TargetPrice = TopRowPrice - 4 * dblPriceInc;
                else if (TargetPrice < TopRowPrice - dblPriceInc * (Grid.Rows.Count - 4))
                    TargetPrice = TopRowPrice - dblPriceInc * (Grid.Rows.Count - 4);
                Centering = TargetPrice;
                // Interval 1 makes the scroll tick act on the request almost immediately.
                ScrollTimer.Interval = 1;
            }
            else if (lastSymData != null)
            {
                Centering = -1;
                ScrollTimer.Interval = 1;
            }
        }

        private void ribGroupTradeDefaults_DialogLauncherClick(object sender, EventArgs e)
        {
            // Opens the trading-account settings page, preselecting the current account's NodeID
            // if there is an account.
            string selAcct = null;
            if (Account != null)
                selAcct = Account.NodeID;
            MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), selAcct);
        }

        /// <summary>
        /// Runs on the UI thread because the timer's SynchronizingObject is this form. It waits
        /// until the window is loaded, has a handle and has its columns populated.
        /// </summary>
        private void MouseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!IsLoaded || !IsHandleCreated || !_columnsPopulated)
                return;
            // Only a change in Shift or Ctrl state does anything. If no drag is active, a hover
            // move is replayed at the cursor so the modifier-dependent preview updates, and the
            // columns are resized either way.
            if (OldShiftPressed != ShiftPressed || OldCtrlPressed != ControlPressed)
            {
                if (!DraggingSomething)
                {
                    Point clientPoint = Grid.PointToClient(Cursor.Position);
                    Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons.None, 0, clientPoint.X, clientPoint.Y, 0));
                }
                ResizeAllGridColumns();
            }
            OldShiftPressed = ShiftPressed;
            OldCtrlPressed = ControlPressed;
            if (NeedToResizeWindow)
            {
                NeedToResizeWindow = false;
            }
        }

        /// <summary>
        /// True if a grid pan, a capsule drag or a side-link drag is in progress.
        /// </summary>
        private bool DraggingSomething
        {
            get
            {
                if ((MovingGridY != int.MinValue) || (MovingCap != null) || (DraggingLink != 0))
                    return true;
                return false;
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (IsClosed || IsDisposed)
                    return;
                // A drag with the left button no longer held is stale, for example when it was
                // released outside the window. All drag state is reset and the captures are
                // released. ExtendedMoveOnCreate keeps such a move alive without the button.
                if (e.Button != MouseButtons.Left && DraggingSomething && !ExtendedMoveOnCreate)
                {
                    MovingGridY = int.MinValue;
                    MovingCap = null;
                    DraggingLink = 0;
                    Grid.Cursor = Cursors.Default;
                    Grid.Capture = false;
                    panLeft.Capture = false;
                    panLeft.Cursor = Cursors.Default;
                    panRight.Capture = false;
                    panRight.Cursor = Cursors.Default;
                    RedrawDepth();

                    UIPost(CalcSideLines);
                }
                // The modifier-watch timer is created on the first mouse move and then fires every
                // 150 ms for the life of the window.
                if (MouseTimer == null)
                {
                    MouseTimer = new System.Timers.Timer(150);
                    MouseTimer.SynchronizingObject = this;
                    MouseTimer.Elapsed += MouseTimer_Elapsed;
                    MouseTimer.AutoReset = true;
                    MouseTimer.Enabled = true;
                }
                if (MovingGridY != int.MinValue)
                {
                    // Panning sets the scroll offset to the offset at press time plus the vertical
                    // distance moved since.
                    Grid.ScrollPosition = new Point(Grid.ScrollPosition.X, MovingInitScrollPosition + (e.Location.Y - MovingGridY));
                    RedrawDepth();

                    if (Grid.Cursor != Cursors.Default)
                        Grid.Cursor = Cursors.Default;
                }
                else if (MovingCap != null)
                {
                    decimal rowPrice;
                    string rowCol;
                    GetRowColFromClick(e.Location, out rowPrice, out rowCol);
                    decimal oldMovingCapPrice = MovingCapPrice;

                    // The drag is updated when the row price changes, or while the cursor is still
                    // default, meaning no drag cursor has been made yet.
                    if (rowCol != null && (rowPrice != MovingCapPrice || Grid.Cursor == Cursors.Default))
                    {
                        MovingCapPrice = rowPrice;
                        ScrollTimer.Interval = 1;

                        // A custom drag cursor appears only after 3 pixels of movement. Resetting
                        // MouseDownPoint then means the threshold is effectively passed for later
                        // moves.
                        if (Math.Abs(e.Location.X - MouseDownPoint.X) >= 3 || Math.Abs(e.Location.Y - MouseDownPoint.Y) >= 3)
                        {
                            Cursor dragCursor = CreateDragCursor(MovingCap, MovingCapPrice);
                            Grid.Cursor = dragCursor;
                            // The handle of the drag cursor this one replaced is released only
                            // now that it is no longer shown.
                            if (PrevDragHIcon != IntPtr.Zero)
                                DestroyIcon(PrevDragHIcon);
                            PrevDragHIcon = dragCursor.Handle;
                            MouseDownPoint = Point.Empty;
                        }
                    }
                    else if (rowCol == null)
                    {
                        // Off-grid positions give the capsule a price of 0, which also stops the
                        // tick from edge-scrolling this drag.
                        rowPrice = 0;
                        if (MovingCapPrice != 0)
                            Grid.Cursor = Cursors.Default;
                        MovingCapPrice = 0;
                    }

                    // Redraws only when the capsule's price actually changed, not on every pixel
                    // moved.
                    if (oldMovingCapPrice != MovingCapPrice)
                    {
                        RedrawDepth();
                    }
                }
                else
                {
                    SetupOverlay();
                    decimal rowPrice;
                    string rowCol;
                    GetRowColFromClick(e.Location, out rowPrice, out rowCol);
                    // Index of the visible row under the pointer, used to anchor the fill tooltip
                    // to that row's top.
                    int clkRow = (e.Location.Y - Grid.ScrollPosition.Y) / Grid.RowHeight;
                    if (rowCol == "PRICES")
                    {
                        // Hovering the buy or sell strip of the price column shows an HTML summary
                        // of fills at that price. It is re-shown only when the HTML differs from
                        // the text already shown, and hidden when there is none or the pointer
                        // leaves.
                        if (e.Location.X >= BuyRect.Left && e.Location.X <= BuyRect.Right)
                        {
                            var fnd = FindFill(Convert.ToDouble(rowPrice), dblPriceInc, true, false);
                            if (!string.IsNullOrEmpty(fnd.sHTML))
                            {
                                if (fnd.sHTML != BoughtSoldTipShown)
                                {
                                    BoughtSoldTipShown = fnd.sHTML;
                                    DOMTooltipShow(null, false, fnd.sHTML, new Point(BuyRect.Right, Grid.GetCellRect(clkRow, 0).Top + 4));
                                }
                            }
                            else if (BoughtSoldTipShown != null)
                            {
                                DOMTooltipHide();
                            }
                        }
                        else if (e.Location.X >= SellRect.Left && e.Location.X <= SellRect.Right)
                        {
                            var fnd = FindFill(Convert.ToDouble(rowPrice), dblPriceInc, false, true);
                            if (!string.IsNullOrEmpty(fnd.sHTML))
                            {
                                if (fnd.sHTML != BoughtSoldTipShown)
                                {
                                    BoughtSoldTipShown = fnd.sHTML;
                                    DOMTooltipShow(null, false, fnd.sHTML, new Point(SellRect.Right, Grid.GetCellRect(clkRow, 0).Top + 4));
                                }
                            }
                            else if (BoughtSoldTipShown != null)
                            {
                                DOMTooltipHide();
                            }
                        }
                        else if (BoughtSoldTipShown != null)
                        {
                            DOMTooltipHide();
                        }
                    }
                    else
                    {
                        if (BoughtSoldTipShown != null)
                        {
                            DOMTooltipHide();
                        }
                    }

                    if (rowCol == "BIDS" || rowCol == "ASKS")
                    {
                        // The placement preview is rebuilt when there is no pending order, when an
                        // existing overlay is hidden, or when the price changed. A null Overlay
                        // counts as visible here, because Overlay?.Visible != false is true for
                        // null.
                        if (!(Overlay?.Visible != false && PlacingOrder != null) || OldMousePrice != rowPrice)
                        {
                            var retVal = CreateNewOrderForPlacement(rowPrice, rowCol);
                            PlacingOrder = retVal;
                        }
                    }
                    else
                    {
                        PlacingOrder = null;
                    }

                    // Kept for the next move's comparison; Escape sets it to 0 to force a rebuild.
                    OldMousePrice = rowPrice;
                }

                if (Overlay?.Visible ?? false)
                {
                    Overlay.Invalidate();
                }
                DoCapsuleButtons();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
            // Runs even when the block above threw. When the modify links go from a non-zero From
            // sum to zero, the new values are stored and both side panels are repainted once.
            if (OldModifyLinkOnLeft.From + OldModifyLinkOnRight.From > 0 && ModifyLinkOnLeft.From + ModifyLinkOnRight.From == 0)
            {
                OldModifyLinkOnLeft = ModifyLinkOnLeft;
                OldModifyLinkOnRight = ModifyLinkOnRight;
                UIPost((a) =>
                {
                    panLeft.Refresh();
                    panRight.Refresh();
                });
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Character 27 is Escape. It cancels one interaction in priority order: capsule drag,
            // then link drag, then the quantity editor, whose value is reset to MaxValue before it
            // is hidden. The tooltip is always hidden.
            if (e.KeyChar == Convert.ToChar(27))
            {
                ExtendedMoveOnCreate = false;
                if (MovingCap != null)
                {
                    MovingCap = null;
                    Grid.Capture = false;
                    Grid.Cursor = Cursors.Default;
                }
                else if (DraggingLink != 0)
                {
                    DraggingLink = 0;
                    panLeft.Capture = false;
                    panRight.Capture = false;
                    Grid.Cursor = Cursors.Default;
                }
                else if (numQty != null && numQty.Visible)
                {
                    numQty.Value = numQty.MaxValue;
                    HideNumQty(false);
                }
                DOMToolTip.Hide();
                // Discards a pasted order waiting to be placed; clearing OldMousePrice forces the
                // replayed move to rebuild the placement preview.
                if (JSONPasteTempSavedOrder != null)
                {
                    JSONPasteTempSavedOrder = null;
                    Point clientPoint = Grid.PointToClient(Cursor.Position);
                    OldMousePrice = 0;
                    Grid_MouseMove(Grid,
                            new MouseEventArgs(MouseButtons.None, 0, clientPoint.X, clientPoint.Y, 0));
                }

                RedrawDepth();
                UIPost(RefreshSides);
                UIPost(DoCapsuleButtons);
            }
        }

        /// <summary>
        /// Shared by both panels through sender. A left press must hit the arrow square of one of
        /// the first NumLeft or NumRight links, and the link's capsule must exist and not be an old
        /// copy.
        /// </summary>
        private void panLeft_MouseDown(object sender, MouseEventArgs e)
        {
            HideNumQty();
            if (e.Button == MouseButtons.Left)
            {
                int Found1 = -1;
                if (sender == panLeft && NumLeft > 0) Found1 = Array.FindIndex(LinksOnLeft, 0, NumLeft, a => a.Square && a.ArrowRect.Contains(e.Location));
                else if (sender == panRight && NumRight > 0) Found1 = Array.FindIndex(LinksOnRight, 0, NumRight, a => a.Square && a.ArrowRect.Contains(e.Location));
                if (Found1 == -1)
                    return;
                DraggingLink = 0;
                if (sender == panLeft && NumLeft > 0)
                {
                    var cap = VTR.GetCapByID(LinksOnLeft[Found1].CapID);
                    if (cap != null && !cap.IsOldCopy)
                    {
                        DragLeft = LinksOnLeft[Found1];
                        panLeft.Cursor = Cursors.SizeNS;
                        panLeft.Capture = true;
                        // DraggingLink is -1 for the left panel and 1 for the right. The price
                        // stays 0 until the link first moves, so the tick does not edge-scroll
                        // before then.
                        DraggingLink = -1;
                        DraggingLinkPrice = 0;
                    }
                }
                else if (sender == panRight && NumRight > 0)
                {
                    var cap = VTR.GetCapByID(LinksOnRight[Found1].CapID);
                    if (cap != null && !cap.IsOldCopy)
                    {
                        DragRight = LinksOnRight[Found1];
                        panRight.Cursor = Cursors.SizeNS;
                        panRight.Capture = true;
                        DraggingLink = 1;
                        DraggingLinkPrice = 0;
                    }
                }
            }
        }
        private void panLeft_MouseMove(object sender, MouseEventArgs e)
        {
            // Same stale-drag reset as the grid's move handler, for a button released outside the
            // panel.
            if (e.Button != MouseButtons.Left && DraggingSomething && !ExtendedMoveOnCreate)
            {
                MovingGridY = int.MinValue;
                MovingCap = null;
                DraggingLink = 0;
                Grid.Cursor = Cursors.Default;
                Grid.Capture = false;
                panLeft.Capture = false;
                panLeft.Cursor = Cursors.Default;
                panRight.Capture = false;
                panRight.Cursor = Cursors.Default;
                RedrawDepth();
                UIPost(CalcSideLines);
            }

            if ((sender == panLeft && DraggingLink == -1) || ((sender == panRight && DraggingLink == 1)))
            {
                decimal rowPrice;
                string rowCol;
                GetRowColFromClick(e.Location, out rowPrice, out rowCol);
                Link td = sender == panLeft ? DragLeft : DragRight;
                // The link target moves only when the row price differs from To by more than half
                // an increment. The 1.000001 factor absorbs floating-point noise: with an
                // increment of 0.25 the threshold is about 0.125000125, so one row (0.25) passes.
                if (Math.Abs(td.To - (double)rowPrice) > dblPriceInc / 2 * 1.000001)
                {
                    td.To = (double)rowPrice;
                    DraggingLinkPrice = rowPrice;
                    ScrollTimer.Interval = 1;
                    if (sender == panLeft)
                        DragLeft = td;
                    else
                        DragRight = td;
                    // td is assigned back to DragLeft or DragRight, and the side panels are
                    // refreshed through UIPost.
                    UIPost(RefreshSides);
                }
            }
            else if (!DraggingSomething)
            {
                // Hover mode: both panels show a vertical-resize cursor over a draggable link
                // arrow and the default cursor elsewhere.
                int found = -1;
                if (sender == panLeft && NumLeft > 0)
                {
                    found = Array.FindIndex(LinksOnLeft, 0, NumLeft, a => a.Square && a.ArrowRect.Contains(e.Location));
                    if (found >= 0)
                    {
                        var cap = VTR.GetCapByID(LinksOnLeft[found].CapID);
                        if (cap == null || cap.IsOldCopy)
                            found = -1;
                    }
                }
                else if (sender == panRight && NumRight > 0)
                {
                    found = Array.FindIndex(LinksOnRight, 0, NumRight, a => a.Square && a.ArrowRect.Contains(e.Location));
                    if (found >= 0)
                    {
                        var cap = VTR.GetCapByID(LinksOnRight[found].CapID);
                        if (cap == null || cap.IsOldCopy)
                            found = -1;
                    }
                }
                else
                {
                    // A panel with no links resets both cursors and returns without updating the
                    // capsule buttons.
                    panLeft.Cursor = Cursors.Default;
                    panRight.Cursor = Cursors.Default;
                    return;
                }

                if (sender == panLeft || sender == panRight)
                {
                    if (found >= 0)
                    {
                        panLeft.Cursor = Cursors.SizeNS;
                        panRight.Cursor = Cursors.SizeNS;
                    }
                    else
                    {
                        panLeft.Cursor = Cursors.Default;
                        panRight.Cursor = Cursors.Default;
                    }
                }
                DoCapsuleButtons();
            }
        }

    }
}
