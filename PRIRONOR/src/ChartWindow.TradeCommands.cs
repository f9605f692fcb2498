/*
 * Handles the chart window's trading commands for the chart's symbol. It rebuilds the net position
 * and the on-chart position capsules from the account's positions. It cancels unsent capsules and
 * working orders, sends flatten or reverse commands, and submits new or modified orders built from
 * trade capsules. Each broker action first passes TradeAccount.AllowTrading, an optional
 * confirmation dialog and TradingAuthPrompt.ShowTradeAuth. The user's choices are kept in fields
 * (_cancelAllAction, _cancelCapType, _cancelCapUnderMouse, _flattenReverseAction, _currentOrder)
 * so the worker method can read them later when it runs as the authentication callback. Reads of
 * VTR.TradeCapsuleList are done under a lock on that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using C1.Framework;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1Command;
using PRIRONOR.Charting;
using C1.Win.C1List;

using System.Security.Permissions;
using Microsoft.Web.WebView2.Core;
using C1.Win.C1SuperTooltip;
using C1.Win.C1SplitContainer;
using C1.Win.C1InputPanel;
using C1.C1Zip;

namespace PRIRONOR
{

    public partial class ChartWindow 
    {
        #region Trade Methods
        /// <summary>
        /// Computes the net quantity and average price for this symbol, passes them to the quantity
        /// panel, and, when positions are shown, keeps one PosCapsule per open position. Averaging
        /// example: 100 @ 10 then 50 @ 13 gives 150 @ (1000 + 650) / 150 = 11. If the quantities
        /// net to zero, for example 100 @ 10 and -100 @ 12, the price is reset to 0.
        /// </summary>
        private void _tradePopulatePositions()
        {
            bool addedAny = false;
            // With positions hidden, the capsule list is emptied on every call, but the net totals
            // below are still computed for the quantity panel.
            if (!TradeShowPos)
            {
                VTR.PosCapsuleList.Clear();
            }

            List<PRIRONOR.Trading.MTTradePosition> plist = null;
            var newPosTotal = 0.0;
            // Returning here leaves PositionQty, PositionPrice and PositionMultiplier at their
            // values from the previous call, because they are reset only after this check.
            if (CurrentPositions == null || Account == null)
            {
                return;
            }
            plist = CurrentPositions.GetItems();

            PositionQty = 0;
            PositionPrice = 0;
            PositionMultiplier = 0;

            foreach (PRIRONOR.Trading.MTTradePosition pos in plist)
            {
                if (pos.Symbol != Symbol.Symbol) continue;
                if (pos.QTY == 0) continue;
                // With several matching positions, the multiplier of the last one in the list
                // wins.
                PositionMultiplier = pos.CostMultiplier;

                double newPositionQty = PositionQty + pos.QTY;
                // Running weighted average: the old total cost plus the new lot's cost, divided by
                // the new net quantity.
                double newPositionPrice = (newPositionQty == 0) ? 0 : ((PositionQty * PositionPrice) + (pos.QTY * pos.Paid))/newPositionQty;

                PositionQty = newPositionQty;
                PositionPrice = newPositionPrice;
            }

            if (qtyPanelCreated) qtyPanel.UpdatePosition(PositionQty, PositionPrice);

            if (!TradeShowPos) return;

            newPosTotal = 0;
            // Mark and sweep: every capsule is marked untouched, each matching position clears its
            // capsule's mark, and capsules still marked are removed below.
            foreach (PosCapsule pcap in VTR.PosCapsuleList) pcap.UnTouched = true;
            foreach (PRIRONOR.Trading.MTTradePosition pos in plist)
            {
                if (pos.Symbol != Symbol.Symbol) continue;
                if (pos.QTY == 0) continue;
                // Capsules are matched to positions by ItemID, so an existing capsule keeps its
                // screen position while its Position reference is refreshed.
                int CapsuleIndex = VTR.PosCapsuleList.FindIndex(a => a.ID == pos.ItemID);
                PosCapsule Cap = null;
                if (CapsuleIndex == -1)
                    Cap = new PosCapsule();
                else
                    Cap = VTR.PosCapsuleList[CapsuleIndex];
                Cap.ID = pos.ItemID;
                Cap.Position = pos;
                Cap.UnTouched = false;
                if (CapsuleIndex == -1)
                {
                    // New capsules start at the last known capsule X position and the current
                    // position pixel column.
                    Cap.XPos = _lastPosCapsuleXPos;
                    Cap.XPixPos = Convert.ToInt32(PositionXPixPos);

                    VTR.PosCapsuleList.Add(Cap);
                    addedAny = true;
                }
                newPosTotal += pos.QTY;
            }

            VTR.PosCapsuleList.RemoveAll(a => a.UnTouched == true);

            // Position calculations are rechecked only when a capsule was added or the summed
            // quantity changed.
            if (addedAny || (_lastPosTotal != newPosTotal))
                CheckPositionCalcs();

            // _lastPosTotal changes only here, so the defaults refresh below runs once per change
            // of the summed quantity.
            if (_lastPosTotal != newPosTotal)
            {
                _lastPosTotal = newPosTotal;
                decimal curTradeQty = ribTradeQty.GetValue();
                TradeAccountTypePrefs prefs = null;
                // A failure reading the account type preferences is logged with the account
                // details and then treated as having no preferences.
                try
                {
                    prefs = GetAccountTypePrefs(Symbol.Symbol);
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e,
                        $"AccountID={(Account == null ? "NULL" : Account.AccountID)} TA_TypePrefs.Count={(Account == null ? 0 : Account.TA_TypePrefs.Count)}");
                }
                // Trade defaults refresh when the ticket quantity is zero. They also refresh when
                // the preferences follow the account position, the ticket still shows the last
                // default, and that default differs from the new total. For example, a last
                // default of 100 with the ticket at 100 and a new total of 200 triggers a refresh.
                if (curTradeQty == decimal.Zero
                    || (prefs != null
                    && prefs.TA_QTY_UseAccountPos == true
                    && ribTradeQty.GetValue() == _lastQTYDefault
                    && _lastQTYDefault != newPosTotal.ToDecimal()))
                    TradeUpdateDefaults(true);
            }
                

            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow.Trade - _tradePopulatePositions: Symbol={StrSymbol}, newPosTotal={newPosTotal} PositionQty={PositionQty} @ {PositionPrice}, AccountKey={AccountKey}, PList.Count={plist.Count}, VTR.PosCapsuleList.Count={VTR.PosCapsuleList.Count}, WinID={WinID}, SafeText={SafeText}");
        }

        /// <summary>
        /// Returns null when the symbol argument is blank or there is no account. Otherwise it
        /// creates the account's type preferences if they are missing, then looks them up for the
        /// chart's symbol.
        /// </summary>
        private TradeAccountTypePrefs GetAccountTypePrefs(string symbol)
        {
            TradeAccountTypePrefs prefs = null;
            if (string.IsNullOrWhiteSpace(symbol) || Account == null) return null;

            if (Account.TA_TypePrefs == null) Account.InitTypePrefs();
            prefs = Account.GetTypePrefs(Symbol.Symbol);

            return prefs;
        }

        /// <summary>
        /// By default this cancels both sides for both unsent capsules and broker orders. It
        /// returns false when trading is not allowed, when the user declines, or when the
        /// authentication prompt takes over. In that last case _cancelAll runs later as the
        /// prompt's callback.
        /// </summary>
        public bool TRADE_CancelAll(Trading.OrderAction action = (Trading.OrderAction.AllBuys | Trading.OrderAction.AllSells),
            Trading.CapsuleType CapType = Trading.CapsuleType.CAPS | Trading.CapsuleType.ORDERS, string sUnderCapOrderID = null)
        {
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders"))
                return false;

            if (MTLogging.Level(10))
                Trace.WriteLine("ChartWindow.TRADE_CancelAll CALLED FOR account " + Account.AccountID + " : Window : " + SafeText, "~INF~");

            bool ask = false;

            DialogResult result = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit)
            {
                ask = true;
                {
                    string TypeText = null;
                    // Builds the dialog wording. For example, Buy with ORDERS only gives " Open
                    // BUY", so the title reads "Cancel ALL Open BUY Orders". Both sides with CAPS
                    // only gives " Unsent".
                    switch (action)
                    {
                        case (Trading.OrderAction.AllBuys | Trading.OrderAction.AllSells):
                            TypeText = "";
                            if (CapType != (Trading.CapsuleType.CAPS | Trading.CapsuleType.ORDERS)) TypeText = (CapType == Trading.CapsuleType.ORDERS) ? " Open" : " Unsent";
                            break;
                        case Trading.OrderAction.Buy:
                            TypeText = " BUY";
                            if (CapType != (Trading.CapsuleType.CAPS | Trading.CapsuleType.ORDERS)) TypeText = ((CapType == Trading.CapsuleType.ORDERS) ? " Open" : " Unsent") + TypeText;
                            break;
                        case Trading.OrderAction.Sell:
                            TypeText = " SELL";
                            if (CapType != (Trading.CapsuleType.CAPS | Trading.CapsuleType.ORDERS)) TypeText = ((CapType == Trading.CapsuleType.ORDERS) ? " Open" : " Unsent") + TypeText;
                            break;
                    }
                    // The confirmation dialog appears only when broker orders are included. A
                    // capsules-only cancel keeps the default result of Yes.
                    if ((CapType & Trading.CapsuleType.ORDERS) != 0)
                    {
                        bool BuySide = _cancelAllAction == Trading.OrderAction.Buy;
                        bool Both = _cancelAllAction == (Trading.OrderAction.AllBuys | Trading.OrderAction.AllSells);
                        result = TaskDialog.TaskDialog.ShowTaskDialogBox((IWin32Window)this, $"Cancel ALL{TypeText} Orders - ChartPattern Trader", $"Do you want to cancel ALL{TypeText} orders on {StrSymbol} for account: {Account.Parent.Name}: {Account.Name} ?", null, null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"));
                    }

                    // Ticking "Do not prompt again" turns off submit confirmations globally, not
                    // only for cancel-all.
                    if (TaskDialog.TaskDialog.VerificationChecked)
                        MTSettings.TRADE_ConfirmSubmit = false;
                }
            }

            if (result != DialogResult.Yes) return false;

            // The choices are stored in fields because _cancelAll may run later as the
            // authentication callback and takes only a bool.
            _cancelAllAction = action;
            _cancelCapType = CapType;

            if ((CapType & Trading.CapsuleType.ORDERS) != 0)
            {
                _cancelCapUnderMouse = sUnderCapOrderID;
                List<string> OrderIdList = null;
                if ((_cancelCapType & Trading.CapsuleType.ORDERS) != 0)
                {
                    bool BuySide = _cancelAllAction == Trading.OrderAction.Buy;
                    bool Both = _cancelAllAction == (Trading.OrderAction.AllBuys | Trading.OrderAction.AllSells);
                    // This list only decides whether authentication is needed. _cancelAll builds
                    // its own list again under the lock when it runs.
                    OrderIdList = VTR.TradeCapsuleList.Where(cap => !string.IsNullOrEmpty(cap.OrderID) && (cap.BuySide == BuySide || Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && !cap.IsModify && !cap.IsClientOnly).Select(cap => cap.TheTransaction.OrderID).Distinct().ToList();
                }
                // With no cancellable orders and no capsule under the mouse, authentication is
                // skipped and _cancelAll runs directly.
                if (OrderIdList.Count > 0 || !string.IsNullOrEmpty(_cancelCapUnderMouse))
                {
                    if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelAll, default(Point), ToolStripDropDownDirection.BelowLeft, ask)) return false;
                }
            }
            else
                _cancelCapUnderMouse = null;

            _cancelAll(true);
            return true;
        }
        /// <summary>
        /// Under the lock it sorts matching capsules into three groups. Unsent or modify capsules
        /// that can still move are cancelled locally. Sent capsules that cannot move are only
        /// flagged PendingCancel. Broker order IDs are collected without duplicates. All actions
        /// run after the lock is released.
        /// </summary>
        private void _cancelAll(bool Authenticated)
        {
            List<TradeCapsule> capsToRun = new List<TradeCapsule>();
            List<TradeCapsule> movingCapsToCancel = new List<TradeCapsule>();
            List<string> orderIDsToCancel = new List<string>();
            lock (VTR.TradeCapsuleList)
            {
                bool BuySide = _cancelAllAction == Trading.OrderAction.Buy;
                bool Both = _cancelAllAction == (Trading.OrderAction.AllBuys | Trading.OrderAction.AllSells);
                if ((_cancelCapType & Trading.CapsuleType.CAPS) != 0)
                    capsToRun = VTR.TradeCapsuleList.Where(cap => (cap.BuySide == BuySide || Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && (cap.IsModify || cap.IsClientOnly) && !cap.WasSentAndCannotBeMoved).ToList();
                if ((_cancelCapType & Trading.CapsuleType.CAPS) != 0)
                    movingCapsToCancel = VTR.TradeCapsuleList.Where(cap => (cap.BuySide == BuySide || Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && (cap.IsModify || cap.IsClientOnly) && cap.WasSentAndCannotBeMoved).ToList();
                if ((_cancelCapType & Trading.CapsuleType.ORDERS) != 0)
                    orderIDsToCancel = VTR.TradeCapsuleList.Where(cap => !string.IsNullOrEmpty(cap.OrderID) && (cap.BuySide == BuySide || Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && !cap.IsModify && !cap.IsClientOnly).Select(cap => cap.TheTransaction.OrderID).Distinct().ToList();
            }

            foreach (TradeCapsule cap in capsToRun)
                TradeCap_CancelOne(cap);
            foreach (TradeCapsule cap in movingCapsToCancel)
                cap.PendingCancel = true;
            capsToRun = null;
            // The order under the mouse is added only when broker orders are included and it is
            // not already listed, so no order ID is sent twice.
            if ((_cancelCapUnderMouse != null) && ((_cancelCapType & Trading.CapsuleType.ORDERS) != 0))
            {
                if (orderIDsToCancel == null) orderIDsToCancel = new List<string>();
                if (!orderIDsToCancel.Contains(_cancelCapUnderMouse))
                    orderIDsToCancel.Add(_cancelCapUnderMouse);
            }
            // Without authentication, local capsules are still cancelled or flagged, but no
            // CancelOrder command is sent to the broker.
            if (Authenticated)
                if (orderIDsToCancel.Count > 0)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("ChartWindow._cancelAll - CANCELLING for account " + Account.AccountID + ": ORDER IDs: " + string.Join(", ", orderIDsToCancel) + " Window : " + SafeText, "~INF~");
                    CancelOrder command = new CancelOrder(Account.AccountID, orderIDsToCancel);
                    var stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);
                    // If no trade streamer exists for the account, the cancel command is dropped
                    // without an error.
                    if (stream != null)
                    {
                        // The command is recorded in PendingCommands before it is sent, so it is
                        // already tracked when the streamer handles it.
                        PendingCommands.Add(command);
                        stream.TradeSendCommand(command);
                    }
                }
        }

        /// <summary>
        /// Wraps SubmitOrder so any exception is logged and reported as a false result.
        /// </summary>
        private bool TRADE_TransmitNewOrder(TradeCapsule cap)
        {
            try
            {
                return SubmitOrder(cap);
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
            return false;
        }

        /// <summary>
        /// The new capsule is added to VTR.Lingerers under the list lock before submission. Unlike
        /// TRADE_TransmitNewOrder, exceptions from SubmitOrder are not caught here.
        /// </summary>
        private bool TRADE_ModifyOrder(TradeCapsule NewCap)
        {
            lock (VTR.TradeCapsuleList)
            {
                VTR.Lingerers.Add(NewCap);
            }
            return SubmitOrder(NewCap);
        }

        /// <summary>
        /// Runs only when the current ticket settings include the requested command type. It
        /// returns true once the request proceeds, either directly or through the authentication
        /// prompt's callback.
        /// </summary>
        private bool TRADE_FlattenReverse(Trading.TradeCommandType command)
        {
            MTTradeTicketSettings settings = CurrentTradeTicketSettings;
            if (settings == null || (settings.CommandType & command) == 0) return false;

            string strAction = (command == Trading.TradeCommandType.FLATTEN) ? "Flattening" : "Reversing";
            if (!TradeAccount.AllowTrading(Account, strAction + " Orders")) return false;

            DialogResult result = DialogResult.Yes;
            bool Authenticate = false;
            // Either setting triggers the dialog. Ticking "Do not prompt again" clears both
            // settings. Authentication is requested only when this dialog was shown.
            if (MTSettings.TRADE_ConfirmSubmit || MTSettings.TRADE_ConfirmFlattenReverse)
            {
                result = TaskDialog.TaskDialog.ShowTaskDialogBox((IWin32Window)this, $"{command} Position - ChartPattern Trader", "Confirm " + strAction + " the position", "Do you want to flatten the position?", null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null, TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Information, 1);
                if (result != DialogResult.Yes) return false;

                if (TaskDialog.TaskDialog.VerificationChecked)
                {
                    MTSettings.TRADE_ConfirmSubmit = false;
                    MTSettings.TRADE_ConfirmFlattenReverse = false;
                }
                Authenticate = true;
            }


            // Stored for _submitFlattenReverse, which may run later as the authentication
            // callback.
            _flattenReverseAction = command;
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _submitFlattenReverse, default(Point), ToolStripDropDownDirection.BelowRight, Authenticate)) return true;

            _submitFlattenReverse(true);

            return true;
        }

        /// <summary>
        /// Cancels local capsules first, then sends one FlattenReverseOrder for the chart symbol
        /// and account. It does nothing unless authenticated.
        /// </summary>
        private void _submitFlattenReverse(bool Authenticated)
        {
            try
            {
                if (!Authenticated) return;

                List<TradeCapsule> capsToRun = new List<TradeCapsule>();
                lock (VTR.TradeCapsuleList)
                {
                    // Expanding the negation gives capsules that are not errored, not filled,
                    // cancellable and a modify, plus every client-only capsule whatever its other
                    // flags.
                    capsToRun = VTR.TradeCapsuleList.Where(cap => !(cap.IsErrored || cap.IsFilled || !cap.CanCancel || !cap.IsModify) || cap.IsClientOnly).ToList();
                }
                foreach (TradeCapsule cap in capsToRun)
                    TradeCap_CancelOne(cap);
                capsToRun = null;

                var stream = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);
                // With no trade streamer, local capsules are already cancelled but no flatten or
                // reverse order is sent.
                if (stream == null) return;

                FlattenReverseOrder order = new FlattenReverseOrder(_flattenReverseAction);
                order.Symbol = StrSymbol;
                order.TargetAccountID = Account.AccountID;
                if (MTLogging.Level(10))
                    Trace.WriteLine($"DOMWindow.Trade: {_flattenReverseAction}Order: Symbol={order.Symbol}, AccountKey={AccountKey}, OrderDescription={order.GetDescription()}, WinID={WinID} SafeText={SafeText}");

                PendingCommands.Add(order);
                stream.TradeSendCommand(order);

                // After sending, the scroll counter is bumped and a recalc and repaint of all
                // charts is posted to the UI thread.
                ScrollBarCounter++;
                UIPost(RecalcAndPaintAllCharts, 1);
            }
            catch (ArgumentException ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanFlatten
        {
            // Returns true when there are no ticket settings. Otherwise FLATTEN must be in the
            // ticket's command types and, when account preferences exist, Flatten must be in their
            // ShowActions. Missing preferences allow it.
            get
            {
                bool allow = false;

                MTTradeTicketSettings Settings = CurrentTradeTicketSettings;
                if (Settings == null) return true;

                allow = (Settings.CommandType & TradeCommandType.FLATTEN) != 0;
                if (allow)
                {
                    TradeAccountTypePrefs prefs = GetAccountTypePrefs(Symbol.Symbol);
                    allow = prefs == null || (prefs.ShowActions & OrderAction.Flatten) != 0;
                }

                return allow;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanReverse
        {
            // Same rules as CanFlatten, using REVERSE in the ticket settings and Reverse in the
            // preference actions.
            get
            {
                bool allow = false;

                MTTradeTicketSettings Settings = CurrentTradeTicketSettings;
                if (Settings == null) return true;

                allow = (Settings.CommandType & TradeCommandType.REVERSE) != 0;
                if (allow)
                {
                    TradeAccountTypePrefs prefs = GetAccountTypePrefs(Symbol.Symbol);
                    allow = prefs == null || (prefs.ShowActions & OrderAction.Reverse) != 0;
                }

                return allow;
            }
        }
        #endregion Trade Methods

        /// <summary>
        /// Builds the order from the root capsule, or from the capsule itself when it is a modify
        /// or has no root. For a modify it trims the order to this capsule's leg, then reads TIF
        /// and special instructions from the leg returned by GetLeg(-1). This overwrites
        /// _currentOrder. Both outputs stay empty when no order can be built.
        /// </summary>
        private void GetTIFSpInstructionsFromCap(TradeCapsule Cap, out string TIF, out string SpInst)
        {
            TIF = "";
            SpInst = "";
            bool ModifyOrder = Cap.IsModify;

            TradeCapsule mainCap = ModifyOrder ? Cap : VTR.FindRootCapsule(Cap) ?? Cap;

            _currentOrder = GetOrderFromTradeCapsule(mainCap, false, ModifyOrder);
            if (_currentOrder == null) return;
            if (ModifyOrder)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
            }
            TradeLeg leg = _currentOrder.GetLeg(-1);
            TIF = leg.TIF.ToString();
            SpInst = leg.SpInstructions.ToString();
        }

        /// <summary>
        /// Builds the order twice. The first build, with false as the second argument, is used for
        /// logging and for the confirmation via TradeUtil.ConfirmSumit, which is skipped when
        /// TradeAutoTransmit is on. After that step it is rebuilt with true for transmission. It
        /// returns false when trading is disallowed, no order can be built, or the user declines.
        /// </summary>
        private bool SubmitOrder(TradeCapsule Cap)
        {
            bool ModifyOrder = Cap.IsModify;

            if (!TradeAccount.AllowTrading(Account, "Submitting Orders")) return false;

            TradeCapsule mainCap = ModifyOrder ? Cap : (VTR.FindRootCapsule(Cap) ?? Cap);
            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow.Trade - SUBMITORDER (AT START): Modifying={ModifyOrder}, mainCap.SubmitOrder=\"{mainCap.SubmitOrder?.GetDescription()}\" mainCap.IsFakeTransaction={mainCap.IsFakeTransaction} mainCap.TheTransaction=\"{mainCap.TheTransaction?.GetDescription()}\" WinID={WinID} SafeText={SafeText}");
            _currentOrder = GetOrderFromTradeCapsule(mainCap, false, ModifyOrder);
            if (_currentOrder == null) return false;
            if (ModifyOrder)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
                _currentOrder.ConditionalType = Trading.OrderConditionalType.None; //only the leaf should have a conditional type for modifications (like trailing stop)
            }
            _currentOrderID = _currentOrder.OrderID;
            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow.Trade - CAPSULE: SubmitOrder (before Confirm): Symbol={StrSymbol}, AccountKey={AccountKey}, OrderDescription={_currentOrder.GetDescription()}, mainCap.Peg={mainCap.Peg} mainCap.Qty={mainCap.Qty} mainCap.FilledQty={mainCap.FilledQty} mainCap.RemainingQty={mainCap.RemainingQty} _currentOrderID={_currentOrderID} WinID={WinID} SafeText={SafeText}");

            decimal Last = (decimal)ChartData.Symbol.Last;
            bool ConfirmAccountModify = false;
            if (!TradeAutoTransmit && !TradeUtil.ConfirmSumit(this, Account, _currentOrder, Last, out ConfirmAccountModify)) return false;

            // The unsent-modify flag is cleared before the rebuild, so the second build sees the
            // capsule as no longer pending modification.
            mainCap.IsUnsentModify = false;
            _currentOrder = GetOrderFromTradeCapsule(mainCap, true, ModifyOrder);
            if (_currentOrder == null) return false;
            if (ModifyOrder)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
                _currentOrder.ConditionalType = Trading.OrderConditionalType.None; //only the leaf should have a conditional type for modifications (like trailing stop)
            }
            _currentOrderID = _currentOrder.OrderID;
            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow.Trade - SUBMITORDER (before Auth): Modifying={ModifyOrder}, mainCap.SubmitOrder=\"{mainCap.SubmitOrder?.GetDescription()}\" mainCap.IsFakeTransaction={mainCap.IsFakeTransaction} mainCap.TheTransaction=\"{mainCap.TheTransaction?.GetDescription()}\" _currentOrderID={_currentOrderID} WinID={WinID} SafeText={SafeText}");
            if (MTLogging.Level(10))
                Trace.WriteLine($"ChartWindow.Trade - CAPSULE: SubmitOrder (before Auth): Symbol={StrSymbol}, AccountKey={AccountKey}, OrderDescription={_currentOrder.GetDescription()}, RIB.QTY={ribTradeQty.Text}, mainCap.Peg={mainCap.Peg} mainCap.Qty={mainCap.Qty} mainCap.FilledQty={mainCap.FilledQty} mainCap.RemainingQty={mainCap.RemainingQty} _currentOrderID={_currentOrderID} WinID={WinID} SafeText={SafeText}");

            // If the authentication prompt takes over, this returns true right away. The lambda
            // later stamps Submitted, marks new orders PendingTransmit and calls _submitOrder,
            // with _currentOrder and _currentOrderID still holding the values set above.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, 
                    (bool authenticated) => { 
                        if (!authenticated) return;
                        Cap.Submitted = DateTime.Now; 
                        if (!ModifyOrder) mainCap.PendingTransmit = true;   // waits for the broker's transaction of its ClientOrderID (TradeCapsuleFindPending)
                        _submitOrder(authenticated); 
                    }, default(Point), ToolStripDropDownDirection.BelowRight, ConfirmAccountModify)) 
                return true;

            // When no prompt is needed, the same stamping and submission happen here directly.
            Cap.Submitted = DateTime.Now;
            if (!ModifyOrder) mainCap.PendingTransmit = true;
            _submitOrder(true);
            return true;
        }
    }
}
