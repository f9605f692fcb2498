/*
 * Keeps a grid of the application's registered windows, one row per window, with a hidden window
 * ID, a type description, a minimized marker, the window's symbol with its link-color image, and
 * its title. Start subscribes to the window manager's Changed event and to the 26 symbol-link
 * colors, and starts a one-second timer. Each of these triggers calls Populate, which hands
 * _populate to a delayed action so that triggers arriving together run a single pass. _populate
 * matches rows to the manager's window list by window ID: it updates matching rows, adds rows for
 * new windows, removes rows for windows that are gone, and then restores the earlier sort and
 * scroll position. The context menu is rebuilt from the current selection each time it opens, and
 * its actions post work to each target window's own UI thread. Stop undoes Start's subscriptions
 * and disposes the timer, and CloseCleanup also disposes the link images.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Init captures SynchronizationContext.Current and builds a TaskScheduler from it, which
    /// throws when no context is current. The grid must therefore be constructed on a UI thread,
    /// and UIPost and UISend later reach that thread.
    /// </summary>
    internal class WindowListGrid : BaseGrid
    {
        #region Member data
        /// <summary>
        /// Read by Init's posted setup, Start, WinMenu and UpdateGridSettings. When it is null or
        /// not themed, the grid uses the default color scheme and the menu uses no custom renderer.
        /// </summary>
        public MTRibbonForm formParent;

        /// <summary>
        /// Example: a content window with StoredID 12 and title "Chart" shows "12: Chart". A window
        /// that is not an MTContentWindow gets only ": " as the prefix, because the null ID
        /// concatenates as empty.
        /// </summary>
        private bool _devShowStoredID = false;  // Displays the window's stored ID as a prefix to the window title
        /// <summary>
        /// Created lazily by WinMenu. UpdateGridSettings sets it back to null so that the next read
        /// builds a menu with the current renderer.
        /// </summary>
        private ContextMenuStrip _winMenu = null;
        /// <summary>
        /// Assigned in Start and cleared in Stop. _populate and every menu action dereference it to
        /// list windows or to look up a window by the ID stored in a row.
        /// </summary>
        private RegWinManager RWinManager = null;
        /// <summary>
        /// Created in Start only when it is null, and disposed and set to null in Stop, so a Start
        /// after a Stop creates a new timer.
        /// </summary>
        private System.Threading.Timer winTimer = null;
        private object winLock = new object();
        /// <summary>
        /// Set while WinTimerCallback runs, so that a tick arriving during an earlier one returns
        /// instead of queuing another populate.
        /// </summary>
        private bool inWinUpdate = false;
        /// <summary>
        /// Starts true, so Populate and _populate do nothing until Start runs. Marked volatile
        /// because the timer callback reads it on a thread-pool thread.
        /// </summary>
        private volatile bool Stopped = true;
        /// <summary>
        /// Holds link-color images for colors 1 through 26, keyed by MTLinkColor. A color with no
        /// entry, such as MTLinkColor.None, clears the symbol cell's image instead.
        /// </summary>
        private Dictionary<MTLinkColor, Image> linkMap = null;
        private MTDragDropManager DDManager = null;
        /// <summary>
        /// Every populate request goes through this delayed action rather than running _populate
        /// directly.
        /// </summary>
        private MTDelayedAction DelayedActionPopulate = null;

        private SynchronizationContext _syncContext = null;
        private TaskScheduler _uiTaskScheduler = null;
        #endregion

        /// <summary>
        /// Each value is a column's starting index, and its name is used as that column's Name.
        /// LAST lets PopulateColumns size the grid as LAST + 1 = 5 columns.
        /// </summary>
        private enum ColID
        {
            ID = 0,
            Type = 1,
            Minimized = 2,
            Symbol = 3,
            Title = 4,
            LAST = 4
        }

        #region Create
        /// <summary>
        /// Runs Init directly, so an exception thrown by Init reaches the caller. The keyed
        /// constructor logs such an exception instead.
        /// </summary>
        public WindowListGrid()
        {
            formParent = null;

            Init();
        }
        /// <summary>
        /// Passes the key to BaseGrid, then runs Init. Any exception from Init is logged and
        /// swallowed, so construction still succeeds.
        /// </summary>
        public WindowListGrid(string runtimeKey)
            : base(runtimeKey)
        {
            try
            {
                Init();
            }
            catch (System.Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        private void Init()
        {
            _syncContext = SynchronizationContext.Current;
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Created with the current synchronization context so that the delayed _populate can
            // be run back on the UI thread. Failures inside the action are logged rather than
            // raised.
            DelayedActionPopulate = new MTDelayedAction(MTSettings.PERFORMANCE_NEWS_SLEEP, "WindowListGrid: Populate", SynchronizationContext.Current);
            DelayedActionPopulate.ErrorAction = MTErrorObj.Actions.Log;

            // The appearance setup is posted, not run inline, so it runs from the message loop
            // after the constructor has returned. By then the caller may already have set
            // formParent.
            UIPost(delegate(object state)
            {
                try
                {
                    if (MTLogging.Level(10))
                        Debug.WriteLine(String.Format("WindowListGrid - INIT - Inside the POST"), "~INF~");

                    // Docs directs us not to set this directly anymore but still works and is only way to reliably disable the tree col w/o ensuing headaches
                    bool useC1Lock = MTManagedWindow.UseC1Lock;
                    // The flag is read once into a local, so Enter and Exit stay paired even if
                    // MTManagedWindow.UseC1Lock changes while the tree style is being set.
                    if (useC1Lock)
                        Monitor.Enter(MTManagedWindow.C1Lock);
                    try
                    {
                        this.Tree.Style = TreeStyleFlags.None;
                        this.FocusRect = FocusRectEnum.None;
                    }
                    finally
                    {
                        if (useC1Lock)
                            Monitor.Exit(MTManagedWindow.C1Lock);
                    }
                    AllowDragging = AllowDraggingEnum.None;
                    AllowEditing = false;
                    AllowSorting = AllowSortingEnum.SingleColumn;
                    ColumnInfo = "0,0,0,0,0,95,Columns:";
                    Dock = DockStyle.Fill;
                    DropMode = DropModeEnum.Manual; // So we can control the drop actions ourselves
                    Font = new System.Drawing.Font("Microsoft Sans Serif", (float)8.25, FontStyle.Regular);
                    // Clears all rows. PopulateColumns then adds back the single fixed header row.
                    Rows.Count = 0;
                    Rows.DefaultSize = 19;
                    Rows.Fixed = 0;
                    VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
                    HighlightFullRow = true;
                    SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.ListBox;
                    ExtendLastCol = true;

                    // Uses the WinMenu getter, which creates the menu on first use.
                    ContextMenuStrip = WinMenu;

                    // With no parent form, or an unthemed one, a null scheme is passed. Otherwise
                    // the grid scheme is derived from the application's visual style.
                    if (formParent == null || !formParent.IsThemed)
                        SetColorScheme((string)null);
                    else
                        SetColorScheme(MTThemes.GetGridSchemeFromStyle(MTRibbonForm.AppVisualStyle));

                    // Columns are built before Populate, because _populate returns early while
                    // fewer than four columns exist. Populate itself does nothing until Start has
                    // cleared Stopped.
                    PopulateColumns();
                    Populate();
                }
                catch (System.Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                }
            }, null);

            // Update global grid settings
            MTSettings.GridSettingsChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_GridSettingsChanged);
            // Both handlers post back to the UI thread and then call Populate, which is a no-op
            // while the grid is stopped.
            MTSettings.TypeFormatChanged += MTSettings_TypeFormatChanged;

            // For drag-drop
            DropMode = DropModeEnum.Manual; // So we can control the drop actions ourselves
            DDManager = new MTDragDropManager();
            // Only dragged grid columns are accepted. ColumnDropHandler further restricts drops to
            // columns dragged from this same grid.
            DDManager.PermittedDropTypes = new string[] { "PRIRONOR.QuoteGridColumn" };
            DDManager.AllowRowDragging = false;
            DDManager.AllowColDragging = true;

            // Load the link symbol bitmaps
            linkMap = new Dictionary<MTLinkColor, Image>();
            // The 1..26 range is the same one Start subscribes to, so every link color a window
            // can report has an image.
            for (int i = 1; i <= 26; i++)
            {
                linkMap.Add((MTLinkColor)i, MTLinkSymbolObject.GetLinkImageStatic((MTLinkColor)i, false));
            }
        }
        #endregion

        #region Instance Members

        /// <summary>
        /// Calls Stop before disposing the images. A _populate that runs afterward then returns at
        /// its Stopped check instead of drawing with disposed bitmaps.
        /// </summary>
        public void CloseCleanup()
        {
            Stop();
            if (linkMap != null)
            {
                var imageColl = linkMap.Values;
                if (imageColl != null)
                    foreach (Image img in imageColl)
                        img.Dispose();
                linkMap = null;
            }
        }

        /// <summary>
        /// Returns at once if the grid is already running or is in the designer. The passed manager
        /// is dereferenced immediately to subscribe to its Changed event.
        /// </summary>
        public void Start(RegWinManager passedWinManager)
        {
            if (!Stopped)
                return;

            if (DesignTimeHelper.IsInDesignMode)
                return;

            try
            {
                if (MTLogging.Level(10))
                    Debug.WriteLine($"WindowListGrid - STARTING", "~INF~");

                // Cleared before the subscriptions and the timer are set up, so that events fired
                // right away are not dropped by the Stopped check in Populate.
                Stopped = false;

                RWinManager = passedWinManager;
                RWinManager.Changed += new RegWinChangedEventHandler(RWinManager_Changed);

                for (int i = 1; i <= 26; i++)
                {
                    // Each color is subscribed separately with the same handler. Stop removes them
                    // all with one Unsubscribe call by handler.
                    MTSettings.SymbolLinkMgr.Subscribe((MTLinkColor)i, SymbolLink_Changed);
                }

                // Create the native window update timer
                if (winTimer == null)
                {
                    // The timer is constructed without a schedule. Change(0, 1000) then starts it
                    // immediately and repeats every 1000 ms on thread-pool threads.
                    winTimer = new System.Threading.Timer(new TimerCallback(WinTimerCallback));
                    winTimer.Change(0, 1000);
                }

                // Reapplies the color scheme and full-row highlight, rebuilds the columns, queues
                // a populate and rebuilds the menu. This runs on the UI thread after Start
                // returns.
                UIPost(delegate (object state)
                {
                    try
                    {
                        if (MTLogging.Level(10))
                            Debug.WriteLine($"WindowListGrid - STARTING - Inside the POST", "~INF~");

                        if (formParent == null || !formParent.IsThemed)
                            SetColorScheme((string)null);
                        else
                            SetColorScheme(MTThemes.GetGridSchemeFromStyle(MTRibbonForm.AppVisualStyle));

                        HighlightFullRow = true;
                        PopulateColumns();
                        Populate();
                        PopulateWinMenu(WinMenu);
                    }
                    catch (System.Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    }
                }, null);
            }
            catch (System.Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Can be called repeatedly, because every step checks for null or has its exceptions
        /// swallowed. Stopped is set first, so a timer tick or delayed populate that starts after
        /// this point returns at once.
        /// </summary>
        public void Stop()
        {
            Stopped = true;

            if (MTLogging.Level(10))
                Debug.WriteLine("WindowListGrid - STOPPED");

            if (RWinManager != null)
            {
                // Removing through a new delegate instance works because delegate equality
                // compares the target object and the method.
                RWinManager.Changed -= new RegWinChangedEventHandler(RWinManager_Changed);
                RWinManager = null;
            }

            try
            {
                if (winTimer != null)
                {
                    winTimer.Dispose();
                    winTimer = null;
                }
            }
            catch (System.Exception)
            {
            }
            try
            {
                MTSettings.SymbolLinkMgr.Unsubscribe(SymbolLink_Changed);
            }
            catch (System.Exception)
            {
            }
        }

        public void SaveView()
        {
        }

        /// <summary>
        /// Runs under CellUpdateLock and inside BeginUpdate/EndUpdate. Setting Rows.Count to 1
        /// discards all data rows and leaves only the header, so a Populate is needed afterward to
        /// refill the grid.
        /// </summary>
        private void PopulateColumns()
        {
            lock (CellUpdateLock)
            {
                BeginUpdate();

                try
                {
                    Cols.Count = (int)ColID.LAST + 1;
                    Rows.Count = 1;
                    Cols.Fixed = 0;
                    Rows.Fixed = 1;

                    for (int c = 0; c < Cols.Count; c++)
                    {
                        Column col = Cols[c];

                        // Columns are named after their ColID entries, and _populate finds them by
                        // these names.
                        col.Name = ((ColID)c).ToString();

                        switch ((ColID)c)
                        {
                            // Holds the window ID as a long and is hidden. _populate uses it as
                            // the row key, and the menu actions cast it back to long to look up
                            // the window.
                            case ColID.ID:
                                col.DataType = typeof(long);
                                col.Visible = false;
                                break;
                            case ColID.Type:
                                col.DataType = typeof(System.String);
                                col.Caption = "Type";
                                col.Width = 70;
                                break;
                            case ColID.Symbol:
                                col.DataType = typeof(System.String);
                                col.Caption = "Symbol";
                                col.Width = 70;
                                break;
                            case ColID.Title:
                                col.DataType = typeof(System.String);
                                col.Caption = "Title";
                                col.Width = 140;
                                break;
                            // A narrow fixed-width column that _populate fills with "X" for
                            // minimized windows and with an empty string otherwise.
                            case ColID.Minimized:
                                col.DataType = typeof(System.String);
                                col.Caption = "M";
                                col.AllowResizing = false;
                                col.Width = 15;
                                break;
                        }
                    }
                }
                finally
                {
                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Returns while stopped. Otherwise it only schedules _populate, so it is cheap to call
        /// from the timer, window, link and settings events.
        /// </summary>
        private void Populate()
        {
            if (Stopped)
                return;

            DelayedActionPopulate.ActionDelayedRestart(_populate, false);
        }
        /// <summary>
        /// Reconciles rows against RWinManager's current list. Errors in a single record are logged
        /// per row, and failures outside the row loop are logged once.
        /// </summary>
        private void _populate()
        {
            try
            {
                if (Stopped)
                    return;
                // Guards against a populate that runs before PopulateColumns has built the
                // columns.
                if (Cols.Count < 4)
                    return;

                List<RegWindowRec> winList = RWinManager.ToList();
                // An empty list removes all data rows and keeps only the fixed header row.
                if (winList == null || winList.Count == 0)
                {
                    // Truncating to Rows.Fixed keeps only the header row.
                    lock (CellUpdateLock)
                        Rows.Count = Rows.Fixed;
                    return;
                }

                Row r = null;
                lock (CellUpdateLock)
                {
                    BeginUpdate();

                    try
                    {
                        // Restores the header row if the rows were cleared entirely.
                        if (Rows.Count == 0)
                            Rows.Count = 1;

                        string winType = null;
                        string winSymbol = null;
                        // The active sort is captured here so it can be reapplied after rows have
                        // been added. New rows are appended at the bottom and would otherwise
                        // break the order.
                        SortFlags currentSort = (SortColumn == null ? SortFlags.None : SortColumn.Sort);
                        int currentSortCol = (SortColumn == null ? -1 : SortColumn.Index);

                        // Indexes are looked up by name because a drag-drop can move columns, so a
                        // column's position may no longer match its ColID value.
                        int colIDID = Cols[ColID.ID.ToString()].Index;
                        int colIDType = Cols[ColID.Type.ToString()].Index;
                        int colIDSymbol = Cols[ColID.Symbol.ToString()].Index;
                        int colIDTitle = Cols[ColID.Title.ToString()].Index;
                        int colMin = Cols[ColID.Minimized.ToString()].Index;

                        // Populate a list of current symbols in the grid
                        Dictionary<object, Row> currentRows = Rows.Cast<Row>().Where(row => row.Index >= Rows.Fixed).ToDictionary(R => R[colIDID]);

                        // The scroll position is restored at the end, so that adding, removing and
                        // sorting rows does not make the list jump.
                        Point scrollPos = ScrollPosition;

                        bool R_isnew = false;

                        foreach (RegWindowRec rec in winList)
                        {
                            try
                            {
                                // Null entries in the list are skipped.
                                if (rec == null)
                                {
                                    continue;
                                }

                                // don't list the floating logo
                                if (rec.Type.Contains(nameof(MTDashboard)) || rec.Type.Contains(nameof(FloatingLogoWin)))
                                {
                                    continue;
                                }

                                // A matched row is removed from currentRows, so the rows left at
                                // the end belong to windows that are no longer listed. Example:
                                // rows for IDs 5, 7 and 9 with a list of 5, 9 and 12 updates 5 and
                                // 9, adds 12 and removes 7.
                                if (currentRows.ContainsKey(rec.WinID))
                                {
                                    r = currentRows[rec.WinID];
                                    currentRows.Remove(rec.WinID);
                                    R_isnew = false;
                                }
                                else
                                {
                                    R_isnew = true;
                                    r = Rows.Add();
                                    r[colIDID] = rec.WinID;
                                    r.UserData = rec.Win.GetType(); // Add the type as the row UserData, used by other functions like checking for 'Implementations'
                                }

                                // Get the window Title and Window SymbolLink
                                MTLinkColor slink = MTLinkColor.None;
                                winType = rec.Type;
                                // Option chains get a suffix from LinkOptionSymbol that selects
                                // one of two cases below: OPTION shows the option symbol, and ROOT
                                // shows the stored symbol.
                                if (winType == "PRIRONOR.OptionChainWindow")
                                {
                                    if(((OptionChainWindow)rec.Win).LinkOptionSymbol)
                                        winType += "OPTION";
                                    else
                                        winType += "ROOT";
                                }

                                // Sets the link color and symbol cell for each known window type.
                                // Types not listed keep slink as None and leave the symbol cell
                                // unchanged.
                                switch (winType)
                                {
                                    // For these two types only the link color is taken, and the
                                    // symbol cell is not written.
                                    case "PRIRONOR.Trading.TradeAccountView":
                                    case "PRIRONOR.PortfolioWindow":
                                        slink = ((MTContentWindow)rec.Win).SymbolLinkColor;
                                        break;
                                    // The cell shows the news window's current symbol, or an empty
                                    // string when it has none.
                                    case "PRIRONOR.NewsWindow":
                                        winSymbol = rec.Symbol; // Defaults to the stored symbol from db
                                        slink = ((MTContentWindow)rec.Win).SymbolLinkColor;
                                        var nwsSymbol = ((NewsWindow)rec.Win).CurrentSymbol;
                                        if (nwsSymbol == null)
                                            winSymbol = "";
                                        else
                                            winSymbol = nwsSymbol.DisplaySymbol;
                                        r[colIDSymbol] = winSymbol;
                                        break;
                                    // The chain's own symbol is shown. slink stays None, so no
                                    // link image is drawn for this case.
                                    case "PRIRONOR.OptionChainWindowOPTION":
                                        // its option root link color is ignored
                                        winSymbol = ((OptionChainWindow)rec.Win).Symbol.Symbol;
                                        r[colIDSymbol] = winSymbol;
                                        break;
                                    // These types start from the record's stored symbol. A trade
                                    // ticket instead uses its quote panel's symbol, which is null
                                    // if the panel or its symbol is missing.
                                    case "PRIRONOR.ChartWindowIntraday":
                                    case "PRIRONOR.ChartWindowHist":
                                    case "PRIRONOR.RawDataWindow":
                                    case "PRIRONOR.HistDataWindow":
                                    case "PRIRONOR.LevelIIWindow":
                                    case "PRIRONOR.OptionChainWindowROOT":
                                    case "PRIRONOR.OptionRiskWindow":
                                    case "PRIRONOR.PaintbarEditor":
                                    case "PRIRONOR.DOMWindow":
                                    case "PRIRONOR.DepthChartWindow":
                                    case "PRIRONOR.MTDetailedQuote":
                                    case "PRIRONOR.Trading.TradeTicketWindow":
                                        winSymbol = rec.Symbol; // Defaults to the stored symbol from db
                                        string ticker_symbol = (winType == "PRIRONOR.Trading.TradeTicketWindow" ? (rec.Win as PRIRONOR.Trading.TradeTicketWindow)?.quotePanel?.Symbol : winSymbol);
                                        winSymbol = ticker_symbol;
                                        // A null, empty or whitespace symbol clears the cell.
                                        if (String.IsNullOrWhiteSpace(winSymbol))
                                        {
                                            r[colIDSymbol] = null;
                                        }
                                        else
                                        {
                                            // A linked value is split on ':' and the second part
                                            // is parsed as an MTLinkColor. The cell then shows
                                            // that link group's current symbol, or an empty string
                                            // if the group has none. A value with no colon throws
                                            // here, and the per-row catch logs it and skips the
                                            // rest of that row.
                                            if (winSymbol.Contains("SymbolLink"))
                                            {
                                                winSymbol = winSymbol.Split(':')[1];
                                                Enum.TryParse(winSymbol, out slink);
                                                var ms2 = MTSettings.SymbolLinkMgr.GetGroupSymbol(slink);
                                                r[colIDSymbol] = (ms2 == null ? "" : ms2.DisplaySymbol);
                                            }
                                            else
                                            {
                                                // A symbol that the app's symbol data marks as a
                                                // portfolio is shown as "Port. Total" instead of its
                                                // own text.
                                                var sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(winSymbol);
                                                if(sd != null && sd.IsPortfolio)
                                                    winSymbol = "Port. Total";

                                                r[colIDSymbol] = winSymbol;
                                            }
                                        }
                                        break;
                                }

                                // The type column is written only for new rows. An existing row
                                // keeps the value set when it was added, since rows are keyed by
                                // window ID.
                                winType = MTSettings.CurrentApp.GetTypeDesc(winType);
                                if (R_isnew)
                                    r[colIDType] = winType;

                                // A leading "► " marker is removed from the title before it is
                                // displayed.
                                var winTitle = rec.Win.SafeText;
                                if (winTitle?.StartsWith("► ") == true)
                                    winTitle = winTitle.SubstringAfter("► ");
                                if (_devShowStoredID)
                                    winTitle = (rec.Win as MTContentWindow)?.StoredID + ": " + winTitle;
                                r[colIDTitle] = winTitle;

                                // Set the link color
                                if (linkMap.ContainsKey(slink))
                                    SetCellImage(r.Index, colIDSymbol, linkMap[slink]);
                                else
                                    SetCellImage(r.Index, colIDSymbol, null);

                                // Only content windows can show the lock image. All other windows,
                                // and unlocked content windows, get the title image cleared.
                                if (rec.Win is MTContentWindow && ((MTContentWindow)rec.Win).IsLocked)
                                    SetCellImage(r.Index, colIDTitle, PRIRONOR.Properties.Resources.lock_small2);
                                else
                                    SetCellImage(r.Index, colIDTitle, null);

                                r[colMin] = (rec.Win.IsMinimized ? "X" : "");
                            }
                            catch (System.Exception ex1)
                            {
                                // Catching per record lets one failing window be logged without
                                // stopping the other rows from updating.
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex1, null);
                            }
                        }

                        // Remove any rows whose windows no longer exist
                        List<Row> remRows = currentRows.Values.ToList();
                        // Removes the rows whose IDs were not matched by any record in this pass.
                        foreach (Row ir in remRows)
                        {
                            Rows.Remove(ir);
                        }

                        // Sort the grid
                        if (currentSortCol >= 0)
                            Sort(currentSort, currentSortCol);

                        // Applied after the sort so that the saved position wins.
                        ScrollPosition = scrollPos;
                    }
                    catch (Exception ex2)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex2, "WindowListGrid.POPULATE");
                    }
                    finally
                    {
                        // Runs whether or not an exception occurred, so grid redraw is always
                        // turned back on.
                        EndUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }
        #endregion

        #region GridWinMenu

        /// <summary>
        /// Built on first use with the renderer chosen at that moment. The blank item keeps the
        /// strip non-empty, because WinForms cancels opening a ContextMenuStrip that has no items,
        /// and the Opening handler then replaces it.
        /// </summary>
        public ContextMenuStrip WinMenu
        {
            get
            {
                if (_winMenu == null)
                {
                    _winMenu = new ContextMenuStrip();
                    _winMenu.Opening += (object sender, System.ComponentModel.CancelEventArgs e) =>
                    {
                        // The menu is rebuilt on every opening, so its items always reflect the
                        // selection at the moment of the right-click.
                        PopulateWinMenu(WinMenu);
                    };
                    _winMenu.Items.Add(new ToolStripMenuItem());

                    if (formParent != null && formParent.IsThemed)
                        _winMenu.Renderer = new MTThemes.MTToolStripRenderer(new MTThemes.CustomMenuColors(MTRibbonForm.AppVisualStyle), MTRibbonForm.AppVisualStyle);
                    else
                    {
                        _winMenu.Renderer = null;
                    }
                }
                return _winMenu;
            }
        }

        /// <summary>
        /// Clears the menu and rebuilds it from the current Row/RowSel range. Exceptions are
        /// logged, which can leave the menu partly filled.
        /// </summary>
        private void PopulateWinMenu(ContextMenuStrip menu)
        {
            try
            {
                ToolStripMenuItem mnu = null;
                menu.Items.Clear();

                // Determine if in-scope Content windows are in the selection, and if so add the backfill menu
                bool hasCW = false;
                // Row is the cursor row and RowSel the other end of the selection. Min and max
                // give the range whatever the drag direction, so Row = 6 and RowSel = 3 give rows
                // 3 to 6.
                int rowStart = Math.Min(Row, RowSel);
                int rowEnd = Math.Max(Row, RowSel);
                if (Row >= Rows.Fixed &&      // Filter out clicking the header
                    RowSel >= Rows.Fixed)     // Filter out selections on the header
                {
                    for (int i = rowStart; i <= rowEnd; i++)
                    {
                        // The window type stored in UserData by _populate decides whether the
                        // content-window items appear. One content window anywhere in the range is
                        // enough.
                        if (Rows[i].UserData is Type && ((Type)Rows[i].UserData).Implements(typeof(MTContentWindow)))
                        {
                            hasCW = true;
                            break;
                        }
                    }
                    if (hasCW)
                    {
                        // Backfill menu item
                        mnu = new ToolStripMenuItem(String.Format("Backfill Symbols in Selected Window(s)"));
                        MTContentWindow.SetToolStripMenuItemShortcut(mnu, MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Many_Backfill));
                        mnu.Click += (object sender, EventArgs e) =>
                        {
                            BackfillSelected(StreamerSymbolSubType.Backfill);
                        };
                        menu.Items.Add(mnu);

                        // Hist Backfill menu item
                        mnu = new ToolStripMenuItem(String.Format("Hist Backfill Symbols in Selected Window(s)"));
                        mnu.Click += (object sender, EventArgs e) =>
                        {
                            BackfillSelected(StreamerSymbolSubType.HistBackfill);
                        };
                        menu.Items.Add(mnu);

                        menu.Items.Add(new ToolStripSeparator());

                        mnu = new ToolStripMenuItem(String.Format("Lock Selected Window(s)"));
                        mnu.Click += (object sender, EventArgs e) =>
                        {
                            LockUnlockSelected(true);
                        };
                        menu.Items.Add(mnu);

                        mnu = new ToolStripMenuItem(String.Format("Unlock Selected Window(s)"));
                        mnu.Click += (object sender, EventArgs e) =>
                        {
                            LockUnlockSelected(false);
                        };
                        menu.Items.Add(mnu);

                        menu.Items.Add(new ToolStripSeparator());
                    }
                }

                // Bring to front
                mnu = new ToolStripMenuItem("Bring to Front");
                // Bring to Front is disabled when the grid has no data rows.
                if (Rows.Count > Rows.Fixed)
                {
                    mnu.Click += (object sender, EventArgs e) =>
                    {
                        if (RowSel > Row)
                            WinBringToFront(Row, RowSel);
                        else
                            WinBringToFront(RowSel, Row);
                    };
                }
                else
                    mnu.Enabled = false;
                menu.Items.Add(mnu);

                // Restore | Minimize
                if (rowEnd - rowStart > 0)
                {
                    mnu = new ToolStripMenuItem("Restore");
                    mnu.Click += (object sender, EventArgs e) =>
                    {
                        RestoreSelected();
                    };
                    menu.Items.Add(mnu);

                    mnu = new ToolStripMenuItem("Minimize");
                    mnu.Click += (object sender, EventArgs e) =>
                    {
                        MinimizeSelected();
                    };
                    menu.Items.Add(mnu);
                }

                // Close
                mnu = new ToolStripMenuItem(String.Format("Close"));
                // Close is always added. With no valid selection, WinCloseAll clamps the start to
                // Rows.Fixed and the end to Rows.Count - 1, so its loop runs no times.
                mnu.Click += (object sender, EventArgs e) =>
                {
                    if (RowSel > Row)
                        WinCloseAll(Row, RowSel);
                    else
                        WinCloseAll(RowSel, Row);
                };
                menu.Items.Add(mnu);

                menu.Items.Add(new ToolStripSeparator());

                // Select All
                mnu = new ToolStripMenuItem(String.Format("Select All"));
                MTContentWindow.SetToolStripMenuItemShortcut(mnu, MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
                mnu.Click += (object sender, EventArgs e) =>
                {
                    SelectAll();
                };
                menu.Items.Add(mnu);

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// An endRow below zero means only startRow is used. Otherwise endRow is clamped to the
        /// last row, and the window ID is read from column 0 of each row.
        /// </summary>
        private void WinBringToFront(int startRow, int endRow = -1)
        {
            try
            {
                if (startRow < Rows.Fixed)
                    return;

                if (endRow < 0)
                    endRow = startRow;
                else
                    endRow = Math.Min(endRow, Rows.Count - 1);

                for (int i = startRow; i <= endRow; i++)
                {
                    // Only the last window in the range shows the locator, so a multi-row action
                    // produces a single indicator.
                    bool showLocator = i == endRow;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        // Restoring and raising the window is posted to that window's own UI
                        // thread rather than run on the grid's thread.
                        winRec.Win.UIPost(delegate (object state)
                        {
                            if (winRec.Win.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                                winRec.Win.WindowState = System.Windows.Forms.FormWindowState.Normal;
                            winRec.Win.BringToFront(true);

                            if (showLocator)
                                MTSettings.ShowWindowLocator(winRec.Win);
                        }, null);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Same range handling as WinBringToFront, but minimized windows are left alone.
        /// </summary>
        private void WinSendToBack(int startRow, int endRow = -1)
        {
            try
            {
                if (startRow < Rows.Fixed)
                    return;

                if (endRow < 0)
                    endRow = startRow;
                else
                    endRow = Math.Min(endRow, Rows.Count - 1);

                for (int i = startRow; i <= endRow; i++)
                {
                    bool lastWin = i == endRow;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        winRec.Win.UIPost(delegate (object state)
                        {
                            if (winRec.Win.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                                winRec.Win.SendToBack();
                        }, null);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Returns when either end of the selection is on the header. Each window in the range is
        /// minimized on its own UI thread unless it is already minimized.
        /// </summary>
        private void MinimizeSelected()
        {
            if (Row < Rows.Fixed || RowSel < Rows.Fixed)
                return;
            int rowStart = Math.Min(Row, RowSel);
            int rowEnd = Math.Max(Row, RowSel);

            for (int i = rowStart; i <= rowEnd; i++)
                try
                {
                    if (i < Rows.Fixed)
                        continue;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        winRec.Win.UIPost(delegate (object state)
                        {
                            if (winRec.Win.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                            {
                                winRec.Win.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                            }
                        }, null);
                    }
                }
                catch (System.Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
        }

        /// <summary>
        /// Only minimized windows in the range are restored, and each restored one is also brought
        /// to the front.
        /// </summary>
        private void RestoreSelected()
        {
            if (Row < Rows.Fixed || RowSel < Rows.Fixed)
                return;
            int rowStart = Math.Min(Row, RowSel);
            int rowEnd = Math.Max(Row, RowSel);

            for (int i = rowStart; i <= rowEnd; i++)
                try
                {
                    if (i < Rows.Fixed)
                        continue;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        winRec.Win.UIPost(delegate (object state)
                        {
                            if (winRec.Win.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                            {
                                winRec.Win.WindowState = System.Windows.Forms.FormWindowState.Normal;
                                winRec.Win.BringToFront(true);
                            }
                        }, null);
                    }
                }
                catch (System.Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
        }

        /// <summary>
        /// Every record is looked up before any window is closed. Closing can raise the manager's
        /// Changed event, so all IDs are read from the rows before they can change.
        /// </summary>
        private void WinCloseAll(int rowStart, int rowEnd)
        {
            try
            {
                rowStart = Math.Max(rowStart, Rows.Fixed);
                rowEnd = Math.Min(rowEnd, Rows.Count - 1);

                List<RegWindowRec> selWinRecs = new List<RegWindowRec>();
                for (int i = rowStart; i <= rowEnd; i++)
                {
                    RegWindowRec rwin = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (rwin != null)
                        selWinRecs.Add(rwin);
                }
                foreach (RegWindowRec rwin in selWinRecs)
                {
                    rwin.CloseWindow();
                }
            }
            catch (System.Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Skips rows whose stored type does not implement MTContentWindow. Chart windows pass a
        /// null symbol to Backfill, and other windows pass their StrSymbol.
        /// </summary>
        public void BackfillSelected(StreamerSymbolSubType backfillType)
        {
            if (Row < Rows.Fixed || RowSel < Rows.Fixed)
                return;
            int rowStart = Math.Min(Row, RowSel);
            int rowEnd = Math.Max(Row, RowSel);

            for (int i = rowStart; i <= rowEnd; i++)
                try
                {
                    if (i < Rows.Fixed)
                        continue;
                    // A row whose UserData is not a Type throws here, and the per-row catch logs
                    // it and moves on to the next row.
                    Type t = (Type)Rows[i].UserData;
                    if (! t.Implements(typeof(MTContentWindow)))
                        continue;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        winRec.Win.UIPost(delegate (object state)
                        {
                            try
                            {
                                string strSymbol = null;
                                if (!(winRec.Win is ChartWindow))
                                    strSymbol = (winRec.Win as MTContentWindow).StrSymbol;
                                (winRec.Win as MTContentWindow).Backfill(MTSettings.DefaultBackfillSourceID, backfillType, strSymbol);
                            }
                            catch (System.Exception ex)
                            {
                                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                                MTError.AddError(err);
                            }
                        }, null);

                    }
                }
                catch (System.Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
        }

        /// <summary>
        /// Applies SetLockedOnScreen to each content window in the selection, on that window's UI
        /// thread.
        /// </summary>
        public void LockUnlockSelected(bool Lock)
        {
            if (Row < Rows.Fixed || RowSel < Rows.Fixed)
                return;
            int rowStart = Math.Min(Row, RowSel);
            int rowEnd = Math.Max(Row, RowSel);

            for (int i = rowStart; i <= rowEnd; i++)
                try
                {
                    if (i < Rows.Fixed)
                        continue;
                    Type t = (Type)Rows[i].UserData;
                    if (!t.Implements(typeof(MTContentWindow)))
                        continue;
                    var winRec = RWinManager.GetRegWindow((long)this[i, 0]);
                    if (winRec != null)
                    {
                        if (winRec.Win is MTContentWindow)
                            winRec.Win.UIPost(delegate (object state)
                            {
                                ((MTContentWindow)winRec.Win).SetLockedOnScreen(Lock);
                            }, null);
                    }
                }
                catch (System.Exception ex)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                    MTError.AddError(err);
                }
        }
        #endregion WinMenu

        #region Public Functions

        /// <summary>
        /// This function is used to refresh/apply global grid settings to the current instance of the grid
        /// </summary>
        public void UpdateGridSettings()
        {
            try
            {
                // Dropping the cached menu makes WinMenu build a new one, so a theme change also
                // reaches the menu's renderer.
                _winMenu = null;
                ContextMenuStrip = WinMenu;
                HighlightFullRow = MTSettings.GRID_HighlightFullRow;
                SubtotalPosition = (MTSettings.GRID_TotalsOnTop) ? SubtotalPositionEnum.AboveData : SubtotalPositionEnum.BelowData;

                MTRibbonForm.ResetGridGlyphs(this);
                if (formParent == null || !formParent.IsThemed)
                {
                    SetColorScheme(MTSettings.CurrentColorSchemeID);
                }
                else
                    SetColorScheme(MTThemes.GetGridSchemeFromStyle(MTRibbonForm.AppVisualStyle));

                // Alternate-row styling is cleared, then merged back in only when striping is on
                // and an alternate style exists.
                Styles.Alternate.Clear();
                if (StripeRows && StyleAlternate != null)
                {
                    Styles.Alternate.MergeWith(StyleAlternate);
                }
            }
            catch (System.Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        #endregion

        #region Private functions
        private void UpdateDisplayFormats()
        {
        }
        #endregion

        #region MTConode Event Handling

        /// <summary>
        /// Window adds, removes and changes only schedule a populate.
        /// </summary>
        private void RWinManager_Changed(object sender, RegWinChangedEventArgs e)
        {
            Populate();
        }
        private void SymbolLink_Changed(object sender, SymbolLinkChangedArgs args)
        {
            Populate();
        }

        #endregion

        #region Grid Event Handling
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // Brings just the current row's window to the front. A header row is rejected inside
            // WinBringToFront.
            WinBringToFront(Row);
        }

        /// <summary>
        /// Runs on a thread-pool thread every second. It only schedules a populate, and inWinUpdate
        /// keeps overlapping ticks from queuing more than one.
        /// </summary>
        private void WinTimerCallback(object state)
        {
            if (Stopped)
                return;

            if (inWinUpdate)
                return;

            inWinUpdate = true;

            try
            {
                Populate();
            }
            catch (System.Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
            finally
            {
                inWinUpdate = false;
            }
        }

        /// <summary>
        /// These streamer handlers all just schedule a populate.
        /// </summary>
        private void streamer_SymbolListChanged(object sender, EventArgs e)
        {
            Populate();
        }

        private void streamer_StatusChanged(object sender, Streamer.Streamer.StatusChangedEventArgs e)
        {
            Populate();
        }

        private void streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// When a streamer is added, its state, status and symbol-list events are hooked to
        /// Populate. A removal hooks nothing, and both cases still schedule a populate.
        /// </summary>
        private void StreamSys_StreamersChanged(object sender, ValueChangedEventArgs<long> e)
        {
            if (Stopped)
                return;

            switch (e.ChangeType)
            {
                case ValueChangeType.Added:
                    var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(e.ChangedValue);
                    if (streamer != null)
                    {
                        streamer.StateChanged += new Streamer.Streamer.StateChangedHandler(streamer_StateChanged);
                        streamer.StatusChanged += new Streamer.Streamer.StatusChangedHandler(streamer_StatusChanged);
                        streamer.SymbolListChanged += new Streamer.SymbolListChangedHandler(streamer_SymbolListChanged);
                    }
                    break;
                case ValueChangeType.Removed:
                    break;
            }

            Populate();
        }

        /// <summary>
        /// Drag-drop tracking starts here before the row logic runs. Any exception from either step
        /// is swallowed.
        /// </summary>
        protected override void OnBeforeMouseDown(BeforeMouseDownEventArgs e)
        {
            base.OnBeforeMouseDown(e);
            try
            {
                DDManager.OnGridBeforeMouseDown(this, e);

                // Set the grid row to the row clicked (the normal behavior is to only change row focus if used clicks on a specific cell)
                var row = HitTest(e.X, e.Y).Row;
                // The cursor moves only when the click lands outside the selection, so a
                // right-click inside a multi-row selection keeps it for the menu. With rows 3 to 6
                // selected, a click on 5 keeps the selection and a click on 8 moves to row 8.
                if (!Selection.IsValid || row < Selection.TopRow || Selection.BottomRow < row)
                {
                    BeginUpdate();
                    // The scroll position is saved and restored around the Row change, so clicking
                    // a row does not scroll the grid.
                    var sp = ScrollPosition;
                    Row = row;
                    ScrollPosition = sp;
                    EndUpdate();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These drag overrides call the base handler first and then pass the event to DDManager.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            DDManager.OnGridDragEnter(this, e);
        }
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            DDManager.OnGridDragLeave(this, e);
        }
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            DDManager.OnDragOver(this, e);
        }
        /// <summary>
        /// A column of this grid dropped on it moves to the drop position (the only drop type permitted).
        /// </summary>
        private bool ColumnDropHandler(C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target)
        {
            // Drops of any other format, or of columns dragged from another grid, are refused by
            // returning false.
            if (DataType != MTDragDropManager.FormatColumn || DDManager.DragSource != gridTarget) return false;
            Column col = e.Data.GetData(DataType) as Column;
            if (col == null) return false;
            int column = col.Index;
            // A target past the last column clamps to the last one; moving right is reduced by one,
            // because taking out the source column shifts the later ones left.
            if (target > gridTarget.Cols.Count - 1) target = gridTarget.Cols.Count - 1;
            else if (column < target) target--;
            // Example with 5 columns: dragging column 1 to target 3 moves it to 2, and a target of
            // 7 is clamped to 4.
            col.Move(target);
            return true;
        }
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            DDManager.OnGridDragDrop(this, e, ColumnDropHandler);
        }
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            DDManager.OnGiveFeedback(this, e);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            DDManager.OnGridMouseEnter(this, e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DDManager.OnGridMouseMove(this, e);
        }

        /// <summary>
        /// DDManager is given the containing form each time the grid is re-parented.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            DDManager.ParentForm = FindForm();
        }

        /// <summary>
        /// Settings events may arrive on any thread, so the grid update is posted to the UI thread
        /// before populating.
        /// </summary>
        private void MTSettings_GridSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIPost(delegate (object state)
            {
                UpdateGridSettings();
                Populate();
            }, null);
        }

        void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UIPost(delegate (object state)
            {
                UpdateDisplayFormats();
                Populate();
            }, null);
        }

        /// <summary>
        /// The context captured by Init, which UIPost and UISend use.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SynchronizationContext SyncContext
        {
            get { return _syncContext; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler
        {
            get { return _uiTaskScheduler; }
        }

        /// <summary>
        /// Queues the code on the captured context without waiting. The cast throws
        /// InvalidCastException for any delegate that is not a SendOrPostCallback, and that
        /// exception is not caught here.
        /// </summary>
        public void UIPost(Delegate code, object state = null)
        {
            if (IsDisposed)
                return;
            try
            {
                // InvalidAsynchronousStateException, raised when the target thread has gone, is
                // logged together with the delegate's text.
                SyncContext.Post((SendOrPostCallback)code, state);
            }
            catch (InvalidAsynchronousStateException iasex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, iasex, code.ToString());
                MTError.AddError(err);
            }
        }
        /// <summary>
        /// Typed overload. It returns without posting once the grid is disposed.
        /// </summary>
        public void UIPost(SendOrPostCallback code, object state = null)
        {
            if (IsDisposed)
                return;
            try
            {
                SyncContext.Post(code, state);
            }
            catch (InvalidAsynchronousStateException iasex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, iasex, code.ToString());
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Blocks until the code has run on the captured context. On the UI thread itself, the
        /// WinForms context runs the code inline.
        /// </summary>
        public void UISend(Delegate code, object state = null)
        {
            if (IsDisposed)
                return;
            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);
            }
            catch (InvalidAsynchronousStateException iasex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, iasex, code.ToString());
                MTError.AddError(err);
            }
        }
        /// <summary>
        /// Typed blocking overload, with the same disposed check and error logging as the posting
        /// overloads.
        /// </summary>
        public void UISend(SendOrPostCallback code, object state = null)
        {
            if (IsDisposed)
                return;
            try
            {
                SyncContext.Send(code, state);
            }
            catch (InvalidAsynchronousStateException iasex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, MiscUtil.StackTrace, iasex, code.ToString());
                MTError.AddError(err);
            }
        }

        #endregion
    }
}
