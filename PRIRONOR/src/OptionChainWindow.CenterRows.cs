/*
 * Rebuilds the center strike grid of an option chain window from the left and right side groups of
 * the current chain strategy. Each group index gets one data row per option, with values from the
 * strategy given both sides' contracts, plus one subtotal node that can be collapsed. The rebuild
 * holds the grid's cell-update lock and runs between BeginUpdate and EndUpdate, and a finally
 * block always ends the update and resizes. Afterwards it reapplies saved collapse states and
 * posts to the UI thread a step that restores the previous selection and linked symbol.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        void PopulateRowsCenter(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
        {
            // The auto-collapse request is used by this one populate and then cleared, so later
            // rebuilds keep whatever the user expanded.
            var autoCollapse = collapseMostCenter;
            collapseMostCenter = false;

            // st is taken before the side groups are fetched and symbols after, so the final trace
            // can split the fetch time from the total.
            var st = DateTime.UtcNow;
            List<OptionChainStrategy.SideGroup> left = CurrentChainStrategy.GetOptionsLeft();
            List<OptionChainStrategy.SideGroup> right = CurrentChainStrategy.GetOptionsRight();
            var symbols = DateTime.UtcNow;

            var gridUC = CenterGridUC;
            if (IsClosed || gridUC == null)
                return;
            // When the grid cannot take rows, the method leaves before touching the grid, its
            // selection or its collapse state.
            if (!gridUC.CanPopulateRows) return;
            // Missing sides become empty lists, so the counts, the indexing and the log messages
            // below can rely on non-null lists.
            if (left == null) left = new List<OptionChainStrategy.SideGroup>();
            if (right == null) right = new List<OptionChainStrategy.SideGroup>();
            // The side with more groups drives the loop, and the right side wins a tie. For
            // example, with 3 left groups and 5 right groups, groups 3 and 4 get a null left
            // contract.
            var groupList = left.Count > right.Count ? left : right;
            // The lock stops other cell updates on this grid from interleaving with the row
            // rebuild.
            lock (gridUC.Grid.CellUpdateLock)
            {
                string mssg = string.Format("Symbol={0}, WinID={1}, LeftCount={2}, RightCount={3}", StrSymbol, WinID, left.Count, right.Count);
                // The start trace is written only when this logging level is on and developer mode
                // is set, while the end trace needs only the level.
                if (MTLogging.Level(GROUP_COUNTER_INC) && MTSettings.IsDeveloper)
                    System.Diagnostics.Trace.WriteLine("OptionChainWindow - POPULATE CENTER started. " + mssg);
                int groupCount = 0;
                SuspendLayout();

                gridUC.Grid.BeginUpdate();
                try
                {
                    //Remember selection
                    int InitSelTopIndex = gridUC.Grid.Selection.TopRow;
                    int InitSelBottomIndex = gridUC.Grid.Selection.BottomRow;
                    string InitSelTopItemID = null;
                    string InitSelBottomItemID = null;
                    // Index 0 is skipped as the header row. An ItemID is kept only for rows backed
                    // by a QuoteRowManager, so the selection can be matched again after the
                    // rebuild.
                    if (InitSelTopIndex > 0 && gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)
                    {
                        InitSelTopItemID = (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
                    }
                    if (InitSelBottomIndex > 0 && gridUC.Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager)
                    {
                        InitSelBottomItemID = (gridUC.Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID;
                    }
                    // The grid is cut back to its single header row, and every data and node row
                    // below is rebuilt.
                    gridUC.Grid.Rows.Count = 1;
                    int colcount = 1;
                    int collapsableCount = 0;
                    int rowCounter = 0;
                    Row row = null;
                    Node rowNode = null;
                    List<Node> rowNodes = new List<Node>();
                    int numCenterCols = CurrentChainStrategy.GetNumCenterColumnsStatic();
                    groupCount = groupList.Count;
                    for (int grpId = 0; grpId < groupCount; grpId++)
                    {
                        OptionChainStrategy.SideGroup gp2 = groupList[grpId];
                        // This is the row count before the group's rows are added, and it is where
                        // an above-data node is inserted. Example: with only the header, the first
                        // group's 4 rows go to indexes 1 to 4, then the node is inserted at 1 and
                        // pushes them to 2 to 5.
                        colcount = gridUC.Grid.Rows.Count;
                        rowCounter = 0;
                        for (int innerID = 0; innerID < gp2.Options.Count; innerID++)
                        {
                            // A return here, or at the later IsClosed check, still passes through
                            // the finally block, so EndUpdate and ResumeLayout run.
                            if (IsClosed)
                                return;
                            try
                            {
                                // The row is added before its cells are filled. If filling throws,
                                // the partly filled row stays in the grid, is still counted, and
                                // the group still gets its node.
                                row = gridUC.Grid.Rows.Add();
                                for (int paramID = 0; paramID < numCenterCols; paramID++)
                                {
                                    MTSymbolContract symLeft, symRight;
                                    symLeft = null;
                                    // Both sides are read at the same group and option position. A
                                    // side with fewer groups gives a null contract for the
                                    // strategy to handle.
                                    if (left != null && left.Count > grpId)
                                        symLeft = left[grpId].Options[innerID];
                                    symRight = null;
                                    if (right != null && right.Count > grpId)
                                        symRight = right[grpId].Options[innerID];

                                    string val;
                                    val = CurrentChainStrategy.GetCenterStaticValue(paramID, symLeft, symRight);

                                    row[paramID] = val;
                                }
                            }
                            catch (Exception e)
                            {
                                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e);
                                MTError.AddError(err);
                            }
                            ++rowCounter;
                        }
                        // A group with no options gets no subtotal node.
                        if (rowCounter > 0)
                        {
                            try
                            {
                                // The node goes above the group's rows as in the call and put grids, so
                                // each strike lines up with its options.
                                if (gridUC.Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
                                {
                                    rowNode = gridUC.Grid.Rows.InsertNode(colcount, 1);
                                    row = rowNode.Row;
                                }
                                else
                                {
                                    // Otherwise the node is appended after the group's rows.
                                    rowNode = gridUC.Grid.Rows.AddNode(1);
                                    row = rowNode.Row;
                                }
                                // rowNodes keeps nodes in grid order, and that order is the index
                                // used to save and restore collapse states.
                                rowNodes.Add(rowNode);
                                ++collapsableCount;
                                // The first node stays expanded and every later one is collapsed
                                // when auto-collapse was requested. The non-short-circuit &
                                // evaluates both operands, with the same result here.
                                if (collapsableCount > 1 & autoCollapse)
                                    rowNode.Collapsed = true;
                                row.Style = gridUC.Grid.StyleSubTotal;
                            }
                            catch (Exception e)
                            {
                                var rs = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e);
                                MTError.AddError(rs);
                            }
                        }
                    }
                    // A trailing row styled as empty area, including its fixed cell, ends the
                    // grid.
                    row = gridUC.Grid.Rows.Add();
                    row.Style = gridUC.Grid.Styles.EmptyArea;
                    row.StyleFixed = gridUC.Grid.Styles.EmptyArea;
                    gridUC.UpdateRowAsync();
                    gridUC.UpdateRow(null);
                    // Saved collapse states are keyed by node position, so they are applied only
                    // when they were saved for this same chain symbol and chain type.
                    var csskey = string.Format("{0}:{1}", CurrentChainStrategy?.Chain?.Symbol, CurrentChainStrategy?.ChainType);
                    if (_savedCollapsedNodes != null && lastSavedCollpasedNodesHash == csskey)
                    {
                        var ir = inRowCollapse;
                        // inRowCollapse is set while the saved states are applied, and its
                        // previous value is put back afterwards rather than forced to false.
                        inRowCollapse = true;
                        for (var j = 0; j < rowNodes.Count; j++)
                        {
                            bool v;
                            if (_savedCollapsedNodes.TryGetValue(j, out v))
                                rowNodes[j].Collapsed = v;
                        }
                        inRowCollapse = ir;
                    }

                    if (IsClosed)
                        return;
                    //Check for previous focus
                    if (InitSelTopIndex < gridUC.Grid.Rows.Fixed || InitSelTopIndex >= gridUC.Grid.Rows.Count || !(gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager) || InitSelTopItemID != (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID)
                    {
                        InitSelTopIndex = -1;
                    }
                    if (InitSelBottomIndex < gridUC.Grid.Rows.Fixed || InitSelBottomIndex >= gridUC.Grid.Rows.Count || !(gridUC.Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager) || InitSelBottomItemID != (gridUC.Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID)
                    {
                        InitSelBottomIndex = -1;
                    }
                    // In absolute-restore mode the rows are searched by ItemID. FirstOrDefault
                    // yields 0 when nothing matches, and the later > 0 test treats 0 as no
                    // selection.
                    if (gridUC.RestoreSelectionAbsolute && InitSelTopIndex <= 0 && !(InitSelBottomIndex > 0))
                    {
                        InitSelTopIndex = gridUC.Grid.Rows
                            .Cast<Row>()
                            .Where(r => r.UserData is QuoteRowManager && ((QuoteRowManager)r.UserData).GridSymbol.ItemID == InitSelTopItemID)
                            .Select(r => r.Index).FirstOrDefault();
                        InitSelBottomIndex = gridUC.Grid.Rows
                            .Cast<Row>()
                            .Where(r => r.UserData is QuoteRowManager && ((QuoteRowManager)r.UserData).GridSymbol.ItemID == InitSelBottomItemID)
                            .Select(r => r.Index).FirstOrDefault();
                    }
                    InitSelTopItemID = InitSelBottomItemID = null;
                    // The absolute-restore request is used by one populate only.
                    gridUC.RestoreSelectionAbsolute = false;

                    if (InitSelTopIndex > 0 || InitSelBottomIndex > 0)
                    {
                        // When one end of the selection was lost, it takes the other end's index,
                        // so the restore selects that single row.
                        if (InitSelTopIndex < 0)
                            InitSelTopIndex = InitSelBottomIndex;
                        else if (InitSelBottomIndex < 0)
                            InitSelBottomIndex = InitSelTopIndex;
                        // The restore runs later on the UI thread, when the row count may have
                        // changed. The indexes are therefore clamped to the data rows, from the
                        // first non-fixed row to the last row.
                        UIPost((a) =>
                        {
                            if (IsClosed || this.IsDisposed)
                                return;
                            if (gridUC.Grid.Rows.Count > gridUC.Grid.Rows.Fixed)
                            {
                                InitSelTopIndex = Math.Max(gridUC.Grid.Rows.Fixed, Math.Min(InitSelTopIndex, gridUC.Grid.Rows.Count - 1));
                                InitSelBottomIndex = Math.Max(gridUC.Grid.Rows.Fixed, Math.Min(InitSelBottomIndex, gridUC.Grid.Rows.Count - 1));
                                // InForcedRowSelect marks that this Row and RowSel change comes
                                // from the restore and not from the user.
                                gridUC.InForcedRowSelect = true;
                                gridUC.Grid.Row = InitSelTopIndex;
                                gridUC.Grid.RowSel = InitSelBottomIndex;
                                gridUC.InForcedRowSelect = false;

                                // The link group receives the top selected symbol only when a
                                // reset was requested and a link color is set. The request flag is
                                // cleared either way.
                                if (gridUC.ResetLinkedSymbol && (int)SymbolLinkColor != 0)
                                {
                                    if (gridUC.IsSymbolRow(gridUC.Grid.Rows[InitSelTopIndex]) && gridUC.Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)
                                        MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, (gridUC.Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).mtSymbol, null, 0);
                                }
                                gridUC.ResetLinkedSymbol = false;
                            }
                        });
                    }
                    else
                    {
                        // With no selection to restore, the link reset uses the grid's current row
                        // instead.
                        UIPost((a) =>
                        {
                            if (IsClosed || this.IsDisposed)
                                return;
                            try
                            {
                                if (gridUC.ResetLinkedSymbol && (int)SymbolLinkColor != 0)
                                {
                                    if (gridUC.IsSymbolRow(gridUC.Grid.Rows[gridUC.Grid.Row]) && gridUC.Grid.Rows[gridUC.Grid.Row].UserData is QuoteRowManager)
                                        MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, (gridUC.Grid.Rows[gridUC.Grid.Row].UserData as QuoteRowManager).mtSymbol, null, 0);
                                }
                                gridUC.ResetLinkedSymbol = false;
                            }
                            catch (Exception exc)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, exc,
                                    string.Format("OptionChainWindow.POPULATE1" ));
                            }
                        });
                    }
                }
                catch (Exception exc)
                {
                    // The failure log carries the grid name and group counts so that a failed
                    // rebuild can be traced to its chain.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, exc,
                        string.Format("OptionChainWindow.POPULATE2 Grid={0}, groupCount={1} GroupList.Count={2} : {3}", gridUC.Name, groupCount, groupList.Count, mssg));
                }
                finally
                {
                    try
                    {
                        // These calls end the BeginUpdate and SuspendLayout made before the try,
                        // even after an exception or an early return.
                        gridUC.Grid.EndUpdate();
                        this.ResumeLayout();
                        if (MTLogging.Level(GROUP_COUNTER_INC))
                            System.Diagnostics.Trace.WriteLine(string.Format("OptionChainWindow - POPULATE CENTER ENDED. Symbol={0}, WinID={1}, LeftCount={2}, RightCount={3}", StrSymbol, WinID, left.Count, right.Count));
                        // CenterValLookup is emptied after every rebuild.
                        CenterValLookup.Clear();
                    }
                    catch (Exception e)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e,
                            "OptionChainWindow.POPULATE3");
                    }
                    // Resizing and the scroll bar update sit outside the inner try, so they run
                    // even when ending the update failed.
                    ResizeCenter();
                    UpdateScrollBar();
                }
            }
            // The timing trace is written on every run that gets past the early returns, and it
            // reports the total time and the side-fetch time in milliseconds and ticks.
            var ed = DateTime.UtcNow;
            System.Diagnostics.Trace.WriteLine(string.Format("POPULATE CENTER {0}, {1} ms, {2} ticks, SYMBOLS: {3} ms, {4} ticks", CurrentChainStrategy.ChainType, (ed.Ticks - st.Ticks) / TimeSpan.TicksPerMillisecond, ed.Ticks - st.Ticks
                , (symbols.Ticks - st.Ticks) / TimeSpan.TicksPerMillisecond, symbols.Ticks - st.Ticks));
        }
    }
}
