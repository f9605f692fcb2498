using System;
using System.Collections.Generic;
using System.Drawing;
using C1.Win.C1FlexGrid;
using C1.Win.C1SuperTooltip;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        #region Resize Column/Header Columns

        // Resize the HeadlineGrid columns set to resize automatically so that they expand to fill
        // the width of the window (so there's no unused space).
        // Resize all columns from left to right.  If the column being resized is to the left
        // of the current column being resized, it is resized based on its own contents, otherwise
        // it gets resized according to how wide it already is.  The theory behind this is that
        // the user has manually resized all columns to the left so they have the highest priority.
        // If they've been resized, then the user resized them for a reason.  All columns to the
        // right (and including) the colIndex column then expand to fill the remainder of the grid.
        protected void ResizeHeadlineGrid( int ignoreColumn = -1 )
        {
            try
            {
                // Get the total number of columns.
                int cols = HeadlineGrid.Cols.Count;
                if (cols == 0) return;
                // Pinning the last column would leave nothing to the right to absorb the extra
                // width, so in that case every column is treated as free to stretch.
                if( ignoreColumn == cols - 1 )
                    ignoreColumn = -1;

                int[] columnWidths = new int[cols];

                // Use the full width of the grid as the starting width of the grid (minus the window
                // borders and, if visible, the vertical scroll bar.
                int gridWidth = HeadlineGrid.ScrollableRectangle.Width;

                // Remember how wide the grid would like to be based on its column widths.
                int gridDesiredWidth = 0;

                // Iterate through the columns and remove the width of columns that do not automatically
                // resize from the width of the grid.  For columns that do automatically resize, figure
                // out their widths based on the contents of their column.
                for (int col = 0; col < cols; col++)
                {
                    if (!HeadlineGrid.Cols[col].Visible)
                        continue;

                    MTColumn mtCol = allColumns[HeadlineGrid.Cols[col].Name];
                    // Auto-resizing columns take their width from their contents and are removed
                    // from the pool. Only the columns that are not auto-resizing are scaled in the
                    // second pass.
                    if (mtCol != null && allColumns[HeadlineGrid.Cols[col].Name].AllowAutoResizing)
                    {
                        ResizeColumn(col);	// resize the column to fit the contents
                        gridWidth -= HeadlineGrid.Cols[col].Width;
                    }
                    else if (col <= ignoreColumn)
                    {
                        // This columns width takes priority over the width of the columns to the right,
                        // so subtract that off of the pool of width leftover when widening columns to the right. 
                        gridWidth -= HeadlineGrid.Cols[col].Width;
                    }
                    else
                    {
                        // Only the stretchable columns to the right of ignoreColumn feed
                        // gridDesiredWidth. Hidden columns, pinned columns and auto-resizing
                        // columns keep a zero entry here.
                        columnWidths[col] = HeadlineGrid.Cols[col].Width;
                        gridDesiredWidth += columnWidths[col];
                    }
                }

                // If there's no room left, just leave the columns where they are.
                if (gridWidth <= 0 || gridDesiredWidth <= 0)
                    return;

                // stretch the columns to fit the available space
                for (int col = 0; col < cols; col++)
                {
                    // This indexes allColumns without the null check used in the first pass. It
                    // also visits hidden columns, but ResizeColumn returns at once for a column
                    // that is not visible.
                    if (!allColumns[HeadlineGrid.Cols[col].Name].AllowAutoResizing)
                    {
                        int width = 0;
                        // Columns at or left of ignoreColumn keep their current width;
                        // ResizeColumn is still called so that UpdateColumnText runs for them.
                        if (col <= ignoreColumn)
                        {
                            width = HeadlineGrid.Cols[col].Width;
                        }
                        else
                        {
                            // Each stretchable column keeps its share of the desired width, scaled
                            // to the width left over. For example, widths 100 and 300 (desired
                            // 400) in 800 pixels of free space become 200 and 600. Decimal
                            // arithmetic keeps the ratio from truncating to zero before it is
                            // multiplied.
                            width = (int)(((decimal)columnWidths[col] / (decimal)gridDesiredWidth) * (decimal)gridWidth);
                            // Small shares are lifted to 10 pixels, so the stretched columns
                            // together can end up wider than the space left for them.
                            width = Math.Max(10, width);		// Make sure it's not too small.
                        }

                        ResizeColumn(col, width);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while resizing is logged with the Ignore action, so the grid keeps
                // whatever widths had been applied before the error.
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, e);
                MTError.AddError(errObj);
            }
        }

        // Resize the HeadlineGrid column indicated by colIndex.
        protected void ResizeColumn(int colIndex)
        {
            // With no rows below the fixed header there is nothing to measure, so the column keeps
            // its width.
            if (HeadlineGrid.Rows.Count <= HeadlineGrid.Rows.Fixed)
                return;     // Grid is empty...

            try
            {
                Column col = HeadlineGrid.Cols[colIndex];
                if (col.AllowResizing && col.Visible)
                {
                    // Auto-size based on the first 10 rows of grid data.
                    HeadlineGrid.AutoSizeCols(HeadlineGrid.Rows.Fixed, col.Index, Math.Min(10, HeadlineGrid.Rows.Count - 1), col.Index, 1, AutoSizeFlags.IgnoreMerged);
                    // The column width has just changed, so the text shown in its cells is
                    // refreshed to fit the new width.
                    UpdateColumnText(col);			// They will have changed.
                }
            }
            catch (Exception)
            { }

        }

        // Resize the HeadlineGrid column indicated by colIndex setting the widht to colWidth.
        protected void ResizeColumn(int colIndex, int colWidth)
        {
            try
            {
                Column col = HeadlineGrid.Cols[colIndex];
                // Columns the user may not resize, and hidden columns, are never given a computed
                // width.
                if (!col.AllowResizing || !col.Visible )
                    return;

                col.Width = colWidth;
                UpdateColumnText(col);			// They will have changed.
            }
            catch (Exception)
            { }
        }

        #endregion

        #region Internal Functions

        // The url(s) managed by this window are generic and should not be handled internally,
        // ie, the MainDataViewer.  Pass them off to a browser to handle.
        private void OpenExternalURL(string URL)
        {
            // Only strings starting with "http", in any case, are handed to the external opener;
            // this also covers "https". Anything else is logged and dropped.
            if( !URL.StartsWith( "HTTP", StringComparison.InvariantCultureIgnoreCase ) )
            {
                MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"Invalid URL. Symbol: {Symbol}, URL:{URL}" );
            }
            else
                MTSettings.OpenExternal(URL);
        }

        // Called when the symbols data dictionary is appended to, so that
        // the symbol list can be repopulated in the per-symbol view.
        private void SDATA_AddedSymbol(object sender, EventArgs e)
        {
            if( PerSymbolView )
                PopulateSymbols();
        }

        private void SymbolGrid_AfterSelChange(object sender, RangeEventArgs e)
        {
            OnItemActivate(SymbolGrid, e);
        }

        // Any time they change the display TZ, recreate the converter object
        // so that all times can be properly converted.
        private void MTSettings_DisplayTimeZoneIDChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The converter is rebuilt for the new zone, and headlines are repainted so their
            // times show in the new zone.
            TimeConvert = null;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);

            PopulateHeadlines(false);	// May need to update any time stamps.
        }


        private void MTSettings_GridSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The settings change can arrive off the UI thread, so the grid work is posted to the
            // UI thread. The window may have closed by the time the posted delegate runs.
            UIPost(delegate
            {
                try
                {
                    if (IsClosed || IsDisposed) return;

                    // Update the appearance of the items on the grid.
                    UpdateGridSettings(SymbolGrid);
                    UpdateGridSettings(HeadlineGrid);

                    // Without a theme, the color scheme set on each grid is cleared back to none.
                    if (!IsThemed)
                    {
                        SymbolGrid.SetColorScheme((string)null);
                        HeadlineGrid.SetColorScheme((string)null);
                    }

                    Populate();
                }
                catch (Exception exp)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exp);
                }
            });
        }

        private void MTSettings_AppCultureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIPost(delegate
            {
                // The culture was first set when the window was created. It is set again here so
                // that the formats and headlines built below use the new culture.
                SetCulture(MTSettings.AppCultureName, true);	// Was called when this object was created...
                UpdateDisplayFormats();
                PopulateHeadlines(false);
            });
        }

        private void MTSettings_TypeFormatChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateDisplayFormats();
            PopulateHeadlines(false);
        }

        private void MTSettings_WindowManagementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIPost(delegate
            {
                if (IsClosed || IsDisposed)
                    return;
                // The property is written only when it differs from the setting, so an unchanged
                // setting causes no write.
                if (MTShowInTaskbar != MTSettings.SeparateIconForChildWindowsGET)
                    MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;
            });
        }

        #endregion

        #region Grid Callbacks

        private void SymbolGrid_MouseUp(object sender, MouseEventArgs e)
        {
            DDManagerSymbols.OnMouseUp(sender, e);

            // When the mouse-up occurs in a grid, figure out if this was a left-button click on
            // a cell and if the cell has Link behavior.  If it does, call the link manager to
            // get the link group's current ticket and if it's set, call the function to set
            // the link groups new symbol.

            // Use MouseRow/MouseCol since the e values are relative to the screen.
            int row = SymbolGrid.MouseRow;
            int col = SymbolGrid.MouseCol;
            // A negative MouseRow or MouseCol means the pointer is outside any cell.
            if (row < 0 || col < 0)
                return;

            if( e.Button == System.Windows.Forms.MouseButtons.Left 
                && col == colSymbol.Index 
                && SymbolLinkColor != MTLinkColor.None
                && IsLinkableRow(row) )
            {
                Row r = SymbolGrid.Rows[row];

                MTSymbol symbol = r.UserData as MTSymbol;
                // The link group's symbol is set on a background task so the UI thread does not
                // wait on linked windows. Errors from that task are logged rather than lost.
                Task.Factory.StartNew(() => { MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, symbol, null, 0); }).LogExceptions();
            }
        }

        private void SymbolGrid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            C1.Win.C1FlexGrid.C1FlexGrid grid = sender as C1.Win.C1FlexGrid.C1FlexGrid;
            if (grid == null)
                return;

            try
            {
                // Only a mouse-down over an existing row is passed to the drag manager as a
                // possible drag start.
                if (SymbolGrid.MouseRow >= 0 && SymbolGrid.MouseRow < SymbolGrid.Rows.Count)
                {
                    DDManagerSymbols.OnGridBeforeMouseDown(sender, e);
                }

                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    int eRow = grid.HitTest(e.X, e.Y).Row;
                    // A right-click inside the current selection keeps the selection, so that a
                    // multi-row selection survives for the context menu.
                    if (!grid.Selection.IsValid || eRow < grid.Selection.TopRow || eRow > grid.Selection.BottomRow)
                    {
                        // Going to right-click on one row of a selection, so, if it's outside
                        // of the current selection, reset the current selection to this row.
                        // Record the scroll position and restore it.  We want it to scroll without
                        // ensuring the current row is visible, so lock the rows.  Do not do this
                        // if the right-click is with a multi-row selection.
                        grid.BeginUpdate();
                        System.Drawing.Point scrollPosition = grid.ScrollPosition;
                        grid.Row = eRow;
                        // Setting Row can scroll the grid to bring that row into view. Restoring
                        // the saved position inside BeginUpdate/EndUpdate keeps the view still.
                        grid.ScrollPosition = scrollPosition;
                        grid.EndUpdate();
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void SymbolGrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            if (MainPopupMenu != null) MainPopupMenu.Show(SymbolGrid, e.Location);
        }

        private void SymbolGrid_MouseEnter(object sender, EventArgs e)
        {
            // The window wishes to use the standard cursor, so if a link cursor is displayed we need
            // to remember it and reset it when we no longer need it.  System.Windows.Forms.Cursors.Default is not
            // real, per se, it indicates we want the standard cursor.
            // Since the drag manager also needs the default cursor, set it on both.
            UpdateLinkCursor();

            // The DragDropManager needs to know when the mouse enters a grid.
            DDManagerSymbols.OnGridMouseEnter(sender, e);
        }

        private System.Windows.Forms.DataObject SymbolGridGetDragData(C1.Win.C1FlexGrid.C1FlexGrid grid)
        {
            List<MTSymbol> historySymbols = new List<MTSymbol>();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            System.Windows.Forms.DataObject dataObj = new System.Windows.Forms.DataObject();
            bool foundData = false;

            // Iterate through the selected rows, grab the symbols out of any rows that contain them.
            for (int row = grid.Selection.TopRow; row <= grid.Selection.BottomRow; row++)
            {
                if (grid.Rows[row].UserData is MTSymbol)
                {
                    foundData = true;
                    // Each symbol is cloned, so the dragged list does not share objects with the
                    // grid rows.
                    historySymbols.Add((grid.Rows[row].UserData as MTSymbol).Clone() );
                    sb.Append((grid.Rows[row].UserData as MTSymbol).Symbol);
                    sb.Append("\r\n");
                }
            }
            // Returning null when no selected row holds a symbol means no drag data is offered.
            if (!foundData)
            {
                return null;
            }
            else
            {
                if (historySymbols.Count > 0)
                    dataObj.SetData("PRIRONOR.MTSymbols", historySymbols);

                if (sb.Length > 0 )
                {
                    // The symbols go in as plain text, one per line, so that other applications
                    // can take the drop.
                    dataObj.SetData("Text", sb.ToString());
                    dataObj.SetText(sb.ToString(), System.Windows.Forms.TextDataFormat.Text);
                }
                return dataObj;
            }
        }

        private bool SymbolGridDropHandler(C1.Win.C1FlexGrid.C1FlexGrid gridTarget, System.Windows.Forms.DragEventArgs e, string DataType, int target)
        {
            // A drop back onto the grid the drag came from is reported as handled and does
            // nothing.
            if (DDManagerSymbols.DragSource == gridTarget)
            {
                return true;
            }

            // Symbol columns accept Lists of Symbols and select the first Symbol.
            List<MTSymbol> symbols = (List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");
            // Only the first symbol of a dropped list is selected.
            if (symbols != null && symbols.Count > 0)
            {
                SelectSymbol(symbols[0].Symbol, false);
            }
            return true;
        }

        private void SymbolGrid_MouseMove(object sender, MouseEventArgs e)
        {
            UpdateLinkCursor();
            DDManagerSymbols.OnGridMouseMove(sender, e, new MTDragDropManager.GridGetDragDataHandler(SymbolGridGetDragData));
        }

        private void SymbolGrid_MouseLeave(object sender, EventArgs e)
        {
            AdvancedCursor = defaultCursor;
            showingLinkCursor = false;
        }

        private void SymbolGrid_DragEnter(object sender, DragEventArgs e)
        {
            // Drags that start in either grid of this window are refused by the symbol grid.
            if (DDManagerSymbols.DragSource == SymbolGrid || DDManagerSymbols.DragSource == HeadlineGrid)
            {
                e.Effect = DragDropEffects.None;
            }
            else
                DDManagerSymbols.OnGridDragEnter(sender, e);
        }

        private void SymbolGrid_DragLeave(object sender, EventArgs e)
        {
            DDManagerSymbols.OnGridDragLeave(sender, e);
        }

        private void SymbolGrid_DragOver(object sender, DragEventArgs e)
        {
            if (DDManagerSymbols.DragSource == SymbolGrid || DDManagerSymbols.DragSource == HeadlineGrid)
            {
                e.Effect = DragDropEffects.None;
            }
            else
                DDManagerSymbols.OnDragOver(sender, e);
        }

        private void SymbolGrid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DDManagerSymbols.OnGiveFeedback(sender, e);
        }

        private void SymbolGrid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            if (DDManagerSymbols.OnGridBeforeSelChange(sender, e) )
            {
            }
        }

        private void SymbolGrid_DragDrop(object sender, DragEventArgs e)
        {
            DDManagerSymbols.OnGridDragDrop(sender, e, SymbolGridDropHandler);
        }

        // A key is pressed in the grid.  If it's a valid letter, navigate, if it's a summary
        // key, navigate, if it's a direction key, navigate, if it's Enter, activate.
        private void SymbolGrid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                case Keys.PageUp:
                case Keys.Down:
                case Keys.Up:
                    // Arrow and page keys restart a one-shot timer of LINK_DELAY. Holding a key
                    // keeps pushing the timer back, so LinkTimerCallback runs only once the keys
                    // stop.
                    if (LinkTimer == null)
                        LinkTimer = new System.Threading.Timer(LinkTimerCallback, null, LINK_DELAY, System.Threading.Timeout.Infinite);
                    else
                        LinkTimer.Change(LINK_DELAY, System.Threading.Timeout.Infinite);
                    break;
                default:
                    break;
            }

            // If alt, control or shift are held, this is probably a hot key, don't intercept it.
            if (e.Alt || e.Control || e.Shift)
                return;

            if (e.KeyCode == Keys.Enter)
            {
                if (CanActivate(SymbolGrid))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    OnItemActivate(SymbolGrid, e);
                }
            }
            else
            {
                // A typed character that can begin a symbol jumps to a matching symbol in the
                // grid.
                string s = WinAPI.VirtualKeyToChar(e.KeyData);
                // If it's a valid start of a symbol, navigate to it.
                if (MTUtil.IsValidSymbolStart(s))
                    SelectSymbol(s, true);
            }
        }

        private void HeadlineGrid_AfterSelChange(object sender, RangeEventArgs e)
        {
            MTSymbol symbol = GetSymbolFromHeadlineRow(HeadlineGrid.Row);
            if (symbol != null)
            {
                ActiveWindowSymbol = symbol;
            }

        }

        private void HeadlineGrid_MouseUp(object sender, MouseEventArgs e)
        {
            DDManagerHL.OnMouseUp(sender, e);

            C1.Win.C1FlexGrid.C1FlexGrid grid = sender as C1.Win.C1FlexGrid.C1FlexGrid;
            if (grid == null)
                return;

            // When the mouse-up occurs in a grid, figure out if this was a left-button click on
            // a cell and if the cell has Link behavior.  If it does, call the link manager to
            // get the link group's current ticket and if it's set, call the function to set
            // the link groups new symbol.
            try
            {
                int row = grid.MouseRow;
                int col = grid.MouseCol;
                if (row < 0 || col < 0)
                    return;

                // A header sort needs both the mouse-down and the mouse-up on the same header.
                // InMouseDown is cleared in finally on every mouse-up and whenever a drag starts.
                if (InMouseDown && (e.Button == System.Windows.Forms.MouseButtons.Left) )
                {
                    if (grid == HeadlineGrid && row == 0 && HeadlineGrid.Rows.Fixed > 0 && HeadlineGrid.Rows.Fixed > 0 && col >= 0)
                    {
                        int right = grid.Cols[col].Right;
                        // Clicks in the last 2 pixels of a header are left to the column-resize
                        // handle and do not sort.
                        if( e.X < right - 2)
                        {
                            OnSort( col );
                        }
                    }
                }
            }
            finally
            {
                InMouseDown = false;
            }
        }

        private void HeadlineGrid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            C1.Win.C1FlexGrid.C1FlexGrid grid = sender as C1.Win.C1FlexGrid.C1FlexGrid;
            if (grid == null)
                return;

            try
            {
                // A drag can start from the header row, which is a column drag, or from a data row
                // that allows dragging.
                if ((grid == HeadlineGrid && grid.MouseRow == 0) || CanDragDataRow(grid.MouseRow))
                {
                    DDManagerHL.OnGridBeforeMouseDown(sender, e);
                }

                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    int row = grid.MouseRow;
                    int col = grid.MouseCol;
                    // This uses the same 2-pixel edge rule as the mouse-up, so a click that begins
                    // a column resize is never armed for sorting.
                    if (row == 0 && HeadlineGrid.Rows.Fixed > 0 && e.X < grid.Cols[col].Right - 2 )
                    {
                        InMouseDown = true;
                    }
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    int eRow = grid.HitTest(e.X, e.Y).Row;
                    if (!grid.Selection.IsValid || eRow < grid.Selection.TopRow || eRow > grid.Selection.BottomRow)
                    {
                        // Going to right-click on one row of a selection, so, if it's outside
                        // of the current selection, reset the current selection to this row.
                        // Record the scroll position and restore it.  We want it to scroll without
                        // ensuring the current row is visible, so lock the rows.  Do not do this
                        // if the right-click is with a multi-row selection.
                        grid.BeginUpdate();
                        System.Drawing.Point scrollPosition = grid.ScrollPosition;
                        grid.Row = eRow;
                        grid.ScrollPosition = scrollPosition;
                        grid.EndUpdate();
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void HeadlineGrid_MouseClick(object sender, MouseEventArgs e)
        {
            C1.Win.C1FlexGrid.C1FlexGrid grid = sender as C1.Win.C1FlexGrid.C1FlexGrid;
            if (grid == null)
                return;

            HitTestInfo hitTestInfo = grid.HitTest(e.Location);

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                CheckTooltip(hitTestInfo.Row, hitTestInfo.Column);

                // Display the headline if desired.
                if (ReadingPaneOn)
                {
                    if (DoubleClickToViewHeadline)
                    {
                        // Handled in double-click.
                    }
                    else
                    {
                        if (CanActivate(HeadlineGrid, e.Location))
                        {
                            OnItemActivate(HeadlineGrid, e);
                        }
                    }
                }


                // If it's a symbol cell, and link behavior is on, set the link group's symbol.
                if (!PerSymbolView)
                {
                    MTSymbol symbol = GetSymbolFromHeadlineRow(HeadlineGrid.Row);
                    if (symbol != null)
                    {
                        ActiveWindowSymbol = symbol;
                        // The link group changes only when the click is on the symbol column. A
                        // click anywhere else on the row changes only the active window symbol.
                        if (SymbolLinkColor != MTLinkColor.None && colSymbol == HeadlineGrid.Cols[hitTestInfo.Column])
                        {
                            Task.Factory.StartNew(() => { MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, symbol, null, 0); }).LogExceptions();
                        }
                    }
                }
            }
            else // Right-button.
            {
                if (hitTestInfo.Type == HitTestTypeEnum.ColumnHeader)
                {
                    // The clicked column index travels in the menu Tag so that the menu handlers
                    // know which column it is for.
                    ColumnMenu.Tag = hitTestInfo.Column;
                    ColumnMenu.Show(grid.PointToScreen(e.Location));
                }
                else
                {
                    HeadlineMenu.Tag = hitTestInfo.Column;
                    HeadlineMenu.Show(grid, e.Location);
                }
            }
        }

        public MTSymbol GetSymbolFromHeadlineRow(int row)
        {
            NewsItem newsItem = GetNewsItem(row, true);
            if (newsItem != null)
            {
                List<string> symbols = newsItem.SymbolsList;
                // Only the first symbol of a multi-symbol headline is used.
                if (newsItem != null && symbols != null && symbols.Count > 0)
                    return new MTSymbol(symbols[0]);
            }
            return null;
        }

        public MTThemedContextMenu ColumnMenu
        {
            get
            {
                if (_columnMenu == null)
                {
                    _columnMenu = new MTThemedContextMenu();

                    // Just handle this one so I can populate the menu when it's displayed.
                    _columnMenu.Opening += delegate
                    {
                        // The menu items are rebuilt every time the menu opens, so they reflect
                        // the current column state.
                        PopulateColumnMenu(ColumnMenu);
                    };

                    // An empty menu will just cause the menu control to go nuts.
                    _columnMenu.Items.Add(new ToolStripMenuItem());
                }
                return _columnMenu.SkinIt();
            }
        }

        private void HeadlineGrid_MouseEnterCell(object sender, RowColEventArgs e)
        {
        }

        //Show the full text if the text size is greater than the column being displayed.
        private void CheckTooltip(int row, int col)
        {
            try
            {
                if (row < HeadlineGrid.Rows.Fixed || col == colHeadlineRead.Index || col >= HeadlineGrid.Cols.Count)
                    return;

                // The tag packs the row into the high bits and the column into the low 16 bits.
                // For example, row 3, column 2 gives 196610. A tooltip already showing for this
                // cell is not shown again.
                if (CellToolTipTag == ((long)row << 16) + col ) return;

                // Auto-resizing columns are sized to fit their contents, so their text is not
                // expected to be cut off and no tooltip is shown.
                if (allColumns[HeadlineGrid.Cols[col].Name].AllowAutoResizing)
                    return;

                NewsItem newsItem = GetNewsItem(row, true);
                if (newsItem == null)
                    return;

                string s = null;
                switch (HeadlineGrid.Cols[col].Name)
                {
                    case "HEADLINE":
                        s = newsItem.Title;
                        break;
                    case "SOURCE":
                        s = newsItem.Source;
                        break;
                    case "SYMBOLS":
                        s = newsItem.SymbolsDisplay;
                        break;
                }
                if (string.IsNullOrWhiteSpace(s))
                    return;

                // Get the cell rectangle and compare to display size.
                Rectangle r = HeadlineGrid.GetCellRect(row, col);
                bool show = true;
                Point pt;

                float textWidth = s.Measure(HeadlineGrid.GetCellStyleDisplay(row, col).GetFont()).Width;
                // The tooltip appears only when the measured text is wider than the cell.
                if( textWidth <= r.Width)
                {
                    show = false;
                }

                if (!show)
                    return;

                // Show a tooltip ...
                CellToolTipTag = ((long)row << 16) + col;
                pt = r.Location;
                // Display the tooltip directly above the cell;
                // 10 pixels because visually it looks better.
                if (!IsThemed)
                    pt.X += 10;
                // The tooltip stays up for 3,600,000 ms, which is one hour. It is hidden when the
                // mouse moves to another cell or leaves the grid.
                if (CellToolTip != null) CellToolTip.Show(s, HeadlineGrid, pt, 3600000);
            }
            catch (Exception exc)
            {
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, exc);
                MTError.AddError(errObj);
            }
        }

        private void HeadlineGrid_MouseLeaveCell(object sender, RowColEventArgs e)
        {
            // Leaving the cell that owns the current tooltip keeps the tooltip open. Leaving any
            // other cell hides it.
            if (CellToolTipTag == ((long)e.Row << 16) + e.Col) return;
            CellToolTipHide();
        }

        private void HeadlineGrid_MouseEnter(object sender, EventArgs e)
        {
            // The window wishes to use the standard cursor, so if a link cursor is displayed we need
            // to remember it and reset it when we no longer need it.  System.Windows.Forms.Cursors.Default is not
            // real, per se, it indicates we want the standard cursor.
            // Since the drag manager also needs the default cursor, set it on both.
            if (!PerSymbolView)
                UpdateLinkCursor();

            // The DragDropManager needs to know when the mouse enters a grid.
            DDManagerHL.OnGridMouseEnter(sender, e);
        }

        private void HeadlineGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!PerSymbolView)
                UpdateLinkCursor();

            if (DDManagerHL.OnGridMouseMove(sender, e, new MTDragDropManager.GridGetDragDataHandler(HeadlineGridGetDragData)))
            {
                // Once a drag has started, the pending header click must not also sort on
                // mouse-up.
                InMouseDown = false;
            }

            HitTestInfo hitTestInfo = HeadlineGrid.HitTest(e.Location);
            // Moving within the cell that owns the current tooltip keeps it. Moving to any other
            // cell hides it.
            if (CellToolTipTag == ((long)hitTestInfo.Row << 16) + hitTestInfo.Column) return;
            CellToolTipHide();
        }

        private void HeadlineGrid_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = defaultCursor;
        }

        private void HeadlineGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (DDManagerHL.DragSource == SymbolGrid)
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                DDManagerHL.OnGridDragEnter(sender, e);

                // Only quote-grid column data shows an insert point, so for any other data the
                // drop marker is hidden.
                if (!e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn"))
                    DDManagerHL.HideInsertPoint();
            }

        }

        private void HeadlineGrid_DragLeave(object sender, EventArgs e)
        {
            DDManagerHL.OnGridDragLeave(sender, e);

            HitTestInfo hitTestInfo = HeadlineGrid.HitTest();
            if (CellToolTipTag == ((long)hitTestInfo.Row << 16) + hitTestInfo.Column) return;
            CellToolTipHide();
        }

        private void HeadlineGrid_DragOver(object sender, DragEventArgs e)
        {
            // This checks the symbol grid's drag manager rather than DDManagerHL, so symbol drags
            // are refused over the headline grid while they are over it.
            if (DDManagerSymbols.DragSource == SymbolGrid)
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                DDManagerHL.OnDragOver(sender, e);

                if (!e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn"))
                    DDManagerHL.HideInsertPoint();
            }
        }

        private void HeadlineGrid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DDManagerHL.OnGiveFeedback(sender, e);
        }

        private void HeadlineGrid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            if (DDManagerHL.OnGridBeforeSelChange(sender, e) )
            {
            }
        }

        private void HeadlineGrid_DragDrop(object sender, DragEventArgs e)
        {
            DDManagerHL.OnGridDragDrop(sender, e, HeadlineGridDropHandler);
        }
        #endregion

    }
}
