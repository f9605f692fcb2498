/*
 * Connects a Level II window to its trading account. It lazily builds the order tooltip, runs
 * flatten and reverse commands through a confirmation dialog and an authentication prompt before
 * sending them on the account's trade streamer, and caches trade ticket settings per account key
 * and symbol type. It also rebuilds the TransBid and TransAsk rows of working orders from the
 * account's transactions. Account changes pause layout, quantity-panel updates and the settings
 * cache around resubscribing, repopulating and refreshing buttons. Population requests only record
 * what changed (everything, or specific order IDs) and hand off to a shared delayed action. The
 * delayed action runs _tradePopulateAccountData, which consumes those records under localDataLock
 * and then calls GetDepthData.
 */
using C1.Win.C1Input;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;
using PRIRONOR.Threaded;
using PRIRONOR.TaskDialog;

namespace PRIRONOR {
    public partial class LevelIIWindow {

        //-------------------------------------------------------------------------------------------------------
        //-----------------------------------------------Trading Code--------------------------------------------
        //-------------------------------------------------------------------------------------------------------

        #region Trade Code

        public C1.Win.C1SuperTooltip.C1SuperTooltip L2ToolTip {
            // Builds the tooltip on first use. The field is assigned right after construction, so
            // if a later setup step throws, the error is logged, the field stays non-null and this
            // setup block never runs again for this window.
            get {
                if (_L2ToolTip == null) {
                    try {
                        _L2ToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                        _L2ToolTip.LinkClicked += new C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventHandler(MTSettings.CurrentApp.LinkLabel_LinkClicked);

                        _L2ToolTip.InitialDelay = 0;
                        _L2ToolTip.ReshowDelay = 700;
                        _L2ToolTip.UseFading = false;

                        _L2ToolTip.AutomaticDelay = 0;
                        _L2ToolTip.AutoPopDelay = 50;

                        _L2ToolTip.HitTestVisible = false;
                        _L2ToolTip.IsBalloon = false;
                        _L2ToolTip.RoundedCorners = true;
                        _L2ToolTip.UseFading = false;
                        _L2ToolTip.MaximumWidth = 500;
                        MTRibbonForm.ThemeTheControl(this, _L2ToolTip);
                    } catch (Exception e) {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
                        MTError.AddError(err);
                    }
                }
                return _L2ToolTip;
            }
        }

        /// <summary>
        /// Shows the transaction's description centred on the given cell rectangle. The balloon
        /// style set here overrides the non-balloon style chosen when the tooltip was created.
        /// </summary>
        private void L2ToolTipShow(MTTradeTransaction trans, Rectangle R) {
            string str = trans.GetDescription(double.MinValue, double.MinValue);
            string str2 = str.Replace("\r\n", "<BR>");

            Point P = R.Center();
            L2ToolTip.IsBalloon = true;
            L2ToolTip.Show(str, Grid, P, 990000);
            // Rectangle is a struct, so the caller's value is unchanged. For example, a 100x20
            // cell at (10,40) becomes 110x30 at (5,35) before it is stored in L2ToolTipR.
            R.Inflate(5, 5);
            L2ToolTipR = R;
        }

        private void L2ToolTipHide() {
            L2ToolTip.Hide();
        }

        public MTDelayedAction DelayedActionPopulateAccountData {
            get {
                if (_delayedActionPopulateAccountData == null) {
                    // CompareExchange stores the new instance only if the field is still null, so
                    // when two threads race, one instance wins and the other is discarded. The
                    // empty if body does nothing.
                    if (Interlocked.CompareExchange(ref this._delayedActionPopulateAccountData,
                        new MTDelayedAction(100, "LevelIIWindow.Trade-PopulateAccountData"), null) is MTDelayedAction) {
                    }
                }
                return _delayedActionPopulateAccountData;
            }
        }


