/*
 * Builds order capsules and menus for the depth-of-market grid from mouse actions, the quick
 * buy/sell buttons and a pasted multi-leg conditional order. Grid clicks are turned into a row
 * price and a trading-area column name by GetRowColFromClick, and capsules are looked up in
 * VTR.TradeCapsuleList while holding a lock on that shared list. PlaceConditionalOrder turns the
 * first leg of an order into a main capsule with a fake transaction, and each further leg into a
 * child transaction and capsule positioned from PlacingCaps at the same index. After orders are
 * made, redraws and button, column and side-line updates go through UIPost.
 */
using System;
using System.Linq;
using C1.Win.C1FlexGrid;
using PRIRONOR.Charting;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.StoredData;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;


namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase
    {
        /// <summary>
        /// The cell is found from the current cursor position, not from an event argument. In an
        /// order column with CapIDMidButton nonzero, every capsule in the cell is listed; with it
        /// zero, the TopInDOM capsule's own menu is built. In any other case the base class menu is
        /// used. Capsule buttons are hidden and MovingCap is cleared first, on every path.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            HideCapsuleButtons();

            MovingCap = null;

            bool PopulatedWithCapsuleItems = false;

            // Cursor.Position is in screen coordinates; PointToClient converts it to grid client
            // coordinates, the space GetRowColFromClick is given here.
            Point coords = Grid.PointToClient(Cursor.Position);
            decimal Price;
            string TradingAreaName;
            GetRowColFromClick(coords, out Price, out TradingAreaName, false);

            if ((TradingAreaName == "BIDORDERS" || TradingAreaName == "ASKORDERS") && CapIDMidButton != 0)
            {
                // Show all capsules in this cell.
                List<TradeCapsule> AllCaps = GetAllCapsForCell(Price, Grid.Cols[TradingAreaName].Index);

                // If the cell holds no capsules, the menu is left as it was and
                // PopulatedWithCapsuleItems stays false, so the normal menu is built below.
                if (AllCaps != null && AllCaps.Count > 0)
                {
                    PopulatedWithCapsuleItems = true;
                    // The menu is cleared only after capsules were found, so the fallback path
                    // never starts from an emptied menu.
                    menu.Items.Clear();

                    foreach (TradeCapsule cap in AllCaps)
                    {
                        // The prefix follows the order of the checks: errored, then client-only,
                        // then modify, then filled. For example, a capsule that is both unsent and
                        // filled is labelled "Unsent - ".
                        string FlagStr = "";
                        if (cap.IsErrored)
                            FlagStr = "Rejected - ";
                        else if (cap.IsClientOnly)
                            FlagStr = "Unsent - ";
                        else if (cap.IsModify)
                            FlagStr = "Modify - ";
                        else if (cap.IsFilled)
                            FlagStr = "Filled - ";
                        else
                            FlagStr = "Pending - ";

                        string label = FlagStr + TRADE_GetOrderInfoString(cap, null);

                        // The capsule is kept in Tag so the click handler can tell which one was
                        // chosen. The check mark shows the capsule flagged TopInDOM.
                        ToolStripMenuItem added = new ToolStripMenuItem(label, null, TradeCapsuleMenu_Click);
                        added.Tag = cap;
                        added.Checked = cap.TopInDOM;
                        menu.Items.Add(added);
                    }
                }

            }
            else if ((TradingAreaName == "BIDORDERS" || TradingAreaName == "ASKORDERS"))
            {
                List<TradeCapsule> AllCaps = GetAllCapsForCell(Price, Grid.Cols[TradingAreaName].Index);
                TradeCapsule otc = null;

                // If more than one capsule in the cell is flagged TopInDOM, the last one in list
                // order is used.
                foreach (TradeCapsule cap in AllCaps)
                    if (cap.TopInDOM)
                        otc = cap;

                if (otc != null)
                {
                    // capInMenuID is set before the menu items are built, recording which capsule
                    // the menu acts on.
                    capInMenuID = otc.UniqueID;
					PopulateTradeCapsuleMenu(menu, otc);
					PopulatedWithCapsuleItems = true;
                }
            }

            if (!PopulatedWithCapsuleItems)
                base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);  // Gives the normal menu
        }

        /// <summary>
        /// A middle double-click on the price column recenters the prices. On a bid or ask order
        /// column with CapIDMidButton zero, it opens the quantity editor for a capsule. That
        /// capsule must be TopInDOM, its RPill rectangle must contain the click point, and its
        /// price must fall in the clicked row.
        /// </summary>
        private void Grid_MouseDoubleClick(object sender, MouseEventArgs e) {
            if (!IsLoaded || Grid == null)
                return;

            decimal Price = 0.0M;
            string TradingAreaName;
            GetRowColFromClick(e.Location, out Price, out TradingAreaName, false);

            if ((e.Button == MouseButtons.Middle) && (TradingAreaName == "PRICES"))
                CenterPrices();
            else if (e.Button == MouseButtons.Middle)
            {
                if ((TradingAreaName == "BIDORDERS" || TradingAreaName == "ASKORDERS") 
                    && (CapIDMidButton == 0))
                {
                    TradeCapsule otc = null;
                    // The lock is on the shared capsule list itself, the same object locked by the
                    // other methods here before they read or change it.
                    lock (VTR.TradeCapsuleList)
						otc = VTR.TradeCapsuleList.Find(a => a.TopInDOM && a.RPill.Contains(e.Location) && IsPriceInCell(a.PositionPrice, Price));

                    // Editing is refused for rejected capsules. A sent capsule can be edited only
                    // when AllowEdit_QTY is true, while unsent capsules can always be edited.
                    if (otc != null && !otc.IsErrored && (otc.IsClientOnly || AllowEdit_QTY))
                    {
                        // The side and, through Tag, the capsule's UniqueID record which capsule
                        // the typed quantity belongs to.
                        numQtyBuySide = otc.BuySide;

                        numQty.Value = otc.ShowQty;
                        // The control is moved outside its parent's visible area but stays Visible
                        // and gets focus, so it can take keyboard input without being seen.
                        numQty.Location = new Point(-100, -100);
                        numQty.Tag = otc.UniqueID;
                        numQty.Visible = true;
                        numQty.BringToFront();
                        numQty.Focus();

                        // The capsule buttons are hidden and the depth is redrawn now, while
                        // DoCapsuleButtons is posted through UIPost rather than called directly.
                        HideCapsuleButtons();
                        RedrawDepth();
                        UIPost(DoCapsuleButtons);
                    }
                }

            }
        }

        /// <summary>
        /// Finds the capsule on the given side nearest beyond the shown price range: above
        /// PriceAtTop when scrolling up, below PriceAtBot when scrolling down. The view is then
        /// centered on it. For example, with PriceAtTop 100 and buy capsules at 101 and 105, the
        /// differences are 1 and 5, so it centers on 101. If no capsule qualifies, nothing moves.
        /// On equal distances the strict &lt; keeps the first found.
        /// </summary>
        void ScrollUpDownTo(bool Buy, bool Up)
        {
            lock (VTR.TradeCapsuleList)
            {
                double diff = double.MaxValue;
                TradeCapsule otc = null;
                foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                {
                    if (cap.BuySide == Buy)
                    {
                        if (Up && cap.PositionPrice > PriceAtTop && (cap.PositionPrice - PriceAtTop < diff))
                        {
                            diff = cap.PositionPrice - PriceAtTop;
                            otc = cap;
                        }
                        else if (!Up && cap.PositionPrice < PriceAtBot && (PriceAtBot - cap.PositionPrice < diff))
                        {
                            diff = PriceAtBot - cap.PositionPrice;
                            otc = cap;
                        }
                    }
                }

                // CenterPrices runs while the list lock is still held.
                if (otc != null)
                    CenterPrices(otc.PositionPrice);
            }
        }

        /// <summary>
        /// Maps the quick-order mode to an order type, starting price and peg. Market keeps price 0
        /// and no peg. BuyBidSellAsk buys at the bid and sells at the ask, pegged to that side.
        /// BuyAskSellBid buys at the ask and sells at the bid. Without symbol data the price falls
        /// back to 0, but the peg is still set. Any other enum value keeps the Market defaults.
        /// </summary>
        void DoBuySellButtonAction(bool Buy, DOMQuickOrderButtons WhichAction)
        {
            PRIRONOR.Trading.OrderType Type = PRIRONOR.Trading.OrderType.Market;
            decimal PosPrice = 0;
            PRIRONOR.Trading.PricePegMode pp = PRIRONOR.Trading.PricePegMode.None;
            switch (WhichAction)
            {
                case DOMQuickOrderButtons.Market:
                    Type = PRIRONOR.Trading.OrderType.Market;
                    break;

                case DOMQuickOrderButtons.BuyBidSellAsk:
                    Type = PRIRONOR.Trading.OrderType.Limit;
                    if (Buy)
                    {
                        PosPrice = (lastSymData != null) ? (decimal)lastSymData.Bid : 0;
                        pp = PRIRONOR.Trading.PricePegMode.Bid;
                    }
                    else
                    {
                        PosPrice = (lastSymData != null) ? (decimal)lastSymData.Ask : 0;
                        pp = PRIRONOR.Trading.PricePegMode.Ask;
                    }
                    break;

                case DOMQuickOrderButtons.BuyAskSellBid:
                    Type = PRIRONOR.Trading.OrderType.Limit;
                    if (Buy)
                    {
                        PosPrice = (lastSymData != null) ? (decimal)lastSymData.Ask : 0;
                        pp = PRIRONOR.Trading.PricePegMode.Ask;
                    }
                    else
                    {
                        PosPrice = (lastSymData != null) ? (decimal)lastSymData.Bid : 0;
                        pp = PRIRONOR.Trading.PricePegMode.Bid;
                    }
                    break;

            }


            // The trace line is written only when logging level 10 is enabled.
            if (MTLogging.Level(10))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("DOM DEBUG: CreateNewTradeCapsule({0}, {1}, {2}, {3}", PosPrice, Buy, Type, pp));
            }
            CreateNewTradeCapsule(PosPrice, Buy, Type, true, true, pp);

            // The flag is set before ResizeAllGridColumnsDel is posted, so it is already true
            // whenever that delegate runs.
            ForceOrderColumnResize = true;
            UIPost(ResizeAllGridColumnsDel);
            RedrawDepth();
            UIPost(DoCapsuleButtons);
            UIPost(CalcSideLines);
        }

        //Quick Order Button Events

        void btBuySell_Click(object sender, EventArgs e) {
            // Only btBuy gives a buy; any other sender, btSell included, is treated as a sell.
            DoBuySellButtonAction(sender == btBuy, GetQuickOrderButtons());
        }

        /// <summary>
        /// Returns the main capsule, or null when there is no symbol data. GetLegs must return at
        /// least one leg, and PlacingCaps must hold an entry at every leg index from 1 up. The
        /// finally block runs CheckForExactlyOne under the list lock on every exit, including the
        /// early return and exceptions.
        /// </summary>
        TradeCapsule PlaceConditionalOrder(PRIRONOR.Trading.Order placeOrder, bool FromMouseClick)
        {
            try
            {
                if (lastSymData == null)
                    return null;

                // lastSymData is known to be non-null here. Its CostMultiplier goes only to the
                // main fake transaction; child transactions are built with 0.
                double DepthMultiplier = lastSymData?.CostMultiplier ?? 0;

                List<PRIRONOR.Trading.TradeLeg> allLegs = placeOrder.GetLegs();
                PRIRONOR.Trading.TradeLeg mainOrder = allLegs[0];

                TradeCapsule OutputCap = new TradeCapsule() {
                    FromPasteLimitPrice = mainOrder.LimitPriceStringFromJSON,
                    FromPasteStopPrice = mainOrder.StopPriceStringFromJSON
                };

                // The limit text is preferred over the stop text. It is lowercased, stripped of
                // spaces and split on commas and parentheses. For example, "X(Bid, 0.5)" gives
                // ["x","bid","0.5",""]: part 1 selects Bid, and since part 2 is not "0", Peg
                // becomes Offset and OffsetPeg becomes Bid. The amount is 0.5 passed through
                // AdjustPrice with PlacingOrderTickSize.
                string LimitOrStop = OutputCap.FromPasteLimitPrice ?? OutputCap.FromPasteStopPrice;

                if (!string.IsNullOrEmpty(LimitOrStop))
                {
                    var parts1 = (LimitOrStop.ToLower().ReplaceAll(" ", "")).Split(',', ')', '(');
                    // A word not matched here leaves Peg as it was.
                    switch (parts1[1])
                    {
                        case "bid":
                            OutputCap.Peg = PricePegMode.Bid;
                            break;
                        case "ask":
                            OutputCap.Peg = PricePegMode.Ask;
                            break;
                        case "mid":
                            OutputCap.Peg = PricePegMode.Mid;
                            break;
                        case "price":
                            OutputCap.Peg = PricePegMode.Last;
                            break;
                    }

                    // The check is on text, so "0.0" still takes the offset path.
                    if (parts1[2] != "0")
                    {
                        OutputCap.OffsetPeg = OutputCap.Peg;
                        OutputCap.Peg = PricePegMode.Offset;
                        OutputCap.PegOffsetAmount = Convert.ToDouble(AdjustPrice(Convert.ToDecimal(parts1[2]), 0, Convert.ToDecimal(PlacingOrderTickSize)));
                    }
                }

                // PostCap keeps the main capsule, because OutputCap is reassigned for every child
                // leg further down.
                TradeCapsule PostCap = OutputCap;
                OutputCap.Action = mainOrder.Action;
                OutputCap.OrderType = mainOrder.OrderType;

                // The main transaction is its own Main. Each child is constructed with TransData
                // as its first argument.
                var TransData = new PRIRONOR.Trading.MTFakeTradeTransaction(null, DepthMultiplier);
                TransData.Main = TransData;
                // Order IDs are consecutive values starting at the current tick count. If Ticks is
                // 5000, the main order gets "5000" and the first child "5001".
                long count = DateTime.Now.Ticks;

                // For a mouse placement, the price of the clicked row (held in the variable named
                // bid) is both the position and the reference passed to CalcPriceFromPosition.
                if (FromMouseClick)
                {
                    // Position based on mouse click
                    Point coords = Cursor.Position;
                    coords = Grid.PointToClient(coords);
                    decimal bid, ask;
                    string tempArea;
                    GetRowColFromClick(coords, out bid, out tempArea, false);
                    double bidSingle = Convert.ToDouble(bid);
                    OutputCap.PositionPrice = bidSingle;
                    OutputCap.CalcPriceFromPosition(bidSingle, dblPriceInc, null);

                }
                else
                {
                    // Otherwise the position comes from the first leg's own prices, and
                    // market-type orders leave PositionPrice unset.
                    PRIRONOR.Trading.OrderPriceType pt;
                    double lp, tp;
                    PRIRONOR.Trading.TradeLeg firstOrder = placeOrder.GetLeg(0);
                    switch (firstOrder.OrderType)
                    {
                        case PRIRONOR.Trading.OrderType.Market:
                        case PRIRONOR.Trading.OrderType.MOC:
                        case PRIRONOR.Trading.OrderType.MOO:
                            break;

                        case PRIRONOR.Trading.OrderType.Trailing:
                        case PRIRONOR.Trading.OrderType.TStop:        
                        case PRIRONOR.Trading.OrderType.TrailingStopLmtFree:
                            pt = firstOrder.StopPriceType;
                            lp = lastShownLastPrice;
                            tp = Convert.ToDouble(firstOrder.StopPrice);
                            // Offsets move toward the unfavourable side of the last price. For a
                            // sell with OffsetPoints 2 and last 100, sign is +2 and the position
                            // is 98; a buy gets 102. For a sell with OffsetPercent 1, the position
                            // is 100 × 99 / 100 = 99.
                            double sign = firstOrder.IsBuy ? -Math.Abs(tp) : Math.Abs(tp);
                            if (pt == OrderPriceType.OffsetPoints)
                                OutputCap.PositionPrice = (lp) - sign;
                            else if (pt == OrderPriceType.OffsetPercent)
                                OutputCap.PositionPrice = (lp) * (100.0 - sign) / 100;
                            else
                                OutputCap.PositionPrice = Convert.ToDouble(firstOrder.StopPrice);
                            break;
                        case PRIRONOR.Trading.OrderType.StopMarket:                          
                        case PRIRONOR.Trading.OrderType.StopLimit:
                        case PRIRONOR.Trading.OrderType.TrailAdjLmtFree:
                            OutputCap.PositionPrice = Convert.ToDouble(firstOrder.StopPrice);
                            break;

                        default:
                            OutputCap.PositionPrice = Convert.ToDouble(firstOrder.LimitPrice);
                            break;
                    }

                    // The reference price here is lastShownLastPrice, not the clicked price used
                    // on the mouse path.
                    OutputCap.CalcPriceFromPosition(lastShownLastPrice, dblPriceInc, null);
					// For stop-limit types, Price2 holds the limit price that CalcOffsetPrice
					// derives from the stop price, the limit value and its price type.
					if (firstOrder.OrderType == PRIRONOR.Trading.OrderType.StopLimit || firstOrder.OrderType == PRIRONOR.Trading.OrderType.TrailAdjLmtFree)
					{
						OutputCap.Price2 = ChartWindow.CalcOffsetPrice(Convert.ToDouble(firstOrder.StopPrice), Convert.ToDouble(firstOrder.LimitPrice), firstOrder.LimitPriceType);
					}
                }


                TransData.Symbol = Symbol.Symbol;
                // All transactions share group 1. The main one is at position 0, and every child
                // is at position 1.
                TransData.GroupID = 1;
                TransData.PosInGroup = 0;
                TransData.ConditionalType = placeOrder.ConditionalType;
                TransData.Action = mainOrder.Action;
                TransData.OrderID = (count++).ToString();
                TransData.OrderType = mainOrder.OrderType;
                TransData.QTY = mainOrder.Quantity.ToDouble(MidpointRounding.ToEven, 10);

                // Transaction prices are taken from OutputCap.Price as computed by
                // CalcPriceFromPosition. This happens before that Price is overwritten with
                // PositionPrice further down. Trailing types carry that value as both stop and
                // trailing parameter, and stop-limit types derive their limit price through
                // CalcOffsetPrice.
                switch (TransData.OrderType)
                {
                    case PRIRONOR.Trading.OrderType.Trailing:
                    case PRIRONOR.Trading.OrderType.TStop:
                    case PRIRONOR.Trading.OrderType.TStopLimit:
                    case PRIRONOR.Trading.OrderType.TrailingStopRel:
                        TransData.LimitPrice = 0;
                        TransData.StopPrice = OutputCap.Price;
                        TransData.TrailingParam = OutputCap.Price;
                        break;
                    case PRIRONOR.Trading.OrderType.TrailingStopLmtFree:
                        TransData.StopPrice = OutputCap.Price;
                        TransData.TrailingParam = OutputCap.Price;
                        TransData.LimitPrice = Convert.ToDouble(mainOrder.LimitPrice);
                        break;
                    case PRIRONOR.Trading.OrderType.StopLimit:
                    case PRIRONOR.Trading.OrderType.TrailAdjLmtFree:
                        TransData.LimitPrice = ChartWindow.CalcOffsetPrice(Convert.ToDouble(mainOrder.StopPrice), Convert.ToDouble(mainOrder.LimitPrice), mainOrder.LimitPriceType);
                        TransData.StopPrice = OutputCap.Price;
                        break;
                    default:
                        TransData.LimitPrice = OutputCap.Price;
                        TransData.StopPrice = OutputCap.Price;
                        break;
                }

                TransData.TIF = mainOrder.TIF;
                TransData.SpInstructions = mainOrder.SpInstructions;
                TransData.Routing = mainOrder.Routing;

                TransData.DisplaySize = Convert.ToDouble(mainOrder.DisplaySize);

                if (allLegs.Count > 1)
                {
                    TransData.ChildTransactions = new List<PRIRONOR.Trading.MTTradeTransaction>();
                    // Each extra leg object in allLegs has its TIF and TIF date overwritten from
                    // the main transaction before its child transaction is built.
                    for (int tt = 1; tt < allLegs.Count; tt++)
                    {
                        allLegs[tt].TIF = TransData.TIF;
                        allLegs[tt].TIFDate = TransData.TIFDT;
                        var subOrder = new PRIRONOR.Trading.MTFakeTradeTransaction(TransData, 0);
                        subOrder.Symbol = Symbol.Symbol;
                        subOrder.GroupID = 1;
                        subOrder.PosInGroup = 1;
                        subOrder.ConditionalType = TransData.ConditionalType;
                        subOrder.Action = allLegs[tt].Action;
                        subOrder.OrderID = (count++).ToString();
                        subOrder.OrderType = allLegs[tt].OrderType;
                        subOrder.QTY = allLegs[tt].Quantity.ToDouble(MidpointRounding.ToEven, 10);
                        subOrder.TIF = allLegs[tt].TIF;
                        subOrder.SpInstructions = allLegs[tt].SpInstructions;
                        subOrder.Routing = allLegs[tt].Routing;

                        subOrder.DisplaySize = Convert.ToDouble(allLegs[tt].DisplaySize);

                        TransData.ChildTransactions.Add(subOrder);
                    }
                }

                OutputCap.TheTransaction = TransData;
                OutputCap.Action= TransData.Action;
                OutputCap.OrderID = TransData.OrderID;
                // The capsule's displayed Price is reset to its position once the transaction
                // prices have been taken.
                OutputCap.Price = OutputCap.PositionPrice;
                OutputCap.Qty = TransData.QTY;
                OutputCap.FilledQty = 0;

                // The main capsule is added before the children are processed, so the child loop
                // below can find it by its transaction.
                lock (VTR.TradeCapsuleList)
                    VTR.TradeCapsuleList.Add(OutputCap);

                if (TransData.ChildTransactions != null)
                {
                    int whichOne = 0;
                    // The loop works on a copy of the child list. stillPlacing[0] is the first
                    // child transaction.
                    List<PRIRONOR.Trading.MTTradeTransaction> stillPlacing = new List<PRIRONOR.Trading.MTTradeTransaction>(TransData.ChildTransactions);
                    foreach (PRIRONOR.Trading.MTTradeTransaction child in stillPlacing)
                    {
                        // whichOne is incremented first, so it starts at 1 and indexes the
                        // matching leg in allLegs, in PlacingCaps and in the saved paste order.
                        whichOne++;
                        // A child with zero quantity takes the main order's quantity.
                        if (child.QTY == 0)
                            child.QTY = TransData.QTY;

                        OutputCap = new TradeCapsule();
                        OutputCap.FromPasteLimitPrice = allLegs[whichOne].LimitPriceStringFromJSON;
                        OutputCap.FromPasteStopPrice = allLegs[whichOne].StopPriceStringFromJSON;
                        OutputCap.Action = child.Action;
                        OutputCap.OrderType = child.OrderType;

                        // The child's position and prices are copied from PlacingCaps at the same
                        // index, then recalculated from that position.
                        OutputCap.PositionPrice = PlacingCaps[whichOne].PositionPrice;
                        OutputCap.Price = PlacingCaps[whichOne].Price;
                        OutputCap.Price2 = PlacingCaps[whichOne].Price2;
                        OutputCap.CalcPriceFromPosition(PlacingCaps[whichOne].PositionPrice, dblPriceInc, null);
                        OutputCap.TheTransaction = child;
                        OutputCap.CalcPriceFromPosition(PlacingCaps[whichOne].PositionPrice, dblPriceInc, null);

                        // The reference price defaults to the last trade. Cancel, fill and modify
                        // conditions use the main order's capsule position instead. With
                        // CancelAllOrders, the first child refers to the main order and later
                        // children refer to the first child. Activate and submit keep the last
                        // price.
                        double ActingOn = lastSymData.Last;
                        PRIRONOR.Trading.MTTradeTransaction ActingTransaction = null;
                        switch (TransData.ConditionalType) 
                        {
                            case PRIRONOR.Trading.OrderConditionalType.CancelOrder:
                                ActingTransaction = TransData;
                                break;
                            case PRIRONOR.Trading.OrderConditionalType.FillOrder:
                                ActingTransaction = TransData;
                                break;
                            case PRIRONOR.Trading.OrderConditionalType.ModifyOrder:
                                ActingTransaction = TransData;
                                break;
                            case PRIRONOR.Trading.OrderConditionalType.CancelAllOrders:
                                if (whichOne == 1)
                                    ActingTransaction = TransData;
                                else
                                    ActingTransaction = stillPlacing[0];
                                break;
                            case PRIRONOR.Trading.OrderConditionalType.ActivateOrder:
                                break;
                            case PRIRONOR.Trading.OrderConditionalType.SubmitOrder:
                                break;
                        }

                        // Look for matching transaction
                        if (ActingTransaction != null)
                        {
                            // The last capsule whose transaction matches supplies the price. This
                            // works because the main capsule and earlier child capsules were
                            // already added to the list.
                            lock (VTR.TradeCapsuleList)
                            {
                                foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                                {
                                    if (cap.TheTransaction == ActingTransaction)
                                        ActingOn = cap.PositionPrice;
                                }
                            }
                        }

                        switch (child.OrderType)
                        {
                            // Trailing distance is in points, rounded to whole ticks with
                            // Math.Round's default round-half-to-even. With ActingOn 100, position
                            // 98.3 and MinTickSize 0.25, 1.7 / 0.25 = 6.8 rounds to 7, giving
                            // 1.75. The capsule then shows that distance as its Price.
                            case PRIRONOR.Trading.OrderType.Trailing:
                            case PRIRONOR.Trading.OrderType.TStop:
                                child.TrailingParam = Math.Round(Math.Abs(ActingOn - OutputCap.PositionPrice) / MinTickSize) * MinTickSize;
                                child.LimitPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                child.LimitPriceType = PRIRONOR.Trading.OrderPriceType.OffsetPoints;
                                child.StopPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                OutputCap.Price = child.TrailingParam;
                                break;
                            // The trailing amount is a percentage of the reference price and is
                            // not rounded: ActingOn 100 and position 98 give 2.
                            case PRIRONOR.Trading.OrderType.TStopLimit:
                                child.TrailingParam = Math.Abs(ActingOn - OutputCap.PositionPrice) * 100f / ActingOn;
                                OutputCap.PositionPrice = PlacingCaps[whichOne].PositionPrice;
                                child.LimitPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                child.LimitPriceType = PRIRONOR.Trading.OrderPriceType.OffsetPercent;
                                child.StopPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                OutputCap.Price = child.TrailingParam;
                                break;
                            // Here the trailing amount is a whole tick count, not multiplied back
                            // by the tick size. The 6.8 from the example above becomes 7, and the
                            // stop and limit are zeroed.
                            case PRIRONOR.Trading.OrderType.TrailingStopRel:
                                child.LimitPrice = 0;
                                child.StopPrice = 0;
                                child.TrailingParam = Math.Round(Math.Abs(ActingOn - OutputCap.PositionPrice) / MinTickSize);
                                 OutputCap.PositionPrice = PlacingCaps[whichOne].PositionPrice;
                                break;
                            case PRIRONOR.Trading.OrderType.StopLimit:
                            case PRIRONOR.Trading.OrderType.TrailAdjLmtFree:
                                child.StopPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                child.LimitPrice = Convert.ToDouble(OutputCap.PositionPrice);

                                // When a pasted order is held, the limit is recomputed as an
                                // offset from the stop, using that order's leg at the same index.
                                if (JSONPasteTempSavedOrder != null)
                                {
                                    var leg = JSONPasteTempSavedOrder.GetLeg(whichOne);
                                    child.LimitPrice = ChartWindow.CalcOffsetPrice(child.StopPrice, Convert.ToDouble(leg.LimitPrice), leg.LimitPriceType);
                                }
                                break;
                            case PRIRONOR.Trading.OrderType.TrailingStopLmtFree:
                                // The trailing distance uses the same rounding to whole ticks as
                                // Trailing, with the limit taken from the pasted leg when one is
                                // held.
                                child.TrailingParam = Math.Round(Math.Abs(ActingOn - OutputCap.PositionPrice) / MinTickSize) * MinTickSize;
                                child.LimitPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                child.LimitPriceType = PRIRONOR.Trading.OrderPriceType.OffsetPoints;
                                child.StopPrice = Convert.ToDouble(OutputCap.PositionPrice);
                                OutputCap.Price = child.TrailingParam;

                                if (JSONPasteTempSavedOrder != null)
                                {
                                    var leg = JSONPasteTempSavedOrder.GetLeg(whichOne);
                                    child.LimitPrice = ChartWindow.CalcOffsetPrice(child.StopPrice, Convert.ToDouble(leg.LimitPrice), leg.LimitPriceType);
                                }
                                break;
                            default:
                                // Any other type uses the capsule's Price for both limit and stop.
                                child.LimitPrice = OutputCap.Price;
                                child.StopPrice = OutputCap.Price;
                                break;
                        }

                        OutputCap.OrderID = child.OrderID;
                        OutputCap.Qty = child.QTY;
                        OutputCap.FilledQty = 0;

                        // The child's pasted price text is parsed the same way as the main leg's,
                        // setting its peg and offset.
                        LimitOrStop = OutputCap.FromPasteLimitPrice ?? OutputCap.FromPasteStopPrice;

                        if (!string.IsNullOrEmpty(LimitOrStop))
                        {
                            var parts3 = (LimitOrStop.ToLower().ReplaceAll(" ", "")).Split(',', ')', '(');
                            switch (parts3[1])
                            {
                                case "bid":
                                    OutputCap.Peg = PricePegMode.Bid;
                                    break;
                                case "ask":
                                    OutputCap.Peg = PricePegMode.Ask;
                                    break;
                                case "mid":
                                    OutputCap.Peg = PricePegMode.Mid;
                                    break;
                                case "price":
                                    OutputCap.Peg = PricePegMode.Last;
                                    break;
                            }

                            if (parts3[2] != "0")
                            {
                                OutputCap.OffsetPeg = OutputCap.Peg;
                                OutputCap.Peg = PricePegMode.Offset;
                                OutputCap.PegOffsetAmount = Convert.ToDouble(AdjustPrice(Convert.ToDecimal(parts3[2]), 0, Convert.ToDecimal(PlacingOrderTickSize)));
                            }
                        }

                        // Each child capsule is added to the list only after its prices and peg
                        // are set.
                        lock (VTR.TradeCapsuleList)
                            VTR.TradeCapsuleList.Add(OutputCap);

                    }
                }

                // Only the main capsule is returned; the child capsules are reachable only through
                // the shared list.
                return PostCap;
            }
            finally {
                // The check runs under the list lock on every exit path, whether the method
                // returns normally, returns early or throws.
                lock (VTR.TradeCapsuleList) CheckForExactlyOne();
            }
        }
    }
}
