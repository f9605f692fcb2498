/*
 * A trade ticket control that collects symbol, quantity, prices, route, time in force and
 * conditional-leg choices, and sends orders from action buttons, a send button or menu shortcuts.
 * The constructor tags the action buttons and conditional checkboxes with enum values for the
 * handlers to read, and subscribes to global trade-manager, culture, trade-settings and
 * locate/reserve events. OnLoad applies theming and hooks halt notifications, and Unload detaches
 * these handlers again. Handlers for settings, culture and halt events post their control updates
 * through the parent's UIPost. Only the completion of lastSentCommand updates the status label or
 * raises an error tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using C1.Win.C1Input;
using PRIRONOR.MTLookup;
using System.ComponentModel;
using System.Threading;

using static PRIRONOR.Util.MTTranslate;

using PRIRONOR.RegWin;
using MTAction = PRIRONOR.MTShortcuts.Action;

namespace PRIRONOR.Trading
{
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        private C1Label labSymbol;
        private MTSymbolC1TextBox txtSymbol;
        private C1Label labQTY;
        internal MTNumericEdit numQTY;
        private MTC1Button btSubmit;
        private MTThemedComboBox cmbRoute;
        private C1Label labRoute;
        private MTC1DateEdit dateTIFDate;
        private C1Label labTIFDate;
        private MTThemedComboBox cmbTIF;
        private C1Label labTIF;
        private PricePegButton pricePeg1;
        internal MTNumericEdit numPrice1;
        private C1Label labPrice1;
        private MTThemedComboBox cmbOrderType;
        private C1Label labOrderType;
        private MTThemedComboBox cmbAction;
        private C1Label labAction;
        private PricePegButton pricePeg2;
        internal MTNumericEdit numPrice2;
        private C1Label labPrice2;
        private MTThemedComboBox cmbSpInst;
        private C1Label labSpInst;
        private MTNumericEdit numDisplaySize;
        private C1Label labDisplaySize;
        public C1Label labOrderStatus;
        private C1Label labEstimateLab;
        private C1Label labOrderEstimate;
        private MTC1Button btBuy;
        private MTC1Button btCover;
        private MTC1Button btShort;
        private MTC1Button btSell;
        private PictureBox btOptionChain;
        private MTC1Button btQtyHalf;
        public C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;
        private MTThemedComboBox cmbLeg1Action;
        private C1Label labLeg1Action;
        private C1CheckBox cbPlusLeg1;
        private MTThemedComboBox cmbLeg1OrderType;
        private C1Label labLeg1OrderType;
        private MTNumericEdit numLeg1Price1;
        private C1Label labLeg1Price1;
        private MTNumericEdit numLeg1Price2;
        private MTNumericEdit numLeg2Price2;
        private C1Label labLeg2Price2;
        private MTNumericEdit numLeg2Price1;
        private C1Label labLeg2Price1;
        private MTThemedComboBox cmbLeg2OrderType;
        private C1Label labLeg2OrderType;
        private MTThemedComboBox cmbLeg2Action;
        private C1Label labLeg2Action;
        private GroupBox groupConditional;
        private C1CheckBox cbPlusLeg2;
        private Panel panelConditionals;
        private C1CheckBox cbOCA;
        private C1CheckBox cbOTT;
        private C1CheckBox cbOTOTA;
        private C1CheckBox cbOTOCA;
        private C1CheckBox cbOTA;
        private C1CheckBox cbConditionalNone;
        public PricePegButton pricePegPlus21;
        public PricePegButton pricePegPlus11;
        public PricePegButton pricePegPlus22;
        public PricePegButton pricePegPlus12;
        private C1CheckBox cbShowConditional;
        private C1Label labLeg2Value2;
        private C1Label labLeg2Value1;
        private C1Label labLeg1Value2;
        private C1Label labLeg1Value1;
        private C1Label labLeg1Price2;
        private MTLocateReservePictureBox btLocateReserve;
        private MTHaltButton btHalted;

        /// <summary>
        /// Designer width of the symbol box, captured once in the constructor before any layout
        /// code can change it.
        /// </summary>
        private readonly int FullSymbolFieldWidth;
        /// <summary>
        /// Pairs handed to numDisplaySize.SetCustomIncrements; the constructor fills the list with
        /// two entries before making that call.
        /// </summary>
        private List<PRIRONOR.Shared.KeyVal> defDisplaySizeInc = new List<Shared.KeyVal>();
        private string strOrderEstimate;
        /// <summary>
        /// Compared with each completed command's CommandID in TradeManager_CommandCompleted, so
        /// completions of commands this ticket did not send last are ignored.
        /// </summary>
        private string lastSentCommand = null;
        private string lastSentClientOrderID = null;
        private string priceFormat = MTSettings.PriceFormat;
        /// <summary>
        /// Settings object whose Changed event this ticket subscribed to; Unload detaches
        /// AccountSettings_Changed from it when it is set.
        /// </summary>
        private TradeSettingsUser lastSubscribedSettings = null;
        /// <summary>
        /// Optional filter intersected with the ticket settings' actions in SetActionDisplayMode;
        /// None (zero) means no filtering.
        /// </summary>
        private OrderAction CurrentShowActions = 0;
        private List<string> enabledRoutes = null;
        private bool busLogicCalled = false;
        private Dictionary<OrderType, Tuple<decimal, decimal>> oldOrderValues = new Dictionary<OrderType, Tuple<decimal, decimal>>();
        private bool InLayoutTicket = false;
        private bool InDisplaySizeUpdate = false;
        private bool labEstShowFirstTime = true;
        private bool ShowOptionChainButton = false;
        private bool ShowLocateReserveButton = false;
        private bool ShowHalted = false;
        private bool OldShowLocateReserveButton = false;

        private string LastSymbol = "";
        private string LastAccKey = "";
        private bool InSymbolValueChanged = false;
        private decimal _currentMinTickSize = 0;
        private string submitOrigButtonText = null;
        private DateTime submitTargetEnableTime = DateTime.MinValue;
        private C1Button submitButton = null;
        /// <summary>
        /// Disposed and cleared in Unload so no callback runs against an unloaded control.
        /// </summary>
        private System.Threading.Timer StatusMessageTimer = null;
        private Order _pendingSubmitOrder = null;

        /// <summary>
        /// These five colours stay Color.Empty until the constructor copies each button's designer
        /// BackColor into them.
        /// </summary>
        private Color _colorBuy = Color.Empty;
        private Color _colorSell = Color.Empty;
        private Color _colorShort = Color.Empty;
        private Color _colorCover = Color.Empty;
        private Color _colorSubmit = Color.Empty;
        public bool UseConditionals = true;

        private ConditionalLegControls[] LegControls = null;
        private IContainer components = null;

        public TradeTicketUC()
        {
            InitializeComponent();
            // The same call is repeated in OnLoad, once the control has a parent chain.
            btLocateReserve.CheckParentAndSetEvents();
            btOptionChain.Visible = false;
            ShowOptionChainButton = MTSettings.AppOptionsEnabled;
            btLocateReserve.ChangedSync += BtLocateReserve_ChangedSync;
            // Captured before any theming runs, so the original button colours are still available
            // later.
            _colorBuy = btBuy.BackColor;
            _colorSell = btSell.BackColor;
            _colorShort = btShort.BackColor;
            _colorCover = btCover.BackColor;
            _colorSubmit = btSubmit.BackColor;
            // These handlers sit on global objects that outlive the control; Unload must remove
            // them or the control stays referenced and keeps receiving events.
            MTTradeManager.Current.CommandCompleted += TradeManager_CommandCompleted; ;
            MTSettings.AppCultureChanged += MTSettings_AppCultureChanged;
            labOrderStatus.Text = "";
            // The Tag holds the OrderAction a click sends; btSubmit carries None, and
            // SetActionDisplayMode may later retag the four action buttons with options actions.
            btSubmit.Tag = OrderAction.None;
            btBuy.Tag = OrderAction.Buy;
            btSell.Tag = OrderAction.Sell;
            btShort.Tag = OrderAction.Short;
            btCover.Tag = OrderAction.Cover;
            MTSettings.TradeSettingsChanged += new PropertyChangedEventHandler(MTSettings_TradeSettingsChanged);
            // Read here, before layout code can resize the symbol box.
            FullSymbolFieldWidth = txtSymbol.Width;
            defDisplaySizeInc.Add(new KeyVal("20000", "100"));
            defDisplaySizeInc.Add(new KeyVal("100000000", "1000"));
            numDisplaySize.SetCustomIncrements(defDisplaySizeInc);
            SetMenuActionToolTips();

            // Each conditional checkbox carries the OrderConditionalType it selects, so one
            // handler can serve all six.
            cbConditionalNone.Tag = OrderConditionalType.None;
            cbOCA.Tag = OrderConditionalType.OCA;
            cbOTA.Tag = OrderConditionalType.OTA;
            cbOTOCA.Tag = OrderConditionalType.OTOCA;
            cbOTOTA.Tag = OrderConditionalType.OTOTA;
            cbOTT.Tag = OrderConditionalType.OTT;
            // When the account restricts conditional orders, both plus-leg checkboxes are
            // disabled, so no extra leg can be added.
            if (MTSettings.ACCOUNT_RestrictConditionalOrders)
            {
                cbPlusLeg1.Enabled = cbPlusLeg2.Enabled = false;
            }
        }

        private void BtLocateReserve_ChangedSync(object sender, EventArgs e)
        {
            PositionSymbolButtons();
        }

        private void MTSettings_TradeSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MTParent != null) MTParent.UIPost((object a) =>
            {
                SetActionDisplayMode();
            });
        }

        /// <summary>
        /// Returns true when the shortcut belongs to this ticket, even if the target button is
        /// hidden or disabled and nothing happens. Cover falls back to Buy, and Short falls back to
        /// Sell, when the preferred button can't be used. CancelAll cancels every buy/sell family
        /// action on the parent trade window, then breaks out and returns false.
        /// </summary>
        public override bool MainAction(MTAction menuAction, List<MTSymbol> Symbols)
        {
            switch (menuAction)
            {
                case MTAction.Many_HalfQty:
                    HalfTheQty();
                    return true;
                case MTAction.Many_DoubleQty:
                    DoubleTheQty();
                    return true;
                case MTAction.TradeTicket_Buy:
                    if (btBuy.Visible && btBuy.Enabled) btBuy.PerformClick();
                    return true;
                case MTAction.TradeTicket_Cover:
                    if (btCover.Visible && btCover.Enabled) btCover.PerformClick();
                    else if (btBuy.Visible && btBuy.Enabled) btBuy.PerformClick();
                    return true;
                case MTAction.TradeTicket_Sell:
                    if (btSell.Visible && btSell.Enabled) btSell.PerformClick();
                    return true;
                case MTAction.TradeTicket_Short:
                    // Short calls the click handler directly with btShort as sender, so the
                    // handler reads the action from btShort's Tag.
                    if (btShort.Visible && btShort.Enabled) btSubmit_Click(btShort, new EventArgs());
                    else if (btSell.Visible && btSell.Enabled) btSell.PerformClick();
                    return true;
                case MTAction.TradeTicket_Send:
                    if (btSubmit.Visible && btSubmit.Enabled) btSubmit.PerformClick();
                    return true;
                case MTAction.TradeTicket_OrderType:
                    // The first press opens the order-type list; a press while it is open moves
                    // the selection to the next entry.
                    if (!cmbOrderType.DroppedDown) cmbOrderType.DroppedDown = true;
                    else _updateOrderTypeNext();
                    return true;
                case MTAction.TradeTicket_Peg:
                    if (pricePeg1.Visible && pricePeg1.Enabled) pricePeg1.PerformClick();
                    return true;
                case MTAction.Many_CancelAll:
                    (TradeParent as TradeWindowBase)?.TRADE_CancelAll(OrderAction.Buy | OrderAction.Sell | OrderAction.Short | OrderAction.Cover
                        | OrderAction.BuyOpen | OrderAction.SellClose | OrderAction.BuyClose | OrderAction.SellOpen, false);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Moves the order-type selection one step forward and wraps to the start. With 4 entries
        /// and index 3 selected, curIdx becomes 4, which is out of range, so index 0 is chosen;
        /// with nothing selected (-1), curIdx becomes 0. An empty list is left unchanged.
        /// </summary>
        private void _updateOrderTypeNext(int targetIndex = 0)
        {
            RegWin.MTThemedComboBox cmb = cmbOrderType;
            int curIdx = cmbOrderType.SelectedIndex + 1;
            int count = cmb.ListCount;
            if (count == 0) return;
            if (curIdx < 0) curIdx = 0;
            else if (curIdx >= count) curIdx = 0;
            cmb.SelectedIndex = curIdx;
        }

        /// <summary>
        /// With hover tooltips on, each shortcut-bound control gets its current tooltip text passed
        /// through MTShortcuts.GetRibbonToolTip for its action. With tooltips off, every tooltip is
        /// cleared, including both leg action combos.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();
            if (MTSettings.TRADE_ShowHoverTooltips)
            {
                WindowToolTip.SetToolTip(pricePeg2, "Price Peg to the current Bid, Ask, Last, or offset.");
                WindowToolTip.SetToolTip(btOptionChain, "Option Symbol Selector");
                WindowToolTip.SetToolTip(cbOCA, EnumUtil.GetEnumLongDescription(OrderConditionalType.OCA));
                WindowToolTip.SetToolTip(cbOTA, EnumUtil.GetEnumLongDescription(OrderConditionalType.OTA));
                WindowToolTip.SetToolTip(cbOTOCA, EnumUtil.GetEnumLongDescription(OrderConditionalType.OTOCA));
                WindowToolTip.SetToolTip(cbOTOTA, EnumUtil.GetEnumLongDescription(OrderConditionalType.OTOTA));
                WindowToolTip.SetToolTip(cbOTT, EnumUtil.GetEnumLongDescription(OrderConditionalType.OTT));
                WindowToolTip.SetToolTip(btQtyHalf, MTShortcuts.GetRibbonToolTip(MTAction.Many_HalfQty, WindowToolTip.GetToolTip(btQtyHalf)));
                WindowToolTip.SetToolTip(btBuy, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Buy, WindowToolTip.GetToolTip(btBuy)));
                WindowToolTip.SetToolTip(btCover, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Cover, WindowToolTip.GetToolTip(btCover)));
                WindowToolTip.SetToolTip(btSell, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Sell, WindowToolTip.GetToolTip(btSell)));
                WindowToolTip.SetToolTip(btShort, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Short, WindowToolTip.GetToolTip(btShort)));
                WindowToolTip.SetToolTip(btSubmit, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Send, WindowToolTip.GetToolTip(btSubmit)));
                WindowToolTip.SetToolTip(cmbOrderType, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_OrderType, WindowToolTip.GetToolTip(cmbOrderType)));
                WindowToolTip.SetToolTip(pricePeg1, MTShortcuts.GetRibbonToolTip(MTAction.TradeTicket_Peg, WindowToolTip.GetToolTip(pricePeg1)));
            }
            else
            {
                WindowToolTip.SetToolTip(pricePeg2, null);
                WindowToolTip.SetToolTip(btOptionChain, null);
                WindowToolTip.SetToolTip(cbOCA, null);
                WindowToolTip.SetToolTip(cbOTA, null);
                WindowToolTip.SetToolTip(cbOTOCA, null);
                WindowToolTip.SetToolTip(cbOTOTA, null);
                WindowToolTip.SetToolTip(cbOTT, null);
                WindowToolTip.SetToolTip(btQtyHalf, null);
                WindowToolTip.SetToolTip(btBuy, null);
                WindowToolTip.SetToolTip(btCover, null);
                WindowToolTip.SetToolTip(btSell, null);
                WindowToolTip.SetToolTip(btShort, null);
                WindowToolTip.SetToolTip(btSubmit, null);
                WindowToolTip.SetToolTip(cmbOrderType, null);
                WindowToolTip.SetToolTip(pricePeg1, null);
                cmbLeg1Action.ToolTip = null;
                cmbLeg2Action.ToolTip = null;
            }
        }

        /// <summary>
        /// Action buttons are used only when the trade setting enables them and the order is not
        /// conditional, either because conditionals are hidden or because the conditional type is
        /// None. Otherwise the ticket falls back to the action combo and the send button.
        /// </summary>
        private bool UseActionButtons
        {
            get => MTSettings.TRADE_UseActionButtons
                && (!ShowConditionals || CurrentOrder.ConditionalType == OrderConditionalType.None);
        }

        /// <summary>
        /// Shows either the four action buttons or the action combo with the send button, never
        /// both.
        /// </summary>
        private void SetActionDisplayMode()
        {
            bool useButtons = UseActionButtons;
            // PopulateAction is rerun only when the mode is switching: btSubmit's current
            // visibility still shows the old mode.
            if (btSubmit.Visible != !useButtons)
            {
                PopulateAction();
            }
            btSubmit.Visible = labAction.Visible = cmbAction.Visible = !useButtons;
            if (useButtons)
            {
                OrderAction buttonActions = OrderAction.Buy | OrderAction.Sell | OrderAction.Short | OrderAction.Cover;
                // Without ticket settings, the four equity actions are used. With settings, their
                // actions are narrowed by CurrentShowActions, but only when the intersection is
                // non-empty. Example: settings Buy|Sell|Short|Cover with show-filter Buy|Sell give
                // two buttons; a show-filter of BuyOpen alone intersects to None, so all four
                // stay.
                if (CurrentTicketSettings != null)
                {
                    buttonActions = CurrentTicketSettings.Action;
                    if (CurrentShowActions != OrderAction.None)
                    {
                        OrderAction filterActions = (OrderAction)(buttonActions & CurrentShowActions);
                        if (filterActions != OrderAction.None) buttonActions = filterActions;
                    }
                }
                // Each of the four buttons shows its equity action when allowed, otherwise its
                // options counterpart (BuyOpen, SellClose, SellOpen, BuyClose), otherwise it is
                // hidden. The Tag is rewritten each time so a click sends whatever the label
                // shows.
                if ((OrderAction.Buy & buttonActions) != 0)
                {
                    btBuy.Visible = true;
                    btBuy.Text = Main.GetMiscString("BUY", "BUY", true);
                    btBuy.Tag = OrderAction.Buy;
                }
                else if ((OrderAction.BuyOpen & buttonActions) != 0)
                {
                    btBuy.Visible = true;
                    btBuy.Text = Main.GetMiscString("BUYOPEN", "Buy Open", true);
                    btBuy.Tag = OrderAction.BuyOpen;
                }
                else btBuy.Visible = false;
                if ((OrderAction.Sell & buttonActions) != 0)
                {
                    btSell.Visible = true;
                    btSell.Text = Main.GetMiscString("SELL", "SELL", true);
                    btSell.Tag = OrderAction.Sell;
                }
                else if ((OrderAction.SellClose & buttonActions) != 0)
                {
                    btSell.Visible = true;
                    btSell.Text = Main.GetMiscString("SELLCLOSE", "Sell Close", true);
                    btSell.Tag = OrderAction.SellClose;
                }
                else btSell.Visible = false;
                if ((OrderAction.Short & buttonActions) != 0)
                {
                    btShort.Visible = true;
                    btShort.Text = Main.GetMiscString("SHORT", "SHORT", true);
                    btShort.Tag = OrderAction.Short;
                }
                else if ((OrderAction.SellOpen & buttonActions) != 0)
                {
                    btShort.Visible = true;
                    btShort.Text = Main.GetMiscString("SELLOPEN", "Sell Open", true);
                    btShort.Tag = OrderAction.SellOpen;
                }
                else btShort.Visible = false;
                if ((OrderAction.Cover & buttonActions) != 0)
                {
                    btCover.Visible = true;
                    btCover.Text = Main.GetMiscString("COVER", "COVER", true);
                    btCover.Tag = OrderAction.Cover;
                }
                else if ((OrderAction.BuyClose & buttonActions) != 0)
                {
                    btCover.Visible = true;
                    btCover.Text = Main.GetMiscString("BUYCLOSE", "Buy Close", true);
                    btCover.Tag = OrderAction.BuyClose;
                }
                else btCover.Visible = false;
            }
            else
            {
                btBuy.Visible = btSell.Visible = btShort.Visible = btCover.Visible = false;
                btSubmit.Text = Main.GetMiscString("SENDTRADE", "SEND TRADE", true);
            }
        }

        private void CmbRoute_Enter(object sender, EventArgs e)
        {
            // Without a theme, the route editor text is forced to black; the MouseEnter handler
            // below does the same.
            if(!MTRibbonForm.IsATheme) cmbRoute.EditorForeColor = Color.Black;
            // Marks the content window as editing text, so typing in the route box is not taken as
            // a new symbol.
            if (ParentForm is MTContentWindow) (ParentForm as MTContentWindow).EditingTextSoNoNewSymbol = true;
        }

        private void CmbRoute_MouseEnter(object sender, EventArgs e)
        {
            if (!MTRibbonForm.IsATheme) cmbRoute.EditorForeColor = Color.Black;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Removing before adding keeps a single halt subscription even if OnLoad runs more
            // than once.
            Halts.Changed -= Halts_Changed;
            Halts.Changed += Halts_Changed;
            if (MTParent != null)
            {
                // These five button names are kept out of theming so their action colours survive
                // SetTheme; RestoreButtonColors then reapplies them.
                MTParent.ExcludedFromTheme = new List<string>() { "btBuy", "btSell", "btCover", "btShort", "btSubmit" };
                MTParent.SetTheme(this, false);
                if (!MTRibbonForm.IsATheme)
                {
                    MTRibbonForm.SwitchToStyleOrTheme(this, MTRibbonForm.AppVisualStyle);
                    var iStyle = MTRibbonForm.InputVisualStyle(MTRibbonForm.AppVisualStyle);
                    btQtyHalf.VisualStyle = iStyle;
                    pricePeg1.VisualStyle = iStyle;
                    pricePeg2.VisualStyle = iStyle;
                    pricePegPlus11.VisualStyle = iStyle;
                    pricePegPlus12.VisualStyle = iStyle;
                    pricePegPlus21.VisualStyle = iStyle;
                    pricePegPlus22.VisualStyle = iStyle;
                    cmbRoute.VisualStyle = MTRibbonForm.ListVisualStyle(MTRibbonForm.AppVisualStyle);
                }
                RestoreButtonColors(MTParent);
                // Tells the trade window how tall the ticket is, using the route combo's bottom
                // edge.
                TradeParent.UpdateUCHeight(cmbRoute.Bottom);
            }
            else SetColorTradeButtons();
            UpdateDisplayFormats();
            InitLegControls();
            // Reset checkbox back colors as theme has messed them
            foreach(Control ch in Controls)
            {
                if (ch is C1CheckBox cb)
                {
                    cb.UseVisualStyleBackColor = true;
                    cb.VisualStyle = MTRibbonForm.InputVisualStyle(MTRibbonForm.AppVisualStyle);
                }
            }
            btLocateReserve.CheckParentAndSetEvents();
            btLocateReserve.Update();
            // Posted so it runs after the queued theme work. It sets the route editor colours and
            // copies cmbTIF's back colour, so both combos match.
            if (ParentForm is TradeWindowBase parent)
                parent.UIPost((object a) =>
            {
                if (!MTRibbonForm.IsATheme)  cmbRoute.EditorForeColor = Color.Black;
                cmbRoute.BackColor = cmbRoute.EditorBackColor = cmbTIF.BackColor;
            });
        }

        /// <summary>
        /// Ignores halts for any other symbol and re-lays out the symbol-side buttons on the UI
        /// thread. The halt state can change what those buttons show.
        /// </summary>
        private void Halts_Changed(object sender, Halts.HaltChangedEventArgs e)
        {
            if (e.Symbol != CurrentOrder?.Symbol) return;
            MTParent.UIPost((object a) =>
            {
                PositionSymbolButtons();
            });
        }

        /// <summary>
        /// Detaches every external subscription made in the constructor and OnLoad, plus the
        /// account-changing/changed handlers, and disposes the status timer. Without this, the
        /// global event sources keep the control alive.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            btLocateReserve.ChangedSync -= BtLocateReserve_ChangedSync;
            Halts.Changed -= Halts_Changed;
            MTSettings.TradeSettingsChanged -= new PropertyChangedEventHandler(MTSettings_TradeSettingsChanged);
            if (lastSubscribedSettings != null) lastSubscribedSettings.Changed -= AccountSettings_Changed;
            if (StatusMessageTimer != null)
            {
                StatusMessageTimer.Dispose();
                StatusMessageTimer = null;
            }
            MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted; ;
            MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
            TradeParent.AccountChanging -= TradeParent_AccountChanging;
            TradeParent.AccountChanged -= TradeParent_AccountChanged;
        }

        /// <summary>
        /// Handles completions of Order commands only. The pending entry is looked up by client
        /// order ID first, then by order ID, and it is needed only on the error path.
        /// </summary>
        private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
        {
            if (args == null) return;
            var cmdNotify = args;
            if (!(cmdNotify?.Command is Order)) return;
            ITradeCommand pendingCommand=null;
            if (cmdNotify.Command is Order order)
            {
                pendingCommand = TradeParent.PendingCommands.GetByOrderID(order.ClientOrderID, true) ?? TradeParent.PendingCommands.GetByOrderID(order.OrderID, true);
            }
            // This is a call for another command, ignore it!
            bool isLastOne = cmdNotify.Command.CommandID == lastSentCommand;
            // Completions that are neither successes nor error-type events fall through without
            // touching the status label.
            if (!isLastOne) return;
            if(cmdNotify.IsSuccess) SetStatusMessage("SENT", 1);
            else if (cmdNotify.EventType == MTErrorObj.ErrorTypes.Error)
            {
                // Handled stops other listeners from reporting the same error. The pending command
                // is marked as prompted because this ticket shows the message itself.
                args.Handled = true;
                if (pendingCommand != null) TradeParent.PendingCommands.MarkPrompted(pendingCommand.CommandID);

                SetStatusMessage("ERROR", -1);
                // The broker text is HTML-encoded before it goes into the tooltip. The tooltip is
                // anchored at the horizontal middle of the status label, 12 pixels down.
                string UEText = UrlHelper.HtmlEncode(args.EventText);
                Point midLabel = new Point(labOrderStatus.Width / 2, 12);
                ErrorTooltipShow(UEText, labOrderStatus, 0, 30000, midLabel, true, false);
            }
        }

        /// <summary>
        /// Reapplies the app culture to each numeric editor, including the four leg price fields,
        /// on the UI thread, so decimal and group separators follow the new culture.
        /// </summary>
        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
                MTParent.UIPost((object a) =>
                {
                numDisplaySize.SetCultureInfo(MTSettings.AppCulture);
                numPrice1.SetCultureInfo(MTSettings.AppCulture);
                numPrice2.SetCultureInfo(MTSettings.AppCulture);
                numQTY.SetCultureInfo(MTSettings.AppCulture);
                numLeg1Price1.SetCultureInfo(MTSettings.AppCulture);
                numLeg1Price2.SetCultureInfo(MTSettings.AppCulture);
                numLeg2Price1.SetCultureInfo(MTSettings.AppCulture);
                numLeg2Price2.SetCultureInfo(MTSettings.AppCulture);
            }, null, MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Error tooltips are raised on this same status label, so it serves as the anchor for
        /// tooltip placement.
        /// </summary>
        public Control ToolTipAnchor { get { return labOrderStatus; } }


        }
}
