/*
 * Collects symbols from the quote grid's rows, stores the column layout into the current view,
 * applies sorting, sizes columns and chooses their captions, styles columns as bold or
 * highlighted, throttles row updates posted to the UI thread, and reports what is visible.
 * DefaultSetSortColumn runs on the UI thread under Grid.CellUpdateLock. It sorts by the default
 * column, then CustomSort, then the group column, and raises AfterSetSortColumn. Column resizing
 * computes symbol image widths and tree indent for the symbol column, autosizes the other columns,
 * and then calls UpdateColumnText, which picks the longest name that fits the width.
 * UpdateRowAsync uses the UpdateRowPostCount flag so only one UpdateRow post waits in the UI queue
 * at a time.
 */
using PRIRONOR.RegWin;
using C1.Win.Calendar;
using PRIRONOR.HelpProvider;
using C1.Win.C1SuperTooltip;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using D = PRIRONOR.Util.DesignTimeHelper;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;

namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : PRIRONOR.RegWin.MTUserControlBase, IQRMHost, PRIRONOR.Util.IUIThreading
    {
        /// <summary>
        /// Get a combined list of unique symbols, be it normal rows, or instrument child rows.
        /// </summary>
        /// <returns></returns>
        public List<MTSymbol> GetMTSymbolList()
        {
            // Keeps rows whose UserData is a QuoteRowManager and that IsSymbolRow accepts, then
            // takes each row's mtSymbol and removes duplicates with Distinct. Unlike
            // GetStringSymbolList it does not take Grid.CellUpdateLock. On an exception it logs
            // and returns null, not an empty list.
            try
            {
				return Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager && IsSymbolRow(r)).Select(r => (r.UserData as QuoteRowManager).mtSymbol).Distinct().ToList();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"BaseQuoteGrid.GetMTSymbolList - ERROR: {ex.Message}", null, ex, "GRID");
            }
            return null;
        }

        /// <summary>
        /// Get a combined list of symbols, be it normal rows, or instrument child rows.
        /// </summary>
        /// <returns></returns>
        protected List<string> GetStringSymbolList()
        {
            try
            {
                // Holding CellUpdateLock keeps the row walk from running while other code holding
                // the same lock, such as the sorting in DefaultSetSortColumn, reorders rows.
                lock (Grid.CellUpdateLock)
                {
                    // There is no Distinct here, so a symbol shown in two rows appears twice in
                    // the result.
                    return Grid.Rows.Cast<Row>().Where(r => r.UserData is QuoteRowManager && IsSymbolRow(r)).Select(r => (r.UserData as QuoteRowManager).mtSymbol.Symbol).ToList();
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"BaseQuoteGrid.GetMTSymbolList - ERROR (NOT big deal): {ex.Message}\r\nSTACK:\r\n{MiscUtil.GetStackTrace(10)}", null, ex, "GRID");
            }
            return null;
        }

        public List<string> GetSelectedStringSymbols()
        {
            List<string> ret = new List<string>();

            // With no valid selection the result is an empty list, never null.
            if (!Grid.IsSelectionValid) return ret;

            // Walks the selected rows from TopRow to BottomRow inclusive. Rows without a
            // QuoteRowManager are skipped, and GridSymbol is read rather than mtSymbol.
            for (int i = Grid.Selection.TopRow; i <= Grid.Selection.BottomRow; i++)
            {
                QuoteRowManager rm = Grid.Rows[i].UserData as QuoteRowManager;
                if (rm != null)
                {
                    ret.Add(rm.GridSymbol.Symbol);//SymbolsOnLoad retain sub-rows
                }
            }

            return ret;
        }
        public List<MTSymbol> GetSelectedMTSymbols()
        {
            List<MTSymbol> ret = new List<MTSymbol>();
            if (!Grid.IsSelectionValid) return ret;

            for (int i = Grid.Selection.TopRow; i <= Grid.Selection.BottomRow; i++)
            {
                QuoteRowManager rm = Grid.Rows[i].UserData as QuoteRowManager;
                // Rows whose symbol is the "N/A" placeholder are left out. The final Distinct
                // means a symbol selected in two rows is returned once.
                if (rm != null && rm.mtSymbol.Symbol != "N/A")
                    ret.Add(rm.mtSymbol);//SymbolsOnLoad is distinct list and not include sub-rows
            }

            return ret.Distinct().ToList();
        }

        public void SaveView()
        {
            try
            {
                //sometimes happens when we close app and module has no chance to reportm user closed
                if (Grid.Cols == null || Grid.Cols.Count == 0)
                    return;

                // While InSetParams is true the method returns, so _currentView keeps its columns
                // instead of storing a layout that is only partly applied.
                if (InSetParams)
                    return;

                // The symbol column goes first in the saved list. Its Bold flag comes from Style,
                // or from StyleDisplay when Style is null, and it gets no Highlighted flag.
                List<ColParams> cols = new List<ColParams>();
                CellStyle cs = null;
                if (colSymbol != null)
                {
                    cs = colSymbol.Style ?? colSymbol.StyleDisplay;
                    cols.Add(new ColParams(colSymbol.Name, colSymbol.Width, colSymbol.Visible)
                    {
                        Bold = (cs?.IsBold() == true)
                    });
                }
                else if (Name != "TradeBalancesUC")
                {//NOTE: intention to not pop here for the problem module, as it is closed/opened all the time.
                 //NOTE: For TradeBalances, we will NOT have a symbol column normally.
                }
                // Only non-fixed columns with UserData set are saved, with name, width,
                // visibility, bold and highlight state.
                for (int i = Grid.Cols.Fixed; i < Grid.Cols.Count; i++)
                {
                    if (Grid.Cols[i].UserData == null)
                        continue;
                    cols.Add(new ColParams(Grid.Cols[i].Name, Grid.Cols[i].Width, Grid.Cols[i].Visible)
                    {
                        Bold = Grid.Cols[i].IsBold(),
                        Highlighted = Grid.Cols[i].IsHighlighted()
                    });
                }

                // The columns list is replaced as a whole. If anything above throws, the previous
                // saved columns stay as they were.
                _currentView.Columns.Clear();
                _currentView.Columns.AddRange(cols);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "SaveView");
            }
        }
        /// <summary>
        /// Returns the default sort column's index unless CurrentView.SortColumn names a column the
        /// grid has. For example, SortColumn "LAST" at index 5 gives 5, while a blank or unknown
        /// name gives colDefSort.Index.
        /// </summary>
        protected int GetSortColumnIndex()
        {
            int ret = colDefSort.Index;
            if (!String.IsNullOrWhiteSpace(CurrentView.SortColumn))
            {
                Column col = Grid.Cols[CurrentView.SortColumn];
                if (col != null)
                    ret = col.Index;
            }
            return ret;
        }
        public void DefaultSetSortColumn(bool QueuedSort = false)
        {
            // Cleared first so the outer finally raises AfterSetSortColumn only when the locked
            // block actually ran.
            _queuedSortDone = false;
            if (!AllowSorting || IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed)
                return;
            // Off the UI thread, the call is repeated synchronously on it with the same argument.
            // This outer call then returns without raising the event, and the inner call raises
            // its own.
            if (InvokeRequired)
            {
                Invoke(new Action(() => DefaultSetSortColumn(QueuedSort)));
                return;
            }
            try
            {
                lock (Grid.CellUpdateLock)
                {
                    // Checked again under the lock, because the parent may close while this call
                    // waits for CellUpdateLock.
                    if (colDefSort == null || MTParent == null || MTParent.IsClosed) return;
                    int sortColIndex = 0;
                    try
                    {
                        // The group column is always set to ascending.
                        if (colGroupID != null)
                            colGroupID.Sort = SortFlags.Ascending;
                        SortFlags sortOrder = SortFlags.Ascending;
                        // With no saved sort column, the default column's own Sort flags and index
                        // are used.
                        if (String.IsNullOrWhiteSpace(CurrentView.SortColumn))
                        {
                            sortOrder = colDefSort.Sort;
                            sortColIndex = colDefSort.Index;
                        }
                        else
                        {
                            // When the view's sort column is found, the view's order is applied to
                            // it, except on the DEFAULTSORT column, and that order and index are
                            // used for the custom sort.
                            Column col = (CurrentView == null && Grid != null && Grid.Cols != null) ? null : Grid.Cols[CurrentView.SortColumn];
                            if (col != null)
                            {
                                if (col.Name != "DEFAULTSORT")
                                    col.Sort = CurrentView.SortOrder;
                                sortOrder = CurrentView.SortOrder;
                                sortColIndex = col.Index;
                            }
                        }

                        // A queued sort that resolves to the default column only renumbers rows
                        // and returns. The inner finally still sets _queuedSortDone, so the event
                        // is still raised.
                        if (QueuedSort && sortColIndex == colDefSort.Index)
                        {
                            ResetRowNum();
                            return;
                        }
                        // The rows are first sorted ascending by the default column, across the
                        // tree level when NodeSorting is set. CustomSort then applies the chosen
                        // column and order, and the group column sort runs last.
                        if (NodeSorting)
                            Grid.Tree.Sort(NodeSortingLevel, SortFlags.Ascending, colDefSort.Index, colDefSort.Index);
                        else
                            Grid.Sort(SortFlags.Ascending, colDefSort.Index);

                        CustomSort(sortOrder, sortColIndex);

                        initialSortSet = true;
                        if (colGroupID != null)
                        {
                            //-- 2 level sort
                            if (NodeSorting)
                                Grid.Tree.Sort(NodeSortingLevel, SortFlags.Ascending, colGroupID.Index, colGroupID.Index);
                            else
                                Grid.Sort(SortFlags.Ascending, colGroupID.Index);
                        }
                        // The Sort flags are masked to just the ascending and descending bits
                        // before the sort glyph is drawn on the chosen column.
                        Grid.ShowSortAt(Grid.Cols[sortColIndex].Sort & (SortFlags.Ascending | SortFlags.Descending), sortColIndex);
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged with the column index. _queuedSortDone is still set,
                        // so AfterSetSortColumn fires even after an error.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex,
                            $"SetSortColumn {sortColIndex}");
                    }
                    finally
                    {
                        _queuedSortDone = true;
                    }
                }
            }
            finally
            {
                // Early returns before the lock leave the flag false, so no event is raised for
                // them.
                if(_queuedSortDone)
                    OnAfterSetSortColumn(this, QueuedSort);
            }
        }

        protected virtual void OnAfterSetSortColumn(object sender, bool isQueuedSort)
        {
            // Virtual so derived grids can react before or instead of the event. The argument
            // tells handlers whether the sort came from a queued request.
            AfterSetSortColumn?.Invoke(this, new AfterSetSortColumnArgs(isQueuedSort));
        }
        public event EventHandler<AfterSetSortColumnArgs> AfterSetSortColumn;

        /// <summary>
        /// Writes one Trace line per non-fixed row with node level, symbol and the two given
        /// columns' values. Any exception is swallowed, so a bad column index produces no output.
        /// </summary>
        private void DEBUG_LogSymbolRows(string logPrefix, int showCol1, int showCol2)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = Grid.Rows.Fixed; i < Grid.Rows.Count; i++)
                {
                    sb.AppendLine($"\tRow# {i}, NodeLevel={Grid.Rows[i].Node?.Level} Symbol={colSymbol[i]} SortColValue1={Grid[i, showCol1]} SortColValue2={Grid[i, showCol2]}");
                }
                Trace.WriteLine($"GRID SORT LOG {logPrefix}: Col1={showCol1} : {Grid.Cols[showCol1].Name}, Col1={showCol2} : {Grid.Cols[showCol2].Name} : \r\n{sb.ToString()}");
            }
            catch (Exception) { }
        }
        public void UpdateColumnText(int colIndex)
        {
            // An index outside 0 to Count-1 is ignored silently.
            if (colIndex < 0 || colIndex > Grid.Cols.Count - 1)
                return;
            UpdateColumnText(Grid.Cols[colIndex]);
        }
        public void UpdateColumnText(Column col)
        {
            // Captions change only for columns managed by a QuoteColumnManager. A non-blank
            // ColNameOverride wins whatever the width.
            string rText = null;
            try
            {
                if (col.UserData is QuoteColumnManager)
                {
                    int colWidth = col.Width;
                    // On the sort column, the ascending glyph's width, or 10 when there is no
                    // glyph, is taken off the space available for text.
                    if (GetSortColumnIndex() == col.Index)
                        colWidth -= Grid.Glyphs[GlyphEnum.Ascending]?.Width ?? 10;
                    float width = 0f;
                    QuoteColumnManager qcm = col.UserData as QuoteColumnManager;
                    var font = Grid.Styles.Fixed.GetFont();
                    if (!String.IsNullOrWhiteSpace(qcm.MTCol.ColNameOverride))
                        rText = qcm.MTCol.ColNameOverride;
                    else
                    {
                        // Tries FullName, then ShortName, then ShortestName, measured in the
                        // fixed-row font. For example, a 60-pixel sort column with a 10-pixel
                        // glyph leaves 50. A 72-pixel full name fails and a 45-pixel short name
                        // fits, so the short name is used. ShortestName is used without measuring.
                        width = qcm.MTCol.FullName.Measure(font).Width;
                        if (width <= colWidth)
                        {
                            rText = qcm.MTCol.FullName;
                        }
                        else
                        {
                            width = qcm.MTCol.ShortName.Measure(font).Width;
                            if (width <= colWidth)
                            {
                                rText = qcm.MTCol.ShortName;
                            }
                            else
                            {
                                rText = qcm.MTCol.ShortestName;
                            }
                        }
                    }
                    col.Caption = rText;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"UpdateColumnText to {rText}. StackTrace: {MiscUtil.StackTrace}"));
            }
        }

        public void ResizeSymbolColumn()
        {
            //you need some delay for the tree expansion.
            if (IsClosed || IsDisposed || DelayedActionSymbolResize == null || colSymbol == null) return; //catch if the user switches filter options really fast.
            // The resize goes through DelayedActionSymbolResize instead of running now. The
            // callback checks IsClosed and IsDisposed again because it runs later.
            DelayedActionSymbolResize.ActionDelayedRestart(() =>
            {
                if (IsClosed || IsDisposed) return;//catch if the user switches filter options really fast.
                                                   //OR we switch module really fast
                if (Thread.CurrentThread.CurrentCulture.LCID != MTSettings.AppCulture.LCID)
                {
                    Thread.CurrentThread.CurrentCulture = MTSettings.AppCulture;
                }
                ResizeColumn(colSymbol.Index);
            }, false);
        }

        /// <summary>
        /// Every column, fixed ones included, is passed to ResizeColumn.
        /// </summary>
        protected void ResizeAllColumns()
        {
            if (IsDisposed) return;
            foreach (Column c in Grid.Cols)
            {
                ResizeColumn(c.Index);
            }
        }

        /// <summary>
        /// Returns the largest WidthLeft, or WidthRight when Left is false, over rows that have a
        /// CellImage, and 0 when none do. The walk stops at the first row holding more than one
        /// image on that side, after counting it. For example, widths 16, 20 and then 32 with a
        /// count of 2 give 32.
        /// </summary>
        public int GetSymbolImageWidth(bool Left = false)
        {
            int w = 0;
            foreach (Row r in Grid.Rows)
            {
                if (r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).CellImage != null)
                {
                    if (Left)
                    {
                        w = Math.Max(w, (r.UserData as QuoteRowManager).CellImage.WidthLeft);
                        if ((r.UserData as QuoteRowManager).CellImage.CountLeft > 1)
                        {
                            //if we have more than one symbol in this cell, then we don't need the total iteration
                            break;
                        }
                    }
                    else
                    {
                        w = Math.Max(w, (r.UserData as QuoteRowManager).CellImage.WidthRight);
                        if ((r.UserData as QuoteRowManager).CellImage.CountRight > 1)
                        {
                            //if we have more than one symbol in this cell, then we don't need the total iteration
                            break;
                        }
                    }
                }
            }
            return w;
        }
        public virtual void HightlightColumn(Column col, bool? IsBold = null, bool? IsHighlighted = null, bool NotifyChanged = false, bool forceUpdate = false)
        {
            // These columns are never restyled.
            if (col.Name == "TICK" || col.Name == "CHART" || col.Name == "PRESSURE" || col.Name == "QUOTETREND" || col.Name == "SHORTABLE")
                return;
            // The symbol column can't be highlighted. A highlight request becomes "keep current",
            // and the call ends there unless a bold change was asked for or forceUpdate is set.
            if (col.Name == "SYMBOL" && IsHighlighted == true)
            {
                IsHighlighted = null;
                if (IsBold == null && !forceUpdate)
                    return;
            }
            var cm = col.UserData as QuoteColumnManager;
            if (cm == null) return;
            bool curIsBold = col.IsBold();
            bool curIsHigh = col.IsHighlighted();
            // A null argument means keep the current state. When nothing would change, the method
            // returns unless forceUpdate is set.
            if (IsBold == null) IsBold = curIsBold;
            if (IsHighlighted == null) IsHighlighted = curIsHigh;
            if (!forceUpdate && IsBold == curIsBold && IsHighlighted == curIsHigh) return;

            // The header cell's alignment is captured before the style swap so it can be put back
            // afterwards.
            var ta = Grid.GetCellStyleDisplay(0, col.Index).TextAlign;
            string cssBold = $"ColBold-{col.Name}";
            string cssRegular = $"ColReg-{col.Name}";
            string cssBoldHigh = $"ColBoldHigh-{col.Name}";
            string cssRegularHigh = $"ColRegHigh-{col.Name}";
            // Four named styles per column are created once, keyed by column name. Only the bold
            // one is checked, so all four are assumed to exist together.
            if (!Grid.Styles.Contains(cssBold))
            {
                var styleBold = Grid.Styles.Add(cssBold);
                var styleReg = Grid.Styles.Add(cssRegular);
                var styleBoldHigh = Grid.Styles.Add(cssBoldHigh);
                var styleRegHigh = Grid.Styles.Add(cssRegularHigh);
                if (col.Style != null) //NOTE: This should be null.
                {
                    styleBold.MergeWith(col.Style);
                    styleReg.MergeWith(col.Style);
                }
                Trace.WriteLine($"QUOTE GRID - HighlightColumn: ColorScheme={Grid.ColorSchemeID}");
                try
                {
                    // The highlight variants take on the full-row highlight style. If that merge
                    // throws, they are kept without it.
                    styleBoldHigh.MergeWith(Grid.StyleHighlightFullRow);
                    styleRegHigh.MergeWith(Grid.StyleHighlightFullRow);
                }
                catch (Exception) { }
                styleBold.Font = Paintbox.Font(styleBold.Font, FontStyle.Bold);
                styleBoldHigh.Font = Paintbox.Font(styleBold.Font, FontStyle.Bold);
            }
            CellStyle cs = null;
            if (IsBold == true)
            {
                cs = Grid.Styles[IsHighlighted == true ? cssBoldHigh : cssBold];
                // Bolding the LAST column also bolds the font of the last-price range style.
                // Unbolding it sets that font back to regular.
                if (col.Name == "LAST" && Grid.StyleLastPriceRangeFore != null)
                {
                    Grid.StyleLastPriceRangeFore.Font = Paintbox.Font(Grid.StyleLastPriceRangeFore.Font, FontStyle.Bold);
                }
            }
            else
            {
                cs = Grid.Styles[IsHighlighted == true ? cssRegularHigh : cssRegular];
                if (col.Name == "LAST" && Grid.StyleLastPriceRangeFore != null)
                {
                    Grid.StyleLastPriceRangeFore.Font = new Font(Grid.StyleLastPriceRangeFore.Font, FontStyle.Regular);
                }
            }
            if (cs != null)
            {
                col.Style = cs;
                // Swapping the column style can change the header's alignment, so the captured
                // value is reapplied to cell 0 of the column.
                if (ta != Grid.GetCellStyleDisplay(0,col.Index).TextAlign)
                {//need to re-asssert the style. should put a cell style on top row by now, but row style isnt following suit.
                    Grid.GetCellRange(0, col.Index).StyleNew.TextAlign = ta;
                }
                UpdateDisplayFormats(col.Index);
            }
            // The new state is recorded on the column manager. With NotifyChanged set,
            // OnCurrentViewChanged is raised.
            cm.Bold = (bool)IsBold;
            cm.Highlight = (bool)IsHighlighted;
            if(NotifyChanged)            
                OnCurrentViewChanged();
        }
        public virtual bool IsBoldColumn(Column col)
        {
            return col.IsBold();
        }

        /// <summary>
        /// Overridable resize step. The base version delegates to baseResizeColumn.
        /// </summary>
        protected virtual void _resizeColumn(int colIndex)
        {
            baseResizeColumn(colIndex);
        }
        public void baseResizeColumn(int colIndex)
        {
            try
            {
                Column col = Grid.Cols[colIndex];
                // The symbol column recomputes the left and right image widths. The tree indent is
                // the left width with a minimum of 10, so 6 gives 10 and 24 gives 24.
                if (col == colSymbol)
                {//Using the symbol column as the trigger for image width calculations
                    LeftImageWidth = GetSymbolImageWidth(true);
                    RightImageWidth = GetSymbolImageWidth(false);

                    // When MTManagedWindow.UseC1Lock is on and the code is not in design mode, the
                    // indent change runs under C1Lock. The try/finally releases the lock even if
                    // setting the indent throws.
                    bool isLocked = MTManagedWindow.UseC1Lock && !D.IsInDesignMode;
                    if (isLocked) Monitor.Enter(MTManagedWindow.C1Lock);
                    try
                    {
                        if (LeftImageWidth <= 10)
                            Grid.Tree.Indent = 10;
                        else
                            Grid.Tree.Indent = LeftImageWidth;
                    }
                    finally
                    {
                        if (isLocked) Monitor.Exit(MTManagedWindow.C1Lock);
                    }
                    // The symbol column is autosized with the right image width as the extra
                    // argument, then its caption is refreshed.
                    Grid.AutoSizeCol(col.Index, RightImageWidth);
                    UpdateColumnText(col);
                    return;
                }
                //if right image is wider than col.Width then system auto-fits to include image
                if (col.AllowResizing && col.Visible && AllColumns[col.Name].AllowAutoResizing)
                {
                    int minWidth = 0;
                    if (col.UserData is QuoteColumnManager)
                    {
                        minWidth = (col.UserData as QuoteColumnManager).GetMinWidth();
                    }
                    //new autosize does measure vs orig which measures insert pixel width
                    Grid.AutoSizeCol(col.Index, 1);
                    //maintain min required size header size if col is Sort col.
                    col.Width = Math.Max(col.Width, minWidth);
                    UpdateColumnText(col);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sets an explicit width only on resizable, visible columns, then refreshes the caption
        /// for the new width.
        /// </summary>
        internal virtual void ResizeColumnW(int colIndex, int colWidth)
        {
            try
            {
                Column col = Grid.Cols[colIndex];
                if (!col.AllowResizing || !col.Visible) return;
                col.Width = colWidth;
                UpdateColumnText(col);
            }
            catch (Exception) { }
        }

        public void PopulateRowsAsync(bool Resubscribe = false)
        {
            PopulateRowsAsync(CurrentSymbolList, Resubscribe);
        }
        public virtual void PopulateRowsSync(bool Resubscribe = false) {
            // When inPopulateSymbolList is non-null it is used instead of CurrentSymbolList.
            if (inPopulateSymbolList != null)
                PopulateRowsSync(inPopulateSymbolList, Resubscribe); 
            else
                PopulateRowsSync(CurrentSymbolList, Resubscribe); 
        }

        //This is needed to avoid flooding the UI thread with too many outstanding frame updates.
        public void UpdateRowAsync(bool fromTickUpdate = false)
        {
            if (!IsLoaded || IsDisposed) return;

            // Exchange sets the flag to 1 and returns its old value. A non-zero old value means a
            // post is already queued, so this call is dropped and logged. After a successful post
            // the flag stays at 1 here, so later calls are skipped until something sets it back to
            // 0.
            if (Interlocked.Exchange(ref UpdateRowPostCount, 1) > 0)
            {
                //at this point command is outstanding in the message queue. don't pile more into the queue and continue processing
                UpdateRowSkippedLog();
                return;
            }

            try
            {
                if (!UIPost((a) =>
                {
                    UpdateRow(fromTickUpdate);
                }, null))
                {//cancelled
                    Interlocked.Exchange(ref UpdateRowPostCount, 0);
                    UpdateRowSkippedLog();
                }
            }
            catch (Exception)
            {
                // When posting throws, the flag is reset in the same way so updates are not
                // blocked for good.
                Interlocked.Exchange(ref UpdateRowPostCount, 0);
                UpdateRowSkippedLog();
            }
        }


        public bool IsChartCellVisible(int rowIndex)
        {
            // In grid mode the row must lie between TopRow and BottomRow, the CHART column must
            // exist, and that column must lie between LeftCol and RightCol. In tile mode any row
            // counts as visible when the tile handler includes a chart.
            if (DisplayType == BaseQuoteGridDisplayType.Grid)
            {
                if (rowIndex >= Grid.TopRow && rowIndex <= Grid.BottomRow && AllColumns["CHART"] != null && AllColumns["CHART"].InstanceExists)
                {
                    //See if the chart cell is visible be the user. We can ignore.
                    Column col = Grid.Cols["CHART"];
                    if (col.Index < Grid.LeftCol || col.Index > Grid.RightCol)
                        return false;
                    return true;
                }
            }
            else
            {
                //SYM, LAST, MOVE, PC, HI, LO
                if (tileHandler != null && tileHandler.IncludeChart)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsChartColVisible()
        {
            // Same test as IsChartCellVisible but without the row range, so it only asks whether
            // the chart column is on screen, or whether tiles include a chart.
            if (DisplayType == BaseQuoteGridDisplayType.Grid)
            {
                {
                    if (AllColumns["CHART"] == null || !AllColumns["CHART"].InstanceExists)
                        return false;

                    //See if the chart cell is visible be the user. We can ignore.
                    Column col = Grid.Cols["CHART"];
                    if (col.Index < Grid.LeftCol || col.Index > Grid.RightCol)
                        return false;

                    return true;
                }
            }
            else
            {
                //SYM, LAST, MOVE, PC, HI, LO
                if (tileHandler != null && tileHandler.IncludeChart)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// TRUE if that row index is within the visible range
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public bool IsRowVisible(int rowIndex)
        {
            try
            {
                // The range is inclusive. With TopRow 3 and BottomRow 20, rows 3 and 20 are
                // visible and row 21 is not.
                return !(rowIndex < Grid.TopRow || rowIndex > Grid.BottomRow);
            }
            catch (Exception)
            {
                Trace.WriteLine($"BaseQuoteGridUC.IsRowVisible: VERY LOW ERROR rowIndex={rowIndex}, IsClosed={IsClosed} IsDisposed={IsDisposed}");
                //often from threading issue
            }
            // When reading the visible range throws, the failure is traced and the row is reported
            // as not visible.
            return false;
        }

    }
}
