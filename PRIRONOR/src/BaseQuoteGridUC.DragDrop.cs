/*
 * Builds and reads the drag-and-drop and copy payloads for the quote grid. GridGetDragData walks
 * the selected rows and packs them into a DataObject under custom format names: row indices,
 * separator rows, serialized portfolio items and transactions, position and symbol lists, and tab-
 * and line-separated text. baseGridDropHandler reads one of those formats back per call. Drops
 * from the same grid move columns, separators or rows, or remove them when dropped on the trash
 * can. Drops from elsewhere insert a column or add portfolio items after the item
 * _findPreviousPortItem picks for the target row. RemoveRows and ProcessNodeDrop adjust the
 * selection, group IDs and portfolio order when rows leave or change group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;

using PRIRONOR;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Trading;

namespace PRIRONOR {
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading {

        #region Drag'n'drop

        /// <summary>
        /// Returns null when no selected row yields a symbol, or when a non-symbol row such as a
        /// separator is reached inside a multi-row drag selection. ForCOPY builds clipboard text
        /// from cell values. symbolsOnly limits the output to symbols and skips the portfolio-item,
        /// position and transaction lists.
        /// </summary>
        private DataObject GridGetDragData(C1FlexGrid grid, bool ForCOPY, bool symbolsOnly) {
            List<PortItem> retSymbolList = new List<PortItem>();
            List<MTTradePosition> retPosList = new List<MTTradePosition>();
            List<MTTradeTransaction> retTransList = new List<MTTradeTransaction>();
            List<MTSymbol> retSymbols = new List<MTSymbol>();
            List<int> retRows = new List<int>();
            List<int> retSepRows = new List<int>();
            StringBuilder sbSelectedRowsText = new StringBuilder();
            DataObject retVal = new DataObject();
            bool atLeastOneSymbol = false;
            // Stays -1 unless copying symbols only while CopySymbolColumn is set and a symbol
            // column exists. A non-negative value switches every visible row to the symbol-column
            // branch inside the loop.
            int symbolColIndex = -1;

            if (ForCOPY & symbolsOnly && CopySymbolColumn && colSymbol != null)
                symbolColIndex = ((RowCol)colSymbol).Index;

            //When copying selected rows, copy the headers nicely
            if (ForCOPY && !symbolsOnly && DisplayType == BaseQuoteGridDisplayType.Grid) {
                // The header uses the same column filter as the per-row copy below, so captions
                // line up with the tab-separated cells. Hidden columns other than SYMBOL are
                // skipped, and so are CHART, QUOTETREND and PRESSURE.
                foreach (Column c in ((C1FlexGridBase)Grid).Cols) {
                    //Skip "fake" columns and symbol columns with Chart/QuoteTrend
                    if ((!((RowCol)c).Visible && c.Name != "SYMBOL") || c.Name == "CHART" ||
                        c.Name == "QUOTETREND" || c.Name == "PRESSURE")
                        continue;
                    sbSelectedRowsText.Append(c.Caption);
                    sbSelectedRowsText.Append("\t");
                }
                // Every line, the header included, ends with CRLF. Each cell, including the last
                // one, is followed by a tab.
                sbSelectedRowsText.Append("\r\n");
            }

            // Rows are visited from the selection's top row to its bottom row in order, and hidden
            // rows are skipped in both branches.
            for (int i = ((C1FlexGridBase)grid).Selection.TopRow; i <= ((C1FlexGridBase)grid).Selection.BottomRow; i++) {

                #region For Symbol column
                if (symbolColIndex >= 0 && ((RowCol)((C1FlexGridBase)grid).Rows[i]).Visible) {
                    object cellValue = ((C1FlexGridBase)Grid)[i, symbolColIndex];
                    // A separator row has no symbol cell value, so it adds nothing here.
                    if (cellValue == null)
                        continue;
                    // Each symbol cell becomes both an MTSymbol and one text line. The continue
                    // bypasses all of the row-manager handling below.
                    string text = cellValue.ToString();
                    retSymbols.Add(new MTSymbol(text));
                    sbSelectedRowsText.Append(text);
                    sbSelectedRowsText.Append("\r\n");
                    atLeastOneSymbol = true;
                    continue;
                }
                #endregion
                #region Normal quote rows
                // Rows whose UserData is not a QuoteRowManager are ignored entirely.
                if (((RowCol)((C1FlexGridBase)grid).Rows[i]).Visible)
                    if (((RowCol)((C1FlexGridBase)grid).Rows[i]).UserData is QuoteRowManager) {
                        QuoteRowManager currRow = ((RowCol)((C1FlexGridBase)grid).Rows[i]).UserData as QuoteRowManager;
                        // Rows showing the N/A symbol add nothing and do not count toward
                        // atLeastOneSymbol.
                        if (currRow.mtSymbol.Symbol == "N/A")
                            continue;

                        // This is set before the symbol-row check. A selection holding only
                        // separator or total rows therefore still passes the final
                        // atLeastOneSymbol test.
                        atLeastOneSymbol = true;

                        #region For Copying
                        if (ForCOPY) {
                            #region For Columns
                            if (!symbolsOnly && DisplayType == BaseQuoteGridDisplayType.Grid)
                                foreach (Column col1 in ((C1FlexGridBase)Grid).Cols) {
                                    //Skip "fake" columns and symbol columns with Chart/QuoteTrend
                                    if ((!((RowCol)col1).Visible && col1.Name != "SYMBOL") ||
                                        col1.Name == "CHART" || col1.Name == "QUOTETREND" || col1.Name == "PRESSURE")
                                        continue;
                                    // A null cell still gets its trailing tab, which keeps later
                                    // columns aligned. Float, double and decimal values get group
                                    // separators and up to eight decimals, so 1234.5 becomes
                                    // 1,234.5 under an English culture.
                                    if (col1[i] != null) {
                                        if (col1[i].GetType() == typeof(float))
                                            sbSelectedRowsText.Append(((float)col1[i]).ToString("#,###,###,###,##0.########"));
                                        else if (col1[i].GetType() == typeof(double))
                                            sbSelectedRowsText.Append(((double)col1[i]).ToString("#,###,###,###,##0.########"));
                                        else if (col1[i].GetType() == typeof(decimal))
                                            sbSelectedRowsText.Append(((decimal)col1[i]).ToString("#,###,###,###,##0.########"));
                                        else
                                            sbSelectedRowsText.Append(col1[i]);
                                    }
                                    sbSelectedRowsText.Append("\t");
                                } // Column iteration
                            #endregion Columns
                            else {
                                // This runs when copying outside grid display, or when copying
                                // symbols only without a usable symbol column. It writes one value
                                // per line: the separator's own symbol text, or else the SYMBOL
                                // column cell.
                                if (currRow.mtSymbol.IsSeparator)
                                    sbSelectedRowsText.Append(currRow.mtSymbol.Symbol);
                                else
                                    sbSelectedRowsText.Append(((C1FlexGridBase)Grid).Cols["SYMBOL"][i]);
                            }
                            sbSelectedRowsText.Append("\r\n");
                        } // For Copy
                        #endregion

                        #region For Dragging
                        // Symbol rows feed the drag lists. When copying, their text was already
                        // written above, so the DisplaySymbol line is added only for dragging.
                        if (IsSymbolRow(((C1FlexGridBase)grid).Rows[i])) {
                            retSymbols.Add(currRow.mtSymbol);
                            if (!ForCOPY) {
                                sbSelectedRowsText.Append(currRow.mtSymbol.DisplaySymbol);
                                sbSelectedRowsText.Append("\r\n");
                            }
                            // GridSymbol lands in at most one list, chosen by its runtime type.
                            // Any other type contributes only the MTSymbol.
                            if (!symbolsOnly) {
                                if (currRow.GridSymbol is PortItem)
                                    retSymbolList.Add(currRow.GridSymbol as PortItem);
                                else if (currRow.GridSymbol is MTTradePosition)
                                    retPosList.Add(currRow.GridSymbol as MTTradePosition);
                                else if (currRow.GridSymbol is MTTradeTransaction)
                                    retTransList.Add(currRow.GridSymbol as MTTradeTransaction);
                            }
                        } else {
                            // Non-symbol rows are skipped when copying, when
                            // IgnoreNonDraggableRows is set, or when they are total rows.
                            // Otherwise a separator can only be dragged alone. A multi-row
                            // selection returns null, and a single row yields a separator payload
                            // with its index and ends the loop.
                            if (IgnoreNonDraggableRows || ForCOPY || IsTotalRow(((C1FlexGridBase)grid).Rows[i]))
                                continue;

                            if (((C1FlexGridBase)grid).Selection.TopRow != ((C1FlexGridBase)grid).Selection.BottomRow)
                                return null;

                            retSepRows.Add(((RowCol)((C1FlexGridBase)grid).Rows[i]).Index);
                            retVal.SetData("PRIRONOR.QuoteGridQuoteGridSeparator", retSepRows);
                            break;
                        }
                        // Only symbol rows reach this line, so QuoteGridRows holds the grid
                        // indices of draggable symbol rows in selection order.
                        retRows.Add(((RowCol)((C1FlexGridBase)grid).Rows[i]).Index);
                        #endregion
                    }
                #endregion
            }

            if (!atLeastOneSymbol)
                return null; // Don't do anything, because nothing will be dragable.

            // A separator drag carries only the separator format. Symbol lists and text are not
            // attached.
            if (retSepRows.Count > 0) {
                retVal.SetData("PRIRONOR.QuoteGridQuoteGridSeparator", retSepRows);
                return retVal;
            }


            // The row-index list is attached even when it is empty. The other formats are attached
            // only when they have entries.
            retVal.SetData("PRIRONOR.QuoteGridRows", retRows);
            if (retSymbolList.Count > 0) {
                // Portfolio items and transactions travel as serialized strings, while positions
                // and symbols travel as list objects. The drop handler accepts the first two only
                // when they arrive as strings.
                retVal.SetData("PRIRONOR.PortItems", Serializer.Serialize(retSymbolList, false, false));
            }
            if (retPosList.Count > 0)
                retVal.SetData("PRIRONOR.TradePositions", retPosList);
            if (retTransList.Count > 0) {
                List<MTTradeTransaction> list = new List<MTTradeTransaction>();
                foreach (var p in retTransList) {
                    list.Add(p.Copy(false));
                }
                var xmlData = Serializer.Serialize(list, false, false);
                retVal.SetData("PRIRONOR.TradeTransactions", xmlData);
            }
            if (retSymbols.Count > 0)
                retVal.SetData("PRIRONOR.MTSymbols", retSymbols);
            // The text is stored both as the DataFormats.Text entry and through SetText, so
            // plain-text targets and the drop handler's Text case can both read it.
            if (sbSelectedRowsText.Length > 0) {
                retVal.SetData(DataFormats.Text, sbSelectedRowsText.ToString());
                retVal.SetText(sbSelectedRowsText.ToString(), TextDataFormat.Text);
            }

            return retVal;
        }

        /// <summary>
        /// Collects the PortItems behind the given row indices and moves the grid cursor to the
        /// nearest symbol row below the highest removed row, or failing that above the lowest. It
        /// then asks the portfolio to remove the items. Indices at or beyond the row count and rows
        /// without a QuoteRowManager are ignored. Any exception is logged rather than rethrown.
        /// </summary>
        public virtual void RemoveRows(IEnumerable<int> RowIndices) {
            try {
                // Cleared on every call. It becomes true only when a removed row's symbol equals
                // the symbol linked to this window's link color.
                ResetLinkedSymbol = false;
                if (RowIndices == null || RowIndices.Count() == 0)
                    return;

                List<PortItem> retItems = new List<PortItem>();
                // minRow starts at the row count and maxRow at 0. With rows 4 and 7 given, they
                // end as 4 and 7; with no usable index they keep their starting values.
                int minRow = ((C1FlexGridBase)Grid).Rows.Count, maxRow = 0;
                string linkedSymbol = null;
                if (MTParent.SymbolLinkColor != MTContentWindow.LinkColorPriority.None) {
                    MTSymbol mtS = MTSettings.SymbolLinkMgr.GetGroupSymbol(MTParent.SymbolLinkColor);
                    if (mtS != null)
                        linkedSymbol = mtS.Symbol;
                }
                int count = ((C1FlexGridBase)Grid).Rows.Count;
                foreach (int tmpRow in RowIndices) {
                    if (tmpRow < count && ((C1FlexGridBase)Grid).Rows[tmpRow].UserData is QuoteRowManager) {
                        retItems.Add((((C1FlexGridBase)Grid).Rows[tmpRow].UserData as QuoteRowManager).PortItemSymbol);
                        maxRow = Math.Max(maxRow, tmpRow);
                        minRow = Math.Min(minRow, tmpRow);
                        if (linkedSymbol != null && linkedSymbol == (((C1FlexGridBase)Grid).Rows[tmpRow].UserData as QuoteRowManager).GridSymbol.Symbol)
                            ResetLinkedSymbol = true;
                    }
                }
                // The search first looks downward from maxRow+1 for a visible symbol row. It then
                // looks upward from minRow-1 without a visibility check and stops before row 0.
                // For example, removing rows 5 and 6 of 10 selects row 7 if that is a visible
                // symbol row.
                int selectRow = -1;
                // Now move selection next to deleted rows
                for (int i = maxRow + 1; i < ((C1FlexGridBase)Grid).Rows.Count; i++) {
                    if (((C1FlexGridBase)Grid).Rows[i].IsVisible && IsSymbolRow(((C1FlexGridBase)Grid).Rows[i])) {
                        selectRow = i;
                        break;
                    }
                }
                if (selectRow < 0) {
                    for (int i = minRow - 1; i > 0; i--) {
                        if (IsSymbolRow(((C1FlexGridBase)Grid).Rows[i])) {
                            selectRow = i;
                            break;
                        }
                    }
                }
                // Row 0 is never selected, and RestoreSelectionAbsolute is flagged only when a new
                // row was chosen.
                if (selectRow > 0) {
                    ((C1FlexGridBase)Grid).Row = selectRow;
                    RestoreSelectionAbsolute = true;
                }
                // This method does not delete grid rows itself. It only tells the portfolio to
                // drop the items, and only when portfolios are in use.
                if (UsePortfolios)
                    Portfolio.RemoveSymbols(retItems, true, true);
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $@"BaseQuoteGrid.RemoveRows {Name}");
            }
        }

        /// <summary>
        /// Handles the single data format named by DataType, with target as the drop's column or
        /// row index. It returns true when a case handled the format, including cases that end up
        /// doing nothing. It returns false when no case matches or when a payload could not be
        /// read.
        /// </summary>
        public bool baseGridDropHandler(C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target) {
            var data = e.Data;
            // Same-grid drops cover column moves, separator moves and row moves. Any other format
            // from the same grid falls through to return false.
            if (DDManager.DragSource == gridTarget) {
                switch (DataType) {
                    // Move a column
                    case "PRIRONOR.QuoteGridColumn": {
                            Object retCol = data.GetData("PRIRONOR.QuoteGridColumn");
                            if (retCol is QuoteColumnManager) {
                                QuoteColumnManager tmpColManager = (QuoteColumnManager)retCol;
                                int column = ((RowCol)tmpColManager.ParentColumn).Index;
                                if (column >= 0) {
                                    if (DDManager.TrashCanDropped) {
                                        RemoveColumn(column);
                                    } else {
                                        // target is clamped to the last column. When a column
                                        // moves right, target is reduced by one because taking the
                                        // column out shifts the later ones left. For example,
                                        // column 2 dropped at target 5 is moved to index 4.
                                        if (target > ((C1FlexGridBase)gridTarget).Cols.Count - 1)
                                            target = ((C1FlexGridBase)gridTarget).Cols.Count - 1;
                                        else if (column < target) target--;
                                        ((RowCol)((C1FlexGridBase)gridTarget).Cols[column]).Move(target);
                                        OnCurrentViewChanged();
                                    }
                                }
                                // SaveView runs for every QuoteColumnManager payload, including
                                // trash-can removals and a negative index.
                                SaveView();
                            }
                        }
                        return true;
                    case "PRIRONOR.QuoteGridQuoteGridSeparator": {
                            List<int> retVal = (List<int>)data.GetData("PRIRONOR.QuoteGridQuoteGridSeparator");
                            if (retVal == null)
                                return true;
                            // The Row objects are captured before any move. Each index is read
                            // again from its Row after earlier moves have shifted it.
                            List<Row> moveRows = new List<Row>();
                            foreach (int rowNumber in retVal) {
                                moveRows.Add(((C1FlexGridBase)(DDManager.DragSource as C1FlexGrid)).Rows[rowNumber]);
                            }
                            target = Math.Min(target, ((C1FlexGridBase)gridTarget).Rows.Count);
                            foreach (Row rowToMove in moveRows) {
                                // Each following row is placed just after the one moved before it,
                                // which keeps the dragged order.
                                ProcessNodeDrop(((RowCol)rowToMove).Index, target); // adapt group
                                target = ((RowCol)rowToMove).Index + 1;
                            }
                        }
                        return true;
                    // Move rows
                    case "PRIRONOR.QuoteGridRows": {
                            List<int> retVal = (List<int>)data.GetData("PRIRONOR.QuoteGridRows");
                            if (retVal == null)
                                return true;
                            if (DDManager.TrashCanDropped) {
                                RemoveRows(retVal);
                            } else if (Grid.Nodes.Count() == 0 || Grid.Nodes[0].Nodes.Count() == 0 || GetSortColumnIndex() == ((RowCol)colDefSort).Index) {
                                List<Row> moveRows = new List<Row>();
                                foreach (int rowNumber in retVal) {
                                    moveRows.Add(((C1FlexGridBase)(DDManager.DragSource as C1FlexGrid)).Rows[rowNumber]);
                                }
                                target = Math.Min(target, ((C1FlexGridBase)gridTarget).Rows.Count);
                                foreach (Row gridRow in moveRows) {
                                    // A row above the target leaves a gap when it moves, so it
                                    // goes to target-1. For example, row 3 dropped at target 8
                                    // lands at 7, while row 9 dropped at 8 lands at 8.
                                    if (((RowCol)gridRow).Index < target) {
                                        ((RowCol)gridRow).Move(target - 1);
                                        updateRowInternalData(target - 1);
                                    } else {
                                        ((RowCol)gridRow).Move(target);
                                        updateRowInternalData(target);
                                    }
                                    if ((((RowCol)gridRow).UserData as QuoteRowManager)?.PortItemSymbol != null)
                                        (((RowCol)gridRow).UserData as QuoteRowManager).PortItemSymbol.Pos = -1;
                                    target = ((RowCol)gridRow).Index + 1;
                                }
                                // The cursor follows the first moved row to its new index.
                                if (moveRows.Count > 0) {
                                    ((C1FlexGridBase)Grid).Row = ((RowCol)moveRows[0]).Index;
                                }
                            }
                            // These also run after a trash-can removal.
                            if (UsePortfolios)
                                updatePortfolioSymbols();
                            TotalUpdate();
                        }
                        return true;
                    default:
                        break;
                }
            } else { // DragSource isn't current grid
                switch (DataType) {
                    // From another source, a column payload must be an MTColumn. Anything else
                    // breaks out of the switch and the method returns false.
                    case "PRIRONOR.QuoteGridColumn": {
                            Object retCol = data.GetData("PRIRONOR.QuoteGridColumn");
                            if (retCol is MTColumn)
                                return InsertColumn((MTColumn)retCol, target);
                            break;
                        }
                    case "PRIRONOR.TradePositions": {
                            var retVal = data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;
                            if (retVal == null)
                                break;
                            // Each position becomes a new PortItem with QTY and Paid truncated to
                            // eight decimals and a new ID. Unless CanReorder is true, the items
                            // are appended. Otherwise they go after the item _findPreviousPortItem
                            // returns for the target row. Without portfolios nothing is added, but
                            // true is still returned.
                            List<PortItem> newItems = new List<PortItem>();
                            foreach (var pos in retVal) {
                                var it = PortItem.NewPortItem(pos);
                                it.QTY = MTUtil.MTTruncate(it.QTY, 8);
                                it.Paid = MTUtil.MTTruncate(it.Paid, 8);
                                it.GenerateNewID();
                                newItems.Add(it);
                            }
                            if (UsePortfolios && Portfolio.CanReorder != true) {
                                Portfolio.AddSymbols(newItems, true);
                                return true;
                            }
                            if (UsePortfolios) {
                                PortItem prev = _findPreviousPortItem(target);
                                Portfolio.InsertSymbols(newItems, prev, true);
                            }
                        }
                        return true;
                    case "PRIRONOR.TradeTransactions": {
                            List<MTTradeTransaction> retVal = null;
                            var retTmp = data.GetData("PRIRONOR.TradeTransactions");
                            if (retTmp is string)
                                retVal = Serializer.Deserialize<List<MTTradeTransaction>>(retTmp as string, false);
                            if (retVal == null) return false;
                            List<PortItem> newItems = new List<PortItem>();
                            // Transactions are rounded to eight decimals rather than truncated. A
                            // sell makes the quantity negative, so a sale of 10 gives QTY -10.
                            foreach (var trans in retVal) {
                                var it = PortItem.NewPortItem(trans);
                                it.QTY = Math.Round(it.QTY, 8);
                                if (trans.IsSell)
                                    it.QTY *= -1;
                                it.Paid = Math.Round(it.Paid, 8);
                                it.GenerateNewID();
                                newItems.Add(it);
                            }
                            if (UsePortfolios && Portfolio.CanReorder != true) {
                                Portfolio.AddSymbols(newItems, true);
                                return true;
                            }
                            if (UsePortfolios) {
                                PortItem prev = _findPreviousPortItem(target);
                                Portfolio.InsertSymbols(newItems, prev, true);
                            }
                        }
                        return true;
                    case "PRIRONOR.PortItems": {
                            List<PortItem> retVal = null;
                            var retTmp = data.GetData("PRIRONOR.PortItems");
                            if (retTmp is string)
                                retVal = Serializer.Deserialize<List<PortItem>>(retTmp as string, false);
                            // Only a serialized string payload is accepted; anything else returns
                            // false. Each item is rebuilt through NewPortItem and given a new ID
                            // before insertion.
                            if (retVal == null) return false;
                            List<PortItem> newItems = new List<PortItem>();
                            foreach (var pos in retVal) {
                                var it = PortItem.NewPortItem(pos);
                                it.GenerateNewID(); // creates new portItem ID
                                newItems.Add(it);
                            }
                            if (UsePortfolios && Portfolio.CanReorder != true) {
                                Portfolio.AddSymbols(newItems, true);
                                return true;
                            }
                            if (UsePortfolios) {
                                PortItem prev = _findPreviousPortItem(target);
                                Portfolio.InsertSymbols(newItems, prev, true);
                            }
                        }
                        return true;
                    // Symbol lists go straight to the portfolio, appended or inserted after the
                    // previous item under the same CanReorder rule.
                    case "PRIRONOR.MTSymbols": {
                            var retVal = data.GetData("PRIRONOR.MTSymbols") as List<MTSymbol>;
                            if (UsePortfolios && Portfolio.CanReorder != true) {
                                Portfolio.AddSymbols(retVal, true);
                            } else if (UsePortfolios) {
                                PortItem prev = _findPreviousPortItem(target);
                                Portfolio.InsertSymbols(retVal, prev, true);
                            }
                        }
                        return true;
                    case "Text": {
                            // The text is trimmed and upper-cased, then split by
                            // ParseSymbolsToArray. Blank entries are dropped, and each remaining
                            // one goes through MTUtil.ConvertExternalSymbol before becoming an
                            // MTSymbol.
                            string str = (data.GetData(DataFormats.Text) as string).Trim().ToUpperInvariant();
                            var list = str.ParseSymbolsToArray().ToList();
                            if (list != null) {
                                if (list.Count() > 0) {
                                    List<MTSymbol> lst = new List<MTSymbol>();
                                    foreach (var l in list) {
                                        if (!String.IsNullOrWhiteSpace(l))
                                            lst.Add(new MTSymbol(MTUtil.ConvertExternalSymbol(l)));
                                    }
                                    if (UsePortfolios && Portfolio.CanReorder != true) {
                                        Portfolio.AddSymbols(lst, true);
                                    } else if (UsePortfolios) {
                                        PortItem prev = _findPreviousPortItem(target);
                                        Portfolio.InsertSymbols(lst, prev, true);
                                    }
                                }
                            }
                        }
                        return true;
                    default:
                        break;
                }
            }

            return false; // no any convenient data form found
        }

        /// <summary>
        /// Finds the PortItem after which dropped items are inserted for drop row rowIndex. It
        /// normally takes the item on the row just above, and a rowIndex at or past the end takes
        /// the last row. When the grid is not in default sort order, the result is replaced by the
        /// symbol row with the highest integer default-sort value in that row's node range.
        /// </summary>
        PortItem _findPreviousPortItem(int rowIndex) {
            PortItem foundItem = null;
            int foundRow = -1;
            QuoteRowManager qrm = null;
            if (rowIndex >= ((C1FlexGridBase)Grid).Rows.Count) {
                rowIndex = ((C1FlexGridBase)Grid).Rows.Count - 1;
                qrm = ((C1FlexGridBase)Grid).Rows[rowIndex].UserData as QuoteRowManager;
                foundRow = rowIndex;
            } else {
                // Row rowIndex-1 is read here, so rowIndex must be at least 1 on this path.
                qrm = ((C1FlexGridBase)Grid).Rows[rowIndex - 1].UserData as QuoteRowManager;
                foundRow = rowIndex - 1;
            }
            if (qrm != null) {
                foundItem = qrm.PortItemSymbol;
            }
            // With subtotals above data, a separator above the drop point is passed over. The item
            // on the drop row itself is taken and then stepped back one place in
            // CurrentSymbolList. At list index 4 it becomes index 3; at index 0 it stays.
            if (foundItem != null && foundItem.IsSeparator && ((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.AboveData) {
                qrm = ((C1FlexGridBase)Grid).Rows[rowIndex].UserData as QuoteRowManager;
                foundRow = rowIndex;
                if (qrm != null) {
                    foundItem = qrm.PortItemSymbol;
                    int currentWeight = CurrentSymbolList.FindIndex(I => I.ItemID == foundItem.ItemID);
                    if (currentWeight > 0) {
                        foundItem = CurrentSymbolList[currentWeight - 1];
                    }
                }
            }
            // Under any other sort, grid order is not the default order. The last item by
            // default-sort value within the found row's node is used instead.
            if (GetSortColumnIndex() != ((RowCol)colDefSort).Index) // if sorted differently than default one
            {
                if (foundItem == null) {
                    // When nothing has been found yet, the first data row, row 1, is the fallback.
                    foundItem = (((C1FlexGridBase)Grid).Rows[1].UserData as QuoteRowManager).PortItemSymbol;
                    foundRow = 1;
                }
                // With subtotals below data, a separator moves foundRow down one row before its
                // node range is taken.
                if (foundItem.IsSeparator && ((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.BelowData) {
                    foundRow++;
                }
                CellRange cellRange = ((C1FlexGridBase)Grid).Rows[foundRow].Node.GetCellRange();
                int max = 0;
                int symbolSourcePPColumnI = ((RowCol)colDefSort).Index;
                // Scans every symbol row in the node's range and keeps the one with the largest
                // int in the default-sort column. Values that are not int are ignored, and if none
                // exceeds 0 foundRow stays unchanged. For example, values 3, 7 and 5 pick the row
                // holding 7.
                for (int i = cellRange.r1; i <= cellRange.r2; i++) {
                    if (IsSymbolRow(((C1FlexGridBase)Grid).Rows[i])) {
                        if (((C1FlexGridBase)Grid)[i, symbolSourcePPColumnI] is int) {
                            if (max < ((int)((C1FlexGridBase)Grid)[i, symbolSourcePPColumnI])) {
                                max = (int)((C1FlexGridBase)Grid)[i, symbolSourcePPColumnI];
                                foundRow = i;
                            }
                        }
                    }
                }
                foundItem = (((C1FlexGridBase)Grid).Rows[foundRow].UserData as QuoteRowManager).PortItemSymbol;
            }
            return foundItem;
        }

        /// <summary>
        /// Moves the node at PosBefore into the group at PosAfter by giving it a group ID next to
        /// the target group's ID, then pushes the new symbol order to the portfolio. Nothing
        /// changes when the two positions are equal, when the row is a level-0 total node, or when
        /// the target group ID equals the source's.
        /// </summary>
        void ProcessNodeDrop(int PosBefore, int PosAfter) {
            if (PosBefore == PosAfter) return;
            // The group ID is read before the level check, so the row at PosBefore must hold an
            // int in the group-ID column.
            int groupBefore = (int)((C1FlexGridBase)Grid)[PosBefore, ((RowCol)colGroupID).Index];
            int groupAfter = -1;
            if (((C1FlexGridBase)Grid).Rows[PosBefore].Node.Level == 0) {
                // This one is 'total' node, do nothing
                return;
            } else {
                // PosAfter is kept off the total row. With subtotals above it is raised to at
                // least 2; with subtotals below it is held under the last row.
                if (((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.AboveData && PosAfter < 2)
                    PosAfter = 2;
                else if (((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.BelowData && PosAfter >= ((C1FlexGridBase)Grid).Rows.Count - 1)
                    PosAfter = ((C1FlexGridBase)Grid).Rows.Count - 2;

                #region Check bounds and corner cases, adjust target insert position, get target groupID
                // A drop at the end of the grid takes int.MaxValue - 100 as the target group ID
                // instead of reading a row. Adding 5 to it below still fits in an int.
                if (((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.AboveData && PosAfter >= ((C1FlexGridBase)Grid).Rows.Count - 1) {
                    groupAfter = (int.MaxValue - 100);
                } else if (((C1FlexGridBase)Grid).SubtotalPosition == SubtotalPositionEnum.BelowData && PosAfter >= ((C1FlexGridBase)Grid).Rows.Count - 2) {
                    groupAfter = (int.MaxValue - 100);
                } else {
                    // When the node moves down, the target index drops by one because the source
                    // row sits above it. The group ID is then read from that row.
                    PosAfter = PosAfter > PosBefore ? PosAfter - 1 : PosAfter;
                    groupAfter = (int)((C1FlexGridBase)Grid)[PosAfter, ((RowCol)colGroupID).Index];
                }
                #endregion Check bounds and corner cases, define target insert position, get target groupID

                // The new ID lands 5 past the target group when moving down and 5 before it when
                // moving up, so target group 20 gives 25 or 15. The new order reaches the
                // portfolio only when one is set.
                if (groupAfter >= 0 && groupAfter != groupBefore) {
                    groupAfter = PosAfter > PosBefore ? groupAfter + 5 : groupAfter - 5;
                    SetGroupID(((C1FlexGridBase)Grid).Rows[PosBefore].Node, groupAfter);
                    var newList = GetSymbolList(false);
                    if (Portfolio != null) {
                        Portfolio.SetReorderList(newList, true);
                        ResetRowPos();
                    }
                }
            }
        }
        #endregion Drag'n'drop
    }
}
