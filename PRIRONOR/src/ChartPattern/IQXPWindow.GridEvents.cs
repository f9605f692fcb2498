/*
 * Drives a quote window from settings events, streamed quotes, grid input and ribbon controls.
 * Settings changes rebuild the time converter, culture, formats and theme styles, then repopulate
 * the grid. Each streamed quote updates the matching record and classifies the trade as down, up
 * or mid against the previous bid and ask. It may queue a sound spaced by SoundDelay, feed the
 * ticks window and schedule a delayed redraw. Grid handlers share InMouseDown and MouseDownRow:
 * BeforeMouseDown sets them, MouseUp reads and resets them to decide on sorting or symbol linking.
 * Column reordering by drag goes through DDManager and GridDropHandler.
 */
namespace PRIRONOR.ChartPattern
{
    using C1.Win.C1Command;
    using C1.Win.C1FlexGrid;
    using C1.Win.C1Input;
    using C1.Win.C1Themes;
    using VisualStyle = C1.Win.C1Ribbon.VisualStyle;
    using PRIRONOR.RegWin;
    using PRIRONOR.Shared;
    using PRIRONOR.StoredData;
    using PRIRONOR.Threaded;
    using PRIRONOR.Trading;
    using PRIRONOR.Util;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using C1.C1Preview;
    using C1.Win.C1Ribbon;
    using C1.Win.C1SuperTooltip;
    using DynamicExpresso;
    using PRIRONOR.HelpProvider;
    using PRIRONOR.RScriptBase;
    using PRIRONOR.Streamer;
    using PRIRONOR.TaskDialog;
    using static PRIRONOR.Util.MTTranslate;

    using O = System.Object;
    using N = PRIRONOR.Streamer.Streamer;


    /// <summary>
    /// View MTData sources as quotes in a grid format.
    /// </summary>
    public partial class IQXPWindow : MTContentWindow, ISharableObject
    {
        /// <summary>
        /// When IQXPWindow is the active window, this gets or sets the main findow quote source.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ForceReconnect">if set to <c>true</c> [force reconnect].</param>
        public void SetQuotesActive(Boolean value, Boolean ForceReconnect = false)
        {
            // Skip if called before "QuotesActive" field is set.
            // (Check the value of the field instead of the new value to avoid stream loop)
            if (!ForceReconnect || !value)
                QuotesActive = value;
            else
                if (_quotesActive != value)
            {
                // A forced activation skips the QuotesActive setter. It writes the backing field
                // itself, subscribes with StreamSubscribe(true), then raises the change event. If
                // the field is already true, nothing more happens here.
                _quotesActive = true;

                StreamSubscribe(true);

                OnQuotesActiveChanged(EventArgs.Empty);
            }
        }

        #region Settings Events

        private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
        {
            // Replaces the converter with one for the current display time zone. Repopulating
            // afterwards shows existing rows in the new zone.
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            Populate(false);
        }

