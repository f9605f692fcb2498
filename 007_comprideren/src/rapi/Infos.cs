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
            return FcmId + "|" + IbId + "|" + AccountId;
        }
        public AccountInfo(string sFcmId, string sIbId, string sAccountId)
        {
            FcmId = sFcmId;
            IbId = sIbId;
            AccountId = sAccountId;
        }
        public AccountInfo()
        {
        }
    }

    public class AccountListInfo
    {
    }

    public class AccountUpdateInfo
    {
        public AccountInfo Account { get; set; } = new AccountInfo();
        internal void extract(OMNM oNM)
        {
        }
    }

    public class AggregatorInfo
    {
    }

    public class AgreementListInfo
    {
    }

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

    public class AskInfo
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
        internal void extract(OMNM oNM, object p1, bool p2)
        {
        }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal static bool isMatch(OMNM oNM, bool p1)
        {
            return default(bool);
        }
        internal AskInfo(OMNM oNM, object p1, bool p2)
        {
        }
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
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal AuxRefDataInfo(OMNM oNM)
        {
        }
        public AuxRefDataInfo()
        {
        }
    }

    public class BarReplayInfo
    {
    }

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
        internal void extract(OMNM oNM, object p1, bool p2)
        {
        }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal static bool isMatch(OMNM oNM, bool p1)
        {
            return default(bool);
        }
        internal BidInfo(OMNM oNM, object p1, bool p2)
        {
        }
        public BidInfo()
        {
        }
    }

    public class DboBookRebuildInfo
    {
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
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal EndQuoteInfo(OMNM oNM)
        {
        }
        public EndQuoteInfo()
        {
        }
    }

    public class EnvironmentInfo
    {
        public Dictionary<string, string> Variables { get; set; } = new Dictionary<string, string>();
        public object Context { get; set; }
        public string Key { get; set; }
    }

    public class EnvironmentListInfo
    {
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
        public static string getHash(string sFcmId, string sIbId) { return sFcmId + "|" + sIbId; }
        public string FcmId { get; set; }
        public string IbId { get; set; }
        internal TradeRouteWatchCtx TradeRouteWatchCtx { get; set; }
    }

    public class HighBidPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal HighBidPriceInfo(OMNM oNM, object p1)
        {
        }
        public HighBidPriceInfo()
        {
        }
    }

    public class HighPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal HighPriceInfo(OMNM oNM, object p1)
        {
        }
        public HighPriceInfo()
        {
        }
    }

    public class HighPriceLimitInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal HighPriceLimitInfo(OMNM oNM, object p1)
        {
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

    public class LowAskPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal LowAskPriceInfo(OMNM oNM, object p1)
        {
        }
        public LowAskPriceInfo()
        {
        }
    }

    public class LowPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal LowPriceInfo(OMNM oNM, object p1)
        {
        }
        public LowPriceInfo()
        {
        }
    }

    public class LowPriceLimitInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal LowPriceLimitInfo(OMNM oNM, object p1)
        {
        }
        public LowPriceLimitInfo()
        {
        }
    }

    public class MarketModeInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal MarketModeInfo(OMNM oNM, object p1)
        {
        }
        public MarketModeInfo()
        {
        }
    }

    public class MidPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal MidPriceInfo(OMNM oNM, object p1)
        {
        }
        public MidPriceInfo()
        {
        }
    }

    public class OpeningIndicatorInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal OpeningIndicatorInfo(OMNM oNM, object p1)
        {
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

    public class PnlInfo
    {
    }

    public class PnlReplayInfo
    {
    }

    public class PositionExitInfo
    {
    }

    public class ProductRmsListInfo
    {
    }

    public class ProjectedSettlementPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal ProjectedSettlementPriceInfo(OMNM oNM, object p1)
        {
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
        public void Dump(StringBuilder sb)
        {
        }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal RefDataInfo(OMNM oNM)
        {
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

    public class SettlementPriceInfo
    {
        public CallbackType CallbackType { get; set; }
        public object Context { get; set; }
        internal static bool isMatch(OMNM oNM)
        {
            return default(bool);
        }
        internal SettlementPriceInfo(OMNM oNM, object p1)
        {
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
        protected internal double PRO_dFp;
        protected internal double PRO_dLp;
        protected internal double PRO_dMinTick;
        protected internal CmpOperator PRO_eFpo;
        protected internal CmpOperator PRO_eLpo;
        protected internal int PRO_iMinTickPrec;

        internal bool holds(double dPrice)
        {
            return Utils.compare(dPrice, PRO_eFpo, PRO_dFp) && Utils.compare(dPrice, PRO_eLpo, PRO_dLp);
        }
    }

    /// <summary>
    /// The tick size bands of one tick size type, filled once its definition reply arrives.
    /// </summary>
    public class TickSizeTable
    {
        public List<TickSizeRow> Rows { get; set; } = new List<TickSizeRow>();
        protected internal RqState PRO_eRqState = RqState.Init;
        public string Key { get; set; }

        public TickSizeTable(string sTst)
        {
            Key = sTst;
        }

        public TickSizeTable()
        {
        }

        public void Dump(StringBuilder sb)
        {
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
    }

    public class VolumeAtPriceInfo
    {
        public object Context { get; set; }
        public string Exchange { get; set; }
        public int RpCode { get; set; }
        public string Symbol { get; set; }
    }
}
