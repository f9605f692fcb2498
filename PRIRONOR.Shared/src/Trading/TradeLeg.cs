/*
 * Models one order leg: its symbol, quantity, action, order type, prices with their price types,
 * routing, time in force, special instructions and custom parameters. The serializer attributes
 * decide which of these go out as XML or JSON. A leg can be described as readable text,
 * deep-copied, compared value by value, reversed in direction, or turned into a pending
 * MTTradeTransaction. The cost multiplier is derived from the symbol unless a value other than 1
 * was set, and changing the symbol clears any set value. Two event-argument types come with it:
 * command notifications, where success means an Info event type, and fill events numbered by a
 * process-wide counter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
  /// <summary>
  /// DefaultValue attributes let the XML serializer omit members equal to their default; XmlIgnore
  /// and JsonIgnore members are never written.
  /// </summary>
  [Serializable]
  [DebuggerDisplay("Leg: {GetDescription()}")]
  public class TradeLeg : IOrderLeg
  {
    private string _symbol;
    private decimal _quantity;
    private decimal _stopPrice;

    /// <summary>
    /// Starts at double.MinValue, matching its DefaultValue, so an untouched value is left out of
    /// XML output.
    /// </summary>
    [DefaultValue(double.MinValue)]
    public double XOnChart = double.MinValue;

    /// <summary>
    /// Null means no special instructions were ever assigned. SpInstructions reads null as None,
    /// while SpInstructionsSET still tells an explicit None apart from never set.
    /// </summary>
    [JsonIgnore]
    public OrderSpInstructions? _spInstructions = null;

    private List<KeyValuePair<string, string>> _customParams = null;
    /// <summary>
    /// Zero means no multiplier has been set, so CostMultiplier derives one from the symbol.
    /// </summary>
    private double _costMultiplier = 0;

    public TradeLeg()
    {
      Action = OrderAction.None;
      OrderType = OrderType.None;
      TIF = OrderTimeInForce.None;
      _spInstructions = null;
    }

    [DefaultValue(0)]
    [XmlIgnore]
    [JsonIgnore]
    public int CapID { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public string CapOrderID { get; set; } // associated CAP OrderID used to link a CAP to a Trade Leg

    [XmlIgnore]
    [JsonIgnore]
    [DefaultValue(false)]
    public bool ToModify { get; set; }

    /// <summary>
    /// A different symbol clears the stored multiplier, so the next CostMultiplier read derives it
    /// from the new symbol. Setting the same symbol keeps it.
    /// </summary>
    public string Symbol { get => _symbol; set { if (_symbol != value) _costMultiplier = 0; _symbol = value; } }
    [DefaultValue(0)]
    public decimal Quantity { get => _quantity; set { _quantity = value; } }

    [DefaultValue(OrderAction.None)]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderAction Action { get; set; }

    /// <summary>
    /// Action is tested as a bit mask, so any action sharing a bit with AllBuys counts as a buy;
    /// the value is derived and never serialized.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public bool IsBuy { get { return (Action & OrderAction.AllBuys) != 0; } }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsSell { get { return (Action & OrderAction.AllSells) != 0; } }

    [JsonConverter(typeof(StringEnumConverter))]
    public OrderType OrderType { get; set; }

    public bool IsTStop { get { return MTTradeUtil.IsTStop(OrderType); } }

    [DefaultValue(0)]
    public decimal LimitPrice { get; set; }
    public string LimitPriceStringFromJSON { get; set; }
    public string StopPriceStringFromJSON { get; set; }

    [DefaultValue(OrderPriceType.None)]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderPriceType LimitPriceType { get; set; }

    [DefaultValue(0)]
    public decimal StopPrice
    {
      get { return _stopPrice; }
      set
      {
        _stopPrice = value;
      }
    }

    [DefaultValue(OrderPriceType.None)]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderPriceType StopPriceType { get; set; }

    public string Routing { get; set; }

    [DefaultValue((string)null)]
    public decimal? DisplaySize { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public OrderTimeInForce TIF { get; set; }

    [DefaultValue(typeof(DateTime), "")]
    public DateTime TIFDate { get; set; }

    [DefaultValue(OrderSpInstructions.None)]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderSpInstructions SpInstructions { get => _spInstructions.GetValueOrDefault(); set => _spInstructions = value; }

    public bool SpInstructionsSET { get => _spInstructions.HasValue; }


    /// <summary>
    /// The getter never returns null: after the list is set to null, the next read creates and
    /// keeps a new empty list.
    /// </summary>
    [JsonIgnore]
    public List<KeyValuePair<string, string>> CustomParams
    {
      get
      {
        // Instantiate if null
        if (_customParams == null)
          _customParams = new List<KeyValuePair<string, string>>();

        return _customParams;
      }
      set => _customParams = value;
    }


    /// <summary>
    /// The derived value is recomputed on every read and not cached. Options give 100, futures-like
    /// types ask MTSymbolContract, and all other types give 1.
    /// </summary>
    public double CostMultiplier
    {
      get
      {
        if (_costMultiplier == 0)
          switch (MTSymbolContract.GetSymbolType(Symbol))
          {
            case SymbolType.Option: return 100;
            case SymbolType.Future:
            case SymbolType.FutureOpt:
            case SymbolType.Bond:
            case SymbolType.Cmdty:
            case SymbolType.CFD:
              // A blank symbol gives 1 without building a contract.
              if (string.IsNullOrWhiteSpace(Symbol)) return 1;
              MTSymbolContract sym = new MTSymbolContract(Symbol);
              return sym.CostMultiplier;
            case SymbolType.Stock:
            case SymbolType.Index:
            case SymbolType.MutFund:
            case SymbolType.Warrant:
            case SymbolType.Cash:
            case SymbolType.Crypto:
            default: return 1;
          }

        return _costMultiplier;
      }
      // A value of 1 is stored as 0, so it reads back as the symbol-derived default. On an option
      // leg, setting 1 and then reading gives 100.
      set => _costMultiplier = value == 1 ? 0 : value;
    }

    /// <summary>
    /// Builds the text in a fixed order: action, quantity, symbol, option details, " at", type and
    /// prices, TIF, route, display size, then instructions. For a limit buy with a GTC TIF, the
    /// text reads as the action description, the quantity, the symbol, then "at LIMIT of
    /// &lt;price&gt; GTC".
    /// </summary>
    public virtual string GetDescription(bool includeTIF = true)
    {
      string qtyFormat = null, priceFormat = null;
      MTSymbolContract contract = new MTSymbolContract(Symbol);
      // Crypto symbols use their own quantity and price formats, and every number is formatted
      // with MTTradeManager.CurrentCulture.
      if (contract.SymbolType == SymbolType.Crypto)
      {
        qtyFormat = MTTradeManager.CRYPTOQTY_FORMAT;
        priceFormat = MTTradeManager.CRYPTOPRICE_FORMAT;
      }
      else
      {
        qtyFormat = MTTradeManager.QTY_FORMAT;
        priceFormat = MTTradeManager.PRICE_FORMAT;
      }
      StringBuilder sb = new StringBuilder();
      // A zero quantity prints as empty text. Option symbols get their contract description in
      // parentheses.
      sb.AppendFormat("{0} {1} {2}{3}", MTTradeUtil.GetActionDesc(Action), Quantity == decimal.Zero ? "" : Quantity.ToString(qtyFormat, MTTradeManager.CurrentCulture), Symbol, contract.SymbolType == SymbolType.Option ? " (" + contract.GetOptionDescription(null) + ")" : "");
      // A price type gets a leading space only when its text is not blank, so an empty type adds
      // nothing after the price.
      string spt = EnumUtil.GetEnumString(StopPriceType), lpt = EnumUtil.GetEnumString(LimitPriceType);
      if (!string.IsNullOrWhiteSpace(spt)) spt = " " + spt;
      if (!string.IsNullOrWhiteSpace(lpt)) lpt = " " + lpt;
      // With OrderType None the text ends at the symbol, apart from the TIF, route and other
      // trailing parts.
      if (OrderType != OrderType.None) sb.Append(" at");

      switch (OrderType)
      {
        case OrderType.Market: sb.Append(" MARKET"); break;
        case OrderType.Limit:
          sb.Append(" LIMIT");
          // A zero limit price leaves just " LIMIT" with no price.
          if (LimitPrice != decimal.Zero)
            sb.AppendFormat(" of {0}{1}", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), lpt);
          break;
        case OrderType.StopMarket:
          sb.Append(" STOP");
          if (StopPrice != decimal.Zero)
            sb.AppendFormat(" of {0}{1}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), spt);
          break;
        case OrderType.StopLimit:
          // One price is shown when stop equals limit or limit is zero. With stop 10 and limit
          // 10.5, both appear as " STOP of 10, LIMIT of 10.5" (in the price format).
          if (StopPrice == LimitPrice || LimitPrice == decimal.Zero)
          {
            sb.Append(" STOP LIMIT");
            if (StopPrice != decimal.Zero)
              sb.AppendFormat(" of {0}{1}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), spt);
          }
          else
            sb.AppendFormat(" STOP of {0}{1}, LIMIT of {2}{3}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), spt, LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), lpt);
          break;
        case OrderType.Bracket:
          // The prices are ordered by size, not by field. With LimitPrice 90 and StopPrice 110, a
          // buy shows PROFIT TARGET of 90, STOP of 110, and a sell shows target 110, stop 90. When
          // the action is neither buy nor sell, nothing follows " at".
          decimal hi = Math.Max(LimitPrice, StopPrice), lo = Math.Min(LimitPrice, StopPrice);
          if (IsBuy) sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", lo.ToString(priceFormat, MTTradeManager.CurrentCulture), hi.ToString(priceFormat, MTTradeManager.CurrentCulture));
          else if (IsSell) sb.AppendFormat(" PROFIT TARGET of {0}, STOP of {1}", hi.ToString(priceFormat, MTTradeManager.CurrentCulture), lo.ToString(priceFormat, MTTradeManager.CurrentCulture));
          break;
        case OrderType.TStop:
          sb.AppendFormat(" T-STOP of {0}{1}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), spt);
          break;
        case OrderType.TStopLimit:
          sb.AppendFormat(" T-STOP of {0}{1}, LIMIT Offset of {2}{3}", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), spt, LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), lpt);
          break;
        case OrderType.TStopDLR:
          // Trailing amounts get a unit suffix: pt for points, % for percent and tk for ticks.
          // Ticks use the quantity format.
          sb.AppendFormat(" T-STOP of {0} pt", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
          break;
        case OrderType.TStopPT:
          sb.AppendFormat(" T-STOP of {0} %", StopPrice.ToString(priceFormat, MTTradeManager.CurrentCulture));
          break;
        case OrderType.TStopTick:
          sb.AppendFormat(" T-STOP of {0} tk", StopPrice.ToString(qtyFormat, MTTradeManager.CurrentCulture));
          break;
        case OrderType.MOO:
          sb.Append(" MARKET On OPEN");
          break;
        case OrderType.MOC:
          sb.Append(" MARKET On CLOSE");
          break;
        case OrderType.LOO:
          sb.AppendFormat(" LIMIT of {0}{1} On OPEN", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), lpt);
          break;
        case OrderType.LOC:
          sb.AppendFormat(" LIMIT of {0}{1} On CLOSE", LimitPrice.ToString(priceFormat, MTTradeManager.CurrentCulture), lpt);
          break;
        // These types add nothing after " at".
        case OrderType.NetDebit:
          break;
        case OrderType.NetCredit:
          break;
        case OrderType.Excercise:
          break;
        default: break;
      }

      if (includeTIF)
      {
        // TIF is left out for market and on-open or on-close types, and also when it is Custom or
        // None. GTC and GTD add a date only when one is set, and the "d" pattern uses the thread's
        // current culture.
        switch (OrderType)
        {
          case OrderType.Market:
          case OrderType.MOC:
          case OrderType.LOC:
          case OrderType.MOO:
          case OrderType.LOO: break;
          default:
            if (TIF != OrderTimeInForce.Custom && TIF != OrderTimeInForce.None)
            {
              sb.AppendFormat(" {0}", TIF);
              switch (TIF)
              {
                case OrderTimeInForce.GTC:
                case OrderTimeInForce.GTD:
                  if (TIFDate > DateTime.MinValue)
                    sb.AppendFormat(" {0}", TIFDate.ToString(@"d"));
                  break;
              }
            }
            break;
        }
      }
      // SMART and AUTO routing are hidden in any letter case, as is a blank route.
      if (!string.IsNullOrWhiteSpace(Routing) && !Routing.Equals("SMART", StringComparison.InvariantCultureIgnoreCase) && !Routing.Equals("AUTO", StringComparison.InvariantCultureIgnoreCase))
        sb.AppendFormat(" Route to {0}", Routing);

      // Only a positive display size is shown; a null or zero size adds nothing.
      if (DisplaySize is decimal sz && sz > decimal.Zero)
        sb.AppendFormat(" Display Size {0}", sz.ToString(qtyFormat, MTTradeManager.CurrentCulture));

      if (SpInstructions != OrderSpInstructions.None) sb.AppendFormat(" {0}", SpInstructions);
      return sb.ToString();
    }

    /// <summary>
    /// Backing fields are written directly, so the Symbol setter's multiplier reset never runs on
    /// the copy. XOnChart and the two JSON price strings are not copied and keep their defaults.
    /// </summary>
    public TradeLeg Copy()
    {
      TradeLeg myos = new TradeLeg();
      myos._symbol = _symbol;
      myos._quantity = _quantity;
      myos._costMultiplier = _costMultiplier;
      myos.Action = Action;
      myos.OrderType = OrderType;
      myos.LimitPrice = LimitPrice;
      myos.LimitPriceType = LimitPriceType;
      myos.StopPrice = StopPrice;
      myos.StopPriceType = StopPriceType;
      myos.Routing = Routing;
      myos.DisplaySize = DisplaySize;
      myos.TIF = TIF;
      myos.TIFDate = TIFDate;
      myos._spInstructions = _spInstructions;
      myos.CapID = CapID;
      myos.CapOrderID = CapOrderID;
      myos.ToModify = ToModify;
      // Clearing the list and then reading CustomParams gives the copy its own new list, so it
      // never shares a list with the source. When the source has no list, the copy's list is
      // created on first read.
      myos.CustomParams = null;
      if (_customParams != null) foreach (var kvp in _customParams)
        {
          myos.CustomParams.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
        }
      return myos;
    }

    // Compare the values of this TradeLeg to another TradeLeg
    public bool SameAs(IOrderLeg target)
    {
      // CapID, CapOrderID, ToModify and XOnChart are not part of the comparison.
      if (target == null) return false;

      // CostMultiplier is compared through the property, so derived and stored values meet. An
      // option leg with nothing set equals one set to 100. Routing and Symbol are compared
      // case-sensitively.
      if (target.Symbol != Symbol ||
        target.Quantity != Quantity ||
        target.CostMultiplier != CostMultiplier ||
        target.Action != Action ||
        target.OrderType != OrderType ||
        target.LimitPrice != LimitPrice ||
        target.LimitPriceType != LimitPriceType ||
        target.StopPrice != StopPrice ||
        target.StopPriceType != StopPriceType ||
        target.Routing != Routing ||
        target.DisplaySize != DisplaySize ||
        target.TIF != TIF ||
        target.TIFDate != TIFDate ||
        target.SpInstructions != SpInstructions
        )
        return false;

      // The pairs must match in the same order: the same pairs in a different order do not compare
      // equal. Reading this leg's CustomParams creates an empty list if it had none.
      if (CustomParams.Count != target.CustomParams.Count) return false;
      for (int i = 0; i < CustomParams.Count; i++)
        if (CustomParams[i].Key != target.CustomParams[i].Key || CustomParams[i].Value != target.CustomParams[i].Value) return false;

      return true;
    }

    /// <summary>
    /// Each of the eight mapped actions pairs with its opposite, and applying the mapping twice
    /// gives back the original. Any other action, including combined flags, gives None.
    /// </summary>
    public OrderAction GetReverseAction()
    {
      OrderAction reverseAction = OrderAction.None;
      switch (Action)
      {
        case OrderAction.Buy: reverseAction = OrderAction.Sell; break;
        case OrderAction.Sell: reverseAction = OrderAction.Buy; break;
        case OrderAction.Short: reverseAction = OrderAction.Cover; break;
        case OrderAction.Cover: reverseAction = OrderAction.Short; break;
        case OrderAction.BuyOpen: reverseAction = OrderAction.SellClose; break;
        case OrderAction.SellClose: reverseAction = OrderAction.BuyOpen; break;
        case OrderAction.BuyClose: reverseAction = OrderAction.SellOpen; break;
        case OrderAction.SellOpen: reverseAction = OrderAction.BuyClose; break;
      }
      return reverseAction;
    }

    /// <summary>
    /// Changes this leg in place and returns it. Prices of type None (a plain price), OffsetPoints or OffsetTicks are
    /// negated, so 1.50 becomes -1.50. Market, trailing-stop and on-open or on-close types keep
    /// their prices.
    /// </summary>
    public TradeLeg Reverse()
    {
      // An action outside the eight mapped values becomes None here.
      Action = GetReverseAction();
      // LOO and LOC are not in this list, so their prices go through the price-type rules below.
      // Price types other than the three listed keep their values.
      switch (OrderType)
      {
        case OrderType.Market:
        case OrderType.TStop:
        case OrderType.TStopDLR:
        case OrderType.TStopPT:
        case OrderType.TStopTick:
        case OrderType.TStopLimit:
        case OrderType.MOC:
        case OrderType.MOO: break;
        default:
          switch (LimitPriceType)
          {
            case OrderPriceType.None:
            case OrderPriceType.OffsetPoints:
            case OrderPriceType.OffsetTicks: LimitPrice = -LimitPrice; break;
          }
          switch (StopPriceType)
          {
            case OrderPriceType.None:
            case OrderPriceType.OffsetPoints:
            case OrderPriceType.OffsetTicks: StopPrice = -StopPrice; break;
          }
          break;
      }
      return this;
    }

    /// <summary>
    /// Returns a new transaction in Pending status and leaves the leg unchanged. QTY and
    /// RemainingQTY both start at the full quantity.
    /// </summary>
    public MTTradeTransaction GetTransaction()
    {
      MTTradeTransaction tr = new MTTradeTransaction();
      tr.Symbol = Symbol;
      tr.OrderType = OrderType;
      tr.QTY = tr.RemainingQTY = Quantity.ToDouble();
      tr.TIF = TIF;
      tr.TIFDT = TIFDate;
      tr.LimitPrice = LimitPrice.ToDouble();
      tr.LimitPriceType = LimitPriceType;
      // Stop price and stop basis are copied only for stop and trailing-stop types. Other types,
      // Bracket included, leave them at the transaction's defaults.
      switch (tr.OrderType)
      {
        case OrderType.StopMarket:
        case OrderType.StopLimit:
        case OrderType.TStop:
        case OrderType.TStopDLR:
        case OrderType.TStopPT:
        case OrderType.TStopTick:
        case OrderType.TStopLimit:
          tr.StopPrice = StopPrice.ToDouble();
          tr.StopBasis = StopPriceType;
          break;
      }
      tr.Action = Action;
      tr.CostMultiplier = CostMultiplier;

      // A null display size becomes 0.
      tr.DisplaySize = DisplaySize.GetValueOrDefault().ToDouble();
      tr.SpInstructions = SpInstructions;
      tr.Routing = Routing;

      tr.StatusID = OrderStatus.Pending;
      return tr;
    }
  }

  /// <summary>
  /// Success and Info are the same thing: IsSuccess is true exactly when EventType is Info.
  /// </summary>
  public class TradeCmdNotifyEventArgs : EventArgs
  {
    public TradeCmdNotifyEventArgs()
    {
    }
    /// <summary>
    /// Text is kept only on failure; a successful notification has a null EventText.
    /// </summary>
    public TradeCmdNotifyEventArgs(ITradeCommand command, bool IsSuccess, string eventText)
    {
      Command = command;
      if (IsSuccess) EventType = MTErrorObj.ErrorTypes.Info;
      else
      {
        EventType = MTErrorObj.ErrorTypes.Error;
        EventText = eventText;
      }
    }
    /// <summary>
    /// Text is kept for any non-Info type when it is not null. Text over 1500 characters is cut
    /// with SubstringBefore(1500).
    /// </summary>
    public TradeCmdNotifyEventArgs(ITradeCommand command, MTErrorObj.ErrorTypes eventType, string eventText)
    {
      Command = command;
      EventType = eventType;
      if (EventType != MTErrorObj.ErrorTypes.Info && eventText != null)
      {
        {
          if (eventText.Length > 1500) eventText = eventText.SubstringBefore(1500);
          EventText = eventText;
        }
      }
    }

    public bool IsSuccess { get { return EventType == MTErrorObj.ErrorTypes.Info; } }

    public string StreamerID { get; set; }
    public ITradeCommand Command { get; set; }
    public MTErrorObj.ErrorTypes EventType { get; set; }
    public string EventText { get; set; }
    public bool Handled { get; set; }
  }

  /// <summary>
  /// Each instance takes a new EventID at construction, so IDs are distinct across threads.
  /// </summary>
  public class OrderFilledEventArgs : EventArgs
  {
    public OrderFilledEventArgs(MTTradeTransaction transaction, double filledQTY, double filledPrice)
    {
      // Interlocked.Increment returns the value after incrementing, so with the counter starting
      // at 1 the first event gets ID 2.
      EventID = Interlocked.Increment(ref _nextEventID);
      Transaction = transaction;
      FilledQTY = filledQTY;
      FilledPrice = filledPrice;
    }

    public long EventID { get; private set; }
    public MTTradeTransaction Transaction { get; private set; }
    public double FilledQTY { get; private set; }
    public double FilledPrice { get; private set; }

    private static long _nextEventID = 1;
  }
}
