/*
 * Holds the data objects handed to callbacks and the small helpers that build them from OMNM
 * notices. Most market-data classes pair a static isMatch, which tests only whether one or more
 * trigger fields are present, with an internal constructor that calls extract. extract rejects a
 * null notice, a null PriceRefData, or a NaN FtoqPrice, then reads exchange, symbol, the price
 * fields through Utils.extractPrice and the Ssboe/Usecs timestamp. Account and profit/loss classes
 * read ids and quantities without reference data. TickSizeTable and TickSizeRow keep the tick
 * bands of a tick size type and find the band holding a price.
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
    /// <summary>
    /// Identifies an account by three ids. getHash turns them into a single string key, and
    /// FcmIb.getHash produces the same first two parts.
    /// </summary>
    public class AccountInfo
    {
        public RmsInfo RmsInfo { get; set; }
        public AutoLiquidateInfo AutoLiquidateInfo { get; set; }
        public string FcmId { get; set; }
        public string IbId { get; set; }
        public string AccountId { get; set; }
        /// <summary>
        /// Reads the FCM (54013), IB (54014) and account (54008) ids of a notice.
        /// </summary>
        internal void extract(OMNM oNM)
        {
            FcmId = oNM.OMgetDataString(54013, 0);
            IbId = oNM.OMgetDataString(54014, 0);
            AccountId = oNM.OMgetDataString(54008, 0);
        }
        /// <summary>
        /// Key of the account in the engine's account list.
        /// </summary>
        public string getHash()
        {
            // Example: FcmId "F", IbId "I" and AccountId "A" give "F|I|A". A null id adds nothing,
            // since string concatenation treats null as empty, giving for instance "F||A".
            return FcmId + "|" + IbId + "|" + AccountId;
        }
        public AccountInfo(string sFcmId, string sIbId, string sAccountId)
        {
            FcmId = sFcmId;
            IbId = sIbId;
            AccountId = sAccountId;
        }
        /// <summary>
        /// Leaves all three ids null. Callers such as PnlInfo.extract fill them afterwards through
        /// extract.
        /// </summary>
        public AccountInfo()
        {
        }
    }

    public class AccountListInfo
    {
        /// <summary>
        /// RpCode is an int reply code stored as received. The Accounts collection is read-only, so
        /// callers cannot add or remove entries through it.
        /// </summary>
        public ReadOnlyCollection<AccountInfo> Accounts { get; set; }
        public object Context { get; set; }
        public int RpCode { get; set; }
    }

    public class AccountUpdateInfo
    {
        /// <summary>
        /// Account is created at construction, so extract can write into it at once without a null
        /// check.
        /// </summary>
        public AccountInfo Account { get; set; } = new AccountInfo();
        internal void extract(OMNM oNM)
        {
            // Only the account ids are read from the notice. AccountUpdateInfo has no other fields
            // to fill.
            Account.extract(oNM);
        }
    }

    public class AggregatorInfo
    {
    }

    public class AgreementListInfo
    {
    }

    /// <summary>
    /// Carries the alert's AlertType, ConnectionId, Exchange, Symbol, Message and RpCode. Every
    /// handler method here has an empty body, so calling any of them has no effect.
    /// </summary>
    public class AlertInfo
    {
        public void AccountList(AccountListInfo oInfo)
        {
        }
        public void AccountUpdate(AccountUpdateInfo oInfo)
        {
        }
        public void Aggregator(AggregatorInfo oInfo)
        {
        }
        public AlertType AlertType { get; set; }
        public void AskQuote(AskInfo oInfo)
        {
        }
        public void AutoLiquidate(AutoLiquidateInfo oInfo)
        {
        }
        public void AuxRefData(AuxRefDataInfo oInfo)
        {
        }
        public void Bar(BarInfo oInfo)
        {
        }
        public void BarReplay(BarReplayInfo oInfo)
        {
        }
        public void BestAskQuote(AskInfo oInfo)
        {
        }
        public void BestBidAskQuote(BidInfo oBid, AskInfo oAsk)
        {
        }
        public void BestBidQuote(BidInfo oInfo)
        {
        }
        public void BidQuote(BidInfo oInfo)
        {
        }
        public void BinaryContractList(BinaryContractListInfo oInfo)
        {
        }
        public void BracketReplay(BracketReplayInfo oInfo)
        {
        }
        public void BracketTierModify(BracketTierModifyInfo oInfo)
        {
        }
        public void BracketUpdate(BracketInfo oInfo)
        {
        }
        public void BustReport(OrderBustReport oReport)
        {
        }
        public void CancelReport(OrderCancelReport oReport)
        {
        }
        public void CloseMidPrice(CloseMidPriceInfo oInfo)
        {
        }
        public void ClosePrice(ClosePriceInfo oInfo)
        {
        }
        public void ClosingIndicator(ClosingIndicatorInfo oInfo)
        {
        }
        public ConnectionId ConnectionId { get; set; }
        public void Dbo(DboInfo oInfo)
        {
        }
        public void DboBookRebuild(DboBookRebuildInfo oInfo)
        {
        }
        public void EasyToBorrow(EasyToBorrowInfo oInfo)
        {
        }
        public void EasyToBorrowList(EasyToBorrowListInfo oInfo)
        {
        }
        public void EndQuote(EndQuoteInfo oInfo)
        {
        }
        public void EquityOptionStrategyList(EquityOptionStrategyListInfo oInfo)
        {
        }
        public string Exchange { get; set; }
        public void ExchangeList(ExchangeListInfo oInfo)
        {
        }
        public void ExecutionReplay(ExecutionReplayInfo oInfo)
        {
        }
        public void FailureReport(OrderFailureReport oReport)
        {
        }
        public void FillReport(OrderFillReport oReport)
        {
        }
        public void HighBidPrice(HighBidPriceInfo oInfo)
        {
        }
        public void HighPrice(HighPriceInfo oInfo)
        {
        }
        public void HighPriceLimit(HighPriceLimitInfo oInfo)
        {
        }
        public void InstrumentByUnderlying(InstrumentByUnderlyingInfo oInfo)
        {
        }
        public void InstrumentSearch(InstrumentSearchInfo oInfo)
        {
        }
        public void LimitOrderBook(OrderBookInfo oInfo)
        {
        }
        public void LineUpdate(LineInfo oInfo)
        {
        }
        public void LowAskPrice(LowAskPriceInfo oInfo)
        {
        }
        public void LowPrice(LowPriceInfo oInfo)
        {
        }
        public void LowPriceLimit(LowPriceLimitInfo oInfo)
        {
        }
        public void MarketMode(MarketModeInfo oInfo)
        {
        }
        public string Message { get; set; }
        public void MidPrice(MidPriceInfo oInfo)
        {
        }
        public void ModifyReport(OrderModifyReport oReport)
        {
        }
        public void NotCancelledReport(OrderNotCancelledReport oReport)
        {
        }
        public void NotModifiedReport(OrderNotModifiedReport oReport)
        {
        }
        public void OpenInterest(OpenInterestInfo oInfo)
        {
        }
        public void OpenOrderReplay(OrderReplayInfo oInfo)
        {
        }
        public void OpenPrice(OpenPriceInfo oInfo)
        {
        }
        public void OpeningIndicator(OpeningIndicatorInfo oInfo)
        {
        }
        public void OptionList(OptionListInfo oInfo)
        {
        }
        public void OrderHistoryDates(OrderHistoryDatesInfo oInfo)
        {
        }
        public void OrderReplay(OrderReplayInfo oInfo)
        {
        }
        public void OtherReport(OrderReport oReport)
        {
        }
        public void PasswordChange(PasswordChangeInfo oInfo)
        {
        }
        public void PnlReplay(PnlReplayInfo oInfo)
        {
        }
        public void PnlUpdate(PnlInfo oInfo)
        {
        }
        public void PositionExit(PositionExitInfo oInfo)
        {
        }
        public void PriceIncrUpdate(PriceIncrInfo oInfo)
        {
        }
        public void ProductRmsList(ProductRmsListInfo oInfo)
        {
        }
        public void ProjectedSettlementPrice(ProjectedSettlementPriceInfo oInfo)
        {
        }
        /// <summary>
        /// Takes a plain object rather than a typed info, so any value can be passed.
        /// </summary>
        public void Quote(object oInfo)
        {
        }
        public void QuoteReplay(QuoteReplayInfo oObj)
        {
        }
        public void RefData(RefDataInfo oInfo)
        {
        }
        public void RejectReport(OrderRejectReport oReport)
        {
        }
        public int RpCode { get; set; }
        public void SettlementPrice(SettlementPriceInfo oInfo)
        {
        }
        public void SingleOrderReplay(SingleOrderReplayInfo oInfo)
        {
        }
        public void SodUpdate(SodReport oReport)
        {
        }
        public void StatusReport(OrderStatusReport oReport)
        {
        }
        public void Strategy(StrategyInfo oInfo)
        {
        }
        public void StrategyList(StrategyListInfo oInfo)
        {
        }
        public string Symbol { get; set; }
        public void TradeCondition(TradeInfo oInfo)
        {
        }
        public void TradeCorrectReport(OrderTradeCorrectReport oReport)
        {
        }
        public void TradePrint(TradeInfo oInfo)
        {
        }
        public void TradeReplay(TradeReplayInfo oInfo)
        {
        }
        public void TradeRoute(TradeRouteInfo oInfo)
        {
        }
        public void TradeRouteList(TradeRouteListInfo oInfo)
        {
        }
        public void TradeVolume(TradeVolumeInfo oInfo)
        {
        }
        public void TriggerPulledReport(OrderTriggerPulledReport oReport)
        {
        }
        public void TriggerReport(OrderTriggerReport oReport)
        {
        }
        public void UserDefinedSpreadCreate(UserDefinedSpreadCreateInfo oInfo)
        {
        }
        public void UserProfile(UserProfileInfo oInfo)
        {
        }
        public void VolumeAtPrice(VolumeAtPriceInfo oInfo)
        {
        }
    }

    /// <summary>
    /// One ask level: the best ask (bQuote false) or a market depth ask update (bQuote
    /// true), with the price scaled by the reference data's FtoqPrice.
    /// </summary>
    public class AskInfo
    {
        /// <summary>
        /// extract leaves CallbackType, Context and UpdateType untouched. They keep whatever is
        /// assigned elsewhere, or their defaults: Undefined, null and Undefined.
        /// </summary>
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public int ImpliedSize { get; set; }
        public int NumOrders { get; set; }
        public double Price { get; set; }
        public int Size { get; set; }
        public int Ssboe { get; set; }
        public string Symbol { get; set; }
        public UpdateType UpdateType { get; set; }
        public int Usecs { get; set; }
        internal void extract(OMNM oNM, PriceRefData oPrd, bool bQuote)
        {
            // Both checks run before any property is written. A call that throws leaves the object
            // exactly as it was.
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            // A NaN FtoqPrice is rejected up front, so no price is ever read without a usable
            // scale in the reference data.
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            int iSize, iImpliedSize, iNumOrders;
            // With bQuote true, the price, size, implied size and order count come from the
            // MNM_MARKET_DEPTH_ASK_* fields. With bQuote false, they come from the MNM_ASK_*
            // fields. The timestamp fields are the same in both cases.
            Price = Utils.extractPrice(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_ASK_PRICE : FieldIds.MNM_ASK_PRICE, 0, oPrd);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_ASK_SIZE : FieldIds.MNM_ASK_SIZE, 0, 0, out iSize);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_IMPLICIT_ASK_SIZE : FieldIds.MNM_ASK_IMPLICIT_SIZE, 0, 0, out iImpliedSize);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_ASK_NO_OF_ORDERS : FieldIds.MNM_ASK_NO_OF_ORDERS, 0, 0, out iNumOrders);
            // The values go through locals first because C# cannot pass a property as an out
            // argument.
            Size = iSize;
            ImpliedSize = iImpliedSize;
            NumOrders = iNumOrders;
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        /// <summary>
        /// The one-argument form tests for the best ask price field, matching the bQuote false path
        /// of extract.
        /// </summary>
        internal static bool isMatch(OMNM oNM)
        {
            return isMatch(oNM, false);
        }
        internal static bool isMatch(OMNM oNM, bool bQuote)
        {
            // Only presence is tested. A notice holding the price field matches even when its
            // other ask fields are absent.
            return oNM.OMgetFieldCount(bQuote ? FieldIds.MNM_MARKET_DEPTH_ASK_PRICE : FieldIds.MNM_ASK_PRICE) > 0;
        }
        /// <summary>
        /// The constructor runs extract directly, so its exceptions escape from the constructor and
        /// no object is returned.
        /// </summary>
        internal AskInfo(OMNM oNM, PriceRefData oPrd, bool bQuote)
        {
            extract(oNM, oPrd, bQuote);
        }
        /// <summary>
        /// Leaves numbers at 0 and strings null. It builds an ask without a notice.
        /// </summary>
        public AskInfo()
        {
        }
    }

    public class AutoLiquidateInfo
    {
        internal void extract(OMNM oNM)
        {
        }
    }

    public class AuxRefDataInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string LastTradingDate { get; set; }
        /// <summary>
        /// Matches on the last trading date field alone.
        /// </summary>
        internal static bool isMatch(OMNM oNM)
        {
            return oNM.OMgetFieldCount(FieldIds.MNM_LAST_TRADING_DATE) > 0;
        }
        /// <summary>
        /// Reads only strings, so it needs no PriceRefData and makes no FtoqPrice check.
        /// </summary>
        internal AuxRefDataInfo(OMNM oNM)
        {
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            LastTradingDate = oNM.OMgetDataString(FieldIds.MNM_LAST_TRADING_DATE, 0);
        }
        public AuxRefDataInfo()
        {
        }
    }

    /// <summary>
    /// Holds a bar replay reply: the instrument, bar type and time range given as StartSsboe and
    /// EndSsboe, plus the caller's Context and the reply code.
    /// </summary>
    public class BarReplayInfo
    {
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public BarType Type { get; set; }
        public int StartSsboe { get; set; }
        public int EndSsboe { get; set; }
        public object Context { get; set; }
        public int RpCode { get; set; }
    }

    /// <summary>
    /// One bid level: the best bid (bQuote false) or a market depth bid update (bQuote
    /// true), with the price scaled by the reference data's FtoqPrice.
    /// </summary>
    public class BidInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public int ImpliedSize { get; set; }
        public int NumOrders { get; set; }
        public double Price { get; set; }
        public int Size { get; set; }
        public int Ssboe { get; set; }
        public string Symbol { get; set; }
        public UpdateType UpdateType { get; set; }
        public int Usecs { get; set; }
        /// <summary>
        /// Follows the same steps as AskInfo.extract but on the bid fields. The null and NaN checks
        /// again come before any write.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd, bool bQuote)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            int iSize, iImpliedSize, iNumOrders;
            // bQuote switches every size and price field between the MNM_MARKET_DEPTH_BID_* set
            // and the MNM_BID_* set together. The two sets are never mixed.
            Price = Utils.extractPrice(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_BID_PRICE : FieldIds.MNM_BID_PRICE, 0, oPrd);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_BID_SIZE : FieldIds.MNM_BID_SIZE, 0, 0, out iSize);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_IMPLICIT_BID_SIZE : FieldIds.MNM_BID_IMPLICIT_SIZE, 0, 0, out iImpliedSize);
            Utils.extractInt32(oNM, bQuote ? FieldIds.MNM_MARKET_DEPTH_BID_NO_OF_ORDERS : FieldIds.MNM_BID_NO_OF_ORDERS, 0, 0, out iNumOrders);
            // The values go through locals because properties cannot be out arguments.
            Size = iSize;
            ImpliedSize = iImpliedSize;
            NumOrders = iNumOrders;
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            return isMatch(oNM, false);
        }
        internal static bool isMatch(OMNM oNM, bool bQuote)
        {
            // Presence of the chosen bid price field is the only test.
            return oNM.OMgetFieldCount(bQuote ? FieldIds.MNM_MARKET_DEPTH_BID_PRICE : FieldIds.MNM_BID_PRICE) > 0;
        }
        internal BidInfo(OMNM oNM, PriceRefData oPrd, bool bQuote)
        {
            extract(oNM, oPrd, bQuote);
        }
        public BidInfo()
        {
        }
    }

    public class DboBookRebuildInfo
    {
        /// <summary>
        /// Holds a reply describing an order book rebuild for one instrument at a price, with the
        /// caller's Context and the reply code.
        /// </summary>
        public object Context { get; set; }
        public string Exchange { get; set; }
        public double Price { get; set; }
        public int RpCode { get; set; }
        public string Symbol { get; set; }
    }

    public class DboInfo
    {
    }

    public class EasyToBorrowInfo
    {
        public string Symbol { get; set; }
    }

    public class EasyToBorrowListInfo
    {
    }

    public class EndQuoteInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// The closing message of a batch of quote updates: update type End, no quote in it.
        /// </summary>
        internal static bool isMatch(OMNM oNM)
        {
            // Decides from the update type string alone, through Utils.getUpdateType. No quote or
            // price field is consulted.
            return Utils.getUpdateType(oNM.OMgetDataString(FieldIds.MNM_UPDATE_TYPE, 0)) == UpdateType.End;
        }
        /// <summary>
        /// Reads only Exchange and Symbol, so it needs no reference data.
        /// </summary>
        internal EndQuoteInfo(OMNM oNM)
        {
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
        }
        public EndQuoteInfo()
        {
        }
    }

    public class EnvironmentInfo
    {
        /// <summary>
        /// Variables starts as an empty dictionary rather than null, so callers can add entries at
        /// once.
        /// </summary>
        public Dictionary<string, string> Variables { get; set; } = new Dictionary<string, string>();
        public object Context { get; set; }
        public string Key { get; set; }
    }

    public class EnvironmentListInfo
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string> Environments { get; set; } = new List<string>();
        public object Context { get; set; }
    }

    public class EquityOptionStrategyListInfo
    {
    }

    public class ExchangeListInfo
    {
    }

    public class ExecutionReplayInfo
    {
    }

    public class FcmIb
    {
        /// <summary>
        /// Example: ("F", "I") gives "F|I", the same text that starts AccountInfo.getHash for an
        /// account of that FCM and IB.
        /// </summary>
        public static string getHash(string sFcmId, string sIbId) { return sFcmId + "|" + sIbId; }
        public string FcmId { get; set; }
        public string IbId { get; set; }
        /// <summary>
        /// Internal, so it is reachable only from inside this assembly.
        /// </summary>
        internal TradeRouteWatchCtx TradeRouteWatchCtx { get; set; }
    }

    /// <summary>
    /// Highest bid price of the session for one symbol, scaled by FtoqPrice.
    /// </summary>
    public class HighBidPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Same guarded pattern as the other price infos. It reads the highest bid field and the
        /// timestamp.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_HIGHEST_BID_PRICE, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches on the highest bid price field alone.
            return oNM.OMgetFieldCount(FieldIds.MNM_HIGHEST_BID_PRICE) > 0;
        }
        internal HighBidPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public HighBidPriceInfo()
        {
        }
    }

    /// <summary>
    /// Session high price for one symbol, scaled by the reference data's FtoqPrice.
    /// </summary>
    public class HighPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Checks the arguments, then reads the session high through Utils.extractPrice together
        /// with the shared timestamp fields.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_HIGH_PRICE, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the high price field.
            return oNM.OMgetFieldCount(FieldIds.MNM_HIGH_PRICE) > 0;
        }
        internal HighPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public HighPriceInfo()
        {
        }
    }

    /// <summary>
    /// Upper price limit for one symbol, scaled by FtoqPrice.
    /// </summary>
    public class HighPriceLimitInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Reads the high price limit field. A null notice, a null reference data or a NaN
        /// FtoqPrice throws before any write.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_HIGH_PRICE_LIMIT, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the high price limit field.
            return oNM.OMgetFieldCount(FieldIds.MNM_HIGH_PRICE_LIMIT) > 0;
        }
        internal HighPriceLimitInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public HighPriceLimitInfo()
        {
        }
    }

    public class InstrumentByUnderlyingInfo
    {
    }

    public class InstrumentSearchInfo
    {
    }

    /// <summary>
    /// Lowest ask price of the session for one symbol, scaled by FtoqPrice.
    /// </summary>
    public class LowAskPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Reads the lowest ask field, following the same guard-then-read order as
        /// HighBidPriceInfo.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_LOWEST_ASK_PRICE, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the lowest ask price field.
            return oNM.OMgetFieldCount(FieldIds.MNM_LOWEST_ASK_PRICE) > 0;
        }
        internal LowAskPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public LowAskPriceInfo()
        {
        }
    }

    /// <summary>
    /// Session low price for one symbol, scaled by the reference data's FtoqPrice.
    /// </summary>
    public class LowPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Reads the session low field. The argument checks run before any property changes.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_LOW_PRICE, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the low price field.
            return oNM.OMgetFieldCount(FieldIds.MNM_LOW_PRICE) > 0;
        }
        internal LowPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public LowPriceInfo()
        {
        }
    }

    /// <summary>
    /// Lower price limit for one symbol, scaled by FtoqPrice.
    /// </summary>
    public class LowPriceLimitInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Reads the low price limit field with the same guards as HighPriceLimitInfo.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_LOW_PRICE_LIMIT, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the low price limit field.
            return oNM.OMgetFieldCount(FieldIds.MNM_LOW_PRICE_LIMIT) > 0;
        }
        internal LowPriceLimitInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public LowPriceLimitInfo()
        {
        }
    }

    /// <summary>
    /// Market mode (trading state) of one symbol.
    /// </summary>
    public class MarketModeInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public string MarketMode { get; set; }
        internal void extract(OMNM oNM)
        {
            // Only the notice is checked. The market mode is read as a string and is not scaled.
            if (oNM == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            MarketMode = oNM.OMgetDataString(FieldIds.MNM_MARKET_MODE, 0);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            return oNM.OMgetFieldCount(FieldIds.MNM_MARKET_MODE) > 0;
        }
        /// <summary>
        /// oPrd is accepted but never used, so a null or NaN reference data does not cause a throw
        /// here.
        /// </summary>
        internal MarketModeInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM);
        }
        public MarketModeInfo()
        {
        }
    }

    /// <summary>
    /// Mid prices of the session for one symbol, scaled by FtoqPrice; the percent change is a ratio and is not scaled.
    /// </summary>
    public class MidPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double OpenPrice { get; set; }
        public double HighPrice { get; set; }
        public double LowPrice { get; set; }
        public double LastPrice { get; set; }
        public double NetChange { get; set; }
        public double PercentChange { get; set; }
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            // Each of the four mid prices and the net change goes through Utils.extractPrice with
            // the reference data.
            OpenPrice = Utils.extractPrice(oNM, FieldIds.MNM_OPEN_MID_PRICE, 0, oPrd);
            HighPrice = Utils.extractPrice(oNM, FieldIds.MNM_HIGH_MID_PRICE, 0, oPrd);
            LowPrice = Utils.extractPrice(oNM, FieldIds.MNM_LOW_MID_PRICE, 0, oPrd);
            LastPrice = Utils.extractPrice(oNM, FieldIds.MNM_LAST_MID_PRICE, 0, oPrd);
            NetChange = Utils.extractPrice(oNM, FieldIds.MNM_MID_PRICE_NET_CHANGE, 0, oPrd);
            double dPercentChange;
            // The percent change is read with Utils.extractDouble and gets no reference data.
            Utils.extractDouble(oNM, FieldIds.MNM_MID_PRICE_PERCENT_CHANGE, 0, out dPercentChange);
            PercentChange = dPercentChange;
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Any one of the four mid price fields is enough. A notice carrying only the last mid
            // price still matches, and extract then reads all five price fields regardless.
            return oNM.OMgetFieldCount(FieldIds.MNM_OPEN_MID_PRICE) > 0 || oNM.OMgetFieldCount(FieldIds.MNM_HIGH_MID_PRICE) > 0 ||
                   oNM.OMgetFieldCount(FieldIds.MNM_LOW_MID_PRICE) > 0 || oNM.OMgetFieldCount(FieldIds.MNM_LAST_MID_PRICE) > 0;
        }
        internal MidPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public MidPriceInfo()
        {
        }
    }

    /// <summary>
    /// Opening indicator for one symbol: the indicated price, scaled by FtoqPrice, and its size.
    /// </summary>
    public class OpeningIndicatorInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        public int Size { get; set; }
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            // The indicated price goes through extractPrice. Its volume is read as a plain int
            // into Size.
            Price = Utils.extractPrice(oNM, FieldIds.MNM_OPENING_INDICATOR, 0, oPrd);
            int iSize;
            Utils.extractInt32(oNM, FieldIds.MNM_OPENING_INDICATOR_VOLUME, 0, 0, out iSize);
            Size = iSize;
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches on the opening indicator price field only. A notice holding just the volume
            // field does not match.
            return oNM.OMgetFieldCount(FieldIds.MNM_OPENING_INDICATOR) > 0;
        }
        internal OpeningIndicatorInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public OpeningIndicatorInfo()
        {
        }
    }

    public class OrderHistoryDatesInfo
    {
    }

    public class OrderReplayInfo
    {
    }

    public class PasswordChangeInfo
    {
    }

    /// <summary>
    /// Position and profit/loss of an account, or of one instrument of it when Exchange and
    /// Symbol are given.
    /// </summary>
    public class PnlInfo
    {
        public AccountInfo Account { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Position { get; set; }
        public double AvgOpenFillPrice { get; set; }
        public double OpenPositionPnl { get; set; }
        public double ClosedPositionPnl { get; set; }
        public double AccountBalance { get; set; }
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        /// <summary>
        /// There is no null check. A null notice fails with a NullReferenceException at the first
        /// read inside Account.extract.
        /// </summary>
        internal void extract(OMNM oNM)
        {
            // A fresh AccountInfo is created on each call, so a previously returned Account object
            // is never altered by a later extract.
            Account = new AccountInfo();
            Account.extract(oNM);
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            int iBuy, iSell;
            Utils.extractInt32(oNM, FieldIds.MNM_FILL_BUY_QTY, 0, 0, out iBuy);
            Utils.extractInt32(oNM, FieldIds.MNM_FILL_SELL_QTY, 0, 0, out iSell);
            // Position is the net of the fill quantities. Example: 5 bought and 3 sold gives 2,
            // while 3 bought and 5 sold gives -2.
            Position = iBuy - iSell;
            // The single local d is reused for every field. Each value is copied into its property
            // immediately, before the next read overwrites d.
            double d;
            Utils.extractDouble(oNM, FieldIds.MNM_AVG_OPEN_FILL_PRICE, 0, out d); AvgOpenFillPrice = d;
            Utils.extractDouble(oNM, FieldIds.MNM_OPEN_POSITION_PNL, 0, out d); OpenPositionPnl = d;
            Utils.extractDouble(oNM, FieldIds.MNM_CLOSED_POSITION_PNL, 0, out d); ClosedPositionPnl = d;
            Utils.extractDouble(oNM, FieldIds.MNM_ACCOUNT_BALANCE, 0, out d); AccountBalance = d;
        }
    }

    public class PnlReplayInfo
    {
        public AccountInfo Account { get; set; }
        /// <summary>
        /// Holds one PnlInfo per entry in the replay reply, for the account given in Account.
        /// </summary>
        public ReadOnlyCollection<PnlInfo> PnlInfoList { get; set; }
        public object Context { get; set; }
        public int RpCode { get; set; }
    }

    public class PositionExitInfo
    {
    }

    public class ProductRmsListInfo
    {
    }

    /// <summary>
    /// Projected settlement price for one symbol, scaled by FtoqPrice.
    /// </summary>
    public class ProjectedSettlementPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Reads the projected settlement price with the shared guards and timestamp.
        /// </summary>
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            Price = Utils.extractPrice(oNM, FieldIds.MNM_PROJECTED_SETTLEMENT_PRICE, 0, oPrd);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the projected settlement price field.
            return oNM.OMgetFieldCount(FieldIds.MNM_PROJECTED_SETTLEMENT_PRICE) > 0;
        }
        internal ProjectedSettlementPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public ProjectedSettlementPriceInfo()
        {
        }
    }

    public class QuoteInfo
    {
    }

    public class QuoteReplayInfo
    {
    }

    public class RefDataInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string InstrumentType { get; set; }
        public string ProductCode { get; set; }
        public void Dump(StringBuilder sb)
        {
            // Writes one line per instrument. Example: Exchange "EX", Symbol "SYM", InstrumentType
            // "T" and ProductCode "P" give "EX.SYM : T P" followed by a newline.
            sb.AppendFormat("{0}.{1} : {2} {3}\n", Exchange, Symbol, InstrumentType, ProductCode);
        }
        internal static bool isMatch(OMNM oNM)
        {
            // The FPRICE_TO_QPRICE field marks a reference data notice, even though the
            // constructor does not read that field.
            return oNM.OMgetFieldCount(FieldIds.MNM_FPRICE_TO_QPRICE) > 0;
        }
        /// <summary>
        /// Reads only strings and takes no PriceRefData.
        /// </summary>
        internal RefDataInfo(OMNM oNM)
        {
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            InstrumentType = oNM.OMgetDataString(FieldIds.MNM_INSTRUMENT_TYPE, 0);
            ProductCode = oNM.OMgetDataString(FieldIds.MNM_PRODUCT_CODE, 0);
        }
        public RefDataInfo()
        {
        }
    }

    public class RmsInfo
    {
        internal void extract(OMNM oNM)
        {
        }
    }

    /// <summary>
    /// Settlement price for one symbol, scaled by FtoqPrice, with its date and price type.
    /// </summary>
    public class SettlementPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public int Ssboe { get; set; }
        public int Usecs { get; set; }
        public double Price { get; set; }
        public string Date { get; set; }
        public string PriceType { get; set; }
        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            if (oNM == null || oPrd == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            if (double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(11, this, "extract");
            }
            Exchange = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            Symbol = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            // Only the price is passed through extractPrice. The settlement date and price type
            // are copied as strings.
            Price = Utils.extractPrice(oNM, FieldIds.MNM_SETTLEMENT_PRICE, 0, oPrd);
            Date = oNM.OMgetDataString(FieldIds.MNM_SETTLEMENT_DATE, 0);
            PriceType = oNM.OMgetDataString(FieldIds.MNM_SETTLEMENT_PRICE_TYPE, 0);
            int iSsboe, iUsecs;
            Utils.extractInt32(oNM, FieldIds.MNM_SECONDS_SINCE_BOE, 0, 0, out iSsboe);
            Utils.extractInt32(oNM, FieldIds.MNM_USECS, 0, 0, out iUsecs);
            Ssboe = iSsboe;
            Usecs = iUsecs;
        }
        internal static bool isMatch(OMNM oNM)
        {
            // Matches only on the settlement price field.
            return oNM.OMgetFieldCount(FieldIds.MNM_SETTLEMENT_PRICE) > 0;
        }
        internal SettlementPriceInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }
        public SettlementPriceInfo()
        {
        }
    }

    public class SingleOrderReplayInfo
    {
    }

    public class StrategyInfo
    {
    }

    public class StrategyListInfo
    {
    }

    /// <summary>
    /// One band of a tick size table: prices between the first and last bound (each with its
    /// comparison; None leaves that side open) move by the minimum tick.
    /// </summary>
    public class TickSizeRow
    {
        /// <summary>
        /// The first bound, last bound and minimum tick of the band. PRO_iMinTickPrec is only used
        /// as the precision when Dump formats the minimum tick.
        /// </summary>
        protected internal double PRO_dFp;
        protected internal double PRO_dLp;
        protected internal double PRO_dMinTick;
        /// <summary>
        /// Comparison operators for the first and last bound. Each is applied to the price by
        /// Utils.compare.
        /// </summary>
        protected internal CmpOperator PRO_eFpo;
        protected internal CmpOperator PRO_eLpo;
        protected internal int PRO_iMinTickPrec;

        internal bool holds(double dPrice)
        {
            // Both tests must pass, so a price is in the band only if it satisfies the first bound
            // and the last bound. Example: with first bound GreaterThanOrEqual 0 and last bound
            // LessThan 10, a price of 10 fails the second test.
            return Utils.compare(dPrice, PRO_eFpo, PRO_dFp) && Utils.compare(dPrice, PRO_eLpo, PRO_dLp);
        }
    }

    /// <summary>
    /// The tick size bands of one tick size type, filled once its definition reply arrives.
    /// </summary>
    public class TickSizeTable
    {
        public List<TickSizeRow> Rows { get; set; } = new List<TickSizeRow>();
        /// <summary>
        /// Starts at Init and counts as complete only once it has been set to RpRcvd.
        /// </summary>
        protected internal RqState PRO_eRqState = RqState.Init;
        public string Key { get; set; }

        public TickSizeTable(string sTst)
        {
            // Key is the tick size type the table belongs to. Dump prints it.
            Key = sTst;
        }

        public TickSizeTable()
        {
        }

        public void Dump(StringBuilder sb)
        {
            // Prints the key and request state, then one line per band. Each bound is shown with
            // its operator as text from Utils.convertToString.
            sb.AppendFormat("tick size type : {0} ({1})\n", Key, PRO_eRqState);
            foreach (TickSizeRow r in Rows)
                sb.AppendFormat("  PRICE {0} {1} and PRICE {2} {3} : tick {4}\n", Utils.convertToString(r.PRO_eFpo), r.PRO_dFp,
                                Utils.convertToString(r.PRO_eLpo), r.PRO_dLp, Utils.formatDouble(r.PRO_dMinTick, r.PRO_iMinTickPrec));
        }

        /// <summary>
        /// The first band holding the price, or null.
        /// </summary>
        public TickSizeRow getRow(double dFeedPrice)
        {
            // Rows are scanned in list order, so where bands overlap the earlier row wins. An
            // empty table, or a price outside every band, returns null.
            foreach (TickSizeRow r in Rows)
                if (r.holds(dFeedPrice)) return r;
            return null;
        }

        /// <summary>
        /// True once the definition reply has been received.
        /// </summary>
        public bool isComplete()
        {
            return PRO_eRqState == RqState.RpRcvd;
        }
    }

    public class TradeRouteInfo
    {
    }

    public class TradeRouteListInfo
    {
    }

    public class UserDefinedSpreadCreateInfo
    {
    }

    public class UserProfileInfo
    {
        /// <summary>
        /// Holds a user profile reply: the user, user type and the FCM and IB ids, with the
        /// caller's Context and the reply code.
        /// </summary>
        public string User { get; set; }
        public string UserType { get; set; }
        public string FcmId { get; set; }
        public string IbId { get; set; }
        public object Context { get; set; }
        public int RpCode { get; set; }
    }

    public class VolumeAtPriceInfo
    {
        /// <summary>
        /// Holds a volume-at-price reply for one instrument, with the caller's Context and the
        /// reply code.
        /// </summary>
        public object Context { get; set; }
        public string Exchange { get; set; }
        public int RpCode { get; set; }
        public string Symbol { get; set; }
    }
}
