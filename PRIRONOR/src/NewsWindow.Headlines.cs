/*
 * Builds and maintains the two grids of the news window: a symbol list on the left and a headline
 * grid whose rows are drawn on demand from the stored news. _populateSymbols fills the symbol grid
 * from the user's portfolio and window symbols, and SelectSymbol moves the selection within it.
 * Populate chooses between the per-symbol layout and the plain headline layout, and
 * PopulateHeadlineColumns rebuilds the headline columns. Headline rows are not filled with data:
 * OwnerDrawCell maps each row through DisplayedNewsIndex to a stored news page and draws it.
 * Filtering runs on a background thread, caches its results in LastFilterResult, and posts every
 * grid update back through UIPost.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1SplitContainer;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR
{
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        private void _populateSymbols()
        {
            // KillFilter is checked here as well as in the filter thread, so one flag stops both
            // symbol loading and filtering.
            if (this.KillFilter)
                return;
            if (base.IsClosed || base.IsDisposed || this.colSymbol == null)
                return;
            try
            {
                System.Collections.Generic.List<PRIRONOR.StoredData.SymbolData> symbolList = PRIRONOR.MTSettings.CurrentApp.SDATA.GetSymbolList(true);
                PRIRONOR.Shared.MTSymbolContract contract = new PRIRONOR.Shared.MTSymbolContract();
                // A symbol is listed if it appears in any portfolio or in any window. Union also
                // drops duplicates.
                string[] allUserSymbols = PRIRONOR.MTSettings.GetAllPortfolioSymbols().Union<string>(PRIRONOR.MTSettings.GetAllWinSymbols()).ToArray<string>();
                // The list is sorted by DisplaySymbol. SelectSymbol depends on this order: it
                // stops at the first row whose symbol sorts after the one it is looking for.
                System.Collections.Generic.List<PRIRONOR.StoredData.SymbolData> visible = (from sym in symbolList
                                                                                     where allUserSymbols.Contains(sym.Symbol)
                                                                                     orderby sym.DisplaySymbol
                                                                                     select sym).ToList<PRIRONOR.StoredData.SymbolData>();
                // Index symbols are kept only if the news store names them. The ones it does not
                // name are collected here and then removed from the visible list.
                List<string> indexList = (from sym in visible
                                          where PRIRONOR.Shared.MTSymbolContract.GetSymbolType(sym.Symbol) == Shared.SymbolType.Index
                                          select sym.Symbol).ToList<string>();
                string[] storedIndexSymbols = PRIRONOR.MTSettings.CurrentApp.SNEWS.GetIndexSymbols().ToArray();
                indexList.RemoveAll(sym => storedIndexSymbols.Contains(sym));
                visible.RemoveAll(sym => indexList.Contains(sym.Symbol));
                this.colSymbol.Width = 100;
                int colSymbolIndex = this.colSymbol.Index;
                this.SymbolGrid.BeginUpdate();
                // Inactive symbols are greyed by fading the fixed-row fore colour halfway toward
                // the fixed-row back colour.
                Color color = this.SymbolGrid.Styles.Fixed.GetForeColor().Fade(this.SymbolGrid.Styles.Fixed.GetBackColor(), 0.5);
                // The "Disabled" style is added once and reused after that. On later runs it is
                // cleared and rebuilt from _symStyle, so a changed colour scheme is picked up.
                if (this._disabledStyle == null)
                {
                    this._disabledStyle = this.SymbolGrid.Styles.Add("Disabled");
                }
                else
                {
                    this._disabledStyle.Clear();
                }
                this._disabledStyle.MergeWith(this._symStyle);
                this._disabledStyle.ForeColor = color;
                try
                {
                    this.SymbolGrid.Rows.Count = 0;
                    Row row = null;
                    // INACTIVE_SYMBOL_AGE is subtracted from a tick count. A symbol whose last
                    // quote is older than this cutoff gets the disabled style but is still listed.
                    long inactiveAge = DateTime.UtcNow.Ticks - PRIRONOR.MTSettings.INACTIVE_SYMBOL_AGE;
                    foreach (SymbolData sym2 in visible)
                    {
                        row = this.SymbolGrid.Rows.Add();
                        row[colSymbolIndex] = sym2.DisplaySymbol;
                        // The SymbolData object is stored on the row. Later code uses this
                        // UserData to identify the symbol of a row.
                        row.UserData = sym2;
                        if (sym2.QuoteDate.Ticks < inactiveAge)
                        {
                            CellRange range = this.SymbolGrid.GetCellRange(row.Index, this.colSymbol.Index, row.Index, this.colSymbol.Index);
                            range.Style = this._disabledStyle;
                        }
                    }
                    // The bulb update and the column resize run inside BeginUpdate/EndUpdate, so
                    // the grid repaints once after all rows are added.
                    NewsBulbTimerCallback(null);
                    this.ResizeSymbolGrid();
                }
                finally
                {
                    this.SymbolGrid.EndUpdate();
                }
                // Selection order: the current symbol first, then StrSymbol unless it is one of
                // the placeholder values, otherwise the first data row. SelectSymbol may insert a
                // row, which is why the grid is resized again afterwards.
                if (this.CurrentSymbol != null)
                    this.SelectSymbol(this.CurrentSymbol.Symbol, false);
                else if (!string.IsNullOrWhiteSpace(this.StrSymbol) && this.StrSymbol != "*ALL*" && this.StrSymbol != "**NA-PERSYMBOLNEWS**" && this.StrSymbol != "**NA**")
                    SelectSymbol(this.StrSymbol, false);
                else if (visible.Count > 0)
                {
                    // Setting Row alone may not activate the row, so OnItemActivate is called
                    // explicitly to load headlines for the first symbol.
                    this.SymbolGrid.Row = this.SymbolGrid.Rows.Fixed;
                    OnItemActivate(this.SymbolGrid, EventArgs.Empty);
                }
                this.ResizeSymbolGrid();
            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, exc, null);
            }
        }

        private void ResizeSymbolGrid()
        {
            try
            {
                if (this.colSymbol == null)
                    return;
                if (this.IsDisposed || this.IsClosed)
                    return;
                // Room for a news bulb image is added to the auto-sized width. This assumes
                // NewsBulbs holds at least one image.
                int w = NewsBulbs.Images[0].Width;
                this.SymbolGrid.AutoSizeCol((int)this.colSymbol.Index, 1 + w);
                int temp = 0;
                // temp is the grid's width outside the scrollable area: borders, scrollbar and
                // fixed columns. When colSymbol is itself a fixed column, its width is subtracted
                // so it is not counted twice. Example: grid 150, scrollable area 120, scrollable
                // column 100 gives temp 30 and a panel width of 130.
                if (this.colSymbol.Index >= this.SymbolGrid.Cols.Fixed)
                    temp = this.SymbolGrid.Width - this.SymbolGrid.ScrollableRectangle.Width;
                else
                {
                    temp = (this.SymbolGrid.Width - this.colSymbol.Width) - this.SymbolGrid.ScrollableRectangle.Width;
                }
                this.c1SplitterPanelSymbols.Width = this.colSymbol.Width + temp;
            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc, null);
            }
        }

        private void SelectSymbol(string value, bool doPartial = false)
        {
            try
            {
                if (this.IsClosed || this.IsDisposed || this.colSymbol == null)
                    return;
                // Placeholder values and "SymbolLink" values are never searched for or inserted as
                // rows.
                if (string.IsNullOrWhiteSpace(value) || this.SymbolGrid.Rows == null || value.StartsWith("SymbolLink") || value == "**NA**" || value == "*ALL*" || value == "**NA-PERSYMBOLNEWS**")
                    return;
                int CurrentRow = this.SymbolGrid.Row;
                int closestInsert = -1;
                int searchStart = 0;
                // In partial mode, if the current row already matches the prefix, the search
                // starts on the next row. Typing the same prefix again then steps to the next
                // match. The search does not wrap back to the top.
                if (doPartial && CurrentRow >= this.SymbolGrid.Rows.Fixed && CurrentRow < this.SymbolGrid.Rows.Count)
                {
                    Row checkRow = this.SymbolGrid.Rows[CurrentRow];
                    if ((checkRow.UserData as MTSymbol).Symbol.StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        searchStart = CurrentRow + 1;
                }
                for (int i = searchStart; i < this.SymbolGrid.Rows.Count; i++)
                {
                    Row row = this.SymbolGrid.Rows[i];
                    // Rows whose UserData is not an MTSymbol are skipped, including fixed rows,
                    // because the search starts at index 0.
                    if (!(row.UserData is PRIRONOR.MTSymbol))
                        continue;
                    if ((row.UserData as MTSymbol).Symbol == value || (doPartial && (row.UserData as MTSymbol).Symbol.StartsWith(value, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // If the matched row is already the current row, changing Row does not
                        // move the selection. OnItemActivate is then called directly so the row is
                        // still activated.
                        this.SymbolGrid.Row = (int)row.Index;
                        if (CurrentRow == (int)row.Index)
                            OnItemActivate(this.SymbolGrid, EventArgs.Empty);
                        return;
                    }
                    // The rows are sorted, so once a symbol sorts after the value, no later row
                    // can match. closestInsert keeps the last row that sorted before the value.
                    if ((row.UserData as MTSymbol).Symbol.CompareTo(value) > 0)
                    {
                        break;
                    }
                    closestInsert = (int)row.Index;
                }
                //Not found, if not partial insert 
                if (!doPartial && this.colSymbol != null && this.colSymbol.Index >= 0 && this.colSymbol.Index < this.SymbolGrid.Cols.Count)
                {
                    Row newRow = this.SymbolGrid.Rows.Insert((int)closestInsert + 1);
                    newRow[this.colSymbol.Index] = value;
                    newRow.UserData = new MTSymbol(value);
                    this.SymbolGrid.Row = (int)newRow.Index;
                    if (CurrentRow == (int)newRow.Index)
                        OnItemActivate(this.SymbolGrid, EventArgs.Empty);
                }

            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, exc, null);
            }


        }

        protected void Populate()
        {
            if (this.IsClosed || this.IsDisposed)
                return;
            try
            {
                if (this.PerSymbolView)
                {
                    // The top visible symbol row is saved before the rebuild. It is restored in a
                    // posted callback, so the restore runs after the grid has been refilled.
                    int SymbolsTopRow = SymbolGrid.TopRow;
                    this.PopulateSymbolColumns();
                    this.PopulateHeadlineColumns();
                    this.PopulateSymbols();
                    UIPost(new SendOrPostCallback((a) =>
                    {
                        try
                        {
                            if (this.IsClosed || this.IsDisposed)
                                return;
                            // The saved value is only reapplied if it points at a data row, never
                            // a fixed row.
                            if (SymbolsTopRow >= SymbolGrid.Rows.Fixed)
                                SymbolGrid.TopRow = SymbolsTopRow;
                        }
                        catch (Exception exc)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, exc, null);
                        }
                    }));
                }
                else
                {
                    this.PopulateHeadlineColumns();
                    this.PopulateHeadlines();
                }
            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc, null);
            }
        }

        private void PopulateHeadlineColumns()
        {
            // CellUpdateLock is held during the rebuild so that no other thread updates cells
            // while columns are cleared and recreated.
            lock (this.HeadlineGrid.CellUpdateLock)
            {
                this.HeadlineGrid.BeginUpdate();
                try
                {
                    this.HeadlineGrid.Clear(ClearFlags.All);
                    CurrentView.Validate(this.allColumns, MTColumnListType.News, false);
                    // Each missing column is inserted at position 0. If all three are missing, the
                    // order becomes NEWSAGE, READ, RECEIVED, with NEWSAGE first.
                    if (!CurrentView.Columns.Exists(X => X.ID == "RECEIVED"))
                    {
                        CurrentView.Columns.Insert(0, new ColParams("RECEIVED", 22, true));
                    }
                    if (!CurrentView.Columns.Exists(X => X.ID == "READ"))
                    {
                        CurrentView.Columns.Insert(0, new ColParams("READ", 22, true));
                    }
                    if (!CurrentView.Columns.Exists(X => X.ID == "NEWSAGE"))
                    {
                        CurrentView.Columns.Insert(0, new ColParams("NEWSAGE", 7, true));
                    }
                    // READ and NEWSAGE are forced visible at fixed widths every time, whatever the
                    // saved view says.
                    ColParams ReadCOL = CurrentView.Columns.First(X => X.ID == "READ");
                    ReadCOL.Width = 22;
                    ReadCOL.Visible = true;
                    ColParams AgeCol = CurrentView.Columns.First(X => X.ID == "NEWSAGE");
                    AgeCol.Width = 7;
                    AgeCol.Visible = true;
                    // allColumns is reset and the view validated again. This brings the column
                    // list back in line after the inserts above.
                    this.allColumns.Reset();
                    CurrentView.Validate(this.allColumns, this.allColumns.ListType, false);
                    this.HeadlineGrid.Cols.Count = CurrentView.Columns.Count;
                    this.HeadlineGrid.Rows.Count = 1;
                    // The headline grid has exactly one fixed header row and no fixed columns. The
                    // row-to-news arithmetic below depends on Rows.Fixed being 1.
                    this.HeadlineGrid.Cols.Fixed = 0;
                    this.HeadlineGrid.Rows.Fixed = 1;
                    for (int i = 0; i < CurrentView.Columns.Count; i++)
                    {
                        this.ConfigureColumn(this.HeadlineGrid.Cols[i], CurrentView.Columns[i]);
                        // Hidden columns are flagged as having no instance. This lets allColumns
                        // tell which IDs actually appear on screen.
                        if (!CurrentView.Columns[i].Visible)
                        {
                            allColumns[CurrentView.Columns[i].ID].InstanceExists = false;
                        }
                    }

                    UpdateDisplayFormats();

                    // RECEIVED is the default sort column. READ and NEWSAGE show only an image or
                    // colour, and their width cannot be changed.
                    colDefSort = this.HeadlineGrid.Cols["RECEIVED"];
                    colHeadlineRead = this.HeadlineGrid.Cols["READ"];
                    colHeadlineRead.ImageAndText = false;
                    colHeadlineRead.AllowResizing = false;
                    Column colAge = this.HeadlineGrid.Cols["NEWSAGE"];
                    colAge.ImageAndText = false;
                    colAge.AllowResizing = false;
                    // The symbols column is hidden in per-symbol view, because the symbol grid
                    // already shows the symbol.
                    ColParams SymbolColP = CurrentView.Columns.FirstOrDefault(X => X.ID == "SYMBOLS");
                    if (SymbolColP != null)
                    {
                        SymbolColP.Visible = !this.PerSymbolView;
                    }
                    // Outside per-symbol view, colSymbol points at the headline grid's SYMBOLS
                    // column. Code that uses colSymbol therefore works against whichever grid is
                    // active.
                    if (!this.PerSymbolView)
                        this.colSymbol = this.HeadlineGrid.Cols["SYMBOLS"];

                }
                finally
                {
                    this.HeadlineGrid.EndUpdate();
                }
            }
        }


        protected void PopulateHeadlines(bool Now = false)
        {
            if (this.IsClosed || this.IsDisposed)
                return;
            // Unless Now is set, the rebuild goes through DelayedActionPopulateHeadlines instead
            // of running straight away.
            if (!Now)
                DelayedActionPopulateHeadlines.ActionDelayedRestart(new Action(_populateHeadlinesInitial));
            else
                _populateHeadlinesInitial();
        }

        private NewsItem GetNewsItem(int gridRowIndex, bool FromGrid = true)
        {
            // With FromGrid, gridRowIndex is a grid row and is mapped to a stored news page.
            // Without it, the value is used directly as the page number; the filter thread calls
            // it this way.
            if (FromGrid && (gridRowIndex < this.HeadlineGrid.Rows.Fixed ||
                gridRowIndex >= this.HeadlineGrid.Rows.Count))
                return null;
            NewsItem ret = null;
            lock (NewsItemLock)
            {
                int newsPage = FromGrid ? GetNewsPageFromRow(gridRowIndex) : gridRowIndex;
                if (newsPage < 0)
                {
                    return null;
                }
                ret = MTSettings.CurrentApp.SNEWS.GetNewsItem(newsPage, false);
            }

            return ret;
        }

        /// <summary>
        /// The newest item is at the top: with 10 items and one fixed row, row 1 gives index 9 and
        /// row 10 gives index 0. Results outside 0..count-1 give -1.
        /// </summary>
        private int GetNewsIndexFromRow(int rowIndex)
        {
            int ret = 0;
            lock (NewsItemLock)
            {
                ret = this.newsItemCount - rowIndex - this.HeadlineGrid.Rows.Fixed + 1;
                if (ret < 0 || ret > this.newsItemCount - 1)
                {
                    return -1;
                }
            }

            return ret;
        }

        /// <summary>
        /// The position is computed the same way as in GetNewsIndexFromRow. It is then looked up in
        /// DisplayedNewsIndex, the filtered list of stored page numbers, to get the page itself.
        /// </summary>
        private int GetNewsPageFromRow(int rowIndex)
        {
            if (this.newsIndex == null)
                return -1;
            int ret = 0;
            lock (NewsItemLock)
            {
                ret = this.newsItemCount - rowIndex - this.HeadlineGrid.Rows.Fixed + 1;
                if (ret < 0 || ret > this.newsItemCount - 1 || ret >= DisplayedNewsIndex.Length)
                {
                    return -1;
                }
            }
            try
            {
                // The array is read outside NewsItemLock. A failed read is logged and reported as
                // -1, like the other no-item results.
                return DisplayedNewsIndex[ret];
            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc, null);
                return -1;
            }
        }

        /// <summary>
        /// This reverses GetNewsIndexFromRow when Rows.Fixed is 1. Example: 10 items, index 9 gives
        /// row 1. Rows outside the data rows give -1.
        /// </summary>
        private int GetRowFromNewsIndex(int nIndex)
        {
            int ret = 0;
            lock (NewsItemLock)
            {
                ret = this.newsItemCount - nIndex + this.HeadlineGrid.Rows.Fixed - 1;
                if (ret < this.HeadlineGrid.Rows.Fixed || ret > this.HeadlineGrid.Rows.Count - 1)
                {
                    return -1;
                }
            }
            return ret;
        }

        private int GetRowFromNewsPage(int newsPage)
        {
            lock (NewsItemLock)
            {
                // If no filtered list has been set, the unfiltered newsIndex is used in its place.
                if (DisplayedNewsIndex == null)
                    DisplayedNewsIndex = newsIndex;
                if (DisplayedNewsIndex == null)
                    return -1;
                // IndexOf is a linear search. GetRowFromNewsIndex takes NewsItemLock again, which
                // works because the same thread already holds the lock.
                int pos = Array.IndexOf(DisplayedNewsIndex, newsPage);
                if (pos < 0)
                    return -1;
                return GetRowFromNewsIndex(pos);
            }
        }


        protected void OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            // With no items, the first data row shows a message in the HEADLINE column and blank
            // text in every other column.
            if (newsItemCount == 0 && e.Row == this.HeadlineGrid.Rows.Fixed)
            {
                if (this.HeadlineGrid.Cols[e.Col].Name == "HEADLINE")
                {
                    if (this.CurrentSymbol == null)
                        e.Text = "No news Available";
                    else
                        e.Text = "No news for " + this.CurrentSymbol.Symbol;
                }
                else
                {
                    e.Text = "";
                }
                return;
            }
            NewsItem ni = null;
            // The item for the last drawn row is cached. All cells of a row are drawn in turn, so
            // this avoids fetching the same item from the store once per column.
            if (e.Row != lastDrawRow || LastDrawNewsItem == null)
            {
                LastDrawNewsItem = GetNewsItem(e.Row);
                lastDrawRow = e.Row;
            }
            ni = LastDrawNewsItem;
            if (ni == null)
                return;
            switch (this.HeadlineGrid.Cols[e.Col].Name)
            {
                case "HEADLINE":
                    e.Text = ni.Title;
                    break;
                case "SYMBOLS":
                    e.Text = ni.SymbolsDisplay;
                    break;
                case "READ":
                    e.Image = ni.IsRead ? this.CheckedImage : null;
                    break;
                case "SOURCE":
                    e.Text = ni.Source;
                    break;
                case "TIMESTAMP":
                    // Times are stored in UTC and converted to local time. They are formatted with
                    // the DisplayFormat of each column in allColumns.
                    e.Text = this.TimeConvert.UTCToLocal(ni.TimeStamp, ref this.TimeConvertIndex).ToString(this.allColumns["TIMESTAMP"].DisplayFormat);
                    break;
                case "RECEIVED":
                    e.Text = this.TimeConvert.UTCToLocal(ni.Fetched, ref this.TimeConvertIndex).ToString(this.allColumns["RECEIVED"].DisplayFormat);
                    break;
                case "NEWSAGE":
                    // The age cell is colour only. Hot items win; otherwise items fetched within
                    // the last 30 seconds, within 5 minutes, or older each get their own style.
                    if ((ni.Flags & NewsFlags.Hot) > 0)
                        e.Style = ageStyleHot;
                    else if (ni.Fetched > DateTime.UtcNow.AddSeconds(-30))
                        e.Style = ageStyleNow;
                    else if (ni.Fetched > DateTime.UtcNow.AddMinutes(-5))
                        e.Style = ageStyleRecent;
                    else e.Style = ageStyleOther;
                    e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);
                    break;
                default:
                    break;
            }

        }


        private void HeadlineGrid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            try
            {
                // Row 0 is the header, so it gets default drawing without a lookup.
                if (e.Row == 0)
                {
                    e.DrawCell();
                    return;
                }
                this.OwnerDrawCell(sender, e);
                e.DrawCell();
            }
            catch (Exception exc)
            {
                // The row and column are written into the log message, so a failed cell can be
                // traced.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("NewsWindow - HeadlineGrid_OwnerDrawCell(e.Row={1}, e.Col={2} ) ERROR: {0}", exc.Message, e.Row, e.Col), null, exc, "OwnerDraw");
            }
        }

        private void RunNewsFilterOnIndex(int[] index)
        {
            // Only one filter pass runs at a time. A call made while a pass is running only sets
            // NeedToFilterAgain. The running pass sees the flag, stops, and in its finally block
            // schedules a full repopulate.
            lock (IsFilteringLock)
            {
                this.NeedToFilterAgain = this.IsFiltering;
                if (this.IsFiltering)
                    return;
                IsFiltering = true;
            }

            lock (this.CurrentFilterLock)
            {
                // The filter button is set to show progress before the worker thread starts.
                SetFilterButton(false, 2);
                Thread t1 = new Thread(() => _RunNewsFilterOnIndex(index));
                t1.Start();
            }
        }

        private void _RunNewsFilterOnIndex(int[] index)
        {
            try
            {
                //Store current filter to local vars so filter is faster
                if (index == null)
                    index = new int[0];
                // The filter works on its own copy of the index, so the caller's array can change
                // without affecting this run.
                int[] tempIndex = index.ToArray();
                List<Tuple<int, int>> source_CodeToCheck = null;
                List<Tuple<int, int>> headline_CodeToCheck = null;
                List<Tuple<int, int>> symbols_CodeToCheck = null;

                string sourceText = null;
                string headlineText = null;
                string symbols = null;
                bool IsSame;
                NewsFilter tempFilter;
                // The filter settings are copied under the lock, so the loop works on one
                // consistent set. A text stays null when its toggle is off. In per-symbol view the
                // symbol text is blanked, because the chosen symbol already limits the news.
                lock (CurrentFilterLock)
                {
                    tempFilter = CurrentFilter;
                    sourceText = CurrentFilter.Filter_SourceOn ? tempFilter.Filter_SourceText : null;
                    headlineText = CurrentFilter.Filter_HeadlineOn ? tempFilter.Filter_HeadlineText : null;
                    symbols = CurrentFilter.Filter_SymbolOn ? tempFilter.Filter_SymbolText : null;
                    if (PerSymbolView)
                        symbols = "";
                    // IsSame means the filter has not changed since the last completed pass. In
                    // that case cached per-item results can be reused and no progress is shown.
                    IsSame = LastFilter.IsSame(tempFilter);
                }

                bool ErrorOccured = false;
                try
                {
                    // These calls fill the *_CodeToCheck lists that the per-item checks below
                    // reuse; each check runs only if its list came back non-empty. An
                    // ArgumentException from a malformed expression is caught here.
                    TextExpressionEval.CheckFilter(sourceText, "something", ref source_CodeToCheck, null, @"\W");
                    TextExpressionEval.CheckFilter(headlineText, "something", ref headline_CodeToCheck, null, @"\W");
                    TextExpressionEval.CheckFilter(symbols, "something", ref symbols_CodeToCheck, new char[] { ',', ' ', '|' }, @",|");
                }
                catch (ArgumentException exc)
                {
                    ErrorOccured = true;
                }
                List<int> NewIndex = new List<int>();
                int ButtonPercent = 90;
                bool[] filterResult = new bool[tempIndex.Length];
                bool wasKilled = false;
                int lastIndex = 0;
                // The per-item loop runs only if the source, headline or symbol text is set.
                // Otherwise every item passes (see the else branch).
                if (!(string.IsNullOrEmpty(sourceText) && string.IsNullOrEmpty(headlineText)) || !(string.IsNullOrEmpty(symbols)))
                {
                    try
                    {
                        int i = 0;
                        // Items are walked from the end toward the start, and each match is
                        // inserted at position 0. NewIndex therefore stays in the same order as
                        // the input.
                        for (i = tempIndex.Length - 1; i >= 0; i--)
                        {
                            lastIndex++;
                            // KillFilter ends the pass at once without storing a result. The
                            // finally block still clears IsFiltering.
                            if (this.KillFilter)
                                return;
                            if (this.NeedToFilterAgain)
                            {
                                wasKilled = true;
                                break;
                            }
                            if (!IsSame)
                            {
                                // Progress is posted each time a further tenth of the items has
                                // been checked. Example: 1000 items, i=900 gives 90 <= 90, so the
                                // button shows 10 and the next threshold becomes 80. Each update
                                // also shows the matches found so far.
                                if (i * 100 / tempIndex.Length <= ButtonPercent)
                                {
                                    ButtonPercent -= 10;
                                    //Have to invert
                                    int intv = (100 - (i * 100 / tempIndex.Length));
                                    UIPost(new SendOrPostCallback((a) =>
                                    {
                                        try
                                        {
                                            if (this.IsClosed || this.IsDisposed)
                                                return;
                                            SetFilterButton(false, intv);
                                            if (NewIndex.Count > 0)
                                                _populateHeadlines(NewIndex.ToArray());
                                        }
                                        catch (Exception exc)
                                        {
                                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, exc, null);
                                        }
                                    }));
                                }
                            }
                            bool sourceTest = true;
                            bool headlineTest = true;
                            bool symbolsTest = true;
                            //If already calculated we do not need to do it again
                            bool? res;
                            // When the filter is unchanged and this page already has a cached
                            // result, that result is used for all three tests and the item is not
                            // read.
                            if ((IsSame && (res = LastFilterResult.GetFound(tempIndex[i])).HasValue))
                                symbolsTest = headlineTest = sourceTest = res.Value;
                            else
                            {
                                NewsItem curr = GetNewsItem(tempIndex[i], false);
                                if (source_CodeToCheck != null && source_CodeToCheck.Count > 0)
                                    sourceTest = TextExpressionEval.CheckFilter(sourceText, curr.Source, ref source_CodeToCheck, null, @"\W");
                                if (headline_CodeToCheck != null && headline_CodeToCheck.Count > 0)
                                    headlineTest = TextExpressionEval.CheckFilter(headlineText, curr.Title, ref headline_CodeToCheck, null, @"\W");
                                if (symbols_CodeToCheck != null && symbols_CodeToCheck.Count > 0)
                                {
                                    string symbs = curr.SymbolsStr;
                                    // An item with no symbols fails an active symbol filter.
                                    if (string.IsNullOrEmpty(symbs))
                                        symbolsTest = false;
                                    else
                                        symbolsTest = TextExpressionEval.CheckFilter(symbols, symbs, ref symbols_CodeToCheck, new char[] { ',', ' ', '|' }, @",|");
                                }
                            }
                            if ((symbolsTest && sourceTest && headlineTest))
                            {
                                // NewIndex is locked while it grows, because the posted progress
                                // callbacks read it.
                                lock (NewIndex)
                                {
                                    NewIndex.Insert(0, tempIndex[i]);
                                }
                                filterResult[i] = true;
                            }
                            else
                                filterResult[i] = false;
                        }
                    }
                    catch (ArgumentException exc)
                    {
                        // If evaluating an expression fails, the previous pass's index (or this
                        // index if there is none) is shown unfiltered, with every entry marked as
                        // passing.
                        if (LastFilterResult != null && LastFilterResult.LastIndex != null)
                        {
                            tempIndex = LastFilterResult.LastIndex;
                            filterResult = new bool[tempIndex.Length];
                        }
                        for (int i = 0; i < tempIndex.Length; i++)
                            filterResult[i] = true;
                        NewIndex = tempIndex.ToList();
                    }
                }
                else
                {
                    NewIndex = tempIndex.ToList();
                    for (int i = 0; i < tempIndex.Length; i++)
                        filterResult[i] = true;
                }


                // A pass stopped by NeedToFilterAgain keeps the previous cached result and does
                // not touch the grid.
                if (!wasKilled)
                {

                    lock (CurrentFilterLock)
                    {
                        LastFilter = tempFilter;
                        LastFilterResult.Set(tempIndex, filterResult, NewIndex);
                    }
                    UIPost(new SendOrPostCallback((a) =>
                    {
                        if (this.IsClosed || this.IsDisposed)
                            return;
                        _populateHeadlines(NewIndex.ToArray());
                        FilterChanged();
                        // The filter tab image is updated only when the ribbon is expanded or has
                        // no selected tab.
                        if (!this.Ribbon.Minimized || this.Ribbon.SelectedTab == null)
                            UpdateFilterImage();
                    }));
                }
            }
            catch (Exception exc)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, exc, null);
            }
            finally
            {
                lock (IsFilteringLock) { IsFiltering = false; }

                // The repopulate is posted with Now=true, so a request that came in during this
                // pass runs without the usual delay.
                if (this.NeedToFilterAgain)
                {
                    this.NeedToFilterAgain = false;
                    UIPost(new SendOrPostCallback((a) =>
                        {
                            this.PopulateHeadlines(true);
                        }));
                }
            }
        }



        private void UpdateFilterImage()
        {
            Bitmap b = this.CurrentFilter.Set ? PRIRONOR.Properties.Resources.FilterSmallRed : null;
            // The image is assigned only when the filter's on/off state differs from what the tab
            // shows. This avoids setting the same image again.
            if ((this.ribbonTabFilter.Image == null) != (b == null))
                this.ribbonTabFilter.Image = b;
        }

        protected void _populateHeadlinesInitial()
        {
            if (this.IsClosed || this.IsDisposed)
                return;
            // Passing null lets _populateHeadlines start from its own default index.
            this._populateHeadlines(null);
        }
    }

}
