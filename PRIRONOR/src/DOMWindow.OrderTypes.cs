/*
 * Builds and edits the orders that the trading board places from its price ladder. A click in the
 * bid or ask column becomes a new order through CreateNewOrderForPlacement. The order is built
 * either from the ribbon settings plus the conditional template held in savedOrder, or from a
 * pasted template in JSONPasteTempSavedOrder. GetOrderTypeFromPriceAndCol picks the order type
 * when the order-type panel has none, and the panel handlers with ShowConditionalOrders keep
 * savedOrder in step with the panel. Capsules drawn on the grid are grouped per cell by
 * GetAllCapsForCell, which re-prices each one first. The context-menu handlers then cycle which
 * capsule is on top or change order type, time in force or special instructions, turning live
 * orders into modify copies before editing them, with VTR.TradeCapsuleList locked around these
 * passes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1SuperTooltip;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using PRIRONOR.Config;
using DevComponents.DotNetBar;


namespace PRIRONOR
{
    /// <summary>
    /// main trading board
    /// </summary>
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Returns null when a pasted template exists and its main leg's side disagrees with the
        /// clicked column, for example a buy template clicked in the ask column. On both paths
        /// limit and stop prices are set to the clicked price, so whichever one the order type uses
        /// already holds it.
        /// </summary>
        private Order CreateNewOrderForPlacement(decimal Price, string Col)
        {
            // Any column name other than "BIDS" counts as the sell side, and the action chosen
            // there is Short rather than Sell.
            OrderAction action = Col == "BIDS" ? OrderAction.Buy : OrderAction.Short;

            if (JSONPasteTempSavedOrder != null && JSONPasteTempSavedOrder.GetLeg(0).IsBuy != (action == OrderAction.Buy))
                return null;

            if (JSONPasteTempSavedOrder == null)
            {
                // The type is fixed before the leg is built, from the panel, the modifier keys or
                // the price against the last trade.
                OrderType newType = GetOrderTypeFromPriceAndCol(Price, Col);

                Order tempOrder = new Order(TradeCommandType.Order);
                TradeLeg leg = tempOrder.AddLeg();
                leg.Action = Col == "BIDS" ? OrderAction.Buy : OrderAction.Short;
                leg.SpInstructions = GetRibTradeSpInst(false);
                string route = GetRibTradeRoute();
                if (!string.IsNullOrWhiteSpace(route))
                    leg.Routing = route;
                leg.TIF = GetRibTradeTIF();
                // Only these time-in-force values need an explicit expiry date; the others leave
                // TIFDate untouched.
                switch (leg.TIF)
                {
                    default:
                        break;
                    case OrderTimeInForce.GTD:
                    case OrderTimeInForce.OPG:
                    case OrderTimeInForce.MOC:
                    case OrderTimeInForce.Day_ext:
                        // The expiry is the UTC date MaxTIFDays ahead, cut to midnight; with
                        // MaxTIFDays of 30 it is the date thirty days after today.
                        leg.TIFDate = DateTime.UtcNow.AddDays((double)CurrentTradeTicketSettings.MaxTIFDays).Date;
                        // When no symbol data has arrived the time-frame ID passed is null; only a
                        // time frame that is found moves the date to its latest valid moment.
                        TimeFrame tf = MTUtil.GetTimeFrameOrDefault(((SymbolPersistentData)lastSymData)?.TimeFrameID);
                        if (tf != null)
                            leg.TIFDate = tf.GetLatestValidDateTime(leg.TIFDate);
                        break;
                }

                OrderType oType = newType;
                leg.OrderType = oType;
                leg.Quantity = ribTradeQty.GetValue(0m);
                leg.Symbol = StrSymbol;

                if (savedOrder != null)
                {
                    // The template's conditional type is filtered through
                    // GetSupportedConditionalTypes for the new leg's type, and the template's
                    // extra legs are copied only when the result is not None.
                    tempOrder.ConditionalType = MTTradeUtil.GetSupportedConditionalTypes(oType, savedOrder.ConditionalType);

                    // add conditional legs, if appropriate
                    if (tempOrder.ConditionalType != OrderConditionalType.None)
                    {
                        // When the new leg's side differs from the template's main leg, each
                        // copied conditional leg is reversed so the legs follow the side actually
                        // clicked.
                        bool reverse = leg.IsBuy != savedOrder.GetLeg().IsBuy;
                        // Starts at 1 because leg 0 of the template is the main leg, which is
                        // replaced here by the freshly built leg.
                        for (int i = 1; i < savedOrder.Count; i++)
                        {
                            TradeLeg condLeg = savedOrder.GetLeg(i).Copy();
                            // Conditional legs always take the main leg's quantity, not the
                            // quantity stored in the template.
                            condLeg.Quantity = leg.Quantity;
                            if (reverse)
                                condLeg.Reverse();
                            tempOrder.AddLeg(condLeg);
                        }
                    }
                }

                leg.LimitPrice = Price;
                leg.StopPrice = Price;

                return tempOrder;

            }
            else
            {
                Order tempOrder = new Order(TradeCommandType.Order);
                // The pasted main leg keeps its own type, quantity and time in force; only symbol
                // and prices are replaced. Its conditional legs are copied without reversal
                // because the side was already checked to match above.
                TradeLeg tempLeg = JSONPasteTempSavedOrder.GetLeg().Copy();
                tempOrder.AddLeg(tempLeg);
                tempLeg.Symbol = StrSymbol;
                tempOrder.ConditionalType = MTTradeUtil.GetSupportedConditionalTypes(tempLeg.OrderType, JSONPasteTempSavedOrder.ConditionalType);

                if (tempOrder.ConditionalType != OrderConditionalType.None)
                {
                    for (int i = 1; i < JSONPasteTempSavedOrder.Count; i++)
                    {
                        TradeLeg condLeg = JSONPasteTempSavedOrder.GetLeg(i).Copy();
                        condLeg.Quantity = tempLeg.Quantity;
                        tempOrder.AddLeg(condLeg);
                    }
                }

                tempLeg.LimitPrice = Price;
                tempLeg.StopPrice = Price;

                return tempOrder;
            }
        }

        /// <summary>
        /// handler for when the advanced order type has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderTypePanel_AdvancedOrderTypeChanged(object sender, OrderTypePanel.CMBClickEventArgs e)
        {
            // Reacts to a change in the order-type panel. An empty SavedOrderID means a
            // conditional type was picked; otherwise a stored order was picked and is passed to
            // DoSavedOrders. Exceptions are logged only, not shown.
            try
            {
                if (string.IsNullOrWhiteSpace(e.SavedOrderID))
                {
                    // Choosing None discards the conditional template so later placements build
                    // plain single-leg orders.
                    if (e.ConditionalType == OrderConditionalType.None) // none selected
                        savedOrder = null;
                    else if (MTSettings.ACCOUNT_RestrictConditionalOrders)
                    {
                        // Restricted accounts get the access prompt and the panel is put back to
                        // None. The early return skips UpdateSavedOrderDesc.
                        MTSettings.ACCOUNT_AccessPrompt(ParentForm, LoginFlags.ConditionalOrder, null, null, false, true, false, true);
                        orderTypePanel.CurrentOrderTypeValue = OrderConditionalType.None;
                        return;
                    }

                    // The editor opens when a conditional type was chosen, or when the change is
                    // Forced even with None. With None it is opened with the main components
                    // included.
                    if (!MTSettings.ACCOUNT_RestrictConditionalOrders && (e.Forced || e.ConditionalType != OrderConditionalType.None))
                        ShowConditionalOrders(e.ConditionalType != OrderConditionalType.None, e.ScreenPosition, e.ConditionalType);
                }
                else // it's an advanced order
                {
                    // Returns before UpdateSavedOrderDesc, so the stored-order path keeps its own
                    // description handling.
                    DoSavedOrders(e.SavedOrderAction, e.SavedOrderID);
                    return;
                }

                UpdateSavedOrderDesc();
            }
            catch (Exception x)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, x);
            }
        }

        private void OrderTypePanel_ClearAfterOrderChanged(object sender, EventArgs e)
        {
            TradeClearCSOrder = _orderTypePanel.ClearAfterOrder;
        }

        /// <summary>
        /// Stored Conditional Order
        /// </summary>
        public Order savedOrder
        {
            get => _savedOrder;
            set
            {
                // Replacing a three-leg order whose third leg is Reverse with another three-leg
                // order whose third leg is not writes a trace with both descriptions and a stack
                // trace. The assignment below happens in every case.
                if (_savedOrder != null && value != null && _savedOrder.Count == 3 && value.Count == 3 && _savedOrder.GetLeg(2).Action == OrderAction.Reverse && value.GetLeg(2).Action != OrderAction.Reverse)
                    Trace.WriteLine("DOM DEBUG: SAVED ORDER REVERSE CHANGED\r\n\told=" + ((TradeCommand)_savedOrder).GetDescription() + "\r\n\tnew=" + ((TradeCommand)value).GetDescription() + "\r\n\tTrace=" + MiscUtil.GetStackTrace(10) + "\r\n");

                _savedOrder = value;
            }
        }

        /// <summary>
        /// Opens the saved-order editor on savedOrder. The template only changes when the dialog
        /// ends with OK, through the callback.
        /// </summary>
        private void ShowConditionalOrders(bool ConditionalOnly, Point location = default(Point), OrderConditionalType? conditionalType = default(OrderConditionalType?))
        {
            try
            {
                IOrderLeg leg = null;
                // A fresh single-leg template for the current symbol is made when there is none or
                // its conditional type differs from the one requested; otherwise the existing
                // template is edited in place.
                if (savedOrder == null || (conditionalType.HasValue && savedOrder.ConditionalType != conditionalType))
                {
                    savedOrder = new Order();
                    if (conditionalType.HasValue)
                        savedOrder.ConditionalType = conditionalType.Value;
                    leg = savedOrder.AddLeg();
                    leg.Symbol = StrSymbol;
                }
                else
                    leg = savedOrder.GetLeg();
                // The main leg always takes the panel's current order type before the editor
                // opens.
                leg.OrderType = CurrentOrderType;
                // Conditional parts are always editable; the main leg becomes editable too only
                // when ConditionalOnly is false.
                SavedOrderComponents sc = SavedOrderComponents.Conditional;
                if (!ConditionalOnly)
                    sc |= SavedOrderComponents.Main;

                UpdateSavedOrderDesc();
                SavedOrderDetails.ShowSavedOrders(this, Account, StrSymbol, savedOrder, sc,
                    (result, order) =>
                    {
                        // Any result other than OK leaves savedOrder as it was.
                        if (result != System.Windows.Forms.DialogResult.OK)
                            return;
                        savedOrder = order;
                        TradeLeg leg2 = savedOrder.GetLeg();
                        // The panel and CurrentOrderType are updated only when the returned main
                        // leg has a type other than None.
                        if (leg2 != null && leg2.OrderType != OrderType.None)
                        {
                            CurrentOrderType = leg2.OrderType;
                            orderTypePanel.CurrentOrderType = CurrentOrderType;
                            orderTypePanel.CurrentOrderTypeValue = savedOrder.ConditionalType;
                            UpdateSavedOrderDesc();
                        }
                    },
                    location, ToolStripDropDownDirection.BelowRight);
            }
            catch (Exception x)
            {
                // Unlike the panel handler, errors here are shown to the user as well.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, x);
            }
        }

        #region orders related

        /// <summary>
        /// The panel's type wins whenever it is not None. Otherwise modifier keys decide: Shift
        /// with Ctrl gives StopLimit, Shift alone Limit, Ctrl alone StopMarket.
        /// </summary>
        public OrderType GetOrderTypeFromPriceAndCol(decimal Price, string Col)
        {
            OrderType returnVal = OrderType.Limit;

            if (CurrentOrderType == OrderType.None)
            {
                bool BIDcol = Col == "BIDS";
                if (ShiftPressed && ControlPressed)
                    returnVal = OrderType.StopLimit;
                else if (ShiftPressed)
                    returnVal = OrderType.Limit;
                else if (ControlPressed)
                    returnVal = OrderType.StopMarket;
                else if (MTSettings.TRADE_DOM_AutoOrderType)
                {
                    // With automatic typing and last at 100.00, a bid click at 99.50 gives Limit
                    // and one at 100.50 gives StopMarket; the ask column is the mirror image. A
                    // price equal to last counts as not below. Without symbol data the result
                    // stays Limit.
                    if (lastSymData != null && (double)Price < ((SymbolPersistentData)lastSymData).Last)
                    { // below Last
                        returnVal = BIDcol ? OrderType.Limit : OrderType.StopMarket;
                    }
                    else if (lastSymData != null)
                    {
                        returnVal = BIDcol ? OrderType.StopMarket : OrderType.Limit;
                    }
                }
                else
                    returnVal = OrderType.Limit;
            }
            else
                returnVal = CurrentOrderType; // get from the panel
            return returnVal;
        }

        /// <summary>
        /// The reference price is the last trade. For a capsule whose transaction has a parent
        /// order and is not a Package, it is replaced by the position price of the capsule whose
        /// order ID equals that parent's ID. Only capsules whose own transaction has a parent are
        /// compared, and the last match wins. Nothing is done before symbol data has arrived.
        /// </summary>
        public void CalcPositionPrice(List<TradeCapsule> list, TradeCapsule cap)
        {
            if (lastSymData != null)
            {
                double last = ((SymbolPersistentData)lastSymData).Last;
                //set to parent's position price
                if (list != null && cap.TheTransaction != null && cap.TheTransaction.ParentOrder != null)
                {
                    foreach (TradeCapsule item in list)
                    {
                        if (item.TheTransaction != null && item.TheTransaction.ParentOrder != null)
                        {
                            if (item.TheTransaction.OrderID == cap.TheTransaction.ParentOrder.OrderID &&
                                cap.TheTransaction.ConditionalType != OrderConditionalType.Package)
                                last = item.PositionPrice;
                        }
                    }
                }
                // The full VTR.TradeCapsuleList is passed here, not the list argument, with the
                // same reference used for both price inputs.
                cap.CalcPositionPrice(VTR.TradeCapsuleList, last, last, MinTickSize, false);
            }
        }

        private List<TradeCapsule> GetAllCapsForCell(decimal Price, int col)
        {
            List<TradeCapsule> listRect = new List<TradeCapsule>();
            // A column named "BIDORDERS" selects buy-side capsules; every other column selects
            // sell-side ones.
            bool isBid = Grid.Cols[col].Name == "BIDORDERS";

            // The lock covers both re-pricing and matching, so position prices cannot change while
            // the cell is collected.
            lock (VTR.TradeCapsuleList)
            {
                foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                {
                    // Here automatically price the orders at the right Price-Position
                    CalcPositionPrice(VTR.TradeCapsuleList, cap);

                    OrderAction BuySells = isBid ? OrderAction.AllBuys : OrderAction.AllSells;

                    // Action is a flag value: a non-zero AND with AllBuys or AllSells means the
                    // capsule is on the side of this column.
                    if (((int)cap.Action & (int)BuySells) > 0)
                    { // matches buy or sell
                        // Matching uses the recalculated position price, not the order price. The
                        // result keeps the order of TradeCapsuleList.
                        if (IsPriceInCell(cap.PositionPrice, Price))
                        {
                            listRect.Add(cap);
                        }
                    }
                }
            }

            return listRect;
        }

        /// <summary>
        /// Decides which capsule is drawn on top when several share a cell. With a capsule given,
        /// that one becomes top; without one, the top flag moves to the next capsule in the cell.
        /// </summary>
        private void SwitchTopDOMCap(decimal Price, int col, TradeCapsule cap = null)
        {
            List<TradeCapsule> listRect = GetAllCapsForCell(Price, col);

            // The named capsule gets the flag and all others lose it. If it is not in the cell,
            // the first capsule becomes top.
            if (cap != null)
            {
                bool foundCap = false;
                for (int i = 0; i < listRect.Count; i++)
                    if (i < listRect.Count)
                    {
                        if (cap.UniqueID == listRect[i].UniqueID)
                        {
                            listRect[i].TopInDOM = true;
                            foundCap = true;
                        }
                        else
                            listRect[i].TopInDOM = false;
                    }

                if (!foundCap && listRect.Count > 0)
                    listRect[0].TopInDOM = true;
            }
            else
            {
                // The loop runs one past the end to handle wrapping. With three capsules and the
                // second on top, the first is cleared, the third is set and the second cleared.
                // With the third on top, all three are cleared and the first is set at i equal to
                // Count. An empty cell returns without changes.
                for (int i = 0; i <= listRect.Count; i++)
                {
                    if (i == listRect.Count)
                    {
                        if (listRect.Count == 0)
                            return;
                        listRect[0].TopInDOM = true;
                        break;
                    }

                    TradeCapsule c = listRect[i];
                    if (c.TopInDOM && i < listRect.Count - 1)
                    {
                        listRect[i + 1].TopInDOM = true;
                        c.TopInDOM = false;
                        break;
                    }
                    else
                        c.TopInDOM = false;
                }

            }
        }

        public MTThemedContextMenu TradeCapsuleMenu
        {
            get
            {
                // The menu is created once with a single blank item; SkinIt is applied on every
                // access.
                if (_tradeCapsuleMenu == null)
                {
                    _tradeCapsuleMenu = new MTThemedContextMenu();
                    _tradeCapsuleMenu.Items.Add(new ToolStripMenuItem());
                }

                return _tradeCapsuleMenu.SkinIt();
            }
        }

        private void TradeCapsuleMenu_Click(object sender, EventArgs e)
        {
            ToolStripItem tsi = sender as ToolStripItem;
            // The menu item's Tag carries the capsule. Its side picks the orders column and its
            // Price is used as the cell price.
            if (tsi.Tag is TradeCapsule)
            {
                TradeCapsule cap = tsi.Tag as TradeCapsule;
                SwitchTopDOMCap((decimal)cap.Price, cap.BuySide ? Grid.Cols["BIDORDERS"].Index : Grid.Cols["ASKORDERS"].Index, cap);
            }
        }

        public OrderType GetTicketEditOrderTypes(SymbolType symbolType, OrderType initialOrderType, string initialRoute)
        {
            // Returns None when there is no account or no trade streamer for it; otherwise the
            // streamer decides which types the ticket may switch to.
            OrderType returnVal = OrderType.None;

            if (Account != null)
            {
                IBaseStreamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                if (streamer != null)
                {
                    returnVal = streamer.GetTradeEditOrderTypes(Account.AccountID, symbolType, initialOrderType, initialRoute);
                }
            }

            return returnVal;
        }

        public OrderTimeInForce GetTicketEditOrderTIFs(SymbolType symbolType, OrderType initialOrderType, OrderTimeInForce initialTIF, string initialRoute)
        {
            // Falls back to the enum's default value when there is no account or streamer.
            OrderTimeInForce returnVal = default(OrderTimeInForce);

            if (Account != null)
            {
                IBaseStreamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                if (streamer != null)
                {
                    returnVal = streamer.GetTradeEditOrderTIFs(Account.AccountID, symbolType, initialOrderType, initialTIF, initialRoute);
                }
            }

            return returnVal;
        }

        private double GetDefaultTStopPrice(double currentPriceIncrement)
        {
            // The default trailing offset is one price increment.
            return currentPriceIncrement;
        }

        private bool UpdateCapsuleOrderType(TradeCapsule cap, OrderType newType, bool Force = false)
        {
            // Returns false when no order can be built from the capsule, when it has no main leg,
            // or when the type is unchanged and Force is not set. True means the capsule was
            // re-priced for the new type.
            Order cOrder = GetOrderFromTradeCapsule(cap);
            if (cOrder == null)
                return false;
            // Only capsules not marked client-only get the rebuilt order as their SubmitOrder.
            if (!cap.IsClientOnly)
                cap.SubmitOrder = cOrder;

            TradeLeg theLeg = cOrder.GetLeg();
            if (theLeg == null)
                return false;

            if (theLeg.OrderType == newType && !Force)
                return false; // If Force: do not check for the same type and return without op

            double priceInc = dblPriceInc;

            OrderType oldOType = theLeg.OrderType;
            theLeg.OrderType = newType;

            double last = lastSymData == null ? 0 : ((SymbolPersistentData)lastSymData).Last;
            //ASK and BID should be used now if they're not zero
            double ask = lastSymData == null ? 0 : ((SymbolPersistentData)lastSymData).Ask;
            double bid = lastSymData == null ? 0 : ((SymbolPersistentData)lastSymData).Bid;

            // Quotes are snapped to the nearest increment: with an increment of 0.25, a last of
            // 100.13 gives 400.52 steps, rounded to 401, which is 100.25.
            last = Math.Round(last / priceInc, 0) * priceInc;
            ask = Math.Round(ask / priceInc, 0) * priceInc;
            bid = Math.Round(bid / priceInc, 0) * priceInc;
            // Forcing uses the last trade for both sides, so offsets are measured from last.
            if (Force)
            {
                bid = last;
                ask = last;
            }

            // A zero last becomes 1 because Trailing divides by it; market-type capsules will then
            // show 1.
            if (last == 0) // avoid div by 0
                last = 1;

            switch (theLeg.OrderType)
            {
                // Stop and limit prices are seeded from what the old type already held, so a Limit
                // keeps its limit price and a StopMarket keeps its stop price. The capsule shows
                // the stop price.
                case OrderType.StopLimit:
                case OrderType.OCO:
                    switch (oldOType)
                    {
                        case OrderType.Market:
                        case OrderType.MarketableLimit:
                        case OrderType.MOC:
                            theLeg.LimitPrice = last.ToDecimal();
                            theLeg.StopPrice = theLeg.LimitPrice;
                            break;
                        case OrderType.Limit:
                        case OrderType.LOO:
                        case OrderType.LOC:
                            theLeg.StopPrice = theLeg.LimitPrice;
                            break;
                        case OrderType.StopMarket:
                            theLeg.LimitPrice = theLeg.StopPrice;
                            break;
                        case OrderType.StopOco:
                            theLeg.StopPrice = theLeg.LimitPrice;
                            break;
                        default:
                            theLeg.LimitPrice = cap.PositionPrice.ToDecimal();
                            theLeg.StopPrice = theLeg.LimitPrice;
                            break;
                    }
                    cap.Price = (double)theLeg.StopPrice;
                    break;
                // These types show an offset rather than a price: the distance from position price
                // to the ask for buys or the bid for sells, using last when the quote is zero,
                // rounded to whole increments with a minimum of one. For example, a buy with ask
                // 100.00, position 101.00 and increment 0.25 gives 4 steps, which is 1.00. A
                // position not beyond the quote gets one increment.
                case OrderType.TStopDLR:
                case OrderType.Oco:
                case OrderType.StopOco:
                    if (theLeg.IsBuy && cap.PositionPrice > (ask == 0 ? last : ask))
                    {
                        cap.Price = cap.PositionPrice - (ask == 0 ? last : ask);
                        cap.Price = Math.Max(1, Math.Round(cap.Price / priceInc, 0)) * priceInc;
                    }
                    else if (theLeg.IsSell && cap.PositionPrice < (bid == 0 ? last : bid))
                    {
                        cap.Price = (bid == 0 ? last : bid) - cap.PositionPrice;
                        cap.Price = Math.Max(1, Math.Round(cap.Price / priceInc, 0)) * priceInc;
                    }
                    else
                        cap.Price = GetDefaultTStopPrice(priceInc);
                    break;
                case OrderType.Trailing:
                    {
                        // The same distance is turned into a percent of last and rounded to steps
                        // of TrailingParamPercentInc, with at least one step. Last 100, distance
                        // 1.50 and a step of 0.5 give 1.5 percent, which is 3 steps, which is 1.5.
                        decimal percentinc = CurrentTradeTicketSettings.TrailingParamPercentInc;
                        if (theLeg.IsBuy && cap.PositionPrice > (ask == 0 ? last : ask))
                            cap.Price = cap.PositionPrice - (ask == 0 ? last : ask);
                        else if (theLeg.IsSell && cap.PositionPrice < (bid == 0 ? last : bid))
                            cap.Price = (bid == 0 ? last : bid) - cap.PositionPrice;
                        else
                            cap.Price = GetDefaultTStopPrice(priceInc);
                        // convert to percent

                        cap.Price = cap.Price / last * 100;

                        // round to ratio				
                        cap.Price = (double)(Math.Max(1, Math.Round(((double)cap.Price).ToDecimal() / percentinc, 0)) * percentinc);
                    }
                    break;
                case OrderType.TStop:
                    {
                        // Here the offset is a count of ticks: a distance of 0.50 with a tick size
                        // of 0.01 gives 50. The result is made positive and is never below 1.
                        double minTickSize = MinTickSize;

                        if (theLeg.IsBuy && cap.PositionPrice > (ask == 0 ? last : ask))
                            cap.Price = cap.PositionPrice - (ask == 0 ? last : ask);
                        else if (theLeg.IsSell && cap.PositionPrice < (bid == 0 ? last : bid))
                            cap.Price = (bid == 0 ? last : bid) - cap.PositionPrice;
                        else
                            cap.Price = GetDefaultTStopPrice(priceInc); // start it off safely
                        cap.Price = Math.Max(Math.Abs(Math.Round(cap.Price / minTickSize)), 1);
                    }
                    break;
                case OrderType.Market:
                case OrderType.MarketableLimit:
                case OrderType.MOC:
                    // Market-style orders have no price of their own, so the capsule sits at the
                    // snapped last trade.
                    cap.Price = last;
                    break;
                case OrderType.StopMarket:
                    // Coming from StopLimit or OCO, the existing stop price and capsule price are
                    // kept; from other types the stop price is taken from the position price.
                    if (oldOType != OrderType.StopLimit && oldOType != OrderType.OCO)
                    {
                        theLeg.StopPrice = cap.PositionPrice.ToDecimal();
                        cap.Price = (double)theLeg.StopPrice;
                    }
                    break;
                case OrderType.None:
                case OrderType.PortfolioSim:
                default:
                    cap.Price = cap.PositionPrice;
                    break;
            }

            // Price2 is kept equal to Price after each type change.
            cap.Price2 = cap.Price;

            cap.OrderType = theLeg.OrderType; // Make sure the cap is set to this

            // Capsules with a fake transaction carry their type and prices on that transaction, so
            // both are updated here. The update is repeated after recalculation, because
            // CalcPriceFromPosition may change cap.Price.
            if (cap.IsFakeTransaction)
            {
                cap.TheTransaction.OrderType = cap.OrderType;
                cap.TheTransaction.StopPrice = cap.Price;
                cap.TheTransaction.LimitPrice = cap.Price;
            }

            // A modify capsule records the new type on its transaction.
            if (cap.IsModify && cap.TheTransaction != null)
                cap.TheTransaction.ModifiedOrderType = theLeg.OrderType;

            // calc price back to position, once a quote has been received
            if (lastSymData != null)
            {
                cap.CalcPositionPrice(VTR.TradeCapsuleList, ((SymbolPersistentData)lastSymData).Last, ((SymbolPersistentData)lastSymData).Last, dblPriceInc, false);
                cap.CalcPriceFromPosition(((SymbolPersistentData)lastSymData).Last, dblPriceInc);
            }

            if (cap.IsFakeTransaction)
            {
                cap.TheTransaction.OrderType = theLeg.OrderType;
                cap.TheTransaction.StopPrice = cap.Price;
                cap.TheTransaction.LimitPrice = cap.Price;
            }

            return true;
        }

        /// <summary>
        /// Applies a context-menu choice to the capsule whose ID is in capInMenuID. An OrderType
        /// tag changes just that capsule. A time-in-force or special-instruction tag changes it and
        /// every capsule of the same conditional order whose value differs.
        /// </summary>
        private void TradeCapsuleModifyMenu_Click(object sender, EventArgs e)
        {
            lock (VTR.TradeCapsuleList)
            {
                try
                {
                    ToolStripMenuItem tsi = sender as ToolStripMenuItem;
                    if (tsi == null)
                        return;

                    TradeCapsule cap = VTR.GetCapByID(capInMenuID);
                    if (cap == null)
                        return;

                    List<TradeCapsule> changedCaps = new List<TradeCapsule>();
                    // The "as" casts give null unless the Tag is of that enum type, so a given tag
                    // fills at most one of the two.
                    OrderTimeInForce? newTif = tsi.Tag as OrderTimeInForce?;
                    OrderSpInstructions? newSpInst = tsi.Tag as OrderSpInstructions?;
                    if (tsi.Tag is OrderType)
                    {
                        OrderType newType = (OrderType)tsi.Tag;

                        // A live order is not edited directly. A modify copy is added to VTR,
                        // error capsules for the old order ID are removed, and the original is
                        // marked as the old copy.
                        if (!cap.IsModify && !cap.IsClientOnly)
                        {
                            TradeCapsule oldCap = cap;
                            cap = cap.MakeModifyCopy();
                            if (!oldCap.IsClientOnly)
                                RemoveOldErrorCaps(oldCap.OrderID);
                            VTR.AddTradeCap(cap);

                            oldCap.MakeOldCopy();
                        }

                        UpdateCapsuleOrderType(cap, newType);

                        if (!changedCaps.Contains(cap))
                            changedCaps.Add(cap);
                    }
                    else
                    {
                        // Collects the menu's capsule and its conditional siblings whose submit
                        // order or transaction differs from the chosen value. Capsules already
                        // matching are left alone.
                        foreach (TradeCapsule c in VTR.TradeCapsuleList)
                        {
                            if (c == cap || VTR.SameConditionalOrder(cap, c))
                            {
                                // if the capsule is in our conditional background track, make sure it is converted to a modify
                                if (c.SubmitOrder != null)
                                {
                                    TradeLeg leg = c.SubmitOrder.GetLeg();
                                    if ((newTif != null && leg.TIF != newTif) || (newSpInst != null && leg.SpInstructions != newSpInst))
                                    {
                                        if (!changedCaps.Contains(c))
                                            changedCaps.Add(c);
                                    }
                                }

                                if (c.TheTransaction != null)
                                {
                                    if ((newTif != null && c.TheTransaction.TIF != newTif) || (newSpInst != null && c.TheTransaction.SpInstructions != newSpInst))
                                    {
                                        if (!changedCaps.Contains(c))
                                            changedCaps.Add(c);
                                    }
                                }
                            }
                        }
                    }

                    if (changedCaps.Count > 0)
                    {
                        // Each collected capsule that is live and not already a modify is first
                        // replaced by a modify copy, and the copy is edited.
                        for (int i = changedCaps.Count - 1; i >= 0; i--)
                        {
                            TradeCapsule c = changedCaps[i];
                            if (!(tsi.Tag is OrderType)) //only TIF so we will change the copies
                            {
                                // if the capsule is in our conditional background track, make sure it is converted to a modify
                                if (!c.IsModify && !c.IsClientOnly)
                                {
                                    TradeCapsule oldCap = c;
                                    c = c.MakeModifyCopy();
                                    if (!oldCap.IsClientOnly)
                                        RemoveOldErrorCaps(oldCap.OrderID);
                                    VTR.AddTradeCap(c);
                                    oldCap.MakeOldCopy();
                                }

                                Order cOrder = c.SubmitOrder;
                                if (cOrder != null)
                                {
                                    // Every leg of the submit order gets the new value, so
                                    // conditional legs stay consistent with the main leg.
                                    for (int j = 0; j < cOrder.Count; j++)
                                    {
                                        TradeLeg leg = cOrder.GetLeg(j);
                                        if (leg != null)
                                        {
                                            if (newTif != null)
                                                leg.TIF = (OrderTimeInForce)newTif;
                                            if (newSpInst != null)
                                                leg.SpInstructions = (OrderSpInstructions)newSpInst;
                                        }
                                    }
                                }

                                if (c.IsFakeTransaction)
                                {
                                    if (newTif != null)
                                        c.TheTransaction.TIF = (OrderTimeInForce)newTif;
                                    if (newSpInst != null)
                                        c.TheTransaction.SpInstructions = (OrderSpInstructions)newSpInst;
                                }

                                // ModifyTIF and ModifySpInst record the pending change on the
                                // capsule itself.
                                if (newTif != null)
                                    c.ModifyTIF = newTif;
                                if (newSpInst != null)
                                    c.ModifySpInst = newSpInst;
                            }
                        }
                    }
                    // The depth view is redrawn at once; the side lines are recalculated later on
                    // the UI thread.
                    RedrawDepth();
                    UIPost(CalcSideLines);
                }
                catch (Exception x)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, x);
                }
                finally
                {
                    // Runs after errors and after the early returns inside the try as well, while
                    // the lock is still held.
                    CheckForExactlyOne();
                }
            }
        }

        #endregion

        private void Overlay_Paint(object sender, PaintEventArgs e)
        {
            // The overlay's paint is passed on to the shared painter with the flag set to true.
            OverlayPaint(e, true);
        }
    }
}