        /// <summary>
        /// Returns false without sending when there are no ticket settings, when the settings'
        /// CommandType lacks this command's bit, when trading is not allowed for the account, or
        /// when the user answers anything but Yes. Otherwise it returns true.
        /// </summary>
        private bool TRADE_FlattenReverse(TradeCommandType command) {
            var tradeSettings = CurrentTradeTicketSettings;
            if (tradeSettings == null
                || (tradeSettings.CommandType & command) == 0)
                return false;

            string action = command == TradeCommandType.FlattenOrder ? "Flattening" : "Reversing";
            if (!TradeAccount.AllowTrading(Account, action + " Orders"))
                return false;

            var verifyPositions = false;
            var dr = DialogResult.Yes;
            // The dialog appears if either confirmation setting is on. Its title uses the enum
            // name of the command, and the dialog also turns on position verification for the
            // authentication prompt.
            if (MTSettings.TRADE_ConfirmSubmit || MTSettings.TRADE_ConfirmFlattenReverse) {
                verifyPositions = true;
                dr = TaskDialog.TaskDialog.ShowTaskDialogBox(this,
                            command + " Position" + " - " + "ChartPattern Trader",
                            "Confirm " + action + " the position",
                            "Do you want to flatten the position?",
                            null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null,
                            eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Shield, 1);
                if (dr != DialogResult.Yes)
                    return false;
                // Ticking the "do not prompt again" box clears both confirmation settings, which
                // also turns off the general submit confirmation.
                if (TaskDialog.TaskDialog.VerificationChecked) {
                    MTSettings.TRADE_ConfirmSubmit = false;
                    MTSettings.TRADE_ConfirmFlattenReverse = false;
                }
            }

            // The command is kept in a field because _submitFlattenReverse takes only the
            // authentication flag and reads the command from here, so this field must be set
            // before either path can call it.
            _flattenReverseAction = command;
            // When ShowTradeAuth returns true, the method returns without sending anything itself
            // and leaves sending to the callback it handed over. Otherwise it submits at once as
            // already authenticated.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _submitFlattenReverse, default(Point),
                    ToolStripDropDownDirection.BelowRight, verifyPositions)) {
                return true;
            }

