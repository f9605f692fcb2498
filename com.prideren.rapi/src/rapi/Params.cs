/*
 * Parameter objects for bars, bracket tiers, orders, order changes, quotes, engine setup and
 * logging. The per-type order classes (limit, market, stop-limit, stop-market) are narrowed forms
 * that OrderParams turns into one full order through its converting constructors, fixing the order
 * type on the way. OrderParams and BracketParams carry validate methods that check required fields
 * and quantities; most other classes hold no logic. LoggerParams is read by the Logger
 * constructor, which derives the log file path and size limit from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.rapi
{
    public class BarParams
    {
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public BarType Type { get; set; }
        /// <summary>
        /// Stored apart from Type with no check between them; ReplayBarParams repeats the same
        /// pair.
        /// </summary>
        public int SpecifiedMinutes { get; set; }
        public object Context { get; set; }
    }

    /// <summary>
    /// Target and stop tiers plus their to-market and trailing settings; only the tier quantities
    /// and BracketType take part in validate.
    /// </summary>
    public class BracketParams
    {
        public string BracketType { get; set; }
        public string OrderOperationType { get; set; }
        public List<BracketTier> Stops { get; set; }
        public bool StopsToMarketAt { get; set; }
        public int StopsToMarketAtSsboe { get; set; }
        public int StopsToMarketAtUsecs { get; set; }
        public string StopsToMarketOnReject { get; set; }
        public List<BracketTier> Targets { get; set; }
        public int TargetsToMarketAfterPartialFillInSeconds { get; set; }
        /// <summary>
        /// Paired with the int above it as a separate bool, as are TrailingStopTriggerTicks and its
        /// Flag; validate reads neither member of either pair.
        /// </summary>
        public bool TargetsToMarketAfterPartialFillInSecondsFlag { get; set; }
        public bool TargetsToMarketAt { get; set; }
        public int TargetsToMarketAtSsboe { get; set; }
        public int TargetsToMarketAtUsecs { get; set; }
        public string TargetsToMarketWhenTouched { get; set; }
        public int TrailByPriceId { get; set; }
        public bool TrailingStop { get; set; }
        public int TrailingStopTriggerTicks { get; set; }
        public bool TrailingStopTriggerTicksFlag { get; set; }
        /// <summary>
        /// A bracket needs its type, and no more target or stop quantity than the entry order's.
        /// </summary>
        public bool validate(int iEntryQty)
        {
            // An empty or null type fails before any tier is summed.
            if (string.IsNullOrEmpty(BracketType))
                return false;
            int iTargetQty = 0, iStopQty = 0;
            // A null list counts as zero quantity. Tiers of 2 and 3 give 5, so with an entry
            // quantity of 5 this passes, while a stop list totalling 6 fails. Negative tier
            // quantities lower the sum.
            if (Targets != null)
                foreach (BracketTier oTier in Targets) iTargetQty += oTier.Qty;
            if (Stops != null)
                foreach (BracketTier oTier in Stops) iStopQty += oTier.Qty;
            // Each side is compared to the entry on its own rather than being added together, so
            // targets of 5 and stops of 5 both pass for an entry of 5.
            return iTargetQty <= iEntryQty && iStopQty <= iEntryQty;
        }
    }

    /// <summary>
    /// The fields a limit order needs; OrderParams(LimitOrderParams) copies them all and sets the
    /// order type to the limit constant.
    /// </summary>
    public class LimitOrderParams
    {
        public AccountInfo Account { get; set; }
        public string BuySellType { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        public int Qty { get; set; }
        public string Symbol { get; set; }
        public string Tag { get; set; }
        public string TradeRoute { get; set; }
        public string UserMsg { get; set; }
        public string UserTag { get; set; }
        public double Price { get; set; }
    }

    /// <summary>
    /// Read by the Logger constructor. An empty or null LogFileDir becomes the current directory,
    /// which is created if absent; LogBaseFileName is joined to it, and a MaxFileSize of zero or
    /// less disables rollover.
    /// </summary>
    public class LoggerParams
    {
        /// <summary>
        /// Untyped and null by default, unlike REngineParams.Listeners, which starts as an empty
        /// list; the Logger constructor does not read it.
        /// </summary>
        public object Listeners { get; set; }
        public string LogBaseFileName { get; set; }
        public string LogFileDir { get; set; }
        /// <summary>
        /// An int widened to long when the Logger stores it, then compared against the open
        /// stream's length in bytes.
        /// </summary>
        public int MaxFileSize { get; set; }
        public bool UseTraceSource { get; set; }
    }

    /// <summary>
    /// Same fields as LimitOrderParams without a price; after conversion, OrderParams.Price stays
    /// at 0.
    /// </summary>
    public class MarketOrderParams
    {
        public AccountInfo Account { get; set; }
        public string BuySellType { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        public int Qty { get; set; }
        public string Symbol { get; set; }
        public string Tag { get; set; }
        public string TradeRoute { get; set; }
        public string UserMsg { get; set; }
        public string UserTag { get; set; }
    }

    public class ModifyLimitOrderParams
    {
    }

    /// <summary>
    /// Carries an OrderNum with the account, instrument and values such as Price, Qty and
    /// TriggerPrice.
    /// </summary>
    public class ModifyOrderParams
    {
        public AccountInfo Account { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// MinQty, Qty and TrailByTicks each sit beside a bool named with Flag; nothing in this
        /// class ties a value to its flag, so setting one leaves the other as it was.
        /// </summary>
        public int MinQty { get; set; }
        public bool MinQtyFlag { get; set; }
        public string OrderNum { get; set; }
        public string OrderType { get; set; }
        public double Price { get; set; }
        public int Qty { get; set; }
        public bool QtyFlag { get; set; }
        public string Symbol { get; set; }
        public string TradingAlgorithm { get; set; }
        public int TrailByTicks { get; set; }
        public bool TrailByTicksFlag { get; set; }
        public string TriggerExchange { get; set; }
        public double TriggerPrice { get; set; }
        public string TriggerSymbol { get; set; }
        public string UserMsg { get; set; }
        public ModifyOrderParams(ModifyLimitOrderParams oParamsIn)
        {
        }
        public ModifyOrderParams(ModifyStopLimitOrderParams oParamsIn)
        {
        }
        public ModifyOrderParams(ModifyStopMarketOrderParams oParamsIn)
        {
        }
        public ModifyOrderParams()
        {
        }
    }

    public class ModifyStopLimitOrderParams
    {
    }

    public class ModifyStopMarketOrderParams
    {
    }

    /// <summary>
    /// Holds every order setting in one place. The shorter per-type classes convert into it, and
    /// any setting they lack keeps its default of null, zero or false.
    /// </summary>
    public class OrderParams
    {
        public string OrderType { get; set; }
        public CmpOperator TriggerCmpOperator { get; set; }
        public CmpOperator ReleaseConditionSizeCmpOperator { get; set; }
        public double ReleaseConditionSize { get; set; }
        public AccountInfo Account { get; set; }
        public string BuySellType { get; set; }
        /// <summary>
        /// Many ints here have a bool companion (CancelAfter, CancelSsboe, CancelUsecs, MaxShowQty,
        /// MinQty, ReleaseSsboe, ReleaseUsecs, ToMarketAfterPartialFillInSeconds); each pair is set
        /// independently, and validate reads none of them.
        /// </summary>
        public int CancelAfter { get; set; }
        public bool CancelAfterFlag { get; set; }
        public int CancelSsboe { get; set; }
        public bool CancelSsboeFlag { get; set; }
        public int CancelUsecs { get; set; }
        public bool CancelUsecsFlag { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        public int MaxShowQty { get; set; }
        public bool MaxShowQtyFlag { get; set; }
        public int MinQty { get; set; }
        public bool MinQtyFlag { get; set; }
        public double Price { get; set; }
        public int Qty { get; set; }
        public string ReleaseCommand { get; set; }
        public bool ReleaseCondition { get; set; }
        public double ReleaseConditionPrice { get; set; }
        public CmpOperator ReleaseConditionPriceCmpOperator { get; set; }
        public int ReleaseConditionPriceId { get; set; }
        public int ReleaseConditionSizeId { get; set; }
        public int ReleaseSsboe { get; set; }
        public bool ReleaseSsboeFlag { get; set; }
        public int ReleaseUsecs { get; set; }
        public bool ReleaseUsecsFlag { get; set; }
        public string RoutingInstructions { get; set; }
        public string Symbol { get; set; }
        public string Tag { get; set; }
        public int ToMarketAfterPartialFillInSeconds { get; set; }
        public bool ToMarketAfterPartialFillInSecondsFlag { get; set; }
        public bool ToMarketAtFlag { get; set; }
        public int ToMarketAtSsboe { get; set; }
        public int ToMarketAtUsecs { get; set; }
        public string ToMarketOnReject { get; set; }
        public string ToMarketWhenLimitPriceTouched { get; set; }
        public string TradeRoute { get; set; }
        public string TradingAlgorithm { get; set; }
        public int TrailByPriceId { get; set; }
        public int TrailByTicks { get; set; }
        public bool TrailingStop { get; set; }
        public string TriggerExchange { get; set; }
        public double TriggerPrice { get; set; }
        public int TriggerPriceId { get; set; }
        public string TriggerSymbol { get; set; }
        public string UserMsg { get; set; }
        public string UserTag { get; set; }
        /// <summary>
        /// An order needs an account, an instrument, a positive quantity and its type, side,
        /// duration and entry type.
        /// </summary>
        public bool validate()
        {
            // Account is tested for null first and && stops there, so AccountId is never read on a
            // null account. Price and TriggerPrice are not checked: a limit order with Qty 10 and
            // Price 0 passes, while Qty 0 fails.
            return Account != null && !string.IsNullOrEmpty(Account.AccountId)
                && !string.IsNullOrEmpty(Exchange) && !string.IsNullOrEmpty(Symbol) && Qty > 0
                && !string.IsNullOrEmpty(OrderType) && !string.IsNullOrEmpty(BuySellType)
                && !string.IsNullOrEmpty(Duration) && !string.IsNullOrEmpty(EntryType);
        }
        /// <summary>
        /// Each converting constructor copies the twelve fields shared by the per-type classes and
        /// then fixes OrderType from Constants. Account and Context are reference assignments, so
        /// the new object shares them with its source.
        /// </summary>
        public OrderParams(LimitOrderParams oParamsIn)
        {
            Account = oParamsIn.Account;
            BuySellType = oParamsIn.BuySellType;
            Context = oParamsIn.Context;
            Duration = oParamsIn.Duration;
            EntryType = oParamsIn.EntryType;
            Exchange = oParamsIn.Exchange;
            Qty = oParamsIn.Qty;
            Symbol = oParamsIn.Symbol;
            Tag = oParamsIn.Tag;
            TradeRoute = oParamsIn.TradeRoute;
            UserMsg = oParamsIn.UserMsg;
            UserTag = oParamsIn.UserTag;
            // Set after the copy, so the limit constant always wins; Price is the only extra field
            // for this type.
            OrderType = Constants.ORDER_TYPE_LIMIT;
            Price = oParamsIn.Price;
        }
        public OrderParams(MarketOrderParams oParamsIn)
        {
            Account = oParamsIn.Account;
            BuySellType = oParamsIn.BuySellType;
            Context = oParamsIn.Context;
            Duration = oParamsIn.Duration;
            EntryType = oParamsIn.EntryType;
            Exchange = oParamsIn.Exchange;
            Qty = oParamsIn.Qty;
            Symbol = oParamsIn.Symbol;
            Tag = oParamsIn.Tag;
            TradeRoute = oParamsIn.TradeRoute;
            UserMsg = oParamsIn.UserMsg;
            UserTag = oParamsIn.UserTag;
            OrderType = Constants.ORDER_TYPE_MARKET;
        }
        /// <summary>
        /// Stop-limit is the one conversion that copies both Price and TriggerPrice.
        /// </summary>
        public OrderParams(StopLimitOrderParams oParamsIn)
        {
            Account = oParamsIn.Account;
            BuySellType = oParamsIn.BuySellType;
            Context = oParamsIn.Context;
            Duration = oParamsIn.Duration;
            EntryType = oParamsIn.EntryType;
            Exchange = oParamsIn.Exchange;
            Qty = oParamsIn.Qty;
            Symbol = oParamsIn.Symbol;
            Tag = oParamsIn.Tag;
            TradeRoute = oParamsIn.TradeRoute;
            UserMsg = oParamsIn.UserMsg;
            UserTag = oParamsIn.UserTag;
            OrderType = Constants.ORDER_TYPE_STOP_LIMIT;
            Price = oParamsIn.Price;
            TriggerPrice = oParamsIn.TriggerPrice;
        }
        public OrderParams(StopMarketOrderParams oParamsIn)
        {
            Account = oParamsIn.Account;
            BuySellType = oParamsIn.BuySellType;
            Context = oParamsIn.Context;
            Duration = oParamsIn.Duration;
            EntryType = oParamsIn.EntryType;
            Exchange = oParamsIn.Exchange;
            Qty = oParamsIn.Qty;
            Symbol = oParamsIn.Symbol;
            Tag = oParamsIn.Tag;
            TradeRoute = oParamsIn.TradeRoute;
            UserMsg = oParamsIn.UserMsg;
            UserTag = oParamsIn.UserTag;
            OrderType = Constants.ORDER_TYPE_STOP_MARKET;
            // Only TriggerPrice is copied here, so Price stays 0.
            TriggerPrice = oParamsIn.TriggerPrice;
        }
        /// <summary>
        /// Leaves OrderType null, so validate returns false until it is set along with the other
        /// required fields.
        /// </summary>
        public OrderParams()
        {
        }
    }

    public class QuoteCancelParams
    {
        public AccountInfo Account { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string UserMsg { get; set; }
    }

    /// <summary>
    /// Two-sided price and quantity for one instrument and account. There is no validate method, so
    /// nothing here rejects a zero quantity or an ask below the bid.
    /// </summary>
    public class QuoteParams
    {
        public AccountInfo Account { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public double AskPrice { get; set; }
        public int AskQty { get; set; }
        public bool Bid { get; set; }
        public double BidPrice { get; set; }
        public int BidQty { get; set; }
        public string UserMsg { get; set; }
    }

    public class REngineParams
    {
        public RCallbacks AdmCallbacks { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add to it without creating one first; assigning
        /// null replaces it.
        /// </summary>
        public List<object> Listeners { get; set; } = new List<object>();
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string DmnSrvrAddr { get; set; }
        public string DomainName { get; set; }
        public string LicSrvrAddr { get; set; }
        public string LocBrokAddr { get; set; }
        /// <summary>
        /// A single path here, whereas LoggerParams splits directory and base file name.
        /// </summary>
        public string LogFilePath { get; set; }
        public string LoggerAddr { get; set; }
        public bool UseTraceSource { get; set; }
    }

    /// <summary>
    /// BarParams plus a StartSsboe and EndSsboe pair; nothing here checks that EndSsboe is not
    /// smaller than StartSsboe.
    /// </summary>
    public class ReplayBarParams
    {
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public BarType Type { get; set; }
        public int SpecifiedMinutes { get; set; }
        public int StartSsboe { get; set; }
        public int EndSsboe { get; set; }
        public object Context { get; set; }
    }

    public class SearchTerm
    {
    }

    /// <summary>
    /// Converted by OrderParams(StopLimitOrderParams), which keeps both prices.
    /// </summary>
    public class StopLimitOrderParams
    {
        public AccountInfo Account { get; set; }
        public string BuySellType { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        public int Qty { get; set; }
        public string Symbol { get; set; }
        public string Tag { get; set; }
        public string TradeRoute { get; set; }
        public string UserMsg { get; set; }
        public string UserTag { get; set; }
        public double Price { get; set; }
        public double TriggerPrice { get; set; }
    }

    /// <summary>
    /// The only per-type order class without Price; its conversion sets the stop-market order type.
    /// </summary>
    public class StopMarketOrderParams
    {
        public AccountInfo Account { get; set; }
        public string BuySellType { get; set; }
        public object Context { get; set; }
        public string Duration { get; set; }
        public string EntryType { get; set; }
        public string Exchange { get; set; }
        public int Qty { get; set; }
        public string Symbol { get; set; }
        public string Tag { get; set; }
        public string TradeRoute { get; set; }
        public string UserMsg { get; set; }
        public string UserTag { get; set; }
        public double TriggerPrice { get; set; }
    }
}
