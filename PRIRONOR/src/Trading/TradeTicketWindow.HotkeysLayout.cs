/*
 * Handles a hotkey's JSON in one of two ways. With which set to "Change", it edits the legs of the
 * order already in the ticket and hands the result back to the ticket. Otherwise it builds a new
 * order from the JSON, then sends it, drops it into the ticket, or both. The rest of the file
 * saves the ticket's layout settings to an MTLayoutTradeTicket and restores them from one. It also
 * builds the caption and keeps the quote panel, quantity increments, trade notice and streamer
 * subscriptions in step when the account changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using PRIRONOR.Config;


namespace PRIRONOR.Trading
{
    public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
    {
        #region Hotkeys
        /// <summary>
        /// Every path that does not throw returns null. Bad input raises FormatException, with the
        /// offending text in the message. Setting the ActiveSection to false, or using an
        /// unsupported order type on a change, returns early and leaves the ticket as it was.
        /// Hotkey.Evaluator is shared by all expressions evaluated here, so the variables set for a
        /// leg are visible to each expression evaluated after them.
        /// </summary>
        public string JSONPasteProcessOrder(HotkeyRun Hotkey, JObject JSON, string which = "")
        {

            #region check if this is a change order or otherwise get the new order
            bool hotkeyDrop = JSONUtil.GetJPropertyBoolean(JSON, "Drop", false);
            string hotkeyDropStr = hotkeyDrop ? "|drop|" : "";
            // Send is lowercased, so "true" and the cancel-then-send words match the lowercase
            // cases at the drop stage whatever their capitalisation.
            string HotkeySendFlag = JSONUtil.GetJPropertyString(JSON, "Send", "false").ToLower();
            // This first read matters only on the order-drop path. On the change path NewPrice is
            // read again for each leg, and its final text decides at the end whether the Price
            // update flag is kept.
            string NewPrice = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0").Trim();
            bool hotkeySend = HotkeySendFlag == "true";
            bool isChangeOrder = which == "Change";
            bool allLegs = JSONUtil.GetJPropertyBoolean(JSON, "AllLegs", false);
            string sendStr = "";
            // newTIFDate stays at default(DateTime), whose Ticks is 0, unless a date is supplied.
            // Later steps read 0 Ticks as "leave the TIF date alone".
            OrderTimeInForce newTIF = OrderTimeInForce.None;
            DateTime newTIFDate = default(DateTime);
            string newTIFDateStr = JSONUtil.GetJPropertyString(JSON, "NewTIFDate", "");
            // The formats are tried in order: month/day/four-digit year, then month/day/two-digit
            // year, then year-month-day. Each failed try returns DateTime.MinValue, which moves
            // the check on to the next format.
            if (!string.IsNullOrEmpty(newTIFDateStr) && newTIFDateStr != "Default")
            {
                newTIFDate = newTIFDateStr.TryParse(DateTime.MinValue, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, true);
                if (newTIFDate == DateTime.MinValue)
                    newTIFDate = newTIFDateStr.TryParse(DateTime.MinValue, "M/d/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, true);
                if (newTIFDate == DateTime.MinValue)
                    newTIFDate = newTIFDateStr.TryParse(DateTime.MinValue, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, false);
                if (newTIFDate == DateTime.MinValue)
                    throw new FormatException("Error: TIFDate \"" + newTIFDateStr + "\" is not a valid Date.");
            }

            // Instructions named by the hotkey are OR-ed into newSpInstr. newSpInstrNone records
            // an explicit "None", so that a request to clear the instructions can be told apart
            // from no instructions being supplied.
            var newSpInstr = OrderSpInstructions.None;
            bool newSpInstrNone = false;
            HotkeyRun.JSONPasteOffset hkPriceOffset;
            HotkeyRun.JSONPasteOffset hkQtyOffset;
            HotkeyRun.JSONPasteOffset hkStringOffset;

            if (isChangeOrder)
            {

                #region change order processing
                // The legs are edited in place on the order returned here. Without AllLegs the
                // loop ends after the first leg.
                Order changeOrder = CurrentUC.GetUpdatedOrder();
                List<TradeLeg> changeLegs = changeOrder.GetLegs();
                foreach (var changeLeg in changeLegs)
                {

                    double currentPrice = Convert.ToDouble(changeLeg.LimitPrice);
                    string currentPriceType = "L";
                    // The price kind is taken from the first leg's order type for every leg in the
                    // loop. Limit and stop-limit orders use the limit price. The listed stop and
                    // touch types use the stop price. Any other type shows a tooltip and returns
                    // before the ticket is updated.
                    switch (changeOrder.GetLegs()[0].OrderType)
                    {
                        case OrderType.Limit:
                        case OrderType.StopLimit:
                            currentPrice = Convert.ToDouble(changeLeg.LimitPrice);
                            currentPriceType = "L";
                            break;
                        case OrderType.StopMarket:
                        case OrderType.MarketIfTouched:
                        case OrderType.TStop:
                        case OrderType.TStopPT:
                        case OrderType.TStopLimit:
                        case OrderType.TrailingStopLimitPCT:
                        case OrderType.LimitIfTouched:
                            currentPrice = Convert.ToDouble(changeLeg.StopPrice);
                            currentPriceType = "S";
                            break;
                        default:
                            ErrorTooltipShow("This Hotkey does not work with this type of order.");
                            return null;
                    }

                    #region set variables to hotkey call
                    // These variables are the order's current state, exposed to the NewTIF,
                    // ActiveSection, NewPrice, NewQty and NewSpInst expressions evaluated below.
                    // Buy and sell are each worked out from a mask of the order actions.
                    Hotkey.Evaluator.SetVariable("OrderQty", Convert.ToDecimal(changeLeg.Quantity));
                    Hotkey.Evaluator.SetVariable("OrderIsBuy", (changeLeg.Action & (OrderAction.Buy | OrderAction.Cover | OrderAction.BuyOpen | OrderAction.BuyClose)) != 0);
                    Hotkey.Evaluator.SetVariable("OrderIsSell", (changeLeg.Action & (OrderAction.Sell | OrderAction.Short | OrderAction.SellOpen | OrderAction.SellClose)) != 0);
                    Hotkey.Evaluator.SetVariable("OrderPrice", Convert.ToDecimal(currentPrice));
                    Hotkey.Evaluator.SetVariable("OrderType", EnumUtil.DeclaredName(changeLeg.OrderType));
                    Hotkey.Evaluator.SetVariable("CurrentTIF", EnumUtil.DeclaredName(changeLeg.TIF));
                    Hotkey.Evaluator.SetVariable("CurrentSpInst", EnumUtil.DeclaredName(changeLeg.SpInstructions));
                    Hotkey.Evaluator.SetVariable("OrderIsUnsent", true);
                    #endregion

                    #region check if we've passed the Active Section Eval
                    // An empty or "Default" result leaves newTIF at None, and so does a name that
                    // is not an OrderTimeInForce member. None means the leg keeps its TIF and the
                    // TIF flag is cleared.
                    string NewTIF = JSONUtil.GetJPropertyString(JSON, "NewTIF", "Default");
                    if (string.IsNullOrEmpty(NewTIF)) NewTIF = "Default";
                    NewTIF = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewTIF, out string evalError, out hkStringOffset, this, true) as string;
                    if (!string.IsNullOrEmpty(evalError))
                        throw new FormatException("Invalid NewTIF " + evalError);
                    if (!string.IsNullOrEmpty(NewTIF) && NewTIF != "Default")
                    {
                        if (!Enum.TryParse<OrderTimeInForce>(NewTIF, out newTIF))
                            newTIF = OrderTimeInForce.None;
                    }

                    // The hotkey goes ahead only when the expression evaluates to a bool that is
                    // true. Any other result, including a non-bool, returns null and changes
                    // nothing. It is traced only at logging level 10.
                    string ActiveSection = JSONUtil.GetJPropertyString(JSON, "ActiveSection", "true").Trim();
                    object isActiveRes = HotkeyRun.EvalExpression(Hotkey.Evaluator, ActiveSection, out evalError, this);
                    if (!string.IsNullOrEmpty(evalError))
                        throw new FormatException("Invalid ActiveSection " + evalError);
                    if (!(isActiveRes is bool) || !(bool)isActiveRes)
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine(string.Format("CHANGEORDER ISACTIVE EVAL BAD: {0} {1}", ActiveSection, isActiveRes));
                        return null;
                    }
                    #endregion

                    #region validate that we don't have a bad NewPrice
                    // A bare number gets a '+' in front of it. So "0.05" becomes "+0.05" and "0"
                    // becomes "+0", which is the exact text that later clears the Price flag. Text
                    // that does not parse as a double, such as an expression, is left as it is.
                    NewPrice = JSONUtil.GetJPropertyString(JSON, "NewPrice", "+0").Trim();
                    if (NewPrice.Length > 0 && NewPrice[0] != '+' && NewPrice[0] != '-' && double.TryParse(NewPrice, out double _dRes))
                        NewPrice = "+" + NewPrice;
                    object NewPriceRes = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewPrice, out evalError, out hkPriceOffset, this, hotkeySend);
                    if (!string.IsNullOrEmpty(evalError))
                        throw new FormatException("Invalid NewPrice " + evalError);
                    // The result must be either a decimal or a valid offset. With AllLegs it must
                    // be an offset, because the same NewPrice is applied to every leg's own price.
                    if (!(NewPriceRes is decimal) && !hkPriceOffset.IsValid)
                        throw new FormatException("Bad NewPrice " + evalError);
                    if (allLegs && !hkPriceOffset.IsOffset)
                        throw new FormatException("ChangeOrder: for AllLegs: true, NewPrice must be an offset");

                    // A plain decimal result is stored as the offset's value, so GetOffValue below
                    // works from it in the same way as from a parsed offset.
                    if (NewPriceRes is decimal res)
                        hkPriceOffset.value = res;
                    #endregion

                    #region validate that we don't have a bad NewQty
                    // Quantity follows the same rules as price, except that this text is not
                    // trimmed and AllLegs does not require an offset.
                    string NewQty = JSONUtil.GetJPropertyString(JSON, "NewQty", "+0");
                    if (NewQty.Length > 0 && NewQty[0] != '+' && NewQty[0] != '-' && double.TryParse(NewQty, out double _qRes))
                        NewQty = "+" + NewQty;
                    object NewQtyRes = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewQty, out evalError, out hkQtyOffset, this, true);
                    if (!string.IsNullOrEmpty(evalError))
                        throw new FormatException("Invalid NewQty " + evalError);
                    if (!(NewQtyRes is decimal) && !hkQtyOffset.IsValid) throw new FormatException("Bad NewQty " + evalError);
                    if (NewQtyRes is decimal) hkQtyOffset.value = (decimal)NewQtyRes;
                    #endregion

                    #region handle Special Instructions
                    // The evaluated text is split on spaces and commas. Each token must exactly
                    // match an OrderSpInstructions name (the match is case-sensitive) or be
                    // "Default"; anything else throws. Matching names are OR-ed together, so
                    // naming one twice changes nothing.
                    string NewSpInstr = JSONUtil.GetJPropertyString(JSON, "NewSpInst", "");
                    if (NewSpInstr == "") NewSpInstr = "Default";
                    NewSpInstr = HotkeyRun.EvalExpression(Hotkey.Evaluator, NewSpInstr, out evalError, out hkStringOffset, this, true) as string;
                    if (!string.IsNullOrEmpty(evalError))
                        throw new FormatException("Invalid NewSpInst " + evalError);
                    // Enum.GetValues and Enum.GetNames list members in the same order, so index k
                    // pairs a name with its value.
                    OrderSpInstructions[] nums = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
                    string[] particles = Enum.GetNames(typeof(OrderSpInstructions));
                    var spInstructions = NewSpInstr.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var instructions in spInstructions)
                    {
                        var foundSpInstr = false;
                        for (int k = 0; k < particles.Count(); k++)
                        {
                            if (instructions == particles[k]) //sp instructions
                            {
                                foundSpInstr = true;
                                if (instructions == "None")
                                    newSpInstrNone = true;
                                newSpInstr |= nums[k];
                            }
                        }
                        if (!foundSpInstr)
                        {
                            if (instructions != "Default")
                                throw new FormatException("Error: \"" + instructions + "\" is not a valid Special Instruction.");
                        }
                    }
                    #endregion

                    #region If all Leg, update offsets, else Update single leg only, mark change flags
                    // New limit, stop and quantity values are worked out from the leg's current
                    // values. A price is written only to a field that is already nonzero, so a leg
                    // with no stop price never gains one. A quantity that works out to zero leaves
                    // the leg's quantity unchanged.
                    double NewPriceL = hkPriceOffset.GetOffValue(Convert.ToDouble(changeLeg.LimitPrice));
                    double NewPriceS = hkPriceOffset.GetOffValue(Convert.ToDouble(changeLeg.StopPrice));
                    double NewQtyN = hkQtyOffset.GetOffValue(Convert.ToDouble(changeLeg.Quantity));

                    if (changeLeg.StopPrice != 0) changeLeg.StopPrice = Convert.ToDecimal(NewPriceS);
                    if (changeLeg.LimitPrice != 0) changeLeg.LimitPrice = Convert.ToDecimal(NewPriceL);
                    if (NewQtyN != 0d)
                    {
                        changeLeg.Quantity = Convert.ToDecimal(NewQtyN);
                    }
                    // TIF and TIF date are applied to each leg the loop reaches, and only when the
                    // hotkey supplied them.
                    if (newTIF != OrderTimeInForce.None) changeLeg.TIF = newTIF;
                    if (newTIFDate.Ticks != 0) changeLeg.TIFDate = newTIFDate;
                    if (!allLegs) // only change 1, exit loop
                        break;
                    #endregion
                }
                // Starts with every update flag set, then clears each one whose value the hotkey
                // did not supply, so the ticket keeps its own value for those fields. The leg's own
                // action goes with them, as the ticket takes a quantity only along with the action.
                OrderUpdateType newUType = OrderUpdateType.Action | OrderUpdateType.Price | OrderUpdateType.QTY | OrderUpdateType.SpInst | OrderUpdateType.TIF | OrderUpdateType.TIFDate;
                // The SpInst flag is kept either when some instruction was named or when "None"
                // was named outright. Action and QTY are never cleared here.
                if (newSpInstr == OrderSpInstructions.None && !newSpInstrNone)
                    newUType &= ~OrderUpdateType.SpInst;
                // This compares the text of the last NewPrice read. A price result given as a
                // number, or as any text other than "+0", keeps the Price flag even when it works
                // out to no change.
                if (NewPrice == "+0")
                    newUType &= ~OrderUpdateType.Price;
                if (newTIF == OrderTimeInForce.None)
                    newUType &= ~OrderUpdateType.TIF;
                if (newTIFDate.Ticks == 0)
                    newUType &= ~OrderUpdateType.TIFDate;
                // Both branches update the ticket in the same way. The first also writes the
                // combined instructions to the leg returned by GetLeg(-1) before sending.
                if (newSpInstr != OrderSpInstructions.None || newSpInstrNone)
                {
                    changeOrder.GetLeg(-1).SpInstructions = newSpInstr;
                    SendToTradeTicket(changeOrder, newUType, true);
                }
                else
                    SendToTradeTicket(changeOrder, newUType, true);
                // A change is only loaded into the ticket. This path never sends the order itself.
                return null;
                #endregion  End of Change Orders
            }
            #endregion

            #region Drop order into trade ticket
            // sendStr holds markers for the steps below. Any Send value other than "true" or the
            // six cancel words, such as "false", leaves it empty, so the order is only dropped.
            if (HotkeySendFlag == "true")
                sendStr = "|xmit|";
            else
            {
                switch (HotkeySendFlag)
                {
                    case "cancelthensend": sendStr = "|xmit|cancelfirst|"; break;
                    case "cancelbuysthensend": sendStr = "|xmit|cancelbuysfirst|"; break;
                    case "cancelsellsthensend": sendStr = "|xmit|cancelsellsfirst|"; break;
                    case "cancelstopsthensend": sendStr = "|xmit|cancelstopsfirst|"; break;
                    case "cancelbuystopsthensend": sendStr = "|xmit|cancelbuystopsfirst|"; break;
                    case "cancelsellstopsthensend": sendStr = "|xmit|cancelsellstopsfirst|"; break;
                }
            }
            // After this step, saveAccountID is non-null only when it names a known account other
            // than the window's. In that case the order is sent to that account and is not dropped
            // into this ticket.
            JSONPasteGetOrderAccount(JSON, out string saveAccountID, out string AccID, out string AccName);
            if (saveAccountID == Account.AccountID || saveAccountID == Account.AccountKey || saveAccountID == Account.DisplayName) saveAccountID = null; //If AccountID matches the Trade Ticket account, don't switch accounts
            else if (string.IsNullOrEmpty(AccID)) //saveAccountID has been supplied but we don't recognize it.
            {
                AccID = null;
                saveAccountID = null;
            }
            string symbol = JSONUtil.GetJPropertyString(JSON, "Symbol", null);
            // When JSONPasteMakeOrderFromJSON returns null, nothing is sent or dropped and the
            // method returns null.
            Order order = JSONPasteMakeOrderFromJSON(JSON);
            if (order != null)
            {
                // "Default" (as the saved orders and the hotkey editor write it) is the window's symbol
                if (!string.IsNullOrEmpty(symbol) && symbol != "Default") order.SetSymbol(symbol);
                else order.SetSymbol(this.StrSymbol);

                order.NormalizePrices();

                // When sending, the conditional leg offsets are worked out first, using the quote
                // panel's last price. If that fails, the method throws before any order is sent or
                // dropped.
                if (!string.IsNullOrEmpty(sendStr))
                {
                    //normalize this
                    if (!HotkeyRun.ORDERPARSE_UpdateOffsets(order,
                        () => { return Convert.ToDecimal(quotePanel.QuoteLast); }))
                    {
                        throw new FormatException("The order cannot be sent because the Conditional Leg prices could not be determined");
                    }

                    // The window's own account is used here. If it has no trade streamer, the
                    // order is not sent and no message is shown; dropping below still goes ahead.
                    if (string.IsNullOrEmpty(saveAccountID))
                    {
                        IBaseStreamer SavedBase = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                        if (SavedBase != null)
                        {
                            order.TargetAccountID = Account.AccountID;

                            // Each marker matches only its own branch, since none of the marker
                            // words appears inside another. UpdateOrderDetails is called on the
                            // order before _sendOrder gets it.
                            if (sendStr.Contains("cancelfirst")) order.CancelFirst = CancelFirstType.Both;
                            else if (sendStr.Contains("cancelbuysfirst")) order.CancelFirst = CancelFirstType.Buys;
                            else if (sendStr.Contains("cancelsellsfirst")) order.CancelFirst = CancelFirstType.Sells;
                            else if (sendStr.Contains("cancelstopsfirst")) order.CancelFirst = CancelFirstType.Stops;
                            else if (sendStr.Contains("cancelbuystopsfirst")) order.CancelFirst = CancelFirstType.BuyStops;
                            else if (sendStr.Contains("cancelsellstopsfirst")) order.CancelFirst = CancelFirstType.SellStops;
                            else order.CancelFirst = CancelFirstType.None;

                            CurrentUC.UpdateOrderDetails(order, false);
                            CurrentUC._sendOrder(SavedBase, order);
                        }
                    }
                    else
                    {
                        // TradeAccountStart() starts the account as part of the conditional
                        if (MTTradeManager.Current.TradeAccountStart(saveAccountID))
                        {
                            try
                            {
                                IBaseStreamer TargetBase = MTTradeManager.Current.GetTradeStreamer(saveAccountID, false, false);
                                order.TargetAccountID = AccID;
                                if (sendStr.Contains("cancelfirst")) order.CancelFirst = CancelFirstType.Both;
                                else if (sendStr.Contains("cancelbuysfirst")) order.CancelFirst = CancelFirstType.Buys;
                                else if (sendStr.Contains("cancelsellsfirst")) order.CancelFirst = CancelFirstType.Sells;
                                else if (sendStr.Contains("cancelstopsfirst")) order.CancelFirst = CancelFirstType.Stops;
                                else if (sendStr.Contains("cancelbuystopsfirst")) order.CancelFirst = CancelFirstType.BuyStops;
                                else if (sendStr.Contains("cancelsellstopsfirst")) order.CancelFirst = CancelFirstType.SellStops;
                                else order.CancelFirst = CancelFirstType.None;
                                CurrentUC.UpdateOrderDetails(order, false);
                                CurrentUC._sendOrder(TargetBase, order);
                                ErrorTooltipShow("!Order sent to " + AccName);
                            }
                            finally
                            {
                                if (MTTradeManager.Current.TradeAccountCount(saveAccountID) != 1)
                                    MTTradeManager.Current.TradeAccountStop(saveAccountID);
                            }
                        }
                    }
                }

                // the order in theory should be linked to the trade ticket, but they may have specified another account, so if so, only load it if the account is the same
                var tokenLegs = JSON["Legs"];
                // The order is dropped only when Drop is set and the account is the window's. This
                // can happen after it has also been sent above.
                if (!string.IsNullOrEmpty(hotkeyDropStr) && string.IsNullOrEmpty(saveAccountID))
                {
                    // Price is left out of the drop flags at first. It is added only when leg 0
                    // carries a limit or stop price and slot 0 has no peg, so a pegged price is
                    // not overwritten by a fixed one.
                    OrderUpdateType hotkeyDropUpdateFlags = (OrderUpdateType.Action | OrderUpdateType.OrderType | OrderUpdateType.QTY | OrderUpdateType.SpInst | OrderUpdateType.TIF | OrderUpdateType.TIFDate);
                    TradeLeg leg0 = order.GetLeg(0);
                    bool priceSetInJSON = leg0.LimitPrice != 0 || leg0.StopPrice != 0;
                    bool pricePegSetInJSON = false;
                    // Six peg slots, two per leg for up to three legs. The leg is n / 2. Slot 0
                    // reads the leg's Limit peg string and slot 1 its Stop peg string. A
                    // conditional leg's first slot reads its Limit peg on a limit leg and its Stop
                    // peg otherwise, and its second slot reads the Limit peg of a stop-limit leg.
                    var pegMode = new PricePegMode[6];
                    var priceType = new PricePegMode[6];
                    double[] offsetAmt = new double[6];
                    for (int n = 0; n < 6; n++)
                    {
                        // The loop stops at the number of entries in the JSON "Legs" array. Slots
                        // past that point keep their default None mode and zero offset.
                        if (n / 2 > (tokenLegs as JArray).Count - 1) break;
                        JObject onelegObject = ((tokenLegs as JArray)[n / 2] as JObject);
                        OrderType legType = n / 2 < order.Count ? order.GetLeg(n / 2).OrderType : OrderType.None;
                        bool limitLeg = legType == OrderType.Limit || legType == OrderType.LimitPlus || legType == OrderType.LimitMinus;
                        string peg = JSONUtil.GetJPropertyString(onelegObject, (n == 0 || n > 1 && (n % 2 == 1 || limitLeg) ? "Limit" : "Stop") + "PriceStringFromJSON");
                        pegMode[n] = PricePegMode.None;
                        priceType[n] = PricePegMode.None;
                        offsetAmt[n] = 0;
                        if (!string.IsNullOrEmpty(peg))
                        {
                            if (n < 2) pricePegSetInJSON = true;
                            // Peg text is lowercased and stripped of spaces, then split on commas
                            // and parentheses. So "Peg(Ask, 0.01234)" gives the parts "peg", "ask"
                            // and "0.01234". The second part picks the peg source, with "price"
                            // mapping to Last; an unknown source leaves None.
                            string[] args = peg.ToLower().ReplaceAll(" ", "").Split(new char[] { ',', ')', '(' });
                            switch (args[1])
                            {
                                case "bid": pegMode[n] = PricePegMode.Bid; break;
                                case "ask": pegMode[n] = PricePegMode.Ask; break;
                                case "mid": pegMode[n] = PricePegMode.Mid; break;
                                case "price": pegMode[n] = PricePegMode.Last; break;
                            }
                            if (args[2] == "0")
                            {
                            }
                            else
                            {
                                offsetAmt[n] = Convert.ToDouble(Math.Round(Convert.ToDouble(args[2]) / 0.0001) * 0.0001);
                            }
                        }
                    }
                    if (priceSetInJSON && (pegMode[0] == PricePegMode.None)) hotkeyDropUpdateFlags |= OrderUpdateType.Price;
                    // The ticket's values are set first. Then the leg-0 pegs are posted to the UI
                    // thread, so they are applied after the values they refer to.
                    SendToTradeTicket(order, hotkeyDropUpdateFlags, true); // Set values to Trade Ticket, and start updater.
                    UIPost(a =>
                    {
                        if (priceSetInJSON | pricePegSetInJSON)
                        {
                            if (order.GetLeg(0).OrderType == OrderType.StopLimit)
                            {
                                // On a stop-limit leg, slot 0 (the Limit peg text) goes to the
                                // limit control only when the limit is above the stop. Otherwise
                                // slots 0 and 1 are applied the other way round.
                                if (order.GetLeg(0).LimitPrice > order.GetLeg(0).StopPrice) // limit is higher than stop.
                                {
                                    CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, pegMode[0], offsetAmt[0]);
                                    CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, pegMode[1], offsetAmt[1]);
                                }
                                else // limit is lower than stop. (swap around)
                                {
                                    CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, pegMode[1], offsetAmt[1]);
                                    CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, pegMode[0], offsetAmt[0]);
                                }
                            }
                            else
                            {
                                CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Limit, pegMode[0], offsetAmt[0]);
                                CurrentUC.SetPricePeg(TradeTicketBaseUC.PriceType.Stop, pegMode[1], offsetAmt[1]);
                            }
                        }
                    }, null);

                    // Pegs for legs 1 and 2 (slots 2 to 5) are set directly, not posted. They are
                    // set only on a TradeTicketUC, and only for the peg controls that are
                    // currently visible.
                    if (order.Count > 0 && CurrentUC is TradeTicketUC)
                    {
                        TradeTicketUC uc2 = CurrentUC as TradeTicketUC;
                        if (uc2.pricePegPlus11.Visible) uc2.SetPricePeg(uc2.pricePegPlus11, pegMode[2], offsetAmt[2]);
                        if (uc2.pricePegPlus12.Visible) uc2.SetPricePeg(uc2.pricePegPlus12, pegMode[3], offsetAmt[3]);
                        if (uc2.pricePegPlus21.Visible) uc2.SetPricePeg(uc2.pricePegPlus21, pegMode[4], offsetAmt[4]);
                        if (uc2.pricePegPlus22.Visible) uc2.SetPricePeg(uc2.pricePegPlus22, pegMode[5], offsetAmt[5]);
                    }
                }
                else if (string.IsNullOrEmpty(sendStr))
                {
                    // This is reached when nothing was sent and the order was not dropped here,
                    // whether because Drop was false or because another account was named.
                    // sHotkeyError, minus " Error", supplies the noun used in the message.
                    string soWhich = sHotkeyError.Replace(" Error", "");
                    throw new FormatException("The " + soWhich + " cannot be dropped here because the " + soWhich + "'s specified account (" + AccName + ") is not the same as the window's trading account.");
                }
            }
            #endregion

            return null;
        }
        #endregion

        public override int DisplayGroup { get { return 30; } }

        public static bool AllowMultipleInstancesSTRINGREF { get { return true; } } // Allow to create more than one of this window (not more than MaxWindowInstances windows)

        #region To and from serialized layout objects
        /// <summary>
        /// The stored _layoutParams are returned as they are until the window is shown, loaded and
        /// done with its post-pause layout. After that, the base layout is rebuilt and the ticket's
        /// own settings and panel visibility are copied onto it.
        /// </summary>
        protected override MTLayoutBase GetParams()
        {
            if (_layoutParams != null && (!IsShown || !IsLoaded || !_layoutAfterPausePerformed)) return _layoutParams; // When shutting down before controls are loaded, _layoutParams still contains what originally loaded params.
            WINDOWPLACEMENT? layoutParamsRaw = _layoutParams?.WinPlacementRaw;  // save it so when we reassign, it's not lost
            var layoutParamsToa = (MTLayoutTradeTicket)base.GetParams();  // this can get re-assigned if bad position saved, but then the old position would never update
            if (layoutParamsToa.WinPlacement.normalPosition.Left < -19900 && layoutParamsRaw != null) layoutParamsToa.WinPlacement = layoutParamsRaw.Value;  // normal position would still be -999999 since it's mostly defaulted in the net lib. so reset it with the correct position


            layoutParamsToa.AccountKey = this.AccountKey;

            layoutParamsToa.FontSizeIncrease = this.FontSizeIncrease;
            layoutParamsToa.SelectedTab = Tabs.SelectedIndex;
            layoutParamsToa.KeepAccountLinked = this.KeepAccountLinked;
            layoutParamsToa.ShowConditionals = this.ShowConditionals;

            layoutParamsToa.ShowHalfX2 = this.ShowHalfX2;
            layoutParamsToa.ShowCancelAll = this.ShowCancelAll;
            layoutParamsToa.ShowDisplaySize = this.ShowDisplaySize;

            layoutParamsToa.ShowQuotes = quotePanel.Visible;
            layoutParamsToa.ShowBalances = balancesPanel.Visible;
            layoutParamsToa.ShowQTYTabs = qtyPanel.Visible;
            layoutParamsToa.ShowSavedOrders = orderTypePanelCreated && orderTypePanel.Visible;
            return layoutParamsToa;
        }

        /// <summary>
        /// SetParams is the reverse of GetParams. It applies the ticket fields from the layout to
        /// the window, and returns the layout it used.
        /// </summary>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // Pausing happens only once the first SetParams has finished. _setParamsPausedQTYPanel
            // records that the quantity panel was paused here.
            if (InitSetParamsDone)
            {
                PauseLayoutTicket(true);
                qtyPanel.PauseUpdates(true);
                _setParamsPausedQTYPanel = true;
            }
            if (value is MTLayoutTradeTicket && (value as MTLayoutTradeTicket).LoadOrder != null)
                LoadOrder = (value as MTLayoutTradeTicket).LoadOrder;


            // The link color is captured before base.SetParams runs and is applied again
            // afterwards. A null layout gives MTLinkColor.None.
            var linkColor = value == null ? MTLinkColor.None : value.SymbolLinkColor;
            var baseValue = base.SetParams(value, InUIThread);
            if (baseValue is MTLayoutTradeBase)
            {
                // The stored AccountKey is passed through StreamerSystem.ValidateAccountKey before
                // the window uses it.
                AccountKey = StreamerSystem.ValidateAccountKey((baseValue as MTLayoutTradeBase).AccountKey);
            }

            if (baseValue is MTLayoutTradeTicket)
            {
                SymbolLinkColor = baseValue.SymbolLinkColor = linkColor;

                FontSizeIncrease = (baseValue as MTLayoutTradeTicket).FontSizeIncrease;
                KeepAccountLinked = (baseValue as MTLayoutTradeTicket).KeepAccountLinked;
                ShowConditionals = (baseValue as MTLayoutTradeTicket).ShowConditionals;
                ShowHalfX2 = (baseValue as MTLayoutTradeTicket).ShowHalfX2;
                ShowCancelAll = (baseValue as MTLayoutTradeTicket).ShowCancelAll;
                ShowDisplaySize = (baseValue as MTLayoutTradeTicket).ShowDisplaySize;

                quotePanel.Visible = (baseValue as MTLayoutTradeTicket).ShowQuotes;
                balancesPanel.Visible = (baseValue as MTLayoutTradeTicket).ShowBalances;
                qtyPanel.Visible = (baseValue as MTLayoutTradeTicket).ShowQTYTabs;

                // limit visible saved orders to be consistent with hiding the saved order pallet itself
                if ((baseValue as MTLayoutTradeTicket).ShowSavedOrders && MTSettings.ACCOUNT_AllowSavedOrders)
                    orderTypePanel.Visible = true;
                else
                {
                    if (orderTypePanelCreated)
                        orderTypePanel.Visible = false;
                }

                // The ribbon check boxes are touched only when the caller says it is on the UI
                // thread. The panels above are updated either way.
                if (InUIThread)
                {
                    ribCBShowBalances.Checked = (baseValue as MTLayoutTradeTicket).ShowBalances;
                    ribCBShowQuote.Checked = (baseValue as MTLayoutTradeTicket).ShowQuotes;
                    ribCBShowQTYTabs.Checked = (baseValue as MTLayoutTradeTicket).ShowQTYTabs;
                    ribCBShowSavedOrders.Checked = (baseValue as MTLayoutTradeTicket).ShowSavedOrders;
                    ribCBShowHalfX2.Checked = (baseValue as MTLayoutTradeTicket).ShowHalfX2;
                    ribCBShowCancelAll.Checked = (baseValue as MTLayoutTradeTicket).ShowCancelAll;
                    ribCBShowDisplaySize.Checked = (baseValue as MTLayoutTradeTicket).ShowDisplaySize;
                }
            }
            else if (baseValue != null)
            {
                // A layout that is not a ticket layout is wrapped in a new MTLayoutTradeTicket. It
                // is filled from the window's current state, so the returned object always carries
                // ticket fields.
                baseValue = new MTLayoutTradeTicket(baseValue);
                (baseValue as MTLayoutTradeBase).AccountKey = AccountKey;
                (baseValue as MTLayoutTradeTicket).FontSizeIncrease = FontSizeIncrease;
                (baseValue as MTLayoutTradeTicket).SelectedTab = Tabs.SelectedIndex;
                (baseValue as MTLayoutTradeTicket).KeepAccountLinked = KeepAccountLinked;
                (baseValue as MTLayoutTradeTicket).ShowConditionals = ShowConditionals;

                (baseValue as MTLayoutTradeTicket).ShowHalfX2 = ShowHalfX2;
                (baseValue as MTLayoutTradeTicket).ShowCancelAll = ShowCancelAll;
                (baseValue as MTLayoutTradeTicket).ShowDisplaySize = ShowDisplaySize;

                (baseValue as MTLayoutTradeTicket).ShowQuotes = quotePanel.Visible;
                (baseValue as MTLayoutTradeTicket).ShowBalances = balancesPanel.Visible;
                (baseValue as MTLayoutTradeTicket).ShowQTYTabs = qtyPanel.Visible;
                (baseValue as MTLayoutTradeTicket).ShowSavedOrders = orderTypePanelCreated && orderTypePanel.Visible;
            }
            return baseValue;
        }

        protected override MTLayoutBase GetNewParamsObj() { return new MTLayoutTradeTicket(); }
        #endregion

        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string StoredID { get { return MTContentWindow.GenerateStoredID(this.GetType(), AccountKey, InstanceID); } }

        // THE SYMBOL SHOULD ALWAYS BE LOOKED UP DYNAMICALLY FROM quotePanel.Symbol

        public override MTSymbol Symbol
        {
            // This returns null when the quote panel is missing or its symbol is blank. Otherwise
            // it returns a new MTSymbol on every call.
            get { return string.IsNullOrWhiteSpace(quotePanel?.Symbol) ? (MTSymbol)null : new MTSymbol(quotePanel.Symbol.SubstringBefore(40)); }
        }

        public override TradeAccount Account
        {
            get
            {
                return base.Account;
            }
            protected set
            {
                base.Account = value;

            }
        }

        public override void _setCaption()
        {
            // The caption takes the form "symbol - Trade Ticket: account name", using the
            // translated "Trade Ticket" text and an empty name when there is no account.
            string caption = StrSymbol + " - " + MTTranslate.Main.GetMiscString("TRADETICKET", "Trade Ticket", true) + ": " + (Account == null ? "" : Account.Name);
            this.Text = caption;
        }

        /// <summary>
        /// The base class runs first, and then each open panel in turn. Any of them can refuse the
        /// change by returning false. The settings handler is detached before any refusal is
        /// checked.
        /// </summary>
        protected override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {

            if (lastSubscribedSettings != null) lastSubscribedSettings.Changed -= AccountSettings_Changed;
            bool retval = base.OnAccountChanging(oldAccount, newAccount);
            if (retval)
                foreach (var ucItem in OpenUCList)
                {
                    if (!ucItem.OnAccountChanging(oldAccount, newAccount))
                        return false;
                }

            if (retval && oldAccount != null)
            {
                // The old account's streamer is looked up only to detach the state handler that
                // OnAccountChanged attached.
                Streamer.Streamer oldStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(oldAccount.SiteID, null, null, true, "TradeTicketWindow.OnAccountChanging", false);
                if (oldStreamer != null)
                    oldStreamer.StateChanged -= Streamer_StateChanged;
            }

            return retval;
        }

        /// <summary>The panels stop listening (to the trade manager, settings, the account) with the window.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (var ucItem in OpenUCList) ucItem.OnParentFormClosed();
            base.OnFormClosed(e);
        }

        /// <summary>Updates the controls for the new account.</summary>	
        protected override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            // Layout, quantity-panel and settings-cache updates are paused while the controls
            // switch accounts. The finally block resumes all three even if a step throws.
            PauseLayoutTicket(true);
            qtyPanel.PauseUpdates(true);
            PauseSettingsCache(true);
            try
            {

                base.OnAccountChanged(oldAccount, newAccount);

                if (Account != null)
                {
                    // The quote streamer is found by QuoteSiteID, and the trade streamer by the
                    // account. The trade streamer's state changes refresh the visible tabs.
                    Streamer.Streamer quoteStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(QuoteSiteID, null, null, false, "TradeTicketWindow.OnAccountChanged", false);
                    quotePanel.CurrentStreamer = quoteStreamer;
                    qtyPanel.SetCustomIncrements(Account.TA_QTY_Spins);
                    Streamer.Streamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, true) as Streamer.Streamer;
                    if (tradeStreamer != null)
                        tradeStreamer.StateChanged += Streamer_StateChanged;

                    lastSubscribedStreamer = tradeStreamer;

                    lastSubscribedSettings = newAccount.Parent;
                    // The handler is removed before it is added, so the settings object never
                    // holds it twice.
                    lastSubscribedSettings.Changed -= AccountSettings_Changed;
                    lastSubscribedSettings.Changed += AccountSettings_Changed;

                }
                else
                    quotePanel.CurrentStreamer = null;

                UpdateTradeNotice();
                UpdateVisibleTabs();

                if (CurrentUC != null)
                    CurrentUC.OnAccountChanged(oldAccount, newAccount);

                // Positions are cleared before UpdatePositions, so the previous account's
                // positions are not kept.
                CurrentPositions = null;
                UpdatePositions();

            }
            finally
            {
                qtyPanel.PauseUpdates(false);
                PauseLayoutTicket(false);
                PauseSettingsCache(false);
            }

        }

        /// <summary>
        /// When the account settings change, the handler re-subscribes, keeping a single
        /// subscription, and the quantity panel reloads the account's custom increments.
        /// </summary>
        private void AccountSettings_Changed(object sender, EventArgs e)
        {
            lastSubscribedSettings.Changed -= AccountSettings_Changed;
            lastSubscribedSettings.Changed += AccountSettings_Changed;
            if (Account != null) qtyPanel.SetCustomIncrements(Account.TA_QTY_Spins);
        }

        /// <summary>
        /// The notice is shown only when submit confirmation is off and the account's trade
        /// streamer has non-blank notice text. In every other case the label is hidden.
        /// </summary>
        private void UpdateTradeNotice()
        {
            if (IsClosed || IsDisposed) return;
            bool visible = false;

            if (Account != null)
            {
                if (!MTSettings.TRADE_ConfirmSubmit)
                {
                    IBaseStreamer TradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                    if (TradeStreamer != null && !string.IsNullOrWhiteSpace(TradeStreamer.TradeMandetoryNotice))
                    {
                        labelTradeNotice.Text = TradeStreamer.TradeMandetoryNotice;
                        labelTradeNotice.ParseLinks();
                        visible = true;
                    }
                }
            }
            labelTradeNotice.Visible = visible;
        }

        private void Streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
        {
            // Only a rise from below Logging_In to Logging_In or above triggers a refresh. The
            // refresh is posted to the UI thread, and it checks IsClosed because the window may
            // close before the post runs.
            if (e.NewState >= StreamerStates.Logging_In && e.OldState < StreamerStates.Logging_In)
            {
                base.UIPost(a =>
                {
                    if (IsClosed) return;
                    UpdateVisibleTabs();
                }, null);
            }
        }
    }
}
