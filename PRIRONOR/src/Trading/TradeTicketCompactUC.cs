using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;


using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using PRIRONOR.MTLookup;
using C1.Win.C1List;
using C1.Win.C1Themes;
using C1.Win.C1Input;
using VisualStyle = C1.Win.C1Input.VisualStyle;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Trading
{

    /// <summary>
    /// Single or multi-leg order entry trade ticket
    /// </summary>
    public class TradeTicketCompactUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {

        #region Properties

        /// <summary>
        /// Indicates whether to open this ticket in an independent floating window
        /// </summary>
        public bool TradeTicketMode { get; set; } = false;

        #endregion // Properties

        #region Controls

        /// <summary>
        /// Created on first demand by SetupSuperTooltip; once it is non-null, later
        /// SetupSuperTooltip calls return true without building it again.
        /// </summary>
        private C1.Win.C1SuperTooltip.C1SuperTooltip _cellToolTip;
        private MTThemedComboBox cmbRoute;
        private MTThemedComboBox cmbTIF;
        private PricePegButton pricePeg1;
        /// <summary>
        /// Holds the limit price for Limit, LOC, LOO and STPPRT orders and the stop or offset for
        /// the stop and trailing types; numPrice1_ValueChanged uses the same mapping to write it
        /// back.
        /// </summary>
        internal MTNumericEdit numPrice1;
        private MTThemedComboBox cmbOrderType;
        private PricePegButton pricePeg2;
        /// <summary>
        /// Second price row: the limit for StopLimit, the stop ("LOW") for STPPRT, and the limit
        /// offset for OFS; it shares its screen slot with numDisplaySize and labOrderEstimate.
        /// </summary>
        internal MTNumericEdit numPrice2;
        private MTThemedComboBox cmbSpInst;
        private MTNumericEdit numDisplaySize;
        private MTTinyLabel tinyEstimateLab;
        private C1.Win.C1Input.C1Label labOrderEstimate;
        private C1.Win.C1Input.C1Label labOrderStatus;
        private MTC1Button btBuy;
        private MTC1Button btSell;
        private MTC1Button btQtyHalf;
        public C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;
        private MTTinyLabel tinyPrice1;
        private MTTinyLabel tinyPrice2;
        /// <summary>
        /// Never shown; OnResize reads its Width as the reference width for the two visible price
        /// fields.
        /// </summary>
        private MTNumericEdit numPrice3;
        private MTTinyLabel tinyDisp;
        private MTC1Button btCancelAll;
        /// <summary>
        /// Only made visible in TradeTicketMode, where it takes the top-left slot that cmbOrderType
        /// holds in the embedded layout.
        /// </summary>
        private MTSymbolC1TextBox txtSymbol;
        private MTC1Button btHalf;
        private MTC1Button btX2;
        public MTNumericEdit numQTY;
        private MTLocateReservePictureBox btLocateReserve;
        private MTHaltButton btHalted;
        private MTThemedComboBox cmbAction;
        private MTC1Button btSubmit;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Static, so it is shared by every ticket instance; PopulateAction holds it while it adds
        /// rows to cmbAction.
        /// </summary>
        private static object _ttPopulateActionLock = new object();

        #endregion // Controls

        #region Variables
        /// <summary>
        /// Last text returned by TradeUtil.GetOrderEstimateString; EstimateShouldShow requires it
        /// to be non-blank before the estimate label is shown.
        /// </summary>
        private string strOrderEstimate;

        /// <summary>
        /// Maps shortcut actions onto this ticket's controls and returns true when the action
        /// belongs to the ticket, even if the target button was hidden or disabled and no click
        /// happened. The cancel-all case calls the parent and then reaches the final return, so the
        /// caller still sees it as not handled.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            switch (menuAction)
            {
                case MTShortcuts.Action.Many_HalfQty:
                    HalfTheQty();
                    return true;
                case MTShortcuts.Action.Many_DoubleQty:
                    DoubleTheQty();
                    return true;
                case MTShortcuts.Action.TradeTicket_Buy:
                // Cover shares btBuy and Short shares btSell because SetActionDisplayMode may tag
                // those buttons with Cover or Short; the click handler sends whichever action is
                // in the tag.
                case MTShortcuts.Action.TradeTicket_Cover:
                    if (btBuy.Visible && btBuy.Enabled)
                        btBuy.PerformClick();
                    return true;
                case MTShortcuts.Action.TradeTicket_Sell:
                case MTShortcuts.Action.TradeTicket_Short:
                    if (btSell.Visible && btSell.Enabled)
                        btSell.PerformClick();
                    return true;
                case MTShortcuts.Action.TradeTicket_Send:
                    if (btSubmit.Visible && btSubmit.Enabled)
                        btSubmit.PerformClick();
                    return true;
                // The first press opens the order-type list; a press while it is already open
                // moves the selection on by one row instead.
                case MTShortcuts.Action.TradeTicket_OrderType:
                    if (cmbOrderType.DroppedDown == false)
                    {
                        cmbOrderType.DroppedDown = true;
                    }
                    else
                    {
                        _updateOrderTypeNext();
                    }
                    return true;
                case MTShortcuts.Action.TradeTicket_Peg:
                    if (pricePeg1.Visible && pricePeg1.Enabled)
                        pricePeg1.PerformClick();
                    return true;
                case MTShortcuts.Action.Many_CancelAll:
                    (TradeParent as TradeWindowBase)?.TRADE_CancelAll((OrderAction.AllBuys | OrderAction.AllSells));
                    break;
            }
            return false; // we didn't handle it
        }

        /// <summary>
        /// Moves cmbOrderType to the next row and wraps to the first. Example: with 4 rows and row
        /// 3 selected, i becomes 4, which is not below the count, so row 0 is chosen; with nothing
        /// selected (-1), i becomes 0. An empty list leaves the combo untouched.
        /// </summary>
        private void _updateOrderTypeNext(int targetIndex = 0)
        {
            // Sets the current value to be the next from the list, or index 0
            var t = cmbOrderType;

            // First get the current index
            int i = t.SelectedIndex + 1;
            int c = t.ListCount;
            if (c == 0)
                return;
            if (i < 0)
                i = 0;
            else if (i >= c)
                i = 0;
            t.SelectedIndex = i;
        }


        /// <summary>
        /// Applies the new font to each direct child. C1Combo children also get their editor font,
        /// a column width equal to the control width and an item height equal to the editor height,
        /// so the drop-down rows follow the new size. OnResize then re-lays out the panel before
        /// the height is reported to the parent.
        /// </summary>
        public override void ChangeFontSize(float newfontsize)
        {
            var NewFont = Paintbox.Font(this.Font, newfontsize);

            this.Font = NewFont;
            foreach (Control c in Controls)
            {
                c.Font = NewFont;
                if (c is C1Combo)
                {
                    (c as C1Combo).EditorFont = NewFont;
                    (c as C1Combo).ColumnWidth = c.Width;
                    (c as C1Combo).ItemHeight = (c as C1Combo).EditorHeight;
                }
            }
            OnResize(EventArgs.Empty);

            // The bottom row is the Buy/Sell pair in button mode and the Send button otherwise, so
            // the reported height is that row's bottom edge plus 3 pixels.
            int ucSize = (UseActionButtons == true) ? (btSell.Bottom + 3) : (btSubmit.Bottom + 3);

            TradeParent?.UpdateUCHeight(ucSize);
        }

        /// <summary>
        /// With hover tooltips on, each button's current tooltip text is passed with its shortcut
        /// action to GetRibbonToolTip, which builds the displayed text; btQtyHalf and btHalf both
        /// show the Many_HalfQty shortcut. With the setting off, every one of these tooltips is
        /// cleared to null.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();

            if (MTSettings.TRADE_ShowHoverTooltips)
            {
                WindowToolTip.SetToolTip(btQtyHalf, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_HalfQty, WindowToolTip.GetToolTip(btQtyHalf)));
                WindowToolTip.SetToolTip(btBuy, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_Buy, WindowToolTip.GetToolTip(btBuy)));
                WindowToolTip.SetToolTip(btSell, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_Sell, WindowToolTip.GetToolTip(btSell)));
                WindowToolTip.SetToolTip(btSubmit, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_Send, WindowToolTip.GetToolTip(btSubmit)));
                WindowToolTip.SetToolTip(btCancelAll, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_CancelAll, WindowToolTip.GetToolTip(btCancelAll)));
                WindowToolTip.SetToolTip(cmbOrderType, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_OrderType, WindowToolTip.GetToolTip(cmbOrderType)));
                WindowToolTip.SetToolTip(pricePeg1, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.TradeTicket_Peg, WindowToolTip.GetToolTip(pricePeg1)));
                WindowToolTip.SetToolTip(btHalf, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_HalfQty, WindowToolTip.GetToolTip(btHalf)));
                WindowToolTip.SetToolTip(btX2, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DoubleQty, WindowToolTip.GetToolTip(btX2)));
            }
            else
            {
                WindowToolTip.SetToolTip(btQtyHalf, null);
                WindowToolTip.SetToolTip(btBuy, null);
                WindowToolTip.SetToolTip(btSell, null);
                WindowToolTip.SetToolTip(btSubmit, null);
                WindowToolTip.SetToolTip(btCancelAll, null);
                WindowToolTip.SetToolTip(cmbOrderType, null);
                WindowToolTip.SetToolTip(pricePeg1, null);
                WindowToolTip.SetToolTip(btHalf, null);
                WindowToolTip.SetToolTip(btX2, null);
            }

        }


        #endregion // Variables

        #region Internals

        /// <summary>
        /// Runs InitializeComponent first, because everything below reads controls it creates. The
        /// handlers attached here to static MTTradeManager and MTSettings events are removed again
        /// in Unload.
        /// </summary>
        public TradeTicketCompactUC()
        {
            if (MTLogging.Level(10))
                Trace.WriteLine("TradeTicketCompactUC START Before InitializeComponent ");
            InitializeComponent();

            btLocateReserve.CheckParentAndSetEvents();

            // The colours set on the buttons in InitializeComponent are captured here so
            // SetColorTradeButtons and theme restoration can put them back after a theme has been
            // applied.
            _colorBuy = btBuy.BackColor; // default to layout setting
            _colorSell = btSell.BackColor;
            _colorSubmit = btSubmit.BackColor;

            MTTradeManager.Current.CommandCompleted += new MTTradeCmdNotifyHandler(TradeManager_CommandCompleted);
            MTSettings.AppCultureChanged += new PropertyChangedEventHandler(MTSettings_AppCultureChanged);

            labOrderStatus.Text = "";

            // Each tag holds the OrderAction that btSubmit_Click copies into the leg;
            // SetActionDisplayMode may later replace these with Cover or Short.
            btBuy.Tag = OrderAction.Buy;
            btSell.Tag = OrderAction.Sell;

            MTSettings.TradeSettingsChanged += MTSettings_TradeSettingsChanged;
            // Default spin increments for the display-size field, used by UpdateDisplaySize
            // whenever the parent is not a crypto currency.
            defDisplaySizeInc.Add(new KeyVal("20000", "100"));
            defDisplaySizeInc.Add(new KeyVal("100000000", "1000"));
            numDisplaySize.SetCustomIncrements(defDisplaySizeInc);
            SetMenuActionToolTips();
            // Sets a global flag on every construction, so price-change logging follows the
            // core-developer setting for all tickets.
            MTSettings.TRADE_LogPriceChange = MTSettings.IsCoreDeveloper;
            btCancelAll.Text = MTTranslate.Main.GetMiscString("CXL ALL", "CXL ALL");

        }

        /// <summary>
        /// The settings event can arrive on any thread, so the mode switch is posted to the
        /// parent's UI thread.
        /// </summary>
        private void MTSettings_TradeSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            MTParent?.UIPost((a) =>
            {
                SetActionDisplayMode();
            });
        }

        /// <summary>
        /// Read live from the global setting on every access, so a settings change takes effect on
        /// the next SetActionDisplayMode or OnResize.
        /// </summary>
        private bool UseActionButtons { get => MTSettings.TRADE_UseActionButtons; }

        /// <summary>
        /// Chooses between two-button mode (BUY and SELL) and combo mode (action list plus SEND).
        /// The action set starts as all four actions, is replaced by the ticket settings' actions,
        /// then narrowed by the per-symbol-type CurrentShowActions. Example: settings allow
        /// Buy|Sell|Short|Cover and CurrentShowActions is Sell|Short, giving Sell|Short; neither
        /// Buy nor Cover is present, so btBuy is hidden, while btSell shows SELL with a Sell tag.
        /// </summary>
        private void SetActionDisplayMode()
        {
            var setting = CurrentTicketSettings;

            OrderAction showActions = (OrderAction.Buy | OrderAction.Sell | OrderAction.Short | OrderAction.Cover);

            if (setting != null)
                showActions = setting.Action;

            var btnMode = UseActionButtons;

            // btSubmit is visible only in combo mode, so equality with the new button-mode flag
            // means the mode is about to flip, and the action list is rebuilt for the new mode.
            if (btSubmit.Visible == btnMode) 
            {
                PopulateAction();
            }

            btSubmit.Visible = cmbAction.Visible = !btnMode;

            if (!btnMode)
            {
                btBuy.Visible = btSell.Visible = false;
                btSubmit.Text = MTTranslate.Main.GetMiscString("SEND", "SEND");
            }
            else
            {
                // See if anything special is specifed in the settings
                if (setting != null)
                {
                    // The per-type filter is only applied when the intersection is non-empty, so a
                    // preference sharing no action with the settings cannot hide both buttons.
                    if (CurrentShowActions != 0)
                    {
                        OrderAction tryItMan = showActions & CurrentShowActions;
                        if (tryItMan != 0)
                            showActions = tryItMan;
                    }
                }

                // force both buttons to either buy/sell or cover/short
                if ((showActions & OrderAction.Buy) != 0)
                {
                    btBuy.Visible = true;
                    btBuy.Text = MTTranslate.Main.GetMiscString("BUY", "BUY");
                    btBuy.Tag = OrderAction.Buy;
                }
                else if ((showActions & OrderAction.Cover) != 0)
                {
                    btBuy.Visible = true;
                    btBuy.Text = MTTranslate.Main.GetMiscString("BUY", "BUY");
                    btBuy.Tag = OrderAction.Cover;
                }
                else
                    btBuy.Visible = false;
                if ((showActions & OrderAction.Sell) != 0)
                {
                    btSell.Visible = true;
                    btSell.Text = MTTranslate.Main.GetMiscString("SELL", "SELL");
                    btSell.Tag = OrderAction.Sell;
                }
                else if ((showActions & OrderAction.Short) != 0)
                {
                    btSell.Visible = true;
                    btSell.Text = MTTranslate.Main.GetMiscString("SELL", "SELL");
                    btSell.Tag = OrderAction.Short;
                }
                else
                    btSell.Visible = false;
            }

            // Cancel-all shows only when the parent allows it and at least one action is shown; a
            // new layout pass is needed so the button gets a position.
            btCancelAll.Visible = (ShowCancelAll && showActions != 0);
            if (btCancelAll.Visible)
                OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Without an application theme the route editor text is forced black when the combo gets
        /// focus or the pointer enters it.
        /// </summary>
        private void CmbRoute_Enter(object sender, EventArgs e)
        {
            if (!MTRibbonForm.IsATheme)
                cmbRoute.EditorForeColor = Color.Black;
        }

        private void CmbRoute_MouseEnter(object sender, EventArgs e)
        {
            if (!MTRibbonForm.IsATheme)
                cmbRoute.EditorForeColor = Color.Black;
        }

        /// <summary>
        /// Attaches halt and locate-reserve handlers, applies the theme while keeping the
        /// meaning-bearing button colours, reports the height, sets number formats and builds the
        /// tooltip. If the tooltip cannot be built, it is tried once more 1000 ms later on the
        /// parent's sync context.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Removing before adding leaves exactly one subscription even when OnLoad runs more
            // than once.
            Halts.Changed -= Halts_Changed;
            Halts.Changed += Halts_Changed;


            btLocateReserve.ChangedSync -= BtLocateReserve_ChangedSync;
            btLocateReserve.ChangedSync += BtLocateReserve_ChangedSync;

            if (MTParent != null)
            {
                // if the theme leaves our existing colors alone, I don't think we need this:
                MTParent.ExcludedFromTheme = new List<string> { "btBuy", "btSell", "btCancelAll" };  // excluded since we preserve the color of these to retain their meaning
                MTParent.SetTheme(this, false);

                if (!MTRibbonForm.IsATheme)   // if settings colors, set our colors
                {
                    MTRibbonForm.SwitchToStyleOrTheme(this, MTRibbonForm.AppVisualStyle);
                    VisualStyle adjVisualStyle = MTRibbonForm.InputVisualStyle(MTRibbonForm.AppVisualStyle);
                    btQtyHalf.VisualStyle = adjVisualStyle;
                    btHalf.VisualStyle = adjVisualStyle;
                    btX2.VisualStyle = adjVisualStyle;
                    pricePeg1.VisualStyle = adjVisualStyle;
                    pricePeg2.VisualStyle = adjVisualStyle;
                }

                // In case we've preserved color because of the theme:
                RestoreButtonColors(MTParent);

                // The height is taken from btSell here regardless of mode, unlike ChangeFontSize,
                // which picks between btSell and btSubmit.
                TradeParent.UpdateUCHeight(btSell.Bottom + 3);
            }
            else
                SetColorTradeButtons();

            UpdateDisplayFormats();

            if (!SetupSuperTooltip(false))
                MTDelayedAction.DelayedAction(1000, () => { SetupSuperTooltip(IsRetry: true); }, "Setup SetupSuperTooltip in TradeTicketCompactUC AGAIN", 
                    null, 
                    MTParent.GetSyncContext, 
                    default(CancellationToken), false);

            // Every direct C1CheckBox child gets the input visual style that matches the
            // application style.
            foreach (Control C in Controls)
            {
                if (C is C1CheckBox check)
                {
                    check.UseVisualStyleBackColor = true;
                    check.VisualStyle = MTRibbonForm.InputVisualStyle(MTRibbonForm.AppVisualStyle);
                }
            }

            btLocateReserve.CheckParentAndSetEvents();
            btLocateReserve.Update();

            // Posted so it runs after the theme work above; the route combo and its editor take
            // the TIF combo's background so the two match.
            MTParent?.UIPost((a) =>
            {
                if (!MTRibbonForm.IsATheme)
                    cmbRoute.EditorForeColor = Color.Black;

                // all these combo editors start out with the visual style of the parent of the combo when created.
                // Right now thats all the background color I want for these
                cmbRoute.BackColor = cmbTIF.BackColor;
                cmbRoute.EditorBackColor = cmbTIF.BackColor;
            });

        }

        /// <summary>
        /// Locate-reserve state changes can arrive off the UI thread, so repositioning the symbol
        /// indicators is posted.
        /// </summary>
        private void BtLocateReserve_ChangedSync(object sender, EventArgs e)
        {
            MTParent.UIPost((a) =>
            {
                PositionSymbolButtons();
            });
        }

        /// <summary>
        /// Halt changes for any symbol other than the current order's are ignored; a match
        /// repositions the symbol indicators on the UI thread.
        /// </summary>
        private void Halts_Changed(object sender, Halts.HaltChangedEventArgs e)
        {
            if (e.Symbol != CurrentOrder?.Symbol) return;

            MTParent.UIPost((a) =>
            {
                PositionSymbolButtons();
            });

        }


        /// <summary>
        /// Detaches the handlers attached in the constructor, OnLoad and OnParentChanged, and
        /// disposes the status timer so its callback cannot fire after the ticket is gone.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            Halts.Changed -= Halts_Changed;
            btLocateReserve.ChangedSync -= BtLocateReserve_ChangedSync;
            MTSettings.TradeSettingsChanged -= MTSettings_TradeSettingsChanged;
            if (lastSubscribedSettings != null)
                lastSubscribedSettings.Changed -= AccountSettings_Changed;

            if (StatusMessageTimer != null)
            {
                StatusMessageTimer.Dispose();
                StatusMessageTimer = null;
            }

            MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
            MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;

            TradeParent.AccountChanging -= TradeParent_AccountChanging;
            TradeParent.AccountChanged -= TradeParent_AccountChanged;

        }



        /// <summary>
        /// Receives completions for all orders but acts only when the CommandID equals
        /// lastSentCommand, the last order this ticket sent. Success shows green SENT for 3
        /// seconds. An error marks the event handled, marks the matching pending command as
        /// prompted, shows pink ERROR for 7 seconds and puts the HTML-encoded error text in a
        /// tooltip under the status label.
        /// </summary>
        private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
        {
            if ((args == null))
                return;

            if ((args?.Command as Order) == null)
                return;

            // The pending-command lookup tries the ClientOrderID first and falls back to the
            // OrderID when that finds nothing.
            ITradeCommand senderOrder = null;
            if (args.Command is Order)
            {
                // Need to use the OrderID as this is coming from MTTradeManager
                // and the OrderID is guaranteed to be set, whereas the ClientOrderID might not be in rare circumstances
                senderOrder = TradeParent.PendingCommands.GetByOrderID((args.Command as Order).ClientOrderID) ??
                            TradeParent.PendingCommands.GetByOrderID((args.Command as Order).OrderID);
            }

            bool thisIsMine = (args.Command.CommandID == lastSentCommand);
            if (!thisIsMine)
                return;

            if (args.IsSuccess)
                SetStatusMessage("SENT", 1);
            else if (args.EventType == MTErrorObj.ErrorTypes.Error)
            {
                // Marked handled before this ticket shows the error itself in its own tooltip.
                args.Handled = true;

                if (senderOrder != null)
                    TradeParent.PendingCommands.MarkPrompted(senderOrder.CommandID);

                SetStatusMessage("ERROR", -1);

                var msg = UrlHelper.HtmlEncode(args.EventText);
                // The tooltip is placed at the horizontal centre of the status label, 12 pixels
                // below its top.
                var point = new Point(labOrderStatus.Width / 2, 12);
                ErrorTooltipShow(msg, labOrderStatus, 0, 30000, point, true);
            }
        }

        /// <summary>
        /// Exposes the status label as the anchor control for tooltips about this ticket.
        /// </summary>
        public Control ToolTipAnchor
        {
            get
            {
                return labOrderStatus;
            }
        }

        /// <summary>
        /// Posted to the UI thread; the quantity, both price fields and the display-size field
        /// switch to the new application culture, and errors are shown to the user.
        /// </summary>
        private void MTSettings_AppCultureChanged(object sender, PropertyChangedEventArgs e)
        {
            MTParent.UIPost((a) =>
            {
                numDisplaySize.SetCultureInfo(MTSettings.AppCulture);
                numPrice1.SetCultureInfo(MTSettings.AppCulture);
                numPrice2.SetCultureInfo(MTSettings.AppCulture);
                numQTY.SetCultureInfo(MTSettings.AppCulture);
            }, null, MTErrorObj.Actions.ShowToUser);
        }


        /// <summary>
        /// Last limit and stop seen for each order type, filled by RecordOldOrderValues before a
        /// type change and read by UpdatePriceDefaults when returning to that type;
        /// AcceptSymbolChange clears it because the prices belong to the old symbol.
        /// </summary>
        private Dictionary<OrderType, Tuple<decimal, decimal>> oldOrderValues = new Dictionary<OrderType, Tuple<decimal, decimal>>();
        private List<KeyVal> defDisplaySizeInc = new List<KeyVal>();

        /// <summary>
        /// CommandID of the most recent order sent from this ticket; TradeManager_CommandCompleted
        /// ignores every other completion.
        /// </summary>
        private string lastSentCommand = null;
        private string lastSentClientOrderID = null;
        /// <summary>
        /// Switched between the normal and crypto price formats by UpdateDisplayFormats, and put
        /// back on numPrice1 when the order type leaves MKTPRT or TStop.
        /// </summary>
        private string priceFormat = MTSettings.PriceFormat;
        /// <summary>
        /// The settings object (the account's Parent) whose Changed event this ticket currently
        /// listens to; it is swapped when the account changes.
        /// </summary>
        private TradeSettingsUser lastSubscribedSettings = null;
        /// <summary>
        /// Per-symbol-type action filter loaded by LoadUserPreferences; 0 means no filter is
        /// applied.
        /// </summary>
        private OrderAction CurrentShowActions = 0;
        /// <summary>
        /// Route list from the settings at the last PopulateRoute call; it may contain "----"
        /// separator rows, which _updateRouteSkipSeparator steps over.
        /// </summary>
        private List<string> enabledRoutes = null;
        private bool busLogicCalled = false;
        /// <summary>
        /// True while LayoutTicket is filling controls; the combo handlers check it so the
        /// programmatic fill does not record old prices, apply defaults or rerun the business
        /// logic. It is reset in a finally block.
        /// </summary>
        private bool InLayoutTicket = false;
        /// <summary>
        /// Guards numDisplaySize_ValueChanged, which writes a rounded value back into the same
        /// field and would otherwise run again.
        /// </summary>
        private bool InDisplaySizeUpdate = false;
        /// <summary>
        /// The "Est" caption is written only the first time the estimate becomes visible.
        /// </summary>
        private bool labEstShowFirstTime = true;
        private bool ShowLocateReserveButton = false;
        private bool ShowHalted = false;

        /// <summary>
        /// Returns the value last assigned rather than numPrice2.Visible, which in WinForms reads
        /// false whenever the control's parent is not shown; EstimateShouldShow relies on this
        /// value.
        /// </summary>
        private bool _numPrice2Visible = false;
        public bool numPrice2Visible
        {
            get
            {
                return _numPrice2Visible;
            }
            set
            {
                _numPrice2Visible = value;
                numPrice2.Visible = _numPrice2Visible;
            }
        }

        /// <summary>
        /// Puts back the captured Buy, Sell and Submit colours with black text, and paints
        /// cancel-all cyan with black text.
        /// </summary>
        public override void SetColorTradeButtons()
        {
            btBuy.BackColor = _colorBuy; // pale green
            btBuy.ForeColor = Color.Black;
            btSell.BackColor = _colorSell; // light red
            btSell.ForeColor = Color.Black;
            btSubmit.BackColor = _colorSubmit;
            btSubmit.ForeColor = Color.Black;

            btCancelAll.BackColor = Color.Cyan; // cyan
            btCancelAll.ForeColor = Color.Black;
        }

        /// <summary>
        /// Quantity always uses the grouped format; prices use the crypto format when the parent is
        /// a crypto currency or a crypto site. Any exception is logged, not thrown.
        /// </summary>
        public override void UpdateDisplayFormats()
        {
            try
            {
                // Up to eight decimals and thousands grouping: 1234.5 shows as "1,234.5" and 0
                // shows as "0".
                numQTY.CustomFormat = "#,###,###,###,##0.########";
                var isCrypto = TradeParent != null && (TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite);
                if (isCrypto)
                    priceFormat = MTSettings.PriceCryptoFormat;
                else
                    priceFormat = MTSettings.PriceFormat;
                numPrice1.CustomFormat = priceFormat;
                numPrice2.CustomFormat = priceFormat;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }



        /// <summary>
        /// Clears both pegs unless the account's TA_PRICE_Peg default is on, in which case the
        /// current pegs are kept.
        /// </summary>
        public override void TurnOffPricePeg()
        {
            bool keepPricePeg = false;

            if (TradeParent != null)
            {
                var acct = TradeParent.Account;
                keepPricePeg = acct != null && acct.TA_PRICE_Peg;
            }

            if (!keepPricePeg)
            {
                pricePeg1.PegMode = PricePegMode.None;
                pricePeg2.PegMode = PricePegMode.None;
            }
        }

        /// <summary>
        /// Reports pricePeg1's mode whatever the order type, so for stop types it is the peg on the
        /// stop field.
        /// </summary>
        public override PricePegMode GetLimitPricePegMode()
        {
            return pricePeg1.PegMode;
        }


        /// <summary>
        /// Rewrites the first leg of a saved hotkey order (Command.Order.Legs in the JSON) so its
        /// LimitPrice takes pricePeg1's peg expression and its StopPrice takes pricePeg2's. A key
        /// is only replaced when it already exists and the matching button is pegged. Errors are
        /// logged and the method returns true in every case.
        /// </summary>
        internal override bool UpdateSavedOrder(MTHotkeyRec rec)
        {
            try
            {
                if (rec != null && rec.JSON != null)
                {
                    JObject jsonObj = rec.JSON;

                    // A missing Command, Order or Legs node throws here and ends in the catch
                    // below, leaving the JSON as it was.
                    JArray legs = (JArray)jsonObj["Command"]["Order"]["Legs"];
                    if (legs.Count > 0)
                    {
                        string pPegText;
                        JObject obj = legs[0] as JObject;
                        // The limit key always takes pricePeg1 and the stop key always takes
                        // pricePeg2, whatever the order type.
                        if (obj.ContainsKey("LimitPrice"))
                            if ((pPegText = GetPegExpression(pricePeg1)) != null)
                                obj["LimitPrice"] = (JToken)pPegText;

                        if (obj.ContainsKey("StopPrice"))
                            if ((pPegText = GetPegExpression(pricePeg2)) != null)
                                obj["StopPrice"] = (JToken)pPegText;
                    }
                }


            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "UpdateSavedOrder error. Orig JSON: " + rec.JSON.ToString(), null, ex);
            }
            return true;
        }

        /// <summary>
        /// Returns the peg expression for the current peg setting of the button, or null if not pegged
        /// </summary>
        internal static string GetPegExpression(PricePegButton but)
        {
            switch (but.PegMode)
            {
                case PricePegMode.Unknown:
                case PricePegMode.None:
                    return null;
                case PricePegMode.Bid:
                    return "peg(Bid,0)";
                case PricePegMode.Ask:
                    return "peg(Ask,0)";
                case PricePegMode.Last:
                    // Last maps to the source name "Price" in the expression, not "Last".
                    return "peg(Price,0)";
                case PricePegMode.Mid:
                    return "peg(Mid,0)";
                case PricePegMode.Offset:
                    switch (but.PegOffsetType)
                    {
                        case PricePegOffsetType.None:
                            return null;
                        case PricePegOffsetType.Bid:
                            return "peg(Bid, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        case PricePegOffsetType.Ask:
                            return "peg(Ask, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        case PricePegOffsetType.Last:
                            return "peg(Price, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        default:
                            return null;
                    }
                case PricePegMode.OffsetPT:
                    switch (but.PegOffsetType)
                    {
                        case PricePegOffsetType.None:
                            return null;
                        case PricePegOffsetType.Bid:
                            return "pegpct(Bid, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        case PricePegOffsetType.Ask:
                            return "pegpct(Ask, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        case PricePegOffsetType.Last:
                            return "pegpct(Price, " + but.PegOffsetAmount.NiceFormat(null, false, double.MaxValue) + ")";
                        default:
                            return null;
                    }
            }
            return null;
        }


        /// <summary>
        /// Sets the TradeTicket fields based on the settings for the supplied symbol type either from
        /// the _event argument, or from the settings for the current TradeParent symbol
        /// </summary>
        /// <param name="callerInstance"></param>
        /// <param name="TurnOFFPricePeg"></param>
        /// <param name="updateType"></param>
        public override void LayoutTicket(long callerInstance, bool TurnOFFPricePeg = false, OrderUpdateType updateType = 0)
        {
            // While layout is paused the requested peg turn-off and update type are only stored on
            // the parent, MissedLayoutTicket is called, and nothing here changes.
            if (TradeParent?.LayoutTicketPaused ?? false)
            {
                if (TurnOFFPricePeg)
                    TradeParent.paused_TurnOFFPricePeg = true;
                if (updateType != 0)
                    TradeParent.paused_UpdateType = updateType;
                TradeParent.MissedLayoutTicket();
                return;
            }
            InLayoutTicket = true;
            TradeParent.PauseSettingsCache(true);

            try
            {
                // A disposed ticket or a closed window stops here; the finally block still clears
                // the flag and resumes the cache.
                if (IsDisposed || (Parent is MTContentWindow && (Parent as MTContentWindow).IsClosed))
                    return;

                TradeLeg firstLeg = CurrentOrder?.GetLeg(0);
                // Compared before the assignment below, so a symbol change can be detected and the
                // peg prices refreshed from the new quote.
                var symbolDataChanged = pricePeg1.PegSymbolData != TradeParent?.QuoteSymbolData;
                SetMinPriceIncrement(firstLeg);
                pricePeg1.PegSymbolData = TradeParent?.QuoteSymbolData;
                pricePeg2.PegSymbolData = TradeParent?.QuoteSymbolData;
                if (symbolDataChanged)
                {
                    pricePeg1.UpdatePrice();
                    pricePeg2.UpdatePrice();
                }

                SetActionDisplayMode();

                MTTradeTicketSettings ticketSettings = this.CurrentTicketSettings;
                // With no ticket settings for this symbol type the combos stay as they were and
                // the rest of the layout is skipped.
                if (ticketSettings == null)
                    return;

                // An update type of 0 falls back to the order's _lastUpdateType.
                OrderUpdateType currUpdateType = CurrentOrder._lastUpdateType;

                if (updateType == 0)
                    updateType = currUpdateType;

                TradeAccount acctSettings = null;

                bool defaultPricePeg = false;

                bool myPegUnchanged = false;

                if (TradeParent != null)
                {
                    acctSettings = TradeParent.Account;

                    // The account's default peg applies only when the leg has a symbol, and it
                    // then cancels the caller's TurnOFFPricePeg; an OrderReset update turns the
                    // pegs off again even so.
                    if (!string.IsNullOrWhiteSpace(firstLeg.Symbol))
                        defaultPricePeg = acctSettings != null && acctSettings.TA_PRICE_Peg;
                    myPegUnchanged = acctSettings != null && acctSettings.TA_PRICE_PegUnchanged;

                    if (defaultPricePeg)
                        TurnOFFPricePeg = false;
                }

                if ((updateType & OrderUpdateType.OrderReset) == OrderUpdateType.OrderReset)
                    TurnOFFPricePeg = true;

                if (TurnOFFPricePeg)
                {
                    pricePeg1.PegMode = pricePeg2.PegMode = PricePegMode.None;
                }
                else if (defaultPricePeg)
                {
                    // Defaults start as a Last peg. A long position pegs to Bid, a short to Ask
                    // and an open position to Last; otherwise a sell leg uses Bid, a buy leg Ask,
                    // and any position flag Last. A non-zero account offset switches to Offset
                    // mode on the same source.
                    PricePegMode pegmode = PricePegMode.Last;
                    PricePegOffsetType offsetType = PricePegOffsetType.None;
                    double offsetFromLast = Convert.ToDouble(acctSettings.TA_PRICE_PegOffsetFromLast);
                    bool useBid = false;
                    bool useAsk = false;
                    bool useLast = false;

                    var longPosition = OrderUpdateType.PositionLongShortQuantity | OrderUpdateType.PositionLong;
                    var shortPosition = OrderUpdateType.PositionLongShortQuantity | OrderUpdateType.PositionShort;
                    var openPosition = OrderUpdateType.PositionLongShortQuantity | OrderUpdateType.PositionOpen;

                    // Each mask needs both PositionLongShortQuantity and the direction flag; one
                    // flag alone does not match.
                    if ((updateType & longPosition) == longPosition)
                    {
                        useBid = true;
                    }
                    else if ((updateType & shortPosition) == shortPosition)
                    {
                        useAsk = true;
                    }
                    else if ((updateType & openPosition) == openPosition)
                    {
                        useLast = true;
                    }
                    else
                    {
                        if (firstLeg.IsSell)
                            useBid = true;
                        else if (firstLeg.IsBuy)
                            useAsk = true;
                        else if ((updateType & OrderUpdateType.PositionLongShortQuantity) > 0)
                            useLast = true;
                    }

                    if (useBid)
                    {
                        if (offsetFromLast == 0)
                        {
                            pegmode = PricePegMode.Bid;
                        }
                        else
                        {
                            pegmode = PricePegMode.Offset;
                            offsetType = PricePegOffsetType.Bid;
                            // Only the Bid offset is negated. Example: an account offset of 0.02
                            // gives Bid offset -0.02, while Ask and Last offsets stay +0.02.
                            offsetFromLast = -offsetFromLast;
                        }
                    }
                    else if (useAsk)
                    {
                        if (offsetFromLast == 0)
                        {
                            pegmode = PricePegMode.Ask;
                        }
                        else
                        {
                            pegmode = PricePegMode.Offset;
                            offsetType = PricePegOffsetType.Ask;
                        }
                    }
                    else
                    {
                        if (offsetFromLast == 0)
                        {
                            pegmode = PricePegMode.Last;
                        }
                        else
                        {
                            pegmode = PricePegMode.Offset;
                            offsetType = PricePegOffsetType.Last;
                        }
                    }

                    var isAlreadyPegged = pricePeg1.PegMode != PricePegMode.None;
                    if (MTLogging.Level(10))
                        Trace.WriteLine($"TradeTicketCompactUC.LayoutTicket: " +
                            $"PRICE PEG: PegUnchanged={acctSettings?.TA_PRICE_PegUnchanged}, " +
                            $"OLD PegMode={pricePeg1.PegMode}, NEW PegMode={pegmode}, useBid={useBid}, useAsk={useAsk}, useLast={useLast}, " +
                            $"isAlreadyPegged={isAlreadyPegged}");
                    // A new peg is applied when a source was chosen or nothing is pegged yet; with
                    // no source chosen, an existing peg is left as it is.
                    if (useBid || useAsk || useLast || !isAlreadyPegged)
                    {   // only let this rule for OtherActions get interrupted by new orders

                        // With TA_PRICE_PegUnchanged set, an existing peg is kept and only an
                        // unpegged button takes the defaults. The offset step checks pricePeg1's
                        // mode for both buttons, while the mode step checks each button on its
                        // own.
                        if (!myPegUnchanged || pricePeg1.PegMode == PricePegMode.None)
                        {
                            pricePeg1.PegOffsetType = offsetType;
                            pricePeg1.PegOffsetAmount = offsetFromLast;
                            pricePeg2.PegOffsetType = offsetType;
                            pricePeg2.PegOffsetAmount = offsetFromLast;
                        }
                        if (!myPegUnchanged || pricePeg1.PegMode == PricePegMode.None)
                            pricePeg1.PegMode = pegmode;
                        if (!myPegUnchanged || pricePeg2.PegMode == PricePegMode.None)
                            pricePeg2.PegMode = pegmode;

                    }
                }

                // Setting combo selections here raises their TextChanged handlers. The order-type
                // and TIF handlers stop after writing the leg because InLayoutTicket is set, but
                // the route handler has no such check and repopulates order type, TIF and special
                // instructions itself.
                PopulateAction();
                PopulateOrderType(cmbOrderType);
                PopulateTIF(firstLeg.TIF);
                PopulateRoute();
                PopulateSpInst();

                if (firstLeg != null)
                {
                    // This reduces to: quantity above zero, or blank symbol, or a QuantityReset or
                    // NewOrder update pushes the leg's quantity into numQTY. Otherwise the leg has
                    // a symbol and zero quantity, and the number already typed in numQTY is copied
                    // into the leg, e.g. 100 in the field becomes the leg's quantity.
                    if (!(!(firstLeg.Quantity > 0) && !string.IsNullOrWhiteSpace(firstLeg.Symbol)) || (updateType & (OrderUpdateType.QuantityReset | OrderUpdateType.NewOrder)) != 0)
                    {
                        if (MTLogging.Level(10))
                        {
                            Trace.WriteLine($"TradeTicketCompactUC.LayoutTicket (QTY CHANGING): Symbol={firstLeg.Symbol} numQTY.Value={numQTY.Value}, leg.Quantity={firstLeg.Quantity}");
                        }

                        var isCrypto = TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite;
                                       
                        // Non-crypto quantities go through MTTruncate(0) and are written back to
                        // the leg before display.
                        if (!isCrypto)
                            firstLeg.Quantity = firstLeg.Quantity.MTTruncate(0);
                        numQTY.Value = firstLeg.Quantity;
                    }
                    else
                        // apply any changes in the text field to the order
                        firstLeg.Quantity = Numeric_ValueChanged(numQTY, firstLeg.Quantity);

                    if (MTLogging.Level(10))
                        Trace.WriteLine($"TradeTicketUC.LayoutTicket (SYMBOL CHANGE) BEFORE: txtSymbol.Value={txtSymbol.Value} " +
                            $"txtSymbol.Text={txtSymbol.Text}, leg.Symbol (new Value)={firstLeg.Symbol}");
                    // NoPopup is raised only around this programmatic assignment and cleared
                    // straight after, so a user's own typing still gets lookups.
                    txtSymbol.NoPopup = true;
                    txtSymbol.Value = firstLeg.Symbol;
                    txtSymbol.NoPopup = false;
                    if (MTLogging.Level(10))
                        Trace.WriteLine($"TradeTicketUC.LayoutTicket (SYMBOL CHANGE) AFTER: txtSymbol.Value={txtSymbol.Value} " +
                            $"txtSymbol.Text={txtSymbol.Text}, leg.Symbol (new Value)={firstLeg.Symbol}");

                    OnCurrentQTYChanged();
                }

                UpdateBusinessLogic();
                // Rechecked here because UpdateBusinessLogic may have changed whether numPrice2 or
                // numDisplaySize occupies the shared slot.
                tinyEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;

                pricePeg1.UpdatePegColor();
                pricePeg2.UpdatePegColor();
                PositionSymbolButtons();

                // An unpegged, visible first price field takes focus so the price can be typed at
                // once.
                if (numPrice1.Visible && pricePeg1.PegMode == PricePegMode.None)
                    numPrice1.Select();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                InLayoutTicket = false;
                TradeParent.PauseSettingsCache(false);
            }

        }

        /// <summary>
        /// Routes a peg request to the button that holds that price for the leg's order type. Limit
        /// price: Limit, LOC, LOO and STPPRT use pricePeg1 and StopLimit uses pricePeg2. Stop
        /// price: StopMarket and StopLimit use pricePeg1 and STPPRT uses pricePeg2. Any other type
        /// returns without change. This matches the field layout chosen in UpdateBusinessLogic.
        /// </summary>
        public override void SetPricePeg(TradeTicketBaseUC.PriceType priceType, PricePegMode pegMode, double offsetAmount)
        {
            TradeLeg firstLeg = CurrentOrder?.GetLeg(-1);
            if (firstLeg == null) return;
            PricePegButton actualControl = null;

            switch (priceType)
            {
                case TradeTicketBaseUC.PriceType.Limit:
                    switch (firstLeg.OrderType)
                    {
                        case OrderType.Limit:
                        case OrderType.LOC:
                        case OrderType.LOO:
                            actualControl = pricePeg1;
                            break;
                        case OrderType.StopLimit:
                            actualControl = pricePeg2;
                            break;
                        case OrderType.STPPRT:
                            actualControl = pricePeg1;
                            break;
                        default:
                            return;
                    }
                    break;
                case TradeTicketBaseUC.PriceType.Stop:
                    switch (firstLeg.OrderType)
                    {
                        case OrderType.StopMarket:
                        case OrderType.StopLimit:
                            actualControl = pricePeg1;
                            break;
                        case OrderType.STPPRT:
                            actualControl = pricePeg2;
                            break;
                        default:
                            return;
                    }
                    break;
            }

            SetPricePeg(actualControl, pegMode, offsetAmount);
        }

        /// <summary>
        /// Suspend and resume act on both peg buttons, but UpdatesSuspended reports only
        /// pricePeg1's state.
        /// </summary>
        public override void SuspendUpdates()
        {
            pricePeg1.SuspendPriceUpdates();
            pricePeg2.SuspendPriceUpdates();
        }

        public override void ResumeUpdates()
        {
            pricePeg1.ResumePriceUpdates();
            pricePeg2.ResumePriceUpdates();
        }

        public override bool UpdatesSuspended
        {
            get
            {
                return pricePeg1.PriceUpdatesSuspended;
            }
        }


        /// <summary>
        /// A TradeTicketWindow parent sets TradeTicketMode, which changes the OnResize layout.
        /// Account-settings Changed is subscribed only if nothing is subscribed yet; the account
        /// change handlers are removed and added again so each is attached once; user preferences
        /// are then reloaded.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (TradeParent != null)
            {
                if (TradeParent is TradeTicketWindow)
                    TradeTicketMode = true;
                if (lastSubscribedSettings == null && TradeParent.Account != null && TradeParent.Account.Parent != null)
                {
                    lastSubscribedSettings = TradeParent.Account.Parent;
                    lastSubscribedSettings.Changed -= new EventHandler(AccountSettings_Changed);
                    lastSubscribedSettings.Changed += new EventHandler(AccountSettings_Changed);
                }
                TradeParent.AccountChanging -= new AccountChangedHandler(TradeParent_AccountChanging);
                TradeParent.AccountChanging += new AccountChangedHandler(TradeParent_AccountChanging);
                TradeParent.AccountChanged -= new AccountChangedHandler(TradeParent_AccountChanged);
                TradeParent.AccountChanged += new AccountChangedHandler(TradeParent_AccountChanged);
                LoadUserPreferences();
            }
            PositionSymbolButtons();
        }

        /// <summary>
        /// Detaches from the outgoing account's settings before the switch, so their changes stop
        /// reaching this ticket.
        /// </summary>
        private void TradeParent_AccountChanging(object sender, AccountChangedArgs args)
        {
            if (lastSubscribedSettings != null)
                lastSubscribedSettings.Changed -= new EventHandler(AccountSettings_Changed);
        }


        /// <summary>
        /// An account without a Parent leaves lastSubscribedSettings pointing at the old object,
        /// already detached by TradeParent_AccountChanging. Otherwise the cache is paused and only
        /// resumed inside the posted work, after preferences, mode and formats have been reloaded.
        /// </summary>
        private void TradeParent_AccountChanged(object sender, AccountChangedArgs args)
        {
            if (args.NewAccount == null || args.NewAccount.Parent == null)
                return;

            lastSubscribedSettings = args.NewAccount.Parent;
            lastSubscribedSettings.Changed -= new EventHandler(AccountSettings_Changed);
            lastSubscribedSettings.Changed += new EventHandler(AccountSettings_Changed);

            if (TradeParent != null)
            {
                TradeParent.PauseSettingsCache(true);

                MTParent.UIPost((a) =>
                {
                    LoadUserPreferences();
                    SetActionDisplayMode();
                    UpdateDisplayFormats();
                    TradeParent.PauseSettingsCache(false);
                });
            }
        }
        /// <summary>
        /// Removing and adding again leaves one subscription. The cache pause and resume wrap only
        /// the posting call; the reload itself runs later on the UI thread.
        /// </summary>
        private void AccountSettings_Changed(object sender, EventArgs e)
        {
            lastSubscribedSettings.Changed -= new EventHandler(AccountSettings_Changed);
            lastSubscribedSettings.Changed += new EventHandler(AccountSettings_Changed);
            if (TradeParent != null)
            {
                TradeParent.PauseSettingsCache(true);
                // defer because when it comes in under a lock
                MTParent.UIPost((a) =>
                {
                    LoadUserPreferences();
                    SetActionDisplayMode();
                });
                TradeParent.PauseSettingsCache(false);
            }
        }

        /// <summary>
        /// Initialises the account's price and quantity spins and type preferences when they are
        /// missing, then applies the spins to the numeric fields. CurrentShowActions is reset to 0
        /// first, so a symbol type without preferences means no action filter. For SymbolType.Any
        /// with no matching entry, the first preference entry is used.
        /// </summary>
        private void LoadUserPreferences()
        {
            if (TradeParent == null || TradeParent.Account == null)
                return;
            CurrentShowActions = 0;
            var acctSettings = TradeParent.Account;
            if (acctSettings != null)
            {
                if (acctSettings.TA_PRICE_Spins == null || acctSettings.TA_PRICE_Spins.Count == 0)
                    acctSettings.InitPriceSpins();
                if (acctSettings.TA_QTY_Spins == null || acctSettings.TA_QTY_Spins.Count == 0)
                    acctSettings.InitQTYSpins();

                numPrice1.SetCustomIncrements(acctSettings.TA_PRICE_Spins);
                numPrice2.SetCustomIncrements(acctSettings.TA_PRICE_Spins);

                numQTY.SetCustomIncrements(acctSettings.TA_QTY_Spins);


                if (acctSettings.TA_TypePrefs == null)
                    acctSettings.InitTypePrefs();
                var symbolPref = acctSettings.GetTypePrefs(TabSymbolType);
                if (symbolPref == null && TabSymbolType == SymbolType.Any)
                    symbolPref = acctSettings.TA_TypePrefs.FirstOrDefault();
                if (symbolPref != null)
                {
                    CurrentShowActions = symbolPref.ShowActions;
                    PopulateAction();
                }
            }
        }


        /// <summary>
        /// Rebuilds the action list with only the rows whose values share a bit with Buy|Sell, in
        /// enum order, each coloured yellow for the buy side or red for the sell side. The first
        /// row whose side matches the leg's action is selected; when nothing matches, no row is
        /// selected.
        /// </summary>
        private void PopulateAction()
        {
            OrderAction allowed = (OrderAction.Buy | OrderAction.Sell);
            var control = (cmbAction);
            OrderAction showAction = CurrentOrder.GetLeg(0).Action;
            // The combo lists only BUYSELL actions. An action outside that set is mapped onto its
            // side's plain action, so a buy-side operation selects Buy and a sell-side one
            // selects Sell.
            if ((showAction & allowed) == 0)
            {
                if ((showAction & OrderAction.AllBuys) != 0)
                    showAction = OrderAction.Buy;
                else if ((showAction & OrderAction.AllSells) != 0)
                    showAction = OrderAction.Sell;
            }
            int selIndex = -1;
            control.ClearItems();
            control.RowColors.Clear();
            int itemIndex = 0;
            // Distinct removes repeated values that GetValues returns for enum names sharing one
            // value, so no row is added twice.
            var actions = ((OrderAction[])Enum.GetValues(typeof(OrderAction))).Distinct().ToArray();
            lock (_ttPopulateActionLock)
            {
                foreach (OrderAction action in actions)
                {
                    if ((allowed & action) == 0)
                        continue;

                    switch (action)
                    {
                        case OrderAction.Buy:
                        case OrderAction.Cover:
                            control.AddItem(MTTradeUtil.GetActionDesc(action));
                            control.RowColors.Add(MTThemes.GetColor(Theme_Color.PawnYellow));
                            if (selIndex < 0 && (showAction & (OrderAction.Buy | OrderAction.Cover)) > 0)
                                selIndex = itemIndex;
                            itemIndex++;
                            break;
                        case OrderAction.Sell:
                        case OrderAction.Short:
                            control.AddItem(MTTradeUtil.GetActionDesc(action));
                            control.RowColors.Add(MTThemes.GetColor(Theme_Color.PawnRed));
                            if (selIndex < 0 && (showAction & (OrderAction.Sell | OrderAction.Short)) > 0)
                                selIndex = itemIndex;
                            itemIndex++;
                            break;
                    }
                }
            }
            if (selIndex >= 0 && control.ListCount > 0)
                control.SelectedIndex = selIndex;

            control.ColumnWidth = control.Width;
        }

        /// <summary>
        /// The allowed set comes from the ticket settings, replaced by a per-route set when the
        /// leg's route has one. The type to select is the leg's own type, or for a conditional list
        /// the combo's current text. An empty conditional list defaults to StopMarket when allowed,
        /// else StopLimit, when defaultStop is set, and to Limit otherwise. Conditional lists drop
        /// the Conditional flag.
        /// </summary>
        private void PopulateOrderType(C1.Win.C1List.C1Combo control, bool conditional = false, bool defaultStop = false)
        {
            MTTradeTicketSettings account = this.CurrentTicketSettings;
            if (account == null)
                return;

            OrderType allowedOrderTypes = account.OrderType;
            if (account.RoutingOrderTypes != null)
            {
                TradeLeg firstLeg = CurrentOrder.GetLeg(0);
                if (firstLeg != null && !string.IsNullOrWhiteSpace(firstLeg.Routing))
                {
                    if (account.RoutingOrderTypes.ContainsKey(firstLeg.Routing))
                    {
                        allowedOrderTypes = account.RoutingOrderTypes[firstLeg.Routing];
                    }
                }
            }

            OrderType itemOrderType = OrderType.None;
            if (conditional)
            {
                if (control.ListCount == 0)
                {
                    if (defaultStop)
                    {
                        if ((allowedOrderTypes & OrderType.StopMarket) == OrderType.StopMarket)
                            itemOrderType = OrderType.StopMarket;
                        else
                            itemOrderType = OrderType.StopLimit;
                    }
                    else
                        itemOrderType = OrderType.Limit;
                }
                else
                {
                    object enumValue = EnumUtil.GetStringEnum(typeof(OrderType), control.Text);
                    if (enumValue is OrderType)
                        itemOrderType = (OrderType)enumValue;
                }
            }
            else
                itemOrderType = CurrentOrder.GetLeg(0).OrderType;

            // A disallowed OFS falls back to TStop when the leg's stop is a percent offset and
            // TStop is allowed; in every other case it falls back to TStopDLR.
            if (itemOrderType == OrderType.OFS)
            {
                if ((allowedOrderTypes & itemOrderType) != itemOrderType)
                {
                    if (CurrentOrder.GetLeg(0).StopPriceType == OrderPriceType.OffsetPercent && (allowedOrderTypes & OrderType.TStop) == OrderType.TStop)
                        itemOrderType = OrderType.TStop;
                    else
                        itemOrderType = OrderType.TStopDLR;
                }
            }

            if (conditional)
            {
                allowedOrderTypes &= ~OrderType.Conditional;
            }

            int selIndex = 0;
            control.ClearItems();
            if (itemOrderType == OrderType.None)
                itemOrderType = OrderType.Limit;
            int index = 0;

            var orderTypes = ((OrderType[])Enum.GetValues(typeof(OrderType))).Distinct().ToArray();
            foreach (OrderType orderType in orderTypes)
            {
                // A type is listed only when all of its bits are in the allowed mask, so combined
                // flag values appear only if every part is allowed; None is never listed.
                if (orderType == OrderType.None || (allowedOrderTypes & orderType) != orderType)
                    continue;

                control.AddItem(MTTradeUtil.GetOrderTypeDesc(orderType));

                // If the wanted type is not listed, selIndex stays 0 and the first allowed type is
                // selected, which through cmbOrderType_TextChanged becomes the leg's type.
                if (orderType == itemOrderType)
                    selIndex = index;
                index++;
            }
            if (selIndex >= 0 && control.ListCount > 0)
                control.SelectedIndex = selIndex;
            control.EditorFont = this.Font;
            control.ColumnWidth = control.Width;

            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// The allowed TIFs come from the settings, replaced per route when the leg's route has its
        /// own set. GetClosestTIF turns the requested TIF, by default the leg's own, into an
        /// allowed one, and that result is written to the leg before the list is built. The combo
        /// is hidden when no TIF is allowed.
        /// </summary>
        private void PopulateTIF(OrderTimeInForce value = OrderTimeInForce.None)
        {
            MTTradeTicketSettings account = this.CurrentTicketSettings;
            if (account == null)
                return;
            OrderTimeInForce allowedTif = account.TIF;
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);

            if (account.RoutingTIFs != null)
            {
                if (firstLeg != null && !string.IsNullOrWhiteSpace(firstLeg.Routing))
                {
                    if (account.RoutingTIFs.ContainsKey(firstLeg.Routing))
                    {
                        allowedTif = account.RoutingTIFs[firstLeg.Routing];
                    }
                }
            }

            var control = (cmbTIF);
            if (value == OrderTimeInForce.None)
                value = firstLeg.TIF;
            var tif = MTTradeTicketSettings.GetClosestTIF(allowedTif, value);
            firstLeg.TIF = tif;
            int selIndex = 0;
            control.ClearItems();
            int index = 0;
            var tifs = (OrderTimeInForce[])Enum.GetValues(typeof(OrderTimeInForce));
            foreach (OrderTimeInForce timeInForce in tifs)
            {
                // Unlike order types, a TIF is listed when it shares any bit with the allowed
                // mask.
                if ((allowedTif & timeInForce) == 0)
                    continue;

                control.AddItem(EnumUtil.GetEnumString(timeInForce));

                if (timeInForce == tif)
                    selIndex = index;
                index++;
            }

            if (selIndex >= 0 && control.ListCount > 0)
                control.SelectedIndex = selIndex;
            control.ColumnWidth = control.Width;
            if (index == 0)
            {
                cmbTIF.Hide();
            }
            else
            {
                cmbTIF.Show();
            }
        }
        /// <summary>
        /// The combo is editable when ad-hoc routing is allowed or no route list exists, and a
        /// fixed drop-down otherwise. A route missing from the list keeps its typed text if ad-hoc
        /// routing is allowed and the previous list had more than one row; otherwise the first
        /// route is chosen. The combo hides when at most one route was added, so a single route is
        /// still selected but not shown.
        /// </summary>
        private void PopulateRoute()
        {
            enabledRoutes = null;
            MTTradeTicketSettings account = this.CurrentTicketSettings;
            if (account == null)
                return;

            enabledRoutes = account.RoutingOptions;

            var control = (cmbRoute);
            // Every "+" is removed from the leg's route before it is compared with the list
            // entries.
            string currentRouting = CurrentOrder.GetLeg(0).Routing?.ReplaceAll("+", "");
            int selIndex = -1;
            // Captured before ClearItems, so it reflects the previous fill of the list.
            int ListCount = control.ListCount;
            control.ClearItems();
            if (account.AllowAdHocRouting || account.RoutingOptions == null || account.RoutingOptions.Count == 0)
                control.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownCombo;
            else
                control.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            int index = 0;
            if (account.AllowRouting && enabledRoutes != null)
            {
                foreach (var enabled in enabledRoutes)
                {
                    control.AddItem(enabled);

                    if (enabled == currentRouting)
                        selIndex = index;

                    index++;
                }

                if (selIndex >= 0 && control.ListCount > 0)
                    control.SelectedIndex = selIndex;
                else
                {
                    if (account.AllowAdHocRouting && ListCount > 1)
                        control.Text = currentRouting;
                    else if (control.ListCount > 0)
                        control.SelectedIndex = 0;
                }
                control.ColumnWidth = control.Width;
            }
            // When routing is not allowed no route is added, index stays 0 and the combo is
            // hidden.
            if (index <= 1)
            {
                cmbRoute.Hide();
            }
            else
            {
                cmbRoute.Show();
            }
        }

        /// <summary>
        /// Row 0 is always "-None-", followed by each allowed single instruction and then the pairs
        /// "Work Enter" and "Work Shortable" when both of their bits are allowed. The row matching
        /// the leg's instruction is selected, and no instruction forces row 0. The combo is hidden
        /// when nothing but "-None-" was added.
        /// </summary>
        private void PopulateSpInst()
        {
            MTTradeTicketSettings account = this.CurrentTicketSettings;
            if (account == null)
                return;
            OrderSpInstructions allowedSpInst = account.SpInstructions;
            if (account.RoutingSpInstructions != null)
            {
                TradeLeg firstLeg = CurrentOrder.GetLeg(0);
                if (firstLeg != null && !string.IsNullOrWhiteSpace(firstLeg.Routing))
                {
                    if (account.RoutingSpInstructions.ContainsKey(firstLeg.Routing))
                    {
                        allowedSpInst = account.RoutingSpInstructions[firstLeg.Routing];
                    }
                }
            }

            var control = (cmbSpInst);
            OrderSpInstructions spInst = CurrentOrder.GetLeg(0).SpInstructions;
            int selIndex = 0;
            control.ClearItems();
            control.AddItem("-None-");
            int index = 1;
            var instructions = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
            foreach (OrderSpInstructions instruction in instructions)
            {
                if (instruction == OrderSpInstructions.None || (allowedSpInst & instruction) != instruction)
                    continue;

                control.AddItem(EnumUtil.GetEnumString(instruction));

                if (instruction == spInst)
                    selIndex = index;
                index++;
            }

            if ((allowedSpInst & (OrderSpInstructions.Work | OrderSpInstructions.Enter)) == (OrderSpInstructions.Work | OrderSpInstructions.Enter))
            {
                // Built from the enum names with a space between them; GetSpInstValue splits on
                // that space to rebuild the combined flags.
                control.AddItem($"{OrderSpInstructions.Work} {OrderSpInstructions.Enter}");
                if (spInst == (OrderSpInstructions.Work | OrderSpInstructions.Enter))
                    selIndex = index;
                index++;
            }
            if ((allowedSpInst & (OrderSpInstructions.Work | OrderSpInstructions.Shortable)) == (OrderSpInstructions.Work | OrderSpInstructions.Shortable))
            {
                control.AddItem($"{OrderSpInstructions.Work} {OrderSpInstructions.Shortable}");
                if (spInst == (OrderSpInstructions.Work | OrderSpInstructions.Shortable))
                    selIndex = index;
            }

            if (spInst == OrderSpInstructions.None)
                selIndex = 0;

            if (selIndex >= 0 && control.ListCount > 0)
                control.SelectedIndex = selIndex;
            control.ColumnWidth = control.Width;
            if (index <= 1)
            {
                cmbSpInst.Hide();
            }
            else
            {
                cmbSpInst.Show();
            }
        }

        /// <summary>
        /// Decides, from the leg's order type, which price fields, pegs, TIF and
        /// special-instruction controls are active, and loads the price fields from the leg. Then
        /// it sets numPrice2's entry modes and value range, writes the labels, and sets a disabled
        /// peg button's mode to None.
        /// </summary>
        private void UpdateBusinessLogic()
        {
            try
            {
                var leg = CurrentOrder.GetLeg(0);
                if (leg == null)
                    return;

                bool showTIF = true;
                bool showSpInst = true;
                bool showPrice1 = false;
                bool showPrice2 = false;
                bool showPeg1 = false;
                bool showPeg2 = false;
                OrderPriceType showPrice2Type = OrderPriceType.None;
                // With no ticket settings the trailing-limit basis defaults to point offsets.
                OrderPriceType stopLimitBasis = CurrentTicketSettings?.TStopLimitBasis ?? OrderPriceType.OffsetPoints;
                string price1Desc = "";
                string price2Desc = "";

                switch (leg.OrderType)
                {
                    case OrderType.None:
                        break;
                    case OrderType.MKTCLS:
                        showTIF = false;
                        showSpInst = false;
                        break;
                    case OrderType.Limit:
                        showPrice1 = true;
                        showPeg1 = true;
                        price1Desc = "LMT";
                        numPrice1.Value = leg.LimitPrice;
                        break;
                    case OrderType.StopMarket:
                        showSpInst = false;
                        showPrice1 = true;
                        showPeg1 = true;
                        price1Desc = "STP";
                        // A stop market order with no stop takes its stop from the limit, e.g.
                        // limit 25 and stop 0 gives stop 25.
                        if (leg.StopPrice == 0)
                            leg.StopPrice = leg.LimitPrice;
                        numPrice1.Value = leg.StopPrice;
                        break;
                    case OrderType.StopLimit:
                    case OrderType.STPPRT:
                        showSpInst = false;
                        showPrice1 = true;
                        showPeg1 = true;
                        price1Desc = leg.OrderType == OrderType.STPPRT ? "HI" : "STP";
                        showPrice2 = true;
                        showPeg2 = true;
                        price2Desc = leg.OrderType == OrderType.STPPRT ? "LOW" : "LMT";
                        // Whichever of stop and limit is zero is copied from the other, e.g. stop
                        // 0 with limit 10 gives stop 10. STPPRT shows the limit as HI in the first
                        // field and the stop as LOW in the second; StopLimit shows stop first and
                        // limit second.
                        if (leg.StopPrice == 0)
                            leg.StopPrice = leg.LimitPrice;
                        else if (leg.LimitPrice == 0)
                            leg.LimitPrice = leg.StopPrice;
                        if (leg.OrderType == OrderType.STPPRT)
                        {
                            numPrice1.Value = leg.LimitPrice;
                            numPrice2.Value = leg.StopPrice;
                        }
                        else
                        {
                            numPrice1.Value = leg.StopPrice;
                            numPrice2.Value = leg.LimitPrice;
                        }
                        break;
                    case OrderType.MTL:
                    case OrderType.TStopDLR:
                    case OrderType.TStop:
                    case OrderType.MKTPRT:
                        showPrice1 = true;
                        showPeg1 = false;
                        price1Desc = "OFS";
                        numPrice1.Value = leg.StopPrice;
                        showSpInst = false;
                        break;
                    case OrderType.OFS:
                        showPrice1 = true;
                        showPeg1 = false;
                        price1Desc = "OFS";
                        numPrice1.Value = leg.StopPrice;
                        showSpInst = false;
                        showPrice2 = true;
                        showPeg2 = false;
                        price2Desc = "L.os";
                        // The limit offset type is masked by the allowed basis. If nothing is
                        // left, the field shows 0 and percent mode is chosen when the basis allows
                        // it, points otherwise. Percent values are held in the leg at 100 times
                        // the shown number, so a leg value of 150 displays as 1.5.
                        showPrice2Type = leg.LimitPriceType & stopLimitBasis;
                        switch (showPrice2Type)
                        {
                            case OrderPriceType.None:
                                numPrice2.Value = 0;
                                if ((stopLimitBasis & OrderPriceType.OffsetPercent) != 0)
                                    showPrice2Type = OrderPriceType.OffsetPercent;
                                else
                                    showPrice2Type = OrderPriceType.OffsetPoints;
                                break;
                            case OrderPriceType.OffsetPercent:
                                numPrice2.Value = leg.LimitPrice / 100;
                                break;
                            case OrderPriceType.OffsetPoints:
                                numPrice2.Value = leg.LimitPrice;
                                break;
                            case OrderPriceType.Price:
                                numPrice2.Value = leg.LimitPrice;
                                break;
                        }
                        break;
                    case OrderType.MOC:
                    case OrderType.MOO:
                        showTIF = false;
                        showSpInst = false;
                        break;
                    case OrderType.LOC:
                    case OrderType.LOO:
                        showPrice1 = true;
                        showPeg1 = true;
                        price1Desc = "LMT";
                        showTIF = false;
                        showSpInst = false;
                        break;
                    case OrderType.Market:
                        break;
                    case OrderType.MKTLMT:
                        break;
                    case OrderType.REL:
                        break;
                    default:
                        break;
                }

                // Runs after the type is settled because the display-size field only applies to
                // Limit orders.
                UpdateDisplaySize();

                // Offset and percent entry-mode switching is only offered while an OFS limit
                // offset is on screen, and only for the modes the basis allows.
                if (showPrice2Type == OrderPriceType.None)
                {
                    numPrice2.AllowEntryModeOffsetChange = numPrice2.AllowEntryModePercentChange = false;
                }
                else
                {
                    numPrice2.AllowEntryModeOffsetChange = (stopLimitBasis & OrderPriceType.OffsetPoints) != 0;
                    numPrice2.AllowEntryModePercentChange = (stopLimitBasis & OrderPriceType.OffsetPercent) != 0;
                }
                switch (showPrice2Type)
                {
                    case OrderPriceType.None:
                        numPrice2.SetEntryModeOffset(false);
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.MinValue = 0;
                        numPrice2.MaxValue = 99999999;
                        break;
                    case OrderPriceType.OffsetPercent:
                        numPrice2.SetEntryModeOffset(false);
                        numPrice2.SetEntryModePercent(true);
                        // Percent offsets are limited to -200..200, point offsets and prices to
                        // ±99999999, and plain prices to 0..99999999.
                        numPrice2.MinValue = -200;
                        numPrice2.MaxValue = 200;
                        break;
                    case OrderPriceType.OffsetPoints:
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.SetEntryModeOffset(true);
                        numPrice2.MinValue = -99999999;
                        numPrice2.MaxValue = 99999999;
                        break;
                    case OrderPriceType.Price:
                        numPrice2.SetEntryModePercent(false);
                        numPrice2.SetEntryModeOffset(true);
                        numPrice2.MinValue = -99999999;
                        numPrice2.MaxValue = 99999999;
                        break;
                }
                if (showPrice1)
                    tinyPrice1.Text = price1Desc;
                if (showPrice2)
                    tinyPrice2.Text = price2Desc;
                tinyPrice1.Visible = numPrice1.Visible = showPrice1;
                // The numPrice2Visible setter also sets numPrice2.Visible, keeping the field and
                // its tracked value in step.
                tinyPrice2.Visible = numPrice2Visible = showPrice2;

                tinyEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;

                pricePeg1.Enabled = showPeg1;
                pricePeg2.Enabled = showPeg2;

                // A disabled peg button is reset so a field it no longer controls does not keep
                // following the quote.
                if (!pricePeg1.Enabled)
                    pricePeg1.PegMode = PricePegMode.None;
                if (!pricePeg2.Enabled)
                    pricePeg2.PegMode = PricePegMode.None;
                // Enabled is only changed when the combo has rows; an empty combo keeps its
                // previous state.
                if (cmbSpInst.ListCount > 0)
                {
                    cmbSpInst.Enabled = showSpInst;
                }
                if (cmbTIF.ListCount > 0)
                {
                    cmbTIF.Enabled = showTIF;
                }
            }
            finally
            {
                if (!busLogicCalled)
                {
                    busLogicCalled = true;
                }
            }
        }

        /// <summary>
        /// Stores the leg's limit and stop under its current order type just before the type
        /// changes; it is skipped during LayoutTicket so a programmatic fill does not overwrite the
        /// remembered values.
        /// </summary>
        private void RecordOldOrderValues()
        {
            if (InLayoutTicket)
                return;
            TradeLeg leg = CurrentOrder.GetLeg(0);
            if (leg == null) return;
            oldOrderValues[leg.OrderType] = new Tuple<decimal, decimal>(leg.LimitPrice, leg.StopPrice);
        }

        /// <summary>
        /// Fills prices after an order-type change. It starts from the values remembered for the
        /// new type and uses the parent's last price, or the symbol data's Last when that is 0, as
        /// the market. When a field already holds a price, a new default replaces it only in append
        /// mode.
        /// </summary>
        private void UpdatePriceDefaults(OrderType oldOrderType, OrderUpdateType updateType)
        {
            var firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null) return;

            Tuple<decimal, decimal> oldValues = null;
            decimal newLimit = 0;
            decimal newStop = 0;
            if (oldOrderValues.TryGetValue(firstLeg.OrderType, out oldValues))
            {
                newLimit = oldValues.Item1;
                newStop = oldValues.Item2;
            }

            decimal currentMarket = 0;
            if (TradeParent != null)
                currentMarket = (decimal)TradeParent.QuoteLast;
            if (currentMarket == 0 && !string.IsNullOrWhiteSpace(firstLeg.Symbol))
            {
                currentMarket = (decimal)(SData.Current.FindSymbolItem(firstLeg.Symbol, true)?.Last ?? 0);
            }

            if (firstLeg.OrderType != oldOrderType)
            {
                // MKTPRT switches the first field to whole-number steps and the integer format;
                // TStop uses the ticket's trailing percent step, and the integer format when that
                // step is 1; leaving either type puts back the price format and the account spins.
                if (firstLeg.OrderType == OrderType.MKTPRT)
                {
                    numPrice1.SetCustomIncrement(1);
                    numPrice1.CustomFormat = MTSettings.IntegerFormat;
                }
                else if (firstLeg.OrderType == OrderType.TStop)
                {
                    var ticketSettings = CurrentTicketSettings;
                    if (ticketSettings != null)
                    {
                        numPrice1.SetCustomIncrement(ticketSettings.TrailingParamPercentInc);
                        if (ticketSettings.TrailingParamPercentInc == 1)
                            numPrice1.CustomFormat = MTSettings.IntegerFormat;
                    }
                }
                else if ((oldOrderType == OrderType.MKTPRT || oldOrderType == OrderType.TStop) && firstLeg.OrderType != oldOrderType)
                {
                    numPrice1.CustomFormat = priceFormat;
                    if (TradeParent != null && TradeParent.Account != null)
                        numPrice1.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
                }
            }

            var setPriceType = OrderPriceType.None;

            // Append mode holds when the update type has none of QuantityReset, PositionOpen or
            // PositionLongShortQuantity; cmbOrderType_TextChanged passes 0, so a user's type
            // change is always in append mode.
            bool _appendMode = (updateType & (OrderUpdateType.QuantityReset | OrderUpdateType.PositionOpen | OrderUpdateType.PositionLongShortQuantity)) == 0;
            switch (firstLeg.OrderType)
            {
                case OrderType.Limit:
                case OrderType.LOC:
                case OrderType.LOO:
                    // With no remembered limit, coming from a type outside the Limit/LOC/LOO
                    // family takes the market price, e.g. Market to Limit with last 12.34 sets the
                    // limit to 12.34. Moving inside the family keeps the current limit.
                    if (newLimit == 0)
                    {
                        switch (oldOrderType)
                        {
                            case OrderType.Limit:
                            case OrderType.LOC:
                            case OrderType.LOO:
                                break;
                            default:
                                newLimit = currentMarket;
                                break;
                        }
                    }
                    if (newLimit != 0 && (firstLeg.LimitPrice == 0 || _appendMode))
                    {
                        firstLeg.LimitPrice = newLimit;
                        numPrice1.Value = firstLeg.LimitPrice;
                    }
                    break;
                case OrderType.StopMarket:
                    if (newStop == 0)
                    {
                        switch (oldOrderType)
                        {
                            case OrderType.StopMarket:
                            case OrderType.StopLimit:
                            case OrderType.STPPRT:
                                break;
                            default:
                                // A stop market order coming from a non-stop type takes its stop
                                // from the account's bracket low default for the market price and
                                // tick size.
                                newStop = TradeParent.Account.GetBracketDefaultLow(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                                break;
                        }
                    }
                    if (newStop != 0 && (firstLeg.StopPrice == 0 || _appendMode))
                    {
                        firstLeg.StopPrice = newStop;
                        numPrice1.Value = firstLeg.StopPrice;
                    }
                    break;
                case OrderType.StopLimit:
                    if (newStop == 0)
                    {
                        if (oldOrderType != OrderType.StopMarket && oldOrderType != OrderType.StopLimit && oldOrderType != OrderType.STPPRT)
                        {
                            newStop = TradeParent.Account.GetBracketDefaultLow(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                        }
                    }
                    // For STPLMT the limit follows the stop, so both start equal. This only
                    // happens when no limit is remembered and the leg's limit is zero or append
                    // mode is on.
                    if (newLimit == 0 && (firstLeg.LimitPrice == 0 || _appendMode))
                        newLimit = newStop;
                    if (newStop != 0 && (firstLeg.StopPrice == 0 || _appendMode))
                    {
                        firstLeg.StopPrice = newStop;
                        numPrice1.Value = firstLeg.StopPrice;
                    }
                    if (newLimit != 0 && (firstLeg.LimitPrice == 0 || _appendMode))
                    {
                        firstLeg.LimitPrice = newLimit;
                        numPrice2.Value = firstLeg.LimitPrice;
                    }
                    break;
                // With nothing remembered, STPPRT takes its stop from the bracket low default and
                // its limit from the bracket high default, whatever the previous type was.
                case OrderType.STPPRT:
                    if (newStop == 0)
                        newStop = TradeParent.Account.GetBracketDefaultLow(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                    if (newLimit == 0)
                        newLimit = TradeParent.Account.GetBracketDefaultHigh(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                    if (newLimit != 0 && (firstLeg.LimitPrice == 0 || _appendMode))
                    {
                        firstLeg.LimitPrice = newLimit;
                        numPrice1.Value = firstLeg.LimitPrice;
                    }
                    if (newStop != 0 && (firstLeg.StopPrice == 0 || _appendMode))
                    {
                        firstLeg.StopPrice = newStop;
                        numPrice2.Value = firstLeg.StopPrice;
                    }
                    break;
                case OrderType.MTL:
                case OrderType.TStopDLR:
                case OrderType.TStop:
                case OrderType.MKTPRT:
                    // These types always start with a stop of 1 and ignore any remembered value.
                    newStop = 1;
                    firstLeg.StopPrice = newStop;
                    numPrice1.Value = firstLeg.StopPrice;
                    break;
                case OrderType.OFS:
                    // The default OFS offset is the distance from the market to the bracket
                    // default: high minus market for a buy, market minus low for a sell. Example:
                    // market 100 and bracket high 101 give 1 for a buy. If the distance, the
                    // bracket value or the market is 0, the offset becomes 1.
                    if (newStop == 0)
                    {
                        decimal adjustedNewStop;
                        if (firstLeg.IsBuy)
                        {
                            adjustedNewStop = TradeParent.Account.GetBracketDefaultHigh(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                            newStop = adjustedNewStop - currentMarket;
                        }
                        else
                        {
                            adjustedNewStop = TradeParent.Account.GetBracketDefaultLow(null, firstLeg.Symbol, currentMarket, CurrentMinTickSize);
                            newStop = currentMarket - adjustedNewStop;
                        }
                        if (newStop == 0 || adjustedNewStop == 0 || currentMarket == 0)
                            newStop = 1;
                    }
                    if (newStop != 0 && (firstLeg.StopPrice == 0 || _appendMode))
                    {
                        firstLeg.StopPrice = newStop;
                        numPrice1.Value = firstLeg.StopPrice;
                    }
                    // A leg with no limit offset type gets a zero offset in percent when the basis
                    // allows percent, otherwise in points; an existing type is shown in the field
                    // as it is, with percent divided by 100.
                    if (firstLeg.LimitPriceType == OrderPriceType.None)
                    {
                        numPrice2.Value = 0;
                        firstLeg.LimitPrice = 0;
                        var stopLimitBasis = CurrentTicketSettings.TStopLimitBasis;
                        if ((stopLimitBasis & OrderPriceType.OffsetPercent) != 0)
                            firstLeg.LimitPriceType = OrderPriceType.OffsetPercent;
                        else
                            firstLeg.LimitPriceType = OrderPriceType.OffsetPoints;
                        setPriceType = firstLeg.LimitPriceType;
                    }
                    else
                    {
                        switch (firstLeg.LimitPriceType)
                        {
                            case OrderPriceType.OffsetPercent:
                                numPrice2.Value = firstLeg.LimitPrice / 100;
                                break;
                            case OrderPriceType.OffsetPoints:
                                numPrice2.Value = firstLeg.LimitPrice;
                                break;
                            case OrderPriceType.Price:
                                numPrice2.Value = firstLeg.LimitPrice;
                                break;
                        }
                        setPriceType = firstLeg.LimitPriceType;
                    }
                    break;
                default:
                    break;
            }

            // This only adjusts the entry mode for the basis just chosen. Offset turns offset mode
            // off, and Price leaves the modes as they are. LimitPriceType is then overwritten with
            // setPriceType, which stays None for every type except OFS.
            switch (setPriceType)
            {
                case OrderPriceType.None:
                    numPrice2.SetEntryModePercent(false);
                    numPrice2.SetEntryModeOffset(false);
                    break;
                case OrderPriceType.OffsetPercent:
                    numPrice2.SetEntryModePercent(true);
                    break;
                case OrderPriceType.OffsetPoints:
                    numPrice2.SetEntryModeOffset(false);
                    break;
                case OrderPriceType.Price:
                    break;
                default:
                    break;
            }
            firstLeg.LimitPriceType = setPriceType;
        }

        /// <summary>
        /// The display-size field shows only when the ticket allows it, the order is a Limit, and
        /// the ticket settings allow it for this leg. Crypto parents use the account price spins as
        /// steps; all others use the default display-size steps. The estimate is recalculated when
        /// its visibility no longer matches EstimateShouldShow.
        /// </summary>
        public override void UpdateDisplaySize()
        {
            MTTradeTicketSettings account = this.CurrentTicketSettings;
            if (account == null)
                return;

            IOrderLeg firstLeg = CurrentOrder.GetLeg(0);

            bool showDisplaySize = this.ShowDisplaySize && firstLeg.OrderType == OrderType.Limit && account.ShowDisplaySize(firstLeg);
            tinyDisp.Visible = numDisplaySize.Visible = showDisplaySize;
            if (showDisplaySize)
                tinyDisp.Text = "Dsp";
            numDisplaySize.Value = firstLeg.DisplaySize ?? 0;
            if (showDisplaySize)
            {
                if (TradeParent.IsCryptoCurrency)
                    numDisplaySize.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
                else
                    numDisplaySize.SetCustomIncrements(defDisplaySizeInc);
            }
            else
                numDisplaySize.Value = 0;
            if (labOrderEstimate.Visible != EstimateShouldShow)
                UpdateEstimate();
        }

        /// <summary>
        /// Commits any text still being typed in the focused numeric field, records the old prices,
        /// and writes the new type parsed from the combo text into the leg. During LayoutTicket it
        /// stops there. Otherwise it reruns the business logic, applies price defaults when the
        /// type really changed, and recalculates the estimate. Exceptions are logged.
        /// </summary>
        private void cmbOrderType_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cmbOrderType.Text))
                    return;

                (ActiveControl as MTNumericEdit)?.AcceptChange();
                var leg = CurrentOrder.GetLeg(0);
                if (leg == null) return;
                RecordOldOrderValues();
                var oldOrderType = leg.OrderType;
                // The combo text must name an OrderType; GetStringEnum's result is cast, and a
                // failed cast throws and is logged by the catch below.
                leg.OrderType = (OrderType)EnumUtil.GetStringEnum(typeof(OrderType), cmbOrderType.Text);
                if (InLayoutTicket)
                    return;
                UpdateBusinessLogic();


                if (oldOrderType != leg.OrderType)
                    UpdatePriceDefaults(oldOrderType, 0);

                UpdatePricePegs(leg);

                UpdateEstimate();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Parses the control's Text rather than its Value, so the number typed so far is used.
        /// With the default number style, "1,000" parses as 1000; text that does not parse returns
        /// defaultValue.
        /// </summary>
        private decimal Numeric_ValueChanged(C1NumericEdit control, decimal defaultValue)
        {
            decimal result = defaultValue;
            try
            {
                if (decimal.TryParse(control.Text, out result))
                    return result;
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// The leg is written and OnCurrentQTYChanged raised only when the parsed quantity differs;
        /// the estimate is recalculated on every change.
        /// </summary>
        private void numQTY_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null) return;
            decimal newQty = Numeric_ValueChanged(numQTY, firstLeg.Quantity);
            if (newQty != firstLeg.Quantity)
            {
                firstLeg.Quantity = newQty;
                OnCurrentQTYChanged();
            }
            UpdateEstimate();
        }

        /// <summary>
        /// Sets the base quantity first, then writes numQTY only when its value differs, so an
        /// equal value raises no extra ValueChanged; non-crypto values go through MTTruncate(0)
        /// before display.
        /// </summary>
        public override decimal CurrentQTY
        {
            get { return base.CurrentQTY; }
            set
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine($"TradeTicketCompactUC.CurrentQTY.Set - CurrentQTY={CurrentQTY}, value={value} on {MTParent?.SafeText}");
                base.CurrentQTY = value;
                if (numQTY.GetValue(0) != value)
                {
                    var isCrypto = TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite;
                    if (!isCrypto)
                        value = value.MTTruncate(0);
                    numQTY.Value = value;
                }
            }
        }

        /// <summary>
        /// For stocks and options the display size is rounded to the nearest 10, with halves going
        /// to the even multiple: 44 gives 40, 45 gives 40, 55 gives 60, and 3 gives 0, which is
        /// raised to 10 because the input was not zero. Other symbol types keep the typed value.
        /// The rounded value is written back only when it differs.
        /// </summary>
        private void numDisplaySize_ValueChanged(object sender, EventArgs e)
        {
            if (InDisplaySizeUpdate)
                return;
            InDisplaySizeUpdate = true;
            try
            {
                TradeLeg firstLeg = CurrentOrder.GetLeg(0);
                if (firstLeg == null) return;
                decimal newVal = Numeric_ValueChanged(numDisplaySize, firstLeg.DisplaySize ?? 0);
                decimal adjVal = newVal;

                var symbolType = MTSymbolContract.GetSymbolType(firstLeg.Symbol);

                switch (symbolType)
                {
                    case SymbolType.Stock:
                    case SymbolType.Option:
                        adjVal = (int)Math.Round((double)newVal / 10, 0) * 10;
                        if (newVal != 0 && adjVal == 0)
                            adjVal = 10;
                        break;
                }
                firstLeg.DisplaySize = adjVal;
                if (newVal != adjVal)
                    numDisplaySize.Value = adjVal;
            }
            finally
            {
                InDisplaySizeUpdate = false;
            }

        }

        /// <summary>
        /// Writes the first field into the leg using the same mapping UpdateBusinessLogic used to
        /// fill it: the limit for Limit, LOC, LOO and STPPRT, the stop for the stop, trailing and
        /// offset types.
        /// </summary>
        private void numPrice1_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null)
                return;
            MTNumericEdit control = sender as MTNumericEdit;
            switch (firstLeg.OrderType)
            {
                case OrderType.Limit:
                case OrderType.LOC:
                case OrderType.LOO:
                case OrderType.STPPRT:
                    firstLeg.LimitPrice = Numeric_ValueChanged(control, firstLeg.LimitPrice);
                    break;
                case OrderType.StopMarket:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.StopLimit:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.MTL:
                case OrderType.TStopDLR:
                case OrderType.TStop:
                case OrderType.MKTPRT:
                case OrderType.OFS:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
            }
            UpdateEstimate();
        }

        /// <summary>
        /// StopLimit writes the limit, STPPRT the stop, and OFS the limit offset with its type
        /// taken from the entry mode. In percent mode the leg holds 100 times the shown value, so
        /// 0.5 in the field stores 50.
        /// </summary>
        private void numPrice2_ValueChanged(object sender, EventArgs e)
        {
            TradeLeg firstLeg = CurrentOrder.GetLeg(0);
            if (firstLeg == null)
                return;
            MTNumericEdit control = sender as MTNumericEdit;
            switch (firstLeg.OrderType)
            {
                case OrderType.StopLimit:
                    firstLeg.LimitPrice = Numeric_ValueChanged(control, firstLeg.LimitPrice);
                    break;
                case OrderType.STPPRT:
                    firstLeg.StopPrice = Numeric_ValueChanged(control, firstLeg.StopPrice);
                    break;
                case OrderType.OFS:
                    if (control.EntryModePercent)
                    {
                        firstLeg.LimitPrice = 100 * control.GetValue(firstLeg.LimitPrice / 100);
                        firstLeg.LimitPriceType = OrderPriceType.OffsetPercent;
                    }
                    else
                    {
                        firstLeg.LimitPrice = control.GetValue(firstLeg.LimitPrice);
                        firstLeg.LimitPriceType = OrderPriceType.OffsetPoints;
                    }
                    break;
            }
        }

        /// <summary>
        /// Percent mode uses the default percent spins, offset mode the default price spins, and
        /// plain mode the account's price spins.
        /// </summary>
        private void numPrice2_EntryModeChanged(object sender, EventArgs e)
        {
            MTNumericEdit control = numPrice2;
            if (control.EntryModePercent)
                control.SetCustomIncrements(MTSettings.DEFAULT_PERCENT_Spins);
            else if (control.EntryModeOffset)
                control.SetCustomIncrements(MTSettings.DEFAULT_PRICE_Spins);
            else if (TradeParent != null && TradeParent.Account != null)
                control.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
        }

        /// <summary>
        /// Takes the market price from the parent, or from the symbol data when there is no parent,
        /// builds the estimate text for the whole order and shows it when EstimateShouldShow
        /// allows. Exceptions are shown to the user.
        /// </summary>
        private void UpdateEstimate()
        {
            try
            {
                decimal currentMarket = 0;
                if (TradeParent == null)
                {
                    var symbol = CurrentOrder.GetLeg(-1)?.Symbol;
                    if (!string.IsNullOrWhiteSpace(symbol))
                    {
                        var symbolData = SData.Current.FindSymbolItem(symbol, true);
                        if (symbolData != null)
                            currentMarket = Convert.ToDecimal(symbolData.Last);
                    }
                }
                else
                    currentMarket = Convert.ToDecimal(TradeParent.QuoteLast);

                strOrderEstimate = TradeUtil.GetOrderEstimateString(CurrentOrder, currentMarket, IsCrypto);

                labOrderEstimate.Text = strOrderEstimate;
                // The assignment sets both labels' visibility and then tests the same value.
                if (tinyEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow)
                {
                    if (labEstShowFirstTime)
                    {
                        labEstShowFirstTime = false;
                        tinyEstimateLab.Text = "Est";
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        /// <summary>
        /// The estimate occupies the same second-row slot as numPrice2 and numDisplaySize, so it
        /// shows only when neither is shown and there is text to display.
        /// </summary>
        private bool EstimateShouldShow
        {
            get
            {
                return !numPrice2Visible && !numDisplaySize.Visible && !string.IsNullOrWhiteSpace(strOrderEstimate);
            }
        }



        /// <summary>
        /// Ignored in button mode, where the buttons' tags set the action. Otherwise the parsed
        /// action is written into the leg and the editor text is coloured yellow for buys, red for
        /// sells and black for anything else.
        /// </summary>
        private void cmbAction_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cmbAction.Text) || UseActionButtons)
                    return;

                var leg = CurrentOrder.GetLeg(0);
                if (leg == null)
                    return;

                leg.Action = (OrderAction)EnumUtil.GetStringEnum(typeof(OrderAction), cmbAction.Text);
                if (leg.IsBuy)
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.PawnYellow);
                else if (leg.IsSell)
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.PawnRed);
                else
                    cmbAction.EditorForeColor = MTThemes.GetColor(Theme_Color.Black);

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Each row's colour comes from parsing its own text back into an OrderAction and testing
        /// it against the buy and sell groups.
        /// </summary>
        private void cmbAction_FetchRowStyle(object sender, FetchRowStyleEventArgs e)
        {
            OrderAction thisAction = (OrderAction)EnumUtil.GetStringEnum(typeof(OrderAction), cmbAction.GetItemText(e.Row, 0));
            if ((thisAction & OrderAction.AllBuys) > 0)
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.PawnYellow);
            else if ((thisAction & OrderAction.AllSells) > 0)
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.PawnRed);
            else
                e.CellStyle.ForeColor = MTThemes.GetColor(Theme_Color.Black);
        }

        /// <summary>
        /// The leg's TIF is written even during LayoutTicket; only the commit of pending numeric
        /// text and the business-logic update are skipped then.
        /// </summary>
        private void cmbTIF_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(cmbTIF.Text))
                return;

            CurrentOrder.GetLeg(0).TIF = (OrderTimeInForce)EnumUtil.GetStringEnum(typeof(OrderTimeInForce), cmbTIF.Text);
            if (InLayoutTicket)
                return;
            (ActiveControl as MTNumericEdit)?.AcceptChange();
            UpdateBusinessLogic();
        }

        /// <summary>
        /// A separator row cannot be selected: the change is cancelled, and the posted step moves
        /// one row further in the same direction once the cancel has finished.
        /// </summary>
        private void CmbRoute_SelectionChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (cmbRoute.WillChangeToText == "----")
            {
                e.Cancel = true;
                var targetIndex = cmbRoute.WillChangeToIndex;
                
                MTParent.UIPost((a) =>
                {
                    if (MTParent != null && !MTParent.IsClosed)
                    {
                        _updateRouteSkipSeparator(targetIndex);
                    }
                }, null, MTErrorObj.Actions.ShowToUser);
            }
        }

        /// <summary>
        /// The target must be an inner row (1 to Count-2) so that one step either way stays inside
        /// the list. Example: routes [A, ----, B] with A current (0) and target 1 moves to 2,
        /// selecting B. If the next row is also a separator, nothing changes.
        /// </summary>
        private void _updateRouteSkipSeparator(int targetIndex)
        { 
            // Skip the seperator line to the next index

            if (!(enabledRoutes != null && targetIndex >= 1 && targetIndex <= enabledRoutes.Count - 2)) // Can't be the first one if we're calling _updateRouteSkipSeparator
                return;

            string currentValue = cmbRoute.Text;
            if (string.IsNullOrWhiteSpace(currentValue))
                return;

            int currIndex = enabledRoutes.IndexOf(currentValue);

            if (currIndex < 0)
                return;

            // Determine if going thru forward or backward increment
            if      (targetIndex < currIndex)  targetIndex--;
            else if (targetIndex > currIndex)  targetIndex++;
            else // We shouldn't get here... 
                return;

            if (enabledRoutes[targetIndex] == "----")  // Second try, give up
                return;
            cmbRoute.Text = enabledRoutes[targetIndex];
        }


        /// <summary>
        /// Skipped while a move to a separator is pending. The route is written into the leg, then
        /// the order-type, TIF and special-instruction lists are rebuilt because their allowed sets
        /// may depend on the route; unlike the other combo handlers it also runs during
        /// LayoutTicket.
        /// </summary>
        private void cmbRoute_TextChanged(object sender, EventArgs e)
        {
            if (cmbRoute.WillChangeToText == "----")
            {
                return;
            }

            (ActiveControl as MTNumericEdit)?.AcceptChange();
            var leg = CurrentOrder.GetLeg(0);
            if (leg == null)
                return;
            leg.Routing = cmbRoute.Text;

            UpdateDisplaySize();
            tinyEstimateLab.Visible = labOrderEstimate.Visible = EstimateShouldShow;
            PopulateOrderType(cmbOrderType);
            PopulateTIF();
            PopulateSpInst();
        }

        /// <summary>
        /// Reverses the texts PopulateSpInst builds: "-None-" or blank gives None, "Work Enter"
        /// gives Work|Enter, and a single name parses directly. A parse failure is logged and None
        /// is returned.
        /// </summary>
        private OrderSpInstructions GetSpInstValue(string value)
        {
            OrderSpInstructions newInst = OrderSpInstructions.None;
            try
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (value == "-None-")
                        newInst = OrderSpInstructions.None;
                    else if (value.Contains(' '))
                    {
                        string[] words = value.Split(' ');
                        newInst = (OrderSpInstructions)((OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), words[0]) |
                                                            (OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), words[1]));
                    }
                    else
                        newInst = (OrderSpInstructions)EnumUtil.GetStringEnum(typeof(OrderSpInstructions), value);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            return newInst;
        }

        /// <summary>
        /// Choosing "-None-" clears the leg's backing field to null instead of storing the None
        /// value; any other choice goes through the SpInstructions property.
        /// </summary>
        private void cmbSpInst_TextChanged(object sender, EventArgs e)
        {
            IOrderLeg firstLeg = null;
            try
            {
                firstLeg = CurrentOrder.GetLeg(0);
                if (firstLeg == null)
                    return;
                OrderSpInstructions spInst = GetSpInstValue(cmbSpInst.Text);
                if (spInst == OrderSpInstructions.None)
                    ((TradeLeg)firstLeg)._spInstructions = null;
                else
                    firstLeg.SpInstructions = spInst;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Enter accepts the symbol at once and suppresses the key, so the box, which accepts
        /// returns, does not take it as input.
        /// </summary>
        private void txtSymbol_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                AcceptSymbolChange();
            }
        }

        /// <summary>
        /// Lower-case ASCII letters are turned into upper case as they are typed.
        /// </summary>
        private void txtSymbol_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= 'a' && e.KeyChar <= 'z')
            {
                e.KeyChar = e.KeyChar.ToString().ToUpperInvariant()[0];
            }
        }

        private void txtSymbol_ValueChanged(object sender, EventArgs e)
        {
            AcceptSymbolChange();
        }

        /// <summary>
        /// Refreshes the locate-reserve indicator for the current symbol and account with
        /// notifications paused, decides whether the locate and halted indicators show, and shrinks
        /// the symbol box so the indicators fit inside cmbOrderType's right edge plus 2. Example:
        /// with that edge at 110 and the box at 1, the width is 111; with both 16-pixel indicators
        /// shown it becomes 111 - 17 - 17 = 77.
        /// </summary>
        public override void PositionSymbolButtons()
        {
            btLocateReserve.PauseNotify(true);
            try
            {
                btLocateReserve.Symbol = txtSymbol.Text.Trim();
                btLocateReserve.Account = TradeParent?.Account?.AccountKey;
                btLocateReserve.Update();
            }
            finally
            {
                btLocateReserve.PauseNotify(false);
            }

            // Show if location image is available
            ShowLocateReserveButton = (btLocateReserve.pic?.Pic != null);

            // Show if the symbol is locked, or SSR is active. The actual flag doesn't matter, only if it is non-zero.
            var s = Halts.GetHalt(txtSymbol.Text.Trim());
            // Any non-zero halt flag, or SSRI being set, shows the halted indicator.
            ShowHalted = s != null && (s.Flag != (byte)0 || s.SSRI );

            int _width = cmbOrderType.Right+2 - txtSymbol.Left;
            if (ShowLocateReserveButton)
                _width -= btLocateReserve.Width + 1;
            if (ShowHalted)
                _width -= btHalted.Width + 1;
            txtSymbol.Width = _width;

            // Both indicators are suppressed whenever the symbol box is hidden, which is the case
            // outside TradeTicketMode.
            btLocateReserve.SuppressShow = !txtSymbol.Visible;
            if (ShowHalted && txtSymbol.Visible)
            {
                btHalted.Left = txtSymbol.Left + _width + 2;
                btHalted.Top = txtSymbol.Top + (txtSymbol.Height - btHalted.Height) / 2 + 1;
                btHalted.Visible = true;
                // Widened after placing the halted indicator, so the locate indicator lands to its
                // right.
                _width += btHalted.Width + 1;
            }
            else
                btHalted.Visible = false;


            btLocateReserve.SuppressShow = !txtSymbol.Visible;
            if (ShowLocateReserveButton && txtSymbol.Visible)
            {
                btLocateReserve.Left = txtSymbol.Left + _width + 2;
                btLocateReserve.Top = txtSymbol.Top + (txtSymbol.Height - btLocateReserve.Height) / 2 + 1;
                btLocateReserve.Visible = (btLocateReserve.pic.Pic != null);
            }
            else
                btLocateReserve.Visible = false;
        }

        private bool InSymbolValueChanged = false;
        /// <summary>
        /// Drops repeat calls until the posted work has finished. The posted step clears remembered
        /// prices, and during LayoutTicket blanks a symbol whose type does not suit the tab.
        /// Otherwise it applies the typed symbol, resetting prices and quantity and sending the
        /// order back to the parent when the symbol changed. Finally it updates halt and locate
        /// indicators, tick size and peg quote data.
        /// </summary>
        private void AcceptSymbolChange()
        {
            if (InSymbolValueChanged) return;
            InSymbolValueChanged = true;


            MTParent.UIPost((a) =>
            {

                try
                {
                    if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                        return;
                    oldOrderValues.Clear();
                    var leg = CurrentOrder.GetLeg(0);
                    if (leg == null) return;

                    string oldSymbol = leg.Symbol;

                    oldSymbol = leg.Symbol;
                    if (InLayoutTicket)
                    {
                        var matchSymbolContract = new MTSymbolContract(leg.Symbol);
                        if (TabSymbolType != SymbolType.Any && TabSymbolType != matchSymbolContract.SymbolType)
                        {
                            txtSymbol.Value = "";
                            return;
                        }
                    }
                    else
                    {
                        leg.Symbol = txtSymbol.Text.Trim();
                        if (leg.Symbol != oldSymbol && TradeParent != null)
                        {
                            // A new symbol zeroes stop, limit and quantity before the order is
                            // sent back to the parent with a Symbol update, so values from the
                            // previous symbol are not carried over.
                            leg.StopPrice = 0; leg.LimitPrice = 0;
                            leg.Quantity = 0;
                            TradeParent.SendToTradeTicket(this.CurrentOrder, OrderUpdateType.Symbol, true);
                        }
                    }


                    IMTData mtSymbol = null;
                    if (TradeParent == null)
                    {
                        if (!string.IsNullOrWhiteSpace(leg.Symbol))
                            mtSymbol = SData.Current.FindSymbolItem(leg.Symbol, true);
                    }
                    else 
                    {
                        mtSymbol = TradeParent.QuoteSymbolData;
                    }

                    btHalted.Symbol = leg.Symbol;

                    PositionSymbolButtons();

                    // Compared before the peg data is replaced below, so a change of quote source
                    // refreshes the peg prices afterwards.
                    var symbolDataChanged = pricePeg1.PegSymbolData != TradeParent?.QuoteSymbolData;
                    SetMinPriceIncrement(leg);

                    pricePeg1.PegSymbolData = mtSymbol;
                    pricePeg2.PegSymbolData = mtSymbol;

                    if (!InLayoutTicket)
                        TradeParent?.SetTradeSymbol(leg.Symbol, oldSymbol);

                    if (symbolDataChanged)
                    {
                        pricePeg1.UpdatePrice();
                        pricePeg2.UpdatePrice();
                    }
                }
                finally
                {
                    InSymbolValueChanged = false;
                }
            });
        }


        private decimal _currentMinTickSize = 0;

        /// <summary>
        /// Reads the tick size when the symbol's data is SymbolPersistentData; otherwise the step
        /// is 0 and CurrentMinTickSize keeps its old value. When the new step differs from a
        /// field's minimum, that field's format and spin steps are set again: the first by order
        /// type, the second by entry mode.
        /// </summary>
        private void SetMinPriceIncrement(IOrderLeg leg)
        {
            var symbol = leg.Symbol;
            var symbolData = GetSymbolData(symbol);
            decimal minSpinIncrement = 0;
            if (symbolData is PRIRONOR.StoredData.SymbolPersistentData spdTick)
                CurrentMinTickSize = minSpinIncrement = (decimal)spdTick.MinTickSize;
            var se1 = numPrice1;
            if (minSpinIncrement != se1.MinSpinIncrement)
            {
                se1.MinSpinIncrement = minSpinIncrement;
                if (leg.OrderType == OrderType.MKTPRT)
                {
                    numPrice1.SetCustomIncrement(1);
                    numPrice1.CustomFormat = MTSettings.IntegerFormat;
                }
                else
                {
                    numPrice1.CustomFormat = priceFormat;
                    if (TradeParent != null && TradeParent.Account != null)
                        numPrice1.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
                }
            }
            var se2 = numPrice2;
            if (minSpinIncrement != se2.MinSpinIncrement)
            {
                se2.MinSpinIncrement = minSpinIncrement;
                if (numPrice2.EntryModePercent)
                    numPrice2.SetCustomIncrements(MTSettings.DEFAULT_PERCENT_Spins);
                else if (numPrice2.EntryModeOffset)
                    numPrice2.SetCustomIncrements(MTSettings.DEFAULT_PRICE_Spins);
                else if (TradeParent != null && TradeParent.Account != null)
                    numPrice2.SetCustomIncrements(TradeParent.Account.TA_PRICE_Spins);
            }
        }

        /// <summary>
        /// Set only through SetMinPriceIncrement; a changed value is also pushed to both peg
        /// buttons, and UpdatePriceDefaults passes it to the bracket defaults.
        /// </summary>
        public decimal CurrentMinTickSize
        {
            get
            {
                return _currentMinTickSize;
            }
            private set
            {
                if (_currentMinTickSize == value)
                    return;
                _currentMinTickSize = value;
                pricePeg1.MinTickSize = _currentMinTickSize;
                pricePeg2.MinTickSize = _currentMinTickSize;
            }
        }

        #region Order Submit

        /// <summary>
        /// A leg whose settings do not show display size is sent with a display size of 0, whatever
        /// the hidden field held.
        /// </summary>
        public override Order GetUpdatedOrder()
        {
            var order = base.GetUpdatedOrder();
            var leg = order.GetLeg(0);
            if (!CurrentTicketSettings.ShowDisplaySize(leg))
                leg.DisplaySize = 0;
            return order;
        }

        /// <summary>
        /// The result of Clone is what is added to the pending commands and sent; its CommandID
        /// becomes lastSentCommand, which decides which completion updates this ticket's status.
        /// </summary>
        public override void _sendOrder(IBaseStreamer tradeStreamer, TradeCommand order)
        {
            if (order == null)
                return;
            order = order.Clone();

            TradeParent.PendingCommands.Add(order);

            SetStatusMessage("SENDING");

            tradeStreamer.TradeSendCommand(order);
            lastSentCommand = order.CommandID;
            lastSentClientOrderID = (order as Order)?.ClientOrderID;
        }

        /// <summary>
        /// Called directly or as the authorisation prompt's callback. When not authenticated it
        /// returns, but the finally block still schedules the buttons to be re-enabled. When a
        /// trade streamer exists the pending order is sent, and the ticket's order is reset and
        /// filled from the sent order's definition with CopyDef.
        /// </summary>
        private void SubmitOrder(bool Authenticated)
        {
            try
            {
                try
                {
                    if (!Authenticated)
                        return;

                    EnableSubmitButtons(null, false);

                    this.LogAllText("SUBMITTING ORDER. Trade Ticket Text: \tCurrentOrder: " + this.CurrentOrder.GetDescription());
                    IBaseStreamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account, null);
                    if (tradeStreamer != null)
                    {
                        _sendOrder(tradeStreamer, _pendingSubmitOrder);
                        CurrentOrder = null;
                        _pendingSubmitOrder.CopyDef(CurrentOrder);
                    }
                }
                catch (ArgumentException ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                }
            }
            finally
            {
                // re-enable the Submit buttons once the target enable time has passed, regardless of what happens above
                Task.Factory.StartNew(new Action(() => {
                    // Waits on a background task until submitTargetEnableTime, set 400 ms after
                    // the buttons were disabled; ticks divided by 10000 gives milliseconds, so
                    // 2,500,000 remaining ticks sleep 250 ms. If posting to the UI thread fails,
                    // the re-enable is retried through a 10 ms delayed action.
                    if (DateTime.UtcNow < submitTargetEnableTime && MTParent != null && !MTParent.IsClosed)
                        System.Threading.Thread.Sleep((int)((submitTargetEnableTime.Ticks - DateTime.UtcNow.Ticks) / 10000));
                    if (MTParent != null && !MTParent.IsClosed)
                    {
                        if (!MTParent.UIPost((a) =>
                            {
                                if (MTParent != null && !MTParent.IsClosed && submitButton != null)
                                {
                                    EnableSubmitButtons(null, true);
                                }
                            }, null, MTErrorObj.Actions.ShowToUser))
                        {
                            MTDelayedAction.DelayedAction(10, () =>
                            {
                                if (MTParent != null && !MTParent.IsClosed && submitButton != null)
                                {
                                    EnableSubmitButtons(null, true);
                                }
                            }, "SumbitOrder finish retry", null, this.MTParent.GetSyncContext);
                        }
                    }
                }), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("SUBMIT ORDER - Restore button");
            }
        }

        /// <summary>
        /// Traces the name and text of every direct child other than buttons, labels and picture
        /// boxes, followed by each peg's mode, offset and, when its quote data is a QuotePanel, the
        /// bid, ask and last.
        /// </summary>
        private void LogAllText(string prefix)
        {
            StringBuilder s = new StringBuilder(prefix);
            s.AppendLine();
            foreach (Control c in Controls)
            {
                if (c is Button || c is Label || c is PictureBox) { continue; }
                s.Append("control=" + c.Name + ", text=" + c.Text);
                s.AppendLine();
            }
            PricePegButton p = pricePeg1;
            if (p != null)
            {
                s.Append($"Price1 PegMode={p.PegMode}");
                if (p.PegMode != PricePegMode.None)
                {
                    switch (p.PegMode)
                    {
                        case PricePegMode.Offset:
                        case PricePegMode.OffsetPT:
                            s.Append($" offsetType={p.PegOffsetType} offsetAmount={p.PegOffsetAmount}");
                            break;
                    }
                    var symData = p.PegSymbolData as QuotePanel;
                    if (symData == null)
                        s.Append(", Peg SymData is null");
                    else
                        s.Append($", symData.Bid={symData.QuoteBid}, symData.Ask={symData.QuoteAsk}, symData.Last={symData.QuoteLast}");
                }
                s.AppendLine();
            }
            p = pricePeg2;
            if (p != null)
            {
                s.Append($"Price2 PegMode={p.PegMode}"); 
                if (p.PegMode != PricePegMode.None)
                {
                    if (p.PegMode == PricePegMode.Offset)
                        s.Append($" offsetType={p.PegOffsetType} offsetAmount={p.PegOffsetAmount}");
                    var symData = p.PegSymbolData as QuotePanel;
                    if (symData == null)
                        s.Append(", Peg SymData is null");
                    else
                        s.Append($", symData.Bid={symData.QuoteBid}, symData.Ask={symData.QuoteAsk}, symData.Last={symData.QuoteLast}");
                }
                s.AppendLine();
            }
            Trace.WriteLine(s.ToString());
        }

        #endregion // Order Submit

        #region Order Confirmation

        /// <summary>
        /// With no parent this returns false and btSubmit_Click stops before sending. prompted
        /// reports whether the user was asked to confirm, and is passed on to the authorisation
        /// prompt.
        /// </summary>
        private bool ConfirmOrder(Order order, out bool prompted)
        {
            prompted = false;
            if (TradeParent == null)
                return false;
            decimal currentMarket = (decimal)TradeParent.QuoteLast;
            return TradeUtil.ConfirmSumit(this, TradeParent.Account, order, currentMarket, out prompted);
        }


        #endregion

        #region Status and Alert Methods

        /// <summary>
        /// The label update is posted to the UI thread; the timer work runs on the caller's thread.
        /// A blank message disposes the timer. Any other message restarts a one-shot timer of 3 s
        /// for success, 7 s for an error and 10 s for a neutral message, after which the callback
        /// clears the label.
        /// </summary>
        private void SetStatusMessage(string newValue, int statusType = 0)
        {
            try
            {
                
                MTParent.UIPost((a) =>
                {
                    try
                    {
                        if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                            return;
                        labOrderStatus.Text = newValue;
                        if (statusType < 0)
                        {
                            labOrderStatus.BackColor = Color.Pink;
                            labOrderStatus.ForeColor = Color.Black;
                        }
                        else if (statusType > 0)
                        {
                            labOrderStatus.BackColor = Color.LightGreen;
                            labOrderStatus.ForeColor = Color.Black;
                        }
                        else
                        {
                            labOrderStatus.BackColor = this.BackColor;
                            labOrderStatus.ForeColor = this.ForeColor;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                    }
                });
                if (string.IsNullOrWhiteSpace(newValue))
                {
                    if (StatusMessageTimer != null)
                    {
                        StatusMessageTimer.Dispose();
                        StatusMessageTimer = null;
                    }
                }
                else
                {
                    if (StatusMessageTimer == null)
                    {
                        StatusMessageTimer = new System.Threading.Timer(new TimerCallback(StatusMessageTimer_Callback));
                    }
                    var timerInterval = 10000;
                    if (statusType > 0) timerInterval = 3000;
                    else if (statusType < 0) timerInterval = 7000;
                    // A period of -1 makes the timer fire once; calling Change restarts the
                    // countdown, so each new message gets its full interval.
                    StatusMessageTimer.Change(timerInterval, -1);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        private System.Threading.Timer StatusMessageTimer = null;
        /// <summary>
        /// Runs on a thread-pool thread; if the window is closed or has no handle the timer is
        /// disposed, otherwise the status is cleared through SetStatusMessage.
        /// </summary>
        public void StatusMessageTimer_Callback(object state)
        {
            try
            {
                if (!(MTParent != null && !MTParent.IsClosed && MTParent.IsHandleCreated))
                {
                    // Cleanup time
                    if (StatusMessageTimer != null)
                    {
                        StatusMessageTimer.Dispose();
                        StatusMessageTimer = null;
                    }
                    return;
                }
                SetStatusMessage(null, 0);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }

        #endregion

        /// <summary>
        /// Crypto when the parent is a crypto currency or crypto site, or when its quote symbol's
        /// type is Crypto or CryptoFut.
        /// </summary>
        private bool IsCrypto
        {
            get
            {
                var isCrypto = TradeParent.IsCryptoCurrency || TradeParent.IsCryptoSite;
                if (!isCrypto)
                {
                    switch (MTSymbolContract.GetSymbolType(TradeParent.QuoteSymbolData?.Symbol))
                    {
                        case SymbolType.Crypto:
                        case SymbolType.CryptoFut:   // swaps (perpetuals)
                            isCrypto = true;
                            break;
                    }
                }
                return isCrypto;
            }
        }

        /// <summary>
        /// Crypto quantities are halved and passed through MTTruncate(8). Others use Math.Round,
        /// which rounds halves to even: 5 becomes 2 and 7 becomes 4. A result of 0, as for 1,
        /// leaves the field unchanged.
        /// </summary>
        private void HalfTheQty()
        {
            decimal newValue = Numeric_ValueChanged(numQTY, 0);
            var isCrypto = IsCrypto;
            if (isCrypto)
                newValue = (newValue / 2).MTTruncate(8);
            else
                newValue = Math.Round(newValue/2);
            if (newValue > 0)
                numQTY.Value = newValue;
        }

        /// <summary>
        /// A quantity of 0 or an unparseable field stays as it is because the doubled value is not
        /// above zero.
        /// </summary>
        private void DoubleTheQty()
        {
            decimal newValue = Numeric_ValueChanged(numQTY, 0);
            newValue *= 2;
            if (newValue > 0)
                numQTY.Value = newValue;
        }

        private void btQtyHalf_Click(object sender, EventArgs e)
        {
            HalfTheQty();
        }

        /// <summary>
        /// Returns true at once when the tooltip already exists; on failure it logs the exception
        /// with its inner exception and returns false so OnLoad can retry.
        /// </summary>
        public bool SetupSuperTooltip(bool IsRetry)
        {
            if (_cellToolTip != null)
                return true;

            try
            {
                _cellToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                _cellToolTip.Font = new System.Drawing.Font("Tahoma", 8F);
                _cellToolTip.SetToolTip(this.pricePeg2, "Price Peg to the current Bid, Ask, Last, or offset.");
                MTRibbonForm.ThemeTheControl(this, _cellToolTip);
                return true;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
                    null, null, ex, $"IsRetry={IsRetry}, INNER EX: {(ex.InnerException == null ? "" : ex.InnerException.ToString() + "\r\n")}");
            }
            return false;
        }

        private void UpdatePricePegs(IOrderLeg leg)
        {
            MTNumericEdit control = null;
            switch (leg.OrderType)
            {
                case OrderType.Limit:
                case OrderType.StopMarket:
                case OrderType.StopLimit:
                case OrderType.LOC:
                case OrderType.LOO:
                    control = numPrice1;
                    break;
            }
        }

        public TradeAccount Account
        {
            get
            {
                return TradeParent?.Account;
            }
        }

        /// <summary>
        /// Half and x2 buttons appear only in TradeTicketMode and only when the parent allows them;
        /// without a parent they stay hidden.
        /// </summary>
        public bool ShowHalfX2
        {
            get
            {
                return TradeTicketMode ? (TradeParent?.ShowHalfX2 ?? false) : false;
            }
        }

        /// <summary>
        /// Without a parent, cancel-all defaults to allowed.
        /// </summary>
        public bool ShowCancelAll
        {
            get
            {
                return TradeParent?.ShowCancelAll ?? true;
            }
        }

        public void ForceResize()
        {
            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Lays out three rows. Row one holds the symbol box (ticket mode) or order type, then the
        /// first price, its peg and TIF. Row two holds order type or quantity, then the second
        /// price, display size or estimate in one slot, its peg and special instructions. Row three
        /// holds quantity or the action controls, the status label, cancel-all and route. In ticket
        /// mode the action buttons stack to the right of TIF and route. Only the peg and
        /// half-button sizing runs before the parent is loaded.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            int qtyButtonsWidth = 0;
            if (btQtyHalf?.Visible ?? false)
            {
                // Extra peg width grows with the font: 10 pt gives (10 - 7) / 1.3 = 2.3, truncated
                // to 2; 7 pt or smaller gives 0.
                int adjFontSize = (int)Math.Max(0, (this.Font.SizeInPoints - 7F) / 1.3);
                btQtyHalf.Width = SystemInformation.VerticalScrollBarWidth + 3;
                pricePeg1.Width = SystemInformation.VerticalScrollBarWidth + adjFontSize;
                pricePeg2.Width = SystemInformation.VerticalScrollBarWidth + adjFontSize;
                qtyButtonsWidth = btQtyHalf.Width;
            }
            if (!(MTParent?.IsLoaded ?? false))
                return;
            int borderWidth = 0;
            int halfXSpacing = 0;
            int threshold = 0;
            int spacer = 2;
            // Price label width is the width of one "a" in the current font plus 2 pixels.
            int label1Width = Convert.ToInt32("a".Measure(this.Font).Width) + 2;
            int actionButtonsWidth = 0;
            int halfXButtonsWidth = 0;
            Control topRightControl = null;
            Control topLeftControl = null;
            Control bottomLeftControl = null;
            Control leftButton = null;
            Control rightButton = null;
            if (UseActionButtons)
            {
                leftButton = btBuy;
                rightButton = btSell;
            }
            else
            {
                leftButton = cmbAction;
                rightButton = btSubmit;
            }
            // Outside ticket mode the buy-on-right setting swaps in btSell on the left and btBuy
            // on the right, whichever mode is active.
            if (!TradeTicketMode && MTSettings.TRADE_L2_BuyOnRight)
            {
                leftButton = btSell;
                rightButton = btBuy;
            }
            int buttonsHeight = Convert.ToInt32("W".Measure(this.Font).Height + 4F);
            if (TradeTicketMode)
            {
                actionButtonsWidth = spacer + leftButton.Width;
                if (ShowHalfX2)
                    halfXButtonsWidth = spacer * 2 + btHalf.Width;
                txtSymbol.Visible = true;
                topLeftControl = txtSymbol;
                topRightControl = cmbOrderType;
                bottomLeftControl = numQTY;
            }
            else
            {
                topLeftControl = cmbOrderType;
                topRightControl = numQTY;
                bottomLeftControl = leftButton;
                leftButton.Height = buttonsHeight;
                rightButton.Height = buttonsHeight;
            }
            // bThreshold adds up the fixed widths on the top row; the spare width, capped at 85
            // (100 with half/x2), becomes borderWidth. Example: 71 spare pixels without half/x2
            // give gaps of 71 / 2 = 35; with half/x2, 15 pixels are kept for spacing first, giving
            // (71 - 15) / 2 = 28.
            int bThreshold = cmbOrderType.Width + spacer + label1Width + numPrice3.Width + pricePeg1.Width + spacer + cmbTIF.Width + actionButtonsWidth + halfXButtonsWidth;
            borderWidth = Convert.ToInt32(Math.Min(ShowHalfX2 ? 100 : 85, base.Width - bThreshold));
            btCancelAll.Height = buttonsHeight;
            if (borderWidth < 0)
            {
                // When the fixed controls do not fit, the gaps are 0 and the price fields take
                // whatever width is left.
                threshold = base.Width - cmbOrderType.Width - 2 - label1Width - pricePeg1.Width - 2 - cmbTIF.Width - actionButtonsWidth - halfXButtonsWidth;
                borderWidth = 0;
            }
            else
            {
                threshold = numPrice3.Width;
                if (ShowHalfX2)
                    halfXSpacing = Math.Min(borderWidth, 15);
                borderWidth = (borderWidth - halfXSpacing) / 2;
            }


            // The order-type combo is sized to the wider of a long type name and a seven-digit
            // number plus scrollbar, then widened by another scrollbar width and 2 pixels.
            var newMaxWidth = Convert.ToInt32(Math.Max("Stop Markettt".Measure(this.Font).Width, "1,000,000".Measure(this.Font).Width + SystemInformation.VerticalScrollBarWidth));
            cmbOrderType.Width = newMaxWidth + SystemInformation.VerticalScrollBarWidth + 2;
            cmbOrderType.ColumnWidth = cmbOrderType.Width;

            // Make the same as cmbOrderType
            txtSymbol.Width = btLocateReserve.Visible ? cmbOrderType.Width - btLocateReserve.Width : cmbOrderType.Width;
            tinyPrice1.Width = label1Width;
            tinyPrice2.Width = label1Width;
            int adjLeft = 1;
            int adjTop = 3;
            topLeftControl.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = topLeftControl.Right + borderWidth + 2;
            tinyPrice1.Height = topLeftControl.Height + 4;
            tinyPrice1.Location = new System.Drawing.Point(adjLeft, adjTop - 1);
            adjLeft = tinyPrice1.Right + 1;
            numPrice1.Width = threshold;
            numPrice1.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = numPrice1.Right;
            pricePeg1.Height = numPrice1.Height;
            pricePeg1.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = pricePeg1.Right + borderWidth;
            cmbTIF.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = 1;
            adjTop = adjTop + cmbOrderType.Height + 2;
            topRightControl.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = topRightControl.Right + borderWidth + 2;
            tinyPrice2.Height = tinyPrice1.Height;
            tinyPrice2.Location = new System.Drawing.Point(tinyPrice1.Left, adjTop - 1);
            adjLeft = tinyPrice2.Right + 1;
            numPrice2.Width = threshold;
            numPrice2.Location = new System.Drawing.Point(numPrice1.Left, adjTop);
            adjLeft = numPrice2.Right;
            pricePeg2.Height = numPrice2.Height;
            pricePeg2.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = pricePeg2.Right + borderWidth;
            cmbSpInst.Location = new System.Drawing.Point(adjLeft, adjTop);
            numDisplaySize.Size = numPrice2.Size;
            numDisplaySize.Location = numPrice2.Location;
            tinyDisp.Size = tinyPrice2.Size;
            tinyDisp.Location = tinyPrice2.Location;
            labOrderEstimate.Height = numPrice2.Height;
            labOrderEstimate.Width = pricePeg2.Right - numPrice2.Left;
            labOrderEstimate.Location = numPrice2.Location;
            tinyEstimateLab.Size = tinyPrice2.Size;
            tinyEstimateLab.Location = tinyPrice2.Location;
            adjTop = adjTop + cmbSpInst.Height + 2;
            cmbRoute.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = 1;
            bottomLeftControl.Location = new System.Drawing.Point(adjLeft, adjTop);
            adjLeft = bottomLeftControl.Right + borderWidth + 2;
            // Quantity is as wide as the order-type combo, minus the half button when that is
            // visible.
            numQTY.Width = cmbOrderType.Width - qtyButtonsWidth;
            if (qtyButtonsWidth != 0)
            {
                btQtyHalf.Height = numQTY.Height;
                btQtyHalf.Location = new System.Drawing.Point(numQTY.Right, numQTY.Top);
            }
            int rightEdgeBottom;
            if (TradeTicketMode)
            {
                rightEdgeBottom = cmbOrderType.Right;
                adjLeft = cmbRoute.Left;
            }
            else
            {
                rightEdgeBottom = bottomLeftControl.Right - 5;
                adjLeft = 1;
                if (leftButton is MTC1Button)
                    (leftButton as MTC1Button).CenterTextOnColoredButton = true;
                leftButton.Location = new System.Drawing.Point(adjLeft, adjTop);
                adjLeft = cmbRoute.Left - 1 - leftButton.Width;
                if (rightButton is MTC1Button)
                    (rightButton as MTC1Button).CenterTextOnColoredButton = true;
                rightButton.Location = new System.Drawing.Point(adjLeft, adjTop);
                adjLeft = rightButton.Left;
            }
            // Initial positioning of LabOrderStatus which may move if the Cancel All button is positioned next to it.
            int btCancelAllLeft = adjLeft - rightEdgeBottom - labOrderStatus.Width;
            // Cancel-all shows only for a TradeWindowBase parent when its width fits in the gap
            // left after the status label, with 14 pixels of tolerance.
            btCancelAll.Visible = ShowCancelAll && TradeParent is TradeWindowBase && btCancelAll.Width < btCancelAllLeft + 14;
            // Without cancel-all the status label is centred in the remaining gap; with it, the
            // label starts at the right edge of the bottom row's first control.
            labOrderStatus.Left = btCancelAll.Visible ? rightEdgeBottom : -2 + rightEdgeBottom + Math.Max(0, (adjLeft - rightEdgeBottom - labOrderStatus.Width) / 2);
            labOrderStatus.Top = bottomLeftControl.Top;
            labOrderStatus.Height = bottomLeftControl.Height;
            if (btCancelAll.Visible)
            {
                btCancelAll.Visible = true;
                adjLeft = labOrderStatus.Right - 8;
                btCancelAll.CenterTextOnColoredButton = true;
                btCancelAll.Location = new System.Drawing.Point(adjLeft, adjTop);
                btCancelAll.Height = bottomLeftControl.Height;
                btCancelAll.Visible = true;
                adjLeft = btCancelAll.Left;
            }
            if (TradeTicketMode)
            {
                // In ticket mode the action buttons split the height from the top of TIF to the
                // bottom of route, each 3 pixels less than half, with the x2 and half buttons
                // beside them.
                int newButtonHeight = cmbRoute.Bottom - cmbTIF.Top;
                int halfButtonHeight = newButtonHeight / 2 - 3;
                leftButton.Location = new System.Drawing.Point(cmbTIF.Right + 2, cmbTIF.Top);
                leftButton.Height = halfButtonHeight;
                rightButton.Location = new System.Drawing.Point(leftButton.Left, cmbRoute.Bottom - halfButtonHeight);
                rightButton.Height = halfButtonHeight;
                if (ShowHalfX2)
                {
                    btHalf.Visible = true;
                    btX2.Visible = true;
                    btX2.Location = new System.Drawing.Point(leftButton.Right + spacer * 2 + halfXSpacing, leftButton.Top);
                    btX2.Height = halfButtonHeight;
                    btHalf.Location = new System.Drawing.Point(rightButton.Right + spacer * 2 + halfXSpacing, rightButton.Top);
                    btHalf.Height = halfButtonHeight;
                }
                else
                {
                    btHalf.Visible = false;
                    btX2.Visible = false;
                }
            }
            PositionSymbolButtons();
            Refresh();
        }



        #endregion // Internals

        #region Buttons

        /// <summary>
        /// Cancels every open buy and sell order through the parent window; a parent of any other
        /// kind does nothing.
        /// </summary>
        private void btCancelAll_Click(object sender, EventArgs e)
        {
            (TradeParent as TradeWindowBase)?.TRADE_CancelAll((OrderAction.AllBuys | OrderAction.AllSells));
        }

        private void btHalf_Click(object sender, EventArgs e)
        {
            HalfTheQty();
        }

        private void btX2_Click(object sender, EventArgs e)
        {
            DoubleTheQty();
        }

        /// <summary>
        /// When the setting is on, both pegs stop updating while the pointer is over a Buy, Sell or
        /// Send button and resume when it leaves.
        /// </summary>
        private void btAction_MouseEnter(object sender, EventArgs e)
        {
            if (MTSettings.TRADE_PausePricePegOnActionHover)
                SuspendUpdates();
        }

        private void btAction_MouseLeave(object sender, EventArgs e)
        {
            if (MTSettings.TRADE_PausePricePegOnActionHover)
                ResumeUpdates();
        }

        #endregion // Buttons

        #region Order Submit
        /// <summary>
        /// Built by btSubmit_Click and sent by SubmitOrder, which may run later as the
        /// authorisation prompt's callback.
        /// </summary>
        private Order _pendingSubmitOrder = null;

        private Color _colorBuy = Color.Empty;
        private Color _colorSell = Color.Empty;
        private Color _colorSubmit = Color.Empty;

        /// <summary>
        /// Disabling with a button stores it and its text, shows "Sending .." and sets the earliest
        /// re-enable time 400 ms ahead. Disabling without a button only moves that time forward.
        /// Enabling restores the stored text and clears submitButton, which btSubmit_Click checks
        /// to refuse clicks while a send is in progress.
        /// </summary>
        private void EnableSubmitButtons(C1.Win.C1Input.C1Button mainButton, bool enable)
        {
            btSubmit.Enabled = enable;
            btBuy.Enabled = enable;
            btSell.Enabled = enable;
            if (enable)
            {
                if (submitButton != null)
                    submitButton.Text = submitOrigButtonText;
                submitButton = null;
            }
            else if (mainButton != null)
            {
                submitButton = mainButton;
                submitOrigButtonText = this.submitButton.Text;
                submitTargetEnableTime = DateTime.UtcNow.AddMilliseconds(400);
                submitButton.Text = "Sending ..";
            }
            else
                submitTargetEnableTime = DateTime.UtcNow.AddMilliseconds(400);
        }

        private string submitOrigButtonText = null;
        private DateTime submitTargetEnableTime = DateTime.MinValue;
        private C1.Win.C1Input.C1Button submitButton = null;
        /// <summary>
        /// Commits text still being typed in the quantity and price fields so it reaches the leg
        /// before the order is read.
        /// </summary>
        public void AcceptAllChange()
        {
            numQTY.AcceptChange();
            numPrice1.AcceptChange();
            numPrice2.AcceptChange();
        }

        /// <summary>
        /// Shared by Buy, Sell and Send. It refuses clicks while a send is in progress or trading
        /// is not allowed, copies the button's tagged action into the leg, updates quantities from
        /// positions, and builds _pendingSubmitOrder. After confirmation it disables the buttons;
        /// when the authorisation prompt is shown, sending waits for its callback, otherwise the
        /// order is sent at once.
        /// </summary>
        private void btSubmit_Click(object sender, EventArgs e)
        {
            if (submitButton != null)
                return;

            if (!TradeAccount.AllowTrading(TradeParent.Account, MTTranslate.Main.GetMiscString("SUBMITTTINGORDERS", "Submitting Orders")))
                return;

            var button = sender as C1.Win.C1Input.C1Button;
            OrderAction buttonAction = OrderAction.None;
            // Send's tag is a plain string, so only Buy and Sell overwrite the leg's action; with
            // Send, the action chosen in the combo stays.
            if ((button?.Tag is OrderAction))
            {
                buttonAction = (OrderAction)button.Tag;
                if (buttonAction != OrderAction.None)
                {
                    TradeLeg firstLeg = CurrentOrder.GetLeg(-1);
                    if (firstLeg == null)
                        return;
                    firstLeg.Action = buttonAction;
                }
            }
            AcceptAllChange();
            UpdateOrderDetails(null, true);

            _pendingSubmitOrder = new Order();
            var order = GetUpdatedOrder();
            order.CopyDef(_pendingSubmitOrder);
            _pendingSubmitOrder.TargetAccountID = order.TargetAccountID;

            bool prompted;
            if (!ConfirmOrder(_pendingSubmitOrder, out prompted))
                return;

            EnableSubmitButtons(button, false);

            if (MTLogging.Level(10))
                LogAllText(string.Format("TRADE TICKET - SUBMIT button clicked: {0}, buttonAction={1}, Site={2}, Account={3}: \tCurrentOrder: {4}:",
                            button.Name, buttonAction, TradeParent.Account.SiteID, TradeParent.Account.Name, CurrentOrder.GetDescription()));

            // The prompt opens in screen coordinates, two button widths to the right and one
            // button height below the clicked button's location.
            var point = this.PointToScreen(button.Location);
            point.X += (button.Width * 2);
            point.Y += (button.Height);
            if (TradingAuthPrompt.ShowTradeAuth((TradeParent as Control) ?? this, TradeParent.Account, SubmitOrder, point, ToolStripDropDownDirection.BelowLeft, prompted))
                return;

            this.SubmitOrder(true);
        }
        #endregion // Order Submit

        #region Order Details

        /// <summary>
        /// Update the CurrentOrder with the correct order type and position. This is called before we do verification logic
        /// like showing the confirmation box or how much a position/order has on it, so that we can verify that the buy/sell
        /// action will actually close/increase a position, or show how much money this will cost.
        /// </summary>
        public override void UpdateOrderDetails(Order _order = null, bool CheckAction = false)
        {
            // The position used is the first non-zero one for the leg's symbol, or 0 when there is
            // none; reversal permission comes from the ticket settings of that symbol's type.
            // Nothing is updated when there is no positions source.
            if (_order == null)
                _order = this.CurrentOrder;
            
            TradeLeg firstLeg = _order?.GetLeg(-1);

            // Get the current position info
            if (CurrentPositions != null)
            {
                var positions = CurrentPositions.GetItems(0);
                positions = positions.FindAll((X) => X.Symbol == firstLeg.Symbol && X.QTY != 0.0);
                decimal currPosition = 0;
                if (positions.Count > 0) 
                    currPosition = (decimal)positions[0].QTY;

                _order.UpdateLegActionQTY(currPosition , this.TradeParent.GetTicketSettings(MTSymbolContract.GetSymbolType(firstLeg.Symbol)).AllowReversal);
            }
        }

        #endregion // Order Details

        #region Component Designer generated code

        /// <summary>
        /// Disposes the container's components; any exception from disposal is logged, not thrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Creates and configures every child control and wires its events; Buy, Sell and Send all
        /// use btSubmit_Click. The display-size field, estimate label, reference price field,
        /// cancel-all, symbol box, half and x2 buttons, both indicators and Send start hidden, and
        /// the runtime code shows them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TradeTicketCompactUC));
            this.numQTY = new MTNumericEdit();
            this.cmbOrderType = new MTThemedComboBox();
            this.numPrice1 = new MTNumericEdit();
            this.pricePeg1 = new PricePegButton();
            this.cmbTIF = new MTThemedComboBox();
            this.cmbRoute = new MTThemedComboBox();
            this.cmbSpInst = new MTThemedComboBox();
            this.pricePeg2 = new PricePegButton();
            this.numPrice2 = new MTNumericEdit();
            this.numDisplaySize = new MTNumericEdit();
            this.labOrderStatus = new C1.Win.C1Input.C1Label();
            this.tinyEstimateLab = new MTTinyLabel();
            this.labOrderEstimate = new C1.Win.C1Input.C1Label();
            this.btBuy = new MTC1Button();
            this.btSell = new MTC1Button();
            this.btQtyHalf = new MTC1Button();
            this.WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            this.tinyPrice1 = new MTTinyLabel();
            this.tinyPrice2 = new MTTinyLabel();
            this.numPrice3 = new MTNumericEdit();
            this.tinyDisp = new MTTinyLabel();
            this.btCancelAll = new MTC1Button();
            this.txtSymbol = new MTSymbolC1TextBox();
            this.btHalf = new MTC1Button();
            this.btX2 = new MTC1Button();
            this.btLocateReserve = new MTLocateReservePictureBox();
            this.btHalted = new MTHaltButton();
            this.cmbAction = new MTThemedComboBox();
            this.btSubmit = new MTC1Button();
            ((System.ComponentModel.ISupportInitialize)(this.numQTY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTIF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbRoute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSpInst)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDisplaySize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderEstimate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btBuy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSell)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btQtyHalf)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancelAll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSymbol)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalf)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btX2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btLocateReserve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalted)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSubmit)).BeginInit();
            this.SuspendLayout();
            // 
            // numQTY
            // 
            this.numQTY.AllowNull = false;
            this.numQTY.AllowTradeQtyShortcuts = true;
            this.numQTY.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numQTY.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numQTY.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numQTY.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numQTY.DataType = typeof(double);
            this.numQTY.DelayInitialEdit = false;
            this.numQTY.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numQTY.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numQTY.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numQTY.IsPegged = false;
            this.numQTY.Location = new System.Drawing.Point(1, 27);
            this.numQTY.MaxValue = new decimal(new int[] {
            -727379969,
            232,
            0,
            0});
            this.numQTY.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numQTY.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numQTY.Name = "numQTY";
            this.numQTY.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.PostValidatingEvent;
            this.numQTY.Size = new System.Drawing.Size(95, 21);
            this.numQTY.TabIndex = 8;
            this.numQTY.Tag = null;
            this.numQTY.Value = 0D;
            this.numQTY.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numQTY.ValueChanged += new System.EventHandler(this.numQTY_ValueChanged);
            // 
            // cmbOrderType
            // 
            this.cmbOrderType.AllowSort = false;
            this.cmbOrderType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbOrderType.Caption = "";
            this.cmbOrderType.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbOrderType.ColumnHeaders = false;
            this.cmbOrderType.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbOrderType.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbOrderType.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbOrderType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbOrderType.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbOrderType.Images"))));
            this.cmbOrderType.Location = new System.Drawing.Point(1, 3);
            this.cmbOrderType.MatchEntryTimeout = ((long)(2000));
            this.cmbOrderType.MaxDropDownItems = ((short)(15));
            this.cmbOrderType.MaxLength = 32767;
            this.cmbOrderType.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbOrderType.Name = "cmbOrderType";
            this.cmbOrderType.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbOrderType.Size = new System.Drawing.Size(108, 19);
            this.cmbOrderType.TabIndex = 5;
            this.cmbOrderType.TextChanged += new System.EventHandler(this.cmbOrderType_TextChanged);
            this.cmbOrderType.PropBag = resources.GetString("cmbOrderType.PropBag");
            // 
            // numPrice1
            // 
            this.numPrice1.AllowNull = false;
            this.numPrice1.AllowTradeQtyShortcuts = false;
            this.numPrice1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numPrice1.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numPrice1.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice1.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice1.DelayInitialEdit = false;
            this.numPrice1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numPrice1.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numPrice1.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numPrice1.IsPegged = false;
            this.numPrice1.Location = new System.Drawing.Point(132, 3);
            this.numPrice1.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numPrice1.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.Name = "numPrice1";
            this.numPrice1.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.PostValidatingEvent;
            this.numPrice1.Size = new System.Drawing.Size(91, 21);
            this.numPrice1.TabIndex = 10;
            this.numPrice1.Tag = null;
            this.numPrice1.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice1.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numPrice1.ValueChanged += new System.EventHandler(this.numPrice1_ValueChanged);
            // 
            // pricePeg1
            // 
            this.pricePeg1.Location = new System.Drawing.Point(223, 3);
            this.pricePeg1.Name = "pricePeg1";
            this.pricePeg1.OffsetField = null;
            this.pricePeg1.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePeg1.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePeg1.PriceField = this.numPrice1;
            this.pricePeg1.PriceLabel = null;
            this.pricePeg1.Size = new System.Drawing.Size(17, 21);
            this.pricePeg1.TabIndex = 38;
            this.pricePeg1.TabStop = false;
            this.pricePeg1.UseVisualStyleBackColor = false;
            // 
            // cmbTIF
            // 
            this.cmbTIF.AllowSort = false;
            this.cmbTIF.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbTIF.Caption = "";
            this.cmbTIF.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbTIF.ColumnHeaders = false;
            this.cmbTIF.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbTIF.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbTIF.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbTIF.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbTIF.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbTIF.Images"))));
            this.cmbTIF.Location = new System.Drawing.Point(243, 3);
            this.cmbTIF.MatchEntryTimeout = ((long)(2000));
            this.cmbTIF.MaxDropDownItems = ((short)(15));
            this.cmbTIF.MaxLength = 32767;
            this.cmbTIF.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbTIF.Name = "cmbTIF";
            this.cmbTIF.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbTIF.Size = new System.Drawing.Size(79, 19);
            this.cmbTIF.TabIndex = 16;
            this.cmbTIF.TextChanged += new System.EventHandler(this.cmbTIF_TextChanged);
            this.cmbTIF.PropBag = resources.GetString("cmbTIF.PropBag");
            // 
            // cmbRoute
            // 
            this.cmbRoute.AllowSort = false;
            this.cmbRoute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbRoute.Caption = "";
            this.cmbRoute.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.cmbRoute.ColumnHeaders = false;
            this.cmbRoute.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbRoute.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbRoute.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbRoute.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbRoute.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbRoute.Images"))));
            this.cmbRoute.Location = new System.Drawing.Point(243, 49);
            this.cmbRoute.MatchEntryTimeout = ((long)(2000));
            this.cmbRoute.MaxDropDownItems = ((short)(15));
            this.cmbRoute.MaxLength = 32767;
            this.cmbRoute.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbRoute.Name = "cmbRoute";
            this.cmbRoute.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbRoute.Size = new System.Drawing.Size(79, 19);
            this.cmbRoute.TabIndex = 22;
            this.cmbRoute.SelectionChanging += new System.ComponentModel.CancelEventHandler(this.CmbRoute_SelectionChanging);
            this.cmbRoute.TextChanged += new System.EventHandler(this.cmbRoute_TextChanged);
            this.cmbRoute.Enter += new System.EventHandler(this.CmbRoute_Enter);
            this.cmbRoute.MouseEnter += new System.EventHandler(this.CmbRoute_MouseEnter);
            this.cmbRoute.PropBag = resources.GetString("cmbRoute.PropBag");
            // 
            // cmbSpInst
            // 
            this.cmbSpInst.AllowSort = false;
            this.cmbSpInst.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbSpInst.Caption = "";
            this.cmbSpInst.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbSpInst.ColumnHeaders = false;
            this.cmbSpInst.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbSpInst.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbSpInst.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbSpInst.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbSpInst.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbSpInst.Images"))));
            this.cmbSpInst.Location = new System.Drawing.Point(243, 26);
            this.cmbSpInst.MatchEntryTimeout = ((long)(2000));
            this.cmbSpInst.MaxDropDownItems = ((short)(15));
            this.cmbSpInst.MaxLength = 32767;
            this.cmbSpInst.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbSpInst.Name = "cmbSpInst";
            this.cmbSpInst.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbSpInst.Size = new System.Drawing.Size(79, 19);
            this.cmbSpInst.TabIndex = 20;
            this.cmbSpInst.TextChanged += new System.EventHandler(this.cmbSpInst_TextChanged);
            this.cmbSpInst.PropBag = resources.GetString("cmbSpInst.PropBag");
            // 
            // pricePeg2
            // 
            this.pricePeg2.Location = new System.Drawing.Point(223, 27);
            this.pricePeg2.Name = "pricePeg2";
            this.pricePeg2.OffsetField = null;
            this.pricePeg2.PegSetBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(191)))));
            this.pricePeg2.PegSetForeColor = System.Drawing.Color.Black;
            this.pricePeg2.PriceField = this.numPrice2;
            this.pricePeg2.PriceLabel = null;
            this.pricePeg2.Size = new System.Drawing.Size(17, 21);
            this.pricePeg2.TabIndex = 14;
            this.pricePeg2.TabStop = false;
            this.pricePeg2.UseVisualStyleBackColor = false;
            // 
            // numPrice2
            // 
            this.numPrice2.AllowNull = false;
            this.numPrice2.AllowTradeQtyShortcuts = false;
            this.numPrice2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numPrice2.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numPrice2.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice2.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice2.DelayInitialEdit = false;
            this.numPrice2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numPrice2.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numPrice2.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numPrice2.IsPegged = false;
            this.numPrice2.Location = new System.Drawing.Point(132, 27);
            this.numPrice2.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numPrice2.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.Name = "numPrice2";
            this.numPrice2.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.PostValidatingEvent;
            this.numPrice2.Size = new System.Drawing.Size(94, 21);
            this.numPrice2.TabIndex = 11;
            this.numPrice2.Tag = null;
            this.numPrice2.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice2.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numPrice2.EntryModeChanged += new System.EventHandler(this.numPrice2_EntryModeChanged);
            this.numPrice2.ValueChanged += new System.EventHandler(this.numPrice2_ValueChanged);
            // 
            // numDisplaySize
            // 
            this.numDisplaySize.AllowNull = false;
            this.numDisplaySize.AllowTradeQtyShortcuts = false;
            this.numDisplaySize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numDisplaySize.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numDisplaySize.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numDisplaySize.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numDisplaySize.DataType = typeof(double);
            this.numDisplaySize.DelayInitialEdit = false;
            this.numDisplaySize.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numDisplaySize.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numDisplaySize.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numDisplaySize.IsPegged = false;
            this.numDisplaySize.Location = new System.Drawing.Point(132, 27);
            this.numDisplaySize.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numDisplaySize.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numDisplaySize.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numDisplaySize.Name = "numDisplaySize";
            this.numDisplaySize.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.PostValidatingEvent;
            this.numDisplaySize.Size = new System.Drawing.Size(91, 21);
            this.numDisplaySize.TabIndex = 13;
            this.numDisplaySize.Tag = null;
            this.numDisplaySize.Value = 0D;
            this.numDisplaySize.Visible = false;
            this.numDisplaySize.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            this.numDisplaySize.ValueChanged += new System.EventHandler(this.numDisplaySize_ValueChanged);
            // 
            // labOrderStatus
            // 
            this.labOrderStatus.BorderColor = System.Drawing.Color.Black;
            this.labOrderStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labOrderStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labOrderStatus.Location = new System.Drawing.Point(59, 53);
            this.labOrderStatus.Margin = new System.Windows.Forms.Padding(0);
            this.labOrderStatus.Name = "labOrderStatus";
            this.labOrderStatus.Size = new System.Drawing.Size(58, 15);
            this.labOrderStatus.TabIndex = 23;
            this.labOrderStatus.Tag = null;
            this.labOrderStatus.Text = "SUCCESS";
            this.labOrderStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labOrderStatus.TextDetached = true;
            this.labOrderStatus.Value = "SUCCESS";
            // 
            // tinyEstimateLab
            // 
            this.tinyEstimateLab.Location = new System.Drawing.Point(121, 50);
            this.tinyEstimateLab.Name = "tinyEstimateLab";
            this.tinyEstimateLab.Size = new System.Drawing.Size(9, 23);
            this.tinyEstimateLab.TabIndex = 12;
            this.tinyEstimateLab.Text = "Est";
            // 
            // labOrderEstimate
            // 
            this.labOrderEstimate.BackColor = System.Drawing.Color.Transparent;
            this.labOrderEstimate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labOrderEstimate.ForeColor = System.Drawing.Color.Black;
            this.labOrderEstimate.Location = new System.Drawing.Point(225, 55);
            this.labOrderEstimate.Name = "labOrderEstimate";
            this.labOrderEstimate.Size = new System.Drawing.Size(94, 13);
            this.labOrderEstimate.TabIndex = 9;
            this.labOrderEstimate.Tag = null;
            this.labOrderEstimate.TextDetached = true;
            this.labOrderEstimate.Value = "";
            this.labOrderEstimate.Visible = false;
            // 
            // btBuy
            // 
            this.btBuy.BackColor = System.Drawing.Color.PaleGreen;
            this.btBuy.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btBuy.Location = new System.Drawing.Point(1, 51);
            this.btBuy.Margin = new System.Windows.Forms.Padding(0);
            this.btBuy.Name = "btBuy";
            this.btBuy.Size = new System.Drawing.Size(46, 19);
            this.btBuy.TabIndex = 24;
            this.btBuy.Tag = "NoTheme";
            this.btBuy.Text = "BUY";
            this.btBuy.UseVisualStyleBackColor = false;
            this.btBuy.Click += new System.EventHandler(this.btSubmit_Click);
            this.btBuy.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btBuy.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btSell
            // 
            this.btSell.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(160)))), ((int)(((byte)(148)))));
            this.btSell.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btSell.Location = new System.Drawing.Point(194, 51);
            this.btSell.Margin = new System.Windows.Forms.Padding(0);
            this.btSell.Name = "btSell";
            this.btSell.Size = new System.Drawing.Size(46, 19);
            this.btSell.TabIndex = 26;
            this.btSell.Tag = "NoTheme";
            this.btSell.Text = "SELL";
            this.btSell.UseVisualStyleBackColor = false;
            this.btSell.Click += new System.EventHandler(this.btSubmit_Click);
            this.btSell.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btSell.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // btQtyHalf
            // 
            this.btQtyHalf.Location = new System.Drawing.Point(96, 27);
            this.btQtyHalf.Name = "btQtyHalf";
            this.btQtyHalf.Size = new System.Drawing.Size(17, 21);
            this.btQtyHalf.TabIndex = 37;
            this.btQtyHalf.TabStop = false;
            this.btQtyHalf.Text = "½";
            this.WindowToolTip.SetToolTip(this.btQtyHalf, resources.GetString("btQtyHalf.ToolTip"));
            this.btQtyHalf.UseVisualStyleBackColor = true;
            this.btQtyHalf.Click += new System.EventHandler(this.btQtyHalf_Click);
            // 
            // WindowToolTip
            // 
            this.WindowToolTip.AutoPopDelay = 10000;
            this.WindowToolTip.Font = new System.Drawing.Font("Tahoma", 8F);
            this.WindowToolTip.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.WindowToolTip.ShowAlways = true;
            // 
            // tinyPrice1
            // 
            this.tinyPrice1.Location = new System.Drawing.Point(118, 2);
            this.tinyPrice1.Name = "tinyPrice1";
            this.tinyPrice1.Size = new System.Drawing.Size(12, 20);
            this.tinyPrice1.TabIndex = 28;
            // 
            // tinyPrice2
            // 
            this.tinyPrice2.Location = new System.Drawing.Point(119, 28);
            this.tinyPrice2.Name = "tinyPrice2";
            this.tinyPrice2.Size = new System.Drawing.Size(9, 23);
            this.tinyPrice2.TabIndex = 29;
            // 
            // numPrice3
            // 
            this.numPrice3.AllowNull = false;
            this.numPrice3.AllowTradeQtyShortcuts = false;
            this.numPrice3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numPrice3.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numPrice3.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice3.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2007Blue;
            this.numPrice3.DataType = typeof(double);
            this.numPrice3.DelayInitialEdit = false;
            this.numPrice3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numPrice3.FormatType = C1.Win.C1Input.FormatTypeEnum.CustomFormat;
            this.numPrice3.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numPrice3.IsPegged = false;
            this.numPrice3.Location = new System.Drawing.Point(180, 70);
            this.numPrice3.MaxValue = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numPrice3.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice3.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numPrice3.Name = "numPrice3";
            this.numPrice3.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.PostValidatingEvent;
            this.numPrice3.Size = new System.Drawing.Size(91, 21);
            this.numPrice3.TabIndex = 30;
            this.numPrice3.Tag = null;
            this.numPrice3.Value = 0D;
            this.numPrice3.Visible = false;
            this.numPrice3.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.UpDown;
            // 
            // tinyDisp
            // 
            this.tinyDisp.Location = new System.Drawing.Point(121, 50);
            this.tinyDisp.Name = "tinyDisp";
            this.tinyDisp.Size = new System.Drawing.Size(9, 23);
            this.tinyDisp.TabIndex = 31;
            this.tinyDisp.Text = null;
            // 
            // btCancelAll
            // 
            this.btCancelAll.BackColor = System.Drawing.Color.Cyan;
            this.btCancelAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btCancelAll.Location = new System.Drawing.Point(96, 76);
            this.btCancelAll.Name = "btCancelAll";
            this.btCancelAll.Size = new System.Drawing.Size(52, 19);
            this.btCancelAll.TabIndex = 32;
            this.btCancelAll.Tag = "NoTheme";
            this.btCancelAll.Text = "CXL ALL";
            this.btCancelAll.UseVisualStyleBackColor = false;
            this.btCancelAll.Visible = false;
            this.btCancelAll.Click += new System.EventHandler(this.btCancelAll_Click);
            // 
            // txtSymbol
            // 
            this.txtSymbol.AcceptsEscape = false;
            this.txtSymbol.AcceptsReturn = true;
            this.txtSymbol.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSymbol.DisplayFormat.Inherit = ((C1.Win.C1Input.FormatInfoInheritFlags)(((((C1.Win.C1Input.FormatInfoInheritFlags.FormatType | C1.Win.C1Input.FormatInfoInheritFlags.CustomFormat) 
            | C1.Win.C1Input.FormatInfoInheritFlags.NullText) 
            | C1.Win.C1Input.FormatInfoInheritFlags.EmptyAsNull) 
            | C1.Win.C1Input.FormatInfoInheritFlags.TrimEnd)));
            this.txtSymbol.DisplayFormat.TrimStart = false;
            this.txtSymbol.DoLookups = true;
            this.txtSymbol.Location = new System.Drawing.Point(1, 3);
            this.txtSymbol.LookupSource = LookupSymbols.Source.Default;
            this.txtSymbol.Name = "txtSymbol";
            this.txtSymbol.Size = new System.Drawing.Size(108, 18);
            this.txtSymbol.SuppressInitialTextChanged = true;
            this.txtSymbol.TabIndex = 34;
            this.txtSymbol.Tag = null;
            this.txtSymbol.TrimStart = true;
            this.txtSymbol.Visible = false;
            this.txtSymbol.ValueChanged += new System.EventHandler(this.txtSymbol_ValueChanged);
            this.txtSymbol.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSymbol_KeyDown);
            this.txtSymbol.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSymbol_KeyPress);
            // 
            // btHalf
            // 
            this.btHalf.Location = new System.Drawing.Point(373, 5);
            this.btHalf.Margin = new System.Windows.Forms.Padding(0);
            this.btHalf.Name = "btHalf";
            this.btHalf.Size = new System.Drawing.Size(23, 19);
            this.btHalf.TabIndex = 35;
            this.btHalf.Text = "½";
            this.btHalf.UseVisualStyleBackColor = true;
            this.btHalf.Visible = false;
            this.btHalf.Click += new System.EventHandler(this.btHalf_Click);
            // 
            // btX2
            // 
            this.btX2.Location = new System.Drawing.Point(373, 32);
            this.btX2.Margin = new System.Windows.Forms.Padding(0);
            this.btX2.Name = "btX2";
            this.btX2.Size = new System.Drawing.Size(23, 19);
            this.btX2.TabIndex = 36;
            this.btX2.Text = "x2";
            this.btX2.UseVisualStyleBackColor = true;
            this.btX2.Visible = false;
            this.btX2.Click += new System.EventHandler(this.btX2_Click);
            // 
            // btLocateReserve
            // 
            this.btLocateReserve.Location = new System.Drawing.Point(101, 9);
            this.btLocateReserve.Name = "btLocateReserve";
            this.btLocateReserve.Size = new System.Drawing.Size(16, 16);
            this.btLocateReserve.TabIndex = 58;
            this.btLocateReserve.TabStop = false;
            this.btLocateReserve.Visible = false;
            // 
            // btHalted
            // 
            this.btHalted.Location = new System.Drawing.Point(156, 48);
            this.btHalted.Name = "btHalted";
            this.btHalted.Size = new System.Drawing.Size(16, 16);
            this.btHalted.TabIndex = 26;
            this.btHalted.TabStop = false;
            this.btHalted.Visible = false;
            // 
            // cmbAction
            // 
            this.cmbAction.AllowSort = false;
            this.cmbAction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmbAction.Caption = "";
            this.cmbAction.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.cmbAction.ColumnHeaders = false;
            this.cmbAction.ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
            this.cmbAction.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
            this.cmbAction.DeadAreaBackColor = System.Drawing.Color.Empty;
            this.cmbAction.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbAction.FetchRowStyles = true;
            this.cmbAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbAction.Images.Add(((System.Drawing.Image)(resources.GetObject("cmbAction.Images"))));
            this.cmbAction.Location = new System.Drawing.Point(328, 0);
            this.cmbAction.MatchEntryTimeout = ((long)(2000));
            this.cmbAction.MaxDropDownItems = ((short)(15));
            this.cmbAction.MaxLength = 32767;
            this.cmbAction.MouseCursor = System.Windows.Forms.Cursors.Default;
            this.cmbAction.Name = "cmbAction";
            this.cmbAction.RowSubDividerColor = System.Drawing.Color.DarkGray;
            this.cmbAction.Size = new System.Drawing.Size(56, 19);
            this.cmbAction.TabIndex = 59;
            this.cmbAction.FetchRowStyle += new C1.Win.C1List.FetchRowStyleEventHandler(this.cmbAction_FetchRowStyle);
            this.cmbAction.TextChanged += new System.EventHandler(this.cmbAction_TextChanged);
            this.cmbAction.PropBag = resources.GetString("cmbAction.PropBag");
            // 
            // btSubmit
            // 
            this.btSubmit.BackColor = System.Drawing.Color.PaleGreen;
            this.btSubmit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btSubmit.Location = new System.Drawing.Point(328, 24);
            this.btSubmit.Name = "btSubmit";
            this.btSubmit.Size = new System.Drawing.Size(56, 21);
            this.btSubmit.TabIndex = 60;
            this.btSubmit.Tag = "NoTheme";
            this.btSubmit.Text = "SEND";
            this.btSubmit.UseVisualStyleBackColor = false;
            this.btSubmit.Visible = false;
            this.btSubmit.Click += new System.EventHandler(this.btSubmit_Click);
            this.btSubmit.MouseEnter += new System.EventHandler(this.btAction_MouseEnter);
            this.btSubmit.MouseLeave += new System.EventHandler(this.btAction_MouseLeave);
            // 
            // TradeTicketCompactUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btBuy);
            this.Controls.Add(this.btSubmit);
            this.Controls.Add(this.cmbAction);
            this.Controls.Add(this.btLocateReserve);
            this.Controls.Add(this.btHalted);
            this.Controls.Add(this.btX2);
            this.Controls.Add(this.btHalf);
            this.Controls.Add(this.btCancelAll);
            this.Controls.Add(this.numPrice3);
            this.Controls.Add(this.btQtyHalf);
            this.Controls.Add(this.btSell);
            this.Controls.Add(this.labOrderStatus);
            this.Controls.Add(this.tinyEstimateLab);
            this.Controls.Add(this.labOrderEstimate);
            this.Controls.Add(this.numDisplaySize);
            this.Controls.Add(this.pricePeg2);
            this.Controls.Add(this.numPrice2);
            this.Controls.Add(this.cmbSpInst);
            this.Controls.Add(this.cmbRoute);
            this.Controls.Add(this.cmbTIF);
            this.Controls.Add(this.pricePeg1);
            this.Controls.Add(this.numPrice1);
            this.Controls.Add(this.cmbOrderType);
            this.Controls.Add(this.numQTY);
            this.Controls.Add(this.txtSymbol);
            this.Controls.Add(this.tinyDisp);
            this.Controls.Add(this.tinyPrice1);
            this.Controls.Add(this.tinyPrice2);
            this.Name = "TradeTicketCompactUC";
            this.Size = new System.Drawing.Size(451, 107);
            ((System.ComponentModel.ISupportInitialize)(this.numQTY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbOrderType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTIF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbRoute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbSpInst)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pricePeg2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDisplaySize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.labOrderEstimate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btBuy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSell)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btQtyHalf)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPrice3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btCancelAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSymbol)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalf)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btX2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btLocateReserve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btHalted)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btSubmit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
