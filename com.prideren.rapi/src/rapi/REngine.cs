using System;
using System.Collections.ObjectModel;

namespace com.prideren.rapi
{
    /// <summary>
    /// Entry point of this API
    /// </summary>
    public sealed partial class REngine
    {
        /// <summary>
        /// Exit position.  Potential problems are: trading may not be enabled, 
        /// the trading system connection may currently be down, or the account 
        /// passed in may be invalid.
        /// </summary>
        /// <param name="oAccount">An account object</param>
        /// <param name="sExchange">A trading exchange</param>
        /// <param name="sSymbol">A trading symbol</param>
        /// <param name="sEntryType">Must be 'B' or 'S'.</param>
        /// <param name="sTradingAlgorithm">A trading algorithm.</param>
        /// <param name="oContext">User's context, which can be of any type.  
        /// For example, this could be a name of the callback method or it 
        /// could be a combination of callback name and some other fields that 
        /// have to be delivered with a response.</param>
        public void exitPosition(AccountInfo oAccount,
                                 string sExchange,
                                 string sSymbol,
                                 string sEntryType,
                                 string sTradingAlgorithm,
                                 object oContext)
        {
            // Every public request here follows the same order: log entry, bump the total counter,
            // gate with okToProceed, then do the work inside try/catch/finally. For each call,
            // total equals good plus bad, except for the early-return paths in getPriceIncrInfo.
            log("REngine::exitPosition() : in", System.Diagnostics.TraceEventType.Information);

            // The total counter is bumped before any check, so rejected calls are counted as
            // attempts too.
            INT_oEngineMeters.PRO_iExitPosition++;

