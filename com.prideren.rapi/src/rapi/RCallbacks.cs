/*
 * Declares one overridable method per kind of event the API reports: quotes, prices, bars, order
 * reports, replays, reference and account listings, alerts and profiles. Every method body is
 * empty, so a subclass overrides only the events it cares about and any event it does not override
 * is dropped. REngine holds two references of this type, PRI_oCallbacks and PRI_oAdmCallbacks.
 * Subclass it and override the methods you need; the class keeps no state and asks for no call
 * order.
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
    /// Not abstract, so a plain instance works as a sink that ignores every event. An override does
    /// not need to call the base method, since every base body is empty.
    /// </summary>
    public class RCallbacks
    {
        /// <summary>
        /// An AccountListInfo, as ListAccountsRqCb fills it, carries the listed accounts as a
        /// read-only list, the reply code and the context the caller passed. The list can be
        /// non-empty even when RpCode shows an error.
        /// </summary>
        public virtual void AccountList(AccountListInfo oInfo)
        {
        }
        public virtual void AccountUpdate(AccountUpdateInfo oInfo)
        {
        }
        public virtual void Aggregator(AggregatorInfo oInfo)
        {
        }
        public virtual void AgreementList(AgreementListInfo oInfo)
        {
        }
        /// <summary>
        /// Among the alerts is the ServiceError kind that BaseRqCb.processServiceError builds. Its
        /// Message joins the connection description, the request text, the numeric code and that
        /// code's description.
        /// </summary>
        public virtual void Alert(AlertInfo oInfo)
        {
        }
        /// <summary>
        /// AskQuote and BestAskQuote share AskInfo, so one handler body can serve both.
        /// </summary>
        public virtual void AskQuote(AskInfo oInfo)
        {
        }
        public virtual void AutoLiquidate(AutoLiquidateInfo oInfo)
        {
        }
        public virtual void AuxRefData(AuxRefDataInfo oInfo)
        {
        }
        public virtual void Bar(BarInfo oInfo)
        {
        }
        public virtual void BarReplay(BarReplayInfo oInfo)
        {
        }
        public virtual void BestAskQuote(AskInfo oInfo)
        {
        }
        /// <summary>
        /// Unlike the other quote methods, this one takes a bid and an ask together in a single
        /// call.
        /// </summary>
        public virtual void BestBidAskQuote(BidInfo oBid, AskInfo oAsk)
        {
        }
        public virtual void BestBidQuote(BidInfo oInfo)
        {
        }
        public virtual void BidQuote(BidInfo oInfo)
        {
        }
        public virtual void BinaryContractList(BinaryContractListInfo oInfo)
        {
        }
        public virtual void BracketReplay(BracketReplayInfo oInfo)
        {
        }
        public virtual void BracketTierModify(BracketTierModifyInfo oInfo)
        {
        }
        public virtual void BracketUpdate(BracketInfo oInfo)
        {
        }
        /// <summary>
        /// Each order-report method takes its own Order*Report type, and OtherReport takes the
        /// general OrderReport.
        /// </summary>
        public virtual void BustReport(OrderBustReport oReport)
        {
        }
        public virtual void CancelReport(OrderCancelReport oReport)
        {
        }
        public virtual void CloseMidPrice(CloseMidPriceInfo oInfo)
        {
        }
        public virtual void ClosePrice(ClosePriceInfo oInfo)
        {
        }
        public virtual void ClosingIndicator(ClosingIndicatorInfo oInfo)
        {
        }
        public virtual void Dbo(DboInfo oInfo)
        {
        }
        public virtual void DboBookRebuild(DboBookRebuildInfo oInfo)
        {
        }
        public virtual void EasyToBorrow(EasyToBorrowInfo oInfo)
        {
        }
        public virtual void EasyToBorrowList(EasyToBorrowListInfo oInfo)
        {
        }
        public virtual void EndQuote(EndQuoteInfo oInfo)
        {
        }
        public virtual void Environment(EnvironmentInfo oInfo)
        {
        }
        public virtual void EnvironmentList(EnvironmentListInfo oInfo)
        {
        }
        public virtual void EquityOptionStrategyList(EquityOptionStrategyListInfo oInfo)
        {
        }
        public virtual void ExchangeList(ExchangeListInfo oInfo)
        {
        }
        public virtual void ExecutionReplay(ExecutionReplayInfo oInfo)
        {
        }
        /// <summary>
        /// SubmitOrderRqCb builds OrderFailureReport objects, one for each order of a submission
        /// the server refused.
        /// </summary>
        public virtual void FailureReport(OrderFailureReport oReport)
        {
        }
        public virtual void FillReport(OrderFillReport oReport)
        {
        }
        public virtual void HighBidPrice(HighBidPriceInfo oInfo)
        {
        }
        public virtual void HighPrice(HighPriceInfo oInfo)
        {
        }
        public virtual void HighPriceLimit(HighPriceLimitInfo oInfo)
        {
        }
        public virtual void InstrumentByUnderlying(InstrumentByUnderlyingInfo oInfo)
        {
        }
        public virtual void InstrumentSearch(InstrumentSearchInfo oInfo)
        {
        }
        public virtual void LimitOrderBook(OrderBookInfo oInfo)
        {
        }
        public virtual void LineUpdate(LineInfo oInfo)
        {
        }
        public virtual void LowAskPrice(LowAskPriceInfo oInfo)
        {
        }
        public virtual void LowPrice(LowPriceInfo oInfo)
        {
        }
        public virtual void LowPriceLimit(LowPriceLimitInfo oInfo)
        {
        }
        public virtual void MarketMode(MarketModeInfo oInfo)
        {
        }
        public virtual void MidPrice(MidPriceInfo oInfo)
        {
        }
        public virtual void ModifyReport(OrderModifyReport oReport)
        {
        }
        public virtual void NotCancelledReport(OrderNotCancelledReport oReport)
        {
        }
        public virtual void NotModifiedReport(OrderNotModifiedReport oReport)
        {
        }
        public virtual void OpenInterest(OpenInterestInfo oInfo)
        {
        }
        /// <summary>
        /// OpenOrderReplay and OrderReplay both take OrderReplayInfo; which method fires is the
        /// only thing that tells them apart.
        /// </summary>
        public virtual void OpenOrderReplay(OrderReplayInfo oInfo)
        {
        }
        public virtual void OpenPrice(OpenPriceInfo oInfo)
        {
        }
        public virtual void OpeningIndicator(OpeningIndicatorInfo oInfo)
        {
        }
        public virtual void OptionList(OptionListInfo oInfo)
        {
        }
        public virtual void OrderHistoryDates(OrderHistoryDatesInfo oInfo)
        {
        }
        public virtual void OrderReplay(OrderReplayInfo oInfo)
        {
        }
        public virtual void OtherReport(OrderReport oReport)
        {
        }
        public virtual void PasswordChange(PasswordChangeInfo oInfo)
        {
        }
        public virtual void PnlReplay(PnlReplayInfo oInfo)
        {
        }
        public virtual void PnlUpdate(PnlInfo oInfo)
        {
        }
        public virtual void PositionExit(PositionExitInfo oInfo)
        {
        }
        public virtual void PriceIncrUpdate(PriceIncrInfo oInfo)
        {
        }
        public virtual void ProductRmsList(ProductRmsListInfo oInfo)
        {
        }
        public virtual void ProjectedSettlementPrice(ProjectedSettlementPriceInfo oInfo)
        {
        }
        /// <summary>
        /// The only method with an untyped argument, so an override has to test or cast oInfo
        /// itself.
        /// </summary>
        public virtual void Quote(object oInfo)
        {
        }
        /// <summary>
        /// Takes a QuoteReplayInfo, typed unlike Quote.
        /// </summary>
        public virtual void QuoteReplay(QuoteReplayInfo oObj)
        {
        }
        public virtual void RefData(RefDataInfo oInfo)
        {
        }
        public virtual void RejectReport(OrderRejectReport oReport)
        {
        }
        public virtual void SettlementPrice(SettlementPriceInfo oInfo)
        {
        }
        public virtual void SingleOrderReplay(SingleOrderReplayInfo oInfo)
        {
        }
        public virtual void SodUpdate(SodReport oReport)
        {
        }
        public virtual void StatusReport(OrderStatusReport oReport)
        {
        }
        public virtual void Strategy(StrategyInfo oInfo)
        {
        }
        public virtual void StrategyList(StrategyListInfo oInfo)
        {
        }
        /// <summary>
        /// TradeCondition and TradePrint share TradeInfo, so the method that fires is what tells a
        /// condition from a print.
        /// </summary>
        public virtual void TradeCondition(TradeInfo oInfo)
        {
        }
        public virtual void TradeCorrectReport(OrderTradeCorrectReport oReport)
        {
        }
        public virtual void TradePrint(TradeInfo oInfo)
        {
        }
        public virtual void TradeReplay(TradeReplayInfo oInfo)
        {
        }
        public virtual void TradeRoute(TradeRouteInfo oInfo)
        {
        }
        public virtual void TradeRouteList(TradeRouteListInfo oInfo)
        {
        }
        public virtual void TradeVolume(TradeVolumeInfo oInfo)
        {
        }
        public virtual void TriggerPulledReport(OrderTriggerPulledReport oReport)
        {
        }
        public virtual void TriggerReport(OrderTriggerReport oReport)
        {
        }
        public virtual void UserDefinedSpreadCreate(UserDefinedSpreadCreateInfo oInfo)
        {
        }
        /// <summary>
        /// A UserProfileInfo, as LoginInfoRqCb fills it, holds the user, user type, FCM and IB
        /// stored on the connection, plus the reply code and the caller's context. It is filled
        /// even when RpCode shows an error.
        /// </summary>
        public virtual void UserProfile(UserProfileInfo oInfo)
        {
        }
        /// <summary>
        /// Like every method here it does nothing unless overridden.
        /// </summary>
        public virtual void VolumeAtPrice(VolumeAtPriceInfo oInfo)
        {
        }
    }
}
