/*
 * Builds and runs a depth-of-market trading window: the constructor creates the controls, wires
 * grid, ribbon, drag-drop and settings events, and then creates two delayed actions for fetching
 * and redrawing depth data. It also declares the state that the window's handlers share: locks,
 * bid and ask element arrays, the selected row, cancel/replace lock markers, display formats,
 * styles and session times. Global events update the window. A halt change posts a UI update. A
 * DOM settings change re-tunes the delayed actions and rebuilds the columns if the price/volume
 * order flipped. Dropping positions or transactions builds a closing or copied Order and hands it
 * to SetOrder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using C1.Win.C1FlexGrid;
using C1.C1Zip;
using PRIRONOR.Util;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using PRIRONOR.RScriptBase;
using PRIRONOR.Config;
using PRIRONOR.Trading;
using PRIRONOR.Threaded;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        /// <summary>
        /// Control creation runs inside the optional shared C1 lock, and everything after the
        /// try/finally runs outside it. Event wiring, formats and helpers come after
        /// InitializeComponent because they all touch controls that it creates. The two delayed
        /// actions are created near the end, and UpdateDelayedActionPerformance must run after both
        /// of them exist.
        /// </summary>
        public LevelIIWindow(MTLayoutBase _layout) : base(_layout)
        {
            ShowTranslucency = true;   // we won't turn it off for now
            CanBeLocked = true;
            // The flag is read once so that the Exit in the finally block matches the Enter
            // exactly, even if UseC1Lock changes during construction.
            bool UsedLock = MTManagedWindow.UseC1Lock;
            if (UsedLock)
                Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {      // this section can hang if locking isn't working and constructed on a BG thread
                InitializeComponent();
                btLocateReserve.CheckParentAndSetEvents();
                ribBtLocateReserve.CheckIfOnRibbonAndSetEvents();
                this.ribBtAddOption.Visible = MTSettings.AppOptionsEnabled;
                Ribbon.Minimized = false;
                // Setting the tree style is tried twice. On any exception the code sleeps 20 ms
                // and tries both grids again.
                try
                {
                    Grid.Tree.Style = TreeStyleFlags.None;
                    AggGrid.Tree.Style = TreeStyleFlags.None;
                }
                catch (Exception)
                {
                    try
                    {
                        Thread.Sleep(20);
                        Grid.Tree.Style = TreeStyleFlags.None;
                        AggGrid.Tree.Style = TreeStyleFlags.None;
                    }
                    catch (Exception ex)
                    {
                        // A second failure is logged and shown to the user at High severity.
                        // Construction still goes on, so the window opens with the grids' default
                        // tree style.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                    }
                }
                UpdatePanelPositions();
            }
            finally
            {
                // The finally block releases the lock even when InitializeComponent throws, so a
                // failed construction does not leave the C1 lock held.
                if (UsedLock)
                    Monitor.Exit(MTManagedWindow.C1Lock);
            }
            qtyPanel.PauseUpdates(true);    // don't update buttons now, we need transactions first, construction can occur on a bg thread where transactions are blocked
                                            // panel will be updated upon streamer ID assignment

            // don't allow skinning here
            panSource.Tag = "NoTheme";
            SourceName.Tag = "NoTheme";

            // Keeps the Flatten and Reverse tooltips exactly as InitializeComponent set them.
            initToolTipFLATTEN = ribBTTradeFlatten.ToolTip;
            initToolTipREVERSE = ribBTTradeReverse.ToolTip;

            // Both the hotkey button and the saved-order button need hotkeys enabled and trading
            // configured; if either setting is false, the button is hidden.
            ribBtHotkeys.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;
            ribBtSavedOrders.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;

            InitThemeHandling();

            // Remove-then-insert moves the Trading tab to just after the View tab.
            Ribbon.Tabs.Remove(ribTabTrading);
            // The index is read after the removal, so it stays correct wherever Trading started.
            // Example: with View at 2 and Trading at 0, removal shifts View to 1, and Trading goes
            // back in at 2.
            Ribbon.Tabs.Insert(Ribbon.Tabs.IndexOf(ribbonTabView) + 1, ribTabTrading);
            ribBtTradeTicket.Text = "Trade Ticket";

            ribCmbAccount.Label = "Acct";
            ribCmbAccount.TextAreaWidth = 125;

            UpdateTradingConfigured();

            // The ribToolbarTrading1 contains everything for the Acct panel, this allows us to control where each section goes below.
            ribGroupTradeMain.Items.Remove(ribToolbarTrading1);
            // Remove-then-insert puts the toolbar first in the group, whatever its designer
            // position was.
            ribGroupTradeMain.Items.Insert(0, ribToolbarTrading1);

            // The test button shows only for core developers or in a development environment.
            ribBtTEST.Visible = MTSettings.IsCoreDeveloper || MTSettings.IsDevEnvironment;

            ImbalancesShowManual = false;

            // setup shortcuts
            ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.LevelII, MTShortcuts.Section.TradeTicket };

            // Typed symbols are upper-cased by the text box itself, so lower-case input never
            // reaches the symbol text.
            ribTxtSymbol.TextBox.CharacterCasing = CharacterCasing.Upper;

            AdjustL1LabelWidth(true);

            // splitLevel1 init
            splitLevel1.SplitterDistance = 221;

            UpdateDisplayFormats();
            ClearQuote();
            OnTop = true;

            // Each subscription to a static MTSettings event holds a reference to this window.
            MTSettings.WindowManagementChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_WindowManagementChanged);
            this.MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;

            // Events -------------------------------
            labelTradeNotice.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(MTSettings.CurrentApp.LinkLabel_LinkClicked);

            Ribbon.RibbonEvent += new C1.Win.C1Ribbon.RibbonEventHandler(Ribbon_RibbonEvent);

            // The main grid draws every cell through Grid_OwnerDrawCell, with no focus rectangle,
            // no sorting and whole-row selection.
            Grid.FocusRect = FocusRectEnum.None;
            Grid.AllowSorting = AllowSortingEnum.None;
            Grid.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
            Grid.SelectionMode = SelectionModeEnum.Row;
            Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            Grid.DrawMode = DrawModeEnum.OwnerDraw;
            Grid.OwnerDrawCell += new OwnerDrawCellEventHandler(Grid_OwnerDrawCell);
            Grid.Resize += new System.EventHandler(Grid_Resize);
            Grid.MouseClick += new System.Windows.Forms.MouseEventHandler(Grid_MouseClick);
            Grid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(Grid_MouseDoubleClick);

            // The aggregate grid gets the same setup as the main grid but its own draw, resize and
            // mouse handlers.
            AggGrid.FocusRect = FocusRectEnum.None;
            AggGrid.AllowSorting = AllowSortingEnum.None;
            AggGrid.HighlightFullRow = MTSettings.GRID_HighlightFullRow;
            AggGrid.SelectionMode = SelectionModeEnum.Row;
            AggGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
            AggGrid.DrawMode = DrawModeEnum.OwnerDraw;
            AggGrid.OwnerDrawCell += new OwnerDrawCellEventHandler(AggGrid_OwnerDrawCell);
            AggGrid.Resize += new System.EventHandler(AggGrid_Resize);
            AggGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(AggGrid_MouseClick);
            AggGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(AggGrid_MouseDoubleClick);

            panGraph.Resize += new EventHandler(panGraph_Resize);

            // Highlight takes every attribute of Normal by round-tripping through its style
            // string, so the grid's built-in selection styling looks the same as an unselected
            // row.
            CellStyle st = Grid.Styles.Highlight;
            st.ParseString(Grid.Styles.Normal.BuildString());       // highlight needs to be the same

            // One converter follows the user's display zone and another is fixed to "Eastern
            // Standard Time". The display one can be swapped through the DisplayTimeZoneIDChanged
            // handler subscribed below.
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            ESTTimeConvert = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
            MTSettings.DisplayTimeZoneIDChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
            MTSettings.TypeFormatChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
            MTSettings.AppCultureChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_AppCultureChanged);
            MTSettings.TradeSettingsChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TradeSettingsChanged);
            MTSettings.DOMSettingsChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_DOMSettingsChanged);

            // This initial value is compared again in MTSettings_DOMSettingsChanged, where only a
            // real change rebuilds the columns.
            ReversePriceVolume = MTSettings.LEVELII_ReversePriceVol;

            SetupLED();

            // Index 0 gets the arrow built with true and index 1 the one built with false, both
            // black and RowImageHeight tall, matching the left/right meaning documented on
            // SelectedRowImage.
            SelectedRowImage[0] = MTUtil.GetLeftRightArrow(Color.Black, Color.Black, RowImageHeight, true);
            SelectedRowImage[1] = MTUtil.GetLeftRightArrow(Color.Black, Color.Black, RowImageHeight, false);

            // we can have a drag/drop for contents in the grid so we want these.
            this.AllowDrop = true;
            // DragEnter and DragOver share one manager handler, while Drop goes through
            // Window_DragDrop, which calls the manager first.
            this.DragEnter += new DragEventHandler(MTDragDropManager.ContentWindow_DragOver);
            this.DragOver += new DragEventHandler(MTDragDropManager.ContentWindow_DragOver);
            this.DragDrop += new DragEventHandler(Window_DragDrop);

            // Key commands from both grids and both panels all go to one CustProcessCmdKey
            // handler, so shortcuts act the same wherever focus is.
            Grid.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            AggGrid.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            balancesPanel.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);
            qtyPanel.CustProcessCmdKey += new CustProcessCmdKeyHandler(CustProcessCmdKey);

            // aggregated panel gets the content menu
            AggGrid.ContextMenuStrip = MainPopupMenu;
            // Several surrounding panels share MainPopupMenu, which PopulateMainPopupMenu fills.
            panSource.ContextMenuStrip = MainPopupMenu;
            splitLevel1.ContextMenuStrip = MainPopupMenu;
            balancesPanel.ContextMenuStrip = MainPopupMenu;
            panTradeTicketUC.ContextMenuStrip = MainPopupMenu;

            ribbonToolBar1.Visible = false;
            // If the layout is null or not an MTLayoutLevelII, the null-conditional gives null,
            // "== true" is false, and the trade ticket panel stays hidden.
            if ( (_layout as MTLayoutLevelII)?.TradeEnabled == true )
            {
                panTradeTicketUC.Visible = true;
            }
            else
            {
                panTradeTicketUC.Visible = false;
            }

            balancesPanel.CurrencyClick += new BalancePanelClickedHandler(BalancesPanel_CurrencyClick);
            balancesPanel.BalanceClick += new BalancePanelClickedHandler(BalancesPanel_BalanceClick);
            qtyPanel.ValueChanged += new EventHandler(qtyPanel_ValueChanged);

            // The columns start in default order and are swapped once here.
            // MTSettings_DOMSettingsChanged repeats the same two swaps on a fresh column list.
            if (this.ReversePriceVolume)
            {
                this.allColumns.ReverseColumns("BID", "BIDSIZE");
                this.allColumns.ReverseColumns("ASK", "ASKSIZE");
            }

            // Create Helpers
            DelayedActionGetDepthData = new MTDelayedAction(MTSettings.PERFORMANCE_LEVELII_SLEEP * 3, "LevelIIWindow.DelayedActionGetDepthData", (string)null);
            DelayedActionGetDepthData.ErrorAction = MTErrorObj.Actions.Log;         // _func does its own error handling

            DelayedActionRedrawDepth = new MTDelayedAction(MTSettings.PERFORMANCE_LEVELII_SLEEP, "LevelIIWindow.DelayedActionRedrawDepth", (string)null);
            DelayedActionRedrawDepth.ErrorAction = MTErrorObj.Actions.Log;         // _func does its own error handling
            // Only the redraw action gets a sync context; the fetch action has none.
            DelayedActionRedrawDepth.GetSyncContext = GetSyncContext;

            // Halts.Changed is a static event, so this window stays subscribed to every symbol's
            // halt changes; Halts_Changed filters them by symbol.
            PRIRONOR.Shared.Halts.Changed += Halts_Changed;
            
            // This must come after both actions are created, because
            // UpdateDelayedActionPerformance reads both of them without a null check.
            UpdateDelayedActionPerformance();
        }

        /// <summary>
        /// Both actions are assigned in the constructor. UpdateDelayedActionPerformance reads both
        /// without a null check.
        /// </summary>
        public MTDelayedAction DelayedActionGetDepthData = null;
        public MTDelayedAction DelayedActionRedrawDepth = null;

        private bool _tradingEnabled = false;
        /// <summary>
        /// Two separate lock objects: one for the current transactions and one for the current
        /// positions.
        /// </summary>
        private object _currentTransLock = new object();
        private object _currentPosLock = new object();
        private TQueue<string> _changedTransactions = new TQueue<string>();
        private int _changedTransactionsAll = 0;
        private TradeCommandType _flattenReverseAction = TradeCommandType.None;
        public TradeTicketBaseUC TradeUC = null;

        private TradeSettingsUser lastSubscribedSettings = null;
        private TradeScriptFlags CurrentTradeFlags = default(TradeScriptFlags);
        private StreamerMinTickSizeHandler _streamMinTickSize = null;
        private bool IsUSStockSymbol = false;
        private SymbolType _lastSettingsSymbolType = default(SymbolType);
        private string _lastSettingsAccountKey = null;
        private MTTradeTicketSettings _lastSettings = null;
        private bool _lastSettingsActive = false;
        private long _pauseSettingsCache = 0;
        private bool InTradeUpdateDefaults = false;
        private decimal _lastQTYDefault = default(decimal);
        private Cursor LockedCursor = null;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCancelAll { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDisplaySize { get; set; } = true;

        /// <summary>
        /// The working order starts as an empty NEW command. SetOrder is the entry point the drop
        /// handler uses to change it.
        /// </summary>
        private Order _currentOrder = new Order(TradeCommandType.NEW);
        private bool _inSetOrder = false;
        private string delayedSetOrderDefaultSymbol = null;
        private PRIRONOR.Streamer.Streamer delayedSetOrderDefaultStreamer = null;
        /// <summary>
        /// DateTime.MinValue is earlier than any real time, so this stored time starts out before
        /// every clock reading.
        /// </summary>
        private DateTime delayedSetOrderDefaultTTL = DateTime.MinValue;
        /// <summary>
        /// Both transaction lists start empty rather than null.
        /// </summary>
        private List<MTTradeTransaction> TransList = new List<MTTradeTransaction>();
        private List<MTTradeTransaction> OrigTransList = new List<MTTradeTransaction>();
        private object DataChangedLock = new object();
        private IMTData _lastNotifyDataSource = null;
        private bool pauseLED = false;
        private C1.Win.C1Ribbon.RibbonToggleButton menuHidePostPreNYSE = null;

        #region Streamer notifications...

        private bool StreamerSupportsLULD = false;

        private string _streamerID = null;
        #endregion

        #region Quote update notifications...
        bool _quotesActive = false;
        #endregion

        #region **********   GENERAL FIELDS PERSIST (MOSTLY)        *******************************
        /// <summary>
        /// These initializers are the view flags a new window starts with: mirrored view, open
        /// orders shown, round lots, odd lots hidden, post/pre-NYSE rows hidden and LULD shown.
        /// </summary>
        bool _mirrorView = true;

        /// <summary>
        /// The DefaultValue attribute matches the initializer, so RightCenter counts as the default
        /// value.
        /// </summary>
        [DefaultValue(TextAlignEnum.RightCenter)] public TextAlignEnum VolumeAlign = TextAlignEnum.RightCenter;
        bool _showOpenOrders = true;

        bool _roundLots = true;

        bool _hideOddLots = true;
        bool _hidePostPreNYSE = true;

        bool _showLULD = true;
        #endregion

        #region **********   SHARING  ***************

        /// <summary>
        /// The window offers four kinds of sharing: balances panel, Level II, trade ticket and QTY
        /// tabs.
        /// </summary>
        public ShareFlags SupportedSharing { get; } = ShareFlags.BalancesPanel | ShareFlags.LevelII | ShareFlags.TradeTicket | ShareFlags.QTYTabs;

        #endregion

        #region *****************  View Settings  ***********************

        /// <summary>
        /// The view starts with three aggregate levels and with the aggregate graph, Level I, site
        /// name, balances and QTY tabs shown.
        /// </summary>
        int ShowAggregateLevels { get; set; } = 3;
        bool ShowAggregateGraph { get; set; } = true;
        bool ShowLevelI { get; set; } = true;
        bool ShowVWAPExchangeRow { get; set; } = false;
        bool ShowPositionInfo { get; set; } = false;
        bool _showImbalance = false;
        bool ShowSiteName { get; set; } = true;
        bool ShowTradeBalances { get; set; } = true;
        bool ShowTradeQTYTabs { get; set; } = true;
        bool TradeShowSavedOrders { get; set; } = true;
        bool TradeShowTicket { get; set; } = true;
        bool TradeTicketAutoHide { get; set; } = false;
        float _fontSizeIncrease = 0;
        /// <summary>
        /// The colour scheme ID is a plain string key with this default.
        /// </summary>
        string _colorSchemeID = "LIIDEFAULT";
        bool _lastVertScScrollBarVisible = false;
        #endregion

        #region *****************  NewCODE  ***********************
        /// <summary>
        /// The depth data sort starts by size.
        /// </summary>
        L2Sort _l2DataSort = L2Sort.Size;

        int _quoteRefreshPeriod = 10;

        #endregion

        #region Respond to setting changes

        #region **** Highlight Block Size
        /// <summary>
        /// Highlighting is off by default because HighlightType is None, even though the block size
        /// already defaults to 1000.
        /// </summary>
        public double HighlightBlockSize { get; set; } = 1000;
        #endregion

        #region **** Highlight Type
        public DataHighlightType HighlightType { get; set; } = DataHighlightType.None;
        #endregion
        #endregion

        #region ***********************  MENUS ******************

        /// <summary>
        /// The constructor sets this to false again after control setup.
        /// </summary>
        private bool ImbalancesShowManual = false;

        private ImbalancesPanel _imbalancesPanel = null;

        private C1.Win.C1Ribbon.RibbonToggleButton menuLevel1 = null;

        private C1.Win.C1Ribbon.RibbonToggleButton menuVWAPExchange = null;

        private C1.Win.C1Ribbon.RibbonToggleButton menuPosition = null;
        #endregion

        #region ********************************* LEVEL II *****************************

        #region ******** Force a refresh of columns

        /// <summary>
        /// Starts false until the columns have been filled.
        /// </summary>
        bool _columnsPopulated = false;
        #endregion

        #region  *********************************** L1

        private LULDEncapsulated LULD = null;
        #endregion

        #region  ************************   COLUMNS  *****************************
        private bool _isCryptoCurrency = false;

        #region UPDATE

        // aggregated
        int resizeRetryCount = 0;

        #endregion

        #region visuals

        #region  ffmage

        /// <summary>
        /// These measured widths and separator offsets start at zero.
        /// </summary>
        int MaxVolWidth = 0;
        int colSepX = 0;
        int colSepY = 0;
        bool ColorSetFixedBackColors = false;

        Boolean ShowGridLines = true;
        #endregion

        #region sepStyle
        CellStyle sepStyle = null;
        #endregion
        #endregion
        #endregion

        #region LedUpdateSafety

        /// <summary>
        /// A long counter of pending quote updates, starting at zero.
        /// </summary>
        private long numPendingQuoteUpdates = 0;

        SymbolData lastSymData = null;
        #endregion

        #region grid ownerdraw

        int LastPriceWidth = 0;
        int LastVolWidth = 0;
        int LastChangeWidth = 0;
        /// <summary>
        /// The last LULD low and high both start at zero.
        /// </summary>
        double LastLULDLow = 0;
        double LastLULDHigh = 0;

        long nextColResizeTTL = 0;
        #endregion

        #region trans, max, min should we just build an object, perhaps, but currently no need
        /// <summary>
        /// Bid and ask Trans lists start empty.
        /// </summary>
        List<Trans> TransBid = new List<Trans>();
        List<Trans> TransAsk = new List<Trans>();
        #endregion

        #region COLORS

        int L1RowHeight = 19;
        #endregion

        #region sep line

        float _baseFontSize = 0;
        float _baseFontPadding = 0;


        // 'extra' height padding for L1 which we can reset when showing or hiding buttons UNLESS overrides of fonts etc are done through the XML
        public int LevelIHeightPadding = 0;

        #endregion region sep line
        /// <summary>
        /// Names of opened editors, kept in a TList.
        /// </summary>
        private TList<string> OpenedEditors = new TList<string>();


        #endregion

        #region ********************   FIELDS & PROPERTIES  ***********************

        #region Trans tracking
        string PrevCompanyName = "";
        #endregion

        #region ******************   Hide/Show Reserve/Halt *********************
        /// <summary>
        /// Both "old visibility" flags for the reserve and halt buttons start false.
        /// </summary>
        bool OldReserveVis = false;
        bool OldHaltVis = false;
        #endregion

        #region  ********************************* items

        //levelII data arrays
        RScriptBase.L2Element[] PrevBidItems = null;
        /// <summary>
        /// The previous bid and ask arrays start null, unlike BidItems and AskItems, which start as
        /// empty arrays.
        /// </summary>
        RScriptBase.L2Element[] PrevAskItems = null;
        double L1Bid = 0;
        double L1Ask = 0;
        float L1BidSize = 0;
        float L1AskSize = 0;
        string L1BidExch = "";
        string L1AskExch = "";
        /// <summary>
        /// ItemsArrayLock is separate from localDataLock and sourceLock.
        /// </summary>
        object ItemsArrayLock = new object();
        #endregion

        #region  ****************************** source

        object sourceLock = new object();

        string PrevItemsSymbol = null;

        RScriptBase.L2FullRecord _lastL2Source = null;

        #endregion

        #region LED

        /// <summary>
        /// IgnoreCMBChange starts true.
        /// </summary>
        private bool IgnoreCMBChange = true;
        private StatusLED StreamerLED = null;
        private LEDStreamerUpdater LEDUpdater = null;

        #endregion


        #region DATASETUP PROPERTIES, COLORS, CULTURE, LOGGING, MILESTONES

        /// <summary>
        /// The lot size defaults to 1.
        /// </summary>
        int LotSize = 1;

        bool LogWhenShowing = false;
        int TransTraceLogCounter = 0;



        #region MILESTONE data

        /// <summary>
        /// Market open and close are stored as times of day: 9:30 and 16:00.
        /// </summary>
        TimeSpan MarketStart = new TimeSpan(9, 30, 0);
        TimeSpan MarketEnd = new TimeSpan(16, 00, 0);

        /// <summary>
        /// These session DateTimes start at default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        DateTime EndOfSession = default(DateTime);
        DateTime prevEndOfSession = default(DateTime);
        DateTime StartOfSession = default(DateTime);

        DateTime nextMilestoneDT = default(DateTime);
        bool errorShown = false;
        #endregion
        #endregion

        #region  *****************     START Ledstreamer connection stuff   ********************
        private long LEDUpdaterCount = 0;
        #endregion

        #region ******************  ROW SELECT / ACTION
        /// <summary>
        /// No row starts selected: SelectedRow is -1, outside any grid row index, and
        /// SelectedItemID is null.
        /// </summary>
        int SelectedSide = 0;
        int SelectedRow = -1;
        string SelectedItemID = null;
        #endregion
        #endregion

        #region  MENU THEME
        private MTThemedContextMenu _columnMenu = null;
        #endregion

        #region Halts

        /// <summary>
        /// Only events whose symbol equals StrSymbol are handled. The UI work is posted with UIPost
        /// and reads the halt again through Symbol.Symbol, so the button shows the halt state when
        /// the callback runs, not what the event carried. Either way, the locate, reserve and halt
        /// buttons are then repositioned.
        /// </summary>
        private void Halts_Changed(object sender, Halts.HaltChangedEventArgs e)
        {
            // potential for off the mark halt publication from streamer sometimes
            if (e.Symbol != StrSymbol) return;

            // The update is posted with MTErrorObj.Actions.None.
            this.UIPost(new SendOrPostCallback(a =>
            {
                var si = Halts.GetHalt(Symbol.Symbol);
                // The button is hidden only when there is no halt record, or when Flag is 0 and
                // SSRI is false. Example: Flag 0 with SSRI true still shows the button.
                if ((si == null) || ((si.Flag == 0) && (si.SSRI == false)))
                {
                    // not halted
                    btHalted.Visible = false;
                }
                else
                {
                    // halted
                    btHalted.Visible = true;
                    // BringToFront puts the button above any overlapping controls.
                    btHalted.BringToFront();

                }

                // set position of buttons
                PositionLocateReserveHalt(false);
                
            }), null, MTErrorObj.Actions.None);
        }
        #endregion

        private bool HaltTooltipShown = false;

        #region Streamer updates...
        long StreamSubID = 0;
        #endregion

        #region ******************  INIT & COMMON PROCS  *****************

        /// <summary>
        /// Every DOM settings change re-tunes both delayed actions. The columns are rebuilt and the
        /// depth redrawn only when the reverse price/volume setting differs from the current one.
        /// </summary>
        private void MTSettings_DOMSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDelayedActionPerformance();

            bool Reverse = MTSettings.LEVELII_ReversePriceVol;
            if (ReversePriceVolume != Reverse)
            {
                ReversePriceVolume = Reverse;

                // Starting from a new MTColumns gives the default order. Turning the option off
                // then needs no un-swap, and turning it on swaps exactly once.
                allColumns = new MTColumns(MTColumnListType.LevelII);

                if (this.ReversePriceVolume)
                {
                    allColumns.ReverseColumns("BID", "BIDSIZE");
                    allColumns.ReverseColumns("ASK", "ASKSIZE");
                }
                PopulateColumns();
                // The columns are repopulated first, so RedrawDepth draws with the new column
                // order.
                RedrawDepth(null);
            }
        }

        /// <summary>
        /// Both delays add the LEVELII_Performance setting to a multiple of the sleep setting.
        /// Example: a sleep of 50 and a performance value of 100 give 200 for fetching and 150 for
        /// redrawing.
        /// </summary>
        private void UpdateDelayedActionPerformance()
        {
            DelayedActionGetDepthData.RestartDelay = MTSettings.PERFORMANCE_LEVELII_SLEEP * 2 + MTSettings.LEVELII_Performance;
            DelayedActionRedrawDepth.RestartDelay = MTSettings.PERFORMANCE_LEVELII_SLEEP + MTSettings.LEVELII_Performance;
        }

        #endregion

        #region ******************  DRAG DROP  *******************************

        /// <summary>
        /// We need to allow the generic manager to do it's work as well as adding the specialized work we need to do.
        /// </summary>
        private void Window_DragDrop(object sender, DragEventArgs e)
        {
            // The generic manager handles the drop first. The trade-specific handling below runs
            // only when trading is enabled, and it sets the effect to None for positions and
            // transactions.
            MTDragDropManager.ContentWindow_DragDrop(sender, e);

            if (TradingEnabled == true)
            {
                if (e.Data.GetDataPresent("PRIRONOR.TradePositions"))
                {
                    e.Effect = DragDropEffects.None;
                    // The position data must be a List<MTTradePosition>. An empty list builds no
                    // order.
                    List<MTTradePosition> positions = (List<MTTradePosition>)e.Data.GetData("PRIRONOR.TradePositions");
                    if (positions != null)
                    {
                        if (positions.Count > 0)
                        {
                            // Only the first dropped position is used, and the leg's symbol is the
                            // window's StrSymbol, not the position's own.
                            Order o = new Order();
                            TradeLeg leg1 = o.AddLeg();
                            MTTradePosition pos1 = positions[0];

                            leg1.Symbol = StrSymbol;
                            // The quantity is the absolute value of the position's QTY. Example: a
                            // short stock position with QTY -200 becomes 200 with action Cover,
                            // and a long option with QTY 3 becomes 3 with action SellClose.
                            leg1.Quantity = Math.Abs((decimal)pos1.QTY);
                            leg1.CostMultiplier = pos1.CostMultiplier;
                            // Options close with BuyToClose when short and SellToClose when long;
                            // stocks and indexes close with CoverShort or Sell.
                            if (pos1.SymbolType == SymbolType.Option)
                            {
                                // Option
                                if (pos1.IsShort == true)
                                    leg1.Action = OrderAction.BuyClose;
                                else
                                    leg1.Action = OrderAction.SellClose;
                            }
                            else
                            {
                                // Stock/Index
                                if (pos1.IsShort == true)
                                    leg1.Action = OrderAction.Cover;
                                else
                                    leg1.Action = OrderAction.Sell;
                            }

                            // These flags tell SetOrder which fields were set: quantity, symbol
                            // and action. LIMITV is added only when a limit price is set.
                            OrderUpdateType flag = OrderUpdateType.QTYV | OrderUpdateType.SYMBOLV | OrderUpdateType.ACTIONV;
                            SymbolData sd = SData.Current.FindSymbolItem(leg1.Symbol, true);
                            // With no symbol data, or a Last of zero or less, no limit price is
                            // set and LIMITV stays out of the flags.
                            if (sd != null && sd.Last > 0)
                            {
                                leg1.LimitPrice = (decimal)sd.Last;
                                flag |= OrderUpdateType.LIMITV;
                            }
                            SetOrder(o, flag, true);
                        }
                    }
                }
                else if (e.Data.GetDataPresent("PRIRONOR.TradeTransactions"))
                {
                    e.Effect = DragDropEffects.None;

                    List<MTTradeTransaction> transactions = null;

                    Object o = e.Data.GetData("PRIRONOR.TradeTransactions");

                    // Transaction data is accepted only as a serialized string. Any other payload
                    // leaves the list null, so nothing happens.
                    if (o is string)
                        transactions = PRIRONOR.Util.Serializer.Deserialize<List<MTTradeTransaction>>((string)o, false);

                    if (transactions != null)
                    {
                        if (transactions.Count > 0)
                        {
                            MTTradeTransaction SelectedTransactionSource = transactions[0];

                            // A live copy from the trade manager, looked up by SiteID and OrderID,
                            // is used when one exists; otherwise the dragged copy is used.
                            MTTradeTransaction firsttransaction = MTTradeManager.Current.GetTransactionItem(SelectedTransactionSource.SiteID, SelectedTransactionSource.OrderID);
                            if (firsttransaction != null)
                                SelectedTransactionSource = firsttransaction;

                            Order o2 = new Order(TradeCommandType.NEW, SelectedTransactionSource, false);
                            // Both order IDs are cleared, so the new order carries no identifiers
                            // of its source.
                            o2.OrderID = null;
                            o2.ClientOrderID = null;
                            TradeLeg leg1 = o2.GetLeg();
                            // The quantity is made positive, and the symbol is replaced with the
                            // window's own.
                            leg1.Quantity = Math.Abs((decimal)SelectedTransactionSource.QTY);

                            leg1.Symbol = StrSymbol;

                            // Only ORDERGROUPV is passed to SetOrder for a copied transaction.
                            OrderUpdateType rule = OrderUpdateType.ORDERGROUPV;

                            SetOrder(o2, rule, true);
                        }
                    }
                }
            }
        }

        #endregion

        #region  ******************   Visuals - Colors & Highlighting    *******************

        /// <summary>
        /// Per-level row styles in four variants (plain, bold and two outline highlights), plus two
        /// solid highlight styles.
        /// </summary>
        List<CellStyle> RowLevelStyles = new List<CellStyle>();
        List<CellStyle> RowLevelStylesBold = new List<CellStyle>();
        List<CellStyle> RowLevelStylesHighlightOutline = new List<CellStyle>();
        List<CellStyle> RowLevelStylesHighlightBoldOutline = new List<CellStyle>();
        CellStyle RowStyleHighlightSolid = null;
        CellStyle RowStyleHighlightSolidBold = null;

        CellStyle AggGridRow0Style = null;
        /// <summary>
        /// 0=left (left side), 1=right (right side) pointing arrow on the selected row
        /// </summary>
        Image[] SelectedRowImage = new Image[2];

        #endregion
        #region  ******************    TESTING ONLY  *****************

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool ButtonsWereShown = false;
        #endregion



        #region ************* CANCEL/REPLACE RELATED ***************

        /// <summary>
        /// Cancel/replace lock state: no order ID, not locked to all, and side, row and transaction
        /// index at zero.
        /// </summary>
        string LockedOrderID = null;
        bool LockedAll = false;
        int LockedOrderSide = 0;
        int LockedOrderRow = 0;
        int LockedOrderTransIndex = 0;
        bool WasAlt = false;

        #endregion

        #region *************** QUOTE ********************

        #region **** SHOW UPDATE FLASH Changes

        /// <summary>
        /// The last price shown starts at zero.
        /// </summary>
        double lastShownLastPrice = 0;
        protected CellStyle HLStyleBlockPos = null;
        protected CellStyle HLStyleBlockNeg = null;
        private Font LULDFont = null;

        int newcount = 12362;

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool Do_ribCBShowOpenedOrdersChecked = true;
        #endregion

        #endregion
        #region ************  Streamer UPDATE *********************

        private System.Windows.Forms.Timer TESTtimer = null;
        #endregion

        #region ********* VISUALS ***************

        #region ***** FORMAT

        /// <summary>
        /// The column list starts in default Level II order. MTSettings_DOMSettingsChanged replaces
        /// it with a fresh list.
        /// </summary>
        private MTColumns allColumns = new MTColumns(MTColumnListType.LevelII);
        private TimeConverter TimeConvert = null;
        /// <summary>
        /// Nullable indexes for the two converters, starting null.
        /// </summary>
        private int? TimeConvertIndex = null;
        private TimeConverter ESTTimeConvert = null;
        private int? ESTTimeConvertIndex = null;

        /// <summary>
        /// The display format strings start null.
        /// </summary>
        string PriceFormat = null;
        string IntFormat = null;
        string TimeFormat = null;
        string SizeFormat = null;
        #endregion

        /// <summary>
        /// The current depth arrays start empty rather than null, so length checks and loops work
        /// before any data arrives.
        /// </summary>
        RScriptBase.L2Element[] BidItems = new RScriptBase.L2Element[0];
        RScriptBase.L2Element[] AskItems = new RScriptBase.L2Element[0];

        RScriptBase.L2Element[] AggBidItems = new RScriptBase.L2Element[0];
        RScriptBase.L2Element[] AggAskItems = new RScriptBase.L2Element[0];

        /// <summary>
        /// Another lock, separate from ItemsArrayLock and sourceLock.
        /// </summary>
        object localDataLock = new object();
        #endregion

        #region GRID images

        /// <summary>
        /// An Image cache keyed by int.
        /// </summary>
        Dictionary<int, Image> _tickLookup = new Dictionary<int, Image>();

        #endregion

        /// <summary>
        /// pauseLED is raised at the start of ribbon minimizing and cleared at its end, but only
        /// while the ribbon is minimized and shown. Otherwise any ribbon event clears it. Inside
        /// that case, other event types leave it unchanged.
        /// </summary>
        private void Ribbon_RibbonEvent(object sender, C1.Win.C1Ribbon.RibbonEventArgs e)
        {
            if (RibbonMinimized && RibbonShown)
            {
                switch (e.EventType)
                {
                    case C1.Win.C1Ribbon.RibbonEventType.RibbonStartMinimizing:
                        pauseLED = true;
                        break;
                    case C1.Win.C1Ribbon.RibbonEventType.RibbonEndMinimizing:
                        pauseLED = false;
                        break;
                }
            }
            else
                pauseLED = false;
        }


        #region Overridden ContentWindow methods:

        // This is where derived classes can add additional items. Call the base implementation first.
        public override void PopulateMainPopupMenu(System.Windows.Forms.ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            // A closed or disposed window returns without calling the base, so the menu is left as
            // passed in.
            if (IsClosed || IsDisposed)
                return;

            ToolStripMenuItem currItem = null;

            // The base items come first, then a separator, then Copy and Paste.
            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);

            var keys = MTSettings.KeyboardShortcuts;

            menu.Items.Add(new ToolStripSeparator());

            currItem = new ToolStripMenuItem();
            // Each item's Tag holds its shortcut action, its shortcut key comes from the user's
            // keyboard shortcuts, and every item shares the MainPopupMenuItem_Click handler.
            currItem.Text = MTTranslate.Main.GetMiscString("COPY", "Copy");
            currItem.Name = "Copy";
            currItem.Tag = MTShortcuts.Action.Reserved_EditCopy;
            SetToolStripMenuItemShortcut(currItem, keys.GetActionKey(MTShortcuts.Action.Reserved_EditCopy));
            currItem.Click += new System.EventHandler(MainPopupMenuItem_Click);
            menu.Items.Add(currItem);

            currItem = new ToolStripMenuItem();
            currItem.Text = MTTranslate.Main.GetMiscString("PASTE", "Paste");
            currItem.Name = "Paste";
            currItem.Tag = MTShortcuts.Action.Reserved_EditPaste;
            SetToolStripMenuItemShortcut(currItem, keys.GetActionKey(MTShortcuts.Action.Reserved_EditPaste));
            currItem.Click += new System.EventHandler(MainPopupMenuItem_Click);
            menu.Items.Add(currItem);
        }


        #endregion

        #region IMTData Members:

        /// <summary>
        /// Passes false, the window title, the image mark in the upper-right corner, and the
        /// caller's NoDelay flag to Copy.
        /// </summary>
        public void CopyImage(bool NoDelay)
        {
            Copy(false, this.Text, MTSettings.ImageMark, MTMarkLocation.UpperRight, NoDelay);

        }

        #endregion

        /// <summary>
        /// Starts null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
