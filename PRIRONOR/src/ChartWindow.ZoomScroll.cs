/*
 * Turns mouse-wheel and key input on the chart window into zooming, scrolling, axis and label
 * sizing, order-quantity spinning and typed-symbol entry, and detaches the window's event handlers
 * when it closes. OnMouseWheel picks a branch from the Ctrl and Shift state, the capsule drag
 * state and the cursor position. It then either calls the zoom and scroll methods here or edits
 * AxisParams and the label adjustments directly. CustProcessCmdKey handles Escape first, then
 * hands keys to ProcessShortcuts and ProcessShowTypedSymbol, which opens a symbol entry box whose
 * callback changes or compares the symbol. The zoom and page-scroll methods share one pattern:
 * compute a new Charts.ChartXMin/ChartXMax pair, clamp it to the whole data range, often turn the
 * period into a custom one, save the axis settings, and trigger a recalculation or a posted
 * repaint.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using RegWin;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Series = Steema.TeeChart.Styles.Series;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// Routes each wheel event to one of several actions; any exception is logged rather than
        /// allowed to propagate. numUnits is the event's notch count: Delta 120 with the standard
        /// MouseWheelScrollDelta of 120 gives 1.0, while a fine-grained wheel sending 40 gives
        /// 0.333.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            try
            {
                base.OnMouseWheel(e);
                // Mono measures the wheel's point from the window under the cursor: it is taken from the cursor there
                if (WinAPI.IsMono) { var cursor = PointToClient(MousePosition); e = new MouseEventArgs(e.Button, e.Clicks, cursor.X, cursor.Y, e.Delta); }

                if (MTLogging.Level(LogLevels.Detailed)) Trace.WriteLine(string.Format("e.Button={0}, e.Clicks={1}, e.Delta={2}, e.Location={3} MouseWheelScrollDelta={4}, MouseWheelScrollLines={5}", e.Button, e.Clicks, e.Delta, e.Location, SystemInformation.MouseWheelScrollDelta, SystemInformation.MouseWheelScrollLines), "OnMouseWheel");

                var numUnits = (double)e.Delta / SystemInformation.MouseWheelScrollDelta;
                // _scrollWheelDelta accumulates fractional notches across events; only the spinner
                // branch consumes it in whole steps, while the zoom and scroll branches clear it.
                _scrollWheelDelta += numUnits;

                // Converted from form coordinates to the chart control's client coordinates so it
                // can be tested against VertAxisRectangle and BottomAxisRectangle.
                var mouseLoc = ((Control)mainChart).PointToClient(PointToScreen(e.Location));

                // Ctrl swaps the wheel setting: with CHART_WheelScrolls on, Ctrl+wheel zooms, and
                // with it off, Ctrl+wheel scrolls, the opposite of the plain-wheel branch at the
                // end. During a capsule drag, the wheel goes to the quantity spinner instead.
                if (ControlPressed && !IsDraggingCapsulePlacement)
                {
                    if (MTSettings.CHART_WheelScrolls)
                    {
                        _scrollWheelDelta = 0;
                        // Wheel up zooms in or scrolls left. With MouseWheelScrollLines 3 and one
                        // notch, zoom gets max(1, 1*3/2) = 1.5 units and scrolling gets 3 units.
                        if (e.Delta > 0)
                            ZoomIn(Math.Max(1.0, numUnits * SystemInformation.MouseWheelScrollLines / 2.0));
                        else
                            ZoomOut(Math.Max(1.0, -1.0 * numUnits * SystemInformation.MouseWheelScrollLines / 2.0));
                    }
                    else
                    {
                        _scrollWheelDelta = 0;
                        if (e.Delta > 0)
                            ScrollLeft(numUnits * SystemInformation.MouseWheelScrollLines);
                        else
                            ScrollRight(-1.0 * numUnits * SystemInformation.MouseWheelScrollLines);
                    }
                }
                else if (ShiftPressed && !IsDraggingCapsulePlacement && !VertAxisRectangle.Contains(mouseLoc) && !BottomAxisRectangle.Contains(mouseLoc))
                {
                    // Shift+wheel away from the axis rectangles rescales the vertical axis in a
                    // way chosen by AxisParams.AxisType; any other axis type is left unchanged.
                    if (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Manual)
                    {
                        var dif = Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin;
                        // Manual range: the range grows by 4% of the main chart's current Y span
                        // per notch (shrinks for negative notches), split so the value under the
                        // cursor keeps its relative position. Example: Y span 0..100, AbsFrom 0,
                        // AbsTo 100, cursor at 60, one notch gives x = 4, xUp = 1.6, xDown = 2.4,
                        // so the range becomes -2.4..101.6 and 60 stays 60% of the way up.
                        var x = 0.04 * numUnits * dif;

                        // CalcPosPoint converts the cursor's pixel Y into an axis value, using
                        // whichever vertical axis is visible.
                        var axis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
                        var my = ((Control)mainChart).PointToClient(Cursor.Position).Y;
                        double per = axis.CalcPosPoint(my);

                        var xUp = x * Math.Abs(per - AxisParams.AbsTo) / dif;
                        var xDown = x * Math.Abs(per - AxisParams.AbsFrom) / dif;

                        // The clamps keep AbsTo at least 0.001 above AbsFrom, so repeated
                        // shrinking cannot cross or collapse the range.
                        AxisParams.AbsTo = Math.Max(AxisParams.AbsFrom + 0.001, AxisParams.AbsTo + xUp);
                        AxisParams.AbsFrom = Math.Min(AxisParams.AbsTo - 0.001, AxisParams.AbsFrom - xDown);

                        ChartDataUpdated(false, false);
                    }
                    else if (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.MaxDist)
                    {
                        // MaxDist scales WindowSize by a fixed 4% per event regardless of how many
                        // notches it carries: a positive count multiplies by 1.04, anything else
                        // by 0.96.
                        var res = numUnits > 0 ? 1.04 : 0.96;
                        AxisParams.WindowSize = AxisParams.WindowSize * res;
                        ChartDataUpdated(false, false);
                    }
                    else if (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.MinDistPct || AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Entire)
                    {
                        var dif = Charts[0].ChartAxes[0].ChartYMax - Charts[0].ChartAxes[0].ChartYMin;
                        var x = 0.04 * numUnits * dif;

                        // MinDistPct and Entire switch through Padding. Wheel up from Entire
                        // switches to MinDistPct with Padding x; otherwise Padding moves by x,
                        // floored at 0, and reaching 0 switches back to Entire. Example: a Y span
                        // of 50 and one notch from Entire sets Padding to 2.
                        if (x > 0 && AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Entire)
                        {
                            AxisParams.AxisType = ChartAxisParams.AxisTypeEnum.MinDistPct;
                            AxisParams.Padding = x;
                        }
                        else
                        {
                            AxisParams.Padding = Math.Max(AxisParams.Padding + x, 0);
                            if (AxisParams.Padding == 0)
                                AxisParams.AxisType = ChartAxisParams.AxisTypeEnum.Entire;
                        }

                        ChartDataUpdated(false, false);
                    }
                }
                else
                {
                    // WindowFromPoint finds the native window under the cursor, so while text is
                    // being edited the wheel spins the number box only when it is over
                    // NumSpinHandle. During a capsule drag, the spinner is driven regardless of
                    // position.
                    var p = PointToScreen(e.Location);
                    var winAtP = WinAPI.WindowFromPoint(new POINT(p.X, p.Y));
                    if (IsDraggingCapsulePlacement || (EditingTextSoNoNewSymbol && NumSpinHandle == winAtP))
                    {
                        if (IsDraggingCapsulePlacement)
                        {
                            // While placing a capsule, the wheel drives the ribbon trade-quantity
                            // spinner.
                            NumSpinControl = ribTradeQty;
                        }
                        // Whole notches are consumed and the remainder is carried over. Two 0.333
                        // events sum to 0.667, which rounds away from zero to 1 for one SpinUp and
                        // leaves -0.333 for the next event.
                        var fullUnits = (int)Math.Round(_scrollWheelDelta, MidpointRounding.AwayFromZero);
                        if (Math.Abs(fullUnits) > 0)
                        {
                            _scrollWheelDelta -= fullUnits;
                            // Negative counts spin down the same number of times.
                            if (fullUnits < 0)
                            {
                                fullUnits *= -1;
                                for (var p1 = 0; p1 < fullUnits; p1++)
                                {
                                    NumSpinControl.SpinDown();
                                }
                            }
                            else
                            {
                                for (var p1 = 0; p1 < fullUnits; p1++)
                                {
                                    NumSpinControl.SpinUp();
                                }
                            }
                        }
                    }
                    else
                    {
                        mouseLoc = ((Control)mainChart).PointToClient(PointToScreen(e.Location));
                        // Axis label adjustments need Shift or the CHART_WheelOnAxis setting;
                        // Shift over an axis rectangle reaches here because the Shift branch above
                        // excludes those rectangles.
                        var on = ShiftPressed || MTSettings.CHART_WheelOnAxis;
                        if (VertAxisRectangle.Contains(mouseLoc) && on)
                        {
                            if (e.Delta > 0)
                            {
                                // LabelAxisHeightAdjustment stays within 0 to 5 and moves one step
                                // per event, whatever the notch count.
                                LabelAxisHeightAdjustment = Math.Min(LabelAxisHeightAdjustment + 1, 5);
                                ShouldRedraw = true;
                                ChartDataUpdated(false, false);
                            }
                            else
                            {
                                LabelAxisHeightAdjustment = Math.Max(LabelAxisHeightAdjustment - 1, 0);
                                ShouldRedraw = true;
                                ChartDataUpdated(false, false);
                            }
                        }
                        else if (BottomAxisRectangle.Contains(mouseLoc) && on)
                        {
                            if (e.Delta > 0)
                            {
                                // LabelAxisWidthAdjustment stays within 0 to 10; width changes
                                // also flag the vertical scale for redraw.
                                LabelAxisWidthAdjustment = Math.Min(LabelAxisWidthAdjustment + 1, 10);
                                ShouldRedraw = true;
                                ShouldRedrawVertScale = true;
                                ChartDataUpdated(false, false);
                            }
                            else
                            {
                                LabelAxisWidthAdjustment = Math.Max(LabelAxisWidthAdjustment - 1, 0);
                                ShouldRedraw = true;
                                ShouldRedrawVertScale = true;
                                ChartDataUpdated(false, false);
                            }
                        }
                        else
                        {
                            // The plain wheel zooms by default and scrolls when CHART_WheelScrolls
                            // is set, using the same unit formulas as the Ctrl branch.
                            if (!MTSettings.CHART_WheelScrolls)
                            {
                                _scrollWheelDelta = 0;
                                if (e.Delta > 0)
                                    ZoomIn(Math.Max(1.0, numUnits * SystemInformation.MouseWheelScrollLines / 2.0));
                                else
                                    ZoomOut(Math.Max(1.0, -1.0 * numUnits * SystemInformation.MouseWheelScrollLines / 2.0));
                            }
                            else
                            {
                                _scrollWheelDelta = 0;
                                if (e.Delta > 0)
                                    ScrollLeft(numUnits * SystemInformation.MouseWheelScrollLines);
                                else
                                    ScrollRight(-1.0 * numUnits * SystemInformation.MouseWheelScrollLines);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a wheel event cannot throw out of the window's
                // message handling.
                var actions = MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, actions, null, null, ex, null);
            }
        }

        /// <summary>
        /// Cancels a trade capsule price drag and does nothing in any other drag state. Under the
        /// list lock, it removes entries flagged IsModify and calls RemoveOldCopy on the first
        /// entry flagged IsOldCopy. It then clears the drag state, bumps ScrollBarCounter, posts a
        /// full recalculation and repaint, and sets the cross cursor on the chart and its overlay.
        /// </summary>
        private void StopDraggingCapsule()
        {
            if (Dragging == ChartDragItemType.TradeCapsulePrice)
            {
                ExtendedCapsulePlacement = false;
                lock (VTR.TradeCapsuleList)
                {
                    VTR.TradeCapsuleList.RemoveAll(a => a.IsModify);

                    var ind = VTR.TradeCapsuleList.FindIndex(a => a.IsOldCopy);
                    if (ind > -1) VTR.TradeCapsuleList[ind].RemoveOldCopy();

                    Dragging = ChartDragItemType.None;
                    ScrollBarCounter++;

                    UIPost(RecalcAndPaintAllCharts, 1);

                    Charts[0].TheChart.Cursor = Cursors.Cross;
                    Charts[0].Overlay.Cursor = Cursors.Cross;

                    PlacingOrderDraggingCapsule = false;
                }

                // Stamped after the lock is released, as the zoom and scroll methods also do after
                // a user action.
                LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;
            }
        }

        /// <summary>
        /// Applied to each command key: hides the chart tooltip, lets Escape cancel the current
        /// edit or drag, then tries shortcuts and typed-symbol entry. ExistingResult is the result
        /// already reached before this method; when it is true, the short-circuit skips
        /// ProcessShortcuts.
        /// </summary>
        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
        {
            ChartTooltipHide();

            if (keyData == Keys.Escape)
            {
                ErrorTooltipHide();

                // Escape cancels only the first of fixed-text editing, an item being drawn, or a
                // bead drag; a dragged alert is cleared independently of those.
                if (txtFixed.Visible)
                {
                    CancelFixedTextEditing();
                }
                else if (IsDrawingItem)
                {
                    IsDrawingItem = false;
                    DrawingItem = null;
                    Charts.RefreshOverlays();
                }
                else if (IsDraggingBead != -1)
                {
                    IsDraggingBead = -1;

                    // After the bead drag is dropped, mouse capture is given back to the chart
                    // through a posted UI call, and the charts are reloaded.
                    UIPost(_ => ((Control)mainChart).Capture = true, null, MTErrorObj.Actions.None);

                    LoadAndSetupCharts(false);
                }

                if(DraggingAlert != null)
                {
                    DraggingAlert = null;
                    RefreshAllOverlays();
                }
            }

            if (msg.Msg == 256 && keyData == Keys.Escape) // 256 means means key/button down
                if (Dragging == ChartDragItemType.TradeCapsulePrice)
                {
                    // Escape key-down during a capsule price drag ends the drag and returns early,
                    // so the key is not also treated as a shortcut or a symbol start.
                    StopDraggingCapsule();
                    return ExistingResult;
                }

            var result = ExistingResult;

            result = result || ProcessShortcuts(keyData);

            // With fixed-font text present and the key already handled, ProcessShowTypedSymbol
            // still runs but its result is ignored; otherwise it runs only when nothing has
            // handled the key yet.
            if (FixedFontText != null && result)
                ProcessShowTypedSymbol(keyData);
            else
                result = result || ProcessShowTypedSymbol(keyData);

            return result;
        }

        /// <summary>
        /// Decides whether a key starts typed-symbol entry, returning true only when the entry box
        /// is opened or the placement capsule's order type is changed.
        /// </summary>
        private bool ProcessShowTypedSymbol(Keys keyData)
        {
            // With no drawing tool selected, keys within the double-click time plus 100 ms of
            // LastMouseDown[1] are ignored. Ticks are 100 ns, so with a 500 ms double-click time
            // the window is 600 ms, or 6,000,000 ticks.
            if (SelectedDrawType == DrawType.NoDrawing)
                if (Math.Abs(DateTime.Now.Ticks - LastMouseDown[1]) < (SystemInformation.DoubleClickTime + 100) * 10000L)
                    return false;

            // No entry box opens while the fixed text box is visible, and Alt combinations are
            // never treated as symbol keys.
            if (txtFixed.Visible) return false;

            var result = false;

            if ((keyData & Keys.Alt) == 0)
            {
                var keyString = WinAPI.VirtualKeyToChar(keyData);

                // During capsule placement only T (either case) does anything, switching the order
                // type to Market when AllowOrderTypeChangeOnDrop is set. Every other key returns
                // false without opening the entry box.
                if (IsDraggingCapsulePlacement)
                {
                    if (AllowOrderTypeChangeOnDrop && (keyString == "T" || keyString == "t"))
                    {
                        ProcessPlacementCapsuleOrderTypeChange(OrderType.Market, false);
                        return true;
                    }

                    return false;
                }

                // A valid symbol-start character without Ctrl opens the entry box with that
                // character pre-filled.
                if (MTUtil.IsValidSymbolStart(keyString))
                    if ((keyData & Keys.Control) == 0)
                    {
                        result = true;
                        ShowTypedSymbol(keyString);
                    }
            }

            return result;
        }

        /// <summary>
        /// Opens the symbol entry box near the window centre; the action passed in runs with the
        /// entered text and a flag saying whether compare mode was chosen. TypedSymbolShown
        /// records, in ticks, when the box was opened.
        /// </summary>
        private void ShowTypedSymbol(string startSymbol)
        {
            TypedSymbolShown = DateTime.Now.Ticks;

            Action<string, bool> ShowTypedSymbolAction = (symbol, IsCompareSymbol) =>
            {
                if (string.IsNullOrWhiteSpace(symbol)) return;

                // Input is upper-cased and parsed into a list; only the first symbol is used, and
                // empty input does nothing.
                var list = MTUtil.ParseSymbolsToArray(symbol.ToUpperInvariant()).ToList();
                if (list == null || list.Count == 0) return;
                symbol = list[0];

                // Compare mode adds a CompareSymbol indicator to the main chart instead of
                // changing the chart's symbol.
                if (IsCompareSymbol)
                {
                    ChartIndicator newIndicator = null;
                    string definitiveID = null;

                    // The indicator's class and ID are read under the Available lock. Saved
                    // defaults for that ID are restored before the symbol parameter is set, so the
                    // defaults cannot overwrite it.
                    lock (Indicator.Available)
                    {
                        var indMember = Indicator.Available["CompareSymbol"];
                        newIndicator = new ChartIndicator(indMember.IndicatorClass, 0, Intraday);
                        definitiveID = indMember.ID;
                    }

                    if (MTSettings.IndicatorDefaults.ContainsKey(definitiveID))
                    {
                        var paramValues = MTSettings.IndicatorDefaults[definitiveID];
                        newIndicator.RestoreParamsFromXML(paramValues, MTSettings.CHART_AutoAssignIndColorsOnMain, Symbol.Symbol);
                    }

                    newIndicator.ParamValues[1].StringValue = symbol;

                    lock (ChartWindowLock)
                    {
                        // Colours start after those reserved by indicators already on the main
                        // chart (ForChart 0), offset by 1000. Two main-chart indicators reserving
                        // 1 and 3 colours give AssignColors(1004).
                        int numMainChartIndicatorPlots = 0;
                        foreach (var chart in chartIndicators)
                            if (chart.ForChart == 0)
                                numMainChartIndicatorPlots += chart.Indicator.ReserveDefaultColors;

                        newIndicator.AssignColors(1000 + numMainChartIndicatorPlots);

                        newIndicator.ForChart = 0;
                        // The new indicator is inserted before the first indicator belonging to
                        // another chart, keeping main-chart indicators ahead of the others; if
                        // there are none, it is appended.
                        var added = false;
                        for (int i = 0; i < chartIndicators.Count; i++)
                        {
                            if (chartIndicators[i].ForChart > 0)
                            {
                                added = true;
                                chartIndicators.Insert(i, newIndicator);
                                break;
                            }
                        }
                        if (!added) chartIndicators.Add(newIndicator);

                        // After adding the indicator, the streaming subscription for the chart
                        // symbol is renewed, the charts are rebuilt, and data for the compared
                        // symbol is backfilled, all under ChartWindowLock.
                        UpdateStreamerSubscription(Symbol, Symbol, true);
                        LoadAndSetupCharts(false);
                        AutoBackfill(symbol);
                    }
                }
                else
                {
                    ChangeSymbol(symbol);
                }
            };

            var t = Location;
            t.X += Width / 2 - 30; // place the window somewhat in the middle, where the chances are that the x,y location is not on top of a plot. 
            t.Y += Height / 2 - 30;

            // The entry options request upper case, a single symbol, an option chain link and the
            // compare choice, with OK as the accepting result.
            TextEntrySelector.ShowCustText(this, startSymbol, ShowTypedSymbolAction, t, "New Chart Symbol", "Enter the new <A href=\"HELP:symbology\">symbol</A> for this chart", "Symbol:", null, "ABCDEFGHIJKLMNOPQRSTUVWZYZ000", TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.SingleSymbol | TextEntrySelector.EntryType.ShowOptionChain | TextEntrySelector.EntryType.CompareSymbol, DialogResult.OK, LookupSource, false);
        }

        /// <summary>
        /// Handles period and frequency hotkeys and several single-key commands. It returns true
        /// only when a period or frequency button was matched, so the other commands still let the
        /// key reach typed-symbol handling.
        /// </summary>
        protected bool ProcessShortcuts(Keys keyData)
        {
            // Key codes 48-57 are the top-row digits and 96-105 are the number-pad digits.
            if (ribPeriod.Items != null && (((int)keyData >= 48 && (int)keyData <= 57) || ((int)keyData >= 96 && (int)keyData <= 105))) // 0 - 9 and numpad
            {
                Keys kdToUse = keyData;
                if ((int)keyData >= 96 && (int)keyData <= 105)
                {
                    // Number-pad digits map onto the top-row codes: NumPad3 (99) becomes 99 - 96 +
                    // 48 = 51, which is D3. Either key therefore matches a period's ShortcutKey.
                    kdToUse = kdToUse - 96 + 48;
                }

                foreach (RibbonItem ri in ribPeriod.Items)
                {
                    if (!(ri is RibbonToggleButton)) continue;
                    var rt = ri as RibbonToggleButton;
                    if (!(rt.Tag is ChartPeriod)) continue;

                    var piThis = ri.Tag as ChartPeriod;

                    // The first toggle button whose ChartPeriod shortcut matches is clicked as if
                    // by the user.
                    if (piThis.ShortcutKey == kdToUse)
                    {
                        RibPeriod_Click(rt, EventArgs.Empty);
                        return true;
                    }
                }
            }

            else if (ribFreq.Items != null && (int)keyData >= (int)(Keys.Control | Keys.NumPad0) && (int)keyData <= (int)(Keys.Control | Keys.NumPad9))
            {
                // For Ctrl+number pad, Control is stripped, the digit is mapped to its top-row
                // code, and Control is added back. Ctrl+NumPad5 is thus compared as Ctrl+D5
                // against each frequency button's ShortcutKeys.
                Keys kdToUse = keyData;
                kdToUse = (Keys)FlagsExt.RemoveFlag((long)kdToUse, (long)Keys.Control);
                kdToUse = kdToUse - 96 + 48;
                kdToUse |= Keys.Control;

                foreach (RibbonItem t in ribFreq.Items)
                {
                    if (!(t is RibbonToggleButton)) continue;
                    var rt = t as RibbonToggleButton;

                    if (!(rt.Tag is ChartFrequency)) continue;

                    if (rt.ShortcutKeys == kdToUse)
                    {
                        RibFreq_Click(rt, EventArgs.Empty);
                        return true;
                    }
                }
            }

            else if (keyData == (Keys.Control | Keys.Oemplus))
            {
                // Ctrl+plus reapplies the last custom frequency when its value is positive and
                // otherwise opens the custom frequency dialog; plain plus does the same for the
                // last custom period.
                if (LastCustFrequency.Value > 0)
                    SetFrequency(LastCustFrequency);
                else
                    ShowCustFrequency();
            }
            else if (keyData == Keys.Oemplus)
            {
                if (LastCustPeriod != null)
                    SetPeriod(LastCustPeriod);
                else
                    ShowCustPeriod();
            }
            else if (keyData == Keys.Up)
            {
                // The arrow keys adjust the trade quantity only while a capsule is being placed.
                if (IsDraggingCapsulePlacement) ribTradeQty.SpinUp();
            }
            else if (keyData == Keys.Down)
            {
                if (IsDraggingCapsulePlacement) ribTradeQty.SpinDown();
            }

            return false;
        }

        /// <summary>
        /// Zooming in keeps the right edge fixed.
        /// </summary>
        public void ZoomIn(double numUnits)
        {
            ZoomInLeft(numUnits);
        }

        /// <summary>
        /// Returns just under half a candle in X units for time-based charts (candle size / 10000 /
        /// 2.02), or NonTimeBasedOffset otherwise. It is used as padding past the right edge and as
        /// the minimum zoom-out step.
        /// </summary>
        private double HalfCandle()
        {
            if (ChartData.ChartIsTimeBased)
                return ChartData.CandleSize / 10000 / 2.02;
            return NonTimeBasedOffset;
        }

        /// <summary>
        /// Shrinks the visible X range by the ratio 1 + numUnits * _zoomUnit, with the right edge
        /// fixed. If numUnits * _zoomUnit is 0.25, a range of 100 becomes 80. The range is then
        /// floored at three candles (or 3 units when not time-based), and the long cast drops any
        /// fraction.
        /// </summary>
        public void ZoomInLeft(double numUnits)
        {
            if (ChartData == null) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var ratio = Math.Max(0.0, 1.0 + numUnits * _zoomUnit);
            var curRange = Charts.ChartXMax - Charts.ChartXMin;
            var newRange = curRange / ratio;
            if (ChartData.ChartIsTimeBased)
                newRange = (long)Math.Max(newRange, (ChartData.CandleSize * 3) / 10000);
            else
                newRange = (long)Math.Max(newRange, 3);

            var max = Charts.ChartXMax;
            var min = max - newRange;

            // The period is edited on a copy and assigned back after the new range is set; when
            // the scroll bar is flush right, the custom period's end is padded by HalfCandle.
            var p = this.ChartPeriod.Copy(null);
            this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;
            ChartPeriod = p;
            FlushRightPeriod = null;

            SaveXAxisSettings();
            // HalfCandleMult is zero only for this update; the finally block restores it to 1 even
            // if ChartDataUpdated throws.
            HalfCandleMult = 0;
            try
            {
                ChartDataUpdated(false, false);
            }
            finally
            {
                HalfCandleMult = 1; // reset back at the end of the mouse action
            }
        }

        /// <summary>
        /// Same as ZoomInLeft but with the left edge fixed. There is no long cast here, so the
        /// range keeps its fraction, and HalfCandleMult is not changed.
        /// </summary>
        public void ZoomInRight(double numUnits)
        {
            if (ChartData == null) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            // This variant keeps the left edge fixed. It adds 0.5 before applying the same
            // 3-candle floor.
            var ratio = Math.Max(0.0, 1.0 + numUnits * _zoomUnit);
            var curRange = Charts.ChartXMax - Charts.ChartXMin;
            var newRange = curRange / ratio;
            if (ChartData.ChartIsTimeBased)
                newRange = Math.Max(newRange + 0.5, (ChartData.CandleSize * 3) / 10000);
            else
                newRange = Math.Max(newRange + 0.5, 3);

            var min = Charts.ChartXMin;
            var max = min + newRange;

            var p = this.ChartPeriod.Copy(null);
            this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;
            ChartPeriod = p;
            FlushRightPeriod = null;

            SaveXAxisSettings();
            ChartDataUpdated(false, false);
        }

        public void ZoomOut(double numUnits)
        {
            ZoomOutLeft(numUnits);
        }

        /// <summary>
        /// Widens the visible range with the right edge fixed. Growth is curRange*(ratio-1) but at
        /// least 2.1 half-candles, slightly over one candle, and the total is capped at the whole
        /// data range. Example: range 100, ratio 1.25, whole range 0 to 300 and max 250 give
        /// newRange 125 and min 125. If max were 110, min would be -15, so the window shifts to
        /// 0..125.
        /// </summary>
        public void ZoomOutLeft(double numUnits)
        {
            // A non-positive numUnits does nothing.
            if (ChartData == null || numUnits <= 0) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var ratio = Math.Max(0.0, 1.0 + numUnits * _zoomUnit);
            var curRange = Charts.ChartXMax - Charts.ChartXMin;
            var newRange = Math.Max(curRange * ratio - curRange, HalfCandle() * 2.1);
            newRange += curRange;

            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            newRange = (long)Math.Min(newRange, totalMax - totalMin);

            var max = Charts.ChartXMax;
            var min = max - newRange;
            if (min < totalMin)
            {
                min = totalMin;
                max = min + newRange;
            }

            var p = this.ChartPeriod.Copy(null);
            // Historical daily charts snap the left edge down to a whole number.
            if (Historical && ChartPeriod.Unit == ChartPeriod.PeriodUnit.Day) min = Math.Floor(min);

            this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;
            ChartPeriod = p;
            FlushRightPeriod = null;

            SaveXAxisSettings();
            ChartDataUpdated(false, false);
        }

        /// <summary>
        /// Mirror of ZoomOutLeft with the left edge fixed; when the new right edge passes the
        /// data's end, the window slides left to end at totalMax.
        /// </summary>
        public void ZoomOutRight(double numUnits)
        {
            if (ChartData == null || numUnits <= 0) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var ratio = Math.Max(0.0, 1.0 + numUnits * _zoomUnit);
            var curRange = Charts.ChartXMax - Charts.ChartXMin;
            var newRange = Math.Max(curRange * ratio - curRange, HalfCandle() * 2.1);
            newRange += curRange;

            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            newRange = (long)Math.Min(newRange, totalMax - totalMin);

            var min = Charts.ChartXMin;
            var max = min + newRange;
            if (max > totalMax)
            {
                max = totalMax;
                min = max - newRange;
            }

            var p = this.ChartPeriod.Copy(null);
            this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;
            ChartPeriod = p;
            FlushRightPeriod = null;

            SaveXAxisSettings();
            ChartDataUpdated(false, false);
        }

        /// <summary>
        /// Scrolling by units is delegated to the main scroll bar; nothing happens without one.
        /// </summary>
        public void ScrollLeft(double numUnits)
        {
            if (MainScrollBar == null) return;
            MainScrollBar.ScrollLeft(numUnits);
            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;
        }

        public void ScrollRight(double numUnits)
        {
            if (MainScrollBar == null) return;
            MainScrollBar.ScrollRight(numUnits);
            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;
        }

        /// <summary>
        /// Moves forward by one page, the current visible width, stopping at the data's end with
        /// the width kept. Example: a view of 100..150 with totalMax 180 gives max = min(200, 180)
        /// = 180 and min 130. The period is left as it is, and the repaint is posted rather than
        /// run here.
        /// </summary>
        public void ScrollRightPage()
        {
            if (ChartData == null) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var units = Charts.ChartXMax - Charts.ChartXMin;
            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            var max = Math.Min(Charts.ChartXMax + units, totalMax);
            var min = max - units;

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;

            SaveXAxisSettings();

            ScrollBarCounter++;

            UIPost(RecalcAndPaintAllCharts, 1);
        }

        /// <summary>
        /// Moves back one page, stopping at the data's start. When the scroll bar was flush right,
        /// the period is also converted to a custom one for the new range.
        /// </summary>
        public void ScrollLeftPage()
        {
            if (ChartData == null) return;

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var units = Charts.ChartXMax - Charts.ChartXMin;
            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            var min = Math.Max(Charts.ChartXMin - units, totalMin);
            var max = min + units;

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;

            if (MainScrollBar != null && MainScrollBar.IsFlushRight)
            {
                var p = this.ChartPeriod.Copy(null);
                this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));
                ChartPeriod = p;
            }
            SaveXAxisSettings();

            ScrollBarCounter++;

            UIPost(RecalcAndPaintAllCharts, 1);
        }

        /// <summary>
        /// Jumps to the start of the data, keeping the visible width, with the same flush-right
        /// period handling as ScrollLeftPage.
        /// </summary>
        public void ScrollStart()
        {
            if (ChartData == null) return;

            var units = Charts.ChartXMax - Charts.ChartXMin;
            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var min = totalMin;
            var max = min + units;

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;

            if (MainScrollBar != null && MainScrollBar.IsFlushRight)
            {
                var p = this.ChartPeriod.Copy(null);
                this.ChangeToCustom(p, this.ChartData.ChartIsTimeBased, this.ChartData.ChartIsTimeBased ? this.ChartData.CandleSize / 10000 : 1, min, max + (MainScrollBar.IsFlushRight ? HalfCandle() : 0));
                ChartPeriod = p;
            }
            SaveXAxisSettings();

            ScrollBarCounter++;

            UIPost(RecalcAndPaintAllCharts, 1);
        }

        /// <summary>
        /// Moves the view so it ends at the data's end with the same width; the period is not
        /// changed here.
        /// </summary>
        public void ScrollEnd()
        {
            var units = Charts.ChartXMax - Charts.ChartXMin;
            double totalMin = 0, totalMax = 0;
            Charts.GetWholeRange(ref totalMin, ref totalMax, AxisParams);

            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            var max = totalMax;
            var min = max - units;

            Charts.ChartXMin = min;
            Charts.ChartXMax = max;

            SaveXAxisSettings();

            ScrollBarCounter++;

            UIPost(RecalcAndPaintAllCharts, 1);
        }

        /// <summary>
        /// Detaches the window from shared settings, alert, trade, backfill and paintbar events and
        /// clears paintbar data, so those handlers no longer run for the closed window. Any failure
        /// is logged with the form name, and base.OnFormClosed runs in the finally block either
        /// way.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                RemoveFromChartsShown();
                MTSettings.Alerts.AlertTriggered -= Chart_AlertTriggered;

                if (chartIndicators != null && Charts != null)
                {
                    // Paintbar indicator entries and the alerts based on them are removed only
                    // when both the indicator list and Charts exist.
                    Charts.PBIndicatorsDict.Clear();
                    Charts.RemovePBAlertsBasedOnIndicators(true);
                }

                CurrentTransactions = null;
                CurrentPositions = null;
                if (lastSubscribedSettings != null)
                    lastSubscribedSettings.Changed -= AccountSettings_Changed;
                MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;

                ActiveBackfillManager.Current.BackfillActive -= ActiveBackfillManager_BackfillActive;

                MTSettings.ChartSettingsChanged -= MTSettings_ChartSettingsChanged;
                MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;

                MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
                MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;

                MTSettings.Alerts.Items.ValueChanged -= Alerts_ValueChanged;

                MTSettings.TradeSettingsChanged -= MTSettings_TradeSettingsChanged;

                Indicator.AvailablePaintbars.ItemsChanged -= AvailablePaintbars_ItemsChanged;

                if (_chartColors != null) _chartColors.PropertyChanged -= ChartColors_PropertyChanged;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, ex,
                    "ChartWindow - CLEANUP: onFormClosed. Form: " + Name);
            }
            finally
            {
                base.OnFormClosed(e);
            }
        }
    }
}
