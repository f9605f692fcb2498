/*
 * Runs the chart window's tooltips, a few mouse and focus handlers, and the moving of alert
 * trendlines to a new drawing symbol. Three tooltips are created lazily by their getters and then
 * reused: ChartToolTip, ErrorToolTip and PriceToolTip. A plain ToolTip is also made in WndProc
 * while the window is minimized. ChartTooltipShow and ErrorTooltipShow cancel any pending delayed
 * show through their CancellationTokenSource. They then show the tip either at once or after a
 * delay through MTDelayedAction on GetSyncContext, and both record the text in the shared tipshown
 * field that ChartTooltipHide checks. ChangeExtendedHoursAndTimeframesInAlertTrendlines gathers
 * the first chart's alert drawings and calls UpdateTrendlineAlert to refresh each alert before
 * storing the drawings again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using System.Linq;
using System.Threading;
using Steema.TeeChart.Tools;
using System.Runtime.InteropServices;
using C1.Win.C1Themes;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region TOOLTIP
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void WndProc(ref System.Windows.Forms.Message msg)
        {
            switch (msg.Msg)
            {
                case 0xA0: // WM_NCMOUSEMOVE
                    {
                        if (IsMinimized)
                        {
                            {
                                // While minimized, the title tooltip is created only when TTip is
                                // null, so repeated non-client moves reuse one tooltip instead of
                                // stacking new ones until a leave message clears it.
                                if (TTip == null)
                                {
                                    TTip = new ToolTip();
                                    TTip.SetToolTip(this, this.Text);
                                    // The tip is placed 15 pixels above the window and centered
                                    // horizontally.
                                    TTip.Show(Text, this, Width / 2, -15);
                                }
                            }
                        }
                        break;
                    }

                case 0x2A2: // WM_NCMOUSELEAVE
                case 0x2A3: // WM_MOUSELEAVE
                    {
                        // Hiding, disposing and nulling TTip lets the next non-client move build a
                        // fresh tooltip; this only happens while IsMinimized is still true.
                        if (IsMinimized && TTip != null)
                        {
                            TTip.Hide(this);
                            TTip.Dispose();
                            TTip = null;
                        }

                        break;
                    }
            }
            // The base handler runs for every message, including the two handled above, so default
            // window behaviour is kept.
            base.WndProc(ref msg);
        }
        /// <summary>
        /// Shows value in ChartToolTip above a point, or above the top center of hintRect when one
        /// is given. It does nothing if the same text is already recorded as shown, and it hides
        /// the tip when value is null or whitespace.
        /// </summary>
        private void ChartTooltipShow(string value, int delay = 200, int duration = 3000, Rectangle hintRect = new Rectangle(), Point location = new Point(), bool IsBalloon = false)
        {
            // HintUpRight forces the balloon style, which also skips the upward shift applied
            // below.
            if (HintUpRight)
                IsBalloon = true;
            if (!string.IsNullOrWhiteSpace(value) && ChartToolTip != null)
            {
                // Repeating the text already in tipshown returns without restarting the tip, which
                // avoids flicker on every mouse move.
                if (string.IsNullOrEmpty(tipshown) || value != tipshown)
                {
                    // Each CRLF and each <BR> adds a line; for example "a\r\nb<BR>c" counts 1 + 1
                    // + 1 = 3.
                    int lines = value.Count("\r\n") + value.Count("<BR>") + 1;
                    SizeF s = value.Measure(ChartToolTip.Font);
                    var tipToShow = value;
                    // Cancelling and replacing the token drops any delayed show still queued, so
                    // only the latest text can appear.
                    ChartToolipCancelSource.Cancel();
                    ChartToolipCancelSource = new CancellationTokenSource();
                    if (hintRect != default(Rectangle))
                        location = new Point(hintRect.Center().X, hintRect.Top);
                    if (!IsBalloon)
                    {
                        // A non-balloon tip is lifted by lines times the measured height plus 5
                        // pixels; with 3 lines and a height of 16 it moves up 53 pixels.
                        location.Y -= lines * Convert.ToInt32(s.Height);
                        location.Y -= 5;
                    }

                    ChartToolTip.IsBalloon = IsBalloon;

                    // The delayed path shows on mainChart, while the immediate path shows on
                    // HintControl. In both paths, tipshown is set only when the tip actually
                    // appears.
                    if (delay > 0)
                        Shared.MTDelayedAction.DelayedAction(delay, () =>
                        {
                            ChartToolTip.Show(tipToShow, mainChart, location, duration);
                            tipshown = value;
                            ChartToolTip.UseFading = false;
                        }, "ChartWindow.code - ChartTooltipShow", null, GetSyncContext, ChartToolipCancelSource.Token);
                    else
                    {
                        ChartToolTip.Show(tipToShow, HintControl, location, duration);
                        tipshown = value;
                        ChartToolTip.UseFading = false;
                    }
                }
            }
            else
                ChartTooltipHide();
        }
        /// <summary>
        /// Only acts if the error tooltip was ever created; clears both accumulated texts and the
        /// red state.
        /// </summary>
        private void ErrorTooltipHide()
        {
            if (_errorToolTip != null)
            {
                ErrorToolTip.Hide();
                ErrorToolTipText = "";
                ErrorToolTipTextShown = "";
                // Pushing the combine deadline a day ahead has no lasting effect on merging,
                // because ErrorToolTipTextShown is now empty, so the next error replaces it and
                // sets a new deadline.
                DontCombineErrorToolTips = MTUtil.UtcNowSynced.AddDays(1);
                ErrorToolTipRed = false;
            }
        }
        /// <summary>
        /// Shows an error message in ErrorToolTip, merging it with messages shown shortly before.
        /// It keeps an HTML copy for display and a CRLF copy for the clipboard.
        /// </summary>
        private void ErrorTooltipShow(string value, int delay = 200, int duration = 3000, Point location = new Point(), bool IsBalloon = false)
        {
            // A duration of exactly 30000 is replaced by the configured error duration, which the
            // setting gives in seconds.
            if (duration == 30000)
            {
                duration = MTSettings.TRADE_ErrorTooltipDuration * 1000;
            }
            if (value == null)
                return;
            // CRLF is replaced first so that a Windows line break becomes one <BR> instead of two.
            value = value.ReplaceAll("\r\n", "<BR>").ReplaceAll("\r", "<BR>").ReplaceAll("\n", "<BR>");
            if (string.IsNullOrEmpty(value)) return;
            // Red errors are capped at the configured duration, even if the caller asked for
            // longer.
            ErrorToolTipRed = IsToastNoteError(value);
            if (ErrorToolTipRed) duration = Math.Min(duration, MTSettings.TRADE_ErrorTooltipDuration * 1000);
            // The leading "!" is removed only after IsToastNoteError has seen it, so the marker
            // can still affect the red check.
            if (value.StartsWith("!")) value = value.Remove(0, 1);
            if (MTLogging.Level(10))
            {
                System.Diagnostics.Trace.WriteLine("CHART ERRORTOOLTIP: red=" + ErrorToolTipRed + "\r\n" + value);
            }

            // Only <BR> is counted, because every line break was converted above. The width is
            // measured with ChartToolTip's font.
            int lines = value.Count("<BR>") + 1;
            SizeF s = value.Measure(ChartToolTip.Font);
            string showtext = value;
            // Tips lasting over 5 seconds get copy and close links. Their hrefs "copy" and "exit"
            // are handled in _errorToolTip_LinkClicked, and their image names are registered in
            // the ErrorToolTip getter.
            if (duration > 5000)
            {
                showtext = "<table border=0><tr><td>{0}</td><td width=6></td><td width=20>{1}</td><td width=6> </td><td width=20>{2}</td></tr></table>";
                showtext = string.Format(showtext, value, "<a href=\"copy\"><img src=\"copySmall\"></a>", "<a href=\"exit\"><img src=\"whiteX\"></a>");

                if (MTRibbonForm.IsATheme)
                    showtext = showtext.Replace("whiteX", "blackX");
            }

            // Before the deadline, a new message is appended after a <BR> unless it equals the
            // whole accumulated text; after the deadline, or when nothing is shown, it replaces
            // the text.
            if (!string.IsNullOrEmpty(ErrorToolTipTextShown) && Shared.MTUtil.UtcNowSynced < DontCombineErrorToolTips)
            {
                if (ErrorToolTipTextShown != showtext)
                    ErrorToolTipTextShown = ErrorToolTipTextShown + "<BR>" + showtext;
            }
            else
                ErrorToolTipTextShown = showtext;

            // The plain-text copy follows the same merge rule with CRLF separators; the copy link
            // puts this version on the clipboard.
            if (!string.IsNullOrEmpty(ErrorToolTipText) && Shared.MTUtil.UtcNowSynced < DontCombineErrorToolTips)
            {
                if (ErrorToolTipText != value)
                    ErrorToolTipText = ErrorToolTipText + "\r\n" + value;
            }
            else
                ErrorToolTipText = value;

            // The merge window runs for the duration, capped at 3 seconds: a 10000 ms tip allows
            // merging for 3 s, and a 2000 ms tip for 2 s.
            DontCombineErrorToolTips = MTUtil.UtcNowSynced.AddMilliseconds(Math.Min(duration, 3000));

            ErrorToolipCancelSource.Cancel();
            ErrorToolipCancelSource = new CancellationTokenSource();
            // Unlike ChartTooltipShow, the extra 5-pixel lift applies to balloon tips too.
            if (!IsBalloon)
                location.Y -= lines * Convert.ToInt32(s.Height);
            location.Y -= 5;

            ErrorToolTip.IsBalloon = IsBalloon;

            if (delay > 0)
                Shared.MTDelayedAction.DelayedAction(delay, () =>
                {
                    // Colors are chosen when the tip appears: light red for red errors, otherwise
                    // light black, with a contrasting text color.
                    ErrorToolTip.BackColor = ErrorToolTipRed ? MTThemes.GetColor(Theme_Color.LightRed) : MTThemes.GetColor(Theme_Color.LightBlack);
                    ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
                    ErrorToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;
                    // The accumulated text is shown, not just this message. Writing tipshown here
                    // also affects the chart tooltip, since both share that field.
                    ErrorToolTip.Show(ErrorToolTipTextShown, HintControl, location, duration);
                    tipshown = value;
                    ErrorToolTip.UseFading = false;
                }, "ChartWindow.code - ErrorTooltipShow", null, GetSyncContext, ErrorToolipCancelSource.Token);
            else
            {
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine($"Showing hint location {location} duration {duration} {showtext} ");
                ErrorToolTip.BackColor = ErrorToolTipRed ? MTThemes.GetColor(Theme_Color.LightRed) : MTThemes.GetColor(Theme_Color.LightBlack);
                ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
                ErrorToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;
                ErrorToolTip.Show(ErrorToolTipTextShown, HintControl, location, duration);
                tipshown = value;
                ErrorToolTip.UseFading = false;
            }
        }
        /// <summary>
        /// Hides ChartToolTip and clears the hatch and info flags, but only when the tip exists and
        /// tipshown records something shown. Any exception is logged rather than thrown.
        /// </summary>
        private void ChartTooltipHide()
        {
            try
            {
                if (_chartToolTip == null)
                    return;
                if (string.IsNullOrEmpty(tipshown))
                    return;

                ChartToolTip.HitTestVisible = false;
                HatchHintShown = false;
                InfoDataShown = false;
                // Replacing the token cancels a delayed show queued earlier, so it cannot reappear
                // after this hide.
                ChartToolipCancelSource.Cancel();
                ChartToolipCancelSource = new CancellationTokenSource();
                if (!string.IsNullOrEmpty(tipshown))
                {
                    if (ChartToolTip != null)
                        ChartToolTip.Hide();

                    tipshown = "";
                }
            }
            catch (Exception e)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                MTError.AddError(err);
            }
        }
        /// <summary>
        /// Creates the chart tooltip on first use and returns the same instance after that.
        /// </summary>
        public C1.Win.C1SuperTooltip.C1SuperTooltip ChartToolTip
        {
            get
            {
                if (_chartToolTip == null)
                {
                    try
                    {
                        // The field is assigned before it is configured, so if a later setup step
                        // throws, the error is logged and a partly configured tooltip is still
                        // returned.
                        _chartToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                        // Links clicked in chart tips go to the application-wide link handler.
                        _chartToolTip.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;

                        _chartToolTip.InitialDelay = 0;
                        _chartToolTip.ReshowDelay = 700;
                        _chartToolTip.UseFading = false;
                        _chartToolTip.AutomaticDelay = 0;
                        _chartToolTip.AutoPopDelay = 50;
                        // Unlike the error tooltip, the chart tip does not take mouse hits.
                        _chartToolTip.HitTestVisible = false;
                        _chartToolTip.IsBalloon = false;
                        _chartToolTip.RoundedCorners = true;
                        _chartToolTip.UseFading = false;
                        _chartToolTip.MaximumWidth = 500;
                        _chartToolTip.Images.Add("AddChainLarge", Properties.Resources.AddChainLarge);
                        MTRibbonForm.ThemeTheControl(this, _chartToolTip);
                    }
                    catch (Exception exc)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
                        MTError.AddError(err);
                    }
                }

                return _chartToolTip;
            }
        }

        /// <summary>
        /// Creates the error tooltip on first use; a failure during setup is logged, and whatever
        /// was assigned is returned.
        /// </summary>
        public C1.Win.C1SuperTooltip.C1SuperTooltip ErrorToolTip
        {
            get
            {
                if (_errorToolTip == null)
                {
                    try
                    {
                        _errorToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();

                        _errorToolTip.InitialDelay = 0;
                        _errorToolTip.ReshowDelay = 700;
                        _errorToolTip.UseFading = false;
                        _errorToolTip.AutomaticDelay = 0;
                        _errorToolTip.AutoPopDelay = 50;
                        // Hit testing is on so the copy and close links in long error tips can be
                        // clicked.
                        _errorToolTip.HitTestVisible = true;
                        _errorToolTip.IsBalloon = false;
                        _errorToolTip.RoundedCorners = true;
                        _errorToolTip.UseFading = false;
                        _errorToolTip.MaximumWidth = 500;
                        // These image names must match the img src values built in
                        // ErrorTooltipShow; "blackX" replaces "whiteX" when MTRibbonForm.IsATheme
                        // is true.
                        _errorToolTip.Images.Add("whiteX", Properties.Resources.whitecirclex);
                        _errorToolTip.Images.Add("blackX", Properties.Resources.blackcirclex);
                        _errorToolTip.Images.Add("copySmall", Properties.Resources.CopySmall);

                        _errorToolTip.LinkClicked += _errorToolTip_LinkClicked;

                        MTRibbonForm.ThemeTheControl(this, _errorToolTip);
                    }
                    catch (Exception exc)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
                        MTError.AddError(err);
                    }
                }

                return _errorToolTip;
            }
        }
        /// <summary>
        /// Handles the error tooltip links. "exit" hides and resets the accumulated errors, "copy"
        /// puts the plain-text errors on the clipboard, and any link click then reactivates the
        /// window.
        /// </summary>
        private void _errorToolTip_LinkClicked(object sender, C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventArgs e)
        {
            try
            {
                if (e.HRef == "exit")
                    ErrorTooltipHide();

                // Clipboard.SetText throws on an empty string, for example after the text was
                // cleared; the catch below logs that error.
                if (e.HRef == "copy")
                    Clipboard.SetText(ErrorToolTipText);

                Activate();
            }
            catch (Exception exc)
            {
                MTError.AddError(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.Medium, PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, exc);
            }
        }

        /// <summary>
        /// Plain WinForms tooltip with no delays. ShowAlways lets it appear even while the form is
        /// not active.
        /// </summary>
        public ToolTip PriceToolTip
        {
            get
            {
                if (_priceToolTip == null)
                {
                    try
                    {
                        _priceToolTip = new ToolTip();
                        _priceToolTip.InitialDelay = 0;
                        _priceToolTip.ReshowDelay = 0;
                        _priceToolTip.UseFading = false;
                        _priceToolTip.AutomaticDelay = 0;
                        _priceToolTip.AutoPopDelay = 0;
                        _priceToolTip.IsBalloon = false;
                        _priceToolTip.UseFading = false;
                        _priceToolTip.ShowAlways = true;
                    }
                    catch (Exception exc)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
                        MTError.AddError(err);
                    }
                }

                return _priceToolTip;
            }
        }
        #endregion TOOLTIP

        #region Misc Events
        /// <summary>
        /// Sets an indicator's highlight and redraws its chart only when the state actually
        /// changes. A negative indicator index, a chart index of -100, or a closed window returns
        /// at once, and any exception is silently ignored.
        /// </summary>
        private void HighlightIndicator(int WhichChart, int WhichInd, bool High)
        {
            try
            {
                if (WhichInd < 0 || WhichChart == -100 || IsClosed)
                    return;
                if (Charts[WhichChart].Indicators[WhichInd].Indicator.Highlighted == High)
                    return;
                Charts[WhichChart].Indicators[WhichInd].Indicator.Highlighted = High;
                Charts[WhichChart].RefreshChart(true);
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Hovering auto-scrolls only while a MaxBoxIndex drag is under way.
        /// </summary>
        private void mainChart_MouseHover(object sender, EventArgs e)
        {
            if (Dragging == ChartDragItemType.MaxBoxIndex)
            {
                ChartAutoScroll(System.Windows.Forms.Control.MousePosition);
            }
        }

        /// <summary>
        /// Scrolls one step toward an edge when the mouse lies in a 15-pixel band just inside the
        /// chart area. It returns true when a scroll is posted.
        /// </summary>
        private bool ChartAutoScroll(Point mouseScreenLocation)
        {
            // The throttle compares against LastAutoScrollTime, which is only updated when a
            // posted scroll runs. Several posts can therefore be queued before the first one runs.
            if (LastAutoScrollTime < DateTime.UtcNow.AddMilliseconds(-10))
            {
                var mouseLoc = mainChart.PointToClient(mouseScreenLocation);
                var adjustedChartRect = mainChart.Chart.AdjustedChartRect;
                // With an area at X = 50 and width 600, the bands become X <= 65 on the left and X
                // >= 635 on the right.
                adjustedChartRect.X += 15;
                adjustedChartRect.Width -= 30;
                if (mouseLoc.X <= adjustedChartRect.X)
                {
                    // Edge scrolling needs MouseInNonScroll, which becomes true only once the
                    // mouse has been in the middle region. It also stops at the scrollbar's end.
                    if (MouseInNonScroll && !MainScrollBar.IsFlushLeft)
                    {
                        UIPost(_ =>
                        {
                            ScrollLeft(1);
                            LastAutoScrollTime = DateTime.UtcNow;
                        }, null, MTErrorObj.Actions.None);
                        return true;
                    }
                }
                else if (mouseLoc.X >= adjustedChartRect.X + adjustedChartRect.Width)
                {
                    if (MouseInNonScroll && !MainScrollBar.IsFlushRight)
                    {
                        UIPost(_ =>
                        {
                            ScrollRight(1);
                            LastAutoScrollTime = DateTime.UtcNow;
                        }, null, MTErrorObj.Actions.None);
                        return true;
                    }
                }
                else
                {
                    MouseInNonScroll = true;
                }
            }

            return false;
        }

        /// <summary>
        /// When the window loses focus, it drops order dragging, the chart tooltip, pending drawing
        /// and axis drags, mouse capture, any item being drawn and drag zoom. This stops those
        /// states from lingering.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            PlacingOrderDraggingCapsule = false;
            ChartTooltipHide();
            PendingDrawingItem = false;
            PendingAxisDragging = false;
            if (IsAxisDragging)
            {
                IsAxisDragging = false;
                IsAxisDragger = false;
                Charts.RefreshOverlays();
            }

            // Everything from here on needs the charts and their data, so it is skipped when
            // either is missing.
            if (Charts == null)
                return;
            if (ChartData == null)
                return;

            if (MouseActionChart != null)
            {
                // Releasing capture stops the chart from receiving mouse input after the window is
                // deactivated.
                MouseActionChart.Capture = false;
                MouseActionChart = null;
            }

            var adjustedChartRect = Charts[0].TheChart.Chart.AdjustedChartRect;

            Dragging = ChartDragItemType.None;

            if (IsDrawingItem && !IsInPrompt)
            {
                // Clearing DrawingItem off the UI thread is logged as critical, but the clearing
                // still goes ahead.
                if (InvokeRequired)
                    MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, null, "DrawingItem is being nulled NOT in GUI context - 7!"));

                IsDrawingItem = false;
                DrawingItem = null;
                Charts.RefreshOverlays();
            }

            if (DragZooming)
            {
                DragZooming = false;
                Charts.RefreshOverlays();
            }
        }
        #endregion Misc Events

        #region Misc Functions
        /// <summary>
        /// Moves the first chart's stored alert drawings from sOldDrawSymbol to sNewDrawSymbol and
        /// refreshes their alerts. It does nothing if another chart shows the same timeframe and
        /// extended-hours setting, or if there are no charts.
        /// </summary>
        private void ChangeExtendedHoursAndTimeframesInAlertTrendlines(string sOldDrawSymbol, string sNewDrawSymbol)
        {
            if (IsAnotherChartShowingForThisTimeframeIDExtendedHours())
                return;

            if (Charts == null)
                return;
            if (Charts.Count == 0)
                return;

            var Lines = new List<ChartDrawItem>();
            Charts[0].ChartDrawItems.CallLocked(() =>
            {
                // Collects items under the collection's lock, walking from the end, keeping only
                // types that can be alerts and that have the IS_ALERT flag.
                for (int i = Charts[0].ChartDrawItems.Count - 1; i >= 0; i += -1)
                {
                    if (!TypeCanBeAnAlert(Charts[0].ChartDrawItems[i]))
                        continue;

                    if ((Charts[0].ChartDrawItems[i].Flags & DrawItemFlags.IS_ALERT) == 0)
                        continue;

                    Lines.Add(Charts[0].ChartDrawItems[i]);
                }
            }, false);

            lock (MTSettings.SDRAWLock)
            {
                var s = MTSettings.SDRAW;
                // Every stored item for the old symbol is deleted, but only the collected alert
                // lines are added back under the new symbol.
                s?.DeleteAllDrawItemsForSymbol(sOldDrawSymbol);

                foreach (ChartDrawItem Item in Lines)
                {
                    // The alert is updated, never created, so a line whose alert no longer exists
                    // is still stored, just without an alert entry.
                    var axl = UpdateTrendlineAlert(Item, false);
                    if (axl != null)
                    {
                        // The updated copy is tied to this window and chart type, then written
                        // back to replace the stored alert.
                        axl.ChartWindowStoredID = StoredID;
                        axl.ChartType = ChartType;
                        MTSettings.Alerts[axl.ID] = axl;
                    }

                    s.AddDrawItem(sNewDrawSymbol, Item, Item.FilePage, true);
                }
            }
        }

        /// <summary>Updates an Alert Trendline (creates one if it doesn't exist) with data FROM the specified ChartDrawItem</summary>
        /// <returns>Returns nothing if the Item is not an alert (or if it is already removed). The updated alert otherwise</returns>
        private MTAlertTrendline UpdateTrendlineAlert(ChartDrawItem Item, bool Create)
        {
            if (!TypeCanBeAnAlert(Item))
                return null;

            if ((Item.Flags & DrawItemFlags.IS_ALERT) == 0)
                return null;

            var item = Item;
            // The stored alert is copied, so changes here only count once the caller writes the
            // result back into MTSettings.Alerts.
            var Source = (MTAlertTrendline)MTSettings.Alerts[item.AlertID]?.Copy();
            var IsNew = false;
            if (Source == null)
            {
                if (!Create)
                    return null;

                // A new alert's type follows the drawing kind: a line, a Fibonacci retracement or
                // a Fibonacci expansion.
                Source = (MTAlertTrendline)MTAlerts.NewAlert(MTAlertCategory.Trendline);
                if (Item is ChartDrawItem_Line)
                {
                    Source.AlertType = MTAlertType.TrendlineUpDown;
                    IsNew = true;
                }
                else if (Item is ChartDrawItem_FibTrace)
                    Source.AlertType = MTAlertType.FibRetracementUpDown;
                else if (Item is ChartDrawItem_FibExpansion)
                    Source.AlertType = MTAlertType.FibExpansionUpDown;
                MTSettings.Alerts.SetAlertDefaults(Source, MTAlertType.None);
                Source.SetSymbols(StrSymbol);
                Source.LineID = Item.FilePage;
                if (Item is ChartDrawItem_Line)
                    if (Source.AlertType == MTAlertType.TrendlineUpDown)
                        IsNew = false;
            }

            Source.LineID = item.FilePage;

            // The left X comes from the first positive of XDT (offset 0), XDTEnd or XDTStart, with
            // the matching offset. If none is positive, the value already in the alert is kept.
            if (item.Coords[0].XDT > 0)
            {
                Source.LeftX = item.Coords[0].XDT;
                Source.LeftXOffset = 0;
            }
            else if (item.Coords[0].XDTEnd > 0)
            {
                Source.LeftX = item.Coords[0].XDTEnd;
                Source.LeftXOffset = item.Coords[0].XDTEndOffset;
            }
            else if (item.Coords[0].XDTStart > 0)
            {
                Source.LeftX = item.Coords[0].XDTStart;
                Source.LeftXOffset = item.Coords[0].XDTStartOffset;
            }

            // The right X uses the same order of choices on the second coordinate.
            if (item.Coords[1].XDT > 0)
            {
                Source.RightX = item.Coords[1].XDT;
                Source.RightXOffset = 0;
            }
            else if (item.Coords[1].XDTEnd > 0)
            {
                Source.RightX = item.Coords[1].XDTEnd;
                Source.RightXOffset = item.Coords[1].XDTEndOffset;
            }
            else if (item.Coords[1].XDTStart > 0)
            {
                Source.RightX = item.Coords[1].XDTStart;
                Source.RightXOffset = item.Coords[1].XDTStartOffset;
            }

            Source.LeftY = item.Coords[0].Y;
            Source.RightY = item.Coords[1].Y;

            // For a new intraday trendline, the direction is chosen from where the last candle's
            // close lies relative to the line.
            if (IsNew & Intraday)
            {
                var leftX = Source.LeftX + Source.LeftXOffset;
                var rightX = Source.RightX + Source.RightXOffset;
                // The X values are treated as milliseconds and turned into ticks before
                // OrigToChart maps them onto the chart's axis.
                leftX = ChartData.OrigToChart(Convert.ToInt64(leftX) * TimeSpan.TicksPerMillisecond);
                rightX = ChartData.OrigToChart(Convert.ToInt64(rightX) * TimeSpan.TicksPerMillisecond);
                var leftY = Source.LeftY;
                var rightY = Source.RightY;
                // Equal X values are skipped, which avoids dividing by zero, and the UpDown type
                // is kept.
                if (leftX == rightX)
                {
                }
                else
                {
                    // With points (0, 100) and (10, 110), m = 1 and b = 100. At a last candle time
                    // of 20 the line is at 120, so a close of 115 gives TrendlineUp and a close of
                    // 125 gives TrendlineDown; a close equal to the line keeps UpDown.
                    var m = (rightY - leftY) / (rightX - leftX);
                    var b = rightY - rightX * m;
                    var LastCandleTimestamp = ChartData.OrigToChart(ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].OrigTimestamp);
                    var LastCandleClose = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].Close;
                    var LineCrossPoint = m * LastCandleTimestamp + b;

                    if (LastCandleClose < LineCrossPoint)
                        Source.AlertType = MTAlertType.TrendlineUp;
                    else if (LastCandleClose > LineCrossPoint)
                        Source.AlertType = MTAlertType.TrendlineDown;
                }
            }

            // The alert takes the chart's type, timeframe, extended-hours state, extend-right flag
            // and all drawing flags.
            Source.ChartType = ChartType;
            Source.TimeframeID = ChartData.TimeframeID;
            Source.ExtendedHours = ChartData.ShowExtendedHours;
            Source.ExtendRight = (item.Flags & DrawItemFlags.DrawItemExtR) != 0;
            Source.FibFlags = item.Flags;

            // Expansion alerts also need the third point's price.
            if (Source.IsExpansion)
                Source.ThirdY = item.Coords[2].Y;

            return Source;
        }
        #endregion Misc Functions
    }
}
