/*
 * Keeps a horizontal tile strip of index and custom quotes in step with a symbol list and tells
 * its host what height it needs. Symbol strings arrive through the AllSymbols, ActiveSymbols,
 * IndexSymbols and CustomSymbols setters, from layouts, drag/drop, row removal or tile reordering.
 * Each string is checked against the current streamer's supported-site list and sorted into
 * active, custom and unused lists. The populate delegates then build the grid: columns must be
 * built first, because only the column pass sets CanPopulateRows. The row pass then adds one row
 * per active symbol and subscribes to the stream. After paints, populate completion and resizes,
 * the needed tile height is recomputed and NeededSizeChanged is raised when it changes.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Tile;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Charting;

namespace PRIRONOR
{
    public partial class MTIndexPanelUC : BaseQuoteGridUC
    {
        /**********************************/
        /*                                */
        /*   Declarations   */
        /*                                */
        /**********************************/
        MTIndexPanelLayout _layoutParams;
        const int SORT_COUNTER_INC = 1000;    // Increment amount for symbol's sort column
        const int GROUP_COUNTER_INC = 10;     // Increment amount for symbol's Index within Group
        const int SCROLLBAR_Height = 15;      // Amount to add to height if tile's scrollbar is going to be visible
        /// <summary>
        /// Lower bound for the height returned by GetNeededHeight, and the starting value of
        /// NeededHeight.
        /// </summary>
        public const int MIN_Height = 10; 

        TList<string> _allSymbols = new TList<string>(); // Used for layout load/storage and config - both active and unused symbols
        TList<string> _unusedSymbols = new TList<string>(); // Site symbols that are not supported by the current streamer - needed to save the full list for config/layout purpose
        TList<string> _activeSymbols = new TList<string>();  // Symbols to show on Index Panel
        TList<string> _indexSymbols = new TList<string>();   // Symbols on index panel that a standard symbols
        TList<string> _customSymbols = new TList<string>();  // Symbols on index panel that are not recognized by the system

        #region CONSTRUCTOR

        /// <summary>
        /// Wires this panel's own column builder, row builder and drop handler into the base quote
        /// grid, so the base's populate and drag/drop flow runs the index-panel versions defined
        /// below.
        /// </summary>
        public MTIndexPanelUC()
        {
            SetDisplayType(BaseQuoteGridDisplayType.TileIndex);
            GridDropHandler = CustomGridDropHandler;
            PopulateColumns = _populateColumns;
            PopulateRows = _populateRows;
            AllColumns = new MTColumns(MTColumnListType.IndexPanel);
            SetDefaultView = AllColumns.SetDefaultView;
            TileControl.Orientation = LayoutOrientation.Horizontal;
            // AllowNonPortEdit also gates RemoveRows below; with it false, removed rows would not
            // be taken out of ActiveSymbols.
            AllowNonPortEdit = true; // Index panel doesn't allow rows to be added except by drag/drop, so there shouldn't be any locks on editing index panel. 
        }

        /// <summary>
        /// Runs once per subscription made in SetDisplayType. It defers the height check by 50 ms
        /// so the tile layout has settled before the tile sizes are measured.
        /// </summary>
        private void MTIndexPanelUC_Paint(object sender, PaintEventArgs e)
        {
            // Unsubscribing first keeps later repaints from queuing more delayed height checks.
            TileControl.Paint -= MTIndexPanelUC_Paint;
            MTDelayedAction.DelayedAction(50, CheckNeededHeight, "MTIndexPanelUC.MTIndexPanelUC_Paint Delayed Action INDEX PANEL CheckNeededHeight", null, GetSyncContext); // Need to do this late, when Tile Control is loaded (column layout reset completes)
        }

        /// <summary>
        /// Index panels are tile-only, so a request for the Grid display is ignored and leaves the
        /// current display type and the paint hook unchanged.
        /// </summary>
        public override void SetDisplayType(BaseQuoteGridDisplayType value, bool UserAction = false)
        {
            if (value == BaseQuoteGridDisplayType.Grid) return;
            base.SetDisplayType(value, UserAction);
            UsePortfolios = false;
            // Each accepted display-type change re-arms the one-shot paint handler, so the height
            // is re-measured after the new display first paints.
            TileControl.Paint += MTIndexPanelUC_Paint;
        }

        #endregion


        /**********************************/
        /*                                */
        /*   PROPERTIES   */
        /*                                */
        /**********************************/

        public string AllSymbols
        {
            // Returns active symbols first, then unused ones, comma-joined; this is the form saved
            // into layouts through LayoutParams.
            get => string.Join(",", _allSymbols);
            set
            {
                // Full reclassification: this setter is the only place that rebuilds
                // _unusedSymbols, while the other setters keep it as it is.
                _allSymbols = new TList<string>(MTUtil.ParseSymbolsToArray(value)); // first collection, what user wants to see on index panel, has combined symbols
                TList<string> activeSymbols = new TList<string>();
                TList<string> customSymbols = new TList<string>();
                TList<string> unusedSymbols = new TList<string>();

                MTIndexSiteSupportedList supportedSites = null;
                if (CurrentStreamer != null)
                {
                    supportedSites = CurrentStreamer?.IndexSiteSupportedList;     // None entered, all will show as custom fields!
                }

                // Index (site) symbols are kept as-is and go to active when the streamer supports
                // them, otherwise to unused. Any other symbol is replaced by its global form when
                // the supported list knows it, otherwise it is kept as-is and also marked custom.
                // With no streamer, supportedSites is null, so every Index symbol lands in unused.
                foreach (string symbol in _allSymbols)
                {
                    if (MTSymbolContract.GetSymbolType(symbol) == SymbolType.Index)             // SITE Symbol, keep only if supported
                    {
                        if (supportedSites?.GetSiteSymbol(symbol) == null)
                            unusedSymbols.Add(symbol);
                        else
                            activeSymbols.Add(symbol);
                        continue;
                    }

                    var globalSymbol = supportedSites?.GetGlobalSymbol(symbol);
                    if (globalSymbol == null)                           // Symbol not recognized by system
                    {
                        customSymbols.Add(symbol);
                        activeSymbols.Add(symbol);
                    }
                    else
                        activeSymbols.Add(globalSymbol);
                }
                _activeSymbols = activeSymbols;
                _customSymbols = customSymbols;
                _unusedSymbols = unusedSymbols;
                // Union puts active entries before unused ones and drops duplicates. For example,
                // input "X,Y,Z" with Y an unsupported Index symbol is stored back as X,Z,Y.
                _allSymbols = new TList<string>(_activeSymbols.Union(_unusedSymbols));
            }
        }

        public string ActiveSymbols // Represents the symbols currently changed, programmatically or rearranged, which the user wants to show on the index panel
        {
            get => string.Join(",", _activeSymbols);

            set
            {
                if (string.IsNullOrWhiteSpace(value)) _activeSymbols.Clear();

                // Same classification as AllSymbols, except that unsupported Index symbols are
                // dropped rather than kept in _unusedSymbols. The existing unused list is carried
                // over into _allSymbols unchanged.
                string[] symbols = MTUtil.ParseSymbolsToArray(value);
                TList<string> activeSymbols = new TList<string>();
                TList<string> customSymbols = new TList<string>();

                MTIndexSiteSupportedList supportedSites = null;
                if (CurrentStreamer != null)
                {
                    supportedSites = CurrentStreamer?.IndexSiteSupportedList;
                }

                foreach (string symbol in symbols)
                {
                    // An Index symbol with no site mapping for the current streamer is left out of
                    // every list here.
                    if (MTSymbolContract.GetSymbolType(symbol) == SymbolType.Index)            // SITE Symbol, keep only if supported
                    {
                        if (supportedSites?.GetSiteSymbol(symbol) != null)
                            activeSymbols.Add(symbol);
                        continue;
                    }

                    var globalSymbol = supportedSites?.GetGlobalSymbol(symbol);
                    if (globalSymbol == null)                           // Symbol not recognized by system
                    {
                        customSymbols.Add(symbol);
                        activeSymbols.Add(symbol);
                    }
                    else
                        activeSymbols.Add(globalSymbol);
                }
                _activeSymbols = activeSymbols;
                _customSymbols = customSymbols;
                // Keeps _allSymbols in step so a layout saved afterwards holds the new active set
                // plus the previously unused symbols.
                _allSymbols = new TList<string>(_activeSymbols.Union(_unusedSymbols));
            }
        }

        /// <summary>
        /// Returns a new List, so callers can modify it without changing the panel's state.
        /// </summary>
        public List<string> ActiveSymbolsList => _activeSymbols.ToList();

        public string IndexSymbols   // EditIndexPanelForm  // INDEXPANEL MANAGER
        {
            // Non-custom active symbols, that is, the system-recognized ones.
            get => string.Join(",", _activeSymbols.Except(_customSymbols));

            set   // add and remove from _activeSymbols, keep _allSymbols current. 
            {
                // The incoming symbols are not converted to global form or checked against site
                // support; they are merged as given. Example: active A,B,C with C custom, value
                // "B,D": the previous index symbols are A,B, A is removed, and the result is
                // B,C,D.
                string[] symbols = MTUtil.ParseSymbolsToArray(value);
                IEnumerable<string> prevIndexSymbols = _activeSymbols.Except(_customSymbols);
                IEnumerable<string> removedSymbols = prevIndexSymbols.Except(symbols);

                // Union appends new symbols after the existing ones and drops duplicates, so the
                // existing order is kept and new entries go last.
                _activeSymbols = new TList<string>(_activeSymbols.Union(symbols).Except(removedSymbols));   // Only the non-custom symbols are updated here
                _allSymbols = new TList<string>(_activeSymbols.Union(_unusedSymbols));
            }
        }

        // INDEXPANELMANAGER
        public string CustomSymbols
        {
            get => string.Join(",", _customSymbols);

            set
            {
                string[] symbols = MTUtil.ParseSymbolsToArray(value);
                // Despite its name, this holds the old custom symbols that are missing from the
                // new value, which are the ones to remove.
                IEnumerable<string> prevCustomSymbols = _customSymbols.Except(symbols);
                // Only symbols not already custom are classified. Example: customs P,Q and value
                // "Q,R": P is removed, R is added, and Q is left alone.
                IEnumerable<string> addedSymbols = symbols.Except(_customSymbols);             // Store as source or global symbol based on conversion

                TList<string> activeSymbols = new TList<string>();
                TList<string> customSymbols = new TList<string>();

                MTIndexSiteSupportedList supportedSites = null;
                if (CurrentStreamer != null)
                {
                    supportedSites = CurrentStreamer?.IndexSiteSupportedList;
                }

                // An added symbol that resolves to a global symbol becomes active but not custom.
                // An added Index symbol without site support is dropped.
                foreach (string symbol in addedSymbols)
                {
                    if (MTSymbolContract.GetSymbolType(symbol) == SymbolType.Index)            // SITE Symbol, keep only if supported
                    {
                        if (supportedSites?.GetSiteSymbol(symbol) != null)
                            activeSymbols.Add(symbol);
                        continue;
                    }

                    var globalSymbol = supportedSites?.GetGlobalSymbol(symbol);
                    if (globalSymbol == null)                           // Symbol not recognized by system
                    {
                        customSymbols.Add(symbol);
                        activeSymbols.Add(symbol);
                    }
                    else
                        activeSymbols.Add(globalSymbol);
                }
                // Custom list = old customs minus removed ones, plus newly unrecognized ones; the
                // active list gets the same removal and gains every newly accepted symbol.
                _customSymbols = new TList<string>(_customSymbols.Except(prevCustomSymbols).Union(customSymbols));
                _activeSymbols = new TList<string>(_activeSymbols.Except(prevCustomSymbols).Union(activeSymbols));
                _allSymbols = new TList<string>(_activeSymbols.Union(_unusedSymbols));
            }
        }


        
        
        public MTIndexPanelLayout LayoutParams
        {
            // Lazily creates the layout object, lets the base fill in its part, and then
            // overwrites streamer, refresh rate and symbols with this panel's live values. The
            // same cached instance is returned each time.
            get
            {
                if (_layoutParams == null) _layoutParams = new MTIndexPanelLayout();
                _layoutParams = GetParams(_layoutParams) as MTIndexPanelLayout;
                _layoutParams.StreamerID = StreamerID;
                _layoutParams.RefreshRate = StreamRefreshInterval;
                _layoutParams.Symbols = AllSymbols;
                return _layoutParams;
            }
            set
            {
                // A null result from SetParams falls back to a fresh layout, so the lines below
                // always have an object to read.
                _layoutParams = SetParams(value) as MTIndexPanelLayout;

                if (_layoutParams == null) _layoutParams = new MTIndexPanelLayout();
                // A refresh rate of 0 means none was stored, so 30 is used before it is passed to
                // UpdateStreamRefreshPeriod.
                if (_layoutParams.RefreshRate == 0) _layoutParams.RefreshRate = 30;
                StreamerID = _layoutParams.StreamerID;
                UpdateStreamRefreshPeriod(_layoutParams.RefreshRate);
                // The AllSymbols setter classifies against CurrentStreamer as it is at this
                // moment, after StreamerID has been assigned above.
                AllSymbols = _layoutParams.Symbols;

                if (MTLogging.Level(10)) Debug.WriteLine($"MTIndexPanelUC.LayoutParams.SET  Symbol={MTParent.StrSymbol}, WinID={MTParent.WinID}, StreamerID={StreamerID}, AllSymbols={AllSymbols}");
            }
        }
        #region TILE  // INDEXPANELMANAGER

        
        /// <summary>
        /// Returns null when there is no tile control or group collection. Otherwise it returns the
        /// symbols in group-then-tile order, which is the on-screen order after the user drags
        /// tiles around.
        /// </summary>
        public string GetTileSymbols()
        {
            if (TileControl == null || TileControl.Groups == null)
                return null;

            List<string> symbols = new List<string>();

            foreach (Group group in TileControl.Groups)
            {
                if (group.Tiles == null)
                    continue;

                foreach (Tile tile in group.Tiles)
                {
                    // Only tiles bound to a QuoteRowManager contribute, so other tiles are
                    // skipped.
                    if (tile.Tag is QuoteRowManager)
                        symbols.Add(((MTSymbol)(tile.Tag as QuoteRowManager).SymbolData).Symbol);
                }
            }

            // Joined with comma and space; TileOrderSave feeds this string straight into the
            // ActiveSymbols setter.
            return string.Join(", ", symbols);
        }

        #endregion TILE
        
        /// <summary>
        /// Adds a Delete entry to the base menu and strips the shortcut-key text from every
        /// top-level menu item.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
            if (menu == null)
            {
                return;     // open on scrollbar, return
            }
            var PasteIndex = menu.Items.IndexOfKey("Paste");
            // A separator and Delete go right after Paste only when Paste is not the first item.
            // For example, Paste at index 3 puts the separator at 4 and Delete at 5.
            if (PasteIndex > 0)
            {
                menu.Items.Insert(PasteIndex + 1, new ToolStripSeparator());
                ToolStripMenuItem deleteMenu = new ToolStripMenuItem() { Text = "Delete", Name = "Delete", Tag = MTShortcuts.Action.Port_Delete };
                deleteMenu.Click += (sender, e) => Delete();
                menu.Items.Insert(PasteIndex + 2, deleteMenu);
            }

            // Only direct ToolStripMenuItem entries are touched; nested submenu items keep their
            // shortcut text.
            foreach (var item in menu.Items)
            {
                if (item is ToolStripMenuItem)
                    (item as ToolStripMenuItem).ShortcutKeyDisplayString = null;        // Hard to find this one, was inconsistent with shortcut keys
            }
        }

        // We are going to allow all commands in Index panel, since user can edit them. Same as Node panel
        public override bool MainPopupItemEnabled(MTShortcuts.Action menuAction, bool HaveSymbols, bool MultipleSymbols, bool IsPortfolioSymbol, List<MTSymbol> selectedSymbols)
        {
            // Enables cut when symbols are selected, copy only for selected non-portfolio symbols,
            // and paste always; every other action is reported disabled.
            switch (menuAction)
            {
                case MTShortcuts.Action.Reserved_EditCut:
                    return HaveSymbols;
                case MTShortcuts.Action.Reserved_EditCopy:
                    return HaveSymbols && !IsPortfolioSymbol;  // Potentially converted to site symobol, and we can't just do that with portfolio symbols, so no copying allowed.
                case MTShortcuts.Action.Reserved_EditPaste:
                    return true;
                case MTShortcuts.Action.Reserved_EditSelectAll:
                    return false;
                default:
                    return false;
            }
        }

        
        //INDEXPANELMANAGER
        public override void RemoveRows(IEnumerable<int> RowIndices)
        {
            // The base removal runs first; the symbols read from Grid.Rows afterwards come from
            // the indices the caller passed in.
            base.RemoveRows(RowIndices);

            MTIndexSiteSupportedList supportedSites = null;
            if (CurrentStreamer != null)
                supportedSites = CurrentStreamer?.IndexSiteSupportedList;
            // Works on a copy of ActiveSymbols, so the setter below does all the reclassification
            // once.
            List<string> symbols = new List<string>(MTUtil.ParseSymbolsToArray(ActiveSymbols));

            if (AllowNonPortEdit)
            {
                foreach (var rowIndex in RowIndices)
                {
                    // The Count > 1 check stops the last remaining symbol from being removed. For
                    // example, removing both rows of a two-symbol panel leaves one symbol.
                    if (Grid.Rows[rowIndex].UserData is QuoteRowManager && symbols.Count > 1)
                    {
                        string symbol = (Grid.Rows[rowIndex].UserData as QuoteRowManager).GridSymbol.Symbol;
                        // Row symbols may be site symbols, while ActiveSymbols holds global forms,
                        // so the symbol is mapped back to global form before it can match an
                        // entry.
                        symbol = supportedSites?.GetGlobalSymbol(symbol) ?? symbol;

                        symbols.Remove(symbol);
                    }
                }

                // Rewriting ActiveSymbols, then repopulating and raising the non-portfolio change
                // event, is the same three-step sequence every drop case below uses.
                ActiveSymbols = string.Join(" ",symbols);
                PopulateRowsAsync(false);
                OnNonPortSymbolsChanged();
            }
        }
        // INDEXPANELMANAGER - THIS IS USED TO ADD SYMBOLS TO THE INDEX PANEL VIA DRAG/DROP FUNCTION
        protected bool CustomGridDropHandler(C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target)
        {

            try
            {
                IDataObject data = e.Data;
                // Drops that start from this same grid skip the switch and fall through to return
                // false, so only symbols from other sources are added.
                if (DDManager.DragSource != gridTarget)
                {
                    switch (DataType)
                    {
                        case "PRIRONOR.TradePositions":
                            {
                                    int targetIndex = target;   // We're adding symbols, not re-sorting, so we don't really need this
                                    List<MTTradePosition> symbols = data.GetData("PRIRONOR.TradePositions") as List<MTTradePosition>;
                                    // A payload that is not a List of MTTradePosition yields false
                                    // and leaves the panel unchanged.
                                    if (symbols == null)
                                        return false;

                                    List<string> ExoticSymbols = symbols.Select(sym => sym.Symbol).ToList();

                                    // The dropped symbols are appended to the current list and the
                                    // combined string is parsed. Distinct removes repeats, so if
                                    // parsing yields A, B, B, C, the result is A, B, C with the
                                    // existing order kept.
                                    ActiveSymbols = string.Join(" ", MTUtil.ParseSymbolsToArray(ActiveSymbols + " " + string.Join(" ", ExoticSymbols)).Distinct());
                                    PopulateRowsAsync(false);
                                    OnNonPortSymbolsChanged();

                                    return true;
                            }

                        case "PRIRONOR.TradeTransactions":
                            {
                                    int targetIndex = target;   // We're adding symbols, not re-sorting, so we don't really need this
                                    List<MTTradeTransaction> symbols = null;
                                    var temp = data.GetData("PRIRONOR.TradeTransactions");

                                    // This payload is expected as a serialized string; any other
                                    // object type leaves symbols null and the drop is rejected.
                                    if (temp is string)
                                        symbols = Serializer.Deserialize<List<MTTradeTransaction>>(temp as string);

                                    if (symbols == null)
                                        return false;

                                   List<string> ExoticSymbols = symbols.Select(sym => sym.Symbol).ToList();

                                    ActiveSymbols = string.Join(" ", MTUtil.ParseSymbolsToArray(ActiveSymbols + " " + string.Join(" ", ExoticSymbols)).Distinct());
                                    PopulateRowsAsync(false);
                                    OnNonPortSymbolsChanged();

                                    return true;
                            }

                        case "PRIRONOR.PortItems":
                            {
                                    int targetIndex = target;   // We're adding symbols, not re-sorting, so we don't really need this
                                    List<PortItem> symbols = null;
                                    var temp = data.GetData("PRIRONOR.PortItems");

                                    // Same string-serialized payload rule as for trade
                                    // transactions.
                                    if (temp is string)
                                        symbols = Serializer.Deserialize<List<PortItem>>(temp as string);

                                    if (symbols == null)
                                        return false;

                                    List<string> ExoticSymbols = symbols.Select(sym => sym.Symbol).ToList();

                                    ActiveSymbols = string.Join(" ", MTUtil.ParseSymbolsToArray(ActiveSymbols + " " + string.Join(" ", ExoticSymbols)).Distinct());
                                    PopulateRowsAsync(false);
                                    OnNonPortSymbolsChanged();

                                    return true;
                            }

                        case "PRIRONOR.MTSymbols":
                            {
                                    int targetIndex = target;   // We're adding symbols, not re-sorting, so we don't really need this
                                    List<MTSymbol> symbols = data.GetData("PRIRONOR.MTSymbols") as List<MTSymbol>;

                                    List<string> ExoticSymbols = symbols.Select(sym => sym.Symbol).ToList();

                                    ActiveSymbols = string.Join(" ", MTUtil.ParseSymbolsToArray(ActiveSymbols + " " + string.Join(" ", ExoticSymbols)).Distinct());
                                    PopulateRowsAsync(false);
                                    OnNonPortSymbolsChanged();

                                    return true;
                            }

                        case "Text":
                            {


                                    List<string> symbols = null;
                                    // Dropped text is trimmed and upper-cased before it is merged
                                    // with the existing symbols.
                                    string ExoticSymbol = (data.GetData("Text") as string).Trim().ToUpperInvariant();

                                    IEnumerable<string> TextSymbols = MTUtil.ParseSymbolsToArray(ActiveSymbols + " " + string.Join(" ", ExoticSymbol)).Distinct();


                                    symbols = new List<string>();
                                    // Blank entries are skipped, and every symbol, existing ones
                                    // included, is passed through ConvertExternalSymbol before
                                    // ActiveSymbols is rewritten.
                                    foreach (string symbol in TextSymbols)
                                    {
                                        if (!string.IsNullOrWhiteSpace(symbol))
                                            symbols.Add(MTUtil.ConvertExternalSymbol(symbol));
                                    }

                                    // Update Index Panel w/ current symbols, and any added symbols)
                                    ActiveSymbols = string.Join(" ", symbols);
                                    PopulateRowsAsync(false);
                                    OnNonPortSymbolsChanged();

                                    return true;
                            }

                        default:
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a drop is shown to the user, and the method then
                // returns false.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }

            return false;
        }
        #region POPULATE
        /// <summary>
        /// Rebuilds the grid's column set from scratch: it disposes all row managers, clears the
        /// grid, and lays out three fixed columns before the view's own columns. It also enables
        /// row population, so it has to run before _populateRows does anything.
        /// </summary>
        private void _populateColumns()
        {
            if (IsDisposed || IsClosed)
                return;

            // Holding CellUpdateLock keeps cell updates out while the columns are torn down and
            // rebuilt.
            lock (Grid.CellUpdateLock)
            {
                Grid.BeginUpdate();
                int colIndex = 0;
                try
                {
                    try
                    {
                        // Existing row managers are disposed because Clear(All) removes the rows
                        // they are bound to.
                        List<QuoteRowManager> qrms = GetAllQRMList(null);
                        LogQRMs(qrms, "DISPOSING - PopulateColumns");
                        DisposeQRMs(qrms);
                        Grid.Clear(ClearFlags.All);
                        Grid.Cols.Count = 1;

                        // Check if Columns aren't loaded to the view object
                        // Ex: Symbol changed from Portfolio>NonPortfolio or View<>blank
                        if (CurrentView.Columns.Count < 1)
                        {
                            // A view with no columns is given the default set first, so the column
                            // count computed below is never based on an empty view.
                            SetDefaultView(CurrentView);    // Load default/current column widths                        
                        }

                        #region COLUMN DEFINITIONS

                        AllColumns.Reset();

                        // Two extra columns are added if the view already lists SYMBOL, otherwise
                        // three. For example, a 5-column view that contains SYMBOL yields 7 grid
                        // columns, and one without it yields 8.
                        int extraCol = CurrentView.Columns.FirstOrDefault(X => X.ID == "SYMBOL") != null ? 2 : 3;
                        Grid.Cols.Count = CurrentView.Columns.Count + extraCol;  // We're going to always have the SYMBOL column & DEFAULTSORT and port column if needed


                        // 2) Now setup columns to display
                        Grid.Rows.Count = 1;
                        // Columns 0 to 2 (symbol, group ID, default sort) are fixed. The last two
                        // are hidden and carry only ordering data.
                        Grid.Cols.Fixed = 3;
                        Grid.Rows.Fixed = 1;

                        if (Grid.Cols.Count != CurrentView.Columns.Count + extraCol)
                        {
                            throw new ApplicationException("Unable to create the columns needed for Portfolio View");
                        }

                        colSymbol = null;

                        ResetCellImages();

                        // Display Symbol and Image Column in column 1
                        colSymbol = Grid.Cols[0];
                        ConfigureColumn(colSymbol, new ColParams("SYMBOL", 20, true));
                        colSymbol.AllowResizing = false;
                        colSymbol.AllowSorting = true;
                        CellStyle cs = colSymbol.StyleNew;
                        cs.TextAlign = TextAlignEnum.LeftCenter;
                        cs.ImageAlign = ImageAlignEnum.RightCenter;

                        // Hidden integer column for the group number written by _populateRows.
                        colGroupID = Grid.Cols[1];
                        colGroupID.Visible = false;
                        colGroupID.Name = "GROUPID";
                        colGroupID.DataType = typeof(int);

                        // Setup Default Sort Column
                        colDefSort = Grid.Cols[2];
                        // Rows are ordered by this hidden ascending column, which _populateRows
                        // fills in steps of SORT_COUNTER_INC.
                        colDefSort.Sort = SortFlags.Ascending;
                        colDefSort.Visible = false;
                        colDefSort.Name = "DEFAULTSORT";
                        colDefSort.DataType = typeof(long);

                        // Drag operations are limited to columns up to the symbol column.
                        DDManager.MaxDragColumn = colSymbol.Index;

                        #endregion

                        colPortPT = null;

                        UpdateTickImages();         // Needed for new columns
                        UpdateDisplayFormats();     // Set Decimals/Fractions/Textalign based on user settings

                        // _populateRows returns immediately until this flag is set here.
                        CanPopulateRows = true;

                        // The tree column is assigned under the shared C1 lock only when that lock
                        // is enabled and the code is not running in the designer.
                        bool useC1Lock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
                        if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
                        try
                        {
                            Grid.Tree.Column = colSymbol.Index;
                        }
                        finally
                        {
                            if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
                        }
                    }
                    catch (InvalidOperationException ioex)
                    {
                        MTErrorObj mtex = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ioex);
                        MTError.AddError(mtex);
                    }
                    catch (Exception ex)
                    {
                        string Notes = $@"colIndex={colIndex}, Grid.Cols.Count={Grid.Cols.Count}";

                        MTErrorObj mtex = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex, Notes);
                        MTError.AddError(mtex);
                    }

                }
                finally
                {
                    Grid.EndUpdate();
                }
            }
        }

        // INDEXPANELMANAGER
        private void _populateRows(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
        {
            #region INDEX PANEL Preliminity Set Up

            // Returns without touching the grid until columns exist and while the parent window is
            // missing, closed or disposed.
            if (!CanPopulateRows || colSymbol == null || MTParent == null || MTParent.IsClosed || MTParent.IsDisposed)
                return;

            // A null ActiveSymbols is treated as empty, which leaves only the header row.
            string[] symbols = MTUtil.ParseSymbolsToArray(ActiveSymbols ?? "");
            #endregion

            lock (Grid.CellUpdateLock)
            {
                if (MTLogging.Level(10)) Debug.WriteLine($"MTIndexPanelUC - POPULATE started. Symbol={MTParent.StrSymbol}, WinID={MTParent.WinID}, AllSymbols={AllSymbols}");
                base.SuspendLayout();
                Grid.BeginUpdate();

                #region Release Current Rows (generates QRM list)
                Dictionary<string, QuoteRowManager> qrms = null;
                try
                {
                    // Null out all streamed symbols first to prevent dispose issues when switching contexts
                    GetAllQRMs(out qrms, true);

                    // Needed objects will be re-created when adding rows so we can cleanup & recreate all for simplicity

                    if (qrms == null)
                        qrms = new Dictionary<string, QuoteRowManager>();

                    // Every old manager is unbound from its row before the rows are discarded, so
                    // none keeps pointing at a removed row.
                    foreach (KeyValuePair<string, QuoteRowManager> kv in qrms)       // Break connection in how we'll be adding/sorting/updating rows
                        kv.Value.Row = null;

                    // Keeps only the fixed header row; all data rows are rebuilt below.
                    Grid.Rows.Count = 1;

                    #endregion



                    #region POPULATE ROWS

                    // A new subtotal position is applied before rows are added, and the grid
                    // glyphs are reset to match it.
                    if (newSubtotalPosition != null)
                    {
                        Grid.SubtotalPosition = newSubtotalPosition.Value;
                        MTRibbonForm.ResetGridGlyphs(Grid);
                    }

                    int sortColumnIndex = colDefSort.Index;
                    int groupIdColumnIndex = colGroupID.Index;
                    int symbolColumnIndex = colSymbol.Index;
                    // DEFAULT SORT:  Do not fudge sortNum! Needed for reordering by drag/drop, tile and util methods assume sortNum increments by incValue
                    long sortNum = SORT_COUNTER_INC;                 // Use this to print the rows in proper order;
                    int groupID = GROUP_COUNTER_INC;
                    int rowsInGroup = 1;
                    int groupStartRow = 1;
                    int indexInGroup = 0;

                    // Here is where the rows in the data list param and rows in the grid are made connection
                    var currentList = new List<PortItem>();

                    Row newRow = null;
                    MTSymbolContract sym = new MTSymbolContract();
                    PortItem portItem = null;

                    MTIndexSiteSupportedList supportedSites = null;
                    if (CurrentStreamer != null)
                        supportedSites = CurrentStreamer?.IndexSiteSupportedList;

                    foreach (string symbol in symbols)
                    {
                        if (MTParent.IsClosed)
                            return;

                        // The symbol is classified with the same Index-type test the property
                        // setters use.
                        sym.SetSystemSymbol(symbol);

                        // Index symbols are shown under their site symbol for the current
                        // streamer.
                        if( sym.SymbolType == SymbolType.Index)
                        {
                            string siteSymbol = supportedSites?.GetSiteSymbol(symbol);
                            if (siteSymbol == null)
                            {
                                // Index symbols without a site mapping get no row and are left out
                                // of CurrentSymbolList, although they stay in ActiveSymbols.
                                continue;
                            }

                            portItem = new PortItem(siteSymbol);
                        }
                        else
                            portItem = new PortItem(symbol);

                        // currentList records, in display order, only the symbols that actually
                        // received a row.
                        currentList.Add(portItem);

                        bool isSymbolRow = false;

                        #region ROW PROCESSING

                        try
                        {
                            // Add row and Observer class
                            newRow = Grid.Rows.Add();
                            // Build Max Symbol row
                            newRow[symbolColumnIndex] = portItem.Symbol;
                            // Needed to sort by Sort Order
                            newRow[sortColumnIndex] = sortNum;
                            newRow[groupIdColumnIndex] = groupID;
                            rowsInGroup++;

                            QuoteRowManager qrmPortItem = GetQRM(qrms, newRow, portItem);
                            newRow.UserData = qrmPortItem;   // Create observer

                            // Display CompanyName in rows with zero volume (ie no description row), overwrite row description with instrument name
                            if (!IsSymbolRow(newRow) && !string.IsNullOrWhiteSpace(qrmPortItem.SymbolData.CompanyName))
                            {
                                // Column 0 is the symbol column, so the instrument name replaces
                                // the symbol text on rows that are not symbol rows.
                                newRow[0] = qrmPortItem.SymbolData.CompanyName;
                            }
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj mtex = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
                            MTError.AddError(mtex);
                        }

                        // Rows get sort keys 1000, 2000, 3000 and so on in ActiveSymbols order;
                        // the ascending default-sort column turns this into the displayed order.
                        sortNum += SORT_COUNTER_INC;        // Reset sort column

                        if (isSymbolRow)
                        {
                            groupID += GROUP_COUNTER_INC;
                            indexInGroup = 0;
                            groupStartRow = rowsInGroup;
                        }
                        else
                        {
                            indexInGroup++;
                        }
                        #endregion
                    }
                    #endregion

                    #region SUBTOTAL

                    // Create top row based on Subtotal Position
                    Row row;
                    // The subtotal node goes in as row 1, just below the header, when subtotals
                    // sit above the data; otherwise it is appended after the last data row.
                    if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
                    {
                        row = Grid.Rows.InsertNode(1, 0).Row;
                    }
                    else
                    {
                        row = Grid.Rows.AddNode(0).Row;
                    }

                    #endregion
                    #region Sort Current List

                    // Publishes the rows actually built, excluding skipped Index symbols.
                    CurrentSymbolList = currentList;        // CurrentSymbolList = TileColumnEditForm.CurrentList

                    #endregion
                    UpdateRowAsync(false);
                    UpdateRow(null, false, false);

                    #region Set Sort Column
                    // The base's sort setup runs first. A named view sort column then gets its
                    // glyph, using only the ascending and descending bits of that column's sort
                    // flags.
                    SetSortColumn.Invoke(false);
                    if (!string.IsNullOrWhiteSpace(CurrentView.SortColumn))
                    {
                        Column c = Grid.Cols[CurrentView.SortColumn];
                        if (c != null)
                        {
                            int idx = c.Index;  // Simplified
                            Grid.ShowSortAt(Grid.Cols[idx].Sort & (SortFlags.Ascending | SortFlags.Descending), idx);
                        }
                    }
                    #endregion


                    // Streaming is subscribed only after all rows and their managers exist.
                    QuotesActive = true;
                    StreamSubscribe(false);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex, "MTIndexPanelUC.POPULATE2");
                }
                finally
                {
                    try
                    {
                        // The managers collected at the start are disposed in the finally block. A
                        // return inside the loop when the parent closes also passes through here,
                        // so EndUpdate and ResumeLayout still run.
                        LogQRMs(qrms, "DISPOSING");
                        DisposeQRMs(qrms);
                        Grid.EndUpdate();
                        base.ResumeLayout();

                        if (MTLogging.Level(10)) Debug.WriteLine("MTIndexPanelUC - POPULATE ENDED");
                    }
                    catch (Exception ex1)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex1, "MTIndexPanelUC.POPULATE3");
                    }
                }
            }
        }
        #endregion POPULATE

        /// <summary>
        /// Saves the tile order in the base, then reads the tiles back in screen order into
        /// ActiveSymbols and raises the change event, so the saved order carries into the next
        /// populate.
        /// </summary>
        public override void TileOrderSave()
        {
            base.TileOrderSave();
            ActiveSymbols = GetTileSymbols();
            OnNonPortSymbolsChanged();
        }

        /// <summary>
        /// Two delayed height checks run at 100 ms and 300 ms. Tile sizes may still be settling
        /// when the first one runs, and the second catches a late layout.
        /// </summary>
        protected override void OnTilePopulateCompleted()
        {
            base.OnTilePopulateCompleted();

            // Delay one of the checks on construction, don't want to change the height during the container's layout 
            MTDelayedAction.DelayedAction(100, CheckNeededHeight, "IndexPanel.Post-_populateRows CheckNeededHeight", null, GetSyncContext);
            MTDelayedAction.DelayedAction(300, CheckNeededHeight, "IndexPanel.Post-_populateRows CheckNeededHeight", null, GetSyncContext);
        }
        #region Sizing - INDEXPANELMANAGER
        int _lastWidth = 0;
        /// <summary>
        /// A resize only triggers a height check when the new width differs from _lastWidth.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (Width != _lastWidth)
            {
                CheckNeededHeight();
            }
        }

        /// <summary>
        /// Raises NeededSizeChanged only when the computed height actually changes, so repeated
        /// checks without a layout change stay quiet.
        /// </summary>
        protected void CheckNeededHeight()  //MTIndexPanelUC
        {
            int newHeight = GetNeededHeight();
            if (NeededHeight != newHeight)
            {
                NeededHeight = newHeight;
                OnNeededSizeChanged();
            }
        }

        // INDEXPANELMANAGER
        public int GetNeededHeight()
        {
            // Measures the first tile of the first group; with no tiles, the result is MIN_Height.
            int height = MIN_Height;

            if (TileControl != null && TileControl.Groups.Count > 0 && TileControl.Groups[0].Tiles.Count > 0)
            {
                // For example, a 40-pixel tile with 4 pixels of top and bottom surface padding
                // gives 48.
                height = Math.Max(MIN_Height, TileControl.Groups[0].Tiles[0].Height + TileControl.SurfacePadding.Top + TileControl.SurfacePadding.Bottom);
                // A first tile at a negative X means the strip is scrolled, so a scrollbar is
                // showing. Otherwise the scrollbar is expected when the last tile runs past the
                // right edge. For example, a right edge of 820 in an 800-wide panel turns 48 into
                // 63.
                if (TileControl.Groups[0].Tiles[0].GetTileLocation().X < 0)
                    height += SCROLLBAR_Height;
                else
                {
                    // else if the last tile extends past the right edge, add scrollbar height.  
                    Tile lastTile = TileControl.Groups[0].Tiles[TileControl.Groups[0].Tiles.Count - 1];
                    int lastTileRight = lastTile.GetTileLocation().X + lastTile.Width;
                    if (lastTileRight > Width)
                        height += SCROLLBAR_Height;
                }
            }
            return height;
        }

        /// <summary>
        /// Hidden from the designer and not serialized, because the value is computed at run time
        /// by CheckNeededHeight.
        /// </summary>
        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int NeededHeight
        {
            get; protected set;
        } = MIN_Height;
        /// <summary>
        /// Raised by OnNeededSizeChanged after NeededHeight has been updated, so handlers can read
        /// the new height from the sender.
        /// </summary>
        public event EventHandler NeededSizeChanged;
        protected void OnNeededSizeChanged()
        {
            NeededSizeChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
