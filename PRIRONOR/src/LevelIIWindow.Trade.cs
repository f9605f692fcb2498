/*
 * Runs the trading side of the Level II window. It creates the compact trade ticket control inside
 * panTradeTicketUC on demand and keeps the ticket quantity in step with the qtyPanel tabs and the
 * balances panel. It also shows or hides the ticket, balances, quantity and saved-order panels.
 * Turning trading on subscribes to trade-manager command completion and repopulates accounts, then
 * a 100 ms delayed action loads the ticket and seeds an order for the window symbol; turning it
 * off drops the cached transaction and position collections. Those collections are fetched lazily
 * per AccountKey under locks, and their change events trigger account-data refreshes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Threading;

using PRIRONOR.Shared;
using PRIRONOR.Trading;
using RegWin;
using PRIRONOR.Streamer;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using PRIRONOR.HelpProvider;
using PRIRONOR.Util;
using PRIRONOR.MTLookup;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        /// <summary>
        /// Builds the ticket control once and reuses it on later calls. The ticket is created by
        /// reflection from its own assembly and hooked to this window. TradeUC stays null when
        /// creation fails, so a later call tries again.
        /// </summary>
        private void LoadTradeUC()
        {
            if (MTLogging.Level(10)) Trace.WriteLine("LevelII.Trade.LoadTradeUC START. TradeUC is " + ((TradeUC == null)  ? "NULL" : "not NULL"));

            // Once the ticket exists, only the panel's visibility (from TradeShowTicket) and its
            // dock side (from the TRADE_L2_TicketOnButtom setting) are re-applied.
            if (TradeUC != null)
            {
                panTradeTicketUC.Visible = TradeShowTicket;
                if (MTSettings.TRADE_L2_TicketOnButtom)
                    panTradeTicketUC.Dock = DockStyle.Bottom;
                else
                    panTradeTicketUC.Dock = DockStyle.Top;
                return;
            }

            var type = typeof(TradeTicketCompactUC);
            TradeTicketBaseUC newUC = null;

            // The AppStarting cursor marks the load as busy, and the finally block restores the
            // Default cursor on early return or exception too.
            Cursor = Cursors.AppStarting;
            try
            {
                string className = type.FullName;
                if (string.IsNullOrWhiteSpace(className))
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("LevelII.Trade.LoadTradeUC FAILED - class is NULL");
                    return;
                }

                // CreateInstance needs a public parameterless constructor, and the "as" cast
                // yields null instead of throwing if the object is not a TradeTicketBaseUC.
                newUC = type.Assembly.CreateInstance(className) as TradeTicketBaseUC;
                if(newUC == null)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("LevelII.Trade.LoadTradeUC FAILED to create class " + className);
                    return;
                }
                
                newUC.Dock = DockStyle.Fill;

                // Quantity edits in the ticket flow back into qtyPanel and the saved layout
                // through CurrentUC_CurrentQTYChanged.
                newUC.CurrentQTYChanged += CurrentUC_CurrentQTYChanged;
                newUC.CustProcessCmdKey += CustProcessCmdKey;
            }
            catch(Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex); }
            finally { Cursor = Cursors.Default; }

            if(newUC != null)
            {
                newUC.ChangeFontSize(BaseFontSize + FontSizeIncrease);

                panTradeTicketUC.Controls.Add(newUC);
                panTradeTicketUC.Visible = TradeShowTicket;

                newUC.ChangeFontSize(BaseFontSize + FontSizeIncrease);
            }

            // Assigned outside the try block, so a control created before an exception is still
            // kept and was still added to the panel above.
            TradeUC = newUC;

            // The quantity tabs are refreshed only after TradeUC is set, so they read from the new
            // ticket.
            qtyPanel.UpdateTabs(true);
        }
        /// <summary>
        /// When the ticket docks at the bottom, 3 pixels are added to the requested height, so 120
        /// becomes 123. The panel is resized only when the result differs from its current height.
        /// </summary>
        public void UpdateUCHeight(int newValue)
        {
            if (MTSettings.TRADE_L2_TicketOnButtom)
                newValue += 3;

            if (panTradeTicketUC.Height == newValue) return;

            panTradeTicketUC.Height = newValue;
        }

        /// <summary>
        /// Mirrors the ticket quantity into qtyPanel, allowing small fractional values only for
        /// crypto symbols. It also stores the quantity in a Level II layout, where
        /// SetTradingEnabled can read it back as TradeQuantity.
        /// </summary>
        private void CurrentUC_CurrentQTYChanged(object sender, EventArgs e)
        {
            qtyPanel.AllowSmallValues = IsCryptoCurrency;
            qtyPanel.CurrentValue = Convert.ToDouble((sender as TradeTicketBaseUC).CurrentQTY);

            if(_layoutParams is MTLayoutLevelII)
                (_layoutParams as MTLayoutLevelII).TradeQuantity = (sender as TradeTicketBaseUC).CurrentQTY;
        }

        /// <summary>
        /// Turns a clicked percentage of a currency balance into an order quantity. A base-currency
        /// amount is used as is; any other currency is divided by a price and capped by the trade
        /// streamer's maximum. For example, Quantity 1000 at Percent 50 gives 500; at a price of
        /// 250 that becomes 2.
        /// </summary>
        private void BalancesPanel_CurrencyClick(object sender, BalalncePanelClickedEventArgs e)
        {
            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"LevelIIWindow.Trade.balancesPanel_CurrencyClick - Currency={e.Currency}, QTY={e.Quantity} on {SafeText}");

                double currencyAmount = e.Quantity;

                double newTradeQTYAmount = (currencyAmount * e.Percent / 100);

                double newQTY = 0;
                if (e.Currency == balancesPanel.BaseCurrency)
                    newQTY = newTradeQTYAmount;
                else
                {
                    // The price is taken from the leg's limit price for non-market orders; when
                    // that is 0, the larger of the last quote and the ask is used.
                    double currentPrice = 0;
                    TradeLeg leg = CurrentOrder?.GetLeg(-1);
                    if (leg != null && leg.OrderType != OrderType.Market)
                        currentPrice = (double)(decimal)leg.LimitPrice;

                    if(currentPrice ==0)
                        currentPrice = Math.Max(QuoteLast, (QuoteSymbolData as StoredData.SymbolData)?.Ask ?? 0);

                    // With no usable price, newQTY stays 0 and the check below returns without
                    // changing the ticket.
                    if (currentPrice > 0)
                        newQTY = newTradeQTYAmount / currentPrice;

                    if (Account != null)
                    {
                        var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account) as Streamer.Streamer;
                        if(streamer != null)
                            newQTY = Math.Min(newQTY, streamer.TradeGetMaxQTY(currencyAmount, CurrentOrder, currentPrice));
                    }
                }

                // Skips zero results and results within 1e-8 of the current quantity, so
                // re-clicking the same balance does not rewrite the ticket.
                if(newQTY == 0 || Math.Abs((double)CurrentQTY - newQTY) < 0.00000001)
                    return;

                CurrentQTY = (decimal)MTUtil.MTTruncate(newQTY, 8);
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex); }
        }

        /// <summary>
        /// Turns a clicked balance value into a quantity: value divided by price, then by the
        /// contract's CostMultiplier for the leg symbol. For example, Value 10000 at price 50 with
        /// multiplier 100 gives 2. Negative values are ignored, and the finally block logs the
        /// intermediate values even after an early return or exception.
        /// </summary>
        private void BalancesPanel_BalanceClick(object sender, BalalncePanelClickedEventArgs e)
        {
            double currencyAmount = 0;
            double currentPrice = 0;
            double newQTY = 0;
            TradeLeg leg = null;
            
            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"LevelIIWindow.Trade.BalancesPanel_BalanceClick - Key={e.Key}, Value={e.Value} Symbol={balancesPanel.Symbol} on {SafeText}");

                if (e.Value < 0) return;

                currencyAmount = e.Value;

                leg = CurrentOrder?.GetLeg(-1);
                if (leg != null && leg.OrderType != OrderType.Market)
                    currentPrice = (double)(decimal)leg.LimitPrice;

                // Uses the same price preference as BalancesPanel_CurrencyClick: limit price for
                // non-market legs, otherwise the larger of last and ask.
                if (currentPrice == 0)
                    currentPrice = Math.Max(QuoteLast, (QuoteSymbolData as StoredData.SymbolData)?.Ask ?? 0);

                if (currentPrice > 0)
                    newQTY = currencyAmount / currentPrice;

                MTSymbolContract contract = new MTSymbolContract(leg?.Symbol);
                newQTY = newQTY / contract.CostMultiplier;

                if (newQTY == 0 || Math.Abs((double)CurrentQTY - newQTY) < 0)
                    return;

                // Passes 0 digits to MTTruncate here, where the currency-click path passes 8.
                CurrentQTY = (decimal)MTUtil.MTTruncate(newQTY, 0);
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex); }
            finally
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"LevelIIWindow.Trade.BalancesPanel_BalanceClick FINISHED - currencyAmount={currencyAmount}, currentPrice={currentPrice} newQTY={newQTY} CurrentQTY={CurrentQTY} OrderType={leg?.OrderType} leg.LimitPrice={leg?.LimitPrice} on {SafeText}");
            }
        }

        /// <summary>
        /// Pushes a quantity chosen on the tabs into the ticket. Changes within 1e-9 of the current
        /// ticket quantity are ignored, so a value just copied from the ticket by
        /// CurrentUC_CurrentQTYChanged is not written back.
        /// </summary>
        private void qtyPanel_ValueChanged(object sender, EventArgs e)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"LevelIIWindow.Trade.qtyPanel_ValueChanged - CurrentQTY={CurrentQTY}, qtyPanel.CurrentValue={qtyPanel.CurrentValue} on {SafeText}");

            if (Math.Abs((double)CurrentQTY - qtyPanel.CurrentValue) < 0.000000001)
                return;

            // Casting a double outside decimal's range throws OverflowException, so such values
            // are dropped rather than cast.
            if (qtyPanel.CurrentValue < (double)Decimal.MaxValue && qtyPanel.CurrentValue > (double)Decimal.MinValue)
                CurrentQTY = (decimal)qtyPanel.CurrentValue;
        }

        /// <summary>
        /// Flatten and Reverse share TRADE_FlattenReverse and differ only in the command type
        /// passed.
        /// </summary>
        private void ribBTTradeFlatten_Click(object sender, EventArgs e)
        {
            TRADE_FlattenReverse(TradeCommandType.TradeFlatten);
        }
        private void ribBTTradeReverse_Click(object sender, EventArgs e)
        {
            TRADE_FlattenReverse(TradeCommandType.TradeReverse);
        }

        private void ribBtClear_Click(object sender, EventArgs e)
        {
            ClearOrder();
        }

        /// <summary>
        /// The ribbon toggle drives the ticket visibility through SetTradeShowTicket.
        /// </summary>
        private void ribBtTradeShow_PressedChanged(object sender, EventArgs e)
        {
            Trace.WriteLine($"LevelIIWindow.ribBtTradeShow_PressedChanged  TradeShowTicket={TradeShowTicket}  ribBtTradeShow.Pressed={ribBtTradeShow.Pressed}  form={SafeText}");

            SetTradeShowTicket(ribBtTradeShow.Pressed);
        }

        private void ribBtTradeAutoHide_PressedChanged(object sender, EventArgs e)
        {
            TradeTicketAutoHide = ribBtTradeAutoHide.Pressed;
        }

        /// <summary>
        /// Does nothing while trading is disabled, or when the value is unchanged and force is
        /// false. Calls from other threads are re-posted to the UI thread; the re-posted call
        /// passes no force, so it repeats the unchanged-value test.
        /// </summary>
        private void SetTradeShowTicket(bool value, bool force = false)
        {
            if (!TradingEnabled || (!force && TradeShowTicket == value)) return;

            if (InvokeRequired)
            {
                UIPost(delegate (object a)
                {
                    if (IsClosed || IsDisposed) return;
                    SetTradeShowTicket(value);
                });
            }
            else
            {
                // Setting Pressed here keeps the ribbon toggle in step when the change did not
                // come from the toggle itself.
                ribBtTradeShow.Pressed = value;
                TradeShowTicket = value;

                // Passes false so the visibility refresh does not recalculate panel positions.
                _setTradeShowTicket(false);
            }
        }
        /// <summary>
        /// Posts a visibility refresh to the UI thread. The ticket needs trading enabled and
        /// TradeShowTicket on, and balances, quantity tabs and saved-order types each also need
        /// their own setting. Panel positions are recalculated only when updatePosition is true and
        /// trading is enabled.
        /// </summary>
        private void _setTradeShowTicket(bool updatePosition = true)
        {
            UIPost(delegate (object a)
            {
                if (IsClosed || IsDisposed) return;

                panTradeTicketUC.Visible = _tradingEnabled && TradeShowTicket;
                balancesPanel.Visible = _tradingEnabled && TradeShowTicket && ShowTradeBalances;
                qtyPanel.Visible = _tradingEnabled && TradeShowTicket && ShowTradeQTYTabs;

                bool showOrderTypes = _tradingEnabled && TradeShowTicket && MTSettings.ACCOUNT_AllowSavedOrders && TradeShowSavedOrders;
                // The order-type panel is touched only when it should show or has already been
                // created, so it is not built just to be hidden.
                if (showOrderTypes || orderTypePanelCreated)
                {
                    orderTypePanel.Visible = showOrderTypes;
                    orderTypePanel.UpdateButtonColors();
                }

                if (_tradingEnabled && updatePosition)
                    UpdatePanelPositions();
            });
        }

        /// <summary>
        /// Remove outstanding order
        /// </summary>
        private void ClearOrder()
        {
            if (MTLogging.Level(10)) Trace.WriteLine("LevelIIWindow.ClearOrder() form=" + SafeText);

            CurrentOrder = null;

            if (Account != null)
                Account.SetOrderDefaults(CurrentOrder, null, PricePegMode.None);

            // After account defaults are applied, the leg's limit, stop and quantity are forced to
            // 0 before the reload, so the reloaded ticket starts blank.
            TradeLeg leg = CurrentOrder.GetLeg(-1);
            leg.LimitPrice = 0;
            leg.StopPrice = 0;
            leg.Quantity = 0;

            ReloadOrder(true, false, OrderUpdateType.QuteTime);
        }

        /// <summary>
        /// UI current QTY setting
        /// </summary>
        public decimal CurrentQTY
        {
            get
            {
                // Reads 0 and ignores writes while no ticket control exists, for example before
                // the delayed load in SetTradingEnabled has run.
                return TradeUC?.CurrentQTY ?? 0;
            }

            set
            {
                if(TradeUC != null)
                    TradeUC.CurrentQTY = value;
            }
        }

        /// <summary>
        /// Set UI trade settings
        /// </summary>
        private void UpdateTradingConfigured()
        {
            if (IsClosed || IsDisposed) return;

            Level2TradingEnabled = MTSettings.TradingIsConfigured;

            // The configure button shows only while trading is not configured; hotkeys and saved
            // orders need both ShowHotkeys and a configured trading setup.
            ribBTTradeCONFIGURE.Visible = !MTSettings.TradingIsConfigured;
            ribBtHotkeys.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;
            ribBtSavedOrders.Visible = MTSettings.ShowHotkeys && MTSettings.TradingIsConfigured;
        }

        /// <summary>
        /// Ignored until accounts are populated. The base handler runs first, then the ribbon
        /// refresh is posted to the UI thread.
        /// </summary>
        protected override void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            if (!accountsPopulated)
                return;

            base.TradeSites_ValueChanged(sender, e);

            UIPost(delegate (object a)
            {
                if (IsClosed || IsDisposed) return;
                UpdateTradingConfigured();
            });
        }

        private bool _level2TradingEnabled;
        /// <summary>
        /// The getter combines the stored flag with the ACCOUNT_ChartTrading setting and
        /// TradingEnabled, so the setter alone cannot turn it on.
        /// </summary>
        private bool Level2TradingEnabled
        {
            get
            {
                return _level2TradingEnabled && MTSettings.ACCOUNT_ChartTrading && TradingEnabled;
            }

            set
            {
                _level2TradingEnabled = value;
            }
        }

        public override bool TradingEnabled
        {
            get { return _tradingEnabled; }
            // The setter goes through SetTradingEnabled without force.
            protected set { SetTradingEnabled(value, false); }
        }

        /// <summary>
        /// Applies the enabled state to the ribbon and controls, then returns early when nothing
        /// changed or the form is not loaded yet. Otherwise it rewires trade-manager events and
        /// account data for the new state.
        /// </summary>
        private void SetTradingEnabled(bool value, bool force)
        {
            // These ribbon groups are updated only on the UI thread; the other buttons below are
            // set on whatever thread calls.
            if(!InvokeRequired)
            {
                ribToolBarTradingWindows.Enabled = ribToolbarTradingAccount.Enabled
                    = ribGroupTradeAction.Enabled = value;
            }

            BorderShown = value;

            if (MTLogging.Level(10)) Trace.WriteLine($"LevelII.Trade.TradingEnabled.SET - NEW value={value}, OLD value={_tradingEnabled}, force={force}");

            // A value counts as unchanged until the form is loaded. Forcing with true overrides
            // this, so the enable path runs again.
            bool sameValue = (_tradingEnabled == value) || !IsLoaded;

            if (force && value)
                sameValue = false;

            _tradingEnabled = value;

            ribBtSavedOrders.Enabled = value;

            ribBtTradeShow.Enabled = value;
            ribBtTradeAutoHide.Enabled = value;
            ribCBShowOpenOrders.Enabled = value;

            // The order is reseeded when forced, or when enabling and the current order's symbol
            // differs from the window symbol.
            bool loadOrder = force || (value && CurrentOrder.GetSymbol() != StrSymbol);

            if (sameValue) return;

            // Removing the handler before the conditional add keeps at most one subscription from
            // this window.
            MTTradeManager.Current.CommandCompleted -= this.TradeManager_CommandCompleted;

            // Clearing the caches detaches their change handlers, so the getters fetch again for
            // the new AccountKey, which is null while trading is disabled.
            CurrentTransactions = null;
            CurrentPositions = null;

            if (value)
            {
                MTTradeManager.Current.CommandCompleted += this.TradeManager_CommandCompleted;
                PopulateAccounts();
                TradePopulateAccountData();

                if (MTLogging.Level(10)) Trace.WriteLine("LevelII.Trade.TradingEnabled.SET - before LOAD UC DelayedAction");
                // After 100 ms on the window's sync context, this loads the ticket, seeds a
                // one-leg order for StrSymbol, and subscribes the stream if trading is still on
                // and quotes are inactive. With TRADE_DoNotDefaultQTY set, the leg takes the
                // layout's saved TradeQuantity, or 0 when the layout is not a Level II layout.
                MTDelayedAction.DelayedAction(100, delegate
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("LevelII.Trade.TradingEnabled.SET - INSIDE LOAD UC DelayedAction");
                    LoadTradeUC();
                    if (loadOrder)
                    {
                        OrderUpdateType orderUpdateType = OrderUpdateType.QuteTime;

                        Order order = new Order();
                        TradeLeg leg = order.AddLeg();

                        leg.Symbol = StrSymbol;

                        if (MTSettings.TRADE_DoNotDefaultQTY)
                            leg.Quantity = (_layoutParams as MTLayoutLevelII)?.TradeQuantity ?? 0;

                        SetOrder(order, orderUpdateType, false);
                    }

                    if (_tradingEnabled && !QuotesActive)
                        StreamSubscribe(true, true);
                }, "LevelIIWindow.Trade: SetTradingEnabled", null, GetSyncContext, default(CancellationToken), true);
            }
            else
            {
                // When disabling, the stream is unsubscribed only if quotes are not active.
                if(!QuotesActive)
                    StreamUnsubscribe(null, false);
            }
            // Runs for both enable and disable, including panel position updates.
            _setTradeShowTicket();
        }

        /// <summary>
        /// Removing then re-adding the handler leaves exactly one subscription on
        /// lastSubscribedSettings before the trade defaults are refreshed.
        /// </summary>
        private void AccountSettings_Changed(object sender, EventArgs e)
        {
            lastSubscribedSettings.Changed -= AccountSettings_Changed;
            lastSubscribedSettings.Changed += AccountSettings_Changed;
            TradeUpdateDefaults(false);
        }

        private MTTradeTransactions _currentTransactions;
        /// <summary>
        /// Fetches the account's transactions on first read under _currentTransLock, skipping the
        /// fetch once the window is closed, and attaches the change handler. The setter only
        /// clears: a non-null value is ignored, and clearing also clears CurrentPositions.
        /// </summary>
        public MTTradeTransactions CurrentTransactions
        {
            get
            {
                lock (_currentTransLock)
                {
                    if (_currentTransactions == null && !IsClosed)
                    {
                        _currentTransactions = MTTradeManager.Current.GetTransactions(this.AccountKey);

                        if (_currentTransactions != null)
                        {
                            _currentTransactions.ItemsChangedDetailed += new ItemChangedDetailedEventHandler(Transactions_ItemsChangedDetailed);
                        }
                    }
                    return _currentTransactions;
                }
            }
            set
            {
                lock (_currentTransLock)
                {
                    if (value == null && _currentTransactions != null)
                    {
                        _currentTransactions.ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
                        _currentTransactions = null;
                    }
                }

                // Positions are cleared outside the transactions lock; their own setter takes
                // _currentPosLock.
                if (value == null && _currentPositions != null)
                {
                    CurrentPositions = null;
                }
            }
        }

        /// <summary>
        /// After disposal the handler detaches itself from the sender. Single-item changes for
        /// other symbols are ignored; multi-item changes refresh all account data (null order ID),
        /// while a single item passes its OrderID.
        /// </summary>
        private void Transactions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args)
        {
            if (IsDisposed)
            {
                (sender as MTTradeTransactions).ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
            }
            else
            {
                if (!args.IsMultiItem && args.Symbol != StrSymbol)
                    return;

                if (MTLogging.Level(10)) Trace.WriteLine($"LevelIIWindow.Trade - Transactions_ItemsChangedDetailed: WinSymbol={StrSymbol}, args={args}, SafeText={SafeText}");
                TradePopulateAccountData(args.IsMultiItem ? null : args.OrderID);
            }
        }

        private MTTradePositions _currentPositions;
        /// <summary>
        /// Uses the same lazy, lock-guarded fetch as CurrentTransactions, with
        /// Positions_ItemsChangedDetailed attached on first fetch. Only null is acted on by the
        /// setter.
        /// </summary>
        public MTTradePositions CurrentPositions
        {
            get
            {
                lock (_currentPosLock)
                {
                    if (_currentPositions == null && !IsClosed)
                    {
                        _currentPositions = MTTradeManager.Current.GetPositions(this.AccountKey);

                        if (_currentPositions != null)
                            _currentPositions.ItemsChangedDetailed += new ItemChangedDetailedEventHandler(Positions_ItemsChangedDetailed);
                    }
                    return _currentPositions;
                }
            }
            set
            {
                lock (_currentPosLock)
                {
                    if (value == null && _currentPositions != null)
                    {
                        _currentPositions.ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
                        _currentPositions = null;
                    }
                }
            }
        }

        public override string AccountKey
        {
            // Returns null while trading is disabled, so the transaction and position fetches get
            // no account key.
            get =>  TradingEnabled ? base.AccountKey  : null;
            set => base.AccountKey = value; 
        }

        protected override void PopulateAccounts()
        {
            // Accounts are populated only while trading is enabled.
            if (TradingEnabled)
                base.PopulateAccounts();
        }

        /// <summary>
        /// Finds the position for the current order's symbol and shows it. On crypto sites, only
        /// CryptoStock and CryptoStockForex symbols read an available balance, and other symbol
        /// types stay at 0. Elsewhere, the first matching position supplies quantity, paid amount
        /// and unrealized gain.
        /// </summary>
        private void UpdatePositions()
        {
            double posQTY = 0;
            double posPAID = 0;
            double posGAIN = 0;

            string orderSymbol = CurrentOrder.GetLeg(-1)?.Symbol;

            if (!string.IsNullOrEmpty(orderSymbol))
            {
                if (IsCryptoSite)
                {
                    MTSymbolContract contract = new MTSymbolContract(orderSymbol);
                    switch (contract.SymbolType)
                    {
                        case SymbolType.CryptoStock:
                        case SymbolType.CryptoStockForex:
                            var cryptoResult = MTTradeManager.Current.CryptoGetBalance(contract.Symbol, AccountKey);
                            if (cryptoResult != null)
                                posQTY = cryptoResult.Available;
                            break;
                    }
                }
                else
                {
                    if(CurrentPositions != null)
                    {
                        MTTradePosition currentPosition = CurrentPositions.Items.FirstOrDefault(X => X.Symbol == orderSymbol);
                        if (currentPosition != null)
                        {
                            posQTY = currentPosition.QTY;
                            posPAID = currentPosition.Paid;
                            posGAIN = currentPosition.GetGainUnrealized(lastSymData);
                        }
                    }
                }
            }


            // qtyPanel is updated straight away, while the label changes are posted to the UI
            // thread.
            qtyPanel.UpdatePosition(posQTY, posPAID);


            UIPost(delegate (object a)
            {
                if (IsClosed || IsDisposed) return;

                Color back = Color.Empty;
                Color fore = Color.Empty;

                // Zero shows the NO POSITION text in labelChange's colors. Otherwise long
                // positions (quantity > 0) use the long colors and short positions use the short
                // colors.
                if (posQTY == 0)
                {
                    back = labelChange.BackColor;
                    fore = labelChange.ForeColor;

                    labelValPosQTY.Text = PRIRONOR.Util.MTTranslate.Main.GetMiscString("NOPOSITION", "NO POSITION", true);
                    labelValPosPAID.Text = "";
                }
                else
                {
                    labelValPosQTY.Text = posQTY.ToString(MTSettings.QuantityFormat, MTSettings.AppCulture);

                    string gain = posPAID.ToString(MTSettings.PriceFormat, MTSettings.AppCulture);
                    // Gain is appended in parentheses only when non-zero, so a paid amount with a
                    // gain of -30 shows as the paid value followed by (-30) in PriceFormat.
                    if (posGAIN != 0)
                        gain += " (" + posGAIN.ToString(MTSettings.PriceFormat, MTSettings.AppCulture) + ")";

                    labelValPosPAID.Text = gain;

                    if (posQTY > 0)
                    {
                        back = TradeQTYTabs.POS_LongBackColor;
                        fore = TradeQTYTabs.POS_LongForeColor;
                    }
                    else
                    {
                        back = TradeQTYTabs.POS_ShortBackColor;
                        fore = TradeQTYTabs.POS_ShortForeColor;
                    }
                }

                labelValPosQTY.BackColor = back;
                labelValPosQTY.ForeColor = fore;

                AdjustL1LabelWidth(false);
            });
        }

        private C1.Win.C1SuperTooltip.C1SuperTooltip _L2ToolTip;
        private Rectangle L2ToolTipR;

        const int GRAPH_NUM_LEVELS = 4;

        ColumnView _currentView;

        public const int PassiveRefreshInterval = 99999999;
        private string _autoRefreshTimeFrameID;

        private const int SEPARATOR_WIDTH = 9;
        int LeftTransWidth;
        int RightTransWidth;
        int RightTransLeft;

        MTDelayedAction _delayedActionPopulateAccountData;

        MTDelayedAction _delayedActionResizeColumns;
        MTDelayedAction _delayedActionFontChange;

        OrderTypePanel _orderTypePanel;

        OrderAction _cancelAllAction;

        bool isUSStock;

        const string MMID_NBBO = "NBBO";

        string OldGridStyles;


        Streamer.Streamer CurrentStreamer;

        private string initToolTipFLATTEN;
        private string initToolTipREVERSE;

        private Panel panSource;
        private Panel panGraph;
        private Panel panAgg;
        /// <summary>
        /// balancesPanel, qtyPanel and panTradeTicketUC are shown or hidden together by
        /// _setTradeShowTicket, each also gated by its own setting.
        /// </summary>
        private BalancesPanel balancesPanel;
        public TradeQTYTabs qtyPanel;
        private Panel panTradeTicketUC;
        private BaseGrid Grid;
        private Label SourceName;
        private RibbonTab ribbonTabData;
        private Label labelValLast;
        private Label labelLast;
        private SplitContainer splitLevel1;
        private Label labelOpen;
        private Label labelValOpen;
        private Label labelChange;
        private Label labelValChange;
        private Label labelHighLow;
        private Label labelValHighLow;
        private Label labelVolume;
        private Label labelValVolume;
        private Label labelPrevClose;
        private Label labelValPrevClose;
        private RibbonTab ribbonTabView;
        private RibbonGroup ribbonGroupDisplay;
        private RibbonToolBar ribToolbarFontSize;
        private RibbonButton ribBtFontGrow;
        private RibbonButton ribBtFontShrink;
        private RibbonMenu ribMenuColumns;
        private RibbonToggleButton ribToggleMirrorView;
        private BaseGrid AggGrid;
        private RibbonGroup ribbonGroup3;
        private RibbonToggleButton ribToggleStart;
        private MTSymbolRibbonTextBox ribTxtSymbol;
        private RibbonComboBox ribCmbSource;
        private RibbonGroup ribbonGroup1;
        private PictureBox AggGraph;
        private RibbonNumericBox ribNumAggregates;
        private RibbonToggleButton ribSortTime;
        private RibbonToggleButton ribSortSize;
        private RibbonToggleButton ribSortMMID;
        private RibbonSeparator ribbonSeparator1;
        private RibbonMenu ribMenuPanels;
        private RibbonLabel ribLabelPanelsDUMMY;
        private RibbonMenu ribColors;
        private RibbonNumericBox ribRefreshRate;
        private RibbonButton ribBtManualRefresh;
        private RibbonSeparator ribStartSeparator;
        private RibbonButton ribSetDefault;
        private RibbonToolBar ribbonToolBar1;
        private RibbonButton ribBtAddOption;
        private RibbonTopToolBar ribbonTopToolBar1;
        private RibbonBottomToolBar ribbonBottomToolBar1;
        private RibbonTopToolBar ribbonTopToolBar2;
        private RibbonBottomToolBar ribbonBottomToolBar2;
        private RibbonToolBar ribbonToolBar2;
        private RibbonSeparator ribFreqSeparator;
        private RibbonToolBar ribbonToolBar3;
        private RibbonGroup ribGroupTradeCONFIGURE;
        private RibbonButton ribBTTradeCONFIGURE;
        private LinkLabel labelTradeNotice;
        private RibbonToolBar ribToolbarTrading1;
        private RibbonCheckBox ribCBTradingEnable;
        private RibbonMenu ribMenuSort;
        private RibbonGroup ribGroupTradeAction;
        private RibbonButton ribBTTradeFlatten;
        private RibbonButton ribBTTradeReverse;
        private RibbonButton ribBtClear;
        private MTLocateReserveC1RibbonButton ribBtLocateReserve;
        private RibbonButton ribBtHotkeys;
        private RibbonButton ribBtSavedOrders;
        private MTLocateReservePictureBox btLocateReserve;
        private MTHaltButton btHalted;
        private RibbonCheckBox ribCBShowOpenOrders;
        private Label labelValVWAP;
        private Label labelVWAP;
        private Label labelValExch;
        private Label labelExch;
        private Label labelValPosQTY;
        private Label labelPosQTY;
        private Label labelValPosPAID;
        private Label labelPosPAID;
        private RibbonMenu ribMenuOptions;
        private RibbonButton ribBtTEST;
        private RibbonGroup ribbonGroupHighlighting;
        private RibbonCheckBox ribCbHighlightBlocks;
        private RibbonNumericBox ribHighlightBlockSize;
        private RibbonMenu ribHighlightBlockOptions;
        private RibbonToggleButton ribHighlightBlock_WholeRow;
        private RibbonToggleButton ribHighlightBlock_Volume;
        private RibbonSeparator ribHighlightBlock_Separator;
        private RibbonToggleButton ribHighlightBlock_Outline;
        private RibbonToggleButton ribHighlightBlock_Solid;
        private RibbonToggleButton ribHighlightBlock_Bold;
        private RibbonLabel ribbonLabel1;
        private RibbonSeparator ribbonSeparatorLargeBlocks;
        /// <summary>
        /// ribBtTradeShow tracks TradeShowTicket, and ribBtTradeAutoHide writes
        /// TradeTicketAutoHide. Both are enabled only while trading is enabled.
        /// </summary>
        private RibbonToggleButton ribBtTradeShow;
        private RibbonToggleButton ribBtTradeAutoHide;
    }
}
