/*
 * Builds and refreshes the news headline grid for a window that shows either all news, from a
 * date-time index, or the news of one symbol. _populateHeadlines takes an index from SNEWS, or one
 * passed back in through ForceIndex. It resizes the grid, then restores the selection and scroll
 * position by turning grid rows into news positions and mapping them back afterwards. The other
 * members choose the mouse cursor over linkable rows and decide which rows can be activated,
 * dragged or linked. They also refresh column formats and grid styles, and rebuild the headline
 * context menu from the visible selected rows each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using System.Threading;
using System.ComponentModel;

//##########################################################################################################
namespace PRIRONOR
{
    //== Main Class ! ========================================================================================
    //
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        //== Populate Grid ==
        //
        // Walk through the NewsItems and add to the flexgrid.
        //
        // When FilteringEnabled is true the function first filters the index and converts
        // the index to Rows. Only the Rows previously convered by the index are touched.
        // The index remains and Rows not included previously will
        // be uninitialized.
        //
        // Note: when the index is filtered the filter is run and this function returns;
        // it is called again with ForceIndex being set.

        protected void _populateHeadlines(int[] ForceIndex = null)
        {
            // DEBUG YEAR
            if (Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Contains("yyyy"))
            {
                // When the thread's short date pattern holds a four-digit year, this traces the
                // pattern and reapplies the app culture before any row is built.
                Trace.WriteLine("DEBUG YEAR - _populateHeadlines ShortDatePattern=" + Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
                SetCulture(MTSettings.AppCultureName, true);
            }

            // On the first call, this seeds DisplayedNewsIndex with a copy of the current index,
            // so the no-change test further down compares against what the grid holds.
            if (DisplayedNewsIndex == null && newsIndex != null)
            {
                DisplayedNewsIndex = (int[])newsIndex.Clone();
            }

            // The ribbon filter controls are copied into CurrentFilter under its lock before the
            // visibility check, so the filter follows the controls even while the window is
            // hidden.
            lock(CurrentFilterLock)
            {
                CurrentFilter.Filter_SourceOn = ribCheckSource.Checked;
                CurrentFilter.Filter_SymbolOn = ribCheckSymbols.Checked;
                CurrentFilter.Filter_HeadlineOn = ribCheckHeadline.Checked;

                CurrentFilter.Filter_SourceText = ribTextSource.Text;
                CurrentFilter.Filter_SymbolText = ribTextSymbols.Text;
                CurrentFilter.Filter_HeadlineText = ribTextHeadline.Text;
            }

            // Every later return inside the try, including the ones inside the lock, still runs
            // the finally block, so SuspendLayout below is always matched by ResumeLayout.
            if (!IsShown || IsClosed || IsDisposed) return;
            try
            {
                HeadlineGrid.SuspendLayout();

                // These hold values from GetNewsPageFromRow, not grid rows: rowTop for Row,
                // rowStart for RowSel, rowEnd for TopRow and rowBottom for BottomRow. They are
                // mapped back with GetRowFromNewsPage after the row count changes.
                int rowTop = 0;       // Top Row we are on
                int rowStart = 0;
                int rowSelCount = 0;  // Distance from rowTop to rowSel
                int rowEnd = 0;
                int rowBottom = 0;

                // True when the grid is scrolled to its first scrollable row; in that case the
                // view is put back at row 1 instead of being restored.
                bool WasRowNonVisible = HeadlineGrid.TopRow <= HeadlineGrid.Rows.Fixed;   // Do we need to move topRow

                // Record the current Row/RowSel/TopRow/BottomRow
                if(!PerSymbolView) CurrentSymbol = Symbol;
                // In the all-news view CurrentSymbol is taken from Symbol. With no symbol, nothing
                // is rebuilt and the method leaves through the finally block.
                if(CurrentSymbol == null) return;

                // Positions are only recorded when the same symbol is shown again or in the
                // all-news view; switching symbols forces the view back to the top.
                if(!PerSymbolView || CurrentSymbol.Symbol == LastPopulatedSymbol)
                {
                    if (HeadlineGrid.Selection.IsValid)
                    {
                        rowTop = GetNewsPageFromRow(HeadlineGrid.Row);
                        rowStart = GetNewsPageFromRow(HeadlineGrid.RowSel);
                        rowEnd = GetNewsPageFromRow(HeadlineGrid.TopRow);
                        rowBottom = GetNewsPageFromRow(HeadlineGrid.BottomRow);
                        // Example: Row 5 and RowSel 8 give 3; RowSel above Row gives a negative
                        // span, which is later added to or subtracted from whichever end is found
                        // again.
                        rowSelCount = HeadlineGrid.RowSel - HeadlineGrid.Row;  // Will be negative if sorted descending
                    }
                }
                else WasRowNonVisible = true;

                bool NeedResize = false; 

                // The index swap, the row count change and the draw-cache reset all happen under
                // NewsItemLock, so code that reads news items under the same lock never sees them
                // half done.
                lock (NewsItemLock) // All changes to GridNews class
                {
                    // The cached last-drawn row and item are cleared because a row number may map
                    // to a different item once the index is replaced.
                    lastDrawRow = 0;
                    LastDrawNewsItem = null;


                    //== CLEAR NEWS INDEX AND REBUILD ==
                    //
                    if(PerSymbolView)
                    {
                        // A ForceIndex is used as given and never filtered again, which stops the
                        // filter pass from looping back into itself.
                        if (ForceIndex != null) newsIndex = ForceIndex;
                        else
                        {
                            newsIndex = MTSettings.CurrentApp.SNEWS.GetSymbolIndex(CurrentSymbol.Symbol);
                            if (FilteringEnabled)
                            {
                                // The filter is started on the fresh index and the method returns
                                // with the grid rows unchanged; until the filtered result comes
                                // back, newsIndex holds the unfiltered index.
                                RunNewsFilterOnIndex(newsIndex);
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (ForceIndex != null) newsIndex = ForceIndex;
                        else
                        {
                            // Same flow as the per-symbol branch, but it uses the index of all
                            // news items by date-time.
                            newsIndex = MTSettings.CurrentApp.SNEWS.GetDateTimeIndex();
                            if (FilteringEnabled)
                            {
                                RunNewsFilterOnIndex(newsIndex);
                                return;
                            }
                        }
                    }

					// A null index counts as zero items.
					newsItemCount = (newsIndex == null) ? 0 : newsIndex.Length;
                    // Columns are resized on unfiltered rebuilds or when the grid has at most one
                    // row; filtered results on an already filled grid keep their column sizes.
                    NeedResize = HeadlineGrid.Rows.Count <= 1 || ForceIndex == null;

					//== Check Against Count == (and the rows shown: a changed filter may keep the count)
					if (newsItemCount == HeadlineGrid.Rows.Count - HeadlineGrid.Rows.Fixed && newsIndex.SequenceEqual(DisplayedNewsIndex ?? newsIndex)) return;  // No Update

					try
					{
						// The flag is set around the row count change, and the finally block
						// clears it even when setting the count throws.
						HeadlineGridIgnoreSelChange = true;
                        // Example: zero items with one fixed row gives a Count of 2, a single
                        // blank data row, so Row and RowSel always have somewhere valid to point.
                        HeadlineGrid.Rows.Count = Math.Max(1,newsItemCount) + HeadlineGrid.Rows.Fixed;  // Must at least have 1 row so we always have a valid Row and RowSel
                        // A copy is stored, so later changes to the newsIndex array do not change
                        // what the no-change test compares against.
                        DisplayedNewsIndex = (int[])newsIndex.Clone();
                    }
                    finally
					{
						HeadlineGridIgnoreSelChange = false;
					}
				}

                // Make sure we are in right place or appropriate place.
                
                int newTopRow = -1;
                // The old top item is looked up first. If it is gone, the old bottom item is used
                // and the current visible span is subtracted. Example: the bottom item now at row
                // 45 with TopRow 10 and BottomRow 30 gives newTopRow 25.
                if(!WasRowNonVisible)
                {
                    newTopRow = GetRowFromNewsPage(rowEnd);

                    if(newTopRow < HeadlineGrid.Rows.Fixed)
                    {
                        int ret = GetRowFromNewsPage(rowBottom);
                        if(ret > 0)
                        {
                            newTopRow = ret - (HeadlineGrid.BottomRow - HeadlineGrid.TopRow);
                        }
                    }
                }
                else if (HeadlineGrid.Rows.Count > HeadlineGrid.Rows.Fixed) newTopRow = 1;

                // The old Row and RowSel are each looked up again; a result below Rows.Fixed means
                // that item is no longer in the index.
                int rowStartNew = GetRowFromNewsPage(rowTop);
                int rowEndNew = GetRowFromNewsPage(rowStart);
                
                // If only one end of the selection is found, the other is rebuilt from the saved
                // span and capped at the last row. Example: RowSel found at 20 with a span of 3
                // gives Row 17.
                if(rowStartNew < HeadlineGrid.Rows.Fixed)
                {
                    if(rowEndNew >= HeadlineGrid.Rows.Fixed)
                    {
                        rowStartNew = Math.Min(rowEndNew - rowSelCount,HeadlineGrid.Rows.Count - 1);
                    }
                }
                else if(rowEndNew < HeadlineGrid.Rows.Fixed)
                {
                    rowEndNew = Math.Min(rowStartNew + rowSelCount,HeadlineGrid.Rows.Count - 1);
                }

                // When the cursor row cannot be restored, Row and RowSel are left wherever the
                // grid put them after the resize.
                if (rowStartNew >= HeadlineGrid.Rows.Fixed)  // Not Fixed
                {
                    HeadlineGrid.Row = rowStartNew; HeadlineGrid.RowSel = rowEndNew;

                    if(!PerSymbolView)
				    {
					    // In the all-news view the item at the restored Row is fetched again
					    // through GetNewsItem with its flag set.
					    GetNewsItem(HeadlineGrid.Row, true);
				    }
                }

                // The default of -1 leaves the grid's TopRow untouched.
                if (newTopRow > 0) HeadlineGrid.TopRow = newTopRow;
                
                // Ensure Column Sizes match new grid
                if (NeedResize) ResizeHeadlineGrid();

				//== Special 
				if (PerSymbolView)
				{
					// On a symbol change the cursor goes to the first data row, and the reading
					// pane is cleared by loading a blank page.
					if (CurrentSymbol.Symbol != LastPopulatedSymbol)
					{

						if (HeadlineGrid.Rows.Count > HeadlineGrid.Rows.Fixed)
						{
							HeadlineGrid.Row = HeadlineGrid.Rows.Fixed;
							if (ReadingPaneOn)
							{
								SetURLAsync("about:blank");
							}
						}
					}

					// Recording the symbol here makes the next call for the same symbol keep its
					// selection and scroll position.
					LastPopulatedSymbol = CurrentSymbol.Symbol;

					// While _keepcurrentAsReadTTL is still in the future, each populate of a
					// symbol marks that symbol as read in SNEWS.
					if(_keepcurrentAsReadTTL > DateTime.UtcNow) MTSettings.CurrentApp.SNEWS.SetSymbolAsRead(LastPopulatedSymbol);
				}


                SetCaption();
            }
            catch (Exception ex)
            {
                // Failures are logged with no follow-up action, and the finally block still
                // resumes layout.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
            finally
            {
                HeadlineGrid.ResumeLayout();
            }
        }

        public void SetURLAsync(string URL)
        {
            // The navigation runs later through MTDelayedAction on the window's sync context, so
            // the checks inside the lambda happen when it runs, because the window may have closed
            // in the meantime.
            MTDelayedAction.DelayedAction(10,() =>
            {
                if (IsClosed || IsDisposed || !Browser.IsInitialized) return;
                try
                {
                    if(MTLogging.Level(10)) Trace.WriteLine("BROWSER: SetURLAsync.Delayed - SETTING URL to: " + URL);
                    // Setting URL starts the navigation; any exception is logged instead of
                    // thrown, since the caller has already returned.
                    Browser.URL = URL;     // This will do the navigate
                }
                catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex); }
            },"SetURLAsync",GetSyncContext());
        }

        private Bitmap CheckedImage
        {
            get
            {
                // The resource Bitmap is fetched once and then reused from _checkedImage.
                if (_checkedImage == null)
                {
                    _checkedImage = Properties.Resources.CheckGreen2;
                }

                return _checkedImage;
            }
        }

        private void SetRowRead(int rowIndex, bool value)
        {
            // Only the READ cell of the row is invalidated, so the grid repaints it; grids without
            // a READ column are left alone.
            if (!HeadlineGrid.Cols.Contains("READ")) return;
            int colIndex = HeadlineGrid.Cols["READ"].Index;
            HeadlineGrid.Invalidate(rowIndex,colIndex);
        }

        private void UpdateLinkCursor()
        {
            try
            {
                // With no link colour, or a link group nobody subscribes to, the pin cursor is
                // never shown and any pin cursor already showing is reverted.
                if (SymbolLinkColor == MTLinkColor.None || !MTSettings.SymbolLinkMgr.IsGroupSubscribed(SymbolLinkColor))
                {
                    if (showingLinkCursor)
                    {
                        AdvancedCursor = defaultCursor;
                        if (MTLogging.Level(11))
                            Trace.WriteLine(string.Format("NewsWindow - UPDATE CURSOR - Set Cursor to Default1 ({0}). Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                        showingLinkCursor = false;
                    }
                    return;
                }

                if (PerSymbolView)
                {
                    HitTestInfo hit = SymbolGrid.HitTest();

                    // Use Pin Cursor on row with symbol
                    if (IsLinkableRow(hit.Row))
                    {
                        // The pin cursor belongs on the symbol column only. If showingLinkCursor
                        // already matches whether the mouse is on that column, nothing changes;
                        // otherwise the cursor toggles. Example: not showing and over the symbol
                        // column switches to PinCursor.
                        if (showingLinkCursor == (hit.Column == colSymbol.Index)) return;
                        AdvancedCursor = (showingLinkCursor ? defaultCursor : PinCursor);
                        showingLinkCursor = !showingLinkCursor;
                        if (MTLogging.Level(11))
                            Trace.WriteLine(string.Format("NewsWindow - UPDATE CURSOR - Set Cursor to {0}. Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                    }
                    else
                    {
                        // Off a linkable row, only a showing pin cursor needs reverting.
                        if (!showingLinkCursor) return;
                        AdvancedCursor = defaultCursor;
                        showingLinkCursor = false;
                        if (MTLogging.Level(11))
                            Trace.WriteLine(string.Format("NewsWindow - UPDATE CURSOR - Set Cursor to Default2 ({0}). Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                    }
                }
                else
                {
                    // Same toggle rule as the per-symbol branch, but tested against HeadlineGrid.
                    HitTestInfo hit = HeadlineGrid.HitTest();
                    if (IsLinkableRow(hit.Row))
                    {
                        if (showingLinkCursor == (hit.Column == colSymbol.Index)) return;
                        AdvancedCursor = (showingLinkCursor ? defaultCursor : PinCursor);
                        showingLinkCursor = !showingLinkCursor;
                        if (MTLogging.Level(11))
                            Trace.WriteLine(string.Format("NewsWindow - UPDATE CURSOR - Set Cursor to {0}. Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                    }
                    else
                    {
                        if (!showingLinkCursor) return;
                        AdvancedCursor = defaultCursor;
                        showingLinkCursor = false;
                        if (MTLogging.Level(11))
                            Trace.WriteLine(string.Format("NewsWindow - UPDATE CURSOR - Set Cursor to Default2 ({0}). Handle is {1}", AdvancedCursor.Tag, AdvancedCursor.Handle));
                    }
                }
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex); }
        }

        protected bool CanActivate(C1.Win.C1FlexGrid.C1FlexGrid grid)
        {
            // A grid can be activated when any row in its selected range passes the per-row test.
            if (!grid.Selection.IsValid) return false;

            for (int i = grid.Selection.TopRow; i <= grid.Selection.BottomRow; i++)
            {
                if (CanActivate(grid, i)) return true;
            }

            return false;
        }

        protected bool CanActivate(C1.Win.C1FlexGrid.C1FlexGrid grid, Point Location)
        {
            HitTestInfo hit = grid.HitTest(Location);

            // Only clicks on a cell or a row header count; headers, scroll bars and empty space do
            // not.
            if (hit.Type == HitTestTypeEnum.Cell || hit.Type == HitTestTypeEnum.RowHeader)
            {
                return CanActivate(grid, hit.Row);
            }

            return false;
        }

        protected bool CanActivate(C1.Win.C1FlexGrid.C1FlexGrid grid, int rowIndex)
        {
            if (rowIndex < 0 || rowIndex > grid.Rows.Count - 1) return false;
            // Plain rows and top-level node rows can be activated; nested group nodes cannot.
            // Example: a node at level 1 returns false.
            if (!grid.Rows[rowIndex].IsNode || grid.Rows[rowIndex].Node.Level == 0) return true;
            return false;
        }
        
        // Should be called when we return from LockUpdates or after Scheme is
        // put into affect.
        //
        private void UpdateDisplayFormats()
        {
            if (HeadlineGrid == null || HeadlineGrid.Cols == null) return;
            for (int i = 0; i < HeadlineGrid.Cols.Count; i++)
            {
                // Only columns managed by a QuoteColumnManager get their styles reset and their
                // Format copied from the manager's display format; other columns keep their own.
                if (HeadlineGrid.Cols[i].UserData is QuoteColumnManager)
                {
                    (HeadlineGrid.Cols[i].UserData as QuoteColumnManager).ResetStyles();
                    HeadlineGrid.Cols[i].Format = (HeadlineGrid.Cols[i].UserData as QuoteColumnManager).MTCol.DisplayFormat;
                }
            }
        }

        private void UpdateGridSettings(BaseGrid grid)
        {
            // Highlight Full Row Settings
            if (grid == HeadlineGrid) grid.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
            else grid.HighlightFullRow = false;
            
            // Alternate Colors
            grid.Styles.Alternate.Clear();
            // The alternate style is always cleared first, so turning striping off or removing the
            // stripe style takes away the old stripes.
            if (grid.StripeRows && grid.StyleAlternate != null)
            {
                grid.Styles.Alternate.MergeWith(grid.StyleAlternate);
            }
        }

        private bool CanDragDataRow(int position)
        {
            // Fixed header rows cannot be dragged; every data row can.
            if (position < HeadlineGrid.Rows.Fixed) return false;
            return true;
        }

        private bool IsLinkableRow(int rowIndex)
        {
            if (PerSymbolView)
            {
                // In the per-symbol view a row is linkable only if it is a data row, not a nested
                // node, and carries an MTSymbol in UserData.
                if (rowIndex < 0 || rowIndex < SymbolGrid.Rows.Fixed) return false;

                Row row = SymbolGrid.Rows[rowIndex];

                if (row.IsNode && row.Node.Level != 0) return false;

                if (!(row.UserData is MTSymbol)) return false;
            }
            else
            {
                // In the all-news view any data row counts as linkable.
                if (rowIndex < 0 || rowIndex < HeadlineGrid.Rows.Fixed) return false;
            }

            return true;
        }

        public Cursor PinCursor
        {
            get
            {
                lock (CursorLock)
                {
                    // One cursor slot per link colour, up to and including NULL, is created under
                    // CursorLock, and each cursor is built once on first use.
                    if (pinCursor == null) pinCursor = new Cursor[(int)MTLinkColor.NULL + 1];

                    if (pinCursor[(int)SymbolLinkColor] == null)
                    {
                        Cursor newCursor = null;
                        switch (SymbolLinkColor)
                        {
                            case MTLinkColor.NULL:
                                newCursor = defaultCursor; break;  // This never happens, we use Default Cursor
                            default:
                                newCursor = MTUtil.GetCursorPIN(SymbolLinkColor);
                                // When no pin cursor exists for the colour, the default cursor
                                // takes its place.
                                if (newCursor == null) newCursor = defaultCursor;
                                break;
                        }
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("NewsWindow - PIN CURSOR - New Cursor for {0}. Handle is {1}", SymbolLinkColor, newCursor.Handle));
                        // The colour is stored in Tag so the cursor trace lines can name it.
                        newCursor.Tag = SymbolLinkColor;
                        pinCursor[(int)SymbolLinkColor] = newCursor;
                    }
                    return pinCursor[(int)SymbolLinkColor];
                }
            }
        }

        private Cursor AdvancedCursor
        {
            // The cursor is read from and written to whichever grid the current view shows, so
            // UpdateLinkCursor works the same in both views.
            get { if (PerSymbolView) return SymbolGrid.Cursor; else return HeadlineGrid.Cursor; }
            set { if (PerSymbolView) SymbolGrid.Cursor = value; else HeadlineGrid.Cursor = value; }
        }

        public MTThemedContextMenu HeadlineMenu
        {
            get
            {
                if (_headlineMenu == null)
                {
                    _headlineMenu = new MTThemedContextMenu();
                    // The items are rebuilt on every Opening, so the entries always reflect the
                    // selection at the moment the menu opens.
                    _headlineMenu.Opening += new System.ComponentModel.CancelEventHandler((sender, e) =>
                    {
                        PopulateHeadlineMenu(HeadlineMenu);
                    });
                    _headlineMenu.Items.Add(new ToolStripMenuItem());     // Make sure something is displayed so we get a popup.
                }

                return _headlineMenu.SkinIt();
            }
        }

        private void PopulateHeadlineMenu(ContextMenuStrip menu)
        {
            if (!HeadlineGrid.Selection.IsValid) return;

            bool hasRead = false;
            bool hasUnread = false;
            bool hasURL = false;
            DateTime LatestTimeStamp = DateTime.MinValue;
            List<MTSymbol> commonSymbols = new List<MTSymbol>();

            // Only selected rows that are also on screen are scanned, from the largest of Fixed,
            // TopRow and the selection top to the smallest of the last row, BottomRow and the
            // selection bottom.
            int _fixed = Math.Max(HeadlineGrid.Rows.Fixed, HeadlineGrid.TopRow);
            _fixed = Math.Max(_fixed, HeadlineGrid.Selection.TopRow);
            int last = Math.Min(HeadlineGrid.Rows.Count - 1, HeadlineGrid.BottomRow);
            last = Math.Min(last, HeadlineGrid.Selection.BottomRow);
            
            // When the scan starts below TopRow or stops before the selection's bottom, both Mark
            // entries are offered whatever the scan finds. Example: TopRow 10, BottomRow 40,
            // selection 5 to 200 scans 10 to 40, and because 40 is less than 200 both entries
            // appear.
            if (_fixed > HeadlineGrid.TopRow || last < HeadlineGrid.Selection.BottomRow)
            {
                hasRead = true;
                hasUnread = true;
            }

            for (int i = _fixed; i <= last; i++)
            {
                NewsItem news = GetNewsItem(i,true);
                if (news != null)
                {
                    // Each scanned item's symbols are appended as they come, so the list keeps
                    // repeats.
                    commonSymbols.AddRange(news.MTSymbolList);
                    if (news.IsRead) hasRead = true;
                    else hasUnread = true;
                    // A URL counts only when it is not blank and does not contain "::".
                    if (!string.IsNullOrWhiteSpace(news.URL) && !news.URL.Contains("::")) hasURL = true;
                    // This is overwritten on every scanned item, so it ends as the timestamp of
                    // the last scanned row.
                    LatestTimeStamp = news.TimeStamp;
                }
            }
            
            // A null list skips the symbol section further down.
            if (commonSymbols.Count == 0) commonSymbols = null;

            try
            {

                int colIndex = -1;
                Column col = null;
                // When the menu's Tag holds an int, it names the column that the Copy Cell(s)
                // entry copies from.
                if (menu.Tag is int) colIndex = (int)menu.Tag;
                if (colIndex >= 0)
                {
                    col = HeadlineGrid.Cols[colIndex];
                }

                ToolStripMenuItem item = null;

                // Items are cleared before rebuilding; if something throws after this, the error
                // is logged and the menu keeps whatever was already added.
                menu.Items.Clear();

                item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("OPENBROWSER", "Open In a Separate Browser", true));
                item.Image = Properties.Resources.OpenSmall;
                item.Click += new EventHandler((sender, e) => HeadlineMenu_Click_SeparateBrowser());
                menu.Items.Add(item);
                menu.Items.Add(new ToolStripSeparator());

                if (col != null)
                {
                    item = new ToolStripMenuItem(string.Format(MTTranslate.Main.GetMiscString("COPYCELLS", "Copy Cell(s) \"{0}\"", true), col.Caption)); ;
                    item.Image = Properties.Resources.CopySmall;
                    item.Click += new EventHandler((sender, e) => Copy(col.Name));
                    menu.Items.Add(item);
                }

                item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("COPYWHOLEROW", "Copy Whole Row", true));
                item.Image = Properties.Resources.CopySmall;
                item.Click += new EventHandler((sender, e) => Copy(null));
                menu.Items.Add(item);
                item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("COPYURL", "Copy URL", true));
                item.Image = Properties.Resources.CopySmall;
                item.Click += new EventHandler((sender, e) => Copy("URL"));
                item.Enabled = hasURL;
                menu.Items.Add(item);

                if (hasRead)
                {
                    item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("MARKASUNREAD", "Mark as Unread", true));
                    item.Click += new EventHandler((sender, e) => HeadlineMenu_Click_MarkRead(false));
                    menu.Items.Add(item); 
                }

                if (hasUnread)
                {
                    item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString("MARKASREAD", "Mark as Read", true));
                    item.Click += new EventHandler((sender, e) => HeadlineMenu_Click_MarkRead(true)); 
                    menu.Items.Add(item);
                }

                if (!PerSymbolView && LatestTimeStamp > DateTime.MinValue)
                {
                    menu.Items.Add(new ToolStripSeparator());

                    // The stored UTC timestamp is converted to local time for the caption only;
                    // the Tag keeps the UTC value that the erase handler receives.
                    string dt = TimeConvert.UTCToLocal(LatestTimeStamp, ref TimeConvertIndex).ToString(MTSettings.DateTimeFormat);

                    item = new ToolStripMenuItem(string.Format(MTTranslate.Main.GetMiscString("ERASEOLDHEADLINES", "Erase Headlines older than {0}", true), dt));
                    item.Tag = LatestTimeStamp;
                    item.Click += new EventHandler((sender, e) => HeadlineMenu_Click_EraseOld((DateTime)(sender as ToolStripMenuItem).Tag));
                    menu.Items.Add(item);
                }



                if (commonSymbols != null)
                {
                    menu.Items.Add(new ToolStripSeparator());

                    PopulateMainPopupMenu(menu, commonSymbols, MainPopupMenuExcludeItems);
                }

                menu.Items.Add(new ToolStripSeparator());
                
                item = new ToolStripMenuItem()
                {
                    Text = MTTranslate.Main.GetMiscString("SELECTALL", "Select All", true),
                    Name = "Select All",
                    Tag = MTShortcuts.Action.Reserved_EditSelectAll,
                };
                SetToolStripMenuItemShortcut(item, MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
                // Select All is enabled only when the grid has data rows below the fixed ones.
                item.Enabled = HeadlineGrid.Rows.Count > HeadlineGrid.Rows.Fixed;
                item.Click += new EventHandler((sender, e) => HeadlinesSelectAll());
                menu.Items.Add(item);
            }
            catch(Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex); }
        }
        //===
        //
        //######################################################################################################

    }

}
