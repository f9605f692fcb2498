using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Common interfaces shared between the Base Streamer which must be knowledgeable about all interfaced types
    /// </summary>
    public interface IOrder : ITradeCommand
    {
        string ClientOrderID { get; set; }

        string OrderID { get; set; }

        string OrderRef { get; set; }

        OrderConditionalType ConditionalType { get; set; }

        bool Transmitted { get; }

        bool NotifyOnErrorsOnly { get; set; }

        /// <summary>
        /// The index defaults to -1. How that value is resolved depends on the implementation.
        /// </summary>
        TradeLeg GetLeg(int index = -1);
        List<TradeLeg> GetLegs();
        TradeLeg AddLeg();
        TradeLeg AddLeg(TradeLeg newLeg);
        void RemoveLeg(TradeLeg leg);
        /// <summary>
        /// Two overloads remove a leg, either by instance or by integer leg ID.
        /// </summary>
        void RemoveLeg(int legID);

        int Count { get; }

        /// <summary>
        /// Copies this order's definition into the target and returns an order, so callers should
        /// use the returned value.
        /// </summary>
        IOrder CopyDef(IOrder targetOrder);
    }

    /// <summary>
    /// Simple leg of an order. Can represent both multi-leg complex order and profit/loss bracket complex order.
    /// </summary>
    public interface IOrderLeg
    {
        /// <summary>
        /// Symbol we are to trade.
        /// </summary>
        string Symbol { get; set; }

        /// <summary>
        /// ID of this order as seem from the platform's side.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        int CapID { get; set; }

        /// <summary>
        /// Order ID previously seen.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        string CapOrderID { get; set; }

        /// <summary>
        /// Signal that this specific leg needs to be updated.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        bool ToModify { get; set; }

        /// <summary>
        /// Shares to trade, with portfolio multiplier it may be the amount to send to the broker.
        /// </summary>
        decimal Quantity { get; set; }

        /// <summary>
        /// Specific action to take with this leg such as SELL, SHORT, COVER, BUY, etc.
        /// </summary>
        OrderAction Action { get; set; }

        /// <summary>
        /// Sugar sign, no affect on ToString;
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        bool IsBuy { get; }

        /// <summary>
        /// Sugar sign, no affect on ToString;
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        bool IsSell { get; }

        /// <summary>
        /// Type of order this is...Market or Limit and such.
        /// </summary>
        OrderType OrderType { get; set; }

        /// <summary>
        /// Limit price, only relevant for Limit and Stop Limit orders.
        /// </summary>
        decimal LimitPrice { get; set; }

        /// <summary>
        /// How the Limit Price value should be interpreted and what it means uniquely in relation to the current Market's bid and offer.
        /// By default it is Plain style and just means the first customer limit price in the queue.
        /// </summary>
        OrderPriceType LimitPriceType { get; set; }

        /// <summary>
        /// Stop price, only relevant for Stop Market and Stop Limit orders.
        /// </summary>
        decimal StopPrice { get; set; }

        /// <summary>
        /// How the Stop Price value should be interpreted and what it means uniquely in relation to the current Market's bid and offer.
        /// By default it is Plain style and just means the first customer stop price in the queue.
        /// </summary>
        OrderPriceType StopPriceType { get; set; }

        /// <summary>
        /// Routing instruction for the order entry.
        /// </summary>
        string Routing { get; set; }

        /// <summary>
        /// How many shares should be displayed.
        /// </summary>
        decimal? DisplaySize { get; set; }

        /// <summary>
        /// Time-in-force instruction...should this expire at the end of the day, or extended session (pre or afternoon) or remain GTC and so on.
        /// </summary>
        OrderTimeInForce TIF { get; set; }

        /// <summary>
        /// When to use a Specific TIF date for Date specific instructions.
        /// </summary>
        DateTime TIFDate { get; set; }

        /// <summary>
        /// Special instructions to add to the intended order submitted.
        /// </summary>
        OrderSpInstructions SpInstructions { get; set; }

        /// <summary>
        /// List of custom trade parameters as name/value pairs to use as required to transmit more abstract custom instructions to the broker.
        /// These are a last result if the more well defined options do not have all the information you need to complete the transactions.
        /// </summary>
        List<KeyValuePair<String, String>> CustomParams { get; set; }

        /// <summary>
        /// For Futures and Options, this value must be used as a multiplier against the price of the symbol in the ticket in order to
        /// acurately reflect the cost.
        /// </summary>
        double CostMultiplier { get; set; }

        string GetDescription(bool includeTIF = true);

        /// <summary>
        /// Copy and Reverse return new legs. Reverse is built from GetReverseAction, which flips
        /// the action.
        /// </summary>
        TradeLeg Copy();

        /// <summary>
        /// Compares the leg definition against another leg. The serialization-ignored tracking
        /// fields are platform state and may be left out of the comparison.
        /// </summary>
        bool SameAs(IOrderLeg targetLeg);

        OrderAction GetReverseAction();

        TradeLeg Reverse();
    }

    /// <summary>
    /// Interface all trade commands share, including orders, trades/fills, balance requests
    /// </summary>
    public interface ITradeCommand
    {
        /// <summary>
        /// Unique internal ID for this command.
        /// </summary>
        [JsonIgnore]
        string CommandID { get; }

        /// <summary>
        /// Type of command, New Order, Modify Order, etc.
        /// </summary>
        TradeCommandType CommandType { get; set; }

        /// <summary>
        /// Time this command was created
        /// </summary>
        DateTime CreateTime { get; }

        /// <summary>
        /// Account Key targeted for this command. Really the only account info required.
        /// </summary>
        string TargetAccountID { get; set; }

        /// <summary>
        /// Payload (JSON, etc) to carry along with this command.
        /// </summary>
        string Payload { get; set; }

        bool ManualRefresh { get; set; }

        /// <summary>
        /// Is this command a second attempt at an old command, replaying an old command?
        /// </summary>
        bool IsRetry { get; set; }

        String GetCommandActionDesc();

        String GetDescription();

        string GetLog();

        /// <summary>
        /// SameAs and SameAsHashCode must stay consistent: commands that are SameAs each other must
        /// give the same hash code.
        /// </summary>
        bool SameAs(ITradeCommand otherCommand);

        int SameAsHashCode();

        string getAPIReqID();
    }

    /// <summary>
    /// For bindings usage
    /// </summary>
    internal interface ITradeItemsChangedNotifier
    {
        void _onItemsChanged();
        void _onItemsChangedDetailed(ItemChangedDetailedArgs args);
    }

    public delegate void ItemChangedDetailedEventHandler(object sender, ItemChangedDetailedArgs args);

    public enum ItemChangedType
    {
        None, Pos, Trans
    }

}
