/*
 * Manages the round action buttons drawn over order capsules in the DOM grid, turns capsules into
 * broker Order objects, builds order info text, and runs single and bulk cancellation.
 * ShowCapsuleButton creates each button on first use, anchors it to a point on the capsule's pill
 * rectangle and stores it back in its btX field so later calls reuse it. GetOrderFromTradeCapsule
 * calls UpdateFromTransaction, which walks a transaction and its children recursively and adds one
 * leg per matching capsule found in VTR.TradeCapsuleList. Cancellation stores its target in fields
 * (_currentOrderID, _cancelAllAction, _cancelCapType, _cancelCapUnderMouse) before the
 * authenticated callbacks run, so those fields must be set first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR;

namespace PRIRONOR
{
    public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Each button type chooses its existing field, fractional anchor on the pill (widthPerc
        /// across, heightPerc down) and whether it applies to this capsule; for example, Cancel
        /// anchors at the right edge (1) halfway down (0.5), while Confirm and Modify exclude each
        /// other through IsModify/IsClientOnly. The button is then shown, hidden or created, and
        /// the possibly new instance is written back to its field in the second switch.
        /// </summary>
        void ShowCapsuleButton(TradeCapsule cap, TradeRoundButton.Type bType, bool ForNumQty = false, bool BuySide = false)
        {
            TradeRoundButton btn = null;
            double heightPerc = 0, widthPerc = 0;
            bool flag = false;
            switch (bType)
            {
                case TradeRoundButton.Type.Cancel:
                    btn = btCancel;
                    widthPerc = 1;
                    heightPerc = 0.5;
                    flag = cap != null && cap.CanCancel;
                    break;
                case TradeRoundButton.Type.Modify:
                    btn = btModify;
                    widthPerc = 0;
                    heightPerc = 0;
                    flag = cap != null && cap.CanTransmit && cap.IsModify && !cap.IsClientOnly;
                    break;
                case TradeRoundButton.Type.Confirm:
                    btn = btConfirm;
                    widthPerc = 0;
                    heightPerc = 0;
                    flag = cap != null && cap.CanTransmit && (!cap.IsModify || cap.IsClientOnly);
                    break;
                case TradeRoundButton.Type.Qty:
                    btn = btQty;
                    widthPerc = 0;
                    heightPerc = 0;
                    flag = true;
                    break;
                case TradeRoundButton.Type.Info:
                    btn = btInfo;
                    widthPerc = 0;
                    heightPerc = 1;
                    flag = true;
                    break;
                case TradeRoundButton.Type.Peg:
                    btn = btPeg;
                    if (btn != null && cap != null)
                    {
                        btn.PegType = cap.Peg;
                        btn.PegOffsetAmount = cap.PegOffsetAmount;
                        btn.OffsetPeg = cap.OffsetPeg;
                    }
                    widthPerc = 0.5;
                    heightPerc = 1;
                    flag = true;
                    break;
            }
            // These offsets are computed from the preset fractions before the Peg fraction is
            // replaced further down. Only Peg uses 0.5, so it alone gets hOffset 0 and vOffset 4;
            // fraction 0 (left edge) shifts 2px left and fraction 1 (right edge) shifts 2px right.
            int hOffset = widthPerc == 0.5 ? 0 : widthPerc == 0 ? -2 : 2;
            int vOffset = widthPerc == 0.5 ? 4 : 0;
            // ForNumQty lets the quantity button appear with no capsule, which is why BuySide is
            // then taken from the parameter instead of cap.
            if (cap != null || ForNumQty)
            {
                if (flag || ForNumQty)
                {
                    if (btn == null)
                    {
                        // The Click handler is attached only at creation, so repeated calls for
                        // the same button never add a second handler.
                        btn = new TradeRoundButton();
                        btn.ButtonType = bType;
                        panelMain.Controls.Add(btn);
                        if (btn.ButtonType == TradeRoundButton.Type.Peg)
                        {
                            // The Peg copy earlier in the switch only reaches an existing button;
                            // a newly created one gets its peg values here.
                            btn.PegType = cap.Peg;
                            btn.PegOffsetAmount = cap.PegOffsetAmount;
                            btn.OffsetPeg = cap.OffsetPeg;
                        }
                        btn.Click += new EventHandler(CapButtonClick);
                    }
                    btn.BuySide = ForNumQty ? BuySide : cap.BuySide;
                    btn.IsFilled = cap != null && cap.IsFilled;
                    btn.IsErrored = cap != null && cap.IsErrored;
                    // rad is the radius and the size is the diameter: if ButtonRad were 8, rad is
                    // 10 and the button 20x20, while Cancel gets rad 12 (24x24) and its hOffset
                    // grows from 2 to 4.
                    var rad = ButtonRad + 2;
                    if (btn == btCancel)
                    {
                        rad += 2;
                        hOffset += 2;
                    }
                    if (bType != TradeRoundButton.Type.Peg) btn.ShrinkContent = 1f;
                    btn.Size = new Size(rad * 2, rad * 2);
                    if (bType != TradeRoundButton.Type.Qty)
                    {
                        // Any exception while positioning is swallowed, leaving the button at its
                        // previous location; this includes cap being null when ForNumQty is used
                        // with a non-Qty type.
                        try
                        {
                            if (widthPerc == 0.5 && cap != null)
                            {
                                // For Peg the horizontal anchor becomes the boundary between RLeft
                                // and the rest of the pill: with RLeft 30 wide and RPill 120 wide
                                // the fraction is 0.25, so the button is centred 30px into the
                                // pill.
                                widthPerc = cap.RLeft.Width * 1.0 / cap.RPill.Width;
                            }
                            btn.Location = new Point(
                                                        GridPanel.Left + Grid.Left + cap.RPill.Left + Convert.ToInt32(widthPerc * cap.RPill.Width) - rad + hOffset,
                                                        GridPanel.Top + Grid.Top + cap.RPill.Top + Convert.ToInt32(heightPerc * cap.RPill.Height) - rad + vOffset
                                                        );
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // The quantity button sits immediately right of numQty and is centred
                        // vertically on it; only the vertical coordinate adds the GridPanel and
                        // Grid offsets.
                        btn.Location = new Point(
                                                    numQty.Left + numQty.Width,
                                                    GridPanel.Top + Grid.Top + numQty.Top + (numQty.Height - btn.Height) / 2
                                                    );
                    }
                    btn.Visible = true;
                    btn.BringToFront();
                }
                else if (btn != null)
                {
                    // The capsule exists but the button does not apply, so it is hidden; hiding
                    // the info button also closes the DOM tooltip when ShouldHideDOMToolTip says
                    // so.
                    btn.Visible = false;
                    if (btn == btInfo) if (this.ShouldHideDOMToolTip) this.DOMTooltipHide();
                }
            }
            else if (btn != null && btn.Visible)
            {
                btn.Visible = false;
                if (btn == btInfo) if (this.ShouldHideDOMToolTip) this.DOMTooltipHide();
            }

            // Tag holds the capsule the button currently acts for, and is reset to null when
            // called without one.
            if (btn != null) btn.Tag = cap;
            switch (bType)
            {
                case TradeRoundButton.Type.Cancel:
                    btCancel = btn;
                    // Filled or errored capsules show the tooltip "Hide" rather than "Cancel
                    // Order"; with no capsule the tooltip is cleared.
                    if (btn != null) GeneralToolTip.SetToolTip(btn, cap == null ? "" : cap.IsFilled || cap.IsErrored ? "Hide" : "Cancel Order");
                    break;
                case TradeRoundButton.Type.Modify:
                    btModify = btn;
                    if (btn != null) GeneralToolTip.SetToolTip(btn, "Send Modified Order to Broker");
                    break;
                case TradeRoundButton.Type.Confirm:
                    btConfirm = btn;
                    if (btn != null) GeneralToolTip.SetToolTip(btn, "Send Order to Broker");
                    break;
                case TradeRoundButton.Type.Qty:
                    btQty = btn;
                    btQty.Visible = true;
                    btQty.BringToFront();
                    if (btn != null) GeneralToolTip.SetToolTip(btn, "Confirm Quantity Change");
                    break;
                case TradeRoundButton.Type.Info:
                    btInfo = btn;
                    if (btn != null) GeneralToolTip.SetToolTip(btn, "Display Full Order Info");
                    break;
                case TradeRoundButton.Type.Peg:
                    btPeg = btn;
                    // The peg button is wider than the round ones: three radii by two.
                    btn.Size = new Size(ButtonRad * 3, ButtonRad * 2);
                    // Offset modes append the signed offset with up to six decimals, and OffsetPT
                    // adds a percent sign: 0.05 on Ask gives "Pegged to Ask+0.05", and -1.5 on Bid
                    // in OffsetPT gives "Pegged to Bid-1.5%". An OffsetPeg other than Bid, Ask or
                    // Last keeps "Peg this order".
                    string tTipText = "Peg this order";
                    switch (cap.Peg)
                    {
                        case PricePegMode.None:
                            tTipText = "Peg this order";
                            break;
                        case PricePegMode.Bid:
                            tTipText = "Pegged to Bid";
                            break;
                        case PricePegMode.Ask:
                            tTipText = "Pegged to Ask";
                            break;
                        case PricePegMode.Last:
                            tTipText = "Pegged to Last";
                            break;
                        case PricePegMode.Mid:
                            tTipText = "Pegged to Mid";
                            break;
                        case PricePegMode.Offset:
                            switch (cap.OffsetPeg)
                            {
                                case PricePegMode.Bid:
                                    tTipText = "Pegged to Bid" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture);
                                    break;
                                case PricePegMode.Ask:
                                    tTipText = "Pegged to Ask" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture);
                                    break;
                                case PricePegMode.Last:
                                    tTipText = "Pegged to Last" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture);
                                    break;
                            }
                            break;
                        case PricePegMode.OffsetPT:
                            switch (cap.OffsetPeg)
                            {
                                case PricePegMode.Bid:
                                    tTipText = "Pegged to Bid" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture) + "%";
                                    break;
                                case PricePegMode.Ask:
                                    tTipText = "Pegged to Ask" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture) + "%";
                                    break;
                                case PricePegMode.Last:
                                    tTipText = "Pegged to Last" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######", MiscUtil.AppCulture) + "%";
                                    break;
                            }
                            break;
                    }
                    GeneralToolTip.SetToolTip(btn, tTipText);
                    break;
            }
        }
        /// <summary>
        /// Uses the quantity of the first open position with a matching symbol and nonzero QTY, or
        /// 0 when there is none, and passes it with the AllowReversal setting to
        /// UpdateLegActionQTY. Does nothing when positions or ticket settings are not loaded yet.
        /// </summary>
        void UpdateNewOrderDetails(TradeCapsule capsule)
        {
            if (CurrentPositions == null) return;
            if (CurrentTradeTicketSettings == null) return;
            decimal qtyHeld = 0;
            string orderSymbol = capsule.SubmitOrder.GetSymbol();
            List<MTTradePosition> selectedPositions = CurrentPositions.GetItems();
            selectedPositions = selectedPositions.FindAll(x => x.Symbol == orderSymbol && x.QTY != 0);
            if (selectedPositions.Count > 0)
                qtyHeld = (decimal)selectedPositions[0].QTY;
            capsule.SubmitOrder.UpdateLegActionQTY(qtyHeld, CurrentTradeTicketSettings.AllowReversal);
        }
        /// <summary>
        /// Three paths build cap.SubmitOrder: modify, sent new order, and client-only order. The
        /// non-client-only new-order path returns early and skips the quantity, price and TIF-date
        /// syncing below. When CleanUp is set and the capsule had no SubmitOrder on entry, the
        /// built order is returned but removed from the capsule again, unless the transaction is
        /// fake.
        /// </summary>
        Order GetOrderFromTradeCapsule(TradeCapsule cap, bool CleanUp = true, bool Modifying = false)
        {
            if (cap == null) return null;
            bool wasNull = cap.SubmitOrder == null;
            Order retOrder = null;
            try
            {
                if (Modifying)
                {
                    if (cap.SubmitOrder == null) cap.SubmitOrder = new Order(TradeCommandType.ModifyOrder, cap.TheTransaction, Modifying);
                    // UpdateFromTransaction replaces SubmitOrder with a freshly built order tree,
                    // and returns null when no capsule in the list owns the transaction; the
                    // following null checks stop there.
                    if (cap.TheTransaction != null) cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction, Modifying);
                    if (cap.SubmitOrder == null) return null;
                    cap.SubmitOrder.CommandType = TradeCommandType.ModifyOrder;
                    cap.SubmitOrder.ChangeTIFSPInst(cap.ModifyTIF, cap.ModifySpInst);
                }
                else
                {
                    if (!cap.IsClientOnly)
                    {
                        if (cap.SubmitOrder == null) cap.SubmitOrder = new Order(TradeCommandType.SubmitNewOrder, cap.TheTransaction, cap.IsModify);
                        if (cap.TheTransaction != null) cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction, cap.IsModify);
                        if (cap.SubmitOrder == null) return null;
                        return cap.SubmitOrder;
                    }
                    // Client-only capsules start from a ClientSideOrder carrying the capsule's TIF
                    // and special instructions, and then have their leg action and quantity
                    // matched to the current position.
                    if (cap.SubmitOrder == null || cap.IsFakeTransaction)
                    {
                        cap.SubmitOrder = new Order(TradeCommandType.ClientSideOrder, cap.TheTransaction, Modifying);
                        cap.SubmitOrder.ChangeTIFSPInst(cap.ModifyTIF, cap.ModifySpInst);
                    }
                    else if (cap.IsFakeTransaction && !cap.IsFakeBeingPlaced)
                        cap.SubmitOrder = UpdateFromTransaction(cap.SubmitOrder, true, cap.TheTransaction);
                    if (cap.SubmitOrder == null) return null;
                    UpdateNewOrderDetails(cap);
                }
                var mainLeg = cap.SubmitOrder.GetLeg();
                if (mainLeg == null)
                {
                    return null;
                }
                // Only single-leg orders take quantity and prices from the capsule; multi-leg
                // orders keep their leg values.
                if (cap.SubmitOrder.Count == 1)
                {
                    mainLeg.Quantity = (decimal)cap.RemainingQty;
                    switch (mainLeg.OrderType)
                    {
                        case OrderType.Limit:
                        case OrderType.MarketIfTouched:
                        case OrderType.LOO:
                            mainLeg.LimitPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                            break;
                        case OrderType.StopMarket:
                        case OrderType.StopOnClose:
                        case OrderType.LimitIfTouched:
                        case OrderType.MOC:
                            mainLeg.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                            break;
                        case OrderType.StopLimit:
                            mainLeg.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                            // When modifying a stop-limit, only the stop price is replaced and the
                            // existing limit price stays.
                            if (!Modifying)
                            {
                                mainLeg.LimitPrice = cap.Price2.ToDecimal(MidpointRounding.ToEven, 10);
                                mainLeg.LimitPriceType = OrderPriceType.Price;
                            }
                            break;
                        case OrderType.TStop:
                            decimal inc = CurrentTradeTicketSettings.TrailingParamPercentInc;
                            // The trailing amount is snapped to a multiple of
                            // TrailingParamPercentInc, never below one increment: with inc 0.5,
                            // price 1.3 gives 1.3/0.5 = 2.6, rounded to 3, so 1.5; price 0.2 gives
                            // 0.4, rounded to 0, raised to 1, so 0.5.
                            mainLeg.StopPrice = Math.Max(1m, Math.Round(cap.Price.ToDecimal(MidpointRounding.ToEven, 10) / inc, 0)) * inc;
                            break;
                        case OrderType.TStopLimit:
                        case OrderType.LOC:
                            mainLeg.LimitPrice = cap.Price2.ToDecimal(MidpointRounding.ToEven, 10);
                            mainLeg.StopPrice = cap.Price.ToDecimal(MidpointRounding.ToEven, 10);
                            break;
                    }
                }
                // For date-bound TIFs, a TIFDate already in the past becomes the date 178 days
                // from now (180 minus 2, time dropped). Every leg then gets the main leg's date,
                // including one still in the future.
                switch (mainLeg.TIF)
                {
                    case OrderTimeInForce.GTD:
                    case OrderTimeInForce.GoodThruAuction:
                    case OrderTimeInForce.GoodThruCrossing:
                    case OrderTimeInForce.FOK:
                        DateTime day180 = mainLeg.TIFDate;
                        if (mainLeg.TIFDate < DateTime.UtcNow) { day180 = DateTime.UtcNow.AddDays(180).AddDays(-2).Date; }
                        var allLegs = cap.SubmitOrder.GetLegs();
                        foreach (var tl in allLegs)
                        {
                            tl.TIFDate = day180;
                        }
                        break;
                }

            }
            finally
            {
                // Runs on every exit path, including the early returns. Because the return value
                // is captured before this block runs, clearing cap.SubmitOrder here does not
                // change what the caller receives.
                retOrder = cap.SubmitOrder;
                if (CleanUp & wasNull)
                    if (!cap.IsFakeTransaction)
                        cap.SubmitOrder = null;
            }
            return retOrder;
        }

        /// <summary>
        /// With root true a new Order is built that copies SubmitOrder's definition, takes the
        /// transaction's conditional type and, unless the transaction is fake, its OrderID, and has
        /// its legs cleared. With root false legs are appended to SubmitOrder itself. Each call
        /// adds one leg for trans and then recurses into its children, so the result holds one leg
        /// per capsule-backed transaction in the tree.
        /// </summary>
        Order UpdateFromTransaction(Order SubmitOrder, bool root, MTTradeTransaction trans, bool Modifying = false)
        {
            Order newOrder;
            if (root)
            {
                newOrder = new Order();
                if (SubmitOrder != null) SubmitOrder.CopyDef(newOrder);
                newOrder.ConditionalType = trans.ConditionalType;
                if (!(trans is MTFakeTradeTransaction))
                    newOrder.OrderID = trans.OrderID;
                newOrder.ClearLegs();
            }
            else newOrder = SubmitOrder;
            TradeCapsule cap;
            // A capsule whose IsModify matches Modifying is preferred, so a modify capsule and the
            // open capsule for the same transaction are told apart. Otherwise any capsule for the
            // transaction is used. With none, null is returned; in child calls that return is
            // ignored, so that child and its descendants add no legs.
            int index = VTR.TradeCapsuleList.FindIndex(a => a.TheTransaction == trans && a.IsModify == Modifying);
            if (index == -1)
                index = VTR.TradeCapsuleList.FindIndex(a => a.TheTransaction == trans);
            if (index == -1) return null;
            cap = VTR.TradeCapsuleList[index];
            // The matched capsule is recorded in VTR.Lingerers on every call, once per transaction
            // visited.
            VTR.Lingerers.Add(cap);
            var newLeg = newOrder.ConvertTransToLeg(trans, Modifying, false);
            newLeg.CapID = cap.UniqueID;
            // CapOrderID falls back to the capsule's own OrderID when the capsule has no
            // transaction.
            newLeg.CapOrderID = cap.TheTransaction != null ? cap.TheTransaction.OrderID : cap.OrderID;
            newLeg.ToModify = cap.IsModify;
            // Capsule prices override the leg's converted prices; OCO and conditional container
            // types keep the values from ConvertTransToLeg.
            switch (newLeg.OrderType)
            {
                case OrderType.Limit:
                case OrderType.MarketIfTouched:
                case OrderType.LOO:
                    newLeg.LimitPrice = Convert.ToDecimal(cap.Price);
                    break;
                case OrderType.StopMarket:
                case OrderType.LimitIfTouched:
                case OrderType.MOC:
                    newLeg.StopPrice = Convert.ToDecimal(cap.Price);
                    break;
                case OrderType.StopLimit:
                case OrderType.LOC:
                    newLeg.StopPrice = Convert.ToDecimal(cap.Price);
                    newLeg.LimitPrice = Convert.ToDecimal(cap.Price2);
                    break;
                case OrderType.TStop:
                    decimal inc = CurrentTradeTicketSettings.TrailingParamPercentInc;
                    newLeg.StopPrice = Math.Max(1m, Math.Round(cap.Price.ToDecimal(MidpointRounding.ToEven, 10) / inc, 0)) * inc;
                    break;
                case OrderType.TStopLimit:
                    newLeg.StopPrice = Convert.ToDecimal(cap.Price);
                    newLeg.LimitPrice = Convert.ToDecimal(cap.Price2);
                    break;
                case OrderType.OCO:
                case OrderType.Conditional:
                case OrderType.OneCancelsOtherAdvanced:
                    break;
            }
            newOrder.AddLeg(newLeg);

            if (cap.TheTransaction.ChildTransactions != null)
            {
                // Iterating a copy means changes to ChildTransactions during the recursion cannot
                // invalidate the enumerator.
                List<MTTradeTransaction> childTransactions = new List<MTTradeTransaction>(cap.TheTransaction.ChildTransactions);
                foreach (var child in childTransactions)
                {
                    UpdateFromTransaction(newOrder, false, child, Modifying);
                }
            }
            return newOrder;
        }

        /// <summary>
        /// Returns an empty string when no order can be built from the capsule. For sent orders the
        /// whole tree is rebuilt from the root capsule, so the text covers every leg; boldCap's
        /// UniqueID, or -1, goes to GetDescription, and CRLF line breaks become &lt;br&gt;.
        /// Capsules without a transaction use their own description, passing 7 for crypto symbols
        /// whose quote currency is not fiat and 2 otherwise.
        /// </summary>
        string TRADE_GetOrderInfoString(TradeCapsule capsule, TradeCapsule boldCap)
        {
            var uoOrder = GetOrderFromTradeCapsule(capsule);
            if (uoOrder == null) return "";
            string orderString;
            if (capsule.TheTransaction != null)
            {
                var rootCap = VTR.FindRootCapsule(capsule);
                var newOrder = UpdateFromTransaction(null, true, rootCap.TheTransaction, boldCap != null && boldCap.IsModify);
                if (capsule.IsModify) newOrder.ChangeTIFSPInst(capsule.ModifyTIF, capsule.ModifySpInst);
                orderString = newOrder.GetDescription(boldCap == null ? -1 : boldCap.UniqueID);
                if (orderString == null) return "";
                orderString = orderString.ReplaceAll("\r\n", "<br>");
            }
            else
                orderString = capsule.GetDescription(false, IsCryptoCurrency && !PRIRONOR.Shared.MTUtil.IsFiatQuoteCurrency(Symbol.Symbol) ? 7 : 2);

            return orderString;
        }

        /// <summary>
        /// Authentication callback that reads _currentOrderID, so TRADE_CancelOrder must set it
        /// first. The command is added to PendingCommands before it is sent. Argument errors are
        /// shown to the user and other errors are only logged; nothing happens when not
        /// authenticated, no ID is set, or no trade streamer exists.
        /// </summary>
        void _cancelOrder(bool Authenticated)
        {
            try
            {
                if (!Authenticated) return;
                if (_currentOrderID == null) return;
                CancelOrder cdOrder = new CancelOrder(Account.AccountID, _currentOrderID);
                var trader = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);
                if (trader == null) return;
                PendingCommands.Add(cdOrder);
                trader.TradeSendCommand(cdOrder);
            }
            catch (ArgumentException ae)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ae);
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
        }

        /// <summary>
        /// CleanUp is false so the capsule keeps its built SubmitOrder. The prompt appears only
        /// when confirmation is on and auto-transmit is off, and ticking "Do not prompt again"
        /// turns confirmation off globally. The order and ID are read again after the modal dialog,
        /// so the ID used is the one current when the user confirms.
        /// </summary>
        bool TRADE_CancelOrder(TradeCapsule cap)
        {
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders")) return false;
            _currentOrder = GetOrderFromTradeCapsule(cap, false);
            if (_currentOrder == null) return false;
            _currentOrderID = _currentOrder.OrderID;

            // Display a cancel confirmation dialog.
            bool AllowPrompt = false;
            DialogResult OK = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit && !TradeAutoTransmit)
            {
                AllowPrompt = true;
                OK = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(
                this,
                string.Format("Cancel Order - {0}", MTMessageBox.Title),
                "Do you want to cancel the selected order",
                string.Format("Account: {0}: {1}\r\nOrder: {2}", Account.Parent.Name, Account.Name, _currentOrder.GetDescription()),
                null, null,
                MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true),
                null, null, eTaskDialogButtons.None,
                eSysIcons.Question, eSysIcons.Application);

                if (PRIRONOR.TaskDialog.TaskDialog.VerificationChecked) MTSettings.TRADE_ConfirmSubmit = false;
            }
            if (OK != DialogResult.Yes) return false;

            _currentOrder = GetOrderFromTradeCapsule(cap, false);
            if (_currentOrder == null) return false;
            _currentOrderID = _currentOrder.OrderID;

            // When ShowTradeAuth returns true, this method returns false and does not call
            // _cancelOrder itself; _cancelOrder is handed to ShowTradeAuth as the callback.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelOrder, new Point(), ToolStripDropDownDirection.BelowRight, AllowPrompt))
                return false;
            _cancelOrder(true);
            return true;
        }
        /// <summary>
        /// Shared click handler: the buy button cancels buys, the sell button cancels sells, and
        /// any other sender cancels both sides.
        /// </summary>
        void btCancelBuy_Click(object sender, EventArgs e)
        {
            OrderAction Act = (OrderAction.AllBuys | OrderAction.AllSells);
            if (sender == btCancelBuy) Act = OrderAction.Buy;
            else if (sender == btCancelSell) Act = OrderAction.Sell;
            else Act = (OrderAction.AllBuys | OrderAction.AllSells);
            TRADE_CancelAll(Act);
        }

        /// <summary>
        /// Unlike the single-order cancel, the confirmation here depends only on
        /// TRADE_ConfirmSubmit and not on TradeAutoTransmit. The title word comes from action and
        /// CapType: Buy with Unsent gives " Unsent BUY" ("Cancel ALL Unsent BUY Orders"), while Buy
        /// with Open gives just " Open".
        /// </summary>
        public bool TRADE_CancelAll(OrderAction action = (OrderAction.AllBuys | OrderAction.AllSells), CapsuleType CapType = CapsuleType.All, string sUnderCapOrderID = null)
        {
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders")) return false;
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine("DOMWindow.TRADE_CancelAll CALLED FOR account " + Account.AccountID + " : Window : " + base.SafeText, "~INF~");

            // Display a cancel confirmation dialog.
            bool AllowPrompt = false;
            DialogResult OK = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit)
            {
                AllowPrompt = true;
                string sActionWord = null;
                string sOpenWord = null;
                switch (action)
                {
                    case (OrderAction.AllBuys | OrderAction.AllSells):
                        sActionWord = "";
                        sOpenWord = CapType == CapsuleType.All ? "" : CapType == CapsuleType.Open ? " Open" : " Unsent";
                        break;
                    case OrderAction.Buy:
                        sActionWord = " BUY";
                        sOpenWord = CapType == CapsuleType.All ? sActionWord : CapType == CapsuleType.Open ? " Open" : " Unsent" + sActionWord;
                        break;
                    case OrderAction.Sell:
                        sActionWord = " SELL";
                        sOpenWord = CapType == CapsuleType.All ? sActionWord : CapType == CapsuleType.Open ? " Open" : " Unsent" + sActionWord;
                        break;
                }
                OK = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(
                this,
                string.Format("Cancel ALL{1} Orders - {0}", MTMessageBox.Title, sOpenWord),
                string.Format("Do you want to cancel ALL{0} orders on {1} for account: {2} ?", sOpenWord, StrSymbol, Account.Parent.Name + ": " + Account.Name),
                null, null, null,
                MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true),
                null, null, eTaskDialogButtons.None,
                eSysIcons.Question, eSysIcons.Application);

                if (PRIRONOR.TaskDialog.TaskDialog.VerificationChecked) MTSettings.TRADE_ConfirmSubmit = false;
            }
            if (OK != DialogResult.Yes) return false;

            // These fields hold the request for _cancelAll, which runs either through
            // ShowTradeAuth or directly below.
            _cancelAllAction = action;
            _cancelCapType = CapType;
            // The Open flag collects the distinct transaction order IDs of sent, cancellable
            // orders that are not errored, filled, modify or client-only. Both sides match when
            // action covers both; otherwise BuySide false selects sell capsules. Several capsules
            // of one transaction collapse to one ID. The auth prompt is offered only when there is
            // something to cancel or an order ID under the mouse. Without the Open flag the
            // under-mouse ID is cleared.
            if ((_cancelCapType & CapsuleType.Open) != 0)
            {
                _cancelCapUnderMouse = sUnderCapOrderID;
                List<string> OrderIDList = null;
                if ((_cancelCapType & CapsuleType.Open) != 0)
                {
                    bool BuySide = _cancelAllAction == OrderAction.Buy;
                    bool Both = _cancelAllAction == (OrderAction.AllBuys | OrderAction.AllSells);
                    OrderIDList = VTR.TradeCapsuleList.Where(
                                cap => !string.IsNullOrEmpty(cap.OrderID) &&
                                (cap.BuySide == BuySide ||
                                cap.BuySide != BuySide && Both) &&
                                !cap.IsErrored &&
                                !cap.IsFilled &&
                                cap.CanCancel &&
                                !cap.IsModify && !cap.IsClientOnly)
                                .Select(cap => cap.TheTransaction.OrderID).Distinct().ToList();
                }
                if (OrderIDList.Count > 0 || !string.IsNullOrEmpty(_cancelCapUnderMouse))
                {
                    if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelAll, new Point(), ToolStripDropDownDirection.BelowLeft, AllowPrompt))
                        return false;
                }
            }
            else _cancelCapUnderMouse = null;
            _cancelAll(true);
            return true;
        }
    }
}
