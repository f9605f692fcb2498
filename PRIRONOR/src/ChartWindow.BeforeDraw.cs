/*
 * Keeps a chart window in step with outside events and draws the layers that sit behind each
 * chart's series. External notifications (color-set changes, trading halts, alert changes and
 * triggers) are checked and then handed to UIPost, whose callbacks rebuild the charts or refresh
 * their overlays. Closing removes those subscriptions and then, unless the close is cancelled,
 * tears down the chart data. Before each TeeChart paint, Chart_BeforeDraw shades premarket and
 * postmarket spans on intraday charts and draws a cached-size watermark; Chart_BeforeDrawSeries
 * then reuses or rebuilds the vertical grid and separators, draws horizontal grid and labels, and
 * lets indicators and drawing items paint behind the series. A resize cancels mouse interactions
 * in progress and sets resizeCandlesAndBars, which the next BeforeDraw consumes to recompute
 * candle and bar widths.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Drawing;
using PRIRONOR.Trading;
using System.Drawing.Drawing2D;

namespace PRIRONOR {
    public partial class ChartWindow {

        /// <summary>
        /// The caption update is started before ChartPeriodChanged subscribers are notified; the
        /// null-conditional invoke makes the event a no-op when nobody listens.
        /// </summary>
        void OnChartPeriodChanged() {
            SetCaptionAsync();
            ChartPeriodChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ShowExtendedHoursChanged;
        /// <summary>
        /// Raised with EventArgs.Empty, so subscribers learn only that the setting changed and must
        /// read the new value from the window.
        /// </summary>
        void OnShowExtendedHoursChanged() => ShowExtendedHoursChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Reacts to any property change on the color set; the chart rebuild is deferred through
        /// UIPost rather than run inside the property-change notification.
        /// </summary>
        private void ChartColors_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // A deleted color set cannot be used any more, so the window falls back to the
            // "DEFAULT" ID before the rebuild below reads the colors again.
            if (e.PropertyName == ChartColorSet.DELETED)
                ColorSetID = "DEFAULT";
            void callback(object a) { 
                // We may be working on a closed Chart, and trying to 
                // work on it may cause a crash because its objects
                // have been destroyed.
                if (IsClosed || Charts == null) 
                    return;

                // Chart slots run from LowChartNum up to but not including HighChartNum, and the
                // loop stops at the first null slot, so any slot after a gap is not reconfigured
                // by SetupTChart.
                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++) {
                    ChartInfo ci = Charts[i];
                    if (ci == null)
                        break;
                    SetupTChart(ci.TheChart);
                }
                // Cached fonts, brushes and pens are dropped after the TeeCharts are set up so
                // that LoadAndSetupCharts recreates them from the new colors.
                ClearOverlays();
                LoadAndSetupCharts(false);
            }
            UIPost(callback);
        }

        /// <summary>
        /// Nulls every cached drawing object so the next overlay paint builds fresh ones.
        /// </summary>
        public void ClearOverlays() {
            // We need to clear each of these for changes to take effect
            OverFontBold = null;
            OverFontNormal = null;
            ZVRFontBold = null;
            ZVRFontNormal = null;
            OverFontBrush = null;
            OverBackBrush = null;
            OverBoxBackBrush = null;
            OverIndFontBrush = null;
            OverBackPen = null;
            OverBoxBackPen = null;
            OverAxisHighlightBrush = null;
            // gear is reached through the ChartBoxBase type name, so it is a static member and
            // clearing it affects chart boxes in every chart window, not only this one.
            ChartBoxBase.gear = null;
        }

        /// <summary>
        /// The Halts subscription is made before the design-mode check, so it happens in the
        /// designer too; OnFormClosing removes it again.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            Halts.Changed += Halts_Changed;

            if (PRIRONOR.Util.DesignTimeHelper.IsInDesignMode) {
                return;
            }
            // The container stays hidden while the form and panel backgrounds are set to the color
            // set's Back color.
            MainContainer.Visible = false;

#pragma warning disable CS0618 // Lots of WinForms stuff is obsolete and we can't replace it all.
            BackColor = ChartColors.Back;
            VisibleBackgroundColor = ChartColors.Back;
            panelMain.BackColor = ChartColors.Back;
#pragma warning restore CS0618
            // Forces an immediate repaint so the panel shows the new background straight away
            // instead of on the next invalidation.
            panelMain.Refresh();

            // Attached last, after the background is set; each layout pass refreshes the overlays
            // of the existing charts.
            MainContainer.Layout += MainContainer_Layout;
        }

        void Halts_Changed(object sender, Halts.HaltChangedEventArgs e) {
            // Halt changes arrive for every symbol; only one matching this window's StrSymbol
            // reloads the charts, and that reload is posted through UIPost.
            if (e.Symbol == StrSymbol)  {
                void callback(object a) { LoadAndSetupCharts(false); }
                UIPost(callback);
            }
        }

        /// <summary>
        /// Runs the guard and DisplayedAlerts.Update on the caller's thread, against the first
        /// chart slot only; a repaint of the overlays is posted only when Update returns true.
        /// Exceptions are recorded as critical through MTError instead of reaching the event
        /// source.
        /// </summary>
        private void AlertItems_TrailChanged(object sender, AlertStopChangedEventArgs e) {
            try {
                if (IsClosed || IsDisposed || Symbol == null || Charts == null || Charts.Count == 0)
                    return;

                if (DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID))
                {   

                    void callback(object a)
                    {
                        RefreshAllOverlays();
                    }

                    UIPost(callback);
                }
            } catch ( Exception ex ) {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Unlike the trail and trigger handlers, DisplayedAlerts.Update runs inside the posted
        /// callback here, so both the update and the overlay refresh happen through UIPost. The
        /// closed/disposed guard is evaluated when the callback is posted, not again when it runs.
        /// </summary>
        private void AlertItems_ValueChanged(object sender, ValueChangedEventArgs<string> e) {
            try {
                if (IsClosed || IsDisposed || Symbol == null || Charts == null || Charts.Count == 0)
                    return;

                void callback(object a) {
                    if (DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID))
                        RefreshAllOverlays();
                }
                UIPost(callback);
            } catch ( Exception ex ) {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }
        /// <summary>
        /// Same pattern as the trail handler: Update runs immediately against Charts[0], and only a
        /// change queues RefreshAllOverlays through UIPost.
        /// </summary>
        private void Alerts_AlertTriggered(object sender, AlertTriggeredEventArgs e) {
            try {
                if (IsClosed || IsDisposed || Symbol == null || Charts == null || Charts.Count == 0)
                    return;

                if (DisplayedAlerts.Update(StrSymbol, Charts[0], ColorSetID))
                {
                    void callback(object a) { RefreshAllOverlays(); }
                    UIPost(callback);
                }
            } catch ( Exception ex ) {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Skipped entirely once the window is closed; otherwise each chart slot up to the first
        /// null one refreshes its overlay after the container lays out.
        /// </summary>
        private void MainContainer_Layout(object sender, LayoutEventArgs e) {
            if (IsClosed)
                return;
            if (Charts != null) {
                for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++) {
                    ChartInfo ci = Charts[i];
                    if (ci == null)
                        break;
                    ci?.RefreshOverlay();
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Every external subscription is removed before base.OnFormClosing runs, so they are
            // gone even when the close is later cancelled.
            Halts.Changed -= Halts_Changed;
            PaintbarBase.RemoveChartVars(StrSymbol, InstanceID);
            // Unsubscribe to events.
            MTSettings.Alerts.AlertTriggered -= new AlertTriggeredEventHandler(Alerts_AlertTriggered);
            MTSettings.Alerts.Items.ValueChanged -= AlertItems_ValueChanged;
            MTSettings.Alerts.AlertLog.ItemsChanged -= AlertLog_ItemsChanged;
            MTSettings.Alerts.UnsubscribeAlertStopChanged(StrSymbol, AlertItems_TrailChanged);

            // ChartData?.Symbol.Symbol yields null when ChartData is already null, so the call
            // still runs for a window without data.
            ResetTradeBeads(3, ChartData?.Symbol.Symbol);

            // Just kill any hotkey edit windows.
            try {
                // Hotkey editors opened from this chart are looked up by name in the
                // registered-window manager; a name with no open window returns null and is
                // skipped. A failure is logged, and the name list is cleared below either way.
                foreach (string editWindowName in OpenedEditors) {
                    RegWin.RegWindowRec editWindowRec =  MTSettings.CurrentApp.RWinManager.GetRegWindowExisting(typeof(SettingsUI.HotkeyEditor), editWindowName);
                    if (editWindowRec != null) {
                        editWindowRec.CloseWindow(0);
                    }
                }
            } catch (Exception exc) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, exc, "ChartWindow - CLEANUP OpenedEditors: onFormClosed. Form: " + this.Name);
            }
            OpenedEditors.Clear();

            // Shut down ZVR
            try {
                // Wrapped on its own so a failure in StopZVR does not prevent the capital position
                // lines from being stored or the base close from running.
                StopZVR();
            } catch (Exception exc) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, exc, "ChartWindow - ZVR Close " + Name);
            }

            // Runs before base.OnFormClosing, so positions are stored even if the close ends up
            // cancelled.
            PreserveCapPositions(); // Store any Capital Position Lines
            base.OnFormClosing(e);
            // Returning here leaves the unsubscriptions, editor shutdown and StopZVR above in
            // effect; only the chart-data teardown below is skipped.
            if (e.Cancel)
                return;

            // So we're closing, we can ignore these from here, because there are likely to be some nullpointer exceptions or other errors as we destruct the window.
            IgnoreUpdateErrors = true;

            // Teardown order: indicators are removed from each chart slot up to the first null
            // one, then the trace-link, data, draw-item and streamer subscriptions are dropped,
            // and the chart slots are cleared last.
            try {
                if (Charts != null) {
                    for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++) {
                        ChartInfo ci = Charts[i];
                        if (ci == null)
                            break;
                        ci?.RemoveAllIndicators();
                    }
                }
                MTSettings.TraceLinkMgr.Unsubscribe(TraceLinkMgr_TraceLinkChanged);
                if (ChartData != null) {
                    // Both handlers are detached before Kill and Dispose, so no Updated or
                    // TimeframeIDChanged callback reaches this window through these subscriptions
                    // while the data object is shut down.
                    ChartData.Updated -= ChartDataUpdated;
                    ChartData.Symbol.TimeframeIDChanged -= ChartData_TimeframeIDChanged;
                    ChartData.Kill();
                    ChartData.Dispose();
                    // With ChartData null, both paint handlers and topChart_Resize return at their
                    // first check instead of touching disposed data.
                    ChartData = null;
                }
                Shared.SubAndNotify.Current.UnsubscribeSender(DRAW_SENDER, DrawItemNotifyCallback);
                UpdateStreamerSubscription(null, null, false);
                Charts?.Clear();
            } catch (Exception exc) {
                var err = new PRIRONOR.Util.MTErrorObj(
                    PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Critical,
                    PRIRONOR.Util.MTErrorObj.Actions.None, null, null, exc, $"Chart OnFormClosing");
                PRIRONOR.Util.MTError.AddError(err);
            }
        }

        /// <summary>
        /// Draws nothing until a recalculation has run at least once and FilledOutSymbolLink
        /// returns true. The chart number comes from the inner chart's Tag, and a null Tag ends the
        /// paint. The brush color saved here is restored in the finally block on every exit path.
        /// </summary>
        private void Chart_BeforeDraw(object sender, Graphics3D g) {
            Color saveColor = g.Brush.Color;
            try {
                if (ChartData == null)
                    return;
                if (!RanRecalcAtLeastOnce || !FilledOutSymbolLink())
                    return;

                try {
                    Steema.TeeChart.TChart chart = sender as Steema.TeeChart.TChart;
                    // DoAntiAlias is set through the Graphics3DGdiPlus type name, so it is static
                    // and applies to all TeeChart GDI+ drawing, not only to this chart.
                    Steema.TeeChart.Drawing.Graphics3DGdiPlus.DoAntiAlias = SETTINGS_AntiAliasLines;
                    g.SmoothingMode = SETTINGS_AntiAliasLines ? MTSettings.DoAntialiasing : SmoothingMode.None;
                    if (chart.Chart.Tag == null)
                        return;

                    // Tag holds the int index into Charts for this pane; the cast throws if Tag
                    // holds anything else, and the catch below records that as an error.
                    int chartNum = (int)chart.Chart.Tag;
                    Charts[chartNum].VertAxisValues.Clear();
                    // The flag is set by topChart_Resize and consumed once: it is cleared first,
                    // then candle and bar widths are recomputed and pushed into every indicator
                    // before any shading is drawn.
                    if (resizeCandlesAndBars) {
                        resizeCandlesAndBars = false;
                        Charts.SetCandleWidth();
                        Charts.SetBarWidths();
                        foreach (ChartIndicator ci in chartIndicators) {
                            ci.CandleWidth = MainCandle.CandleWidth;
                            ci.IntervalPixelWidth = Charts.BarXCoordPixelWidth;
                            // A chart without its own format string gets "#,###,###,##0.###", so
                            // for example 1234.5 shows as 1,234.5 and 0.12345 as 0.123.
                            ci.Indicator.PassedFormatString = string.IsNullOrEmpty(Charts[chartNum].ChartValueFormatString) ? "#,###,###,##0.###" : Charts[chartNum].ChartValueFormatString;
                            ci.Indicator.ShowSatoshi = ChartData.IsBTC;
                        }
                    }

                    if (ChartData != null && ChartData.Symbol != null) {
                        // ChartRect is a struct, so r is a copy; zero width or height is raised to
                        // 1 because LinearGradientBrush rejects an empty rectangle.
                        Rectangle r = chart.Chart.ChartRect;
                        r.Width = (r.Width == 0 ? 1 : r.Width);
                        r.Height = (r.Height == 0 ? 1 : r.Height);

                        // The x range is always taken from mainChart's bottom axis, so every pane
                        // shades the same span whatever chart raised this event.
                        Steema.TeeChart.Axis x = mainChart.Axes.Bottom;
                        x.SetInternals();

                        double xMin = x.iMinimum;
                        double xMax = x.iMaximum;

                        if (Intraday) {
                            // First, color in the background premarket and post market sections.
                            Brush premarketBrush;
                            Brush postmarketBrush;

                            // Opacity is treated as a percentage scaled to 0–255, e.g. 40 gives 40
                            // * 255 / 100 = 102. The gradient form overlays the shading on both
                            // ends of the Back1-to-Back2 vertical gradient.
                            if (ChartColors.Gradient) {
                                premarketBrush = new LinearGradientBrush(r, 
                                    ColorExtensions.Overlay(ChartColors.Back1, ChartColors.PremarketShading, ChartColors.PremarketShadingOpacity * 255 / 100),
                                    ColorExtensions.Overlay(ChartColors.Back2, ChartColors.PremarketShading, ChartColors.PremarketShadingOpacity * 255 / 100), LinearGradientMode.Vertical);
                                postmarketBrush = new LinearGradientBrush(r,
                                    ColorExtensions.Overlay(ChartColors.Back1, ChartColors.PostmarketShading, ChartColors.PostmarketShadingOpacity * 255 / 100),
                                    ColorExtensions.Overlay(ChartColors.Back2, ChartColors.PostmarketShading, ChartColors.PostmarketShadingOpacity * 255 / 100), LinearGradientMode.Vertical);
                            } else {
                                premarketBrush = new SolidBrush(ColorExtensions.Overlay(ChartColors.Back, ChartColors.PremarketShading, ChartColors.PremarketShadingOpacity * 255 / 100));
                                postmarketBrush = new SolidBrush(ColorExtensions.Overlay(ChartColors.Back, ChartColors.PostmarketShading, ChartColors.PostmarketShadingOpacity * 255 / 100));
                            }

                            try {
                                // ChartWindowLock is held while Offsets is read and each updated
                                // entry is written back.
                                lock (ChartWindowLock) {
                                    if (ChartData.ChartCandles != null && ChartData.ChartCandles.Count > 0) {
                                        if (ChartData.ChartIsTimeBased) {
                                            // Time-based charts use axis values that are offset
                                            // values divided by 10000, so xMin is scaled back up
                                            // to find the first offset entry; a negative index is
                                            // clamped to 0. Example: xMin 1234.6 rounds to 1235
                                            // and looks up 12,350,000.
                                            int yStart = Math.Max(0, ChartData.GetOffsetNumFromChart(Convert.ToInt64(xMin) * 10000));
                                            // Pixels per axis unit, e.g. a width of 800 over a
                                            // range of 200 gives 4; an empty range uses 1 so the
                                            // division never has a zero divisor.
                                            double xStep = xMax - xMin == 0 ? 1 : r.Width / (xMax - xMin);
                                            // Offset entries are walked in order until one starts
                                            // to the right of the visible range.
                                            while (yStart < ChartData.Offsets.Length) {
                                                TimeOffset to = ChartData.Offsets[yStart];
                                                if (to.ChartFrom / 10000 > xMax)
                                                    break;
                                                // Only a day's first entry whose original start
                                                // differs from its session start has premarket time;
                                                // the span runs from ChartFrom to the session start
                                                // shifted by Offset, both in axis units.
                                                if (to.StartDay && to.OrigFrom != to.OrigSessionStart) {
                                                    double x1 = (to.ChartFrom / 10000);
                                                    double x2 = (to.OrigSessionStart + to.Offset) / 10000;
                                                    // The coordinates are recorded on the entry even
                                                    // when the span is off-screen; only the fill depends
                                                    // on overlap.
                                                    to.ChartCoordPremarketColorStart = x1;
                                                    to.ChartCoordPremarketColorEnd = x2;
                                                    ChartData.Offsets[yStart] = to;
                                                    // Spans are clipped to the chart rectangle. Example:
                                                    // r.Left 50, xMin 100, xStep 4, x1 90, x2 110 gives
                                                    // left max(10, 50) = 50 and right 90, a 40-pixel
                                                    // fill.
                                                    if (x2 > xMin && x1 < xMax) {
                                                        int left = Math.Max(Convert.ToInt32(r.Left + (x1 - xMin) * xStep), r.Left);
                                                        int right = Math.Min(Convert.ToInt32(r.Left + (x2 - xMin) * xStep), r.Right);
                                                        if (right > left) {
                                                            g.FillRectangle(premarketBrush, left, r.Top, right - left, r.Height);
                                                        }
                                                    }
                                                }
                                                // Mirror of the premarket case: a day's last entry
                                                // whose original end differs from the session end
                                                // shades from the shifted session end to ChartTo.
                                                if (to.EndDay && to.OrigTo != to.OrigSessionEnd) {
                                                    double x1 = (to.OrigSessionEnd + to.Offset) / 10000;
                                                    double x2 = (to.ChartTo / 10000);
                                                    to.ChartCoordPostmarketColorStart = x1;
                                                    to.ChartCoordPostmarketColorEnd = x2;
                                                    ChartData.Offsets[yStart] = to;
                                                    if (x2 > xMin && x1 < xMax) {
                                                        int left = Math.Max(Convert.ToInt32(r.Left + (x1 - xMin) * xStep), r.Left);
                                                        int right = Math.Min(Convert.ToInt32(r.Left + (x2 - xMin) * xStep), r.Right);
                                                        if (right > left)
                                                            g.FillRectangle(postmarketBrush, Math.Min(left, right), r.Top, Math.Abs(right - left), r.Height);
                                                    }
                                                }
                                                yStart++;
                                            }
                                        } else {
                                            // On non-time-based charts the x axis counts candles,
                                            // so the floor of xMin is clamped to [0, Count - 1] to
                                            // pick the first visible candle, e.g. xMin -0.5 gives
                                            // 0 and 57.3 gives 57; its timestamp then locates the
                                            // starting offset entry.
                                            int offset = Convert.ToInt32(Math.Min(Math.Max(0, Math.Floor(xMin)), ChartData.ChartCandles.Count - 1));
                                            int yStart = Math.Max(0, ChartData.GetOffsetNumFromChart(ChartData.ChartCandles[offset].OrigTimestamp));
                                            double xStep = xMax - xMin == 0 ? 1 : r.Width / (xMax - xMin);
                                            while (yStart < ChartData.Offsets.Length) {
                                                TimeOffset to = ChartData.Offsets[yStart];
                                                // Entries are compared by StartCandle here, since
                                                // candle indices are the axis units on this kind of
                                                // chart.
                                                if (to.StartCandle > xMax)
                                                    break;

                                                if (to.StartDay && to.OrigFrom != to.OrigSessionStart) {
                                                    // The premarket stuff is more
                                                    // complicated because when
                                                    // we're in non-24-hour mode,
                                                    // it's really the end, not the 
                                                    // start that we care about (since the
                                                    // beginning of the day merges with the
                                                    // last part of the prior day. We 
                                                    // can't do a ChartFrom thing that
                                                    // this does because that unit isn't 
                                                    // how all the x-axis things (like 
                                                    // the y-values of candles) are 
                                                    // done. It's StartCandle, basically,
                                                    // which could be anywhere from -.5
                                                    // to Charts.ChartCandles.Count + 0.5.

                                                    double x1 = to.StartCandle - .49;
                                                    // x1 begins 0.49 before the day's first candle,
                                                    // staying inside that candle's slot; x2 stays -1
                                                    // unless a boundary candle is found below.
                                                    double x2 = -1;

                                                    // offset is reused as the boundary candle index:
                                                    // SessionStartCandle when positive, otherwise the
                                                    // day's StartCandle.
                                                    if (to.SessionStartCandle > 0)
                                                        offset = to.SessionStartCandle;
                                                    else
                                                        offset = to.StartCandle;

                                                    // With an index of -1 no coordinates are computed
                                                    // and x2 stays -1, so the overlap test below fails
                                                    // unless xMin is below -1.
                                                    if (offset != -1) {
                                                        double ts = ChartData.ChartCandles[offset].OrigTimestamp;
                                                        double os = to.OrigSessionStart;
                                                        x2 = offset + 10;

                                                        // x2 interpolates where the session start falls
                                                        // inside the boundary candle, measured to the next
                                                        // candle's timestamp or, for the last candle, to its
                                                        // own OrigTimestampEnd, then shifted 0.1 left.
                                                        // Example: offset 20, ts 1000, next 1060, session
                                                        // start 1030 gives 19.9 + 0.5 = 20.4. Equal
                                                        // timestamps fall back to offset + 1, avoiding
                                                        // division by zero.
                                                        if (offset < ChartData.ChartCandles.Count - 1) {
                                                            if (ChartData.ChartCandles[offset + 1].OrigTimestamp != ts)
                                                                x2 = offset - .1 + (os - ts) / (ChartData.ChartCandles[offset + 1].OrigTimestamp - ts);
                                                            else
                                                                x2 = offset + 1;
                                                        } else {
                                                            if (ChartData.ChartCandles[offset].OrigTimestampEnd != ts)
                                                                x2 = offset - .1 + (os - ts) / (ChartData.ChartCandles[offset].OrigTimestampEnd - ts);
                                                            else
                                                                x2 = offset + 1;
                                                        }

                                                        // Without a positive SessionStartCandle the shading
                                                        // runs to the last candle's right edge, e.g. 100
                                                        // candles give 99.5.
                                                        if (!(to.SessionStartCandle > 0))
                                                            x2 = ChartData.ChartCandles.Count - 1 + 0.5;

                                                        to.ChartCoordPremarketColorStart = x1;
                                                        to.ChartCoordPremarketColorEnd = x2;
                                                        ChartData.Offsets[yStart] = to;
                                                    }
                                                    if (x2 > xMin && x1 < xMax) {
                                                        int left = Math.Max(Convert.ToInt32(r.Left + (x1 - xMin) * xStep), r.Left);
                                                        int right = Math.Min(Convert.ToInt32(r.Left + (x2 - xMin) * xStep), r.Right);
                                                        if (right > left)
                                                            g.FillRectangle(premarketBrush, left, r.Top, right - left, r.Height);
                                                    }
                                                }
                                                // Postmarket is shaded only when SessionEndCandle is
                                                // positive; here x1 is the right edge, 0.49 past the
                                                // day's last candle, and x2 becomes the left edge.
                                                if (to.EndDay && to.OrigTo != to.OrigSessionEnd && to.SessionEndCandle > 0) {
                                                    double x1 = to.EndCandle + .49;
                                                    double x2 = -1;

                                                    offset = to.SessionEndCandle;
                                                    double ts = ChartData.ChartCandles[offset].OrigTimestamp;
                                                    double os = to.OrigSessionEnd;
                                                    x2 = -.49;

                                                    // The left edge interpolates the session end inside
                                                    // its candle, shifted 0.1 right. Example: offset 50,
                                                    // ts 2000, next 2060, session end 2030 gives 50.1 +
                                                    // 0.5 = 50.6. Equal timestamps fall back to the
                                                    // candle index itself.
                                                    if (offset < ChartData.ChartCandles.Count - 1) {
                                                        if (ChartData.ChartCandles[offset + 1].OrigTimestamp != ts)
                                                            x2 = offset + .1 + (os - ts) / (ChartData.ChartCandles[offset + 1].OrigTimestamp - ts);
                                                        else
                                                            x2 = offset;
                                                    } else {
                                                        if (ChartData.ChartCandles[offset].OrigTimestampEnd != ts)
                                                            x2 = offset + .1 + (os - ts) / (ChartData.ChartCandles[offset].OrigTimestampEnd - ts);
                                                        else
                                                            x2 = offset;
                                                    }

                                                    // Start and end are stored as x2 then x1 because x2
                                                    // is the left edge in this branch, the reverse of
                                                    // the premarket naming.
                                                    to.ChartCoordPostmarketColorStart = x2;
                                                    to.ChartCoordPostmarketColorEnd = x1;
                                                    ChartData.Offsets[yStart] = to;
                                                    // The overlap test and pixel clipping use the
                                                    // reversed edges: x2 on the left and x1 on the
                                                    // right.
                                                    if (x1 > xMin && x2 < xMax) {
                                                        int left = Math.Max(Convert.ToInt32(r.Left + (x2 - xMin) * xStep), r.Left);
                                                        int right = Math.Min(Convert.ToInt32(r.Left + (x1 - xMin) * xStep), r.Right);
                                                        if (right > left)
                                                            g.FillRectangle(postmarketBrush, left, r.Top, right - left, r.Height);
                                                    }
                                                }
                                                yStart++;
                                            }
                                        }
                                    }
                                }
                                // Problems with this area are just display issues.
                            } catch { }
                            // Both brushes are created before the try and disposed after it;
                            // because the empty catch swallows drawing errors, these Dispose calls
                            // are still reached when shading fails.
                            premarketBrush.Dispose();
                            postmarketBrush.Dispose();
                        }

                        if ( Charts.MainSeries.Count > 0 ) {
                            if (ChartData.ChartIsTimeBased) {
                                if ( TimeBasedXPaddingByTime ) {
                                    if ( AxisParams.XTimePadding > 0 ) {
                                        if (ChartData != null &&
                                            ChartData.Offsets != null && ChartData.Offsets.Length > 0 &&
                                            Charts.MainSeries.Count > 0) {
                                            double tmp = Charts.MainSeries.XValues[Charts.MainSeries.Count - 1] + ChartData.CandleSize * 3 / 40000;
                                            if (tmp < xMax) {
                                                // Will get handled in X post padding function.
                                            }
                                        }
                                    }
                                } else {
                                    if ( AxisParams.XBarPadding > 0 ) {
                                        if (ChartData != null && Charts.MainSeries != null && Charts.MainSeries.Count > 0 && ChartData.Offsets != null && ChartData.Offsets.Length > 0 &&
                                            Charts.MainSeries.XValues.Count > 0) {
                                            double tmp = Charts.MainSeries.XValues[Charts.MainSeries.Count - 1] + ChartData.CandleSize * 3 / 40000;
                                            if (tmp < xMax) {
                                                // Will get handled in X post padding function.
                                            }
                                        }
                                    }
                                }
                            } else {
                                if (AxisParams.XBarPadding > 0 && Charts != null && Charts.MainSeries != null && Charts.MainSeries.Count > 0) {
                                    double tmp = Charts.MainSeries.XValues[Charts.MainSeries.Count - 1] + .49;
                                    if (tmp < xMax) {
                                        // Will get handled in X post padding function.
                                    }
                                }
                            }
                        }

                        // Draw the watermark
                        if (chartNum == 0 && MTSettings.CHART_ShowWatermark) {
                            // The watermark is drawn only on chart 0 and only when the setting is
                            // on; the font size at entry is kept so it can be put back after
                            // drawing.
                            int oldSize = g.Font.Size;
                            g.Font.Name = "Arial";
                            // The displayed symbol falls back to the data's raw symbol when Symbol
                            // is null.
                            String str1 = Symbol == null ? ChartData.Symbol.Symbol : Symbol.DisplaySymbol;
                            String str2 = ChartData.Symbol.CompanyName;
                            // Fitting is cached: font sizes, measured sizes and x positions are
                            // recomputed only when the chart rectangle's size or either string
                            // changes; otherwise the WM* values from an earlier paint are reused.
                            if (WMXSize != r.Width || WMYSize != r.Height || LastWMSym != str1 || LastWMCo != str2) {
                                LastWMSym = str1;
                                LastWMCo = str2;

                                WMXSize = r.Width;
                                WMYSize = r.Height;

                                // The size starts at 600 and the loop decrements before each
                                // measurement, so the first size tried is 599, and because the
                                // test is >= 8 the smallest size reached is 7.
                                g.Font.Size = 600;

                                // Make is so it fits in the chart windows
                                // Use the full height of the chart window to determine the size
                                // for the company name.
                                SizeF sf = new SizeF();

                                // With the company name shown the symbol may use only two-thirds
                                // of the height, e.g. 300 pixels give 200.
                                int yToUse = (MTSettings.CHART_ShowWatermarkName ? WMYSize * 2 / 3 : WMYSize);

                                do {
                                    g.Font.Size--;
                                    sf = g.MeasureString(g.Font, str1);
                                } while (g.Font.Size >= 8 && (sf.Width > (r.Width - TRADEBEADS_MAX) || sf.Height > yToUse));
                                WMString1Size = sf;
                                WMFontSize1 = g.Font.Size;
                                // Centered horizontally: left 0, width 800 and a 300-pixel-wide
                                // string give x 250.
                                WMString1X = r.Left + (r.Width / 2) - ((Convert.ToInt32(sf.Width) / 2));

                                if (MTSettings.CHART_ShowWatermarkName) {
                                    // The company name starts at the smaller of half the symbol
                                    // size and the symbol size minus 4, never below 8, and shrinks
                                    // until it fits the width; its height is not checked. Example:
                                    // symbol size 60 gives 30, first measured at 29.
                                    g.Font.Size = Math.Max(Math.Min(WMFontSize1 / 2, WMFontSize1 - 4), 8);
                                    do {
                                        g.Font.Size--;
                                        sf = g.MeasureString(g.Font, str2);
                                    } while (g.Font.Size >= 8 && sf.Width > (r.Width - TRADEBEADS_MAX));
                                    WMString2Size = sf;
                                    WMFontSize2 = g.Font.Size;
                                    WMString2X = r.Left + (r.Width / 2) - ((Convert.ToInt32(sf.Width) / 2));
                                }
                            }
                            // Vertical position is recomputed every paint, centering one line or
                            // both together. Example: top 0, height 600, heights 200 and 50 give
                            // 300 - 125 = 175; the result is never more than 10 pixels above the
                            // chart top.
                            if (!MTSettings.CHART_ShowWatermarkName)
                                WMString1Y = r.Top + (r.Height / 2) - (Convert.ToInt32(WMString1Size.Height) / 2);
                            else
                                WMString1Y = r.Top + (r.Height / 2) - (Convert.ToInt32(WMString1Size.Height + WMString2Size.Height) / 2);
                            if (WMString1Y < r.Top - 10)
                                WMString1Y = r.Top - 10;
                            g.Font.Size = WMFontSize1;
                            g.Font.Color = WMColor;
                            // With no candles both lines move up by TRADEBEADS_MAX; the
                            // company-name line is then placed directly under the symbol line at
                            // 515, so it follows that shift.
                            if (ChartData.ChartCandles == null || ChartData.ChartCandles.Count <= 0) {
                                // Move higher for "Checking data..." text.
                                WMString1Y -= TRADEBEADS_MAX;
                                WMString2Y -= TRADEBEADS_MAX;
                            }
                            g.TextOut(WMString1X, WMString1Y, str1);
                            // When the cached company-name size is 2 or less the method returns
                            // here after drawing only the symbol; the finally block still restores
                            // the brush color.
                            if (WMFontSize2 <= 2)
                                return;
                            if (MTSettings.CHART_ShowWatermarkName) {
                                WMString2Y = WMString1Y + Convert.ToInt32(WMString1Size.Height);
                                g.Font.Size = (int)WMFontSize2;
                                g.TextOut(WMString2X, WMString2Y, str2);
                            }
                            // Puts back the font size saved on entry; the font name set to Arial
                            // above is left in place.
                            g.Font.Size = oldSize;
                        }
                    }
                } catch (Exception exc) {
                    // Errors are logged with the main series counts so a mismatch between Count
                    // and XValues can be read from the log.
                    PRIRONOR.Util.MTErrorObj err = new PRIRONOR.Util.MTErrorObj(
                        PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Critical,
                        PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, exc,
                        $"Before Draw error: Charts.MainSeries.Count={Charts?.MainSeries?.Count}, Charts.MainSeries.XValues.Count={Charts?.MainSeries?.XValues?.Count}");
                    PRIRONOR.Util.MTError.AddError(err);
                }
            } finally {
                g.Brush.Color = saveColor;
            }
        }

        /// <summary>
        /// Gated like Chart_BeforeDraw, and also skipped once the window is closed or has no
        /// charts. spot marks how far the paint got and is written into any error message.
        /// </summary>
        private void Chart_BeforeDrawSeries(object sender, Graphics3D g) {
            Color saveColor = g.Brush.Color;
            try {
                if (ChartData == null)
                    return;
                if (!RanRecalcAtLeastOnce || !FilledOutSymbolLink())
                    return;

                Steema.TeeChart.TChart chart = sender as Steema.TeeChart.TChart;
                if (chart.Chart.Tag == null)
                    return;

                if (IsClosed || Charts == null)
                    return;

                int chartNum = (int)chart.Chart.Tag;
                int spot = 0;

                try {
                    // Graphic sizes are measured lazily, on the first series paint where
                    // MaxDOWWidth is still zero.
                    if (MaxDOWWidth == 0)
                        CalcVariousGraphicSizes(g);
                    spot = 2;
                    // The inner chart's Tag is overwritten with the control's Tag after the chart
                    // number has already been read from it.
                    chart.Chart.Tag = chart.Tag;

                    // Cached grid and separator lines are reused only when nothing forces a
                    // redraw, the x range is unchanged, and the pixel width is unchanged.
                    // Otherwise the separators, grid and labels are rebuilt and the range of the
                    // axis they were laid out on is recorded for the next comparison: a paint
                    // before the axis takes a new range keeps nothing.
                    if (!ShouldRedrawVertScale && (GridLines.Count != 0 ||
                                                   DayLines.Count != 0 ||
                                                   SessionLines.Count != 0) &&
                                                   (Charts.ChartXMin == Charts.LastXMin && Charts.ChartXMax == Charts.LastXMax) &&
                                                   Charts.LastChartPixelWidth == chart.Width) {
                        spot = 3;
                        DrawVertGrid(chart.Chart, g, Lines: true);
                        spot = 4;
                    } else {
                        // The flag is cleared before rebuilding, so one redraw request causes
                        // exactly one rebuild.
                        ShouldRedrawVertScale = false;
                        spot = 5;
                        GridLines.Clear();
                        DayLines.Clear();
                        SessionLines.Clear();
                        if ( ChartData != null ) {
                            // Separator style depends on the chart kind: time-based charts get day
                            // separators by time, intraday candle-indexed charts get day
                            // separators by candle, and all others get year separators.
                            if (ChartData.ChartIsTimeBased)
                                DrawDaySeparatorsForTimeBased(chart.Chart, g);
                            else {
                                if (Intraday)
                                    DrawDaySeparatorsForNonTimeBased(chart.Chart, g);
                                else
                                    DrawYearSeparators(chart.Chart, g);
                            }
                        }
                        CalcVertGridAndLabels(chart.Chart, g);
                        DrawVertGrid(chart.Chart, g, Lines: true);
                        Charts.LastXMin = chart.Axes.Bottom.Minimum;
                        Charts.LastXMax = chart.Axes.Bottom.Maximum;
                        Charts.LastChartPixelWidth = chart.Width;
                        spot = 6;
                    }
                    // Horizontal grid and labels are not cached and are drawn on every series
                    // paint.
                    DrawHorizGridAndLabels(chart.Chart, g);
                    spot = 7;
                    // Both paintbar offset lists are emptied each paint before indicators fill
                    // them again; paintbar indicators are given the background list.
                    Charts[chartNum].PBOffsetsFore.Clear();
                    Charts[chartNum].PBOffsetsBack.Clear();
                    // Each indicator gets the current bottom-axis range and flush-right state. The
                    // brush and pen are saved and restored around every indicator so one
                    // indicator's changes do not carry into the next.
                    foreach (ChartIndicator ci in Charts[chartNum].Indicators) {
                        ci.Indicator.BottomMin = chart.Chart.Axes.Bottom.Minimum;
                        ci.Indicator.BottomMax = chart.Chart.Axes.Bottom.Maximum;
                        ci.Indicator.FlushRight = MainScrollBar.IsFlushRight;
                        ChartBrush b = g.Brush;
                        ChartPen p = g.Pen;
                        g.Font = mainChart.Axes.Bottom.Labels.Font;
                        // Indicators with either parameter 100001 or 100006 set skip this
                        // before-series pass.
                        if (!ci.Indicator.ParamValues[100001].BooleanValue && !ci.Indicator.ParamValues[100006].BooleanValue) {
                            if (ci.Indicator is PRIRONOR.Charting.Ind_Paintbar)
                                ci.Indicator.PBOffsets = Charts[chartNum].PBOffsetsBack;
                            ci.Indicator.IndependentPBOffsets = ChartInfo.IndependentPBOffsets;
                            ci.Indicator.DrawCustomBeforeSeries(g, ci.SeriesList, chart.Chart.ChartRect, false);
                        }
                        g.Brush = b;
                        g.Pen = p;
                    }
                    // before the series: the background pass (places the drawings' pixels, draws those behind the candles)
                    if (ShowAnnotations)
                        DrawDrawItems(chartNum, g, true);
                } catch (Exception exc) {
                    // GDI+ failures, which surface as ExternalException, are rate-limited: each
                    // adds 60 to _gdiErrorQueue and is logged only once GetBandwidth exceeds 5,
                    // while other exceptions are always logged. After closing sets
                    // IgnoreUpdateErrors nothing is logged, but the error is still recorded with
                    // Actions.None.
                    MTErrorObj.Actions extraInfo = MTErrorObj.Actions.None;
                    if (!IgnoreUpdateErrors) {
                        if (exc is System.Runtime.InteropServices.ExternalException) {
                            lock (_gdiErrorQueue) {
                                _gdiErrorQueue.Add(60);
                                if (_gdiErrorQueue.GetBandwidth() > 5)
                                    extraInfo |= MTErrorObj.Actions.Log;
                            }
                        } else
                            extraInfo |= MTErrorObj.Actions.Log;
                    }
                    MTErrorObj err = new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                        extraInfo, null, null, exc, $"Before Draw Series error mark {spot}");
                    MTError.AddError(err);
                }
            } finally {
                g.Brush.Color = saveColor;
            }
        }

        /// <summary>
        /// Interrupted mouse interactions are cancelled before the null checks, so they are reset
        /// even for a window without data; a rebuild is then requested and both the main chart and
        /// all chart slots are refreshed.
        /// </summary>
        private void topChart_Resize(object sender, EventArgs e) {
            try {
                // Fix bug where draw items stuck during resize
                PendingDrawingItem = false;
                PendingAxisDragging = false;
                if (IsAxisDragging) {
                    IsAxisDragging = false;
                    IsAxisDragger = false;
                }
                if (Charts == null)
                    return;
                if (ChartData == null)
                    return;
                // Mouse capture is released before the reference is dropped so the chart control
                // stops receiving mouse input for a drag cut short by the resize.
                if (MouseActionChart != null) {
                    MouseActionChart.Capture = false;
                    MouseActionChart = null;
                }
                Dragging = ChartDragItemType.None;
                if (IsDrawingItem) {
                    IsDrawingItem = false;
                    // Clearing DrawingItem is expected on the UI thread; a call that needs Invoke
                    // is reported as an error but the item is still nulled.
                    if (InvokeRequired)
                        MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, null, "DrawingItem is being nulled NOT in GUI context - 1!"));
                    DrawingItem = null;
                }
                if (DragZooming) {
                    DragZooming = false;
                }
                // Consumed by the next Chart_BeforeDraw, which recomputes candle and bar widths
                // for the new size.
                resizeCandlesAndBars = true;
                MouseOverAxis = false;
                ShouldRedraw = true;
                // Each drag box recomputes its on-screen location from its stored position so it
                // follows the new chart size.
                foreach (ChartBoxBase cb in DragBoxes)
                    cb.SetLocationFromPosition();
                mainChart.Refresh();
                Charts.RefreshAll();
            } catch (Exception exc) {
                MTErrorObj.Actions extraInfo = MTErrorObj.Actions.None;
                // Errors are logged only while the window is open, not disposed and not ignoring
                // update errors; otherwise they are still recorded with Actions.None.
                if (!IgnoreUpdateErrors && !IsClosed && !IsDisposed)
                    extraInfo |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, extraInfo, null, null, exc, "topChart_Resize");
                MTError.AddError(err);
            }
        }
    }
}
