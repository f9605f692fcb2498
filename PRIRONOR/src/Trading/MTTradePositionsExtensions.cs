/*
 * Works out per-symbol intraday trading figures for an account's positions: pending orders, bought
 * and sold quantity, the quantity held at session start, realized PL by average cost, FIFO or
 * LIFO, the open cost basis (CalcDayPaid) and unrealized gain from quotes. UpdateCalcFields finds
 * the session start, filters and groups the transactions by symbol, applies each group to its
 * stored position through CallLocked, and runs CalcPL on it. Afterwards it drops positions left
 * with nothing, adds virtual positions for symbols that had activity but no position, and raises
 * change events. The three PL methods share one pattern: seed a lot with the day-start quantity at
 * the previous close, walk the fills in time order, and write their results in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRONOR;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using PRIRONOR.Threaded;

namespace PRIRONOR.Trading
{
    public static class MTTradePositionsExtensions
    {
        /// <summary>
        /// Detailed step-by-step PL traces are written only when this flag is true and
        /// MTLogging.Level(10) also holds.
        /// </summary>
        public static bool LogPLCalculations = false;

        /// <summary>
        /// When symbol is given, both the transactions and the stored positions are narrowed to
        /// that one symbol, so other positions keep their earlier calc values; a null positions
        /// collection does nothing.
        /// </summary>
        public static void UpdateCalcFields(this MTTradePositions positions, MTTradeTransactions trans, string QuoteSourceID, MTSymbol symbol = null, PLMethod calcMethod = PLMethod.FIFO)
        {
            if (positions == null)
                return;

            List<MTTradeTransaction> transItems = null;
            if (trans != null && trans.Items.Count > 0)
            {
                // The items are copied to a list before filtering, so the later grouping and the
                // use of transItems[0] work on a snapshot of the collection.
                transItems = trans.Items.ToList();
                if (transItems != null && symbol != null)
                    transItems = transItems.FindAll(X => X.Symbol == symbol.Symbol);    // (Req10326) Only want transactions for specific symbol passed in.
            }

            List<PosCalcRec> groupTotals = null;

            DateTime UTCAsServer = DateTime.UtcNow;
            // Session start is today's UTC midnight plus UTCMidnightOffset milliseconds; for
            // example an offset of 79,200,000 (22 hours) gives 22:00 UTC.
            UTCAsServer = UTCAsServer.Date;	// Force to Midnight
            DateTime minTransTime = UTCAsServer.AddMilliseconds(positions.UTCMidnightOffset);	// Force today to Session Open time (Midnight plus calcPositionOffset)

            // With a 22:00 start and the clock at 10:00 UTC, the computed start is still in the
            // future, so it steps back one day to 22:00 yesterday.
            while (minTransTime > DateTime.UtcNow)
                minTransTime = minTransTime.AddDays(-1);

            // A session start that lands on a weekend is moved back to Friday, so on Monday at
            // 10:00 with a 22:00 offset the start goes from Sunday 22:00 to Friday 22:00 and the
            // weekend's transactions still count.
            switch (minTransTime.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    minTransTime = minTransTime.AddDays(-2);
                    break;

                case DayOfWeek.Saturday:
                    minTransTime = minTransTime.AddDays(-1);
                    break;
            }

            if (transItems != null && transItems.Count > 0)
            {
                // Keeps transactions filled or ordered after the session start, plus any whose
                // status has an AllOpen bit, even if older. Orders them by fill time, or order
                // time when unfilled, and groups them by symbol. Bought and sold totals re-check
                // the time, so an old order that is still open adds to the pending figures but not
                // to the day's fills. The group itself is kept in Transactions so that CalcPL can
                // walk it later.
                groupTotals = transItems.AsParallel().Where(item => (item.FilledDT > minTransTime || item.OrderDT > minTransTime) || ((item.StatusID & OrderStatus.AllOpen) != 0)).OrderBy(item => item.FilledDT == DateTime.MinValue ? item.OrderDT : item.FilledDT).GroupBy(item => item.Symbol).Select(g => new PosCalcRec
                {
                    Symbol = g.Key,
                    Transactions = g,
                    PendingOrders = g.Count(row => calcCGO(row) != 0),
                    PendingQTY = g.Sum(row => calcCGO(row)),
                    BoughtQTY = g.Sum(row => (row.IsBuy && (row.FilledDT > minTransTime || row.OrderDT > minTransTime)) ? row.FilledQTY : 0),
                    SoldQTY = g.Sum(row => (row.IsSell && (row.FilledDT > minTransTime || row.OrderDT > minTransTime)) ? row.FilledQTY : 0)
                }).ToList();
            }

            // changed means positions were added or removed, and calcChanged means only calc
            // fields moved; this split decides which events are raised at the end.
            bool changed = false;
            bool calcChanged = false;
            TList<MTTradePosition> changedItems = new TList<MTTradePosition>();

            List<MTTradePosition> posItems = null;
            // Reading, updating and removing the positions all happen inside the single callback
            // passed to CallLocked, and virtual positions are added only after it returns.
            positions.CallLocked(() =>
            {
                posItems = positions.GetItems();
                if (posItems != null && posItems.Count > 0)
                {
                    if (symbol != null)
                        posItems = posItems.FindAll(X => X.Symbol == symbol.Symbol);

                    // Positions are processed concurrently; each one writes its own fields, and
                    // all of them share calcChanged, changedItems and the Used flags on
                    // groupTotals.
                    Parallel.ForEach(posItems, item =>
                    {
                        // The hash is taken before any calc field is written, so comparing it
                        // after CalcPL shows whether anything visible changed.
                        int oldHashCode = item.GetComputedSameAsHash();
                        // The base time moves to the current session start while the position
                        // holds quantity or has never been set; a flat position keeps its older
                        // base time, and FIFO and LIFO only take fills after it.
                        if (item.QTY != 0 || item.CalcDayBaseTimeTicks == 0)
                            item.CalcDayBaseTimeTicks = minTransTime.Ticks;
                        item.CalcCurrentQTY = item.QTY;
                        item.CalcDayStartQTY = item.QTY;
                        var matched = groupTotals?.FirstOrDefault(X => X.Symbol == item.Symbol);
                        if (matched != null)
                        {
                            matched.Used = true;
                            item.CalcPendingOrders = matched.PendingOrders;
                            // Pending quantity from calcCGO is positive for buys. Position
                            // quantities are signed, so a sign opposite to the position means the
                            // order reduces it.
                            item.CalcPendingQTY = matched.PendingQTY;
                            // Example: long 100 with a pending sell of 40 gives CalcPendingQTY -40
                            // and CalcCurrentQTY 60. A pending buy on that long leaves it at 100,
                            // and short -100 with a pending buy of 30 gives -70.
                            if (item.QTY != 0)
                            {
                                // Take pending orders into account in the current QTY
                                if ((item.IsShort && item.CalcPendingQTY > 0) || (!item.IsShort && item.CalcPendingQTY < 0))
                                    item.CalcCurrentQTY += item.CalcPendingQTY;
                            }
                            item.CalcBoughtQTY = matched.BoughtQTY;
                            item.CalcSoldQTY = matched.SoldQTY;
                            // Backs out today's fills to recover the opening quantity: QTY 150,
                            // bought 100 and sold 20 gives 150 + 20 - 100 = 70.
                            item.CalcDayStartQTY += matched.SoldQTY - matched.BoughtQTY;
                        }
                        else
                        {
                            // No group means no activity this session, so all day figures are
                            // reset and the day-start quantity is just the stored QTY.
                            item.CalcPendingOrders = 0;
                            item.CalcDayStartQTY = item.QTY;
                            item.CalcPendingQTY = 0;
                            item.CalcBoughtQTY = 0;
                            item.CalcSoldQTY = 0;
                        }

                        // CalcPL returns false when a nonzero day-start quantity has no quote
                        // data, so CalcCompleted marks positions whose PL could not be priced.
                        item.CalcCompleted = CalcPL(item, matched == null ? null : matched.Transactions, calcMethod, QuoteSourceID);

                        // Only signal a change if calcs changed
                        if (oldHashCode != item.GetComputedSameAsHash())
                        {
                            calcChanged = true;
                            changedItems.Add(item);
                        }
                    });

                    // A position is removed only when all five figures are zero; the test uses
                    // CalcDayStartQTY, not QTY, so a position opened today (start 0, bought 100)
                    // stays.
                    for (var i = posItems.Count-1; i >= 0; i--)
                    {
                        var item = posItems[i];

                        if (item.CalcDayStartQTY == 0 && item.CalcBoughtQTY == 0 && item.CalcSoldQTY == 0 && item.CalcPendingOrders == 0 && item.RealizedGAIN == 0)
                        {
                            // The item is listed as changed before RemoveItem runs, but changed is
                            // set only when the removal succeeds.
                            changedItems.Add(item);
                            if (positions.RemoveItem((item as MTTradePosition).PositionID))
                                changed = true;
                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("MTTradePositionsExtensions.UpdateCalcFields for Account={0} REMOVED POS - empty QTYs: {1}", positions.AccountKey, item));
                        }
                    }
                }
                if (MTLogging.Level(10) && positions.Items.Count > 0)
                    Trace.WriteLine(string.Format("MTTradePositions.UpdateCalcFields for Account={0}, posItems.Count={1}, transItems.Count={2}, symbol={3}, calcMethod={4}",
                                                                positions.AccountKey, posItems?.Count, transItems?.Count, 
                                                                symbol, calcMethod));
            });

            //  Lets now add fake positions for pending orders WITHOUT a position.
            if (groupTotals != null && groupTotals.Count > 0)
            {
                // Groups not claimed by any stored position during the parallel pass, yet having
                // fills or pending orders, become virtual positions so that today's activity still
                // shows.
                foreach (var item in groupTotals)
                {
                    if (!item.Used && (item.BoughtQTY != 0 || item.SoldQTY != 0 || item.PendingOrders != 0) && !string.IsNullOrWhiteSpace(item.Symbol))
                    {
                        var contract = new MTSymbolContract(item.Symbol);

                        // Site and account come from the first transaction; transItems cannot be
                        // empty here because groupTotals is only built from a non-empty list.
                        MTTradePosition withoutPos = new MTTradePosition(transItems[0].SiteID, transItems[0].AccountID);
                        withoutPos.IsVirtual = true;
                        withoutPos.Symbol = item.Symbol;
                        withoutPos.GeneratePositionID();
                        withoutPos.CalcDayBaseTimeTicks = minTransTime.Ticks;
                        // The contract parsed from the symbol string supplies the CostMultiplier
                        // that every PL term in CalcPL multiplies by.
                        withoutPos.SymbolType = contract.SymbolType;
                        withoutPos.CostMultiplier = contract.CostMultiplier;
                        withoutPos.CalcPendingOrders = item.PendingOrders;
                        withoutPos.CalcPendingQTY = item.PendingQTY;
                        withoutPos.CalcBoughtQTY = item.BoughtQTY;
                        withoutPos.CalcSoldQTY = item.SoldQTY;
                        // With no stored position QTY is taken as zero, so the opening quantity is
                        // minus the net bought: buying 50 today with no position means the account
                        // opened short 50 (start -50).
                        withoutPos.CalcDayStartQTY = item.SoldQTY - item.BoughtQTY;
                        withoutPos.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                        // The result is not stored on virtual positions, so CalcCompleted is left
                        // unset for them.
                        CalcPL(withoutPos, item.Transactions, calcMethod, QuoteSourceID);

                        // Only a successful add is recorded as a change and logged.
                        if (positions.AddItem(withoutPos, true, true))
                        {
                            changedItems.Add(withoutPos);
                            changed = true;
                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("MTTradePositionsExtensions.UpdateCalcFields for Account={0} ADDED ZERO QTY POS: {1}", positions.AccountKey, withoutPos));
                        }
                    }
                }
            }

            // Adds or removals raise both the detailed and the general event; calc-only changes
            // raise just the detailed one.
            if(changed)
            {
                // Some items were removed, or others added, so treat this a bigger change, to reset cached lists, etc...
                positions.OnItemsChangedDetailed(changedItems);
                positions.OnItemsChanged();
            }
            else if(calcChanged)
            {
                positions.OnItemsChangedDetailed(changedItems);
            }
        }

        /// <summary>
        /// Per-symbol totals for one group of transactions; Used is set when a stored position
        /// claims the record, which keeps it from also becoming a virtual position.
        /// </summary>
        class PosCalcRec
        {
            public string Symbol;
            public int PendingOrders = 0;
            public double PendingQTY = 0;
            public double BoughtQTY = 0;
            public double SoldQTY = 0;
            public bool Used = false;
            public IGrouping<string, MTTradeTransaction> Transactions = null;
        }

        /// <summary>
        /// Sets CalcUnrealizedPL from the gap between the chosen quote and CalcDayPaid. Without
        /// quote data or with a zero CalcDayPaid, the field keeps its previous value instead of
        /// being reset.
        /// </summary>
        public static void UpdateUnrealizedPL(this MTTradePosition pos, SymbolData symData)
        {
            double calcPL = 0;

            if (symData != null && pos.CalcDayPaid != 0)
            {
                double valPrice = 0;

                // LONGSHORT prices a short at the ask and a long at the bid. BIDASKAVG needs both
                // sides, otherwise it falls through to Last.
                switch (MTSettings.PortValueBasis)
                {
                    case PortValueBasisEnum.BID:
                        valPrice = symData.Bid;
                        break;
                    case PortValueBasisEnum.ASK:
                        valPrice = symData.Ask;
                        break;
                    case PortValueBasisEnum.LONGSHORT:
                        if (pos.IsShort)
                            valPrice = symData.Ask;
                        else
                            valPrice = symData.Bid;
                        break;
                    case PortValueBasisEnum.BIDASKAVG:
                        if (symData.Ask != 0 && symData.Bid != 0)
                            valPrice = (symData.Ask + symData.Bid) / 2;
                        break;
                }
                if (valPrice == 0)
                    valPrice = symData.Last;

                // Example: QTY 100, price 10.50, CalcDayPaid 10.00 and multiplier 1 gives 50; the
                // signed QTY makes the same move -50 for a short of 100.
                calcPL = ((double)pos.QTY) * (valPrice - pos.CalcDayPaid) * pos.CostMultiplier;
                pos.CalcUnrealizedPL = calcPL;
            }
        }

        /// <summary>
        /// Returns market value less cost. It is 0 with no quote data, on a flat position, or when
        /// the chosen price and Last are both zero, because the cost is subtracted only from a
        /// nonzero value.
        /// </summary>
        public static double GetGainUnrealized(this MTTradePosition pos, SymbolData symData)
        {
            if (symData == null || pos.QTY == 0)
                return 0;

            double symPrice = 0;
            // Price selection repeats UpdateUnrealizedPL: basis from MTSettings.PortValueBasis,
            // with a fallback to Last when the result is zero.
            switch (MTSettings.PortValueBasis)
            {
                case PortValueBasisEnum.BID:
                    symPrice = symData.Bid;
                    break;
                case PortValueBasisEnum.ASK:
                    symPrice = symData.Ask;
                    break;
                case PortValueBasisEnum.LONGSHORT:
                    if (pos.IsShort)
                        symPrice = symData.Ask;
                    else
                        symPrice = symData.Bid;
                    break;
                case PortValueBasisEnum.BIDASKAVG:
                    if (symData.Ask != 0 && symData.Bid != 0)
                        symPrice = (symData.Ask + symData.Bid) / 2;
                    break;
            }
            if (symPrice == 0)
                symPrice = symData.Last;

            // Uses CostMultiplier from Position, because this value is saved in the database.
            double p = symPrice * pos.QTY * pos.CostMultiplier;
            if (p != 0)
            {
                // The quote data is handed to GetCost as an ICostMult.
                ICostMult costMult = symData;
                p -= pos.GetCost(costMult);
            }

            return p;
        }

        /// <summary>
        /// Dispatches to the chosen method; an unknown method returns false and leaves the calc
        /// fields untouched, while every known method writes them in its finally block.
        /// </summary>
        public static bool CalcPL(this MTTradePosition pos, IGrouping<string, MTTradeTransaction> transGroup, PLMethod method, string QuoteSourceID)
        {
            bool done = false;

            switch (method)
            {
                case PLMethod.AverageCostBasis:
                    done = pos.CalcPL_Average(transGroup, QuoteSourceID);
                    break;
                case PLMethod.FIFO:
                    done = pos.CalcPL_FIFO(transGroup, QuoteSourceID);
                    break;
                case PLMethod.LIFO:
                    done = pos.CalcPL_LIFO(transGroup, QuoteSourceID);
                    break;
                default:
                    return false;
            }

            // A false result for a blank symbol is reported as done.
            if (!done && string.IsNullOrWhiteSpace(pos.Symbol))
                done = true;

            return done;
        }

        /// <summary>
        /// Average-cost realized PL: one running quantity and average price, seeded with the
        /// day-start quantity at the previous close. It walks each transaction's FilledQTY and
        /// FilledPrice in group order and uses no individual fills.
        /// </summary>
        static bool CalcPL_Average(this MTTradePosition pos, IGrouping<string, MTTradeTransaction> transGroup, string QuoteSourceID)
        {
            double fillPL = 0;
            double fillQTY = 0;
            double closedQTY = 0;
            double basePrice = 0;

            bool LogDetails = MTLogging.Level(10) && LogPLCalculations;

            StringBuilder sb = null;

            try
            {
                // Early returns still run the finally block, so a blank symbol leaves realized PL
                // 0 and CalcDayPaid 0.
                if (string.IsNullOrWhiteSpace(pos.Symbol))
                    return true;
                
                var baseQTY = pos.CalcDayStartQTY;
                if (baseQTY != 0)
                {
                    // Uses QuoteSourceID so that the user's paper trading selection is respected
                    var symData = pos.GetSymbolData(QuoteSourceID);
                    // Without quote data the method reports failure, and the finally block then
                    // writes 0 for realized PL and CalcDayPaid.
                    if (symData == null)
                        return false;

                    basePrice = symData.PrevClose;   
                }
                if (LogDetails)
                {
                    sb = new StringBuilder();
                    sb.AppendLine(string.Format("CalcPL_Average: pos.CalcDayStartQTY={0} basePrice={1} : Pos={2}", pos.CalcDayStartQTY, basePrice, pos.ToString()));
                }

                // With no fills this session, realized PL is 0 and CalcDayPaid is the previous
                // close for a held position, or 0 for a flat one.
                if (transGroup == null || transGroup.Count() == 0 || (pos.CalcBoughtQTY == 0 && pos.CalcSoldQTY == 0))
                    return true;

                // clone collection to new list so we don't mod list while being enumerated
                var calcTransItems = transGroup.ToList();

                fillQTY = 0;
                double fillPrice = 0;

                var j = 0;
                // fillQTY holds the unprocessed remainder of transaction j and is reloaded only at
                // zero, so after a direction change the remainder is reprocessed against a flat
                // base without advancing j.
                while (j < calcTransItems.Count)
                {
                    var calcTrans = calcTransItems[j];

                    if (fillQTY == 0)
                    {
                        fillQTY = calcTrans.FilledQTY;
                        fillPrice = calcTrans.FilledPrice;
                        if (calcTrans.IsSell)
                            fillQTY *= -1;
                    }
                    if (LogDetails)
                        sb.AppendLine(string.Format("Trans#{0}: fillQTY={1} fillPrice={2} : Trans={3}", j, fillQTY, fillPrice, calcTrans));

                    // Unfilled transactions, such as open orders kept in the group, have a zero
                    // quantity and are skipped.
                    if (fillQTY == 0)
                    {
                        j++;
                        continue;
                    }

                    // A flat base takes its price from the incoming fill, so the remainder after a
                    // reversal opens at that fill's price.
                    if (basePrice == 0 || baseQTY == 0)
                        basePrice = fillPrice;

                    // A fill that crosses zero realizes the whole base. Example: base 100 at 10,
                    // sell 150 at 12 gives PL += 100 × 2 = 200, closed 100, remainder -50. The
                    // next pass opens a short of 50 at 12.
                    if (baseQTY > 0 && baseQTY + fillQTY < 0 || baseQTY < 0 && baseQTY + fillQTY > 0)
                    {
                        if (LogDetails)
                            sb.AppendLine(string.Format("\tRPL Change 111 from {0} to {1} baseQTY={2} basePrice={3}", fillPL, fillPL + (baseQTY * (fillPrice - basePrice) * pos.CostMultiplier), baseQTY, basePrice));

                        fillPL += (baseQTY * (fillPrice - basePrice) * pos.CostMultiplier);

                        closedQTY += Math.Abs(baseQTY);
                        fillQTY += baseQTY;
                        baseQTY = 0;
                        if (LogDetails)
                        {
                            sb.AppendFormat("Changing Direction. RPL={0} FillQTY={1}", fillPL, fillQTY);
                            sb.AppendLine();
                        }
                        continue;
                    }

                    // A partial or exact close realizes only the fill: base 100 at 10, sell 40 at
                    // 12 gives PL -= -40 × 2, which is +80, and leaves base 60 at 10. Selling
                    // exactly 100 lands here too, because the sum is zero rather than negative.
                    if (Math.Abs(baseQTY + fillQTY) < Math.Abs(baseQTY))
                    {
                        baseQTY += fillQTY;

                        if (LogDetails)
                            sb.AppendLine(string.Format("\tRPL Change 222 from {0} to {1} baseQTY={2} basePrice={3}", fillPL, fillPL - (fillQTY * (fillPrice - basePrice) * pos.CostMultiplier), baseQTY, basePrice));

                        fillPL -= (fillQTY * (fillPrice - basePrice) * pos.CostMultiplier);
                        closedQTY += Math.Abs(fillQTY);

                        fillQTY = 0;
                        if (LogDetails)
                        {
                            sb.AppendFormat("Decreasing Position. RPL={0} baseQTY={1}", fillPL, baseQTY);
                            sb.AppendLine();
                        }
                        j++;
                        continue;
                    }

                    // Adding in the same direction reprices the base as a weighted average of
                    // absolute notionals: 100 at 10 plus 50 at 13 gives (1000 + 650) / 150 = 11.
                    basePrice = (Math.Abs(basePrice * baseQTY) + Math.Abs(calcTrans.FilledPrice * fillQTY)) / Math.Abs(baseQTY + fillQTY);
                    baseQTY += fillQTY;
                    if (LogDetails)
                    {
                        sb.AppendFormat("Increasing Position. basePrice={0} baseQTY={1}", basePrice, baseQTY);
                        sb.AppendLine();
                    }
                    fillQTY = 0;
                    j++;
                }
            }
            finally
            {
                // CalcDayPaid takes the last running average, even when the position ended flat;
                // per-share PL is 0 when nothing was closed.
                pos.CalcRealizedPL = fillPL;
                pos.CalcRealizedPLPerShare = closedQTY == 0 ? 0 : fillPL / closedQTY;
                pos.CalcDayPaid = basePrice;

                if (LogDetails && sb != null)
                {
                    sb.AppendLine(string.Format("Final RealizedPL for {0} = {1}", pos.Symbol, fillPL));
                    sb.AppendLine();
                    Trace.WriteLine(sb.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// FIFO realized PL: fills become signed lots (sells negative), and each closing fill is
        /// matched against the oldest open lot first.
        /// </summary>
        static bool CalcPL_FIFO(this MTTradePosition pos, IGrouping<string, MTTradeTransaction> transGroup, string QuoteSourceID)
        {
            double fillPL = 0;
            double fillQTY = 0;
            double basePrice = 0;
            bool LogDetails = MTLogging.Level(10) && LogPLCalculations;

            StringBuilder sb = null;

            try
            {
                if (string.IsNullOrWhiteSpace(pos.Symbol))
                    return true;

                List<CalcLot> lots = new List<CalcLot>();

                var baseQTY = pos.CalcDayStartQTY;
                if (baseQTY != 0)
                {
                    // Uses QuoteSourceID so that the user's paper trading selection is respected
                    var symData = pos.GetSymbolData(QuoteSourceID);
                    if (symData == null)
                        return false;

                    basePrice = symData.PrevClose;
                    // The opening lot is stamped with CalcDayBaseTimeTicks, so after sorting it
                    // comes before every fill, since those must be strictly later.
                    lots.Add(new CalcLot { FillDTTicks = pos.CalcDayBaseTimeTicks, Price = basePrice, QTY = baseQTY });
                }
                if (LogDetails)
                {
                    sb = new StringBuilder();
                    sb.AppendLine(string.Format("CalcPL_FIFO: pos.CalcDayStartQTY={0} basePrice={1} : Pos={2}", pos.CalcDayStartQTY, basePrice, pos.ToString()));
                }
                if (transGroup == null || transGroup.Count() == 0 || (pos.CalcBoughtQTY == 0 && pos.CalcSoldQTY == 0))
                    return true;

                foreach (var calcTrans in transGroup)
                {
                    if (calcTrans.Fills == null || calcTrans.Fills.Count == 0)
                        continue;

                    var mult = calcTrans.IsSell ? -1 : 1;
                    foreach (var fill in calcTrans.Fills)
                    {
                        DateTime dt = fill.FillDT;
                        // A fill without its own time uses the transaction's last time.
                        if (dt == DateTime.MinValue)
                            dt = calcTrans.LastTransactionDT;

                        // Only fills after the base time become lots; the opening lot already
                        // stands for the quantity held before it.
                        if (dt.Ticks > pos.CalcDayBaseTimeTicks)
                            lots.Add(new CalcLot { FillDTTicks = dt.Ticks, QTY = fill.QTY * mult, Price = fill.Price });
                    }
                }

                // After sorting, curLot is the oldest open lot and queue holds the newer lots
                // waiting behind it in arrival order.
                lots = lots.OrderBy(X => X.FillDTTicks).ToList();

                BufferQueue<CalcLot> queue = new BufferQueue<CalcLot>(lots.Count, true);
                CalcLot curLot = null;
                var i = 0;
                while (i < lots.Count)
                {
                    var fill = lots[i];

                    if (fill.QTY == 0)
                    {
                        i++;
                        continue;
                    }
                    if (curLot == null)
                    {
                        curLot = fill;
                        i++;
                        continue;
                    }

                    if (LogDetails)
                    {
                        sb.AppendFormat("Fill:{0} Starting RPL={1}", fill, fillPL);
                        sb.AppendLine();
                    }

                    // Example: lots +100 at 10, +50 at 11, -120 at 12. The +50 is queued. The sell
                    // crosses the first lot: PL += 100 × 2 = 200, leaving -20 to retry against 50
                    // at 11, which gives PL += 20 × 1, so 220. That leaves 30 at 11.
                    if (curLot.QTY > 0 && curLot.QTY + fill.QTY < 0 || curLot.QTY < 0 && curLot.QTY + fill.QTY > 0)
                    {
                        fillPL += curLot.QTY * (fill.Price - curLot.Price) * pos.CostMultiplier;
                        fillQTY += Math.Abs(curLot.QTY);
                        fill.QTY += curLot.QTY; // preserves sign of fill for later remains calc

                        // The same fill is retried against the next oldest lot, because i is not
                        // advanced; if no lot remains, the remainder becomes the new current lot
                        // on the next pass.
                        curLot = queue.DequeueOne();
                        if (LogDetails)
                        {
                            sb.AppendFormat("Changing Direction. RPL={0} FillQTY={1}", fillPL, fill.QTY);
                            sb.AppendLine();
                        }
                        continue;
                    }

                    // A fill that shrinks or exactly closes the current lot realizes PL on the
                    // fill's own quantity, then moves to the next queued lot once the current one
                    // reaches zero.
                    if (Math.Abs(curLot.QTY + fill.QTY) < Math.Abs(curLot.QTY))
                    {
                        curLot.QTY += fill.QTY;
                        fillPL -= fill.QTY * (fill.Price - curLot.Price) * pos.CostMultiplier;
                        fillQTY += Math.Abs(fill.QTY);
                        i++; // next fill
                        if (curLot.QTY == 0)
                            curLot = queue.DequeueOne();

                        if (LogDetails)
                        {
                            sb.AppendFormat("Decreasing Position. RPL={0} ", fillPL);
                            sb.AppendLine();
                        }
                        continue;
                    }

                    // A fill in the same direction as the current lot waits at the back of the
                    // queue, behind the older lots.
                    queue.Enqueue(fill); // not enough for lot so we store for now
                    i++;
                }

                // The cost basis is the quantity-weighted price of every lot still open, and
                // CostMultiplier cancels out in the division. When nothing is left open, basePrice
                // keeps the previous close, or 0.
                double netQTY = 0;
                double netBasePrice = 0;
                if (curLot != null)
                {
                    netQTY = curLot.QTY;
                    netBasePrice = curLot.QTY * curLot.Price * pos.CostMultiplier;
                }
                while (queue.Count > 0)
                {
                    curLot = queue.DequeueOne();
                    netQTY += curLot.QTY;
                    netBasePrice += (curLot.QTY * curLot.Price * pos.CostMultiplier);
                }

                if (netQTY != 0)
                    basePrice = netBasePrice / netQTY / pos.CostMultiplier;
            }
            finally
            {
                pos.CalcRealizedPL = fillPL;
                pos.CalcRealizedPLPerShare = fillQTY == 0 ? 0 : fillPL / fillQTY;
                pos.CalcDayPaid = basePrice;

                if(LogDetails && sb != null)
                {
                    sb.Append(string.Format("Final RealizedPL={0}", fillPL));
                    Trace.WriteLine(sb.ToString());
                }
            }
            return true;
        }

        class CalcLot
        {
            public long FillDTTicks = 0;
            public double QTY = 0;
            public double Price = 0;

            public override string ToString()
            {
                return string.Format("QTY={0} Price={1}", QTY, Price);
            }
        }

        /// <summary>
        /// LIFO realized PL: same lot building and matching as FIFO, but a closing fill is matched
        /// against the newest open lot first.
        /// </summary>
        static bool CalcPL_LIFO(this MTTradePosition pos, IGrouping<string, MTTradeTransaction> transGroup, string QuoteSourceID)
        {
            double fillPL = 0;
            double fillQTY = 0;
            double basePrice = 0;
            bool LogDetails = MTLogging.Level(10) && LogPLCalculations;

            StringBuilder sb = null;

            try
            {
                if (string.IsNullOrWhiteSpace(pos.Symbol))
                    return true;

                List<CalcLot> lots = new List<CalcLot>();

                var baseQTY = pos.CalcDayStartQTY;
                if (baseQTY != 0)
                {
                    // Uses QuoteSourceID so that the user's paper trading selection is respected
                    var symData = pos.GetSymbolData(QuoteSourceID);
                    if (symData == null)
                        return false;

                    basePrice = symData.PrevClose;
                    lots.Add(new CalcLot { FillDTTicks = pos.CalcDayBaseTimeTicks, Price = basePrice, QTY = baseQTY });
                }
                if (LogDetails)
                {
                    sb = new StringBuilder();
                    sb.AppendLine(string.Format("CalcPL_LIFO: pos.CalcDayStartQTY={0} basePrice={1} : Pos={2}", pos.CalcDayStartQTY, basePrice, pos.ToString()));
                }

                if (transGroup == null || transGroup.Count() == 0 || (pos.CalcBoughtQTY == 0 && pos.CalcSoldQTY == 0))
                    return true;

                foreach (var calcTrans in transGroup)
                {
                    if (calcTrans.Fills == null || calcTrans.Fills.Count == 0)
                        continue;

                    var mult = calcTrans.IsSell ? -1 : 1;
                    foreach (var fill in calcTrans.Fills)
                    {
                        DateTime dt = fill.FillDT;
                        if (dt == DateTime.MinValue)
                            dt = calcTrans.LastTransactionDT;

                        if (dt.Ticks > pos.CalcDayBaseTimeTicks)
                            lots.Add(new CalcLot { FillDTTicks = dt.Ticks, QTY = fill.QTY * mult, Price = fill.Price });
                    }
                }

                // The lots are sorted by time as in FIFO, so the opening lot is matched last
                // unless nothing newer is left open.
                lots = lots.OrderBy(X => X.FillDTTicks).ToList();

                Stack<CalcLot> stack = new Stack<CalcLot>(lots.Count);
                CalcLot curLot = null;
                var i = 0;
                while (i < lots.Count)
                {
                    var fill = lots[i];

                    if (fill.QTY == 0)
                    {
                        i++;
                        continue;
                    }
                    if (curLot == null)
                    {
                        curLot = fill;
                        i++;
                        continue;
                    }

                    if (LogDetails)
                    {
                        sb.AppendFormat("Fill:{0} Starting RPL={1}", fill, fillPL);
                        sb.AppendLine();
                    }

                    // Example: lots +100 at 10, +50 at 11, -120 at 12. The sell closes 50 at 11
                    // first (PL 50), then takes 70 from 100 at 10 (PL 140), for 190. This compares
                    // with 220 under FIFO, and 30 remain at 10.
                    if (curLot.QTY > 0 && curLot.QTY + fill.QTY < 0 || curLot.QTY < 0 && curLot.QTY + fill.QTY > 0)
                    {
                        fillPL += curLot.QTY * (fill.Price - curLot.Price) * pos.CostMultiplier;
                        fillQTY += Math.Abs(curLot.QTY);
                        fill.QTY += curLot.QTY; // preserves sign of fill for later remains calc

                        // With the stack empty curLot becomes null, and the unmatched remainder of
                        // the fill becomes the current lot on the next pass.
                        curLot = stack.Count == 0 ? null : stack.Pop();
                        if (LogDetails)
                        {
                            sb.AppendFormat("Changing Direction. RPL={0} FillQTY={1}", fillPL, fill.QTY);
                            sb.AppendLine();
                        }
                        continue;
                    }

                    if (Math.Abs(curLot.QTY + fill.QTY) < Math.Abs(curLot.QTY))
                    {
                        curLot.QTY += fill.QTY;
                        fillPL -= fill.QTY * (fill.Price - curLot.Price) * pos.CostMultiplier;
                        fillQTY += Math.Abs(fill.QTY);
                        i++; // next fill
                        if (curLot.QTY == 0)
                            curLot = stack.Count == 0 ? null : stack.Pop();

                        if (LogDetails)
                        {
                            sb.AppendFormat("Decreasing Position. RPL={0} ", fillPL);
                            sb.AppendLine();
                        }
                        continue;
                    }

                    // Unlike FIFO, the current lot is saved and the new fill becomes current,
                    // which is what makes the newest lot close first.
                    stack.Push(curLot);   // not enough for lot so we store for now
                    curLot = fill;
                    i++;
                }

                // The remaining open lots give the quantity-weighted basis, as in FIFO; with
                // nothing open, basePrice stays at the previous close or 0.
                double netQTY = 0;
                double netBasePrice = 0;
                if (curLot != null)
                {
                    netQTY = curLot.QTY;
                    netBasePrice = curLot.QTY * curLot.Price * pos.CostMultiplier;
                }
                while (stack.Count > 0)
                {
                    curLot = stack.Pop();
                    netQTY += curLot.QTY;
                    netBasePrice += (curLot.QTY * curLot.Price * pos.CostMultiplier);
                }

                if (netQTY != 0)
                    basePrice = netBasePrice / netQTY / pos.CostMultiplier;
            }
            finally
            {
                pos.CalcRealizedPL = fillPL;
                pos.CalcRealizedPLPerShare = fillQTY == 0 ? 0 : fillPL / fillQTY;
                pos.CalcDayPaid = basePrice;

                if(LogDetails && sb != null)
                {
                    sb.Append(string.Format("Final RealizedPL={0}", fillPL));
                    Trace.WriteLine(sb.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up level-1 data from the streamer for QuoteSourceID, or the position's SiteID when
        /// that is null. It falls back to SData.Current's symbol lookup and may still return null,
        /// which callers treat as missing quotes.
        /// </summary>
        public static SymbolData GetSymbolData(this MTTradePosition pos, string QuoteSourceID = null)
        {
            SymbolData symData = null;
            var strmr = Program.CurrentApp.StreamSys.GetStreamer(QuoteSourceID ?? pos.SiteID, null, null, false, "MTTradePositionsExtensions.GetSymbolData", true);
            if (strmr != null)
                symData = strmr.GetSymbolDataForL1(pos.Symbol, false, false);
            if(symData == null)
                symData = SData.Current.FindSymbolItem(pos.Symbol, true);
            return symData;
        }

        /// <summary>
        /// Returns the signed unfilled quantity of an open order: an open sell with 30 remaining
        /// gives -30. Closed orders, and children whose parent order is still open, give 0.
        /// </summary>
        internal static double calcCGO(MTTradeTransaction calcTrans)
        {
            if (MTTradeUtil.StatusIsOpen(calcTrans.StatusID))
            {
                // Checks the order status, which is where the RemainingQTY update from the broker streamer lands,
                // and the parent order's status for combo symbols.
                if (calcTrans.ParentOrder == null || !MTTradeUtil.StatusIsOpen(calcTrans.ParentOrder.StatusID))
                    return (calcTrans.IsSell ? -1 : 1) * calcTrans.RemainingQTY;
                else 
                    return 0;
            }
            return 0;
        }
    }
}
