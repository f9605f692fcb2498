/*
 * Handles column setup and display formats, grid theme flags, row activation and drag/drop rules,
 * stream subscription, and row population for the quote grid. ConfigureColumn stores a
 * QuoteColumnManager in each column's UserData, and UpdateDisplayFormats, InsertColumn and
 * RemoveColumn later read it back to reset styles, apply the column's DisplayFormat or clear
 * InstanceExists. PopulateRowsAsync posts population to the UI thread and merges overlapping
 * requests through the inPopulateRowsAsync counter; when asked to resubscribe it calls
 * StreamSubscribe. StreamSubscribe creates one subscription id while StreamSubID is 0 and sends
 * the symbol list under it; StreamUnsubscribe releases that id and sets it back to 0, so the next
 * subscribe opens a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using C1.Win.C1FlexGrid;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Config;

namespace PRIRONOR
{
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        #region Properties

        /// <summary>
        /// Hidden from the designer and never serialized. The setter accepts only SnapToLast and
        /// L1NoStore.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public StreamerSymbolSubType L1SubType
        {
            get { return _l1SubType; }
            set
            {
                // Any other value matches no case and is silently dropped, so _l1SubType keeps its
                // previous value.
                switch (value)
                {
                    case StreamerSymbolSubType.SnapToLast:
                    case StreamerSymbolSubType.L1NoStore:
                        _l1SubType = value;
                        break;
                }
            }
        }

        #endregion

        #region Theme

        /// <summary>
        /// Copies the global MTSettings grid flags onto this grid. The colour scheme is reapplied
        /// only when a subtotal appearance flag actually changed.
        /// </summary>
        protected virtual void UpdateGridSettings()
        {
            LASTColoringByRange = MTSettings.GRID_LASTColoringByRange;
            Grid.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
            NoSignOnColoredCells = MTSettings.GRID_NoSignOnColoredCells;
            ShowPercentSign = MTSettings.GRID_ShowPercentSign;
            Grid.HighlightHighLow = MTSettings.GRID_HighlightHighLow;
            Grid.HighlightSolidHighLow = MTSettings.GRID_SolidHighlightsHiLo;
            Grid.HighlightSolidBidAsk = MTSettings.GRID_SolidHighlightsBidAsk;
            Grid.HighlightBidAskChanges = MTSettings.GRID_HighlightBidAsk;

            if (!isImbalanceWindow) // imbalances window starts not in totals on top
            {
                SubtotalPosition = MTSettings.GRID_TotalsOnTop ? SubtotalPositionEnum.AboveData : SubtotalPositionEnum.BelowData;
            }
            
            // Alternate is cleared first, so turning StripeRows off leaves no alternate style
            // behind; when striping is on, the style is rebuilt from StyleAlternate if one is set.
            Grid.Styles.Alternate.Clear();
            if (Grid.StripeRows)
            {
                if (Grid.StyleAlternate != null)
                    Grid.Styles.Alternate.MergeWith(Grid.StyleAlternate);
            }

            // Only SubTotalsAsSymbols and BoldSubTotals trigger SetColorScheme. The settings above
            // are assigned every time without recolouring.
            bool colorChanged = false;
            if (Grid.SubTotalsAsSymbols != MTSettings.GRID_SubTotalsAsSymbols)
            {
                Grid.SubTotalsAsSymbols = MTSettings.GRID_SubTotalsAsSymbols;
                colorChanged = true;
            }
            if (Grid.BoldSubTotals != MTSettings.GRID_BoldSubTotals)
            {
                Grid.BoldSubTotals = MTSettings.GRID_BoldSubTotals;
                colorChanged = true;
            }

            if (colorChanged) SetColorScheme(Grid.ColorSchemeID);
        }

        /// <summary>
        /// Does nothing while the grid or its column collection is null; otherwise refreshes every
        /// column, fixed ones included.
        /// </summary>
        public void UpdateDisplayFormats()
        {
            if (Grid == null || Grid.Cols == null)
                return;
            for (int i = 0; i < Grid.Cols.Count; i++)
            {
                UpdateDisplayFormats(i);
            }
        }
        /// <summary>
        /// Builds a single trace entry with one line per column: its name, whether UserData is a
        /// QuoteColumnManager, the current Format, and the manager's DisplayFormat (blank for
        /// unmanaged columns).
        /// </summary>
        public void DEBUG_LogColFormats(string source)
        {
            if (Grid == null || Grid.Cols == null) return;
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"DEBUG LogColFormats: {source} Grid.Cols.Count={Grid?.Cols?.Count}");
            for (int i = 0; i < Grid.Cols.Count; i++)
                sb.AppendLine($"DEBUG UpdateDisplayFormats: col#={i}, colName={Grid.Cols[i].Name} IsQCM={Grid.Cols[i].UserData is QuoteColumnManager}, Format={Grid.Cols[i].Format} DisplayFormat={(Grid.Cols[i].UserData as QuoteColumnManager)?.MTCol?.DisplayFormat}");
            System.Diagnostics.Trace.WriteLine(sb.ToString());
        }
        /// <summary>
        /// Managed columns get their styles reset and their Format copied from MTCol.DisplayFormat.
        /// The name check below runs for every column, managed or not.
        /// </summary>
        private void UpdateDisplayFormats(int colIndex)
        {
            if (Grid.Cols[colIndex].UserData is QuoteColumnManager)
            {
                (Grid.Cols[colIndex].UserData as QuoteColumnManager).ResetStyles();
                Grid.Cols[colIndex].Format = (Grid.Cols[colIndex].UserData as QuoteColumnManager).MTCol.DisplayFormat;
            }

            // These five columns are forced to right-centre alignment on their display style; all
            // other columns keep whatever alignment they had.
            switch (Grid.Cols[colIndex].Name)
            {
                case "MKTCAP":
                case "OUTSTANDING":
                case "FLOAT":
                case "TURNOVER":
                case "TURNOVERPT":
                    Grid.Cols[colIndex].StyleDisplay.TextAlign = TextAlignEnum.RightCenter;
                    return;
            }
        }

        /// <summary>
        /// Runs only when a TICK column exists and all four tick colours are set; otherwise the
        /// existing arrow images are left unchanged.
        /// </summary>
        public void UpdateTickImages()
        {
            if (Grid.Cols.Contains("TICK") && Grid.DownTickFill!=Color.Empty && Grid.DownTickOutline!=Color.Empty && Grid.UpTickFill!=Color.Empty && Grid.UpTickOutline!=Color.Empty)
            {
                // Arrow size is 70% of row height plus 0.4, then rounded: a RowHeight of 20 gives
                // 14.4 → 14, and 15 gives 10.9 → 11.
                int yellowArrowSize = (int)Math.Round((Grid.RowHeight * 0.7) + .4);

                TickUp = MTUtil.GetTICKArrow(Grid.UpTickOutline, Grid.UpTickFill, yellowArrowSize, true);
                TickDown = MTUtil.GetTICKArrow(Grid.DownTickOutline, Grid.DownTickFill, yellowArrowSize, false);
                // Cells whose value is 'U' or 'D' are drawn as the up or down arrow. With
                // ImageAndText false the image replaces the text, centred in the cell.
                Grid.Cols["TICK"].ImageMap = new Dictionary<char, Image> { { 'U', TickUp }, { 'D', TickDown } };
                Grid.Cols["TICK"].ImageAndText = false;
                Grid.Cols["TICK"].ImageAlign = ImageAlignEnum.CenterCenter;
            }

        }

        #endregion Theme

        #region Double Clicks

        /// <summary>
        /// Returns false for an invalid selection. Otherwise returns true as soon as any selected
        /// row, from top to bottom, is a symbol or total row.
        /// </summary>
        public bool CanActivate()
        {
            if (!Grid.IsSelectionValid) return false;
            else
            {
                for (int r = Grid.Selection.TopRow; r <= Grid.Selection.BottomRow; r++)
                {
                    if (CanActivate(r))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only hits on a cell or a row header count; column headers and empty grid area return
        /// false.
        /// </summary>
        public bool CanActivate(Point Location)
        {
            HitTestInfo ht = Grid.HitTest(Location);
            if (ht.Type == HitTestTypeEnum.Cell || ht.Type == HitTestTypeEnum.RowHeader)
            {
                return CanActivate(ht.Row);
            }
            else
                return false;
        }

        /// <summary>
        /// Out-of-range indexes return false, as does any row that is neither a symbol row nor a
        /// total row.
        /// </summary>
        public bool CanActivate(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex > Grid.Rows.Count - 1)
                return false;
            else if (IsSymbolRow(Grid.Rows[rowIndex]) || IsTotalRow(Grid.Rows[rowIndex]))
                return true;
            else return false;
        }

        #endregion

        /// <summary>
        /// position is a row index. With totals above, rows 0 to (UseGroups ? 1 : 0) cannot be
        /// dragged: with groups on, rows 0 and 1. With totals below and 10 rows with groups, only
        /// positions below 9 pass.
        /// </summary>
        private bool CanDragDataRow(int position)
        {
            if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData && position < 1 + (UseGroups ? 1 : 0))
            {
                return false;
            }
            else if (Grid.SubtotalPosition == SubtotalPositionEnum.BelowData && !(position < Grid.Rows.Count - (UseGroups ? 1 : 0)))
            {
                return false;
            }
            else if (Grid.Selection.TopRow != Grid.Selection.BottomRow && position >= Grid.Selection.TopRow && position <= Grid.Selection.BottomRow)
            {
                // Multiselect cannot consist of TOTAL rows, can consist of ignored rows
                bool hasSymbol = false;
                // When IgnoreNonDraggableRows is set, a multi-row selection can be dragged if it
                // holds at least one symbol row. Otherwise every selected row must be a symbol
                // row.
                if (IgnoreNonDraggableRows)
                {
                    for (int r = Grid.Selection.TopRow; r <= Grid.Selection.BottomRow; r++)
                    {
                        if (IsSymbolRow(Grid.Rows[r])) return true;
                    }
                }
                else
                {
                    for (int r = Grid.Selection.TopRow; r <= Grid.Selection.BottomRow; r++)
                    {
                        if (!IsSymbolRow(Grid.Rows[r])) return false; // Has a TOTAL - don't drag this way
                        hasSymbol = true;
                    }
                }
                // hasSymbol is set only in the strict branch. Reaching here from the lenient loop
                // means no symbol row was found, so the result is false.
                return hasSymbol;
            }
            else return true;
        }

        /// <summary>
        /// Fixed limits apply: with totals above, a drop target below index 3 is refused; with
        /// totals below, a target at Rows.Count - 2 or later is refused.
        /// </summary>
        private bool CanDropDataRow(int PosBefore, int PosAfter)
        {
            //Drop is not allowed above the first TOTAL or below the last TOTAL row
            if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData && PosAfter < 3)
            {
                return false;
            }
            else if (Grid.SubtotalPosition == SubtotalPositionEnum.BelowData && PosAfter >= Grid.Rows.Count - 2)
            {
                return false;
            }
            else
            {
                // Rev is -1 when totals are above and the target is not a symbol row, else 0, and
                // it gains 1 when moving down to a row that is not the last. Example: totals
                // above, 20 rows, a move from row 4 to symbol row 7 gives Rev 1, so row 4's group
                // is compared with row 8's.
                int Rev = !(IsSymbolRow(Grid.Rows[PosAfter]) || Grid.SubtotalPosition != SubtotalPositionEnum.AboveData) ? -1 : 0;
                if (PosAfter > PosBefore && PosAfter < Grid.Rows.Count - 1) Rev++;
                // Checked only under a non-default sort when a group column exists. A drop that
                // keeps the row in the same group is refused; the group cells are read as int.
                if (GetSortColumnIndex() != colDefSort.Index && colGroupID != null)
                {
                    if ((int)Grid[PosBefore, colGroupID.Index] == (int)Grid[PosAfter + Rev, colGroupID.Index])
                    {
                        if (MTLogging.Level(1))
                            System.Diagnostics.Trace.WriteLine("CUSTOM SORT - Drag/Drop in same group - IGNORED", "~INF~");
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Applies the new group id to the node's whole cell range, from its top row to its bottom
        /// row.
        /// </summary>
        private void SetGroupID(Node node, int newGroupID)
        {
            CellRange cr = node.GetCellRange();
            SetGroupID(cr.TopRow, cr.BottomRow, newGroupID);
        }

        /// <summary>
        /// Does nothing when there is no group column. Every row in the inclusive range gets the
        /// id, and rows backed by a QuoteRowManager also have PortItemSymbol.Pos set to -1.
        /// </summary>
        private void SetGroupID(int startRow, int endRow, int newGroupID)
        {
            if (colGroupID == null) return;
            int col = colGroupID.Index;
            for (int i = startRow; i <= endRow; i++)
            {
                Grid[i, col] = newGroupID;
                if (Grid.Rows[i].UserData is QuoteRowManager)
                    (Grid.Rows[i].UserData as QuoteRowManager).PortItemSymbol.Pos = -1;
            }
        }

        /// <summary>
        /// Rebuilds the view with every column in AllColumns except SEPARATOR, each 55 wide and
        /// visible, then clears the sort column and sets the order to ascending.
        /// </summary>
        public void _setDefaultView(ColumnView view)
        {
            view.Columns.Clear();
            for (int i = 0; i < AllColumns.Count; i++)
            {
                switch (AllColumns[i].ColumnID)
                {
                    case "SEPARATOR": break;
                    default: view.Columns.Add(new ColParams(AllColumns[i].ColumnID, 55, true)); break;
                }
            }
            view.SortColumn = null;
            view.SortOrder = SortFlags.Ascending;
        }

        #region Streaming Subscribe/Unsubscribe

        /// <summary>
        /// Returns at once while the app is in close-only mode. With no current streamer only the
        /// start log is written.
        /// </summary>
        internal void StreamSubscribe(bool ForceReconnect = false)
        {
            if (MTSettings.CurrentApp.InCloseOnly) return;
            if (MTLogging.Level(20))
            {
                System.Diagnostics.Trace.WriteLine($"BaseQuoteGrid.StreamSubscribe START CurrentStreamer {(CurrentStreamer == null ? "IS NULL" : "is " + CurrentStreamer.StreamerID)}, StreamSubID={StreamSubID}, {(CurrentStreamer == null ? "" : "L1 Subs=" + CurrentStreamer.GetSubCount(L1SubType).ToString())} Form:{MTParent?.SafeText})", "~INF~");
            }

            List<MTSymbol> streamingSymbols = null;
            if (CurrentStreamer != null)
            {
                try
                {
                    // A stopped streamer is started. A paused one is resumed only when
                    // ForceReconnect is passed.
                    if (CurrentStreamer.Status == StreamerStatus.Stopped)
                    {
                        // first call to symbol set after startup or after close - will start the stream in a base
                        CurrentStreamer.Start(false);
                    }
                    else if (ForceReconnect && CurrentStreamer.Status == StreamerStatus.InProgressPaused)
                    {
                        CurrentStreamer.Resume();
                    }

                    // StreamSubID 0 means this grid has no subscription yet. The interval is the
                    // streamer's fixed SnapToLast interval, or StreamRefreshInterval when that is
                    // 0, whatever L1SubType is.
                    if (StreamSubID == 0)
                    {
                        // One time subscribe
                        int CSID = CurrentStreamer.GetFixedRefreshInterval(StreamerSymbolSubType.SnapToLast);
                        if (CSID == 0)
                            CSID = StreamRefreshInterval;
                        StreamSubID = CurrentStreamer.Subscribe(CSID, AutoRefreshTimeFrameID);
                    }

                    // Send symbols to stream
                    streamingSymbols = GetStreamingSymbols == null ? GetMTSymbolList() : GetStreamingSymbols.Invoke();
                    CurrentStreamer.SymbolSetList(streamingSymbols, StreamSubID, L1SubType);
                    if (L1SubType == StreamerSymbolSubType.L1NoStore)
                        CurrentStreamer.NotifyL1NoStore(streamingSymbols);

                    // SubChanged is raised only when every step above succeeded. Any exception is
                    // logged as a high-severity error and swallowed.
                    OnSubChanged(new SubChangedArgs(CurrentStreamer.StreamerID, true));
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
                    MTError.AddError(err);
                }
                // Runs after the try, so it also logs failed attempts; if the list was never built
                // it reports 0 symbols.
                if (MTLogging.Level(20))
                {
                    System.Diagnostics.Trace.WriteLine($"BaseQuoteGrid.StreamSubscribe END CurrentStreamer {(CurrentStreamer == null ? "IS NULL" : "is " + CurrentStreamer.StreamerID)}, StreamSubID={StreamSubID}, HAS {(streamingSymbols == null ? 0 : streamingSymbols.Count)} symbols {(CurrentStreamer == null ? "" : "L1 Subs=" + CurrentStreamer.GetSubCount(L1SubType).ToString())} Form:{MTParent?.SafeText})", "~INF~");
                }
            }
        }

        /// <summary>
        /// Releases this grid's subscription and resets StreamSubID to 0 so the next
        /// StreamSubscribe creates a new one. If Unsubscribe throws, the id is kept and the error
        /// is only logged.
        /// </summary>
        internal void StreamUnsubscribe()
        {
            if (MTLogging.Level(1))
            {
                System.Diagnostics.Trace.WriteLine($"BaseQuoteGrid.StreamUnsubscribe START CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, {(CurrentStreamer == null ? "" : "L1 Subs=" + CurrentStreamer.GetSubCount(L1SubType).ToString())} Form:{MTParent?.SafeText})", "~INF~");
            }
            if (CurrentStreamer != null)
            {
                try
                {
                    if (MTLogging.Level(1))
                        System.Diagnostics.Trace.WriteLine($"BaseQuoteGrid.StreamUnsubscribe CurrentStreamer.Unsubscribe({StreamSubID})", "~INF~");
                    CurrentStreamer.Unsubscribe(StreamSubID);
                    StreamSubID = 0;
                }
                catch (Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
                    MTError.AddError(err);
                }
            }
            if (MTLogging.Level(1))
            {
                System.Diagnostics.Trace.WriteLine($"BaseQuoteGrid.StreamUnsubscribe END CurrentStreamer {(CurrentStreamer == null ? "IS" : "is NOT ")} null, {(CurrentStreamer == null ? "" : "L1 Subs=" + CurrentStreamer.GetSubCount(L1SubType).ToString())} Form:{MTParent?.SafeText})", "~INF~");
            }
        }
        #endregion Streaming Subscribe/Unsubscribe 

        #region Column Config

        /// <summary>
        /// Reloads SymbolBackColor and SymbolForeColor from the grid's Fixed style, then redraws
        /// the cell image of each row with those colours at CellImageHeight. Rows without a cell
        /// image are skipped, as is a null row list.
        /// </summary>
        public void ResetCellImages()
        {
            var changed = false;

            CellStyle fixedColorInfo = Grid.Styles.Fixed;
            changed = true;
            if (fixedColorInfo != null)
            {
                SymbolBackColor = fixedColorInfo.GetBackColor();
                SymbolForeColor = fixedColorInfo.GetForeColor();
            }
            if (!changed) return;

            int imageHeight = CellImageHeight;
            List<QuoteRowManager> QRMlist = GetAllQRMList();
            if (QRMlist != null)
            {
                foreach (var qrm in QRMlist)
                {
                    if (qrm.CellImage != null)
                    {
                        qrm.CellImage.ResetImages(SymbolBackColor, SymbolForeColor, imageHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the grid row height in Grid display mode and a fixed 15 in any other mode.
        /// </summary>
        public virtual int CellImageHeight
        {
            get
            {
                return DisplayType == BaseQuoteGridDisplayType.Grid ? Grid.RowHeight : 15;
            }
        }

        /// <summary>
        /// An ID missing from AllColumns leaves the column hidden, named with that ID, and returns
        /// false. Otherwise the base setup runs first, so the view's width and visibility override
        /// its defaults of 55 and visible; then bold and highlight are applied.
        /// </summary>
        public bool ConfigureColumn(Column col, ColParams viewColumn)
        {
            MTColumn colSettings = AllColumns[viewColumn.ID];

            if (colSettings == null)
            {
                col.Visible = false;
                col.Name = viewColumn.ID;
                return false;
            }
            else
            {
                ConfigureColumn(col, colSettings);
                col.Width = viewColumn.Width;
                col.Visible = viewColumn.Visible;
                
                HightlightColumn(col, viewColumn.Bold, viewColumn.Highlighted, false, false);
                UpdateColumnText(col);

                return true;
            }
        }

        /// <summary>
        /// Finds the grid column by the view entry's ID, then configures it as above.
        /// </summary>
        public bool ConfigureColumn(ColParams viewColumn)
        {
            Column col = Grid.Cols[viewColumn.ID];
            return ConfigureColumn(col, viewColumn);
        }
        
        // Configures column, but does not populate its rows
        protected bool ConfigureColumn(Column col, MTColumn colSettings)
        {
            // Marks the column definition as shown; RemoveColumn clears this flag again. Width 55
            // and visible are defaults that the view-based overload overrides.
            colSettings.InstanceExists = true;

            col.Caption = colSettings.FullName;
            col.Name = colSettings.ColumnID;
            col.Width = 55;
            col.Visible = true;
            col.AllowResizing = true;
            // String columns are left-aligned; other data types keep the grid's default alignment.
            if (colSettings.DataType == typeof(string))
                col.TextAlign = TextAlignEnum.LeftCenter;
            // These three columns cannot be sorted; every other column can.
            switch (colSettings.ColumnID)
            {
                case "QUOTETREND":
                case "CHART":
                case "SEPARATOR":
                    col.AllowSorting = false;
                    break;
                default:
                    col.AllowSorting = true;
                    break;
            }
            col.AllowEditing = false;            
            // The QuoteColumnManager stored here is what UpdateDisplayFormats, InsertColumn and
            // RemoveColumn later look for in UserData.
            col.UserData = new QuoteColumnManager(col, colSettings);
            UpdateColumnText(col);

            return true;
        }

        #endregion Column Config

        #region Insert/Remove Columns

        /// <summary>
        /// Refuses a duplicate ID, except SEPARATOR, which may appear more than once. Also refuses
        /// a position inside the fixed columns. A position past the end appends: with 12 columns,
        /// 20 becomes 12.
        /// </summary>
        public virtual bool InsertColumn(MTColumn colSettings, int newPosition)
        {
            if (colSettings.ColumnID != "SEPARATOR" && Grid.Cols.Contains(colSettings.ColumnID))
            {
                return false;
            }

            else if (newPosition < Grid.GetColsFixed()) return false;

            if (newPosition > Grid.Cols.Count) newPosition = Grid.Cols.Count;
            bool isBlocking = false;
            // PRESSURE and QUOTETREND set isBlocking, which requests a fresh row population once
            // the column is in place.
            switch (colSettings.ColumnID)
            {
                case "PRESSURE":
                    isBlocking = true;
                    break;
                case "QUOTETREND":
                    isBlocking = true;
                    break;
            }

            // Set to -1 before the column set changes; RemoveColumn does the same.
            FirstNonfixedColumn = -1;

            Column insertedCol = Grid.Cols.Insert(newPosition);
            ConfigureColumn(insertedCol, colSettings);
            (insertedCol.UserData as QuoteColumnManager).ResetStyles();
            insertedCol.Format = (insertedCol.UserData as QuoteColumnManager).MTCol.DisplayFormat;

            // Resize listeners are told with -1, as in RemoveColumn.
            CustomGridResize?.Invoke(this, -1);

            // Tick images are rebuilt in case the new column is TICK. Then the grid is redrawn,
            // AfterInsertColumn reports the new index, and the view-changed notice follows. A
            // ROWNUM column also has its numbers reset.
            UpdateTickImages();
            Redraw();
            OnAfterInsertColumn(this, insertedCol.Index);
            OnCurrentViewChanged();
            if (colSettings.ColumnID == "ROWNUM")
                ResetRowNum();
            if (isBlocking)
                PopulateRowsAsync(false);
            return true;
        }
        protected virtual void OnAfterInsertColumn(object sender, int colIndex)
        {
            AfterInsertColumn?.Invoke(this, new AfterInsertColumnArgs(colIndex));
        }
        public event EventHandler<AfterInsertColumnArgs> AfterInsertColumn;

        /// <summary>
        /// Clears InstanceExists on the column's definition before removal so it no longer counts
        /// as shown. Resize and view-changed notices follow.
        /// </summary>
        private void RemoveColumn(int colIndex)
        {
            if (Grid.Cols[colIndex].UserData is QuoteColumnManager)
            {
                QuoteColumnManager qcm = (Grid.Cols[colIndex].UserData as QuoteColumnManager);
                qcm.MTCol.InstanceExists = false;
            }
            FirstNonfixedColumn = -1;
            Grid.Cols.Remove(colIndex);
            CustomGridResize?.Invoke(this, -1);
            OnCurrentViewChanged();
        }
        #endregion Insert/Remove Columns

        /// <summary>
        /// inPopulateRowsAsync counts requests. The caller that raises it to 1 runs the population
        /// and later callers only raise it; on finish any raised count causes one rerun with the
        /// latest stored list.
        /// </summary>
        public virtual void PopulateRowsAsync(List<PortItem> symbolList, bool Resubscribe = false, bool Retry = false)
        {
            if (IsClosed || base.IsDisposed) return; // PROD123188
            // Don't allow more than 2 population queued, first is executing, second pending. Queue 2 only if one was queued after last execute started.
            if (Resubscribe) inPopulateNeedResubscribe = true;

            // Stored even when this call is skipped, so a rerun uses the newest list and not the
            // one captured by the running pass.
            inPopulateSymbolList = symbolList;
            // Interlocked.Increment returns 1 only to the caller that found no population running
            // or pending.
            if (1 != Interlocked.Increment(ref inPopulateRowsAsync))
            {
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine($"BasicQuoteGrid.PopulateRowsAsync ({Name} WinID={MTParent?.WinID}) SKIPPED - In populate already inPopulateRowsAsync={inPopulateRowsAsync} - POPULATE CanPopulateRows={CanPopulateRows}, Grid.Rows.Count={Grid.Rows.Count}, Grid.Cols.Count={Grid.Cols.Count} Win.CAPTION={MTParent?.SafeText}");
            }
            else
            {
                try
                {
                    // Built here and run on the UI thread through UIPost. It uses the symbolList
                    // and Resubscribe of this call.
                    Action code = () =>
                        {
                            try // multiple Higher order methods, can't put all in one try
                            {
                                // Quits if the control or its parent form is gone. The finally
                                // block still runs and settles the counter.
                                if (IsDisposed || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed) return;
                                if (PopulateRows != null)
                                {
                                    LeftImageWidth = 0;
                                    RightImageWidth = 0;
                                    lastPortTotalPrice = -9.999111999e+09;
                                    // Rows and tiles are rebuilt with the current subtotal
                                    // position, and a SORT item is queued so sorting happens
                                    // through the row update queue afterwards.
                                    PopulateRows(symbolList, SubtotalPosition);
                                    PopulateTiles();
                                    RowUpdateQueue.Enqueue(new RowUpdateQueueItem("SORT"));
                                }
                                // The pending selection change is replaced by an empty range even
                                // when no PopulateRows handler is set.
                                DDManager.PendingSelChange = new CellRange();
                                if (Resubscribe)
                                {
                                    if (QuotesActive)
                                    {
                                        StreamSubscribe();
                                    }
                                }
                            }
                            finally
                            {
                                // A count above 1 means requests came in during this pass. After
                                // TOTAL_RECALC_PERIOD the counter is zeroed and one rerun starts
                                // with the stored list and resubscribe flag.
                                if (inPopulateRowsAsync > 1)
                                {
                                    MTDelayedAction.DelayedAction(TOTAL_RECALC_PERIOD, () =>
                                    {
                                        Interlocked.Exchange(ref inPopulateRowsAsync, 0); // Allow another recalc population request to execute
                                        PopulateRowsAsync(inPopulateSymbolList, inPopulateNeedResubscribe, true);
                                    }, $"PopulateRowsAsync, Restart with Delayed Action for WinID={MTParent?.WinID}");
                                }
                                else
                                {
                                    // Zeroing and reading in one step catches a request that
                                    // arrived after the check above. Such a request reruns at
                                    // once; otherwise the stored list is released.
                                    int was = Interlocked.Exchange(ref inPopulateRowsAsync, 0);
                                    if(was>1)
                                    {
                                        PopulateRowsAsync(inPopulateSymbolList, inPopulateNeedResubscribe, true);
                                    }
                                    else inPopulateSymbolList = null;
                                }
                            }
                        };

                    // Cleared before posting, so only requests made during this pass set it again
                    // for the rerun; the current pass uses its own Resubscribe argument.
                    inPopulateNeedResubscribe = false;
                    // If UIPost refuses the work, it is posted once more after 100 ms; a second
                    // refusal gets no further retry.
                    if (!UIPost(target =>
                    {
                        code();
                    }))
                        MTDelayedAction.DelayedAction(100, () =>
                        {
                            UIPost(target => { code(); }); // Give it one retry, don't retry again
                        }, $"PopulateRowsAsync POST Retry WinID={MTParent?.WinID}");
                }
                catch (Exception ex)
                {
                    // Setup or posting failures are logged at high severity and not rethrown.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
                }
            }
        }
        
        /// <summary>
        /// Does the same steps synchronously through UISend, with no request counter. It neither
        /// reads nor changes the stored list or resubscribe flag.
        /// </summary>
        protected virtual void PopulateRowsSync(List<PortItem> symbolList, bool Resubscribe = false)
        {
            try
            {
                UISend(target =>
                {
                    // Checked inside the UI callback, so a control closed while the call was
                    // queued does no work.
                    if (IsClosed || IsDisposed) return;
                    if (PopulateRows != null)
                    {
                        LeftImageWidth = 0;
                        RightImageWidth = 0;
                        lastPortTotalPrice = -9.999111999e+09;
                        PopulateRows(symbolList, SubtotalPosition);
                        PopulateTiles();
                        RowUpdateQueue.Enqueue(new RowUpdateQueueItem("SORT"));
                    }
                    DDManager.PendingSelChange = new CellRange();
                    if (Resubscribe)
                    {
                        // Resubscribes only while quotes are active, as in the asynchronous path.
                        if (QuotesActive)
                            StreamSubscribe();
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures of the UI send or the population are logged at high severity and not
                // rethrown.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
            }
        }

    }

}
