/*
 * Implements sorting and related plumbing for a quote grid built on C1FlexGrid. OnSort takes over
 * from the grid's native sort: each header click moves the column through ascending, then
 * descending, then no sort. CustomSort applies the column's comparer across the whole grid, per
 * group node, or through the tree, and the chosen column and order are kept in _currentView. Other
 * parts debounce keyboard navigation into symbol linking, rebuild or save layout state under
 * Grid.CellUpdateLock, and tear down subscriptions and timers when the parent form closes.
 * ManualLoad runs the load handlers in the same order the parent form raises them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;

using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;


namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        /// <summary>
        /// After a row is dropped at newPos, gives it a group ID and a default-sort value taken
        /// from its neighbour. With subtotals above the data, the neighbour is the row above
        /// (toNextInc = -1); otherwise it is the row below. For example, with AboveData and newPos
        /// = 5, row 4 is read first and row 6 is the fallback.
        /// </summary>
        private void updateRowInternalData(int newPos)
        {
            if (!IsSymbolRow(Grid.Rows[newPos])) return;		// Not a symbol row.
            if (colGroupID == null) return;
            int toNextInc = Grid.SubtotalPosition == SubtotalPositionEnum.AboveData ? -1 : 1;
            int toPrevInc = Grid.SubtotalPosition == SubtotalPositionEnum.AboveData ? 1 : -1;

            // Written to the default-sort cell when the grid is sorted by some other column, so
            // the dropped row gets no position derived from its neighbours.
            int columnDefaultSortID = int.MaxValue - 100;//this is to come out a N/A for sorting

            if (MTLogging.Level(1) && colSymbol!=null) Trace.WriteLine(string.Format("AFTER DROP {0} row {1} group {2} LIKE {3} row {4} group {5}",
                                                                    Grid[newPos, colSymbol.Index],
                                                                    newPos,
                                                                    Grid[newPos, colGroupID.Index],
                                                                    Grid[newPos + toNextInc, colSymbol.Index],
                                                                    newPos + toNextInc,
                                                                    Grid[newPos + toNextInc, colGroupID.Index]), "~INF~");

            //get the group index
            int actualGroupIndex = -1;
            // Only int cell values count; any other content leaves the index at -1.
            if (Grid[newPos + toNextInc, colGroupID.Index] is int)
                actualGroupIndex = (int)Grid[newPos + toNextInc, colGroupID.Index];

            // A zero or negative index, including the -1 default, falls back once to the row on
            // the other side, then to the row's own existing group ID.
            if (!(actualGroupIndex > 0))
            {
                //keep getting previous ones until we have a valid groupId	
                int prevInc = newPos + toNextInc * -1;
                if (prevInc < Grid.Rows.Count && Grid[prevInc, colGroupID.Index] is int)
                    actualGroupIndex = (int)Grid[prevInc, colGroupID.Index];
                else if (Grid[newPos, colGroupID.Index] is int)
                    actualGroupIndex = (int)Grid[newPos, colGroupID.Index];
            }

            // Stores -1 when none of the candidate cells held an int.
            Grid[newPos, colGroupID.Index] = actualGroupIndex;

            // A position is derived from the neighbouring row only when the current sort column is
            // the default-sort column.
            if (!(GetSortColumnIndex() == colDefSort.Index))
            {
                Grid[newPos, colDefSort.Index] = columnDefaultSortID;
            }
            else
            {

                // The neighbour is not a symbol row, such as a subtotal row, so the dropped row is
                // pinned to the group edge: 0 when subtotals sit above the data, int.MaxValue when
                // they sit below.
                if (!IsSymbolRow(Grid.Rows[newPos + toNextInc]))
                {
                    int sortnum = Grid.SubtotalPosition == SubtotalPositionEnum.AboveData ? 0 : int.MaxValue;
                    Grid[newPos, colDefSort.Index] = sortnum;
                }
                else
                {
                    // The neighbour's value is used only if it is a long; otherwise 0 is used.
                    // Example with subtotals below: row newPos+1 holds 10, toPrevInc is -1, so the
                    // dropped row gets 9 and sorts just before it. With AboveData, row newPos-1
                    // holds 10 and the dropped row gets 11.
                    long val = 0;
                    if (Grid[newPos + toNextInc, colDefSort.Index] is long)
                        val = (long)Grid[newPos + toNextInc, colDefSort.Index];
                    Grid[newPos, colDefSort.Index] = val + toPrevInc;
                }
            }
        }

        /// <summary>
        /// symbol list changed, so update the portfolio
        /// </summary>
        private void updatePortfolioSymbols()
        {
            // Without a portfolio the reorder step is skipped, but SetSortColumn still runs.
            if (Portfolio != null)
            {
                var symbolList = GetSymbolList(false);
                if (symbolList != null)
                {
                    // Saves the grid's current symbol order as the portfolio's reorder list, then
                    // recomputes row positions to match.
                    Portfolio.SetReorderList(symbolList, false);
                    ResetRowPos();
                }
            }

            SetSortColumn(false);
        }

        /// <summary>
        /// The BeforeSort event handler is used to prevent native C1FlexGrid sorting.
        /// </summary>
        private void Grid_BeforeSort(object sender, C1.Win.C1FlexGrid.SortColEventArgs e)
        {
            // The native sort is cancelled in every case. Sorting happens only through OnSort, and
            // only while AllowSorting is true.
            e.Cancel = true;
            e.Handled = true;
            if (AllowSorting) {
                    OnSort(e.Col);
            }
        }

        /// <summary>
        /// Allow/disallow sorting
        /// </summary>
        public bool AllowSorting
        {
            get
            {
                return _allowSorting;
            }
            set
            {
                _allowSorting = value;
            }
        }

        public event EventHandler<BeforeSortColumnChangeArgs> BeforeSortColumnChange;
        /// <summary>
        /// Returns false if any subscriber set Cancel. With no subscribers it returns true, so the
        /// change goes ahead.
        /// </summary>
        protected bool OnBeforeSortColumnChange(object sender, string oldCol, string newCol)
        {
            var e = new BeforeSortColumnChangeArgs(oldCol, newCol);
            BeforeSortColumnChange?.Invoke(this, e);
            return !e.Cancel;
        }

        public event EventHandler<AfterSortColumnChangeArgs> AfterSortColumnChange;

        protected void OnAfterSortColumnChange(object sender, string newCol)
        {
            var e = new AfterSortColumnChangeArgs(newCol);
            AfterSortColumnChange?.Invoke(this, e);
        }

        /// <summary>
        /// Clicking a new column sorts it ascending. Clicking the ascending column again sorts it
        /// descending. Any other click on the current column clears the sort through SetSortColumn.
        /// The before and after change events fire only when the column itself changes.
        /// </summary>
        protected void OnSort(int colIndex)
        {
            int prevSortColumnIndex = GetSortColumnIndex();
            lock (Grid.CellUpdateLock)
                {
                    // Because this return leaves the whole method, the header text updates after
                    // the lock are skipped for invalid or unsortable columns.
                    if (colIndex < 0 || colIndex > Grid.Cols.Count - 1 || !Grid.Cols[colIndex].AllowSorting) return;

                        // Set before the cancel check, so it stays true even when a
                        // BeforeSortColumnChange subscriber vetoes the change.
                        initialSortSet = true;
                        if (Grid.Cols[colIndex].Name != _currentView.SortColumn)
                        {
                            // A cancelled change leaves _currentView and the grid order untouched.
                            if (!OnBeforeSortColumnChange(this, _currentView.SortColumn, Grid.Cols[colIndex].Name)) return;

                                CustomSort(SortFlags.Ascending, colIndex);
                                _currentView.SortColumn = Grid.Cols[colIndex].Name;
                                _currentView.SortOrder = SortFlags.Ascending;
                                Grid.ShowSortAt(_currentView.SortOrder, colIndex);
                                OnAfterSortColumnChange(this, _currentView.SortColumn);
                        }
                        else if ((_currentView.SortOrder & SortFlags.Ascending) > 0)//we are toggling asc->desc
                        {
                            // Toggling direction on the same column raises neither sort-column
                            // event.
                            CustomSort(SortFlags.Descending, colIndex);
                            _currentView.SortColumn = Grid.Cols[colIndex].Name;
                            _currentView.SortOrder = SortFlags.Descending;
                            Grid.ShowSortAt(_currentView.SortOrder, colIndex);
                        }
                        else
                        {
                            // Third state: the view's sort column is cleared and
                            // SetSortColumn(false) decides the grid's resulting order.
                            _currentView.SortColumn = null;
                            SetSortColumn(false);
                        }
                }
            // Refreshes the clicked header, and the previously sorted header if it differs, so
            // both show their current sort state.
            UpdateColumnText(colIndex);
            if (!(prevSortColumnIndex == colIndex)) UpdateColumnText(prevSortColumnIndex);
        }

        /// <summary>
        /// Sorts the rows with the column's own comparer when it supplies one, and otherwise uses
        /// the grid's built-in sort on that column. Exceptions are logged at low severity, and row
        /// numbers are still reset afterwards.
        /// </summary>
        private void CustomSort(SortFlags order, int columnIndex)
        {
            bool customSort = false;
            try
            {
                // This early return also skips ResetRowNum, because it exits before the code that
                // follows the try block.
                if (!(AllowSorting && AllColumns != null && columnIndex >= 0 && columnIndex < Grid.Cols.Count)) return;

                    // The grid column name is the key into AllColumns, so the grid column names
                    // and the AllColumns keys must match.
                    MTColumn column = AllColumns[Grid.Cols[columnIndex].Name];
                    if (column != null)
                    {
                        IComparer comp = null;
                        if ((comp = column.GetSortComparer(Grid, columnIndex, order)) != null)
                        {
                            // In group mode, the top-level nodes are used, or their child nodes
                            // when the first node has any.
                            if (GroupSorting)
                            {
                                //there are groups
                                if (Grid.Nodes.Count() > 0 && Grid.Nodes[0] != null)
                                {
                                    Node[] nodes = Grid.Nodes;
                                    if (Grid.Nodes[0].Nodes != null && Grid.Nodes[0].Nodes.Count() > 0)
                                        nodes = Grid.Nodes[0].Nodes;

                                    foreach (Node node in nodes)
                                    {
                                        // Each node's range includes its subtotal row, so that row
                                        // is trimmed off. Example: a range of rows 3 to 8 with
                                        // subtotals below becomes rows 3 to 7, so Grid.Sort(3, 5,
                                        // comp) is called.
                                        CellRange range = node.GetCellRange();
                                        int topRow = range.TopRow;
                                        int bottomRow = range.BottomRow;
                                        if (Grid.SubtotalPosition != SubtotalPositionEnum.AboveData)
                                        {
                                            bottomRow--;
                                        }
                                        else
                                        {
                                            topRow++;
                                        }

                                        if (NodeSorting)
                                            Grid.Tree.Sort(NodeSortingLevel, comp);
                                        else
                                            Grid.Sort(topRow, bottomRow - topRow + 1, comp);

                                    }
                                    // Only reached when nodes exist. The no-nodes branch below
                                    // leaves customSort false, so the built-in sort further down
                                    // also runs.
                                    customSort = true;
                                }
                                else
                                {
                                    Grid.Sort(comp);
                                }
                            }
                            else
                            {
                                if (NodeSorting)
                                    Grid.Tree.Sort(NodeSortingLevel, comp);
                                else
                                    Grid.Sort(comp);

                                customSort = true;
                            }
                        }
                    }
                // Built-in sort by column and order. In node mode it sorts only when nodes exist,
                // at level 1 for group sorting and at NodeSortingLevel otherwise.
                if (!customSort)
                {
                    if (NodeSorting)
                    {
                        if (Grid.Nodes != null && Grid.Nodes.Count() > 0)
                        {
                            if (GroupSorting)
                                Grid.Tree.Sort(1, order, columnIndex, columnIndex);
                            else
                                Grid.Tree.Sort(NodeSortingLevel, order, columnIndex, columnIndex);
                        }
                    }
                    else
                        Grid.Sort(order, columnIndex);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    MTErrorObj.Actions.Log, null, null, ex, "BaseQuoteGrid.CustomSort " + Name);
            }

            // Row numbers are renumbered to the new order after any sort path, including one that
            // threw an exception.
            ResetRowNum();
        }

        private void CustomSort(SortColEventArgs e)
        {
            CustomSort(e.Order, e.Col);
        }

        /// <summary>
        /// Navigation keys arm a one-shot 300 ms timer, or push it back if it is already armed. A
        /// run of key repeats therefore links only the row selected once movement pauses.
        /// </summary>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Down:
                case Keys.Up:
                    if (LinkTimer == null)
                    {
                        LinkTimer = new System.Threading.Timer(LinkTimerCallback, null, 300, -1);
                    }
                    else
                    {
                        LinkTimer.Change(300, -1);
                    }
                    break;
            }

            // Plain Enter with no modifier activates the current item. The key is marked handled
            // and suppressed so the grid does not also act on it.
            if (e.KeyCode == Keys.Enter && !e.Alt && !e.Control && !e.Shift)
            {
                if (CanActivate())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    OnItemActivate();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the debounce timer fires. It exits quietly if the
        /// parent or the control is gone.
        /// </summary>
        private void LinkTimerCallback(Object state)
        {
            try
            {
                if (MTParent == null || MTParent.IsClosed || !IsHandleCreated || IsDisposed)
                {
                    return;
                }

                // Disarms the timer so the callback runs once for each burst of key presses.
                LinkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                int thisRow = Grid.Row;
                if (!IsLinkableRow(thisRow)) return;
                
                 QuoteRowManager qrMan = Grid.Rows[thisRow].UserData as QuoteRowManager;

                MTSymbol thisContext = qrMan.mtSymbol;
                // The window's active symbol is updated even when symbol linking is off.
                MTParent.ActiveWindowSymbol = thisContext;

                if (MTParent.SymbolLinkColor == MTLinkColor.None) return;

                // The link-group broadcast runs on a separate task, so the timer callback does not
                // wait for it. Its exceptions are logged by LogExceptions.
                Task.Factory.StartNew(() =>
                {
                    MTSettings.SymbolLinkMgr.SetGroupSymbol(MTParent.SymbolLinkColor, thisContext, "BaseQuoteGridUC.LinkTimerCallback.Task", 0);

                }).LogExceptions();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                 MTErrorObj.Actions.Log, null, null, ex, $"BaseQuoteGrid. LinkTimerCallback Form: {Name}");
            }
        }

        private void Grid_AfterSort(object sender, SortColEventArgs e)
        {
            // Copies the grid's own sort column back into _currentView, or null when the grid has
            // no sort column.
            _currentView.SortColumn = Grid.SortColumn == null ? null : Grid.SortColumn.Name;
            // Masking with Ascending keeps only that flag, so a descending column is recorded as
            // SortFlags.None.
            _currentView.SortOrder = Grid.SortColumn == null ? SortFlags.None : Grid.SortColumn.Sort & SortFlags.Ascending;
            ResetRowNum();

            if (MTLogging.Level(1)) Debug.WriteLine(string.Format("AFTER SORT {0}, {1} | {2}, {3} ",
                                                        e.Col, e.Order, _currentView.SortColumn, _currentView.SortOrder));
        }

        /// <summary>
        /// The view is saved before the width clamp is applied. Only visible columns are widened to
        /// MIN_COL_WIDTH.
        /// </summary>
        private void Grid_AfterResizeColumn(object sender, RowColEventArgs e)
        {
            InMouseDown = false;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("BaseGrid.AfterResizeColumn {0}", e.Col), "~INF~");
            SaveView();
            if (Grid.Cols[e.Col].Width < MTSettings.MIN_COL_WIDTH && Grid.Cols[e.Col].Visible) Grid.Cols[e.Col].Width = MTSettings.MIN_COL_WIDTH;

            // Subscribers receive the index of the resized column.
            CustomGridResize?.Invoke(this, e.Col);

            UpdateColumnText(Grid.Cols[e.Col]);
            OnCurrentViewChanged();
        }

        #region Cleanup code

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // MTParent becomes null when the parent form is not an MTContentWindow.
            MTParent = ParentForm as MTContentWindow;
            // In the designer, the drag-drop manager is left unassigned.
            if (DesignTimeHelper.IsInDesignMode) return;
            DDManager.ParentForm = this.ParentForm;
        }

        private void Parent_CursorChanged(object sender, System.EventArgs e)
        {
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("BaseQuoteGrid_CursorChanged - Tag:{0} Handle: {1}", MTParent.Cursor.Tag, MTParent.Cursor.Handle));
        }

        /// <summary>
        /// Runs the three load handlers in the order the parent form raises them: load, load
        /// completed, then layout loaded.
        /// </summary>
        public void ManualLoad()
        {
            Parent_Load(MTParent, EventArgs.Empty);
            Parent_LoadCompleted(MTParent, EventArgs.Empty);
            Parent_LayoutLoaded(MTParent, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches global and portfolio event handlers, disposes and nulls the timers and chart
        /// manager, and saves the portfolio. It then unsubscribes streaming and disposes each row's
        /// QuoteRowManager. A failure inside the second try block is logged, and the remaining
        /// steps in that block are skipped.
        /// </summary>
        private void Parent_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (IsDisposed) return;
            ActiveBackfillManager.Current.BackfillActive -= ActiveBackfillManager_BackfillActive;

            if (TotalTimer != null) { TotalTimer.Dispose(); TotalTimer = null; }
            if (NewsBulbTimer != null) { NewsBulbTimer.Dispose(); NewsBulbTimer = null; }
            if (LinkTimer != null) { LinkTimer.Dispose(); LinkTimer = null; }
            if (ChartManager != null) { ChartManager.Dispose(); ChartManager = null; }

            if (_portfolio != null)
            {
                _portfolio.ItemsChanged -= BasePort_ItemsChanged;
                SavePortfolio();
            }

            LocateReserve.Changed -= LocateReserve_Changed;
            Imbalances.Changed -= Imbalances_Changed;
            try
            {
                
                MTSettings.Alerts.AlertTriggered -= Alerts_AlertTriggered;
                MTSettings.Alerts.Items.ValueChanged -= Alerts_ItemsValueChanged;
                MTSettings.Portfolios.ValueChanged -= OnPortfoliosChanged;

                MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
                MTSettings.GridSettingsChanged -= MTSettings_GridSettingsChanged;
                MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;

                MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
                StreamUnsubscribe();
                if (CurrentStreamer != null) OnSubChanged(new SubChangedArgs(CurrentStreamer.StreamerID, false));
                // Rechecked because the steps above can run while the control is being disposed.
                if (!IsDisposed)
                {
                    foreach (C1.Win.C1FlexGrid.Row row in Grid.Rows)
                    {
                        if (row.UserData is QuoteRowManager)
                        {
                             (row.UserData as QuoteRowManager).Dispose();
                            row.UserData = null;
                        }
                    }
                }
                // Queued row updates are discarded so none are applied after teardown.
                RowUpdateQueue?.Clear();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                 MTErrorObj.Actions.Log, null, null, ex, $"BaseQuoteGrid - CLEANUP onFormClosed - Streamer Unsubscribe. Form: {Name}");
            }

            try
            {
                // Runs last, after this grid's subscriptions are released.
                MTSettings.CurrentApp.CheckShutdown();
            }
            catch (ArgumentNullException)
            {
                //Could happen in the designer only
            }

        }

        /// <summary>
        /// True while any SetParams call is in progress. An Interlocked counter is used so nested
        /// or overlapping calls are all counted.
        /// </summary>
        private bool InSetParams => Interlocked.Read(ref setParamsCount) != 0;

        /// <summary>
        /// Applies the default scheme only when the layout has not already set one.
        /// </summary>
        private void Parent_LoadCompleted(object sender, EventArgs e)
        {
            if (Grid.CurrentColorScheme == null)
            {
                SetColorScheme((ColorScheme)null);
            }
        }

        /// <summary>
        /// The font size is applied before repopulating so new columns pick it up. Focus is moved
        /// to the grid later through UIPost, and only if the window is still open.
        /// </summary>
        protected void Parent_LayoutLoaded(object sender, EventArgs e)
        {
            FontSizeIncrease = Grid.FontSizeChange(FontSizeIncrease);
            
            RepopulateEverything();

            UIPost(_ =>
            {
                if (IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed) return;
                MTParent.ActiveControl = Grid;
            });
        }

        /// <summary>
        /// Throws ArgumentNullException if PopulateColumns was never configured. Columns are
        /// rebuilt at once on the calling thread. Rows, the display mode, streaming, sorting and
        /// any pending scan restart are deferred: a background task posts them back to the UI
        /// thread.
        /// </summary>
        public void RepopulateEverything()
        {
            if (PopulateColumns == null)
            {
                throw new ArgumentNullException($"{nameof(PopulateColumns)}", $"{nameof(PopulateColumns)} delegate has not been configured");
            }

           PopulateColumns();

            UpdateColumnsAfterColorSet();

            // Reset to -1 so the first non-fixed column is found again from the new column set.
            FirstNonfixedColumn = -1;

            OnColumnsChanged();

            Task.Factory.StartNew(() =>
            {
                if (IsHandleCreated && !IsDisposed) UIPost(_ =>
                {
                    if (IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed) return;
                    try
                    {
                        if (DisplayType == BaseQuoteGridDisplayType.Grid) HideTiles(); else ShowTiles();
                        PopulateRowsSync(false);
                        if (QuotesActive)  StreamSubscribe(false);
                        SetSortColumn(false);
                        if (ScanManagerRestartNeeded)
                        {
                            if (ScanManagerInitialized && this.ScanManager.IsStarted)
                            {
                                this.ScanManager.Restart(true);
                            }
                            // The restart flag is cleared even when the scan manager was not
                            // running.
                            ScanManagerRestartNeeded = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                         MTErrorObj.Actions.Log, null, null, ex);
                    }
                });
            }).LogExceptions("BaseQuoteGrid - RepopulateEverything");
        }


        /// <summary>
        /// Saves the current view, then fills the supplied layout object with the grid's settings
        /// and returns that same instance.
        /// </summary>
        internal MTLayoutBase GetParams(MTLayoutQuoteGrid _layoutParams)
        {
            lock (Grid.CellUpdateLock)
            {
                //This Method is called when we switch layouts. You want to save 
                // the config of the grid before switching 

                SaveView();
                                    
                _layoutParams.DisplayType = DisplayType;
                _layoutParams.CurrentView = CurrentView;
                _layoutParams.ColorSchemeID = Grid.ColorSchemeID;
                _layoutParams.InlineChartHist = InlineChartHist;
                _layoutParams.InlineChartPeriod = InlineChartPeriod;
                _layoutParams.TrendShowUnchanged = TrendShowUnchanged;
                _layoutParams.FontSizeIncrease = FontSizeIncrease;

                _layoutParams.TileBackgroundBasedOnChange = TileBackgroundBasedOnChange;
                _layoutParams.ImbalancesSortBySide = ImbalancesSortBySide;

                return _layoutParams;
            }
        }

        /// <summary>
        /// Sets the Form's members from the MTLayoutQuoteGrid structure passed into it and the 
        /// layout.Params which is a MTLayoutBase structure. It configures the grid to 
        /// its last saved layout. 
        /// </summary>
        /// <param name="newParams">Layout is a holding class which ...</param>
        /// <param name="InUIThread">Applied when we are changing a single grid's 
        /// layout.</param>
        /// <returns>The procedure returns newParams</returns>
        internal MTLayoutBase SetParams(MTLayoutBase newParams, bool InUIThread = false)
        {
            // A MTLayoutQuoteGrid is applied to the grid. Any other non-null layout is wrapped in
            // a new MTLayoutQuoteGrid filled from the grid's current state, which does not copy
            // ImbalancesSortBySide. A null layout changes neither, but the portfolio and sort
            // column are still refreshed.
            lock (Grid.CellUpdateLock)
            {
                Interlocked.Increment(ref setParamsCount);
                try
                {
                    if (newParams is MTLayoutQuoteGrid)
                    {
                        CurrentView = (newParams as MTLayoutQuoteGrid).CurrentView;
                        // Display type and tile background come from the layout only when they are
                        // not stored per portfolio, or when portfolios are not used.
                        if (!MTSettings.GRID_DisplayTypePerPortfolio || !UsePortfolios)
                        {
                            SetDisplayType((newParams as MTLayoutQuoteGrid).DisplayType, false);
                            TileBackgroundBasedOnChange = (newParams as MTLayoutQuoteGrid).TileBackgroundBasedOnChange;
                        }


                        SetColorScheme((newParams as MTLayoutQuoteGrid).ColorSchemeID);
                        SetInlineChartPeriod((newParams as MTLayoutQuoteGrid).InlineChartHist,
                                             (newParams as MTLayoutQuoteGrid).InlineChartPeriod);
                        TrendShowUnchanged = (newParams as MTLayoutQuoteGrid).TrendShowUnchanged;

                        FontSizeIncrease = (newParams as MTLayoutQuoteGrid).FontSizeIncrease;
                        ImbalancesSortBySide = (newParams as MTLayoutQuoteGrid).ImbalancesSortBySide;
                    }
                    else if (newParams != null)
                    {
                        newParams = new MTLayoutQuoteGrid(newParams);
                        (newParams as MTLayoutQuoteGrid).DisplayType = DisplayType;
                        (newParams as MTLayoutQuoteGrid).CurrentView = CurrentView;
                        (newParams as MTLayoutQuoteGrid).ColorSchemeID = Grid.ColorSchemeID;
                        (newParams as MTLayoutQuoteGrid).InlineChartHist = InlineChartHist;
                        (newParams as MTLayoutQuoteGrid).InlineChartPeriod = InlineChartPeriod;
                        (newParams as MTLayoutQuoteGrid).TrendShowUnchanged = TrendShowUnchanged;
                        (newParams as MTLayoutQuoteGrid).FontSizeIncrease = FontSizeIncrease;
                        (newParams as MTLayoutQuoteGrid).TileBackgroundBasedOnChange = TileBackgroundBasedOnChange;
                    }
                    // The portfolio is looked up by the parent window's StrSymbol, so MTParent
                    // must be set before this call.
                    if (UsePortfolios) SetPortfolio(MTSettings.Portfolios[MTParent.StrSymbol]);
                    SetSortColumn(false);
                    return newParams;
                }
                finally
                {
                    // Decremented in finally so InSetParams cannot stay true after an exception.
                    Interlocked.Decrement(ref setParamsCount);
                }
            }
        }

        /// <summary>
        /// Main is used by popup menu code, it includes all rows that are selected.
        ///
        /// An example... Multiple symbols are selected with the grid's Mouse down event that cause a menu item to
        /// popup for canceling orders. The main symbols are all the symbols that are selected.
        /// </summary>
        public List<MTSymbol> MainActionSymbols { get => GetSelectedMTSymbols(); }

        /// <summary>
        /// Builds a new list on every read. The base grid always excludes historical data from the
        /// popup menu, and overrides can change this.
        /// </summary>
        public virtual System.Collections.Generic.List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                var excludeList = new List<MTShortcuts.Action>();
                excludeList.Add(MTShortcuts.Action.Global_HistData);
                return excludeList;
            }
        }

        #endregion
    }

}
