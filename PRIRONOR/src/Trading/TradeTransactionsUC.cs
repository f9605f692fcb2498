/*
 * Displays an account's trade transactions in a tree grid, either as a flat list or grouped under
 * OPEN, FILLED and OTHER headers, with inline editor controls under order rows, cancel and edit
 * command icons, a fills tooltip and symbol, status and action filtering. Change notifications
 * from the account's transaction collection either queue order IDs or raise an all-changed flag,
 * and PopulateRowsAsync hands off to _populateRows. That method patches only the changed rows or
 * rebuilds the grid, reusing cached QuoteRowManager objects keyed by item ID. _populateColumns
 * must lay out the fixed tree, SYMBOL and hidden default-sort columns first, because it is what
 * sets CanPopulateRows. Open editors live in custExpandedOrderEditors keyed by order ID; each
 * occupies the row directly below its order and is repositioned after scrolling, resizing and
 * every repopulate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.RegWin;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using PRIRONOR.StoredData;
using System.Drawing;
using PRIRONOR.Trading;
using C1.Win.C1SuperTooltip;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Derives from TradeGridBaseUC and plugs its column, row, cell, resize and sort logic into the
    /// base grid mostly through delegate properties assigned in the constructor, plus overrides for
    /// filtering, menus, streaming symbols and account changes.
    /// </summary>
    public class TradeTransactionsUC : TradeGridBaseUC  // UserControl
    {
        /// <summary>
        /// Backing field for CellToolTip; stays null until the property is first read.
        /// </summary>
        private C1SuperTooltip _cellToolTip;

        private MTTradeTransactions _currentTransactions;
        private MTTradePositions _currentPositions;
        /// <summary>
        /// Countdown set to 2 by CustCollapseRow. Each _populateRows pass that finds it above zero
        /// decrements it and resets data and group rows to automatic height, so the reset happens
        /// on two consecutive passes.
        /// </summary>
        private int _rowCollapsed = 0;
        /// <summary>
        /// Open inline editors keyed by order ID. The same editor object is carried across
        /// repopulates through CustExpandRow(int, ICustGridRowDisplay); any editor not reattached
        /// during a pass is closed in _populateRows' finally block.
        /// </summary>
        private TDictionary<string, ICustGridRowDisplay> custExpandedOrderEditors = new TDictionary<string, ICustGridRowDisplay>();
        private bool ShowRowHeightUpdates = false;

        /// <summary>
        /// Remembered so OnVisualThemeChanged can reapply the last scheme after a theme switch.
        /// </summary>
        private string ShownColorSchemeID = null;
        /// <summary>
        /// Hash of the view, color scheme and font size from the last column build;
        /// _populateColumns skips rebuilding when the new hash matches and the grid column count is
        /// as expected.
        /// </summary>
        private int _lastPolulateColumnsHash = 0;
        /// <summary>
        /// True while _populateColumns rebuilds the grid; UpdateChildren returns early so editors
        /// are not positioned against half-built columns.
        /// </summary>
        private bool inPopulateColumns = false;
        /// <summary>
        /// Account and row count last shown by _populateRows. A different account forces a full
        /// rebuild; the count is read only for trace output.
        /// </summary>
        private int _shownTransactionCount = 0;
        private string _shownTransactionAccount = null;
        /// <summary>
        /// Reentrancy guard for _populateRows; a call that arrives while a pass runs returns
        /// immediately.
        /// </summary>
        private bool InPopulateRows = false;
        /// <summary>
        /// Header nodes for the OPEN, FILLED and OTHER groups, in that order. Incremental grouped
        /// passes index into it by group position, so a grouped grid with fewer than three entries
        /// forces a full rebuild.
        /// </summary>
        private List<Node> groupNodes = new List<Node>();
        /// <summary>
        /// Selection bounds and the item IDs in them, captured before rows change; _setSortColumn
        /// uses the IDs to find the rows again after a sort moves them.
        /// </summary>
        private int InitSelTopIndex = 0;
        private int InitSelBottomIndex = 0;
        private string InitSelTopItemID = null;
        private string InitSelBottomItemID = null;
        /// <summary>
        /// Order IDs queued by detailed change notifications for an incremental pass; drained in
        /// one DequeueAll at the start of a pass, or cleared on a full rebuild.
        /// </summary>
        private TQueue<string> _changedTransactions = new TQueue<string>();
        /// <summary>
        /// An int holding 0 or 1 so it can be set from notification code and read-and-cleared by
        /// the populate pass with Interlocked.Exchange; 1 forces a full rebuild.
        /// </summary>
        private int _changedTransactionsAll = 0;
        private bool _updatesSuspended = false;
        private CellStyle styleNoBorder = null;
        /// <summary>
        /// Symbols of open orders that should get quotes; filled by PopulateRowItem and returned,
        /// de-duplicated, by _getStreamingSymbols.
        /// </summary>
        private List<MTSymbol> _activeQuoteSymbols = new List<MTSymbol>();
        /// <summary>
        /// Item IDs of collapsed nodes saved by SaveCollapsedStates so PopulateRowItem can collapse
        /// the same rows after a rebuild.
        /// </summary>
        private List<string> InitCollapsedIDs = new List<string>();
        /// <summary>
        /// Outline level from which rows get the sub-row style: 1 in flat mode, where top-level
        /// transactions sit at level 0, and 2 in grouped mode, where they sit at level 1 under a
        /// header.
        /// </summary>
        private int subRowNodeLevel = 1;
        /// <summary>
        /// COMMAND column images, each combined from a cancel slot and an edit slot so the icons
        /// sit where GetImageClickType tests for clicks; rebuilt on every full rebuild.
        /// </summary>
        private Image cmdImageNone = null;
        private Image cmdImageCancel = null;
        private Image cmdImageEdit = null;
        private Image cmdImageCancelEdit = null;
        private CellStyle StyleCenterImage = null;

        /// <summary>
        /// Gap in pixels between the cancel and edit icons; used both when combining the command
        /// images and when hit-testing clicks on them, so the two stay aligned.
        /// </summary>
        const int SPACE_BETWEEN_ICONS = 10;
        /// <summary>
        /// Sentinel index telling _resizeColumn to size colTree instead of Grid.Cols[index].
        /// </summary>
        const int TREE_COLUMN = -2;

        /// <summary>
        /// Sets the tree style, wires the base grid's delegates and events and creates the cell
        /// styles; no columns exist yet, so nothing here touches grid columns.
        /// </summary>
        public TradeTransactionsUC()
        {
            this.Name = "TradeTransactionsUC";
            bool useC1Lock = MTManagedWindow.UseC1Lock;
            // The tree style is set under the shared C1 lock when UseC1Lock is on; the finally
            // releases the lock even if the assignment throws.
            if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                Grid.Tree.Style
                    = TreeStyleFlags.Lines
                    | TreeStyleFlags.Symbols
                    | TreeStyleFlags.ButtonBar
                    | TreeStyleFlags.Leaf
                    ;
            }
            finally
            {
                if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
            }

            // The base grid calls these delegates for sorting, column and row population, owner
            // drawing, cell updates, resizing and the streaming symbol list, so the private
            // methods below run from base-class code paths.
            SetSortColumn = _setSortColumn;
            Grid.AllowMerging = AllowMergingEnum.Free;
            AllColumns = new MTColumns(MTColumnListType.TradeTransactions);
            QuotesActive = true;
            DDManager.AllowRowDragging = true;
            DDManager.UseTrashCanRows = false;
            // Only columns dragged from a quote grid are accepted as drops; rows can be dragged,
            // but the trash-can drop target is off.
            DDManager.PermittedDropTypes = new string[] { "PRIRONOR.QuoteGridColumn" };
            PopulateColumns = _populateColumns;
            PopulateRows = _populateRows;
            UseGroups = false;
            GroupSorting = false;
            NodeSorting = true;
            UsePortfolios = false;
            AllowTradeDoubleClickBIDASK = false;
            AllowTradeSingleClickBIDASK = false;
            AllowTradeClickLAST = false;
            IgnoreNonDraggableRows = true;
            // Starts on delayed quotes; every _populateRows pass switches to realtime when the
            // parent view has ActiveQuotes on.
            L1SubType = StreamerSymbolSubType.DelayedQuote;
            SubtotalPosition = SubtotalPositionEnum.AboveData;
            OwnerDrawCell = OwnerDrawCell_Trans;
            UpdateCell = _updateCell;
            ResizeColumn = _resizeColumn;
            CustomGridResize = _customGridResize;
            GetStreamingSymbols = _getStreamingSymbols;

            AfterInsertColumn += Grid_AfterInsertColumn;

            // Mouse events drive the command icons, editor opening and the fills tooltip; size,
            // layout, scroll and collapse events move open editors to follow their parent rows.
            Grid.MouseClick += Grid_MouseClick;
            Grid.MouseDoubleClick += Grid_MouseDoubleClick;
            Grid.GridChanged += Grid_GridChanged;
            Grid.SizeChanged += Grid_SizeChanged;
            Grid.AfterScroll += Grid_AfterScroll;
            Grid.MouseMove += Grid_MouseMove;
            Grid.BeforeCollapse += Grid_BeforeCollapse;
            Grid.AfterCollapse += Grid_AfterCollapse;
            SetDefaultView = AllColumns.SetDefaultView;
            AllowRowAlertColoring = false;

            // StyleCenterImage centers the edit icon placed in the SYMBOL cell of each editor row.
            styleNoBorder = Grid.Styles.Add("noborder");
            StyleCenterImage = Grid.Styles.Add("CustFixed");
            StyleCenterImage.ImageAlign = ImageAlignEnum.CenterCenter;


            // After each periodic update the columns are re-fit through CustomGridResize with no
            // column excluded (-1).
            PeriodicAfterUpdate
                = delegate ()
                {
                    CustomGridResize?.Invoke(this, -1);  // if column is "SYMBOL" we call the MTGridUC.CustomGridResize
                };
        }

        #region cell tooltip
        /// <summary>
        /// Shows the fills breakdown for a transaction with at least two fills. CellToolTipTag
        /// holds the row the tooltip was last shown for, so a repeated call for that row does
        /// nothing until CellToolTipHide resets the tag to -1. The display time is one hour (3600 *
        /// 1000 ms), so the tooltip stays until a click, scroll or move off the cells hides it.
        /// </summary>
        void CheckTooltip(MTTradeTransaction transRec, Point clickLocation, int row, int col)
        {
            if (!(IsLoaded && transRec != null && transRec.Fills != null) || transRec.Fills.Count < 2) return;

            if (CellToolTipTag == row) return;

            string message = transRec.GetFillDesc();
            Rectangle rect = Grid.GetCellRect(row, col);

            CellToolTipTag = row;
            Point p = rect.Location;
            p.Y += rect.Height / 2;
            p.X += rect.Width / 2;
            // The fill description is wrapped in an HTML pre block so its line breaks and spacing
            // survive the tooltip's HTML rendering.
            string messageStr
                = string.Format("<div style='margin:1 12'><pre>{0}</pre></div>",
                    message
                    );

            if (CellToolTip != null)
                CellToolTip.Show(
                            messageStr,
                            Grid,
                            clickLocation,
                            3600 * 1000  // longer in case the mouse is moved slightly, moving may cause the tooltip to flicker or close
                            );
        }
        private long CellToolTipTag = 0;
        /// <summary>
        /// Hides the tooltip and resets CellToolTipTag to -1 so the next CheckTooltip call for any
        /// row shows again; errors are logged and not rethrown.
        /// </summary>
        private void CellToolTipHide()
        {
            try
            {
                if (!IsLoaded) return;
                if (CellToolTip != null)
                    CellToolTip.Hide();
                CellToolTipTag = -1;
            }
            catch (Exception e)
            {
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                MTError.AddError(errObj);
            }
        }
        /// <summary>
        /// Created on first read with a 700 ms show delay, 5 second auto-pop and balloon style, and
        /// themed to match this control. If creating it throws, the error is reported and the
        /// property returns null, which callers check before use.
        /// </summary>
        public C1SuperTooltip CellToolTip
        {
            get
            {
                if (_cellToolTip == null)
                {
                    try
                    {
                        _cellToolTip = new C1SuperTooltip();
                        CellToolTipTag = -1;
                        _cellToolTip.InitialDelay = 700;
                        _cellToolTip.ReshowDelay = 700;
                        _cellToolTip.UseFading = false;
                        _cellToolTip.AutomaticDelay = 0;
                        _cellToolTip.AutoPopDelay = 5 * 1000;
                        _cellToolTip.HitTestVisible = false;
                        _cellToolTip.IsBalloon = true;
                        _cellToolTip.UseFading = false;
                        _cellToolTip.MaximumWidth = 500;
                        MTRibbonForm.ThemeTheControl(this, _cellToolTip);
                    }
                    catch (Exception e)
                    {
                        MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
                        MTError.AddError(errObj);
                    }
                }

                return _cellToolTip;
            }
        }
        #endregion

        #region CUST EDIT METHODS
        public override string ShareFileBaseName { get { return "TRANS"; } }

        /// <summary>
        /// A new list is built on each read, so callers such as _populateRows can remove IDs from
        /// it without touching the dictionary.
        /// </summary>
        List<string> custExpandedOrderIDs { get { return custExpandedOrderEditors.Keys.ToList(); } }

        /// <summary>
        /// Creates a fresh TradeEditGrid bound to the parent trade view; returns null without a
        /// parent account, which makes CustExpandRow return false.
        /// </summary>
        public ICustGridRowDisplay GetCustGridRowDisplayObj(int row)
        {
            if (TradeParent == null || TradeParent.Account == null) return null;
            return new TradeEditGrid(TradeParent, this);
        }

        /// <summary>
        /// Walks up the outline and returns the ancestor whose parent is a group header (a row
        /// whose UserData is a string), or the top-level ancestor when there is no header. Example:
        /// a child order at level 2, under an order at level 1, under the OPEN header returns the
        /// level-1 order row. Rows that are not nodes are returned as they are.
        /// </summary>
        public Row FindParentRow(int row)
        {
            Row parentRow = Grid.Rows[row];

            if (parentRow.IsNode)
            {
                while (parentRow.Node.Parent != null)
                {
                    if (parentRow.Node.Parent.Row.UserData is string)
                        return parentRow;
                    parentRow = parentRow.Node.Parent.Row;
                }
            }

            return parentRow;
        }

        /// <summary>
        /// Collects the row indexes of a whole order subtree in pre-order. The first call, with an
        /// empty list, lifts the row to its top order through FindParentRow; recursive calls then
        /// add each child node and its descendants. Passing a non-empty list skips the lifting and
        /// appends to it.
        /// </summary>
        public List<int> GetAllNodes(int row, List<int> list)
        {
            Row inRow;
            if (list.Count == 0)
                inRow = FindParentRow(row);
            else
                inRow = Grid.Rows[row];

            list.Add(inRow.Index);

            if (inRow.IsNode)
            {
                foreach (Node node in inRow.Node.Nodes)
                {
                    this.GetAllNodes(node.Row.Index, list);
                }
            }

            return list;
        }

        /// <summary>
        /// Linear scan of the data rows for a TradeEditGrid whose ParentRow is the given row, under
        /// CellUpdateLock so rows do not change during the scan; null if none matches.
        /// </summary>
        public TradeEditGrid FindEditGridForRow(int row)
        {
            lock (Grid.CellUpdateLock)
            {
                for (int i = 1; i < Grid.Rows.Count; i++)
                {
                    if (Grid.Rows[i].UserData is TradeEditGrid)
                    {
                        TradeEditGrid grid = Grid.Rows[i].UserData as TradeEditGrid;
                        if (grid.ParentRow.Index == row)
                            return grid;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a new inline editor for the order at rowIndex. It refuses fixed or out-of-range
        /// rows, rows that already have an editor directly below and rows that do not hold a
        /// transaction. A node one level deeper is inserted below, the editor control is hosted in
        /// the grid, linked both ways with the parent and editor rows, and registered under its
        /// OrderID so repopulates can find and reattach it.
        /// </summary>
        public bool CustExpandRow(int rowIndex)
        {
            if (rowIndex < Grid.Rows.Fixed || rowIndex >= Grid.Rows.Count) return false;
            Row parentRow = Grid.Rows[rowIndex];
            if (rowIndex < Grid.Rows.Count - 1 && Grid.Rows[rowIndex + 1].UserData is ICustGridRowDisplay) return false;

            RowColEventArgs ra = new RowColEventArgs(rowIndex, -1);
            if (ra.Cancel)
                return false;

            if (!(parentRow.UserData is QuoteRowManager) || !((parentRow.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction))
                return false;

            MTTradeTransaction order = ((parentRow.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction);
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("EDITING ORDER: Row={0} Order: {1}", rowIndex, order.GetDescription()));
            // The editor row has to come directly after its parent: IsRowExpanded, CustCollapseRow
            // and UpdateChild all look at index + 1.
            Row newRow = Grid.Rows.InsertNode(rowIndex + 1, parentRow.Node.Level + 1).Row;
            newRow.AllowEditing = false;

            ICustGridRowDisplay editGridUC = GetCustGridRowDisplayObj(rowIndex);

            if (!(editGridUC is Control)) return false;

            // ResizeNeeded lets the editor ask to be repositioned; editors that are grids also
            // toggle AllowFilterRedirect while their cells are edited.
            editGridUC.ResizeNeeded += RowEditor_ResizeNeeded;
            if (editGridUC is C1FlexGrid)  // sometimes their is no base grid with AgileOrder editors
            {
                (editGridUC as C1FlexGrid).StartEdit += RowEditor_StartEdit;
                (editGridUC as C1FlexGrid).LeaveEdit += RowEditor_LeaveEdit;
            }

            Grid.Controls.Add(editGridUC as Control);
            editGridUC.ParentRow = parentRow;
            editGridUC.EditorRow = newRow;
            newRow.UserData = editGridUC;
            // Sell orders get the negative border style and all others the positive one; the
            // border width is read back below to inset the editor.
            if (order.IsSell)
                newRow.Style = Grid.StyleNegativeBorder;
            else
                newRow.Style = Grid.StylePositiveBorder;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("CustExpandRow ONE Outline Style color={0}", newRow.Style.GetBorder().Color));
            Grid.Row = newRow.Index;

            CellRange cr = Grid.GetCellRange(newRow.Index, Grid.Cols["SYMBOL"].Index);
            cr.Style = StyleCenterImage;
            Grid.SetCellImage(newRow.Index, Grid.Cols["SYMBOL"].Index, Properties.Resources.EditSmall);
            newRow.ImageAlign = ImageAlignEnum.CenterCenter;

            // Editors without an OrderID are not registered, so UpdateChildren, the collapse
            // guards and repopulates do not track them.
            if (!string.IsNullOrWhiteSpace(editGridUC.OrderID))
                custExpandedOrderEditors.AddIfNotExistsElseUpdate(editGridUC.OrderID, editGridUC);

            editGridUC.Visible = true;
            // Layout starts from the parent's first scrollable cell. Example: a parent cell at y
            // 40, height 20, with a 2-pixel border places the editor at y 60, shifted right by 2
            // and narrowed by 2; if UpdatePosition reports 120, the editor row becomes 123 pixels
            // high (120 + 2 + 1).
            Rectangle rect = Grid.GetCellRectDisplay(rowIndex, Grid.Cols.Fixed);
            int borderWidth = 0;
            if (newRow.Style != null) borderWidth = newRow.Style.GetBorder().Width;

            // move the editor control to be underneath the parent row, but inset to be outside the tree structure on the left
            rect.Y = rect.Bottom;
            rect.Width = Grid.ScrollableRectangle.Width;
            rect.X += borderWidth;
            rect.Width -= borderWidth;
            rect.Height -= borderWidth;
            newRow.Height = editGridUC.UpdatePosition(rect) + borderWidth + 1;
            editGridUC.Focus();  // causes the Validate event to fire on the grid, causing it to SetCurrentCell() and remove the highlight cell

            return true;
        }

        private void RowEditor_ResizeNeeded(object sender, EventArgs e)
        {
            UpdateChild(sender as ICustGridRowDisplay);
        }

        private void RowEditor_LeaveEdit(object sender, RowColEventArgs e)
        {
            AllowFilterRedirect = true;  // goback to default filter redirect
            if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine(string.Format("RowEditor_LeaveEdit Row={0}, Col={1}, AllowFilterRedirect={2}", e.Row, e.Col, AllowFilterRedirect));
        }

        private void RowEditor_StartEdit(object sender, RowColEventArgs e)
        {
            AllowFilterRedirect = false;   // turn off filter redirect if editing contents of edit grid
            if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine(string.Format("RowEditor_StartEdit Row={0}, Col={1}, AllowFilterRedirect={2}", e.Row, e.Col, AllowFilterRedirect));
        }


        /// <summary>
        /// Reattaches an editor that already exists, used by _populateRows and PopulateRowItem
        /// after rows were rebuilt or moved. It repeats the row checks and the row insertion of the
        /// other overload, but does not hook events, register the editor or add it to
        /// Grid.Controls, which happened when the editor was first opened; it ends by asking the
        /// editor to refresh its quote data source.
        /// </summary>
        public bool CustExpandRow(int rowIndex, ICustGridRowDisplay existingDisplayObj)
        {
            if (rowIndex < Grid.Rows.Fixed || rowIndex >= Grid.Rows.Count ||
                existingDisplayObj == null || !(existingDisplayObj is Control)) return false;

            Row parentRow = Grid.Rows[rowIndex];
            if (rowIndex < Grid.Rows.Count - 1 && Grid.Rows[rowIndex + 1].UserData is ICustGridRowDisplay) return false;

            RowColEventArgs ra = new RowColEventArgs(rowIndex, -1);
            if (ra.Cancel)
                return false;

            if (!(parentRow.UserData is QuoteRowManager) || !((parentRow.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction))
                return false;

            Row newRow = Grid.Rows.InsertNode(rowIndex + 1, parentRow.Node.Level + 1).Row;

            newRow.AllowEditing = false;

            existingDisplayObj.ParentRow = parentRow;
            existingDisplayObj.EditorRow = newRow;
            newRow.UserData = existingDisplayObj;
            if (((parentRow.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).IsSell)
                newRow.Style = Grid.StyleNegativeBorder;
            else
                newRow.Style = Grid.StylePositiveBorder;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("CustExpandRow TWO Outline Style color={0}", newRow.Style.GetBorder().Color));

            CellRange cr = Grid.GetCellRange(newRow.Index, Grid.Cols["SYMBOL"].Index);
            cr.Style = StyleCenterImage;
            Grid.SetCellImage(newRow.Index, Grid.Cols["SYMBOL"].Index, Properties.Resources.EditSmall);
            newRow.ImageAlign = ImageAlignEnum.CenterCenter;

            existingDisplayObj.Visible = true;

            Rectangle rect = Grid.GetCellRectDisplay(rowIndex, Grid.Cols.Fixed);
            int borderWidth = 0;
            if (newRow.Style != null) borderWidth = newRow.Style.GetBorder().Width;

            // move the editor control to be underneath the parent row, but inset to be outside the tree structure on the left
            rect.Y = rect.Bottom;
            rect.Width = Grid.ScrollableRectangle.Width;
            rect.X += borderWidth;
            rect.Width -= borderWidth;
            rect.Height -= borderWidth;
            newRow.Height = existingDisplayObj.UpdatePosition(rect) + borderWidth + 1;
            existingDisplayObj.UpdateQuoteDataSource();
            return true;
        }

        /// <summary>
        /// An order counts as expanded when the next row carries an inline editor; the last row
        /// never qualifies because no row follows it.
        /// </summary>
        public bool IsRowExpanded(int row)
        {
            if (row < Grid.Rows.Fixed || row >= Grid.Rows.Count - 1) return false;
            ICustGridRowDisplay editorUC = Grid.Rows[row + 1].UserData as ICustGridRowDisplay;

            if (editorUC == null)
                return false;

            return true;
        }

        /// <summary>
        /// Closes the editor below the given row through RemoveOrderEditor, keyed by the editor's
        /// own OrderID, and returns both rows to automatic height (-1). Returns false when no
        /// editor sits directly below.
        /// </summary>
        public bool CustCollapseRow(int row)
        {
            if (row < Grid.Rows.Fixed || row >= Grid.Rows.Count - 1) return false;
            ICustGridRowDisplay editorUC = Grid.Rows[row + 1].UserData as ICustGridRowDisplay;

            if (editorUC == null)
                return false;

            RowColEventArgs ra = new RowColEventArgs(row, -1);
            if (ra.Cancel)
                return false;

            // Starts the two-pass height reset countdown that _populateRows checks.
            _rowCollapsed = 2;

            RemoveOrderEditor(editorUC.OrderID);
            Grid.Rows[row].Height = -1;
            if (row < Grid.Rows.Count - 1) Grid.Rows[row + 1].Height = -1;
            return true;
        }

        /// <summary>
        /// Tears down one editor in the reverse order of CustExpandRow: unhooks its events, breaks
        /// its row links, removes its grid row, removes the control from the grid, drops the
        /// dictionary entry and disposes it. Blank or unknown IDs are ignored, so a second call for
        /// the same order does nothing.
        /// </summary>
        private void RemoveOrderEditor(string orderID)
        {
            if (string.IsNullOrWhiteSpace(orderID) || !custExpandedOrderEditors.ContainsKey(orderID)) return;
            ICustGridRowDisplay editorUC = custExpandedOrderEditors[orderID];

            if (editorUC == null)
                return;

            editorUC.ResizeNeeded -= RowEditor_ResizeNeeded;
            if (editorUC is C1FlexGrid)  // sometimes their is no base grid with AgileOrder editors
            {
                (editorUC as C1FlexGrid).StartEdit -= RowEditor_StartEdit;
                (editorUC as C1FlexGrid).LeaveEdit -= RowEditor_LeaveEdit;
            }

            editorUC.ParentRow = null;
            // The editor row can already be detached after a rebuild; a row with Index 0 or below
            // is not removed, and a failure is reported while the rest of the teardown continues.
            if (editorUC.EditorRow != null)
            {
                try
                {
                    editorUC.EditorRow.UserData = null;
                    if (editorUC.EditorRow.Index > 0)
                    {
                        editorUC.EditorRow.Height = -1;
                        Grid.Rows.Remove(editorUC.EditorRow);
                    }
                }
                catch (Exception e)
                {
                    MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
                    MTError.AddError(errObj);
                }
                editorUC.EditorRow = null;
            }

            (editorUC as Control).Controls.Clear();
            Grid.Controls.Remove(editorUC as Control);

            custExpandedOrderEditors.Remove(orderID);
            (editorUC as Control).Dispose();
        }



        /// <summary>
        /// Checks the editor registry by order ID rather than the next row, so it stays true while
        /// a rebuild has not yet reattached the editor row.
        /// </summary>
        public bool CustIsExpanded(int row)
        {
            if ((Grid.Rows[row].UserData is QuoteRowManager) && (Grid.Rows[row].UserData as QuoteRowManager).GridSymbol is MTTradeTransaction)
            {
                return custExpandedOrderIDs.Contains(((Grid.Rows[row].UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).OrderID);
            }
            return false;
        }

        /// <summary>
        /// Repositions every registered editor; skipped while updates are suspended or columns are
        /// being rebuilt. It runs on grid size, layout, selection, scroll and collapse changes.
        /// </summary>
        private void UpdateChildren()
        {
            if (UpdatesSuspended || inPopulateColumns) return;
            List<ICustGridRowDisplay> lst = custExpandedOrderEditors.ValueList;

            foreach (ICustGridRowDisplay child in lst)
            {
                UpdateChild(child);
            }
        }

        /// <summary>
        /// Places an editor under its parent row, starting just right of the SYMBOL cell and
        /// spanning the scrollable width, then gives the editor row the height the editor reports
        /// plus border and one pixel. Example: a SYMBOL cell at x 50, width 80, with a 2-pixel
        /// border puts the editor at x 132. A parent on the last row has no editor row below it and
        /// is skipped.
        /// </summary>
        private void UpdateChild(ICustGridRowDisplay child)
        {
            if (child.ParentRow != null && colSymbol != null)
            {
                int parentRowIndex = child.ParentRow.Index;
                if (parentRowIndex >= Grid.Rows.Count - 1) return;

                Rectangle rect = Grid.GetCellRectDisplay(parentRowIndex, colSymbol.Index);

                int borderWidth = 0;
                if (Grid.Rows[parentRowIndex + 1].Style != null) borderWidth = Grid.Rows[parentRowIndex + 1].Style.GetBorder().Width;

                // move the editor control to be underneath the parent row, but inset to be outside the tree structure on the left
                rect.Y = rect.Bottom;
                rect.X += rect.Width + borderWidth;
                rect.Width = Grid.ScrollableRectangle.Width;
                rect.Width -= borderWidth;
                rect.Height -= borderWidth;
                int height = child.UpdatePosition(rect) + borderWidth + 1;
                // The height is reassigned only when it differs, so repeated scroll and layout
                // events do not set the same value again.
                if (Grid.Rows[parentRowIndex + 1].Height != height)
                    Grid.Rows[parentRowIndex + 1].Height = height;
                if (ShowRowHeightUpdates) Trace.WriteLine(string.Format("ROW HEIGHT UPDATED: RowIndex={0}, RowHeight={1}", parentRowIndex + 1, Grid.Rows[parentRowIndex + 1].Height));
            }
        }

        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            UpdateChildren();
        }

        private void Grid_GridChanged(object sender, GridChangedEventArgs e)
        {
            if (e.GridChangedType == GridChangedTypeEnum.LayoutChanged ||
                e.GridChangedType == GridChangedTypeEnum.RowSelected ||
                e.GridChangedType == GridChangedTypeEnum.ColSelected
                )
            {
                UpdateChildren();
            }
        }

        /// <summary>
        /// Scrolling moves parent rows, so editors follow and the fills tooltip, anchored at the
        /// old spot, is hidden.
        /// </summary>
        private void Grid_AfterScroll(object sender, RangeEventArgs e)
        {
            UpdateChildren();
            CellToolTipHide();
        }

        /// <summary>
        /// Double-clicking an editable transaction outside the tree column opens its inline editor
        /// unless its order already has one; exceptions are logged.
        /// </summary>
        public void Grid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                HitTestInfo hti = Grid.HitTest(e.Location);

                if ((hti.Column != colTree.Index) && (hti.Row >= Grid.Rows.Fixed) && (e.Button == System.Windows.Forms.MouseButtons.Left) && !CustIsExpanded(hti.Row))
                {
                    MTTradeTransaction transRec = null;
                    if (Grid.Rows[hti.Row].UserData is QuoteRowManager)
                        transRec = (Grid.Rows[hti.Row].UserData as QuoteRowManager).GridSymbol as MTTradeTransaction;

                    if (transRec == null || !transRec.Editable) return;

                    CustExpandRow(hti.Row);
                }
            }
            catch (Exception ex)
            {
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(errObj);
            }
        }

        /// <summary>
        /// Set by _populateColumns to grid column 0, which hosts the outline.
        /// </summary>
        Column colTree = null;

        /// <summary>
        /// While any editor is open, collapsing is blocked for the OPEN group header and for order
        /// rows that own an editor, so editor rows do not disappear inside a collapsed outline.
        /// Expanding is allowed in every case, and FILLED or OTHER headers can still collapse.
        /// </summary>
        private void Grid_BeforeCollapse(object sender, RowColEventArgs e)
        {
            if (custExpandedOrderEditors.Count == 0) return;
            Row row = Grid.Rows[e.Row];
            if (row.IsCollapsed) return; // uncollapsing is OK either way
            if (row.UserData is string)  // do NOT allow custom grid ("EDIT ORDER") rows to hide within outlines for "OPEN" or "FILLED"
            {
                string grp = (string)(object)row.UserData;
                if (grp == "OPEN")
                    e.Cancel = true;
            }
            else if (row.UserData is QuoteRowManager)
            {
                MTTradeTransaction trans = (row.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction;
                if (trans != null && custExpandedOrderEditors.ContainsKey(trans.OrderID))
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// A collapse shifts the rows below it, so open editors are repositioned.
        /// </summary>
        private void Grid_AfterCollapse(object sender, RowColEventArgs e)
        {
            if (custExpandedOrderEditors.Count == 0) return;
            UpdateChildren();
        }
        #endregion CUST EDIT METHODS

        /// <summary>
        /// Restyles open TradeEditGrid editors after the grid's scheme changes and records the
        /// scheme ID so a theme change can reapply it.
        /// </summary>
        public override void SetColorScheme(string colorSchemeID)
        {
            base.SetColorScheme(colorSchemeID);
            List<ICustGridRowDisplay> lst = custExpandedOrderEditors.ValueList;
            foreach (ICustGridRowDisplay child in lst)
            {
                if (child is TradeEditGrid)
                    (child as TradeEditGrid).UpdateStyle();
            }
            ShownColorSchemeID = colorSchemeID;
        }
        public override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);
            base.SetColorScheme(ShownColorSchemeID);
        }

        #region Properties

        /// <summary>
        /// On first read the collection is fetched for the current account key and subscribed to;
        /// it stays null while there is no account key. The setter acts only on null: it
        /// unsubscribes, drops the cached collection and also drops the cached positions so both
        /// are fetched again for the next account. Non-null values are ignored.
        /// </summary>
        public MTTradeTransactions CurrentTransactions
        {
            get
            {
                if (_currentTransactions == null && !string.IsNullOrWhiteSpace(AccountKey))
                {
                    _currentTransactions = MTTradeManager.Current.GetTransactions(AccountKey);
                    if (_currentTransactions != null)
                    {
                        _currentTransactions.ItemsChanged += Transactions_ItemsChanged;
                        _currentTransactions.ItemsChangedDetailed += Transactions_ItemsChangedDetailed;
                    }
                }

                return _currentTransactions;
            }
            set
            {
                if (value == null && _currentTransactions != null)
                {
                    _currentTransactions.ItemsChanged -= Transactions_ItemsChanged;
                    _currentTransactions.ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
                    _currentTransactions = null;
                }
                if (value == null && _currentPositions != null)
                {
                    _currentPositions = null;
                }
            }
        }

        /// <summary>
        /// Lazily fetched for the account; its detailed change events refresh POSQTY and POSPAID
        /// through PopulatePositions. Setting null unsubscribes and clears it; other values are
        /// ignored.
        /// </summary>
        public MTTradePositions CurrentPositions
        {
            get
            {
                if (_currentPositions == null && !string.IsNullOrWhiteSpace(AccountKey))
                {
                    _currentPositions = MTTradeManager.Current.GetPositions(AccountKey);
                    if (_currentPositions != null)
                    {
                        _currentPositions.ItemsChangedDetailed += Positions_ItemsChangedDetailed;
                    }
                }

                return _currentPositions;
            }
            set
            {
                if (value == null && _currentPositions != null)
                {
                    _currentPositions.ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
                    _currentPositions = null;
                }
            }
        }

        /// <summary>
        /// Filter settings read by ApplyFilter and IsFiltered. FilterStatus and FilterAction are
        /// bit masks of OrderStatus and OrderAction values, with zero meaning no filter;
        /// FilterNumDays is passed to the transaction request in RefreshData.
        /// </summary>
        public string FilterSymbol { get; set; }
        public bool FilterSymbolExact { get; set; }
        public long FilterStatus { get; set; }
        public long FilterAction { get; set; }

        public int FilterNumDays { get; set; }
        /// <summary>
        /// Grouping is taken from the parent account view; any other parent gives a flat list.
        /// </summary>
        public bool GroupActiveTrans
        {
            get
            {
                if (TradeParent is TradeAccountView) return (TradeParent as TradeAccountView).GroupActiveTrans;
                return false;
            }
        }
        #endregion Properties

        #region POPULATE

        /// <summary>
        /// Sizes one column, or colTree when given TREE_COLUMN. SYMBOL is auto-sized with a minimum
        /// that leaves room for its images; other visible resizable columns are auto-sized and then
        /// held at their manager's minimum; the tree column gets one indent per outline level plus
        /// one. Example: maximum level 1 with an indent of 16 gives 32 pixels. Exceptions are
        /// swallowed.
        /// </summary>
        protected void _resizeColumn(int colIndex)
        {
            try
            {
                Column col = null;
                if (colIndex == TREE_COLUMN)
                    col = colTree;
                else
                    col = Grid.Cols[colIndex];
                if (col == colSymbol)
                {
                    LeftImageWidth = GetSymbolImageWidth(true);
                    int minWidth = GetSymbolImageWidth(false);
                    Grid.AutoSizeCol(col.Index, minWidth);
                    UpdateColumnText(col);
                }
                else if (col.AllowResizing && col.Visible)
                {
                    int minWidth = 0;
                    if (col.UserData is QuoteColumnManager)
                    {
                        minWidth = (col.UserData as QuoteColumnManager).GetMinWidth();
                    }
                    Grid.AutoSizeCol(col.Index, 1);
                    col.Width = Math.Max(col.Width, minWidth);
                    UpdateColumnText(col);
                }
                else if (colIndex == TREE_COLUMN && col.Visible)  // tree column is not resizable but its width needs to be managed
                {
                    int maxDepth = 0;
                    bool useC1Lock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
                    if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
                    try
                    {
                        maxDepth = (Grid.Tree.MaximumLevel + 1) * Grid.Tree.Indent;
                    }
                    finally
                    {
                        if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
                    }

                    col.Width = maxDepth;
                    UpdateColumnText(col);
                }
            }
            catch (Exception)
            {
                // quash redflag: could get column collection change exception when closing window C1FlexGrid_SelChange => ResizeColumn
            }
        }

        #region ADAPTER CALLBACKS

        /// <summary>
        /// Combines the view's own hash, the color scheme ID and the font size in the usual
        /// start-at-17, multiply-by-23 pattern, so a change in any of them makes _populateColumns
        /// rebuild. C# arithmetic is unchecked by default, so overflow wraps.
        /// </summary>
        private int GetViewHashCode()
        {
            int hash = 17;
            hash = hash * 23 + CurrentView.GetCustHashCode();
            hash = hash * 23 + Grid.ColorSchemeID.GetHashCode();
            hash = hash * 23 + CurrentFontSize.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Rebuilds the columns from CurrentView, clearing all rows and disposing every row manager
        /// first since Grid.Clear removes every row. The fixed columns are 0 tree, 1 SYMBOL and 2
        /// hidden DEFAULTSORT; the view's other columns follow from index 3. On success
        /// CanPopulateRows is set so _populateRows can fill the new layout. All of it runs under
        /// CellUpdateLock between BeginUpdate and EndUpdate.
        /// </summary>
        protected void _populateColumns()
        {
            if (IsDisposed || IsClosed) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTransactionsUC - PopulateCOLUMNS CurrentView.Columns.Count={0}, AllColumns.ListType={1}",
                    CurrentView.Columns.Count, AllColumns.ListType));

            // Example: a view of 5 columns gives an expected count of 6; the rebuild is skipped
            // only if the grid already has 6 columns and the hash is unchanged.
            int newColumnCount = CurrentView.Columns.Count + 1; // automatically included the SYMBOL column, sometimes it is repeated (that is ok)
            int newHashCode = GetViewHashCode();
            if (_lastPolulateColumnsHash == newHashCode && Grid.Cols.Count == newColumnCount)
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTransactionsUC - PopulateCOLUMNS SKIPPED - Column count and hash match"));
                return;
            }
            _lastPolulateColumnsHash = newHashCode;
            lock (Grid.CellUpdateLock)
            {
                int gridCol = 0;
                int numExtraColumns = 0;

                Grid.BeginUpdate();
                inPopulateColumns = true;
                try
                {
                    DisposeQRMs(GetAllQRMList());  // Dispose all, if the grid is cleared anyway
                    // Collapsed states are saved before the clear so the next row population can
                    // restore them.
                    SaveCollapsedStates();
                    Grid.Clear(ClearFlags.All);
                    AllColumns.Reset();

                    // An empty view, or one holding only SYMBOL, is replaced by the default column
                    // set before validation.
                    if (CurrentView.Columns.Count == 0 || (CurrentView.Columns.Count == 1 && CurrentView.Columns[0].ID == "SYMBOL"))
                        SetDefaultView(CurrentView);

                    CurrentView.Validate(AllColumns, AllColumns.ListType);

                    ColParams oldSymbol = CurrentView.Columns.FirstOrDefault(X => X.ID == "SYMBOL");
                    ColParams oldTree = CurrentView.Columns.FirstOrDefault(X => X.ID == "TREEBASE");

                    // Example: a view of 5 columns that includes SYMBOL but not TREEBASE gives 1 +
                    // 0 + 1 = 2 extra, so 7 grid columns: the three fixed ones plus the four other
                    // view columns at indexes 3 to 6.
                    numExtraColumns = 1 + (oldSymbol == null ? 1 : 0) + (oldTree == null ? 1 : 0); // 1 for "ROWNUM", plus maybe one for the SYMBOL column, plus one for TREE
                    Grid.Cols.Count = CurrentView.Columns.Count + numExtraColumns;
                    Grid.Rows.Count = 1;


                    Grid.Cols.Fixed = 3;

                    Grid.Rows.Fixed = 1;

                    colSymbol = null;

                    ResetCellImages();

                    colTree = Grid.Cols[0];
                    colTree.Name = "TREEBASE";
                    colTree.AllowResizing = false;
                    colTree.AllowSorting = true;
                    colTree.Visible = true;
                    colTree.Width = 40;
                    try
                    {
                        // The lock is skipped in the designer; an exception while assigning the
                        // tree column is reported and the build continues.
                        bool useC1Lock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
                        if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
                        try
                        {
                            Grid.Tree.Column = colTree.Index;
                        }
                        finally
                        {
                            if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
                        }
                    }
                    catch (Exception e) { MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e); MTError.AddError(errObj); }

                    colSymbol = Grid.Cols[1];
                    ConfigureColumn(colSymbol, new ColParams("SYMBOL", 20, true));
                    colSymbol.AllowResizing = false;
                    colSymbol.AllowSorting = true;
                    // Bold and highlight settings saved in the view for SYMBOL carry over to the
                    // rebuilt SYMBOL column.
                    if (oldSymbol != null)
                    {
                        HightlightColumn(
                            colSymbol,
                            oldSymbol.Bold,
                            oldSymbol.Highlighted,
                            false,
                            false);
                    }

                    CellStyle symStyleLeft = colSymbol.StyleNew;
                    symStyleLeft.TextAlign = TextAlignEnum.LeftCenter;
                    symStyleLeft.ImageAlign = ImageAlignEnum.RightCenter;

                    // DEFAULTSORT is hidden and marked for descending sort; PopulateRowItem fills
                    // it with each order's time in ticks, so newer orders rank first on this key.
                    colDefSort = Grid.Cols[2];
                    colDefSort.Sort = SortFlags.Descending;
                    colDefSort.Visible = false;
                    colDefSort.Name = "DEFAULTSORT";
                    colDefSort.DataType = typeof(long);

                    DDManager.MaxDragColumn = colSymbol.Index;  // ensure that the TREE and SYM columns are not dragged
                    gridCol = Grid.Cols.Fixed;
                    // SYMBOL and TREEBASE entries are skipped because they already sit in fixed
                    // columns; every other entry takes the next grid column in view order.
                    for (int i = 0; i < CurrentView.Columns.Count; i++)
                    {
                        switch (CurrentView.Columns[i].ID)
                        {
                            case "SYMBOL":
                            case "TREEBASE":
                                break;
                            default:
                                ConfigureColumn(Grid.Cols[gridCol], CurrentView.Columns[i]);
                                Grid.Cols[gridCol].AllowMerging = true;

                                gridCol++;
                                break;
                        }
                    }

                    UpdateDisplayFormats();

                    CanPopulateRows = true;

                    // ROWNUM and COMMAND, when present, cannot be sorted; COMMAND also cannot be
                    // resized by hand, and _populateRows fits it to its icons.
                    if (AllColumns["ROWNUM"].InstanceExists)
                        Grid.Cols["ROWNUM"].AllowSorting = false;
                    if (AllColumns["COMMAND"].InstanceExists)
                    {
                        Grid.Cols["COMMAND"].AllowResizing = false;
                        Grid.Cols["COMMAND"].AllowSorting = false;
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged with the column counts and the view description; the
                    // finally still ends the update and refreshes the number formats.
                    MTErrorObj.ErrorTypes errType = MTErrorObj.ErrorTypes.Error;
                    MTErrorObj.Severities severity = MTErrorObj.Severities.High;
                    MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                    MTErrorObj errObj;
                    string details = string.Format("Grid.Cols.Count={0} Grid.Cols.Fixed={1} gridCol={2} CurrentView.Columns.Count={3} numExtraColumns={4}\r\n CurrentView={5}",
                        Grid.Cols.Count, Grid.Cols.Fixed, gridCol, CurrentView.Columns.Count, numExtraColumns, CurrentView.GetLogDesc()
                        );
                    errObj = new MTErrorObj(errType, severity, action, null, null, e, details);
                    MTError.AddError(errObj);
                }
                finally
                {
                    inPopulateColumns = false;
                    UpdateCryptoColumns();
                    Grid.EndUpdate();
                    FirstNonfixedColumn = -1;  // Reset FirstNonFixed Column variable
                }
            }
        }

        protected override void OnStreamerIDChanged(EventArgs e)
        {
            base.OnStreamerIDChanged(e);
            UpdateCryptoColumns();
        }

        /// <summary>
        /// Sets number formats for VALUE, LIMITPRICE and STOPPRICE where those columns exist:
        /// crypto sites use one long decimal format for both value and price, others use the price
        /// and integer formats from settings. Called after each column build and whenever the
        /// streamer changes.
        /// </summary>
        void UpdateCryptoColumns()
        {
            string valueFormat = null;
            string priceFormat = null;
            if (TradeParent.IsCryptoSite)
            {
                valueFormat = priceFormat = "#,###,###,##0.00######";
            }
            else
            {
                priceFormat = MTSettings.PriceFormat;
                valueFormat = MTSettings.IntegerFormat;
            }

            Column col = null;
            col = Grid.Cols["VALUE"];
            if (col != null)
                col.Format = valueFormat;
            col = Grid.Cols["LIMITPRICE"];
            if (col != null)
                col.Format = priceFormat;
            col = Grid.Cols["STOPPRICE"];
            if (col != null)
                col.Format = priceFormat;
        }

        /// <summary>
        /// Comes from the parent account view; any other parent gives false, which keeps delayed
        /// quotes.
        /// </summary>
        public bool ActiveQuotes
        {
            get
            {
                if (TradeParent is TradeAccountView) return (TradeParent as TradeAccountView).ActiveQuotes;
                return false;
            }
        }

        public string AccountKey
        {
            get
            {
                if (TradeParent == null) return null;
                return TradeParent.AccountKey;
            }
        }

        /// <summary>
        /// Brings the rows in line with CurrentTransactions. When only some orders changed on the
        /// same account and the grid structure is intact, it updates just those rows; otherwise it
        /// clears and rebuilds every row, reusing cached row managers by item ID. Either way it
        /// reattaches open editors, restores sort, selection and collapsed states, updates the tree
        /// column and group headers, reapplies the filter and resubscribes quotes.
        /// </summary>
        protected void _populateRows(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
        {
            if (!(TradeParent != null && !TradeParent.IsClosed) || TradeParent.IsDisposed) return;

            if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
              "TradeTransactionsUC - POPULATE CanPopulateRows={0}, UpdatesSuspended={1}, InPopulateRows={2}, showGroup={3}, _changedTransactionsAll={4}, CurrentTransactions.Count={5}, Grid.Rows.Count={6}, Grid.Cols.Count={7}, CurrentView.Columns.Count={8}, AccountKey={9}, Win.CAPTION={10}",
                    CanPopulateRows, UpdatesSuspended, InPopulateRows, GroupActiveTrans, _changedTransactionsAll, CurrentTransactions?.Count, Grid.Rows.Count, Grid.Cols.Count, CurrentView.Columns.Count,
                    AccountKey, MTParent?.SafeText
                    )
                );

            // Calls before columns exist, while updates are suspended or during another pass
            // return at once.
            if (!CanPopulateRows || UpdatesSuspended || InPopulateRows) return;
            long overallStart = DateTime.UtcNow.Ticks;

            if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine("TradeTransactionsUC - POPULATE 1");

            // If the grid is not the right size

            if (Grid.Cols.Count < Grid.Cols.Fixed) return;

            List<string> editedOrders = custExpandedOrderIDs;

            Dictionary<string, QuoteRowManager> tempQRMs = null;

            bool finishedChanges = false;
            InPopulateRows = true;
            bool abortChanges = false;
            bool abortForError = false;
            List<C1.Win.C1FlexGrid.Row> affectedRows = null;
            bool retryAfterError = false;

            Row newRow = null;

            // new: when reacting to an outside notification, we request repopulating only the changed transactions
            // BUT it is also important to check the overall state of all transactions.
            // There are two parts:
            // - Subscription status: stay subscribed and handle individual updates until the view is changed, 
            //    then unsubscribe, resubscribe and checl everything for anything which may have changed
            // - Display status: this tracks what exactly is shown. the _shownTransactions* fields keep track of the account and # rows.

            try  // ALL REAL CODE BEGINS HERE
            {
                // The quote type follows the parent's ActiveQuotes setting on every pass.
                L1SubType = ActiveQuotes ? StreamerSymbolSubType.RealtimeQuote : StreamerSymbolSubType.DelayedQuote;
                // Without a streamer ID, transactions and positions are requested first; the ID is
                // then taken from the parent's quote site.
                if (string.IsNullOrWhiteSpace(StreamerID)) RefreshData(false);

                StreamerID = TradeParent.QuoteSiteID;

                bool showGroup = GroupActiveTrans;

                MTTradeTransactions currentTransactions = CurrentTransactions;
                if (currentTransactions == null)
                {
                    abortForError = true;
                    return;
                }

                List<MTTradeTransaction> transactions = null;
                TList<string> allIDs = null;
                // In the body, abortChanges true means a full rebuild; a change of account always
                // forces one.
                abortChanges = _shownTransactionAccount != AccountKey;  // if the account is changing, everything needs new processing

                // Exchange returns the old flag and clears it in one step, so a flag raised by a
                // notification during this pass survives for the next one. With no flag and the
                // same account only queued IDs are processed; an empty queue ends the pass with
                // abortForError set, which skips the redraw work in the finally.
                if (Interlocked.Exchange(ref _changedTransactionsAll, 0) == 0 && !abortChanges)  // check 'all' flag, and immediately clear it when we start
                {
                    allIDs = _changedTransactions.DequeueAll();
                    if (allIDs.Count == 0)
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine("TradeTransactionsUC - POPULATE aborted - no individual IDs");
                        abortForError = true;
                        return;  // * don't need to post changes, if none achnged *
                    }
                }
                else
                    abortChanges = true;  // the changed flag was set, superceding individual ids.

                try
                {
                    // Cached row managers keyed by item ID. A failed lookup forces a full rebuild,
                    // and a null result marks a first population of an empty grid.
                    if (!GetAllQRMs(out tempQRMs, true)) abortChanges = true;
                    if (tempQRMs == null)  // This was a first populate, the grid should be empty
                    {
                        tempQRMs = new Dictionary<string, QuoteRowManager>();
                        abortChanges = true;
                    }
                }
                catch (ArgumentException ae)
                {
                    // Duplicate item IDs make the dictionary build throw; all managers are then
                    // disposed and the full rebuild starts from an empty cache.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ae, "TradeTransactionsUC.POPULATE DUPLICATE Item IDs?");
                    DisposeQRMs();  // Dispose all, if the grid cannot be repopulated incremently
                    tempQRMs = new Dictionary<string, QuoteRowManager>();
                    abortChanges = true;
                }

                // check for miscellaneous conditions that force a redraw of everything
                if (!abortChanges && ((showGroup ? Grid.Rows.Count < 4 : Grid.Rows.Count < 2) || (showGroup && groupNodes.Count < 3)))
                    abortChanges = true;

                // Incremental path: only the queued orders are fetched. editedOrders is also
                // narrowed to those IDs, so the finally block only closes editors of orders this
                // pass touches and leaves other open editors alone.
                if (!abortChanges)
                {
                    // Example: 2 IDs queued but only 1 found means an order vanished, so the pass
                    // falls back to a full rebuild of all transactions.
                    transactions = currentTransactions.GetItemsByOrderIDs(allIDs);
                    if (transactions.Count < allIDs.Count)  // if any requested order is not found it is because this wasn't just a change in one order, its a total repopulate
                    {
                        abortChanges = true;
                        transactions = currentTransactions.GetItems();
                    }
                    else  //// we actually have what we need to make intercative edits
                    {
                        // if an order was removed from the list, remove it from the edited orders
                        editedOrders.RemoveAll(X => !allIDs.Contains(X));
                    }
                }
                else  // it's a total re-population of the list
                {
                    // A full rebuild covers every queued ID, so the queue is emptied.
                    _changedTransactions.Clear();
                    transactions = currentTransactions.GetItems();
                }
                // A null item list ends the pass like an error and leaves the grid as it is.
                if (transactions == null)
                {
                    abortForError = true;
                    return;
                }

                if (abortChanges)  // if the entire list is being regenerated, clear the various control items
                {
                    // A full rebuild recomputes the quote symbol list and detaches every cached
                    // manager from its old row; PopulateRowItem then gives reused managers new
                    // rows and treats them as new, and the finally hands the cache to DisposeQRMs.
                    _activeQuoteSymbols.Clear();

                    foreach (var de in tempQRMs)
                        de.Value.Row = null;

                    if (MTLogging.Level(10))
                    {
                        StringBuilder sb = new StringBuilder();
                        // Example for the trace: 10 transactions with 7 previously shown gives
                        // count 4 and startAt 6, listing the last four entries.
                        int count = Math.Max(0, 1 + transactions.Count - _shownTransactionCount);
                        int startAt = Math.Max(0, transactions.Count - count);
                        for (int i = startAt; i < transactions.Count; i++)
                        {
                            sb.AppendFormat("\tNEW TRANS: {0}\r\n", transactions[i]);
                        }
                        if (sb.Length > 0) sb.Insert(0, string.Format("NEW TRANSACTIONS (last {0}):\r\n", count));

                        Trace.WriteLine(string.Format(
                            "TradeTransactionsUC - POPULATE CurrentTransactions.Items.Count={0}, _shownTransactionsCount={1} {2}",
                            transactions.Count, _shownTransactionAccount, sb));
                    }
                    finishedChanges = true;
                }

                _shownTransactionAccount = AccountKey;
                // The shown count is reset only on a full rebuild; incremental flat passes raise
                // it as rows are added.
                if (abortChanges)
                    _shownTransactionCount = transactions.Count;


                bool atLeastOneSubItem = false;
                List<MTTradePosition> positions = null;
                // Positions are fetched only when a position column is shown; an empty list
                // becomes null so PopulateRowItem clears those cells.
                if (transactions.Count > 0 && (AllColumns["POSQTY"].InstanceExists || AllColumns["POSPAID"].InstanceExists))
                {
                    var cp = CurrentPositions;
                    if (cp != null)
                    {
                        positions = cp.GetItems();
                        if (positions != null && positions.Count == 0) positions = null;
                    }
                }

                // Each full rebuild recreates the command images: cancel in the left slot, edit in
                // the right, with a blank 16x16 bitmap filling an empty slot so each icon keeps
                // its position.
                if (abortChanges && AllColumns["COMMAND"].InstanceExists)
                {
                    List<Image> cmds = new List<Image>();
                    Image nullImage = new Bitmap(16, 16);

                    cmdImageNone = new Bitmap(35, 16);

                    cmds.Clear();
                    cmds.Add(Properties.Resources.Cancel16);
                    cmds.Add(nullImage);
                    cmdImageCancel = WinAPI.ImageCombine(cmds, Color.Transparent, SPACE_BETWEEN_ICONS);

                    cmds.Clear();
                    cmds.Add(nullImage);
                    cmds.Add(Properties.Resources.EditSmall);
                    cmdImageEdit = WinAPI.ImageCombine(cmds, Color.Transparent, SPACE_BETWEEN_ICONS);

                    cmds.Clear();
                    cmds.Add(Properties.Resources.Cancel16);
                    cmds.Add(Properties.Resources.EditSmall);
                    cmdImageCancelEdit = WinAPI.ImageCombine(cmds, Color.Transparent, SPACE_BETWEEN_ICONS);
                }

                if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine(string.Format("TradeTransactionsUC - POPULATE 2 allTrans={0}, allIDs={1}, transactions.Count={2}", abortChanges, allIDs == null ? null : string.Join(", ", allIDs), transactions.Count));

                // if this is a node operation and it wasn't just a "flat" population or change, we need to ID which transactions are OPEN, which are FILLED, and which are OTHER
                // this is fast, just call the properties on each transaction - it is not a recursive operation

                List<MTTradeTransaction> openTransactions = null;
                List<MTTradeTransaction> filledTransactions = null;
                List<MTTradeTransaction> otherTransactions = null;
                // affectedRows is built only for incremental passes so ApplyFilter rechecks just
                // the touched rows; on a full rebuild it stays null and every row is filtered.
                if (!abortChanges) affectedRows = new List<Row>();
                if (showGroup)
                {
                    openTransactions = new List<MTTradeTransaction>();
                    filledTransactions = new List<MTTradeTransaction>();
                    otherTransactions = new List<MTTradeTransaction>();
                    // An open order goes to OPEN even when partly filled; otherwise an order with
                    // fills goes to FILLED, and the rest to OTHER.
                    foreach (MTTradeTransaction trans in transactions)
                    {
                        if (trans.IsOpen)
                            openTransactions.Add(trans);
                        else if (trans.HasFills)
                            filledTransactions.Add(trans);
                        else
                            otherTransactions.Add(trans);
                    }
                }

                lock (Grid.CellUpdateLock)
                {
                    this.SuspendLayout();
                    Grid.BeginUpdate();

                    #region Save the current scroll and selection items, no matter whether allTrans are being redrawn or not
                    // Selection is recorded by item ID as well as index so it can be restored
                    // after rows move or resort; see _setSortColumn.
                    InitSelTopIndex = Grid.Selection.TopRow;
                    InitSelBottomIndex = Grid.Selection.BottomRow;
                    InitSelTopItemID = GetRowDataItemID(InitSelTopIndex);
                    InitSelBottomItemID = GetRowDataItemID(InitSelBottomIndex);
                    #endregion

                    SaveCollapsedStates();

                    // Truncating to the header row drops all data rows; the managers were already
                    // detached from their rows above.
                    if (abortChanges)
                    {
                        Grid.Rows.Count = 1;

                        groupNodes.Clear();
                    }

                    bool QAItemAdded = false;
                    // Full grouped rebuild: three header nodes at level 0 are added in OPEN,
                    // FILLED, OTHER order, each followed by its transactions at level 1 and their
                    // children below. Headers are added even for empty groups so groupNodes has
                    // all three entries for later incremental passes, and subRowNodeLevel 2 keeps
                    // level-1 orders in normal style.
                    if (showGroup && abortChanges)
                    {
                        Row GroupNodeRow = null;  // temp
                        GroupSorting = true;
                        subRowNodeLevel = 2;

                        CellRange groupCell;

                        for (int i = 0; i < 3; i++)
                        {
                            List<MTTradeTransaction> groupTransactions = null;
                            string group = null;
                            string groupText = null;
                            switch (i)
                            {
                                case 0:
                                    groupTransactions = openTransactions;
                                    group = "OPEN";
                                    groupText = "** OPEN:";
                                    break;
                                case 1:
                                    groupTransactions = filledTransactions;
                                    group = "FILLED";
                                    groupText = "** FILLED:";
                                    break;
                                case 2:
                                    groupTransactions = otherTransactions;
                                    group = "OTHER";
                                    groupText = "** OTHER:";
                                    break;
                            }

                            // we need a row to store group data, insert it at Parent Level
                            GroupNodeRow = Grid.Rows.AddNode(0).Row;
                            groupNodes.Add(GroupNodeRow.Node);
                            GroupNodeRow.AllowMerging = true;
                            GroupNodeRow.UserData = group;
                            // The header text is written across every scrollable column of its
                            // row, which the header row allows to merge.
                            groupCell = Grid.GetCellRange(GroupNodeRow.Index, Grid.Cols.Fixed, GroupNodeRow.Index, Grid.Cols.Count - 1);
                            groupCell.Data = groupText;

                            foreach (MTTradeTransaction row in groupTransactions)
                            {
                                bool addedRow = false;
                                int rowIndex = PopulateRowItem(row, tempQRMs, 1, positions, InitCollapsedIDs, editedOrders, ref addedRow);
                                if (addedRow) QAItemAdded = true;
                                atLeastOneSubItem = atLeastOneSubItem || row.ChildTransactions != null && row.ChildTransactions.Count > 0;
                                // An editor already open for this order is moved onto the rebuilt
                                // row and crossed off editedOrders so the finally does not close
                                // it.
                                if (row.Editable && rowIndex >= 0 && custExpandedOrderEditors.ContainsKey(row.OrderID))
                                {
                                    CustExpandRow(rowIndex, custExpandedOrderEditors[row.OrderID]);  // move ICustGridRowDisplay to new row
                                    editedOrders.Remove(row.OrderID);
                                }
                            }
                        }
                    }
                    else if (showGroup && !abortChanges)
                    {
                        // Incremental grouped pass: each changed transaction is updated where it
                        // is or inserted right after its group's header, with groupNodes index 0,
                        // 1, 2 matching OPEN, FILLED, OTHER from the full rebuild.
                        subRowNodeLevel = 2;
                        List<MTTradeTransaction>[] groupLists = new List<MTTradeTransaction>[] { openTransactions, filledTransactions, otherTransactions };
                        for (int groupIndex = 0; groupIndex < groupLists.Length; groupIndex++)
                        {
                            List<MTTradeTransaction> groupTransactions = groupLists[groupIndex];
                            if (groupTransactions.Count == 0) continue;

                            foreach (MTTradeTransaction row in groupTransactions)
                            {

                                int groupRows = groupNodes[groupIndex].Row.Index;  // parent group row for this group

                                bool addedRow = false;
                                int rowIndex = PopulateRowItem(row, tempQRMs, 1, positions, InitCollapsedIDs, editedOrders, ref addedRow, groupRows + 1);
                                if (addedRow) QAItemAdded = true;
                                if (!abortChanges) affectedRows.Add(Grid.Rows[rowIndex]);
                                atLeastOneSubItem = atLeastOneSubItem || row.ChildTransactions != null && row.ChildTransactions.Count > 0;
                                if (rowIndex < groupRows)  // if this was a newly added row, move it to the top of its group
                                {
                                    // For compound orders the child rows are collected as Row
                                    // objects before the move, because their indexes change once
                                    // the parent moves; each child is then moved in turn, starting
                                    // at the parent's new index and continuing from where the
                                    // previous child landed.
                                    List<Row> childRows = null;
                                    if (row.IsCompoundOrder && !abortChanges)
                                    {
                                        childRows = new List<Row>();
                                        Node currentNode = Grid.Rows[rowIndex].Node;
                                        try
                                        {
                                            if (currentNode.FirstChild?.Row != null)
                                            {
                                                int lastChildRow = currentNode.LastChildIndex(Grid);
                                                for (int childRowIndex = currentNode.FirstChild.Row.Index; childRowIndex <= lastChildRow; childRowIndex++)
                                                {
                                                    childRows.Add(Grid.Rows[childRowIndex]);
                                                }
                                            }
                                            else
                                                Trace.WriteLine(string.Format("TradeTransactionsUC.POPULATE COMPOUND ORDER UPDATE BAD NODE addedRow={0}, isNewRow={1}, allTrans={2}, nodeRowIndex={3}, currentNode={4}, trans.Status={5}, trans={6}",
                                                    rowIndex,
                                                    addedRow,
                                                    abortChanges,
                                                    groupRows,
                                                    currentNode == null ? "NULL" : "not null",
                                                    row.StatusID, row.GetDescription())
                                                    );
                                        }
                                        catch (Exception reallyBadException)
                                        {
                                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, reallyBadException,
                                                string.Format("TradeTransactionsUC.POPULATE COMPOUND ORDER UPDATE addedRow={0}, nodeRowIndex={1}, currentNode={2}, trans={3}",
                                                    rowIndex,
                                                    groupRows,
                                                    currentNode == null ? "NULL" : "not null",
                                                    row.GetDescription())
                                                    );
                                        }
                                    }

                                    Grid.Rows.Move(rowIndex, groupRows);  // move the added row to right after its group header
                                    rowIndex = groupRows;
                                    if (childRows != null)
                                    {
                                        int childRowsNodeBase = rowIndex;
                                        foreach (Row r in childRows)
                                        {
                                            Grid.Rows.Move(r.Index, childRowsNodeBase);
                                            childRowsNodeBase = r.Index;
                                        }
                                    }
                                }
                                if (row.Editable && rowIndex >= 0 && custExpandedOrderEditors.ContainsKey(row.OrderID))
                                {
                                    CustExpandRow(rowIndex, custExpandedOrderEditors[row.OrderID]);  // move ICustGridRowDisplay to new row
                                    editedOrders.Remove(row.OrderID);
                                }
                            }
                        }
                    }
                    else
                    {
                        GroupSorting = false;
                        subRowNodeLevel = 1;
                        foreach (MTTradeTransaction row in transactions)
                        {
                            bool addedRow = false;
                            // Flat mode: a full rebuild appends rows (-1) in list order, while an
                            // incremental pass inserts a new transaction at the first data row so
                            // it appears on top; rows that already exist are updated in place.
                            int newRowPos = abortChanges ? -1 : Grid.Rows.Fixed;
                            int rowIndex = PopulateRowItem(row, tempQRMs, 0, positions, InitCollapsedIDs, editedOrders, ref addedRow, newRowPos);
                            newRow = Grid.Rows[rowIndex];
                            if (!abortChanges) affectedRows.Add(Grid.Rows[rowIndex]);
                            if (addedRow)
                            {
                                QAItemAdded = true;
                                // Capped at the collection's count so repeated additions cannot
                                // push it past the number of transactions.
                                _shownTransactionCount = Math.Min(_shownTransactionCount + 1, currentTransactions.Count);
                                finishedChanges = true;
                                if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
                                    "TradeTransactionsUC - POPULATE CurrentTransactions.Items.Count={0}, _shownTransactionsCount={1} NEW TRANSACTIONS:\r\n\tNEW TRANS: {2}",
                                        currentTransactions.Count, _shownTransactionAccount, row));
                            }
                            atLeastOneSubItem = atLeastOneSubItem || row.ChildTransactions != null && row.ChildTransactions.Count > 0;
                            if (row.Editable && rowIndex >= 0 && custExpandedOrderEditors.ContainsKey(row.OrderID))
                            {
                                CustExpandRow(rowIndex, custExpandedOrderEditors[row.OrderID]);  // move ICustGridRowDisplay to new row
                                editedOrders.Remove(row.OrderID);
                            }
                        }
                    }

                    if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine("TradeTransactionsUC - POPULATE 3");

                    #region Sort Column Setting

                    // Re-shows the sort glyph on the view's sort column using only its ascending
                    // or descending bits; a sort column missing from the grid is ignored.
                    if (!string.IsNullOrWhiteSpace(CurrentView.SortColumn))
                    {
                        Column sortCol = Grid.Cols[CurrentView.SortColumn];
                        if (sortCol != null)
                        {
                            int sortColIndex = sortCol.Index;
                            Grid.ShowSortAt(Grid.Cols[sortColIndex].Sort & (SortFlags.Ascending | SortFlags.Descending), sortColIndex);
                        }
                    }
                    // SetSortColumn(true) runs _setSortColumn as a queued sort, which restores the
                    // selection saved above once the sort has run.
                    UpdateRow(null);
                    SetSortColumn(true);

                    #endregion Sort Column Setting

                    // SYMBOL is re-fit only when rows were rebuilt or added; COMMAND below is fit
                    // to its icons on every pass.
                    if (abortChanges || QAItemAdded)
                    {
                        ResizeColumn(colSymbol.Index);
                        UpdateColumnText(colSymbol);
                    }

                    if (AllColumns["COMMAND"].InstanceExists)
                    {
                        Grid.AutoSizeCol(Grid.Cols["COMMAND"].Index, 1);
                        UpdateColumnText(Grid.Cols["COMMAND"]);
                    }

                    if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine("TradeTransactionsUC - POPULATE 4");
                    #region Subrow Data
                    // Show the tree if a sublevel is shown, e.g. from a previous populate
                    if (!abortChanges)
                        atLeastOneSubItem = atLeastOneSubItem || Grid.Cols["TREEBASE"].Visible;

                    // Group headers are shown only when more than one group has rows. Example:
                    // with only FILLED transactions numNodes is 1, all three headers are hidden
                    // and the orders read as a flat list, with the tree column shown only if some
                    // order has children. An error reading a header node sets retryAfterError for
                    // a full retry.
                    int numNodes = 0;
                    if (showGroup)
                    {
                        int[] nodeChildCount = new int[groupNodes.Count];
                        for (int nodeIndex = 0; nodeIndex < groupNodes.Count; nodeIndex++)
                        {
                            try
                            {
                                if (groupNodes[nodeIndex].Children > 0)
                                {
                                    numNodes++;
                                    nodeChildCount[nodeIndex] = groupNodes[nodeIndex].Children;
                                }
                            }
                            catch (Exception reallyBadException)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, reallyBadException,
                                    string.Format("NodeIndex={0}, numNodes={1}, allTrans={2}", nodeIndex, numNodes, abortChanges)
                                    );
                                retryAfterError = true;
                            }
                        }

                        for (int group = 0; group < groupNodes.Count; group++)
                        {
                            groupNodes[group].Row.Visible = (numNodes > 1 && nodeChildCount[group] > 0);
                        }
                    }
                    if (Grid.Cols["TREEBASE"].Visible != (atLeastOneSubItem || (showGroup && numNodes > 1)))
                        Grid.Cols["TREEBASE"].Visible = atLeastOneSubItem || (showGroup && numNodes > 1);

                    #endregion

                    if (_rowCollapsed > 0)  // after a row was collapsed, reset the height of all rows to auto. we dont know why, but if this is not done, the first collapsed rows remain weirdly sized.
                    {
                        _rowCollapsed--;
                        foreach (Row row in Grid.Rows)
                        {
                            if (row.UserData is QuoteRowManager || row.UserData is string)
                            {
                                if (row.Height != -1)
                                    row.Height = -1;
                            }
                        }
                    }
                    UpdateRowAsync();
                }
                // Quotes are resubscribed after the grid lock is released.
                StreamSubscribe(false);
                if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine("TradeTransactionsUC - POPULATE 5");
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, "TradeTransactionsUC.POPULATE");
            }
            finally
            {
                // The cleanup below runs unless the pass ended early with abortForError;
                // InPopulateRows is cleared after it in every case.
                if (!abortForError)
                {
                    // remaining edit tickets are no longer neeed
                    foreach (string id in editedOrders)
                    {
                        // Editors still listed were not reattached to any row during this pass, so
                        // they are closed.
                        RemoveOrderEditor(id);
                    }

                    if (abortChanges) DisposeQRMs(tempQRMs);  // Dispose any old QRMs which didnt make it into the new QRM list in the new tempQRMs

                    ApplyFilter(affectedRows);

                    Grid.EndUpdate();
                    ResumeLayout();
                    if (MTLogging.Level(10) && MTSettings.IsDeveloper) Trace.WriteLine("TradeTransactionsUC - POPULATE 8");

                    // NOTE THAT THESE CALLS ARE AGGRESSIVELY WRAPPED BY LAYOUT RESUME/SUSPEND
                    // The C1 grid can be very slow and sometimes misbehave if autosizing is influenced by constantly updating columns
                    SuspendLayout();
                    this.Grid.BeginUpdate();
                    // Resizing runs after the first EndUpdate so auto-sizing measures the finished
                    // rows: SYMBOL first, then the tree column, then the view-wide fit.
                    _resizeColumn(colSymbol.Index);
                    _resizeColumn(TREE_COLUMN);

                    if (CustomGridResize != null)
                        CustomGridResize(this, -1);  // if column is "SYMBOL" we call the MTGridUC.CustomGridResize
                    InPopulateRows = false;

                    Grid.EndUpdate();
                    ResumeLayout();

                    if (finishedChanges) MTManagedWindow.RegWinManager.WindowSymbolChanged((MTManagedWindow)MTParent);  // IF the window caption needs to change (for example if nothing) this will cause a RegAppUpdate from the window
                }

                InPopulateRows = false;
                // Ticks are 100 ns, so dividing by 10,000 gives milliseconds; for example
                // 25,000,000 ticks is 2,500 ms.
                long overall = DateTime.UtcNow.Ticks - overallStart;
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format(
                    "TradeTransactionsUC - POPULATE ENDED in {0} milliseconds. CanPopulateRows={1}, UpdatesSuspended={2}, Grid.Rows.Count={3}, " +
                    "Grid.Cols.Count={4}, CurrentView.Columns.Count={5}, AccountKey={6}, Win.CAPTION={7}",
                        overall / (1000 * 10), CanPopulateRows, UpdatesSuspended, Grid.Rows.Count, Grid.Cols.Count,
                        CurrentView.Columns.Count, AccountKey, MTParent?.SafeText)
                            );

                // After a group-node error in an incremental pass, clearing the shown account
                // makes the retry pass see a changed account and rebuild fully.
                if (retryAfterError && !abortChanges)
                {
                    _shownTransactionAccount = null;
                    _populateRows(symbolList, newSubtotalPosition);
                }
            }
        }
        /// <summary>
        /// Runs the default sort and, for a queued sort that actually ran, puts back the selection
        /// saved by _populateRows. The top row is searched again by item ID if it moved; the bottom
        /// row is kept only if it still holds the same item, otherwise it becomes -1. When only one
        /// end is found it is used for both. Example: the top item moved from row 5 to 9 and the
        /// bottom item is gone gives a one-row selection at 9.
        /// </summary>
        private void _setSortColumn(bool IsQueuedSort = false)
        {
            DefaultSetSortColumn(IsQueuedSort);

            if (IsQueuedSort && _queuedSortDone)  // if the sort was not done, this is useless (obviously)
            {
                if (InitSelTopItemID != GetRowDataItemID(InitSelTopIndex))
                    InitSelTopIndex = GetRowIndexFromItemID(InitSelTopItemID);
                if (InitSelBottomItemID != GetRowDataItemID(InitSelBottomIndex))
                    InitSelBottomIndex = -1;   // -1 if not found

                if (InitSelTopIndex > 0 || InitSelBottomIndex > 0)
                {
                    if (InitSelTopIndex < 0) InitSelTopIndex = InitSelBottomIndex;  // only ONE item was found, use it
                    else if (InitSelBottomIndex < 0) InitSelBottomIndex = InitSelTopIndex;  // only ONE item was found, use it
                    // The selection is applied later on the UI thread, and the scroll position is
                    // put back afterwards so restoring the selection does not jump the view.
                    UIPost((object a) =>
                    {
                        if (IsDisposed || IsClosed) return;
                        Point initScrollPosition = default(Point);
                        try
                        {
                            initScrollPosition = Grid.ScrollPosition;
                            Grid.Row = InitSelTopIndex;
                            Grid.RowSel = InitSelBottomIndex;
                            Grid.ScrollPosition = initScrollPosition;
                        }
                        catch (Exception e) { MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, string.Format("initScrollPosition={0}, InitSelTopIndex={1}, InitSelBottomIndex={2}, ", initScrollPosition, InitSelTopIndex, InitSelBottomIndex)); MTError.AddError(errObj); }
                    }, null, MTErrorObj.Actions.ShowToUser);
                }
            }
        }

        /// <summary>
        /// Records item IDs of collapsed nodes, with group headers recorded by their group name.
        /// With no data rows the previous list is kept, so saved states survive a pass over an
        /// empty grid.
        /// </summary>
        void SaveCollapsedStates()
        {
            if (Grid.Rows.Count > Grid.Rows.Fixed)
            {
                InitCollapsedIDs.Clear();  // make sure nothing stale remains here from eariler selections
                string id;
                foreach (Row row in Grid.Rows)
                {
                    Node node = row.Node;
                    if (node != null && node.Collapsed)
                    {
                        if (!string.IsNullOrWhiteSpace((id = GetRowDataItemID(row.Index)))) InitCollapsedIDs.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Item ID of a data row's transaction, or the group name for a header row; null for fixed,
        /// out-of-range or other rows.
        /// </summary>
        string GetRowDataItemID(int rowIndex)
        {
            string id = null;
            if (rowIndex >= Grid.Rows.Fixed && rowIndex < Grid.Rows.Count)
            {
                QuoteRowManager qrm = Grid.Rows[rowIndex].UserData as QuoteRowManager;
                IQuoteItem item = qrm == null ? null : qrm.GridSymbol;
                if (item != null) id = item.ItemID;
                else if (Grid.Rows[rowIndex].UserData is string) id = (string)Grid.Rows[rowIndex].UserData;  // for Category or Other grouped rows
            }
            return id;
        }

        /// <summary>
        /// First row whose manager holds the given item ID, or -1; header rows never match.
        /// </summary>
        int GetRowIndexFromItemID(string itemID)
        {
            for (int rowIndex = 0; rowIndex < Grid.Rows.Count; rowIndex++)
            {
                if ((Grid.Rows[rowIndex].UserData as QuoteRowManager)?.GridSymbol?.ItemID == itemID) return rowIndex;
            }
            return -1;
        }

        // Each new item must be unique, or an overwrite occurs
        private int PopulateRowItem(
            MTTradeTransaction transRec,
            Dictionary<string, QuoteRowManager> CachedQRMs,
            int nodeLevel,
            List<MTTradePosition> positions,
            List<string> InitCollapsedIDs,
            List<string> editedOrderIDList,
            ref bool isNewRow,
            int newRowPos = -1)
        {
            // Adds or updates one transaction row and, recursively, its children, returning the
            // row index, or -1 if it failed before a row was known. A transaction whose cached
            // manager still has a row is updated in place; otherwise a node is added at the end
            // (newRowPos -1) or inserted at newRowPos at the given level. isNewRow is only ever
            // set to true here and is shared with children by ref, so a new child also marks the
            // parent call as having added a row.
            Row newRow = null;
            Node newNode = null;
            int newRowIndex = -1;
            bool allTrans = false;
            QuoteRowManager buddyQRM = null;
            try
            {
                if (CachedQRMs?.TryGetValue(transRec.ItemID, out buddyQRM) == false || buddyQRM.Row == null)  // This symbol is not in the list already
                {
                    isNewRow = true;
                    // A cached manager without a row means a full rebuild detached it; allTrans
                    // then triggers the collapsed-state restore at the end.
                    allTrans = buddyQRM != null;
                    if (MTLogging.Level(10) && MTSettings.IsCoreDeveloper) Trace.WriteLine(string.Format("TradeTransactionsUC - POPULATE 2.1 (PopulateRowItem) NEW ROW: tempQRM={0}, newRowPos={1}, transRec={2}",
                        buddyQRM == null ? "NULL" : "ItemID" + buddyQRM.GridSymbol.ItemID, newRowPos, transRec)
                        );
                    if (newRowPos < 0)
                        newNode = Grid.Rows.AddNode(nodeLevel);
                    else
                        newNode = Grid.Rows.InsertNode(newRowPos, nodeLevel);

                    newRow = newNode.Row;
                    newRow.AllowMerging = false;

                    // GetQRM reuses or creates the row manager; without one the raw transaction is
                    // stored as UserData, a form the cancel helpers and Grid_MouseClick also
                    // accept.
                    buddyQRM = GetQRM(CachedQRMs, newRow, transRec);
                    if (buddyQRM == null)
                        newRow.UserData = transRec;
                    else
                        newRow.UserData = buddyQRM;

                    // The hidden DEFAULTSORT cell gets the order time in ticks as a numeric sort
                    // key.
                    newRow[colDefSort.Index] = transRec.OrderDT.Ticks;
                    // Rows at or below subRowNodeLevel get the sub-row style, so children of an
                    // order look different from top-level orders.
                    if (nodeLevel >= subRowNodeLevel)
                        newRow.Style = Grid.StyleSubRow;
                }
                else
                {
                    newRow = buddyQRM.Row;
                    buddyQRM = GetQRM(CachedQRMs, newRow, transRec);
                }
                newRowIndex = newRow.Index;

                // Open orders with a symbol are added to the quote list when their row is new; an
                // existing row whose order is no longer open removes every entry for its symbol.
                // An existing open order adds nothing, since it was added when its row was
                // created.
                if ((transRec.StatusID & OrderStatus.AllOpen) > 0 && !string.IsNullOrWhiteSpace(transRec.Symbol))
                {
                    if (isNewRow)
                        _activeQuoteSymbols.Add(new MTSymbol(transRec.Symbol));
                }
                else
                    if (!isNewRow)
                    _activeQuoteSymbols.RemoveAll(X => X.Symbol == transRec.Symbol);

                // Each grid column is filled by name; columns not listed below are left untouched.
                DateTime dtVal = DateTime.MinValue;
                foreach (Column col in Grid.Cols)
                {
                    switch (col.Name)
                    {
                        case "SYMBOL":
                            // Complex option orders show the symbol, then " - ", then "Combo
                            // Order" for custom types or the enum name otherwise.
                            if (transRec.IsComplexOption)
                            {
                                string val = transRec.Symbol + " - ";
                                if (transRec.ComplexOptType == OrderComplexOptionType.Custom) val += "Combo Order";
                                else val += transRec.ComplexOptType.ToString();
                                newRow[col.Index] = val;
                            }
                            else
                            {
                                newRow[col.Index] = transRec.Symbol;
                            }
                            break;
                        case "QUANTITY":
                            newRow[col.Index] = transRec.QTY;
                            break;
                        case "ORDERID":
                            newRow[col.Index] = transRec.OrderID;
                            break;
                        case "ACTION":
                            if (transRec.Action != OrderAction.None)  // only set a value if the backend set one
                                newRow[col.Index] = MTTradeUtil.GetActionDesc(transRec.Action);
                            break;
                        case "ORDERTYPE":
                            if (transRec.OrderType != OrderType.None)  // only set a value if the backend set one
                                newRow[col.Index] = MTTradeUtil.GetOrderTypeDesc(transRec.OrderType);
                            break;
                        case "LIMITPRICE":
                            // Stop-limit orders show an offset limit with a % sign, a $ prefix or
                            // a " Tk" suffix by price type; any other price type leaves the cell
                            // unchanged. Other order types show a nonzero limit price as a number.
                            string limitPrice = null;
                            switch (transRec.OrderType)
                            {
                                case OrderType.StopLimit:
                                    switch (transRec.LimitPriceType)
                                    {
                                        case OrderPriceType.OffsetPercent:
                                            limitPrice = string.Format("{0}%", transRec.LimitPrice.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
                                            break;
                                        case OrderPriceType.OffsetPoints:
                                            limitPrice = string.Format("${0}", transRec.LimitPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
                                            break;
                                        case OrderPriceType.OffsetTicks:
                                            limitPrice = string.Format("{0} Tk", transRec.LimitPrice.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
                                            break;
                                    }
                                    if (!string.IsNullOrWhiteSpace(limitPrice)) newRow[col.Index] = limitPrice;
                                    break;
                                default:
                                    if (transRec.LimitPrice != 0)
                                        newRow[col.Index] = transRec.LimitPrice;
                                    break;
                            }
                            break;
                        case "STOPPRICE":
                            // For stop-style orders with a trailing amount, the trail is formatted
                            // by order type (stop orders by StopBasis, ARM as percent, TStop as
                            // dollars, OCO as ticks) and a nonzero stop price is appended in
                            // parentheses, giving a shape like "$0.50 (20.00)" depending on the
                            // configured formats. Other order types show only a nonzero stop
                            // price.
                            string stopPrice = null;
                            switch (transRec.OrderType)
                            {
                                case OrderType.StopMarket:
                                case OrderType.StopLimit:
                                case OrderType.ARM:
                                case OrderType.OCO:
                                case OrderType.TStop:
                                    if (transRec.TrailingParam > 0)
                                    {
                                        switch (transRec.OrderType)
                                        {
                                            case OrderType.StopMarket:
                                            case OrderType.StopLimit:
                                                switch (transRec.StopBasis)
                                                {
                                                    case OrderPriceType.OffsetPercent:
                                                        stopPrice = string.Format("{0}%", transRec.TrailingParam.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
                                                        break;
                                                    case OrderPriceType.OffsetPoints:
                                                        stopPrice = string.Format("${0}", transRec.TrailingParam.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
                                                        break;
                                                    case OrderPriceType.OffsetTicks:
                                                        stopPrice = string.Format("{0} Tk", transRec.TrailingParam.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
                                                        break;
                                                }
                                                break;
                                            case OrderType.ARM:
                                                stopPrice = string.Format("{0}%", transRec.TrailingParam.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
                                                break;
                                            case OrderType.TStop:
                                                stopPrice = string.Format("${0}", transRec.TrailingParam.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
                                                break;
                                            case OrderType.OCO:
                                                stopPrice = string.Format("{0} Tk", transRec.TrailingParam.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture));
                                                break;
                                        }
                                    }
                                    if (transRec.StopPrice != 0)
                                        stopPrice = string.Format("{0} ({1})", stopPrice, transRec.StopPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
                                    if (!string.IsNullOrWhiteSpace(stopPrice)) newRow[col.Index] = stopPrice;
                                    break;
                                default:
                                    if (transRec.StopPrice != 0) newRow[col.Index] = transRec.StopPrice;
                                    break;
                            }

                            break;
                        case "ROUTING":
                            newRow[col.Index] = transRec.Routing;
                            break;
                        case "TIF":
                            if (transRec.TIF != OrderTimeInForce.None)  // only set a value if the backend set one
                                newRow[col.Index] = transRec.TIF;
                            break;
                        case "TIFDATE":
                            // DateTime.MinValue marks an unset date, which is not shown as a
                            // value; order, fill and cancel dates are converted from UTC to local
                            // time, while the TIF date is shown as stored.
                            dtVal = transRec.TIFDT;
                            if (dtVal > DateTime.MinValue)
                                newRow[col.Index] = dtVal;
                            else
                                newRow[col.Index] = null;
                            break;
                        case "CONDITION":
                            if (transRec.ConditionalType != OrderConditionalType.None)
                                newRow[col.Index] = transRec.ConditionalType;
                            else
                                newRow[col.Index] = null;
                            break;
                        case "SPINSTRUCTIONS":
                            if (transRec.SpInstructions != OrderSpInstructions.None)
                                newRow[col.Index] = transRec.SpInstructions;
                            else
                                newRow[col.Index] = null;
                            break;
                        case "STATUS":
                            newRow[col.Index] = transRec.StatusDisplay;
                            break;
                        case "FILLS":
                            string groupNumDesc = null;
                            // With more than one fill the cell shows the average fill followed by
                            // the count in parentheses, such as "(3)" for three fills;
                            // CheckTooltip shows the full list.
                            if (transRec.Fills != null && transRec.Fills.Count > 1)
                                groupNumDesc = string.Format("{0} ({1})", transRec.GetAvgFillDesc(), transRec.Fills.Count);
                            else
                                groupNumDesc = transRec.GetAvgFillDesc();

                            newRow[col.Index] = groupNumDesc;
                            break;
                        case "FILLDATE":
                            dtVal = transRec.FilledDT;
                            if (dtVal > DateTime.MinValue)
                            {
                                dtVal = TimeConvert.UTCToLocal(dtVal, ref TimeConvertIndex);
                                newRow[col.Index] = dtVal;
                            }
                            else newRow[col.Index] = null;
                            break;
                        case "REMAININGQTY":
                            if (transRec.RemainingQTY != 0)
                                newRow[col.Index] = transRec.RemainingQTY;
                            else
                                newRow[col.Index] = null;
                            break;
                        case "ORDERDATE":
                            dtVal = transRec.OrderDT;
                            if (dtVal > DateTime.MinValue)
                            {
                                dtVal = TimeConvert.UTCToLocal(dtVal, ref TimeConvertIndex);
                                newRow[col.Index] = dtVal;
                            }
                            break;
                        case "CANCELDATE":
                            dtVal = transRec.CanceledDT;
                            if (dtVal > DateTime.MinValue)
                            {
                                dtVal = TimeConvert.UTCToLocal(dtVal, ref TimeConvertIndex);
                                newRow[col.Index] = dtVal;
                            }
                            else
                                newRow[col.Index] = null;
                            break;
                        case "POSQTY":
                            // Position quantity sums every position with this symbol; a zero total
                            // leaves the cell as it was.
                            if (positions != null)
                            {
                                List<MTTradePosition> trProds = positions.FindAll(X => X.Symbol == transRec.Symbol);
                                double value = trProds.Sum(X => X.QTY);
                                if (value != 0)
                                    newRow[col.Index] = value;
                            }
                            else newRow[col.Index] = null;
                            break;
                        case "POSPAID":
                            // Paid is the quantity-weighted average: 50 at 4 plus 150 at 8 gives
                            // (200 + 1200) / 200 = 7.
                            if (positions != null)
                            {
                                List<MTTradePosition> trProds = positions.FindAll(X => X.Symbol == transRec.Symbol);
                                double value = trProds.Sum(X => X.QTY);
                                if (value != 0)
                                    newRow[col.Index] = trProds.Sum(X => X.QTY * X.Paid) / value;
                            }
                            else newRow[col.Index] = null;
                            break;
                        case "COMMAND":
                            // The image shows which actions apply; Grid_MouseClick still checks
                            // Cancelable and Editable before acting on a click.
                            if (transRec.Cancelable && transRec.Editable)
                                Grid.SetCellImage(newRow.Index, col.Index, cmdImageCancelEdit);
                            else if (transRec.Cancelable)
                                Grid.SetCellImage(newRow.Index, col.Index, cmdImageCancel);
                            else if (transRec.Editable)
                                Grid.SetCellImage(newRow.Index, col.Index, cmdImageEdit);
                            else
                                Grid.SetCellImage(newRow.Index, col.Index, cmdImageNone);
                            break;

                    }  // column name switch
                }  // column loop

                if (transRec.ChildTransactions != null)
                {
                    // use a duplicate list in case any of the child transactions are changed out 
                    List<MTTradeTransaction> children = new List<MTTradeTransaction>(transRec.ChildTransactions);
                    foreach (MTTradeTransaction childTrans in children)
                    {
                        // Children are inserted directly below this row, one level deeper, and an
                        // open editor for a child is reattached the same way as for top-level
                        // orders.
                        int rowIndex = PopulateRowItem(childTrans, CachedQRMs, nodeLevel + 1, positions, InitCollapsedIDs, editedOrderIDList, ref isNewRow, newRowIndex + 1);
                        if (childTrans.Editable && rowIndex >= 0 && custExpandedOrderEditors.ContainsKey(childTrans.OrderID))
                        {
                            CustExpandRow(rowIndex, custExpandedOrderEditors[childTrans.OrderID]);  // move ICustGridRowDisplay to new row
                            editedOrderIDList.Remove(childTrans.OrderID);
                        }
                    }
                }
                // Only rows recreated by a full rebuild restore their saved collapsed state;
                // incremental updates leave the current state alone.
                if (allTrans)
                    newNode.Collapsed = InitCollapsedIDs.Contains(transRec.ItemID);
            }
            catch (Exception e)
            {
                // Errors are logged and the index found so far is returned, so one bad transaction
                // does not stop the rest of the pass.
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                MTError.AddError(errObj);
            }
            return newRowIndex;
        }

        /// <summary>
        /// Maps a click in a COMMAND cell to 0 for the cancel icon, 1 for the edit icon, or -1.
        /// Each hit zone is 16 pixels wide, vertically centered and widened by one pixel on each
        /// side; the edit zone starts 16 + SPACE_BETWEEN_ICONS pixels from the cell's left edge.
        /// Example: in a cell at x 200 with height 20, cancel covers x 199 to 216 and edit x 225 to
        /// 242, both from 2 to 17 pixels below the cell top.
        /// </summary>
        public int GetImageClickType(Point location)
        {
            HitTestInfo hti = Grid.HitTest(location);
            if (hti.Row >= 0 && hti.Column >= 0)
            {
                Rectangle rect, cellRect;
                cellRect = Grid.GetCellRect(hti.Row, hti.Column);
                rect = cellRect;
                rect.Width = 16;
                if (rect.Height > 16)
                {
                    rect.Y += (rect.Height - 16) / 2;
                    rect.Height = 16;
                }
                rect.Inflate(1, 0);
                if (rect.Contains(location)) return 0;  // cancel

                rect = cellRect;
                rect.X += 16 + SPACE_BETWEEN_ICONS;
                rect.Width = 16;
                if (rect.Height > 16)
                {
                    rect.Y += (rect.Height - 16) / 2;
                    rect.Height = 16;
                }
                rect.Inflate(1, 0);
                if (rect.Contains(location)) return 1;  // edit
            }
            return -1;
        }

        protected override List<MTSymbol> _getStreamingSymbols()
        {
            // Duplicates are removed using MTSymbol's own equality.
            return _activeQuoteSymbols.Distinct().ToList();
        }

        /// <summary>
        /// Editable transactions in the selected row range, or null when none; used to enable the
        /// edit menu item.
        /// </summary>
        List<MTTradeTransaction> GetSelectedEditOrders()
        {
            if (!Grid.IsSelectionValid || Grid.Rows.Count <= Grid.Rows.Fixed) return null;

            int start, end;

            start = Grid.Selection.TopRow;
            end = Grid.Selection.BottomRow;
            List<MTTradeTransaction> orders = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => r.Index >= start && r.Index <= end && ((r.UserData is QuoteRowManager) && ((r.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction) && ((r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).Editable)).Select(r => (r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).ToList();

            if (orders.Count == 0) return null;
            return orders;
        }

        /// <summary>
        /// Opens an editor for each editable order in the selection. Rows are collected as Row
        /// objects first, since each expansion inserts a row and shifts the indexes below it.
        /// </summary>
        public void EditSelected()
        {
            try
            {
                if (!Grid.IsSelectionValid || Grid.Rows.Count <= Grid.Rows.Fixed) return;

                int start, end;

                start = Grid.Selection.TopRow;
                end = Grid.Selection.BottomRow;
                List<C1.Win.C1FlexGrid.Row> selectedRows = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => (r.Index >= start && r.Index <= end && ((r.UserData is QuoteRowManager) && ((r.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction) && ((r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).Editable))).ToList();

                foreach (Row row in selectedRows)
                {
                    CustExpandRow(row.Index);
                }
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
            }
        }

        #region updateCell methods

        /// <summary>
        /// Cell callback for streamed values. SYMBOL returns false. Quote columns and IMB_ columns
        /// on transaction rows return true for closed orders and false for open ones. VALUE is
        /// computed here and returns true, as does any other column.
        /// </summary>
        protected bool _updateCell(QuoteRowManager QRM, Column col)
        {
            if (col == null) return false;
            switch (col.Name)
            {
                case "SYMBOL":  // not part of the streaming items
                    return false;
                case "BID":
                case "ASK":
                case "LAST":
                case "MIDPOINT":
                case "CHANGE":
                case "CHANGEPT":
                case "LOW":
                case "HIGH":
                case "VOLUME":
                    if ((QRM.GridSymbol is MTTradeTransaction) && (((MTTradeTransaction)QRM.GridSymbol).StatusID & (OrderStatus.AllOpen)) == 0)
                    {
                        return true;
                    }
                    else
                        return false;
                case "VALUE":
                    MTTradeTransaction trans = QRM.GridSymbol as MTTradeTransaction;
                    if (trans == null)
                    {
                        return true;
                    }
                    // Closed orders with nothing filled return with the cell untouched. Otherwise
                    // the remaining quantity is priced by order type and added to the filled
                    // value. Example: a limit order with 100 remaining at 25, multiplier 1 and 500
                    // already filled gives 100 * 25 * 1 + 500 = 3000. A zero total clears the
                    // cell.
                    if ((trans.StatusID & (OrderStatus.AllOpen)) == 0 && trans.FilledQTY == 0)// only active trans
                    {
                        return true;
                    }

                    double unitPrice = 0d;  // default value
                    double remainingQTY = trans.RemainingQTY;
                    if (remainingQTY != 0)
                    {
                        switch (trans.OrderType)
                        {
                            // active trans are always sent as specific OrderType values.
                            case OrderType.Market:
                            case OrderType.Scale:
                            case OrderType.AON:
                                unitPrice = ((SymbolPersistentData)QRM.SymbolData).Last;
                                break;
                            case OrderType.Limit:
                            case OrderType.LMTC:
                            case OrderType.FOK:
                            case OrderType.IOC:
                                unitPrice = trans.LimitPrice;
                                break;
                            case OrderType.TARGET:
                            case OrderType.Bracket:
                                // Target and bracket buys use the higher of stop price and last,
                                // sells the lower; a buy with stop 10 and last 12 is priced at 12.
                                if (trans.IsBuy) unitPrice = Math.Max(trans.StopPrice, ((SymbolPersistentData)QRM.SymbolData).Last); else unitPrice = Math.Min(trans.StopPrice, ((SymbolPersistentData)QRM.SymbolData).Last);
                                break;
                            case OrderType.StopMarket:
                            case OrderType.TStop:
                            case OrderType.ARM:
                            case OrderType.OCO:
                            case OrderType.StopLimit:
                                // A stop order without a stop price falls back to the last price.
                                unitPrice = trans.StopPrice == 0 ? ((SymbolPersistentData)QRM.SymbolData).Last : trans.StopPrice;
                                break;
                        }
                    }

                    double roughTotal = unitPrice * trans.RemainingQTY * trans.CostMultiplier + trans.FilledValue;
                    if (roughTotal == 0)
                        QRM.Row[col.Index] = null;
                    else
                        QRM.Row[col.Index] = roughTotal;
                    Grid.Invalidate(QRM.Row.Index, col.Index);  // this is probably a hack to get the cell background property attributes to take hold when subrow cells are invalidated
                    return true;
                default:
                    // special for IMB last event date if there is a field for that and the transaction is done
                    if (col.Name.StartsWith("IMB_") && QRM.GridSymbol is MTTradeTransaction)
                    {
                        if ((((MTTradeTransaction)QRM.GridSymbol).StatusID & (OrderStatus.AllOpen)) == 0)
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    return true;
            }
        }
        protected override bool _isSymbolRow(Row row)
        {
            return (row.UserData is QuoteRowManager);
        }
        protected override bool _isTotalRow(Row row)
        {
            return false;
        }
        protected override bool _isLinkableRow(int rowIndex)
        {
            // by checking for null values we avoid crash loops
            if (rowIndex < 0 || rowIndex < Grid.Rows.Fixed) return false;
            Row row = Grid.Rows[rowIndex];
            return (row.UserData is QuoteRowManager);
        }
        #endregion

        #region Non-ADAPTER (CUSTOM OVERRIDE)
        /// <summary>
        /// When the view has AutoSizeColumns, fits the scrollable columns to the visible width.
        /// Columns flagged AllowAutoResizing are auto-sized and their width taken off; columns up
        /// to ignoreColumn keep their width and are taken off too; the rest share what remains in
        /// proportion to their current widths, at least 10 pixels each. Example: 600 pixels left
        /// and columns of 100 and 200 become 200 and 400. Passing the last column counts as -1.
        /// </summary>
        protected void _customGridResize(BaseQuoteGridUC gridUC, int ignoreColumn)
        {
            try
            {
                BaseGrid grid = gridUC.Grid;
                int numCols = grid.Cols.Count;
                if (numCols == 0) return;
                if ((gridUC.CurrentView.Flags & ColViewFlags.AutoSizeColumns) == 0) return;
                if (ignoreColumn == numCols - 1) ignoreColumn = -1;
                int[] colWidths = new int[numCols];

                int totalWidth = grid.ScrollableRectangle.Width;
                int userColTotalWidth = 0;
                for (int i = 0; i < numCols; i++)
                {
                    if (!grid.Cols[i].Visible || i < grid.Cols.Fixed) continue;
                    MTColumn mtcol = AllColumns[grid.Cols[i].Name];
                    if (mtcol != null && AllColumns[grid.Cols[i].Name].AllowAutoResizing)  // for these, use standard sizng
                    {
                        _resizeColumn(i);
                        totalWidth -= grid.Cols[i].Width;
                    }
                    else if (i <= ignoreColumn)
                    {
                        totalWidth -= grid.Cols[i].Width;
                    }
                    else  // for these we use virtual grid lines
                    {
                        colWidths[i] = grid.Cols[i].Width;
                        userColTotalWidth += colWidths[i];
                    }
                }
                // With nothing left to share, or no proportional columns, widths stay as they are.
                if (totalWidth <= 0 || userColTotalWidth <= 0) return;
                for (int i = grid.Cols.Fixed; i < numCols; i++)
                {
                    MTColumn mtcol = AllColumns[grid.Cols[i].Name];
                    if (mtcol != null && grid.Cols[i].IsVisible && !mtcol.AllowAutoResizing && mtcol.ColumnID != "SEPARATOR")
                    {
                        int newWidth = 0;
                        if (i <= ignoreColumn)
                        {
                            newWidth = grid.Cols[i].Width;  // don't change it, because this is the column the user is doing virtual gridding on          
                        }
                        else
                        {
                            newWidth = (int)((decimal)colWidths[i] / (decimal)userColTotalWidth * (decimal)totalWidth);
                            newWidth = Math.Max(10, newWidth);  // min width for a virtual grid column is 10
                        }
                        gridUC.ResizeColumnW(i, newWidth);
                    }
                }
            }
            catch (Exception e)
            {
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                MTError.AddError(errObj);
            }
        }
        #endregion

        /// <summary>
        /// Quotes are unsubscribed before the switch; the method returns true unconditionally.
        /// </summary>
        public override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            StreamUnsubscribe();
            return true;
        }

        /// <summary>
        /// Drops both cached collections so the getters fetch the new account's data, then requests
        /// a full repopulate with resubscription.
        /// </summary>
        public override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            CurrentTransactions = null;
            CurrentPositions = null; // will repopulate later
            PopulateRowsAsync(true, null, true);
        }

        /// <summary>
        /// Clearing both collections unsubscribes from their change events when the parent form
        /// closes.
        /// </summary>
        public override void OnParentFormClosed()
        {
            CurrentTransactions = null;
            CurrentPositions = null;
        }


        /// <summary>
        /// Every click hides the tooltip first; oldValue keeps the row it was showing for, so a
        /// second click on the same FILLS row leaves it closed instead of reopening it. A left
        /// click on a COMMAND icon cancels or edits the current selection, not only the clicked
        /// row, provided the clicked order allows that action.
        /// </summary>
        private void Grid_MouseClick(object sender, MouseEventArgs e)
        {
            long oldValue = CellToolTipTag;
            CellToolTipHide();
            if (e.Button != MouseButtons.Left) return;

            HitTestInfo hti = Grid.HitTest(e.Location);

            if (hti.Row < Grid.Rows.Fixed || hti.Column < 0) return;

            MTTradeTransaction trans = null;
            if (Grid.Rows[hti.Row].UserData is QuoteRowManager)
                trans = (Grid.Rows[hti.Row].UserData as QuoteRowManager).GridSymbol as MTTradeTransaction;
            else if (Grid.Rows[hti.Row].UserData is MTTradeTransaction)
                trans = Grid.Rows[hti.Row].UserData as MTTradeTransaction;

            if (AllColumns["COMMAND"].InstanceExists && hti.Column == Grid.Cols["COMMAND"].Index)
            {
                int clickType = GetImageClickType(e.Location);  // 0 for cancel, 1 for edit
                if (trans == null || clickType < 0) return;

                if (clickType == 0 && trans.Cancelable)
                {
                    LastOpen = false;
                    CancelSelected();
                }
                else if (clickType == 1 && trans.Editable)
                {
                    LastOpen = false;
                    EditSelected();
                }
            }
            else if (hti.Row != oldValue && AllColumns["FILLS"].InstanceExists && hti.Column == Grid.Cols["FILLS"].Index)
                CheckTooltip(trans, e.Location, hti.Row, hti.Column);
        }

        /// <summary>
        /// Adding a quote column such as BID or LAST does not repopulate; any other inserted column
        /// triggers a full repopulate so PopulateRowItem fills its cells.
        /// </summary>
        private void Grid_AfterInsertColumn(object sender, AfterInsertColumnArgs e)
        {
            switch (Grid.Cols[e.Col].Name)
            {
                case "BID":
                case "ASK":
                case "LAST":
                case "MIDPOINT":
                case "CHANGE":
                case "CHANGEPT":
                    break;
                default:
                    PopulateRowsAsync(true, null, false);
                    break;
            }
        }

        /// <summary>
        /// Hides the tooltip only when the pointer leaves the cell area; moving within the row it
        /// was shown for keeps it.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsLoaded) return;
            HitTestInfo hti = Grid.HitTest(e.Location);
            if (CellToolTipTag == hti.Row) return;

            if (hti.Row < 0 || hti.Column < 0)
                CellToolTipHide();
        }

        /// <summary>
        /// Repopulates through the base path are full ones unless Retry is set, which leaves the
        /// all-changed flag as it is; the base call always gets Retry false.
        /// </summary>
        public override void PopulateRowsAsync(List<PortItem> symbolList, bool Resubscribe = false, bool Retry = false)
        {
            if (!Retry) Interlocked.Exchange(ref _changedTransactionsAll, 1);
            base.PopulateRowsAsync(symbolList, Resubscribe, false);
        }
        protected override void PopulateRowsSync(List<PortItem> symbolList, bool Resubscribe = false)
        {
            Interlocked.Exchange(ref _changedTransactionsAll, 1);
            base.PopulateRowsSync(symbolList, Resubscribe);
        }

        /// <summary>
        /// Entry point for change notifications: allTrans requests a full rebuild, otherwise the
        /// order ID is queued once for an incremental pass; both end in the base asynchronous
        /// populate.
        /// </summary>
        public void PopulateRowsAsync(bool allTrans, string orderID, bool Resubscribe = false)
        {
            if (allTrans)
                Interlocked.Exchange(ref _changedTransactionsAll, 1);
            else
                _changedTransactions.EnqueueIfNotExist(orderID);

            base.PopulateRowsAsync(null, Resubscribe);
        }

        /// <summary>
        /// Multi-item changes request a full rebuild and single changes queue their order ID. After
        /// disposal the handler unsubscribes through the sender instead.
        /// </summary>
        private void Transactions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args)
        {

            if (IsDisposed)
            {
                (sender as MTTradeTransactions).ItemsChanged -= Transactions_ItemsChanged;
                (sender as MTTradeTransactions).ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
            }
            else
            {
                if (MTSettings.IsCoreDeveloper)
                {
                    MTTradeTransaction trans = MTTradeManager.Current.GetTransactionItem(StreamerID, args.OrderID);
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTransactionsUC - Transactions_ItemsChangedDetailed: args={0}, TRANS={1}, SafeText={2}",
                        args, trans, MTParent.SafeText));
                }
                else if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTransactionsUC - Transactions_ItemsChangedDetailed: args={0}, SafeText={1}",
                        args, MTParent.SafeText));

                PopulateRowsAsync(args.IsMultiItem, args.OrderID, Resubscribe: false);
            }
        }
        /// <summary>
        /// The general change event is used only to unsubscribe after disposal; row updates come
        /// from the detailed event.
        /// </summary>
        private void Transactions_ItemsChanged(object sender, EventArgs e)
        {

            if (IsDisposed)
            {
                (sender as MTTradeTransactions).ItemsChanged -= Transactions_ItemsChanged;
                (sender as MTTradeTransactions).ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
            }
        }

        /// <summary>
        /// Position changes are handled on the UI thread through UIPost; after disposal the handler
        /// unsubscribes instead.
        /// </summary>
        private void Positions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs e)
        {

            if (IsDisposed)
            {
                (sender as MTTradePositions).ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
            }
            else
                UIPost((object a) => { PopulatePositions(e); }, null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Updates POSQTY and POSPAID in place for rows of the changed symbol, or for all rows on a
        /// multi-item change, without a repopulate. It does nothing when neither column is shown or
        /// there are no transactions.
        /// </summary>
        private void PopulatePositions(ItemChangedDetailedArgs args)
        {
            if (IsDisposed || IsClosed || CurrentTransactions.Items.Count == 0 || (!AllColumns["POSQTY"].InstanceExists && !AllColumns["POSPAID"].InstanceExists)) return;

            List<MTTradePosition> positions = CurrentPositions.GetItems();
            if (positions == null) return;

            var rows = GetAllQRMList(args.IsMultiItem ? null : args.Symbol);
            foreach (QuoteRowManager QRM in rows)
            {
                Row row = QRM.Row;
                List<MTTradePosition> trProds = positions.FindAll(X => X.Symbol == QRM.mtSymbol.Symbol);
                double value = trProds.Sum(X => X.QTY);
                if (AllColumns["POSQTY"].InstanceExists)
                {
                    if (value != 0) row["POSQTY"] = value; else row["POSQTY"] = null;
                }
                if (AllColumns["POSPAID"].InstanceExists)
                {
                    // The paid value is the quantity-weighted average price of this symbol's
                    // positions: for 100 at 10 and 100 at 20 that is 3000 / 200 = 15. A zero
                    // total quantity clears the cell and avoids dividing by zero.
                    if (value != 0) row["POSPAID"] =
                        trProds.Sum(X => X.QTY * X.Paid) / value; else row["POSPAID"] = null;
                }
            }
        }

        /// <summary>
        /// Cancelable transactions in the selected range, whether the row holds a row manager or
        /// the raw transaction; null when none.
        /// </summary>
        protected override List<MTTradeTransaction> GetSelectedCancelOrders()
        {
            if (!Grid.IsSelectionValid || Grid.Rows.Count <= Grid.Rows.Fixed) return null;

            int start, end;

            start = Grid.Selection.TopRow;
            end = Grid.Selection.BottomRow;
            List<MTTradeTransaction> orders = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => r.Index >= start && r.Index <= end && (r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction && ((r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).Cancelable || r.UserData is MTTradeTransaction && (r.UserData as MTTradeTransaction).Cancelable)).Select(r => r.UserData is QuoteRowManager ? (r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction : r.UserData as MTTradeTransaction).ToList();

            if (orders.Count == 0) return null;
            return orders;
        }

        /// <summary>
        /// Picks the one cancelable order with the latest order time across all rows. The
        /// comparison is strict, so on a tie the earlier row wins and orders dated
        /// DateTime.MinValue never qualify; null when none.
        /// </summary>
        protected override List<MTTradeTransaction> GetLastOpenOrder()
        {
            int start, end;

            start = 0;
            end = Grid.Rows.Count - 1;
            List<MTTradeTransaction> orders = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => r.Index >= start && r.Index <= end && (r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction && ((r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).Cancelable || r.UserData is MTTradeTransaction && (r.UserData as MTTradeTransaction).Cancelable)).Select(r => r.UserData is QuoteRowManager ? (r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction : r.UserData as MTTradeTransaction).ToList();

            DateTime latestPlacedDate = new DateTime();
            MTTradeTransaction latestTransaction = null;
            foreach (MTTradeTransaction transaction in orders)
            {
                if (transaction.OrderDT > latestPlacedDate)
                {
                    latestTransaction = transaction;
                    latestPlacedDate = transaction.OrderDT;
                }
            }
            orders.Clear();
            if (latestTransaction != null)
                orders.Add(latestTransaction);
            return orders.Count == 0 ? null : orders;
        }

        /// <summary>
        /// Builds a modify-order request from the first editable order in the selection, copying
        /// the account and order ID plus a single leg's symbol, multiplier, quantity, action, limit
        /// price, type and time in force; null when nothing selected is editable.
        /// </summary>
        protected IOrder GetSelectedModifyOrder()
        {
            if (!Grid.IsSelectionValid || Grid.Rows.Count <= Grid.Rows.Fixed) return null;

            int start, end;

            start = Grid.Selection.TopRow;
            end = Grid.Selection.BottomRow;
            List<MTTradeTransaction> orders = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => (r.Index >= start && r.Index <= end && (r.UserData is QuoteRowManager && (r.UserData as QuoteRowManager).GridSymbol is MTTradeTransaction && ((r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).Editable))).Select(r => (r.UserData as QuoteRowManager).GridSymbol as MTTradeTransaction).ToList();

            if (orders.Count == 0) return null;
            Order order = new Order(TradeCommandType.ModifyOrder);
            TradeLeg leg = order.AddLeg();
            order.TargetAccountID = orders[0].AccountID;
            order.OrderID = orders[0].OrderID;
            leg.Symbol = orders[0].Symbol;
            leg.CostMultiplier = orders[0].CostMultiplier;
            leg.Quantity = Convert.ToDecimal(orders[0].QTY);
            leg.Action = orders[0].Action;
            leg.LimitPrice = Convert.ToDecimal(orders[0].LimitPrice);
            leg.OrderType = orders[0].OrderType;
            leg.TIF = orders[0].TIF;
            leg.TIFDate = orders[0].TIFDT;

            return order;
        }

        public override bool HasSymbol(string searchSymbol)
        {
            return CurrentTransactions != null && CurrentTransactions.HasSymbol(searchSymbol);
        }
        public override IEnumerable<MTSymbol> GetSymbols()
        {
            return CurrentTransactions?.GetMTSymbols();
        }

        /// <summary>
        /// Counts as filtered when a symbol, status or action filter is set; FilterNumDays is not
        /// considered.
        /// </summary>
        public override bool IsFiltered
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(FilterSymbol) ||
                    FilterStatus != 0 ||
                    FilterAction != 0
                    ) return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Shows or hides transaction rows against the current filters, for all rows or only those
        /// passed in by an incremental populate, then renumbers. Rows without a row manager, such
        /// as headers and editors, are left as they are, as are rows with an open editor. The
        /// symbol must match exactly, ignoring case, when FilterSymbolExact is on; otherwise the
        /// symbol must contain the upper-cased filter. Action and status filters are bit masks.
        /// </summary>
        public override void ApplyFilter(List<C1.Win.C1FlexGrid.Row> filterRows = null)
        {
            if (!(MTParent != null && !MTParent.IsClosed && Grid != null) || Grid.Rows.Count < Grid.Rows.Fixed) return;

            string symFilter = FilterSymbol;
            bool symExact = FilterSymbolExact;
            long statFilter = FilterStatus;
            long actFilter = FilterAction;
            bool checkFills = false;

            if (string.IsNullOrWhiteSpace(symFilter)) symFilter = null; else symFilter = symFilter.ToUpperInvariant();
            checkFills = (statFilter & (long)OrderStatus.Filled) > 0;


            if (MTLogging.Level(10))
            {
                if (symFilter == null && statFilter == 0 && actFilter == 0)
                    Trace.WriteLine(string.Format("TradeTransactionsUC APPLY FILTER: NONE, FormText: {0}",
                        MTParent?.SafeText));
                else
                    Trace.WriteLine(string.Format("TradeTransactionsUC APPLY FILTER: {0}{1}{2}, FormText: {3}",
                            symFilter == null ? "" : "filterSymbol=" + symFilter,
                            statFilter == 0 ? "" : "filterStatus=" + EnumUtil.GetEnumString((OrderStatus)statFilter),
                            actFilter == 0 ? "" : "filterAction=" + MTTradeUtil.GetActionDesc((OrderAction)(int)actFilter),
                            MTParent?.SafeText));
            }
            lock (Grid.CellUpdateLock)
            {
                Grid.BeginUpdate();

                Action<Row> a =
                    row =>
                    {
                        QuoteRowManager QRM = row.UserData as QuoteRowManager;    // so that we dont hide fixed rows
                        if (QRM == null) return;
                        var lst = custExpandedOrderEditors.ValueList;
                        if (lst.FirstOrDefault(X => object.ReferenceEquals(X.ParentRow, row)) != null)
                            return;
                        bool allowShow = true;
                        if (symExact && symFilter != null)
                            allowShow = (allowShow && QRM.mtSymbol.Symbol.Equals(symFilter, StringComparison.InvariantCultureIgnoreCase))
                                        || IsTotalRow(row);
                        else if (symFilter != null)
                            allowShow = allowShow && QRM.mtSymbol.Symbol.Contains(symFilter);

                        if (actFilter > 0 & allowShow)
                        {
                            allowShow = ((int)(QRM.GridSymbol as MTTradeTransaction).Action & actFilter) > 0;
                        }
                        if (statFilter > 0 & allowShow)
                        {
                            // A status filter that includes Filled also passes orders with any
                            // filled quantity, such as an open order with 50 of 100 filled.
                            allowShow = (((long)(QRM.GridSymbol as MTTradeTransaction).StatusID) & statFilter) > 0
                                || (checkFills && (QRM.GridSymbol as MTTradeTransaction).FilledQTY > 0);
                        }
                        row.Visible = allowShow;
                    };
                if (filterRows == null)
                {
                    foreach (Row row in Grid.Rows) a(row);
                }
                else
                {
                    foreach (Row row in filterRows) a(row);
                }
                ResetRowNum();
                Grid.EndUpdate();
            }
        }

        /// <summary>
        /// Clears every filter; the overload below can keep the status filter.
        /// </summary>
        public override void FilterClear()
        {
            FilterSymbol = "";
            FilterStatus = 0;
            FilterAction = 0;
            FilterNumDays = 0;
        }
        public void FilterClear(bool RetainFilterStatus)
        {
            FilterSymbol = "";
            if (!RetainFilterStatus) FilterStatus = 0;
            FilterAction = 0;
            FilterNumDays = 0;
        }

        /// <summary>
        /// Asks the account's trade streamer for transactions covering FilterNumDays and for
        /// positions; nothing is requested without an account or streamer.
        /// </summary>
        public override void RefreshData(bool manualRefresh = true)
        {
            if (TradeParent == null || TradeParent.Account == null) return;
            IBaseStreamer iBaseStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account);
            if (iBaseStreamer == null) return;
            iBaseStreamer.TradeReqTransactions(TradeParent.Account.AccountID, FilterNumDays, manualRefresh);
            iBaseStreamer.TradeReqPositions(TradeParent.Account.AccountID, manualRefresh);
        }

        /// <summary>
        /// Stops quote updates and hides the tooltip; _populateRows and UpdateChildren return early
        /// until ResumeUpdates clears the flag.
        /// </summary>
        public override void SuspendUpdates()
        {
            _updatesSuspended = true;
            QuotesActive = false;
            CellToolTipHide();
        }
        public override void ResumeUpdates()
        {
            _updatesSuspended = false;
            QuotesActive = true;
        }
        public override bool UpdatesSuspended
        {
            get
            {
                return _updatesSuspended;
            }
        }

        /// <summary>
        /// Adds Edit and Cancel items and a separator at the top of the context menu, each enabled
        /// only when the selection holds an editable or cancelable order, then lets the base add
        /// its items below.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            ToolStripMenuItem menuItem = null;
            menuItem = new ToolStripMenuItem("Edit Transaction(s)");
            menuItem.Image = Properties.Resources.EditSmall;
            menuItem.Click +=
                delegate
                {
                    EditSelected();
                };
            var editableItems = GetSelectedEditOrders();
            if (editableItems == null || editableItems.Count == 0) menuItem.Enabled = false;
            menu.Items.Insert(0, menuItem);


            menuItem = new ToolStripMenuItem("Cancel Transaction(s)");
            menuItem.Image = Properties.Resources.Cancel16;
            menuItem.Click +=
                delegate
                {
                    LastOpen = false;
                    CancelSelected();
                };
            LastOpen = false;
            List<MTTradeTransaction> cancelableItems = GetSelectedCancelOrders();
            if (cancelableItems == null || cancelableItems.Count == 0) menuItem.Enabled = false;
            menu.Items.Insert(1, menuItem);

            menu.Items.Insert(2, new ToolStripSeparator());

            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
        }

        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                // Backfill and historical-data items are excluded on top of the base list.
                List<MTShortcuts.Action> lst = base.MainPopupMenuExcludeItems;
                lst.Add(MTShortcuts.Action.Many_Backfill);
                lst.Add(MTShortcuts.Action.Global_HistData);
                return lst;
            }
        }

        /// <summary>
        /// Insert the 'auto size columns' item into the column menu
        /// </summary>
        /// <param name="menu"></param>
        protected override void PopulateColumnMenu(ContextMenuStrip menu)
        {
            base.PopulateColumnMenu(menu);
            ToolStripMenuItem menuItem = new ToolStripMenuItem("Auto-Size Columns");
            // The item toggles the view's AutoSizeColumns flag, which _customGridResize checks
            // before fitting columns.
            menuItem.Checked = (CurrentView.Flags & ColViewFlags.AutoSizeColumns) > 0;
            menuItem.Click += delegate
            {
                if (CurrentView == null) return;
                menuItem.Checked = !menuItem.Checked;
                if (menuItem.Checked) CurrentView.Flags |= ColViewFlags.AutoSizeColumns;
                else CurrentView.Flags &= ~ColViewFlags.AutoSizeColumns;
            };
            menuItem.Enabled = true;
            menu.Items.Add(menuItem);
        }
        #endregion
        #endregion
    }
}
