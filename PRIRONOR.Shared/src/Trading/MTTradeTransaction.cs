/*
 * Represents one order as a mutable record that is built from an Order leg or from vendor data,
 * merged with later snapshots and rendered as text. Fill figures such as quantity, average price,
 * value and time are computed from the Fills list rather than stored, and status and action flags
 * are tested with bitwise masks. Orders form a tree through ParentOrder and ChildTransactions, and
 * HasFills, IsOpen, SameAs, GetHash, UpdateRecIDs and GetAllChildTransactions recurse through it.
 * Update merges a fresh snapshot into an existing instance and reports whether anything changed,
 * while Copy and DeepClone produce new instances. RecID and InstanceID come from two static
 * counters shared by all instances.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Members marked JsonIgnore, including RecID, ChildTransactions, ParentOrder and Misc, are
    /// left out of JSON output, so the order tree and the extra values are not carried in JSON.
    /// </summary>
    [Serializable]
    public class MTTradeTransaction : IQuoteItem
    {
        #region update instance id
        /// <summary>
        /// Every instance, including those made by Copy, draws a fresh RecID and InstanceID from
        /// the static counters. The interlocked increment keeps the values distinct when instances
        /// are created on several threads at once.
        /// </summary>
        public MTTradeTransaction()
        {
            RecID = GetNewRecID();
            InstanceID = Interlocked.Increment(ref nextInstanceID);
        }

        /// <summary>
        /// Sets only the site and account, after the parameterless constructor has issued the IDs.
        /// </summary>
        public MTTradeTransaction(string siteID, string accountID)
            : this()
        {
            SiteID = siteID;
            AccountID = accountID;
        }
        #endregion

        /// <summary>
        /// Fills the order fields from the leg returned by order.GetLeg(-1). Decimal quantities and
        /// prices are cast to double, a null DisplaySize becomes 0, the status starts as None and
        /// OrderDT is stamped from the synced UTC clock. ClientOrderID is formatted with the
        /// invariant culture so the text does not depend on the machine's locale.
        /// </summary>
        public MTTradeTransaction(string siteID, string accountID, Order order) : this(siteID, accountID)
        {
            OrderID = order.OrderID;
            ClientOrderID = order.ClientOrderID.ToString(CultureInfo.InvariantCulture);
            var correctLeg = order.GetLeg(-1);
            Symbol = correctLeg.Symbol;
            Action = correctLeg.Action;
            OrderType = correctLeg.OrderType;
            QTY = (double)correctLeg.Quantity;
            LimitPrice = (double)correctLeg.LimitPrice;
            StopPrice = (double)correctLeg.StopPrice;
            StopBasis = correctLeg.StopPriceType;
            TIF = correctLeg.TIF;
            StatusID = OrderStatus.None;
            Routing = correctLeg.Routing;
            DisplaySize = (double)(correctLeg.DisplaySize ?? 0);
            SpInstructions = correctLeg.SpInstructions;
            OrderDT = MTUtil.UtcNowSynced;
        }

        //: provides a way to determine if multiple references are referring to the same transaction
        //  as RecID and OrderID now come and go from external vendors.
        //  See the UpdateRecIDs method to understand how RecIDs should be passed along.
        [XmlIgnore,JsonIgnore]
        public long InstanceID { get; private set; }

        //: can come and go and should be updated by elements that match based on more permanent qualities
        [JsonIgnore]
        public long RecID { get; set; }

        //: added to timestamp the last update of related elements for simple display updates
        [JsonIgnore]
        public long LastUpdatedTicks { get; set; }

        public string SiteID { get; set; }
        public string AccountID { get; set; }
        public string OrderID { get; set; }
        public string OrderRef { get; set; }
        /// <summary>
        /// Read-only and derived from ParentOrder, so it is null for a root order and changes with
        /// any reassignment of ParentOrder.
        /// </summary>
        [DefaultValue(null)]
        public string ParentOrderID
        {
            get { return ParentOrder == null ? null : ParentOrder.OrderID; }
        }
        public string ClientOrderID { get; set; }

        [DefaultValue(false)]
        public bool Cancelable { get; set; }
        [DefaultValue(false)]
        public bool Editable { get; set; }

        [JsonIgnore]
        public int GroupID { get; set; }
        [JsonIgnore]
        public int PosInGroup { get; set; }

        bool _isPendingConditional;
        [JsonIgnore]
        public bool IsPendingConditional
        {
            get { return _isPendingConditional; }
            set { _isPendingConditional = value; }
        }
        [DefaultValue(false)]
        [JsonIgnore]
        public bool IsConditional
        {
            get { return ConditionalType != OrderConditionalType.None; }
        }
        [DefaultValue(false)]
        [JsonIgnore]
        public bool IsComplexOption
        {
            get { return ComplexOptType != OrderComplexOptionType.None; }
        }

        OrderStatus _statusID;
        [DefaultValue(OrderStatus.None)]
        public OrderStatus StatusID
        {
            get { return _statusID; }
            set
            {
                if (_statusID != value)
                    _statusID = value;
            }
        }

        /// <summary>
        /// True when any AllComplete flag is set, or when an AllCanceled flag is set and FilledQTY
        /// is nonzero. A cancel after 50 of 100 units have filled therefore counts as complete, and
        /// a cancel with no fills does not.
        /// </summary>
        [JsonIgnore]
        public bool IsComplete { get => ((StatusID & (OrderStatus.AllComplete)) != 0) || ((StatusID & OrderStatus.AllCanceled) != 0 && FilledQTY != 0); }

        /// <summary>
        /// Backing field for OrderType, whose setter stores the value with no side effects.
        /// </summary>
        OrderType _ordertype;
       

        [XmlIgnore,JsonIgnore]
        public string StatusDisplay
        {
            // Example: a working order with 30 of 100 units filled shows its status text behind
            // the "Part. Fill:" prefix.
            get
            {
                //: overriding display for partial fills to make this clear as the API does not have
                //  a status for partially filled in a specific way
                if (IsPartialFill)
                    return string.Format("Part. Fill: {0}", _statusID.GetEnumString());
                else
                    return _statusID.GetEnumString();
            }
        }

        /// <summary>
        /// A Filled status returns false. Otherwise the summed fill quantity must lie strictly
        /// between 0 and QTY: 0 of 100 and 100 of 100 are both false, and 40 of 100 is true.
        /// </summary>
        public bool IsPartialFill
        {
            get
            {
                if (StatusID == OrderStatus.Filled)
                    return false;
                var qty = FilledQTY;
                return qty > 0 && qty < QTY;
            }
        }

        /// <summary>
        /// True for a Filled status or for any positive fill quantity, so it is also true for
        /// partial fills. Child transactions are not consulted.
        /// </summary>
        public bool IsFilled
        {
            get
            {
                if (StatusID == OrderStatus.Filled)
                    return true;
                var qty = FilledQTY;
                return qty > 0;
            }
        }

        /// <summary>
        /// Checks this order, then recurses depth first through ChildTransactions and stops at the
        /// first descendant with a fill. A leaf with no fills returns false.
        /// </summary>
        public bool HasFills
        {
            get
            {
                if (IsFilled)
                    return true;
                if (ChildTransactions != null)
                {
                    foreach (var child in ChildTransactions)
                    {
                        if (child.HasFills)
                            return true;
                    }
                }
                return false;
            }
        }

        public string Symbol { get; set; }
        /// <summary>
        /// For crypto, cash and CFD symbols, the string is parsed with MTSymbolContract and its
        /// Symbol part is returned. Every other symbol type returns the stored symbol unchanged.
        /// </summary>
        [JsonIgnore]
        public string BaseAsset
        {
            get
            {
                switch (MTSymbolContract.GetSymbolType(Symbol))
                {
                    case SymbolType.Crypto:
                    case SymbolType.Cash:
                    case SymbolType.CFD:
                        return new MTSymbolContract(Symbol).Symbol;
                }

                return Symbol;
            }
        }

        public double QTY { get; set; }
        [DefaultValue(OrderAction.None)]
        public OrderAction Action { get; set; }
        /// <summary>
        /// Action is a flag enum, so these tests succeed when any buy or sell flag is set, not only
        /// on an exact match.
        /// </summary>
        [JsonIgnore]
        public bool IsBuy
        {
            get { return ((Action & OrderAction.AllBuys) != 0); }
        }
        [JsonIgnore]
        public bool IsSell
        {
            get { return ((Action & OrderAction.AllSells) != 0); }
        }
        /// <summary>
        /// Counts stop-market, stop-limit and every trailing-stop variant. Bracket orders are not
        /// included even though they carry a stop price.
        /// </summary>
        public bool IsStop
        {
            get { return (OrderType == OrderType.StopLimit || OrderType == OrderType.StopMarket || OrderType == OrderType.TStop || OrderType == OrderType.TStopDLR || OrderType == OrderType.TStopLimit || OrderType == OrderType.TStopPT || OrderType == OrderType.TStopTick); }
        }
        [DefaultValue(OrderType.None)]
        public OrderType OrderType
        {
            get { return _ordertype; }
            set
            {
                _ordertype = value;
            }
        }
        /// <summary>
        /// Not touched by Update, Copy, SameAs or GetHash, so it stays with the instance it was set
        /// on.
        /// </summary>
        [JsonIgnore]
        public OrderType ModifiedOrderType { get; set; }
        [DefaultValue(0d)]
        public double LimitPrice { get; set; }
        [DefaultValue(OrderPriceType.None)]
        public OrderPriceType LimitPriceType { get; set; }
        [DefaultValue(0d)]
        public double StopPrice { get; set; }
        [DefaultValue(OrderPriceType.None)]
        public OrderPriceType StopBasis { get; set; }
        /// <summary>
        /// GetDescription reads this as the trailing amount for the T-STOP order types. For TStop
        /// and TStopLimit its unit comes from StopBasis.
        /// </summary>
        [DefaultValue(0d)]
        public double TrailingParam { get; set; }
        [DefaultValue(null)]
        public string Routing { get; set; }
        [DefaultValue(0d)]
        public double DisplaySize { get; set; }
        [DefaultValue(OrderTimeInForce.None)]
        public OrderTimeInForce TIF { get; set; }
        //: added to deal with time based OrderTimeInForce values
        public DateTime TIFDT { get; set; }
        [DefaultValue(OrderSpInstructions.None)]
        public OrderSpInstructions SpInstructions { get; set; }
        [DefaultValue(OrderConditionalType.None)]
        public OrderConditionalType ConditionalType { get; set; }
        /// <summary>
        /// The StringEnumConverter makes JSON carry this value by name rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(OrderComplexOptionType.None)]
        public OrderComplexOptionType ComplexOptType { get; set; }
        

        public DateTime OrderDT { get; set; }

        private DateTime _lastTransactionDT = DateTime.MinValue;
        /// <summary>
        /// Example: with an order time of 09:30, a cancel at 10:00 and no fills, the getter returns
        /// 10:00 until a value is assigned. Assigning DateTime.MinValue switches it back to the
        /// derived value.
        /// </summary>
        public DateTime LastTransactionDT
        {
            get
            {
                //: if nothing has been set, use the last oldest applicable date
                if (_lastTransactionDT == DateTime.MinValue)
                {
                    var last = FilledDT;
                    if (last < CanceledDT)
                        last = CanceledDT;
                    if (last < OrderDT)
                        last = OrderDT;

                    return last;
                }

                //: otherwise, use what the user sets
                return _lastTransactionDT;
            }
            set { _lastTransactionDT = value; }
        }

        /// <summary>
        /// Takes the earliest LastTransactionDT among this order and its direct children only;
        /// grandchildren are not visited. The loop runs over a copied snapshot of the child list
        /// rather than the live list.
        /// </summary>
        public DateTime OldestLastTransactionDT
        {
            get
            {
                var t = LastTransactionDT;
                if (ChildTransactions != null)
                {
                    var list = new List<MTTradeTransaction>(ChildTransactions);
                    foreach (var child in list)
                    {
                        var c = child.LastTransactionDT;
                        if (t > c)
                            t = c;
                    }
                }

                return t;
            }
        }

        /// <summary>
        /// Zero stands for the default multiplier of 1. Update and Copy move this raw field rather
        /// than the property, so the encoding is kept.
        /// </summary>
        public double _costMultiplier = 0;
        [DefaultValue(0d)]
        public double CostMultiplier
        {
            get
            {
                if (_costMultiplier == 0)
                    return 1;
                return _costMultiplier;
            }
            set
            {
                if (value == 1)
                    _costMultiplier = 0;
                else
                    _costMultiplier = value;
            }
        }


        /// <summary>
        /// Takes the FillDT of the last fill in list order, not the latest timestamp. With no fills
        /// it returns DateTime.MinValue, which LastTransactionDT passes over because any set date
        /// compares greater.
        /// </summary>
        public DateTime FilledDT
        {
            get
            {
                if (Fills == null || Fills.Count == 0)
                    return DateTime.MinValue;
                return Fills[Fills.Count - 1].FillDT;
            }
        }

        /// <summary>
        /// Number of fill records, returned as a double. It is 0 when Fills is null.
        /// </summary>
        [DefaultValue(0d)]
        public double FilledCount
        {
            get
            {
                if (Fills == null)
                    return 0;
                return Fills.Count;
            }
        }
        [DefaultValue(0d)]
        public double FilledQTY
        {
            get
            {
                if (Fills == null || Fills.Count == 0)
                    return 0;
                return Fills.Sum(X => X.QTY);
            }
        }
        /// <summary>
        /// Quantity-weighted average fill price. Fills of 100 at 10 and 50 at 13 give (1000 + 650)
        /// / 150 = 11. A zero total quantity returns 0 instead of dividing by zero.
        /// </summary>
        [DefaultValue(0d)]
        public double FilledPrice
        {
            get
            {
                if (Fills == null || Fills.Count == 0)
                    return 0;
                var qty = FilledQTY;
                if (qty == 0)
                    return 0;
                return Fills.Sum(X => (X.QTY) * X.Price) / qty;
            }
        }

        /// <summary>
        /// Sums quantity × price × CostMultiplier for each fill. The same two fills with a
        /// multiplier of 100 give 1650 × 100 = 165000.
        /// </summary>
        [DefaultValue(0d)]
        public double FilledValue
        {
            get
            {
                if (Fills == null || Fills.Count == 0)
                    return 0;
                return Fills.Sum(X => (X.QTY * X.Price * CostMultiplier));
            }
        }

        /// <summary>
        /// Stored as reported rather than computed from QTY and FilledQTY; Update and Copy carry it
        /// over from the source.
        /// </summary>
        public virtual double RemainingQTY { get; set; }

        public DateTime CanceledDT { get; set; }

        /// <summary>
        /// Source for every Filled* property. Those properties treat null and empty the same way.
        /// </summary>
        public List<MTTradeTransactionsFill> Fills { get; set; }

        /// <summary>
        /// A child list that exists but is empty does not count as compound.
        /// </summary>
        [DefaultValue(false)]
        public bool IsCompoundOrder
        {
            get { return ChildTransactions != null && ChildTransactions.Count > 0; }
        }

        [DefaultValue(false)]
        public bool IsOpen
        {
            // An open flag on this order answers at once; otherwise any open descendant makes the
            // order open. If walking the children throws, the error is logged and the scan is
            // tried once more. A second failure leaves the loop and returns false.
            get
            {
                if ((StatusID & OrderStatus.AllOpen) != 0)
                    return true;
                if (IsCompoundOrder)
                {
                    var retry = false;
                    while (true)
                    {
                        try
                        {
                            foreach (var child in ChildTransactions)
                            {
                                if (child.IsOpen)
                                    return true;
                            }
                        }
                        catch (Exception err)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                MTErrorObj.Actions.Log, null, null, err, null);
                            if (retry)
                            {
                                break;
                            }
                            retry = true;
                            continue;
                        }

                        break;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The list holds references that are shared with copies made by Copy and with lists filled
        /// by Update, so a change to a child object is seen by every holder.
        /// </summary>
        [JsonIgnore]
        public List<MTTradeTransaction> ChildTransactions { get; set; }

        // returns copy of this instance's child transactions, plus their children
        public List<MTTradeTransaction> AllChildTransactions => GetAllChildTransactions();

        /// <summary>
        /// Null when there are no children.
        /// </summary>
        public string FirstChildTransactionOrderID
        {
            get { return ChildTransactions == null || ChildTransactions.Count == 0 ? null : ChildTransactions[0].OrderID; }
        }

        /// <summary>
        /// Returns a new list that starts with the direct children, followed by each child's
        /// descendants in turn. A with children B and C, where B has child D, yields [B, C, D]. A
        /// leaf returns null rather than an empty list. On an exception the error is logged and the
        /// walk is retried once; a second failure returns null.
        /// </summary>
        public List<MTTradeTransaction> GetAllChildTransactions()
        {
            if (ChildTransactions == null)
                return null;
            var retry = false;
            while (true)
            {
                try
                {
                    var list = new List<MTTradeTransaction>(ChildTransactions);
                    foreach (var child in ChildTransactions)
                    {
                        var temp = child.GetAllChildTransactions();
                        if (temp != null)
                            list.AddRange(temp);
                    }

                    return list;
                }
                catch (Exception err)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.Log, null, null, err, null);
                    if (retry)
                    {
                        break;
                    }
                    retry = true;
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Free-form string map created lazily by AddMisc; it stays null until the first non-null
        /// value is stored.
        /// </summary>
        [JsonIgnore]
        public Threaded.TDictionary<string, string> Misc = null;


        /// <summary>
        /// A blank key is ignored. A null value removes the key, but when the map does not exist
        /// yet the call returns without creating it. Any other value adds or overwrites the entry.
        /// </summary>
        public void AddMisc(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key) || value == null && Misc == null)
                return;
            if (Misc == null)
                Misc = new Threaded.TDictionary<string, string>();
            if (value == null)
                Misc.Remove(key);
            else
                Misc[key] = value;
        }

        /// <summary>
        /// Returns null for a null key, a missing map or an absent key.
        /// </summary>
        public string GetMisc(string key)
        {
            if (Misc != null && key != null)
            {
                string value = null;
                if (Misc.TryGetValue(key, out value))
                    return value;
            }

            return null;
        }
        /// <summary>
        /// parent order, when there is one.
        /// </summary>
        [JsonIgnore]
        public MTTradeTransaction ParentOrder { get; set; }
        /// <summary>
        /// Follows ParentOrder links until one is null and returns that order, or this instance
        /// when it has no parent. The chain has to end, because the loop stops only at a null
        /// parent.
        /// </summary>
        [JsonIgnore]
        public MTTradeTransaction RootOrder
        {
            get
            {
                var rootOrder = this;
                while (rootOrder.ParentOrder != null)
                {
                    rootOrder = rootOrder.ParentOrder;
                }
                return rootOrder;
            }
        }



        /// <summary>
        /// Builds one line of text: the action, quantity and symbol, then price text by order type,
        /// time in force, route, display size and special instructions. Price and Price2 replace
        /// stored prices unless they are double.MinValue, which marks "not given". Which stored
        /// price each one replaces depends on the order type.
        /// </summary>
        public virtual string GetDescription(double Price = double.MinValue, double Price2 = double.MinValue)
        {
            var priceFormat = MTTradeManager.PRICE_FORMAT;
            var qtyFormat = MTTradeManager.QTY_FORMAT;
            // Crypto symbols switch both the price and quantity formats to the crypto ones. All
            // numbers are written with MTTradeManager.CurrentCulture.
            if (MTSymbolContract.IsCryptoCurrency(Symbol))
            {
                priceFormat = MTTradeManager.CRYPTOPRICE_FORMAT;
                qtyFormat = MTTradeManager.CRYPTOQTY_FORMAT;
            }
            StringBuilder sb = new StringBuilder();
            // Conditional and complex-option kinds come first in parentheses, ahead of the action,
            // quantity and symbol.
            if (ConditionalType != OrderConditionalType.None)
                sb.Append(string.Format("({0}) ", ConditionalType));
            if (IsComplexOption)
                sb.Append(string.Format("({0}) ", ComplexOptType));
            sb.AppendFormat("{0} {1} {2}", MTTradeUtil.GetActionDesc(Action), QTY.ToString(qtyFormat, MTTradeManager.CurrentCulture), Symbol);
            switch (OrderType)
            {
                case OrderType.Market:
                    sb.Append(" at MARKET");
                    break;
                case OrderType.Limit:
                    if (Price != double.MinValue)
                        sb.AppendFormat(" at LIMIT of {0}", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    else
                        sb.AppendFormat(" at LIMIT of {0}", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    break;
                case OrderType.StopMarket:
                    if (Price != double.MinValue)
                        sb.AppendFormat(" at STOP of {0}", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    else
                        sb.AppendFormat(" at STOP of {0}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    break;

                // When the stop and limit are equal, or the limit is 0, a single STOP LIMIT price
                // is shown; otherwise both prices are listed. When Price is given, Price2 takes
                // the limit's place and the same rule applies.
                case OrderType.StopLimit:
                    if (Price != double.MinValue)
                    {
                        if (Price == Price2 || Price2 == 0)
                            sb.AppendFormat(" at STOP LIMIT of {0}", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                        else
                            sb.AppendFormat(" at STOP of {0}, LIMIT of {1}", Price.ToString(priceFormat, MTTradeManager.CurrentCulture), Price2.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        if (StopPrice == LimitPrice || LimitPrice == 0)
                            sb.AppendFormat(" at STOP LIMIT of {0}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                        else
                            sb.AppendFormat(" at STOP of {0}, LIMIT of {1}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                // The two prices are ordered by size rather than by field. For a buy, the lower
                // price is labeled profit target and the higher one stop; for a sell, the reverse.
                // A stored limit of 10 and stop of 12 on a buy print PROFIT TARGET of 10 and STOP
                // of 12. With neither a buy nor a sell flag, nothing is appended.
                case OrderType.Bracket:
                    if (Price != double.MinValue)
                    {
                        var mx = Math.Max(Price2, Price);
                        var mn = Math.Min(Price2, Price);
                        if (IsBuy)
                            sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", mn.ToString(priceFormat, MTTradeManager.CurrentCulture), mx.ToString(priceFormat, MTTradeManager.CurrentCulture));
                        else if (IsSell)
                            sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", mx.ToString(priceFormat, MTTradeManager.CurrentCulture), mn.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        var mx = Math.Max(LimitPrice, StopPrice);
                        var mn = Math.Min(LimitPrice, StopPrice);
                        if (IsBuy)
                            sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", mn.ToString(priceFormat, MTTradeManager.CurrentCulture), mx.ToString(priceFormat, MTTradeManager.CurrentCulture));
                        else if (IsSell)
                            sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", mx.ToString(priceFormat, MTTradeManager.CurrentCulture), mn.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                // The trailing amount is followed by a unit taken from StopBasis: percent, ticks,
                // or points for any other basis.
                case OrderType.TStop:
                    {
                        var val = Price == double.MinValue ? TrailingParam : Price;
                        var param = val.ToString(priceFormat, MTTradeManager.CurrentCulture);
                        string item = null; //: reference for OrderPriceType
                        switch (StopBasis)
                        {
                            case OrderPriceType.OffsetPercent:
                                item = "%";
                                break;
                            case OrderPriceType.OffsetTicks:
                                item = " ticks";
                                break;
                            default:
                                item = " points";
                                break;
                        }

                        sb.Append(" at T-STOP of " + param + item);
                    }
                    break;
                // Price overrides the trailing amount and Price2 overrides the limit offset. Each
                // value gets its own unit, from StopBasis and from LimitPriceType respectively.
                case OrderType.TStopLimit:
                    {
                        var val = Price == double.MinValue ? TrailingParam : Price;
                        var param = val.ToString(priceFormat, MTTradeManager.CurrentCulture);
                        val = Price2 == double.MinValue ? LimitPrice : Price2;
                        var param2 = val.ToString(priceFormat, MTTradeManager.CurrentCulture);
                        string item1 = null; //: reference for OrderPriceType of stop
                        switch (StopBasis)
                        {
                            case OrderPriceType.OffsetPercent:
                                item1 = "%";
                                break;
                            case OrderPriceType.OffsetTicks:
                                item1 = " ticks";
                                break;
                            default:
                                item1 = " points";
                                break;
                        }

                        string item2 = null; //: reference for OrderPriceType of limit
                        switch (LimitPriceType)
                        {
                            case OrderPriceType.OffsetPercent:
                                item2 = "%";
                                break;
                            case OrderPriceType.OffsetTicks:
                                item2 = " ticks";
                                break;
                            default:
                                item2 = " points";
                                break;
                        }

                        sb.Append(" at T-STOP of " + param + item1 + ", LIMIT Offset of " + param2 + item2);
                    }
                    break;
                // This type and the next two trailing types print a fixed unit and ignore
                // StopBasis.
                case OrderType.TStopDLR:
                    if (Price != double.MinValue)
                    {
                        sb.AppendFormat(" at T-STOP of {0} points", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        sb.AppendFormat(" at T-STOP of {0} points", TrailingParam.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                case OrderType.TStopPT:
                    if (Price != double.MinValue)
                    {
                        sb.AppendFormat(" at T-STOP of {0}%", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        sb.AppendFormat(" at T-STOP of {0}%", TrailingParam.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                // Tick counts are written with the quantity format rather than the price format.
                case OrderType.TStopTick:
                    if (Price != double.MinValue)
                    {
                        sb.AppendFormat(" at T-STOP of {0} ticks", Price.ToString(qtyFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        sb.AppendFormat(" at T-STOP of {0} ticks", TrailingParam.ToString(qtyFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                case OrderType.MOO:
                    sb.Append(" at MARKET On OPEN");
                    break;
                case OrderType.MOC:
                    sb.Append(" at MARKET On CLOSE");
                    break;
                case OrderType.LOO:
                    if (Price != double.MinValue)
                    {
                        sb.AppendFormat(" at LIMIT of {0} On OPEN", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        sb.AppendFormat(" at LIMIT of {0} On OPEN", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                case OrderType.LOC:
                    if (Price != double.MinValue)
                    {
                        sb.AppendFormat(" at LIMIT of {0} On CLOSE", Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    else
                    {
                        sb.AppendFormat(" at LIMIT of {0} On CLOSE", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
                    }
                    break;
                // These types add no price text, so the description goes straight from the symbol
                // to the suffixes below.
                case OrderType.NetDebit:
                    break;
                case OrderType.NetCredit:
                    break;
                case OrderType.Excercise:
                    break;
                default:
                    break;
            }

            // TIF is appended by enum name unless it is Custom or None. GTC and GTD also show
            // TIFDT as a short date once it is later than DateTime.MinValue.
            if (TIF != OrderTimeInForce.Custom && TIF != OrderTimeInForce.None)
            {
                sb.AppendFormat(" {0}", TIF);
                switch (TIF)
                {
                    case OrderTimeInForce.GTC:
                    case OrderTimeInForce.GTD:
                        if (TIFDT > DateTime.MinValue)
                            sb.AppendFormat(" {0}", TIFDT.ToString("d"));
                        break;
                }
            }

            // A route is shown only when it is set and is neither Smart nor Auto, compared without
            // regard to case.
            if (!string.IsNullOrWhiteSpace(Routing) && !Routing.Equals("Smart", StringComparison.InvariantCultureIgnoreCase) && !Routing.Equals("Auto", StringComparison.InvariantCultureIgnoreCase))
                sb.AppendFormat(" Route to {0}", Routing);
            if (DisplaySize > 0)
                sb.AppendFormat(" Display Size {0}", DisplaySize.ToString(qtyFormat, MTTradeManager.CurrentCulture));
            if (SpInstructions != OrderSpInstructions.None)
                sb.AppendFormat(" {0}", SpInstructions);

            return sb.ToString();
        }

        /// <summary>
        /// Produces a header with the fill count, using "Fill" for one fill, and the OrderID. One
        /// tab-indented line per fill follows, with local date, time, quantity and price. Returns
        /// an empty string when there are no fills.
        /// </summary>
        public virtual string GetFillDesc()
        {
            if (Fills == null || Fills.Count == 0)
                return "";
            var each = new StringBuilder();
            // Fill times are treated as UTC and converted to the display time zone. The same
            // offset variable is passed by reference to each conversion.
            var tc = TimeConverterFactory.GetTimeConverter(MTTradeManager.DISPLAY_TIMEZONE_ID);
            int? offset = null;
            string qtyFormat = null;
            string priceFormat = null;

            // Unlike GetDescription, this method picks the crypto formats through GetSymbolType
            // rather than IsCryptoCurrency.
            if (MTSymbolContract.GetSymbolType(Symbol) == SymbolType.Crypto)
            {
                qtyFormat = MTTradeManager.CRYPTOQTY_FORMAT;
                priceFormat = MTTradeManager.CRYPTOPRICE_FORMAT;
            }
            else
            {
                qtyFormat = MTTradeManager.QTY_FORMAT;
                priceFormat = MTTradeManager.PRICE_FORMAT;
            }

            each.AppendFormat("{0} Fill{2} for OrderID: {1}:", Fills.Count, OrderID, Fills.Count == 1 ? "" : "s");

            // Fills are listed by FillDT and then FillID, whatever their order in the list. The
            // last line can therefore be a different fill from the one FilledDT picks.
            var orderedFills = from fill in Fills.Cast<MTTradeTransactionsFill>()
                               orderby fill.FillDT, fill.FillID
                               select fill;
            foreach (var fill in orderedFills)
            {
                each.AppendLine();
                var fillDT = fill.FillDT;
                // A fill without a timestamp is shown at LastTransactionDT instead.
                if (fillDT == DateTime.MinValue)
                    fillDT = LastTransactionDT;
                var dt = tc.UTCToLocal(fillDT, ref offset);
                each.AppendFormat("\t{0} {1}", dt.ToString(MTTradeManager.DATE_FORMAT, MTTradeManager.CurrentCulture), dt.ToString(MTTradeManager.LONGTIME_FORMAT, MTTradeManager.CurrentCulture));
                each.AppendFormat(": {0} @ {1}", fill.QTY.ToString(qtyFormat, MTTradeManager.CurrentCulture), fill.Price.ToString(priceFormat, MTTradeManager.CurrentCulture));
            }


            return each.ToString();
        }


        /// <summary>
        /// Returns the total filled quantity and the weighted average price after a leading space.
        /// Fills of 100 at 10 and 50 at 13 give " 150@11" in the active formats.
        /// </summary>
        public virtual string GetAvgFillDesc()
        {
            if (Fills == null || Fills.Count == 0)
                return "";
            var each = new StringBuilder();
            string qtyFormat = null;
            string priceFormat = null;
            if (MTSymbolContract.GetSymbolType(Symbol) == SymbolType.Crypto)
            {
                qtyFormat = MTTradeManager.CRYPTOQTY_FORMAT;
                priceFormat = MTTradeManager.CRYPTOPRICE_FORMAT;
            }
            else
            {
                qtyFormat = MTTradeManager.QTY_FORMAT;
                priceFormat = MTTradeManager.PRICE_FORMAT;
            }
            return string.Format(" {0}@{1}", FilledQTY.ToString(qtyFormat, MTTradeManager.CurrentCulture), FilledPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
        }

        /// <summary>
        /// Both counters start at 0 and are advanced only through Interlocked.Increment, so the
        /// first value issued from each is 1.
        /// </summary>
        static long nextRecID = 0;
        static long nextInstanceID = 0;

        /// <summary>
        /// Public so that other code can issue RecIDs from the same sequence the constructor uses.
        /// </summary>
        public static long GetNewRecID()
        {
            return Interlocked.Increment(ref nextRecID);
        }

        /// <summary>
        /// Field-by-field equality used to detect changes. Fills are compared only through FilledDT
        /// and FilledQTY, and LimitPriceType, RecID, InstanceID and Misc are not compared.
        /// ParentOrder is compared by reference, and only when checkParent is set.
        /// </summary>
        public bool SameAs(MTTradeTransaction target, bool checkParent = false)
        {
            //: compare
            if (target == null)
                return false;
            if (SiteID != target.SiteID ||
                AccountID != target.AccountID ||
                OrderID != target.OrderID ||
                OrderRef != target.OrderRef ||
                ClientOrderID != target.ClientOrderID ||
                Cancelable != target.Cancelable ||
                Editable != target.Editable ||
                StatusID != target.StatusID ||
                Symbol != target.Symbol ||
                QTY != target.QTY ||
                Action != target.Action ||
                OrderType != target.OrderType ||
                LimitPrice != target.LimitPrice ||
                StopPrice != target.StopPrice ||
                StopBasis != target.StopBasis ||
                TrailingParam != target.TrailingParam ||
                Routing != target.Routing ||
                DisplaySize != target.DisplaySize ||
                TIF != target.TIF ||
                TIFDT != target.TIFDT ||
                SpInstructions != target.SpInstructions ||
                ConditionalType != target.ConditionalType ||
                ComplexOptType != target.ComplexOptType ||
                OrderDT != target.OrderDT ||
                CostMultiplier != target.CostMultiplier ||
                FilledDT != target.FilledDT ||
                FilledQTY != target.FilledQTY ||
                RemainingQTY != target.RemainingQTY ||
                CanceledDT != target.CanceledDT ||
                (checkParent && ParentOrder != target.ParentOrder))
                return false;
            // A null child list on one side and a non-null one on the other counts as a
            // difference, so an empty list and null compare unequal.
            if ((ChildTransactions != null) != (target.ChildTransactions != null))
                return false;
            if (ChildTransactions != null)
            {
                if (ChildTransactions.Count != target.ChildTransactions.Count)
                    return false;

                // Children are compared pairwise by position, so the same children in another
                // order compare unequal. An exception during the walk is logged and the walk is
                // retried once. After a second failure the loop exits and the method returns true.
                var retry = false;
                while (true)
                {
                    try
                    {
                        for (var i = 0; i < ChildTransactions.Count; ++i)
                        {
                            if (!ChildTransactions[i].SameAs(target.ChildTransactions[i], checkParent))
                                return false;
                        }
                    }
                    catch (Exception err)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                            MTErrorObj.Actions.Log, null, null, err, null);
                        if (retry)
                        {
                            break;
                        }
                        retry = true;
                        continue;
                    }

                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies RecID from the source and recurses into each child, pairing it with the first
        /// source child that has the same OrderID. A child with no match receives null and keeps
        /// its RecID. Children that exist only in the source are ignored.
        /// </summary>
        public void UpdateRecIDs(MTTradeTransaction source)
        {
            if (source == null)
                return;
            RecID = source.RecID;
            //: and continue for children trans
            if (ChildTransactions != null && source.ChildTransactions != null)
            {
                foreach (var trans in ChildTransactions)
                {
                    trans.UpdateRecIDs(source.ChildTransactions.FirstOrDefault(X => X.OrderID == trans.OrderID));
                }
            }
        }

        /// <summary>
        /// Combines the same fields SameAs compares, using the 17/23 multiply-and-add pattern with
        /// int arithmetic in the default unchecked context. Each child's hash is then folded in
        /// list order, so reordering the children changes the result. Reference fields other than
        /// SiteID, AccountID, OrderID and Symbol add 0 when null.
        /// </summary>
        public int GetHash()
        {
            int hash = 17;
            hash = hash * 23 + SiteID.GetHashCode();
            hash = hash * 23 + AccountID.GetHashCode();
            hash = hash * 23 + OrderID.GetHashCode();
            hash = hash * 23 + (OrderRef == null ? 0 : OrderRef.GetHashCode());
            hash = hash * 23 + (ClientOrderID == null ? 0 : ClientOrderID.GetHashCode());
            hash = hash * 23 + Cancelable.GetHashCode();
            hash = hash * 23 + Editable.GetHashCode();
            hash = hash * 23 + StatusID.GetHashCode();
            hash = hash * 23 + Symbol.GetHashCode();
            hash = hash * 23 + QTY.GetHashCode();
            hash = hash * 23 + Action.GetHashCode();
            hash = hash * 23 + OrderType.GetHashCode();
            hash = hash * 23 + LimitPrice.GetHashCode();
            hash = hash * 23 + StopPrice.GetHashCode();
            hash = hash * 23 + StopBasis.GetHashCode();
            hash = hash * 23 + TrailingParam.GetHashCode();
            hash = hash * 23 + (Routing == null ? 0 : Routing.GetHashCode());
            hash = hash * 23 + DisplaySize.GetHashCode();
            hash = hash * 23 + TIF.GetHashCode();
            hash = hash * 23 + TIFDT.GetHashCode();
            hash = hash * 23 + SpInstructions.GetHashCode();
            hash = hash * 23 + ConditionalType.GetHashCode();
            hash = hash * 23 + ComplexOptType.GetHashCode();
            hash = hash * 23 + OrderDT.GetHashCode();
            hash = hash * 23 + CostMultiplier.GetHashCode();
            hash = hash * 23 + FilledDT.GetHashCode();
            hash = hash * 23 + FilledQTY.GetHashCode();
            hash = hash * 23 + RemainingQTY.GetHashCode();
            hash = hash * 23 + CanceledDT.GetHashCode();
            //: trick is to recurse onward with the child transactions
            if (ChildTransactions != null)
            {
                // A failure while walking the children is logged, and the hash accumulated so far
                // is returned without a retry.
                try
                {
                    foreach (var child in ChildTransactions)
                    {
                        hash = hash * 23 + child.GetHash();
                    }
                }
                catch (Exception err)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.Log, null, null, err, null);
                }
            }
            return hash;
        }

        /// <summary>
        /// Merges a newer snapshot of the same order into this instance and returns true when any
        /// tracked field changed. Nothing happens unless SiteID, AccountID and OrderID all match. A
        /// source value of None for status, action, order type, stop basis, TIF or conditional type
        /// does not overwrite, and ComplexOptType is taken only when the source is a complex
        /// option.
        /// </summary>
        public bool Update(MTTradeTransaction source, bool allowFillChange, bool allowCancelChange)
        {
            var ret = false;
            //: must always match in the correct places
            if (SiteID != source.SiteID ||
                AccountID != source.AccountID ||
                OrderID != source.OrderID)
            {
                return false;
            }


            //: update only relevant items
            if (source.ClientOrderID != null && ClientOrderID != source.ClientOrderID)
            {
                //: update as these can be retrieved from the API and sometimes are not complete during
                //  the order processing phase
                ClientOrderID = source.ClientOrderID;
                ret = true;
            }

            // Set when the current status keeps the source status out. Cancelable and Editable
            // then also keep their values.
            var cancelNotUpdated = false;
            if (StatusID != source.StatusID && source.StatusID != OrderStatus.None)
            {
                // A Canceled status is replaced only with allowCancelChange, and Filled only with
                // allowFillChange; Expired and Rejected are never replaced here. Any other current
                // status takes the source status. A Filled order receiving a different status with
                // allowFillChange false stays Filled.
                switch (StatusID)
                {
                    case OrderStatus.Canceled:
                        if (allowCancelChange)
                        {
                            StatusID = source.StatusID;
                            ret = true;
                        }
                        else
                            cancelNotUpdated = true;
                        break;
                    case OrderStatus.Expired:                     // This is so we don't update an order that has been set to expire
                    case OrderStatus.Rejected:
                        cancelNotUpdated = true;
                        break;
                    case OrderStatus.Filled:
                        if (allowFillChange)
                        {
                            StatusID = source.StatusID;
                            ret = true;
                        }
                        else
                            cancelNotUpdated = true;
                        break;
                    default:
                        StatusID = source.StatusID;
                        ret = true;
                        break;
                }
            }
            if (!cancelNotUpdated)
            {
                if (Cancelable != source.Cancelable)
                {
                    Cancelable = source.Cancelable;
                    ret = true;
                }
                if (Editable != source.Editable)
                {
                    Editable = source.Editable;
                    ret = true;
                }
            }
            // From here on, a field is copied whenever it differs, even to null or 0, unless a
            // None check on the source is shown.
            if (Symbol != source.Symbol)
            {
                Symbol = source.Symbol;
                ret = true;
            }
            if (QTY != source.QTY)
            {
                QTY = source.QTY;
                ret = true;
            }
            if (Action != source.Action && source.Action != OrderAction.None)
            {
                Action = source.Action;
                ret = true;
            }
            if (OrderType != source.OrderType && source.OrderType != OrderType.None)
            {
                OrderType = source.OrderType;
                ret = true;
            }
            if (LimitPrice != source.LimitPrice)
            {
                LimitPrice = source.LimitPrice;
                ret = true;
            }
            if (LimitPriceType != source.LimitPriceType)
            {
                LimitPriceType = source.LimitPriceType;
                ret = true;
            }
            if (StopPrice != source.StopPrice)
            {
                StopPrice = source.StopPrice;
                ret = true;
            }
            if (StopBasis != source.StopBasis && source.StopBasis != OrderPriceType.None)
            {
                StopBasis = source.StopBasis;
                ret = true;
            }
            if (TrailingParam != source.TrailingParam)
            {
                TrailingParam = source.TrailingParam;
                ret = true;
            }
            if (Routing != source.Routing)
            {
                Routing = source.Routing;
                ret = true;
            }
            if (DisplaySize != source.DisplaySize)
            {
                DisplaySize = source.DisplaySize;
                ret = true;
            }
            if (TIF != source.TIF && source.TIF != OrderTimeInForce.None)
            {
                TIF = source.TIF;
                ret = true;
            }
            if (TIFDT != source.TIFDT)
            {
                TIFDT = source.TIFDT;
                ret = true;
            }
            if (SpInstructions != source.SpInstructions)
            {
                SpInstructions = source.SpInstructions;
                ret = true;
            }
            if (ConditionalType != source.ConditionalType && source.ConditionalType != OrderConditionalType.None)
            {
                ConditionalType = source.ConditionalType;
                ret = true;
            }
            if (ComplexOptType != source.ComplexOptType && source.IsComplexOption)
            {
                ComplexOptType = source.ComplexOptType;
                ret = true;
            }
            if (OrderRef != source.OrderRef)
            {
                OrderRef = source.OrderRef;
                ret = true;
            }
            if (OrderDT != source.OrderDT)
            {
                OrderDT = source.OrderDT;
                ret = true;
            }
            // The raw backing value is compared and copied, so the 0-means-1 encoding is kept.
            if (_costMultiplier != source._costMultiplier)
            {
                _costMultiplier = source._costMultiplier;
                ret = true;
            }
            if (RemainingQTY != source.RemainingQTY)
            {
                RemainingQTY = source.RemainingQTY;
                ret = true;
            }
            if (CanceledDT != source.CanceledDT)
            {
                CanceledDT = source.CanceledDT;
                ret = true;
            }
            // Fills are replaced by a deep clone of the source list when the source has fills or
            // allowFillChange is set, and only when the total quantity or fill count differs.
            // Fills with the same totals but different prices are kept as they are.
            if ((allowFillChange || source.Fills != null))
            {
                if (FilledQTY != source.FilledQTY || FilledCount != source.FilledCount)
                {
                    Fills = source.Fills.DeepClone();
                    ret = true;
                }
            }

            // A differing parent reference marks a change when either side is null, or when SameAs
            // finds that their contents differ. SameAs is skipped once a change is already
            // recorded. The parent is only ever cleared here, never set to the source's non-null
            // parent.
            if (ParentOrder != source.ParentOrder)
            {
                //: skip if one or the other is null, or not the same
                if (ParentOrder == null || source.ParentOrder == null)
                    ret = true;
                else if (!ret && !ParentOrder.SameAs(source.ParentOrder))
                    ret = true;

                //: only update the parent if the source is null
                if (source.ParentOrder == null)
                    ParentOrder = source.ParentOrder;
            }

            // A non-compound instance takes the source's children in a new list of the same child
            // objects. A compound instance only gains source children whose OrderID it lacks; its
            // existing children are not updated or removed, and adding the missing ones does not
            // set the return value.
            if (!IsCompoundOrder && source.IsCompoundOrder)
            {
                ChildTransactions = new List<MTTradeTransaction>();
                ChildTransactions.AddRange(source.ChildTransactions);
                ret = true;
            }
            else if (IsCompoundOrder && source.IsCompoundOrder)
            {
                //: target already contains the children if we are here, so we want
                //  to make sure the source is a subset of all children
                foreach (var child in source.ChildTransactions)
                    if (!ChildTransactions.Exists(X => X.OrderID == child.OrderID))
                        ChildTransactions.Add(child);
            }

            //: this needs to be done to properly update any misc details that have changed
            if (source.Misc == null)
                Misc = null;
            else
                Misc = new TDictionary<string, string>(source.Misc);


            //: tag the last update ticks for auto-updated messageboard in ui
            if (ret || LastUpdatedTicks == 0)
            {
                // Misc has just been replaced from the source, without affecting the return value.
                // The tick stamp is written on a change, or on the first call while it is still 0,
                // and is copied to the root order so a change anywhere in a tree also shows on its
                // top order.
                LastUpdatedTicks = DateTime.UtcNow.Ticks;
                if (ParentOrder != null)
                {
                    var root = RootOrder;
                    root.LastUpdatedTicks = LastUpdatedTicks;
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies every stored field and keeps RecID, while the constructor gives the copy a fresh
        /// InstanceID. Fills are deep cloned and Misc gets its own dictionary, while ParentOrder
        /// and the child objects are shared references. ModifiedOrderType, GroupID, PosInGroup and
        /// IsPendingConditional are not copied.
        /// </summary>
        public MTTradeTransaction Copy(bool includeParentChild = true)
        {
            var ret = new MTTradeTransaction();
            ret.RecID = RecID;
            ret.SiteID = SiteID;
            ret.AccountID = AccountID;
            ret.OrderID = OrderID;
            ret.OrderRef = OrderRef;
            ret.ClientOrderID = ClientOrderID;
            ret.StatusID = StatusID;
            ret.Cancelable = Cancelable;
            ret.Editable = Editable;
            ret.Symbol = Symbol;
            ret.QTY = QTY;
            ret.Action = Action;
            ret.OrderType = OrderType;
            ret.LimitPrice = LimitPrice;
            ret.LimitPriceType = LimitPriceType;
            ret.StopPrice = StopPrice;
            ret.StopBasis = StopBasis;
            ret.TrailingParam = TrailingParam;
            ret.Routing = Routing;
            ret.DisplaySize = DisplaySize;
            ret.TIF = TIF;
            ret.TIFDT = TIFDT;
            ret.SpInstructions = SpInstructions;
            ret.ConditionalType = ConditionalType;
            ret.ComplexOptType = ComplexOptType;
            ret.OrderDT = OrderDT;
            ret._costMultiplier = _costMultiplier;
            ret.RemainingQTY = RemainingQTY;
            ret.CanceledDT = CanceledDT;
            if (Fills != null)
                ret.Fills = Fills.DeepClone();

            ret.LastUpdatedTicks = LastUpdatedTicks;
            ret._lastTransactionDT = _lastTransactionDT;
            if (Misc != null)
                ret.Misc = new TDictionary<string, string>(Misc);
            if (includeParentChild)
            {
                ret.ParentOrder = ParentOrder;
                // The child list is new, but the children in it are the same instances the source
                // holds.
                if (IsCompoundOrder)
                {
                    ret.ChildTransactions = new List<MTTradeTransaction>();
                    ret.ChildTransactions.AddRange(ChildTransactions);
                }
            }
            else
            {
                // With includeParentChild false, both links are cleared, so the copy is not part
                // of any tree.
                ret.ParentOrder = null;
                //: also must empty these - as shallow copies only
                ret.ChildTransactions = null;
            }
            return ret;
        }

        public MTTradeTransaction DeepClone()
        {
            // Delegates to ObjectUtil.DeepClone, so which members are copied is decided there
            // rather than by the field list in Copy.
            return ObjectUtil.DeepClone(this);
        }

        #region IQuoteItem Members

        /// <summary>
        /// Derived from RecID as text, and assignments are discarded, so the ID changes whenever
        /// RecID does, for example through UpdateRecIDs.
        /// </summary>
        [JsonIgnore]
        public string ItemID
        {
            get { return RecID.ToString(); }
            set { }
        }

        [JsonIgnore]
        public bool IsSeparator
        {
            get { return false; }
        }

        /// <summary>
        /// Ignores the data argument and returns Cost.
        /// </summary>
        public virtual double GetCost(ICostMult data)
        {
            return Cost;
        }

        /// <summary>
        /// Based on the limit price, not on fills. A limit of 150 on 10 units with the default
        /// multiplier gives 1500, and any order whose LimitPrice is 0 costs 0.
        /// </summary>
        [DefaultValue(0D)]
        public virtual double Cost
        {
            get { return LimitPrice * QTY * CostMultiplier; }
        }

        #endregion

        /// <summary>
        /// Single-line diagnostic text covering identity, prices, status with its partial-fill
        /// prefix, average fill, cost and tree links. ParentOrderID and the child count print as
        /// empty when there is no parent or no child list.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RecID={0}, Account={1}:{2}, OrderID={3}, ClientOrderID={4}, Symbol={5}, QTY={6}, RemainingQTY={7}, Action={8}, OrderType={9}, TIF={10}, LimitPr={11}, StopPr={12}, TrailingParam={13}, Status={14}, Fills={15}, Cost={16}, CostMult={17}, EditFlags={18}{19}, OrderDT={20}, ConditionalType={21}, ComplexOptType={22}, ParentOrderID={23}, # Children={24}",
                RecID, SiteID, AccountID, OrderID, ClientOrderID, Symbol, QTY, RemainingQTY, Action, OrderType, TIF,
                LimitPrice, StopPrice, TrailingParam, StatusDisplay, GetAvgFillDesc(), Cost, CostMultiplier,
                Cancelable, Editable, OrderDT, ConditionalType, ComplexOptType, ParentOrder?.OrderID, ChildTransactions?.Count);
        }
    }
}
