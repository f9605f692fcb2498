/*
 * Hotkey and JSON paste handling for the Level II window, which turns command objects into
 * trade-ticket updates, order processing and cancellations. JSONPasteSetSystemVars loads an
 * expression interpreter with quantity, ticket prices, quote, fill, position and session-time
 * variables. JSONPasteCommand runs the base handling first, then checks the TradeQty, RouteCycle,
 * Cancel, Order and ChangeOrder sections in that order. Order lists TransBid and TransAsk are read
 * under localDataLock. Cancelling is split in two: TRADE_CancelAll checks permission, optionally
 * confirms, and stores the requested action in _cancelAllAction. _cancelAll then reads that field
 * to choose which order IDs to send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.Linq ;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Framework;
using C1.Win.C1FlexGrid;
using C1.Win.C1SuperTooltip;
using DynamicExpresso;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        /// <summary>
        /// Lays out the trade ticket on the UI thread, then posts a second step that refreshes the
        /// window around it; does nothing when there is no ticket.
        /// </summary>
        public override void LayoutTicketAfterPause()
        {
            if (TradeUC == null)
                return;
            // The atomic increment gives each call its own rising instance number even when
            // callers are on different threads; LayoutTicket receives it together with the two
            // paused settings.
            long localInstance = System.Threading.Interlocked.Increment(ref TradeUC._layoutTicketInstance);
            Action mainCode = delegate
            {
                TradeUC.LayoutTicket(
                    localInstance,
                    paused_TurnOFFPricePeg,
                    paused_UpdateType
                );
                // The window refresh is always posted rather than run inline, so it runs only
                // after LayoutTicket has returned and the current message is done.
                UIPost(new SendOrPostCallback(delegate
                {
                    Show();
                    UpdateLocationFromLayout();
                    updateRibbonSettings();
                    // The ribbon height is recorded only when a ribbon exists; otherwise
                    // _lastRibbonHeight keeps its previous value.
                    if (Ribbon != null)
                        _lastRibbonHeight = Ribbon.Height;
                    // Assigning the property to itself runs its setter again with the current
                    // value after Show.
                    OnTop = OnTop;
                    PRIRONOR.Util.WinAPI.SendMessage(SafeHandle, (uint)0x85, IntPtr.Zero, IntPtr.Zero);
                }));
            };

            // Off the UI thread the whole layout step is posted; on it, the layout runs
            // immediately and only the refresh is deferred.
            if (InvokeRequired)
            {
                UIPost(new SendOrPostCallback(delegate
                {
                    mainCode();
                }));
            }
            else
                mainCode();

        }


        /// <summary>
        /// The same CurrentTradeTicketSettings is returned for every symbol type.
        /// </summary>
        public MTTradeTicketSettings GetTicketSettings(SymbolType symbolType)
        {
            return CurrentTradeTicketSettings;
        }


        /// <summary>
        /// Gives 0 rather than a stale price when there is no cached quote or the cached quote is
        /// for another symbol, e.g. data cached for one symbol while StrSymbol names a different
        /// one.
        /// </summary>
        public double QuoteLast
        {
            get
            {
                if (lastSymData == null || lastSymData.Symbol != StrSymbol)
                    return (double)0.0;
                else
                    return lastSymData.Last;

            }
        }

        /// <summary>
        /// Only a non-empty error is acted on; success produces no feedback here. The tooltip time
        /// comes from the settings value times 1000, and a toast is added only for errors that
        /// IsToastNoteError accepts.
        /// </summary>
        public override void ShowHotkeyResult(string sHotkeyID, string sError, string sReqID, int duration, bool OK = false)
        {
            if (!string.IsNullOrEmpty(sError))
            {
                ErrorTooltipShow(sError, 0, MTSettings.TRADE_ErrorTooltipDuration * 1000);
                if (IsToastNoteError(sError))
                    ShowToastNote(sHotkeyID, StrSymbol, sError);
            }
        }
        /// <summary>
        /// Wraps the base paste: any error text it returns is shown as a tooltip, and exceptions
        /// are logged with the show-to-user action instead of propagating. The method always
        /// returns null, so callers never receive the error string.
        /// </summary>
        public override string JSONPaste(string strPaste, bool isPaste = false, bool isSavedOrder = false, string hotkeyID = null)
        {
            try
            {
                var error = base.JSONPaste(strPaste, isPaste, isSavedOrder, hotkeyID);
                if (!string.IsNullOrEmpty(error))
                {
                    this.ErrorTooltipShow(error, 200, (int)(MTSettings.TRADE_ErrorTooltipDuration * 1000));
                }
            }
            catch (Exception ex)
            {
                PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
            return null;
        }
        /// <summary>
        /// Fills the interpreter with every variable that hotkey expressions can reference. Each
        /// variable gets a value even when there is no ticket, quote, fill or position, and the
        /// base class is called last.
        /// </summary>
        public override void JSONPasteSetSystemVars(MTInterpreter eval)
        {
            // The default quantity is read from the compact ticket's quantity box, or zero when
            // there is no ticket.
            eval.SetVariable("DefaultQty", TradeUC == null ? decimal.Zero : ((TradeTicketCompactUC)TradeUC).numQTY.GetValue(decimal.Zero));
            decimal TicketLimitPrice;
            TicketLimitPrice = 0;
            decimal TicketStopPrice;
            TicketStopPrice = 0;
            IBaseStreamer gateway;
            List<MTTradeTransaction> _trans;
            SymbolData symbol;
            TimeFrame tf;
            TimeOffset[] offsets;
            TimeOffset offset;
            DateTime utc;
            decimal minutes;
            // Leg prices are taken first, then overridden by the visible price boxes. With both
            // boxes visible, numPrice2 is the limit and numPrice1 is the stop. With only numPrice1
            // visible, it becomes the limit and the stop keeps the leg value.
            if (TradeUC != null && TradeUC is TradeTicketCompactUC)
            {
                TradeTicketCompactUC ta = (TradeTicketCompactUC)TradeUC;
                var leg = ta.CurrentOrder?.GetLeg(0);
                if (leg != null)
                {
                    TicketLimitPrice = leg.LimitPrice;
                    TicketStopPrice = leg.StopPrice;
                }
                if (ta.numPrice2.Visible)
                {
                    TicketLimitPrice = ta.numPrice2.GetValue(decimal.Zero);
                    TicketStopPrice = ta.numPrice1.GetValue(decimal.Zero);
                }
                else if (ta.numPrice1.Visible)
                    TicketLimitPrice = ta.numPrice1.GetValue(decimal.Zero);
            }
            eval.SetVariable("TicketLimitPrice", TicketLimitPrice);
            eval.SetVariable("TicketStopPrice", TicketStopPrice);
            if (lastSymData != null)
            {
                // A zero bid or ask falls back to Last. For example, Bid 0, Ask 10.60 and Last
                // 10.50 give bid 10.50 and Mid 10.55.
                var bid = Convert.ToDecimal(lastSymData.Bid == 0 ? lastSymData.Last : lastSymData.Bid);
                var ask = Convert.ToDecimal(lastSymData.Ask == 0 ? lastSymData.Last : lastSymData.Ask);
                eval.SetPrice(Convert.ToDecimal(lastSymData.Last));
                eval.SetBid(bid);
                eval.SetAsk(ask);
                eval.SetVariable("Mid", (bid + ask) / 2);
                eval.SetVariable("PrevClose", Convert.ToDecimal(lastSymData.PrevClose));
                eval.SetVariable("TodayOpen", Convert.ToDecimal(lastSymData.Open));
                eval.SetVariable("TodayHigh", Convert.ToDecimal(lastSymData.High));
                eval.SetVariable("TodayLow", Convert.ToDecimal(lastSymData.Low));
            }
            eval.SetVariable("NumBeads", (decimal)0.0);
            eval.SetVariable("Pos", (decimal)0.0);

            #region Set LastFill
            // These initial values are replaced by zeros below, so every fill variable is 0 unless
            // a filled transaction for the symbol is found.
            eval.SetVariable("LastFillPrice", 1m);
            eval.SetVariable("LastFillQty", 1m);
            eval.SetVariable("CurrencyPos", (decimal)0.0);
            eval.SetVariable("PosAbs", (decimal)0.0);
            eval.SetVariable("PosPaid", (decimal)0.0);
            eval.SetVariable("FirstFillPrice", 1m);
            eval.SetVariable("FirstFillQty", 1m);
            gateway = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
            eval.SetVariable("LastFillPrice", 0m);
            eval.SetVariable("LastFillQty", 0m);
            eval.SetVariable("LastFillPriceBought", 0m);
            eval.SetVariable("LastFillQtyBought", 0m);
            eval.SetVariable("LastFillPriceSold", 0m);
            eval.SetVariable("LastFillQtySold", 0m);

            eval.SetVariable("FirstFillPrice", 0m);
            eval.SetVariable("FirstFillQty", 0m);
            eval.SetVariable("FirstFillPriceBought", 0m);
            eval.SetVariable("FirstFillQtyBought", 0m);
            eval.SetVariable("FirstFillPriceSold", 0m);
            eval.SetVariable("FirstFillQtySold", 0m);
            // _trans is null when no symbol is set or no transaction collection exists; all fill
            // variables then stay 0.
            _trans = Symbol == null ? null : CurrentTransactions?.GetItemsBySymbol(StrSymbol);
            if (_trans != null)
            {
                // Keeps only filled transactions, sorted oldest first, so index 0 is the earliest
                // fill and the last index the newest.
                var fills = _trans.Cast<MTTradeTransaction>().Where(transitem => transitem.StatusID == OrderStatus.Filled).OrderBy(transitem => transitem.FilledDT).ToList();

                if (fills != null && fills.Count > 0)
                {
                    eval.SetVariable("LastFillPrice", Convert.ToDecimal(fills[fills.Count - 1].FilledPrice));
                    eval.SetVariable("LastFillQty", Convert.ToDecimal(fills[fills.Count - 1].FilledQTY));
                    eval.SetVariable("FirstFillPrice", Convert.ToDecimal(fills[0].FilledPrice));
                    eval.SetVariable("FirstFillQty", Convert.ToDecimal(fills[0].FilledQTY));
                }

                // Backward scans find the newest buy and the newest sell, and forward scans find
                // the earliest of each, stopping at the first match. For fills buy 10, sell 11,
                // buy 12 in time order, LastFillPriceBought is 12, LastFillPriceSold is 11 and
                // FirstFillPriceBought is 10.
                for (int i = fills.Count - 1; i >= 0; i--)
                {
                    if (fills[i].IsBuy)
                    {
                        eval.SetVariable("LastFillPriceBought", Convert.ToDecimal(fills[i].FilledPrice));
                        eval.SetVariable("LastFillQtyBought", Convert.ToDecimal(fills[i].FilledQTY));
                        break;
                    }
                }

                for (int i = fills.Count - 1; i >= 0; i--)
                {
                    if (!fills[i].IsBuy)
                    {
                        eval.SetVariable("LastFillPriceSold", Convert.ToDecimal(fills[i].FilledPrice));
                        eval.SetVariable("LastFillQtySold", Convert.ToDecimal(fills[i].FilledQTY));
                        break;
                    }
                }

                // A side with no fills keeps its 0 defaults, because these loops only assign when
                // a match exists.
                for (int i = 0; i < fills.Count; i++)
                {
                    if (fills[i].IsBuy)
                    {
                        eval.SetVariable("FirstFillPriceBought", Convert.ToDecimal(fills[i].FilledPrice));
                        eval.SetVariable("FirstFillQtyBought", Convert.ToDecimal(fills[i].FilledQTY));
                        break;
                    }
                }

                for (int i = 0; i < fills.Count; i++)
                {
                    if (!fills[i].IsBuy)
                    {
                        eval.SetVariable("FirstFillPriceSold", Convert.ToDecimal(fills[i].FilledPrice));
                        eval.SetVariable("FirstFillQtySold", Convert.ToDecimal(fills[i].FilledQTY));
                        break;
                    }
                }

            }

            #endregion

            #region Set NumBeads
            eval.SetVariable("NumBeads", (decimal)0.0);
            #endregion
            #region Set Pos
            // On crypto sites only Crypto and DEFI symbols set positions. Pos comes from the
            // available balance of the symbol's base asset and CurrencyPos from its currency
            // balance; other symbol types leave the 0 defaults.
            if (IsCryptoSite)
            {
                MTSymbolContract cr = new MTSymbolContract(StrSymbol);
                switch (cr.SymbolType)
                {
                    case SymbolType.Crypto:
                    case SymbolType.DEFI:
                        CryptoBalanceResult crb = MTTradeManager.Current.CryptoGetBalance(cr.Symbol, AccountKey);
                        if (crb != null)
                        {
                            // The helper functions are registered only when a balance or position
                            // exists for the symbol.
                            HotkeyRun.SetInterVarFunction(eval, -1, StrSymbol);
                            HotkeyRun.SetSymbolDataFunctions(eval);
                            eval.SetVariable("Pos", Convert.ToDecimal(crb.Available));
                            eval.SetVariable("PosAbs", Convert.ToDecimal(Math.Abs(crb.Available)));
                        }
                        crb = MTTradeManager.Current.CryptoGetBalance(cr.Currency, AccountKey);
                        if (crb != null)
                        {
                            eval.SetVariable("CurrencyPos", Convert.ToDecimal(crb.Available));
                        }
                        break;
                }
            }
            else
            {
                // Pos keeps the sign of the position quantity while PosAbs and PosPaid are
                // absolute. For example, QTY -200 gives Pos -200 and PosAbs 200.
                MTTradePosition position = Symbol == null ? null : CurrentPositions?.GetItemBySymbol(StrSymbol);
                if (position != null)
                {
                    HotkeyRun.SetInterVarFunction(eval, -1, StrSymbol);
                    HotkeyRun.SetSymbolDataFunctions(eval);
                    eval.SetVariable("Pos", Convert.ToDecimal(position.QTY));
                    eval.SetVariable("PosAbs", Convert.ToDecimal(Math.Abs(position.QTY)));
                    eval.SetVariable("PosPaid", Convert.ToDecimal(Math.Abs(position.Paid)));
                }
            }
            #endregion
            #region Set PriceAtMouse
            // PriceAtMouse, the capsule, risk/reward and bar variables below are given fixed
            // values here rather than data from this window.
            eval.SetVariable("PriceAtMouse", 12m);
            #endregion
            #region Set CapOrderType, CapPrice, CapQty, CapAction
            eval.SetVariable("CapOrderType", "");
            eval.SetVariable("CapPrice", (decimal)0.0);
            eval.SetVariable("CapQty", (decimal)0.0);
            eval.SetVariable("CapAction", "None");
            eval.SetVariable("RiskRewardQty", (decimal)0.0);
            eval.SetVariable("RiskRewardEntry", (decimal)0.0);
            eval.SetVariable("RiskRewardTarget", (decimal)0.0);
            eval.SetVariable("RiskRewardStop", (decimal)0.0);
            #endregion
            #region Set BarOpen, BarHigh, BarLow

            eval.SetVariable("BarOpen", 2m);
            eval.SetVariable("BarHigh", 3m);
            eval.SetVariable("BarLow", 4m);
            eval.SetVariable("BarClose1", 1m);
            eval.SetVariable("BarOpen1", 2m);
            eval.SetVariable("BarHigh1", 3m);
            eval.SetVariable("BarLow1", 1m);
            eval.SetVariable("BarClose2", 1m);
            eval.SetVariable("BarOpen2", 2m);
            eval.SetVariable("BarHigh2", 3m);
            eval.SetVariable("BarLow2", 4m);
            eval.SetVariable("BarClose3", 1m);
            eval.SetVariable("BarOpen3", 2m);
            eval.SetVariable("BarHigh3", 3m);
            eval.SetVariable("BarLow3", 4m);
            #endregion

            #region Set DAY VARIABLES
            // Symbol data from the shared store is preferred over the cached quote; when neither
            // exists the USMKT time frame is used.
            symbol = SData.Current.FindSymbolItem(Symbol, true);
            if (symbol == null)
                symbol = lastSymData;
            tf = MTUtil.GetTimeFrameOrDefault(symbol == null ? "USMKT" : symbol.TimeFrameID);

            // The last element of the computed offsets supplies the day and session bounds used
            // below, so the call must return at least one offset.
            offsets = MTUtil.CalcTimeOffsets(
                MTUtil.GetUtcNowSynced(),
                2,
                tf,
                ChartExtendedHoursDisplay.PREMARKET_AFTERMARKET,
                TimeSpan.TicksPerMinute,
                false,
                true,
                true);
            offset = offsets[offsets.Length - 1];
            // The current time is read again here, separately from the time passed to
            // CalcTimeOffsets.
            utc = MTUtil.GetUtcNowSynced();
            eval.SetVariable("Now", utc);
            eval.SetVariable("DayStart", offset.OrigFromDT);
            eval.SetVariable("DayEnd", offset.OrigToDT);
            eval.SetVariable("SessionStart", new DateTime(offset.OrigSessionStart));
            eval.SetVariable("SessionEnd", new DateTime(offset.OrigSessionEnd));
            // The comparisons are exclusive at the session edges. Exactly at session start,
            // PreMarket, AfterMarket and RegSession are all false, and PreMarket is true for any
            // time before session start.
            eval.SetVariable("PreMarket", utc < new DateTime(offset.OrigSessionStart));
            eval.SetVariable("AfterMarket", utc >= new DateTime(offset.OrigSessionEnd) && utc < offset.OrigToDT);
            eval.SetVariable("RegSession", utc > new DateTime(offset.OrigSessionStart) && utc < new DateTime(offset.OrigSessionEnd));
            // Minutes into the session are whole elapsed seconds divided by 60, and 0 outside the
            // regular session. With a 9:30 start and a time of 9:45:30, 930 seconds gives 15.5.
            minutes = (utc > new DateTime(offset.OrigSessionStart) && utc < new DateTime(offset.OrigSessionEnd)) ? Convert.ToDecimal((utc - new DateTime(offset.OrigSessionStart)).Ticks / TimeSpan.TicksPerSecond) / 60 : 0;

            eval.SetVariable("MinIntoSession", minutes);

            #endregion
            base.JSONPasteSetSystemVars(eval);
        }
        /// <summary>
        /// Base handling runs first and is the only handling when OnlyBaseStuff is set. Sections
        /// then run in a fixed order, each only while trading is enabled. Any exception is logged
        /// and rethrown with its original stack.
        /// </summary>
        public override void JSONPasteCommand(HotkeyRun Hotkey, JObject change, bool OnlyBaseStuff)
        {
            try
            {
                #region Base JSON
                base.JSONPasteCommand(Hotkey, change, OnlyBaseStuff);
                if (OnlyBaseStuff)
                    return;
                #endregion

                string error;

                #region Handle TradeQty Command
                if (TradingEnabled)
                {
                    // decimal.MinValue marks a missing TradeQty; a zero quantity is sent as
                    // 0.000001, and only the quantity field of the ticket is updated.
                    decimal qty = JSONUtil.GetJPropertyDecimal(change, "TradeQty", decimal.MinValue);
                    if (qty != decimal.MinValue)
                    {
                        Order qtyOrder = new Order();
                        OrderUpdateType updateType = default(OrderUpdateType);
                        qtyOrder.AddLeg();
                        if (qty == decimal.Zero)
                            qty = 0.000001m;
                        qtyOrder.GetLeg(0).Quantity = qty;
                        updateType |= OrderUpdateType.Quantity;
                        this.SendToTradeTicket(qtyOrder, updateType, true);
                    }
                }
                #endregion

                #region Handle RouteCycle Command
                if (TradingEnabled)
                {
                    if (change.ContainsKey("RouteCycle"))
                    {
                        if (change["RouteCycle"] is JObject)
                        {
                            var ch = (JObject)change["RouteCycle"];
                            // The route list is uppercased and split on commas and spaces. Closed
                            // or disposed windows and non-compact tickets end the whole command
                            // here.
                            String routelist = JSONUtil.GetJPropertyString(ch, "RouteList", "").ToUpper();
                            if (string.IsNullOrEmpty(routelist) || IsClosed || IsDisposed)
                                return;
                            if (!(TradeUC is TradeTicketCompactUC))
                                return;
                            var tradeUC = TradeUC as TradeTicketCompactUC;

                            Order CurrentOrder = tradeUC.CurrentOrder;
                            String Route = CurrentOrder.GetLegs()[0].Routing;
                            String[] routes = routelist.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (routes.Length < 1)
                                return;
                            // Moves to the next route in the list, wrapping to the first. For
                            // "ARCA,NSDQ,EDGX", NSDQ becomes EDGX and EDGX becomes ARCA. A current
                            // route not in the list, matched case-sensitively, becomes ARCA.
                            int rIndex = Array.IndexOf<String>(routes, Route);
                            if (rIndex == -1) rIndex = 0; else if (rIndex == routes.Length - 1) rIndex = 0; else rIndex++;
                            Route = routes[rIndex];
                            CurrentOrder.GetLeg(-1).Routing = Route;
                            this.SendToTradeTicket(CurrentOrder, OrderUpdateType.Routing, true);
                            // Returning here skips the Cancel, Order and ChangeOrder sections of
                            // the same command.
                            return;
                        }
                    }
                }
                #endregion
                error = null;


                #region Handle Cancel Command
                if (TradingEnabled)
                {
                    {
                        bool cancelbid = false;
                        bool cancelask = false;
                        if (change.ContainsKey("Cancel"))
                        {
                            JToken cancel = change["Cancel"];
                            if (cancel is JObject)
                            {
                                // Index 0 is skipped, so only the "Open" entry of the Cancel
                                // object is read, and TRADE_CancelAll is called once even when no
                                // words were recognised.
                                String[] Books = { "Unsent", "Open" };
                                for (int i = 0; i < 2; i++)
                                {
                                    string book = Books[i];
                                    if (i == 0)
                                        continue;

                                    List<String> orderstocancel = JSONUtil.GetJArrayOrCSV(cancel as JObject, book);
                                    OrderAction action = OrderAction.None;
                                    CapsuleType CapType = CapsuleType.None;

                                    if (orderstocancel != null)
                                    {

                                        // Words are matched case-insensitively and OR-ed together,
                                        // and "undermouse" adds nothing. Because _cancelAll
                                        // compares the whole value with ==, "buys,sells" equals
                                        // the value for "all", while a mix such as "buys,lastopen"
                                        // matches none of its cases.
                                        foreach (var ord in orderstocancel)
                                        {
                                            switch (ord.ToLower())
                                            {
                                                case "buys":
                                                    {
                                                        action = action | (OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys);
                                                        break;
                                                    }
                                                case "lastopen":
                                                    {
                                                        action = action | (OrderAction.LastOpen);
                                                        break;
                                                    }

                                                case "sells":
                                                    {
                                                        action = action | (OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells);
                                                        break;
                                                    }
                                                case "all":
                                                    {
                                                        action = action | (OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells);
                                                        break;
                                                    }

                                                case "undermouse":
                                                    {
                                                        // DEFUNCT!
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                    // With OrderAction.None no dialog is shown and nothing is
                                    // cancelled, but the depth display is still redrawn.
                                    TRADE_CancelAll(action);

                                }
                            }
                        }
                    }
                }
                #endregion


                #region Handle Trading Orders
                if (TradingEnabled)
                {
                    JToken orderseg = change["Order"];
                    if (orderseg != null && orderseg is JObject)
                    {
                        // The Order section is passed to JSONPasteProcessOrder with no target
                        // transaction; its return value is not used.
                        String act = JSONPasteProcessOrder(Hotkey, orderseg as JObject, "Order", null, null);
                    }
                }
                #endregion

                #region Change Order

                if (TradingEnabled)
                {
                    JToken changedata = change["ChangeOrder"];
                    if (changedata != null && changedata is JObject)
                    {
                        // Target selection reads the order lists under the lock. The available
                        // list holds every unfilled order on both sides. bidTrans or askTrans is
                        // kept only when its side has exactly one unfilled order, and the tooMany
                        // flags record when there are more.
                        lock (localDataLock)
                        {
                            bool handled = false;
                            Point clientPoint = Grid.PointToClient(Cursor.Position);
                            Trans bidTrans = null;
                            bool tooManyBids = false;
                            Trans askTrans = null;
                            bool tooManyAsk = false;
                            List<MTTradeTransaction> available = new List<MTTradeTransaction>();
                            foreach (Trans t in TransBid)
                                if (!t.Filled)
                                    available.Add(t.TheTransaction);
                            foreach (Trans t in TransAsk)
                                if (!t.Filled)
                                    available.Add(t.TheTransaction);
                            foreach (Trans t in TransBid)
                            {
                                if (!t.Filled)
                                    if (bidTrans == null)
                                        bidTrans = t;
                                    else
                                    {
                                        bidTrans = null;
                                        tooManyBids = true;
                                        break;
                                    }
                            }
                            foreach (Trans t in TransAsk)
                            {
                                if (!t.Filled)
                                    if (askTrans == null)
                                        askTrans = t;
                                    else
                                    {
                                        askTrans = null;
                                        tooManyAsk = true;
                                        break;
                                    }
                            }
                            // AppliesTo defaults to "Selected"; "SelectedSymbol" is treated the
                            // same as "All".
                            String changeBook = JSONUtil.GetJPropertyString(changedata as JObject, "AppliesTo", "Selected");
                            if (changeBook == "SelectedSymbol")
                                changeBook = "All";
                            // Targets are tried in priority order: an unsent change to the ticket,
                            // all unfilled orders, a lone ask with no bids, a lone bid with no
                            // asks, then the bid or ask under the mouse.
                            if (!JSONUtil.GetJPropertyBoolean(changedata as JObject, "Send", false))
                            {
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Change", null, null);
                                handled = true;
                            }
                            else if (changeBook == "All")
                            {
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", null, available);
                                // With "All" and no unfilled orders, nothing counts as handled, so
                                // the fallback below runs.
                                handled = available.Count > 0;
                            }
                            else if (bidTrans == null && !tooManyBids && askTrans != null)
                            {
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", askTrans.TheTransaction.Copy(true), null);
                                handled = true;
                            }
                            else if (bidTrans != null && askTrans == null && !tooManyAsk)
                            {
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", bidTrans.TheTransaction.Copy(true), null);
                                handled = true;
                            }
                            else if (bidTrans != null && clientPoint.Y > 0 && clientPoint.Y < Grid.Height && clientPoint.X < Grid.Width / 2)
                            {
                                //this is over bid. do the thing.
                                handled = true;
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", bidTrans.TheTransaction.Copy(true), null);
                            }
                            else if (askTrans != null && clientPoint.Y > 0 && clientPoint.Y < Grid.Height && clientPoint.X > Grid.Width / 2)
                            {
                                // this is over ask. do the thing.
                                handled = true;
                                JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", askTrans.TheTransaction.Copy(true), null);
                            }
                            // When nothing matched, the locked order, if any, is changed.
                            // Otherwise the tooltip tells apart "orders exist but none selected"
                            // from "no orders at all".
                            if (!handled)
                            {
                                if (String.IsNullOrEmpty(LockedOrderID))
                                {
                                    if (TransBid.Count + TransAsk.Count > 0)
                                        ErrorTooltipShow("Select order to modify by hovering over it with the mouse.", 0, 3000);
                                    else
                                        ErrorTooltipShow("ChangeOrder Hotkey found no order to modify.", 0, 3000);
                                }
                                else
                                {
                                    foreach (Trans t in TransBid)
                                        if (t.OrderID == LockedOrderID)
                                        {
                                            handled = true;
                                            JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", t.TheTransaction.Copy(true), null);
                                            break;
                                        }
                                    foreach (Trans t in TransAsk)
                                        if (t.OrderID == LockedOrderID)
                                        {
                                            handled = true;
                                            JSONPasteProcessOrder(Hotkey, changedata as JObject, "Trans", t.TheTransaction.Copy(true), null);
                                            break;
                                        }
                                }
                            }
                        }


                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logging happens before the captured exception is rethrown, so callers still see
                // the original exception and stack.
                MTErrorObj.ErrorTypes errorType = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities severity = MTErrorObj.Severities.High;
                MTErrorObj.Actions action = PRIRONOR.Util.MTErrorObj.Actions.Log;
                ExceptionDispatchInfo err = ExceptionDispatchInfo.Capture(ex);
                PRIRONOR.Util.MTError.AddError(errorType, severity, action, "Error in " + this.GetType().FullName + " UIChange",
                    null, ex, null);
                err.Throw();
            }
        }

        /// <summary>
        /// Returns false when trading is not allowed or the user declines, and true once
        /// cancellation has been requested. Only the exact buys, sells or both values produce a
        /// confirmation; LastOpen and other values go ahead without a prompt.
        /// </summary>
        public bool TRADE_CancelAll(OrderAction action = OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells)
        {
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders"))
                return false;

            if (MTLogging.Level(10))
                Trace.WriteLine("L2Window.TRADE_CancelAll CALLED FOR account " + Account.AccountID + " : Window : " + this.SafeText, "~INF~");


            bool prompt = false;
            DialogResult dlgresult = DialogResult.Yes;
            if (MTSettings.TRADE_ConfirmSubmit)
            {
                prompt = true;
                String what = null;
                switch (action)
                {
                    case OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells:
                        {
                            what = "Open";
                            break;
                        }
                    case OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys:
                        {
                            what = " BUY";
                            break;
                        }
                    case OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells:
                        {
                            what = " SELL";
                            break;
                        }
                }
                if (what != null)
                {
                    dlgresult = TaskDialog.TaskDialog.ShowTaskDialogBox(this,
                        "Cancel " + "ALL" + what + " Orders" + " - " + "ChartPattern Trader"
                        ,
                        "Do you want to cancel " + "ALL" + what + " orders" + " on " + StrSymbol + " for account" + ": " + Account.Parent.Name + ": " + Account.Name + " ?",
                        null,
                        null,
                        null,
                        MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"),
                        null,
                        null,
                        eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Information);
                    // The "do not prompt again" box turns off TRADE_ConfirmSubmit for the whole
                    // application, whether the answer was Yes or No.
                    if (TaskDialog.TaskDialog.VerificationChecked)
                        MTSettings.TRADE_ConfirmSubmit = false;
                }
                else
                    dlgresult = DialogResult.Yes;
            }
            if (dlgresult != DialogResult.Yes)
                return false;
            // The action is stored in the field before _cancelAll runs, because _cancelAll reads
            // it from there.
            _cancelAllAction = action;
            _cancelAll(true);
            return true;
        }
        /// <summary>
        /// Collects matching order IDs under the lock, then sends one cancel command outside it.
        /// With Authenticated false only the redraw happens.
        /// </summary>
        private void _cancelAll(bool Authenticated)
        {
            List<String> ords = new List<String>();
            lock (localDataLock)
            {

                // These are exact comparisons, so only the precise buys, sells or both values
                // select a side.
                bool cBid = _cancelAllAction == (OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys);
                bool cAsk = _cancelAllAction == (OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells);
                bool cBoth = (_cancelAllAction == (OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllBuys | OrderAction.AllSells | OrderAction.AllSells | OrderAction.AllSells));
                // LastOpen picks the single newest cancelable order across both sides, skipping
                // those pending replace. Because the comparison is strict, a tie keeps the first
                // order found, with bids checked before asks.
                if (_cancelAllAction == (OrderAction.LastOpen))
                {
                    DateTime latest = new DateTime();
                    string LATESTORD = "";
                    foreach (Trans t in TransBid)
                    {
                        if (t.TheTransaction.Cancelable && t.TheTransaction.StatusID != OrderStatus.PendingReplace)
                            if (t.TheTransaction.OrderDT > latest)
                            {
                                latest = t.TheTransaction.OrderDT;
                                LATESTORD = t.OrderID;
                            }
                    }

                    foreach (Trans t in TransAsk)
                    {
                        if (t.TheTransaction.Cancelable && t.TheTransaction.StatusID != OrderStatus.PendingReplace)
                            if (t.TheTransaction.OrderDT > latest)
                            {
                                latest = t.TheTransaction.OrderDT;
                                LATESTORD = t.OrderID;
                            }
                    }

                    if (!String.IsNullOrEmpty(LATESTORD))
                        ords.Add(LATESTORD);
                }

                if (cBid || cBoth)
                {
                    foreach (Trans t in TransBid)
                    {
                        if (t.TheTransaction.Cancelable && t.TheTransaction.StatusID != OrderStatus.PendingReplace)
                            ords.Add(t.OrderID);
                    }
                }
                if (cAsk || cBoth)
                {
                    foreach (Trans t in TransAsk)
                    {
                        if (t.TheTransaction.Cancelable && t.TheTransaction.StatusID != OrderStatus.PendingReplace)
                            ords.Add(t.OrderID);
                    }
                }
                // Duplicates are removed so each order ID is sent once.
                ords = ords.Distinct().ToList();
            }

            if (Authenticated)
                if (ords.Count > 0)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("L2Window._cancelAll - CANCELLING for account " + Account.AccountID + ": ORDER IDs: " + String.Join(", ", ords) + " Window : " + this.SafeText, "~INF~");
                    // The command is recorded in PendingCommands just before it is sent; with no
                    // trade streamer it is neither recorded nor sent.
                    CancelOrder cancel = new CancelOrder(Account.AccountID, ords);
                    IBaseStreamer Gateway = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                    if (Gateway != null)
                    {
                        PendingCommands.Add(cancel);
                        Gateway.TradeSendCommand(cancel);
                    }
                }
            // The depth display is redrawn after every call, including when nothing was cancelled.
            RedrawDepth(null);
        }

    }
}
