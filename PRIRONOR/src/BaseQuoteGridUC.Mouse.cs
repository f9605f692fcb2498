/*
 * Handles mouse and drag-and-drop input on the quote grid: clicks and double-clicks on price cells
 * build a one-leg order for the trade ticket, right-clicks open either a per-column menu or the
 * shared popup menu, and clicks below the data select a row and open a short time window. The
 * column menu is created once, and its items are rebuilt from the clicked column each time it
 * opens; their click handlers act on values captured at that moment. Drag events go to DDManager,
 * after the droppable row range is set for data from outside. Failures in the click and
 * menu-building paths are logged, not rethrown.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using RegWin;
using PRIRONOR.StoredData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;



namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        /// <summary>
        /// Handles single clicks. Off-row clicks may move the selection; left clicks on BID or ASK
        /// can send an order; right clicks open a context menu.
        /// </summary>
        private void Grid_MouseClick(object sender, MouseEventArgs e) {
            // The off-row window is cleared on every click and reopened only by an off-row click
            // further down.
            OffRowClickTTL = DateTime.MinValue;
            try {
                HitTestInfo hitTest = Grid.HitTest(e.Location);
                // A negative row or column means the click fell outside the cells, for example in
                // empty space below the last row.
                if (hitTest.Row < 0 ||  hitTest.Column < 0)
                {
                    // Only clicks lower than two row heights from the top count: with RowHeight
                    // 20, Y must be above 40, so clicks in the header band are ignored.
                    if (e.Location.Y > (Grid.RowHeight * 2))  // not click in column headers
                    {
                        //if row not selected
                        if ((Grid.Row < Grid.Rows.Fixed || Grid.Row >= Grid.Rows.Count || Grid.Rows[Grid.Row].Node?.Collapsed == true) &&
                            Grid.Nodes.Length > 0 && Grid.Nodes[0] != null && Grid.Nodes[0].Nodes != null)
                        {
                            // The loop runs from the last group to the first and does not break,
                            // so the last assignment wins: the selection ends in the expanded
                            // group with the smallest index.
                            for (int n = Grid.Nodes[0].Nodes.Length - 1; n >= 0; n--)
                            {
                                if (!Grid.Nodes[0].Nodes[n].Collapsed)  //find the 1st expanded node and expand the last row in its range
                                {
                                    // The group's range spans its rows, including its subtotal
                                    // row.
                                    CellRange grpRange = Grid.Nodes[0].Nodes[n].GetCellRange();
                                    int topRow = grpRange.TopRow;
                                    int botRow = grpRange.BottomRow;

                                    // don't set it to the total row if the subtotal is "at top"
                                    if (Grid.Rows[botRow].IsNode && botRow > topRow) Grid.Row = botRow - 1;
                                    else Grid.Row = botRow;
                                }
                            }
                        }
                        // Trace output only appears when logging level 10 is enabled.
                        if (MTLogging.Level(10)) Trace.WriteLine($"BaseQuoteGrid.Grid_MouseClick OFF ROW CLICK: e.Location:{e.Location} row={hitTest.Row} col={hitTest.Column}, Grid.Row={Grid.Row}");
                        // Marks the next five seconds, in UTC, as following an off-row click.
                        OffRowClickTTL = System.DateTime.UtcNow.AddSeconds(5);
                    }
                    return;
                }
                switch (e.Button)
                {
                    case MouseButtons.Left: //not column header and not RHS of grid
                        // CanActivate decides whether this point may act on a row at all;
                        // otherwise the left click does nothing.
                        if (CanActivate(e.Location))
                        {
                            Row selRow = Grid.Rows[hitTest.Row];
                            QuoteRowManager QRM = selRow.UserData as QuoteRowManager;
                            OrderUpdateType otType = OrderUpdateType.None;

                            // Totals rows and rows without a QuoteRowManager never produce orders.
                            if (!IsTotalRow(selRow) && QRM != null)
                            {
                                switch (Grid.Cols[hitTest.Column].Name)
                                {
                                    case "BID":
                                        // Clicking the bid price means selling at it, so BID maps
                                        // to a sell limit order.
                                        if (AllowTradeSingleClickBIDASK) otType = OrderUpdateType.Sell_Limit;
                                        break;
                                    case "ASK":
                                        // Clicking the ask price means buying at it, so ASK maps
                                        // to a buy limit order.
                                        if (AllowTradeSingleClickBIDASK) otType = OrderUpdateType.Buy_Limit;
                                        break;
                                }
                                if (otType != OrderUpdateType.None)
                                {
                                    Order newOrder = new Order();
                                    TradeLeg newLeg = newOrder.AddLeg();
                                    newLeg.Symbol = (selRow.UserData as QuoteRowManager).mtSymbol.Symbol;
                                    // The limit price is the value shown in the clicked cell,
                                    // converted to decimal.
                                    newLeg.LimitPrice = Convert.ToDecimal(selRow[hitTest.Column]);

                                    // Price is always flagged, so the ticket takes the clicked
                                    // price.
                                    otType |= OrderUpdateType.Price;
                                    decimal qty = default(decimal);
                                    // Quantity comes from the QUANTITY column when the grid has
                                    // one; otherwise from the symbol's QTY, or 0 when GridSymbol
                                    // is null.
                                    if (Grid.Cols.Contains("QUANTITY")) qty = Convert.ToDecimal(selRow["QUANTITY"]);
                                    else qty = (decimal)(QRM.GridSymbol?.QTY ?? default(double)); // 13/02/23 if sending to tkt then just send symbol and qty
                                    // A zero quantity leaves both Quantity and its flag unset, so
                                    // the ticket keeps its own quantity.
                                    if (qty != decimal.Zero)
                                    {
                                        newLeg.Quantity = qty;
                                        otType |= OrderUpdateType.Quantity;
                                    }
                                    SendToTradeTicket(newOrder, otType);
                                    return;
                                }
                            }
                        }
                        break;

                    case MouseButtons.Right: //not column header and not RHS of grid
                        // Makes this control the active one before a menu opens.
                        ParentForm.ActiveControl = this;
                        switch (hitTest.Type)
                        {
                            case HitTestTypeEnum.ColumnHeader:
                                if (ColumnMenu != null)
                                {
                                    // The column index is stored in Tag for PopulateColumnMenu to
                                    // read when the menu opens.
                                    ColumnMenu.Tag = hitTest.Column;
                                    ColumnMenu.Show(Grid.PointToScreen(e.Location));
                                }
                                break;
                            case HitTestTypeEnum.Checkbox:
                            case HitTestTypeEnum.EditButton:
                                break;
                            default:
                                // Records whether the right click hit the inline chart column;
                                // column 0 is excluded.
                                MainPopupInlineChart = hitTest.Column > 0 && Grid.Cols[hitTest.Column].Name == "CHART";
                                // InRightClickMenu is true only while Show runs, and the finally
                                // block resets it even if Show throws.
                                Grid.InRightClickMenu = true;
                                try
                                {
                                    if (MTParent.MainPopupMenu != null) MTParent.MainPopupMenu.Show(Grid, e.Location);
                                }
                                finally
                                {
                                    Grid.InRightClickMenu = false;
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex) {
                // Any exception in click handling is logged as a high-severity error and
                // swallowed.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }
        /// <summary>
        /// Created lazily on first access and reused after that; every get also reapplies the theme
        /// through SkinIt.
        /// </summary>
        public virtual MTThemedContextMenu ColumnMenu
        {
            get
            {
                if (_columnMenu == null)
                {
                    _columnMenu = new MTThemedContextMenu();
                    // The items are rebuilt on each opening so they match the column stored in
                    // Tag.
                    _columnMenu.Opening += (sender, e) =>
                    {
                        PopulateColumnMenu(ColumnMenu);
                    };
                    // A placeholder item keeps the strip non-empty; WinForms does not open a
                    // ContextMenuStrip that has no items, so Opening would never run.
                    _columnMenu.Items.Add(new ToolStripMenuItem());
                }
                _columnMenu.SkinIt();
                return _columnMenu;
            }
        }

        /// <summary>
        /// Rebuilds the menu from the column index in menu.Tag. A missing or non-int Tag gives
        /// index -1 and no column, so at most "Column Chooser" appears.
        /// </summary>
        protected virtual void PopulateColumnMenu(ContextMenuStrip menu)
        {
            try
            {
                int colIndex = -1;
                Column col = null;
                if (menu.Tag is int) colIndex = (int)menu.Tag;
                if (colIndex >= 0)
                {
                    col = Grid.Cols[colIndex];
                }
                // Every item after "Column Chooser" is offered only for columns whose UserData is
                // a QuoteColumnManager.
                bool colAddedBySymbol = col != null && col.UserData is QuoteColumnManager;

                ToolStripMenuItem mItem = null;
                // Old items, including the placeholder, are removed first so entries never pile up
                // across openings.
                menu.Items.Clear();

                if (AllColumns != null)
                {
                    mItem = new ToolStripMenuItem("Column Chooser");
                    mItem.Image = Properties.Resources.ColumnsSmall;
                    mItem.Click += (sender, e) => ShowColumnChooser();
                    menu.Items.Add(mItem);
                }

                if (colAddedBySymbol)
                {
                    mItem = new ToolStripMenuItem($"Remove Column \"{(col.UserData as QuoteColumnManager).MTCol.FullName}\"");
                    mItem.Click += (sender, e) => RemoveColumn(colIndex);
                    // Fixed columns are listed but disabled for removal.
                    mItem.Enabled = colIndex >= Grid.GetColsFixed();
                    menu.Items.Add(mItem);

                    if (AllowSorting)
                    {
                        // The index is captured when the menu opens. The click handlers below use
                        // this captured value to choose the column to sort.
                        int currentSortColumnIndex = GetSortColumnIndex();
                        bool colIsSortColumn = (col.Index == currentSortColumnIndex);


                        menu.Items.Add(new ToolStripSeparator());

                        // "Sort by" is offered when no sort is active or when this column is not
                        // the current sort column. If column 4 is sorted and column 4 is clicked,
                        // only "Turn Off Sorting" and "Reverse Sort" apply.
                        if (currentSortColumnIndex == colDefSort.Index || !colIsSortColumn)
                        {
                            mItem = new ToolStripMenuItem($"Sort by \"{(col.UserData as QuoteColumnManager).MTCol.FullName}\"");
                            mItem.Image = Properties.Resources.SortSmall;
                            mItem.Click += (sender, e) => OnSort(colIndex);
                            menu.Items.Add(mItem);
                        }
                        if (currentSortColumnIndex != colDefSort.Index)
                        {
                            mItem = new ToolStripMenuItem($"Turn Off Sorting");
                            mItem.Image = Properties.Resources.SortSmall;
                            // Turning sorting off means sorting by the default sort column.
                            mItem.Click += (sender, e) => OnSort(colDefSort.Index);
                            menu.Items.Add(mItem);
                        }

                        mItem = new ToolStripMenuItem($"Reverse Sort");
                        mItem.Click += (sender, e) =>
                        {
                            // Reverse is done by sorting the same column again. If that toggles
                            // back to the default order, sorting once more gives the reversed
                            // order. The check reads the sort state after the first sort.
                            int prevColIndex = currentSortColumnIndex;
                            OnSort(prevColIndex);
                            if (GetSortColumnIndex() == colDefSort.Index) OnSort(prevColIndex);
                        };
                        // Reverse has nothing to act on while the default order is in use, so the
                        // item is disabled.
                        mItem.Enabled = (currentSortColumnIndex != colDefSort.Index);
                        menu.Items.Add(mItem);

                        // The imbalance total column gets an extra toggle for grouping its sort by
                        // side.
                        if (col.Name == "IMB_TOTIMB")
                        {
                            mItem = new ToolStripMenuItem("Sorting by Side");
                            mItem.Click += (sender, e) =>
                            {
                                ImbalancesSortBySide = !ImbalancesSortBySide;

                                // When this column is not the sort column, it becomes the sort
                                // column. Otherwise a SORT request is queued and UpdateRowAsync
                                // re-sorts with the new setting.
                                if (currentSortColumnIndex != col.Index)
                                    OnSort(col.Index);
                                else
                                {
                                    RowUpdateQueue.Enqueue(new RowUpdateQueueItem("SORT", null, null));
                                    UpdateRowAsync();
                                }
                            };
                            mItem.Enabled = true;
                            mItem.Checked = ImbalancesSortBySide;
                            menu.Items.Add(mItem);
                        }
                    }

                    menu.Items.Add(new ToolStripSeparator());

                    mItem = new ToolStripMenuItem($"Bold This Column");
                    mItem.Click += (sender, e) =>
                    {
                        // Toggles bold from the column's current state, then repaints the column
                        // and saves the view so the change persists.
                        HightlightColumn(col, IsBold: !col.IsBold());

                        col.Invalidate();
                        SaveView();
                    };
                    mItem.Checked = col.IsBold();
                    menu.Items.Add(mItem);
                    // Highlighting is offered only for non-fixed columns.
                    if (col.Index >= Grid.Cols.Fixed)
                    {
                        mItem = new ToolStripMenuItem($"Highlight This Column");
                        mItem.Click += (sender, e) =>
                        {
                            HightlightColumn(col, IsHighlighted: !col.IsHighlighted());
                            col.Invalidate();
                            SaveView();
                        };
                        mItem.Checked = col.IsHighlighted();
                        menu.Items.Add(mItem);
                    }

                    menu.Items.Add(new ToolStripSeparator());

                    mItem = new ToolStripMenuItem($"Size This Column to Fit");
                    mItem.Click += (sender, e) =>
                    {
                        // Autosizes just the clicked column through the ResizeColumn delegate.
                        ResizeColumn.Invoke(colIndex);

                        // -1 is passed to CustomGridResize, after which the view is saved and
                        // view-change listeners are notified.
                        CustomGridResize?.Invoke(this, -1); //trigger V9 to resize height if header heigh has altered as a results of cols being autosizied with whitespace
                        SaveView();
                        OnCurrentViewChanged();
                    };
                    menu.Items.Add(mItem);

                    mItem = new ToolStripMenuItem($"Size All Columns to Fit");
                    mItem.Click += (sender, e) =>
                    {
                        ResizeAllColumns();

                        CustomGridResize?.Invoke(this, -1); //trigger V9 to resize height if header heigh has altered as a results of cols being autosizied with whitespace
                        SaveView();
                        OnCurrentViewChanged();
                    };
                    menu.Items.Add(mItem);

                    // Subscribers can append their own items after the standard ones.
                    PopulateColumnMenuCust?.Invoke(menu);
                }
            }
            catch (Exception ex) {
                // Errors while building the menu are logged and swallowed, so the menu may open
                // with only part of its items.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Handles double clicks: trades on BID, ASK, LAST or MIDPOINT, edits notes, and otherwise
        /// activates the item.
        /// </summary>
        private void Grid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            HitTestInfo hitTest = Grid.HitTest(e.Location);

            // Unlike the single click, only the column is checked here, not hitTest.Row.
            if (e.Button == MouseButtons.Left && CanActivate(e.Location) && hitTest.Column >= 0)
            {
                Row selRow = Grid.Rows[hitTest.Row];
                QuoteRowManager QRM = selRow.UserData as QuoteRowManager;
                OrderUpdateType otType = OrderUpdateType.None;

                if (!IsTotalRow(selRow) && QRM != null)
                {
                    switch (Grid.Cols[hitTest.Column].Name)
                    {
                        case "BID":
                            // Double-click trading on BID or ASK applies only when single-click
                            // trading is off, so a double click never sends a second order after
                            // the single click already did.
                            if (AllowTradeDoubleClickBIDASK && !AllowTradeSingleClickBIDASK) otType = OrderUpdateType.Sell_Limit;
                            break;
                        case "ASK":
                            if (AllowTradeDoubleClickBIDASK && !AllowTradeSingleClickBIDASK) otType = OrderUpdateType.Buy_Limit;
                            break;
                        case "LAST":
                        case "MIDPOINT":
                            // LAST and MIDPOINT give a market order, but the clicked value is
                            // still set as LimitPrice below, with the Price flag.
                            if (AllowTradeClickLAST) otType = OrderUpdateType.Market;
                            break;
                        case "NOTE":
                            // The note editor opens only for portfolios that are not watchlists;
                            // either way the double click ends here without activating the item.
                            if (!(Portfolio is PortfolioWatchlist)) ShowPortItemNote(QRM);
                            return;
                    }
                    if (otType != OrderUpdateType.None)
                    {
                        Order newOrder = new Order();
                        TradeLeg newLeg = newOrder.AddLeg();
                        newLeg.Symbol = (selRow.UserData as QuoteRowManager).mtSymbol.Symbol;
                        newLeg.LimitPrice = Convert.ToDecimal(selRow[hitTest.Column]);

                        otType |= OrderUpdateType.Price;
                        decimal qty = default(decimal);
                        if (Grid.Cols.Contains("QUANTITY")) qty = Convert.ToDecimal(selRow["QUANTITY"]);
                        else qty = (decimal)(QRM.GridSymbol?.QTY ?? default(double)); // 13/02/23 if sending to tkt then just send symbol and qty
                        if (qty != decimal.Zero)
                        {
                            newLeg.Quantity = qty;
                            otType |= OrderUpdateType.Quantity;
                        }
                        SendToTradeTicket(newOrder, otType);
                        return;
                    }
                }
                // Reached when no order was sent, including on totals rows and rows without a
                // QuoteRowManager.
                OnItemActivate();
            }
        }

        /// <summary>
        /// Opens a text entry box for the row's portfolio note and stores what the user enters.
        /// </summary>
        private void ShowPortItemNote(QuoteRowManager QRM)
        {
            // Rows without a portfolio item have no note to edit.
            if (QRM.PortItemSymbol == null) return;

            // Runs when the user confirms the entry; the second argument is not used.
            Action<string, bool> userEntryCallback = (string stringValues, bool IsCompareSymbol) =>
                {
                    // The entry box can finish after this control closes or is disposed, so the
                    // callback then does nothing.
                    if (IsClosed || IsDisposed) return;
                    try
                    {
                        // The note is written in three places that must agree: the portfolio item,
                        // the visible NOTE cell and the stored portfolio.
                        QRM.PortItemSymbol.Note = stringValues;
                        QRM.Row["NOTE"] = stringValues; 
                        Portfolio.UpdateNote(QRM.PortItemSymbol.ItemID, stringValues);
                    }
                    catch (Exception ex)
                    {
                        // Failures here are recorded with Actions.None instead of Log.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                            MTErrorObj.Actions.None, null, null, ex, null);
                    }
                };
            // The entry box opens at the current mouse position.
            Point stvLoc = Cursor.Position;
            TextEntrySelector.ShowCustText(this, QRM.PortItemSymbol.Note, userEntryCallback, stvLoc, "NOTE for " + QRM.PortItemSymbol.Symbol,
                "Enter/Update the NOTE for symbol: " + QRM.PortItemSymbol.Symbol,
                null, null, "ABCDEFGHIJKLMNOPQRSTUVWZYZ000ABCDEFGHIJKLMNOPQRSTUVWZYZ000");

        }

        /// <summary>
        /// Send quote to Trade Ticket. Implemented like this so that derived classes can override and perform their own send to ticket routine.
        /// </summary>
        /// <param name="newOrder"></param>
        /// <param name="updateType"></param>
        protected virtual void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, string targetAccountKey = null)
        {
            // The base version passes the order, flags and account key on with fixed false and
            // null arguments.
            MTSettings.SendToTradeTicket(newOrder, updateType, targetAccountKey, false, null);
        }
        /// <summary>
        /// Opens the column selector over all quote columns; it does nothing when AllColumns is
        /// null.
        /// </summary>
        public void ShowColumnChooser(Point? winLocation = null)
        {
            if (AllColumns == null) return;
            Point locn = Point.Empty;
            if (winLocation == null)
            {
                // The default position is 50 pixels left of the cursor and 30 pixels below the
                // grid's top edge in screen coordinates. With the grid top at screen Y 200 and the
                // cursor at (600, 350), the selector opens at (550, 230).
                locn = Cursor.Position;
                locn.X -= 50;
                locn.Y = 30 + PointToScreen(Grid.Location).Y;
            }
            else
            {
                locn = winLocation.Value;
            }
            MTColumns avail = new MTColumns(AllColumns);
            // Watchlists have no notes, so NOTE is dropped from the columns offered.
            if (Portfolio is PortfolioWatchlist) avail.Remove("NOTE");   
            ColumnSelector.ShowColumnSelector(this, $"Select Quote Columns", locn, Grid, avail, MTColumnListType.Quotes);
        }
        /// <summary>
        /// Trigger fires when the mouse enter the grid
        /// </summary>
        private void Grid_MouseEnter(object sender, EventArgs e) {
            // Refreshes the cursor before the drag manager sees the entry.
            UpdateLinkCursor();
            DDManager.OnGridMouseEnter(sender, e);
        }

        /// <summary>
        /// Trigger when mouse moves over the grid
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e) {
            UpdateLinkCursor();

            // Read before OnGridMouseMove runs, so the check below uses the state from before this
            // move was handled.
            bool canDragRow = DDManager.CanDragRow;

            // A true result means the drag manager took over this move as a drag; otherwise the
            // move only updates cell tooltips.
            if (DDManager.OnGridMouseMove(sender, e, new MTDragDropManager.GridGetDragDataHandler(GridGetDragData)))
            {
                // For a row drag from another grid into a portfolio grid, the portfolio symbols
                // are refreshed later on the UI thread, with a check that the control and parent
                // are still open.
                if (UsePortfolios && canDragRow && !object.ReferenceEquals(DDManager.DragSource, Grid)) UIPost((a) =>
                {
                    if (base.IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed) return;
                    updatePortfolioSymbols();
                });
                // Clears the pressed-button state once a drag has started.
                InMouseDown = false;
            }
            else CellToolTipMove(e.Location);
        }

        /// <summary>
        /// Trigger on Grid_MouseLeave.
        /// </summary>
        private void Grid_MouseLeave(object sender, EventArgs e) {
            // Restores the default cursor and clears the link-cursor flag when the mouse leaves.
            AdvancedCursor = defaultCursor;
            showingLinkCursor = false;
        }

        /// <summary>
        /// Set the min and max rows that can be dropped (eg, on the totals row) on this grid. It can be set back to automatic in DDManager.
        /// Note: This handles LargeView grids (non-nested). 
        /// </summary>
        protected virtual void SetExternalDropRowRange()
        {
            // Exception, would like to shoot nested quote views but too much code to change for the risk.
            if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
            {
                // With subtotals above the data, the first droppable row is 2 without groups and 3
                // with groups, and the last row of the grid stays droppable.
                if (Grid.Nodes.Count() == 0 || Grid.Nodes[0].Nodes.Count() == 0) DDManager.MinDropRow = 2;
                else DDManager.MinDropRow = 3;
                DDManager.MaxDropRow = Grid.Rows.Count - 1;
            }
            else // Large format
            {
                // Otherwise drops may start at row 1 but must stay above the bottom totals: with
                // 20 rows and groups present, MaxDropRow is 17; without groups it is 18.
                DDManager.MinDropRow = 1;
                if (Grid.Nodes.Count() == 0 || Grid.Nodes[0].Nodes.Count() == 0) DDManager.MaxDropRow = Grid.Rows.Count - 2;
                else DDManager.MaxDropRow = Grid.Rows.Count - 3;
            }
        }

        /// <summary>
        /// Trigger on Grid_DragEnter
        /// </summary>
        public void Grid_DragEnter(object sender, DragEventArgs e) {
            // Drops carrying the separator format skip the range setup, so the drag manager keeps
            // the range it already holds.
            if (!e.Data.GetDataPresent("PRIRONOR.QuoteGridQuoteGridSeparator")) SetExternalDropRowRange();
            DDManager.OnGridDragEnter(sender, e);
        }

        /// <summary>
        /// Trigger on Grid_DragLeave
        /// </summary>
        public void Grid_DragLeave(object sender, EventArgs e) {
            DDManager.OnGridDragLeave(sender, e);
        }

        /// <summary>
        /// Trigger on Grid_DragOver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Grid_DragOver(object sender, DragEventArgs e) {
            // Drag-over feedback is left entirely to the drag manager.
            DDManager.OnDragOver(sender, e);
        }

        /// <summary>
        /// Trigger on Grid_GiveFeedback
        /// </summary>
        private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e) {
            DDManager.OnGiveFeedback(sender, e);
        }

        /// <summary>
        /// Trigger on Grid_DragDrop
        /// </summary>
        public void Grid_DragDrop(object sender, DragEventArgs e) {
            // The drag manager performs the drop and calls GridDropHandler for it.
            DDManager.OnGridDragDrop(sender, e, GridDropHandler);

            // A dropped column changes the column layout, so column-change handling runs after the
            // drop.
            if (e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn")) OnColumnsChanged();
        }

        /// <summary>
        /// Returns the data from the event of Mouse_Down.
        /// </summary>
        private DataObject GridGetDragData(C1FlexGrid grid) {
            // Both options of the fuller overload are turned off for drags started by the drag
            // manager.
            return GridGetDragData(grid, false, false);
        }
    }


}