            int iReason;
            // okToProceed sits outside the try on purpose. When it refuses, no slot was taken, so
            // doneProceeding must not run. Moving this check inside the try would make the finally
            // release a slot that was never acquired.
            if( !okToProceed( true, false, out iReason ) )
            {
                // The failure is counted here and not in the catch below, because this throw
                // happens before the try begins. Each failure is therefore counted as bad exactly
                // once.
                INT_oEngineMeters.PRO_iExitPositionBad++;
                log("REngine::exitPosition() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "exitPosition");
            }

            // From here on, every exit path, whether normal, thrown or returned, reaches
            // doneProceeding in the finally. This pairs it one-to-one with the successful
            // okToProceed above.
            try
            {
                // The null check runs after okToProceed, so its exception goes through the catch
                // and is counted and logged as a failed request.
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "exitPosition");

                // Exiting a position also requires trading to be enabled, not just a live trading
                // connection. Read-only requests such as getAccounts skip this check.
                if (!PRI_bTradingEnabled)
                    throw com.prideren.omne.om.OMErrors.OMcreate(13, this, "exitPosition");

                // The request is only forwarded here. The result arrives later through a callback,
                // with oContext handed back unchanged.
                PRI_oTsConn.exitPosition(oAccount, sExchange, sSymbol, sEntryType, sTradingAlgorithm, oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iExitPositionBad++;

                log("REngine::exitPosition() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                // A bare throw rethrows the same exception with its original stack, so callers see
                // the coded exception that was raised inside the try.
                throw;
            }
            finally
            {
                doneProceeding();
            }

            // This line is reached only when neither the gate nor the try threw, so good is
            // counted after doneProceeding has already run.
            INT_oEngineMeters.PRO_iExitPositionGood++;
        }

        /// <summary>
        /// Get accounts for the connected user in the RApi connection to the 
        /// Order Placement host.
        /// Order placement server will return all accounts to which the logged 
        /// in user has access.
        /// </summary>
        /// <param name="sStatus">
        /// Status is a comma separated string containing the desirable account 
        /// status list. The list is database designed. Security access rights 
        /// affect accounts returned for the corresponding user. Normally 
        /// the input should be ‘NULL’, which is the same as ‘ACTIVE’. Which 
        /// will return all accounts with the status ‘ACTIVE’. 
        /// Examples of account status include ‘NULL’, ‘ACTIVE’, ‘SUSPEND’, 
        /// and ‘INACTIVE’.
        /// </param>
        public void getAccounts( string sStatus )
        {
            log("REngine::getAccounts() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetAccounts++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetAccountsBad++;
                log("REngine::getAccounts() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getAccounts");
            }

            try
            {
                // Account listing needs only the trading connection. It does not check the
                // trading-enabled flag, so it works while trading is disabled.
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getAccounts");

                // sStatus is passed through untouched. This method does not validate a null or
                // empty value.
                PRI_oTsConn.listAccounts( sStatus );
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetAccountsBad++;

                log("REngine::getAccounts() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetAccountsGood++;
        }

        /// <summary>
        /// Check for the existence of any aggregator.
        /// This function also provides a heartbeat thru rapiCbIsThereAnAggregator.
        /// This heartbeat can be used to check for an alive connection -or- for 
        /// any inactivity due to floating including when the server loses its 
        /// connection to an aggregator/exchange.
        /// </summary>
        public void isThereAnAggregator( )
        {
            log("REngine::isThereAnAggregator() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iIsThereAnAggregator++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iIsThereAnAggregatorBad++;
                log("REngine::isThereAnAggregator() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "isThereAnAggregator");
            }

            try
            {
                // The aggregator check goes to the market data connection, not the trading
                // connection.
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "isThereAnAggregator");

                // Only the request is sent here. The heartbeat answer arrives through the
                // callback.
                PRI_oMdConn.isThereAnAggregator();
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iIsThereAnAggregatorBad++;

                log("REngine::isThereAnAggregator() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iIsThereAnAggregatorGood++;
        }

        /// <summary>
        /// This function joins the list of orders which are specified by a symbol name and/or 
        /// a buy or sell order. The process takes two steps: 1) send a join request using 
        /// this function, 2) if the matching orders are found in the lists of orders, the 
        /// callback function TsOrderLinkCallback will be triggered for each link set or 
        /// subset. The match defines the following:
        ///    1) A group of orders to be linked made up of order numbers as input to order 
        ///    requested.
        ///    2) All entry orders must be the same symbol, but this condition is not 
        ///    necessary for exit orders if drain mode is off; i.e. if the exit order's 
        ///    symbol does not belong to any of the entry orders’ symbol, the click is broken 
        ///    (orders will be splitted)
        ///    3) Draining mode is switch-able via environment variable RAPI_FORCED_LINK.
        ///    4) All orders must be on the same buy/sell side
        ///    5) Each exit order cannot exceed the total quantity outstanding of the entry.
        ///    6) The output from this function is an array of linked order numbers, each is 1:1 
        ///    corresponding to their respective order numbers in input array.
        ///       If the order is not linked (in this function), the corresponding rst_code field 
        /// (in callback function TsOrderLinkCallback) will tell whether it is an orphan, or in 
        /// draining mode, fails to be joined, For example, the fx quantity exceeds quantity 
        /// outstanding or the exit order is a different symbols.
        /// It will return an error.
        /// </summary>
        /// <param name="oAccountList">A list of accounts</param>
        /// <param name="oOrderNumList">A list of orders in the same account.</param>
        public void linkOrders(ReadOnlyCollection<AccountInfo> oAccountList
                               , ReadOnlyCollection<String> oOrderNumList)
        {
            log("REngine::linkOrders() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iLinkOrders++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iLinkOrdersBad++;
                log("REngine::linkOrders() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "linkOrders");
            }

            try
            {
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "linkOrders");

                // Linking orders changes order state, so like exitPosition it is refused when
                // trading is disabled.
                if (!PRI_bTradingEnabled)
                    throw com.prideren.omne.om.OMErrors.OMcreate(13, this, "linkOrders");
    
                // Both lists are passed through as given. Pairing each order number with its
                // account, and any empty-list handling, is left to the connection.
                PRI_oTsConn.linkOrders(oAccountList, oOrderNumList);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iLinkOrdersBad++;

                log("REngine::linkOrders() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iLinkOrdersGood++;
        }

        /// <summary>
        /// Start receiving updates for binary contracts.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sProductCode">A product code</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void listBinaryContracts(
            string sExchange
            , string sProductCode
            , object oContext)
        {
            log("REngine::listBinaryContracts() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iListBinaryContracts++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iListBinaryContractsBad++;
                log("REngine::listBinaryContracts() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "listBinaryContracts");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "listBinaryContracts");

                PRI_oMdConn.mrvBinaryContract(sExchange, sProductCode, oContext);
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iListBinaryContractsBad++;

                log("REngine::listBinaryContracts() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iListBinaryContractsGood++;
        }

        /// <summary>
        /// Start receiving updates for auxilliary reference data.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sSymbol">A symbol</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getAuxRefData(
            string sExchange
            , string sSymbol
            , object oContext)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The log shows the symbol before the exchange, which is the reverse of the parameter
            // order.
            sb.AppendFormat("REngine::getAuxRefData() : in ({0}|{1})", sSymbol, sExchange);

            log(sb.ToString(), System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetAuxRefData++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetAuxRefDataBad++;
                log("REngine::getAuxRefData() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getAuxRefData");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getAuxRefData");

                PRI_oMdConn.auxRefData(sExchange, sSymbol, oContext);
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetAuxRefDataBad++;

                log("REngine::getAuxRefData() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetAuxRefDataGood++;
        }

        /// <summary>
        /// Get an Easy-To-Borrow list.
        /// </summary>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getEasyToBorrowList( object oContext )
        {
            log("REngine::getEasyToBorrowList() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetEasyToBorrowList++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetEasyToBorrowListBad++;
                log("REngine::getEasyToBorrowList() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getEasyToBorrowList");
            }

            try
            {
                // The easy-to-borrow list comes from the trading connection, so this call fails
                // with the null-connection code even when market data is connected.
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getEasyToBorrowList");

                PRI_oTsConn.getEasyToBorrowList( oContext );
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetEasyToBorrowListBad++;

                log("REngine::getEasyToBorrowList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetEasyToBorrowListGood++;
        }

        /// <summary>
        /// Get a list of all instruments associated with an underlying.
        /// </summary>
        /// <param name="sUnderlying">The underlying instrument</param>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sExpiration">An expiration date</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getInstrumentByUnderlying(
            string sUnderlying
            , string sExchange
            , string sExpiration
            , object oContext)
        {
            log("REngine::getInstrumentByUnderlying() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetInstrumentByUnderlying++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetInstrumentByUnderlyingBad++;
                log("REngine::getInstrumentByUnderlying() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getInstrumentByUnderlying");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getInstrumentByUnderlying");

                PRI_oMdConn.mrvUnderlying(sUnderlying, sExchange, sExpiration, oContext);
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetInstrumentByUnderlyingBad++;

                log("REngine::getInstrumentByUnderlying() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetInstrumentByUnderlyingGood++;
        }

        /// <summary>
        /// Get equity option strategies.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sUnderlying">An underlying instrument</param>
        /// <param name="sStrategyType">A strategy type</param>
        /// <param name="sExpiration">An expiration date</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getEquityOptionStrategyList(
            string sExchange
            , string sUnderlying
            , string sStrategyType
            , string sExpiration
            , object oContext)
        {
            log("REngine::getEquityOptionStrategyList() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetEquityOptionStrategyList++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetEquityOptionStrategyListBad++;
                log("REngine::getEquityOptionStrategyList() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getEquityOptionStrategyList");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getEquityOptionStrategyList");

                PRI_oMdConn.mrvEquityOptionStrategy(sExchange, sUnderlying, sStrategyType, sExpiration, oContext);
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetEquityOptionStrategyListBad++;

                log("REngine::getEquityOptionStrategyList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetEquityOptionStrategyListGood++;
        }

        /// <summary>
        /// Start receiving updates for a list of options
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sProduct">A product code</param>
        /// <param name="sExpirationCCYYMM">An expiration date</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getOptionList( 
            string sExchange, 
            string sProduct, 
            string sExpirationCCYYMM, 
            object oContext )
        {
            log("REngine::getOptionList() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetOptionList++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetOptionListBad++;
                log("REngine::getOptionList() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getOptionList");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getOptionList");

                PRI_oMdConn.mrvOption(sExchange, sProduct, sExpirationCCYYMM, oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetOptionListBad++;

                log("REngine::getOptionList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetOptionListGood++;
        }

        /// <summary>
        /// Get context for an order, using an order number
        /// </summary>
        /// <param name="sOrderNum">An order number</param>
        /// <returns>Context for an order</returns>
        public object getOrderContext(string sOrderNum)
        {
            // This method never calls okToProceed or doneProceeding. It reads only the local
            // order-number table, so it works without a gateway and needs no matching release.
            INT_oEngineMeters.PRO_iGetOrderContext++;

            log("REngine::getOrderContext() : in", System.Diagnostics.TraceEventType.Information);

            try
            {
                // A null or empty order number is rejected with a coded exception rather than
                // being looked up. That exception is counted as bad through the catch.
                if (string.IsNullOrEmpty(sOrderNum))
                    throw com.prideren.omne.om.OMErrors.OMcreate(6, this, "getOrderContext");

                OrderNumContext oCtx = null;

                bool bFound = false;
                // The table is shared with callback threads, so the lookup is done under
                // PRI_oOrdNumCtxLocker. Only the found flag and reference leave the lock.
                lock (PRI_oOrdNumCtxLocker) 
                {
                    if (!PRI_oOrderNumDict.TryGetValue(sOrderNum, out oCtx))
                        bFound = false;
                    else
                        bFound = true;
                }

                if (bFound)
                {
                    INT_oEngineMeters.PRO_iGetOrderContextGood++;
                    // The stored user context is returned as it is and may itself be null. A null
                    // result from this method is therefore ambiguous unless the good and bad
                    // counters are checked.
                    return oCtx.PRO_oUserCtx;
                }

                // An unknown order number is not an error. It counts as bad, logs nothing, and
                // falls through to return null.
                INT_oEngineMeters.PRO_iGetOrderContextBad++;
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetOrderContextBad++;

                log("REngine::getOrderContext() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }

            return null;
        }

        /// <summary>
        /// Get price increment info for an exchange/symbol.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sSymbol">A symbol</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getPriceIncrInfo(string sExchange, 
                                     string sSymbol, 
                                     object oContext)
        {
            log("REngine::getPriceIncrInfo() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetPriceInfo++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetPriceInfoBad++;
                log("REngine::getPriceIncrInfo() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getPriceIncrInfo");
            }

            try
            {
                // Exchange and symbol are both required here, unlike the other reference data
                // requests, because they key the local price reference data lookup.
                if (string.IsNullOrEmpty(sExchange) || string.IsNullOrEmpty(sSymbol))
                    throw com.prideren.omne.om.OMErrors.OMcreate(6, this, "getPriceIncrInfo");

                PriceRefData oRefData = null;
                TickSizeTable oTstTbl = null;
                int iBookDepth = 0;

                bool bSubscribeInstr = false;
                bool bCheckTstTbl = false;

                // verifyPrd decides among three outcomes: subscribe to the instrument first, fetch
                // the tick size table first, or answer at once from cached data.
                verifyPrd(sExchange, sSymbol, out oRefData, out oTstTbl, out iBookDepth, out bSubscribeInstr, out bCheckTstTbl);

                // When the instrument is not yet known, the price reference data request is sent
                // with the user's request context attached. The answer is delivered later, once
                // the data arrives.
                if (bSubscribeInstr)
                {
                    GetPriceIncrInfoRqCtx oCtx = new GetPriceIncrInfoRqCtx(this, sExchange, sSymbol, oContext);

                    PriceRefDataRqCtx oPrdRqCtx = new PriceRefDataRqCtx(oCtx, oRefData);

                    priceRefData(oPrdRqCtx);

                    // This return still runs doneProceeding in the finally but skips the good
                    // counter below. Deferred requests are counted only in the total.
                    return;
                }

                // Reference data is present but its tick size table is not. The table is requested
                // by oRefData.TickSizeType, and the reply completes the original request later.
                if (bCheckTstTbl)
                {
                    GetPriceIncrInfoRqCtx oCtx = new GetPriceIncrInfoRqCtx(this, sExchange, sSymbol, oContext);

                    TstDefRqCtx oTstDefRqCtx = new TstDefRqCtx(oCtx, oRefData.TickSizeType);

                    giveTstypeTbl(oTstDefRqCtx);
                    return;
                }

                // Everything is cached, so the callback is invoked synchronously on the caller's
                // thread before this method returns.
                PriceIncrInfo oPiInfo = new PriceIncrInfo(oRefData, iBookDepth, oContext);
                invokePriceIncrUpdateCb(oPiInfo);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetPriceInfoBad++;

                log("REngine::getPriceIncrInfo() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetPriceInfoGood++;
        }

        /// <summary>
        /// Get margin requirements.
        /// </summary>
        /// <param name="oAccount">An account</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getProductRmsInfo(AccountInfo oAccount,
                                      object oContext)
        {
            log("REngine::getProductRmsInfo() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetProductRmsInfo++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetProductRmsInfoBad++;
                log("REngine::getProductRmsInfo() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getProductRmsInfo");
            }

            try
            {
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getProductRmsInfo");

                // Margin settings are read per account from the trading connection. The account is
                // not validated here.
                PRI_oTsConn.getProductCodeRmsSettings(oAccount, oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetProductRmsInfoBad++;

                log("REngine::getProductRmsInfo() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetProductRmsInfoGood++;
        }

        /// <summary>
        /// Start receiving updates for reference data.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sSymbol">A symbol</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getRefData(string sExchange, 
                               string sSymbol, 
                               object oContext)
        {
            // Symbol is logged before exchange, the reverse of the parameter order.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("REngine::getRefData() : in ({0}|{1})", sSymbol, sExchange);
            log(sb.ToString(), System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetRefData++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetRefDataBad++;
                log("REngine::getRefData() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getRefData");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getRefData");

                PRI_oMdConn.mrvRefData(sExchange, sSymbol, oContext);
    
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetRefDataBad++;

                log("REngine::getRefData() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetRefDataGood++;
        }

        /// <summary>
        /// Start receiving updates for strategies
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sSymbol">A symbol</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getStrategyInfo( 
            string sExchange,
            string sSymbol,
            object oContext )
        {
            log("REngine::getStrategyInfo() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetStrategy++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetStrategyBad++;
                log("REngine::getStrategyInfo() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getStrategyInfo");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getStrategyInfo");

                PRI_oMdConn.mrvStrategy(sExchange, sSymbol, oContext );
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetStrategyBad++;

                log("REngine::getStrategyInfo() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetStrategyGood++;
        }

        /// <summary>
        /// Start receiving updates for a list of strategies
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sProduct">A product code</param>
        /// <param name="sStrategyType">A strategy code</param>
        /// <param name="sExpirationCCYYMM">An expiration date</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getStrategyList( 
            string sExchange, 
            string sProduct, 
            string sStrategyType, 
            string sExpirationCCYYMM, 
            object oContext )
        {
            log("REngine::getStrategyList() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetStrategyList++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetStrategyListBad++;
                log("REngine::getStrategyList() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getStrategyList");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getStrategyList");

                PRI_oMdConn.mrvStrategyEx(sExchange, sProduct, sStrategyType, sExpirationCCYYMM, oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetStrategyListBad++;

                log("REngine::getStrategyList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetStrategyListGood++;
        }

        /// <summary>
        /// Request user information for a particular connection.
        /// </summary>
        /// <param name="eConnId">A connection id</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getUserProfile(
            ConnectionId eConnId
            , object oContext)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // oContext is formatted into the log, so its ToString output ends up in the log.
            sb.AppendFormat("REngine::getUserProfile() : in ({0}|{1})", eConnId, oContext);

            log(sb.ToString(), System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetUserProfile++;

            // The target connection is chosen before okToProceed. An unknown id or an absent
            // connection is rejected without taking a slot, so doneProceeding is correctly not
            // called on those paths.
            BaseConn oConn = null;

            // Only these four connection ids are accepted. Any other value raises the
            // invalid-argument code.
            if (ConnectionId.History == eConnId)
            {
                oConn = PRI_oIhConn;
            }
            else if (ConnectionId.MarketData == eConnId)
            {
                oConn = PRI_oMdConn;
            }
            else if (ConnectionId.PnL == eConnId)
            {
                oConn = PRI_oPnlConn;
            }
            else if (ConnectionId.TradingSystem == eConnId)
            {
                oConn = PRI_oTsConn;
            }
            else
            {
                // These early failures are counted as bad but not logged, unlike failures raised
                // inside the try.
                INT_oEngineMeters.PRO_iGetUserProfileBad++;
                throw com.prideren.omne.om.OMErrors.OMcreate(
                    6,
                    this,
                    "getUserProfile");
            }

            // The chosen connection may be absent even for a valid id. This check raises the same
            // null-connection code used elsewhere in this class.
            if (oConn == null)
            {
                INT_oEngineMeters.PRO_iGetUserProfileBad++;
                throw com.prideren.omne.om.OMErrors.OMcreate(
                    11,
                    this,
                    "getUserProfile");
            }

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetUserProfileBad++;
                log("REngine::getUserProfile() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getUserProfile");
            }

            try
            {
                // Every connection type answers loginInfo, so one call covers all four ids.
                oConn.loginInfo(oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetUserProfileBad++;

                log("REngine::getUserProfile() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetUserProfileGood++;
        }

        /// <summary>
        /// Get volume at price for an exchange/symbol.  Works only when booktop was enabled 
        /// at the time of logging to the market data host.
        /// </summary>
        /// <param name="sExchange">An exchange</param>
        /// <param name="sSymbol">A symbol</param>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void getVolumeAtPrice(
            string sExchange
            , string sSymbol
            , object oContext)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // oContext is included in the log through its ToString output.
            sb.AppendFormat("REngine::getVolumeAtPrice() : in ({0}|{1}|{2})", sExchange, sSymbol, oContext);

            log(sb.ToString(), System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iGetVolumeAtPrice++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iGetVolumeAtPriceBad++;
                log("REngine::getVolumeAtPrice() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "getVolumeAtPrice");
            }

            try
            {
                if (PRI_oMdConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "getVolumeAtPrice");

                // Per the summary above, the reply depends on booktop having been enabled at
                // login. This method does not check for it.
                PRI_oMdConn.getVolumeAtPrice(sExchange, sSymbol, oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iGetVolumeAtPriceBad++;

                log("REngine::getVolumeAtPrice() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iGetVolumeAtPriceGood++;
        }

        /// <summary>
        /// Get a list of exchanges available
        /// </summary>
        /// <param name="oContext">User's context to get back in the callback.  Can be of any type</param>
        public void listExchanges(object oContext)
        {
            log("REngine::listExchanges() : in", System.Diagnostics.TraceEventType.Information);

            INT_oEngineMeters.PRO_iListExchanges++;

            int iReason;
            if( !okToProceed( true, false, out iReason ) )
            {
                INT_oEngineMeters.PRO_iListExchangesBad++;
                log("REngine::listExchanges() : okToProceed error : " + com.prideren.omne.om.OMErrors.OMgetErrorDesc(iReason), System.Diagnostics.TraceEventType.Error);
                throw com.prideren.omne.om.OMErrors.OMcreate(iReason, this, "listExchanges");
            }

            try
            {
                // Exchange listing goes through the trading connection's permission list, not the
                // market data connection.
                if (PRI_oTsConn == null)
                    throw com.prideren.omne.om.OMErrors.OMcreate(11, this, "listExchanges");
                    
                PRI_oTsConn.listExchangePermissions(oContext);
            }
            catch (System.Exception e)
            {
                INT_oEngineMeters.PRO_iListExchangesBad++;

                log("REngine::listExchanges() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, System.Diagnostics.TraceEventType.Error);

                throw;
            }
            finally
            {
                doneProceeding();
            }

            INT_oEngineMeters.PRO_iListExchangesGood++;
        }
    }
}
