/*
 * Shows a quote grid in a ribbon window and lets the user pick trading accounts, then keeps
 * streamer subscriptions in step with that choice. The account menu is built once, on its first
 * drop-down or on load. Every click updates SelectedAccounts, then OnAccountsChanged raises
 * AccountsChanged and diffs the selection against subcribedAccounts to call the virtual
 * AccountSubscribe and AccountUnsubscribe hooks. With synchronisation on, the shared settings list
 * is overwritten and the static SyncedAccountsChanged event makes every other open window copy it
 * on its UI thread. Position recalculations from all windows go into one static queue that a
 * single static delayed action drains. PopulateColumns rebuilds the grid from the current view
 * with three fixed leading columns, and GetParams/SetParams carry colour scheme, selection and
 * position flags through saved layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.Util.ServerShared;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using System.Threading;
using PRIRONOR.Streamer;
using C1.Win.C1Input;
using PRIRONOR.RScriptBase;

namespace PRIRONOR.Trading
{
    public partial class TradeAdminBase : MTContentWindow, ISharableObject
    {
        /// <summary>
        /// Ribbon items and the quote grid below are created, placed and wired to their click
        /// handlers by InitializeComponent. They are protected, so derived windows can read them or
        /// add ribbon items.
        /// </summary>
        protected RibbonTab ribTabMain;
        protected RibbonGroup ribGroupMain;
        protected RibbonMenu ribCmbAccounts;
        protected RibbonGroup ribGroupDisplay;
        protected RibbonButton ribBtFontGrow;
        protected RibbonButton ribBtFontShrink;
        protected RibbonSeparator ribbonSeparator1;
        protected RibbonMenu ribColors;
        protected AdminBaseQuoteGridUC QuoteGrid;
        protected RibbonGroup ribGroupAdmin;
        protected RibbonButton ribBTAccounts;
        protected RibbonButton ribBTPositions;
        protected RibbonButton ribBTOrders;
        protected RibbonToggleButton ribBTAutoStart;

        /// <summary>
        /// Grid style string captured on the first visual style change. It is parsed back into the
        /// grid whenever a non-theme style is chosen. Stays null until that first change.
        /// </summary>
        private string OldGridStyles =null;


        /// <summary>
        /// Static, so every instance shares this one delayed action. Work queued by any window is
        /// handed to it by the static CheckPositionCalcs overload.
        /// </summary>
        static protected MTDelayedAction DelayedActionCheckCalcs = new MTDelayedAction(300, "ADMIN: CheckPositionCalcs");
        /// <summary>
        /// Static queue of account keys waiting for position recalculation. EnqueueIfNotExist keeps
        /// at most one pending entry per key, so repeated requests for the same account collapse
        /// into one.
        /// </summary>
        static protected TQueue<string> _checkCalcsQue = new TQueue<string>();

        /// <summary>
        /// Adds the keyboard shortcut text to the font button tooltips. UpdateFontTootips later
        /// replaces both tooltips with its own markup, so whichever of the two runs last decides
        /// what the user sees.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();

            ribBtFontGrow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
            ribBtFontShrink.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);
        }

        #region Constructors

        /// <summary>
        /// Passes a null layout on to the main constructor.
        /// </summary>
        public TradeAdminBase():this(null)
        { 
        }

        /// <summary>
        /// Only text-based sharing formats are declared here. GetShareImage serves images without
        /// consulting these flags.
        /// </summary>
        public ShareFlags SupportedSharing { get; } = ShareFlags.Text | ShareFlags.TextDelimiter | ShareFlags.SelectedText | ShareFlags.TextHeaders;

        /// <summary>
        /// The window is lockable, starts with a minimized ribbon and shows in the taskbar. A
        /// double-click or activation runs the intraday chart action by default.
        /// </summary>
        public TradeAdminBase(MTLayoutBase _layout):base(_layout)
        {
            this.CanBeLocked = true;

            // InitializeComponent runs under the global C1 lock when that lock is enabled. The
            // exit is in finally, so a failing initialization does not leave the lock held.
            if (MTManagedWindow.UseC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
            }
            finally { if (MTManagedWindow.UseC1Lock) Monitor.Exit(MTManagedWindow.C1Lock); }

            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }

            Ribbon.Minimized = true;
            MTShowInTaskbar = true;
            IsPrimaryFocus = false;

            this.MinimumSize = new System.Drawing.Size(90, 50);
            DefaultMenuAction = MTShortcuts.Action.Global_IntradayChart;
            OnTop = true;
            ShowResetToDefaultMenu = false;

            RibbonAppMenuShown = false;
            AddMinimizeAllButton();

            // The grid calls back into this window to build its columns. Overriding
            // PopulateColumns(int) in a derived class therefore changes the grid layout.
            QuoteGrid.PopulateColumns = PopulateColumns;

            // Grid features are switched off one by one. GroupSorting ends up true because the
            // later assignment on the following lines wins.
            QuoteGrid.ShowTotalRow = false;
            QuoteGrid.UseGroups = false;
            QuoteGrid.UseTotalCals = false;
            QuoteGrid.GroupSorting = false;
            QuoteGrid.NodeSorting = false;

            QuoteGrid.GroupSorting = true;
            QuoteGrid.UsePortfolios = false;
            QuoteGrid.ShowNodeCounts = false;

            // Lets the grid's key handling fall through to ProcessShortcuts, so the font size keys
            // work while the grid has focus.
            QuoteGrid.CustProcessCmdKey += CustProcessCmdKey;

            QuoteGrid.ItemActivate += QuoteGrid_ItemActivate;
            QuoteGrid.AfterInsertColumn+=QuoteGrid_AfterInsertColumn;

            // The level-1 source comes from the last used source in settings, unless the app is
            // the one that forces a fixed source ID.
            if (RScriptBase.TORREREN_SharedData.IsTorrerenApp) QuoteGrid.StreamerID = "ALARICQ"; else QuoteGrid.StreamerID = MTSettings.LastL1SourceID;

            // Registers for theme changes, which lead to OnBeforeChangingVisualStyle and
            // OnVisualThemeChanged.
            InitThemeHandling();

            // Static event, so this subscription keeps the window reachable until OnFormClosing
            // removes it.
            SyncedAccountsChanged += TradeAdmin_SyncedAccountsChanged;
        }
        #endregion

        #region PrintPreview support

        public override bool AllowPrint { get { return true; } }
        public override string PrintPreviewType { get { return "TradeAdmin"; } }
        /// <summary>
        /// Swaps the grid to the PRINT colour scheme for rendering, then restores the previous
        /// scheme by its saved ID. PrintPreviewType falls back to an empty string when null.
        /// </summary>
        public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc,ProgressWindow progressWin, CancellationToken cancelToken)
        {
            string tmp = Grid.ColorSchemeID;
            QuoteGrid.Grid.CurrentColorScheme =MTSettings.CurrentApp.ColorSchemes["PRINT"];
            bool ret = MTPrintPreview.RenderPortfolioWindow(this,PrintPreviewType ?? "", QuoteGrid, printDoc, 8, progressWin, cancelToken);
            QuoteGrid.Grid.CurrentColorScheme = MTSettings.CurrentApp.ColorSchemes[tmp];
            return ret;
        }

        #endregion

        #region Sharing Support

        /// <summary>
        /// Renders the window, with or without chrome as asked. The settings image mark goes
        /// bottom-left unless the share request asks to omit marks.
        /// </summary>
        public Image GetShareImage(ShareAction shareParams)
        {

            return GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomLeft);
        }

        /// <summary>
        /// Copies grid text with the requested delimiter. When the SelectedText flag is set only
        /// the selection is copied; headers are included as the request sets.
        /// </summary>
        public string GetShareText(ShareAction shareParams)
        {
            return Grid.CopyText(shareParams.TextDelimiter, shareParams.Flags.HasFlag(ShareFlags.SelectedText), shareParams.IsSetTextHeaders);
        }

        public virtual string ShareFileBaseName { get { return "TradeAdmin"; } }

        public string ShareContentIdentifier { get { return StrSymbol; } }
        public string ShareCaptionText { get { return SafeText; } }

        #endregion

        #region page public and protected members

        /// <summary>
        /// Account keys chosen in this window. Replaced wholesale by SetParams when synchronisation
        /// is off, so code should not keep a reference to an old instance.
        /// </summary>
        protected Threaded.TList<String> SelectedAccounts = new Threaded.TList<string>();

        /// <summary>
        /// When not blank, PopulateAccounts lists only the trade site whose SiteID equals this
        /// value. Otherwise all sites are listed, ordered by SiteID.
        /// </summary>
        public string RestrictSingleBrokerID { get; set; }

        /// <summary>
        /// Backed by a settings list shared by every window. Writers clear it and refill it from
        /// their own selection, then raise SyncedAccountsChanged.
        /// </summary>
        protected static Threaded.TList<string> SyncSelectedAccounts { get { return MTSettings.TRADEADMIN_SyncedAccounts; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowClosedPositions { get; set; }
        public bool ShowPendingPositions { get; set; }
        /// <summary>
        /// Set by PopulateAccounts when more than one site is listed. Account names are then
        /// prefixed with their site name.
        /// </summary>
        protected bool multiSite { get; set; }

        #endregion


        /// <summary>
        /// Kept so UpdateAccountsMenu can show the current global synchronisation setting on the
        /// menu item.
        /// </summary>
        RibbonToggleButton _syncAccountsMenuItem = null;

        /// <summary>
        /// Keys most recently passed to AccountSubscribe. UpdateAccountSubscriptions diffs this
        /// against SelectedAccounts, and OnFormClosing unsubscribes whatever it holds.
        /// </summary>
        Threaded.TList<String> subcribedAccounts = new Threaded.TList<string>();

        public PRIRONOR.BaseGrid Grid { get { return QuoteGrid.Grid; } }

        public MTColumns AllColumns { get { return QuoteGrid?.AllColumns; } }

        /// <summary>
        /// When true, a newly subscribed account is also started and an unsubscribed one stopped.
        /// Closing the window also stops its subscribed accounts.
        /// </summary>
        public bool AutoStartAccounts { get; set; }

        /// <summary>
        /// Re-entrancy guard for Grid_AfterScroll, whose own assignment to Grid.Col can raise the
        /// handler again.
        /// </summary>
        bool InAfterScroll = false;
        /// <summary>
        /// True until OnLoadCompleted, so changes made while the window is still loading can be
        /// told apart.
        /// </summary>
        protected bool IgnoreCMBSiteChange = true;
        /// <summary>
        /// When false, GridFontChange puts the previous top row back after resizing the font.
        /// </summary>
        protected bool ShowingTopRows = true;

        /// <summary>
        /// Delegate target handed to the grid. It always starts a first attempt with callCount 0.
        /// </summary>
        void PopulateColumns()
        {
            PopulateColumns(0);
        }
        /// <summary>
        /// Rebuilds every grid column from the current view. On a general failure with callCount 0
        /// it retries once with callCount 1, and a second failure is only logged, so recursion
        /// stops at depth one. An InvalidOperationException is logged with no retry. Does nothing
        /// once the window is closed or disposed.
        /// </summary>
        protected virtual void PopulateColumns(int callCount)
        {
            if (IsDisposed || IsClosed) return;

            int numViewCols = 0;
            int numViewPlusColsCreated = 0;
            int numGridColsCreated = 0;
            bool needsReset = false;
            int colIndex = 0;
            // Holding CellUpdateLock keeps cell updates out while columns are torn down.
            // BeginUpdate is paired with EndUpdate in finally, so painting resumes on every path.
            lock (Grid.CellUpdateLock)
            {

                Grid.BeginUpdate();

                try
                { 
                    // Row managers are disposed before the grid is cleared, because the rows that
                    // hold them are about to disappear.
                    var ExistingQRMList = QuoteGrid.GetAllQRMList();
                    QuoteGrid.LogQRMs(ExistingQRMList, "DISPOSING - PopulateColumns");
                    QuoteGrid.DisposeQRMs(ExistingQRMList);

                    // Backup - in case to eliminate an addition column
                    Grid.Clear(C1.Win.C1FlexGrid.ClearFlags.All);
                    Grid.Cols.Count = 1;

                    // An empty view gets the default column set, so the column count below is
                    // never just the fixed columns.
                    if (QuoteGrid.CurrentView.Columns.Count < 1)
                    {
                        AllColumns.SetDefaultView();
                    }

                    AllColumns.Reset();

                    // This is important to sort out the duplicte columns, and correct results when switching views and not have 2 columns showing.
                    // it also establishes the complete set of possible columns, other wise we built once from the current columns. And the only way to add new columns
                    // would be change view.
                    QuoteGrid.CurrentView.Validate(AllColumns, AllColumns.ListType, QuoteGrid.Portfolio is PortfolioWatchlist);

                    // Whether the view lists SYMBOL decides the column count, since the symbol
                    // column is always placed at index 0 and not in its view position.
                    ColParams symbolPos = QuoteGrid.CurrentView.Columns.FirstOrDefault(X => X.ID == "SYMBOL");

                    // Example: a view of five columns including SYMBOL gives offset 2 and seven
                    // grid columns: 0 symbol, 1 group ID, 2 default sort and 3 to 6 for the other
                    // four. A four-column view without SYMBOL gives offset 3 and also seven
                    // columns.
                    int offset = 2 + (symbolPos == null ? 1 : 0);
                    
                    Grid.Cols.Count = QuoteGrid.CurrentView.Columns.Count + offset;
                    Grid.Rows.Count = 1;
                    // The symbol, group ID and default sort columns are fixed, so view columns
                    // start at index 3.
                    Grid.Cols.Fixed = 3;
                    Grid.Rows.Fixed = 1;

                    // Counts are kept outside the try so the catch block can log them.
                    numViewCols = QuoteGrid.CurrentView.Columns.Count;
                    numViewPlusColsCreated = QuoteGrid.CurrentView.Columns.Count + offset;
                    numGridColsCreated = Grid.Cols.Count;

                    // Aborts the rebuild through the catch block when the grid did not take the
                    // requested column count.
                    if (Grid.Cols.Count != (QuoteGrid.CurrentView.Columns.Count + offset))
                    {
                        // This would leave the table in an invalid state
                        throw new ApplicationException("Unable to create the columns needed for Portfolio View");
                    }

                    QuoteGrid.colSymbol = null;

                    // PRIRONOR - 1209 - 
                    // AFTER we create our list of colParams[] to use - which is what our view is come 
                    // next we reset the cell images handler so it re-builds it
                    // this then allows different images to be used in the Remove/Flag Image Displays for different columns.
                    QuoteGrid.ResetCellImages();


                    // The symbol column is always grid column 0, whatever position SYMBOL has in
                    // the view.
                    QuoteGrid.colSymbol = Grid.Cols[0];
                    QuoteGrid.ConfigureColumn(QuoteGrid.colSymbol, new ColParams("SYMBOL", 20, true));

                    // This is a HUGE hack to stop the user from adding any colmns "behind" where 1st column was dragged.
                    QuoteGrid.colSymbol.AllowResizing = false;
                    // Symbol column text sits left with its image on the right.
                    QuoteGrid.colSymbol.AllowSorting = true;

                    CellStyle style = QuoteGrid.colSymbol.StyleNew;
                    style.TextAlign = TextAlignEnum.LeftCenter;
                    style.ImageAlign = ImageAlignEnum.RightCenter;


                    // Bold and highlight come from the view's own SYMBOL entry, so they apply only
                    // when the view lists it.
                    if (symbolPos != null)
                    {
                        // 2013/04/02 -- Changed so caceful highlighting can be added as a column.
                        QuoteGrid.HightlightColumn(QuoteGrid.colSymbol, symbolPos.Bold, symbolPos.Highlighted);
                    }

                    // Hidden integer column named GROUPID, used for grouping.
                    QuoteGrid.colGroupID = Grid.Cols[1];
                    QuoteGrid.colGroupID.Visible = false;
                    QuoteGrid.colGroupID.Name = "GROUPID";
                    QuoteGrid.colGroupID.DataType = typeof(int);

                    // Hidden long column named DEFAULTSORT, sorted ascending, which gives the rows
                    // a baseline order. The drag limit below is set to the symbol column's index.
                    QuoteGrid.colDefSort = Grid.Cols[2];
                    QuoteGrid.colDefSort.Sort = SortFlags.Ascending;
                    QuoteGrid.colDefSort.Visible = false;
                    QuoteGrid.colDefSort.Name = "DEFAULTSORT";
                    QuoteGrid.colDefSort.DataType = typeof(long);
                    QuoteGrid.DDManager.MaxDragColumn = QuoteGrid.colSymbol.Index;
                        QuoteGrid.DDManager.AllowRowDragging = false;

                    // View columns fill from the first non-fixed index. SYMBOL is skipped because
                    // it already sits at column 0, which is why offset adds a column only when it
                    // is absent.
                    int pos = Grid.Cols.Fixed;

                    for (colIndex = 0; colIndex < QuoteGrid.CurrentView.Columns.Count; ++colIndex)
                    {
                        var colParams = QuoteGrid.CurrentView.Columns[colIndex];
                        if (colParams.ID == "SYMBOL") continue;
                        QuoteGrid.ConfigureColumn(Grid.Cols[pos], colParams);
                        pos++;
                    }
                    QuoteGrid.UpdateDisplayFormats();

                    // Rows may be filled only once columns are configured. An exception before
                    // this point leaves the flag as it was.
                    QuoteGrid.CanPopulateRows = true;

                    // The tree column is set under the C1 lock when enabled, except in the
                    // designer, and the lock is released in finally.
                    bool usingC1Lock = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
                    if (usingC1Lock) Monitor.Enter(MTManagedWindow.C1Lock); try
                    {

                        Grid.Tree.Column = QuoteGrid.colSymbol.Index;
                    }
                    finally { if (usingC1Lock) Monitor.Exit(MTManagedWindow.C1Lock); }

                }
                catch (System.InvalidOperationException e)
                {
                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                    MTError.AddError(err);
                }
                catch (Exception e)
                {
                    // Column counters and the failing view index are attached to the error to help
                    // diagnose a broken view.
                    string logInfo = $"colIndex={colIndex}, NumViewColumns={numViewCols}, NumColumnsCreated={numViewPlusColsCreated}, NumActualColumns={numGridColsCreated}, Grid.Cols.Count={Grid.Cols.Count}";

                    MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                    // Only the first attempt sets needsReset. A retry that fails again just
                    // reports the error, which stops further recursion.
                    if (callCount > 0)
                    {
                        actions |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                    }
                    else needsReset = true;

                    MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, e, logInfo);
                    MTError.AddError(err);
                }
                finally
                {
                    Grid.EndUpdate();
                }
            }
            // The retry runs after the lock is released and EndUpdate has been called, so the
            // second attempt starts from a clean update state.
            if (needsReset) PopulateColumns(1);
        }



        /// <summary>
        /// Queues every account selected in this window, then runs the shared recalculation without
        /// adding another key.
        /// </summary>
        internal void CheckPositionCalcs()
        {
            if (IsClosed || IsDisposed) return;

            foreach (string v in SelectedAccounts)
            {
                _checkCalcsQue.EnqueueIfNotExist(v);
            }
            CheckPositionCalcs(null);
        }

        /// <summary>
        /// A null key only triggers a run. Each queued key has its positions recalculated from its
        /// transactions, using the quote streamer ID that GetQuoteStreamerID returns.
        /// </summary>
        internal static void CheckPositionCalcs(string passedAccountKey)
        {

            if (passedAccountKey != null) _checkCalcsQue.EnqueueIfNotExist(passedAccountKey);

            // The queue is drained inside the delayed action, not here, so keys queued by several
            // calls before it runs are handled together in one loop.
            DelayedActionCheckCalcs.ActionDelayedRestart(() =>
            {
                long start = DateTime.UtcNow.Ticks;

                if (MTLogging.Level(10)) Trace.WriteLine("TradeAdminBase.CheckPositionCalcs STARTED");

                // Keys enqueued while the loop is running are picked up too, because the count is
                // checked again on every pass.
                while (_checkCalcsQue.Count > 0)
                {
                    string accountKey = _checkCalcsQue.Dequeue();


                    MTTradePositions position = MTTradeManager.Current.GetPositions(accountKey);
                    MTTradeTransactions transactions = MTTradeManager.Current.GetTransactions(accountKey);
                    if (MTLogging.Level(11)) Trace.WriteLine($"TradeAdminBase.UpdateCalcFields START for {accountKey}. Pos.Count={position.Items.Count}, Trans.Count={transactions.Count}");
                    position.UpdateCalcFields(transactions, GetQuoteStreamerID(accountKey));
                    if (MTLogging.Level(11)) Trace.WriteLine($"TradeAdminBase.UpdateCalcFields END for {accountKey}. Pos.Count={position.Items.Count}, Trans.Count={transactions.Count}");
                }

                if (MTLogging.Level(10)) Trace.WriteLine("TradeAdminBase.CheckPositionCalcs FINISHED");

            }, false);
        }

        /// <summary>
        /// The first streamer ID found is cached for the whole process and returned for every
        /// account afterwards. A lookup that finds no Streamer leaves it null, so the next call
        /// tries again.
        /// </summary>
        static string _quoteStreamerID = null;
        public static string GetQuoteStreamerID(string accountKey)
        {
            if (_quoteStreamerID==null)
            {
                Streamer.Streamer streamer = MTTradeManager.Current.GetTradeStreamer(accountKey, true, false) as Streamer.Streamer;
                if (streamer != null) _quoteStreamerID = streamer.GetQuoteStreamerID();
            }
            return _quoteStreamerID;
                
           
        }






        /// <summary>
        /// A site named Demo and an account named Main give "Demo: Main". A null site gives just
        /// "Main". The account must not be null.
        /// </summary>
        public static string GetSiteComboName(TradeSettingsUser site, TradeAccount account)
        {
            if (site == null) return account.Name; else return site.Name + ": " + account.Name;
        }

        /// <summary>
        /// Changes the font by the given step, refills rows asynchronously and refreshes the size
        /// shown in the tooltips. The earlier top row is put back only when the window is not
        /// pinned to the top rows.
        /// </summary>
        private void GridFontChange(double ChangeAmount)
        {
            int OldRow = Grid.TopRow;
            QuoteGrid.GridFontChange((float)ChangeAmount);
            QuoteGrid.PopulateRowsAsync();
            UpdateFontTootips();

            if (!ShowingTopRows)
            {
                Grid.TopRow = OldRow;
            }
        }

        /// <summary>
        /// Both tooltips show the actual size and any change from default. For example, size 9.5
        /// with an increase of 1 reads "Current Font Size is 9.5 (+1)", and with no increase the
        /// bracket part is left out because Change stays null.
        /// </summary>
        private void UpdateFontTootips()
        {
            string ActualFont = QuoteGrid.CurrentFontSize.ToString("#0.##");
            string Change = null;
            if (QuoteGrid.FontSizeIncrease != 0)
                Change = " (" + QuoteGrid.FontSizeIncrease.ToString("+#0.##;-#0.##") + ")";

            StringBuilder sb = new StringBuilder();
            // Ribbon tooltip markup: a bold title row, a grey rule, then the size text. The shrink
            // tooltip below uses the same layout.
            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table>");
            sb.Append("<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + ActualFont + Change);
            sb.Append("</parm></div>");
            sb.Append("<parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = sb.ToString();

            sb.Clear();

            sb.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table>");
            sb.Append("<parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            sb.Append("Current Font Size is " + ActualFont + Change);
            sb.Append("</parm></div>");
            sb.Append("<parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = sb.ToString();
        }

        /// <summary>
        /// For every column that carries a QuoteColumnManager, resets its styles and copies its
        /// display format. Does nothing when the grid or its columns are missing.
        /// </summary>
        protected virtual void UpdateDisplayFormats()
        {
            if (Grid == null || Grid.Cols == null) return;

            for (int cn = 0; cn < Grid.Cols.Count; cn++)
            {
                if (Grid.Cols[cn].UserData is QuoteColumnManager)
                {
                    (Grid.Cols[cn].UserData as QuoteColumnManager).ResetStyles();
                    Grid.Cols[cn].Format = (Grid.Cols[cn].UserData as QuoteColumnManager).MTCol.DisplayFormat;
                }
            }
        }

        /// <summary>
        /// Applies the scheme through the grid, then reapplies text alignment, which the scheme may
        /// have changed.
        /// </summary>
        public virtual void SetColorScheme(string colorSchemeID)
        {
            QuoteGrid.SetColorScheme(colorSchemeID);
            UpdateColumnsAfterColorSet();
        }

        /// <summary>
        /// String columns align left, int and long columns align right, and any other type keeps
        /// what the scheme set.
        /// </summary>
        protected virtual void UpdateColumnsAfterColorSet()
        {
            foreach (Column col in Grid.Cols)
            {
                QuoteColumnManager qcm = col.UserData as QuoteColumnManager;
                if (qcm != null)
                {
                    if (qcm.MTCol.DataType==typeof(string)) col.TextAlign = TextAlignEnum.LeftCenter;
                    if (qcm.MTCol.DataType == typeof(int) || qcm.MTCol.DataType == typeof(long)) col.TextAlign = TextAlignEnum.RightCenter;
                }
            }
        }

        /// <summary>
        /// Rebuilds the Color Sets menu from the quote-grid schemes and presses the grid's current
        /// scheme. Buttons share the "Colors" toggle group, so one is pressed at a time. The unused
        /// parameter lets callers pass an argument, as OnVisualThemeChanged does.
        /// </summary>
        private void PopulateColors(object dummy=null)
        {
            try
            {
                // PRIRONOR-464 Trying to figure out how this is happening still
                if (IsClosed || IsDisposed) return; 

                string selected = Grid.ColorSchemeID;
                List<ColorScheme> schemes = MTSettings.CurrentApp.ColorSchemes.GetSchemeList(ColorSchemeType.QuoteGrid);
                ribColors.Items.Clear();
                foreach (ColorScheme cs in schemes)
                {
                    RibbonToggleButton btn = new RibbonToggleButton() { Name = cs.ID, Text = cs.Name, Tag = cs, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "Colors", CanBeAddedToQat=false };
                    btn.Click += ribColors_Click;
                    ribColors.Items.Add(btn);
                    if (cs.ID == selected)
                    {
                        btn.Pressed = true;
                    }
                }
                // The grip handle appears only when there are more schemes than the 17 the
                // drop-down shows.
                ribColors.GripHandleVisible = ribColors.Items.Count > ribColors.MaxDropDownItems;
            }
            catch (System.Exception e)
            {

                // Errors raised after the window closed are ignored, not shown to the user.
                if (IsClosed || IsDisposed) return;

                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
            }
        }

        private void ribCmbAccounts_DropDown(object sender, EventArgs e)
        {
            PopulateAccounts();
        }

        /// <summary>
        /// Builds the account menu only while it has fewer than two items, so it is built once and
        /// later drop-downs only refresh pressed states. Accounts added to settings afterwards do
        /// not appear until the menu is rebuilt.
        /// </summary>
        protected void PopulateAccounts()
        {
            if (IsClosed || IsDisposed) return;

            RibbonMenu menu = ribCmbAccounts;
            int NewIndex = 0;
            try
            {
                if (menu.Items.Count < 2)
                {
                    menu.Items.Clear();
                    menu.MaxDropDownItems = 40;


                    // Example: with a limit of 3 and five enabled accounts, the first three get
                    // buttons, the fourth shows the access prompt once and the fifth is skipped
                    // without a prompt.
                    int numAccounts = MTSettings.ACCOUNT_RestrictTradingAccounts ? MTSettings.ACCOUNT_RestrictNumTradingAccounts : int.MaxValue;

                    int totalAccounts = 0;

                    List<TradeSettingsUser> sites = null;
                    if (string.IsNullOrWhiteSpace(RestrictSingleBrokerID)) sites = MTSettings.TradeSites.Values.OrderBy(X => X.SiteID).ToList();
                    else sites = MTSettings.TradeSites.Values.Where(X => X.SiteID == RestrictSingleBrokerID).ToList();

                    RibbonToggleButton button;

                    // The three command items carry string tags, so the TradeAccount cast in
                    // MenuAccount_Click yields null and they are told apart by Name.
                    button = new RibbonToggleButton() ;
                    NewIndex = menu.Items.Add(button);
                    button.Name = "ALL"; button.Text = "* Select All";
                    button.Tag = "ALL";
                    button.Click += MenuAccount_Click;
                    button.SelectableInListItem = true;


                    button = new RibbonToggleButton();
                    NewIndex = menu.Items.Add(button);
                    button.Name = "NONE"; button.Text = "* Clear All";
                    button.Tag = "NONE";
                    button.Click += MenuAccount_Click;
                    button.SelectableInListItem = true;

                    button = new RibbonToggleButton();
                    NewIndex = menu.Items.Add(button);
                    button.Name = "SYNCED"; button.Text = "Syncronized Accounts";
                    button.Tag = "SYNCED";
                    button.Click += MenuAccount_Click;
                    button.SelectableInListItem = true;
                    // The SYNCED item mirrors the global setting when the menu is built.
                    button.Pressed = MTSettings.TRADEADMIN_SyncAccounts;
                    _syncAccountsMenuItem = button;

                    menu.Items.Add(new RibbonSeparator());

                    // Decided from the sites actually listed, so restricting to one broker drops
                    // the site prefix.
                    multiSite = sites.Count > 1;
                    foreach (TradeSettingsUser site in sites)
                    {
                        List<TradeAccount> tempAccounts= new List<TradeAccount>(site.Accounts);
                        foreach (TradeAccount account in tempAccounts)
                        {
                            if (!account.Enabled) continue;
                            totalAccounts++;

                            if (totalAccounts <= numAccounts)
                            {
                                button = new RibbonToggleButton();
                                NewIndex = menu.Items.Add(button);
                                button.Name = account.AccountKey;
                                button.Text = GetSiteComboName(multiSite ? site : null, account);
                                button.Tag = account;
                                button.Click += MenuAccount_Click;
                                button.SelectableInListItem = true;
                            }
                            else if (totalAccounts == numAccounts + 1)
                            {
                                MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.PrintOption, null, null, false, true, false, true);
                            }

                        }
                    }

                    menu.GripHandleVisible = menu.Items.Count > menu.MaxDropDownItems;
                }
                // Runs whether or not the menu was just built, keeping pressed states and the
                // caption in line with SelectedAccounts.
                UpdateAccountsMenu();
            }
            catch (InvalidOperationException e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
            }
        }

        /// <summary>
        /// Presses exactly the account items whose key is selected and sets the caption. Zero
        /// selected shows NONE SELECTED, one shows its name, all listed shows All Accounts. Three
        /// of five shows "* Mult.Accounts (3)*" with the default text. Selected keys that have no
        /// menu item are not counted.
        /// </summary>
        protected void UpdateAccountsMenu()
        {
            if (IsClosed || IsDisposed) return;
            RibbonMenu menu = ribCmbAccounts;
            try
            {
                if (menu.Items.Count < 2) return;

                int numSelected = 0;
                int numUnselected = 0;
                TradeAccount SelectedAccount = null;

                // Reflects the global setting, which another window may have changed.
                if (_syncAccountsMenuItem!=null ) _syncAccountsMenuItem.Pressed = MTSettings.TRADEADMIN_SyncAccounts;

                foreach (RibbonItem item in menu.Items)
                {
                    TradeAccount acc = item.Tag as TradeAccount;
                    if (acc != null)
                    {
                        if (SelectedAccounts.Contains(acc.AccountKey))
                        {
                            numSelected++;
                            (item as RibbonToggleButton).Pressed = true;

                            SelectedAccount = acc;
                        }
                        else
                        {
                            numUnselected++;
                            (item as RibbonToggleButton).Pressed = false;
                        }
                    }
                       
                }
                if (numSelected== 0)
                {
                    menu.Text = "* NONE SELECTED *";
                }
                else if (numSelected == 1)
                {
                    // The account's Parent is passed as the site only when several sites are
                    // listed, matching the names built in PopulateAccounts.
                    menu.Text =GetSiteComboName(this.multiSite? SelectedAccount.Parent :null,SelectedAccount);
                }
                else if (numUnselected==0)
                     menu.Text = Util.MTTranslate.Main.GetMiscString("*ALLACCOUNTS", "* All Accounts *");
                else
                    menu.Text = string.Format("* {0} ({1})*", Util.MTTranslate.Main.GetMiscString("MULTACCOUNTS", "Mult.Accounts"), numSelected);

            }
            catch (InvalidOperationException e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
            }
        }

        /// <summary>
        /// Selects only accounts that have menu items, so it adds nothing until PopulateAccounts
        /// has built the menu. Listeners are told only when a key was newly added, but the shared
        /// list is rewritten whenever synchronisation is on.
        /// </summary>
        protected void SelectAllAccounts()
        {

            bool changesMade = false;
            foreach (RibbonItem item in ribCmbAccounts.Items)
            {
                TradeAccount acc = item.Tag as TradeAccount;
                if (acc != null)
                {
                    (item as RibbonToggleButton).Pressed = true;
                    if (SelectedAccounts.AddIfNotExist(acc.AccountKey)) changesMade = true;
                }
            }
            if (changesMade) OnAccountsChanged();

            if (MTSettings.TRADEADMIN_SyncAccounts)
            {
                SyncSelectedAccounts.Clear();
                SyncSelectedAccounts.AddRangeIfNotExist(SelectedAccounts);

                OnSyncedAccountsChanged();
            }

        }

        /// <summary>
        /// Empties the selection and refreshes the menu. Listeners are told only when something was
        /// selected before. With synchronisation on, the shared list is emptied for all windows.
        /// </summary>
        protected void ClearAllAccounts()
        {

            bool changesMade = false;

            changesMade = SelectedAccounts.Count > 0;
            SelectedAccounts.Clear();
            UpdateAccountsMenu();

            if (changesMade) OnAccountsChanged();

            if (MTSettings.TRADEADMIN_SyncAccounts)
            {
                SyncSelectedAccounts.Clear();
                OnSyncedAccountsChanged();
            }

        }

        /// <summary>
        /// Turning synchronisation on pushes this window's selection to the shared list and
        /// notifies the other windows. Turning it off leaves the shared list untouched.
        /// </summary>
        protected void SetSyncedAccounts(bool value)
        {
            if (MTSettings.TRADEADMIN_SyncAccounts == value) return;

            MTSettings.TRADEADMIN_SyncAccounts = value;

            if (MTSettings.TRADEADMIN_SyncAccounts)
            {
                SyncSelectedAccounts.Clear();
                SyncSelectedAccounts.AddRangeIfNotExist(SelectedAccounts);

                OnSyncedAccountsChanged();
            }
        }

        /// <summary>
        /// A window ignores its own broadcast. Others replace their selection with the shared list
        /// at once, then refresh the menu and subscriptions on their UI thread, checking again that
        /// they are still open.
        /// </summary>
        void TradeAdmin_SyncedAccountsChanged(object sender, EventArgs e)
        {
            if (IsClosed || IsDisposed) return;

            if (this == sender) return;

            if (MTSettings.TRADEADMIN_SyncAccounts)
            {
                SelectedAccounts.Clear();
                SelectedAccounts.AddRangeIfNotExist(SyncSelectedAccounts);

                if ( !UIPost((a)=>
                {
                    if (IsClosed || IsDisposed) return;

                    UpdateAccountsMenu();
                    OnAccountsChanged();
                }))
                {
                    
                }

            }
        }

        /// <summary>
        /// Raised on the static event, so it reaches every open window, including the sender, which
        /// filters itself out.
        /// </summary>
        protected void OnSyncedAccountsChanged()
        {
            SyncedAccountsChanged?.Invoke(this, EventArgs.Empty);
        }

        public static event EventHandler SyncedAccountsChanged;

        /// <summary>
        /// ALL and NONE un-press themselves because they are commands, not states, and those
        /// methods notify on their own. SYNCED uses the toggled state of its button. An account
        /// click adds or removes its key, and listeners and the shared list are updated only when
        /// the list changed.
        /// </summary>
        private void MenuAccount_Click(object sender, EventArgs e)
        {
            bool changesMade = false;
            try
            {
                RibbonToggleButton btn = sender as RibbonToggleButton;
                if (btn == null) return;
                TradeAccount acc = btn.Tag as TradeAccount;
                if (acc == null)
                {
                    switch (btn.Name)
                    {
                        case "ALL":
                            btn.Pressed = false;
                            SelectAllAccounts();
                            break;
                        case "NONE":
                            btn.Pressed = false;
                            ClearAllAccounts();
                            break;
                        case "SYNCED":
                            SetSyncedAccounts(btn.Pressed);
                            break;
                        default:
                            return;
                    }
                }
                else if (btn.Pressed)
                    changesMade = SelectedAccounts.AddIfNotExist(acc.AccountKey);
                else
                    changesMade = SelectedAccounts.Remove(acc.AccountKey);

                UpdateAccountsMenu();
            }
            catch (Exception Er)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,MTErrorObj.Actions.ShowToUser, null, null, Er);
            }
            // Runs outside the try, so a change recorded before an exception is still announced.
            if (changesMade)
            {
                OnAccountsChanged();

                if (MTSettings.TRADEADMIN_SyncAccounts)
                {
                    SyncSelectedAccounts.Clear();
                    SyncSelectedAccounts.AddRangeIfNotExist(SelectedAccounts);

                    OnSyncedAccountsChanged();
                }
            }
        }
        //------------------------------------------------------------------------------------------
        // Account Subscription to streamer
        //------------------------------------------------------------------------------------------
        public event EventHandler AccountsChanged = null;
        /// <summary>
        /// Raises AccountsChanged first, then reconciles subscriptions. Overrides must call the
        /// base, or subscriptions stop following the selection.
        /// </summary>
        protected virtual void OnAccountsChanged()
        {
            AccountsChanged?.Invoke(this, EventArgs.Empty);
            UpdateAccountSubscriptions();
        }
        /// <summary>
        /// Example: subscribed {A,B} with selection {B,C} gives toSub {C} and toUnsub {A}, and the
        /// subscribed set becomes {B,C} before either hook runs. Accounts are also started or
        /// stopped when AutoStartAccounts is on.
        /// </summary>
        private void UpdateAccountSubscriptions()
        {
            List<string> toSub = SelectedAccounts.Except(subcribedAccounts).ToList();
            List<string> toUnsub = subcribedAccounts.Except(SelectedAccounts).ToList();

            subcribedAccounts.Clear();
            subcribedAccounts.AddRange(SelectedAccounts);

            foreach (string accountKey in toSub)
            {
                if (AutoStartAccounts) MTTradeManager.Current.TradeAccountStart(accountKey);
                AccountSubscribe(accountKey);
            }
            foreach (string accountKey in toUnsub)
            {
                if (AutoStartAccounts) MTTradeManager.Current.TradeAccountStop(accountKey);
                AccountUnsubscribe(accountKey);
            }
        }

        public int SubscribedAccountCount { get { return subcribedAccounts.Count; } }
        /// <summary>
        /// Empty here. Derived windows override these hooks to attach and detach their streamer
        /// data for an account.
        /// </summary>
        protected virtual void AccountSubscribe(string accountKey)
        {
        }
        protected virtual void AccountUnsubscribe(string accountKey)
        {
        }

        /// <summary>
        /// The Display group's launcher opens the appearance page of the settings window.
        /// </summary>
        private void ribGroupDisplay_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsAppAppearance));
        }

        /// <summary>
        /// Each click grows or shrinks the grid font by half a point through GridFontChange.
        /// </summary>
        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            GridFontChange(0.5);
        }

        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-.5);
        }

        /// <summary>
        /// The clicked item is forced to stay pressed, so clicking the current scheme cannot clear
        /// the selection. Choosing the current scheme does nothing. Otherwise the view is saved and
        /// the scheme is applied straight through the grid, which skips the alignment pass in
        /// UpdateColumnsAfterColorSet.
        /// </summary>
        private void ribColors_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribbon = sender as RibbonItem;
                if (ribbon == null) return;

                if (ribbon is RibbonToggleButton) (ribbon as RibbonToggleButton).Pressed = true;

                ColorScheme colorScheme = ribbon.Tag as ColorScheme;
                if (colorScheme == null || colorScheme.ID == Grid.ColorSchemeID) return;
                if (MTLogging.Level(10)) Debug.WriteLine(string.Format("TradeAdminBase ribColors_SelectedIndexChanged Changing ColorSchemeID from {0} to {1}", Grid.ColorSchemeID, colorScheme.ID));
                QuoteGrid.SaveView();
                QuoteGrid.SetColorScheme(colorScheme.ID);
            }
            catch (Exception er)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, er);
            }
        }




        /// <summary>
        /// When the current column falls outside the new visible range, moves it to one past the
        /// range's first column, capped at the last. Example: range 4 to 10 with current column 2
        /// selects column 5.
        /// </summary>
        private void Grid_AfterScroll(object sender, C1.Win.C1FlexGrid.RangeEventArgs e)
        {
            // A nested call raised by the Grid.Col assignment below finds the flag set, clears it
            // and returns.
            if (InAfterScroll)
            {
                InAfterScroll = false;
                return;
            }
            else
            {
                InAfterScroll = true;
            }

            int CurCol = Grid.Col;

            if (CurCol < e.NewRange.c1 && CurCol < e.NewRange.c2 || CurCol > e.NewRange.c1 && CurCol > e.NewRange.c2)
            {

                CurCol = Math.Min(e.NewRange.c1 + 1, e.NewRange.c2);

                if (CurCol >= 0 && CurCol < Grid.Cols.Count) Grid.Col = CurCol;
            }
            InAfterScroll = false;
        }
        /// <summary>
        /// A newly inserted column has no cell values yet, so all rows are refilled.
        /// </summary>
        void QuoteGrid_AfterInsertColumn(object sender, AfterInsertColumnArgs e)
        {
            QuoteGrid.PopulateRowsAsync();
        }
        /// <summary>
        /// Collects the symbols of every row in the selection, skipping rows without a row manager,
        /// and runs the window's default action on them.
        /// </summary>
        private void QuoteGrid_ItemActivate(object sender, EventArgs e)
        {
            BaseGrid gr = (sender as BaseQuoteGridUC)?.Grid;

            if (gr == null || !gr.IsSelectionValid) return;

            List<MTSymbol> Symbols = new List<MTSymbol>();
            for (int r = gr.Selection.r1; r <= gr.Selection.r2; r++)
            {
                QuoteRowManager qrm = gr.Rows[r].UserData as QuoteRowManager;
                if (qrm != null)
                {
                    Symbols.Add(qrm.mtSymbol);
                }
            }
            MainAction(DefaultMenuAction, Symbols);
        }

        /// <summary>
        /// These flags drive ProcessCmdKey, which passes clipboard keys through while a ribbon text
        /// item has focus.
        /// </summary>
        private void ribItem_LostFocus(object sender, EventArgs e)
        {
            EditingTextSoNoNewSymbol = false;
        }
        private void ribItem_GotFocus(object sender, EventArgs e)
        {
            EditingTextSoNoNewSymbol = true;
        }

        private void ribBTAccounts_Click(object sender, EventArgs e)
        {
            MTSettings.ShowTradeAdminAccountsWindow();
        }

        private void ribBTOrders_Click(object sender, EventArgs e)
        {
            MTSettings.ShowTradeAdminTransactionsWindow();
        }

        private void ribBTPositions_Click(object sender, EventArgs e)
        {
            MTSettings.ShowTradeAdminPositionsWindow();
        }

        /// <summary>
        /// Applies the new setting at once to the accounts already selected. Accounts selected
        /// later are started or stopped by UpdateAccountSubscriptions.
        /// </summary>
        private void ribBTAutoStart_Click(object sender, EventArgs e)
        {
            if (AutoStartAccounts == ribBTAutoStart.Pressed) return;

            AutoStartAccounts = ribBTAutoStart.Pressed;

            if (AutoStartAccounts)
            {
                foreach (string account in SelectedAccounts)
                {
                    MTTradeManager.Current.TradeAccountStart(account);
                }
            }
            else
            {
                foreach (string account in SelectedAccounts)
                {
                    MTTradeManager.Current.TradeAccountStop(account);
                }
            }
        }

        #region PRIRONOR event handlers

        public override void _setCaption()
        {
            Text = string.Format("TradeAdminBase - {0}", "ChartPattern Trader");
        }

        /// <summary>
        /// Builds the account menu on load, so OnLayoutLoaded can select accounts from it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }

            PopulateAccounts();
        }

        /// <summary>
        /// From here on the window counts as fully loaded for IgnoreCMBSiteChange.
        /// </summary>
        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);

            IgnoreCMBSiteChange = false;
        }

        /// <summary>
        /// Finishes setup once the saved layout has been applied, and logs any failure instead of
        /// showing it.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }
            try
            {
                if (MTLogging.Level(20)) Debug.WriteLine("TradeAdminBase.LayoutLoaded STARTED");
                base.OnLayoutLoaded();

                // These can happen in form load too
                if (SelectedAccounts.Count == 0) SelectAllAccounts();
                UpdateAccountsMenu();
                // Only the counts are compared, so a selection of the same size but with different
                // keys is not reconciled here.
                if (!(SubscribedAccountCount == SelectedAccounts.Count)) UpdateAccountSubscriptions();
                // Fills the colour menu later, and only if it has not been filled yet.
                MTDelayedAction.DelayedAction(400, () =>
                {
                    if (!(ribColors.Items.Count > 1)) PopulateColors();
                }, "TradeAdminBase.OnLoad - PopulateColor Sets", null, GetSyncContext, default(CancellationToken), true); //doing this later so the ribbon has chance to refresh its heights etc befor adjusting the w/h for grallery
                // The toggle shows the auto-start value restored from the layout.
                ribBTAutoStart.Pressed = AutoStartAccounts;

                UpdateFontTootips();

                if (MTLogging.Level(20)) Debug.WriteLine($"TradeAdminBase.LayoutLoaded FINISHED", "~INF~");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }


        /// <summary>
        /// Rows are filled once the window is visible, after columns and layout are in place.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }
            QuoteGrid.PopulateRowsAsync();
        }

        public override int DisplayGroup
        {
            get { return 20; }
        }

        /// <summary>
        /// The grid adds its own settings first. The selection is copied into a new list so the
        /// saved layout does not follow later changes.
        /// </summary>
        protected override MTLayoutBase GetParams()
        {
            MTLayoutTradeAdminBase layout = (MTLayoutTradeAdminBase)QuoteGrid.GetParams((MTLayoutTradeAdminBase)base.GetParams());
            layout.ColorSchemeID = Grid.ColorSchemeID;
            layout.SelectedAccounts = new List<string>(SelectedAccounts);
            layout.ShowClosedPositions = ShowClosedPositions;
            layout.ShowPendingPositions = ShowPendingPositions;
            return layout;
        }

        /// <summary>
        /// With synchronisation on, the shared list wins over the layout's saved accounts.
        /// Otherwise a saved list replaces SelectedAccounts, and a null one keeps the current
        /// selection. A layout of another type is wrapped and given the grid's current scheme.
        /// Subscriptions are not touched here; OnLayoutLoaded reconciles them.
        /// </summary>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase layout = QuoteGrid.SetParams(base.SetParams(value), false);
            if (layout is MTLayoutTradeAdminBase)
            {
                MTLayoutTradeAdminBase chkLayout = layout as MTLayoutTradeAdminBase;
                SetColorScheme(chkLayout.ColorSchemeID);

                if (MTSettings.TRADEADMIN_SyncAccounts)
                {
                    SelectedAccounts.Clear();
                    SelectedAccounts.AddRange(SyncSelectedAccounts);
                } else { 
                    if ((layout as MTLayoutTradeAdminBase).SelectedAccounts != null)
                        SelectedAccounts = new Threaded.TList<string>((layout as MTLayoutTradeAdminBase).SelectedAccounts);
                }


                ShowClosedPositions = (layout as MTLayoutTradeAdminBase).ShowClosedPositions;
                ShowPendingPositions = (layout as MTLayoutTradeAdminBase).ShowPendingPositions;
            }
            else if (layout != null)
            {
                MTLayoutTradeAdminBase newlayout = new MTLayoutTradeAdminBase(layout);
                layout = newlayout;
                newlayout.ColorSchemeID = Grid.ColorSchemeID;

            }
            return layout;
        }

        /// <summary>
        /// Supplies the layout type that GetParams and SetParams cast to.
        /// </summary>
        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutTradeAdminBase();
        }

        /// <summary>
        /// A cancelled close changes nothing. Otherwise the window leaves the static sync event and
        /// unsubscribes, and with auto-start also stops, every account it subscribed.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }

            if (e.Cancel) return;

            SyncedAccountsChanged -= TradeAdmin_SyncedAccountsChanged;

            foreach (string accountKey in subcribedAccounts)
            {
                if (AutoStartAccounts) MTTradeManager.Current.TradeAccountStop(accountKey);
                AccountUnsubscribe(accountKey);
            }
        }

        /// <summary>
        /// The base close handler always runs through finally. An ArgumentNullException from the
        /// shutdown check is swallowed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try {
                if (DesignTimeHelper.IsInDesignMode)
                {
                    return;  // Need to avoid calling settings, or going on, when in the Windows form designer
                }
            }
            catch (Exception er)
            {
                MTErrorObj.ErrorTypes type = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities severity = MTErrorObj.Severities.High;
                MTErrorObj.Actions actions = MTErrorObj.Actions.ShowToUser;
                Exception ex = er;
                string logInfo = string.Format("TradeAdminBase - Cleanup onFormClosed - Streamer Unsubscribe. Form: {0}", this.Name);
                string UniqueID = "CLEANUP";
                MTError.AddError(type, severity, actions, logInfo, null, ex, UniqueID);
            }
            finally
            {
                base.OnFormClosed(e);
            }
            try
            {
                MTSettings.CurrentApp.CheckShutdown();
            }
            catch (ArgumentNullException)
                {
                }

        }
        #endregion

        #region ShortCut Support

        public override List<MTSymbol> MainActionSymbols { get { return QuoteGrid.MainActionSymbols; } }
        /// <summary>
        /// Adds Backfill to the grid's exclusion list before returning it.
        /// </summary>
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                List<MTShortcuts.Action> lst = QuoteGrid.MainPopupMenuExcludeItems;
                lst.Add(MTShortcuts.Action.Many_Backfill);
                return lst;
            }
        }

        /// <summary>
        /// Menu order is the Account View item, a separator, then the base window's items, then the
        /// grid's. Errors are shown to the user.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            try
            {
                ToolStripMenuItem menuItem = null;

                menuItem = new ToolStripMenuItem("Show Account View");
                menuItem.Image = PRIRONOR.Properties.Resources.GoldCoinAccount16x16;
                MTContentWindow.SetToolStripMenuItemShortcut(menuItem, MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Global_AccountView));
                menuItem.Tag = MTShortcuts.Action.Global_AccountView;
                menuItem.Click += new EventHandler(MainPopupMenuItem_Click);
                menu.Items.Add(menuItem);

                menu.Items.Add(new ToolStripSeparator());

                base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

                QuoteGrid.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
            }
        }



        /// <summary>
        /// When the key is the Apps key or mapped to an action, focus moves to the grid first, so
        /// the action works on the grid's selection.
        /// </summary>
        protected override bool ProcessMainActionShortcuts(Keys keyData, bool CheckingOnly = false, string ForceHotkey = null, HotkeyPassedVars PassedVars = null)
        {

            if (keyData == Keys.Apps || !(MTShortcuts.Action.None == MTSettings.KeyboardShortcuts.GetKeyAction(ShortcutSections, keyData)))
                ActiveControl = QuoteGrid;


            return base.ProcessMainActionShortcuts(keyData, CheckingOnly, ForceHotkey, PassedVars);
        }

        /// <summary>
        /// The grid gets first chance at every action. This class then handles manual refresh, the
        /// column chooser and Account View, which opens one account view per key. With no keys, or
        /// when the prompt is declined, the action does not succeed here.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            if (QuoteGrid.MenuAction(menuAction, Symbols)) return true;

            switch (menuAction)
            {
                case MTShortcuts.Action.Many_ManualRefresh:
                    if (MTLogging.Level(10)) Trace.WriteLine("TradeAdminBase - MANUAL REFRESH REQUESTED");
                    QuoteGrid.ForceRefresh();
                    return true;
                case MTShortcuts.Action.Port_ColumnChooser:
                    Point? pnt = null;
                    QuoteGrid.ShowColumnChooser(pnt);
                    return true;
                case MTShortcuts.Action.Global_AccountView:
                    List<string> AccountKeys = GetSelectedAccountKeys();
                    if (!MainActionPrompt("Account View", AccountKeys.Count)) return false;

                    foreach (string accountKey in AccountKeys)
                    {
                        TradeAccountView.CreateInThread(typeof(TradeAccountView), accountKey);
                    }

                    if (AccountKeys.Count > 0) return true;
                    break;
            }
            return base.MainAction(menuAction, Symbols);
        }

        /// <summary>
        /// Empty here, so Account View opens nothing unless a derived class supplies keys.
        /// </summary>
        protected virtual List<string> GetSelectedAccountKeys()
        {
            return new List<string>();
        }

        #endregion

        /// <summary>
        /// While a ribbon text item has focus, clipboard keys return false so the focused text
        /// control handles them and not the window.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (EditingTextSoNoNewSymbol)
            {
                switch (keyData)
                {
                    case Keys.Delete | Keys.Shift:
                    case Keys.C | Keys.Control:
                    case Keys.V | Keys.Control:
                    case Keys.X | Keys.Control:
                        return false;
                }
            }

            bool ret = base.ProcessCmdKey(ref msg, keyData);

            return ret;
        }

        /// <summary>
        /// Ctrl with plus (main or keypad, with or without Shift) grows the font, and the minus
        /// keys shrink it. It always returns false, so a key it acts on still counts as unhandled.
        /// </summary>
        protected bool ProcessShortcuts(System.Windows.Forms.Keys keyData)
        {

            switch (keyData)
            {
                case Keys.Oemplus | Keys.Control | Keys.Shift:
                case Keys.Add | Keys.Control:
                case Keys.Oemplus | Keys.Control:
                    GridFontChange(.5);
                    break;
                case Keys.OemMinus | Keys.Control | Keys.Shift:
                case Keys.Subtract | Keys.Control:
                case Keys.OemMinus | Keys.Control:
                    GridFontChange(-.5);
                    break;
            }
            return false;
        }

        /// <summary>
        /// The grid's styles are captured once, before the first change. A non-theme style keeps
        /// the grid out of theming, sets the matching FlexGrid style then Custom, and parses the
        /// snapshot back in. A theme style lets theming reach the grid.
        /// </summary>
        protected override void OnBeforeChangingVisualStyle(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            if (OldGridStyles == null) OldGridStyles = Grid.Styles.BuildString(true);

            if (!MTRibbonForm.IsTheme(NewStyle))
            {
                ExcludedFromTheme = new List<string> { "Grid"};

                Grid.VisualStyle = MTRibbonForm.FlexGridVisualStyle(NewStyle);
                Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;

                Grid.Styles.ParseString(OldGridStyles); // Make sure we overrite nothing
            }
            else {
                ExcludedFromTheme = new List<string>();
                Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            }
        }

        /// <summary>
        /// After the theme changes, reapplies the grid's scheme and alignment, adjusts the font
        /// buttons through UpdateRibbonItems, and rebuilds the colour menu after a delay.
        /// </summary>
        protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                return;  // Need to avoid calling settings, or going on, when in the Windows form designer
            }

            base.OnVisualThemeChanged(NewStyle);

            SetColorScheme(Grid.ColorSchemeID);

            UpdateRibbonItems(
                (theme, item) =>
                {
                    if (item == ribBtFontGrow || item == ribBtFontShrink) return .99; else return 0.0;
                },
                (theme, item) =>
                {
                    return 0.0;

                });
            MTDelayedAction.DelayedAction(400, () =>
            {
                            PopulateColors(ribColors);
                        }, "TradeAdminBase.OnChangedVisualStyle - PopulateColor Sets", null, GetSyncContext, default(CancellationToken), true); //doing this later so the ribbon has chance to refresh its heights etc befor adjusting the w/h for grallery

        }

        /// <summary>
        /// A key the grid already handled short-circuits the OR, so the font shortcuts run only for
        /// keys it did not handle.
        /// </summary>
        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool existingResult)
        {
            bool ret = existingResult || ProcessShortcuts(keyData);

            return ret;
        }

    }
}