            _submitFlattenReverse(true);
            return true;
        }

        /// <summary>
        /// Sends the stored flatten or reverse command for the window's symbol and account. It does
        /// nothing if authentication failed or the account has no trade streamer. Any exception is
        /// logged rather than raised.
        /// </summary>
        private void _submitFlattenReverse(bool Authenticated) {
            try {
                if (!Authenticated)
                    return;

                var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false, null);
                if (streamer == null)
                    return;

                // The order carries only the command, the symbol and the target account ID.
                var cmd = new FlattenReverseOrder(_flattenReverseAction);
                cmd.Symbol = StrSymbol;
                cmd.TargetAccountID = Account.AccountID;

                if (MTLogging.Level(10))
                    Trace.WriteLine($"LevelIIWindow.Trade: {_flattenReverseAction}Order: Symbol={cmd.Symbol}, AccountKey={AccountKey}" +
                        $", OrderDescription={cmd.GetDescription()}, SafeText={SafeText}");

                TradeUC._sendOrder(streamer, cmd);
            } catch (ArgumentException e) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            } catch (Exception e) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanFlatten {
            // With no ticket settings (no account, or design mode) this reports true, so the
            // button stays visible. Otherwise the command must be in CommandType, and then either
            // there are no type preferences or they include Flatten in ShowActions.
            get {
                bool b = false;
                var cts = CurrentTradeTicketSettings;
                if (cts == null)
                    return true;

                b = (cts.CommandType & TradeCommandType.FlattenOrder) != 0;
                if (b) {
                    var pref = GetAccountTypePrefs(StrSymbol);
                    b = pref == null || (pref.ShowActions & OrderAction.Flatten) != 0;
                }
                return b;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanReverse {
            // Same rules as CanFlatten, but checks the Reverse bits. For example, settings that
            // allow ReverseOrder combined with preferences whose ShowActions lacks Reverse give
            // false.
            get {
                bool b = false;
                var cts = CurrentTradeTicketSettings;
                if (cts == null)
                    return true;

                b = (cts.CommandType & TradeCommandType.ReverseOrder) != 0;
                if (b) {
                    var pref = GetAccountTypePrefs(StrSymbol);
                    b = pref == null || (pref.ShowActions & OrderAction.Reverse) != 0;
                }
                return b;
            }
        }

        /// <summary>
        /// Returns null for a blank symbol or when there is no account. Otherwise it initializes
        /// the account's type preferences if they are missing, then looks them up. The argument is
        /// only checked for being blank; the lookup key comes from Symbol.Symbol.
        /// </summary>
        private TradeAccountTypePrefs GetAccountTypePrefs(string symbol) {
            TradeAccountTypePrefs pref = null;
            if (String.IsNullOrWhiteSpace(symbol)
                || Account == null)
                return null;

            if (Account.TA_TypePrefs == null)
                Account.InitTypePrefs();

            pref = Account.GetTypePrefs(Symbol.Symbol);
            return pref;
        }

        protected override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount) {
            // Stops listening to the previous account's parent settings before the base class
            // switches accounts.
            if (lastSubscribedSettings != null)
                lastSubscribedSettings.Changed -= AccountSettings_Changed;
            return base.OnAccountChanging(oldAccount, newAccount);
        }

        /// <summary>
        /// The three pauses are undone in the finally block, so an exception part-way through still
        /// leaves the layout, the quantity panel and the settings cache running. Pausing the cache
        /// lets the repeated settings reads below reuse a single lookup.
        /// </summary>
        protected override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount) {

            PauseLayoutTicket(true);
            qtyPanel.PauseUpdates(true);
            PauseSettingsCache(true);

            try {
                if (newAccount != null
                    && newAccount.Parent != null) {
                    lastSubscribedSettings = newAccount.Parent;
                    // Removing the handler before adding it keeps a single subscription even when
                    // the new account shares the same parent.
                    lastSubscribedSettings.Changed -= AccountSettings_Changed;
                    lastSubscribedSettings.Changed += AccountSettings_Changed;
                    qtyPanel.SetCustomIncrements(newAccount.TA_QTY_Spins);
                }

                var streamer2 = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(newAccount, null, false, false, null);
                // A tick-size handler is taken only from a streamer of the concrete Streamer type.
                // Otherwise it is null and StreamerMinTickSize falls back to its other values.
                _streamMinTickSize = (streamer2 as PRIRONOR.Streamer.Streamer)?.MinTickSizeHandler;

                base.OnAccountChanged(oldAccount, newAccount);
                // Clearing the transaction and position collections before UpdatePositions keeps
                // the old account's data out of the refresh.
                CurrentTransactions = null;
                CurrentPositions = null;
                UpdatePositions();

                if (newAccount != null) {
                    TradePopulateAccountData();
                    TradeUpdateDefaults(true);
                }

                // With no streamer the flags stay 0, so every AllowEdit_* property below reports
                // false.
                CurrentTradeFlags = 0;
                if (streamer2 != null)
                    CurrentTradeFlags = streamer2.TradeFlags;

                ribBTTradeFlatten.Visible = CanFlatten;

                ribBTTradeReverse.Visible = CanReverse;

                TradeUC?.OnAccountChanged(oldAccount, newAccount);

                // The source panel and notice are updated later on the UI queue, so the window may
                // have been closed by then. That is why it checks first.
                UIPost(_ => {
                    if (this.IsClosed || this.IsDisposed)
                        return;
                    UpdateSourcePanel();
                    UpdateTradeNotice();
                }, null, MTErrorObj.Actions.Log);

                UpdateLocateReserveButton();

            } finally {
                qtyPanel.PauseUpdates(false);
                PauseLayoutTicket(false);
                PauseSettingsCache(false);
            }
        }

        /// <summary>
        /// Ignored while trading is disabled. Otherwise the UI work is queued and skipped if the
        /// window has been closed or disposed by the time it runs.
        /// </summary>
        void MTSettings_TradeSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (!TradingEnabled)
                return;

            UIPost(_ => {
                if (this.IsClosed || this.IsDisposed)
                    return;
                UpdatePanelPositions();
                TradeUC?.ChangeFontSize(BaseFontSize + this.FontSizeIncrease);
                // Only a compact ticket in the first child slot is forced to resize.
                if (panTradeTicketUC.HasChildren && panTradeTicketUC.Controls[0] is TradeTicketCompactUC) {
                    (panTradeTicketUC.Controls[0] as TradeTicketCompactUC).ForceResize();
                }
                UpdateTradeNotice();

                ribBTTradeFlatten.Visible = CanFlatten;

                ribBTTradeReverse.Visible = CanReverse;

            }, null);
        }

        /// <summary>
        /// A disposed window detaches this handler from the sender and stops.
        /// </summary>
        void Positions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args) {
            if (IsDisposed) {
                (sender as MTTradePositions).ItemsChangedDetailed -= new ItemChangedDetailedEventHandler(Positions_ItemsChangedDetailed);
                return;
            }

            // Single-item changes for other symbols are ignored. On crypto sites the check is a
            // substring match on the contract's symbol part instead of exact equality. Multi-item
            // changes always trigger an update.
            if (!args.IsMultiItem) {
                if (IsCryptoSite) {
                    var cs = new MTSymbolContract(StrSymbol);
                    if (!args.Symbol.Contains(cs.Symbol))
                        return;
                }
                else if (args.Symbol != StrSymbol)
                    return;
            }

            if (MTLogging.Level(10))
                Trace.WriteLine(String.Format("LevelIIWindow.Trade - Positions_ItemsChangedDetailed RECEIVED WinSymbol={0}, WinAccountKey={1}, args={2}, SafeText={3}",
                StrSymbol, AccountKey, args, SafeText));

            UpdatePositions();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTTradeTicketSettings CurrentTradeTicketSettings {
            get {
                if (DesignTimeHelper.IsInDesignMode) {
                    return null;
                }

                if (Account == null) {
                    return null;
                }

                // Settings are fetched again when caching is off (the last fetch was inactive and
                // no pause is held), when nothing is cached, or when the symbol type or account
                // key has changed. Otherwise the cached settings are returned.
                var SymbolType = MTSymbolContract.GetSymbolType(StrSymbol);
                MTTradeTicketSettings TS = null;
                if (!(_lastSettingsActive || _pauseSettingsCache != 0)
                    || _lastSettings == null
                    || SymbolType != _lastSettingsSymbolType
                    || Account.AccountKey != _lastSettingsAccountKey) {
                    // The returned flag decides whether later calls may reuse this result even
                    // without a pause.
                    _lastSettingsActive = MTSettings.GetTradeTicketSettings(Account, SymbolType, out TS);

                    _lastSettings = TS;
                    _lastSettingsSymbolType = SymbolType;
                    _lastSettingsAccountKey = AccountKey;
                } else {
                    TS = _lastSettings;
                }

                return TS;
            }
        }

        /// <summary>
        /// A counter rather than a flag, so nested pauses work. Every true call must be matched by
        /// a false call, or the cache stays paused.
        /// </summary>
        public void PauseSettingsCache(bool value) {
            if (value)
                Interlocked.Increment(ref _pauseSettingsCache);
            else
                Interlocked.Decrement(ref _pauseSettingsCache);
        }

        public double MinTickSize {
            get {
                return StreamerMinTickSize(lastSymData, 0);
            }
        }

        double StreamerMinTickSize(PRIRONOR.StoredData.SymbolData symData, double value = 0.00) {
            if (_streamMinTickSize != null)
                return _streamMinTickSize(symData, value).ToDouble(MidpointRounding.ToEven, 10);

            if (value != 0.00)
                return value;
            return (symData != null) ? symData.MinTickSize.ToDouble() : 0.01;
        }

        /// <summary>
        /// Does nothing unless Level II trading is enabled. A null orderID marks the whole list for
        /// rebuilding, while an ID is queued once for a targeted update. Either way the shared
        /// delayed action is restarted with the same callback.
        /// </summary>
        void TradePopulateAccountData(string orderID = null) {
            if (!Level2TradingEnabled)
                return;

            {
                if (orderID == null)
                    Interlocked.Exchange(ref _changedTransactionsAll, 1);
                else
                    _changedTransactions.EnqueueIfNotExist(orderID);
                DelayedActionPopulateAccountData.ActionDelayedRestart(() => {
                    _tradePopulateAccountData();
                }, false);
                return;
            }
        }

        /// <summary>
        /// Works on the pending changes recorded by TradePopulateAccountData. A return because
        /// there are no transactions skips GetDepthData, but a caught exception does not.
        /// </summary>
        void _tradePopulateAccountData() {
            if (IsClosed || IsDisposed)
                return;

            try {
                var transactions = CurrentTransactions;
                if (transactions == null)
                    return;

                List<MTTradeTransaction> items = null;
                bool allTrans = false;
                TList<string> orderIDs = null;
                var rebuild = true;

                // Exchange reads and clears the rebuild flag in one step, so a request arriving
                // during this run stays set for the next run.
                if (Interlocked.Exchange(ref _changedTransactionsAll, 0) == 0) {
                    rebuild = false;
                    orderIDs = _changedTransactions.DequeueAll();

                    // items is a thread-local copy of the transactions and we still need a lock on localData and Trades
                    items = transactions.GetItemsByOrderIDs(orderIDs);

                    // If none of the queued IDs match a transaction, the method falls back to a
                    // full rebuild for the symbol.
                    if (items.Count == 0) {
                        rebuild = true;
                    } else {
                        // If the items has any child orders then GET THEM, they are almost certainly relevant to what we care about.
                        for (int i = items.Count - 1; i >= 0; i--) {
                            var tmpTrans = items[i].GetAllChildTransactions();
                            if (tmpTrans is object && tmpTrans.Count > 0) {
                                items.AddRange(tmpTrans);
                                foreach (var trans in tmpTrans)
                                    orderIDs.Add(trans.OrderID);
                            }
                        }
                    }
                }

                if (rebuild) {
                    allTrans = true;
                    // A full rebuild covers any queued IDs, so the queue is dropped. orderIDs may
                    // be null on this path; the log line below reads it only when allTrans is
                    // false.
                    _changedTransactions.Clear();
                    items = transactions.GetItemsBySymbol(StrSymbol);
                }

                if (MTLogging.Level(10))
                    Trace.WriteLine("LevelIIWindow.Trade - _tradePopulateAccountData: Symbol=" + StrSymbol + ", allTrans=" + (allTrans ? "ALL" : String.Join(", ", orderIDs))
                        + ", AccountKey=" + AccountKey + ", SafeText=" + SafeText);

                lock (localDataLock) {

                    MTTradeTransaction StopPart = null;

                    // Rows are unmarked here, and any row that is not marked again by the loop
                    // below is removed afterwards. A partial update unmarks only rows whose
                    // OrderID changed, so all other rows survive untouched.
                    if (allTrans) {
                        foreach (var trans in TransBid)
                            trans.Touched = false;
                        foreach (var trans in TransAsk)
                            trans.Touched = false;
                    } else {
                        foreach (var trans in TransBid) {
                            if (orderIDs.Contains(trans.OrderID))
                                trans.Touched = false;
                        }
                        foreach (var trans in TransAsk) {
                            if (orderIDs.Contains(trans.OrderID))
                                trans.Touched = false;
                        }
                    }

                    // The inner loop runs at most twice. The second pass happens only for a
                    // cancellable StopTakeProfitFB conditional, and it processes that order's
                    // first child. Rows from either pass keep the parent as TheTransaction.
                    foreach (var _trans in items) {
                        // For a conditional we need to use the ChildTransactions rather than the REAL transation
                        // since the conditional transaction is the FLAG and not the real transaction.
                        // So slide in the child transaction and let the rest of the logic roll
                        for (var n = 0; n < 2; n++) {
                            var trans = (n == 1 ? StopPart : _trans);

                            var isCancellable = ((trans.StatusID & (OrderStatus.AllOpen)) != 0);
                            var isPendingCancel = ((trans.StatusID & OrderStatus.PendingCancel) != 0);
                            var isFilled = ((trans.StatusID & OrderStatus.Filled) != 0);

                            if (isCancellable || isFilled) {
                                // A pending cancel shows the full QTY; otherwise the row shows
                                // RemainingQTY.
                                var T = new Trans() { MMID = trans.Routing, Price = trans.LimitPrice, OrderID = trans.OrderID, Size = (isPendingCancel ? trans.QTY : trans.RemainingQTY), Type = trans.OrderType, TheTransaction = _trans, Touched = true };
                                T.GridRow = 0;

                                if (trans.OrderType == OrderType.Market && trans.TIF == OrderTimeInForce.MOC)
                                    T.Type = OrderType.MOC;

                                // A filled row shows the fill price and filled quantity, is typed
                                // Limit, and is stamped with the local time.
                                if (isFilled) {
                                    T.Price = trans.FilledPrice;
                                    T.Size = trans.FilledQTY;
                                    T.Type = OrderType.Limit;
                                    T.Filled = true;
                                    T.FilledTS = DateTime.Now;
                                } else {
                                    switch (trans.OrderType) {
                                        // Implicit types
                                        case OrderType.Market:
                                        case OrderType.MOC:
                                        case OrderType.CrossingMarket: {
                                                // Market-style orders get a fixed extreme price so
                                                // they sort to the top of their side. A buy at
                                                // 1000000 comes first in the descending bids, and a
                                                // sell at 0.0000001 comes first in the ascending
                                                // asks.
                                                T.Price = trans.IsBuy ? 1000000 : 0.0000001;
                                                break;
                                            }
                                        case OrderType.Limit:
                                        case OrderType.LOC:
                                        case OrderType.CrossingLimit: {
                                                break;
                                            }
                                        case OrderType.StopMarket:
                                        case OrderType.StopLimit: {
                                                T.Price = trans.StopPrice;
                                                break;
                                            }
                                        // Single types
                                        case OrderType.TStop:
                                        case OrderType.TStopLimit:
                                        case OrderType.MOC_Stop:
                                        case OrderType.LOC_Stop:
                                        case OrderType.TStopPT: {
                                                T.Price = trans.StopPrice;
                                                break;
                                            }
                                        // The limit part of a market-stop keeps LimitPrice and is
                                        // shown as a Limit row. Its stop part is added as a
                                        // separate row further down.
                                        case OrderType.Market_Stop: {
                                                T.Type = OrderType.Limit;
                                                break;
                                            }
                                        default: {
                                                break;
                                            }
                                    }
                                }

                                if (trans.IsBuy) {
                                    var idx = TransBid.FindIndex((T2) => T2.OrderID == T.OrderID && !(trans.OrderType == OrderType.Market_Stop && T2.Type == OrderType.StopMarket));
                                    // An existing row with the same OrderID, other than a market-stop
                                    // order's stop row, is updated in place. A
                                    // filled order that was never on screen is not added, so fills
                                    // only update rows that are already shown.
                                    if (idx >= 0)
                                        TransBid[idx].ReplaceInfo(T);
                                    else if (!T.Filled)
                                        TransBid.Add(T);
                                } else {
                                    // Mirrors the bid side for sell orders.
                                    var idx = TransAsk.FindIndex((Trans T2) => T2.OrderID == T.OrderID && !(trans.OrderType == OrderType.Market_Stop && T2.Type == OrderType.StopMarket));
                                    if (idx >= 0)
                                        TransAsk[idx].ReplaceInfo(T);
                                    else if (!T.Filled)
                                        TransAsk.Add(T);
                                }

                                // Add a second order for STOP ORDERS
                                if (isCancellable && trans.OrderType == OrderType.Market_Stop) {
                                    // The stop row shares the OrderID and is matched on both
                                    // OrderID and the StopMarket type, so the two rows of one
                                    // order are updated separately.
                                    var SecondT = new Trans() { MMID = trans.Routing, Price = trans.StopPrice, OrderID = trans.OrderID, Size = trans.RemainingQTY, Type = OrderType.StopMarket, TheTransaction = _trans, Touched = true };
                                    if (trans.IsBuy) {
                                        var idx = TransBid.FindIndex((T2) => T2.OrderID == SecondT.OrderID && T2.Type == SecondT.Type);
                                        if (idx >= 0)
                                            TransBid[idx].ReplaceInfo(SecondT);
                                        else
                                            TransBid.Add(SecondT);
                                    } else {
                                        var idx = TransAsk.FindIndex((Trans T2) => T2.OrderID == SecondT.OrderID && T2.Type == SecondT.Type);
                                        if (idx >= 0)
                                            TransAsk[idx].ReplaceInfo(SecondT);
                                        else
                                            TransAsk.Add(SecondT);
                                    }
                                    // Ends the inner loop, because a market-stop has no second
                                    // pass.
                                    break;
                                }
                                else if (isCancellable && trans.ConditionalType == OrderConditionalType.StopTakeProfitFB && trans.ChildTransactions != null && trans.ChildTransactions.Count > 0) {
                                    StopPart = trans.ChildTransactions[0];
                                    // Reruns the body with the child transaction in place of the
                                    // conditional parent.
                                    continue;
                                }
                            }
                            break;
                        }
                    }

                    // Rows whose parent transaction is canceled or rejected are dropped whether or
                    // not they were marked.
                    if (0 < TransBid.RemoveAll((T) => ((T.TheTransaction.StatusID & (OrderStatus.Canceled | OrderStatus.Rejected))) != 0)) {
                        if (MTLogging.Level(10))
                            Trace.WriteLine($"LevelIIWindow.Trade - Cancelled SOMEHOW slipped into BIDS and was removed!!!");
                    }
                    if (0 < TransAsk.RemoveAll((T) => ((T.TheTransaction.StatusID & (OrderStatus.Canceled | OrderStatus.Rejected))) != 0)) {
                        if (MTLogging.Level(10))
                            Trace.WriteLine($"LevelIIWindow.Trade - Cancelled SOMEHOW slipped into ASKS and was removed!!!");
                    }

                    // Any row removed from either side also clears LockedOrderID.
                    if (0 < TransBid.RemoveAll((Trans T) => T.Touched == false)) {
                        LockedOrderID = null;
                    }

                    if (0 < TransAsk.RemoveAll((Trans T) => T.Touched == false)) {
                        LockedOrderID = null;
                    }

                    // Bids are sorted by price high to low and asks low to high. For example, bids
                    // at 10.1, 10.3 and 10.2 become 10.3, 10.2, 10.1.
                    if (TransBid.Count > 0)
                        TransBid.Sort((Trans a, Trans b) => -a.Price.CompareTo(b.Price));
                    if (TransAsk.Count > 0)
                        TransAsk.Sort((Trans a, Trans b) => a.Price.CompareTo(b.Price));
                }
            } catch (Exception e) { 
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }

            GetDepthData();
        }

        #endregion

        //-------------------------------------------------------------------------------------------------------
        //-----------------------------------------Trading User Interface Code-------------------------------
        //-------------------------------------------------------------------------------------------------------

        #region Trade User Interface

        private void UpdateTradeNotice() {
            // The notice shows only when trading is enabled, an account is set, submit
            // confirmation is off, and the streamer has non-blank notice text. In every other case
            // the label is hidden, and errors are logged.
            try {
                if (IsClosed || IsDisposed)
                    return;

                bool vis = false;
                if (Level2TradingEnabled
                    && Account != null) {
                    if (!MTSettings.TRADE_ConfirmSubmit) {
                        var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false, null);
                        if (streamer != null
                            && !string.IsNullOrWhiteSpace(streamer.TradeMandetoryNotice)) {
                            labelTradeNotice.Text = streamer.TradeMandetoryNotice;
                            labelTradeNotice.ParseLinks();
                            vis = true;
                        }
                    }
                }

                labelTradeNotice.Visible = vis;
                if (vis) {
                    // The background colour is applied only when the label is shown.
                    labelTradeNotice.BackColor = MTThemes.GetColor(Theme_Color.GreenDark);
                }
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        #region Order Type Controls

        /// <summary>
        /// Each edit permission reads one bit of the streamer's trade flags taken at the last
        /// account change.
        /// </summary>
        public bool AllowEdit_LimitPrice => (CurrentTradeFlags & TradeScriptFlags.Trade_EditLimitPrice) != 0;

        public bool AllowEdit_StopPrice => (CurrentTradeFlags & TradeScriptFlags.Trade_EditStopPrice) != 0;
        public bool AllowEdit_StopLimitPrice => (CurrentTradeFlags & TradeScriptFlags.Trade_EditStopLimitPrice) != 0;
        public bool AllowEdit_QTY => (CurrentTradeFlags & TradeScriptFlags.Trade_EditQTY) != 0;
        public bool AllowEdit_OrderType => (CurrentTradeFlags & TradeScriptFlags.Trade_EditOrderType) != 0;
        public bool AllowEdit_TIF => (CurrentTradeFlags & TradeScriptFlags.Trade_EditTIF) != 0;

        #endregion

        #endregion
    }
}
