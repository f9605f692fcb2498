/*
 * Handles the portfolio window's lifecycle and its ribbon and status-bar events, keeping the
 * ribbon in step with the quote grid, the current portfolio and the chosen data source. Layout
 * loading fills the menus and copies grid and portfolio settings into the ribbon controls, load
 * completion turns on source switching, and showing the window starts filling grid rows. Ribbon
 * handlers write user changes back to the grid and save the portfolio, while grid events are
 * posted back to the UI thread to update the Start/Stop button, caption, account-restriction panel
 * and status bar. Closing stops timers, the scan and the status bar, and removes the event
 * handlers the window added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using PRIRONOR.MTLookup;
using PRIRONOR.Properties;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR
{
    #region PortfolioWindow

    #region Portfolio Window
    public partial class PortfolioWindow: MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        #region Overrides & Ribbon & Main
        /// <summary>
        /// Runs once the saved layout has been applied. It fills the ribbon menus, then copies
        /// grid, index-panel and portfolio settings into the ribbon controls. Errors raised during
        /// application shutdown are dropped; any other error is shown to the user.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            try
            {
                // A window that is already closed or disposed is left alone, so its ribbon
                // controls are never touched.
                if (IsClosed || IsDisposed) return;
                PopulateRibHistBackfill(ribBtHistBackfillAll);
                PopulateRibBackfill(ribBtBackfillAll);
                PopulateFlipMenu();


                base.OnLayoutLoaded();

                // Shows the grid styles as editable text; ribTxtStyles_ChangeCommitted reads this
                // text back and applies it.
                ribTxtStyles.Text = Grid.Styles.BuildString(true);

                // The chart period list is filled in a later UI message rather than inline.
                UIPost(a =>
                {
                    PopulateRibChartPeriod(ribChartPeriod);
                });

                SetCaptionAsync();

                _updateScanControls();
                StatusBar.Start();

                ribTxtPortSymbols.Text = Portfolio.GetSymbolsString(false, true);

                // Clamps the stored rate into the spin control's 1–999 range, so 0 shows as 1 and
                // 1500 shows as 999.
                ribIndRefreshRate.Value = Math.Max(1, Math.Min(999, IndexPanelLayout.RefreshRate));
                ribCbIndTileDynamicColors.Checked = IndexPanelLayout.TileBackgroundBasedOnChange;

                // Only watchlists show the free-text symbol box; SetPortSymbolsVisible also moves
                // the add/delete/option buttons to match.
                SetPortSymbolsVisible(Portfolio is PortfolioWatchlist);

                ribRefreshRate.Value = Math.Max(1, Math.Min(999, QuoteGrid.StreamRefreshInterval));


                ribBtAddSymbols.Enabled = Portfolio.CanAdd;
                ribBtDeleteSymbols.Enabled = Portfolio.CanDelete;

                ribTrendShowUnchanged.Checked = QuoteGrid.TrendShowUnchanged;
                ribCbTileDynamicColors.Checked = QuoteGrid.TileBackgroundBasedOnChange;
                ribCbShowStatusBar.Checked = ShowStatusBar;
                StatusBar.Visible = ShowStatusBar;


                ribCbShowTotalRow.Checked = QuoteGrid.ShowTotalRow;
                ribCbShowIndexPanel.Checked = ShowIndexPanel;
                SetShowIndexPanel(ShowIndexPanel);




                ribFlipSeconds.Value = FlipSeconds;

                // The two color-set menus are filled 400 ms later on the window's sync context
                // instead of during layout loading.
                MTDelayedAction.DelayedAction(400, () =>
                {
                    PopulateColors(ribColors);
                    PopulateColors(ribIndColors);

                }, "PorfolioWindow.OnLoad - PopulateColor Sets", null, GetSyncContext, default(CancellationToken), true);

                // The scan controls are set when the scanner tab was already initialized, or when
                // a scan was running as the layout was saved.
                if (_scannerTabInitialized || ScanLastWasStarted)
                {
                    _setScanControls();
                    if (ScanLastWasStarted && ScanAutoRestart)
                    {
                        // The flag is cleared before the restart is scheduled, so the saved state
                        // no longer claims a running scan until ScanStart runs.
                        ScanLastWasStarted = false;
                        MTDelayedAction.DelayedAction(5000, () =>
                                {
                                    // If a scan has started by the time the 5-second delay ends,
                                    // nothing more is done.
                                    if (QuoteGrid.ScanManager.IsStarted)
                                        return;
                                    if (MTLogging.Level(GROUP_COUNTER_INC))
                                        Trace.WriteLine($"PORTFOLIO - SCAN AUTO-STARTING for PortfolioID={Portfolio?.PortID} ScanID={CurrentScanID}");
                                    ScanStart();
                                }
                                , "PorfolioWindow.OnLayoutLoad - AUTO START SCAN"
                                , null, GetSyncContext, default(CancellationToken), false);
                    }
                }

                UpdateFontTootips();
            }
            catch (Exception Exp)
            {
                if (MTSettings.CurrentApp.InShutdown) return;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, Exp);
            }
        }

        /// <summary>
        /// Clearing IgnoreCMBSiteChange after base loading lets later source-combo selections reach
        /// ribCmbSource_SelectedIndexChanged, which returns early while the flag is set. Filling
        /// the source list is posted, and any error it raises is not reported.
        /// </summary>
        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);
            IgnoreCMBSiteChange = false;
            // Fast, but do not need to slow main load down
            PopulatePortfolios();
            UIPost(a => PopulateSources(ribCmbSource), null, MTErrorObj.Actions.None);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Don't wait!  Need quotes in grid so indexes can get prices and change values from the quotegrid - and there's probably one or more indexes
            QuoteGrid.PopulateRowsAsync(false);
            QuoteGrid.PopulateRowsAsync(QuoteGrid.PortfolioGetSymbols(), true, false);
            // an index panel made while the layout was applied (before the window was loaded)
            if (_indexPanelUC != null) InitIndexPanel();
        }

        /// <summary>
        /// When the base handler or a subscriber cancels the close, the flip timer and status bar
        /// keep running.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            if (FlipTimer != null)
                FlipTimer.Enabled = false;
            StatusBar.Stop();
        }

        /// <summary>
        /// Stops the scan and detaches from the application-wide settings, paintbar and portfolio
        /// events, so those sources stop calling into the closed window. AppMenuHandler is disposed
        /// and then set to null so that later checks see it as gone.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            QuoteGrid.ScanManager.Stop(true);
            Charting.Indicator.AvailablePaintbars.ItemsChanged -= AvailablePaintbars_ItemsChanged;
            MTSettings.WindowManagementChanged -= MTSettings_WindowManagementChanged;
            MTSettings.GridSettingsChanged -= MTSettings_GridSettingsChanged;
            if (LEDUpdater != null)
            {
                LEDUpdater.Dispose();
            }
            GetStreamerStateUpdates(true);
            if (Portfolio != null)
            {
                Portfolio.ItemsChanged -= Portfolio_ItemsChanged;
            }
            if (AppMenuHandler != null)
            {
                AppMenuHandler.Dispose();
                AppMenuHandler = null;
            }
        } 
        #endregion





        /// <summary>
        /// With the toggle pressed but no streamer chosen, the press is undone and an error dialog
        /// explains how to pick a source. Otherwise the button text and image follow the new state,
        /// the grid's quotes are switched on or off, and the portfolio is saved.
        /// </summary>
        private void ribToggleStart_Click(object sender, EventArgs e)
        {
            if (ribToggleStart.Pressed && string.IsNullOrWhiteSpace(QuoteGrid.StreamerID))
            {
                ribToggleStart.Pressed = false;
                var centerStr = string.Format("No Data Source selected.");
                var footerStr = string.Format($"You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the Portfolio window ribbon, then try clicking START again");
                TaskDialog.TaskDialog.ShowTaskDialogBox(
                    null,
                    string.Format($"Portfolio - No Source - {"ChartPattern Trader"}"),
                    centerStr,
                    footerStr,
                    Buttons: eTaskDialogButtons.Ok,
                        MainIcon: eSysIcons.Error,
                        FooterIcon: eSysIcons.Error);
                return;
            }
            if (ribToggleStart.Pressed)
            {
                ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
                ribToggleStart.SmallImage = new Bitmap(Resources.StopSmall);
                // The spin control's refresh period is pushed to the grid only when quotes are
                // being started.
                QuoteGrid.UpdateStreamRefreshPeriod((int)ribRefreshRate.Value);
                
            }
            else
            {
                ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
                ribToggleStart.SmallImage = new Bitmap(Resources.StartSmall);
            }
            QuoteGrid.SetQuotesActive(ribToggleStart.Pressed);
            // the portfolio keeps it, so it opens as it was left
            QuoteGrid.SavePortfolio();
        }

        /// <summary>
        /// Only the unavailable-in-service state with an aborted login acts here: it switches
        /// quotes off. Every other state is ignored.
        /// </summary>
        private void Streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case StreamerStates.UnavailableInService:
                    {
                        if (sender is Streamer.Streamer streamer && streamer.LoginAborted)
                        {
                            QuoteGrid.QuotesActive = false;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Switches the grid to the selected data source and saves it both as the application's
        /// last L1 source and in the portfolio.
        /// </summary>
        private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var cmbIndex = ribCmbSource.SelectedIndex;
                // Ignored while initialization sets IgnoreCMBSiteChange, when nothing is selected,
                // or while the portfolio list is still empty.
                if (IgnoreCMBSiteChange || cmbIndex < 0 || ribCmbPortfolios.Items.Count == 0)
                    return;
                if (!(ribCmbSource.Items[cmbIndex].Tag is SiteSettingsGeneric siteSettings))
                    return;
                // Selecting the source already in use changes nothing, so the portfolio is not
                // saved again.
                if (siteSettings.ID == QuoteGrid.StreamerID)
                    return;
                if (MTLogging.Level(GROUP_COUNTER_INC))
                    Trace.WriteLine("PORTFOLIO - ribCmbSource_SelectedIndexChanged Changing StreamerID from " + QuoteGrid.StreamerID + " to " + siteSettings.ID);
                QuoteGrid.StreamerID = siteSettings.ID;
                MTSettings.LastL1SourceID = siteSettings.ID;
                QuoteGrid.SavePortfolio();
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        /// <summary>
        /// Switches the grid to the portfolio chosen in the combo, which is looked up in
        /// MTSettings.Portfolios by the item's Name. A portfolio equal to StrSymbol is already
        /// shown and is skipped.
        /// </summary>
        private void cmbPortfolios_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                PortfolioBase port = null;
                var cmbIndex = ribCmbPortfolios.SelectedIndex;
                if (cmbIndex >= 0 && ribCmbPortfolios.Items.Count > 0)
                {
                    port = MTSettings.Portfolios[ribCmbPortfolios.Items[cmbIndex].Name];
                }
                if (port == null)
                    return;
                if (port.PortID == StrSymbol)
                    return;

                string oldPortID = null;
                if (Portfolio != null)
                {
                    // The handler is detached from the outgoing portfolio first; the posted action
                    // further down attaches it to whatever Portfolio holds after the switch.
                    Portfolio.ItemsChanged -= Portfolio_ItemsChanged;
                    oldPortID = Portfolio.PortID;
                }
                
                if (MTLogging.Level(GROUP_COUNTER_INC))
                {
                    Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(cmbPortfolios_SelectedIndexChanged)} - PORTFOLIO CHANGE STARTED from {oldPortID} to {port.PortID}", "~INF~");
                }
                ActiveWindowSymbol = null;
                if (!QuoteGrid.SetPortfolio(port))
                {
                    if (IsClosed) return;
                    if (MTLogging.Level(GROUP_COUNTER_INC))
                    {
                        // For logging only, this checks whether a registered window already exists
                        // for the target portfolio.
                        RegWindowRec regRec = MTManagedWindow.RegWinManager.GetRegWindowExisting(GetType(), port.PortID);
                        Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(cmbPortfolios_SelectedIndexChanged)} - PORTFOLIO CHANGE Failed from {oldPortID} to {port.PortID}. Window for {port.PortID} {((regRec == null) ? "does NOT exist" : "already exists")}", "~INF~");
                    }

                    // more than one window failure - restore cmbPortfolios
                    UIPost(a =>
                    {
                        if (IsClosed || IsDisposed) return;
                        try
                        {
                            // The combo is put back on the item for the portfolio still in
                            // StrSymbol.
                            if (MTSettings.Portfolios.ContainsKey(StrSymbol))
                            {
                                ribCmbPortfolios.SelectedIndex = ribCmbPortfolios.Items.IndexOf(MTSettings.Portfolios[StrSymbol].Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
                        }
                    });
                }
                else
                {
                    if (MTLogging.Level(GROUP_COUNTER_INC))
                    {
                        Trace.WriteLine($"{nameof(PortfolioWindow)}.{nameof(cmbPortfolios_SelectedIndexChanged)} - PORTFOLIO CHANGE FINISHED from {oldPortID} to {port.PortID}", "~INF~");
                    }
                }

                // Reattach - better sooner for Streaming Updates
                UIPost(a =>
                {
                    if (!(IsClosed || IsDisposed) && Portfolio != null)
                    {
                        Portfolio.ItemsChanged += Portfolio_ItemsChanged;
                        ribTxtPortSymbols.Text = Portfolio.GetSymbolsString(false, true);
                        // Only the lower bound of 1 is applied here, not the 999 cap used in
                        // OnLayoutLoaded.
                        ribRefreshRate.Value = Math.Max(1, Portfolio.RefreshInterval);
                        SetPortSymbolsVisible(Portfolio is PortfolioWatchlist);

                        ribBtAddSymbols.Enabled = Portfolio.CanAdd;
                        ribBtDeleteSymbols.Enabled = Portfolio.CanDelete;
                    }
                });
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        /// <summary>
        /// Moves the add, delete and option buttons between ribbonToolBar1, beside the symbol box,
        /// and ribGroupSymbols, depending on whether the symbol box is shown. Quick-access-toolbar
        /// updates are paused during the moves, and QAT settings are reloaded afterwards.
        /// </summary>
        private void SetPortSymbolsVisible(bool value)
        {
            bool pausedQAT = false;
            try
            {
                PauseQATUpdates(true);
                // pausedQAT is true only between the pause and the normal resume. If an Add or
                // Remove throws, finally resumes updates once; after a normal resume it does
                // nothing.
                pausedQAT = true;
                ribTxtPortSymbols.Visible = value;
                if (value)
                {
                    // The group is hidden while its buttons are removed and shown again once they
                    // sit in the toolbar.
                    ribbonToolBar1.Visible = true;
                    ribGroupSymbols.Visible = false;
                    ribGroupSymbols.Items.Remove(ribBtAddSymbols);
                    ribGroupSymbols.Items.Remove(ribBtDeleteSymbols);
                    ribGroupSymbols.Items.Remove(ribBtAddOption);
                    ribbonToolBar1.Items.Add(ribBtAddSymbols);
                    ribbonToolBar1.Items.Add(ribBtDeleteSymbols);
                    ribbonToolBar1.Items.Add(ribBtAddOption);

                    ribGroupSymbols.Visible = true;
                }
                else
                {
                    ribbonToolBar1.Visible = false;
                    ribbonToolBar1.Items.Remove(ribBtAddSymbols);
                    ribbonToolBar1.Items.Remove(ribBtDeleteSymbols);
                    ribbonToolBar1.Items.Remove(ribBtAddOption);

                    ribGroupSymbols.Items.Add(ribBtAddSymbols);
                    ribGroupSymbols.Items.Add(ribBtDeleteSymbols);
                    ribGroupSymbols.Items.Add(ribBtAddOption);
                }
                PauseQATUpdates(false);
                pausedQAT = false;
                LoadQATSettings(true);
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, exp);
            }
            finally
            {
                if (pausedQAT)
                    PauseQATUpdates(false);
            }
        }

        /// <summary>
        /// Posted to the UI thread. It reflects the grid's quote state in the Start/Stop button and
        /// the LED subscription.
        /// </summary>
        private void QuoteGrid_QuotesActiveChanged(object sender, EventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                try
                {
                    if (QuoteGrid.QuotesActive && !string.IsNullOrWhiteSpace(QuoteGrid.StreamerID))
                    {
                        // Without a current streamer, or for a snapshot streamer with that refresh
                        // interval, it returns at once, leaving the button and LED subscription as
                        // they are.
                        if (QuoteGrid.CurrentStreamer == null || (QuoteGrid.IsSnapshotStreamer && QuoteGrid.StreamRefreshInterval == 99999999))
                            return;
                        // Checking the subscription first stops the handler from being attached
                        // twice.
                        if (!LEDUpdater.IsLEDChangedSubscribed)
                            LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;

                        ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
                        ribToggleStart.SmallImage = new Bitmap(Resources.StopSmall);
                        NeedInactivityCheck = false;
                    }
                    else
                    {
                        LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;
                        ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
                        ribToggleStart.SmallImage = new Bitmap(Resources.StartSmall);
                    }
                    // Pressed is assigned only when it differs from the computed state of quotes
                    // active with a source set.
                    if (ribToggleStart.Pressed != (QuoteGrid.QuotesActive && !string.IsNullOrWhiteSpace(QuoteGrid.StreamerID)))
                        ribToggleStart.Pressed = QuoteGrid.QuotesActive && !string.IsNullOrWhiteSpace(QuoteGrid.StreamerID);
                }
                catch (Exception exp)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, exp);
                }
            });
        }

        /// <summary>
        /// Flattens pasted multi-line or tabbed text into one space-separated line. For example,
        /// "AAPL\r\nMSFT" becomes "AAPL  MSFT" and then "AAPL MSFT". The caret is then moved to the
        /// end.
        /// </summary>
        private void ribTxtPortSymbols_TextChanged(object sender, EventArgs e)
        {
            string checkSymbols = ribTxtPortSymbols.Text;
            if (checkSymbols.Contains('\r') || checkSymbols.Contains('\n') || checkSymbols.Contains('\t'))
            {
                checkSymbols = checkSymbols.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').ReplaceAll("  ", " ").Trim();
                // The rewritten text has no CR, LF or tab, so the TextChanged raised by this
                // assignment does not rewrite it again.
                if (checkSymbols != ribTxtPortSymbols.Text)
                {
                    ribTxtPortSymbols.Text = checkSymbols;
                    ribTxtPortSymbols.TextBox.SelectionStart = ribTxtPortSymbols.TextBox.TextLength;
                    ribTxtPortSymbols.TextBox.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Sends committed symbol text to the current portfolio, but only when it differs from the
        /// last text sent.
        /// </summary>
        private void ribTxtPortSymbols_ChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                if (!(e is MTSymbolRibbonTextBox.SymbolRibbonTextEventArgs))
                {
                    // A commit that does not come from the symbol text box's own event args, and
                    // arrives within 200 ms of the popup opening, is ignored.
                    if (DateTime.Now - ribTxtPortSymbols.PopupWasActivatedAt < TimeSpan.FromMilliseconds(200))
                        return;
                }
                if (StreamSymbolsLastValue == null || !(StreamSymbolsLastValue.Equals(ribTxtPortSymbols.Text)))
                {
                    PortfolioBase currentPort = Portfolio;
                    // A missing or non-editable portfolio receives nothing, and
                    // StreamSymbolsLastValue is left unchanged.
                    if (currentPort == null || !currentPort.CanEditPort)
                        return;
                    currentPort.SetSymbols(ribTxtPortSymbols.Text, true);
                    StreamSymbolsLastValue = ribTxtPortSymbols.Text;
                }
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, exp);
            }
        }

        private void ribItem_LostFocus(object sender, EventArgs e)
        {
            // EditingTextSoNoNewSymbol is true only while a ribbon item that uses these handlers
            // has focus.
            EditingTextSoNoNewSymbol = false;
        }

        private void ribItem_GotFocus(object sender, EventArgs e)
        {
            EditingTextSoNoNewSymbol = true;
        }

        /// <summary>
        /// The day count comes from the menu item's Tag, either an int or a string that parses as
        /// one; any other Tag is ignored. The index panel's symbols are passed to the grid's clear
        /// call.
        /// </summary>
        private void ribBtClearAll_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(sender is RibbonItem item))
                    return;
                int clearDays;
                if (item.Tag is string)
                {
                    if (!int.TryParse((string)item.Tag, out clearDays))
                        return;
                }
                else if (item.Tag is int)
                {
                    clearDays = (int)item.Tag;
                }
                else
                    return;
                IEnumerable<SymbolData> symbols = _indexPanelUC?.GetClearDataSymbols();
                Task clearTask = QuoteGrid.ClearData(clearDays, symbols: symbols);
                if (_indexPanelUC != null)
                {
                    // The index panel is cleared immediately when the grid returns no task, and
                    // otherwise after that task finishes.
                    if (clearTask == null)
                        _indexPanelUC.ClearData(clearDays);
                    else
                        clearTask.ContinueWith(ant => _indexPanelUC.ClearData(clearDays)).LogExceptions();
                }
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        /// <summary>
        /// The clear-data menu is built on the first drop-down and reused after that.
        /// </summary>
        private void ribBtClearAll_DropDown(object sender, EventArgs e)
        {
            if (ribBtClearAll.Items.Count == 0)
                PopulateRibBtClearAll();
        }

        private void PopulateRibBtClearAll()
        {
            try
            {
                if (IsClosed || IsDisposed) return;
                RibbonAppMenuHandler.CreateClearDataMenu(ribBtClearAll.Items, ribBtClearAll_Click, null, true, Ribbon);
                // The grip handle is shown only when the items outnumber MaxDropDownItems.
                ribBtClearAll.GripHandleVisible = ribBtClearAll.Items.Count > ribBtClearAll.MaxDropDownItems;
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        /// <summary>
        /// Blank text is ignored. The current scheme is deep-cloned so it is not changed in place,
        /// the old styles are cleared, the new scheme with the edited style string is applied, and
        /// the rows are repopulated.
        /// </summary>
        private void ribTxtStyles_ChangeCommitted(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ribTxtStyles.Text)) return;
            var colorScheme = ObjectUtil.DeepClone(Grid.CurrentColorScheme);
            colorScheme.GridStyles = ribTxtStyles.Text;
            Grid.Styles.Clear();
            Grid.SetColorScheme(colorScheme);
            QuoteGrid.PopulateRowsAsync(false);
        }

        private void QuoteGrid_PortfoliosChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // A change to the items of this window's own portfolio is skipped; any other change
            // reloads the portfolio list, the caption and the flip symbols.
            if (e.ChangeType == ValueChangeType.Items && e.ChangedValue == Portfolio.PortID) return;
            PopulatePortfolios();
            UIPost(QuoteGrid.SetCaption, Portfolio.Name, MTErrorObj.Actions.None);
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                FlipSymbolsChanged();
            }, null, MTErrorObj.Actions.ShowToUser);
        }

        private void QuoteGrid_OverLimitChanged(object sender, EventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                // The restrictions panel is visible exactly while the grid reports symbols over
                // the limit.
                panelAccountRestrictions.Visible = QuoteGrid.SymbolsOverLimit;
            }, null, MTErrorObj.Actions.ShowToUser);
        }

        private void StatusMarketCountdown_Click(object sender, EventArgs e)
        {
            TimeframeMenu.Show(Control.MousePosition);
        }

        private void StatusTimeframe_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(sender is ToolStripMenuItem tsi))
                    return;
                var tag = tsi.Tag as string;
                if (string.IsNullOrWhiteSpace(tag))
                    return;
                // The "---default---" tag clears the override; any other non-blank tag becomes the
                // auto-refresh timeframe ID.
                if (tag == "---default---")
                {
                    QuoteGrid.AutoRefreshTimeFrameID = null;
                }
                else
                {
                    QuoteGrid.AutoRefreshTimeFrameID = tag;
                }
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        private void QuoteGrid_AutoRefreshTimeFrameIDChanged(object sender, EventArgs e)
        {
            // With no override, the status bar shows the streamer's own timeframe; if there is no
            // streamer or it has no timeframe, the status bar keeps its previous value.
            if (string.IsNullOrWhiteSpace(QuoteGrid.AutoRefreshTimeFrameID))
            {
                Streamer.Streamer s = QuoteGrid.CurrentStreamer;
                if (s != null && s.StreamerTimeframe != null)
                {
                    StatusBar.TimeframeID = s.StreamerTimeframe.ID;
                }
            }
            else
                StatusBar.TimeframeID = QuoteGrid.AutoRefreshTimeFrameID;
        }

        #region LEDs

        /// <summary>
        /// The LED image is built on the calling thread, and setting it is handed to
        /// delayedActionLED. Both steps check again that the window is still open and subscribed.
        /// </summary>
        private void LEDUpdater_LEDChanged(object sender, LEDChangedEventArgs e)
        {
            try
            {
                if (IsClosed || !IsHandleCreated || IsDisposed || !LEDUpdater.IsLEDChangedSubscribed) return;
                if (SyncContext == null || StreamerLED == null) return;


                Image newImage = StreamerLED.GetImage(e.LEDType, e.FadeLevel);
                delayedActionLED.ActionDelayedRestart(() =>
                {
                    try
                    {
                        if (IsClosed || !IsHandleCreated || IsDisposed || !LEDUpdater.IsLEDChangedSubscribed) return;
                        // If LEDLock cannot be taken within 50 ms, this update is dropped instead
                        // of blocking.
                        if (Monitor.TryEnter(LEDLock, 50))
                        {
                            try
                            {
                                if (LEDPicStatus == null || ribToggleStart == null) return;
                                LEDPicStatus.Image = newImage;
                                // The button image is skipped only when LED updates are paused,
                                // the window is themed and UpdateLEDForThemed is off.
                                if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
                                    ribToggleStart.SmallImage = newImage;
                            }
                            finally
                            {
                                Monitor.Exit(LEDLock);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, exp);
                    }
                }, false);


            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, exp);
            }
        }

        /// <summary>
        /// Each processed row update is passed on to LEDUpdater with a null argument and true.
        /// </summary>
        private void QuoteGrid_UpdateRowProcessed(object sender, EventArgs e)
        {
            LEDUpdater.UpdateLED(null, true);
        }
        #endregion
    }
    #endregion

    #endregion
}
