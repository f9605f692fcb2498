/*
 * Provides the ribbon-side behaviour of the chart window: chart template lists and their load/save
 * clicks, the open-chart sync menu, drawing-tool buttons, settings dialog launchers,
 * indicator-hiding toggles, and a timer that refreshes range-dependent indicators and auto-scrolls
 * to the newest data. Template lists come from the MTSettings recent-file list chosen by Intraday,
 * so intraday and historical charts keep separate lists. A click on a list entry loads the file
 * through LoadChartTemplate(string). On success the entry is marked as used; on failure it is
 * removed from the recent list. Most handlers catch their own exceptions and report them to
 * MTError, showing the error indicator only while the window is still open.
 */
namespace PRIRONOR
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Steema.TeeChart;
    using Steema.TeeChart.Tools;
    using PRIRONOR.Config;
    using PRIRONOR.Shared;
    using PRIRONOR.StoredData;
    using PRIRONOR.TaskDialog;
    using PRIRONOR.Trading;
    using PRIRONOR.Util;
    using PRIRONOR.Charting;
    #endregion

    public partial class ChartWindow 
    {
        #region Methods

        /// <summary>
        /// Rebuilds Items from the recent-template list only when it no longer matches, and returns
        /// whether a rebuild happened. The expected count is the recent files, plus numManualAdds
        /// only when that list is non-empty, plus 2 for the "current" button and its separator. For
        /// example, with 3 recent files, no manual adds and IncludeCurrent true, folderCount is 5
        /// and prepopulated is 2, so folderList[0] is checked against Items[2]. Matching entries
        /// leave Items untouched, which keeps open drop-downs and QAT links stable.
        /// </summary>
        private bool PopulateRibChartTemplates(C1.Win.C1Ribbon.RibbonItemCollection Items, EventHandler ClickHandler, bool IncludeCurrent = false, int numManualAdds = 0, bool AllowQAT = false)
        {
            // retVal is not the return value; it records that QAT updates are paused and still
            // need resuming in the finally block.
            bool retVal = false;
            bool updateNeeded = false;
            try
            {
                if (this.IsClosed || this.IsDisposed)
                    return false;

                List<RecentFileItem> folderList = null;
                var rfType = this.Intraday ? MTSettings.RecentFileType.ChartTemplate_Intraday : MTSettings.RecentFileType.ChartTemplate_Historical;
                folderList = MTSettings.GetRecentFiles(rfType);
                int prepopulated = 0;
                int folderCount = folderList.Count;

                if (folderCount > 0)
                {
                    folderCount += numManualAdds;
                    prepopulated += numManualAdds;
                }

                if (IncludeCurrent)
                {
                    folderCount += 2;
                    prepopulated += 2;
                }

                // A count mismatch forces a rebuild without checking items, which also keeps the
                // index loop below within the bounds of Items.
                if (folderCount != Items.Count)
                {
                    updateNeeded = true;
                }
                else
                {
                    for (int nr = 0; nr < folderList.Count; nr++)
                    {
                        // Tag is compared by reference, so an entry matches only if the button
                        // still holds the same RecentFileItem instance and shows the same name.
                        if (folderList[nr] != Items[nr + prepopulated].Tag || folderList[nr].Name != (Items[nr + prepopulated] as C1.Win.C1Ribbon.RibbonButton).Text)
                        {
                            updateNeeded = true;
                            break;
                        }
                    }
                }

                if (updateNeeded)
                {
                    // QAT updates stay paused while the items are cleared and re-added; setting
                    // retVal lets the finally block resume them if the rebuild throws partway.
                    if (AllowQAT)
                    {
                        PauseQATUpdates(true);
                        retVal = true;
                    }
                    Items.Clear();

                    // current layout
                    if (IncludeCurrent)
                    {
                        // This button's Tag is the string "CURRENT" rather than a RecentFileItem,
                        // so the recent-file click handlers, which require a RecentFileItem tag,
                        // ignore it.
                        var btnSaveSame = new C1.Win.C1Ribbon.RibbonButton()
                        {
                            Name = "CURRENT",
                            Text = MTTranslate.Main.GetMiscString("NEWCHART_SAMEASCURRENT", "Same as this chart"),
                            Tag = "CURRENT",
                            SelectableInListItem = false,
                            CanBeAddedToQat = AllowQAT,
                            SmallImage = Properties.Resources.CopySmall
                        };
                        btnSaveSame.Click += new EventHandler(ClickHandler);
                        Items.Add(btnSaveSame);
                        // The separator is the second of the two slots counted for IncludeCurrent
                        // above.
                        Items.Add(new C1.Win.C1Ribbon.RibbonSeparator());
                    }

                    // Each button keeps its RecentFileItem in Tag, which both the match check
                    // above and the click handlers read back.
                    foreach (RecentFileItem r in folderList)
                    {
                        C1.Win.C1Ribbon.RibbonButton b = new C1.Win.C1Ribbon.RibbonButton()
                        {
                            Name = r.NodeID,
                            Text = r.Name,
                            Tag = r,
                            SelectableInListItem = false,
                            CanBeAddedToQat = AllowQAT,
                            ToolTip = r.FilePath
                        };
                        b.Click += new EventHandler(ClickHandler);
                        Items.Add(b);
                    }

                    // After a normal rebuild, resume QAT updates here and clear retVal so the
                    // finally block does not resume them a second time.
                    if (AllowQAT)
                    {
                        PauseQATUpdates(false);
                        retVal = false;
                    }

                    // Runs after every rebuild, whether or not AllowQAT was set.
                    LoadQATSettings(true);
                }
            }
            catch (Exception ex)
            {
                // Always logs. The error indicator is added only while the window is open, so
                // errors raised during shutdown are recorded silently.
                var flags = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed)
                    flags |= MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
            finally
            {
                if (retVal)
                    PauseQATUpdates(false);
            }
            return updateNeeded;
        }

        /// <summary>
        /// Wraps the dialog-based load so that any exception is logged instead of escaping the
        /// ribbon event.
        /// </summary>
        private void ribTemplateLoad_Click(object sender, EventArgs e)
        {
            try
            {
                LoadChartTemplate();
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed)
                    flags |= MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        /// <summary>
        /// Lets the user pick a template file whose extension matches the chart mode, then loads
        /// it. The file is added to the recent list only if the load succeeded.
        /// </summary>
        private void LoadChartTemplate()
        {
            using (var lDlg = new System.Windows.Forms.OpenFileDialog())
            {
                lDlg.AddExtension = true;
                if (this.Intraday)
                {
                    lDlg.DefaultExt = "iChartTemplate";
                    lDlg.Filter = string.Format("Intraday Chart Templates (*.{0})|*.{0}|All files (*.*)|*.*", "iChartTemplate");
                }
                else
                {
                    lDlg.DefaultExt = "hChartTemplate";
                    lDlg.Filter = string.Format("Historical Chart Templates (*.{0})|*.{0}|All files (*.*)|*.*", "hChartTemplate");
                }

                lDlg.FilterIndex = 1;
                lDlg.RestoreDirectory = false;
                // The user save path is used only on the first dialog. After an OK the flag is
                // cleared, and later dialogs start wherever the file dialog last left off.
                if (MTSettings.FileDlgFirstTime)
                {
                    lDlg.InitialDirectory = MTSettings.UserSavePath;
                }
                System.Windows.Forms.DialogResult dlgResult = System.Windows.Forms.DialogResult.Cancel;
                // Other registered windows are disabled while the modal dialog is open. They are
                // re-enabled in finally, so they come back even if ShowDialog throws.
                RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, false);
                try
                {
                    this.BringToFrontSafe(false);
                    dlgResult = lDlg.ShowDialog();
                }
                finally
                {
                    RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, true);
                }

                if (dlgResult == System.Windows.Forms.DialogResult.OK)
                {
                    // The flag is cleared on any OK, even when the chosen file then fails to load.
                    MTSettings.FileDlgFirstTime = false;
                    if (LoadChartTemplate(lDlg.FileName))
                    {
                        var rfType = this.Intraday ? MTSettings.RecentFileType.ChartTemplate_Intraday : MTSettings.RecentFileType.ChartTemplate_Historical;
                        MTSettings.RecentFileAdd(rfType, lDlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the file deserializes to an MTLayoutChart and is applied. A null
        /// result shows an error dialog, a missing file is logged at low severity, and any other
        /// exception is logged at medium severity with its message. Callers treat false as a reason
        /// to drop or skip the recent-list entry.
        /// </summary>
        private bool LoadChartTemplate(string FileName)
        {
            MTLayoutChart lData;
            bool retVal;

            try
            {
                lData = MTFiles.LoadObjectFile<MTLayoutChart>(FileName);
                if (lData != null)
                {
                    // The layout is applied through the MTLayoutChart overload, with the resize
                    // behaviour taken from MTSettings.CHART_TemplateLoadResize.
                    LoadChartTemplate(lData, false, MTSettings.CHART_TemplateLoadResize);
                    retVal = true;
                }
                else
                {
                    System.Windows.Forms.DialogResult dlgResult;
                    // The result is not read. The dialog offers only an OK button and exists to
                    // tell the user the file was unreadable.
                    dlgResult = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(
                        null,
                        string.Format("{0} - Unable to load Chart Template", "ChartPattern Trader"),
                        "The specified Chart Template could not be loaded",
                        string.Format("Unable to load the Chart Template from file: \"{0}\"", FileName),
                        null,
                        null, null, null,
                        null,
                        eTaskDialogButtons.Ok, eSysIcons.Error, eSysIcons.Information);

                    retVal = false;
                }
            }
            catch (FileNotFoundException ex)
            {
                // FileNotFoundException is caught before the general handler, so a stale recent
                // entry pointing at a moved file is logged at low severity.
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log,
                    string.Format("Unable to load the Chart Template file \"{0}\".  The file is no longer at the specified location.", FileName), null, ex);
                MTError.AddError(errObj);
                retVal = false;
            }
            catch (Exception ex)
            {
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator,
                    string.Format("Unable to load the Chart Template file \"{0}\".  An error occurred: {1}", FileName, ex.Message), null, ex);
                MTError.AddError(errObj);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Overwrites the file behind a recent-list entry with the current chart, then records that
        /// path in the recent list again. An UnauthorizedAccessException, such as a read-only
        /// target, is only logged and never raises the indicator, whatever the window state.
        /// </summary>
        private void RibSaveTemplateItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Senders that are not ribbon items, and items whose Tag is not a RecentFileItem
                // (such as the "CURRENT" button), are ignored.
                C1.Win.C1Ribbon.RibbonItem ctl = sender as C1.Win.C1Ribbon.RibbonItem;
                if (ctl == null)
                    return;
                RecentFileItem r = ctl.Tag as RecentFileItem;
                if (r == null)
                    return;

                SaveChartTemplate(r.FilePath);

                var rfType = this.Intraday ? MTSettings.RecentFileType.ChartTemplate_Intraday : MTSettings.RecentFileType.ChartTemplate_Historical;
                MTSettings.RecentFileAdd(rfType, r.FilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                return;
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed)
                    flags |= MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        /// <summary>
        /// Loads the template behind a recent-list entry. Because LoadChartTemplate(string) catches
        /// its own errors and returns false, an unreadable or missing file ends up removed from the
        /// recent list by NodeID, while a good one gets its last-used time updated.
        /// </summary>
        private void RibLoadTemplateItem_Click(object sender, EventArgs e)
        {
            try
            {
                C1.Win.C1Ribbon.RibbonItem ctl = sender as C1.Win.C1Ribbon.RibbonItem;
                if (ctl == null)
                    return;
                RecentFileItem r = ctl.Tag as RecentFileItem;
                if (r == null)
                    return;

                if (LoadChartTemplate(r.FilePath))
                {
                    r.UpdateLastUsed();
                }
                else
                {
                    var rfType = this.Intraday ? MTSettings.RecentFileType.ChartTemplate_Intraday : MTSettings.RecentFileType.ChartTemplate_Historical;
                    MTSettings.RecentFileDelete(rfType, r.NodeID);
                }
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed)
                    flags |= MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        /// <summary>
        /// Refills the New Chart drop-down, including the "current" button, each time it opens. The
        /// grip handle is shown only when items exceed MaxDropDownItems, for example 12 items
        /// against a limit of 10. With IncludeCurrent the list holds at least two items after a
        /// rebuild, so an empty list arises only if population returned early or failed; in that
        /// case the drop-down acts as a plain click.
        /// </summary>
        private void ribBtNewChart_DropDown(object sender, EventArgs e)
        {
            var splitButton = sender as C1.Win.C1Ribbon.RibbonSplitButton;
            PopulateRibChartTemplates(splitButton.Items, new EventHandler(ribBtNewChart_Click), true);
            if (splitButton.Items.Count > 0)
                splitButton.GripHandleVisible = splitButton.Items.Count > splitButton.MaxDropDownItems;
            else
                ribBtNewChart_Click(sender, e);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Builds the seven sync buttons once. A non-null menuSyncPeriodChartType marks the list as
        /// already built, and later calls only relabel that button for the chart's current
        /// frequency type. For example, a RenkoKagi chart gets "Sync Period for "Box Size" Charts".
        /// With updateOnly set, an unbuilt list stays unbuilt.
        /// </summary>
        private void PopulateRibSyncOpen(bool updateOnly = false)
        {
            if (this.IsClosed || this.IsDisposed)
                return;

            MTChartFreqType type = MTChartUtil.GetFreqType(this.ChartType);
            string newText = null;
            switch (type)
            {
                case MTChartFreqType.TimeBased:
                    newText = "Time Based";
                    break;
                case MTChartFreqType.RenkoKagi:
                    newText = "\"Box Size\"";
                    break;
                default:
                    newText = type.ToString();
                    break;
            }
            if (menuSyncPeriodChartType != null)
            {
                // we're already populated. Just update the label
                menuSyncPeriodChartType.Text = "Sync Period for " + newText + " Charts";
                return;
            }
            else if (updateOnly)
                return;

            var items = ribSyncOpen.Items;
            // QAT pausing and BeginUpdate are both undone in finally, even if building fails.
            PauseQATUpdates(true);
            items.BeginUpdate();
            try
            {
                items.Clear();
                C1.Win.C1Ribbon.RibbonButton b = null;

                // Every button's Tag is a SyncType, which ribSyncOpenItem_Click casts back to
                // choose the sync.
                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncPeriod",
                    Tag = SyncType.Period,
                    Text = "Sync Period",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                // This reference is kept so later calls can change the label without rebuilding
                // the list.
                b = menuSyncPeriodChartType = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncPeriod_ChartType",
                    Tag = SyncType.PeriodChartType,
                    Text = "Sync Period for " + newText + " Charts",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncFrequency",
                    Tag = SyncType.Frequency,
                    Text = "Sync Frequency",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncIndicators",
                    Tag = SyncType.Indicators,
                    Text = "Sync Indicators",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncChartType",
                    Tag = SyncType.ChartType,
                    Text = "Sync Chart Type",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncColorSets",
                    Tag = SyncType.ColorSets,
                    Text = "Sync Colors",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);

                b = new C1.Win.C1Ribbon.RibbonButton()
                {
                    Name = "SyncWindowSize",
                    Tag = SyncType.WindowSize,
                    Text = "Sync Window Size",
                    SelectableInListItem = false,
                    CanBeAddedToQat = true
                };
                b.Click += ribSyncOpenItem_Click;
                items.Add(b);
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed)
                    flags |= MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
            finally
            {
                items.EndUpdate();
                PauseQATUpdates(false);
            }
        }

        /// <summary>
        /// Ignores senders that are not ribbon buttons carrying a SyncType tag. The menu handler
        /// below applies the same check to ToolStripMenuItem, so both paths reach SyncOpenCharts.
        /// </summary>
        private void ribSyncOpenItem_Click(object sender, EventArgs e)
        {
            if (!(sender is C1.Win.C1Ribbon.RibbonButton) || !((sender as C1.Win.C1Ribbon.RibbonButton).Tag is SyncType))
                return;
            SyncType type = (SyncType)(sender as C1.Win.C1Ribbon.RibbonButton).Tag;
            SyncOpenCharts(type);
        }

        private void menuSyncOpenItem_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem) || !((sender as ToolStripMenuItem).Tag is SyncType))
                return;
            SyncType type = (SyncType)(sender as ToolStripMenuItem).Tag;
            SyncOpenCharts(type);
        }

        private void ribDrawSnapToCandles_Click(object sender, EventArgs e)
        {
            this.DrawSnapToCandles = ribDrawSnapToCandles.Pressed;
        }

        private void ribDrawDelete_Click(object sender, EventArgs e)
        {
            if (this.IsClosed || this.IsDisposed)
                return;

            try
            {
                DeleteDrawingItem(-1);
            }
            catch (Exception ex)
            {
                // Only logs and never shows the indicator. The drawing handlers below follow the
                // same pattern.
                var flags = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        private void ribDrawEdit_Click(object sender, EventArgs e)
        {
            if (this.IsClosed || this.IsDisposed)
                return;

            try
            {
                // Cursor.Position gives screen coordinates, so the edit is placed at the mouse
                // position at the moment of the click.
                EditCurrentlySelectedDrawItem(null,Cursor.Position.X, Cursor.Position.Y);
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        private void ribDrawHide_Click(object sender, EventArgs e)
        {
            if (this.IsClosed || this.IsDisposed)
                return;

            try
            {
                // A pressed Hide button means annotations are hidden. All charts are then
                // refreshed to redraw them.
                ShowAnnotations = !ribDrawHide.Pressed;
                Charts.RefreshAll(true);
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        private void ribDrawCopy_Click(object sender, EventArgs e)
        {
            if (this.IsClosed || this.IsDisposed)
                return;

            try
            {
                CopyCurrentlySelectedDrawItem(false, null);
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        #endregion

        #region Event Handlers

        private void ribGroupConfig_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsChartsGeneral));
        }

        private void ribGroupTimeframes_DialogLauncherClick(object sender, EventArgs e)
        {
            // Uses the window's own timeframe ID, falling back to the symbol's timeframe when that
            // is blank and chart data with a symbol exists.
            string curID = ChartTimeframeID;
            if (string.IsNullOrWhiteSpace(curID) && this.ChartData != null && this.ChartData.Symbol != null)
                curID = this.ChartData.Symbol.TimeFrameID;
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsChartsTimeframes), curID);
        }

        private void ribGroupTradeSettings_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsTradingGeneral));
        }

        /// <summary>
        /// Does two jobs each tick. First, when VisIndTimerRunning has been set, it checks whether
        /// the bottom-axis range moved since the last tick and, if so, recalculates the histogram
        /// indicators that depend on the visible range. Second, when auto-scroll is enabled and the
        /// user has been idle longer than the configured seconds, it slides the view so its right
        /// edge reaches the newest data.
        /// </summary>
        private void VisIndTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.Charts == null)
                    return;

                if (this.VisIndTimerRunning)
                {
                    try
                    {
                        // Nothing is recalculated when the visible range is unchanged. The flag is
                        // still cleared in finally, so each request is checked only once.
                        if ( LastVisXMin != mainChart.Axes.Bottom.Minimum || LastVisXMax != mainChart.Axes.Bottom.Maximum)
                        {
                            // Visits rows from LowChartNum up to, but not including, HighChartNum.
                            for (int row = this.Charts.LowChartNum; row < this.Charts.HighChartNum; row++)
                            {
                                ChartInfo c = this.Charts[row];
                                if (c == null)
                                    continue;

                                foreach (ChartIndicator ind in c.Indicators)
                                {
                                    if (ind.Indicator is Ind_VolumeByPriceHist || ind.Indicator is Ind_VWAPHist || ind.Indicator is Ind_VScoreHist)
                                    {
                                        RecalcAndShowIndicator(ind);
                                    }
                                }
                            }
                            // The new range is stored so the next request is compared against what
                            // was just recalculated.
                            LastVisXMin = mainChart.Axes.Bottom.Minimum;
                            LastVisXMax = mainChart.Axes.Bottom.Maximum;
                            this.VisIndTimerRunning = false;
                        }
                    }
                    finally
                    {
                        this.VisIndTimerRunning = false;
                    }
                }

                if (MTSettings.CHART_AutoScrollToLatest != 0)
                {
                    // The setting is in seconds. For example, a value of 30 means 30 seconds
                    // without keyboard or mouse input before scrolling.
                    if (PRIRONOR.Shared.MTUtil.UtcNowSynced - this.LastKeyboardOrMouseAction_ForAutoScroll > new TimeSpan(TimeSpan.TicksPerSecond * MTSettings.CHART_AutoScrollToLatest))
                    {
                        try
                        {
                            double wholeMin = 0d;
                            double wholeMax = 0d;
                            this.Charts.GetWholeRange(ref wholeMin, ref wholeMax, this.AxisParams);
                            double visibleWidth = this.Charts.ChartXMax - this.Charts.ChartXMin;
                            // The visible width is kept. For example, with a view of 100 to 150
                            // and a whole range ending at 180, the view becomes 130 to 180.
                            if (this.Charts.ChartXMax != wholeMax)
                            {
                                this.Charts.ChartXMax = wholeMax;
                                this.Charts.ChartXMin = this.Charts.ChartXMax - visibleWidth;
                                this.ScrollBarCounter++;
                                // The recalculation and repaint are posted to the UI thread rather
                                // than run inside this tick.
                                this.UIPost(new SendOrPostCallback(RecalcAndPaintAllCharts), 1, MTErrorObj.Actions.Log);
                            }
                        }
                        finally
                        {
                            // Resetting the idle timestamp in finally makes the next auto-scroll
                            // wait a full interval, even if this attempt threw.
                            this.LastKeyboardOrMouseAction_ForAutoScroll = PRIRONOR.Shared.MTUtil.UtcNowSynced;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var flags = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                flags |= MTErrorObj.Actions.ShowIndicator;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex);
            }
        }

        private void ribbonGroupColors_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsChartsColors), ColorSetID);
        }

        /// <summary>
        /// Reports "ChartTrading" while the ribbon is shown and the Trading tab is selected, and
        /// otherwise the base context. The setter writes only the base value, so the getter can
        /// return something other than what was set.
        /// </summary>
        public override string HelpCustomContext
        {
            get
            {
                if (this.RibbonShown && ribTabTrading.Selected)
                {
                    return "ChartTrading";
                }
                else
                {
                    return base.HelpCustomContext;
                }
            }
            set
            {
                base.HelpCustomContext = value;
            }
        }

        private void ribBTTradeCONFIGURE_Click(object sender, EventArgs e)
        {
            // The accounts page opens only when trading is enabled in settings.
            if (MTSettings.ACCOUNT_Trading == true)
            {
                MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsTradingAccounts));
            }
        }

        private void ribShowEntireDay_Click(object sender, EventArgs e)
        {
            // The charts are reloaded so the new entire-day setting takes effect.
            this.ChartShowEntireDay = ribShowEntireDay.Pressed;
            LoadAndSetupCharts(false);
        }

        private void ribAdjustDividends_Click(object sender, EventArgs e)
        {
            // Only the property changes here; this handler does not reload the charts.
            this.ChartAdjustDividends = ribAdjustDividends.Pressed;
        }

        private void ChartWindow_MouseMove(object sender, MouseEventArgs e)
        {
            
        }

        private void ribGroupTradeDefaults_DialogLauncherClick(object sender, EventArgs e)
        {
            string newID = null;
            // Opens the accounts settings on the current account when one is set.
            if (this.Account != null)
                newID = this.Account.NodeID;
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsTradingAccounts), newID);
        }

        private void ribPFCombine_Click(object sender, EventArgs e)
        {
            // Reads Checked rather than Pressed, then reloads the charts with the new combine
            // setting.
            this.ChartPFCombine = ribPFCombine.Checked;
            LoadAndSetupCharts(true);
        }

        /// <summary>
        /// While a ribbon item has focus, EditingTextSoNoNewSymbol is set. For a numeric edit, the
        /// control and its text box handle are stored; for any other item they are cleared.
        /// LostFocus clears all three.
        /// </summary>
        private void ribItem_GotFocus(object sender, EventArgs e)
        {
            this.EditingTextSoNoNewSymbol = true;
            if (sender is MTRibNumericEdit)
            {
                this.NumSpinControl = sender as MTRibNumericEdit;
                this.NumSpinHandle = this.NumSpinControl.TextBox.Handle;
            }
            else
            {
                this.NumSpinControl = null;
                this.NumSpinHandle = IntPtr.Zero;
            }
        }

        private void ribItem_LostFocus(object sender, EventArgs e)
        {
            this.EditingTextSoNoNewSymbol = false;
            this.NumSpinControl = null;
            this.NumSpinHandle = IntPtr.Zero;
        }

        private void ribBTTradeFlatten_Click(object sender, EventArgs e)
        {
            TRADE_FlattenReverse(Trading.TradeCommandType.Flatten);
        }
        private void ribBTTradeReverse_Click(object sender, EventArgs e)
        {
            TRADE_FlattenReverse(Trading.TradeCommandType.Reverse);
        }
        private void ribBtQtyHalf_Click(object sender, EventArgs e)
        {
            HalfTheQty();
        }

        private void ribBTEditInd_HideAll_Click(object sender, EventArgs e)
        {
            if (this.Charts == null)
                return;
            // Hides both groups only when both are currently shown; otherwise it shows both. For
            // example, main hidden and separate shown gives false, so both become visible.
            SetHideIndicatorsAll(!this.Charts.HideMainIndicators && !this.Charts.HideSeparateIndicators);
            UpdateHideIndicatorsUI(false);
        }

        private void ribBTEditInd_HideMain_Click(object sender, EventArgs e)
        {
            if (this.Charts == null)
                return;
            SetHideIndicatorsMain(!this.Charts.HideMainIndicators);
            UpdateHideIndicatorsUI(false);
        }

        private void ribBTEditInd_HideSeparate_Click(object sender, EventArgs e)
        {
            if (this.Charts == null)
                return;
            SetHideIndicatorsSeparate(!this.Charts.HideSeparateIndicators);
            UpdateHideIndicatorsUI(false);
        }

        private void ribBTEditIndicators_DropDown(object sender, EventArgs e)
        {
            // The drop-down refreshes the hide-state UI each time it opens, so it matches changes
            // made elsewhere.
            UpdateHideIndicatorsUI(false);
        }

        #endregion

    }
}
