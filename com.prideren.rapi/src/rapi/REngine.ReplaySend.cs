using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using com.prideren.omne.om;

namespace com.prideren.rapi
{
	/// <summary>API control point that brokers all requests for service via the market data, trade routing, or profit and loss connections.</summary>
	public sealed partial class REngine
	{
		#region api methods

		#region non-draft
		/// <summary>Replays the executions for the specified account.</summary>
		/// <param name="oAccount">Account whose executions to obtain. (If null, uses the current account.)</param>
		/// <param name="iStartSsboe">Start time in Ssboe time format. (If 0 then defaults to 24 hours before the end date.)</param>
		/// <param name="iEndSsboe">End time in Ssboe time format. (If 0 then defaults to current time.)</param>
		/// <param name="oContext">User context.</param>
		public void
		replayExecutions(AccountInfo oAccount, int iStartSsboe, int iEndSsboe, object oContext)
		{
			// Every public entry below follows the same order: log, count the call, pass the
			// readiness gate, then do the work inside try/finally. Keep that order, because the
			// meters and the gate pairing depend on it.
			log("REngine::replayExecutions() : in", System.Diagnostics.TraceEventType.Information);

			// The total counter is bumped before the gate, so a rejected call still counts. Each
			// call ends in exactly one of Good or Bad, so the total equals Good plus Bad for calls
			// that return or throw.
			INT_oEngineMeters.PRO_iReplayExecutions++;

			int iRc;

			// The gate stays outside the try on purpose. doneProceeding() runs only for calls that
			// passed okToProceed(). Moving this check into the try would release a slot that was
			// never taken.
			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayExecutionsBad++;
				log(("REngine::replayExecutions() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				// The code from okToProceed() is passed on unchanged, so the caller sees the
				// gate's own reason rather than a generic failure.
				throw OMErrors.OMcreate(iRc, this, "replayExecutions");
			}// if

			try
			{

				// The connection is checked inside the try, so a missing connection still counts
				// as Bad and still releases the gate in finally. Code 11 is what every method here
				// throws when its connection is null.
				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayExecutions");
				}// if

				// Zero for either time bound is passed through as is. The defaults described above
				// are applied beyond this call.
				PRI_oTsConn.rothFills(oAccount, iStartSsboe, iEndSsboe, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayExecutionsBad++;
				log(("REngine::replayExecutions() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				// A bare throw rethrows the original exception with its stack intact. The log line
				// above has already recorded the type, message and trace.
				throw;
			}// catch
			finally
			{
				// This runs on success and on every exception after the gate passed, including the
				// null-connection throw.
				doneProceeding();
			}// finally

			// This is reached only when no exception escaped, so Good is never counted for a
			// failed call.
			INT_oEngineMeters.PRO_iReplayExecutionsGood++;
		}// replayExecutions()


		/// <summary>Replays the historical orders for a given tradedate for the specified account.</summary>
		/// <param name="oAccount">Account whose orders to obtain. (If null, uses the current account.)</param>
		/// <param name="sDate">Date for which to replay the orders.</param>
		/// <param name="oContext">User context.</param>
		public void
		replayHistoricalOrders(AccountInfo oAccount, string sDate, object oContext)
		{
			log("REngine::replayHistoricalOrders() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iReplayHistoricalOrders++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayHistoricalOrdersBad++;
				log(("REngine::replayHistoricalOrders() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replayHistoricalOrders");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayHistoricalOrders");
				}// if

				// sDate goes through unchecked. Any validation of its format happens past this
				// call.
				PRI_oTsConn.showOrderHistorySummary(oAccount, sDate, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayHistoricalOrdersBad++;
				log(("REngine::replayHistoricalOrders() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplayHistoricalOrdersGood++;
		}// replayHistoricalOrders()

		/// <summary>Replays the open orders for the specified account.</summary>
		/// <param name="oAccount">Account whose open orders to obtain. (If null, uses the current account.)</param>
		/// <param name="oContext">User context.</param>
		public void
		replayOpenOrders(AccountInfo oAccount, object oContext)
		{
			log("REngine::replayOpenOrders() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iReplayOpenOrders++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayOpenOrdersBad++;
				log(("REngine::replayOpenOrders() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replayOpenOrders");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayOpenOrders");
				}// if

				// Both zeros and false are fixed arguments that make this the open-orders replay.
				// The range-taking form of showOrders is not exposed from here.
				PRI_oTsConn.showOrders(oAccount, 0, 0, false, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayOpenOrdersBad++;
				log(("REngine::replayOpenOrders() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplayOpenOrdersGood++;
		}// replayOpenOrders()


		/// <summary>Replays the pnl for the specified account.</summary>
		/// <param name="oAccount">Account whose pnl to obtain. (If null, uses the current account.)</param>
		/// <param name="oContext">User context.</param>
		public void
		replayPnl(AccountInfo oAccount, object oContext)
		{
			log("REngine::replayPnl() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iReplayPnl++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayPnlBad++;
				log(("REngine::replayPnl() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replayPnl");
			}// if

			try
			{

				if (PRI_oPnlConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayPnl");
				}// if

				// P&L replay is the only replay that goes through the P&L connection, so its null
				// check tests PRI_oPnlConn instead of the trading connection.
				PRI_oPnlConn.rmsCalcPnl(oAccount, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayPnlBad++;
				log(("REngine::replayPnl() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplayPnlGood++;
		}// replayPnl()


		/// <summary>Replays the quotes for the specified account.</summary>
		/// <param name="oAccount">Account whose quotes to obtain. (If null, uses the current account.)</param>
		/// <param name="oContext">User context.</param>
		public void
		replayQuotes(AccountInfo oAccount, object oContext)
		{
			log("REngine::replayQuotes() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iReplayQuotes++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayQuotesBad++;
				log(("REngine::replayQuotes() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replayQuotes");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayQuotes");
				}// if

				PRI_oTsConn.showQuotes(oAccount, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayQuotesBad++;
				log(("REngine::replayQuotes() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplayQuotesGood++;
		}// replayQuotes()


		/// <summary>Replays the specified historical order for the specified account.</summary>
		/// <param name="oAccount">Account whose order to obtain. (If null, uses the current account.)</param>
		/// <param name="sOrderNum">Unique order identifier.</param>
		/// <param name="sDate">Date for which to replay the order.</param>
		/// <param name="oContext">User context.</param>
		public void
		replaySingleHistoricalOrder(AccountInfo oAccount, string sOrderNum, string sDate, object oContext)
		{
			log("REngine::replaySingleHistoricalOrder() : in", System.Diagnostics.TraceEventType.Information);

			// This shares the PRO_iReplaySingleOrder meters with replaySingleOrder, so those
			// counters mix both entry points.
			INT_oEngineMeters.PRO_iReplaySingleOrder++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplaySingleOrderBad++;
				log(("REngine::replaySingleHistoricalOrder() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replaySingleHistoricalOrder");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replaySingleHistoricalOrder");
				}// if

				PRI_oTsConn.singleOrderHistory(oAccount, sOrderNum, sDate, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplaySingleOrderBad++;
				log(("REngine::replaySingleHistoricalOrder() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplaySingleOrderGood++;
		}// replaySingleHistoricalOrder()

		/// <summary>Replays the specified order for the specified account.</summary>
		/// <param name="oAccount">Account whose order to obtain. (If null, uses the current account.)</param>
		/// <param name="sOrderNum">Unique order identifier.</param>
		/// <param name="oContext">User context.</param>
		public void
		replaySingleOrder(AccountInfo oAccount, string sOrderNum, object oContext)
		{
			log("REngine::replaySingleOrder() : in", System.Diagnostics.TraceEventType.Information);

			// This uses the same meters as replaySingleHistoricalOrder.
			INT_oEngineMeters.PRO_iReplaySingleOrder++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplaySingleOrderBad++;
				log(("REngine::replaySingleOrder() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replaySingleOrder");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replaySingleOrder");
				}// if

				// This is the same backend call as the historical variant, with string.Empty given
				// in place of a date.
				PRI_oTsConn.singleOrderHistory(oAccount, sOrderNum, string.Empty, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplaySingleOrderBad++;
				log(("REngine::replaySingleOrder() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplaySingleOrderGood++;
		}// replaySingleOrder()

		
		/// <summary>Replays the trades for a given symbol-exchange.</summary>
		/// <param name="sExchange">Exchange.</param>
		/// <param name="sSymbol">Symbol.</param>
		/// <param name="iStartSsboe">Start time in Ssboe time format. (If 0 then defaults to 24 hours before the end date.)</param>
		/// <param name="iEndSsboe">End time in Ssboe time format. (If 0 then defaults to current time.)</param>
		/// <param name="oContext">User context.</param>
		public void
		replayTrades(string sExchange, string sSymbol, int iStartSsboe, int iEndSsboe, object oContext)
		{
			log("REngine::replayTrades() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iReplayTrades++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iReplayTradesBad++;
				log(("REngine::replayTrades() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "replayTrades");
			}// if

			try
			{

				// Trade replay and bar subscription use PRI_oIhConn, not the market data or
				// trading connection.
				if (PRI_oIhConn == null)
				{
					throw OMErrors.OMcreate(11, this, "replayTrades");
				}// if

				PRI_oIhConn.rothTrade(sExchange, sSymbol, iStartSsboe, iEndSsboe, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iReplayTradesBad++;
				log(("REngine::replayTrades() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iReplayTradesGood++;
		}// replayTrades()

		/// <summary>Finds a subset of the instruments available matching the terms provided.</summary>
		/// <param name="sExchange">Exchange.</param>
		/// <param name="oTerms">Terms to be used in the search.</param>
		/// <param name="oContext">User context.</param>
		public void
		searchInstrument(string sExchange, ReadOnlyCollection<SearchTerm> oTerms, object oContext)
		{
			log("REngine::searchInstrument() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSearchInstrument++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSearchInstrumentBad++;
				log(("REngine::searchInstrument() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				// The context tag here carries the "REngine::" prefix and parentheses, unlike the
				// bare method names the other methods pass to OMcreate.
				throw OMErrors.OMcreate(iRc, this, "REngine::searchInstrument()");
			}// if

			try
			{

				if (PRI_oMdConn == null)
				{
					throw OMErrors.OMcreate(11, this, "REngine::searchInstrument()");
				}// if

				PRI_oMdConn.selectOncni(sExchange, oTerms, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSearchInstrumentBad++;
				log(("REngine::searchInstrument() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSearchInstrumentGood++;
		}// searchInstrument()


		/// <summary>Associates a given order number with a given context such that event notifications for that order
		/// number will contain that associated context.</summary>
		/// <param name="sOrderNum">Order identifier.</param>
		/// <param name="oContext">User context.</param>
		public void
		setOrderContext(string sOrderNum, object oContext)
		{
			// This method has no readiness gate and no doneProceeding(), so it can be called even
			// when okToProceed() would refuse. It also counts before logging, the reverse of the
			// other methods.
			INT_oEngineMeters.PRO_iSetOrderContext++;

			log("REngine::setOrderContext() : in", System.Diagnostics.TraceEventType.Information);

			try
			{

				// Null or empty order numbers are rejected with code 6 before the dictionary is
				// touched. They could never serve as a key.
				if (String.IsNullOrEmpty(sOrderNum))
				{
					throw OMErrors.OMcreate(6, this, "setOrderContext");
				}// if

				OrderNumContext oOrd = null;
				// The lookup and the insert must happen under one lock. Otherwise two callers with
				// the same new order number could both miss and both Add, and the second Add would
				// throw on the duplicate key.
				lock (PRI_oOrdNumCtxLocker)
				{  // lock PRI_oOrdNumCtxLocker (order context dictionary) during possible add operation - begin

					// A number already present keeps its entry object and only has its context
					// replaced. The last call for a given number wins.
					if (PRI_oOrderNumDict.TryGetValue(sOrderNum, out oOrd))
					{  // dictionary contains order number

						// A null context is stored as given. It is not treated as a removal.
						oOrd.PRO_oUserCtx = oContext;
					}
					else
					{  // order number not in dictionary

						oOrd = new OrderNumContext(sOrderNum, oContext);
						// The entry is stored under PRO_sKey, not sOrderNum directly. Lookups
						// above use sOrderNum, so the two must stay equal for the entry to be
						// found again.
						PRI_oOrderNumDict.Add(oOrd.PRO_sKey, oOrd);
					}// if
				}  // lock PRI_oOrdNumCtxLocker (order context dictionary) during possible add operation - end
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSetOrderContextBad++;
				log(("REngine::setOrderContext() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch

			INT_oEngineMeters.PRO_iSetOrderContextGood++;
		}// setOrderContext()

		/// <summary>Sends a complex order (with target(s) and/or stop(s)) to the market.</summary>
		/// <param name="oEntry">Entry order.</param>
		/// <param name="sBracketType">Bracket Type (values from <c>{BRACKET_TYPE}</c>)</param>
		/// <param name="sOrderOperationType">Order Operation Type (values from <c>{ORDER_OPERATION_TYPE}</c>)</param>
		/// <param name="bTrailingStop">Whether the trailing stop is turned on for the bracket order.</param>
		/// <param name="iTrailByPriceId">Trail by price.</param>
		/// <param name="oTargets">Target orders.</param>
		/// <param name="oStops">Stop orders.</param>
		///<seealso cref="BracketTier"/>
		public void
		sendBracketOrder(OrderParams oEntry, string sBracketType, string sOrderOperationType, bool bTrailingStop, int iTrailByPriceId, IList<BracketTier> oTargets, IList<BracketTier> oStops)
		{
			// Both bracket overloads share the PRO_iSendBracketOrder meters. Only the "(old)" tag
			// in the log tells them apart.
			log("REngine::sendBracketOrder(old) : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSendBracketOrder++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSendBracketOrderBad++;
				log(("REngine::sendBracketOrder(old) : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "sendBracketOrder");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "sendBracketOrder");
				}// if

				// Order-sending methods check trading enablement after the connection check. A
				// caller with no trading connection gets code 11 even when trading is also
				// disabled. Code 13 is thrown only when the connection exists.
				if (!PRI_bTradingEnabled)
				{
					throw OMErrors.OMcreate(13, this, "sendBracketOrder");
				}// if

				PRI_oTsConn.submitBracket(oEntry, sBracketType, sOrderOperationType, bTrailingStop, iTrailByPriceId, oTargets, oStops);
			}
			catch (System.Exception exp)
			{
				// The entry parameters are logged only on failure, before the error line, so the
				// failed request can be traced.
				logParams(oEntry);
				INT_oEngineMeters.PRO_iSendBracketOrderBad++;
				log(("REngine::sendBracketOrder(old) : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSendBracketOrderGood++;
		}// sendBracketOrder() old


		/// <summary>Sends a complex order (with target(s) and/or stop(s)) to the market.</summary>
		/// <param name="oEntry">Entry order.</param>
		/// <param name="oBracketParams">Bracket parameters.</param>
		public void
		sendBracketOrder(OrderParams oEntry, BracketParams oBracketParams)
		{
			log("REngine::sendBracketOrder() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSendBracketOrder++;

			int iRc;

			// The gate is written without "this." here, but it is the same call and pairing as in
			// the other methods.
			if (!okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSendBracketOrderBad++;
				log(("REngine::sendBracketOrder() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "sendBracketOrder");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "sendBracketOrder");
				}// if

				if (!PRI_bTradingEnabled)
				{
					throw OMErrors.OMcreate(13, this, "sendBracketOrder");
				}// if

				PRI_oTsConn.submitBracket(oEntry, oBracketParams);
			}
			catch (System.Exception exp)
			{
				// On failure both the entry and the bracket parameters are logged. The older
				// overload logs only the entry.
				logParams(oEntry);
				logParams(oBracketParams);

				INT_oEngineMeters.PRO_iSendBracketOrderBad++;
				log(("REngine::sendBracketOrder() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSendBracketOrderGood++;
		}// sendBracketOrder()


		/// <summary>Sends a limit order to the market.</summary>
		/// <param name="oParamsIn">Order parameters.</param>
		///<seealso cref="LimitOrderParams"/>
		public void
		sendOrder(LimitOrderParams oParamsIn)
		{
			// Each typed sendOrder wraps its parameters in a one-element read-only list and
			// delegates. Gate, meters and logging therefore all come from sendOrderList, and these
			// calls count under PRO_iSendOrderList, not a per-type counter.
			OrderParams oParams = new OrderParams(oParamsIn);
			// Capacity 1 matches the single order added.
			List<OrderParams> oList = new List<OrderParams>(1);
			oList.Add(oParams);

			// AsReadOnly() wraps the list without copying it, matching the ReadOnlyCollection
			// signature of sendOrderList.
			sendOrderList(oList.AsReadOnly());
		}// sendOrder()limit

		/// <summary>Sends a Market order to the market.</summary>
		/// <param name="oParamsIn">Order parameters.</param>
		///<seealso cref="MarketOrderParams"/>
		public void
		sendOrder(MarketOrderParams oParamsIn)
		{
			OrderParams oParams = new OrderParams(oParamsIn);
			List<OrderParams> oList = new List<OrderParams>(1);
			oList.Add(oParams);

			sendOrderList(oList.AsReadOnly());
		}// sendOrder() Market

		/// <summary>Sends a Stoplimit order to the market.</summary>
		/// <param name="oParamsIn">Order parameters.</param>
		///<seealso cref="StopLimitOrderParams"/>
		public void
		sendOrder(StopLimitOrderParams oParamsIn)
		{
			OrderParams oParams = new OrderParams(oParamsIn);
			List<OrderParams> oList = new List<OrderParams>(1);
			oList.Add(oParams);

			sendOrderList(oList.AsReadOnly());
		}// sendOrder() stoplimit

		/// <summary>Sends a Stopmarket order to the market.</summary>
		/// <param name="oParamsIn">Order parameters.</param>
		///<seealso cref="StopMarketOrderParams"/>
		public void
		sendOrder(StopMarketOrderParams oParamsIn)
		{
			OrderParams oParams = new OrderParams(oParamsIn);
			List<OrderParams> oList = new List<OrderParams>(1);
			oList.Add(oParams);

			sendOrderList(oList.AsReadOnly());
		}// sendOrder() stopmarket


		/// <summary>Sends a list of orders to the market.</summary>
		/// <param name="oList">Order parameters list.</param>
		///<seealso cref="OrderParams"/>
		public void
		sendOrderList(ReadOnlyCollection<OrderParams> oList)
		{
			log("REngine::sendOrderList() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSendOrderList++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSendOrderListBad++;
				log(("REngine::sendOrderList() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "sendOrderList");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "sendOrderList");
				}// if

				if (!PRI_bTradingEnabled)
				{
					throw OMErrors.OMcreate(13, this, "sendOrderList");
				}// if

				// The whole list goes to submitOrder in one call. The meters count one call per
				// list, whatever number of orders it holds.
				PRI_oTsConn.submitOrder(oList);
			}
			catch (System.Exception exp)
			{
				// Every order in the list is logged on failure, so a large list produces one log
				// entry per order before the error line.
				foreach (OrderParams oParam in oList)
				{
					logParams(oParam);
				}// foreach

				INT_oEngineMeters.PRO_iSendOrderListBad++;
				log(("REngine::sendOrderList() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSendOrderListGood++;
		}// sendOrderList()

		/// <summary>Sends a list of orders as OCO orders to the market.</summary>
		/// <param name="sOcaType">OCO Type.</param>
		/// <param name="oList">Order parameters list.</param>
		///<seealso cref="OrderParams"/>
		public void
		sendOcaList(string sOcaType, ReadOnlyCollection<OrderParams> oList)
		{
			// One tag serves both the log text and the OMcreate context, so the two always match
			// in this method.
			string sMethodTag = "REngine::sendOcaList()";

			log(sMethodTag + " : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSendOcaList++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSendOcaListBad++;
				log((sMethodTag + " : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, sMethodTag);
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, sMethodTag);
				}// if

				if (!PRI_bTradingEnabled)
				{
					throw OMErrors.OMcreate(13, this, sMethodTag);
				}// if

				// Unlike sendOrderList, a failure here does not log the individual orders.
				PRI_oTsConn.submitOca(sOcaType, oList);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSendOcaListBad++;
				log((sMethodTag + " : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSendOcaListGood++;
		}// sendOcaList()

		/// <summary>Sends a list of orders to the market as quotes.</summary>
		/// <param name="oList">Quote parameters list.</param>
		///<seealso cref="QuoteParams"/>
		public void
		submitQuoteList(ReadOnlyCollection<QuoteParams> oList)
		{
			log("REngine::submitQuoteList() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSubmitQuoteList++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSubmitQuoteListBad++;
				log(("REngine::submitQuoteList() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "submitQuoteList");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "submitQuoteList");
				}// if

				if (!PRI_bTradingEnabled)
				{
					throw OMErrors.OMcreate(13, this, "submitQuoteList");
				}// if

				// Quote submission passes the same trading-enabled check as orders. Failures do
				// not log the individual quotes.
				PRI_oTsConn.submitQuote(oList);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSubmitQuoteListBad++;
				log(("REngine::submitQuoteList() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSubmitQuoteListGood++;
		}// submitQuoteList()


		/// <summary>Sends a subscription request to receive market data for a given symbol-exchange according to the subscription flags.</summary>
		/// <param name="sExchange">Exchange.</param>
		/// <param name="sSymbol">Symbol.</param>
		/// <param name="eFlags">Subscription flags.</param>
		/// <param name="oContext">User context.</param>
		public void
		subscribe(string sExchange, string sSymbol, SubscriptionFlags eFlags, object oContext)
		{
			// The request details are logged before the gate, so a rejected subscribe still leaves
			// its symbol, exchange and flags in the log. A null context formats as an empty field.
			StringBuilder oSb = new StringBuilder();
			oSb.AppendFormat("REngine::subscribe() : in ({0}|{1}|{2}|{3})", sSymbol, sExchange, eFlags, oContext);
			log(oSb.ToString(), System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSubscribe++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSubscribeBad++;
				log(("REngine::subscribe() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "subscribe");
			}// if

			try
			{

				if (PRI_oMdConn == null)
				{
					throw OMErrors.OMcreate(11, this, "subscribe");
				}// if

				// The exchange and symbol are passed in that order, though the log line above
				// prints the symbol first.
				PRI_oMdConn.subscribe(sExchange, sSymbol, eFlags, oContext);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSubscribeBad++;
				log(("REngine::subscribe() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSubscribeGood++;
		}// subscribe()


		/// <summary>Subscribes to listen for automatic liquidation event notifications.</summary>
		/// <param name="oAccount">Account to subscribe for automatic liquidation. (If null, uses the current account.)</param>
		public void
		subscribeAutoLiquidate(AccountInfo oAccount)
		{
			StringBuilder oSb = new StringBuilder();

			// The null branch exists so that logging never dereferences a null account. A null
			// account is still passed on below as the "current account" case.
			if (oAccount == null)
			{
				oSb.AppendFormat("REngine::subscribeAutoLiquidate() : in (null)");
			}
			else
			{
				// Null and empty ids both log as "null/empty", so the log cannot distinguish the
				// two.
				oSb.AppendFormat("REngine::subscribeAutoLiquidate() : in ({0}|{1}|{2})",
					(string.IsNullOrEmpty(oAccount.FcmId) ? "null/empty" : oAccount.FcmId),
					(string.IsNullOrEmpty(oAccount.IbId) ? "null/empty" : oAccount.IbId),
					(string.IsNullOrEmpty(oAccount.AccountId) ? "null/empty" : oAccount.AccountId));
			}// else
			log(oSb.ToString(), System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSubscribeAutoLiquidate++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSubscribeAutoLiquidateBad++;
				log(("REngine::subscribeAutoLiquidate() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "subscribeAutoLiquidate");
			}// if

			try
			{

				if (PRI_oTsConn == null)
				{
					throw OMErrors.OMcreate(11, this, "subscribeAutoLiquidate");
				}// if

				// The account is forwarded even when null. Choosing the current account happens
				// past this call.
				PRI_oTsConn.subscribeAutoLiquidate(oAccount);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSubscribeAutoLiquidateBad++;
				log(("REngine::subscribeAutoLiquidate() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSubscribeAutoLiquidateGood++;
		}// subscribeAutoLiquidate()

		/// <summary>Subscribe to receive intraday bar data for a given symbol-exchange.</summary>
		/// <param name="oParams">Bar parameters.</param>
		public void
		subscribeBar(BarParams oParams)
		{
			log("REngine::subscribeBar() : in", System.Diagnostics.TraceEventType.Information);

			INT_oEngineMeters.PRO_iSubscribeBar++;

			int iRc;

			if (!this.okToProceed(true, false, out iRc))
			{
				INT_oEngineMeters.PRO_iSubscribeBarBad++;
				log(("REngine::subscribeBar() : okToProceed error : " + OMErrors.OMgetErrorDesc(iRc)), System.Diagnostics.TraceEventType.Error);
				throw OMErrors.OMcreate(iRc, this, "subscribeBar");
			}// if

			try
			{

				if (PRI_oIhConn == null)
				{
					throw OMErrors.OMcreate(11, this, "subscribeBar");
				}// if

				// BarParams reaches the connection unchecked here. A null value is not rejected by
				// this method.
				PRI_oIhConn.subscribeBar(oParams);
			}
			catch (System.Exception exp)
			{
				INT_oEngineMeters.PRO_iSubscribeBarBad++;
				log(("REngine::subscribeBar() : " + exp.GetType() + " : " + exp.Message + " : " + exp.StackTrace), System.Diagnostics.TraceEventType.Error);
				throw;
			}// catch
			finally
			{
				doneProceeding();
			}// finally

			INT_oEngineMeters.PRO_iSubscribeBarGood++;
		}// subscribeBar()

		#endregion non-draft
		#endregion api methods
	}// REngine
} // com.prideren.rapi
