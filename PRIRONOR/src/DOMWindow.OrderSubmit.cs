/*
 * Cancels, flattens/reverses and submits orders from the DOM window's trade capsules, which are
 * kept in VTR.TradeCapsuleList and read or changed under a lock on that list. Cancelling removes
 * client-side capsules locally through CancelCapsule and sends one CancelOrder for broker orders.
 * Flatten/reverse and submit work in two steps: a public-facing method checks permissions and
 * confirmation, then stores its work in shared fields (_flattenReverseAction, or _currentOrder and
 * CurrentCap). A callback then sends the command and can run later from the authorization prompt.
 * Every sent command is first added to PendingCommands, and the depth view and capsule buttons are
 * refreshed afterwards.
 */
using C1.Win;
using C1.Win.C1FlexGrid;
using DevComponents.DotNetBar;
using PRIRONOR.Charting;
using PRIRONOR.Properties;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Win.C1Command;
using System.Security.Cryptography;

namespace PRIRONOR
{
    /// <summary>
    /// this class displays the symbol's dom 
    /// </summary>
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Splits matching capsules into those that exist only on the client, which are cancelled
        /// locally, and live broker orders, whose IDs go into one server cancel that is sent only
        /// when Authenticated is true. Local cancels happen even when authentication fails.
        /// </summary>
        private void _cancelAll(bool Authenticated)
        {
            List<TradeCapsule> activeCapsules = new List<TradeCapsule>();
            List<string> cancelOrderIDs = new List<string>();
            lock (VTR.TradeCapsuleList)
            {
                // Side filter: when _cancelAllAction is Buy only buy capsules match, when it is
                // Buy|Sell every side matches, and any other value (e.g. Sell) matches only sell
                // capsules.
                bool BuySide = (_cancelAllAction == OrderAction.Buy);
                bool Both = (_cancelAllAction == (OrderAction.Buy | OrderAction.Sell));
                // Unsent modifications and client-only capsules have nothing at the broker to
                // cancel, so they are gathered for local removal.
                if ((_cancelCapType & CapsuleType.ActiveCapsules) != 0) activeCapsules = VTR.TradeCapsuleList.Where(cap => ((cap.BuySide == BuySide) | Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && (cap.IsModify || cap.IsClientOnly)).ToList();
                // Broker orders need a non-empty OrderID and must not be modifications or
                // client-only; Distinct keeps one ID per order when several capsules share it.
                if ((_cancelCapType & ~CapsuleType.ActiveCapsules) != 0) cancelOrderIDs = VTR.TradeCapsuleList.Where(cap => !String.IsNullOrEmpty(cap.OrderID) && ((cap.BuySide == BuySide) | Both) && !cap.IsErrored && !cap.IsFilled && cap.CanCancel && !cap.IsModify && !cap.IsClientOnly).Select(cap => cap.TheTransaction.OrderID).Distinct().ToList();
            }
            // The capsule under the mouse is cancelled even if the side or type filter excluded
            // it, and Contains keeps its ID from being added twice.
            if (_cancelCapUnderMouse != null)
            {
                if (cancelOrderIDs == null) cancelOrderIDs = new List<string>();
                if (!cancelOrderIDs.Contains(_cancelCapUnderMouse)) cancelOrderIDs.Add(_cancelCapUnderMouse);
            }
            // CancelCapsule takes the list lock itself, so the snapshot taken above is iterated
            // outside the lock.
            foreach (TradeCapsule cap in activeCapsules) CancelCapsule(cap);
            activeCapsules = null;
            if (Authenticated) if (cancelOrderIDs.Count > 0)
            {
                if (MTLogging.Level(10)) Trace.WriteLine("DOMWindow._cancelAll - CANCELLING for account " + Account.AccountID + ": ORDER IDs: " + String.Join(", ", cancelOrderIDs) + " Window : " + SafeText, "~INF~");
                CancelOrder Cancel = new CancelOrder(Account.AccountID, cancelOrderIDs);
                IBaseStreamer store = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
                if (store != null)
                {
                    // The command is registered before it is sent, so that a reply which arrives
                    // at once can still be matched to it.
                    PendingCommands.Add(Cancel);
                    store.TradeSendCommand(Cancel);
                }
            }
            RedrawDepth();
            UIPost(DoCapsuleButtons);
            UIPost(CalcSideLines);
        }
        /// <summary>
        /// Chooses a removal by capsule state: filled, errored, modified, client-only, and
        /// otherwise a broker cancel through TRADE_CancelOrder. CheckForExactlyOne runs under the
        /// lock in the finally block, even if a branch throws.
        /// </summary>
        private void CancelCapsule(TradeCapsule cap)
        {
            try
            {
                if (cap.IsFilled)
                {
                    lock (VTR.TradeCapsuleList)
                    {
                        // The sorted flag is cleared before the removal. The list is re-sorted
                        // only when RemoveAll removed at least one entry.
                        VTR.TradeCapsuleListSorted = false;
                        if (VTR.TradeCapsuleList.RemoveAll(a => a.OrderID == cap.OrderID && a.IsFilled) > 0) VTR.SortTradeCapsuleList(true);
                    }
                }
                else if (cap.IsErrored)
                {
                    lock (VTR.TradeCapsuleList)
                    {
                        VTR.TradeCapsuleListSorted = false;
                        if (VTR.TradeCapsuleList.RemoveAll(a => a.OrderID == cap.OrderID && a.IsErrored) > 0) VTR.SortTradeCapsuleList(true);
                    }
                }
                else if (cap.IsModify)
                {
                    lock (VTR.TradeCapsuleList)
                    {
                        VTR.TradeCapsuleListSorted = false;
                        // Dropping the modification capsules and calling RemoveOldCopy on the
                        // capsule marked IsOldCopy returns the order to its state before the edit.
                        VTR.TradeCapsuleList.RemoveAll(a => a.OrderID == cap.OrderID && a.IsModify);
                        int i = VTR.TradeCapsuleList.FindIndex(a => a.OrderID == cap.OrderID && a.IsOldCopy);
                        if (i > -1) VTR.TradeCapsuleList[i].RemoveOldCopy();
                        VTR.SortTradeCapsuleList(true);
                    }
                }
                else if (cap.IsClientOnly)
                {
                    lock (VTR.TradeCapsuleList)
                    {
                        // A fake transaction stands for a group of capsules, so the whole set is
                        // removed along with the capsule itself.
                        if (cap.IsFakeTransaction)
                        {
                            VTR.RemoveSetOfCapsules(cap);
                            VTR.TradeCapsuleList.Remove(cap);
                        }
                        else
                            VTR.TradeCapsuleList.Remove(cap);
                        VTR.TradeCapsuleListSorted = false;
                    }
                }
                else
                {
                    TRADE_CancelOrder(cap);
                }
                // Removing capsules can change the order column contents, so a column resize is
                // forced on the UI thread.
                ForceOrderColumnResize = true;
                UIPost(ResizeAllGridColumnsDel);
            }
            finally
            {
                lock (VTR.TradeCapsuleList)
                {
                    CheckForExactlyOne();
                }
            }
        }
        /// <summary>
        /// Returns false when there are no ticket settings, the command flag is not enabled in
        /// them, trading is disallowed, or the user declines. Otherwise it stores the command and
        /// runs _submitFlattenReverse, either through the auth prompt or directly.
        /// </summary>
        private bool TRADE_FlattenReverse(TradeCommandType command)
        {
            MTTradeTicketSettings CurrentTradeTicketSettings = this.CurrentTradeTicketSettings;
            if (CurrentTradeTicketSettings == null || (CurrentTradeTicketSettings.CommandType & command) == 0) return false;
            // Any command other than FlattenOrder is labelled as reversing.
            string operstr = command == TradeCommandType.FlattenOrder ? "Flattening" : "Reversing";
            if (!TradeAccount.AllowTrading(Account, operstr + " Orders")) return false;
            bool showPrompt = false;
            DialogResult dr = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit || MTSettings.TRADE_ConfirmFlattenReverse)
            {
                showPrompt = true;
                dr = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, string.Format("{0} Position - {1}", command, "ChartPattern Trader"), "Confirm " + operstr + " the position", "Do you want to flatten the position?", null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null);
                if (dr != DialogResult.Yes) return false;
                // Ticking the "do not prompt again" box turns off both the general submit
                // confirmation and the flatten/reverse confirmation.
                if (PRIRONOR.TaskDialog.TaskDialog.VerificationChecked)
                {
                    MTSettings.TRADE_ConfirmSubmit = false;
                    MTSettings.TRADE_ConfirmFlattenReverse = false;
                }
            }
            // The callback only receives a bool, so the command must be stored in this field
            // before the auth prompt can invoke it.
            _flattenReverseAction = command;
            // When ShowTradeAuth returns true, this method does not call the callback itself.
            // Otherwise it submits at once as authenticated.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _submitFlattenReverse, default(Point), ToolStripDropDownDirection.BelowRight, showPrompt)) return true;
            _submitFlattenReverse(true);
            return true;
        }
        private void _submitFlattenReverse(bool Authenticated)
        {
            try
            {
                if (Authenticated)
                {
                    List<TradeCapsule> activeCapsules = new List<TradeCapsule>();
                    lock (VTR.TradeCapsuleList)
                    {
                        // Selects cancellable, unfilled, error-free modification capsules plus
                        // every client-only capsule, so that local edits are cleared before the
                        // position is flattened or reversed.
                        activeCapsules = VTR.TradeCapsuleList.Where(cap => !(cap.IsErrored || cap.IsFilled || !cap.CanCancel || !cap.IsModify) || cap.IsClientOnly).ToList();
                    }
                    foreach (TradeCapsule cap in activeCapsules) CancelCapsule(cap);
                    activeCapsules = null;
                    IBaseStreamer store = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
                    // With no trade streamer nothing is sent, but the local capsules above have
                    // already been cancelled.
                    if (store == null) return;
                    FlattenReverseOrder fro = new FlattenReverseOrder(_flattenReverseAction);
                    fro.Symbol = StrSymbol;
                    fro.TargetAccountID = Account.AccountID;
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("DOMWindow.Trade: {0}Order: Symbol={1}, AccountKey={2}, OrderDescription={3}, SafeText={4}", _flattenReverseAction, fro.Symbol, AccountKey, fro.GetDescription(), SafeText));
                    // Clears CurrentCap so that a capsule left from an earlier submit is not
                    // paired with this command.
                    CurrentCap = null;
                    PendingCommands.Add(fro);
                    store.TradeSendCommand(fro);
                    RedrawDepth();
                    UIPost(DoCapsuleButtons);
                    UIPost(CalcSideLines);
                }
                else
                    CurrentCap = null;
            }
            catch (ArgumentException dce)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, dce);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
        
        /// <summary>
        /// Builds the order for the capsule without sending it and reads the TIF and special
        /// instructions from the leg returned by GetLeg(-1). This overwrites _currentOrder as a
        /// side effect, and both outputs stay empty when no order can be built.
        /// </summary>
        private void GetTIFSpInstructionsFromCap(TradeCapsule Cap, out string TIF, out string SpInst)
        {
            TIF = "";
            SpInst = "";
            bool modify = Cap.IsModify;
            // A modification is read from its own capsule. Any other capsule uses the root of its
            // group, or itself when no root is found.
            TradeCapsule parentCap = modify ? Cap : VTR.FindRootCapsule(Cap) ?? Cap;
            _currentOrder = GetOrderFromTradeCapsule(parentCap, false, modify);
            if (_currentOrder == null) return;
            if (modify)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
            }
            TradeLeg leg = _currentOrder.GetLeg(-1);
            TIF = leg.TIF.ToString();
            SpInst = leg.SpInstructions.ToString();
        }
        /// <summary>
        /// Builds the order twice: first with the false flag for the confirmation dialog, then,
        /// once confirmed, with the true flag for sending. Because the second pass creates a fresh
        /// order, the CancelFirst mapping and leg trimming must be applied again.
        /// </summary>
        private bool SubmitOrder(TradeCapsule Cap, string xmit = null)
        {
            if (!TradeAccount.AllowTrading(Account, "Submitting Orders")) return false;
            bool modify = Cap.IsModify;
            TradeCapsule parentCap = modify ? Cap : VTR.FindRootCapsule(Cap) ?? Cap;
            _currentOrder = GetOrderFromTradeCapsule(parentCap, false, modify);
            if (_currentOrder == null) return false;
            // Maps the transmit string to a cancel-first mode. For example, "cancelbuysthensend"
            // gives CancelBuysThenSend, and any unrecognised text gives DoNotCancel. When several
            // keywords appear, the first tested one wins.
            if (String.IsNullOrEmpty(xmit)) _currentOrder.CancelFirst = CancelFirstType.DoNotCancel;
            else
            {
                if (xmit.Contains("cancelthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelAllThenSend;
                else if (xmit.Contains("cancelbuysthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelBuysThenSend;
                else if (xmit.Contains("cancelsellsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelSellsThenSend;
                else if (xmit.Contains("cancelstopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelStopsThenSend;
                else if (xmit.Contains("cancelbuystopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelBuyStopsThenSend;
                else if (xmit.Contains("cancelsellstopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelSellStopsThenSend;
                else _currentOrder.CancelFirst = CancelFirstType.DoNotCancel;
            }
            // A modification sends only the edited leg, with its conditional link reset to 0.
            if (modify)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
                _currentOrder.ConditionalType = 0;
            }
            _currentOrderID = _currentOrder.OrderID;
            decimal CurrStockPrice = (decimal)this.lastShownLastPrice;
            bool demoShowingPrompt = false;
            // Confirmation is skipped when auto-transmit is on. Declining returns false and leaves
            // the capsule still marked as an unsent modify.
            if (!TradeAutoTransmit && !TradeUtil.ConfirmSumit(this, Account, _currentOrder, CurrStockPrice, out demoShowingPrompt)) return false;
            // The unsent-modify mark is cleared only after confirmation and before the order is
            // rebuilt for sending.
            parentCap.IsUnsentModify = false;
            _currentOrder = GetOrderFromTradeCapsule(parentCap, true, modify);
            if (_currentOrder == null) return false;
            if (String.IsNullOrEmpty(xmit)) _currentOrder.CancelFirst = CancelFirstType.DoNotCancel;
            else
            {
                if (xmit.Contains("cancelthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelAllThenSend;
                else if (xmit.Contains("cancelbuysthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelBuysThenSend;
                else if (xmit.Contains("cancelsellsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelSellsThenSend;
                else if (xmit.Contains("cancelstopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelStopsThenSend;
                else if (xmit.Contains("cancelbuystopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelBuyStopsThenSend;
                else if (xmit.Contains("cancelsellstopsthensend")) _currentOrder.CancelFirst = CancelFirstType.CancelSellStopsThenSend;
                else _currentOrder.CancelFirst = CancelFirstType.DoNotCancel;
            }
            if (modify)
            {
                _currentOrder.RemoveAllLegsExcept(Cap.UniqueID);
                _currentOrder.ConditionalType = 0;
            }
            _currentOrderID = _currentOrder.OrderID;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("DOMWindow.Trade - CAPSULE: SubmitOrder (before Auth): Symbol={0}, AccountKey={1}, OrderDescription={2}, Cap.Peg={3} Cap.Qty={4} Cap.FilledQty={5} Cap.RemainingQty={6} _currentOrderID={7} SafeText={8}", StrSymbol, AccountKey, _currentOrder.GetDescription(), Cap.Peg, Cap.Qty, Cap.FilledQty, Cap.RemainingQty, _currentOrderID, SafeText));
            // Stores the capsule so that _submitOrder can pair it with the command.
            CurrentCap = parentCap;
            // Same pattern as flatten/reverse: a true result leaves submitting to the prompt, and
            // otherwise the order is sent now as authenticated.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _submitOrder, default(Point), ToolStripDropDownDirection.BelowRight, demoShowingPrompt)) return true;
            _submitOrder(true);

            return true;
        }
        /// <summary>
        /// Sends the order prepared by SubmitOrder and does nothing if none is pending. When
        /// authentication fails it only drops CurrentCap, leaving _currentOrder as it was.
        /// </summary>
        private void _submitOrder(bool Authenticated)
        {
            if (_currentOrder == null) return;
            try
            {
                if (Authenticated)
                {
                    IBaseStreamer store = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
                    if (store == null) return;
                    // The account is filled in when the command type is None or no target account
                    // is set.
                    if (_currentOrder.CommandType == TradeCommandType.None || String.IsNullOrWhiteSpace(_currentOrder.TargetAccountID))
                        _currentOrder.TargetAccountID = Account.AccountID;

                    // The capsule is paired with the command so the reply can update it. It is
                    // cleared before the send so a later submit cannot reuse it. A new order's capsule
                    // waits for the broker's transaction of its ClientOrderID, a modify for its order's
                    // changed transaction (TradeCapsuleFindPending).
                    if (CurrentCap != null) { if (CurrentCap.IsModify) CurrentCap.PendingModify = true; else CurrentCap.PendingTransmit = true; }
                    PendingCommands.Add(_currentOrder, CurrentCap);
                    CurrentCap = null;
                    store.TradeSendCommand(_currentOrder);
                    // When the clear-after-send option is on, the order type selector is reset to
                    // 0 and the saved order is discarded before the saved-order description is
                    // refreshed.
                    if (TradeClearCSOrder && orderTypePanel != null)
                    {
                        orderTypePanel.CurrentOrderTypeValue = 0;
                        savedOrder = null;
                    }

                    UpdateSavedOrderDesc();
                }
                else
                    CurrentCap = null;
            }
            catch (ArgumentException dce)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, dce);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
        /// <summary>
        /// Moves a client-only capsule to a new price and leaves other capsules unchanged. Trailing
        /// types store a distance from the reference price K, not a price.
        /// </summary>
        void UpdateCapPrice(TradeCapsule cap, decimal NewPrice)
        {
            if (cap.IsClientOnly)
            {
                double K = cap.GetReferencePriceForTSTOP(lastSymData.Last, VTR.TradeCapsuleList);
                switch (cap.OrderType)
                {
                    case OrderType.TStopLimit:
                    case OrderType.TStop:
                        // Distance rounded to whole ticks, for example K=100.00, NewPrice=99.50,
                        // tick 0.25: 0.50/0.25=2 ticks, stored as 0.50.
                        cap.Price = Math.Round(Math.Abs(K - (double)NewPrice) / MinTickSize) * MinTickSize;
                        break;
                    case OrderType.TStopPT:
                        // Distance as a percent of the last price. With K=100, NewPrice=99.5 and
                        // Last=100, the stored value is 0.5.
                        cap.Price = Math.Abs(K - (double)NewPrice) * 100 / lastSymData.Last;
                        break;
                    case OrderType.TStopTick:
                        // Distance in ticks. With the same numbers as above, this stores 2.
                        cap.Price = Math.Round(Math.Abs(K - (double)NewPrice) / MinTickSize);
                        break;
                    case OrderType.Market:
                    case OrderType.LOC:
                        // Both prices shift together, keeping their gap. For example, Price=10 and
                        // Price2=9.8 give an offset of 0.2, so moving to 11 sets Price2 to 10.8.
                        double offset = cap.Price - cap.Price2;
                        cap.Price = (double)NewPrice;
                        cap.Price2 = (double)NewPrice - offset;
                        break;
                    case OrderType.TrailStopLim:
                        cap.Price = Math.Round(Math.Abs(K - (double)NewPrice) / MinTickSize) * MinTickSize;
                        break;
                    default:
                        cap.Price = (double)NewPrice;
                        break;
                }
            }
        }
        /// <summary>
        /// Returns an empty list for capsules that are not fake transactions. Otherwise it returns
        /// the parent capsule first, followed by each live capsule that holds one of the parent's
        /// child transactions.
        /// </summary>
        List<TradeCapsule> GetAllCapsForOrder(TradeCapsule cap)
        {
            List<TradeCapsule> capsulesToBeCancelled = new List<TradeCapsule>();
            if (cap.IsFakeTransaction)
            {
                TradeCapsule baseCap = cap;
                // A capsule with no children of its own is treated as a child, so its parent is
                // found by searching for a live capsule whose child transactions contain its
                // transaction.
                if (cap.TheTransaction.ChildTransactions == null)
                {
                    baseCap = VTR.TradeCapsuleList.Find(a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction.ChildTransactions != null && a.TheTransaction.ChildTransactions.Contains(cap.TheTransaction));
                }

                // If no parent is found, only the capsule itself is returned.
                if (baseCap == null)
                {
                    capsulesToBeCancelled.Add(cap);
                    return capsulesToBeCancelled;
                }
                capsulesToBeCancelled.Add(baseCap);
                // The child list is copied so that the loop works on a snapshot of the
                // transactions.
                List<MTTradeTransaction> listChilds = new List<MTTradeTransaction>(baseCap.TheTransaction.ChildTransactions);
                foreach (var trans in listChilds)
                {
                    var eachChild = VTR.TradeCapsuleList.Find(a => !a.IsOldCopy && a.TheTransaction != null && a.TheTransaction == trans);
                    if (eachChild != null) capsulesToBeCancelled.Add(eachChild);
                }
            }
            return capsulesToBeCancelled;
        }
    }
}
