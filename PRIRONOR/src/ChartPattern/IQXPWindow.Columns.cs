/*
 * Manages the grid of a quote window that lists symbol records with an on flag, the symbol, a
 * volume, and bid, ask, mid and total counts. PopulateColumns builds the seven columns and stores
 * their indices in colOn through colTot, which the sizing, row-filling and sorting code all index
 * by. Populate debounces refreshes through one shared delayed action, and _populate rebuilds one
 * row per record in sorted symbol order, then posts a column resize to the UI thread. Selected
 * rows can be turned into MTSymbol lists or clipboard data. StreamSubscribe and StreamUnsubscribe
 * keep the streamer's Level 1 subscription and per-symbol quote notifications in step with the
 * window's symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using C1.Win.C1FlexGrid;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using System.Threading;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;

namespace PRIRONOR.ChartPattern {
    public partial class IQXPWindow : MTContentWindow, ISharableObject {

        /// <summary>
        /// Sizes every column from measured text: the On header, the longest symbol (never narrower
        /// than "AAA"), and the longest volume text (with a "$" prefix for dollar volumes) plus 4.
        /// The four count columns share one width. The grid width is then set from these totals,
        /// and the spare scrollable width is spread over the columns. Any exception is logged
        /// through MTError and not rethrown.
        /// </summary>
        protected void AutoResizeAllColumns(int ignoreColumn = -1) {
            try {
                // Reapplied on every pass so the On column keeps a boolean data type even after
                // its cells have been rewritten.
                Grid.Cols[colOn].DataType = typeof(bool);
                // Determine number of columns.
                int colCount = Grid.Cols.Count;
                int[] colWidths = new int[Grid.Cols.Count];
                // colWidths is allocated before this check, so with zero columns it is just an
                // empty array and the method leaves before any indexing.
                if (colCount == 0) return;
                // Determine available width.
                int availableWidth = Grid.ScrollableRectangle.Width;
                // Get padding.
                int extraWidth = Grid.Cols[colOn].Width;
                List<string> allSymbols = Symbols.KeyList;
                List<IQXPRec> allValues = Symbols.ValueList;
                // Measure maximum symbol width.
                float maxSymWidth = 0;
                float maxEntryWidth = 0;
                float hW = 0;
                int maxVol = 0;
                // Header captions are rewritten on each resize. "On  " keeps its trailing spaces
                // because the same string is measured below for the On column width.
                Grid[0, colOn] = "On  ";
                Grid[0, colSym] = "Sym";
                Grid[0, colVol] = "Vol";
                Grid[0, colBids] = "≤Bid";
                Grid[0, colAsks] = "≥Ask";
                Grid[0, colMid] = "Mid";
                Grid[0, colTot] = "Tot";
                // Symbols are measured with a Graphics taken from the grid, while the other
                // measurements use the overload without one.
                using (Graphics gr = Grid.CreateGraphics()) {
                    foreach (string sym in allSymbols) {
                        maxSymWidth = Math.Max(sym.Measure(gr, Grid.Font).Width, maxSymWidth);
                    }
                    foreach (IQXPRec rec in allValues) {
                        maxEntryWidth = Math.Max(((rec.DollarVolume ? "$" : "") + rec.Vol.NiceFormat()).Measure(Grid.Font).Width, maxEntryWidth);
                        // The largest Tot across all records decides whether the count columns
                        // must fit five digits.
                        maxVol = Math.Max(maxVol, rec.Tot);
                    }
                    hW = "On  ".Measure(gr, Grid.Font).Width;
                }
                // Boolean column.
                colWidths[colOn] = Convert.ToInt32(hW);
                // Symbol column.
                colWidths[colSym] = Convert.ToInt32(Math.Max("AAA".Measure(Grid.Font).Width, maxSymWidth));
                // extraWidth starts from the current On column width and accumulates the fixed
                // natural widths of the columns that follow.
                extraWidth += colWidths[colOn] + colWidths[colSym];
                // Calculate Volume.
                colWidths[colVol] = Convert.ToInt32(maxEntryWidth + 4);
                colWidths[colVol] = Math.Max(colWidths[colVol], Convert.ToInt32("Vol ".Measure(Grid.Font).Width));
                extraWidth += colWidths[colVol];
                // Bids, Asks, Mid, Tot
                int wBidAskTotMid = Convert.ToInt32((maxVol >= 10000 ? "10,000" : "0,000").Measure(Grid.Font).Width) + 2;
                if (Convert.ToInt32("<Asks ".Measure(Grid.Font).Width) > wBidAskTotMid) wBidAskTotMid = Convert.ToInt32("<Asks ".Measure(Grid.Font).Width);
                colWidths[colAsks] = colWidths[colBids] = colWidths[colMid] = colWidths[colTot] = wBidAskTotMid;
                // The four count columns have identical widths, so one of them times four covers
                // all of them.
                extraWidth += colWidths[colBids] * 4;
                // Calculate needed total width.
                int neededWidth = extraWidth + 18;
                // The grid is resized before ScrollableRectangle is read again, so the available
                // width reflects the new size and not the old one.
                Grid.Width = neededWidth;
                // Determine the available width within the control.
                availableWidth = Grid.ScrollableRectangle.Width;
                // Unclaimed space evenly distributed in flex cells.
                int cellWidth = (availableWidth - extraWidth) / (colCount - 1);
                // Set flex cell widths.
                for (int col = 0; col < colCount; col++) {
                    Grid.Cols[col].Width = colWidths[col] + cellWidth;
                }
                // With only the header row left there are no records, so the header is hidden and
                // the no-symbols label is centred on the grid instead.
                if (Grid.Rows.Count == 1) Grid.Rows[0].Visible = false;
                else Grid.Rows[0].Visible = true;
                labNoSymbols.Left = Grid.Width / 2 - labNoSymbols.Width / 2;
                labNoSymbols.Top = Grid.Height / 2 - labNoSymbols.Height / 2;
            } catch (Exception ex) {
                MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                MTError.AddError(Error);
            }
        }
        /// <summary>
        /// Applies ChangeAmount on top of the stored FontSizeIncrease. The view is saved and
        /// display formats are reset only when the grid reports an effective change. The resize,
        /// the font propagation to the tab strip, label and edit-panel controls, and the layout
        /// pass below run in either case.
        /// </summary>
        protected void GridFontChange(float ChangeAmount) {
            // The top visible row is captured before the font changes and restored afterwards, so
            // the same record stays first on screen.
            int OldFirstRow = Grid.TopRow;
            float NewChange = Grid.FontSizeChange(FontSizeIncrease + ChangeAmount);
            if (FontSizeIncrease != NewChange) {
                FontSizeIncrease = NewChange;
                SaveView();
                UpdateDisplayFormats();
            }
            Grid.TopRow = OldFirstRow;
            AutoResizeAllColumns(-1);
            Tabs.Font = Grid.Font;
            labNoSymbols.Font = Grid.Font;
            foreach (Control c in panelEditSymbols.Controls) {
                c.Font = Grid.Font;
            }
            // Keeps the spinner at a fixed ratio to the grid font. Example: a grid font of 8.25
            // gives 14.25, and a font of 11 gives 19.
            numVol.Font = new Font(Grid.Font.Name, Grid.Font.Size * 14.25f / 8.25f);
            // Wide enough to show "100,000,000" plus 16 pixels of padding.
            numVol.Width = Convert.ToInt32("100,000,000".Measure(numVol.Font).Width + 16);
            numSoundDelay.Font = new Font(Grid.Font.Name, Grid.Font.Size * 10f / 8.25f);
            numSoundDelay.Width = Convert.ToInt32("500".Measure(numVol.Font).Width + 16);
            labSoundDelay.Left = numSoundDelay.Right + 5;
            labSoundDelay.Font = new Font(Grid.Font.Name, Grid.Font.Size);
            // Called with a null sender and empty args to rerun the window's layout for the new
            // control sizes.
            IQXPWindow_Resize(null, EventArgs.Empty);
        }
        private Cursor AdvancedCursor {
            get { return Grid.Cursor; }
            set { Grid.Cursor = value; }
        }
        /// <summary>
        /// Lazily fills a cache with one cursor slot per link color (MTLinkColor.LAST + 1 entries),
        /// guarded by CursorLock. None maps to defaultCursor; any other color uses its pin cursor,
        /// falling back to defaultCursor when none is available. Each cursor is tagged with its
        /// color and built only once per color.
        /// </summary>
        public Cursor PinCursor {
            get {
                lock (CursorLock) {
                    if (pinCursor == null) pinCursor = new Cursor[(int)MTLinkColor.LAST + 1];
                    if (pinCursor[(int)this.SymbolLinkColor] == null) {
                        Cursor Temp = null;
                        switch (this.SymbolLinkColor) {
                            case MTLinkColor.None:
                                Temp = defaultCursor;
                                break;
                            default:
                                Temp = MTUtil.GetCursorPIN(this.SymbolLinkColor);
                                if (Temp == null) Temp = defaultCursor;
                                break;
                        }
                        if (MTLogging.Level(10)) Trace.WriteLine(string.Format("IQXPWindow - PIN CURSOR - New Cursor for {0}. Handle is {1}", this.SymbolLinkColor, Temp.Handle));
                        Temp.Tag = this.SymbolLinkColor;
                        pinCursor[(int)this.SymbolLinkColor] = Temp;
                    }
                    return pinCursor[(int)this.SymbolLinkColor];
                }
            }
        }
        /// <summary>
        /// True when the AutoSizeColumns bit is set in the current view's flags.
        /// </summary>
        public bool AutoSizeColumns { get { return (CurrentView.Flags & ColViewFlags.AutoSizeColumns) != 0; } }
        void UpdateDisplayFormats() {
            if (Grid == null || Grid.Cols == null) return;
            for (int ColID = 0; ColID < Grid.Cols.Count; ColID++) {
                UpdateDisplayFormats(ColID);
            }
        }
        void UpdateDisplayFormats(int colID) {
            // Only columns whose UserData is the QuoteColumnManager attached by ConfigureColumn
            // get their styles reset and their Format taken from the column's DisplayFormat. All
            // other columns are left untouched.
            if (Grid.Cols[colID].UserData is QuoteColumnManager) {
                (Grid.Cols[colID].UserData as QuoteColumnManager).ResetStyles();
                Grid.Cols[colID].Format = GetColDisplayFormat(Grid.Cols[colID]);
            }
        }
        /// <summary>
        /// Returns null for a missing column or a column without a QuoteColumnManager, which leaves
        /// the grid's format unset.
        /// </summary>
        private string GetColDisplayFormat(C1.Win.C1FlexGrid.Column col) {
            if (col == null) return null;
            if (col.UserData is QuoteColumnManager) return (col.UserData as QuoteColumnManager).MTCol.DisplayFormat;
            return null;
        }
        /// <summary>
        /// Clicks on one column cycle through three states. A new column sorts ascending, a second
        /// click sorts descending, and a third click clears SortColumn and hands over to
        /// SetSortColumn. Indices out of range and columns without AllowSorting are ignored, and
        /// all of it runs under CellUpdateLock.
        /// </summary>
        protected void OnSort(int colIndex) {
            lock (Grid.CellUpdateLock) {
                if (!(colIndex >= 0 && colIndex <= Grid.Cols.Count - 1 && Grid.Cols[colIndex].AllowSorting)) return;
                if (Grid.Cols[colIndex].Name != _currentView.SortColumn) {
                    CustomSort(SortFlags.Ascending, colIndex);
                    _currentView.SortColumn = Grid.Cols[colIndex].Name;
                    _currentView.SortOrder = SortFlags.Ascending;
                    Grid.ShowSortAt(_currentView.SortOrder, colIndex);
                } else {
                    if ((_currentView.SortOrder & SortFlags.Ascending) > 0) {
                        CustomSort(SortFlags.Descending, colIndex);
                        _currentView.SortColumn = Grid.Cols[colIndex].Name;
                        _currentView.SortOrder = SortFlags.Descending;
                        Grid.ShowSortAt(_currentView.SortOrder, colIndex);
                    } else {
                        _currentView.SortColumn = null;
                        SetSortColumn();
                    }
                }
            }
        }
        /// <summary>
        /// The default sort column is sorted first with its stored order, and then the requested
        /// column is sorted.
        /// </summary>
        void CustomSort(SortFlags order, int columnIndex) {
            Grid.Sort(colDefSort.Sort, colDefSort.Index);
            Grid.Sort(order, columnIndex);
        }
        void CustomSort(SortColEventArgs e) {
            CustomSort(e.Order, e.Col);
        }
        /// <summary>
        /// Rebuilds the column set from scratch. It clears the grid, resets allColumns, creates a
        /// new ColumnView holding the seven column IDs and their default widths, and records each
        /// column's index for later use. Column 0 also serves as colDefSort, the base sort applied
        /// before every user sort.
        /// </summary>
        private void PopulateColumns() {
            lock (Grid.CellUpdateLock) {
                Grid.BeginUpdate();
                try {
                    Grid.Clear(ClearFlags.All);
                    allColumns.Reset();
                    CurrentView = new ColumnView();
                    CurrentView.Columns.Insert(0, new ColParams("IQXPON", 24));
                    colOn = 0;
                    CurrentView.Columns.Insert(1, new ColParams("IQXPSYM", 80));
                    colSym = 1;
                    CurrentView.Columns.Insert(2, new ColParams("IQXPVOL", 50));
                    colVol = 2;
                    CurrentView.Columns.Insert(3, new ColParams("IQXPBID", 40));
                    colBids = 3;
                    CurrentView.Columns.Insert(4, new ColParams("IQXPASK", 40));
                    colAsks = 4;
                    CurrentView.Columns.Insert(5, new ColParams("IQXPMID", 40));
                    colMid = 5;
                    CurrentView.Columns.Insert(6, new ColParams("IQXPTOT", 40));
                    colTot = 6;
                    // No fixed columns and one fixed header row. The row-filling code relies on
                    // row 0 being that header.
                    Grid.Cols.Fixed = 0;
                    Grid.Rows.Fixed = 1;
                    colDefSort = Grid.Cols[0];
                    colDefSort.DataType = typeof(long);
                    colDefSort.Sort = SortFlags.Descending;
                    // Pairs grid column i with view entry i by position, so the grid must already
                    // have a column at each of these indices.
                    for (int i = 0; i < CurrentView.Columns.Count; i++) {
                        ConfigureColumn(Grid.Cols[i], CurrentView.Columns[i]);
                    }
                    Grid.Cols[colOn].DataType = typeof(bool);
                    UpdateDisplayFormats();
                    // Setting the tree column is wrapped in the shared C1Lock only when UseC1Lock
                    // is on and the code is not running in the designer. The finally block
                    // releases the lock only if it was taken.
                    bool UsingLock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
                    if (UsingLock) Monitor.Enter(MTManagedWindow.C1Lock);
                    try {
                        Grid.Tree.Column = colDefSort.Index;
                    } finally {
                        if (UsingLock) Monitor.Exit(MTManagedWindow.C1Lock);
                    }
                    colSymbol = Grid.Cols["IQXPSYM"];
                } finally {
                    // Runs in finally so the resize happens and EndUpdate is called even if the
                    // column setup throws. Without EndUpdate the grid would stay in update mode.
                    AutoResizeAllColumns();
                    Grid.EndUpdate();
                }
            }
        }
        /// <summary>
        /// Looks up the column definition by the view's ID. When found, it applies the generic
        /// settings and then overrides their default width and visibility with the view's values.
        /// When not found, it hides the grid column and returns false.
        /// </summary>
        private bool ConfigureColumn(C1.Win.C1FlexGrid.Column col, ColParams viewColumn) {
            MTColumn MTcol = allColumns[viewColumn.ID];
            if (MTcol != null) {
                ConfigureColumn(col, MTcol);
                col.Width = viewColumn.Width;
                col.Visible = viewColumn.Visible;
                UpdateColumnText(col);
                return true;
            }
            col.Visible = false;
            return false;
        }
        /// <summary>
        /// Finds the grid column by treating the view ID as the column's name.
        /// </summary>
        private bool ConfigureColumn(ColParams viewColumn) {
            C1.Win.C1FlexGrid.Column col = Grid.Cols[viewColumn.ID];
            return ConfigureColumn(col, viewColumn);
        }
        /// <summary>
        /// Applies the settings shared by all columns: the caption and name from the definition, a
        /// width of 55, visible, resizable, sortable and read-only. It also attaches the
        /// QuoteColumnManager that UpdateDisplayFormats looks for. It marks the definition as
        /// having an instance and always returns true.
        /// </summary>
        private bool ConfigureColumn(C1.Win.C1FlexGrid.Column col, MTColumn colSettings) {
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

        public MTDelayedAction DelayedActionPopulate {
            get {
                if (_delayedActionPopulate == null) {
                    // CompareExchange stores only the first instance if two threads race here.
                    // Only the thread whose instance was stored sets the sync context and error
                    // action, so the stored action is configured exactly once.
                    if (Interlocked.CompareExchange(ref _delayedActionPopulate, new MTDelayedAction(100, "IQXPWindow-Populate"), null) == null) {
                        _delayedActionPopulate.GetSyncContext = GetSyncContext;
                        _delayedActionPopulate.ErrorAction = MTErrorObj.Actions.ShowToUser;
                    }
                }
                return _delayedActionPopulate;
            }
        }
        /// <summary>
        /// Any call without Update marks a full populate as pending. Restarting the delayed action
        /// collapses a burst of calls into one run, and that run reads and clears the flag.
        /// Example: Populate(true) followed by Populate() before the delay expires leads to
        /// _populate(false).
        /// </summary>
        private void Populate(bool Update = false) {
            if (!Update) _populateNeedsFull = true;
            DelayedActionPopulate.ActionDelayedRestart(() => {
                var NewUpdate = !_populateNeedsFull; _populateNeedsFull = false; _populate(NewUpdate);
            }, false);
        }
        private void Portfolios_ValueChanged(object sender, ValueChangedEventArgs<string> e) {
            Populate();
        }
        /// <summary>
        /// Under CellUpdateLock it truncates the grid to its header row and adds one row per record
        /// key. Each row stores the record as UserData, the On flag, and the symbol upper-cased. It
        /// also tracks the widest symbol in the panel's font, starting from the width of "AAAA".
        /// </summary>
        private void _populate(bool Update) {
            lock(Grid.CellUpdateLock) {
                SuspendLayout();
                Grid.BeginUpdate();
                try {
                    // Clear the Grid
                    Grid.Rows.Count = 1; // Keep the header row
                    // Start Tabs Panel stuff
                    MaxSymString = "AAAA";
                    float MaxSymLen = MaxSymString.Measure(panLast.Font).Width;

                    lock (Grid) {
                        // A copy of the keys is sorted with the default string comparer, so the
                        // row order is alphabetical and independent of Symbols' own ordering.
                        List<String> keyList = Symbols.KeyList.ToList();
                        keyList.Sort();
                        foreach (string key in keyList) {
                            IQXPRec rec = Symbols[key];
                            Grid.Rows.Add();
                            int r = Grid.Rows.Count - 1;
                            Grid.Rows[r].UserData = rec;
                            Grid[r, colOn] = rec.On;
                            Grid[r, colSym] = rec.Symbol.ToUpper();
                            SizeF sizesym = rec.Symbol.Measure(panLast.Font);
                            if (sizesym.Width > MaxSymLen) {
                                MaxSymString = rec.Symbol;
                                MaxSymLen = sizesym.Width;
                            }
                            // The row index is written back onto the record so the record can be
                            // matched to its grid row.
                            rec.RowNum = r;
                        }
                    }

                    // Execute in UI
                    UIPost((object o) => {
                        AutoResizeAllColumns();
                        OnGridChanged();
                    });
                    labNoSymbols.BackColor = Color.Yellow;
                    labNoSymbols.ForeColor = Color.Black;
                    // The label shows only when no record rows were added.
                    labNoSymbols.Visible = Grid.Rows.Count <= 1;
                    // These flags make the panel rebuild its bitmap on the repaint requested by
                    // the next call.
                    NewBMP = true;
                    NeedToRedrawMainBMP = true;
                    panLast.Invalidate();
                } catch (Exception ex) {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex, "IQXPWindow.POPULATE");
                } finally {
                    Grid.EndUpdate();
                    ResumeLayout();
                    if (MTLogging.Level(10)) Debug.WriteLine(string.Format("IQXPWindow - POPULATE ENDED. "));
                }
            }
        }
        /// <summary>
        /// Only rows whose UserData is an IQXPRec with a non-blank symbol count. Duplicates
        /// are removed by MTSymbol equality.
        /// </summary>
        public List<MTSymbol> GetSelectedMTSymbols() {
            List<MTSymbol> result = new List<MTSymbol>();
            // An invalid selection yields an empty list rather than null.
            if (!Grid.IsSelectionValid) return result;
            for (int r = Grid.Selection.TopRow; r <= Grid.Selection.BottomRow; r++) {
                IQXPRec rec = Grid.Rows[r].UserData as IQXPRec;
                if (rec != null && !String.IsNullOrWhiteSpace(rec.Symbol)) {
                    result.Add(new MTSymbol(rec.Symbol));
                }
            }
            return result.Distinct().ToList();
        }
        /// <summary>
        /// The chrome, title and mark parameters are not used. It replaces the clipboard contents
        /// with the selected rows' data and returns false when no selected row carries a record.
        /// </summary>
        public override bool Copy(bool includeChrome = true, string Title = null, string Mark = null, MTMarkLocation Location = MTMarkLocation.MiddleBottom, bool NoDelay = false) {
            DataObject data = GridGetDragData(Grid);
            if (data == null) return false;
            Clipboard.Clear();
            Clipboard.SetDataObject(data, false);
            return true;
        }
        DataObject GridGetDragData(C1.Win.C1FlexGrid.C1FlexGrid grid) {
            List<MTSymbol> SymbolList = new List<MTSymbol>();
            StringBuilder sb = new StringBuilder();
            DataObject data = new DataObject();
            bool foundData = false;
            // Returns null when the grid is empty, the selection is invalid, or the selection
            // starts inside the header row.
            if (grid.Rows.Count == 0 || !grid.Selection.IsValid || grid.Selection.TopRow < grid.Rows.Fixed) return null;
            for (int r = grid.Selection.TopRow; r <= grid.Selection.BottomRow; r++) {
                // Only visible rows that hold a record are copied. Each visible cell is followed
                // by a tab, including the last one, and each row ends with CRLF.
                if (grid.Rows[r].IsVisible && grid.Rows[r].UserData is IQXPRec) {
                    IQXPRec rec = grid.Rows[r].UserData as IQXPRec;
                    foundData = true;
                    if (!String.IsNullOrWhiteSpace(rec.Symbol)) SymbolList.Add(new MTSymbol(rec.Symbol));
                    for (int c = 0; c < Grid.Cols.Count; c++) {
                        if (!Grid.Cols[c].IsVisible) continue;
                        sb.AppendFormat("{0}\t", Grid[r, c]);
                    }
                    sb.Append("\r\n");
                }
            }
            // A selection with no visible record rows produces nothing, so Copy reports failure.
            if (!foundData) {
                return null;
            }
            // The symbols go in under a custom format name, and the tab-separated text is stored
            // both as "Text" and as standard text.
            if (SymbolList.Count > 0) data.SetData("PRIRONOR.MTSymbols", SymbolList);
            if (sb.Length > 0) {
                data.SetData("Text", sb.ToString());
                data.SetText(sb.ToString());
            }
            return data;
        }
        /// <summary>
        /// Does nothing when there is no streamer. It starts a streamer that was never started, and
        /// resumes an ended one only when ForceReconnect is set. A StreamSubID of 0 means no
        /// subscription yet, so one is obtained. Each symbol's quote notifications are then routed
        /// to Data_QuoteChanged, the Level 1 symbol list is set for the subscription, and the list
        /// is remembered in subSymbolList for later unsubscription. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void StreamSubscribe(bool ForceReconnect = false) {
            if (MTLogging.Level(1)) { Trace.WriteLine(string.Format("IQXPWindow.StreamSubscribe START CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~"); }
            if (CurrentStreamer != null) {
                try {
                    if (CurrentStreamer.Status == StreamerStatus.NotStarted) {
                        CurrentStreamer.Start(false);
                    } else if (ForceReconnect && CurrentStreamer.Status == StreamerStatus.Ended) {
                        CurrentStreamer.Resume();
                    }
                    if (StreamSubID == 0) {
                        StreamSubID = CurrentStreamer.Subscribe(10, null);
                    }
                    List<MTSymbol> symbolParams = GetMTSymbolList();
                    foreach (MTSymbol symbol in symbolParams) {
                        NotifySubManager.Current.Subscribe(CurrentStreamer, symbol, typeof(SymbolData), Data_QuoteChanged, true);
                    }
                    CurrentStreamer.SymbolSetList(symbolParams, StreamSubID, StreamerSymbolSubType.Level1);
                    CurrentStreamer.NotifyL1NoStore(symbolParams);
                    subSymbolList = symbolParams;
                } catch (Exception ex) {
                    MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                    MTError.AddError(Error);
                }
                if (MTLogging.Level(1)) { Trace.WriteLine(string.Format("IQXPWindow.StreamSubscribe END CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~"); }
            }
        }
        /// <summary>
        /// With a symbol, only that symbol's notification and streamer entry are removed, and
        /// StreamSubID is kept. Without one, every remembered symbol is unsubscribed, the list is
        /// cleared, and the whole subscription is dropped. StreamSubID is reset to 0 so the next
        /// StreamSubscribe obtains a new one.
        /// </summary>
        private void StreamUnsubscribe(MTSymbol symbol = null) {
            if (MTLogging.Level(1)) { Trace.WriteLine(string.Format("IQXPWindow.StreamUnsubscribe START CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~"); }
            if (CurrentStreamer != null) {
                if(symbol != null) {
                    NotifySubManager.Current.Unsubscribe(CurrentStreamer, symbol, typeof(SymbolData), Data_QuoteChanged);
                    subSymbolList?.Remove(symbol);
                }else if(subSymbolList != null) {
                    foreach (MTSymbol curSymbol in subSymbolList) {
                        NotifySubManager.Current.Unsubscribe(CurrentStreamer, curSymbol, typeof(SymbolData), Data_QuoteChanged);
                    }
                    subSymbolList = null;
                }
                try {
                    if (MTLogging.Level(1)) Trace.WriteLine($"IQXPWindow.StreamUnsubscribe CurrentStreamer.Unsubscribe({StreamSubID})", "~INF~");
                    // The streamer call is chosen by the same symbol argument as the notification
                    // cleanup above, so the two always cover the same scope.
                    if(symbol == null) {
                        CurrentStreamer.Unsubscribe(StreamSubID);
                        StreamSubID = 0;
                    } else {
                        CurrentStreamer.SymbolDelete(new MTSymbol(symbol), StreamSubID, StreamerSymbolSubType.Level1);
                    }
                } catch (Exception ex) {
                    MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                    MTError.AddError(Error);
                }
            }
            if (MTLogging.Level(1)) { Trace.WriteLine(string.Format("IQXPWindow.StreamUnsubscribe END CurrentStreamer {0} null, Form:{1})", (CurrentStreamer == null ? "IS" : "is NOT "), this.Text), "~INF~"); }
        }
    }
}
