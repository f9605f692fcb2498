/*
 * Builds the News window's context menus and runs their actions on the headline grid. These
 * actions open selected headlines in a browser, mark them read or unread, erase old news, copy
 * cells to the clipboard and select all. The file also manages the grid's columns: it adds or
 * shows, hides, sizes and captions them, and sorts rows through a custom comparer that falls back
 * to the grid's own sort. Most actions read the grid's current selection and resolve each row to a
 * NewsItem through GetNewsItem. Work that may run off the UI thread is sent back through Invoke or
 * done under the grid's cell-update lock. The last region sets the news-age bulb image on a symbol
 * grid row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Ribbon;

using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.Config;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        #region ContextMenu

        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            // The base menu items come first, so the separator and Select All entry always sit at
            // the bottom of the menu.
            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
            menu.Items.Add(new ToolStripSeparator());

            var itm = new ToolStripMenuItem
            {
                Text = MTTranslate.Main.GetMiscString("SELECTALL", "Select All"),
                Name = "Select All",
                Tag = MTShortcuts.Action.Reserved_EditSelectAll
            };
            SetToolStripMenuItemShortcut(itm, MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
            // Select All is enabled only when the grid holds at least one data row below the fixed
            // header rows.
            itm.Enabled = HeadlineGrid.Rows.Count > HeadlineGrid.Rows.Fixed;
            itm.Click += (sender, e) => HeadlinesSelectAll();
            menu.Items.Add(itm);
        }

        private void HeadlineMenu_Click_SeparateBrowser()
        {
            FormWaitCursor = true;
            try
            {
                var sel = HeadlineGrid.Selection;
                var rowsToOpen = sel.BottomRow - sel.TopRow + 1;
                // Selections of more than 40 rows are dropped without any message, and nothing
                // opens. Selections of 6 to 40 rows go through a confirmation dialog first.
                if (rowsToOpen > 40) return;
                if (rowsToOpen > 5)
                {
                    var res = DialogResult.Yes;
                    var msg = string.Format(MTTranslate.Main.GetMiscString("CONFIRMOPENMANYNEWS", "Are you sure you want to open {0} News Items at the same time in a separate browser?"), rowsToOpen);
                    res = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null, MTTranslate.Main.GetMiscString("OPENNEWSITEMS", "Open News Items"), msg);
                    if (res != DialogResult.Yes) return;
                }

                for (int row = sel.TopRow; row <= sel.BottomRow; row++)
                {
                    var newsItem = GetNewsItem(row, true);
                    if (newsItem == null) continue;
                    if (string.IsNullOrWhiteSpace(newsItem.URL)) continue;
                    // A URL containing "::" is not a plain web address, so it goes to OpenNewsCust
                    // instead of the external browser. OpenNewsCust then handles the read state
                    // itself.
                    if (newsItem.URL.Contains("::"))
                    {
                        OpenNewsCust(newsItem, true);
                        continue;
                    }
                    // The item and the grid row are marked read before the URL opens, so the row
                    // shows as read straight away.
                    newsItem.IsRead = true;
                    SetRowRead(row, true);
                    OpenExternalURL(newsItem.URL);
                }

            }
            finally
            {
                FormWaitCursor = false;
            }
        }

        private async void HeadlineMenu_Click_MarkRead(bool value)
        {
            await MarkRead(value);

        }

        private async Task MarkRead(bool value)
        {
            // Takes the overlap of the rows on screen and the selection. For example, with one
            // fixed row, rows 10 to 40 visible and a selection of 5 to 100, rows 10 to 40 are
            // updated here at once on the UI thread.
            var topVisibleRow = Math.Max(HeadlineGrid.Rows.Fixed, HeadlineGrid.TopRow);
            topVisibleRow = Math.Max(topVisibleRow, HeadlineGrid.Selection.TopRow);
            var bottomVisibleRow = Math.Min(HeadlineGrid.Rows.Count - 1, HeadlineGrid.BottomRow);
            bottomVisibleRow = Math.Min(bottomVisibleRow, HeadlineGrid.Selection.BottomRow);
            if (topVisibleRow <= bottomVisibleRow)
            {
                for (int row = topVisibleRow; row <= bottomVisibleRow; row++)
                {
                    var newsItem = GetNewsItem(row, true);
                    if (newsItem == null) continue;
                    newsItem.IsRead = value;
                    SetRowRead(row, value);
                }
            }

            // Each IsClosed check stops the rest of the work once the window has closed during the
            // update.
            if (IsClosed) return;
            const int BATCH_SIZE = 500;
            List<NewsItem> itemList = new List<NewsItem>();

            // Gathers the NewsItems of a row range into itemList. It is called below only for the
            // selected rows that lie off screen.
            Action<int, int> code = async (topRow, bottomRow) =>
            {
                for (int row = topRow; row <= bottomRow; row++)
                {
                    var newsItem = GetNewsItem(row, true);
                    if (newsItem == null) continue;
                    itemList.Add(newsItem);
                }
            };

            // Picks up the selected rows above the visible block. In the example above, these are
            // rows 5 to 9.
            if (topVisibleRow > HeadlineGrid.Selection.TopRow)
            {
                var top = HeadlineGrid.Selection.TopRow;
                var bottom = Math.Min(topVisibleRow - 1, HeadlineGrid.Selection.BottomRow);
                code(top, bottom);
            }
            if (IsClosed) return;

            // Picks up the selected rows below the visible block. In the example above, these are
            // rows 41 to 100.
            if (bottomVisibleRow < HeadlineGrid.Selection.BottomRow)
            {
                var top = Math.Max(bottomVisibleRow + 1, HeadlineGrid.Selection.TopRow);
                var bottom = HeadlineGrid.Selection.BottomRow;
                code(top, bottom);
            }
            if (IsClosed) return;

            // Off-screen items are updated on a background task, which keeps the UI responsive on
            // large selections. Their grid rows are not redrawn here. Errors are caught and
            // logged, not shown to the user.
            var task = Task.Factory.StartNew((() =>
            {
                var batchCount = 0;
                try
                {
                    foreach (var item in itemList)
                    {
                        item.IsRead = value;
                        batchCount++;
                        // When batchCount reaches BATCH_SIZE, the loop checks whether the window
                        // has closed and then pauses for 10 ms.
                        if (batchCount == BATCH_SIZE)
                        {
                            if (IsClosed) return;
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception e)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, null);
                    MTError.AddError(err);
                }
            })).LogExceptions();
            // ConfigureAwait(false) means any code after this await does not resume on the UI
            // thread.
            await task.ConfigureAwait(false);
        }

        private void HeadlineMenu_Click_EraseOld(DateTime minDate)
        {
            var res = DialogResult.Yes;
            // Holding Shift on its own skips the confirmation. Any other modifier combination,
            // such as Ctrl+Shift, still shows the dialog.
            var shiftKeyDown = (Control.ModifierKeys == Keys.Shift);
            if (shiftKeyDown == false)
            {
                // minDate is in UTC and is turned into local time only to display it in the
                // prompt. The UTC value is what gets passed on to the cleanup.
                string date = TimeConvert.UTCToLocal(minDate,ref TimeConvertIndex).ToString(MTSettings.DateTimeFormat);
                var msg = string.Format(MTTranslate.Main.GetMiscString("CONFIRMERASEOLDNEWS", "Do you want to erase all news older than {0} ?"), date);
                res = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null, MTTranslate.Main.GetMiscString("ERASEOLDNEWSCAP", "Erase Older News Headlines") + string.Format(" - {0}", "ChartPattern Trader"), msg);
            }
            if (res != DialogResult.Yes) return;

            FormWaitCursor = true;
            try
            {
                // Removes the old items from the shared news store, then rebuilds the headline
                // grid so that it no longer shows them.
                MTSettings.CurrentApp.SNEWS.CleanOldNewsItems(minDate);
                PopulateHeadlines();
            }
            finally
            {
                FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Copies one line per selected headline. A null colID copies a tab-separated row of all
        /// six fields, and a column ID copies only that column.
        /// </summary>
        protected void Copy(string colID = null)
        {
            FormWaitCursor = true;
            StringBuilder sb = new StringBuilder();
            try
            {
                var sel = HeadlineGrid.Selection;
                for (int row = sel.TopRow; row <= sel.BottomRow; row++)
                {
                    var newsItem = GetNewsItem(row, true);
                    if (newsItem == null) continue;
                    // ignoreCustURL is true here, so custom "::" URLs come back null and are left
                    // out. Blank cells are skipped, so no empty lines are added.
                    String cell = GetCell(newsItem, colID, true);
                    if (!String.IsNullOrWhiteSpace(cell))
                        sb.AppendLine(cell);
                }
                System.Windows.Forms.Clipboard.Clear();

                // For the symbols column, the text is split into separate symbols, sorted and
                // joined with CRLF, giving one symbol per line.
                if (colID == "SYMBOLS")
                {
                    List<string> res = sb.ToString().ParseSymbolsToArray().ToList();
                    res.Sort();
                    var str = string.Join("\r\n", res);
                    System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.Text, str);
                }
                else System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.Text, sb.ToString());

                var check = System.Windows.Forms.Clipboard.GetText();
            }
            catch (Exception e)
            {
                MTErrorObj.ErrorTypes type;
                MTErrorObj.Severities severity;
                MTErrorObj.Actions action;
                string info;

                type = MTErrorObj.ErrorTypes.Error;
                severity = MTErrorObj.Severities.Medium;
                action = MTErrorObj.Actions.ShowToUser;
                // The text gathered so far is attached to the error, so a failed clipboard call
                // can be traced to what was being copied.
                info = string.Format("COPY String: {0}", sb.ToString());

                MTError.AddError(type, severity, action, null, null, e, info);
            }
            finally
            {
                FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Returns the text of one column for an item, formatted as it would be copied. Time
        /// columns are turned from UTC into local time using each column's DisplayFormat.
        /// </summary>
        private string GetCell(NewsItem item, string colID = null, bool ignoreCustURL = false)
        {
            if (item == null) return null;
            StringBuilder sb = new StringBuilder();
            try
            {
                switch (colID)
                {
                    case "TIMESTAMP":
                        return TimeConvert.UTCToLocal(item.TimeStamp, ref TimeConvertIndex).ToString(allColumns["TIMESTAMP"].DisplayFormat);
                    case "HEADLINE":
                        return item.Title;
                    case "SOURCE":
                        return item.Source;
                    case "SYMBOLS":
                        return item.SymbolsDisplay;
                    case "RECEIVED":
                        return TimeConvert.UTCToLocal(item.Fetched, ref TimeConvertIndex).ToString(allColumns["RECEIVED"].DisplayFormat);
                    case "URL":
                        if (!string.IsNullOrWhiteSpace(item.URL))
                        {
                            // A URL is returned unless ignoreCustURL is set and the URL contains
                            // "::". In that case control breaks out of the switch and the method
                            // returns null.
                            if (!ignoreCustURL || !item.URL.Contains("::"))
                                return item.URL;
                        }
                        break;
                    default:
                        // Any colID not matched above, including null, produces the full row:
                        // timestamp, title, source, symbols, received time and URL, separated by
                        // tabs.
                        return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", TimeConvert.UTCToLocal(item.TimeStamp, ref TimeConvertIndex).ToString(allColumns["TIMESTAMP"].DisplayFormat), item.Title, item.Source, item.SymbolsDisplay, TimeConvert.UTCToLocal(item.Fetched, ref TimeConvertIndex).ToString(allColumns["RECEIVED"].DisplayFormat), item.URL);
                }
            }
            catch (Exception e)
            {
                MTErrorObj.ErrorTypes type;
                MTErrorObj.Severities severity;
                MTErrorObj.Actions action;
                string info;

                type = MTErrorObj.ErrorTypes.Error;
                severity = MTErrorObj.Severities.Medium;
                action = MTErrorObj.Actions.ShowToUser;
                info = string.Format("_copyCell String: {0}", sb.ToString());

                MTError.AddError(type, severity, action, null, null, e, info);
            }
            return null;
        }

        protected void HeadlinesSelectAll()
        {
            // The grid has no data rows, so there is nothing to select. The clamps below therefore
            // only see a grid with data rows.
            if (HeadlineGrid.Rows.Count <= HeadlineGrid.Rows.Fixed) return;
            var firstRow = HeadlineGrid.Rows.Fixed;
            var lastRow = HeadlineGrid.Rows.Count - 1;

            firstRow = Math.Min(firstRow, HeadlineGrid.Rows.Count - 1);
            lastRow = Math.Max(lastRow, HeadlineGrid.Rows.Fixed);
            // Setting Row and then RowSel selects everything from the first data row to the last
            // row.
            HeadlineGrid.Row = firstRow;
            HeadlineGrid.RowSel = lastRow;
        }

        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            switch (menuAction)
            {
                // Copy and Paste go to the base handler only when _prepareShare succeeds.
                // Otherwise the action reports false, meaning it was not handled.
                case MTShortcuts.Action.Reserved_EditCopy:
                case MTShortcuts.Action.Reserved_EditPaste:
                    var share = _prepareShare();
                    if (!share) return false;
                    return base.MainAction(menuAction, Symbols);
                case MTShortcuts.Action.Reserved_EditSelectAll:
                    HeadlinesSelectAll();
                    return true;
            }
            return base.MainAction(menuAction, Symbols);
        }
        #endregion

        #region Grid Columns
        /// <summary>
        /// Rebuilds the column header menu for the column whose index is stored in menu.Tag. Any
        /// exception while building it is reported to the user, not thrown.
        /// </summary>
        private void PopulateColumnMenu(System.Windows.Forms.ContextMenuStrip menu)
        {
            try
            {
                int colIndex = -1;
                Column col = null;
                ToolStripMenuItem itm = null;
                if (menu.Tag is int) colIndex = (int)menu.Tag;
                if (colIndex >= 0)
                {
                    col = HeadlineGrid.Cols[colIndex];
                }

                menu.Items.Clear();
                itm = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("COLUMNCHOOSER", "Column Chooser"));
                itm.Image = Properties.Resources.ColumnsSmall;
                itm.Click += (sender, e) =>
                {
                    ShowColumnChooser();
                };
                menu.Items.Add(itm);

                // The Remove item's caption uses the full name held by the column's
                // QuoteColumnManager.
                itm = new ToolStripMenuItem(string.Format(MTTranslate.Main.GetMiscString("REMOVECOLUMNX", "Remove Column \"{0}\""), (col.UserData as QuoteColumnManager).MTCol.FullName));
                itm.Click += (sender, e) =>
                {
                    RemoveColumn(colIndex);
                };
                menu.Items.Add(itm);
                menu.Items.Add(new ToolStripSeparator());

                itm = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("SIZECOLTOFIT", "Size This Column to Fit"));
                itm.Click += (sender, e) =>
                {
                    ResizeColumn(colIndex);
                    // After the clicked column is fitted, ResizeHeadlineGrid(-1) is called to
                    // re-lay out the grid's columns.
                    ResizeHeadlineGrid(-1);
                };
                itm.Enabled = col.AllowResizing;
                menu.Items.Add(itm);

            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e);
            }
        }

        /// <summary>
        /// Picks the longest caption that fits the column's current width, measured in the
        /// fixed-row font. It tries FullName, then ShortName, then ShortestName. For example, in a
        /// 55 px column where FullName measures 80 px and ShortName 40 px, the caption becomes
        /// ShortName.
        /// </summary>
        public void UpdateColumnText(Column col)
        {
            if (col.UserData is QuoteColumnManager)
            {
                var targetWidth = col.Width;
                float cWidth = 0;

                var colMgr = col.UserData as QuoteColumnManager;
                Font f = HeadlineGrid.Styles.Fixed.GetFont();

                cWidth = colMgr.MTCol.FullName.Measure(f).Width;
                if (cWidth <= targetWidth)
                {
                    col.Caption = colMgr.MTCol.FullName;
                    return;
                }

                cWidth = colMgr.MTCol.ShortName.Measure(f).Width;
                if (cWidth <= targetWidth)
                {
                    col.Caption = colMgr.MTCol.ShortName;
                    return;
                }
                // ShortestName is used without measuring, so it is the caption whenever the two
                // longer names do not fit.
                col.Caption = colMgr.MTCol.ShortestName;
            }
        }
        /// <summary>
        /// Applies a saved view column. The base settings from allColumns go on first, then the
        /// view's width and visibility. The caption is refreshed last because the width may have
        /// changed. Returns false when allColumns has no entry for the ID.
        /// </summary>
        private bool ConfigureColumn(Column col, ColParams viewColumn)
        {
            MTColumn colSettings = allColumns[viewColumn.ID];
            if (colSettings == null) return false;

            ConfigureColumn(col, colSettings);
            col.Width = viewColumn.Width;
            col.Visible = viewColumn.Visible;
            UpdateColumnText(col);

            return true;
        }

        private bool ConfigureColumn(ColParams viewColumn)
        {
            Column col = HeadlineGrid.Cols[viewColumn.ID];
            return ConfigureColumn(col, viewColumn);
        }

        /// <summary>
        /// Resets a grid column to the defaults for an MTColumn: 55 px, visible, resizable,
        /// sortable and read-only. It also attaches a new QuoteColumnManager and marks the
        /// definition as having an instance.
        /// </summary>
        private bool ConfigureColumn(Column col, MTColumn colSettings)
        {
            colSettings.InstanceExists = true;
            col.Caption = colSettings.FullName;
            col.Name = colSettings.ColumnID;
            col.Width = 55;
            col.Visible = true;
            col.AllowResizing = true;
            col.AllowSorting = true;
            col.AllowEditing = false;
            col.UserData = new QuoteColumnManager(col, colSettings);
            UpdateColumnText(col);

            return true;
        }

        private bool InsertColumn(MTColumn colSettings, int target)
        {
            // A column that is already visible is not added twice, except for SEPARATOR. Targets
            // inside the fixed columns are refused.
            if (colSettings.ColumnID != "SEPARATOR" && HeadlineGrid.Cols.Contains(colSettings.ColumnID) && HeadlineGrid.Cols[colSettings.ColumnID].Visible)
            {
                return false;
            }
            else if (target < HeadlineGrid.Cols.Fixed) return false;
            if (target > HeadlineGrid.Cols.Count) target = HeadlineGrid.Cols.Count;
            if (HeadlineGrid.Cols.Contains(colSettings.ColumnID))
            {
                Column col = HeadlineGrid.Cols[colSettings.ColumnID];
                col.Visible = true;

                // Moving a hidden column that already exists: a target at or past the end is
                // clamped to the last index. When the column sits left of the target, the target
                // drops by one, because taking the column out shifts later columns left. For
                // example, with 6 columns, moving column 2 to target 5 moves it to 4.
                if (target > HeadlineGrid.Cols.Count - 1)
                {
                    target = HeadlineGrid.Cols.Count - 1;
                }
                else if (col.Index < target) target--;
                // The column is moved before ConfigureColumn runs, so it keeps its new position.
                // ConfigureColumn also resets the width to the 55 px default.
                col.Move(target);
                ConfigureColumn(col, colSettings);
            }
            else
            {
                Column col = HeadlineGrid.Cols.Insert(target);
                ConfigureColumn(col, colSettings);
            }

            // The headlines are repopulated so that the new or shown column gets filled with data.
            PopulateHeadlines();
            return true;
        }

        /// <summary>
        /// Hides the column and does not delete it, and clears InstanceExists on its definition.
        /// InsertColumn can later find the column by name and show it again.
        /// </summary>
        private void RemoveColumn(int colIndex)
        {
            if (HeadlineGrid.Cols[colIndex].UserData is QuoteColumnManager)
            {
                var colData = (HeadlineGrid.Cols[colIndex].UserData as QuoteColumnManager);
                colData.MTCol.InstanceExists = false;

            }
            HeadlineGrid.Cols[colIndex].Visible = false;
            ResizeHeadlineGrid();
        }

        /// <summary>
        /// returns the index of the sort column from the current view
        /// </summary>
        protected int GetSortColumnIndex()
        {
            // Falls back to the default sort column when the view names no sort column or the name
            // does not match a grid column.
            int idx = colDefSort.Index;
            if (!String.IsNullOrWhiteSpace(CurrentView.SortColumn))
            {
                Column col = HeadlineGrid.Cols[CurrentView.SortColumn];
                if (col != null)
                    idx = col.Index;
            }
            return idx;
        }

        /// <summary>
        /// called when the grid data has changed to set sort arrows
        /// </summary>
        protected void SetSortColumn(bool Conditional = false)
        {
            // Grid sorting must happen on the UI thread, so a call from another thread is sent
            // back through Invoke and this call returns.
            if (InvokeRequired)
            {
                Invoke(new Action(() => { SetSortColumn(Conditional); }));
                return;
            }

            // Holding CellUpdateLock keeps cell updates from running while the rows are reordered.
            lock (HeadlineGrid.CellUpdateLock)
            {
                if (colDefSort == null) return;
                try
                {
                    var order = SortFlags.Ascending;
                    var idx = 0;
                    // When there is no saved sort column, sorting is ascending on the default sort
                    // column.
                    if (String.IsNullOrWhiteSpace(CurrentView.SortColumn))
                    {
                        colDefSort.Sort = SortFlags.Ascending;
                        order = SortFlags.Ascending;
                        idx = colDefSort.Index;
                    }
                    else
                    {
                        Column col = HeadlineGrid.Cols[CurrentView.SortColumn];
                        if (col != null)
                        {
                            col.Sort = this.CurrentView.SortOrder;
                            order = this.CurrentView.SortOrder;
                            idx = col.Index;
                        }
                    }
                    //Since date sort can take such a long time on extremely large lists
                    //this Conditional flag can be used to only update the Sort Column
                    //in cases of a data only update.
                    if (Conditional && (idx == colDefSort.Index || idx == colSymbol.Index))
                    {
                        return;
                    }
                    // Sorts with the chosen order and column, then draws the sort arrow using only
                    // the Ascending and Descending bits of that column's Sort flags.
                    CustomSort(order, idx);
                    HeadlineGrid.ShowSortAt((HeadlineGrid.Cols[idx].Sort & (SortFlags.Ascending | SortFlags.Descending)), idx);
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, "SetSortColumn");
                }
            }
        }

        /// <summary>
        /// Sorts the data rows with CustNewsSorter when the column has an entry in allColumns. If
        /// there is no entry, or the custom sort throws, it falls back to the grid's built-in Sort
        /// on that column.
        /// </summary>
        private void CustomSort(SortFlags order, int columnIndex)
        {
            var doDefaultSort = false;
            try
            {
                MTColumn col = allColumns[HeadlineGrid.Cols[columnIndex].Name];
                if (col != null)
                {
                    IComparer sorter = null;
                    sorter = new CustNewsSorter(HeadlineGrid, columnIndex, order);
                    if (sorter != null)
                    {
                        int firstRow = this.HeadlineGrid.Rows.Fixed;
                        int lastRow = this.HeadlineGrid.Rows.Count - 1;
                        // The range starts after the fixed rows, so the header rows are never
                        // moved. For example, with 1 fixed row and 101 rows in all, rows 1 to 100
                        // are sorted, which is a count of 100.
                        HeadlineGrid.Sort(firstRow, lastRow - firstRow + 1, sorter);
                        // Despite its name, this flag means the custom sort succeeded. When set,
                        // it suppresses the fallback sort below.
                        doDefaultSort = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            if (!doDefaultSort)
            {
                HeadlineGrid.Sort(order, columnIndex);
            }
        }

        public void ShowColumnChooser(System.Drawing.Point? winLocation = null)
        {
            Point loc = Point.Empty;
            if (winLocation == null)
            {
                // With no location given, the selector opens 50 px left of the mouse and 30 px
                // below the top of the grid, in screen coordinates.
                loc = Control.MousePosition;
                loc.X -= 50;
                loc.Y = 30 + PointToScreen(HeadlineGrid.Location).Y;
            }
            else
            {
                loc = (Point)winLocation;
            }

            // The selector works on HeadlineGrid and allColumns directly, with the News list type.
            ColumnSelector.ShowColumnSelector(
                this, "Select News Columns",
                loc,
                HeadlineGrid,
                allColumns, MTColumnListType.News
            );

        }
        #endregion

        #region Symbol Grid
        /// <summary>
        /// Sets the news bulb on a symbol grid row from the age of the symbol's latest news. The
        /// symbol is read from column 0 of the row.
        /// </summary>
        public void UpdateRowImage(Row row)
        {
            if (row == null) return;
            int newsAgeGroup = -1;
            int alertState = -1;
            var symbol = (string)row[0];
            var lastNewsDate = MTSettings.CurrentApp.SNEWS.GetLastNewsDateForSymbol(symbol);

            newsAgeGroup = MTUtil.GetNewsAgeGroup(lastNewsDate);

            try
            {
                var cr = SymbolGrid.GetCellRange(row.Index, 0);
                // A negative age group means there is no news to flag, so the image is cleared.
                if (newsAgeGroup < 0)
                {
                    cr.Image = null;
                }
                else
                {
                    // While _keepcurrentAsReadTTL is still in the future, the symbol this window
                    // is showing gets no bulb, and the last populated symbol is marked read in the
                    // news store.
                    if (_keepcurrentAsReadTTL > DateTime.UtcNow && symbol == this.CurrentSymbol?.Symbol)
                    {
                        //Since the time to live had not expired, the currnet symbol selected 
                        //in this News Window does not have unread News displayed even though it could
                        MTSettings.CurrentApp.SNEWS.SetSymbolAsRead(LastPopulatedSymbol);
                        cr.Image = null;
                    }
                    else
                        cr.Image = NewsBulbs.Images[newsAgeGroup];
                }
            }
            catch (Exception e)
            {
                // Errors are logged only when logging level 100 is enabled. The message includes
                // the age group and alert state.
                if (MTLogging.Level(100)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"NewsWindow - UpdateRowImageERROR:\r\nnewsAgeGroup={newsAgeGroup}, AlertState={alertState}\r\n{e.Message}", null, e, "UpdateRowImage");
            }
        }
        #endregion
    }
}
