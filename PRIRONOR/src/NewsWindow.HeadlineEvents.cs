/*
 * Handles the news window's grid events: dragging headlines and columns, activating rows by
 * keyboard or mouse, keeping the window's symbol in step with its link colour group, timer
 * callbacks, lifecycle overrides and saving the layout. Activation runs from Enter or a
 * double-click, through CanActivate, into OnItemActivate. On the symbol grid, activation moves the
 * SNEWS subscription to the new symbol and repopulates the headlines. On the headline grid, it
 * shows the story in the reading pane or in an external browser. URLs of the form "sender::id" are
 * fetched from a streamer, and the request finishes later in OnGotNewsStory_Browser or
 * OnGotNewsStory_External. Timer callbacks return early once the window is closed or disposed, and
 * grid work is posted through UIPost.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using System.Drawing;
using System.Diagnostics;
using PRIRONOR.Shared;
using System.Threading;
using PRIRONOR.Util;
using System.Text;
using PRIRONOR.Config;
using System.Linq;
using PRIRONOR.StoredData;
using System.IO;
using PRIRONOR.Streamer;
using System.Threading.Tasks;
using System.Net;

namespace PRIRONOR
{
    /// <summary>
    /// Window for displaying news
    /// FILTERED news window contains four panels
    /// * Filter Setting panel
    /// * Symbol List Panel
    /// * Headlines List Panel
    /// * WebBrowser Panel (actually the MTWebBrowser)
    /// 
    /// NON-FILTERED news window contains three panels.
    /// It doesn't contain the Symbol List Panel.
    /// The only symbol is the one chosen in the Active Symbol Drop down (CurrentSymbol)
    /// * Filter Setting panel
    /// * Headlines List Panel
    /// * WebBrowser Panel (actually the MTWebBrowser)
    /// 
    /// </summary>
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {

        #region Drag and Drop event handlers

        /// <summary>
        /// Retrieves drag and drop data for the list grid
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        DataObject HeadlineGridGetDragData(C1FlexGrid grid)
        {
            // Symbols from all selected rows go into one list. The text gets one tab-separated
            // line for each row whose SYMBOLS cell holds a string.
            List<MTSymbol> symbols = new List<MTSymbol>();
            StringBuilder sbText = new StringBuilder();
            DataObject doNews = new DataObject();
            bool hasData = false;
            // Both TopRow and BottomRow are included, so a single-row selection runs the loop
            // once.
            for (int row = grid.Selection.TopRow; row <= grid.Selection.BottomRow; row++)
            {
                // A row whose SYMBOLS cell is null or not a string adds neither symbols nor text.
                if (grid.Rows[row]["SYMBOLS"] is string)
                {
                    string[] stringArray = MTUtil.ParseSymbolsToArray((string)grid.Rows[row]["SYMBOLS"]);
                    // hasData is set only when at least one symbol parses. A row whose SYMBOLS
                    // string parses to nothing still adds its text line below.
                    if (stringArray != null && stringArray.Length > 0)
                    {
                        hasData = true;

                        foreach (string symbol in stringArray)
                        {
                            symbols.Add(new MTSymbol(symbol));
                        }
                    }
                    sbText.AppendFormat("{0}\t{1}\t{2}\t{3}", HeadlineGrid.Rows[row]["TIMESTAMP"], HeadlineGrid.Rows[row]["HEADLINE"], HeadlineGrid.Rows[row]["SYMBOLS"], HeadlineGrid.Rows[row]["SOURCE"], HeadlineGrid.Rows[row]["RECEIVED"]);
                    sbText.Append("\r\n");
                }
            }
            // If no selected row gives a symbol, no drag data is returned, even when text lines
            // were built.
            if (!hasData)
            {
                return null;
            }

            // HeadlineGridDropHandler reads this same "PRIRONOR.MTSymbols" key, so a dropped
            // headline can select its first symbol.
            if (symbols.Count > 0) doNews.SetData("PRIRONOR.MTSymbols", symbols);
            if (sbText.Length > 0)
            {
                // The text is stored under the "Text" key and also through SetText, so targets
                // that accept only plain text still get it.
                doNews.SetData("Text", sbText.ToString());
                doNews.SetText(sbText.ToString(), TextDataFormat.Text);
            }

            return doNews;
        }

        /// <summary>
        /// Handles the drag and drop for the quote grid - allows re-ordering of columns
        /// </summary>
        /// <param name="gridTarget"></param>
        /// <param name="e"></param>
        /// <param name="DataType"></param>
        /// <param name="target"></param>
        bool HeadlineGridDropHandler(C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target)
        {
            // A drag that starts in this same grid can only reorder or remove columns. Drops from
            // anywhere else are handled in the else branch.
            if (DDManagerHL.DragSource == gridTarget)
            {
                switch (DataType)
                {
                    case "PRIRONOR.QuoteGridColumn":
                        {
                            object o = e.Data.GetData("PRIRONOR.QuoteGridColumn");
                            if (o is QuoteColumnManager cm)
                            {
                                // start is the dragged column's current index. If it is negative,
                                // nothing is moved or removed, but the view is still saved.
                                int start = cm.ParentColumn.Index;
                                if (start >= 0)
                                {
                                    // Dropping the column on the trash can removes it instead of
                                    // moving it.
                                    if (DDManagerHL.TrashCanDropped)
                                    {
                                        RemoveColumn(start);
                                    }
                                    else
                                    {
                                        // target is clamped to the last column. When moving to the
                                        // right it is reduced by one, because removing the source
                                        // column shifts the later ones left. Example: start 2,
                                        // target 5 gives target 4, then Cols[2].Move(4). In an
                                        // 8-column grid, target 9 becomes 7, with no reduction.
                                        if (target > gridTarget.Cols.Count - 1) target = gridTarget.Cols.Count - 1;
                                        else if (start < target) target--;
                                        gridTarget.Cols[start].Move(target);
                                    }
                                }
                                // SaveView runs after either a removal or a move, so the new
                                // column set is kept in the view.
                                SaveView();
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (DataType)
                {
                    case "PRIRONOR.QuoteGridColumn":
                        {
                            object o = e.Data.GetData("PRIRONOR.QuoteGridColumn");
                            // A column dragged from another grid must arrive as an MTColumn. The
                            // result of InsertColumn is returned, and any other payload returns
                            // false.
                            if (o is MTColumn cm)
                            {
                                return InsertColumn(cm, target);
                            }
                        }
                        return false;

                    default:
                        // A drop that starts in this window's own SymbolGrid is accepted without
                        // changing the symbol.
                        if (DDManagerHL.DragSource == SymbolGrid)
                        {
                            return true;
                        }
                        break;


                }
                //Ignore symbol drops if not on our target grid
                List<MTSymbol> list = (List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");
                // For every other source, the first symbol in the MTSymbols payload is selected.
                // The drop returns true even when no symbol list is present.
                if (list != null && list.Count > 0)
                {
                    SelectSymbol(((List<MTSymbol>)list)[0].Symbol, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Capture Enter Key Event - on ENTER key, navigate to selected news item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadlineGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Enter activates. With Alt, Control or Shift held, the key passes
            // through to the grid.
            if (e.KeyCode == Keys.Enter && !e.Alt && !e.Control && !e.Shift)
            {
                if (CanActivate(HeadlineGrid))
                {
                    // Handled and SuppressKeyPress are set so the grid does not also run its own
                    // Enter handling once the row has been activated.
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    OnItemActivate(HeadlineGrid, e);
                }
            }
        }
        #endregion

        #region Scrolling
        private void HeadlineGrid_AfterScroll(object sender, RangeEventArgs e)
        {
            // The scroll panel keeps the system colour while the top visible row index is 0 or 1.
            // It turns red once the grid has scrolled further down, showing that the first rows
            // are out of view.
            if (e.NewRange.TopRow <= 1)
            {
                panelScroll.BackColor = SystemColors.ScrollBar;
            }
            else
            {
                panelScroll.BackColor = Color.Red;
            }
        }
        #endregion

        #region Symbol Link Handling for Realtime Link System

        /// <summary>
        /// 
        /// Realtime Link System Activation handler
        /// Selects the passed symbol in the grid when a realtime symbol link makes a request and current application is subscribed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        override protected void SymbolLinkMgr_SymbolChanged(object sender, SymbolLinkChangedArgs e)
        {
            // The selection runs through UIPost, like the other link and timer paths here that
            // touch the grids. false is passed just as in the other link-driven selections.
            UIPost(
                (state) =>
                {
                    SelectSymbol(e.NewSymbol.Symbol, false);
                }, null
                );

        }
        /// <summary>
        /// /// Realtime Link System - When user changes the Link Color drop down
        /// Changes the Realtime Link System link group for this window and updates it data
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        override protected void SymbolLinkObject_ValueChangedPost(PRIRONOR.Util.MTLinkColor oldValue, PRIRONOR.Util.MTLinkColor newValue)
        {
            try
            {
                // The field is set first, so the GetGroupSymbol call below reads the new colour's
                // group.
                SymbolLinkColor = newValue;

                // Subscribe receives both the old and the new colour, so the handler moves from
                // one group to the other.
                MTSettings.SymbolLinkMgr.Subscribe(oldValue, newValue, SymbolLinkMgr_SymbolChanged);

                //Update the LinkManager and notify all subscribers if the new color does not already have a non-null symbol in it
                //Otherwise if it did have a non-null symbol, the force notify our existing subscribers to change symbol in this window
                MTSymbol newSymbol = MTSettings.SymbolLinkMgr.GetGroupSymbol(SymbolLinkColor);
                // An empty group is seeded with this window's CurrentSymbol. A group that already
                // has a symbol instead makes this window select that symbol.
                if (newSymbol == null) MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, this.CurrentSymbol);
                else
                {
                    UIPost(
                        (state) =>
                        {
                            SelectSymbol(newSymbol.Symbol, false);
                        }, null
                        );
                }
            }
            catch (Exception ee)
            {
                // Failures while switching groups are logged and not rethrown.
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee);
                MTError.AddError(me);
            }
        }

        #endregion

        #region SORT SUPPORT



        /// <summary>
        /// Sorts the list grid by the supplied column
        /// </summary>
        /// <param name="colIndex"></param>
        private void OnSort(int colIndex)
        {
        }

        #endregion

        #region LINK TIMER CALLBACK - used when we don't activate rows and change symbol, we use a timer

        /// <summary>
        ///  Our method to notify any subscribed link group apps (ticks, news, etc) that we have received a new symbol
        /// </summary>
        /// <param name="state"></param>
        private void LinkTimerCallback(object state)
        {
            // Change(-1, -1) disables the timer, so each restart fires the callback once.
            LinkTimer.Change(-1, -1);

            // A callback that arrives after the window has closed, lost its handle or been
            // disposed does nothing.
            if (this.IsClosed || !this.IsHandleCreated || this.IsDisposed) return;
            int row = SymbolGrid.Row;
            // Rows that cannot be linked leave ActiveWindowSymbol unchanged.
            if (!IsLinkableRow(row)) return;
            MTSymbol symbol = SymbolGrid.Rows[row].UserData as MTSymbol;
            // ActiveWindowSymbol is updated even when the link colour is None. Only the group
            // broadcast below is skipped.
            ActiveWindowSymbol = symbol;
            if (SymbolLinkColor == MTLinkColor.None) return;
            // The group update runs on a separate task, and LogExceptions handles any exception
            // that task raises.
            Task.Factory.StartNew(() =>
            {
                MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, symbol);
            }).LogExceptions();
        }

        #endregion

        #region MOUSE EVENT HANDLING

        private void HeadlineGrid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-click activates when the reading pane is off, or when the user chose
            // double-click viewing with the pane on.
            if (DoubleClickToViewHeadline || !ReadingPaneOn)
            {
                // Only the left button activates, and only when CanActivate accepts the clicked
                // location.
                if (e.Button == MouseButtons.Left && CanActivate(HeadlineGrid, e.Location)) { OnItemActivate(HeadlineGrid, e); }
            }


        }
        #endregion

        #region COLUMN SORT

        private void HeadlineGrid_BeforeSort(object sender, SortColEventArgs e)
        {
            // Cancel and Handled stop the grid's built-in sort, leaving the ordering to OnSort.
            e.Cancel = true;
            e.Handled = true;
            OnSort(e.Col);



        }
        private void HeadlineGrid_AfterSort(object sender, SortColEventArgs e)
        {

            // The view keeps the sort column's name and only the Ascending and Descending bits of
            // its Sort flags. With no sort column it stores null and 0.
            _currentView.SortColumn = HeadlineGrid.SortColumn != null ? HeadlineGrid.SortColumn.Name : null;
            _currentView.SortOrder = HeadlineGrid.SortColumn != null ? HeadlineGrid.SortColumn.Sort & (SortFlags.Ascending | SortFlags.Descending) : 0;
            if (MTLogging.Level(1))
                Trace.WriteLine($"AFTER SORT {e.Col}, {e.Order} | {_currentView.SortColumn}, {_currentView.SortOrder} ");
        }

        /// <summary>
        /// Here:
        /// 1.) We track and prevent columns being sized too small
        /// 2.) We reset the value of the "Extend last column to grid width" if a column changes size intentionally.
        ///     As long as all columns fit within the grid, I want them to stretch to fill the grid's width.
        ///     As soon as there are more columns than the grid can display, I want to keep the columns fixed width and not stretch any of them.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadlineGrid_AfterResizeColumn(object sender, RowColEventArgs e)
        {
            try
            {
                // A column resize ends a mouse gesture, so the InMouseDown flag is cleared here.
                this.InMouseDown = false;

                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine(String.Format("BaseGrid.AfterResizeColumn {0}", e.Col), "~INF~");
                // A visible column dragged narrower than MIN_COL_WIDTH is snapped back to that
                // width. Hidden columns are left as they are.
                if (HeadlineGrid.Cols[e.Col].Width < MTSettings.MIN_COL_WIDTH && HeadlineGrid.Cols[e.Col].Visible) HeadlineGrid.Cols[e.Col].Width = MTSettings.MIN_COL_WIDTH;
                // The grid is refit around the changed column, then the view is saved with the
                // final width, then the header text is updated to match that width.
                ResizeHeadlineGrid(e.Col);
                SaveView();
                UpdateColumnText(HeadlineGrid.Cols[e.Col]);

            }
            catch (Exception eee)
            {
                MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, eee);
                MTError.AddError(me);
            }

        }

        #endregion

        #region Color Handling

        private void Grid_ColorSchemeChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // The cached _newsBulbs are discarded, so images built for the previous colour scheme
            // are not kept.
            _newsBulbs = null;
        }



        #endregion

        #region NEWS BULB TIMER
        /// <summary>
        /// Schedules a delayed refresh of the news bulb images on the symbol rows
        /// </summary>
        /// <param name="state"></param>
        public void NewsBulbTimerCallback(Object state)
        {
            if (this.IsClosed || !this.IsHandleCreated || this.IsDisposed) return;
            // The row scan runs inside the delayed action. It checks IsClosed again there, because
            // the window can close between scheduling and execution.
            DelayedActionNewsBulbUpdate.ActionDelayedRestart(() =>
            {
                if (IsClosed) return;
                // Nothing is scanned when the row collection is missing or has fewer rows than the
                // fixed count.
                if (SymbolGrid.Rows == null || SymbolGrid.Rows.Count < SymbolGrid.Rows.Fixed) return;
                foreach (Row row in SymbolGrid.Rows)
                {
                    // Group nodes, fixed header rows and rows without an MTSymbol are skipped.
                    // Only real symbol rows get their bulb image redrawn.
                    if (!row.IsNode && row.Index >= SymbolGrid.Rows.Fixed && row.UserData is MTSymbol)
                    {
                        UpdateRowImage(row);
                    }
                }
                if (MTLogging.Level(20)) Trace.WriteLine($"NewsWindow ({StoredID}) - NEWS BULBS Updated");

            }, false);


        }

        public void NewsAgeTimerCallback(Object state)
        {
            if (this.IsClosed || !this.IsHandleCreated || this.IsDisposed) return;
            // Invalidate makes the headline grid repaint, so any age-dependent drawing is
            // refreshed. Errors are logged inside the posted action, and the outer action is None.
            base.UIPost((o) =>
            {
                try
                {
                    if (IsClosed || IsDisposed) return;
                    HeadlineGrid.Invalidate();
                }
                catch (Exception ee)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee);
                }
            }, null, MTErrorObj.Actions.None);
        }
        #endregion

        #region LIFECYCLE Before/Load//After
        protected override void OnHandleCreated(EventArgs e)
        {
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"NewsWindow - HANDLE CREATED StoredID={StoredID}, WinID={WinID}");
            base.OnHandleCreated(e);
        }

        /// <summary>
        ///   Handling grid activation events
        /// </summary>
        public event EventHandler ItemActivate;
        protected virtual void OnItemActivate(C1FlexGrid grid, EventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot turn it null.
            EventHandler handler = ItemActivate;
            if (handler != null)
            {
                handler(grid, e);
            }

            // ItemActivate subscribers are raised for both grids before the grid-specific handling
            // below.
            if (grid == SymbolGrid)
            {
                // Symbol grid activation does anything only in the per-symbol view.
                if (!PerSymbolView) return;
                try
                {

                    // RegWinManager is notified before the selection is validated, so even an
                    // invalid selection sends the notification.
                    RegWinManager.WindowSymbolChanged(this);
                    if (!grid.Selection.IsValid || grid.Row < grid.Rows.Fixed) return;
                    Row row = grid.Rows[grid.Row];
                    if (row.IsNode || row.UserData == null || !(row.UserData is MTSymbol)) return;
                    MTSymbol symbol = row.UserData as MTSymbol;
                    // On a symbol change, the old SNEWS subscription is dropped. The new symbol is
                    // marked read, subscribed to, its bulb redrawn and its news requested, and
                    // _keepcurrentAsReadTTL is set four seconds ahead.
                    if (CurrentSymbol != symbol) // symbol changed 
                    {
                        if (CurrentSymbol != null) MTSettings.CurrentApp.SNEWS.Unsubscribe(CurrentSymbol.Symbol, SNEWS_NewsChanged);
                        if (symbol != null)
                        {
                            MTSettings.CurrentApp.SNEWS.SetSymbolAsRead(symbol.Symbol);
                            MTSettings.CurrentApp.SNEWS.Subscribe(symbol.Symbol, SNEWS_NewsChanged);
                            UpdateRowImage(row);
                            MTSettings.RequestSymbolNews(symbol.Symbol);
                            _keepcurrentAsReadTTL = DateTime.UtcNow.AddSeconds(4);
                        }
                    }
                    // Headlines are also repopulated when the headline grid holds only fixed rows,
                    // so reselecting the same symbol while its list is empty tries again.
                    if (CurrentSymbol != symbol || HeadlineGrid.Rows.Count <= HeadlineGrid.Rows.Fixed)
                    {
                        // CurrentSymbol stores a clone rather than the row's own MTSymbol object.
                        CurrentSymbol = symbol.Clone();
                        ActiveWindowSymbol = CurrentSymbol;
                        PopulateHeadlines(false);
                    }
                }
                catch (Exception eee)
                {
                    MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, eee);
                    MTError.AddError(me);
                }
                // The caption is refreshed after a caught exception too, but not after the early
                // returns inside the try block.
                SetCaption();
            }
            else if (grid == HeadlineGrid)
            {
                //On Headline Grid, we go to whatever story the user selects
                string newURL = null;
                try
                {
                    // Early returns still pass through the finally block, so LastNavigateURL
                    // becomes null when no item is found.
                    if (!grid.Selection.IsValid || grid.Row < grid.Rows.Fixed) return;
                    NewsItem news = GetNewsItem(HeadlineGrid.Row, true);
                    if (news == null) return;
                    newURL = news.URL;
                    // With the reading pane on, activating the URL that is already shown does
                    // nothing.
                    if (ReadingPaneOn && newURL == LastNavigateURL) return;

                    if (PRIRONOR.Util.MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"NewsWindow.OnItemActivate: ACTIVATE HEADLINE START: ReadingPaneOn={ReadingPaneOn} URL={newURL} TITLE={news.Title}");
                    if (MTSettings.IsDevEnvironment) Trace.WriteLine("NewsWindow.OnItemActivate: ACTIVATE HEADLINE ShortDatePattern=" + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    if (ReadingPaneOn)  //Show IN Reading Pane
                    {
                        // A blank URL clears the pane to about:blank. A URL containing "::" is a
                        // custom story and goes to OpenNewsCust. Any other URL is loaded directly.
                        if (string.IsNullOrWhiteSpace(newURL))
                        {
                            SetURLAsync("about:blank");
                        }
                        else if (newURL.Contains("::"))
                        {
                            OpenNewsCust(news, false);
                        }
                        else
                        {
                            SetURLAsync(newURL);
                        }
                    }
                    else //Open External Browser Window Instead
                    {
                        // In external mode, items without a URL are ignored, and SetRowRead is not
                        // called for them.
                        if (string.IsNullOrWhiteSpace(newURL)) return;
                        if (newURL.Contains("::"))
                        {
                            OpenNewsCust(news, true);
                        }
                        else
                        {
                            // A normal external link is marked read before the browser is opened.
                            news.IsRead = true;
                            SetRowRead(HeadlineGrid.Row, true);
                            OpenExternalURL(news.URL);
                        }
                    }
                    if (PRIRONOR.Util.MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"NewsWindow.OnItemActivate: ACTIVATE HEADLINE END: ReadingPaneOn={ReadingPaneOn} URL={newURL}");
                    // This covers the reading-pane paths; the external paths have already marked
                    // the item read.
                    if (!news.IsRead)
                    {
                        news.IsRead = true;
                        SetRowRead(HeadlineGrid.Row, true);
                    }
                }
                catch (Exception eee)
                {
                    MTErrorObj me = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, eee);
                    MTError.AddError(me);
                }
                finally
                {
                    // The attempted URL is recorded even when activation fails, so the duplicate
                    // check above compares against it next time.
                    LastNavigateURL = newURL;
                }
            }
        }
        private void OpenNewsCust(NewsItem item, bool external)
        {
            // A URL containing "SELF::" is rendered locally from the item's summary, without
            // asking any streamer.
            if (item.URL.Contains("SELF::"))
            {
                _openNewsSelf(item, external);
            }
            else
            {
                if (!external) SetURLAsync("about:blank"); //Clear the old url out so we dont flash the wrong cached doc while waiting for the new one.
                // The URL must split into exactly two parts, for example "ABC::42" gives sender
                // "ABC" and id "42". Any other number of parts is silently ignored.
                string[] strarr = item.URL.Split(new string[] { "::" }, StringSplitOptions.None);
                if (strarr.Length == 2)
                {
                    string sender = strarr[0];
                    string id = strarr[1];
                    Streamer.Streamer s = MTSettings.CurrentApp.StreamSys.GetStreamer(sender);
                    // If no streamer exists for the sender, no story is requested.
                    if (s == null) return;
                    s.Start(false);
                    if (external)
                    {
                        // The pending entry pairs the URL with the NewsItemID as a string, so
                        // OnGotNewsStory_External can mark the item read. The same URL is never
                        // added twice.
                        if (!PendingCustNewsStories.Exists(X => X.K == item.URL)) PendingCustNewsStories.Add(new KeyVal(item.URL, item.NewsItemID.ToString()));
                        s.GetNewsStory(id, OnGotNewsStory_External);
                    }
                    else s.GetNewsStory(id, OnGotNewsStory_Browser);
                }

            }

        }
        private void _openNewsSelf(NewsItem item, bool external)
        {
            // The item's Source is HTML-encoded into the title, while SelfSummary is inserted into
            // the body as it is.
            string story = $"<HTML><title>{WebUtility.HtmlEncode(item.Source)}</title><BODY>{item.SelfSummary}<BR><BR></BODY>";
            item.IsRead = true;
            SetRowRead(HeadlineGrid.Row, true);
            if (external)
            {
                // Each external open writes a new GUID-named .html file under SessionTempPath, so
                // repeated opens never overwrite one another.
                string fileTemp = Path.Combine(MTSettings.SessionTempPath, Guid.NewGuid().ToString() + ".html");
                MTFiles.SaveFileNoHeader(fileTemp, Encoding.UTF8.GetBytes(story), true, true);
                MTSettings.OpenExternal(fileTemp);
                HeadlineGrid.Invalidate();
            }
            else
            {
                UIPost(a =>
                {
                    try
                    {
                        if (IsClosed || IsDisposed) return;
                        Browser.SetDocumentText(story);
                    }
                    catch (Exception ee)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee);
                    }
                });
            }

        }
        private void OnGotNewsStory_Browser(string sender, SubNotifyEventArgs e)
        {
            // The callback unsubscribes first, so it runs only once for this story key.
            SubAndNotify.Current.Unsubscribe(sender, e.Key, OnGotNewsStory_Browser);
            // The item is taken from the currently selected headline row, not from the row that
            // made the request.
            NewsItem item = GetNewsItem(HeadlineGrid.Row, true);
            if (item == null) return;
            item.IsRead = true;
            SetRowRead(HeadlineGrid.Row, true);
            if (e.Data is string doc)
            {
                string id = e.Key.Replace("NEWSSTORY:", "");
                string fullURL = $"{sender}{"::"}{id}";
                // Example: sender "ABC" and key "NEWSSTORY:42" give "ABC::42". If the selected
                // item's URL does not contain it, the document is dropped, but the item has
                // already been marked read above.
                if (!item.URL.Contains(fullURL)) return;
                UIPost(a =>
                {
                    try
                    {
                        if (IsClosed || IsDisposed) return;
                        Browser.SetDocumentText(doc);
                    }
                    catch (Exception ee)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ee);
                    }
                });
            }
        }

        private void OnGotNewsStory_External(string sender, SubNotifyEventArgs e)
        {
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine("NewsWindow.OnGotNewsStory_External START for sender=" + sender + " KEY=" + e.Key);
            SubAndNotify.Current.Unsubscribe(sender, e.Key, OnGotNewsStory_External);
            string storyURL = $"{sender}{"::"}{e.Key.Replace("NEWSSTORY:", "")}";
            // The pending entry is found by rebuilding the story URL from the sender and key. It
            // is then removed, and the SNEWS item with the stored ID is marked read.
            KeyVal pending = PendingCustNewsStories.FirstOrDefault(X => X.K == storyURL);
            if (pending != null)
            {
                PendingCustNewsStories.Remove(pending);
                NewsItem matchItem = MTSettings.CurrentApp.SNEWS.GetNewsItem(pending.V.TryParse(0), false);
                if (matchItem != null)
                {
                    matchItem.IsRead = true;
                }
            }
            // When the data is not a string, nothing is opened, but the pending entry has still
            // been removed.
            if (e.Data is string doc)
            {
                string fileTemp = Path.Combine(MTSettings.SessionTempPath, Guid.NewGuid().ToString() + ".html");
                MTFiles.SaveFileNoHeader(fileTemp, Encoding.UTF8.GetBytes(doc), true, true);
                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine("NewsWindow.OnGotNewsStory_External OPENING EXITERNAL for sender=" + sender + " KEY=" + e.Key + ": " + fileTemp);
                MTSettings.OpenExternal(fileTemp);
                // The headline grid is repainted so the new read state shows.
                HeadlineGrid.Invalidate();
            }
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine("NewsWindow.OnGotNewsStory_External FINISH for sender=" + sender + " KEY=" + e.Key);
        }

        private void SNEWS_AllNewsChanged(object sender, NewsChangedEventArgs e)
        {
            PopulateHeadlines(false);
        }
        private void SNEWS_NewsChanged(object sender, NewsChangedEventArgs e)
        {
            PopulateHeadlines(false);
            // A Refresh change whose NewsDate is DateTime.MinValue also triggers a bulb refresh
            // across the symbol rows.
            if (e.ChangeType == ValueChangeType.Refresh && e.NewsDate == DateTime.MinValue) NewsBulbTimerCallback(null);
        }


        private void c1SplitterPanelSymbols_Resize(object sender, EventArgs e)
        {
        }
        private void HeadlineGrid_Resize(object sender, EventArgs e)
        {
            // -1 is passed here, whereas AfterResizeColumn passes the index of the column that was
            // resized.
            ResizeHeadlineGrid(-1);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Outside the per-symbol view the symbol panel is hidden. The filter button below is
            // shown only in that non-per-symbol view.
            if (!PerSymbolView)
            {
                c1SplitterPanelSymbols.Visible = false;
            }
            ribbonTabFilter.Visible = FilteringEnabled;
            ribHelpSource.HelpText = ExpressionHelpText;
            ribHelpSymbols.HelpText = ExpressionHelpText;
            ribHelpHeadline.HelpText = ExpressionHelpText;

            ribButFilter.LargeImage = new Bitmap(Properties.Resources.filter32x32fade);
            ribButFilter.Visible = !PerSymbolView;
        }
        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);
            MTLayoutQuoteGrid layout = MTSettings.GetWindowSettings(this.StoredID) as MTLayoutQuoteGrid;

            Populate();

            RegWinManager.WindowSymbolChanged(this);
            /* ***************************************************************************************
             NOTE - don't need to subscribe to all symbol level news events - news changed events chain from the node news level up (com --> exch --> market --> symbol)
            * */
            if (!PerSymbolView) MTSettings.CurrentApp.SNEWS.Subscribe("*ALL*", SNEWS_AllNewsChanged);
            // Ribbon_Resize is called directly, so the ribbon is laid out once after loading
            // without waiting for a real resize.
            Ribbon_Resize(this, EventArgs.Empty);

        }

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            // SymbolGrid.FontSizeChange returns a value that is stored back. HeadlineGrid then
            // gets the same value, so both grids share one font adjustment.
            this.FontSizeIncrease = this.SymbolGrid.FontSizeChange(this.FontSizeIncrease);
            this.HeadlineGrid.FontSizeChange(this.FontSizeIncrease);

            ribBrowserOn.Pressed = ReadingPaneOn;
            ribBrowserOff.Pressed = !ReadingPaneOn;
            ribBTDoubleClickToOpen.Visible = this.ReadingPaneOn;
            ribBTDoubleClickToOpen.Checked = DoubleClickToViewHeadline;
            // The saved split ratio is applied only when it is positive. A ratio of 0 keeps the
            // panel's existing ratio.
            if (this.WinSplitPercent > 0) c1SplitterPanelHeadlines.SizeRatio = this.WinSplitPercent;

            // If the grid has no colour scheme of its own, the app-wide colours are used.
            ColorScheme scheme = SymbolGrid.CurrentColorScheme;
            if (scheme == null) scheme = MTSettings.CurrentColors;
            Image _bigicon = MTUtil.GetLightBulb(scheme.NewsBulbOutline, 1);
            // The delete icon is placed near the bulb's lower-right corner at 6 plus the bulb
            // height minus the icon size. Example: a 32-pixel bulb with a 16x16 icon gives the
            // point (22, 22).
            _bigicon = _bigicon.MergeWith(Properties.Resources.DeleteSmall, Color.Transparent, new Point(6 + _bigicon.Height - Properties.Resources.DeleteSmall.Width, 6 + _bigicon.Height - Properties.Resources.DeleteSmall.Height));
            ribClearAllBulbs.LargeImage = _bigicon;
            ribClearAllBulbs.SmallImage = _bigicon;
            Image _cIcon = CheckedImage;
            ribMarkAllRead.LargeImage = _cIcon;
            ribMarkAllRead.SmallImage = _cIcon;

        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // The cell tooltip and text filter are closed before the base resize runs.
            this.CellToolTipHide();
            this.TextFilterClose(false);
            base.OnSizeChanged(e);
        }
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            this.TextFilterClose(false);
        }
        public override int DisplayGroup
        {
            get
            {
                if (PerSymbolView) return 30;
                return 20;
            }
        }
        protected override MTLayoutBase GetParams()
        {
            MTLayoutNews r = (MTLayoutNews)base.GetParams();
            // SaveView runs before CurrentView is copied, so the layout stores the latest column
            // and sort state.
            this.SaveView();
            r.CurrentView = this.CurrentView;
            r.ColorSchemeID = this.SymbolGrid.ColorSchemeID;
            r.ReadingPaneOn = this.ReadingPaneOn;
            r.CurrentFilter = this.CurrentFilter;
            // When no symbol is selected, an empty string is stored.
            r.PassedSymbol = CurrentSymbol == null ? "" : CurrentSymbol.DisplaySymbol;
            r.DoubleClickToViewHeadline = this.DoubleClickToViewHeadline;
            r.WinSplitPercent = this.c1SplitterPanelHeadlines.SizeRatio;
            r.FontSizeIncrease = this.FontSizeIncrease;
            if (this.StrSymbol != "*ALL*")
            {   //For per Symbol news, we save a fake symbol in the layout so that when R/O User logs in, they get same per/symbol "NEWS" appended to name
                r.Symbol = new MTSymbol("**NA-PERSYMBOLNEWS**");
            }
            return r;
        }
        #endregion


    }



}
