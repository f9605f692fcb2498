/*
 * Keeps three side-by-side grids scrolling together through one shared vertical scroll bar, sends
 * column drag-drops to whichever side grid is under the cursor, mirrors row collapse state across
 * the grids, and fills the ribbon menus for color schemes, data sources, column layouts and chain
 * types. CustomScrollInit wires the grids' scroll, resize and row-height events, so it must run
 * before syncing works. Those events, the bar's own Scroll event and collapse changes all lead to
 * UpdateScrollBar. UpdateScrollBar sizes the bar from one grid, then calls UpdateScrollPos to give
 * all three grids the same position and queue a quote resubscription through DelayedActionScroll.
 * The shared flags inUpdateScrollPos and inRowCollapse stop the handlers from re-entering
 * themselves, and scrollCollapsedRows shrinks the scroll range.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1SplitContainer;
using C1.Win.C1Themes;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;


namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        /// <summary>
        /// Column payloads go to whichever visible side grid's screen rectangle contains the drop
        /// point; e.X and e.Y are screen coordinates, and the left grid is tested first. Any other
        /// payload is refused while either grid is dragging a column internally, and otherwise goes
        /// to the shared content-window handler.
        /// </summary>
        private void Window_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn"))
            {
                // This used to be defined in the ContentWindows base class. It has been overridden here so that it will work with the multiple grids
                // Drag/drop was only enabled for grid which was created most recently and assigned to these objects
                if (splitPanelLeft.Visible && splitPanelLeft.RectangleToScreen(LeftGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    // After the drop the drag limits are reset: columns can be dragged only up to
                    // the symbol column and dropped up to two short of the end. For example, with
                    // 10 columns MaxDraggableColumn becomes 8.
                    LeftGridUC.Grid_DragDrop(LeftGrid, e);
                    LeftGridUC.DDManager.MaxDragColumn = LeftGridUC.colSymbol.Index;
                    LeftGridUC.DDManager.MaxDraggableColumn = LeftGridUC.Grid.Cols.Count - 2;
                }
                else if (splitPanelRight.Visible && splitPanelRight.RectangleToScreen(RightGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    RightGridUC.Grid_DragDrop(RightGrid, e);
                    RightGridUC.DDManager.MaxDragColumn = RightGridUC.colSymbol.Index;
                    RightGridUC.DDManager.MaxDraggableColumn = RightGridUC.Grid.Cols.Count - 2;
                }
                else
                    e.Effect = DragDropEffects.None;
            }
            else if (LeftGridUC.DDManager.IsDragging || RightGridUC.DDManager.IsDragging)
            {
                // An internal column drag that is released over a non-grid area is rejected rather
                // than handled as a window-level drop.
                e.Effect = DragDropEffects.None;
            }
            else
                MTDragDropManager.ContentWindow_DragDrop(sender, e);
        }

        // Scroll logic
        public void CustomScrollInit()
        {
            // SmallChange is one default row height, so an arrow click moves exactly one row. The
            // bar is never narrower than 12 pixels.
            vScroll.Scroll += vScroll_Scroll;
            vScroll.SmallChange = LeftGrid.Rows.DefaultSize;
            vScroll.Minimum = 0;
            vScroll.Width = Math.Max(12, SystemInformation.VerticalScrollBarWidth);

            // Scrolling any grid by wheel, keyboard or its own bar raises AfterScroll, which feeds
            // back into UpdateScrollBar so the other grids follow.
            LeftGrid.AfterScroll += Grid_AfterScroll;
            CenterGrid.AfterScroll += Grid_AfterScroll;
            RightGrid.AfterScroll += Grid_AfterScroll;

            LeftGrid.Resize += Grid_Resize;
            CenterGrid.Resize += Grid_Resize;
            RightGrid.Resize += Grid_Resize;

            // The center grid shows no scroll bar of its own and is kept in line by
            // UpdateScrollPos.
            LeftGrid.ScrollBars = ScrollBars.Vertical;
            CenterGrid.ScrollBars = ScrollBars.None;
            RightGrid.ScrollBars = ScrollBars.Vertical;

            LeftGrid.RowHeightChanged += Grid_RowHeightChanged;
            CenterGrid.RowHeightChanged += Grid_RowHeightChanged;
            RightGrid.RowHeightChanged += Grid_RowHeightChanged;

            // The first sync passes no grid, so RightGrid sizes the bar and the center grid's
            // position is copied to the others.
            UpdateScrollBar();
        }

        /// <summary>
        /// ASSUMES SPLIT CONTAINER GRIDS ARE SIZED IDENTICALLY!!
        /// 
        /// Checks to see if any of the three grids have been resized
        /// and updates the scroll bar as needed.  This is necessary
        /// because the splitters would allow clients to see areas of
        /// the grid that would not otherwise be visible, and we would
        /// not be aware that Updates are needed until the system knows about it.
        /// </summary>  
        private void Grid_Resize(object sender, EventArgs e)
        {
            try
            {
                // Only RightGrid's height is compared with lastGridHeight, so a resize that
                // changes the other grids but leaves RightGrid's height the same does not rebuild
                // the bar.
                if (lastGridHeight != RightGrid.Height)
                {
                    lastGridHeight = RightGrid.Height;
                    UpdateScrollBar(); // no grid specified
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
        }

        private void Grid_AfterScroll(object sender, RangeEventArgs e)
        {
            // UpdateScrollPos sets ScrollPosition on every grid, and each assignment raises
            // AfterScroll; this early return keeps those events from recursing back into
            // UpdateScrollBar.
            if (inUpdateScrollPos) return;

            try
            {
                // The sort timestamps are refreshed first so that a scroll made by the user is not
                // undone by a sorted grid jumping back to the top. The grid that scrolled then
                // becomes the source position.
                ResetGridAutoScroll();
                UpdateScrollBar(sender as C1FlexGrid);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
        }

        private void vScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                // The bar's value is a positive offset, but grid ScrollPosition.Y is negative when
                // scrolled down, so a bar value of 200 becomes Y = -200. X is kept from LeftGrid.
                Point newPosition = new Point(LeftGrid.ScrollPosition.X, -1 * e.NewValue);

                // Don't scroll lower so the top of the last row is at the very top of the gridContainerPanel
                int lastRowFullyVisibleScrollPos = LeftGrid.ClientRectangle.Height - vScroll.Maximum;
                // The clamp floor is client height minus Maximum. With a 300-pixel client area and
                // Maximum 1000 the floor is -700, so a requested Y of -800 is raised to -700.
                if (newPosition.Y < lastRowFullyVisibleScrollPos) newPosition.Y = lastRowFullyVisibleScrollPos;

                UpdateScrollPos(newPosition);
            }
        }

        protected bool IsVerScrollBarVisible { get { return vScroll.Visible; } }

        private void Grid_RowHeightChanged(object sender, EventArgs e)
        {
            // SmallChange tracks the new default row height, and the range is rebuilt because
            // Maximum is computed from row height.
            vScroll.SmallChange = LeftGrid.Rows.DefaultSize;
            UpdateScrollBar();
        }

        protected void UpdateScrollBar(C1FlexGrid grid = null)
        {
            // With no grid given, RightGrid supplies the row count, page height and current
            // offset.
            C1FlexGrid activeGrid = grid ?? RightGrid;
            bool syncOtherGrids = activeGrid == RightGrid;
            Point newPosition = Point.Empty;

            try
            {
                if (MTLogging.Level(11))
                    Trace.WriteLine($"OptionChainWindow.UpdateScrollBar ScrollPos={activeGrid.ScrollPosition.Y}, GridHeight={activeGrid.ScrollableRectangle.Height}");

                // The row height is floored at 2. Maximum counts every row except one and the
                // collapsed rows, and is never less than one row. For example, 51 rows with 10
                // collapsed at 20 pixels gives (51-10-1)*20 = 800.
                int defRowSize = Math.Max(activeGrid.Rows.DefaultSize, 2);
                vScroll.Maximum = Math.Max(defRowSize, (activeGrid.Rows.Count - scrollCollapsedRows - 1) * defRowSize);
                // LargeChange is the visible scrollable height, kept between 1 and Maximum. Value
                // is the grid's current offset, clamped into 0..Maximum.
                vScroll.LargeChange = Math.Min(vScroll.Maximum, Math.Max(1, activeGrid.ScrollableRectangle.Height));
                vScroll.Value = Math.Min(vScroll.Maximum, Math.Max(0, -1 * activeGrid.ScrollPosition.Y));

                // This test is true exactly when the visibility is wrong: the bar is visible
                // although everything fits in one page (Maximum == LargeChange), or it is hidden
                // although it does not. The flip is posted to run later, and is skipped if the
                // window has closed or been disposed by then.
                if (vScroll.Visible == (vScroll.Maximum == vScroll.LargeChange))
                {
                    bool newValue = !vScroll.Visible;
                    UIPost(delegate (object state)
                    {
                        if (IsClosed || IsDisposed) return;
                        vScroll.Visible = newValue;
                    });
                }

                // When a source grid is given, its position is copied to the others. The clamp
                // applies only when that grid is not the center grid and is showing a vertical
                // scroll bar.
                if (grid != null)
                {
                    newPosition = grid.ScrollPosition;
                    if (grid != null && grid != CenterGrid && (grid.ScrollBarsVisible & ScrollBars.Vertical) > 0)
                    {
                        // Don't scroll lower so the top of the last row is at the very top of the gridContainerPanel
                        int lastRowFullyVisibleScrollPos = grid.ClientRectangle.Height - vScroll.Maximum;
                        if (newPosition.Y < lastRowFullyVisibleScrollPos)
                        {
                            if (MTLogging.Level(11))
                                Trace.WriteLine($"OPtionChainWindow.UpdateScrollBar - Restricting Scroll on {grid.Parent.Name}: newPosition.Y={newPosition.Y}, newY={lastRowFullyVisibleScrollPos}, ClientRectangle.Height={grid.ClientRectangle.Height}, vScroll.Maximum={vScroll.Maximum}");
                            newPosition.Y = lastRowFullyVisibleScrollPos;
                        }
                    }

                    UpdateScrollPos(newPosition, syncOtherGrids);
                    // This is re-applied after the move so that the center grid keeps showing no
                    // scroll bar.
                    CenterGrid.ScrollBars = ScrollBars.None;
                }
                else
                {
                    // No grid given, so just synch grids to CenterGrid
                    if (LeftGrid.Visible && RightGrid.Visible && LeftGrid.ScrollPosition != RightGrid.ScrollPosition)
                    {
                        // Both branches take the center grid's position as the one to copy. Only
                        // the branch that found the left and right grids out of step re-applies
                        // the center grid's hidden scroll bar.
                        UpdateScrollPos(CenterGrid.ScrollPosition, syncOtherGrids);
                        CenterGrid.ScrollBars = ScrollBars.None;
                    }
                    else
                        UpdateScrollPos(CenterGrid.ScrollPosition, syncOtherGrids);

                    // UpdateScrollPos already requested a resubscription, so this makes a second
                    // request through the same delayed action.
                    UpdateSubsForScroll();
                }
            }
            catch (Exception ex)
            {
                // The positions and bar range are written to the trace before the error is
                // reported, so a failing range calculation can be seen afterwards.
                Trace.WriteLine($"OPtionChainWindow.UpdateScrollBar ScrollPos={LeftGrid.ScrollPosition.Y}, newPosition={newPosition}, Height={LeftGrid.ScrollableRectangle.Height}, " +
                    $"vScroll.Min={vScroll.Minimum},  vScroll.Max={vScroll.Maximum}, CurrentChainStrategy={CurrentChainStrategy}");
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
        }

        /// <summary>
        /// Resubscribe for quotes. Used when ScrollPos changes.
        /// </summary>
        private void UpdateSubsForScroll()
        {
            // Nothing is scheduled while quotes are inactive, so scrolling then causes no
            // subscription work.
            if (!QuotesActive)
                return;

            // Resubscription runs later through DelayedActionScroll rather than at once. It covers
            // the left and right grid controls only; the center grid is not resubscribed here.
            DelayedActionScroll.ActionDelayedRestart(() =>
            {
                if (MTLogging.Level(10) && MTSettings.IsDevEnvironment)
                    Trace.WriteLine($"OptionChainWindow.UpdateSubsForScroll - CALLED");
                LeftGridUC.StreamSubscribe(false);
                RightGridUC.StreamSubscribe(false);
            }, false);
        }

        /// <summary>
        /// Makes sure the entire container is scrolled properly based upon the current row selected
        /// 
        /// ASSUMES SPLIT CONTAINER GRIDS ARE SIZED IDENTICALLY!!
        /// </summary>
        private void UpdateScrollPos(Point newPosition, bool? isRightGrid = null)
        {
            // The flag makes Grid_AfterScroll ignore the events raised by the three assignments
            // below. The finally block clears it even if an assignment throws; otherwise every
            // later user scroll would be ignored.
            inUpdateScrollPos = true;
            try
            {
                // All three grids receive the same Point, X included. That is only correct while
                // the grids share row heights and row counts.
                LeftGrid.ScrollPosition = newPosition;
                CenterGrid.ScrollPosition = newPosition;
                RightGrid.ScrollPosition = newPosition;
                UpdateSubsForScroll();
            }
            finally
            {
                inUpdateScrollPos = false;
            }
        }


        // Support Collapse
        public PRIRONOR.Shared.MTDelayedAction DelayedActionScroll
        {
            get
            {
                // The instance is created lazily. CompareExchange stores the new instance only if
                // the field is still null, and only the caller whose store succeeded sets the sync
                // context and error handler.
                if (_delayedActionScroll == null)
                {
                    if (Interlocked.CompareExchange(ref _delayedActionScroll, new PRIRONOR.Shared.MTDelayedAction(SORT_COUNTER_INC, $"OptionChainWindow: Scroll WinID={WinID}", $"OptionChainWindow: ScrollScroll WinID={WinID}"), null) == null)
                    {
                        _delayedActionScroll.GetSyncContext = GetSyncContext;
                        // Once the window is closed, disposed or not yet shown, errors from the
                        // delayed scroll action are only logged; otherwise the action passed in is
                        // kept.
                        _delayedActionScroll.ErrorHandler = delegate (Exception ex, MTErrorObj.Actions currentAction)
                        {
                            if (IsClosed || IsDisposed) return MTErrorObj.Actions.Log;
                            if (!IsShown) return MTErrorObj.Actions.Log;
                            return currentAction;
                        };
                    }
                }
                return _delayedActionScroll;
            }
        }

        protected void UpdateCollapse(C1FlexGrid grid, RowColEventArgs e)
        {
            // Rows below Rows.Fixed are header rows, and collapsing them is ignored.
            if (e.Row < grid.Rows.Fixed)
            {
                // Don't collapse header
            }
            else
            {
                // The state is read before the guard. Setting Collapsed on the other grids below
                // raises this handler again, and inRowCollapse makes those nested calls return at
                // once.
                bool isCollapse = grid.Rows[e.Row].Node.Collapsed;
                if (inRowCollapse)
                {
                    return;
                }

                inRowCollapse = true;
                grid = grid ?? LeftGrid;
                try
                {
                    // The node's cell range runs from the node row to its last child row, so the
                    // difference is the number of child rows hidden or shown. For example, a node
                    // at row 5 with three children gives r1=5 and r2=8, so scrollCollapsedRows
                    // changes by 3.
                    CellRange cellRange = grid.Rows[e.Row].Node.GetCellRange();
                    if (isCollapse)
                        scrollCollapsedRows += Math.Abs(cellRange.r1 - cellRange.r2); // Another row was collapsed
                    else
                        scrollCollapsedRows -= Math.Abs(cellRange.r1 - cellRange.r2); // Another row was opened up

                    // The new state is copied to each other grid only where that row exists and
                    // holds a node, so grids with fewer rows are left alone.
                    if (grid != LeftGrid && e.Row < LeftGrid.Rows.Count && LeftGrid.Rows[e.Row].Node != null) LeftGrid.Rows[e.Row].Node.Collapsed = isCollapse;
                    if (grid != CenterGrid && e.Row < CenterGrid.Rows.Count && CenterGrid.Rows[e.Row].Node != null) CenterGrid.Rows[e.Row].Node.Collapsed = isCollapse;
                    if (grid != RightGrid && e.Row < RightGrid.Rows.Count && RightGrid.Rows[e.Row].Node != null) RightGrid.Rows[e.Row].Node.Collapsed = isCollapse;
                    ResetGridAutoScroll(); // need to stop a "sorted" grid from springing back if the user collapsed a row
                    // The bar is rebuilt so that Maximum reflects the new scrollCollapsedRows. The
                    // state is then saved from the grid that raised the event.
                    UpdateScrollBar();
                    SaveCollapsed(grid);
                }
                catch (Exception ex)
                {
                    MTErrorObj.ErrorTypes errorType = MTErrorObj.ErrorTypes.Error;
                    MTErrorObj.Severities errorSev = MTErrorObj.Severities.Medium;
                    MTErrorObj.Actions errorAction = MTErrorObj.Actions.None;
                    // The message records which grids had a node at the failing row, as this is
                    // the likely cause of a failure here.
                    string errorMessage = $"e.Row={e.Row}, LeftGrid.Rows[e.Row].Node is {(LeftGrid.Rows[e.Row].Node == null ? "NULL" : "NOT NULL")} CenterGrid.Rows[e.Row].Node is {(CenterGrid.Rows[e.Row].Node == null ? "NULL" : "NOT NULL")} RightGrid.Rows[e.Row].Node is {(RightGrid.Rows[e.Row].Node == null ? "NULL" : "NOT NULL")}";
                    MTError.AddError(errorType, errorSev, errorAction, null, null, ex, errorMessage);
                }
                finally
                {
                    inRowCollapse = false;
                }
            }
        }


        public void SaveCollapsed(C1FlexGrid grid)
        {
            // The saved states are cleared first, so with no chain symbol the map stays empty and
            // the previous tag is left as it was.
            _savedCollapsedNodes.Clear();
            if (CurrentChainStrategy?.Chain?.Symbol != null)
            {
                if (grid.Nodes != null)
                {
                    for (int r = 0; r < grid.Nodes.Length; r++)
                    {
                        // Collapse states are stored by node index, then tagged with the symbol
                        // and chain type they were taken from.
                        _savedCollapsedNodes[r] = grid.Nodes[r].Collapsed;
                    }
                    lastSavedCollpasedNodesHash = $"{CurrentChainStrategy.Chain.Symbol}:{CurrentChainStrategy.ChainType}";
                }
            }
        }

        protected override void SymbolLinkMgr_SymbolChanged(object sender, SymbolLinkChangedArgs e)
        {
            // While LinkOptionSymbol is set, linked symbol changes are ignored entirely.
            if (LinkOptionSymbol)
                return;

            SymbolType symType = MTSymbolContract.GetSymbolType(e.NewSymbol?.Symbol);
            // Option-type symbols are ignored here, and every other symbol type goes to the base
            // handler.
            switch (symType)
            {
                case SymbolType.Option:
                case SymbolType.OptionOnIndex:
                case SymbolType.FutureOpt:
                case SymbolType.OtherOption:
                case SymbolType.OtherOptionOnIndex:
                case SymbolType.EuropeanOption:
                case SymbolType.IndexOption:
                case SymbolType.ManualOption:
                    break;

                default:
                    base.SymbolLinkMgr_SymbolChanged(sender, e);
                    break;
            }
        }

        private void ResetGridAutoScroll()
        {
            // Reset the Last Update Time so that it doesn't automatically spring back to the top row again
            if (LeftGridUC.LastUpdateRowSort != DateTime.MinValue) LeftGridUC.LastUpdateRowSort = DateTime.UtcNow;
            // Only grids whose LastUpdateRowSort was set at some point (not MinValue) get the
            // current UTC time; grids that never sorted keep MinValue.
            if (CenterGridUC.LastUpdateRowSort != DateTime.MinValue) CenterGridUC.LastUpdateRowSort = DateTime.UtcNow;
            if (RightGridUC.LastUpdateRowSort != DateTime.MinValue) RightGridUC.LastUpdateRowSort = DateTime.UtcNow;
        }

        private bool _getUnderlyingGreekData(string optionSymbol, out double underlyingPrice, out double underlyingYield)
        {
            // The quote panel's last price and yield are used only when a last price exists and is
            // nonzero. Otherwise both outputs are zero and the method returns false.
            if (quotePanel?.CurrentSymData != null && quotePanel.CurrentSymData.Last != 0)
            {
                underlyingPrice = quotePanel.CurrentSymData.Last;
                underlyingYield = quotePanel.CurrentSymData.Yield;
                return true;
            }
            else
            {
                underlyingPrice = 0;
                underlyingYield = 0;
                return false;
            }
        }

        private void PopulateColors(object dummy = null)
        {
            try
            {
                // Each quote-grid color scheme becomes a toggle button in the "Colors" group. The
                // button whose ID matches LeftGrid's scheme starts pressed; the right grid's
                // scheme is not checked.
                List<ColorScheme> schemes = MTSettings.CurrentApp.ColorSchemes.GetSchemeList(ColorSchemeType.QuoteGrid);

                // Clear everything
                ribColors.Items.Clear();

                foreach (ColorScheme aScheme in schemes)
                {
                    var newButton = new C1.Win.C1Ribbon.RibbonToggleButton()
                    {
                        Name = aScheme.ID,
                        Text = aScheme.Name,
                        Tag = aScheme,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "Colors",
                        CanBeAddedToQat = false
                    };
                    newButton.Click += ribColors_Click;

                    ribColors.Items.Add(newButton);

                    if (aScheme.ID == LeftGrid.ColorSchemeID)
                    {
                        newButton.Pressed = true;
                    }
                }

                // wrap to another column if we're running low on space
                ribColors.GripHandleVisible = (ribColors.Items.Count > ribColors.MaxDropDownItems);
            }
            catch (Exception ex)
            {
                // Errors raised after the window has closed or been disposed are dropped without
                // being reported.
                if (IsClosed || IsDisposed) return;

                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void PopulateSources(object dummy = null)
        {
            // The current StreamerID is captured so that the matching source can be selected again
            // after the list is rebuilt.
            if (IsClosed || IsDisposed) return;

            string originalStreamerID = StreamerID;
            int streamerInx = -1;
            int index = 0;

            try
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"OptionChainWindow.PopulateSOURCES - STARTED. Symbol={StrSymbol}, WinID={WinID}");

                List<SiteSettingsGeneric> siteList = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.OptionQuote);
                List<SiteSettingsUser> siteSettings = MTSettings.Sites.Values.ToList();

                // Sorting by descending on a bool puts sites marked Pinned in the user settings
                // first; each group is then sorted by name.
                List<SiteSettingsGeneric> sortedList = siteList.OrderByDescending(site => siteSettings.Exists(X => X.NodeID == site.ID && X.Pinned)).ThenBy(site => site.Name).ToList();

                ribCmbSource.Items.Clear();
                string lastName = null;
                if (sortedList != null && sortedList.Count > 0) lastName = sortedList[0].Name;

                foreach (SiteSettingsGeneric aSite in sortedList)
                {
                    // A separator is added whenever a name sorts before the previous one, which
                    // can only happen where pinned sites end and unpinned ones start. For example,
                    // pinned "Zeta" followed by "Alpha" gets one, while pinned "Alpha" followed by
                    // "Beta" does not.
                    if (lastName != null && string.Compare(aSite.Name, lastName) < 0)
                    {
                        // We have the wrong sortLetter.  Add a separator
                        index = ribCmbSource.Items.Add(new C1.Win.C1Ribbon.RibbonLabel("---------------------------------"));
                    }
                    lastName = aSite.Name;

                    var newButton = new C1.Win.C1Ribbon.RibbonButton()
                    {
                        Name = aSite.ID,
                        Text = aSite.Name,
                        Tag = aSite
                    };

                    index = ribCmbSource.Items.Add(newButton);
                    if (aSite.ID == originalStreamerID)
                    {
                        streamerInx = index;
                    }
                }

                // If the previous source is no longer listed, the selection text is cleared
                // instead of falling back to another entry.
                if (streamerInx >= 0)
                    ribCmbSource.SelectedIndex = streamerInx;
                else
                    ribCmbSource.Text = null;

                // wrap to another column if we're running low on space
                ribCmbSource.GripHandleVisible = (ribCmbSource.Items.Count > ribCmbSource.MaxDropDownItems);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"OptionChainWindow.PopulateSOURCES - FINISHED. Symbol={StrSymbol}, WinID={WinID}");
            }
        }

        private void PopulateColLayouts(C1.Win.C1Ribbon.RibbonItemCollection Items, EventHandler ClickHandler)
        {
            try
            {
                //Recent layouts
                List<RecentFileItem> fileList = null;
                // Each recent column-layout file becomes a button that uses the caller's click
                // handler, so the same list can fill different ribbon menus. Any failure,
                // including a null list, is logged.
                fileList = MTSettings.GetRecentFiles(MTSettings.RecentFileType.OptChainColLayout);

                // Clear everything
                Items.Clear();

                foreach (RecentFileItem aFile in fileList)
                {
                    C1.Win.C1Ribbon.RibbonButton newButton = new C1.Win.C1Ribbon.RibbonButton()
                    {
                        Name = aFile.NodeID,
                        Text = aFile.Name,
                        Tag = aFile,
                        SelectableInListItem = false,
                        CanBeAddedToQat = false
                    };
                    newButton.Click += ClickHandler;

                    Items.Add(newButton);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }


        private void PopulateChainType()
        {
            string selText = null;
            var menu = ribChainType;
            menu.Items.Clear();
            // Every OptionChainType except None gets a toggle button in the "ChainType" group, in
            // enum order.
            OptionChainType[] types = (OptionChainType[])Enum.GetValues(typeof(OptionChainType));
            for (int i = 0; i < types.Length; ++i)
            {
                OptionChainType aType = types[i];
                if (aType == OptionChainType.None)
                    continue;

                var btn = new C1.Win.C1Ribbon.RibbonToggleButton()
                {
                    Name = aType.ToString(),
                    Text = Util.EnumUtil.GetEnumString(aType),
                    Tag = aType,
                    SelectableInListItem = false,
                    CanDepress = true,
                    ToggleGroupName = "ChainType",
                };
                btn.Click += ChainType_Click;
                // The button for the current ChainType starts pressed, and its text is appended to
                // the menu label. If nothing matches, selText stays null and only LABEL_ChainType
                // is shown.
                if (ChainType == aType)
                {
                    btn.Pressed = true;
                    selText = btn.Text;
                }

                menu.Items.Add(btn);
            }

            menu.GripHandleVisible = (menu.Items.Count > menu.MaxDropDownItems);
            menu.Text = $"{LABEL_ChainType}{selText}";
        }
    }
}
