/*
 * Links the DOM window to its trade account. Transaction and position collections are fetched
 * lazily and push their changes back into the window. Trade flags decide which order fields can be
 * edited, an order-type panel is built on first use, and a default layout order receives the
 * symbol, tick size and account defaults. An account change runs this order: unsubscribe from the
 * old settings, subscribe to the new ones, drop the cached collections, request repopulation, then
 * reapply defaults, flags, button visibility and price increments. TradeUpdateDefaults does the
 * tick-size work at once and hands the control updates to UIPost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Cryptography;

using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Config;

using C1.Win.C1Command;
using C1.Win.C1List;
using C1.Win.C1FlexGrid;
using C1.Win.C1Themes;
using PRIRONOR.RScriptBase;
using System.Data;

using Newtonsoft.Json;
using System.Web;
using System.ComponentModel.Design;
using System.Linq;

/* DOM WINDOW
 */

#pragma warning disable 0659, 0067 // overriding Object.Equals but not Object.GetHashCode
namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// The getter fetches the collection for the current AccountKey on first read and hooks
        /// ItemsChangedDetailed once; the setter acts only on null, and any other value is ignored.
        /// </summary>
        public MTTradeTransactions CurrentTransactions
        {
            get
            {
                // Fetching happens only while the window is open, so after IsClosed a cleared
                // collection stays null and callers must handle a null result.
                if (_currentTransactions == null && !IsClosed)
                {
                    _currentTransactions = MTTradeManager.Current.GetTransactions(AccountKey);
                    if (_currentTransactions != null)
                        _currentTransactions.ItemsChangedDetailed += Transactions_ItemsChangedDetailed;
                }
                return _currentTransactions;
            }
            set
            {
                // The handler is unhooked before the reference is dropped so the old account's
                // collection stops calling into this window; the next read fetches again for
                // whatever AccountKey is current.
                if (value == null && _currentTransactions != null)
                {
                    _currentTransactions.ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
                    _currentTransactions = null;
                }
                // Clearing transactions also clears positions, so one null assignment resets both
                // caches together.
                if (value == null && _currentPositions != null)
                {
                    CurrentPositions = null;
                }
            }
        }

        /// <summary>
        /// Positions follow the same lazy fetch-and-subscribe rule as CurrentTransactions, keyed by
        /// AccountKey and skipped once the window is closed.
        /// </summary>
        public MTTradePositions CurrentPositions
        {
            get
            {
                if (_currentPositions == null && !IsClosed)
                {
                    _currentPositions = MTTradeManager.Current.GetPositions(AccountKey);
                    if (_currentPositions != null)
                        _currentPositions.ItemsChangedDetailed += Positions_ItemsChangedDetailed;
                }
                return _currentPositions;
            }
            set
            {
                if (value == null && _currentPositions != null)
                {
                    _currentPositions.ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
                    _currentPositions = null;
                }
            }
        }

        #region Allow Edit
        /// <summary>
        /// Each AllowEdit_ property tests one bit of CurrentTradeFlags; OnAccountChanged sets the
        /// flags to 0 and then copies them from the trade streamer, so with no streamer every one
        /// of these is false.
        /// </summary>
        public bool AllowEdit_LimitPrice
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditLimitPrice) != 0; }
        }

        public bool AllowEdit_StopPrice
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditStopPrice) != 0; }
        }

        public bool AllowEdit_StopLimitPrice
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditStopLimitPrice) != 0; }
        }

        public bool AllowEdit_QTY
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditQTY) != 0; }
        }

        public bool AllowEdit_OrderType
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditOrderType) != 0; }
        }

        public bool AllowEdit_TIF
        {
            get { return (CurrentTradeFlags & TradeScriptFlags.AllowEditTIF) != 0; }
        }
        #endregion

        #region OrderTypePanel

        /// <summary>
        /// Lets callers skip panel work without reading orderTypePanel, whose getter would build
        /// the panel.
        /// </summary>
        private bool orderTypePanelCreated { get => _orderTypePanel != null; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private OrderTypePanel orderTypePanel
        {
            // The first read creates the panel, docks it at the top of panelMain, wires its three
            // events and seeds it from trade settings; later reads return the same instance.
            get
            {
                if (_orderTypePanel == null)
                {
                    _orderTypePanel = new OrderTypePanel();
                    _orderTypePanel.Dock = DockStyle.Top;
                    _orderTypePanel.ClearAfterOrder = TradeClearCSOrder;
                    _orderTypePanel.Location = new Point(0, 73);
                    _orderTypePanel.Name = "orderTypePanel";
                    _orderTypePanel.Size = new Size(772, 16);
                    _orderTypePanel.TabIndex = 2;
                    _orderTypePanel.Click += OrderTypePanel_Click;
                    _orderTypePanel.AdvancedOrderTypeChanged += OrderTypePanel_AdvancedOrderTypeChanged;
                    _orderTypePanel.ClearAfterOrderChanged += OrderTypePanel_ClearAfterOrderChanged;
                    _orderTypePanel.RememberOrderTypes = TradeRememberOrderTypes;
                    _orderTypePanel.ShowSavedOrderButtons = MTSettings.ACCOUNT_AllowSavedOrders;
                    // A saved order with a conditional type preselects that type on the new panel;
                    // an unconditional saved order leaves the panel's default.
                    if (savedOrder != null && savedOrder.ConditionalType != OrderConditionalType.None)
                    {
                        _orderTypePanel.CurrentOrderTypeValue = savedOrder?.ConditionalType ?? OrderConditionalType.None;
                    }
                    panelMain.Controls.Add(_orderTypePanel);
                    _orderTypePanel.CurrentOrderType = CurrentOrderType;
                }
                return _orderTypePanel;
            }
        }

        /// <summary>Called when saved order has updated, to update the tooltip.</summary>
        private void UpdateSavedOrderDesc()
        {
            // Without this early return, touching orderTypePanel below would construct the whole
            // panel only to set a tooltip.
            if (!orderTypePanelCreated)
                return;

            string tt = null;
            if (savedOrder != null)
            {
                // The GetLeg(-1) leg has its limit and stop prices set to zero on savedOrder
                // itself before the description is built, so the tooltip text carries no prices.
                var lpleg = savedOrder.GetLeg(-1);
                if (lpleg != null)
                {
                    lpleg.LimitPrice = decimal.Zero;
                    lpleg.StopPrice = decimal.Zero;
                }
                tt = (savedOrder as TradeCommand).GetDescription();
                // Line breaks become <br> for the tooltip; with no saved order, or no description,
                // the tooltip is set to null.
                if (tt != null)
                    tt = tt.ReplaceAll("\r\n", "<br>");
            }

            orderTypePanel.OrderTypeTooltip = tt;
        }

        private void OrderTypePanel_Click(object sender, EventArgs e)
        {
            // A click copies the panel's selection back into the window's own CurrentOrderType.
            CurrentOrderType = orderTypePanel.CurrentOrderType;
        }
        #endregion

        private void AccountSettings_Changed(object sender, EventArgs e)
        {
            // Removing then re-adding the handler leaves one subscription on
            // lastSubscribedSettings, then defaults are refreshed with false so the quantity is
            // not reset.
            lastSubscribedSettings.Changed -= AccountSettings_Changed;
            lastSubscribedSettings.Changed += AccountSettings_Changed;
            TradeUpdateDefaults(false);
        }

        /// <summary>
        /// The getter guarantees at least one leg, so GetLeg(0) callers always find one; assigning
        /// null replaces the order with a fresh New order holding one leg.
        /// </summary>
        public Order CurrentLayoutOrder
        {
            get
            {
                if (_currentLayoutOrder.Count == 0)
                    _currentLayoutOrder.AddLeg();
                return _currentLayoutOrder;
            }
            set
            {
                if (value == null)
                {
                    _currentLayoutOrder = new Order(TradeCommandType.New);
                    _currentLayoutOrder.AddLeg();
                }
                else
                {
                    _currentLayoutOrder = value;
                    if (_currentLayoutOrder.Count == 0)
                        _currentLayoutOrder.AddLeg();
                }
            }
        }

        /// <summary>
        /// Resets leg 0 to the window's symbol with zero quantity, uses the last traded price from
        /// UpdatePlaceOrderTickSize as its limit price, then posts the control-dependent half;
        /// UpdateQTY reaches _tradeUpdateDefaults as SymbolChange, true from an account change and
        /// false from a settings change.
        /// </summary>
        private void TradeUpdateDefaults(bool UpdateQTY)
        {
            try
            {
                var leg0 = CurrentLayoutOrder.GetLeg(0);
                leg0.Symbol = StrSymbol;
                leg0.Quantity = 0;
                leg0.LimitPrice = 0;

                leg0.LimitPrice = UpdatePlaceOrderTickSize();

                // The control updates are posted through UIPost instead of run inline, so they
                // happen after this method returns and re-check IsClosed themselves.
                UIPost((a1) =>
                {
                    _tradeUpdateDefaults(UpdateQTY);
                }, null);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Setting 0 stores 0.01 instead, and every set also rebuilds PlacingOrderFormat.
        /// </summary>
        public double PlacingOrderTickSize
        {
            get
            {
                return _placingOrderTick;
            }
            set
            {
                if (value == 0)
                    _placingOrderTick = 0.01;
                else
                    _placingOrderTick = value;
                // The format gets as many fixed decimals as the tick string minus two characters,
                // plus three optional ones: 0.25 gives "0.25", length 4, so "###########0.00###";
                // 1 or 10 gives length 1 or 2, so "###########0.###".
                var strvalCTS = _placingOrderTick.ToString("###########0.######", MTSettings.AppCulture);
                if (strvalCTS.Length > 2)
                    PlacingOrderFormat = "###########0." + "00000000".Substring(0, strvalCTS.Length - 2) + "###";
                else
                    PlacingOrderFormat = "###########0.###";
            }
        }

        /// <summary>
        /// With no Account, nothing changes and 0 is returned. Symbol data is taken from the
        /// account site's streamer, and the stored symbol list is the fallback. The result becomes
        /// the tick size and the returned last price. Before returning, the layout order is marked
        /// as New with an order type, its GetLeg(-1) leg is set to Limit, and the account applies
        /// its own defaults to it.
        /// </summary>
        private decimal UpdatePlaceOrderTickSize()
        {
            decimal lastPlacingOrderLimitPrice = decimal.Zero;

            if (Account != null)
            {
                SymbolData symData = null;
                var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(Account.SiteID, null, null, false, "DOMWindow.Trade.SetOrderDefaults", false);
                if (streamer != null)
                {
                    symData = streamer.GetSymbolDataForL1(StrSymbol);
                }
                if (symData == null)
                    symData = MTSettings.CurrentApp.SDATA.FindSymbolItem(StrSymbol, true);
                if (symData != null)
                {
                    //SQA-4466 a convert from double (Last) to decimal caused an exception for the value 4.5573441199691D.
                    try
                    {
                        // A Last value that does not convert to decimal throws; the catch logs the
                        // value and keeps the returned price at 0.
                        lastPlacingOrderLimitPrice = symData.Last.ToDecimal();
                    }
                    catch (Exception ex)
                    {
                        lastPlacingOrderLimitPrice = 0;
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format(@"DOM error with SymData.Last: {0} decimal conversion?", symData.Last), null, ex);
                    }
                    PlacingOrderTickSize = ((float)symData.MinTickSize).ToDouble();
                }
                else
                    PlacingOrderTickSize = 0;

                // The update-type flags and the Limit order type are set on the layout order
                // before Account.SetOrderDefaults sees it.
                CurrentLayoutOrder._lastUpdateType = OrderUpdateType.New | OrderUpdateType.OrderType;
                CurrentLayoutOrder.GetLeg(-1).OrderType = OrderType.Limit;
                Account.SetOrderDefaults(CurrentLayoutOrder);
            }
            return lastPlacingOrderLimitPrice;
        }

        private void _tradeUpdateDefaults(bool SymbolChange)
        {
            // This runs later through UIPost, so it returns if the window closed or was disposed
            // in the meantime.
            if (IsClosed || IsDisposed)
                return;
            OldMinQtyWidth = 0;
            // InTradeUpdateDefaults is true for the whole body and is cleared in finally, even
            // when a step throws.
            InTradeUpdateDefaults = true;
            try
            {
                var leg0 = CurrentLayoutOrder.GetLeg(0);
                // The account's quantity and price spin lists feed the spin controls; with no
                // account the previous increments stay.
                if (Account != null)
                {
                    ribTradeQty.SetCustomIncrements(Account.TA_QTY_Spins);
                    SetCustomPriceIncrements(Account.TA_PRICE_Spins);
                    qtyPanel.SetCustomIncrements(Account.TA_QTY_Spins);
                }
                TradePopulateTIF();
                TradePopulateSpInst();
                TradePopulateRoute();
                // Quantity defaults apply only on a symbol change. A zero quantity takes the
                // layout's TradeQuantity when TRADE_DoNotDefaultQTY is set. Outside crypto the
                // quantity is truncated to a whole number, so 2.7 becomes 2 and 0.4 becomes 0, and
                // a zero result leaves ribTradeQty and _lastQTYDefault untouched. Crypto keeps
                // fractional amounts such as 0.4.
                if (SymbolChange && leg0 != null)
                {
                    if (leg0.Quantity == 0 && MTSettings.TRADE_DoNotDefaultQTY)
                        leg0.Quantity = (_layoutParams as MTLayoutDOM)?.TradeQuantity ?? 0;


                    if (leg0.Quantity > 0)
                    {
                        var iscrypto = IsCryptoCurrency || IsCryptoSite;
                        //SQA-6050, allow fractional quantities for crypto
                        if (!iscrypto)
                            //SQA-4276 Do not add an extra quantity.
                            leg0.Quantity = PRIRONOR.Shared.MTUtil.MTTruncate(leg0.Quantity, 0);
                        if (leg0.Quantity > 0)
                        {
                            ribTradeQty.Value = leg0.Quantity;
                            _lastQTYDefault = leg0.Quantity;
                        }
                    }
                }
                // Runs even when SymbolChange is false, after the lists have been repopulated.
                UpdateBusinessLogic();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                InTradeUpdateDefaults = false;
            }
        }

        protected override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            // Unhooks the old parent settings before the base switch, so a settings change on the
            // old account no longer reapplies defaults here.
            if (lastSubscribedSettings != null)
                lastSubscribedSettings.Changed -= AccountSettings_Changed;
            return base.OnAccountChanging(oldAccount, newAccount);
        }

        /// <summary>
        /// Use this to do special streamer stuff when the account is created or changed.
        /// This will be in addition to the standard account stuff.
        /// </summary>
        protected override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            // Quantity panel updates are paused for the whole switch and resumed in finally, even
            // when a step throws.
            qtyPanel.PauseUpdates(true);
            try
            {
                // Only a new account with a Parent is subscribed; otherwise lastSubscribedSettings
                // keeps the old object, already unhooked in OnAccountChanging.
                if (newAccount != null && newAccount.Parent != null)
                {
                    lastSubscribedSettings = newAccount.Parent;
                    lastSubscribedSettings.Changed += AccountSettings_Changed;
                }
                _lastTotalFillsQTY = 0;

                var tStr = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(newAccount);
                // The min-tick handler is taken only when the trade streamer is the concrete
                // Streamer type; otherwise it becomes null.
                _streamMinTickSize = (tStr as PRIRONOR.Streamer.Streamer)?.MinTickSizeHandler;

                base.OnAccountChanged(oldAccount, newAccount);

                // Nulling both caches unhooks the old account's collections; the repopulation that
                // follows reads the getters again, which fetch for the new AccountKey.
                CurrentTransactions = null;
                CurrentPositions = null;
                TradePopulateAccountData(getTrans: true, getPos: true);
                TradeUpdateDefaults(true);
                SetCustomPriceIncrements(newAccount?.TA_PRICE_Spins);
                // The flags are zeroed first, so without a trade streamer all editing permissions
                // end up off.
                CurrentTradeFlags = 0;
                if (tStr != null)
                    CurrentTradeFlags = tStr.TradeFlags;
                btFlatten.Visible = CanFlatten;
                btReverse.Visible = CanReverse;

                UIPost((a1) =>
                {
                    UpdateSourcePanel();
                }, null);
                // The order-type panel is touched, and so built, only when ShowOrderTypes is set
                // and ticket settings exist.
                if (ShowOrderTypes)
                {
                    var ats = CurrentTradeTicketSettings;
                    if (ats != null)
                    {
                        orderTypePanel.UpdateEnabledOrderTypes(ats.OrderType, "DOM:" + newAccount?.SiteID);
                        orderTypePanel.UpdateEnabledConditionalTypes(ats.ConditionalType);
                    }
                }
                UpdateLocateReserveButton();
            }
            finally
            {
                qtyPanel.PauseUpdates(false);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanFlatten
        {
            // Without ticket settings flattening is allowed. Otherwise the Flatten command bit is
            // required, and if account-type preferences exist for the symbol their ShowActions
            // must also include Flatten; missing preferences do not block it.
            get
            {
                var result = false;
                var ts = CurrentTradeTicketSettings;
                if (ts == null) return true;
                result = (ts.CommandType & TradeCommandType.Flatten) != TradeCommandType.None;
                if (result)
                {
                    var prefs = GetAccountTypePrefs(Symbol.Symbol);
                    result = prefs == null || (prefs.ShowActions & OrderAction.Flatten) != OrderAction.None;
                }
                return result;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanReverse
        {
            // Same rule as CanFlatten, using the Reverse bits: true with no ticket settings, else
            // the command bit plus Reverse in ShowActions whenever preferences exist.
            get
            {
                var result = false;
                var ts = CurrentTradeTicketSettings;
                if (ts == null) return true;
                result = (ts.CommandType & TradeCommandType.Reverse) != TradeCommandType.None;
                if (result)
                {
                    var prefs = GetAccountTypePrefs(Symbol.Symbol);
                    result = prefs == null || (prefs.ShowActions & OrderAction.Reverse) != OrderAction.None;
                }
                return result;
            }
        }

        #region Custom Price Increments
        private bool SETTINGS_AntiAliasLines { get; set; }

        /// <summary>
        /// Builds two index-aligned arrays of price thresholds and increments, sorted by threshold.
        /// Keys of 0 or less and repeated keys are dropped, and the first occurrence wins. A null,
        /// empty or fully rejected list keeps the previous arrays.
        /// </summary>
        void SetCustomPriceIncrements(List<KeyVal> custInc)
        {
            if (custInc == null || custInc.Count == 0)
                return;
            var cInc = new SortedDictionary<decimal, decimal>();
            decimal key = 0;
            decimal val = 0;
            for (int i = 0; i < custInc.Count; i++)
            {
                key = custInc[i].K.TryParse(0M);
                val = custInc[i].V.TryParse(0M);
                if (key > 0 && !cInc.ContainsKey(key))
                    cInc.Add(key, val);
            }
            if (cInc.Count == 0)
                return;
            // A final entry at int.MaxValue repeats the last increment. Example:
            // ("10","0.01"),("1","0.001") gives levels 1, 10, 2147483647 with increments 0.001,
            // 0.01, 0.01.
            var lastpair = cInc.Last();
            if (lastpair.Key < int.MaxValue)
                cInc.Add(int.MaxValue, lastpair.Value);
            _incLevel = cInc.Keys.ToArray();
            _incValue = cInc.Values.ToArray();
        }

        #endregion
    }
}
