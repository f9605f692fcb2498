/*
 * Handles events for the chart window from settings changes, alerts, backfill progress, the
 * ribbon, the keyboard and the shared trace-link group. Most handlers hand their work to the UI
 * thread with UIPost and check IsClosed/IsDisposed again inside the posted delegate, because the
 * window can close before it runs. In the trace-link code, the TraceValue setter either shows a
 * value it received or sends it to the linked group through TraceLinkMgr. The InTraceChangeSend
 * and InTraceChangeReceive flags stop a window from handling its own value as it comes back.
 * _traceLinkChangeCount merges a burst of queued incoming values so that only the last one is
 * applied. OnSymbolChanged clears state tied to the old symbol, then reloads the charts on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Ribbon;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using PRIRONOR;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.HelpProvider;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;

namespace PRIRONOR
{
    /// <summary>
    /// Summary description for ChartWindow.
    /// </summary>
    public partial class ChartWindow 
    {

        #region Private / Protected Methods

        private void RibVbPLevels_ValueChanged(object sender, EventArgs e)
        {
            // Clearing SelectionLength afterwards removes the text highlight the spinner leaves
            // once its value is changed.
            SetVbPLevels((int)this.ribVbPLevels.Value);
            ribVbPLevels.TextBox.SelectionLength = 0;
        }
        private void Borrow_Changed(object source, EventArgs e)
        {
            // Events that arrive before the window is loaded, or after it has closed or been
            // disposed, are dropped.
            if (!(IsLoaded && !IsClosed)) return;
            if (IsDisposed) return;
            UIPost(p =>
            {
                // Checked again because the window may close between posting and running.
                if (IsClosed || IsDisposed) return;
                if (Charts != null && Charts[0] != null) Charts?[0].RefreshChart(false);
            }, null);
        }
        public System.Drawing.Image GetShareImage(ShareAction shareParams)
        {
            Bitmap image = null;
            // With chrome, no caption text is passed. Without chrome, the window Text becomes the
            // caption. OmitImageMarks removes both the caption and the image mark, and the mark is
            // always placed at the bottom right.
            if (shareParams.ImageIncludeChrome)
                image = GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight);
            else
                image = GetWindowImage(shareParams.ImageIncludeChrome, shareParams.OmitImageMarks ? null : Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight);
            return image;
        }

        public string GetShareText(ShareAction shareParams)
        {
            // Charts supply no text for sharing, so callers always get null.
            return null;
        }

        public string ShareFileBaseName
        {
            get { return Historical ? "Chart_Hist" : "Chart_Int"; }
        }

        public string ShareContentIdentifier
        {
            get { return StrSymbol; }
        }

        public string ShareCaptionText
        {
            // Only intraday charts get the "Intraday Chart: " prefix; historical charts use
            // SafeText unchanged.
            get { return (Historical ? SafeText : "Intraday Chart: " + SafeText); }
        }

        private void Chart_AlertTriggered(Object sender, AlertTriggeredEventArgs e)
        {
            // Only paintbar alerts that carry an AlertTriggerPayloadPB and are for this window's
            // symbol pass, and only if the payload's ChartStoredID matches this chart's StoredID.
            if (IsDisposed || IsClosed) return;
            if (e.TriggeredPayload.AlertType != MTAlertType.Paintbar) return;
            if (!(e.TriggeredPayload is AlertTriggerPayloadPB)) return;
            if (e.TriggeredPayload.Symbol != Symbol) return;
            AlertTriggerPayloadPB Payload = e.TriggeredPayload as AlertTriggerPayloadPB;
            string pbChartStoredID = Payload.ChartStoredID;
            bool NeedsRecalc = false;
            if (StoredID == pbChartStoredID)
            {
                foreach (ChartIndicator Ind in chartIndicators)
                {
                    // Pattern indicators are ruled out before the paintbar test runs.
                    if (Ind.Indicator is Ind_Patterns)
                    { }
                    else if (Ind.Indicator is Ind_Paintbar && (Ind.Indicator as Ind_Paintbar).ThePaintbar != null)
                    {
                        if ((Ind.Indicator as Ind_Paintbar).ThePaintbar.PaintbarInstanceID == Payload.PaintbarInstanceID)
                        {
                            // On a trigger the flag is set. On an un-trigger it stays set only if
                            // another triggered alert still exists for the same paintbar instance.
                            if (e.Triggered) Ind.HasATriggeredPBAlert = true;
                            else Ind.HasATriggeredPBAlert = MTSettings.Alerts.TriggeredAlertExistsPaintbar(Payload.PaintbarInstanceID);
                            NeedsRecalc = true;
                        }
                    }
                }

                if (NeedsRecalc)
                {
                    ScrollBarCounter++;
                    // A single recalculation is posted after the loop, however many indicators
                    // matched.
                    UIPost(RecalcAndPaintAllCharts, 1);
                }
            }
        }

        private void Ribbon_MinimizedChanged(object sender, EventArgs e)
        {
            // Tooltips are rebuilt whenever the ribbon is minimised or restored.
            SetMenuActionToolTips();
        }

        protected override void MTSettings_WindowManagementChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                // Assigned only when the setting differs from the current value, so an unchanged
                // setting causes no taskbar update.
                if (MTShowInTaskbar == MTSettings.SeparateIconForChildWindowsGET) return;
                MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;
            }, null);
        }
        private void Alerts_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                // Only removals are handled. The first draw item on the main chart that has the
                // Alert flag and the removed alert's ID is taken out.
                if (e.ChangeType == ValueChangeType.Removed && Charts != null)
                {
                    string theAlertID = e.ChangedValue;
                    if (Charts[0] == null || Charts[0].ChartDrawItems.Count == 0) return;
                    ChartInfo drawChartInfo = Charts[0];

                    ChartDrawItem drawIitem = null;
                    foreach (ChartDrawItem Item in Charts[0].ChartDrawItems)
                    {
                        if (Item.Flags.HasFlag(DrawItemFlags.Alert) && Item.AlertID == theAlertID)
                        {
                            drawIitem = Item;
                            break;
                        }
                    }

                    if (drawIitem == null) return;

                    // The removal runs later through MTDelayedAction, so exceptions thrown inside
                    // this lambda are not caught by the surrounding try.
                    MTDelayedAction.DelayedAction(0, () =>
                    {
                        // Under SDRAWLock, the removal stops if the stored page is already marked
                        // removed, or if the same page was removed less than one second ago. For
                        // example, a repeat event 0.5 s after the last removal of that page is
                        // ignored. Returning from the lock also skips removing the item from the
                        // chart list.
                        lock (MTSettings.SDRAWLock)
                        {
                            SDraw sdraw = MTSettings.SDRAW;
                            if (sdraw != null)
                            {
                                if (sdraw.ItemHasBeenRemoved(drawIitem.FilePage))
                                {
                                    return;
                                }
                                if (LastRemovedItem == drawIitem.FilePage)
                                {
                                    if ((DateTime.Now - LastRemovedItemDT).Ticks < TimeSpan.TicksPerSecond) return;
                                }
                                RemoveItemFromSDRAW(drawIitem.FilePage);
                            }
                        }
                        // Charts[0] is read again here because the chart may have changed since
                        // the event was scheduled. The list is edited on the delayed-action
                        // thread, while the refresh and the selection and notification updates are
                        // posted to the UI thread.
                        ChartInfo tempChart = Charts[0];
                        if (tempChart != null)
                        {

                            tempChart.ChartDrawItems.Remove(drawIitem);

                            UIPost(a =>
                            {
                                tempChart.RefreshChart(true);
                                ClearSelectedDrawItem(true);

                                NotifyDrawItemChanges();
                            }, null);

                        }
                    }, "ChartWindow.Alerts_ValueChanged: AlertID=" + theAlertID);
                }
            }
            catch (Exception Ex)
            {
                MTErrorObj.Actions ErrorActions = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) ErrorActions |= MTErrorObj.Actions.Log;
                // Logs the failure at high severity.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, ErrorActions, null, null, Ex, null);

            }
        }

        private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
        {
            // The converter is rebuilt for the new display zone and TimeConvertIndex is cleared
            // with it. The charts are then reloaded on the UI thread so times are shown in the new
            // zone.
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            TimeConvertIndex = null;

            UIPost(a =>
            {
                LoadAndSetupCharts(false);
            }, null);
        }

        private void MTSettings_TradeSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                // Copies the trade display flags from settings, then repaints and updates the
                // trade notice and the visibility of the Flatten and Reverse buttons.
                TradeShowFilledTransSize = MTSettings.TRADE_ChartShowFilledTransSize;
                TradeShowFilledLines = MTSettings.TRADE_ChartShowFilledLines;

                InvalidateChart(null);

                UpdateTradeNotice();
                ribBTTradeFlatten.Visible = CanFlatten;
                ribBTTradeReverse.Visible = CanReverse;
            }, null);
        }

        protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                UpdateTradeNotice();

                // Each callback returns a number for each ribbon item: the toolbar callback gives
                // -1 for ribDragScroll, 0.7 for drawing-type items, ribBTEditPatterns and
                // ribBTTradeReverse, and 0 for others; the list callback gives 0.7 for drawing
                // types, 99 for ribBTEditPatterns, and 0 for others.
                UpdateRibbonItems(
                    (theme, item) => //ShouldFadeInToolbar
                    {
                        if (item == ribDragScroll) return -1;
                        else if (item.Tag is DrawType) return 0.7;
                        else if (item == ribBTEditPatterns
                            || item == ribBTTradeReverse)
                            return 0.7;
                        else return 0;
                    }, (theme, item) => //ShouldFadeInList
                    {
                        if (item.Tag is DrawType) return 0.7;
                        else if (item == ribBTEditPatterns) return 99;
                        else return 0;
                    });
                MainScrollBar.SetTheme(IsThemed);

                if (_orderTypePanel != null)
                    _orderTypePanel.UpdateButtonColors();

            }, null);
            // Runs at once on the calling thread, not in the posted delegate. Without a theme the
            // cached _chartToolTip is discarded; with a theme it is recoloured for the new style.
            if (!IsThemed)
                _chartToolTip = null;
            else
                PRIRONOR.RegWin.MTRibbonForm.ColorToolTip(ChartToolTip, NewStyle);
        }

        private void ribRevSize_ValueChanged(object sender, EventArgs e)
        {
            SetReversalSize((int)this.ribRevSize.Value);
            ribRevSize.TextBox.SelectionLength = 0;
            // The point-and-figure combine option is shown only for P&F charts with a reversal
            // size of 1.
            ribPFCombine.Visible = (this.ChartType == MTChartType.POINT_FIGURE && this.ribRevSize.Value == 1);
        }

        private void ChartKeyDown(Object sender, KeyEventArgs e)
        {

            // Acts only when the Shift or Ctrl state differs from the previous key event. While a
            // placement capsule is being dragged, the modifiers choose the order type: Shift+Ctrl
            // gives OCO, Shift gives StopLimit, Ctrl gives CAP_REVERSE, and no modifier returns to
            // UnforcedCapsuleOrderType, unforced.
            if ((e.Shift != PrevShift) || (e.Control != PrevCtrl))
            {
                if (IsDraggingCapsulePlacement)
                {
                    if (e.Shift && e.Control)
                        ProcessPlacementCapsuleOrderTypeChange(OrderType.OCO, true);
                    else if (e.Shift)
                        ProcessPlacementCapsuleOrderTypeChange(OrderType.StopLimit, true);
                    else if (e.Control)
                        ProcessPlacementCapsuleOrderTypeChange(OrderType.CAP_REVERSE, true);
                    else
                        ProcessPlacementCapsuleOrderTypeChange(UnforcedCapsuleOrderType, false);
                }
            }
            // Stored for the next comparison, whether or not a capsule is being dragged.
            PrevShift = e.Shift;
            PrevCtrl = e.Control;
        }

        private void ChartKeyUp(Object sender, KeyEventArgs e)
        {
            // KeyUp shares this logic, so releasing a modifier also switches the order type back.
            ChartKeyDown(sender, e);
        }

        private void ActiveBackfillManager_BackfillActive(object sender, BackfillActiveEventArgs e)
        {
            lock (BackfillingSymbols)
            {
                // Because == and != have equal precedence and group left to right, this compares
                // (window is intraday) with (event is intraday). An intraday window therefore
                // ignores daily backfill events, and the other way round.
                if (ActiveBackfillSubType == StreamerSymbolSubType.Intraday != (e.SubType == StreamerSymbolSubType.Intraday)) return;
                if (e.Started)
                {
                    List<string> chartSymbols = GetChartIndSymbols();
                    // Starts are recorded only for the chart symbol or a symbol used by an
                    // indicator, and each alias is added once.
                    if (e.Alias != StrSymbol && !chartSymbols.Contains(e.Alias)) return;
                    if (!BackfillingSymbols.Contains(e.Alias))
                    {
                        BackfillingSymbols.Add(e.Alias);
                    }
                }
                else
                {
                    if (!BackfillingSymbols.Contains(e.Alias)) return;
                    BackfillingSymbols.Remove(e.Alias);
                }
            }
            // Called after the lock is released, so the notice update does not run while the lock
            // is held.
            UpdateNotifyBackfill();
        }
        #endregion

        #region Tracelink
        private bool IsTraceFrozen
        {
            get
            {
                // Frozen means Ctrl is held alone (no Shift or Alt) with no mouse button down.
                return ControlPressed && !ShiftPressed && !AltPressed && Control.MouseButtons == MouseButtons.None;
            }
        }

        private bool TraceFreestyle
        {
            get
            {
                if (DraggingHorizontalLine) return true;
                if (!WindowIsTraceActivated && !Bounds.Contains(Control.MousePosition)) return false;
                // Always freestyle while a horizontal line is dragged. Otherwise it is false when
                // the window is not trace-activated and the cursor is outside its bounds. Holding
                // Shift+Ctrl reverses the CHART_DefaultTraceFreestyle setting: with the default
                // off, freestyle needs both keys; with it on, holding both turns freestyle off.
                return ((ShiftPressed && ControlPressed && !MTSettings.CHART_DefaultTraceFreestyle) || ((!ShiftPressed || !ControlPressed) && MTSettings.CHART_DefaultTraceFreestyle));
            }
        }

        private bool TraceSnap
        {
            get
            {
                // With CHART_DefaultTraceFreestyle off, the trace always snaps; with it on, it
                // snaps only while Shift+Ctrl is held.
                return (ShiftPressed && ControlPressed && MTSettings.CHART_DefaultTraceFreestyle) || !MTSettings.CHART_DefaultTraceFreestyle;
            }
        }

        public long TraceValue
        {
            get
            {
                return _traceValue;
            }
            set
            {
                _traceValue = value;

                try
                {
                    // If the main chart's left axis is visible, the left axis of the chart with
                    // the selected drawing item is used; otherwise the main chart's right axis.
                    // TraceY is converted to a price on that axis.
                    Axis yAxis = Charts[0].TheChart.Axes.Left.Visible ? Charts[DrawingItemSelectedChartNum].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
                    double yValue = yAxis.CalcPosPoint(TraceY);
                    // Local listeners are told first, whether the value was received or made
                    // locally.
                    OnTraceValueChanged(_traceValue, Symbol.Symbol, yValue);

                    // A value received from the group is only shown here. A locally made value is
                    // sent to the group when the window is linked, with InTraceChangeSend set so
                    // that TraceLinkChangeValue ignores it when it comes back.
                    if (InTraceChangeReceive)
                    {
                        SetChartTraceAndMakeVisible(_traceValue);
                    }
                    else if (TraceLinkColor != MTLinkColor.None)
                    {
                        InTraceChangeSend = true;
                        try
                        {
                            // A value made locally is not forced, so any forced display from an
                            // earlier received value is cleared.
                            TraceShowForced = false;
                            MTSettings.TraceLinkMgr.SetGroupValue(TraceLinkColor, _traceValue, true, Symbol.Symbol, yValue, false);
                        }
                        finally
                        {
                            InTraceChangeSend = false;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Indexing Charts can fail while charts are being rebuilt, so the chart count
                    // and selected index are logged with the error.
                    MTErrorObj tempError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex,
                        string.Format("TraceValue: Charts.Count={0}, DrawingItemSelectedChartNum={1}", Charts == null ? "NULL" : Charts.Count.ToString(), DrawingItemSelectedChartNum));
                    MTError.AddError(tempError);
                }

            }
        }

        public event TraceLinkChangedEventHandler TraceValueChanged;

        public void OnTraceValueChanged(long newValue, string Symbol, double YValue)
        {
            // The delegate is copied to a local first, so a handler removed at the same moment
            // cannot cause a null call.
            var e = TraceValueChanged;
            e?.Invoke(this, new TraceLinkChangedArgs(newValue, true, Symbol, YValue));
        }

        public bool Tracing
        {
            get
            {
                // Because && binds tighter than ||, this reads as TraceShowManual ||
                // (TraceShowAlways && (!Shift || Ctrl)). Always-trace is therefore hidden only
                // while Shift is held without Ctrl, and the cursor must be on the chart or the
                // trace must be frozen.
                return DraggingHorizontalLine || TraceShowForced || (((MouseOnChart || IsTraceFrozen) && (TraceShowManual || TraceShowAlways && (!ShiftPressed || ControlPressed)))) ;
            }
        }

        public double TraceShowForcedValue
        {
            get
            {
                return _traceShowForcedValue;
            }
            set
            {
                // Setting 0 when the value is already 0 does nothing. Any other assignment, even
                // the same non-zero value, sets the backing field _traceShowForced directly, which
                // bypasses the TraceShowForced setter, and then refreshes the overlays once.
                if (_traceShowForcedValue == value && value == 0) return;
                _traceShowForcedValue = value;
                _traceShowForced = true;
                if (Charts != null)
                {
                    Charts.RefreshOverlays();
                }
            }
        }

        public bool TraceShowForced
        {
            get
            {
                return _traceShowForced;
            }
            set
            {
                // An unchanged value does nothing, so repeated clears do not refresh the overlays
                // each time.
                if (_traceShowForced == value) return;
                _traceShowForced = value;
                if (Charts != null)
                {
                    Charts.RefreshOverlays();
                }
            }
        }

        public bool TraceShowAlways
        {
            get
            {
                // Backed by a global setting, so changing it affects every chart window.
                return MTSettings.CHART_AlwaysTrace;
            }
            set
            {
                MTSettings.CHART_AlwaysTrace = value;
            }
        }
        public bool TraceShowManual
        {
            get
            {
                return _traceShowManual;
            }
            set
            {
                if (_traceShowManual == value) return;
                _traceShowManual = value;
                // Turning manual trace off sends 0, unforced, to the linked group.
                if (!_traceShowManual) MTSettings.TraceLinkMgr.SetGroupValue(TraceLinkColor, 0, false, null, 0, false);
            }
        }

        private void TraceLinkObject_BeforeManualUpdate(object sender, LinkColorChangedArgs e)
        {
            // Removing before adding leaves exactly one subscription, however many times this
            // handler runs.
            TraceLinkObject.ValueChanged -= TraceLinkObject_ValueChanged;
            TraceLinkObject.ValueChanged += TraceLinkObject_ValueChanged;
            // If the new colour has no subscriber yet, the current trace value is pushed so that
            // the group starts with this window's position.
            if (e.NewValue != MTLinkColor.None && Tracing && !MTSettings.TraceLinkMgr.IsGroupSubscribed(e.NewValue))
            {
                MTSettings.TraceLinkMgr.SetGroupValue(e.NewValue, TraceValue, true);
                // If no one is subscribed then the value may not stick. That's OK - we will claim a color if/when we get ValueChanged back later.
            }
        }

        private void TraceLinkObject_AfterManualUpdate(object sender, LinkColorChangedArgs e)
        {
            TraceLinkAutoScroll = TraceLinkObject.AutoScroll;
        }

        private void TraceLinkObject_ValueChanged(object sender, LinkColorChangedArgs e)
        {
            // Nothing is done during shutdown, and a change to None during startup is ignored so
            // that the colour is not cleared then.
            if (MTSettings.CurrentApp.InShutdown || (MTSettings.CurrentApp.InStartup && e.NewValue == MTLinkColor.None)) return;
            MTLinkColor oldColor = e.OldValue;
            MTLinkColor newColor = e.NewValue;
            UIPost(a =>
            {
                TraceLinkColor = newColor;
                // Moves the subscription from the old group to the new one, then takes the group's
                // current value, unforced.
                MTSettings.TraceLinkMgr.Subscribe(e.OldValue, e.NewValue, new TraceLinkChangedEventHandler(TraceLinkMgr_TraceLinkChanged));
                if (newColor != MTLinkColor.None) TraceLinkChangeValue(MTSettings.TraceLinkMgr.GetGroupValue(TraceLinkColor), false);
            }, null, MTErrorObj.Actions.None);
        }
        private void TraceLinkMgr_TraceLinkChanged(object sender, TraceLinkChangedArgs e)
        {
            TraceLinkChangeValue(e.NewValue, e.ForceShowTrace, e.Symbol, e.YValue);
        }

        private void TraceLinkChangeValue(long Ticks, bool force, string Symbol = null, double YValue = 0)
        {
            // Ignores values this window is sending itself.
            if (InTraceChangeSend) return;
            // Counts pending posts. If UIPost returns false the posted delegate never runs, so the
            // count is undone here.
            Interlocked.Increment(ref _traceLinkChangeCount);
            if (!UIPost(a =>
            {
                _traceLinkChangeValue(Ticks, force, Symbol, YValue);
            }, null))
                Interlocked.Decrement(ref _traceLinkChangeCount);
        }

        private void _traceLinkChangeValue(long Ticks, bool Force, string Symbol = null, double YValue = 0)
        {
            // Each posted run decrements the count, and only the run that brings it to 0 applies
            // its value. For example, with three values queued the count is 3; the first two runs
            // see 2 and 1 and return, and the third applies the newest value.
            if (Interlocked.Decrement(ref _traceLinkChangeCount) > 0) return;
            // While this flag is set, the TraceValue setter shows the value locally instead of
            // sending it to the group again.
            InTraceChangeReceive = true;
            try
            {
                TraceShowForced = Force;

                // A forced Y value applies only when it is for this window's symbol; for any other
                // symbol it is reset to 0.
                if (Symbol == this.Symbol.Symbol) TraceShowForcedValue = YValue;
                else
                {
                    TraceShowForcedValue = 0;
                }

                // Zero ticks means the group cleared its trace, so forced display is turned off
                // rather than moving the trace.
                if (Ticks != 0)
                {
                    TraceValue = Ticks;
                }
                else TraceShowForced = false;
            }
            finally
            {
                InTraceChangeReceive = false;
            }
        }
        #endregion

        #region Other

        public override MTSymbol ActiveWindowSymbol
        {
            // Reads return this window's own Symbol; writes are handed to the base class.
            get { return Symbol; }
            set { base.ActiveWindowSymbol = value; }
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            // The trail-changed subscriptions for both the old symbol and the current Symbol are
            // removed, along with the paintbar chart variables for this instance.
            if (oldSymbol != null) MTSettings.Alerts.UnsubscribeAlertStopChanged(oldSymbol.Symbol, AlertItems_TrailChanged);
            if (Symbol.Symbol != null) MTSettings.Alerts.UnsubscribeAlertStopChanged(Symbol.Symbol, AlertItems_TrailChanged);
            PRIRONOR.Charting.PaintbarBase.RemoveChartVars(Symbol.Symbol, InstanceID);

            TradeJustPlaced = POPULATEACCOUNT_DELAY_PERIOD;
            base.OnSymbolChanged(oldSymbol, newSymbol);

            // Worked out after the base call, from newSymbol.
            IsUSStockSymbol = MTSymbolContract.IsUSStockSymbol(newSymbol.Symbol);

            ResetTradeBeads(5, oldSymbol?.Symbol, null, true, false);

            // Fills and the main chart's displayed alert log belong to the old symbol and are
            // cleared.
            lock (ShowFills) ShowFills.Clear();
            if (Charts != null && Charts[0] != null && Charts[0].DisplayedAlertLog != null)
                Charts[0].DisplayedAlertLog.Clear();
            if (TradingEnabled)
            {
                // Trade capsules and lingerers are cleared under the capsule list lock, then the
                // account data and trade defaults are loaded again.
                lock (VTR.TradeCapsuleList)
                {
                    VTR.TradeCapsuleList.Clear();
                    VTR.Lingerers.Clear();
                }

                lock (ShowFills) ShowFills.Clear();
                _lastTotalFillsQTY = 0;

                CurrentLayoutOrder = null;
                TradePopulateAccountData(true, true);
                TradeUpdateDefaults(true);
            }

            // Create charts
            if (IsLoaded)
            {
                // Stays true until the posted reload reaches its end, where it is reset.
                IgnoreUpdateErrors = true;

                string newTimeFrameID = null;
                // The saved timeframe for the new symbol, or the default one, is only applied on a
                // real symbol change, not when the same symbol is set again nor when a linked window's
                // "SymbolLink:<colour>" placeholder takes its group's symbol (as a restored chart does).
                if (oldSymbol != null && !oldSymbol.Equals(newSymbol) && !oldSymbol.Symbol.StartsWith("SymbolLink"))
                {
                    SymbolData symData = (SymbolData)MTSettings.CurrentApp.SDATA.FindSymbolItem(newSymbol, true);
                    if (symData != null)
                        newTimeFrameID = symData.TimeFrameID;
                    else
                        newTimeFrameID = MTSettings.DefaultTimeframeID;

                    SetTimeframeID(newTimeFrameID, true);
                }

                UIPost(a =>
                {
                    try
                    {
                        if (IsClosed || IsDisposed) return;

                        if (Charts != null)
                            Charts.NewYAxisLabelWidth = 0;

                        AxisParams.ClearBetweenSymbols();

                        LoadAndSetupCharts(true);
                        UpdatePlaceOrderTickSize();
                        if (ChartData != null && ChartData.Symbol != null)
                        {
                            RibbonItemsEnable(ChartData.Symbol);
                        }
                        UpdateRibTimeframe();
                        // No auto-backfill runs while a layout load is pending or the app is
                        // reloading layouts.
                        if (!IsLayoutLoadPending && !MTSettings.CurrentApp.InLayoutReload)
                            AutoBackfill(newSymbol.Symbol);
                        IgnoreUpdateErrors = false;

                        if (TradeShowOrderTypes && TradingEnabled)
                        {
                            //popuate CurrentOrderType
                            if (CurrentOrderType == OrderType.None)
                            {
                                // The account type's default order type is used only when no order
                                // type is set yet.
                                TradeAccountTypePrefs accountTypeInfo = GetAccountTypePrefs(Symbol.Symbol);
                                if (accountTypeInfo != null)
                                    CurrentOrderType = accountTypeInfo.DefOrderType;
                            }

                            orderTypePanel.CurrentOrderType = this.CurrentOrderType;
                            // Enabled order types follow the ticket settings, under a
                            // "CHART:"-prefixed key made from the account's SiteID.
                            orderTypePanel.UpdateEnabledOrderTypes(CurrentTradeTicketSettings?.OrderType ?? OrderType.None, "CHART:" + Account?.SiteID);
                        }
                    }
                    catch (Exception Ex)
                    {
                        MTErrorObj.Actions ErrorActions = MTErrorObj.Actions.Log;
                        if (!IsClosed && !IsDisposed) ErrorActions |= MTErrorObj.Actions.Log;
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, ErrorActions, null, null, Ex, null);
                    }
                }, null, MTErrorObj.Actions.None);
            }

            if (newSymbol != null)
            {
                // ZVR is restarted for the new symbol only when it is enabled and currently shown.
                if (DoZVR)
                {
                    if (ZVRIsShowing)
                    {
                        StartZVR(newSymbol.Symbol);
                    }
                }
            }
            // The quantity panel allows small values only for crypto symbols, and only if the
            // panel already exists.
            if (qtyPanelCreated) qtyPanel.AllowSmallValues = IsCryptoCurrency;
            UpdateTradeBeads(false);
            UpdateMaxPainitnerestTree(true, true, false);
        }

        private void StopZVR()
        {
            // Safe to call repeatedly, because ZVR is set to null after stopping.
            if (ZVR != null)
            {
                ZVR.Stop();
                ZVR = null;
            }
        }
        private void StartZVR(string Symbol)
        {
            // The same symbol is left running. Otherwise the old instance is stopped and a new one
            // is created on a tick backfill source taken from the default backfill source.
            if (ZVR != null && ZVR.Symbol == Symbol) //already set
            { }
            else
            {
                StopZVR();
                string BFSource = GetBFSource(MTSettings.DefaultBackfillSourceID, StreamerSymbolSubType.Tick, Symbol, null, false);
                ZVR = new ZVREncapsulated(Symbol, BFSource, this);
                ZVR.ValueRoundDecimals = 1;

            }
        }

        protected virtual void AutoBackfill(string bfSymbol)
        {
        }
        private void RibbonItemsEnable(SymbolData symData)
        {
            if (IsClosed || IsDisposed) return;
            // With null symData the symbol counts as not a portfolio, as having volume, and as not
            // a US option chain.
            bool isPortfolio = (symData != null && (symData.IsPortfolio));
            bool hasVolume = (symData == null || symData.HasVolume);
            bool isUSEquityOptionChain = false;
            if (symData != null)
            {
                MTSymbolContract symbolContract = new MTSymbolContract(symData.Symbol);
                isUSEquityOptionChain = (symbolContract.SymbolType == SymbolType.Option && symbolContract.IsUS);
            }

            // Pressure and pace need an intraday, non-portfolio symbol that has volume.
            ribPressure.Enabled = ribPace.Enabled = (!this.Historical && !isPortfolio) && hasVolume;
            // Max pain and the interest tree are shown only for US option symbols, and only when
            // the matching setting allows them.
            ribMaxPain.Visible = isUSEquityOptionChain && MTSettings.AllowChartMaxPain;
            ribInterestTree.Visible = isUSEquityOptionChain && MTSettings.AllowChartInterestTree;
            ribZVR.Enabled = !isPortfolio && hasVolume && this.DoZVR;
            // ZVR visibility follows its enabled state.
            ribZVR.Visible = ribZVR.Enabled;
            ribBidAskLines.Enabled = !this.Historical && !isPortfolio;
            ribBidAskYAxis.Enabled = !this.Historical && !isPortfolio;
            ribPortDisplayType.Visible = !this.Historical && isPortfolio;
            ribTradeBeads.Visible = MTSettings.AllowChartTradeBeads;
        }

        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                // Besides the window culture, both quantity boxes and the quantity panel tabs are
                // updated, and the charts are reloaded so numbers use the new format.
                SetCulture(MTSettings.AppCultureName, true);
                if (_numQty != null)
                    _numQty.SetCultureInfo(MTSettings.AppCulture);
                if (_numQty2 != null)
                    _numQty2.SetCultureInfo(MTSettings.AppCulture);
                LoadAndSetupCharts(false);
                if (qtyPanelCreated) qtyPanel.UpdateTabs(true);
            }, null);
        }

        private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                LoadAndSetupCharts(false);
            }, null);
        }

        protected virtual void MTSettings_ChartSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Anti-aliasing is set at once on the calling thread; line width and the chart
                // reload run on the UI thread.
                SETTINGS_AntiAliasLines = MTSettings.CHART_AntiAliasLines;
                UIPost(a =>
                {
                    if (Charts != null)
                        Charts.NewYAxisLabelWidth = 0;
                    ChartLineWidth = MTSettings.CHART_LineWidth;
                    LoadAndSetupCharts(true);
                    if (Intraday)
                        PopulateRibExtendedHours();
                }, null);
            }
            catch(InvalidOperationException IOE)
            {
                // Only InvalidOperationException is caught and logged; any other exception reaches
                // the caller.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, IOE, null);
            }
        }
        #endregion

    }
}
