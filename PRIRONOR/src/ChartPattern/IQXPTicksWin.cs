/*
 * Shows one bounded queue of IQXP tick records in a grid, in reverse buffer order: the first data
 * row holds the highest buffer index. The static AddTick appends to a queue that every window
 * shares, then calls MoreTicks on the window held in Current, which is set when Populate finishes.
 * The DataQueued event on the queue is subscribed in OnLayoutLoaded and dropped in OnFormClosed,
 * and it drives realtime refreshes. Populate only sets the row count; OwnerDrawCell maps each
 * painted row back to a tick, then formats and colours it. Copy, drag and CopyText read the same
 * buffer through the same index arithmetic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;

namespace PRIRONOR.ChartPattern
{
    public class IQXPTicksWin : RawDataWindowBase
    {
        /// <summary>
        /// With a null layout the main constructor skips SetParams and OnLayoutLoaded and only runs
        /// theme handling, so the queue event is not subscribed on this path.
        /// </summary>
        public IQXPTicksWin() : this(null) { }
        /// <summary>
        /// Styles for tick direction, price moves and symbol highlighting. They stay null until
        /// SetColorScheme builds them, and OwnerDrawCell assigns them to cells.
        /// </summary>
        public CellStyle StyleTickU = null;
        public CellStyle StyleTickD = null;
        public CellStyle StyleTickM = null;
        public CellStyle GreenTick = null;
        public CellStyle RedTick = null;
        public CellStyle GreenSym = null;
        public CellStyle RedSym = null;
        public CellStyle WhiteSym = null;

        /// <summary>
        /// A fixed placeholder symbol: the Symbol setter discards assigned values, so the window is
        /// never tied to one instrument.
        /// </summary>
        private MTSymbol _symbol = new MTSymbol("**NA**");
        private TimeFrame timeFrame = null;
        private int MaxRealQuoteIndex = 0;  // MaxRealQuoteIndex is the index of the quote row having last = high or last = low subect to TimeToNow condition, -1 if no row matches the conditions
        private long UTCTimeDiff = 0;
        private long TFSessionStartTime = -1;
        /// <summary>
        /// The default formats come from MTSettings. UpdateDisplayFormats later replaces
        /// PriceFormat and VolFormat with the LAST and VOLUME column formats, and leaves the crypto
        /// formats as they are.
        /// </summary>
        private string PriceFormat = MTSettings.PriceFormat;
        private string VolFormat = MTSettings.QuantityFormat;
        private string PriceCryptoFormat = MTSettings.PriceCryptoFormat;
        private string VolCryptoFormat = MTSettings.QuantityCryptoFormat;
        private int realtimeRecIndex = -1;  // this keeps track of the row number showing the last real-time Quote 
        private MTDelayedAction DelayedActionDataUpdated = null;

        /// <summary>
        /// A static queue shared by every instance, so all open tick windows show the same ticks.
        /// AddTick and ClearTicks lock on this object while they change it.
        /// </summary>
        public static BufferQueue<IQXPInfo> IQXPTicks = new BufferQueue<IQXPInfo>(4000, false);   // 100 - Increased buffer to 4000 - default is 100
        /// <summary>
        /// Counts enqueues since the last ClearTicks. It is not capped by the queue capacity.
        /// </summary>
        public static int TicksAdded = 0;
        /// <summary>
        /// The window that most recently finished Populate. AddTick and ClearTicks call MoreTicks
        /// only on this window; it is null until a Populate completes, and it is cleared on close.
        /// </summary>
        private static IQXPTicksWin Current = null;

        public IQXPTicksWin(MTLayoutBase _layout) : base(_layout)
        {
            // Situation:
            // * AddToBasePopupMenu = true causes the app to access DDManager which is not
            //   yet covered for null reference. DDManager can be made non-null before
            //   this this call but that may cause some other campatibility issues.
            AddToBasePopupMenu = false;
            
            // Rows can be dragged out but not reordered, and DDGetRowData uses the one-argument
            // overload, which builds drag data and not copy data.
            DDManager.AllowRowDragging = true;
            DDManager.AllowRowMove = false;
            DDManager.MaxDragColumn = 0;
            DDGetRowData = GridGetDragData;
            this.Grid.BeforeSelChange += Grid_BeforeSelChange;                       
            // Sets both the grid's default scheme and this window's scheme to the same ID, so
            // later theme handling starts from "Breeze".
            ColorSchemeID = Grid.DEFAULTColorSchemeID = "Breeze";                       
            MTSettings.CurrentIQXPTicksWin = this;
            ExcessRowsDelete = 0;   // we'll never have stale records to delete in a chart

            // The IQXPTicks column list supplies the captions, short names and display formats
            // that ResizeAllColumns and the formatters look up by column name.
            allColumns = new MTColumns(MTColumnListType.IQXPTicks);

            // Data, highlighting and link controls of the base ribbon are hidden. The trace link
            // is also removed from the quick-access toolbar when the base recorded an index for
            // it.
            ribbonTabData.Visible = false;
            ribbonGroupHighlighting.Visible = false;
            ribSymbolLink.Visible = false;
            ribTraceLink.Visible = false;
            if (traceLinkIndex >= 0)
                ribQat.HotItemLinks.RemoveAt(traceLinkIndex);

            // InitSetParamsDone cannot imply DDManager non-null - it is non-null only if the source is this grid.
            if (_layout != null)
            {
                // Applying layout params before InitThemeHandling lets the theme see the restored
                // settings. OnLayoutLoaded runs at once here unless the application is in the
                // middle of a layout reload.
                _layoutParams = SetParams(_layout, true);
                base.InitThemeHandling();
                InitSetParamsDone = true;
                if (!MTSettings.CurrentApp.InLayoutReload)
                    OnLayoutLoaded();
            }

            else 
                base.InitThemeHandling();

            // Clear button is on the Ticks form only:
            ribClear.Visible = true;
            // Clear empties the shared queue, so it affects every window that shows it.
            this.ribClear.Click += RibClear_Click;
        }

        private void RibClear_Click(object sender, EventArgs e)
        {
            ClearTicks();
        }

        #region ColumnSelect

        /// <summary>
        /// The body of the if is empty: DDManager.OnGridBeforeSelChange is called for its own
        /// effect, and its return value changes nothing here.
        /// </summary>
        private void Grid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            if (e.Cancel)
                return;

            // in theory, ! e.Cancel implies DDManager != null - so the condition in the "if" statement is redundant to Cancel only.
            //      The "DDManager != null" only to keep readers of this source code convinced that there is no concern about DDManager.
            if (!e.Cancel && ((DDManager == null) || DDManager.OnGridBeforeSelChange(sender, e)))
            {
            }
        }

        #endregion
        #region Copy/DragDrop

        /// <summary>
        /// Returns true only when drag data was built and placed on the clipboard. With symbolsOnly
        /// the text is one distinct symbol per line; otherwise it is a tab-separated table with a
        /// header line.
        /// </summary>
        public virtual bool Copy(bool symbolsOnly)
        {
            DataObject data = null;

            try
            {
                // Copy = false => DDManager == null => Grid_BeforeSelChange's "(DDManager == null) ||" is still needed
                data = GridGetDragData(Grid, true, symbolsOnly);
                if (data == null)
                    return false;

                // retry 5 times to prevent error
                Clipboard.SetDataObject(data, true, 5, 100);
                return true;
            }
            catch (Exception)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, "The requested Clipboard operation did not succeed");
                // Logs the selected row range and a short stack trace, and then falls through to
                // return false.
                Trace.WriteLine(string.Format("IQXPTicksWin.Copy - ERROR: rows {0}-{1} Stack Trace: \r\n{2}", Grid.Selection.TopRow, Grid.Selection.BottomRow, MiscUtil.GetStackTrace(10)));
            }
            return false;
        }

        private DataObject GridGetDragData(C1.Win.C1FlexGrid.C1FlexGrid grid)
        {
            return GridGetDragData(grid, false, false);
        }

        /// <summary>
        /// Builds a DataObject with a symbol list under the custom "PRIRONOR.MTSymbols" format and,
        /// when there is text, a plain-text copy. It returns null when no selected row maps to a
        /// tick with a symbol other than "N/A".
        /// </summary>
        private DataObject GridGetDragData(C1.Win.C1FlexGrid.C1FlexGrid grid, bool ForCOPY, bool symbolsOnly)
        {
            List<MTSymbol> symbols = new List<MTSymbol>();
            System.Text.StringBuilder copyText = new System.Text.StringBuilder();
            DataObject info = new DataObject();
            bool isEmpty = true;
            List<string> strSymbols;

            // The header line lists every visible column and also SYMBOL when it is hidden. The
            // same column filter is used for each data row below, so header and values line up.
            if (ForCOPY && !symbolsOnly)
            {
                foreach (C1.Win.C1FlexGrid.Column col in Grid.Cols)
                {
                    if (!col.Visible && col.Name != "SYMBOL")
                        continue;

                    copyText.Append(col.Caption);
                    copyText.Append("\t");
                }

                copyText.Append("\r\n");
            }

            strSymbols = new List<string>();
            for (int row = grid.Selection.TopRow; row <= grid.Selection.BottomRow; row++)
            {
                if (!grid.Rows[row].Visible)
                    continue;

                // Grid rows map to buffer indexes in reverse. With 10 ticks and one fixed row,
                // grid row 1 gives index 10-1-1+1 = 9 and grid row 10 gives index 0, while grid
                // row 11 gives -1 and is skipped.
                int i = IQXPTicks.Count - row - Grid.Rows.Fixed + 1;
                if (i < 0)
                    continue;

                IQXPInfo data = IQXPTicks[i];
                if (data.Symbol == "N/A")
                    continue;

                isEmpty = false;
                if (ForCOPY)
                {
                    if (!symbolsOnly)
                    {
                        foreach (Column col in Grid.Cols)
                        {
                            if (!col.Visible && col.Name != "SYMBOL")
                                continue;

                            // Only numeric columns set val; they are written with NiceFormat. Text
                            // columns append directly, and an unlisted column leaves an empty cell
                            // that still gets its tab.
                            double? val = null;

                            switch (col.Name)
                            {
                                case "SYMBOL":
                                    copyText.Append(data.Symbol);
                                    break;

                                case "IQXPTICKDIR":
                                    copyText.Append(data.TickType.ToString());
                                    break;

                                case "TIMESTAMPDT":
                                    copyText.Append(TimeConvert.UTCToLocal(data.Timestamp, ref TimeConvertIndex).ToString(allColumns["TIMESTAMPDT"].DisplayFormat));
                                    break;

                                case "LAST":
                                    val = data.Last;
                                    break;

                                case "CHANGE":
                                    val = data.Change;
                                    break;

                                case "CHANGEPT":
                                    val = data.ChangePT;
                                    break;

                                // 25b - ensures that the Qty fields are in the same format when copied to the clipboard
                                case "LASTVOL":
                                    val = data.LastVol;
                                    break;

                                case "VOLUME":
                                    val = data.TotVolume;
                                    break;

                                case "BID":
                                    val = data.Bid;
                                    break;

                                case "ASK":
                                    val = data.Ask;
                                    break;

                                case "HIGH":
                                    val = data.High;
                                    break;

                                case "LOW":
                                    val = data.Low;
                                    break;
                            }

                            if (val.HasValue)
                                copyText.Append(val.Value.NiceFormat());

                            copyText.Append("\t");
                        }

                        copyText.Append("\r\n");
                    }
                }

                // Rows inside the fixed header area are left out of the symbol list, but they have
                // already cleared isEmpty.
                if (row < Grid.Rows.Fixed)
                    continue;

                strSymbols.Add(data.Symbol);
            }

            if (isEmpty)
                return null;

            // Duplicate symbols are collapsed before the symbol list is built. For a drag or a
            // symbols-only copy, the distinct symbols are also the whole text, one per line.
            strSymbols = strSymbols.Distinct().ToList();
            foreach (string symbol in strSymbols)
            {
                symbols.Add(new MTSymbol(symbol));

                if (!ForCOPY || symbolsOnly)
                {
                    copyText.Append(symbol);
                    copyText.Append("\r\n");
                }
            }

            if (symbols.Count > 0)
                info.SetData("PRIRONOR.MTSymbols", symbols);

            if (copyText.Length > 0)
            {
                // The same text is stored twice, once through SetData with DataFormats.Text and
                // once through SetText as plain ANSI text.
                info.SetData(DataFormats.Text, copyText.ToString());
                info.SetText(copyText.ToString(), TextDataFormat.Text);
            }

            return info;
        }
        #endregion
           
        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            // Removing the handler before adding it means a repeated OnLayoutLoaded still leaves
            // exactly one subscription on the static queue.
            IQXPTicks.DataQueued -= Ticks_DataQueued;            
            IQXPTicks.DataQueued += Ticks_DataQueued;  
            
            // Sends a RealTime change through the base so the grid picks up ticks that were
            // already queued before this window subscribed.
            SymbolData_DataChanged(null, new SymbolDataEventArgs(SymbolDataChangeType.RealTime));
            SetCaptionAsync();
        }

        protected void OnFormClosing(FormClosedEventArgs e)
        {
            // Clears Current without checking which window it holds, whereas OnFormClosed clears
            // it only when it points at this window.
            Current = null;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // The static queue's event would otherwise keep calling into this window after it
            // closes.
            IQXPTicks.DataQueued -= Ticks_DataQueued;
            MTSettings.CurrentIQXPTicksWin = null;
            if (Current == this)
                Current = null;
        }
        #region MainPopupMenu

        /// <summary>
        /// The base uses this text to name the window type.
        /// </summary>
        public override string DisplayType { get { return "Historical Data"; } }

        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            ToolStripMenuItem menuItem = null;

            try
            {
                MTShortcuts shortcuts = MTSettings.KeyboardShortcuts;

                base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

                // add separator
                menu.Items.Add(new ToolStripSeparator());

                #region Copy
                // The Copy and Copy Symbols items appear together unless Copy is excluded. Only
                // Copy carries the action Tag and a keyboard shortcut.
                if ((ExcludeItems == null) || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditCopy))
                {
                    // add Copy menu item
                    menuItem = new ToolStripMenuItem { Text = "Copy", Name = "Copy", Tag = MTShortcuts.Action.Reserved_EditCopy };
                    SetToolStripMenuItemShortcut(menuItem, shortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditCopy));
                    menuItem.Enabled = true;
                    menuItem.Click += (sender, e) => Copy(false);
                    menu.Items.Add(menuItem);

                    menuItem = new ToolStripMenuItem { Text = "Copy Symbols", Name = "CopySymbols" };
                    menuItem.Enabled = true;
                    menuItem.Click += (sender, e) => Copy(true);
                    menu.Items.Add(menuItem);
                }
                #endregion

                #region SelectAll
                if ((ExcludeItems == null) || !ExcludeItems.Contains(MTShortcuts.Action.Reserved_EditSelectAll))
                {
                    // add Select All menu item
                    menuItem = new ToolStripMenuItem { Text = "Select All", Name = "Select All", Tag = MTShortcuts.Action.Reserved_EditSelectAll };
                    SetToolStripMenuItemShortcut(menuItem, shortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
                    menuItem.Enabled = true;
                    menuItem.Click += (sender, e) => SelectAll();
                    menu.Items.Add(menuItem);
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Any failure while building the menu is logged with High severity, and the menu
                // keeps whatever items were added before the error.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Returns true only for Copy and Select All, which it handles. Any other action returns
        /// false so the caller can route it elsewhere.
        /// </summary>
        public virtual bool MenuAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            switch (menuAction)
            {
                case MTShortcuts.Action.Reserved_EditCopy:
                    Copy(false);
                    break;

                case MTShortcuts.Action.Reserved_EditSelectAll:
                    SelectAll();
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Selects every data row. With one fixed row and 51 rows in total, Row becomes 1 and
        /// RowSel becomes 50. The Min and Max calls keep both ends inside the data rows.
        /// </summary>
        public void SelectAll()
        {
            // When there are no data rows the method returns and leaves the selection as it is.
            if (Grid.Rows.Count <= Grid.Rows.Fixed)
                return;

            // Set Row/Col to first cell
            int r = Grid.Rows.Fixed;
            int c = Grid.Rows.Count - 1;

            r = Math.Min(r, Grid.Rows.Count - 1);
            c = Math.Max(c, Grid.Rows.Fixed);
            Grid.Row = r;

            Grid.RowSel = c;
        }
        #endregion

        public override List<MTSymbol> MainActionSymbols { get { return GetSelectedMTSymbols(); } }
        /// <summary>
        /// Walks the selection with the same reverse index mapping as GridGetDragData. It skips
        /// blank symbols and de-duplicates through MTSymbol equality, and an invalid selection
        /// gives an empty list, never null.
        /// </summary>
        public List<MTSymbol> GetSelectedMTSymbols()
        {
            List<MTSymbol> symbols = new List<MTSymbol>();

            if (!Grid.IsSelectionValid)
                return symbols;

            for (int row = Grid.Selection.TopRow; row <= Grid.Selection.BottomRow; row++)
            {
                int i = IQXPTicks.Count - row - Grid.Rows.Fixed + 1;
                if (i < 0)
                    continue;

                IQXPInfo data = IQXPTicks[i];
                if (string.IsNullOrWhiteSpace(data.Symbol))
                    continue;

                symbols.Add(new MTSymbol(data.Symbol));
            }

            return symbols.Distinct().ToList();
        }

        #region SetColorScheme
        /// <summary>
        /// The base scheme is applied first, then the tick styles are added to the grid's style
        /// collection. WhiteSym copies the grid's colours as they stand after the base call.
        /// </summary>
        public override void SetColorScheme(string colorSchemeID)
        {
            base.SetColorScheme(colorSchemeID);

            // construct the grid elements - these colors are not dependent on the other
            StyleTickU = Grid.Styles.Add("StyleTickU");
            StyleTickU.TextAlign = TextAlignEnum.CenterCenter;
            StyleTickU.BackColor = Color.FromArgb(4, 217, 147);
            StyleTickU.ForeColor = Color.Black;

            StyleTickD = Grid.Styles.Add("StyleTickD");
            StyleTickD.TextAlign = TextAlignEnum.CenterCenter;
            StyleTickD.BackColor = Color.FromArgb(255, 107, 45);
            StyleTickD.ForeColor = Color.Black;

            StyleTickM = Grid.Styles.Add("StyleTickM");
            StyleTickM.TextAlign = TextAlignEnum.CenterCenter;

            GreenTick = Grid.Styles.Add("GreenTick");
            GreenTick.BackColor = Color.Lime;
            GreenTick.ForeColor = Color.Black;
            GreenTick.TextAlign = TextAlignEnum.RightCenter;

            RedTick = Grid.Styles.Add("RedTick");
            RedTick.BackColor = Color.Red;
            RedTick.ForeColor = Color.White;
            RedTick.TextAlign = TextAlignEnum.RightCenter;

            GreenSym = Grid.Styles.Add("GreenSym");
            GreenSym.BackColor = Color.Lime;
            GreenSym.ForeColor = Color.Black;
            GreenSym.TextAlign = TextAlignEnum.LeftCenter;

            RedSym = Grid.Styles.Add("RedSym");
            RedSym.BackColor = Color.Red;
            RedSym.ForeColor = Color.White;
            RedSym.TextAlign = TextAlignEnum.LeftCenter;

            WhiteSym = Grid.Styles.Add("WhiteSym");
            WhiteSym.BackColor = Grid.BackColor;
            WhiteSym.ForeColor = Grid.ForeColor;
            WhiteSym.TextAlign = TextAlignEnum.LeftCenter;
        }
        #endregion

        #region Combos, MainPopup
        /// <summary>
        /// Builds a new list on each read. Historical data, paste and delete are kept off this
        /// window's popup menu.
        /// </summary>
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems 
        { 
            get 
            {
                List<MTShortcuts.Action> excludeItems = new List<MTShortcuts.Action>();
 
                excludeItems.Add(MTShortcuts.Action.Global_HistData);       
                excludeItems.Add(MTShortcuts.Action.Reserved_EditPaste);
                excludeItems.Add(MTShortcuts.Action.Reserved_EditDelete);
                return excludeItems;
            }
        }

        public override void _setCaption()
        {
            Text = "IQXP Ticks";
        }
        #endregion
        #region Symbol

        /// <summary>
        /// The setter ignores its value, so any assignment to Symbol leaves the placeholder in
        /// place.
        /// </summary>
        public override MTSymbol Symbol { get { return _symbol; } set { } }

        #endregion

        #region CopyText

        /// <summary>
        /// Builds text for export. The 12 fields are hardcoded in a fixed order, whatever the
        /// grid's columns or their visibility. It returns null when there are no data rows or no
        /// columns, and also as soon as any row in the range maps to a negative index.
        /// </summary>
        protected override string CopyText(string separator, bool onlySelected, bool includeHeaders)
        {
            if (Grid.Rows.Count <= Grid.Rows.Fixed || Grid.Cols.Count == 0)
                return null;

            if (separator == null || separator == "")
                separator = "\t";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Without onlySelected the range covers all data rows in column 0, because only the
            // row bounds are read.
            CellRange range = onlySelected ? Grid.Selection : Grid.GetCellRange(Grid.Rows.Fixed, 0, Grid.Rows.Count - 1, 0);
            int gridRow = -1;

            // Add headers to clipboard
            if (includeHeaders)
            {
                // 25c - Using this simple hardcoded string saves over a second for copying 50K rows.
                sb.AppendFormat("Symbol{0}Dir{0}Timestamp{0}Trade Size{0}Last Price{0}Bid{0}Ask{0}Change{0}Change%{0}Total Volume{0}High{0}Low\r\n", separator);
            }

            // Add grid data to clipboard
            for (int gridIndex = range.TopRow; gridIndex <= range.BottomRow; gridIndex++)
            {
                gridRow = GetFilterRow(gridIndex);
                if (gridRow < 0)
                    return null;

                IQXPInfo data = IQXPTicks[gridRow];

                // Placeholder {0} is the separator between fields. Total volume uses the integer
                // format, and the other numbers use NiceFormat.
                sb.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}", separator,
                    data.Symbol,
                    data.TickType,
                    TimeConvert.UTCToLocal(data.Timestamp, ref TimeConvertIndex).ToString(allColumns["TIMESTAMPDT"].DisplayFormat),
                    data.LastVol.NiceFormat(),
                    data.Last.NiceFormat(),
                    data.Bid.NiceFormat(),
                    data.Ask.NiceFormat(),
                    data.Change.NiceFormat(),
                    data.ChangePT.NiceFormat(),
                    data.TotVolume.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture),
                    data.High.NiceFormat(),
                    data.Low.NiceFormat());

                sb.AppendLine();
            }

            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Paints each cell from the tick at the reverse-mapped index. For negative indexes it
        /// returns false without touching the cell. Crypto symbols get the crypto price and volume
        /// formats throughout.
        /// </summary>
        protected override bool OwnerDrawCell(object sender, C1.Win.C1FlexGrid.OwnerDrawCellEventArgs e)
        {
            BufferQueue<IQXPInfo> Ticks = IQXPTicks;
            int gridRow = IQXPTicks.Count - e.Row - Grid.Rows.Fixed + 1;
            if (gridRow < 0)
                return false;

            IQXPInfo data = Ticks[gridRow];
            bool currencyFound = MTSymbolContract.IsCryptoCurrency(data.Symbol);

            switch (Grid.Cols[e.Col].Name)
            {
                case "SYMBOL":
                    e.Text = data.Symbol;
                    System.Drawing.Color c = e.Style.BackColor;

                    // High is tested first, so a tick whose last equals both high and low is shown
                    // green.
                    if (data.Last == data.High)
                        e.Style = GreenSym;

                    else if (data.Last == data.Low)
                        e.Style = RedSym;

                    else
                    {
                        // WhiteSym is a single shared style. It takes the back colour this cell
                        // had before, so each plain symbol cell keeps its row background.
                        WhiteSym.BackColor = c;
                        WhiteSym.ForeColor = Grid.ForeColor;
                        e.Style = WhiteSym;
                    }

                    break;

                case "IQXPTICKDIR":
                    e.Text = data.TickType.ToString();
                    switch (data.TickType)
                    {
                        case 'U':
                            e.Style = StyleTickU;
                            break;

                        case 'D':
                            e.Style = StyleTickD;
                            break;

                        case 'M':
                            e.Style = StyleTickM;
                            break;
                    }

                    // This column returns false here, while every other handled column reaches the
                    // final return true.
                    return false;

                case "LAST":
                    // Crypto symbols use PriceCryptoFormat. Other symbols use NiceFormat, the same
                    // formatter that CachedNumberWidth measures.
                    if (currencyFound)
                        e.Text = data.Last.ToString(currencyFound ? PriceCryptoFormat : PriceFormat, MiscUtil.AppCulture);
                    else
                        e.Text = data.Last.NiceFormat(null, true);

                    double LastVal = 0;

                    if (data.Change > 0)
                        LastVal = 1;

                    else if (data.Change < 0)
                        LastVal = -1;

                    // The last price is coloured by the sign of Change. At zero change the cell
                    // keeps its existing style.
                    if (data.Change > 0)
                        e.Style = GreenTick;

                    else if (data.Change < 0)
                        e.Style = RedTick;

                    break;

                case "VOLUME":
                    // Both volume columns call FormatCell with zero values, so their styling does
                    // not depend on the tick.
                    e.Text = QuoteColumnManager.MTCDecimalFormat(data.TotVolume, (currencyFound ? VolCryptoFormat : VolFormat), currencyFound, 3);

                    double VolVal = 0;
                    FormatCell(VolVal, e, VolVal);

                    break;

                // 20171115: inserted part from QuoteColumnManager
                case "LASTVOL":
                    e.Text = QuoteColumnManager.MTCDecimalFormat(data.LastVol, (currencyFound ? VolCryptoFormat : VolFormat), currencyFound, 3);

                    double VolLastVal = 0d;
                    FormatCell(VolLastVal, e, VolLastVal);
                    break;

                case "CHANGE":
                    e.Text = data.Change.ToString(currencyFound ? PriceCryptoFormat : PriceFormat, MiscUtil.AppCulture);

                    double changeVal = 0;
                    if (data.Change > 0)
                        changeVal = 1;

                    else if (data.Change < 0)
                        changeVal = -1;

                    // FormatCell receives only the sign of the change as -1, 0 or 1, and 0 as its
                    // last argument.
                    FormatCell(changeVal, e, 0);

                    break;

                case "CHANGEPT":
                    e.Text = data.ChangePT.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture);

                    // The percent column is coloured by the sign of Change, not of ChangePT.
                    double ChgPVal = 0;
                    if (data.Change > 0)
                        ChgPVal = 1;

                    else if (data.Change < 0)
                        ChgPVal = -1;

                    FormatCell(ChgPVal, e, 0);

                    break;

                case "BID":
                    double b = data.Bid.ToDouble();
                    // A zero bid or ask is shown as a blank cell, not as 0.
                    if (b == 0)
                    {
                        e.Text = String.Empty;
                    }
                    else
                    {
                        e.Text = b.ToString(currencyFound ? PriceCryptoFormat : PriceFormat, MiscUtil.AppCulture);
                    }

                    break;

                case "ASK":
                    double a = data.Ask.ToDouble();
                    if (a == 0)
                    {
                        e.Text = String.Empty;
                    }
                    else
                    {
                        e.Text = a.ToString(currencyFound ? PriceCryptoFormat : PriceFormat, MiscUtil.AppCulture);
                    }

                    break;

                case "HIGH":
                    // A zero high or low is also shown blank. Non-zero values use the column's own
                    // display format.
                    if (data.High == 0)
                        e.Text = "";

                    else
                        e.Text = data.High.ToString(allColumns["HIGH"].DisplayFormat);

                    break;

                case "LOW":
                    if (data.Low == 0)
                        e.Text = "";

                    else
                        e.Text = data.Low.ToString(allColumns["LOW"].DisplayFormat, MiscUtil.AppCulture);

                    break;

                case "TIMESTAMPDT":
                    // TimeConvertIndex is passed by reference so the converter can reuse it
                    // between calls.
                    e.Text = TimeConvert.UTCToLocal(data.Timestamp, ref TimeConvertIndex).ToString(allColumns["TIMESTAMPDT"].DisplayFormat);
                    break;
            }

            return true;
        }

        /// <summary>
        /// SYMBOL is forced to the first view column before the base builds grid columns. Setting
        /// Cols.Fixed to 1 afterwards keeps it frozen when the grid scrolls sideways.
        /// </summary>
        protected override void PopulateColumns()
        {
            // make sure SYMBOL is the first column
            if (CurrentView.Columns[0].ID != "SYMBOL")
            {
                // Removing every SYMBOL entry first stops a duplicate when it sat at another
                // position.
                CurrentView.Columns.RemoveAll(X => X.ID == "SYMBOL");
                CurrentView.Columns.Insert(0, new ColParams("SYMBOL", 80, true));
            }

            base.PopulateColumns();
            Grid.Cols.Fixed = 1;
        }

        #region Populate
        /// <summary>
        /// The grid is virtual: no cell data is loaded here. Under the cell update lock the row
        /// count is set to the fixed rows plus the queue count, and OwnerDrawCell supplies the
        /// contents when rows are painted.
        /// </summary>
        protected override void Populate()
        {
            try
            {
                if (Symbol == null)
                    return;

                FormWaitCursor = true;
                lock (Grid.CellUpdateLock)
                {
                    #region prepareforpopulation
                    realtimeRecIndex = -1;     // no current realtime records in the updater queue
                    // The newest buffer index is the highest index, Count - 1, and with an empty
                    // queue it is -1.
                    MaxRealQuoteIndex = IQXPTicks.Count - 1;
                    ResetVScroll();
                    Grid.Rows.Count = Grid.Rows.Fixed + FilteredCount;
                    RestoreHiddenRows();
                    #endregion
                }

                // size columns based on the header intiially (for empty caches where data windows will be blank)
                ResizeAllColumns();
                UpdateScrollBar(updateMax: true);
            }

            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
            }
            finally
            {
                FormWaitCursor = false;

                // Current is set even when population failed, so from then on AddTick calls
                // MoreTicks on this window.
                Current = this;
            }
        }
        #endregion //Populate()

        #region ResizeAllColumns

        /// <summary>
        /// Scans every tick for each visible numeric column, so the cost grows with column count
        /// times queue size. MoreTicks therefore throttles how often it runs. The dictionaries make
        /// each distinct string or value be measured only once per call.
        /// </summary>
        protected override void ResizeAllColumns()
        {
            // this would run out of memory on 1.5 million quotes with its prior format
            var CachedStr = new Dictionary<string, float>();
            var CachedDec = new Dictionary<double, float>();

            // 25e - tweak to prevent last column size = with width of scrollable area
            Grid.ExtendLastCol = true;
            Grid.ScrollBars = ScrollBars.Horizontal;

            // Extra space beside the symbol text in the SYMBOL column.
            float headImg = 11.0f;

            // get expected width without accounting for resize
            float[] twidths = new float[Grid.Cols.Count];
            int widthCount = 0;
            for (int col = 0; col < Grid.Cols.Count; ++col)
            {
                if (!Grid.Cols[col].Visible)
                    continue;

                float cwidth = 0;
                // Every visible column counts toward sharing the slack except SYMBOL and
                // IQXPTICKDIR, which take it back out. A visible column with no case here gets a
                // natural width of 0 plus its share.
                widthCount++;
                switch (Grid.Cols[col].Name)
                {
                    case "SYMBOL":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedTextWidth(IQXPTicks[i].Symbol, ref CachedStr));
                        widthCount--;
                        twidths[col] = cwidth + headImg;
                        break;

                    case "IQXPTICKDIR":
                        twidths[col] = "WW".Measure2(Grid.Font).Width;
                        widthCount--;
                        break;

                    case "LAST":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].Last, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "VOLUME":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].TotVolume, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "LASTVOL":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].LastVol, ref CachedDec));
                        twidths[col] = cwidth + 8;
                        break;

                    case "CHANGE":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].Change, ref CachedDec));
                        twidths[col] = cwidth + 4;
                        break;

                    case "CHANGEPT":
                        // we will always display to 2 decimal places
                        twidths[col] = "000.00".Measure2(Grid.Font).Width + 6;
                        break;

                    case "BID":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].Bid, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "ASK":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].Ask, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "HIGH":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].High, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "LOW":
                        for (int i = 0; i < IQXPTicks.Count; ++i)
                            cwidth = Math.Max(cwidth, CachedNumberWidth(IQXPTicks[i].Low, ref CachedDec));
                        twidths[col] = cwidth + 6;
                        break;

                    case "TIMESTAMPDT":
                        // The current time, formatted, stands in for every timestamp because the
                        // display format fixes the width.
                        twidths[col] = DateTime.Now.ToString(allColumns["TIMESTAMPDT"].DisplayFormat).Measure2(Grid.Font).Width + 6;
                        break;

                    default:
                        break;
                }
            }

            // take the resize factor into account
            float sumOfWidths = 0f;
            for (int width = 0; width < twidths.Length; ++width)
                sumOfWidths += twidths[width];

            int twidth = Grid.ClientRectangle.Width;
            twidth -= 18; // Minus space for vertical scrollbar

            // Spare width is shared out equally, but never below 2 pixels. With a 600-pixel client
            // area, 582 usable after the scrollbar, natural widths summing to 400 and 7
            // stretchable columns, each gets 26 extra. When widthCount is 0 the share is 0.
            float slwidth = widthCount == 0 ? 0 : Math.Max(2f, (twidth - sumOfWidths) / widthCount);

            // SYMBOL and IQXPTICKDIR keep exactly their natural width, and every other column gets
            // its natural width plus the shared slack.
            for (int col = 0; col < Grid.Cols.Count; ++col)
                if (Grid.Cols[col].Name != "IQXPTICKDIR" && Grid.Cols[col].Name != "SYMBOL")
                    Grid.Cols[col].Width = Convert.ToInt32(twidths[col] + slwidth);

                else
                    Grid.Cols[col].Width = Convert.ToInt32(twidths[col]);

            // determine optimal column headers
            for (int col = 0; col < Grid.Cols.Count; ++col)
            {
                // Each header in row 0 shows the longest name that fits with a 4-pixel margin:
                // full name, then short name, then shortest name.
                MTColumn column = allColumns[Grid.Cols[col].Name];
                if ((column.FullName.Measure2(Grid.Font).Width + 4) < Grid.Cols[col].Width)
                    Grid[0, col] = column.FullName;

                else if ((column.ShortName.Measure2(Grid.Font).Width + 4) < Grid.Cols[col].Width)
                    Grid[0, col] = column.ShortName;

                else
                    Grid[0, col] = column.ShortestName;
            }
        }

        /// <summary>
        /// Returns the cached width when S was already measured in this resize pass. Otherwise it
        /// measures S once with the grid font and stores the result.
        /// </summary>
        private float CachedTextWidth(string S, ref Dictionary<string, float> CachedStr)
        {
            float W;
            if (CachedStr.TryGetValue(S, out W))
                return W;

            W = S.Measure2(Grid.Font).Width;
            CachedStr[S] = W;
            return W;
        }

        /// <summary>
        /// Measures the number as NiceFormat with the same arguments that the LAST column uses when
        /// painting, so measured and painted text match.
        /// </summary>
        private float CachedNumberWidth(double Dec, ref Dictionary<double, float> CachedDec)
        {
            float W;
            if (CachedDec.TryGetValue(Dec, out W))
                return W;

            W = Dec.NiceFormat(null, true).Measure2(Grid.Font).Width;
            CachedDec[Dec] = W;
            return W;
        }

        /// <summary>
        /// Repaints only the first data row, and only when the view is scrolled to the top. Errors
        /// are logged unless the window is already closed.
        /// </summary>
        private void InvalidateTopRow() // optimize resize in case there are > 50 quotes 
        {
            try
            {
                if (Grid.TopRow <= Grid.Rows.Fixed)
                    Grid.Invalidate(Grid.Rows.Fixed, 0, Grid.Rows.Fixed, Grid.Cols.Count - 1);
            }

            catch (Exception e) // disposed object possible if closing
            {
                if (!IsClosed)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                }
            }
        }
        #endregion
        /// <summary>
        /// Always true: the data source is the static queue, which always exists.
        /// </summary>
        protected override bool DataSourceExists { get { return true; } }
        #region UI update and Filtering

        /// <summary>
        /// Filtered and unfiltered counts are both the full queue count, so the base never hides
        /// ticks through filtering.
        /// </summary>
        protected override int FilteredCount { get { return IQXPTicks.Count; } }  // needs to be IQXPTicks.Count so that Filter doesn't remove older ticks...
        protected override int UnfilteredCount { get { return IQXPTicks.Count; } }
        /// <summary>
        /// With 100 ticks and 90 grid rows this gives 9. When the grid has more rows than ticks,
        /// the result is clamped to 1.
        /// </summary>
        protected override int FilterUpdate(SymbolDataChangeType ChangeTypeBeingProcessed) { return Math.Max(1, UnfilteredCount - Grid.Rows.Count - 1); }
        protected override int GetFilterRow(int gridRow)
        {
            //This can result in an exception for empty chart throwing away rest of populate leaving some data windows blank
            if (Grid == null || Grid.Rows == null)
                return -1;

            // The mapping is its own inverse: with one fixed row, index = Count - row and row =
            // Count - index, which is why GetGridRow uses the same formula.
            return IQXPTicks.Count - gridRow - Grid.Rows.Fixed + 1;
        }

        protected override int GetGridRow(int filterRow)
        {
            if (Grid == null || Grid.Rows == null)
                return -1;

            return IQXPTicks.Count - filterRow - Grid.Rows.Fixed + 1;
        }
        #endregion//UI update and Filtering

        protected override void UpdateDisplayFormats()
        {
            base.UpdateDisplayFormats();

            // After the base update, the non-crypto price and volume formats follow the LAST and
            // VOLUME columns. The VOLUME column manager's MaxNumDigits is reset to null.
            PriceFormat = allColumns["LAST"].DisplayFormat;
            VolFormat = allColumns["VOLUME"].DisplayFormat;
            ((Grid.Cols["VOLUME"] as Column).UserData as QuoteColumnManager).MaxNumDigits = null;
        }
        #region alerts&highlight

        /// <summary>
        /// Empties the shared queue for every window and resets TicksAdded under the queue lock,
        /// then repopulates this window so its row count drops to zero.
        /// </summary>
        public void ClearTicks()
        {
            lock (IQXPTicks)
            {
                IQXPTicks.Clear();
                TicksAdded = 0;
            }

            // 20190415: need to set Populate() as MoreTicks won't get called if the queue is empty already.
            if (Current != null)
                Current.MoreTicks();

            Populate();
        }

        /// <summary>
        /// Callable without an instance. The enqueue and the counter change together under the
        /// queue lock, and the UI nudge happens after the lock is released.
        /// </summary>
        public static void AddTick(IQXPInfo Tick)
        {
            lock (IQXPTicks)
            {
                IQXPTicks.Enqueue(Tick); 
                TicksAdded++;
            }

            if (Current != null)
                Current.MoreTicks();
        }

        /// <summary>
        /// Any DataQueued event from the queue becomes a RealTime data change for this window,
        /// whatever the event arguments carry.
        /// </summary>
        private void Ticks_DataQueued(object sender, DataQueuedEventArgs e)
        {
            SymbolData_DataChanged(null, new SymbolDataEventArgs(SymbolDataChangeType.RealTime));
        }

        /// <summary>
        /// Throttles column resizing. A resize runs at 2, 10, 50, 100, 200, 500 and 1000 incoming
        /// ticks and then at each multiple of 3000. The counter is first raised to at least the
        /// queue size, so a window opened on 750 buffered ticks skips the earlier thresholds.
        /// ClearTicks does not reset it.
        /// </summary>
        private void MoreTicks()
        {
            TicksIncoming++;
            TicksIncoming = Math.Max(TicksIncoming, IQXPTicks.Count);

            // The resize is handed to UIPost, not run inline in the caller's context.
            if ((TicksIncoming % 3000) == 0)
                UIPost(_ => { ResizeAllColumns(); }, null);

            else
                switch (TicksIncoming)
                {
                    case 2:
                    case 10:
                    case 50:
                    case 100:
                    case 200:
                    case 500:
                    case 1000:
                        UIPost(_ => { ResizeAllColumns(); }, null);
                        break;
                }
        }

        // 20190415: throttle back the number of resizes...
        private int TicksIncoming = 0;

        /// <summary>
        /// Sets up the grid, ribbon and theme inside matching BeginInit/EndInit and
        /// SuspendLayout/ResumeLayout pairs. This setup leaves the grid with no fixed rows and
        /// hooks the Resize handler below.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)Grid).BeginInit();
            ((ISupportInitialize)Ribbon).BeginInit();
            ((ISupportInitialize)ThemeController).BeginInit();
            SuspendLayout();
            // 
            // Grid
            // 
            Grid.ExtendLastCol = true;
            Grid.Rows.Count = 0;
            Grid.Rows.DefaultSize = 19;
            Grid.Rows.Fixed = 0;
            Grid.ShowThemedHeaders = ShowThemedHeadersEnum.Columns;
            Grid.StyleInfo = null;
            ThemeController.SetTheme(Grid, "(default)");
            // 
            // Ribbon items
            // 
            ribFilterBlockSize.CanBeAddedToQat = false;
            ribHighlightBlockSize.CanBeAddedToQat = false;
            ribHighlightHiOptions.CanBeAddedToQat = false;
            ribHighlightHi_BidAskIntaday.CanBeAddedToQat = false;
            ThemeController.SetTheme(Ribbon, "(default)");
            // 
            // IQXPTicksWin
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(388, 523);
            Name = "IQXPTicksWin";
            ThemeController.SetTheme(this, "(default)");
            Resize += IQXPTicksWin_Resize;
            ((ISupportInitialize)Grid).EndInit();
            ((ISupportInitialize)Ribbon).EndInit();
            ((ISupportInitialize)ThemeController).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The last width that triggered a check. A height-only resize therefore skips the column
        /// pass, since the column widths depend only on the width.
        /// </summary>
        int OldWidth = 0;
        private void IQXPTicksWin_Resize(object sender, EventArgs e)
        {
            if (Width != OldWidth)
                ResizeAllColumns();

            OldWidth = Width;
        }
        #endregion
    }
}
