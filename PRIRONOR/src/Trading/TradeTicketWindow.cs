/*
 * Hosts a trade ticket in a tabbed window with quote, balances and quantity panels and a ribbon.
 * Each tab page is tagged with the user-control type it shows. The constructor builds the designer
 * controls and pauses both quantity-panel updates and ticket layout. It then wires events and,
 * when a layout is given, applies its parameters. OnLoad hides the window, and SetVisibleCore
 * keeps it hidden until LayoutTicketAfterPause re-enables showing, lays out the current control
 * and shows the window. OnLayoutLoaded is where the first layout load selects the saved tab,
 * applies any pending LoadOrder and ends the constructor's pauses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Threading;
using PRIRONOR.Streamer;
using PRIRONOR.Config;
using System.Linq;
using PRIRONOR.RegWin;
using PRIRONOR.Threaded;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
    {
        #region Members

        #region Designer controls
        private System.ComponentModel.IContainer components = null;
        private C1.Win.C1Command.C1DockingTab Tabs;
        private C1.Win.C1Command.C1DockingTabPage TabPageStock;
        private C1.Win.C1Command.C1DockingTabPage TabPageOption;
        private C1.Win.C1Command.C1DockingTabPage TabPageFuture;
        private C1.Win.C1Command.C1DockingTabPage TabPageAny;
        private BalancesPanel balancesPanel;
        public QuotePanel quotePanel;
        public TradeQTYTabs qtyPanel;
        private C1.Win.C1Ribbon.RibbonTab ribTabView;
        private C1.Win.C1Ribbon.RibbonGroup ribbonGroupDisplay;
        private C1.Win.C1Ribbon.RibbonGroup ribbonGroup2;
        private C1.Win.C1Ribbon.RibbonButton ribBtClear;
        private C1.Win.C1Ribbon.RibbonButton ribBtSettings;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowBalances;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowQuote;
        private System.Windows.Forms.LinkLabel labelTradeNotice;
        public C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowQTYTabs;
        private C1.Win.C1Ribbon.RibbonSeparator ribbonSeparator2;
        private C1.Win.C1Ribbon.RibbonButton ribBtFontGrow;
        private C1.Win.C1Ribbon.RibbonSeparator ribSeparatorFontSize;
        private C1.Win.C1Ribbon.RibbonButton ribBtFontShrink;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowHalfX2;
        private C1.Win.C1Ribbon.RibbonButton ribBtHotkeys;
        private C1.Win.C1Ribbon.RibbonButton ribBtSavedOrders;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowCancelAll;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowDisplaySize;
        private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowSavedOrders;
        #endregion

        #region Form design settings
        private Point winDefaultLocation = new Point();
        private Size winDefaultSize = new Size();
        /// <summary>
        /// True when no stored placement exists; OnLoad then records the location Windows chose
        /// into winDefaultLocation.
        /// </summary>
        private bool useDefLocation = false;
        /// <summary>
        /// False from OnLoad until LayoutTicketAfterPause runs; while false, SetVisibleCore turns
        /// every show request into a hide.
        /// </summary>
        private bool setVisibleCore = true;
        /// <summary>
        /// Read once in the constructor; when true, the Any tab hosts the compact ticket control
        /// and the font and compact-only ribbon items stay visible.
        /// </summary>
        private bool ShowCompact = false;
        #endregion

        #region Data

        #region Defaults

        /// <summary>
        /// These display flags are hidden from the property grid and from designer serialization,
        /// so only code sets them; the initializers are their defaults.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowConditionals { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowHalfX2 { get; set; } = false;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCancelAll { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDisplaySize { get; set; } = true;

        #endregion

        #region UserControl
        /// <summary>
        /// Changed through CurrentUC so that the control being left has its updates suspended and
        /// the new one has them resumed.
        /// </summary>
        private TradeTicketBaseUC _currentUC = null;


        #endregion

        #region Fonts
        /// <summary>
        /// Points added to BaseFontSize to give CurrentFontSize.
        /// </summary>
        private float _fontSizeIncrease = 0;
        /// <summary>
        /// A value of 0 means unset; BaseFontSize then reads the form font's size in points on
        /// first use.
        /// </summary>
        private float _baseFontSize = 9;
        #endregion

        #region TradeTicket

        /// <summary>
        /// Starts with no legs; the first read through CurrentOrder adds one.
        /// </summary>
        private Order _currentOrder = new Order(TradeCommandType.NewOrder);
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Windows message that repaints the non-client frame; it is sent after the window is first
        /// shown.
        /// </summary>
        private const uint WM_NCPAINT = 0x0085;

        #region Constructor and Methods (from constructor)

        /// <summary>
        /// Refreshes the shortcut text in tooltips. It visits each TradeTicketBaseUC that is a
        /// direct child of a tab page, then the quote panel's last-price label, then the base
        /// ribbon items, and finally the two font buttons. Controls nested deeper inside a tab page
        /// are not visited.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            if (Tabs != null)
            {
                foreach (C1.Win.C1Command.C1DockingTabPage page in Tabs.TabPages)
                {
                    foreach (var c in page.Controls)
                    {
                        if (c is TradeTicketBaseUC uc) uc.SetMenuActionToolTips();
                    }
                }
            }
            string other = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_SetLimitToLast, quotePanel.WindowToolTip.GetToolTip(quotePanel.valLast));
            quotePanel.WindowToolTip.SetToolTip(quotePanel.valLast, other);

            base.SetMenuActionToolTips();
            ribBtFontGrow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
            ribBtFontShrink.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);
        }

        public TradeTicketWindow()
            : this(null)
        {
        }

        public TradeTicketWindow(MTLayoutBase _layout)
            : base(_layout)
        {
            // The flag is captured once, so Enter and Exit stay paired even if UseC1Lock changes
            // during InitializeComponent; the finally releases the shared lock even when the
            // designer code throws.
            bool manualLock = MTManagedWindow.UseC1Lock;
            if (manualLock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTicketWindow.Constructor (Inside Lock) START", new object[] { }), "~INF~");
                InitializeComponent();
            }
            finally
            {
                if (manualLock) Monitor.Exit(MTManagedWindow.C1Lock);
            }
            // In the designer only the controls are built; no settings, events or layout are
            // touched.
            if (DesignTimeHelper.IsInDesignMode) return;

            ribBtHotkeys.Visible = MTSettings.ShowHotkeys;
            ribBtSavedOrders.Visible = MTSettings.ShowHotkeys;
            ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.TradeTicket };
            OnTop = true;
            // Both pauses stay in force until OnLayoutLoaded ends them, which keeps the ticket
            // from laying out before its layout parameters and order are known.
            qtyPanel.PauseUpdates(true);
            PauseLayoutTicket(true);
            labelTradeNotice.LinkClicked += new LinkLabelLinkClickedEventHandler(MTSettings.CurrentApp.LinkLabel_LinkClicked);

            // Each Tag names the user-control type the page hosts. Every page uses TradeTicketUC
            // except that the Any page switches to TradeTicketCompactUC when compact tickets are
            // enabled. Without compact mode, the font buttons and the half/x2 and cancel-all
            // checkboxes are hidden.
            TabPageStock.Tag = typeof(TradeTicketUC);
            TabPageOption.Tag = typeof(TradeTicketUC);
            TabPageFuture.Tag = typeof(TradeTicketUC);

            TabPageAny.Tag = typeof(TradeTicketUC);
            ShowCompact = MTSettings.TRADE_UseCompactTradeTicket;
            if (ShowCompact) TabPageAny.Tag = typeof(TradeTicketCompactUC);
            else
            {
                ribBtFontGrow.Visible = false;
                ribBtFontShrink.Visible = false;
                ribSeparatorFontSize.Visible = false;
                ribCBShowHalfX2.Visible = false;
                ribCBShowCancelAll.Visible = false;
            }

            Tabs.TabIndex = 0;
            Tabs.SelectedIndexChanged += new EventHandler(Tabs_SelectedIndexChanged);

            this.ContextMenuStrip = MainPopupMenu;

            MTSettings.TradeSettingsChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TradeSettingsChanged);

            DragEnter += new DragEventHandler(Window_DragEnter);
            DragOver += new DragEventHandler(Window_DragOver);
            DragLeave += new EventHandler(Window_DragLeave);
            GiveFeedback += new GiveFeedbackEventHandler(Window_GiveFeedback);
            DragDrop += new DragEventHandler(Window_DragDrop);
            this.AllowDrop = true;

            quotePanel.QuotePriceClicked += new QuotePriceClickedHandler(quotePanel_QuotePriceClicked);
            balancesPanel.CurrencyClick += new BalancePanelClickedHandler(BalancesPanel_CurrencyClick);
            balancesPanel.BalanceClick += new BalancePanelClickedHandler(BalancesPanel_BalanceClick);

            qtyPanel.ValueChanged += qtyPanel_ValueChanged;

            if (MTSettings.ShowHotkeys)
            {
                ribBtSavedOrders.Visible = true;
                HookHotkeys(true);   // null before sign-in: hooked again when the saved orders are used
            }
            else
            {
                ribBtSavedOrders.Visible = false;
            }
            if(!MTSettings.ACCOUNT_AllowSavedOrders) ribCBShowSavedOrders.Visible = false;

            #region Apply settings
            // Captured before any layout parameters are applied, so it holds the designer size.
            winDefaultSize = this.Size;

            // A placement with showCmd 0 and an empty normal position counts as never stored. In
            // that case, and when there is no layout, Windows chooses the start position.
            if (_layout == null || (_layout.WinPlacement.showCmd == 0 && _layout.WinPlacement.normalPosition.Location.IsEmpty))
            {
                useDefLocation = true;
                this.Location = new Point(0, 0);
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
            }
            #endregion

            // SetParams runs before theme handling starts. OnLayoutLoaded is called at once unless
            // the app is reloading layouts. Because it returns early while the window is not yet
            // loaded, OnLoadCompleted calls it again once loading finishes.
            if (_layout != null)
            {
                _layoutParams = SetParams(_layout, true);
                InitThemeHandling();
                InitSetParamsDone = true;
                if (!MTSettings.CurrentApp.InLayoutReload) OnLayoutLoaded();
            }
            else
            {
                InitThemeHandling();
            }
        }

        public double QuoteLast
        {
            get { return quotePanel.QuoteLast; }
        }

        public IMTData QuoteSymbolData
        {
            get { return quotePanel; }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (IsLoaded)
            {
                if (Ribbon != null) Ribbon.Refresh();
                this.Refresh();
            }
        }

        /// <summary>
        /// Grows the window by how much newValue exceeds the height of the first tab page, and only
        /// when that page has a positive height and the gain is over 5 pixels. The window never
        /// shrinks here. Example: page height 300 and newValue 320 add 20 pixels; newValue 304
        /// changes nothing.
        /// </summary>
        public void UpdateUCHeight(int newValue)
        {
            int oldValue = (Tabs.Controls[0] as C1.Win.C1Command.C1DockingTabPage)?.Height ?? 0;
            if (oldValue > 0 && newValue - oldValue > 5)
            {
                this.Height = this.Height - oldValue + newValue;
            }
        }

        /// <summary>
        /// Hiding and clearing setVisibleCore here keeps the half-built ticket off screen. With a
        /// default location, the position Windows picked is saved. The form is then parked at
        /// -20000,-20000 with a manual start position so that the position is not reassigned.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                base.OnLoad(e);
            }
            else
            {
                setVisibleCore = false;
                this.Hide();

                base.OnLoad(e);

                if (useDefLocation)
                {
                    winDefaultLocation = this.Location;
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = new Point(-20000, -20000);
                }
            }
        }

        /// <summary>
        /// Only show requests are blocked while setVisibleCore is false; hide requests always pass
        /// through.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                base.SetVisibleCore(value);
            }
            else
                base.SetVisibleCore(setVisibleCore && value);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns 0 for stock, 1 for option and 2 for future; the Any page, or any other
        /// selection, gives 3.
        /// </summary>
        int CurrentTab
        {
            get
            {
                var tab = this.Tabs.SelectedTab;
                if (tab == TabPageStock)
                    return 0;
                else if (tab == TabPageOption)
                    return 1;
                else if (tab == TabPageFuture)
                    return 2;
                return 3;
            }
        }

        #region Current User Control
        public TradeTicketBaseUC CurrentUC
        {
            get
            {
                return _currentUC;
            }
            set
            {
                // The swap of suspended state happens only on a real change; assigning the same
                // control, or null on either side, just stores the value.
                if (_currentUC != value)
                {
                    if ((_currentUC != null) && (!_currentUC.UpdatesSuspended)) _currentUC.SuspendUpdates();
                    if ((value != null) && (value.UpdatesSuspended)) value.ResumeUpdates();
                }
                _currentUC = value;
            }
        }
        #endregion

        #region Font Size

        private float FontSizeIncrease
        {
            get { return _fontSizeIncrease; }
            set
            {
                _fontSizeIncrease = value;
                // Every change refreshes the font button tooltips.
                UpdateFontTootips();
            }
        }
        #endregion

        #region Order
        public Order CurrentOrder
        {
            get
            {
                // Readers always get an order with at least one leg.
                if (_currentOrder.Count == 0) _currentOrder.AddLeg();
                return _currentOrder;
            }
            set
            {
                // Null resets to a fresh NewOrder with one leg. Any other order is stored, and if
                // GetLeg(-1) returns a leg, the quote and balances panels follow its symbol and
                // positions are refreshed.
                if (value == null)
                {
                    _currentOrder = new Order(TradeCommandType.NewOrder);
                    _currentOrder.AddLeg();
                }
                else
                {
                    _currentOrder = value;

                    TradeLeg leg = _currentOrder.GetLeg(-1);
                    if (leg != null)
                    {
                        quotePanel.Symbol = leg.Symbol;
                        balancesPanel.Symbol = leg.Symbol;
                        UpdatePositions(null);
                    }
                }
            }
        }

        /// <summary>
        /// Order held until the first loaded OnLayoutLoaded, which applies it with ReplaceAll and
        /// then clears it.
        /// </summary>
        private Order LoadOrder = null;

        private Order GetUpdatedOrder()
        {
            // Null when no ticket control is current.
            return _currentUC?.GetUpdatedOrder();
        }
        #endregion

        /// <summary>
        /// Set only at the end of the UI step posted by LayoutTicketAfterPause.
        /// </summary>
        private bool _layoutAfterPausePerformed = false;

        /// <summary>
        /// Once the window is loaded: the first time, the layout's tab and order are taken and the
        /// pause begun in the constructor ends, which lays the ticket out and shows it; later, the
        /// pause a new SetParams began ends.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            // InTTOnLayoutLoaded blocks re-entry while this method runs and is reset in the
            // finally, even when an early return is taken.
            if (IsClosed || IsDisposed || InTTOnLayoutLoaded) return;
            InTTOnLayoutLoaded = true;
            try
            {
                base.OnLayoutLoaded();
                // Before the window is loaded, nothing beyond the base runs; OnLoadCompleted calls
                // this method again.
                if (!IsLoaded) return;
                if (VeryFirstLayoutLoad)
                {
                    VeryFirstLayoutLoad = false;
                    if (_layoutParams is MTLayoutTradeTicket layout) SelectTab(layout.SelectedTab);
                    if (LoadOrder != null) SetOrder(LoadOrder, OrderUpdateType.ReplaceAll, false);
                    LoadOrder = null;
                    MissedLayoutTicket();
                }
                else if (!_setParamsPausedQTYPanel) return;
                _setParamsPausedQTYPanel = false;
                qtyPanel.PauseUpdates(false);
                PauseLayoutTicket(false);
            }
            finally
            {
                InTTOnLayoutLoaded = false;
            }
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);
            // a layout given to the constructor was taken before the window was loaded
            if (VeryFirstLayoutLoad && InitSetParamsDone && !MTSettings.CurrentApp.InLayoutReload) UIPost(_ => OnLayoutLoaded());
        }

        /// <summary>
        /// Does nothing without a current control. It re-enables showing, then lays out the control
        /// with the values saved during the pause. The window is shown from a posted UI step that
        /// also restores the location, refreshes the ribbon and repaints the frame. When called off
        /// the UI thread, the whole body is handed to UIPost.
        /// </summary>
        public override void LayoutTicketAfterPause()
        {
            if (CurrentUC == null) return;
            setVisibleCore = true;

            // Each call gets a distinct instance number on the control, even when calls race
            // between threads, and that number is passed to LayoutTicket.
            var localInstance = Interlocked.Increment(ref CurrentUC._layoutTicketInstance);
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("TradeTicketWindow.LayoutTicketAfterPause: START: {0}, CurrentOrder._lastUpdateType={1}, paused_UpdateType={2}", localInstance, CurrentOrder?._lastUpdateType, paused_UpdateType));

            Action mainCode = () =>
            {
                // The order's last update type is cleared before layout, so the layout uses the
                // paused update type and not a leftover one.
                CurrentOrder._lastUpdateType = OrderUpdateType.None;
                CurrentUC.LayoutTicket(localInstance, paused_TurnOFFPricePeg, paused_UpdateType);
                UIPost(_ =>
                {
                    CurrentUC.PositionSymbolButtons();

                    // Symbol buttons are positioned first; the window is shown only if it is
                    // neither closed nor disposed.
                    if (IsClosed || this.IsDisposed) return;
                    this.Show();

                    UpdateLocationFromLayout();

                    updateRibbonSettings();

                    if (Ribbon != null) _lastRibbonHeight = Ribbon.Height;
                    // Assigning the property its own value runs its setter again after Show.
                    OnTop = OnTop;

                    WinAPI.SendMessage(SafeHandle, WM_NCPAINT, UIntPtr.Zero, IntPtr.Zero);

                    _layoutAfterPausePerformed = true;
                });
            };
            if (InvokeRequired)
            {
                UIPost(_ =>
                {
                    mainCode();
                });
            }
            else mainCode();
        }

        #region Orig QTY
        public decimal CurrentQTY
        {
            // Reads 0 when no ticket control is current; writes are dropped in that case.
            get { return CurrentUC?.CurrentQTY ?? 0; }
            set
            {
                if (CurrentUC != null) CurrentUC.CurrentQTY = value;
            }
        }

        #endregion
        [Browsable(false)]
        [LocalizableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float BaseFontSize
        {
            get
            {
                // Lazy only after the size is set to 0; the field starts at 9.
                if (_baseFontSize == 0)
                {
                    _baseFontSize = this.Font.SizeInPoints;
                }
                return _baseFontSize;
            }
            private set
            {
                _baseFontSize = value;
            }
        }

        [Browsable(false)]
        [LocalizableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float CurrentFontSize
        {
            // For example, a base of 9 with an increase of 2 gives 11.
            get { return BaseFontSize + FontSizeIncrease; }
        }

        #region Delayed SetOrder (for use by SetHTML etc.)
        private string delayedSetOrderDefaultSymbol = null;
        private DateTime delayedSetOrderDefaultTTL = DateTime.MinValue;
        #endregion


        #region Disable Order Types
        private SymbolType _lastSettingsSymbolType = SymbolType.Any;
        private string _lastSettingsAccountKey = null;
        private MTTradeTicketSettings _lastSettings = null;
        private bool _lastSettingsActive = false;
        private long _pauseSettingsCache = 0;
        #endregion
        #endregion

        #region Order Type Panel

        /// <summary>
        /// Created only on first access through orderTypePanel; orderTypePanelCreated tests for it
        /// without creating it.
        /// </summary>
        private OrderTypePanel _orderTypePanel;
        private bool orderTypePanelCreated
        {
            get { return _orderTypePanel != null; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        private OrderTypePanel orderTypePanel
        {
            get
            {
                // Built hidden, docked to the top of panelMain, with order types off and
                // saved-order buttons shown only when saved orders are allowed.
                if (_orderTypePanel == null)
                {
                    _orderTypePanel = new OrderTypePanel();
                    this._orderTypePanel.Dock = DockStyle.Top;
                    this._orderTypePanel.Location = new System.Drawing.Point(0, 73);
                    this._orderTypePanel.Name = "orderTypePanel";
                    this._orderTypePanel.Size = new System.Drawing.Size(772, 16);
                    this._orderTypePanel.TabIndex = 5;
                    this._orderTypePanel.AdvancedOrderTypeChanged += OrderTypePanel_AdvancedOrderTypeChanged;
                    this._orderTypePanel.ShowSavedOrderButtons = MTSettings.ACCOUNT_AllowSavedOrders;
                    this._orderTypePanel.ShowOrderTypes = false;
                    this._orderTypePanel.Visible = false;
                    panelMain.Controls.Add(_orderTypePanel);
                }
                return _orderTypePanel;
            }
        }

        private void OrderTypePanel_AdvancedOrderTypeChanged(object sender, OrderTypePanel.CMBClickEventArgs e)
        {
            // Passes the saved-order action and its ID on to DoSavedOrders.
            DoSavedOrders(e.SavedOrderAction, e.SavedOrderID);
        }
        #endregion

        /// <summary>
        /// WinForms docks controls from the back of the z-order first. Sending qty, order type,
        /// quote and then balances to the back stacks them top to bottom as balances, quote, order
        /// type, quantity. The order-type panel is skipped if it was never created. Layout is
        /// suspended so that it runs once at the end.
        /// </summary>
        private void UpdatePanelPositions()
        {
            this.SuspendLayout();
            balancesPanel.Dock = DockStyle.Top;
            quotePanel.Dock = DockStyle.Top;
            if (orderTypePanelCreated) orderTypePanel.Dock = DockStyle.Top;
            qtyPanel.Dock = DockStyle.Top;

            qtyPanel.SendToBack();
            if (orderTypePanelCreated) orderTypePanel.SendToBack();
            quotePanel.SendToBack();
            balancesPanel.SendToBack();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, bool UpdateLink = true)
        {
            // Forwards to SetOrder with the same update type and link flag.
            SetOrder(newOrder, updateType, UpdateLink);
        }

        public void SetOrder(string symbol)
        {
            // Builds a one-leg order for the symbol, tagged as a symbol change from outside. It
            // hands the call to UIPost rather than applying it directly.
            Order newOrder = new Order();
            TradeLeg leg = newOrder.AddLeg();
            leg.Symbol = symbol;
            OrderUpdateType updateType = OrderUpdateType.Symbol | OrderUpdateType.External;
            UIPost(_ =>
            {
                SetOrder(newOrder, updateType, true);
            });
        }


        private bool InSelectTab = false;
        private TList<string> OpenedEditors = new TList<string>();

        #region Events

        private int newcount = 12362;

        /// <summary>
        /// True marks a quantity-panel pause begun after the first layout load; OnLayoutLoaded
        /// clears it and ends that pause.
        /// </summary>
        bool _setParamsPausedQTYPanel = false;
        #endregion

        #region Positions panel
        MTTradePositions _currentPositions;

        #region _delayedActionFontChange
        MTDelayedAction _delayedActionFontChange;
        #endregion


        #endregion

        PRIRONOR.TradeSettingsUser lastSubscribedSettings = null;
        PRIRONOR.Streamer.Streamer lastSubscribedStreamer = null;

        private bool InUpdateVisibleTabs = false;
        /// <summary>
        /// True until the first OnLayoutLoaded that runs on a loaded window; OnLoadCompleted checks
        /// it to decide whether that call is still due.
        /// </summary>
        private bool VeryFirstLayoutLoad = true;
        private bool InTTOnLayoutLoaded = false;

        List<TradeTicketBaseUC> OpenUCList = new List<TradeTicketBaseUC>();
    }
}
