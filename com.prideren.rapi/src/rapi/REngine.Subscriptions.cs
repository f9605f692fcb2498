using System;
using System.Collections.Generic;
using System.Diagnostics; // TraceEventType
using System.Text; // StringBuilder
using com.prideren.omne;
using com.prideren.omne.om;


namespace com.prideren.rapi
{

    /**
     * API class.
     */
    public sealed partial class REngine {

        /**
         * The application's subscription for trade account's bracket orders.
         * The library requests the Replicator contact the Execution Server to begin monitoring bracket
         * orders for the given account. This method is only required for accounts native to an FCM
         * where the FCM manages bracket orders independent of the client interface.
         * Usually an FCM is using that functionality if the FCM affiliates (countries)
         * does not support clearing customer bracket orders and passing the brackets to the FCM's FIX gateway.<br/>
         * When once applications logon and succeeds, it can subscribe.
         * @param oAccount - The account whose bracket orders that the Replicator should monitor. Value
         * should not be null. Note that the {@link AccountInfo#INT_sExportTsEmcAccountKey} must be
         * available before a subscription and therefor {@link #enableReportDownload(boolean)} should be
         * called first before {@link #logInLan(String, String, String, String, int)}
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If oAccount is null, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see AccountInfo
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #subscribeOrder(AccountInfo)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvBracket(AccountInfo, BracketObject)
         * @see FcmControlParams#AcceptFcmBracket
         */
        public void subscribeBracket(AccountInfo oAccount) {
            log("REngine::subscribeBracket() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeBracket++;

            int iError;
            // Every public call here follows the same protocol. The total counter is raised first,
            // and then exactly one of Bad or Good is raised. okToProceed is called outside the try
            // block, so doneProceeding runs only when okToProceed succeeded; moving it inside
            // would pair a doneProceeding with a failed okToProceed.
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeBracketBad++;
                log("REngine::subscribeBracket() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribeBracket");
            }
            // The null connection check sits inside the try block so that the finally still calls
            // doneProceeding and the catch counts and logs the failure. That keeps the Good + Bad
            // sum equal to the total counter.
            try {
                // Error code 11 is raised whenever the connection this call needs is null. The
                // same code is used in every method in this file.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribeBracket");
                }
                // The lock covers only this membership check. It is released before the Trading
                // System call below, so the account is not held registered for the duration of
                // that call.
                lock (INT_oAccounts) {
                    // A null oAccount fails here on getHash() inside the try block. The caller
                    // then gets the runtime exception rather than an OMErrors exception, after it
                    // has been counted as bad and logged.
                    if (!INT_oAccounts.ContainsKey(oAccount.getHash())) {
                        // An account not present in INT_oAccounts is refused with code 6 before
                        // anything is sent to the Trading System.
                        throw OMErrors.OMcreate(6, this, "subscribeBracket");
                    }
                }
                // This is sent over the Trading System connection. P&L uses its own connection,
                // and market data uses PRI_oMdConn.
                PRI_oTsConn.subscribeBracket(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeBracketBad++;
                log("REngine::subscribeBracket() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                // A bare throw rethrows the caught exception with its original stack trace, so the
                // caller sees the same error that was logged.
                throw;
            } finally {
                doneProceeding();
            }
            // This is reached only when nothing above threw. Any failure has already been counted
            // as Bad, and neither path raises both counters.
            INT_oEngineMeters.PRO_iSubscribeBracketGood++;
        } // End subscribeBracket()

        /**
         * Subscribes or resubscribes to all symbols of a product in one step.
         * Local options central allows the creation of subscriptions based on tradeable instruments rather than having to specify each
         * individual symbol contract. This method will subscribe or resubscribe all tradeable instruments based on the given underlying,
         * exchange and expiration date. Based on the provided contextObject, every subsequent call to {@link MarketDataCallback#MktData()}
         * that involves those instruments will pass on the contextObject. This context help distinguish specific subscriptions for each
         * recipient and is what we call the End User Context (or sCtx for short). Since the subscriptions are based on Unital rather than
         * on symbol, the contextObject has to be shared across all instruments of this product. Note that only if SIDE_MARKET_DATA_FEED
         * is called and if {@link MdControlParams#EnableQueueing} is enabled in {@link LogInLanGeneralParams} during {@link #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)}
         * will the library attempt to resubscribe. Once resubscription happens the library calls SIDE_MARKET_DATA_FEED
         * {@link MarketDataCallback#MktData()} informing observers the moment to refresh any cached SingleTickItem.
         * @param sUnderlying - underlying string of the product.
         * @param sExchange - exchange string of the product. Currently only "CME" is supported.
         * @param sExpiration - expiration string of the product.
         * @param eFlags - binary flag defining the type of data to subscribe and other subscription properties.
         * A subscription without eSubscribe will unsubscribe data though keep the meta data (referred to as Symbol Catalog or Logical Subscribe)
         * in either its cached format or streaming from Quantile. Set/use of all other flags are equal in meaning to {@link #subscribe(String, String, SubscriptionFlags, Object)}
         * with the exception: eUseMessageSymbol is NOT supported and will be ignored if present.
         * @param oContext - End user context will be passed into calls to {@link MarketDataCallback#marketData(MarketDataUpdate)}, {@link MarketDataCallback#bookUpdated(BookUpdate)} and {@link MarketDataCallback#timeAndSales(MarketTimeAndSalesUpdate)}
         * @throws MarketDataException - The exception with explanation why the call failed.
         * <ul>
         * <li>If resultant symbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a MarketDataException will be thrown.</li>
         * <li>If the data feed to which the symbol belongs is not the current feed (as determined
         * by the Trading System's server setup), a MarketDataException will be thrown indicating as such.</li>
         * <li>If oContext is null, a MarketDataException will be thrown.</li>
         * </ul>
         * @see MarketDataCallback#marketData(MarketDataUpdate)
         * @see MarketDataCallback#bookUpdated(BookUpdate)
         * @see MarketDataCallback#timeAndSales(MarketTimeAndSalesUpdate)
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #subscribeBar(BarParams, bool)
         * @see #subscribe(String, String, SubscriptionFlags, Object)
         * @see LibParams#set(LibDef.LibParams,String)
         */
        public void subscribeByUnderlying(String sUnderlying, String sExchange, String sExpiration, SubscriptionFlags eFlags, Object oContext) {
            // The log line lists the parameters in the order they are declared. A null string or
            // context is formatted as an empty field by AppendFormat.
            log(new StringBuilder().AppendFormat("REngine::subscribeByUnderlying() : in ({0}|{1}|{2}|{3}|{4})", sUnderlying, sExchange, sExpiration, eFlags, oContext).ToString(), TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeByUnderlying++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeByUnderlyingBad++;
                log("REngine::subscribeByUnderlying() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribeByUnderlying");
            }
            try {
                // Subscriptions by underlying go through the market data connection. Code 11 means
                // that connection is null.
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribeByUnderlying");
                }
                // Argument checks, such as a null context or an unsupported exchange, are left
                // entirely to the market data connection. None are done here.
                PRI_oMdConn.subscribeByUnderlying(sUnderlying, sExchange, sExpiration, eFlags, oContext);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeByUnderlyingBad++;
                log("REngine::subscribeByUnderlying() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribeByUnderlyingGood++;
        }

        /**
         * Subscribes the DBO feed for the symbol in the given exchange and refresh to the optional contextObject.<br/>
         * The library requests the Replicator contact the Market Data Center to begin
         * publishing updates to the indicated symbol in the DBO format
         * and makes them accessible to the
         * client through the {@link MarketDataCallback} callback. You may provide an optional
         * contextObject that will be passed back to the caller via the
         * {@link MarketDataCallback#marketData(MarketDataUpdate)} callback indicated by the UpdateType SIDE_MARKET_DATA_FEED.
         *
         * @param sExchange - exchange string representing the exchange of the symbol. Currently only "CME" is supported.
         * @param sSymbol - symbol string indicating what symbol to subscribe. e.g. "ESM17" for the ES
         * future expiring in June 2017.
         * @param dPrice - Double precision number, which is the price you are interested in the dbo feed for. E. g. 3940.50
         * @param oContext - End user context will be passed into calls to market data callbacks
         * @throws MarketDataException - The exception with explanation why the call failed.
         * <ul>
         * <li>If resultant symbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a MarketDataException will be thrown.</li>
         * <li>If the data feed to which the symbol belongs is not the current feed (as determined
         * by the Trading System's server setup), a MarketDataException will be thrown indicating as such.</li>
         * <li>If oContext is null, a MarketDataException will be thrown.</li>
         * </ul>
         * @see MarketDataCallback#marketData(MarketDataUpdate)
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #unsubscribeDbo(String, String, double, Object)
         * @see #subscribe(String, String, SubscriptionFlags, Object)
         * @see #bookSubscribe(String, String, Object)
         */
        public void subscribeDbo(String sExchange, String sSymbol, double dPrice, Object oContext) {
            // The log shows the symbol before the exchange, which is the reverse of the parameter
            // order. Keep this in mind when reading logs against calls.
            log(new StringBuilder().AppendFormat("REngine::subscribeDbo() : in ({0}|{1}|{2}|{3})", sSymbol, sExchange, dPrice, oContext).ToString(), TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeDbo++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeDboBad++;
                log("REngine::SubscribeDbo() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                // The context name passed here is "SubscribeDbo" with a capital S, unlike the
                // method name. Searches over logs and errors must use that spelling.
                throw OMErrors.OMcreate(iError, this, "SubscribeDbo");
            }
            try {
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(11, this, "SubscribeDbo");
                }
                // The price is passed through unchanged as a double. Matching it against a later
                // unsubscribeDbo is done by the connection, not here.
                PRI_oMdConn.subscribeDbo(sExchange, sSymbol, dPrice, oContext);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeDboBad++;
                log("REngine::SubscribeDbo() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribeDboGood++;
        } // End SubscribeDbo()

        /**
         * The application's subscription to an easy to borrow list.
         * When subscribeEasyToBorrow successful, the ETB list will be delivered to application via UpdateEasyToBorrowList in TradingSystemOrderCallback.
         *
         * @param oContext - End user client context will be passed into calls to
         * TradingSystemOrderCallback.UpdateEasyToBorrowList when Fcm received easy to borrow list from exchange
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the RAPI is not currently logged into the trade account, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is currently logged into the trade account, the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see TradingSystemOrderCallback#UpdateEasyToBorrowList(EasyToBorrowList)
         * @see #unsubscribeEasyToBorrow()
         */
        public void subscribeEasyToBorrow(Object oContext) {
            log("REngine::subscribeEasyToBorrow() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeEasyToBorrow++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeEasyToBorrowBad++;
                log("REngine::subscribeEasyToBorrow() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribeEasyToBorrow");
            }
            try {
                // Unlike the account-based calls, this one does no account lookup. A non-null
                // Trading System connection is the only local precondition.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribeEasyToBorrow");
                }

                // The FCM id comes from the connection itself, not from the caller. The easy to
                // borrow list is therefore always requested for the FCM this engine is connected
                // to.
                PRI_oTsConn.subscribeEasyToBorrow(PRI_oTsConn.FcmId, oContext);

            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeEasyToBorrowBad++;
                log("REngine::subscribeEasyToBorrow() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribeEasyToBorrowGood++;
        } // End subscribeEasyToBorrow()

        /**
         * The application's subscription for trade account's order updates and fills.
         * When a subscription succeeds, the messages associated with the account will be reported via
         * callbacks to {@link TradingSystemOrderCallback} by the library. All current and incoming
         * information will be reported to the callback mechanism. Parameters like contractSymbol and OrderKey allow for filtering of orders.
         * @param oAccount - The account whose order updates that the Replicator should monitor.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If oAccount is null, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see AccountInfo
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvConfirm(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvFill(FillOrder, AccountInfo)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvCancel(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvModify(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvModifyReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvCancelReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvLinkCancel(AccountInfo, BaseOrder, BaseOrder, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvPreliminaryStatus(AccountInfo, BaseOrder)
         */
        public void subscribeOrder(AccountInfo oAccount) {
            log("REngine::subscribeOrder() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeOrder++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeOrderBad++;
                log("REngine::subscribeOrder() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribeOrder");
            }
            try {
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribeOrder");
                }
                // The account must already be registered in INT_oAccounts, which is checked under
                // its lock. A null account fails on getHash() and is counted as bad.
                lock (INT_oAccounts) {
                    if (!INT_oAccounts.ContainsKey(oAccount.getHash())) {
                        throw OMErrors.OMcreate(6, this, "subscribeOrder");
                    }
                }
                // Order updates and fills for the account start arriving on the Trading System
                // connection after this call returns without error.
                PRI_oTsConn.subscribeOrder(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeOrderBad++;
                log("REngine::subscribeOrder() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribeOrderGood++;
        } // End subscribeOrder()

        /**
         * The application's subscription for trade account's profit/loss updates.
         * When a subscription succeeds, the messages associated with the account and the session
         * will be reported via callbacks to {@link TradingSystemPnlCallback} by the library.
         * @param oAccount - The account whose orders that the Replicator should monitor.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If oAccount is null, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see TradingSystemPnlCallback#PnLAccountUpdate(AccountInfo, double, double, double, double, double, double)
         */
        public void subscribePnl(AccountInfo oAccount) {
            log("REngine::subscribePnl() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribePnl++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribePnlBad++;
                log("REngine::subscribePnl() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribePnl");
            }
            try {
                // P&L is handled on its own connection. A live Trading System connection does not
                // satisfy this check.
                if (PRI_oPnlConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribePnl");
                }
                // This is the same registration check as for orders and brackets, with code 6 when
                // the account is not known.
                lock (INT_oAccounts) {
                    if (!INT_oAccounts.ContainsKey(oAccount.getHash())) {
                        throw OMErrors.OMcreate(6, this, "subscribePnl");
                    }
                }
                // If this throws, the account remains registered; only the meters and the log
                // record the failure.
                PRI_oPnlConn.subscribePnl(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribePnlBad++;
                log("REngine::subscribePnl() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribePnlGood++;
        } // End subscribePnl()

        /**
         * The application's subscription for TradeRoute updates.
         * The TradeRoute updates are sent to the application when the user changes the Trade Route in the Trader.<br/>
         * When once applications sign in and succeeds, it can subscribe. If any TradeRoute is already in place,
         * the application will be provided with one per each exchange that is assigned to the user's account.
         * If the user changes the Trade Route, the application will get notified about the new value as well.
         * @param sFcmId - Id of the FCM
         * @param sIbId - Id of the IB
         * @param oContext - Container for the user's context. Client or API will not do anything with that object.
         * It is used to identify the client.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If oAccount is null, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see AccountInfo
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see TradingSystemOrderCallback#UpdateTradeRouteList(List<TradeRoute> oTradeRouteList)
         * */
        public void subscribeTradeRoute(String sFcmId, String sIbId, Object oContext) {
            log("REngine::subscribeTradeRoute() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iSubscribeTradeRoute++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iSubscribeTradeRouteBad++;
                log("REngine::subscribeTradeRoute() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "subscribeTradeRoute");
            }
            try {
                // Code 11 is raised before the FCM/IB table is consulted, so a missing connection
                // is reported ahead of an unknown FCM/IB pair.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "subscribeTradeRoute");
                }
                FcmIb oFcmIb = null;
                // The lookup, the duplicate check and the store of the new context happen under
                // one lock. Two concurrent subscribes for the same pair therefore cannot both
                // succeed.
                lock (INT_oFcmIbs) {
                    if (!INT_oFcmIbs.ContainsKey(FcmIb.getHash(sFcmId, sIbId))) {
                        // An FCM/IB pair that is not in INT_oFcmIbs is refused with code 6, the
                        // same code used for unknown accounts.
                        throw OMErrors.OMcreate(6, this, "subscribeTradeRoute");
                    }
                    // The hash is computed again, but both lookups are inside the same lock, so
                    // the entry found is the one just checked.
                    oFcmIb = INT_oFcmIbs[FcmIb.getHash(sFcmId, sIbId)];
                    // Only one trade route watch may exist per FCM/IB pair. A second subscribe
                    // fails with code 8 and leaves the existing context untouched.
                    if (oFcmIb.TradeRouteWatchCtx != null) {
                        throw OMErrors.OMcreate(8, this, "subscribeTradeRoute");
                    }
                    // The watch context is stored before the remote call and is not removed if
                    // that call throws. A second attempt then gets code 8 until
                    // unsubscribeTradeRoute clears the context.
                    oFcmIb.TradeRouteWatchCtx = new TradeRouteWatchCtx(oContext);
                }
                // The FcmIb itself is passed, carrying the context stored above, so that updates
                // can be matched to the caller's object.
                PRI_oTsConn.subscribeTradeRoute(oFcmIb);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iSubscribeTradeRouteBad++;
                log("REngine::subscribeTradeRoute() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iSubscribeTradeRouteGood++;
        } // End subscribeTradeRoute()

        /**
         * Unsubscribes from a previously subscribe call.
         * The library requests that the Replicator stop publishing updates for the given symbol and exchange combination.
         * Any final/last cached SingleTickItem will be passed along to the client.
         * @param sExchange - exchange string representing the exchange of the symbol. Currently only "CME" is supported.
         * @param sSymbol - symbol string indicating what symbol to unsubscribe. e.g. "ESM17" for the ES
         * future expiring in June 2017.
         * @throws MarketDataException - The exception with explanation why the call failed.
         * <ul>
         * <li>If resultant symbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a MarketDataException will be thrown.</li>
         * <li>If the data feed to which the symbol belongs is not the current feed (as determined
         * by the Trading System's server setup), a MarketDataException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #subscribe(String, String, SubscriptionFlags, Object)
         * @see MarketDataCallback#marketData(MarketDataUpdate)
         */
        public void unsubscribe(String sExchange, String sSymbol) {
            // As in subscribeDbo, the log shows the symbol before the exchange.
            log(new StringBuilder().AppendFormat("REngine::unsubscribe() : in ({0}|{1})", sSymbol, sExchange).ToString(), TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribe++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeBad++;
                log("REngine::unsubscribe() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribe");
            }
            try {
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribe");
                }
                // Validation of the exchange and symbol, and whether a subscription exists, is
                // left to the market data connection.
                PRI_oMdConn.unsubscribe(sExchange, sSymbol);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeBad++;
                log("REngine::unsubscribe() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeGood++;
        }

        /**
         * Unsubscribes the Auto-Liquidated orders from the given trade account.
         * The library requests the Replicator stop calling {@link TradingSystemOrderCallback#TradingSystemOrderRcvLiquidate(AccountInfo, BaseOrder)} for that account.
         * @param oAccount - The account from which orders are no longer monitored.
         *  If oAccount is null all TradeActions are unsubscribed.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see AccountInfo
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvLiquidate(AccountInfo, BaseOrder)
         * @see OrderParams#enableAutoLiquidateSubscription(boolean)
         */
        public void unsubscribeAutoLiquidate(AccountInfo oAccount) {
            // The log line is built before any check so that even a call refused by okToProceed
            // leaves a record of its arguments.
            StringBuilder stringBuilder = new StringBuilder();
            if (oAccount == null) {
                // A null account is valid here and is logged as "(null)". It is passed on
                // unchanged to the connection below.
                stringBuilder.AppendFormat("REngine::unsubscribeAutoLiquidate() : in (null)");
            } else {
                // Null and empty ids are both shown as "null/empty", so the log cannot tell them
                // apart.
                stringBuilder.AppendFormat("REngine::unsubscribeAutoLiquidate() : in ({0}|{1}|{2})",
                    String.IsNullOrEmpty(oAccount.FcmId) ? "null/empty" : oAccount.FcmId,
                    String.IsNullOrEmpty(oAccount.IbId) ? "null/empty" : oAccount.IbId,
                    String.IsNullOrEmpty(oAccount.AccountId) ? "null/empty" : oAccount.AccountId);
            }
            log(stringBuilder.ToString(), TraceEventType.Information);

            INT_oEngineMeters.PRO_iUnsubscribeAutoLiquidate++;

            int iError;
            if (!okToProceed(true, false, out iError))
            {
                INT_oEngineMeters.PRO_iUnsubscribeAutoLiquidateBad++;
                log("REngine::unsubscribeAutoLiquidate() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeAutoLiquidate");
            }
            try {
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeAutoLiquidate");
                }
                // No INT_oAccounts check is made here, unlike the subscribe calls. Any account,
                // including null, reaches the connection.
                PRI_oTsConn.unsubscribeAutoLiquidate(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeAutoLiquidateBad++;
                log("REngine::unsubscribeAutoLiquidate() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeAutoLiquidateGood++;
        }

        /**
         * Unsubscribes from a previous {@link #subscribeBar(BarParams, boolean)}.
         * The library requests that the Replicator stop publishing updates for the given symbol, extra parameters and whether to include the current bar.
         * Any incomplete bar will be passed along to the client.
         * @param oParams - parameters required to subscribe to bars, i.e. sExchange, sSymbol and custom parameters in oExtraParams
         * @throws HistoricalDataException  - The exception thrown when the historic subscribe and unsubscribe calls fail.
         *  <ul>
         * <li>If sExchange is null, a HistoricalDataException will be thrown. </li>
         * <li>If sSymbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a MarketDataException will be thrown.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #subscribe(String, String, SubscriptionFlags, Object)
         * @see #subscribeBar(BarParams, bool)
         * @see BarParams#BarParams(String, String, int, DateTime, DateTime, int)
         */
        public void unsubscribeBar(BarParams oParams) {
            log("REngine::unsubscribeBar() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeBar++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeBarBad++;
                log("REngine::unsubscribeBar() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeBar");
            }
            try {
                // Bars use their own connection, which is neither the market data nor the Trading
                // System one.
                if (PRI_oIhConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeBar");
                }
                // oParams is passed on without a null check. Any check on it is done by the
                // connection.
                PRI_oIhConn.unsubscribeBar(oParams);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeBarBad++;
                log("REngine::unsubscribeBar() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeBarGood++;
        }

        /**
         * Unsubscribes the bracket orders from the given trade account where bracket orders are managed by the FCM.
         * The library requests the Replicator stop calling {@link TradingSystemOrderCallback#TradingSystemOrderRcvBracket(AccountInfo, BracketObject)}
         * for that account. This method applies only to those FCMs that manage bracket orders independent of the client interface.
         * @param oAccount - The account from which orders are no longer monitored. Value should not be null.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If oAccount is null, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException
         * will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see AccountInfo
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvBracket(AccountInfo, BracketObject)
         */
        public void unsubscribeBracket(AccountInfo oAccount) {
            log("REngine::unsubscribeBracket() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeBracket++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeBracketBad++;
                log("REngine::unsubscribeBracket() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeBracket");
            }
            try {
                // Unlike subscribeBracket, there is no INT_oAccounts lookup here. A null account
                // is passed straight to the connection.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeBracket");
                }
                PRI_oTsConn.unsubscribeBracket(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeBracketBad++;
                log("REngine::unsubscribeBracket() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeBracketGood++;
        }

        /**
         * Unsubscribes to all symbols of a product in one step.
         * Local options central allows the creation of subscriptions based on tradeable instruments rather than having to specify each
         * individual symbol contract. This method will unsubscribe all tradeable instruments based on the given underlying,
         * exchange and expiration date. Be aware that any call to this method will lead to a permanent unsubscription
         * since the logicl subscription will be removed as well.
         * @param sUnderlying - underlying string of the product.
         * @param sExchange - exchange string of the product. Currently only "CME" is supported.
         * @param sExpiration - expiration string of the product.
         * @throws MarketDataException - The exception with explanation why the call failed.
         * <ul>
         * <li>If resultant symbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a MarketDataException will be thrown.</li>
         * <li>If the data feed to which the symbol belongs is not the current feed (as determined
         * by the Trading System's server setup), a MarketDataException will be thrown indicating as such.</li>
         * </ul>
         */
        public void unsubscribeByUnderlying(String sUnderlying, String sExchange, String sExpiration) {
            // The parameters are logged in declaration order: underlying, exchange, expiration.
            log(new StringBuilder().AppendFormat("REngine::unsubscribeByUnderlying() : in ({0}|{1}|{2})", sUnderlying, sExchange, sExpiration).ToString(), TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeByUnderlying++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeByUnderlyingBad++;
                log("REngine::unsubscribeByUnderlying() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeByUnderlying");
            }
            try {
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeByUnderlying");
                }
                // This removes the logical subscription as well. To get data for the product
                // again, the caller must call subscribeByUnderlying.
                PRI_oMdConn.unsubscribeByUnderlying(sUnderlying, sExchange, sExpiration);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeByUnderlyingBad++;
                log("REngine::unsubscribeByUnderlying() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeByUnderlyingGood++;
        } // End unsubscribeByUnderlying()

        /**
         * Unsubscribes the DBO feed for the symbol in the given exchange and refresh to the optional contextObject.<br/>
         * The library requests the Replicator contact the Market Data system to stop
         * publishing updates to the indicated symbol and price in the DBO format.
         *
         * @param sExchange - exchange string representing the exchange of the symbol. Currently only "CME" is supported.
         * @param sSymbol - symbol string indicating what symbol to subscribe. e.g. "ESM17" for the ES
         * future expiring in June 2017.
         * @param dPrice - Double precision number, which is the price you are interested in the dbo feed for. E. g. 3940.50
         * @param oContext - End user context will be passed into calls to market data callbacks
         * @throws MarketDataException - The exception with explanation why the call failed.
         * <ul>
         * <li>If resultant symbol is null, a MarketDataException will be thrown. (sSymbol null or invalid)</li>
         * <li>If the Replicator is not currently logged into the data feed, a
         * MarketDataException will be thrown.</li>
         * <li>If the data feed to which the symbol belongs is not the current feed (as determined
         * by the Trading System's server setup), a MarketDataException will be thrown indicating as such.</li>
         * <li>If oContext is null, a MarketDataException will be thrown.</li>
         * </ul>
         * @see MarketDataCallback#marketData(MarketDataUpdate)
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see #subscribeDbo(String, String, double, Object)
         * @see #unsubscribe(String, String)
         * @see #bookUnsubscribe(String, String, Object)
         */
        public void unsubscribeDbo(String sExchange, String sSymbol, double dPrice, Object oContext) {
            // As in subscribeDbo, the symbol is logged before the exchange.
            log(new StringBuilder().AppendFormat("REngine::unsubscribeDbo() : in ({0}|{1}|{2}|{3})", sSymbol, sExchange, dPrice, oContext).ToString(), TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeDbo++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeDboBad++;
                log("REngine::unsubscribeDbo() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeDbo");
            }
            try {
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeDbo");
                }
                // The exchange, symbol, price and context are handed to the connection exactly as
                // received.
                PRI_oMdConn.unsubscribeDbo(sExchange, sSymbol, dPrice, oContext);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeDboBad++;
                log("REngine::unsubscribeDbo() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeDboGood++;
        }

        /**
         * Unsubscribes to an easy to borrow list.
         *
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the RAPI is not currently logged into the trade account, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is currently logged into the trade account, the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #subscribeEasyToBorrow(Object)
         */
        public void unsubscribeEasyToBorrow() {
            log("REngine::unsubscribeEasyToBorrow() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeEasyToBorrow++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeEasyToBorrowBad++;
                log("REngine::unsubscribeEasyToBorrow() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeEasyToBorrow");
            }
            try {
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeEasyToBorrow");
                }
                // No FCM id or context is passed. The connection decides which easy to borrow
                // subscription to stop.
                PRI_oTsConn.unsubscribeEasyToBorrow();
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeEasyToBorrowBad++;
                log("REngine::unsubscribeEasyToBorrow() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeEasyToBorrowGood++;
        } // End unsubscribeEasyToBorrow


        /**
         * Unsubscribes the orders from the given trade account.
         * The library requests the Replicator stop calling back to {@link TradingSystemOrderCallback} for that account.
         * @param oAccount - The account from which orders are no longer monitored.
         * If oAccount is null all Accounts are unsubscribed.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see AccountInfo
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvConfirm(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvFill(FillOrder, AccountInfo)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvCancel(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvModify(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvModifyReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvCancelReject(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvLinkCancel(AccountInfo, BaseOrder, BaseOrder, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvPreliminaryStatus(AccountInfo, BaseOrder)
         * @see TradingSystemOrderCallback#TradingSystemOrderRcvLiquidate(AccountInfo, BaseOrder)
         */
        public void unsubscribeOrder(AccountInfo oAccount) {
            log("REngine::unsubscribeOrder() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeOrder++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeOrderBad++;
                log("REngine::unsubscribeOrder() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeOrder");
            }
            try {
                // Only the connection is checked. The account, which may be null, is not looked up
                // in INT_oAccounts.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeOrder");
                }
                // A null account is passed through unchanged. What it means is decided by the
                // connection.
                PRI_oTsConn.unsubscribeOrder(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeOrderBad++;
                log("REngine::unsubscribeOrder() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeOrderGood++;
        } // End unsubscribeOrder()

        /**
         * Unsubscribes the profit/loss updates from the given trade account.
         * The library requests the Replicator stop calling back to {@link TradingSystemPnlCallback} for that account.
         * @param oAccount - The account from which profit/loss updates are no longer monitored.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see TradingSystemPnlCallback#PnLSessionUpdate(AccountInfo, double, double, int)
         * @see TradingSystemPnlCallback#PnLAccountUpdate(AccountInfo, double, double, double, double, double, double)
         */
        public void unsubscribePnl(AccountInfo oAccount) {
            log("REngine::unsubscribePnl() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribePnl++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribePnlBad++;
                log("REngine::unsubscribePnl() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribePnl");
            }
            try {
                // This uses the same P&L connection as subscribePnl. A null here fails with code
                // 11 even if other connections are up.
                if (PRI_oPnlConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribePnl");
                }
                // No registration check is made. An unknown or null account is passed on to the
                // connection.
                PRI_oPnlConn.unsubscribePnl(oAccount);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribePnlBad++;
                log("REngine::unsubscribePnl() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribePnlGood++;
        } // End unsubscribePnl()

        /**
         * Unsubscribes the TradeRoute updates from the given trade account.
         * @throws TradingSystemAppException - The exception with explanation why the call failed.
         * <ul>
         * <li>If the Replicator is not currently logged into the trade account, a TradingSystemAppException will be thrown.</li>
         * <li>If the Replicator is not currently connected to the Trading System to which the trade account
         * belongs, a TradingSystemAppException will be thrown indicating as such.</li>
         * </ul>
         * @see #logInLanStrategy(LogInLanGeneralParams, LogInLanStrategyParams, LogInLanClientParams, Object, LogInLanAdaptiveReconnectParams)
         * @see #logInLan(String, String, String, String, int)
         * @see TradingSystemOrderCallback#UpdateTradeRouteList(List<TradeRoute> oTradeRouteList)
         * */
        public void unsubscribeTradeRoute(String sFcmId, String sIbId) {
            log("REngine::unsubscribeTradeRoute() : in", TraceEventType.Information);
            INT_oEngineMeters.PRO_iUnsubscribeTradeRoute++;

            int iError;
            if (!okToProceed(true, false, out iError)) {
                INT_oEngineMeters.PRO_iUnsubscribeTradeRouteBad++;
                log("REngine::unsubscribeTradeRoute() : okToProceed error : " + OMErrors.OMgetErrorDesc(iError), TraceEventType.Error);
                throw OMErrors.OMcreate(iError, this, "unsubscribeTradeRoute");
            }
            try {
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(11, this, "unsubscribeTradeRoute");
                }
                // The FCM/IB entry must exist (code 6) and must currently hold a watch context
                // (code 8).
                FcmIb oFcmIb = null;
                TradeRouteWatchCtx oTradeRouteWatchCtx = null;
                lock (INT_oFcmIbs) {
                    if (!INT_oFcmIbs.ContainsKey(FcmIb.getHash(sFcmId, sIbId))) {
                        throw OMErrors.OMcreate(6, this, "unsubscribeTradeRoute");
                    }
                    oFcmIb = INT_oFcmIbs[FcmIb.getHash(sFcmId, sIbId)];
                    if (oFcmIb.TradeRouteWatchCtx == null)
                    {
                        throw OMErrors.OMcreate(8, this, "unsubscribeTradeRoute");
                    }
                    // The context is taken and cleared while the lock is held, and the remote call
                    // is made afterwards with the captured copy. Because of this, a concurrent
                    // subscribeTradeRoute may install a new context before that call completes.
                    oTradeRouteWatchCtx = oFcmIb.TradeRouteWatchCtx;
                    oFcmIb.TradeRouteWatchCtx = null;
                }
                // This runs outside the lock, so a slow Trading System call does not block other
                // users of INT_oFcmIbs. If it throws, the context is already gone and a retry
                // fails with code 8.
                PRI_oTsConn.unsubscribeTradeRoute(oTradeRouteWatchCtx);
            } catch (Exception e) {
                INT_oEngineMeters.PRO_iUnsubscribeTradeRouteBad++;
                log("REngine::unsubscribeTradeRoute() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
                throw;
            } finally {
                doneProceeding();
            }
            INT_oEngineMeters.PRO_iUnsubscribeTradeRouteGood++;
        }
    }
}
