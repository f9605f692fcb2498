/*
 * Hands each market-data, reference-data, account and user event to the matching method of an
 * RCallbacks handler, and counts every call in the INT_oCallbackMeters counters. Each invoker
 * raises a total counter, calls the handler inside try/catch, raises a Bad counter and rethrows if
 * the handler throws, and raises a Good counter only when the handler returns normally. Most
 * invokers use the shared PRI_oCallbacks field. The alert and agreement-list invokers can take an
 * explicit handler instead. List, replay, search and account invokers also write Information
 * entries on entry and Error entries on failure through log, while quote-level invokers only
 * count. Handler exceptions are never swallowed, so whoever called the invoker must deal with
 * them.
 */
namespace com.prideren.rapi
{
	using System;

	using System.Diagnostics;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Text;

	public sealed partial class REngine
	{
		#region invoker functions for callbacks

		/// <summary>
		/// This is the pattern the other invokers repeat: total, then handler, then either Bad plus
		/// rethrow or Good. For example, four deliveries with one throwing handler leave
		/// PRO_iAggregator 4, PRO_iAggregatorBad 1 and PRO_iAggregatorGood 1 short of the total at
		/// 3.
		/// </summary>
		internal void invokeAggregatorCb(AggregatorInfo oInfo)
		{
			log("RCallbacks::Aggregator() : in", TraceEventType.Information);
			// The total rises before the handler runs, so a call that throws is counted both here
			// and in Bad.
			INT_oCallbackMeters.PRO_iAggregator++;
			try
			{
				// The call goes through the shared PRI_oCallbacks field. If that field is null,
				// the call raises NullReferenceException inside the try, and it is counted and
				// logged like any other handler failure.
				PRI_oCallbacks.Aggregator(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iAggregatorBad++;
				// The exception type, message and stack trace go into one Error entry, written
				// before the rethrow so the log keeps the failure even if the caller discards the
				// exception.
				log("RCallbacks::Aggregator() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    // A bare throw rethrows the same exception with its original stack trace. The
			    // caller of this invoker therefore sees the handler's failure, and the Good
			    // increment below is skipped.
			    throw;
			}
			// This line runs only when the handler returned normally, because every catch in this
			// file rethrows.
			INT_oCallbackMeters.PRO_iAggregatorGood++;
		}

		/// <summary>
		/// This overload routes the alert to the registered handler. The two-argument form lets a
		/// caller deliver the alert to some other RCallbacks instance.
		/// </summary>
		internal void invokeAlertCb(AlertInfo oInfo)
		{
			this.invokeAlertCb(PRI_oCallbacks, oInfo);
		}
		/// <summary>
		/// Unlike the other invokers, this one checks for a missing handler and returns early
		/// instead of letting the call throw.
		/// </summary>
		internal void invokeAlertCb(RCallbacks oCallbacks, AlertInfo oInfo)
		{
            // Alert details are logged before the null check, so they reach the log whether or not
            // any handler receives them.
            logAlertInfo(oInfo);
            if (oCallbacks == null)
            {
                log("RCallbacks::Alert() : RCallbacks is null", TraceEventType.Information);
                // A missing handler counts as Bad without touching the total PRO_iAlert. Two
                // alerts with no handler therefore leave total 0, Bad 2 and Good 0, so for alerts
                // Bad can exceed total minus Good.
                INT_oCallbackMeters.PRO_iAlertBad++;
                // The method returns quietly here, and no exception reaches the caller.
                return;
            }

			log("RCallbacks::Alert() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iAlert++;
			try
			{
				oCallbacks.Alert(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iAlertBad++;
				log("RCallbacks::Alert() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iAlertGood++;
		}


		/// <summary>
		/// Quote-level invokers such as this one write no log entries. A failure here shows only in
		/// the Bad counter and in whatever the caller does with the rethrown exception.
		/// </summary>
		internal void invokeAskQuoteCb(AskInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iAskQuote++;
			try
			{
				PRI_oCallbacks.AskQuote(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iAskQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iAskQuoteGood++;
		}

		internal void invokeAuxRefDataCb(AuxRefDataInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iAuxRefData++;
			try
			{
				PRI_oCallbacks.AuxRefData(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iAuxRefDataBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iAuxRefDataGood++;
		}

		internal void invokeAutoLiquidateCb(AutoLiquidateInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iAutoLiquidate++;
			try
			{
				PRI_oCallbacks.AutoLiquidate(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iAutoLiquidateBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iAutoLiquidateGood++;
		}

		internal void invokeBidQuoteCb(BidInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iBidQuote++;
			try
			{
				PRI_oCallbacks.BidQuote(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBidQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBidQuoteGood++;
		}

		internal void invokeBarCb(BarInfo oInfo)
		{
			// Live bars are only counted, while bar replays below also log on entry and on
			// failure.
			INT_oCallbackMeters.PRO_iBar++;
			try
			{
				PRI_oCallbacks.Bar(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBarBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBarGood++;
		}

		internal void invokeBarReplayCb(BarReplayInfo oInfo)
		{
			log("RCallbacks::BarReplay() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iBarReplay++;
			try
			{
				PRI_oCallbacks.BarReplay(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iBarReplayBad++;
				log("RCallbacks::BarReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iBarReplayGood++;
		}

		/// <summary>
		/// A best ask uses the same AskInfo type as a plain ask quote, but it goes to a separate
		/// handler method and its own counters.
		/// </summary>
		internal void invokeBestAskQuoteCb(AskInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iBestAskQuote++;
			try
			{
				PRI_oCallbacks.BestAskQuote(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBestAskQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBestAskQuoteGood++;
		}

		/// <summary>
		/// The bid and the ask go to the handler together in one call, so the pair is counted once
		/// rather than once per side.
		/// </summary>
		internal void invokeBestBidAskQuoteCb(BidInfo oBid, AskInfo oAsk)
		{
			INT_oCallbackMeters.PRO_iBestBidAskQuote++;
			try
			{
				PRI_oCallbacks.BestBidAskQuote(oBid, oAsk);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBestBidAskQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBestBidAskQuoteGood++;
		}

		internal void invokeBestBidQuoteCb(BidInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iBestBidQuote++;
			try
			{
				PRI_oCallbacks.BestBidQuote(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBestBidQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBestBidQuoteGood++;
		}

		/// <summary>
		/// Large list replies like this one log on entry, so every delivery leaves an Information
		/// line next to the counter increment.
		/// </summary>
		internal void invokeBinaryContractListCb(BinaryContractListInfo oInfo)
		{
			log("RCallbacks::BinaryContractList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iBinaryContractList++;
			try
			{
				PRI_oCallbacks.BinaryContractList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iBinaryContractListBad++;
				log("RCallbacks::BinaryContractList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iBinaryContractListGood++;
		}

		internal void invokeBracketReplayCb(BracketReplayInfo oInfo)
		{
			log("RCallbacks::BracketReplay() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iBracketReplay++;
			try
			{
				PRI_oCallbacks.BracketReplay(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iBracketReplayBad++;
				log("RCallbacks::BarReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iBracketReplayGood++;
		}

		internal void invokeBracketTierModifyCb(BracketTierModifyInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iBracketTierModify++;
			try
			{
				PRI_oCallbacks.BracketTierModify(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBracketTierModifyBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBracketTierModifyGood++;
		}

		internal void invokeBracketUpdateCb(BracketInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iBracketUpdate++;
			try
			{
				PRI_oCallbacks.BracketUpdate(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iBracketUpdateBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iBracketUpdateGood++;
		}

		internal void invokeCloseMidPriceCb(CloseMidPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iCloseMidPrice++;
			try
			{
				PRI_oCallbacks.CloseMidPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iCloseMidPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iCloseMidPriceGood++;
		}

		internal void invokeClosePriceCb(ClosePriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iClosePrice++;
			try
			{
				PRI_oCallbacks.ClosePrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iClosePriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iClosePriceGood++;
		}

		internal void invokeClosingIndicatorCb(ClosingIndicatorInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iClosingIndicator++;
			try
			{
				PRI_oCallbacks.ClosingIndicator(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iClosingIndicatorBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iClosingIndicatorGood++;
		}

		internal void invokeEndQuoteCb(EndQuoteInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iEndQuote++;
			try
			{
				PRI_oCallbacks.EndQuote(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iEndQuoteBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iEndQuoteGood++;
		}

		internal void invokeEquityOptionStrategyListCb(EquityOptionStrategyListInfo oInfo)
		{
			log("RCallbacks::EquityOptionStrategyList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iEquityOptionStrategyList++;
			try
			{
				PRI_oCallbacks.EquityOptionStrategyList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iEquityOptionStrategyListBad++;
				log("RCallbacks::EquityOptionStrategyList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iEquityOptionStrategyListGood++;
		}

		internal void invokeHighPriceCb(HighPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iHighPrice++;
			try
			{
				PRI_oCallbacks.HighPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iHighPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iHighPriceGood++;
		}

		internal void invokeHighBidPriceCb(HighBidPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iHighBidPrice++;
			try
			{
				PRI_oCallbacks.HighBidPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iHighBidPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iHighBidPriceGood++;
		}

		internal void invokeHighPriceLimitCb(HighPriceLimitInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iHighPriceLimit++;
			try
			{
				PRI_oCallbacks.HighPriceLimit(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iHighPriceLimitBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iHighPriceLimitGood++;
		}

        internal void invokeInstrumentByUnderlyingCb(InstrumentByUnderlyingInfo oInfo)
        {
            log("RCallbacks::InstrumentByUnderlying() : in", TraceEventType.Information);
            INT_oCallbackMeters.PRO_iInstrumentByUnderlying++;
            try
            {
                PRI_oCallbacks.InstrumentByUnderlying(oInfo);
            }
            catch (System.Exception e)
            {
                INT_oCallbackMeters.PRO_iInstrumentByUnderlyingBad++;
                log("RCallbacks::InstrumentByUnderlying() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            }
            INT_oCallbackMeters.PRO_iInstrumentByUnderlyingGood++;
        }

		internal void invokeInstrumentSearchCb(InstrumentSearchInfo oInfo)
		{
			log("RCallbacks::InstrumentSearch() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iInstrumentSearch++;
			try
			{
				PRI_oCallbacks.InstrumentSearch(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iInstrumentSearchBad++;
				log("RCallbacks::InstrumentSearch() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iInstrumentSearchGood++;
		}

		/// <summary>
		/// The order book is only counted here, and nothing about its contents is logged.
		/// </summary>
		internal void invokeLimitOrderBookCb(OrderBookInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iLimitOrderBook++;
			try
			{
				PRI_oCallbacks.LimitOrderBook(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iLimitOrderBookBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iLimitOrderBookGood++;
		}

		internal void invokeLowPriceCb(LowPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iLowPrice++;
			try
			{
				PRI_oCallbacks.LowPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iLowPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iLowPriceGood++;
		}

		internal void invokeLowAskPriceCb(LowAskPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iLowAskPrice++;
			try
			{
				PRI_oCallbacks.LowAskPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iLowAskPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iLowAskPriceGood++;
		}

		internal void invokeLowPriceLimitCb(LowPriceLimitInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iLowPriceLimit++;
			try
			{
				PRI_oCallbacks.LowPriceLimit(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iLowPriceLimitBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iLowPriceLimitGood++;
		}

		internal void invokeMarketModeCb(MarketModeInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iMarketMode++;
			try
			{
				PRI_oCallbacks.MarketMode(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iMarketModeBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iMarketModeGood++;
		}

		/// <summary>
		/// The entry log line reads fields of oInfo before any counter moves. A null oInfo throws
		/// NullReferenceException at that point, and neither the total nor the Bad counter records
		/// the event.
		/// </summary>
		internal void invokeDboBookRebuildCb(DboBookRebuildInfo oInfo)
		{
			StringBuilder sb = new StringBuilder();
			// The fields are joined with "|" in the order exchange, symbol, price, context and
			// RpCode. AppendFormat turns each into text, and a null field becomes an empty slot
			// between the bars.
			sb.AppendFormat("RCallbacks::DboBookRebuild() : in ({0}|{1}|{2}|{3}|{4})", oInfo.Exchange, oInfo.Symbol, oInfo.Price, oInfo.Context, oInfo.RpCode);
			log(sb.ToString(), TraceEventType.Information);


			INT_oCallbackMeters.PRO_iDboBookRebuild++;
			try
			{
				PRI_oCallbacks.DboBookRebuild(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iDboBookRebuildBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iDboBookRebuildGood++;
		}

		/// <summary>
		/// The depth-by-order event is only counted, while the rebuild event above is logged with
		/// its identifying fields.
		/// </summary>
		internal void invokeDboCb(DboInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iDbo++;
			try
			{
				PRI_oCallbacks.Dbo(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iDboBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iDboGood++;
		}

		internal void invokeMidPriceCb(MidPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iMidPrice++;
			try
			{
				PRI_oCallbacks.MidPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iMidPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iMidPriceGood++;
		}

		internal void invokeOpenInterestCb(OpenInterestInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iOpenInterest++;
			try
			{
				PRI_oCallbacks.OpenInterest(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iOpenInterestBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iOpenInterestGood++;
		}

		internal void invokeOpenPriceCb(OpenPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iOpenPrice++;
			try
			{
				PRI_oCallbacks.OpenPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iOpenPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iOpenPriceGood++;
		}

		internal void invokeOpeningIndicatorCb(OpeningIndicatorInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iOpeningIndicator++;
			try
			{
				PRI_oCallbacks.OpeningIndicator(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iOpeningIndicatorBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iOpeningIndicatorGood++;
		}

		/// <summary>
		/// The option list follows the logged pattern, so a handler failure writes an Error entry
		/// before the exception propagates.
		/// </summary>
		internal void invokeOptionListCb(OptionListInfo oInfo)
		{
			log("RCallbacks::OptionList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iOptionList++;
			try
			{
				PRI_oCallbacks.OptionList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iOptionListBad++;
				log("RCallbacks::OptionList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;

			}
			INT_oCallbackMeters.PRO_iOptionListGood++;
		}

		internal void invokePriceIncrUpdateCb(PriceIncrInfo oInfo)
		{
			// This invoker counts PriceIncrUpdate calls under the PRO_iPriceUpdate counters, so
			// those readings reflect this handler.
			INT_oCallbackMeters.PRO_iPriceUpdate++;
			try
			{
				PRI_oCallbacks.PriceIncrUpdate(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iPriceUpdateBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iPriceUpdateGood++;
		}

		internal void invokeProjectedSettlementPriceCb(ProjectedSettlementPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iProjectedSettlementPrice++;
			try
			{
				PRI_oCallbacks.ProjectedSettlementPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iProjectedSettlementPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iProjectedSettlementPriceGood++;
		}

		internal void invokeRefDataCb(RefDataInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iRefData++;
			try
			{
				PRI_oCallbacks.RefData(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iRefDataBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iRefDataGood++;
		}

		internal void invokeSettlementPriceCb(SettlementPriceInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iSettlementPrice++;
			try
			{
				PRI_oCallbacks.SettlementPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iSettlementPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iSettlementPriceGood++;
		}

        internal void invokeStrategyCb(StrategyInfo oInfo)
        {
            INT_oCallbackMeters.PRO_iStrategy++;
            try
            {
                PRI_oCallbacks.Strategy(oInfo);
            }
            catch (System.Exception)
            {
                INT_oCallbackMeters.PRO_iStrategyBad++;
                throw;
            }
            INT_oCallbackMeters.PRO_iStrategyGood++;
        }

		internal void invokeStrategyListCb(StrategyListInfo oInfo)
		{
			log("RCallbacks::StrategyList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iStrategyList++;
			try
			{
				PRI_oCallbacks.StrategyList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iStrategyListBad++;
				log("RCallbacks::StrategyList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iStrategyListGood++;
		}

		/// <summary>
		/// TradeCondition and TradePrint both take a TradeInfo but go to different handler methods
		/// and counters. The caller chooses which one a trade record reaches.
		/// </summary>
		internal void invokeTradeConditionCb(TradeInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iTradeCondition++;
			try
			{
				PRI_oCallbacks.TradeCondition(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iTradeConditionBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iTradeConditionGood++;
		}

		internal void invokeTradePrintCb(TradeInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iTradePrint++;
			try
			{
				PRI_oCallbacks.TradePrint(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iTradePrintBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iTradePrintGood++;
		}

		/// <summary>
		/// Trade replays log on entry and on failure, unlike live trade prints, so replay traffic
		/// is visible in the log as well as in the counters.
		/// </summary>
		internal void invokeTradeReplayCb(TradeReplayInfo oInfo)
		{
			log("RCallbacks::TradeReplay() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iTradeReplay++;
			try
			{
				PRI_oCallbacks.TradeReplay(oInfo);
			}
			catch (System.Exception e)
			{			
				INT_oCallbackMeters.PRO_iTradeReplayBad++;
				log("RCallbacks::TradeReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iTradeReplayGood++;
		}

		internal void invokeTradeVolumeCb(TradeVolumeInfo oInfo)
		{
			INT_oCallbackMeters.PRO_iTradeVolume++;
			try
			{
				PRI_oCallbacks.TradeVolume(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iTradeVolumeBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iTradeVolumeGood++;
		}

		internal void invokeUserDefinedSpreadCreateCb(UserDefinedSpreadCreateInfo oInfo)
		{
			log("RCallbacks::UserDefinedSpreadCreate() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iUserDefinedSpreadCreate++;
			try
			{
				PRI_oCallbacks.UserDefinedSpreadCreate(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iUserDefinedSpreadCreateBad++;
				log("RCallbacks::UserProfile() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iUserDefinedSpreadCreateGood++;
		}
		internal void invokeUserProfileCb(UserProfileInfo oInfo)
		{
			log("RCallbacks::UserProfile() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iUserProfile++;
			try
			{
				PRI_oCallbacks.UserProfile(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iUserProfileBad++;
				log("RCallbacks::UserProfile() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iUserProfileGood++;
		}

		internal void invokeVolumeAtPriceCb(VolumeAtPriceInfo oInfo)
		{
			StringBuilder sb = new StringBuilder();
			// The same null-oInfo rule as the book-rebuild invoker applies here. The log line
			// reads exchange, symbol, context and RpCode, but not price, before any counter is
			// touched.
			sb.AppendFormat("RCallbacks::VolumeAtPrice() : in ({0}|{1}|{2}|{3})", oInfo.Exchange, oInfo.Symbol, oInfo.Context, oInfo.RpCode);
			log(sb.ToString(), TraceEventType.Information);

			INT_oCallbackMeters.PRO_iVolumeAtPrice++;
			try
			{
				PRI_oCallbacks.VolumeAtPrice(oInfo);
			}
			catch (System.Exception)
			{
				INT_oCallbackMeters.PRO_iVolumeAtPriceBad++;
				throw;
			}
			INT_oCallbackMeters.PRO_iVolumeAtPriceGood++;
		}

		/// <summary>
		/// Account-level invokers from here on log on entry and on failure, so each account or
		/// agreement event leaves a trace even when the handler succeeds.
		/// </summary>
		internal void invokeAccountListCb(AccountListInfo oInfo)
		{
			log("RCallbacks::AccountList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iAccountList++;
			try
			{
				PRI_oCallbacks.AccountList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iAccountListBad++;
				log("RCallbacks::AccountList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iAccountListGood++;
		}

        internal void invokeAccountUpdateCb(AccountUpdateInfo oInfo)
        {
            log("RCallbacks::AccountAccountUpdate() : in", TraceEventType.Information);
            INT_oCallbackMeters.PRO_iAccountUpdate++;
            try
            {
                PRI_oCallbacks.AccountUpdate(oInfo);
            }
            catch (System.Exception e)
            {
                INT_oCallbackMeters.PRO_iAccountUpdateBad++;
                log("RCallbacks::AccountUpdate() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            }
            INT_oCallbackMeters.PRO_iAccountUpdateGood++;
        }


		/// <summary>
		/// The handler is passed in and there is no null check. A null oCallbacks therefore throws
		/// NullReferenceException inside the try, which raises both the total and Bad counters and
		/// logs before the rethrow.
		/// </summary>
		internal void invokeAgreementListCb(RCallbacks oCallbacks, AgreementListInfo oInfo)
		{
			log("RCallbacks::AgreementList() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iAgreementList++;
			try
			{
				// This call uses the oCallbacks parameter, not the shared PRI_oCallbacks field, so
				// the reply reaches whichever handler the caller supplied.
				oCallbacks.AgreementList(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iAgreementListBad++;
				log("RCallbacks::AgreementList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			INT_oCallbackMeters.PRO_iAgreementListGood++;
		}

		internal void invokePasswordChangeCb(PasswordChangeInfo oInfo)
		{
			// Only the entry is logged by name. The PasswordChangeInfo contents are never written
			// to the log here, unlike the book-rebuild and volume-at-price invokers that log
			// fields.
			log("RCallbacks::PasswordChange() : in", TraceEventType.Information);
			INT_oCallbackMeters.PRO_iPasswordChange++;
			try
			{
				PRI_oCallbacks.PasswordChange(oInfo);
			}
			catch (System.Exception e)
			{
				INT_oCallbackMeters.PRO_iPasswordChangeBad++;
				log("RCallbacks::PasswordChange() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
			    throw;
			}
			// Because the catch always rethrows, this increment is reached only after the handler
			// returns, which keeps Good counting successful deliveries alone.
			INT_oCallbackMeters.PRO_iPasswordChangeGood++;
		}
		#endregion
	}
}
