/*
 * Fills the hotkey expression interpreter with named values taken from the trade ticket, and
 * applies a parsed JSON command to the ticket. JSONPasteSetSystemVars gathers several kinds of
 * data: quantity and prices from whichever ticket control is shown, quote fields, fills from the
 * account's transactions, position or crypto balances, and session timing. It sets each one as a
 * variable on the interpreter and then calls the base version. JSONPasteCommand lets the base
 * class handle the object first and stops there when only base handling is asked for. Otherwise,
 * while trading is enabled, it handles the TradeQty, RouteCycle, Cancel, Order and ChangeOrder
 * keys in that order, and a handled RouteCycle ends the command early. Any exception is logged and
 * rethrown.
 */
using System;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using MTUtil = PRIRONOR.Shared.MTUtil;
using System.Linq;
using PRIRONOR.Util;
using PRIRONOR.Config;
using Microsoft.Win32;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Policy;

namespace PRIRONOR.Trading
{
    public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
    {
        public override void JSONPasteSetSystemVars (MTInterpreter eval)
        {
            // A null CurrentUC fails the type test and falls into the else branch, where the null
            // check yields 0 before any cast is made.
            if (CurrentUC is TradeTicketUC)
                eval.SetVariable("DefaultQty", CurrentUC == null ? 0 : ((TradeTicketUC)CurrentUC).numQTY.GetValue(0));
            else
                eval.SetVariable("DefaultQty", CurrentUC == null ? 0 : ((TradeTicketCompactUC)CurrentUC).numQTY.GetValue(0));
            // Both prices stay 0 when no ticket is shown or when neither price field is visible.
            var ticketLimitPrice = 0.0M;
            var ticketStopPrice = 0.0M;
            if (CurrentUC != null && (CurrentUC is TradeTicketUC))
            {
                var ucTT = (TradeTicketUC)CurrentUC;
                // When the second price field is visible, the ticket is showing two prices: the
                // second is read as the limit and the first as the stop. When only the first field
                // is visible, it is the limit and the stop stays 0.
                if (ucTT.numPrice2.Visible)
                {
                    ticketLimitPrice = ucTT.numPrice2.GetValue(0);
                    ticketStopPrice = ucTT.numPrice1.GetValue(0);
                }
                else if (ucTT.numPrice1.Visible)
                    ticketLimitPrice = ucTT.numPrice1.GetValue(0);
            }
            else if (CurrentUC != null && (CurrentUC is TradeTicketCompactUC))
            {
                // The compact ticket follows the same visibility rule as the full ticket above.
                var ucTT = (TradeTicketCompactUC)CurrentUC;
                if (ucTT.numPrice2.Visible)
                {
                    ticketLimitPrice = ucTT.numPrice2.GetValue(0);
                    ticketStopPrice = ucTT.numPrice1.GetValue(0);
                }
                else if (ucTT.numPrice1.Visible)
                    ticketLimitPrice = ucTT.numPrice1.GetValue(0);
            }
            eval.SetVariable("TicketLimitPrice", ticketLimitPrice); // Limit for ticket
            eval.SetVariable("TicketStopPrice", ticketStopPrice); // Stop for ticket

            // Quote variables are set only when a quote panel exists; without one, none of Price,
            // Bid, Ask, Mid or the day values are set here.
            if(quotePanel != null)
            {
                // A zero bid or ask falls back to the last price, so Mid stays meaningful. For
                // example, bid 0, ask 10.20 and last 10.00 give bid 10.00 and Mid 10.10.
                var bid = Convert.ToDecimal(quotePanel.QuoteBid == 0 ? quotePanel.QuoteLast : quotePanel.QuoteBid);
                var ask = Convert.ToDecimal(quotePanel.QuoteAsk == 0 ? quotePanel.QuoteLast : quotePanel.QuoteAsk);
                eval.SetPrice(Convert.ToDecimal(quotePanel.QuoteLast));
                eval.SetBid(bid);
                eval.SetAsk(ask);
                eval.SetVariable("Mid", (bid + ask) / 2);
                eval.SetVariable("PrevClose", Convert.ToDecimal(quotePanel.PrevClose));
                eval.SetVariable("TodayOpen", Convert.ToDecimal(quotePanel.TodayOpen));
                eval.SetVariable("TodayHigh", Convert.ToDecimal(quotePanel.TodayHigh));
                eval.SetVariable("TodayLow", Convert.ToDecimal(quotePanel.TodayLow));
            }

            // Every fill and position variable starts at zero, so expressions that use them still
            // evaluate when there are no fills, no position or no symbol.
            eval.SetVariable("LastFillPrice", 0.0M);
            eval.SetVariable("LastFillQty", 0.0M);
            eval.SetVariable("LastFillPriceBought", 0.0M);
            eval.SetVariable("LastFillQtyBought", 0.0M);
            eval.SetVariable("LastFillPriceSold", 0.0M);
            eval.SetVariable("LastFillQtySold", 0.0M);
            eval.SetVariable("FirstFillPrice", 0.0M);
            eval.SetVariable("FirstFillQty", 0.0M);
            eval.SetVariable("FirstFillPriceBought", 0.0M);
            eval.SetVariable("FirstFillQtyBought", 0.0M);
            eval.SetVariable("FirstFillPriceSold", 0.0M);
            eval.SetVariable("FirstFillQtySold", 0.0M);
            eval.SetVariable("NumBeads", 0.0M);
            eval.SetVariable("Pos", 0.0M);
            eval.SetVariable("CurrencyPos", 0.0M);
            eval.SetVariable("PosAbs", 0.0M);
            eval.SetVariable("PosPaid", 0.0M);

            var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
            // The fill variables are reset to zero again here; the block below overwrites only
            // those for which a matching fill exists.
            eval.SetVariable("LastFillPrice", 0.0M);
            eval.SetVariable("LastFillQty", 0.0M);
            eval.SetVariable("LastFillPriceBought", 0.0M);
            eval.SetVariable("LastFillQtyBought", 0.0M);
            eval.SetVariable("LastFillPriceSold", 0.0M);
            eval.SetVariable("LastFillQtySold", 0.0M);
            eval.SetVariable("FirstFillPrice", 0.0M);
            eval.SetVariable("FirstFillQty", 0.0M);
            eval.SetVariable("FirstFillPriceBought", 0.0M);
            eval.SetVariable("FirstFillQtyBought", 0.0M);
            eval.SetVariable("FirstFillPriceSold", 0.0M);
            eval.SetVariable("FirstFillQtySold", 0.0M);

            // Uses the account's transactions narrowed to this ticket's symbol. With no symbol, or
            // no transaction list for the account, the fill block is skipped and the zeros remain.
            var ourTransItems = Symbol == null ? null : MTTradeManager.Current.GetTransactions(AccountKey)?.GetItemsBySymbol(StrSymbol);
            if (ourTransItems != null)
            {
                // Keeps only transactions whose StatusID equals 1024 and sorts them by FilledDT
                // ascending, so index 0 is the earliest fill and the last index is the latest.
                var filledOrders = ourTransItems.Cast<MTTradeTransaction>().Where(transitem => (long)transitem.StatusID == 1024).OrderBy(transitem => transitem.FilledDT).ToList();
                if(filledOrders != null && filledOrders.Count > 0)
                {
                    eval.SetVariable("LastFillPrice", Convert.ToDecimal(filledOrders[filledOrders.Count - 1].FilledPrice));
                    eval.SetVariable("LastFillQty", Convert.ToDecimal(filledOrders[filledOrders.Count - 1].FilledQTY));

                    eval.SetVariable("FirstFillPrice", Convert.ToDecimal(filledOrders[0].FilledPrice));
                    eval.SetVariable("FirstFillQty", Convert.ToDecimal(filledOrders[0].FilledQTY));

                    // Scanning backward finds the most recent buy; if there are no buys, the
                    // Bought variables stay 0. For example, with fills sell, buy, sell in time
                    // order, LastFillPriceBought comes from the middle fill and LastFillPriceSold
                    // from the third.
                    for (int i = filledOrders.Count - 1; i >= 0; i--)
                    {
                        if (filledOrders[i].IsBuy)
                        {
                            eval.SetVariable("LastFillPriceBought", Convert.ToDecimal(filledOrders[i].FilledPrice));
                            eval.SetVariable("LastFillQtyBought", Convert.ToDecimal(filledOrders[i].FilledQTY));
                            break;
                        }
                    }

                    // The backward scan for sells mirrors the scan for buys, stopping at the
                    // latest fill whose IsBuy is false.
                    for (int i = filledOrders.Count - 1; i >= 0; i--)
                    {
                        if (!filledOrders[i].IsBuy)
                        {
                            eval.SetVariable("LastFillPriceSold", Convert.ToDecimal(filledOrders[i].FilledPrice));
                            eval.SetVariable("LastFillQtySold", Convert.ToDecimal(filledOrders[i].FilledQTY));
                            break;
                        }
                    }

                    // Forward scans find the earliest buy and the earliest sell. In the sell, buy,
                    // sell example, FirstFillPriceSold comes from the first fill and
                    // FirstFillPriceBought from the middle one.
                    for (int i = 0; i < filledOrders.Count; i++)
                    {
                        if (filledOrders[i].IsBuy)
                        {
                            eval.SetVariable("FirstFillPriceBought", Convert.ToDecimal(filledOrders[i].FilledPrice));
                            eval.SetVariable("FirstFillQtyBought", Convert.ToDecimal(filledOrders[i].FilledQTY));
                            break;
                        }
                    }

                    for (int i = 0; i < filledOrders.Count; i++)
                    {
                        if (!filledOrders[i].IsBuy)
                        {
                            eval.SetVariable("FirstFillPriceSold", Convert.ToDecimal(filledOrders[i].FilledPrice));
                            eval.SetVariable("FirstFillQtySold", Convert.ToDecimal(filledOrders[i].FilledQTY));
                            break;
                        }
                    }
                }
            }

            // NumBeads is reset to 0 a second time and is not given any other value in this
            // method.
            eval.SetVariable("NumBeads", 0.0M);

            // Crypto sites take Pos from account balances rather than from positions, so PosPaid
            // keeps its 0 default there.
            if (IsCryptoSite)
            {
                if (Symbol != null)
                {
                    // The symbol string is parsed into a contract so that its base symbol and its
                    // currency can be looked up separately. Only the Crypto and CryptoFut types
                    // set Pos or CurrencyPos; any other type leaves them at 0.
                    MTSymbolContract symcont = new MTSymbolContract(StrSymbol);
                    HotkeyRun.SetInterVarFunction(eval, -1, StrSymbol);
                    HotkeyRun.SetSymbolDataFunctions(eval);
                    switch (symcont.SymbolType)
                    {
                        case SymbolType.Crypto:
                        case SymbolType.CryptoFut:
                            // Pos is the available balance of the base asset, and PosAbs is its
                            // absolute value.
                            var balance = MTTradeManager.Current.CryptoGetBalance(symcont.Symbol, AccountKey);
                            if(balance != null)
                            {
                                eval.SetVariable("Pos", Convert.ToDecimal(balance.Available));
                                eval.SetVariable("PosAbs", Convert.ToDecimal(Math.Abs(balance.Available)));
                            }
                            // CurrencyPos is the available balance of the quote currency, reusing
                            // the same balance variable.
                            balance = MTTradeManager.Current.CryptoGetBalance(symcont.Currency, AccountKey);
                            if(balance != null)
                            {
                                HotkeyRun.SetInterVarFunction(eval, -1, StrSymbol);
                                HotkeyRun.SetSymbolDataFunctions(eval);
                                eval.SetVariable("CurrencyPos", Convert.ToDecimal(balance.Available));
                            }
                            break;
                    }
                }
            }
            else
            {
                // For non-crypto sites, Pos keeps the sign of the position quantity, while PosAbs
                // and PosPaid are absolute values. For example, a short of -200 gives Pos -200 and
                // PosAbs 200.
                MTTradePosition position = Symbol == null ? null : CurrentPositions?.GetItemBySymbol(StrSymbol);
                if (position != null)
                {
                    eval.SetVariable("Pos", Convert.ToDecimal(position.QTY));
                    eval.SetVariable("PosAbs", Convert.ToDecimal(Math.Abs(position.QTY)));
                    eval.SetVariable("PosPaid", Convert.ToDecimal(Math.Abs(position.Paid)));
                }
            }

            // Mouse and bar variables receive fixed constants rather than market data, so
            // expressions that name them evaluate without reflecting any chart.
            eval.SetVariable("PriceAtMouse", 2.0M);
            eval.SetVariable("BarOpen", 2.0M);
            eval.SetVariable("BarHigh", 3.0M);
            eval.SetVariable("BarLow", 4.0M);

            eval.SetVariable("BarClose1", 1.0M);
            eval.SetVariable("BarOpen1", 2.0M);
            eval.SetVariable("BarHigh1", 3.0M);
            eval.SetVariable("BarLow1", 1.0M);
            eval.SetVariable("BarClose2", 1.0M);
            eval.SetVariable("BarOpen2", 2.0M);
            eval.SetVariable("BarHigh2", 3.0M);
            eval.SetVariable("BarLow2", 4.0M);
            eval.SetVariable("BarClose3", 1.0M);
            eval.SetVariable("BarOpen3", 2.0M);
            eval.SetVariable("BarHigh3", 3.0M);
            eval.SetVariable("BarLow3", 4.0M);

            // Capsule and risk/reward variables get empty, zero or "None" defaults so that
            // expressions referencing them still resolve.
            eval.SetVariable("CapOrderType", "");
            eval.SetVariable("CapPrice", 0.0M);
            eval.SetVariable("CapQty", 0.0M);
            eval.SetVariable("CapAction", "None");

            eval.SetVariable("RiskRewardQty", 0.0M);
            eval.SetVariable("RiskRewardEntry", 0.0M);
            eval.SetVariable("RiskRewardTarget", 0.0M);
            eval.SetVariable("RiskRewardStop", 0.0M);


            // The timeframe comes from the stored symbol item if one is found, otherwise from the
            // quote panel, and otherwise stays "USMKT". A null TimeFrameID or QuoteTF also falls
            // back to "USMKT" on the next line.
            var symb = Symbol != null ? StoredData.SData.Current.FindSymbolItem(Symbol, true) : null;
            string SymTF = "USMKT";
            if (symb != null)
                SymTF = symb.TimeFrameID;
            else if (quotePanel != null)
                SymTF = quotePanel.QuoteTF;
            var tfQuote = MTUtil.GetTimeFrameOrDefault(SymTF == null ? "USMKT" : SymTF);
            // The last element of the offsets array supplies the day and session bounds used by
            // every time variable below.
            var timeOff = MTUtil.CalcTimeOffsets(MTUtil.GetUtcNowSynced(), 2, tfQuote, ChartExtendedHoursDisplay.Always);
            var timeLast = timeOff[timeOff.Length - 1];
            var now = MTUtil.GetUtcNowSynced();
            eval.SetVariable("Now", now);
            eval.SetVariable("DayStart", timeLast.OrigFromDT);
            eval.SetVariable("DayEnd", timeLast.OrigToDT);
            eval.SetVariable("SessionStart", new DateTime(timeLast.OrigSessionStart));
            eval.SetVariable("SessionEnd", new DateTime(timeLast.OrigSessionEnd));
            // PreMarket is true before the session start. AfterMarket covers the time from the
            // session end up to the day end. RegSession is strictly between the start and the end,
            // so it is false at either exact endpoint.
            eval.SetVariable("PreMarket", now < new DateTime(timeLast.OrigSessionStart));
            eval.SetVariable("AfterMarket", now >= new DateTime(timeLast.OrigSessionEnd) && now < timeLast.OrigToDT);
            eval.SetVariable("RegSession", now > new DateTime(timeLast.OrigSessionStart) && now < new DateTime(timeLast.OrigSessionEnd));

            // Minutes are counted from whole elapsed seconds, since integer division drops the
            // fraction, and then divided by 60. For example, 90.7 seconds into the session gives
            // 90 seconds, which is 1.5 minutes. Outside the regular session the value is 0.
            decimal minIntoSession = now > new DateTime(timeLast.OrigSessionStart) && now < new DateTime(timeLast.OrigSessionEnd) ? Convert.ToDecimal((now - new DateTime(timeLast.OrigSessionStart)).Ticks / TimeSpan.TicksPerSecond) / 60.0M : 0.0M;
            eval.SetVariable("MinIntoSession", minIntoSession);

            // The base class sets its variables after all of the ones above.
            base.JSONPasteSetSystemVars(eval);
        }

        public override void JSONPasteCommand(HotkeyRun Hotkey, JObject change, bool OnlyBaseStuff)
        {
            try
            {
                // The base class processes the whole object first; when OnlyBaseStuff is set, none
                // of the ticket-specific keys below are read.
                base.JSONPasteCommand(Hotkey, change, OnlyBaseStuff);

                if (OnlyBaseStuff)
                    return;

                if (TradingEnabled)
                {
                    //{"TradeQty": 10}
                    var jp_TradeQty = JSONUtil.GetJPropertyDecimal(change, "TradeQty", -1.00M);
                    // -1 is the default meaning the key is absent. A present value is sent as a
                    // one-leg order carrying only the LegQuantity update flag, so {"TradeQty": 10}
                    // sets the ticket quantity to 10, and a 0 is sent as 0.000001 rather than
                    // zero.
                    if (jp_TradeQty != -1.00M)
                    {
                        Order ord = new Order();
                        var ouType = OrderUpdateType.None;
                        ord.AddLeg();
                        if(jp_TradeQty == 0)
                            jp_TradeQty = 0.000001M;
                        ord.GetLeg(0).Quantity = jp_TradeQty;
                        ouType |= OrderUpdateType.LegQuantity;
                        SendToTradeTicket(ord, ouType, true);
                    }
                }

                if (TradingEnabled)
                {
                    //"RouteCycle": {},
                    //Can be a string comma separated or an array
                    //So we'll go through all possible routing for this tab
                    if (change.ContainsKey("RouteCycle"))
                    {
                        // RouteCycle is acted on only when it is an object holding a RouteList. An
                        // empty list, or a closed or disposed window, returns at once and skips
                        // the remaining keys.
                        if (change["RouteCycle"] is JObject)
                        {
                            var jo = (JObject)change["RouteCycle"];
                            var jp_RouteList = JSONUtil.GetJPropertyString(jo, "RouteList","").ToUpper();
                            if (string.IsNullOrEmpty(jp_RouteList) || IsClosed || IsDisposed)
                                return;
                            Order order;
                            string currentRouting;
                            if (CurrentUC is TradeTicketCompactUC)
                            {
                                TradeTicketCompactUC tt = (TradeTicketCompactUC)CurrentUC;
                                order = tt.CurrentOrder;
                                currentRouting = order.GetLegs()[0].Routing;
                            }
                            else
                            {
                                TradeTicketUC tt = (TradeTicketUC)CurrentUC;
                                order = tt.CurrentOrder;
                                currentRouting = order.GetLegs()[0].Routing;
                            }
                            // The list is uppercased and split on commas and spaces, with empty
                            // entries dropped. The current routing moves to the next entry and
                            // wraps from the last to the first; a routing not in the list starts
                            // at the first. For example, with "arca, nsdq" and current NSDQ, the
                            // new routing is ARCA.
                            var routings = jp_RouteList.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (routings.Length >= 1)
                            {
                                var num = Array.IndexOf(routings, currentRouting);
                                if (num == -1)
                                    num = 0;
                                else if (num == (routings.Length - 1))
                                    num = 0;
                                else
                                    num++;
                                currentRouting = routings[num];
                                order.GetLeg(-1).Routing = currentRouting;
                                // Only the LegRouting flag is sent, so the other fields of the
                                // ticket's current order are not marked as updated.
                                SendToTradeTicket(order, OrderUpdateType.LegRouting, true);
                            }
                            // Returning here means any Cancel, Order or ChangeOrder keys in the
                            // same object are not processed.
                            return;
                        }
                    }
                }

                if (TradingEnabled)
                {
                    //{"Cancel" : { "Open": ["Sells"]}}
                    //{"Cancel" : { "Open": ["Buys", "Sells"]}}
                    //{"Cancel" : { "Open": ["All"]}}
                    if (change.ContainsKey("Cancel"))
                    {
                        var tokenCancels = change["Cancel"];
                        if (tokenCancels is JObject)
                        {
                            // The loop skips index 0, so only the "Open" entry of the Cancel
                            // object is read; an "Unsent" entry is ignored.
                            var unopenedStatuses = new string[] { "Unsent", "Open" };
                            for (var statusIndex = 0; statusIndex < unopenedStatuses.Length; statusIndex++)
                            {
                                var unopenedStatus = unopenedStatuses[statusIndex];
                                if (statusIndex == 0)
                                {
                                    continue;
                                }

                                // The entries may be given as a JSON array or as a comma-separated
                                // string.
                                var jArrCancels = JSONUtil.GetJArrayOrCSV(tokenCancels as JObject, unopenedStatus);

                                // Flags are rebuilt for each status, starting from 0.
                                OrderAction cancelActionFlags = 0;
                                CapsuleType capFlag = 0;

                                if (jArrCancels != null)
                                {
                                    foreach (var strCancelItem in jArrCancels)
                                    {
                                        // Matching is case-insensitive. "undermouse" and any
                                        // unrecognised word add no flags.
                                        switch (strCancelItem.ToLower())
                                        {
                                            case "buys":
                                                cancelActionFlags |= OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys;
                                                break;
                                            case "sells":
                                                cancelActionFlags |=  OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells;
                                                break;
                                            case "all":
                                                cancelActionFlags |= OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys
                                                    | OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells;
                                                break;
                                            case "undermouse":
                                                //For cancels the cap is mouse location, the buys or sells filter is the capacity
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                // TRADE_CancelAll is called for the Open status even when the list
                                // is missing or no word matched, in which case the flags are 0.
                                TRADE_CancelAll(cancelActionFlags, true);
                            }
                        }
                    }
                }

                if (TradingEnabled)
                {
                    // The symbol may come from the Order object or from the ticket. When neither
                    // supplies one, a FormatException is raised, which the catch below logs and
                    // rethrows.
                    var jt_Order = change["Order"];
                    string symbol = null;

                    if (jt_Order != null && jt_Order is JObject)
                    {
                        symbol = JSONUtil.GetJPropertyString((JObject)jt_Order, "Symbol", null);
                    }

                    if (string.IsNullOrEmpty(symbol) && Symbol == null && change != null && jt_Order != null)
                    {
                        throw new FormatException("Cannot execute without the symbol filled in");
                    }

                    if (jt_Order != null && jt_Order is JObject)
                    {
                        // An empty mode string treats the object as a new order, while "Change"
                        // below is used for ChangeOrder.
                        string errMsg = JSONPasteProcessOrder(Hotkey, jt_Order as JObject, "");
                    }
                }

                if (TradingEnabled)
                {
                    var jt_Order = change["ChangeOrder"];
                    if (jt_Order != null && jt_Order is JObject)
                    {
                        var errMsg = JSONPasteProcessOrder(Hotkey, jt_Order as JObject, "Change");
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with high severity and the type name of this window before
                // it is rethrown to the caller.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "Error in " + this.GetType().FullName + " UIChange", null, ex);
                throw ex;
            }
        }
    }
}