        private void MTSettings_GridSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            Populate(false);
        }

        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
            // The order matters: the culture is set first, so the formats are rebuilt for it
            // before the grid is repopulated with them.
            UIPost(state =>
            {
                SetCulture(MTSettings.AppCultureName, true);
                UpdateDisplayFormats();
                Populate(false);
            }, null, MTErrorObj.Actions.None);
        }

        protected override void OnVisualThemeChanged(VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);

            // Fade the font size buttons
            UpdateRibbonItems((theme, item) =>
            {
                // Only the grow and shrink font buttons get 0.99 from the first delegate. Every
                // other item, and every call to the second delegate, gets 0.
                if (item == ribBtFontGrow || item == ribBtFontShrink)
                    return 0.99;
                else
                    return 0d;
            }, (theme, item) => 0d);

            if (IsThemed)
            {
                Grid.Styles.Normal.BackColor = MTThemes.GetColor(Theme_Color.Background);
                Grid.Styles.Normal.ForeColor = MTThemes.GetColor(Theme_Color.Foreground);
                Grid.Styles.Alternate.BackColor = MTThemes.GetColor(Theme_Color.Background);
                Grid.Styles.Alternate.ForeColor = MTThemes.GetColor(Theme_Color.Foreground);
                Grid.Styles.EmptyArea.BackColor = MTThemes.GetColor(Theme_Color.Background);
                // Frozen cells copy the Highlight colours before the Highlight back colour is
                // faded below, so they keep the unfaded highlight.
                Grid.Styles.Frozen.ForeColor = Grid.Styles.Highlight.ForeColor;
                Grid.Styles.Frozen.BackColor = Grid.Styles.Highlight.BackColor;
                Grid.Styles.Highlight.BackColor = Grid.Styles.Highlight.BackColor.Fade(MTThemes.GetColor(Theme_Color.Background), 0.3);
            }
            else
            {
                // Without a theme, only the highlight is faded toward the background colour, with
                // factor 0.3.
                Grid.Styles.Highlight.BackColor = Grid.Styles.Highlight.BackColor.Fade(MTThemes.GetColor(Theme_Color.Background), 0.3);
            }

            // Runs in both branches. In the themed case it fades the border toward the background
            // just assigned to the Normal style.
            Grid.Styles.Normal.Border.Color = Grid.Styles.Normal.Border.Color.Fade(Grid.Styles.Normal.BackColor, 0.7);
        }

        private void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDisplayFormats();
        }

        protected virtual void MTSettings_WindowManagementChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(state =>
            {
                // Runs through UIPost. It does nothing once the window is closed or disposed, or
                // when the taskbar state already matches the setting.
                if (IsClosed || IsDisposed || MTShowInTaskbar == MTSettings.SeparateIconForTradingWindowsGET)
                    return;

                MTShowInTaskbar = MTSettings.SeparateIconForTradingWindowsGET;
            }, null, MTErrorObj.Actions.None);
        }

        #endregion

        #region Sounds

        /// <summary>
        /// Handles quote changes of the streamed symbols.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            {
                // Ticks are 100 ns, so 10000L * SoundDelay is SoundDelay in milliseconds. For
                // example, with SoundDelay 200 and more than 600 ms since the last quote,
                // SoundLastDT is cleared so the next sound is not queued behind an old one.
                if ((DateTime.UtcNow - LastQuoteChanged).Ticks > (3 * this.SoundDelay * 10000L))
                    SoundLastDT = default(DateTime);

                // Updated for every quote, including symbols not in Symbols, before any filtering.
                LastQuoteChanged = DateTime.UtcNow;

                try
                {
                    // Skip unapproved streamers: the stored data raises no approval notices
                    // (Approved/Approvable) of its own, so only quote changes come through here.
                    if (e as SymbolDataEventArgs is SymbolDataEventArgs ee && CurrentStreamer != null)
                    {
                        switch (ee.ChangeType)
                        {
                            case SymbolDataChangeType.Quote:

                                break;
                        }
                    }

                    var d = dataSource as SymbolData;
                    IQXPRec rec;

                    // Quotes for symbols without a record in Symbols are ignored.
                    if (Symbols.TryGetValue(d.Symbol, out rec))
                    {
                        IQXPInfo last = rec.LastInfo;
                        // lVol is the volume traded since the previous quote. For example,
                        // LastVolume 1,000 and Volume 1,250 give 250. When LastVolume is 0, as on
                        // a first quote, lVol is 0.
                        var lVol = rec.LastVolume == 0 ? 0 : d.Volume - rec.LastVolume;
                        rec.LastVolume = d.Volume;

                        // Only prints whose size reaches rec.dVol update the info, play a sound
                        // and redraw. In dollar mode, 250 shares at Last 50 give 12,500, which
                        // passes a dVol of 10,000. With lVol 0, the check passes only when dVol is
                        // 0 or less.
                        if ((!rec.DollarVolume && lVol >= rec.dVol) || (rec.DollarVolume && (lVol * d.Last) >= rec.dVol))
                        {
                            last.Change = d.Change;
                            last.ChangePT = d.ChangePercent;
                            last.High = d.High;
                            last.Low = d.Low;
                            last.Last = d.Last;
                            last.Bid = d.Bid;
                            last.Ask = d.Ask;
                            last.Timestamp = d.TimeStamp;
                            last.TotVolume = d.Volume;
                            last.LastVol = lVol;

                            DateTime curDateTime = DateTime.UtcNow;
                            // If the scheduled sound time has drifted more than 5 s ahead of now,
                            // it is pulled back to now. This caps how far queued sounds can lag
                            // the quotes.
                            if (SoundLastDT > curDateTime.AddSeconds(5))
                                SoundLastDT = curDateTime;

                            Sounds.SoundDelay = this.SoundDelay;

                            // Compares the trade price with the bid and ask of the previous quote,
                            // stored at the end of this method. At or below that bid counts as
                            // 'D'. At or above a positive ask counts as 'U'. Anything else counts
                            // as 'M'.
                            if (d.Last.LessOrEqualTo(rec.LastBid))
                            {
                                last.TickType = 'D';
                                rec.Bids++;
                                // A sound plays only when its flag is on and the name is neither
                                // "---NONE---" nor empty. The file is the name plus ".mp3" under
                                // IQXPSoundPath.
                                if (this.PlaySoundBid && this.sSoundBid != "---NONE---" && !string.IsNullOrEmpty(this.sSoundBid))
                                {
                                    string File = Path.Combine(IQXPSoundPath, this.sSoundBid + ".mp3");
                                    // Spaces sounds at least SoundDelay ms apart. For example,
                                    // with SoundDelay 200, a last sound at t and now at t+50 ms,
                                    // this sound is scheduled for t+200 ms.
                                    if (curDateTime.Ticks < (SoundLastDT.Ticks + (10000L * this.SoundDelay)))
                                        curDateTime = SoundLastDT.AddTicks(10000L * this.SoundDelay);

                                    // SoundLastDT takes the scheduled time, not the current time,
                                    // so a burst of ticks queues its sounds one delay apart.
                                    Sounds.PlayAndForget(File, this.SoundVolume, SOUND_EXPIRE_TTL, curDateTime);
                                    SoundLastDT = curDateTime;
                                }
                            }
                            else if (rec.LastAsk > 0 && d.Last.GreaterOrEqualTo(rec.LastAsk))
                            {
                                last.TickType = 'U';
                                rec.Asks++;
                                if (this.PlaySoundAsk && this.sSoundAsk != "---NONE---" && !string.IsNullOrEmpty(this.sSoundAsk))
                                {
                                    string File = Path.Combine(IQXPSoundPath, this.sSoundAsk + ".mp3");

                                    // Uses the same spacing rule as the bid branch.
                                    if (curDateTime.Ticks < (SoundLastDT.Ticks + (10000L * this.SoundDelay)))
                                        curDateTime = SoundLastDT.AddTicks(10000L * this.SoundDelay);

                                    Sounds.PlayAndForget(File, this.SoundVolume, SOUND_EXPIRE_TTL, curDateTime);
                                    SoundLastDT = curDateTime;
                                }
                            }
                            else
                            {
                                last.TickType = 'M';
                                rec.Mid++;
                                if (this.PlaySoundMid && this.sSoundMid != "---NONE---" && !string.IsNullOrEmpty(this.sSoundMid))
                                {
                                    string File = Path.Combine(IQXPSoundPath, this.sSoundMid + ".mp3");

                                    // Uses the same spacing rule as the bid branch.
                                    if (curDateTime.Ticks < (SoundLastDT.Ticks + (10000L * this.SoundDelay)))
                                        curDateTime = SoundLastDT.AddTicks(10000L * this.SoundDelay);

                                    Sounds.PlayAndForget(File, this.SoundVolume, SOUND_EXPIRE_TTL, curDateTime);
                                    SoundLastDT = curDateTime;
                                }
                            }

                            // Every accepted tick becomes the window's last symbol and info, and
                            // is also pushed to the ticks window.
                            last.Symbol = LastSymbol = d.Symbol;
                            LastSymbolInfo = last;

                            IQXPTicksWin.AddTick(last);

                            // Only the visible tab is redrawn, through its delayed updater rather
                            // than directly for each quote. Tab 0 flags the main bitmap and
                            // refreshes panLast; tab 1 invalidates the grid. Other tabs get no
                            // redraw here.
                            if (Tabs.SelectedIndex == 0)
                            {
                                DelayedScreenUpdate.ActionDelayedRestart(() =>
                                {
                                    NeedToRedrawMainBMP = true;
                                    panLast.Refresh();
                                    LEDUpdater.UpdateLED();
                                });
                            }
                            else if (Tabs.SelectedIndex == 1)
                            {
                                DelayedTableUpdate.ActionDelayedRestart(() =>
                                {
                                    Grid.Invalidate();
                                    LEDUpdater.UpdateLED();
                                });
                            }
                        }

                        // Bid and ask are stored for every quote of a known symbol, even filtered
                        // ones. The next classification then compares against the latest quote.
                        rec.LastBid = d.Bid;
                        rec.LastAsk = d.Ask;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at medium severity and are not shown to the user.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the list of active symbols.
        /// </summary>
        /// <returns></returns>
        public List<MTSymbol> GetMTSymbolList()
        {
            try
            {
                var list = new List<MTSymbol>();

                // Loop through the records and find active symbols
                var recs = Symbols.ValueList;

                foreach (var rec in recs)
                {
                    // Only records that are On and have a non-blank symbol are returned, with the
                    // symbol upper-cased.
                    if (rec.On && !string.IsNullOrWhiteSpace(rec.Symbol))
                    {
                        list.Add(new MTSymbol(rec.Symbol.ToUpper()));
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, $"IQXPWindow.GetMTSymbolList - ERROR: {ex.Message}", null, ex, "GRID");
            }
            // Reached only after an exception, so callers get null rather than an empty list.
            return null;
        }

        //
        // Column Popup Menu
        //
        // Creates a popup menu for the grid column headers with the sort options.
        public MTThemedContextMenu ColumnMenu
        {
            get
            {
                // The menu is built once. Its Opening handler rebuilds the items each time it
                // opens, so the first empty item only serves until the first PopulateColumnMenu
                // replaces it.
                if (_columnMenu == null)
                {
                    _columnMenu = new MTThemedContextMenu();
                    _columnMenu.Opening += delegate (object sender, CancelEventArgs e)
                    {
                        this.PopulateColumnMenu(this.ColumnMenu);
                    };
                    _columnMenu.Items.Add(new ToolStripMenuItem());
                }
                return _columnMenu.SkinIt();
            }
        }

        /// <summary>
        /// Handlers of the column menu items
        /// </summary>
        void PopulateColumnMenu(ContextMenuStrip menu)
        {
            try
            {
                Int32 colIndex = -1;
                C1.Win.C1FlexGrid.Column col = null;

                // The Tag holds the header column index that Grid_MouseClick stores before showing
                // the menu.
                if (menu.Tag is Int32) colIndex = (Int32)menu.Tag;

                if (colIndex >= 0)
                {
                    col = Grid.Cols[colIndex];
                }

                ToolStripMenuItem mnuCol = null;
                menu.Items.Clear();

                mnuCol = new ToolStripMenuItem(String.Format("Sort by \"{0}\"", (col.UserData as QuoteColumnManager).MTCol.FullName));
                mnuCol.Image = Properties.Resources.SortSmall;
                mnuCol.Click += delegate (Object sender, EventArgs e)
                {
                    OnSort(colIndex);
                };
                menu.Items.Add(mnuCol);
                // The sort item is disabled when the grid is already sorted by this column.
                mnuCol.Enabled = GetSortColumnIndex() != colIndex;

                mnuCol = new ToolStripMenuItem("Reverse Sort");
                mnuCol.Click += delegate (Object sender, EventArgs e)
                {
                    // Calls OnSort on the current sort column. If that leaves colDefSort as the
                    // sort column, it calls OnSort once more with the same index.
                    Int32 columnIndex = GetSortColumnIndex();
                    OnSort(columnIndex);
                    if (GetSortColumnIndex() == colDefSort.Index)
                        OnSort(columnIndex);
                };
                // Disabled while the default sort column is the sort column.
                mnuCol.Enabled = GetSortColumnIndex() != colDefSort.Index;
                menu.Items.Add(mnuCol);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex, null);
            }
        }

        /// <summary>
        /// Show the column selector window, centered around the given grid position
        /// </summary>
        public void ShowColumnChooser(Point? winLocation = null)
        {
            Point winPt = Point.Empty;

            if (!winLocation.HasValue)
            {
                // The default position is 50 px left of the cursor and 30 px below the grid's top,
                // in screen coordinates. For example, a cursor at (800,400) with the grid top at
                // screen Y 120 gives (750,150).
                winPt = Cursor.Position;
                winPt.X -= 50;
                winPt.Y = (30 + PointToScreen(Grid.Location).Y);
            }
            else
            {
                winPt = winLocation.Value;
            }

            ColumnSelector.ShowColumnSelector(this,
                "Select Quote Columns",
                winPt,
                Grid,
                allColumns,
                MTColumnListType.Quotes);
        }
        //
        //
        // ====================
        // Grid Event Handlers
        // ====================
        //
        //

        #region Event Handlers

        void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                case Keys.PageUp:
                case Keys.Up:
                case Keys.Down:
                    // Set the timer in order to delay the linking until the user is done scrolling.
                    if (LinkTimer == null)
                        LinkTimer = new System.Threading.Timer(LinkTimerCallback, null, LINK_DELAY, Timeout.Infinite);
                    else
                        LinkTimer.Change(LINK_DELAY, Timeout.Infinite);
                    break;
            }
        }

        void LinkTimerCallback(object state)
        {
            // Disables the timer until the next scrolling key restarts it. This callback runs on a
            // thread-pool thread, not the UI thread.
            LinkTimer?.Change(Timeout.Infinite, Timeout.Infinite);

            // Check if window in DockingTabWindow is closed (sometimes happens). Avoids Invoke To member failed exception on this LinkTimerCallback.
            if (IsClosed == true || !IsHandleCreated || IsDisposed == true)
                return;

            var selRow = Grid.Row;
            if (!IsLinkableRow(selRow))
                return;

            // The symbol comes from the row's UserData as an MTTradeLogRec. It becomes the active
            // symbol, and the link group is updated only when a link colour is set.
            var symbol = new MTSymbol((Grid.Rows[selRow].UserData as MTTradeLogRec).Symbol);
            ActiveWindowSymbol = symbol;

            if (this.SymbolLinkColor != MTLinkColor.None)
                Task.Factory.StartNew(() => MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, symbol)).LogExceptions();
        }

        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            // Pass the message to the D&D manager.
            DDManager.OnMouseUp(sender, e);

            try
            {
                Int32 r = Grid.MouseRow;
                Int32 c = Grid.MouseCol;

                // Do I Have a Mouse Cell?
                if (r < 0 || c < 0) return;

                // Do I have a Left Click?
                if (e.Button == MouseButtons.Left)
                {
                    // ...Sort By Column Header
                    if (InMouseDown && r == 0 && Grid.Rows.Fixed > 0 && c != -1)
                    {
                        // Sorting needs the press to have started in the header (InMouseDown) and
                        // the release to fall more than 2 px left of the column's right edge, away
                        // from the resize zone.
                        if (e.X < Grid.Cols[c].Right - 2)
                            OnSort(c);
                    }

                    // ...Link Symbol
                    else if (colSymbol != null && c == colSymbol.Index && SymbolLinkColor != MTLinkColor.None && r == MouseDownRow && IsLinkableRow(r))
                    {
                        // Linking needs a left release in the symbol column on the same row as the
                        // press, on a linkable row, with a link colour set.
                        MTSymbol symbol = new MTSymbol((Grid.Rows[r].UserData as MTTradeLogRec).Symbol);
                        Task.Factory.StartNew(() => MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, symbol)).LogExceptions();
                    }
                }
            }
            finally //Ensure these are always reset, so we don't double process any MouseUp's
            {
                // Reset even after an early return, so a later MouseUp never acts on a stale
                // press.
                InMouseDown = false;
                MouseDownRow = -1;
            }
        }

        private void Grid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            try
            {
                // Pass message to the D&D manager
                if (Grid.MouseRow < 0 || Grid.MouseCol < 0) return;

                // If we are clicking on the column header, it may be a drag
                if (Grid.MouseRow == 0)
                {
                    // Only header presses go to the drag manager, since only columns are dragged
                    // from here.
                    DDManager.OnGridBeforeMouseDown(sender, e);
                }

                // Sorting by clicking on cells
                if (e.Button == MouseButtons.Left)
                {
                    Int32 r = Grid.MouseRow;
                    Int32 c = Grid.MouseCol;
                    MouseDownRow = r;

                    // InMouseDown marks a header press clear of the 2 px resize edge. MouseUp
                    // checks it before sorting.
                    if (r == 0 && Grid.Rows.Fixed > 0 && e.X < Grid.Cols[c].Right - 2)
                    {
                        InMouseDown = true;
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // A right click outside the current selection moves the cursor row there. The
                    // scroll position is restored and updates are suspended, so the view does not
                    // jump.
                    Int32 row = Grid.HitTest(e.X, e.Y).Row;
                    // Set the selected row if it is in the data rows (not header) and is not selected
                    if (Grid.IsSelectionValid == false || row < Grid.Selection.TopRow || row > Grid.Selection.BottomRow)
                    {
                        Grid.BeginUpdate();
                        Point scrollPos = Grid.ScrollPosition;

                        Grid.Row = row;
                        Grid.ScrollPosition = scrollPos;

                        Grid.EndUpdate();
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void Grid_MouseClick(object sender, MouseEventArgs e)
        {
            HitTestInfo ht = Grid.HitTest(e.Location);

            // Do not do anything if clicking outside the rows or columns
            if (ht.Row < 0 || ht.Column < 0)
                return;

            // Ignore left clicks
            if (e.Button == MouseButtons.Left)
            {
            }
            // Clicking the column header will bring the Column Menu
            else if (ht.Type == HitTestTypeEnum.ColumnHeader)
            {
                // Right or other non-left clicks on a header open the column menu with the clicked
                // column in Tag. Left clicks are left to MouseUp for sorting.
                ColumnMenu.Tag = ht.Column;
                ColumnMenu.Show(Grid.PointToScreen(e.Location));
            }
            // Otherwise show the main popup menu
            else if (MainPopupMenu != null)
            {
                MainPopupMenu.Show(Grid, e.Location);
            }
        }


        /// <summary>
        /// Handles the grid mouse enter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Grid_MouseEnter(object sender, System.EventArgs e)
        {
            // Ignored until the window is loaded and while a layout reload is running.
            if (!this.IsLoaded || MTSettings.CurrentApp.InLayoutReload)
                return;

            UpdateLinkCursor();

            DDManager.OnGridMouseEnter(sender, e);
        }

        /// <summary>
        /// Handles the grid mouse move.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsLoaded || MTSettings.CurrentApp.InLayoutReload)
                return;

            UpdateLinkCursor();

            // When the drag manager reports true, InMouseDown is cleared so the MouseUp that
            // follows does not sort.
            if (DDManager.OnGridMouseMove(sender, e))
                InMouseDown = false;

            HitTestInfo ht = Grid.HitTest();
        }

        private void Grid_MouseLeave(object sender, EventArgs e)
        {
            // Restores the normal cursor that UpdateLinkCursor may have changed.
            AdvancedCursor = defaultCursor;
        }

        /// <summary>
        /// Sets the external drop row range.
        /// </summary>
        private void SetExternalDropRowRange()
        {
            // External drops may land anywhere from the first data row to the last row.
            DDManager.MinDropRow = 1;                       // Can drop below the headers
            DDManager.MaxDropRow = Grid.Rows.Count - 1;     // Can drop into the bottom of the grid
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            // Only data without the separator format gets the external drop range.
            if (!e.Data.GetDataPresent("PRIRONOR.QuoteGridQuoteGridSeparator"))
                SetExternalDropRowRange();

            DDManager.OnGridDragEnter(sender, e);
        }
        /// <summary>
        /// Forwards the leave to the drag manager.
        /// </summary>
        private void Grid_DragLeave(object sender, EventArgs e)
        {
            DDManager.OnGridDragLeave(sender, e);
            HitTestInfo ht = Grid.HitTest();
        }
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            DDManager.OnDragOver(sender, e);
        }

        private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DDManager.OnGiveFeedback(sender, e);
        }

        private void Grid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            // If dragging, do not allow any selection changes
            if (DDManager != null && DDManager.OnGridBeforeSelChange(sender, e))
                return;
        }

        /// <summary>
        /// GridDropHandler is passed as the callback that performs the drop.
        /// </summary>
        private void Grid_DragDrop(object sender, DragEventArgs e)
        {
            DDManager.OnGridDragDrop(sender, e, GridDropHandler);
        }

        // The drag-drop manager calls this when the drag is complete

        private bool GridDropHandler(C1.Win.C1FlexGrid.C1FlexGrid gridTarget, DragEventArgs e, String DataType, int target)
        {
            // Only move Quote Columns within one window
            if (DDManager.DragSource == gridTarget)
            {
                // Drops are accepted only from this same grid and only for the quote column
                // format. Every other type returns false.
                switch (DataType)
                {
                    case "PRIRONOR.QuoteGridColumn":
                        {
                            var data = e.Data.GetData("PRIRONOR.QuoteGridColumn");
                            if (data is QuoteColumnManager)
                            {
                                QuoteColumnManager c = (QuoteColumnManager)data;
                                // Moving right lowers the target by one, because taking the source
                                // out shifts later columns left. For example, with 6 columns,
                                // moving column 1 to target 4 calls Move(3). Targets past the end
                                // become the last column.
                                int colFrom = c.ParentColumn.Index;
                                if (colFrom >= 0)
                                {
                                    if (target > gridTarget.Cols.Count - 1)
                                    {
                                        target = gridTarget.Cols.Count - 1;
                                    }
                                    else
                                    {
                                        if (colFrom < target) target--;
                                    }
                                    gridTarget.Cols[colFrom].Move(target);
                                }

                                // Save the columns
                                SaveView();
                            }
                        }
                        break;

                    default:
                        return false;
                }
                // Returns true for a quote column drop even when the data is not a
                // QuoteColumnManager. In that case nothing is moved or saved.
                return true;
            }
            return false;
        }

        private void Grid_BeforeSort(object sender, SortColEventArgs e)
        {
            // The grid's built-in sort is cancelled, and every header sort goes through OnSort.
            e.Cancel = true;
            e.Handled = true;
            OnSort(e.Col);
        }

        private void Grid_AfterSort(object sender, C1.Win.C1FlexGrid.SortColEventArgs e)
        {
            // Stores the sort column name and only the Ascending/Descending bits of its flags, or
            // null and 0 when the grid is unsorted.
            _currentView.SortColumn = Grid.SortColumn == null ? null : Grid.SortColumn.Name;
            _currentView.SortOrder = Grid.SortColumn == null ? 0 : (Grid.SortColumn.Sort & (SortFlags.Ascending | SortFlags.Descending));

            Trace.WriteLineIf((MTLogging.Level(LogLevels.Detailed)), string.Format("AFTER SORT {0}, {1} | {2}, {3} ", e.Col, e.Order, _currentView.SortColumn, _currentView.SortOrder));
        }

        private void Grid_AfterResizeColumn(object sender, RowColEventArgs e)
        {
            // Cleared so the mouse release that ends a resize is not taken as a header sort click.
            InMouseDown = false;

            // DEBUG
            if (MTLogging.Level(10))
                Debug.WriteLine($"IQXPWindow.AfterResizeColumn {e.Col}", "~INF~");

            // The view is saved before the width is raised to MIN_COL_WIDTH below. Only visible
            // columns are raised.
            SaveView();

            if (Grid.Cols[e.Col].Width < MTSettings.MIN_COL_WIDTH && Grid.Cols[e.Col].Visible)
                Grid.Cols[e.Col].Width = MTSettings.MIN_COL_WIDTH;

            AutoResizeAllColumns(e.Col);

            // Save col width
            UpdateColumnText(Grid.Cols[e.Col]);
        }

        #endregion
        #region MTGrid Events

        private void Grid_Resize(object sender, EventArgs e)
        {
        }
        #endregion

        #region Ribbon Events

        /// <summary>
        /// Pressing START with no StreamerID un-presses the toggle and shows a dialog instead of
        /// connecting.
        /// </summary>
        private void ribToggleStart_Click(object sender, EventArgs e)
        {
            if (ribToggleStart.Pressed && string.IsNullOrWhiteSpace(StreamerID))
            {
                ribToggleStart.Pressed = false;
                string sMainText = string.Format("No Data Soure selected.");
                string sContent = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the IQXP Window ribbon toolbar, then try clicking START again");
                TaskDialog.ShowTaskDialogBox(null, string.Format("IQXP Window - no source - {0}", "ChartPattern Trader"), sMainText, sContent, Buttons: eTaskDialogButtons.OK, MainIcon: eSysIcons.Information);
            }
            else
            {
                if (ribToggleStart.Pressed)
                {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
                }
                else
                {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START", true);
                }

                // Pressing forces a reconnect through SetQuotesActive. Releasing sets QuotesActive
                // to false through the property.
                SetQuotesActive(ribToggleStart.Pressed, true);
            }
        }

        private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = ribCmbSource;
            var index = cmb.SelectedIndex;

            // Changes made while IgnoreCMBChange is set, and an empty selection, are ignored.
            if (IgnoreCMBChange || index < 0)
                return;

            var item = cmb.Items[index];
            var rec = item.Tag as SiteSettingsGeneric;

            // Skip if no change found
            if (rec == null || rec.ID == this.StreamerID)
                return;

            if (MTLogging.Level(10))
                System.Diagnostics.Trace.WriteLine($"IQXPWindow - ribCmbSource_SelectedIndexChanged Changing StreamerID from {StreamerID} to {rec.ID}");

            // Update stream IDs
            this.StreamerID = rec.ID;
            // Also remembered in settings as the last L1 source ID.
            MTSettings.LastL1SourceID = rec.ID;
        }
        #endregion
    }
}
