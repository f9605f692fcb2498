/*
 * Drives the portfolio window's ribbon and grid actions: filling the streaming-source combos,
 * adding and deleting symbols, saving and loading column layouts, font-size tooltips, sharing
 * output, and a timed "flip" that steps through the portfolio's symbols. Adding symbols shows a
 * text-entry popup whose callback works out an insert position from the grid rows and hands the
 * text to the portfolio. Layout save and load go through file dialogs, write or read a serialized
 * ColumnView, and record each successful file in the recent-files list, which then feeds the
 * ribbon layout menu. Flip state (FlipSymbols, FlipIndex, FlipStart, FlipImage, LastFlipSymbol) is
 * shared by the ribbon toggle, row clicks, portfolio changes and the timer. PopulateFlipMenu must
 * run before the others, because it creates FlipTimer and the link-color object they depend on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1List;
using C1.Win.C1SplitContainer;

using StrmTypes = PRIRONOR.Shared.StreamerSymbolSubType;

using PRIRONOR.HelpProvider;
using PRIRONOR.Properties;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject

	{
        /// <summary>
        /// Fills a ribbon combo with the portfolio streaming sources and selects the one that
        /// matches the current streamer. The index-source combo follows the index panel; any other
        /// combo follows the quote grid.
        /// </summary>
        private void PopulateSources(C1.Win.C1Ribbon.RibbonComboBox cmb)
        {

            // Leaves a closed or disposed window's combo untouched.
            if (IsClosed || IsDisposed)
                return;

            // Figure out which grid should be the selected item
            String streamID = null;
            bool isIndSource = false;

            if (cmb == ribCmbIndSource)
            {
                // With no index panel the ID stays null, so no site matches and the combo text is
                // cleared below.
                streamID = (_indexPanelUC != null) ? _indexPanelUC.StreamerID : null;
                isIndSource = true;
            }
            else
                streamID = QuoteGrid.StreamerID;

            // iMenuIndex stays -1 unless a site ID matches. iMenuCounter holds the index returned
            // by the most recent Add, so separators are counted too.
            int iMenuIndex = -1;
            int iMenuCounter = 0;

            try
            {
                if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine(String.Format("PortfolioWindow.PopulateSOURCES - STARTED. Symbol={0}, WinID={1}", StrSymbol, WinID));

                // Get sources for streaming real time quotes that are on the Portfolio Page		
                List<SiteSettingsGeneric> sites = MTSettings.CurrentApp.GetSiteList(StrmTypes.Portfolio);

                // Grab User settings - pinned
                List<SiteSettingsUser> siteSettings = MTSettings.Sites.Values.ToList();

                // Order the sources, pinned sources first, then by name
                List<SiteSettingsGeneric> sortedSites = sites.OrderByDescending(site => siteSettings.Exists(X => X.NodeID == site.ID && X.Pinned)).ThenBy(site => site.Name).ToList();

                // The sort above puts pinned sites first (true sorts ahead of false in descending
                // order), then orders by name within each group.
                cmb.Items.Clear();
                // lastName is seeded with the first name so that no separator goes before the
                // first item.
                string lastName = (sortedSites != null && sortedSites.Count > 0) ? sortedSites[0].Name : null;

                foreach (SiteSettingsGeneric site in sortedSites)
                {
                    // Names run in ascending order inside each group, so a drop in name can only
                    // happen where the pinned block gives way to the unpinned block. Pinned "Zeta"
                    // followed by unpinned "Alpha" gives Zeta, separator, Alpha. Pinned "Alpha"
                    // followed by unpinned "Beta" gives no separator.
                    if (lastName != null && site.Name.CompareTo(lastName) < 0)
                    { // add separator - no name for these
                        iMenuCounter = cmb.Items.Add(new RibbonLabel("---------------------------------"));
                    }
                    lastName = site.Name;
                    RibbonButton itm = new RibbonButton() { Name = site.ID, Text = site.Name, Tag = site };
                    iMenuCounter = cmb.Items.Add(itm);
                    // The index comes from Add's return value, so it stays correct after
                    // separators have shifted the positions.
                    if (site.ID == streamID) { iMenuIndex = iMenuCounter; }
                }

                // Find the right selected index
                if (iMenuIndex >= 0)
                    cmb.SelectedIndex = iMenuIndex;
                else
                    cmb.Text = null;

                // The resize grip shows only when there are more items than the drop-down can
                // display at once.
                cmb.GripHandleVisible = cmb.Items.Count > cmb.MaxDropDownItems;

            }
            catch (Exception ex)
            {
                // Any failure is reported to the user, and the finally block still logs
                // completion.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
            finally
            {
                if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine(String.Format("PortfolioWindow.PopulateSOURCES - FINISHED. Symbol={0}, WinID={1}", StrSymbol, WinID));
            }
        }

        /// <summary>
        /// Opens a symbol-entry popup near the selected row. The entered symbols are inserted into
        /// the portfolio in front of the item for the target row, or without a position when there
        /// is no usable row.
        /// </summary>
        private void AddSymbols(String initialText = null)
        {
            if (Portfolio == null)
                return;
            // Nothing happens when there is no portfolio or it does not accept additions.
            if (!Portfolio.CanAdd) return;

            // If right-click occurs off the rows, we should keep the last focused row when adding
            // However, in this case, the user gets the dialog, if this is executed post dialog close, the selected cell is "-1" and 
            // always inserts at the top. By capturing it here and referencing below, we get the actual index of item in mouse down of grid
            int custRowIndex = -1; 
            // A click off the rows within the time-to-live sets the target to the last row. If
            // that last row is a node (the grand total), the target steps back one. With rows 0..9
            // and a total at 9, the target is 8.
            if (DateTime.UtcNow < QuoteGrid.OffRowClickTTL)
            {
                // The index is captured here, before the popup opens, because the grid's current
                // row reads as -1 once the dialog has closed.
                custRowIndex = Grid.Rows.Count - 1;
                if (custRowIndex >= 0 && Grid.Rows[custRowIndex].IsNode)
                    custRowIndex--; // Grand total row at bottom - ignore it
                if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine(String.Format("PortfoliowWindow.AddSymbols OFF ROW CLICK handling: custRowIndex={0} Grid.Row={1}", custRowIndex, Grid.Row));
            }

            // The popup calls this with the entered text on the GUI thread. The bool argument is
            // ignored.
            Action<String, bool> action = delegate (String symbols, bool dummy) // runs on GUI thread
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(symbols))
                        return;
                    PortItem moveto = null;
                    // The target starts one row above the current grid row.
                    int moveidx = Grid.Row - 1;

                    if (custRowIndex > 0) // current row in grid NOT changed (right-click on an off cell) index
                    {
                        if (MTLogging.Level(GROUP_COUNTER_INC)) Trace.WriteLine(String.Format("PortfoliowWindow.AddSymbols OFF ROW CLICK handling: Using custRowIndex={0}", custRowIndex));
                        // The later of the current-row target and the captured off-row target is
                        // used.
                        moveidx = Math.Max(moveidx, custRowIndex);
                    }

                    // Without subtotals, targets 0 to 2 count as header rows or an empty grid,
                    // which means no position. On a custom row that is not a symbol row, the
                    // target becomes the node row of the row above it.
                    if (Grid.SubtotalPosition == SubtotalPositionEnum.None)
                    { // Not Total or No Rows
                        if (moveidx <= 2) // Header Rows and/or No Rows
                            moveidx = -1;
                        else if (!QuoteGrid.IsSymbolRow(Grid.Rows[moveidx]))
                        { // if we are on a custom IR or S row, try to insert the item before the custom row.  Else add the item after
                            moveidx = Grid.Rows[moveidx - 1].Node.Row.Index;
                        }
                    }
                    else // AboveTotals/BelowTotals
                        if (moveidx <= 0) // Header Rows and/or No Rows
                        moveidx = -1;
                    // Only a positive target yields a PortItem to insert in front of. Otherwise
                    // moveto stays null.
                    if (moveidx > 0)
                    {
                        QuoteRowManager qr = Grid.Rows[moveidx].UserData as QuoteRowManager;
                        moveto = qr.PortItemSymbol; //MoveTo before this
                    }
                    // The flag is set just before InsertSymbols, and the third argument to
                    // InsertSymbols is true.
                    QuoteGrid.RestoreSelectionAbsolute = true;
                    Portfolio.InsertSymbols(symbols, moveto, true);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                }
            };

            // With a selected row, the popup sits 20 px right of that row's SYMBOL cell and 120 px
            // above it. Otherwise it goes 30 px up and left of the window's centre. Either point
            // is converted from grid coordinates to screen coordinates.
            Point pt = Point.Empty;

            if (Grid.Row > 0)
            {
                var c = Grid.Cols["SYMBOL"];
                Rectangle rc = Grid.GetCellRect(Grid.Row, c.Index);
                pt.X = rc.X + rc.Width + 20;
                pt.Y = rc.Y - 120;
            }
            else
            {
                pt.X = (Width / 2) - 30;
                pt.Y = (Height / 2) - 30;
            }
            pt = Grid.PointToScreen(pt);

            // The entry field forces upper case and offers the option chain. OK is preselected,
            // LookupSource supplies symbol lookup, and the action delegate above receives the
            // result.
            TextEntrySelector.ShowCustText(
                target: this,
                initText: initialText,
                actionRExec: action,
                location: pt,
                ttTitle: "Add Symbols to Portfolio",
                ttText: String.Format("Enter one or more symbols to be added to the portfolio. Use <A href=\"HELP:symbology\">{0} Symbol Format</A>", "ChartPattern Trader"),
                lblText: "Symbols:",
                lblToolTip: null,
                charEntryWidth: "ABCDEFGHIJKLMNOPQRSTUVWZYZABCDEFGHIJKLMNOPQRSTUVWZYZABCDEFGHIJKLMNOPQRSTUVWZYZ",
                type: TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.ShowOptionChain,
                preSelectResult: DialogResult.OK,
                lookup: LookupSource,
                onClickImgHelp: false);
        }

        /// <summary>
        /// Deletes the selected grid symbols. Symbols that have alerts and would be left in no
        /// other portfolio are "orphans", and for those the user is asked whether to remove the
        /// alerts as well.
        /// </summary>
        private void DeleteSymbols()
        {
            List<String> selSyms = QuoteGrid.GetSelectedStringSymbols();
            List<String> orphans = new List<String>();

            // A symbol is an orphan only if it differs from the portfolio's ID, has an alert, and
            // no other portfolio holds it.
            foreach (var sym in selSyms)
            {
                // We only need to delete if this is the only portfolio with symbol and only given type
                if (Portfolio.PortID != sym && MTSettings.Alerts.HasSymbol(sym) 
                        && MTSettings.GetPortfoliosWithSymbol(sym, Portfolio.PortID).Count == 0)
                    orphans.Add(sym);
            }

            // result starts as No, so when there are no orphans the rows are deleted without any
            // prompt and no alerts are removed.
            DialogResult result = DialogResult.No;
            if (orphans.Count() > 0)
            {
                result = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this,
                    String.Format("{0} - Delete Symbol Alerts", "ChartPattern Trader"),
                    $"Of the symbols you are deleting, the following have alerts on them and will no longer be in any portfolio after being deleted. Do you want to delete the alerts on these symbols as well?\r\n\t{String.Join(", ", orphans)}",
                    null, null, null, null, null, null,
                    PRIRONOR.TaskDialog.eTaskDialogButtons.YesNoCancel,
                    PRIRONOR.TaskDialog.eSysIcons.Question,
                    PRIRONOR.TaskDialog.eSysIcons.Question
                    );
                // Cancel stops everything, including the row deletion. No deletes the rows but
                // keeps the alerts.
                if (result == DialogResult.Cancel)
                    return;
            }

            // Rows are deleted before orphan alerts are removed, so Yes performs both steps in
            // that order.
            QuoteGrid.Delete();

            if (result == DialogResult.Yes)
                MTSettings.Alerts.RemoveOrphanAlerts(orphans);
        }

        /// <summary>
        /// Asks for a file name with a save dialog, then writes the current column layout to it and
        /// adds the file to the recent column-layout list.
        /// </summary>
        private void SaveColLayout()
        {
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.DefaultExt = "layout";
                saveFileDialog1.AddExtension = true;
                saveFileDialog1.DefaultExt = "PortColLayout";
                saveFileDialog1.Filter = String.Format("Portfolio Column Layouts (*.{0})|*.{0}|All files (*.*)|*.*", "PortColLayout");
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = false;
                saveFileDialog1.OverwritePrompt = true;
                // The user save path is used as the starting folder only until some file dialog
                // has been completed once.
                if (MTSettings.FileDlgFirstTime)
                {
                    saveFileDialog1.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult result = DialogResult.Cancel;
                // All windows are disabled while the modal dialog is open. The finally block
                // re-enables them even if ShowDialog throws.
                RegWinManager.AllWindowsEnable(WinID, false);
                try
                {
                    BringToFrontSafe();
                    result = saveFileDialog1.ShowDialog();
                }
                finally
                {
                    RegWinManager.AllWindowsEnable(WinID, true);
                }
                if (result == DialogResult.OK)
                {
                    // The first-time flag is cleared only after an OK result, so a cancelled
                    // dialog keeps the default folder.
                    MTSettings.FileDlgFirstTime = false; // Don't show Windows File Dialog each time if the user has visited one
                    SaveColLayout(saveFileDialog1.FileName);

                    // Put it in our recent files
                    MTSettings.RecentFileAdd(MTSettings.RecentFileType.ColLayout, saveFileDialog1.FileName);
                }
            }
        }

        /// <summary>
        /// Writes the grid's current column view to FileName. A blank name does nothing.
        /// </summary>
        public void SaveColLayout(String FileName)
        {
            if (String.IsNullOrWhiteSpace(FileName))
                return;

            // SaveView runs first so that CurrentView reflects the grid's present layout before it
            // is serialized.
            QuoteGrid.SaveView();
            ColumnView cv = QuoteGrid.CurrentView;

            // Always encode in UTF8, not the system default code page
            String s = Serializer.Serialize(cv, false, false);
            MTFiles.SaveFileNoHeader(FileName, Encoding.UTF8.GetBytes(s), true, true);
        }

        /// <summary>
        /// Open-dialog counterpart of the layout save. It uses the same folder rule, window
        /// disabling and first-time flag, and adds the file to the recent list only when
        /// LoadColLayout returns true.
        /// </summary>
        private void LoadColLayout()
        {
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.AddExtension = true;
                openFileDialog1.DefaultExt = "PortColLayout";
                openFileDialog1.Filter = String.Format("Portfolio Column Layouts (*.{0})|*.{0}|All files (*.*)|*.*", "PortColLayout");
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = false;
                if (MTSettings.FileDlgFirstTime)
                {
                    openFileDialog1.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult result = DialogResult.Cancel;
                RegWinManager.AllWindowsEnable(WinID, false);
                try
                {
                    BringToFrontSafe();
                    result = openFileDialog1.ShowDialog();
                }
                finally
                {
                    RegWinManager.AllWindowsEnable(WinID, true);
                }
                if (result == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false; // Don't show Windows File Dialog each time if the user has visited one
                    if (LoadColLayout(openFileDialog1.FileName))
                    {
                        MTSettings.RecentFileAdd(MTSettings.RecentFileType.ColLayout, openFileDialog1.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the file deserializes to a non-null ColumnView and has been
        /// applied. A null result shows an error dialog and returns false. Exceptions are reported
        /// and also return false.
        /// </summary>
        private bool LoadColLayout(String FileName)
        {
            try
            {
                ColumnView cv = MTFiles.LoadObjectFile<ColumnView>(FileName);

                if (cv != null)
                {
                    // The restart flag is set before the new view is assigned to the grid.
                    QuoteGrid.ScanManagerRestartNeeded = true;
                    QuoteGrid.CurrentView = cv;

                    // On any kind of load, update profiles and recent views
                    OnLayoutLoaded();

                    return true;
                }
                else
                {
                    DialogResult dr = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null,
                       String.Format("{0} - Unable to load the Portfolio Column Layouts", "ChartPattern Trader"),
                       "The specified Column Layout could not be loaded",
                       String.Format("Unable to load the Portfolio Column Layout from file: \"{0}\"", FileName),
                       null, null, null, null, null,
                       PRIRONOR.TaskDialog.eTaskDialogButtons.Ok,
                       PRIRONOR.TaskDialog.eSysIcons.Error,
                       PRIRONOR.TaskDialog.eSysIcons.Information);
                }
            }
            catch (FileNotFoundException ex)
            {
                // A missing file, which can happen when a recent-file entry goes stale, is only
                // logged and is not shown to the user.
                MTErrorObj mtErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                    String.Format("Unable to load the Portfolio Column Layout file \"{0}\".  The file is no longer at the specified location.", FileName),
                    null, ex, null);
                MTError.AddError(mtErr);
            }
            catch (Exception ex)
            {
                // Any other failure is shown to the user, including the exception message.
                MTErrorObj mtErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
                    String.Format("Unable to load the Portfolio Column Layout file \"{0}\".  An error occurred: {1}", FileName, ex.Message),
                    null, ex, null);
                MTError.AddError(mtErr);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds a ribbon item list from the recent column-layout files. Each button carries its
        /// RecentFileItem in Tag for the click handler to use.
        /// </summary>
        private void PopulateRibColLayouts(RibbonItemCollection Items, EventHandler ClickHandler)
        {

            try
            {
                if (IsClosed || IsDisposed)
                    return;

                List<RecentFileItem> files = null;
                // load in the new items
                files = MTSettings.GetRecentFiles(MTSettings.RecentFileType.ColLayout);

                // Clear out any old items
                Items.Clear();

                foreach (RecentFileItem rfi in files)
                {
                    // The buttons cannot be selected as list items and cannot be added to the
                    // Quick Access Toolbar.
                    RibbonButton itm = new RibbonButton() { Name = rfi.NodeID, Text = rfi.Name, Tag = rfi, SelectableInListItem = false, CanBeAddedToQat = false };
                    // Subscribing the delegate's Invoke means the caller's handler runs with the
                    // ribbon button as the sender.
                    itm.Click += ClickHandler.Invoke;
                    Items.Add(itm);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }

        }

        /// <summary>
        /// Builds the HTML tooltips for the four font-size buttons, each showing the current size
        /// and any adjustment.
        /// </summary>
        private void UpdateFontTootips()
        {
            // Set the initial tooltip
            String szFS = QuoteGrid.CurrentFontSize.ToString("#0.##"); // Current size in points
            // The "#0.##" format keeps up to two decimals, so 9.5 gives "9.5" and 10 gives "10".
            // The adjustment uses an explicit sign, so +2 becomes " (+2)" and -1.5 becomes "
            // (-1.5)". It is left out entirely when the adjustment is zero.
            String szFSadj = null;
            if (QuoteGrid.FontSizeIncrease != 0.0F)
                szFSadj = " (" + QuoteGrid.FontSizeIncrease.ToString("+#0.##;-#0.##") + ")";

            // Build the tooltip string
            StringBuilder sb = new StringBuilder();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table>" +
                "<parm><hr noshade size=1 style='margin:2' color=#808080></parm>" +
                "<div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + szFS + szFSadj);
            sb.Append("</parm></div>" +
                "<parm></parm>" +
                "<table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = sb.ToString();

            // Build the decrease size tooltip
            sb.Clear();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table>" +
                "<parm><hr noshade size=1 style='margin:2' color=#808080></parm>" +
                "<div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + szFS + szFSadj);
            sb.Append("</parm></div>" +
                "<parm></parm>" +
                "<table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sb.ToString();

            // Without an index panel, the size line is skipped in both index tooltips, leaving the
            // grid values unused there.
            if (_indexPanelUC != null)
            {
                szFS = _indexPanelUC.CurrentFontSize.ToString("#0.##"); // Current size in points
                szFSadj = null;
                if (_indexPanelUC.FontSizeIncrease != 0.0F)
                    szFSadj = " (" + _indexPanelUC.FontSizeIncrease.ToString("+#0.##;-#0.##") + ")";
            }
            // Build the tooltip string
            sb.Clear();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Index Panel Font Size (CTRL+ALT+)</parm></b></td></tr></table>" +
                "<parm><hr noshade size=1 style='margin:2' color=#808080></parm>" +
                "<div style='margin:1 12'><parm>");
            if (_indexPanelUC != null)
                sb.Append("Current Font Size is " + szFS + szFSadj);
            sb.Append("</parm></div>" +
                "<parm></parm>" +
                "<table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtIndexFontGrow.ToolTip = sb.ToString();

            // Build the decrease size tooltip
            sb.Clear();
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Index Panel Font Size (CTRL+ALT-)</parm></b></td></tr></table>" +
                "<parm><hr noshade size=1 style='margin:2' color=#808080></parm>" +
                "<div style='margin:1 12'><parm>");
            if (_indexPanelUC != null)
                sb.Append("Current Font Size is " + szFS + szFSadj);
            sb.Append("</parm></div>" +
                "<parm></parm>" +
                "<table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtIndexFontShrink.ToolTip = sb.ToString();

        }

        #region ShareProvider
        /// <summary>
        /// Returns the flags indicating how this content can be shared to other formats
        /// </summary>
        public ShareFlags SupportedSharing { get { return (QuoteGrid.DisplayType == BaseQuoteGridDisplayType.Grid) ? (ShareFlags.All & ~ShareFlags.GoogleEarth) : ShareFlags.Image; } }

        /// <summary>
        /// Renders the window, with or without chrome as requested, and adds the configured image
        /// mark at the bottom-left unless the share omits marks.
        /// </summary>
        public Image GetShareImage(ShareAction shareParams)
        {
            return GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomLeft);
        }

        public string GetShareText(ShareAction shareParams)
        {
            // Copies the grid as text using the requested delimiter. The Classic flag and the
            // header option are passed through.
            return Grid.CopyText(shareParams.TextDelimiter, shareParams.Flags.HasFlag(ShareFlags.Classic), shareParams.IsSetTextHeaders);
        }

        public string ShareFileBaseName { get { return "Portfolio"; } }

        /// <summary>
        /// Null when no portfolio is loaded.
        /// </summary>
        public string ShareContentIdentifier { get { return Portfolio?.Name; } }

        public string ShareCaptionText { get { return SafeText; } }

        #endregion

        #region Portfolio Flip

        /// <summary>
        /// Sets up flip state: a link-color control bound to the ribbon color item and seeded with
        /// FlipColor, and a timer that starts disabled. SynchronizingObject makes Elapsed fire on
        /// this window's UI thread.
        /// </summary>
        private void PopulateFlipMenu()
        {

            FlipLinkObject = new MTLinkSymbolObject(ribFlipColor, false, false, false);
            FlipLinkObject.SetValue(FlipColor, true, true);
            FlipLinkObject.ValueChanged += new LinkColorChangedEventHandler(FlipColor_ValueChanged);

            FlipTimer = new System.Timers.Timer();
            FlipTimer.Enabled = false;
            FlipTimer.SynchronizingObject = this;
            FlipTimer.Elapsed += new System.Timers.ElapsedEventHandler(FlipTimer_Elapsed);
        }
        /// <summary>
        /// Toggling off stops the timer, restores the play icon, disposes the countdown image and
        /// shows "Start". Toggling on takes a snapshot of the portfolio symbols, starts from the
        /// first one and forces an immediate flip.
        /// </summary>
        private void ribFlip_PressedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!ribFlip.Pressed)
                {
                    FlipTimer.Stop();
		            ribFlip.SmallImage = global::PRIRONOR.Properties.Resources.dolphinplay;
                    if (FlipImage != null)
                    {
                        FlipImage.Dispose();
                        FlipImage = null;
                    }
                    ribFlip.Text = "Start";
                    return;
                }
                else
                {
                    if (!ribFlip.Pressed)
                        return;

                    FlipSymbols = Portfolio.GetSymbols();
                    FlipIndex = 0;

                    ribFlip.Text = "Stop";                    
                    // The timer fires every second and drives the countdown icon. The actual flip
                    // period is FlipSeconds, which FlipTimerTick checks.
                    FlipTimer.Interval = 1 * 1000.0;
                    FlipTimer.Enabled = true;
                    FlipTimerTick(true);
                }

            }
            catch (Exception ex)
            {
                // Errors during application shutdown are dropped. All other errors are logged.
                if (MTSettings.CurrentApp.InShutdown)
                    return;
                MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                if (!IsDisposed && !IsClosed)
                    action |= MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, action, null, null, ex);

            }
        }
        /// <summary>
        /// While flipping, and only when the flip color differs from the window's own link color, a
        /// clicked row moves the flip to that symbol and publishes it at once. Clicking a symbol
        /// that is not in the snapshot changes nothing.
        /// </summary>
        private void QuoteGrid_RowClicked(object sender, BaseQuoteGridUC.RowClickedEventArgs e)
        {
            base.UIPost(delegate (object a)
            {
                if (IsClosed || IsDisposed)
                    return;
                if (ribFlip.Pressed && FlipColor != SymbolLinkColor)
                {
                    for (int i = 0; i < FlipSymbols.Count; i++)
                    {
                        if (FlipSymbols[i].Symbol == e.Symbol)
                        {
                            FlipIndex = i;
                            FlipTimerTick(true);
                            break;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Refreshes the snapshot after the portfolio changes. The index points at the last
        /// published symbol if it is still present, otherwise at 0, so the next flip starts from
        /// there.
        /// </summary>
        private void FlipSymbolsChanged()
        {
            FlipSymbols = Portfolio.GetSymbols();
            FlipIndex = 0;
            for (int i=0; i < FlipSymbols.Count; i++)
            {
                if (FlipSymbols[i].Symbol == LastFlipSymbol)
                {
                    FlipIndex = i;
                    return;
                }
            }
        }
        /// <summary>
        /// Draws the countdown icon until FlipSeconds have passed, or until force is set. It then
        /// publishes the next eligible symbol to the FlipColor link group and restarts the
        /// countdown.
        /// </summary>
        private void FlipTimerTick(bool force)
        {
            try
            {
                // A near-zero tick count means FlipStart was never set. Backdating it by
                // FlipSeconds makes the first regular tick due at once.
                if (FlipStart.Ticks < 10000)
                    FlipStart = MTUtil.UtcNowSynced.AddSeconds(-FlipSeconds);

                // Elapsed whole seconds (ticks / 10,000,000). With FlipSeconds = 5 and 3 seconds
                // elapsed, the icon is drawn for 3 of 5 seconds and no symbol changes.
                int remsec;
                if (force)
                    remsec = 0;
                else
                    
                    remsec = Math.Abs(Convert.ToInt32((MTUtil.UtcNowSynced - FlipStart).Ticks / 10000000));

                if (remsec < FlipSeconds && !force)
                {
                    Image img = MTUtil.GetTimeToExpiration(16, 12, Color.FromArgb(38, 139, 237), FlipSeconds, remsec); // light blue
                    ribFlip.SmallImage = img;
                    if (FlipImage != null)
                    {
                        // The new image is placed on the button before the previous one is
                        // disposed, so the button never shows a disposed image.
                        FlipImage.Dispose();
                        FlipImage = null;
                    }
                    FlipImage = img;
                    return;
                }
                remsec = 0;
                int count = 0;
                // Walks forward from FlipIndex, wrapping to 0 at the end. count tracks the wraps,
                // and the loop stops on the second wrap, so a list with no eligible symbols still
                // ends. An empty list exits at once.
                while (true)
                {
                    if (count > 1 || FlipSymbols.Count == 0)
                    {
                        break;
                    }
                    if (FlipIndex > (FlipSymbols.Count - 1))
                    {
                        count += 1;
                        FlipIndex = 0;
                    }
                    PortItem p = FlipSymbols[FlipIndex];
                    // Cash items and separators are skipped, and so is any symbol with no row in
                    // the grid.
                    if (!p.IsCash && !p.IsDefaultSeparator && !p.IsSeparator)
                    {
                        if (QuoteGrid.FindNextSymbolRow(0, p.Symbol, true) != -1)
                        {
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(FlipColor, new MTSymbol(p.Symbol), "FLIPPER", 0);
                            LastFlipSymbol = p.Symbol;
                            // The index moves past the published symbol, so the next flip
                            // continues after it.
                            FlipIndex += 1;
                            break;
                        }
                    }
                    FlipIndex += 1;
                }
                // The countdown restarts from now, and the icon is drawn with zero seconds
                // elapsed.
                FlipStart = MTUtil.UtcNowSynced;
                Image img2 = MTUtil.GetTimeToExpiration(16, 12, Color.FromArgb(38, 139, 237), FlipSeconds, remsec); // light blue
                ribFlip.SmallImage = img2;
                if (FlipImage != null)
                {
                    FlipImage.Dispose();
                    FlipImage = null;
                }
                FlipImage = img2;

            }
            catch (Exception ex)
            {
                if (MTSettings.CurrentApp.InShutdown)
                    return;
                MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                if (!IsDisposed && !IsClosed)
                    action |= MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, action, null, null, ex);
            }
        }
        private void FlipTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the UI thread because of the timer's SynchronizingObject. It never forces,
            // so each call either advances the countdown or flips when due.
            FlipTimerTick(false);
        }

        private void ribFlipSeconds_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The value is applied only after PopulateFlipMenu has created the timer.
                // Convert.ToInt32 rounds a fractional value.
                if (FlipTimer != null)
                {
                    FlipSeconds = Convert.ToInt32(ribFlipSeconds.Value);
                }
            }
            catch (Exception ex)
            {
                if (MTSettings.CurrentApp.InShutdown)
                    return;
                MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                if (!IsDisposed && !IsClosed)
                    action |= MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, action, null, null, ex);
            }
        }

        protected void FlipColor_ValueChanged(object sender, LinkColorChangedArgs e)
        {
            // Takes effect on the next symbol published, because FlipTimerTick reads FlipColor
            // each time.
            FlipColor = e.NewValue;
        }
        #endregion

    }

}
