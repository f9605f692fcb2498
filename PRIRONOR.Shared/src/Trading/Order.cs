/*
 * Represents a trade order as an ordered list of legs plus order-level settings such as
 * conditional type, complex-option fields and a free-form Misc dictionary, and serializes to JSON
 * and XML with the legs under the name "Legs". Orders start empty or are built from an
 * MTTradeTransaction tree, which ConvertTransToLeg flattens into legs, parent before children.
 * Helpers then normalise leg quantities and prices, rewrite leg actions against the current
 * position, check the leg count for the conditional type, and produce a text description or a
 * signed value estimate, both of which treat the first leg as the main one. Client order IDs come
 * from a static counter shared by all instances and are assigned on first read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using PRIRONOR.Threaded;
namespace PRIRONOR.Trading
{
    [Serializable]
    public class Order : TradeCommand, IOrder
    {
        /// <summary>
        /// Seed for generated client order IDs, shared by every Order in the process;
        /// Interlocked.Increment returns the new value, so the first generated ID is "101".
        /// </summary>
        static long _nextClientOrderID = 100;
        /// <summary>
        /// Per-instance number taken from IntIDCounter in the constructor; it is left out of XML
        /// and JSON, so a deserialized order gets a fresh number rather than the saved one.
        /// </summary>
        [XmlIgnore] [JsonIgnore] public int IntID;
        static int IntIDCounter;

        [XmlIgnore][JsonIgnore]public OrderUpdateType _lastUpdateType;
        TradeCommandType _commandType;
        public string CommandFromJSONPaste = "-";
        [DefaultValue(CancelFirstType.None)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CancelFirstType CancelFirst { get; set; } = CancelFirstType.None;

        public Order()
        {
// IntIDCounter starts at 0, so the first Order built gets IntID 0, the next 1, and so on; setting
// CommandType here goes through the filtering setter below.
IntID = IntIDCounter++;			CommandType = TradeCommandType.NewOrder;
            ConditionalType = OrderConditionalType.None;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so IntID and the NewOrder and None
        /// defaults are set before the requested command type replaces the NewOrder default.
        /// </summary>
        public Order(TradeCommandType cmdType) : this()
        {
            CommandType = cmdType;
        }

        /// <summary>
        /// Builds the order from a transaction and its child transactions; with a null transaction
        /// the result is an empty order of the given command type and ConditionalType None.
        /// </summary>
        public Order(TradeCommandType cmdType, MTTradeTransaction trans, bool IsModifying) : this(cmdType)
        {
            if (trans == null) return;
            TargetAccountID = trans.AccountID;
            OrderID = trans.OrderID;
            ConditionalType = trans.ConditionalType;
            // recurse is true, so the transaction and all its children are added as legs here
            // rather than returned.
            ConvertTransToLeg(trans, IsModifying, true);
            // A null ClientOrderID on the transaction leaves the field unset, so the getter
            // generates one later from the shared counter.
            if (trans.ClientOrderID != null) ClientOrderID = trans.ClientOrderID;
        }

		/// <summary>
		/// A null argument leaves that field unchanged on every leg, so callers can change TIF
		/// alone, special instructions alone, or both.
		/// </summary>
		public void ChangeTIFSPInst(OrderTimeInForce? _TIF, OrderSpInstructions? _SpInst)
        {

            foreach (TradeLeg l in _legs)
            {
                if (_TIF.HasValue) l.TIF = _TIF.Value;
                if (_SpInst.HasValue) l.SpInstructions = _SpInst.Value;
            }

        }

        /// <summary>
        /// Rounds fractional leg quantities to whole units except for symbol types that trade in
        /// fractions; quantities that are already whole are skipped untouched.
        /// </summary>
        public void NormalizeQTY(bool allowFractional=true)
        {
            // The guard checks the order-level Symbol, the first non-blank leg symbol, while the
            // switch below classifies each leg by its own symbol.
            if (string.IsNullOrEmpty(Symbol)) return;
            foreach (TradeLeg tl in _legs)
            {
                if (tl.Quantity == (int)tl.Quantity) continue;
                bool roundQty = true;
                MTSymbolContract s = new MTSymbolContract(tl.Symbol);
                switch (s.SymbolType)
                {
                    case SymbolType.MutFund:
                    case SymbolType.Cash:
                    case SymbolType.Crypto:
                    case SymbolType.CryptoFut:
                        roundQty = false;
                        break;
                    case SymbolType.Stock:
                    case SymbolType.Warrant:
                        // Stocks and warrants keep fractions only when allowFractional is set and
                        // the contract reports IsUS; every other case rounds.
                        if (allowFractional && s.IsUS) roundQty = false;
                        break;
                }
                // Math.Round on a decimal rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4;
                // a result of 0 (for example from 0.4) is raised to 1, so a leg never rounds down
                // to zero.
                if (roundQty) tl.Quantity = Math.Max(1, Math.Round(tl.Quantity));
            }
        }


        /// <summary>
        /// Rounds limit and stop prices with MTUtil.PriceRound, using one contract built from the
        /// order-level symbol for every leg.
        /// </summary>
        public void NormalizePrices()
        {
            if (string.IsNullOrEmpty(Symbol)) return;
            MTSymbolContract s = new MTSymbolContract(Symbol);
            foreach (TradeLeg tl in _legs)
            {
                switch (tl.OrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                    // These order types keep their prices as given.
                    case OrderType.TStopPT:
                        break;
                    default:
                        // A zero price is left as zero so that an unset price is not rounded into
                        // a value.
                        if (tl.LimitPrice != 0) tl.LimitPrice = MTUtil.PriceRound(tl.LimitPrice, 0, s);
                        if (tl.StopPrice != 0) tl.StopPrice = MTUtil.PriceRound(tl.StopPrice, 0, s);
                        break;
                    case OrderType.TStopTick:
                        // TStopTick stops are rounded to a whole number with midpoint away from
                        // zero, so 2.5 becomes 3 and -2.5 becomes -3.
                        if (tl.StopPrice != 0) tl.StopPrice = Math.Round(tl.StopPrice, 0, MidpointRounding.AwayFromZero);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps one transaction onto a new TradeLeg; when recurse is true the leg is appended to
        /// this order and each child transaction is converted the same way, depth first, so the
        /// parent leg always sits before its children.
        /// </summary>
        public TradeLeg ConvertTransToLeg(MTTradeTransaction trans, bool IsModify, bool recurse)
        {
            if (trans == null) return null;
            TradeLeg tl = new TradeLeg();
            tl.Symbol = trans.Symbol;
            // A negative remaining quantity is clamped to 0 before conversion to decimal.
            tl.Quantity = Convert.ToDecimal(Math.Max(0, trans.RemainingQTY));
            tl.CostMultiplier = trans.CostMultiplier;
            tl.Action = trans.Action;
            // When modifying, the transaction's ModifiedOrderType wins unless it is None, in which
            // case the original OrderType is kept; when not modifying the original is always used.
            OrderType ot = IsModify ? ((trans.ModifiedOrderType == OrderType.None) ? trans.OrderType : trans.ModifiedOrderType) : trans.OrderType;
            tl.OrderType = ot;
            // A limit below -1e10 is stored as 0 instead of being converted.
            tl.LimitPrice = (trans.LimitPrice < -1e10) ? 0 : Convert.ToDecimal(trans.LimitPrice);
            switch (ot)
            {
                case OrderType.TStop:
                case OrderType.TStopPT:
                case OrderType.TStopDLR:
                case OrderType.TStopTick:
                    // Trailing stop types take their stop value from TrailingParam and its basis
                    // from StopBasis instead of from the transaction's StopPrice.
                    tl.StopPrice = Convert.ToDecimal(trans.TrailingParam);
                    tl.StopPriceType = trans.StopBasis;
                    break;
                case OrderType.TStopLimit:
                    tl.StopPrice = Convert.ToDecimal(trans.TrailingParam);
                    tl.StopPriceType = trans.StopBasis;
                    // TStopLimit sets the limit from trans.LimitPrice again, with the same -1e10
                    // check as above.
                    tl.LimitPrice = (trans.LimitPrice < -1e10) ? 0 : Convert.ToDecimal(trans.LimitPrice);
                    // Only TStopLimit also copies a limit price basis.
                    tl.LimitPriceType = trans.LimitPriceType;
                    break;
                default:
                    // Every other order type takes StopPrice directly, with no basis set.
                    tl.StopPrice = Convert.ToDecimal(trans.StopPrice);
                    break;
            }

            tl.TIF = trans.TIF;
            tl.TIFDate = trans.TIFDT;
            tl.Routing = trans.Routing;
            // A display size of 0 becomes null on the leg; any other value is copied as a decimal.
            if (trans.DisplaySize == 0) tl.DisplaySize = null; else tl.DisplaySize = (decimal)trans.DisplaySize;
            // None is stored as null through the backing field, while any other value goes through
            // the SpInstructions property.
            if (trans.SpInstructions == OrderSpInstructions.None) tl._spInstructions = null; else tl.SpInstructions = trans.SpInstructions;
            if (recurse)
            {
                AddLeg(tl);
                if (trans.ChildTransactions != null)
                {
                    // The children are copied into a new list before the loop, so the loop walks
                    // that copy rather than the transaction's own collection.
                    List<MTTradeTransaction> ct = new List<MTTradeTransaction>(trans.ChildTransactions);
                    foreach (MTTradeTransaction ct1 in ct)
                    {
                        ConvertTransToLeg(ct1, IsModify, true);
                    }
                }
            }
            // With recurse false the leg is only returned; the caller must add it with AddLeg if
            // it belongs on the order.
            return tl;
        }


        /// <summary>
        /// Kept only in memory; XmlIgnore and JsonIgnore leave it out of both serialized forms.
        /// </summary>
        [DefaultValue(false)]
        [XmlIgnore]
        [JsonIgnore]
        public bool Transmitted { get; set; }

        [DefaultValue(false)]
        public bool NotifyOnErrorsOnly { get; set; }
        /// <summary>
        /// The setter accepts only ModifyOrder, CancelOrder and NewOrder; any other value is
        /// dropped silently and the previous type stays, which after construction is at least
        /// NewOrder.
        /// </summary>
        public override TradeCommandType CommandType
        {
            get { return _commandType; }
            set
            {
                switch (value)
                {
                    case TradeCommandType.ModifyOrder:
                    case TradeCommandType.CancelOrder:
                    case TradeCommandType.NewOrder:
                        _commandType = value; break;
                    default: return;
                }
            }
        }

        string _clientOrderID = null;

        public string ClientOrderID
        {
            get
            {

                // Reading the property has a side effect: null, whitespace or "0" is replaced by
                // the next value of the shared counter, so serializing or copying an order fixes
                // its client ID at that moment.
                if (string.IsNullOrWhiteSpace(_clientOrderID) || _clientOrderID == "0") // we want a new one
                {
                    // Interlocked.Increment keeps IDs unique across threads; InvariantCulture
                    // keeps the digits free of culture formatting.
                    _clientOrderID = Interlocked.Increment(ref _nextClientOrderID).ToString(CultureInfo.InvariantCulture);
                }

                return _clientOrderID;
            }
            // The setter stores any value, including "0" or blank, which the getter then replaces
            // on the next read.
            set { _clientOrderID = value; }
        }

        public string OrderID { get; set; }

        public string OrderRef { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OrderConditionalType ConditionalType { get; set; }


        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DefaultValue(OrderComplexOptionType.None)]
        public OrderComplexOptionType ComplexOptType { get; set; }

        /// <summary>
        /// Computed from ConditionalType and excluded from JSON, so it is never read back from a
        /// saved order.
        /// </summary>
        [JsonIgnore]
        public bool IsConditional { get { return (ConditionalType != OrderConditionalType.None); } }
        [JsonIgnore]
        public bool IsComplexOption { get { return (ComplexOptType != OrderComplexOptionType.None); } }


        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OrderTimeInForce ComplexOptTIF { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OrderType ComplexOptOrderType { get; set; }

        public decimal ComplexOptPrice { get; set; }


        /// <summary>
        /// Only acts when there is more than one leg: legs whose CapID differs from capId are
        /// dropped and OrderID is reset from the first remaining leg's CapOrderID, or to null when
        /// no leg matches.
        /// </summary>
        public void RemoveAllLegsExcept(int capId)
        {
            if (_legs != null && _legs.Count > 1)
            {
                _legs.RemoveAll(a => a.CapID != capId);
                OrderID = GetLeg()?.CapOrderID;
            }
        }

        /// <summary>
        /// The legs in order; leg 0 is treated as the main leg by the description, value estimate,
        /// action update and GetTransaction.
        /// </summary>
        List<TradeLeg> _legs = new List<TradeLeg>();
        /// <summary>
        /// A non-negative index reads that position directly and throws when it is out of range; a
        /// negative index, the default, returns the first leg or null on an empty order.
        /// </summary>
        public TradeLeg GetLeg(int index = -1)
        {
            if (index >= 0) return _legs[index];
            if (_legs.Count == 0) return null;
            return _legs[0];
        }
        public List<TradeLeg> GetLegs()
        {
            // Returns a new list holding the same TradeLeg objects, so adding or removing on the
            // result leaves the order unchanged, but editing a leg edits the order's leg.
            return _legs.ToList();
        }
        public TradeLeg AddLeg()
        {
            TradeLeg leg = new TradeLeg();
            return AddLeg(leg);
        }

        public TradeLeg AddLeg(TradeLeg newLeg)
        {
            _legs.Add(newLeg);
            return newLeg;
        }
        public void ClearLegs()
        {
            _legs.Clear();
        }

        /// <summary>
        /// CapID of the leg to wrap in &lt;b&gt; tags in descriptions; set by GetDescription(int)
        /// and kept for later calls of GetDescription().
        /// </summary>
        int _BoldCapID = -1;

        public void RemoveLeg(TradeLeg leg)
        {
            // Removes by reference, using the first matching entry.
            _legs.Remove(leg);
        }

        public void RemoveLeg(int index)
        {
            // Out-of-range indexes are ignored silently, unlike GetLeg(index), which throws.
            if (index >= 0 && index < _legs.Count) _legs.RemoveAt(index);
        }

        /// <summary>
        /// Exposes the live list under the name Legs for both JSON and XML, so serializers read and
        /// replace the same list the other members use.
        /// </summary>
        [JsonProperty(PropertyName = "Legs")]
        [XmlElement("Legs")]
        public List<TradeLeg> XMLlegs
        {
            get { return _legs; }
            set { _legs = value; }
        }

        /// <summary>
        /// Overwrites the symbol on every leg; a blank value leaves all legs unchanged.
        /// </summary>
        public void SetSymbol(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || _legs == null) return;
            foreach (TradeLeg leg in _legs)
            {
                leg.Symbol = value;
            }
        }

        public string Symbol => GetSymbol();
        /// <summary>
        /// Returns the first non-blank leg symbol, so legs with an empty symbol are skipped; null
        /// when no leg has one.
        /// </summary>
        public string GetSymbol()
        {
            if (_legs == null) return null;
            foreach (TradeLeg leg in _legs)
            {
                if (!string.IsNullOrWhiteSpace(leg.Symbol)) return leg.Symbol;
            }
            return null;
        }

        [XmlIgnore]
        [JsonIgnore]
        public int Count { get { return _legs.Count; } }


        /// <summary>
        /// Serializes the whole order; UpdateLegActionQTY uses this text in its error log.
        /// </summary>
        public override string ToString()
        {
            return Serializer.Serialize(this, true, false);
        }
        /// <summary>
        /// OCA and OTA need exactly 2 legs, OTT, OTOCA and OTOTA exactly 3, and any other type at
        /// least 1; GetDescription uses this to decide whether it can index the fixed leg
        /// positions.
        /// </summary>
        public virtual bool ValidateNumLegs()
        {
            switch (ConditionalType)
            {
                case OrderConditionalType.OCA:
                case OrderConditionalType.OTA:
                    if (Count != 2) return false;
                    break;
                case OrderConditionalType.OTT:
                case OrderConditionalType.OTOCA:
                case OrderConditionalType.OTOTA:
                    if (Count != 3) return false;
                    break;
                default:
                    if (Count < 1) return false;
                    break;
            }
            return true;
        }

        public string GetDescription(int BoldCapID)
        {
            // The bold CapID is stored on the order, so it also applies to later calls of
            // GetDescription() without an argument.
            _BoldCapID = BoldCapID;
            return GetDescription();
        }
        /// <summary>
        /// Builds a multi-line description: conditional orders with the right leg count get a
        /// labelled layout, and everything else gets a numbered leg list; leg text comes from
        /// TradeLeg.GetDescription.
        /// </summary>
        public override string GetDescription()
        {
            // Empty orders yield null rather than an empty string.
            if (Count == 0) return null;
            StringBuilder sb = new StringBuilder();
            if (ConditionalType != OrderConditionalType.None && ValidateNumLegs())
            {
                switch (ConditionalType)
                {
                    case OrderConditionalType.OCA:

                        // Two legs with opposite actions on the same symbol, one StopMarket and
                        // one Limit, are labelled BRACKET; any other OCA pair is labelled with the
                        // conditional type name.
                        if ((_legs[0].Action != _legs[1].Action) && (_legs[0].Symbol == _legs[1].Symbol) &&
                            (  (_legs[0].OrderType == OrderType.StopMarket && _legs[1].OrderType == OrderType.Limit) || (_legs[1].OrderType == OrderType.StopMarket && _legs[0].OrderType == OrderType.Limit)))
                        {
                            sb.Append("BRACKET: ");
                        }
                        else
                            sb.AppendFormat("{0}: ", ConditionalType);
                        // Holds an open and close tag pair per leg, filled only for the leg whose
                        // CapID matches _BoldCapID, so at most the matching legs are wrapped in
                        // <b>.
                        string[] bold = { _legs[0].CapID == _BoldCapID ? "<b>" : "", _legs[0].CapID == _BoldCapID ? "</b>" : "", _legs[1].CapID == _BoldCapID ? "<b>" : "",_legs[1].CapID == _BoldCapID ? "</b>" : ""};
                        // Legs flagged ToModify get an "(m)" marker after their leg number.
                        string[] mod = { _legs[0].ToModify ? "(m)" : "", _legs[1].ToModify ? "(m)" : "" };

                        // The text is assembled by concatenation and passed as the format string
                        // with no arguments.
                        sb.AppendFormat("\r\nLEG 1"+mod[0] +": " + bold[0] + _legs[0].GetDescription(true) + bold[1] + "\r\nLEG 2"+mod[1] +": " + bold[2] + _legs[1].GetDescription(true) + bold[3], Array.Empty<object>());
                        break;
                    case OrderConditionalType.OTA:
                        string[] bold1 = { _legs[0].CapID == _BoldCapID ? "<b>" : "", _legs[0].CapID == _BoldCapID ? "</b>" : "", _legs[1].CapID == _BoldCapID ? "<b>" : "",_legs[1].CapID == _BoldCapID ? "</b>" : ""};
                        string[] mod1 = { _legs[0].ToModify ? "(m)" : "", _legs[1].ToModify ? "(m)" : "" };
                        sb.AppendFormat("OTA\r\nLEG 1" + mod1[0] + ": " + bold1[0] + _legs[0].GetDescription(true) + bold1[1] + "\r\nLEG 2" + mod1[1] + ": " + bold1[2] + _legs[1].GetDescription(true) + bold1[3], Array.Empty<object>());
                        break;
                    case OrderConditionalType.OTT:
                    case OrderConditionalType.OTOCA:
                    case OrderConditionalType.OTOTA:
                        string[] bold2 = { _legs[0].CapID == _BoldCapID ? "<b>" : "", _legs[0].CapID == _BoldCapID ? "</b>" : "", _legs[1].CapID == _BoldCapID ? "<b>" : "",_legs[1].CapID == _BoldCapID ? "</b>" : "" ,
                            _legs[2].CapID == _BoldCapID ? "<b>" : "",_legs[2].CapID == _BoldCapID ? "</b>" : ""};
                        string[] mod2 = { _legs[0].ToModify ? "(m)" : "", _legs[1].ToModify ? "(m)" : "",_legs[2].ToModify ? "(m)" : "" };
                        // For OTOCA, legs 2 and 3 with the same action on the same symbol, one
                        // StopMarket and one Limit, are shown as a trigger leg followed by a
                        // BRACKET pair; otherwise the three legs are listed plainly.
                        if ((ConditionalType == OrderConditionalType.OTOCA) && (_legs[1].Action == _legs[2].Action) && (_legs[1].Symbol == _legs[2].Symbol) &&
                            ((_legs[1].OrderType == OrderType.StopMarket && _legs[2].OrderType == OrderType.Limit) || (_legs[2].OrderType == OrderType.StopMarket && _legs[1].OrderType == OrderType.Limit)))
                        {
                            sb.AppendFormat(
                                $"{ConditionalType}:\r\n" +
                                $"{bold2[0]}LEG 1{mod2[0]}: {_legs[0].GetDescription(true)}{bold2[1]} \r\n" +
                                $" + " +
                                $"BRACKET:\r\n" +
                                $"{bold2[2]}LEG 2{mod2[1]}: {_legs[1].GetDescription(true)}{bold2[3]}\r\n" +
                                $"{bold2[4]}LEG 3{mod2[2]}: {_legs[2].GetDescription(true)}{bold2[5]}", Array.Empty<object>());

                        }
                        else
                        {
                            sb.AppendFormat(
                                $"{ConditionalType}:\r\n" +
                                $"{bold2[0]}LEG 1: {_legs[0].GetDescription(true)}{bold2[1]} \r\n" +
                                $"{bold2[2]}LEG 2: {_legs[1].GetDescription(true)}{bold2[3]}\r\n" +
                                $"{bold2[4]}LEG 3: {_legs[2].GetDescription(true)}{bold2[5]}", Array.Empty<object>());
                        }
                        break;
                    case OrderConditionalType.OCA | OrderConditionalType.OTA:
                        break;
                }
            }
            else
            {
                bool showTIF = true;
                // Complex option orders start with a header of option type, order type and, for
                // priced types, price and TIF; showTIF then turns off the TIF on each leg line,
                // since it is given once in the header.
                if (ComplexOptType != OrderComplexOptionType.None)
                {
                    sb.Append(string.Format("{0} Option, {1}", ComplexOptType, ComplexOptOrderType));
                    switch (ComplexOptOrderType)
                    {
                        case OrderType.Market:
                        case OrderType.MOO:
                        case OrderType.MOC:
                        case OrderType.NetZero:
                            break;
                        default:
                            sb.Append(string.Format(" @ {0} {1}\r\n", ComplexOptPrice, ComplexOptTIF));
                            break;
                    }
                    sb.Append(string.Format(" {0}\r\n", ComplexOptTIF));
                    showTIF = false;
                }
                // With several legs each gets its own "Leg n" line, numbered from 1; a single leg
                // is printed without a label and always with its TIF.
                if (Count > 1) // need to do linebreaks
                {
                    for (int i = 0; i < _legs.Count; i++)
                    {
                        if (i > 0) 
                        {
                            sb.Append("\r\n");
                        }
                        string[] bold = { _legs[i].CapID == _BoldCapID ? "<b>" : "", _legs[i].CapID == _BoldCapID ? "</b>" : "" };
                        string[] mod = {  _legs[i].ToModify ? "(m)" : "" };
                        sb.AppendFormat(string.Format("{0}Leg {1}{2}: {3}{4}", bold[0], i + 1, mod[0], _legs[i].GetDescription(showTIF), bold[1]), Array.Empty<object>());
                    }
                }
                else
                    sb.Append(_legs[0].GetDescription(true));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Estimates a signed order value from the first leg, negative for sells; currentPrice
        /// fills in for order types that carry no usable price of their own.
        /// </summary>
        public virtual decimal GetEstimatedValue(decimal currentPrice = 0)
        {
            decimal val = 0;
            decimal comparePrice = 0;
            // Complex options use 100 times the compare price, with no quantity; for example a
            // currentPrice of 2.5 gives 250, while NetZero and any unlisted type give 0.
            if (IsComplexOption) // if complex opt - do estimate based on option type
            {
                switch (ComplexOptOrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        comparePrice = currentPrice;
                        break;
                    case OrderType.NetCredit:
                    case OrderType.NetDebit:
                    case OrderType.Limit:
                        comparePrice = currentPrice;
                        break;
                    case OrderType.NetZero:
                        comparePrice = 0;
                        break;
                }
                val = comparePrice * 100;
                return val;
            }
            {
                // use LEG 1 - we assumed is main order for calculating risk est
                TradeLeg tl1 = GetLeg();
                // An empty order skips this block and returns 0.
                if (tl1 != null)
                {
                    bool isBuy = tl1.IsBuy;
                    bool isSell = tl1.IsSell;
                    switch (tl1.OrderType)
                    {
                        case OrderType.Market:
                        case OrderType.MOC:
                        case OrderType.MOO:
                        case OrderType.TStop:
                        case OrderType.TStopLimit:
                            comparePrice = currentPrice;
                            break;
                        case OrderType.Limit:
                        case OrderType.LOC:
                        case OrderType.LOO:
                            comparePrice = tl1.LimitPrice;
                            break;
                        case OrderType.TStopDLR:
                            comparePrice = currentPrice;
                            // Dollar trailing stops move the price by the stop amount: a buy at
                            // current 100 with stop 2 gives 102, a sell gives 98.
                            if (isBuy) comparePrice += tl1.StopPrice; else if (isSell) comparePrice -= tl1.StopPrice;
                            break;
                        case OrderType.TStopPT:
                            comparePrice = currentPrice;
                            // Percent trailing stops scale the price: a buy at current 100 with
                            // stop 5 gives 105, a sell gives 95.
                            if (isBuy) comparePrice = comparePrice + comparePrice * tl1.StopPrice / 100;
                            if (isSell) comparePrice = comparePrice - comparePrice * tl1.StopPrice / 100;
                            break;
                        case OrderType.StopLimit:
                            comparePrice = tl1.LimitPrice;
                            break;
                        case OrderType.StopMarket:
                            comparePrice = tl1.StopPrice;
                            break;
                        case OrderType.Bracket:
                            // Bracket legs take the higher of limit and stop for buys and the
                            // lower for sells.
                            if (isBuy) comparePrice = Math.Max(tl1.LimitPrice, tl1.StopPrice);
                            else if (isSell) comparePrice = Math.Min(tl1.LimitPrice, tl1.StopPrice);
                            break;
                        // Net price types and exercises leave comparePrice at 0, so their value is
                        // 0.
                        case OrderType.NetDebit: // debit positive num
                            break;
                        case OrderType.NetCredit: // credit neg num
                            break;
                        case OrderType.NetZero:
                            break;
                        case OrderType.Excercise:
                            break;
                    }
                    // Value is quantity times price times cost multiplier; for example a sell of
                    // 10 at limit 50 with multiplier 1 gives 500, then -500 after the sign flip.
                    val = tl1.Quantity * comparePrice * (decimal)tl1.CostMultiplier;
                    if (isSell) val *= -1;
                }
            }
            return val;
        }

        /// <summary>
        /// Copies conditional type, NotifyOnErrorsOnly, legs, client order ID, OrderRef and Misc
        /// onto targetOrder and returns it, or null for a null target; other fields of the target
        /// keep their values.
        /// </summary>
        public IOrder CopyDef(IOrder targetOrder)
        {
            if (targetOrder == null) return null;
            targetOrder.ConditionalType = ConditionalType;
            targetOrder.NotifyOnErrorsOnly = NotifyOnErrorsOnly;
            // Removes the target's legs one by one from the front until Count reaches 0, before
            // copies of this order's legs are added in the same order.
            while (targetOrder.Count > 0)
            {
                targetOrder.RemoveLeg(targetOrder.GetLeg());
            }
            foreach (TradeLeg tl in _legs)
            {
                targetOrder.AddLeg(tl.Copy());
            }
            // Reading ClientOrderID here generates one if this order has none yet, so source and
            // target end up sharing the same ID.
            targetOrder.ClientOrderID = ClientOrderID;
            targetOrder.OrderRef = OrderRef;
			// Misc is copied into a new TDictionary only when the target is an Order; other IOrder
			// implementations get no Misc.
			if(Misc!=null && targetOrder is Order)
                (targetOrder as Order).Misc = new Threaded.TDictionary<string, string>(Misc);
            return targetOrder;
        }



        /// <summary>
        /// Matches only another Order that passes the base comparison, has the same conditional
        /// type and leg count, and whose legs match pairwise in the same order.
        /// </summary>
        public override bool SameAs(ITradeCommand otherCommand)
        {
            Order oo = otherCommand as Order;
            if (oo == null) return false;
            if (!base.SameAs(oo)) return false;
            if (oo.ConditionalType != ConditionalType || Count != oo.Count) return false;
            for (int i = 0; i < _legs.Count; i++)
            {
                if (!GetLeg(i).SameAs(oo.GetLeg(i))) return false;
            }
            return true;
        }

        /// <summary>
        /// True for plain, limit and trailing stop types; bracket and limit types count as
        /// non-stops.
        /// </summary>
        public static bool IsStop(OrderType value)
        {
            switch (value)
            {
                case OrderType.StopMarket:
                case OrderType.StopLimit:
                case OrderType.TStop:
                case OrderType.TStopDLR:
                case OrderType.TStopPT:
                case OrderType.TStopTick:
                case OrderType.TStopLimit:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Rewrites leg actions to fit the current position (negative posQTY short, positive long,
        /// zero flat) and, when an exit leg would reverse the position and reversal is off, caps
        /// the quantities to the position size.
        /// </summary>
        public void UpdateLegActionQTY(decimal posQTY, bool allowReversal)
        {
            // determine the state of the position to adjust order type and qty (assume no position to start order.
            try
            {
                List<TradeLeg> legs = GetLegs();
                if (legs.Count == 0) return;
                int posDirection = 0; // none
                // Set when the order's opening leg acts against the current position, meaning it
                // would close it and could flip past zero.
                bool nrexits = false;
                if (posQTY < 0) posDirection = -1; else if (posQTY > 0) posDirection = 1;
                switch (ConditionalType)
                {
                    case OrderConditionalType.OTA:
                    case OrderConditionalType.OTOCA:
                    case OrderConditionalType.OTOTA:
                        switch (posDirection)
                        {
                            case -1:
                                // Against a short position a sell leg becomes Short and a buy
                                // becomes Cover; against a long one a sell becomes Sell and a buy
                                // Buy; when flat a sell becomes Short and a buy Buy.
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Cover;
                                if (legs.Count < 2) break;
                                // The second leg's action is chosen from the first leg's side,
                                // since it fires after the first leg has changed the position.
                                if (legs[0].IsSell)
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Cover;
                                else
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Buy;
                                nrexits = legs[0].IsBuy;
                                break;
                            case 1:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                if (legs.Count < 2) break;
                                if (legs[0].IsSell)
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Buy;
                                else
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                nrexits = legs[0].IsSell;
                                break;
                            default:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Buy;
                                if (legs.Count < 2) break;
                                if (legs[0].IsSell)
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Cover;
                                else
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                break;
                        }
                        // OTOCA gives leg 3 the same action as leg 2, since the two legs act in
                        // place of each other; OTOTA picks leg 3's action from leg 2's action and,
                        // after a Cover, from the starting position.
                        switch (ConditionalType)
                        {
                            case OrderConditionalType.OTOCA:
                                if (legs.Count < 3) break;
                                legs[2].Action = legs[1].Action;
                                break;
                            case OrderConditionalType.OTOTA:
                                if (legs.Count < 3) break;
                                switch (legs[1].Action)
                                {
                                    case OrderAction.Buy:
                                        legs[2].Action = legs[2].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                        break;
                                    case OrderAction.Sell:
                                        legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Buy;
                                        break;
                                    case OrderAction.Short:
                                        legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Cover;
                                        break;
                                    case OrderAction.Cover:
                                        switch (posDirection)
                                        {
                                            case -1:
                                                legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Cover;
                                                break;
                                            case 1:
                                                break;
                                            default:
                                                legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Buy;
                                                break;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                        break;
                    case OrderConditionalType.OTT:
                        // OTT legs 2 and 3 both follow from leg 1's side and the position, and
                        // nrexits is set when leg 1 opposes the position.
                        switch (posDirection)
                        {
                            case -1:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Cover;
                                if (legs.Count < 3) break;
                                if (legs[0].IsSell)
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Cover;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Cover;
                                }
                                else
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Buy;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Buy;
                                    nrexits = true;
                                }
                                break;
                            case 1:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                if (legs.Count < 3) break;
                                if (legs[0].IsSell)
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Buy;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Buy;
                                    nrexits = true;
                                }
                                else
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                }
                                break;
                            default:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Buy;
                                if (legs.Count < 3) break;
                                if (legs[0].IsSell)
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Short : OrderAction.Cover;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Short : OrderAction.Cover;
                                }
                                else
                                {
                                    legs[1].Action = legs[1].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                    legs[2].Action = legs[2].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                }
                                break;
                        }
                        break;
                    default:
                    case OrderConditionalType.None:
                    case OrderConditionalType.OCA:

                        switch (posDirection)
                        {
                            case -1:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Cover;
                                nrexits = legs[0].IsBuy;
                                break;
                            case 1:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Sell : OrderAction.Buy;
                                nrexits = legs[0].IsSell;
                                break;
                            default:
                                legs[0].Action = legs[0].IsSell ? OrderAction.Short : OrderAction.Buy;
                                break;
                        }
                        // OCA legs replace each other, so leg 2 takes leg 1's action.
                        if (ConditionalType == OrderConditionalType.OCA && legs.Count > 1) legs[1].Action = legs[0].Action;
                        break;

                }
                if (nrexits && !allowReversal) // do we would exit and reverse position and its not allwoed? if not allowed, then resize orders to close out the pos instead of reversing
                {
                    // Example: long 50 (posQTY = 50) with leg 1 selling 80 and reversal off
                    // becomes a sell of 50, and every other leg is set to 50 as well.
                    legs[0].Quantity = Math.Min(legs[0].Quantity, Math.Abs(posQTY));
                    for (int i = 1; i < legs.Count; i++)
                    {
                        legs[i].Quantity = legs[0].Quantity;
                    }
                }

            }
            catch (Exception e)
            {
                // msg stays null if serializing the order fails; that failure is logged on its own
                // and the original error is still logged after it.
                string msg = null;
                try
                {
                    msg = string.Format("UpdateLegActionQTY ERROR: posQTY={0}, allowReversal={1}, order=", posQTY, allowReversal);
                    msg += ToString();
                }
                catch (Exception e1)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e1);
                }
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, msg);
            }
        }


        /// <summary>
        /// A blank key is ignored; a null value removes the key, and Misc is created on first use
        /// only when there is something to store.
        /// </summary>
        public void AddMisc(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key) || (value == null && Misc == null)) return;
            if (Misc == null) Misc = new TDictionary<string, string>();
            if (value == null) Misc.Remove(key);
            else
                Misc[key] = value;
        }
        /// <summary>
        /// Returns null when Misc has not been created, the key is null or the key is missing.
        /// </summary>
        public string GetMisc(string key)
        {
            if (Misc != null && key != null)
            {
                string ret = null;
                if (Misc.TryGetValue(key, out ret)) return ret;
            }
            return null;
        }

        /// <summary>
        /// Both branches build the transaction from the first leg; GetLeg returns null on an empty
        /// order, so the order needs at least one leg here.
        /// </summary>
        public MTTradeTransaction GetTransaction()
        {
            MTTradeTransaction t = null;
            if (IsComplexOption)
            {
                t = GetLeg().GetTransaction();
            }
            else
            {
                t = GetLeg().GetTransaction();
            }
            return t;
        }

        /// <summary>
        /// Left out of JSON and created on demand by AddMisc; CopyDef copies it into a new
        /// dictionary.
        /// </summary>
        [JsonIgnore]
        public TDictionary<string,string> Misc = null;
    }
}
