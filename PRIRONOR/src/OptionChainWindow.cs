/*
 * Builds and wires up an option chain window made of three quote grids, left, center and right,
 * inside a split container with a ribbon and status bar. The constructor creates the controls,
 * gives the left and right grids the same option-chain setup and the center grid a narrower one,
 * then hands every grid callbacks into this window for populating rows and columns, drawing cells
 * and resizing. The grids also report their events back through shared handlers. Column drags from
 * the grids are routed by screen position to the left or right grid, and other drops go to the
 * window-level drag manager. The ribbon's drop-down state pauses the LED, and the window can be
 * shared as an image titled by its symbol.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1Ribbon;

using PRIRONOR.Charting;

using PRIRONOR.Util;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.MTLookup;
using PRIRONOR.Trading;

using PRIRONOR.RegWin;

using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Util;


using System.Windows.Forms.VisualStyles;
using PRIRONOR.RScriptBase;


namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        MTDelayedAction _delayedActionScroll;

        string OldGridStylesLeft;
        string OldGridStylesCenter;
        string OldGridStylesRight;

        RibPanelHost LEDHost = null; // host we are using to put LED control in "rendered" state of RIbbon

        const int SORT_COUNTER_INC = 1000;
        const int GROUP_COUNTER_INC = 10;

        const string LABEL_ChainType     = "TYPE: ";
        const string LABEL_ChainSpread   = "SPREAD: ";
        const string LABEL_ChainStrike   = "STRIKE: ";
        const string LABEL_ChainExpire   = "EXPIRE: ";
        const string LABEL_ChainExpire2  = "EXPIRE2: ";

        /// <summary>
        /// Left and right grids get the same setup in the constructor: L1OptionChain streaming,
        /// option-chain columns, grouping without user sorting. They differ only in the populate
        /// and streaming-symbol delegates they call back into.
        /// </summary>
        BaseQuoteGridUC LeftGridUC;
        RibbonTab ribbonTabMain;
        RibbonToggleButton ribToggleStart;
        RibbonTab ribbonTabView;
        RibbonGroup ribGroupDisplaySettings;
        RibbonGroup ribGroupLayouts;
        MTSymbolRibbonTextBox ribTxtSymbol;
        MTStatusBar StatusBar;
        RibbonMenu ribColors;
        RibbonButton ribColumnChooser;
        RibbonGroup ribGroupData;
        RibbonNumericBox ribRefreshRate;
        RibbonButton ribBtManualRefresh;
        RibbonComboBox ribCmbSource;
        RibbonButton ribBtFontGrow;
        RibbonButton ribBtFontShrink;
        RibbonSeparator ribbonSeparatorFont;
        RibbonTopToolBar ribbonTopToolBar1;
        RibbonBottomToolBar ribbonBottomToolBar1;
        RibbonCheckBox ribCbShowStatusBar;
        MTC1SplitContainer splitPanel;
        C1.Win.C1SplitContainer.C1SplitterPanel splitPanelLeft;
        C1.Win.C1SplitContainer.C1SplitterPanel splitPanelCenter;
        C1.Win.C1SplitContainer.C1SplitterPanel splitPanelRight;
        C1.Win.C1ScrollBar.C1VScrollBar vScroll;
        BaseQuoteGridUC RightGridUC;
        QuotePanel quotePanel;
        RibbonSplitButton ribColLayoutLoad;
        RibbonSplitButton ribColLayoutSave;
        /// <summary>
        /// Unlike the side grids, the center grid is given no streaming subtype, column list,
        /// streaming-symbol source or column menu, and row and column dragging are turned off on
        /// it.
        /// </summary>
        BaseQuoteGridUC CenterGridUC;
        RibbonGroup ribGroupDetails;
        RibbonGroup ribGroupFilter;
        RibbonToolBar ribToobarCallPut;
        RibbonToggleButton ribBtOptionSideCall;
        RibbonSeparator ribbonSeparator1;
        RibbonToggleButton ribBtOptionSidePut;
        RibbonSeparator ribbonSeparator2;
        RibbonToggleButton ribBtOptionSideAll;
        RibbonMenu ribChainType;
        RibbonMenu ribChainStrikes;
        RibbonMenu ribChainExpire;
        RibbonMenu ribChainExpire2;
        RibbonMenu ribChainSpread;
        RibbonCheckBox ribCBShowNSOptions;
        RibbonButton ribBtReloadChain;
        RibbonToolBar ribToolBarStart;
        RibbonSeparator ribStartSeparator;
        RibbonSeparator ribFreqSeparator;
        RibbonCheckBox ribCBCalcGreeks;
        RibbonButton ribCollapse;
        RibbonButton ribExpand;

        /// <summary>
        /// Chain filter state starts unfiltered: both sides, all strikes, all expirations for both
        /// expiration settings, with DateTime.MinValue as the date paired with the All expiration
        /// types.
        /// </summary>
        bool inUpdateScrollPos = false;
        int scrollCollapsedRows = 0;
        bool inRowCollapse = false;
        bool quotesActiveSet = false;
        OptionSide _chainSide = OptionSide.PutCall;
        OptionStrikeRange _chainStrikeRange = OptionStrikeRange.All;
        decimal _chainStrikeValue = 0m;
        OptionExpirationType _chainExpirationType = OptionExpirationType.All;
        DateTime _chainExpirationValue = DateTime.MinValue;
        OptionExpirationType _chainExpirationType2 = OptionExpirationType.All;
        DateTime _chainExpirationValue2 = DateTime.MinValue;
        decimal _chainSpreadValue = 0m;
        bool _chainIncludeNSOptions = false;
        bool _chainIncludeWeeklies = true;

        public bool MirrorView { get; set; } = false;

        int _splitPanelCenterWidth = 40;
        MTThemedContextMenu _timeframeMenu = null;
        /// <summary>
        /// Built with a first delay of 0 and a RestartDelay of 1000, unlike the other delayed
        /// actions, which get no RestartDelay.
        /// </summary>
        MTDelayedAction DelayedActionPriceRecalc = new MTDelayedAction(0, "OptionChainWindow: StrategyRecalc", "OptionChainWindow: StrategyRecalc") { RestartDelay = 1000 };
        string lastRecalcSymbol = null;
        double lastRecalcUnderlyingPrice = 0;
        double lastRecalcNextPrice = 0;
        double lastRecalcPrevPrice = 0;
        bool _resizePanelsBypassed = false;
        Color InitialStatusColor = Color.Empty;
        string StatusClickTarget = null;
        bool collapseMostLeft = true;
        bool collapseMostCenter = true;
        bool collapseMostRight = true;
        string lastSavedCollpasedNodesHash = null;
        Dictionary<int, bool> _savedCollapsedNodes = new Dictionary<int, bool>();
        bool IgnoreLeftCustResize = false;
        bool IgnoreRightCustResize = false;
        bool initLayoutLoaded = false;
        object LEDLock = new object();
        bool inCurrentViewChanged = false;
        BaseQuoteGridUC lastMenuSymbolSource = null;
        StatusLED StreamerLED = null;
        LEDStreamerUpdater LEDUpdater = null;
        PictureBox LEDPicStatus = null;
        PictureBox LEDPicRibbon = null;
        bool IgnoreCMBSiteChange = true;
        string LastStreamerID = null;
        BaseQuoteGridUC focusedGridUC = null;
        /// <summary>
        /// Of these delayed actions, the constructor gives only the three resize actions and the
        /// LED action this window's GetSyncContext and a Log error action; Populate and PriceRecalc
        /// keep their defaults.
        /// </summary>
        MTDelayedAction DelayedActionPopulate = new MTDelayedAction(50, "OptionChainWindow: Populate", "OptionChainWindow: Populate");
        MTDelayedAction DelayedActionResizeL = new MTDelayedAction(10, "OptionChainWindow: custResize L", "OptionChainWindow: custResize L");
        MTDelayedAction DelayedActionResizeC = new MTDelayedAction(400, "OptionChainWindow: custResize C", "OptionChainWindow: custResize C");
        MTDelayedAction DelayedActionResizeR = new MTDelayedAction(10, "OptionChainWindow: custResize R", "OptionChainWindow: custResize R");
        MTDelayedAction delayedActionLED = new MTDelayedAction(30, "OptionChainWindow.LED", (string)null);
        Dictionary<int, LookupRec> CenterValLookup = new Dictionary<int, LookupRec>();
        OptionChain CurrentChain = null;
        OptionChainStrategy CurrentChainStrategy = new OptionChainStrategy(null);
        RibbonButton ribStatusText = null;
        IContainer components = null;

        /// <summary>
        /// Printing is always allowed for this window, whatever its state.
        /// </summary>
        public override bool AllowPrint { get { return true; } }

        /// <summary> Constructor </summary>
        public OptionChainWindow() : this(null) { }

        /// <summary>
        /// The base tooltips are set first; then each ribbon control's current tooltip is passed to
        /// MTShortcuts.GetRibbonToolTip together with the shortcut action it triggers, and the
        /// result replaces it.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();

            ribCmbSource.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeSource, ribCmbSource.ToolTip);

            ribToggleStart.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ToggleStreamer, ribToggleStart.ToolTip);
            ribBtManualRefresh.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ManualRefresh, ribBtManualRefresh.ToolTip);

            ribChainType.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.OptionChain_ChainType, ribChainType.ToolTip);
            ribBtOptionSideCall.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.OptionChain_FilterCall, ribBtOptionSideCall.ToolTip);
            ribBtOptionSidePut.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.OptionChain_FilterPut, ribBtOptionSidePut.ToolTip);
            ribBtOptionSideAll.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.OptionChain_FilterPutCall, ribBtOptionSideAll.ToolTip);
        }

        /// <summary> Constructor </summary>
        public OptionChainWindow(MTLayoutBase _layout)
            : base(_layout)
        {
            // Every constructor path passes through here, because the parameterless constructor
            // forwards a null layout to this one.
            CanBeLocked = true;

            // When UseC1Lock is on, control creation and all grid setup run while holding the
            // shared C1Lock monitor. The finally block releases it even if setup throws, so other
            // windows are not blocked.
            bool useC1Lock = MTManagedWindow.UseC1Lock;
            if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                // Must run before anything below, because every grid, ribbon control and split
                // panel field is created here.
                InitializeComponent();

                DelayedActionResizeL.GetSyncContext = GetSyncContext;
                DelayedActionResizeC.GetSyncContext = GetSyncContext;
                DelayedActionResizeR.GetSyncContext = GetSyncContext;

                DelayedActionResizeL.ErrorAction = MTErrorObj.Actions.Log;
                DelayedActionResizeC.ErrorAction = MTErrorObj.Actions.Log;
                DelayedActionResizeR.ErrorAction = MTErrorObj.Actions.Log;

                // SubtotalPosition is set on both the raw grid and its wrapper so the two agree
                // that group rows sit above their data.
                LeftGridUC.L1SubType = StreamerSymbolSubType.L1OptionChain;
                LeftGridUC.AllColumns = new MTColumns(MTColumnListType.OptionChain);
                LeftGrid.SubtotalPosition = SubtotalPositionEnum.AboveData;
                LeftGridUC.SubtotalPosition = SubtotalPositionEnum.AboveData;
                // These delegates are how the grid wrapper calls back into this window to build
                // its columns and rows, choose streaming symbols and resize itself. None of them
                // is invoked here.
                LeftGridUC.PopulateColumns = PopulateColumnsLeft;
                LeftGridUC.PopulateRows = PopulateRowsLeft;
                LeftGridUC.SetDefaultView = AllColumns.SetDefaultView;
                LeftGridUC.GetStreamingSymbols = _getStreamingSymbolsLeft;
                LeftGridUC.PopulateColumnMenuCust = _populateColumnMenu;
                LeftGridUC.CustomGridResize = CustomGridResize;
                LeftGridUC.ResizeColumn = LeftGridUC.baseResizeColumn;
                // Node merging, no striping and all three sorting flags turned off keep rows in
                // the order the populate callbacks produce. GroupSorting stays on while
                // NodeSorting and AllowSorting are off.
                LeftGrid.AllowMerging = AllowMergingEnum.Nodes;
                LeftGrid.StripeRows = false;
                LeftGrid.ExtendLastCol = true;
                LeftGridUC.AllowRowHighlight = false;
                LeftGridUC.UseGroups = true;
                LeftGridUC.UseTotalCals = false;
                LeftGridUC.GroupSorting = true;
                LeftGridUC.NodeSorting = false;
                LeftGridUC.UsePortfolios = false;
                LeftGridUC.AllowSorting = false;

                // Same settings as the left grid, with the right-side populate and streaming
                // callbacks.
                RightGridUC.L1SubType = StreamerSymbolSubType.L1OptionChain;
                RightGridUC.AllColumns = new MTColumns(MTColumnListType.OptionChain);
                RightGrid.SubtotalPosition = SubtotalPositionEnum.AboveData;
                RightGridUC.SubtotalPosition = SubtotalPositionEnum.AboveData;
                RightGridUC.PopulateColumns = PopulateColumnsRight;
                RightGridUC.PopulateRows = PopulateRowsRight;
                RightGridUC.SetDefaultView = AllColumns.SetDefaultView;
                RightGridUC.GetStreamingSymbols = _getStreamingSymbolsRight;
                RightGridUC.PopulateColumnMenuCust = _populateColumnMenu;
                RightGridUC.CustomGridResize = CustomGridResize;
                RightGridUC.ResizeColumn = RightGridUC.baseResizeColumn;
                RightGrid.AllowMerging = AllowMergingEnum.Nodes;
                RightGrid.StripeRows = false;
                RightGrid.ExtendLastCol = true;
                RightGridUC.AllowRowHighlight = false;
                RightGridUC.UseGroups = true;
                RightGridUC.UseTotalCals = false;
                RightGridUC.GroupSorting = true;
                RightGridUC.NodeSorting = false;
                RightGridUC.UsePortfolios = false;
                RightGridUC.AllowSorting = false;

                // The center grid shares the resize callback with the side grids but keeps its own
                // populate methods. It copies their merge, stripe, subtotal and no-sorting
                // settings and also refuses drops and drags.
                CenterGridUC.PopulateColumns = PopulateColumnsCenter;
                CenterGridUC.PopulateRows = PopulateRowsCenter;
                CenterGridUC.CustomGridResize = CustomGridResize;
                CenterGridUC.ResizeColumn = CenterGridUC.baseResizeColumn;
                CenterGrid.AllowMerging = AllowMergingEnum.Nodes;
                CenterGrid.StripeRows = false;
                CenterGrid.ExtendLastCol = true;
                CenterGrid.SubtotalPosition = SubtotalPositionEnum.AboveData;
                CenterGridUC.SubtotalPosition = SubtotalPositionEnum.AboveData;
                CenterGridUC.UseGroups = true;
                CenterGridUC.UseTotalCals = false;
                CenterGridUC.GroupSorting = true;
                CenterGridUC.NodeSorting = false;
                CenterGridUC.UsePortfolios = false;
                CenterGridUC.AllowSorting = false;
                CenterGridUC.AllowDrop = false;
                CenterGridUC.DDManager.AllowRowDragging = false;
                CenterGridUC.DDManager.AllowColDragging = false;

                // Setting the tree style is tried twice. If the first attempt throws, the thread
                // sleeps 20 ms and retries once. A second failure is logged as a high-severity
                // error and construction continues with whatever style the grids have.
                try
                {
                    LeftGrid.Tree.Style = TreeStyleFlags.Lines | TreeStyleFlags.Symbols | TreeStyleFlags.Leaf;
                    RightGrid.Tree.Style = TreeStyleFlags.Lines | TreeStyleFlags.Symbols | TreeStyleFlags.Leaf;
                    // The center grid shows no tree lines or expand symbols, unlike the side
                    // grids.
                    CenterGrid.Tree.Style = TreeStyleFlags.None;
                }
                catch (System.Exception)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(20);
                        LeftGrid.Tree.Style = TreeStyleFlags.Lines | TreeStyleFlags.Symbols | TreeStyleFlags.Leaf;
                        RightGrid.Tree.Style = TreeStyleFlags.Lines | TreeStyleFlags.Symbols | TreeStyleFlags.Leaf;
                        CenterGrid.Tree.Style = TreeStyleFlags.None;
                    }
                    catch (System.Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                    }
                }
                // The grids' own drop handling is switched off; column drops instead arrive
                // through the window's drag handlers connected further down.
                LeftGrid.DropMode = DropModeEnum.None;
                RightGrid.DropMode = DropModeEnum.None;
                CenterGrid.DropMode = DropModeEnum.None;

                vScroll.Style.GlyphSet.Update(C1.Win.C1ScrollBar.Style.StyleGlyph.ThumbIndicator, null, true);
            }
            finally
            {
                if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
            }

            // Everything past this point runs only at runtime. The C1 lock has already been
            // released by the finally block above.
            if (DesignTimeHelper.IsInDesignMode) return;

            // The Greeks-calculation checkbox stays visible only when MTSettings reports a
            // developer.
            if (!MTSettings.IsDeveloper) ribCBCalcGreeks.Visible = false;

            // Lets Ribbon_RibbonEvent track drop-down and close-up of the minimized ribbon to
            // pause the LED.
            Ribbon.RibbonEvent += new C1.Win.C1Ribbon.RibbonEventHandler(Ribbon_RibbonEvent);

            ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.OptionChain };

            LeftGridUC.MTParent = this;
            CenterGridUC.MTParent = this;
            RightGridUC.MTParent = this;

            Ribbon.Minimized = false;

            this.OnTop = true;

            ShowResetToDefaultMenu = true;

            MTSettings.WindowManagementChanged += new PropertyChangedEventHandler(MTSettings_WindowManagementChanged);
            MTSettings.OptChainSettingsChanged += new PropertyChangedEventHandler(MTSettings_OptChainSettingsChanged);

            this.MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;



            // Leaves 30 pixels free at the top of the window's client area.
            this.Padding = new Padding(0, 30, 0, 0);

            // All three grids report to the same handlers, so a handler has to tell the grids
            // apart by sender. Only the left and right grids are hooked to CurrentViewChanged and
            // AfterCollapse.
            LeftGridUC.ItemActivate += new System.EventHandler(QuoteGrid_ItemActivate);
            LeftGridUC.QuotesActiveChanged += new System.EventHandler(QuoteGrid_QuotesActiveChanged);
            LeftGridUC.StreamerIDChanged += new System.EventHandler(QuoteGrid_StreamerIDChanged);
            LeftGridUC.AutoRefreshTimeFrameIDChanged += new EventHandler(QuoteGrid_AutoRefreshTimeFrameIDChanged);
            LeftGridUC.UpdateRowProcessed += new EventHandler(QuoteGrid_UpdateRowProcessed);
            LeftGridUC.CurrentViewChanged += new EventHandler(QuoteGrid_CurrentViewChanged);
            LeftGrid.AfterCollapse += new RowColEventHandler(QuoteGrid_AfterCollapse);
            LeftGrid.Name = "LeftGrid";

            RightGridUC.ItemActivate += new System.EventHandler(QuoteGrid_ItemActivate);
            RightGridUC.QuotesActiveChanged += new System.EventHandler(QuoteGrid_QuotesActiveChanged);
            RightGridUC.StreamerIDChanged += new System.EventHandler(QuoteGrid_StreamerIDChanged);
            RightGridUC.AutoRefreshTimeFrameIDChanged += new EventHandler(QuoteGrid_AutoRefreshTimeFrameIDChanged);
            RightGridUC.UpdateRowProcessed += new EventHandler(QuoteGrid_UpdateRowProcessed);
            RightGridUC.CurrentViewChanged += new EventHandler(QuoteGrid_CurrentViewChanged);
            RightGrid.AfterCollapse += new RowColEventHandler(QuoteGrid_AfterCollapse);
            RightGrid.Name = "RightGrid";

            CenterGridUC.ItemActivate += new System.EventHandler(QuoteGrid_ItemActivate);
            CenterGridUC.QuotesActiveChanged += new System.EventHandler(QuoteGrid_QuotesActiveChanged);
            CenterGridUC.StreamerIDChanged += new System.EventHandler(QuoteGrid_StreamerIDChanged);
            CenterGridUC.AutoRefreshTimeFrameIDChanged += new EventHandler(QuoteGrid_AutoRefreshTimeFrameIDChanged);
            CenterGridUC.UpdateRowProcessed += new EventHandler(QuoteGrid_UpdateRowProcessed);
            CenterGrid.Name = "CenterGrid";

            // After each periodic update, every grid calls the shared CustomGridResize with itself
            // and -2.
            LeftGridUC.PeriodicAfterUpdate = () =>
            {
                CustomGridResize(LeftGridUC, -2);
            };

            CenterGridUC.PeriodicAfterUpdate = () =>
               {
                   CustomGridResize(CenterGridUC, -2);
               };

            RightGridUC.PeriodicAfterUpdate = () =>
            {
                CustomGridResize(RightGridUC, -2);
            };


            // Anything typed into the symbol box is forced to upper case.
            ribTxtSymbol.TextBox.CharacterCasing = CharacterCasing.Upper;

            // The countdown label and the countdown value share one click handler, so clicking
            // either does the same thing.
            StatusBar.LabelMarketCountdown.Click += new System.EventHandler(StatusMarketCountdown_Click);
            StatusBar.StatusMarketCountdown.Click += new System.EventHandler(StatusMarketCountdown_Click);

            SetupStatusBar();

            DefaultMenuAction = MTShortcuts.Action.Global_IntradayChart;

            // All three grids send command keys to the same OnCustProcessCmdKey handler.
            this.LeftGrid.CustProcessCmdKey += OnCustProcessCmdKey;
            this.RightGrid.CustProcessCmdKey += OnCustProcessCmdKey;
            this.CenterGrid.CustProcessCmdKey += OnCustProcessCmdKey;



            #region Handle the drag/drop "native" way -- connect events
            // The window itself accepts drops; the handlers below split column drags between the
            // side grids and send every other drag to MTDragDropManager.
            this.AllowDrop = true;

            this.DragEnter += new System.Windows.Forms.DragEventHandler(Window_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(Window_DragOver);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(Window_DragDrop);
            this.DragLeave += new System.EventHandler(Window_DragLeave);
            #endregion Handle the drag/drop "native" way -- connect events

            // Subscribe to the custom Scroll event
            CustomScrollInit();

            // Each filter toggle carries the OptionSide it stands for in its Tag, so the side can
            // be read from the button itself.
            ribBtOptionSideCall.Tag = OptionSide.Call;
            ribBtOptionSidePut.Tag = OptionSide.Put;
            ribBtOptionSideAll.Tag = OptionSide.PutCall;

            // The center grid has its own cell drawer. The side grids share one drawer, one
            // cell-update callback and one underlying-Greek-data source, none of which the center
            // grid receives.
            CenterGridUC.OwnerDrawCell = _ownerDrawCellCenter;
            LeftGridUC.OwnerDrawCell = _ownerDrawCell;
            RightGridUC.OwnerDrawCell = _ownerDrawCell;

            LeftGridUC.UpdateCell = _updateCell;
            RightGridUC.UpdateCell = _updateCell;

            LeftGridUC.GetUnderlyingGreekData = _getUnderlyingGreekData;
            RightGridUC.GetUnderlyingGreekData = _getUnderlyingGreekData;

            // Same setup as the resize actions: this window's sync context and logging on error.
            delayedActionLED.GetSyncContext = this.GetSyncContext;
            delayedActionLED.ErrorAction = MTErrorObj.Actions.Log;
        }

        #region LED

        /// <summary>
        /// True only while the minimized ribbon is dropped down; set and cleared by
        /// Ribbon_RibbonEvent.
        /// </summary>
        bool pauseLED = false;

        int lastGridHeight = 0;

        /// <summary> pause the LED while the minimized ribbon is dropped down </summary>
        void Ribbon_RibbonEvent(object sender, C1.Win.C1Ribbon.RibbonEventArgs e)
        {
            // If the ribbon is not minimized or not shown, the pause is cleared and the event
            // ignored. This keeps the LED from staying paused after the ribbon changes state.
            if (!RibbonMinimized || !RibbonShown)
            {
                pauseLED = false;
                return;
            }
            // Only DropDown and CloseUp change the flag; any other event type leaves it as it was.
            switch (e.EventType)
            {
                case RibbonEventType.DropDown:
                    pauseLED = true;
                    break;
                case RibbonEventType.CloseUp:
                    pauseLED = false;
                    break;
            }
        }

        #endregion

        #region drag/drop
        /// <summary>
        /// Both flags start false and are set by Window_DragLeave. While a flag is set, the next
        /// Window_DragOver over that grid first replays Grid_DragEnter, so a drag that left the
        /// window and came back is entered again. Each flag is then cleared after that one replay.
        /// </summary>
        bool DD_CallGridLeft = false;
        bool DD_PutGridLeft = false;

        /// <summary>
        /// Only quote-grid column drags are routed to a grid. The drop point (screen coordinates)
        /// is tested against the left grid's rectangle, mapped to the screen through its split
        /// panel, and the right grid is tried only if the left one misses. A hidden panel never
        /// matches. A miss on both refuses the drop. Entering a grid clears only that grid's
        /// re-enter flag.
        /// </summary>
        void Window_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn"))
            {
                if (splitPanelLeft.Visible && splitPanelLeft.RectangleToScreen(LeftGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    LeftGridUC.Grid_DragEnter(LeftGrid, e);
                    DD_CallGridLeft = false;
                }
                else if (splitPanelRight.Visible && splitPanelRight.RectangleToScreen(RightGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    RightGridUC.Grid_DragEnter(RightGrid, e);
                    DD_PutGridLeft = false;
                }
                else e.Effect = DragDropEffects.None;
            }
            else if (LeftGridUC.DDManager.IsDragging || RightGridUC.DDManager.IsDragging)
            {
                e.Effect = DragDropEffects.None;
            }
            else MTDragDropManager.ContentWindow_DragOver(sender, e);
        }
        /// <summary>
        /// Uses the same hit test and left-first order as Window_DragEnter, but forwards
        /// Grid_DragOver on every move.
        /// </summary>
        void Window_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("PRIRONOR.QuoteGridColumn"))
            {
                if (splitPanelLeft.Visible && splitPanelLeft.RectangleToScreen(LeftGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    // First move back over the left grid after a DragLeave: replay the enter
                    // before handling the move.
                    if (DD_CallGridLeft)
                    {
                        LeftGridUC.Grid_DragEnter(LeftGrid, e);
                        DD_CallGridLeft = false;
                    }
                    LeftGridUC.Grid_DragOver(LeftGrid, e);
                }
                else if (splitPanelRight.Visible && splitPanelRight.RectangleToScreen(RightGridUC.ClientRectangle).Contains(e.X, e.Y))
                {
                    if (DD_PutGridLeft)
                    {
                        RightGridUC.Grid_DragEnter(RightGrid, e);
                        DD_PutGridLeft = false;
                    }
                    RightGridUC.Grid_DragOver(RightGrid, e);
                }
                else e.Effect = DragDropEffects.None;
            }
            else if (LeftGridUC.DDManager.IsDragging || RightGridUC.DDManager.IsDragging)
            {
                e.Effect = DragDropEffects.None;
            }
            else MTDragDropManager.ContentWindow_DragOver(sender, e);
        }
        /// <summary>
        /// Leaving the window clears drag feedback in both side grids and arms both flags, so
        /// whichever grid the drag reaches next is entered again in Window_DragOver.
        /// </summary>
        void Window_DragLeave(object sender, System.EventArgs e)
        {
            LeftGridUC.Grid_DragLeave(sender, e);
            RightGridUC.Grid_DragLeave(sender, e);
            DD_CallGridLeft = true;
            DD_PutGridLeft = true;
        }
        #endregion drag/drop

        #region IWindow members
        /// <summary>
        /// Image is the only supported sharing kind.
        /// </summary>
        public ShareFlags SupportedSharing { get; } = ShareFlags.Image;

        /// <summary>
        /// Both branches ask GetWindowImage for a bottom-centered mark, or no mark when
        /// OmitImageMarks is set. They differ only in the title argument: null when the window
        /// chrome is included, the window Text otherwise.
        /// </summary>
        public Image GetShareImage(ShareAction shareParams)
        {
            Bitmap img = null;

            if (shareParams.ImageIncludeChrome)
                img = GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomCenter);
            else
                img = GetWindowImage(shareParams.ImageIncludeChrome, Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomCenter);

            return img;
        }

        /// <summary>
        /// The file base name is always the fixed text OptionChain. The content identifier is the
        /// window's symbol, and the caption is SafeText.
        /// </summary>
        public string ShareFileBaseName { get => "OptionChain"; }
        public string ShareContentIdentifier { get => StrSymbol; }
        public string ShareCaptionText { get => SafeText; }


        #endregion IWindow members
    }
}
