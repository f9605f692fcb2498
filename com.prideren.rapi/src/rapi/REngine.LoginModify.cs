using System;
using System.Diagnostics;


using System.Collections.Generic;                                                                                                      
using System.Collections.ObjectModel;
using com.prideren.omne.om;



using System.Management;




namespace com.prideren.rapi {
/// <summary>
/// 
/// This is the main class used to interact with RTrader Pro API servers.
/// </summary>
/// 
/// <remarks>
/// 
/// This class provides access to account lists, 
/// streaming quote, trade and Internal hisotry functionality.
/// 
/// It handles logins to RTP API servers and services. 
/// It processes network events on behalf of the application.
/// It cleans up when asked to.
/// 
/// Only one instance of an REngine can exist in a client application process. 
/// Any login attempt after a user has obtained an REngine instance via 
/// the create() method will throw an OMException.
/// 
/// Instances of REngine have no public constructors; use the public static 
/// create() method to initiate a login to RTP servers.
/// 
/// Use the login() method to start services. A successful login() is 
/// essential before any other method (except for create()) can 
/// produce meaningful results.
/// 
/// Use the logout() method to stop all services when they are no longer needed.
/// The REngine instance is terminated and cannot be reused.
/// 
/// </remarks>
/// 
public sealed partial class  REngine {

    /// <summary>
    /// Queries the RTrader Pro API server for a list of days for which order history exists.  
    /// For each such date, lists a count of orders.
    /// </summary>
    /// <param name="oContext">
    /// Application Defined context object echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/>.
    /// </param> 
    /// <exception cref="OMException">
    ///   OMException.AsyncOperationPending <br/>  
    ///   OMException.NetworkException <br/>  
    ///   OMException.NotLoggedIn      <br/>  
    ///   OMException.InternalError    <br/>  
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void listOrderHistoryDates(object oContext) {

        // Every public request follows the same pattern. The attempt meter is counted first.
        // okToProceed is called outside the try, so a refused call throws without calling
        // doneProceeding. Every call that got past okToProceed releases it in the finally. The
        // Good meter is counted only when nothing was thrown.
        log("REngine::listOrderHistoryDates() : in", TraceEventType.Information);


        INT_oEngineMeters.PRO_iListOrderHistoryDates++;
              
        int iStart;
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iListOrderHistoryDatesBad++;
            log("REngine::listOrderHistoryDates() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            // The error code from okToProceed becomes the exception itself, so the caller sees why
            // the engine refused the call, for example that it is not logged in or another
            // operation is pending.
            throw OMErrors.OMcreate(iStart, this, "listOrderHistoryDates");
        }               
        try {
            try {                                         
                // A null connection means the login did not include this service, or a logout has
                // already cleared it.
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "listOrderHistoryDates");
                }
                PRI_oTsConn.showOrderHistoryDates(oContext);                
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iListOrderHistoryDatesBad++;
                log("REngine::listOrderHistoryDates() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                // A bare rethrow keeps the original stack trace after the Bad meter and the log
                // entry are recorded.
                throw;
            }              
        } finally {
            // doneProceeding is paired with the successful okToProceed above and must run on every
            // path after it, or later calls would stay blocked.
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iListOrderHistoryDatesGood++;   
    }
    
   
    /// <summary>
    /// Queries the RTrader Pro API server for a list of valid "trade routes" a company's clients can use to route orders.
    /// An account must disambiguate which trade route to use to send its order.
    /// </summary>
    /// <param name="oContext">
    /// Application Defined context object echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/>.
    /// </param> 
    /// <exception cref="OMException">
    ///   OMException.AsyncOperationPending <br/>  
    ///   OMException.NetworkException <br/>  
    ///   OMException.NotLoggedIn      <br/>  
    ///   OMException.InternalError    <br/>  
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void listTradeRoutes(object oContext) {

        log("REngine::listTradeRoutes() : in", TraceEventType.Information);

        INT_oEngineMeters.PRO_iListTradeRoutes++;
           
        int iStart;       
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iListTradeRoutesBad++;
            log("REngine::listTradeRoutes() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "listTradeRoutes");
        }               
        try {
            try {                                         
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "listTradeRoutes");
                }
                // Trade routes come from the trader services connection through getExchangeRoutes;
                // results are delivered asynchronously with oContext echoed back.
                PRI_oTsConn.getExchangeRoutes(oContext);
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iListTradeRoutesBad++;
                log("REngine::listTradeRoutes() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }             
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iListTradeRoutesGood++;   
    }    
       
   
    /// <summary>
    /// Logs into RTrader Pro servers and starts services.
    /// Only supports synchronous logins.
    /// </summary>
    /// <param name="oCallbacks">Reference to an object that has been derived from RCallbacks</param>
    /// <param name="sMdEnvKey">String representing Market Data environment, as defined in EnvCore.xml.</param>
    /// <param name="sMdUser">Market Data Username.</param> 
    /// <param name="sMdPassword">Market Data Password.</param>
    /// <param name="sMdCnnctPt">String representing an address and port on which to connect for market data services.</param>
    /// <param name="sTsEnvKey">String representing Trader Services environment, as defined in EnvCore.xml.</param>
    /// <param name="sTsUser">Trader Services Username.</param> 
    /// <param name="sTsPassword">Trader Services Password.</param>
    /// <param name="sTsCnnctPt">String representing an address and port on which to connect for trader services.</param> 
    /// <param name="sPnlCnnctPt">String representing an address and port on which connect for pnl services.</param> 
    /// <param name="sIhEnvKey">String representing Internal History environment, as defined in EnvCore.xml.</param>
    /// <param name="sIhUser">Internal History Username.</param> 
    /// <param name="sIhPassword">Internal History Password.</param>
    /// <param name="sIhCnnctPt">String representing an address and port on which to connect for internal history services.</param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>  
    ///   OMException.LoginFailed      <br/>
    /// </exception>
    ///   
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void login(RCallbacks oCallbacks, 
    
        string sMdEnvKey, string sMdUser, string sMdPassword, string sMdCnnctPt, 
    
        string sTsEnvKey, string sTsUser, string sTsPassword, string sTsCnnctPt,
        
        string sPnlCnnctPt,
        
        string sIhEnvKey, string sIhUser, string sIhPassword, string sIhCnnctPt)
        {
              
        // The lock covers only session bookkeeping so that a concurrent logout() sees a consistent
        // state. The network logins below run outside it, so a slow server cannot block other
        // callers that need the lock.
        lock (this) {
            log("REngine::login() : in", TraceEventType.Information);
            logLogin(sMdEnvKey, sMdUser, sMdPassword, sMdCnnctPt, 
                     sTsEnvKey, sTsUser, sTsPassword, sTsCnnctPt,
                     sPnlCnnctPt,
                     sIhEnvKey, sIhUser, sIhPassword, sIhCnnctPt);
                     
            INT_oEngineMeters.PRO_iLogin++;
            
            try {
              // manageSession decides whether a login may start at all. If it throws, nothing has
              // been opened, so the exception is rethrown before the enter signal and without the
              // exit signal in the finally below.
              manageSession(SessionEvent.LoginEnter);
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iLoginBad++;
                log("REngine::login() : manageSession error : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }
            
            // Truce signal acts as a barrier for the logout thread, if any.
            PRI_oRendezvous.OMsignal(iEnterChange, true);       
        }               
                    
        // This records whether at least one connection object got as far as login(). The catch
        // block uses it to choose between waiting for connection events and discarding everything
        // at once.
        bool bAnyConnections = false;   
        try {              
            if (oCallbacks == null) {
                throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                        this, 
                                        "login");
            }
               
            // At least one connect point must be given. Each service is optional, but a login that
            // opens nothing is rejected as bad parameters.
            if (    
                (string.IsNullOrEmpty(sMdCnnctPt)) &&
                (string.IsNullOrEmpty(sTsCnnctPt)) &&
                (string.IsNullOrEmpty(sPnlCnnctPt)) &&
                (string.IsNullOrEmpty(sIhCnnctPt)) 
                ) 
            {
                throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                        this, 
                                        "login");
            }
            // Credentials are checked only for services whose connect point is present. For
            // example, an empty market data user is fine when sMdCnnctPt is also empty.
            if (!string.IsNullOrEmpty(sMdCnnctPt)) {
                if (
                    (string.IsNullOrEmpty(sMdUser)) ||
                    ((string.IsNullOrEmpty(sMdPassword)))
                    ) 
                {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "login");            
                }
            }
            if (!string.IsNullOrEmpty(sIhCnnctPt)) {
                if (
                    (string.IsNullOrEmpty(sIhUser)) ||
                    ((string.IsNullOrEmpty(sIhPassword)))
                    ) 
                {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "login");
                } 
            }             
            if (!string.IsNullOrEmpty(sTsCnnctPt)) {
                if (
                    (string.IsNullOrEmpty(sTsUser)) ||
                    ((string.IsNullOrEmpty(sTsPassword)))
                    ) 
                {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "login");
                } 
            } 
            // The PnL connection logs in with the trader services user, password and environment
            // key. A PnL connect point without a trader services connect point is therefore
            // rejected, even if trader credentials were passed.
            if (
                (!string.IsNullOrEmpty(sPnlCnnctPt)) &&
                (string.IsNullOrEmpty(sTsCnnctPt)) 
                ) 
            {
                throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                        this, 
                                        "login");
            } 
            
            // make sure envs exist                                     
            if (
                (!string.IsNullOrEmpty(sMdCnnctPt)) &&
                (!string.IsNullOrEmpty(sMdEnvKey)) 
                )
            {                
                bool bEnvExists = envExists(sMdEnvKey); 
                if (!bEnvExists) {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "Env key does not exist : " + sMdEnvKey);   
                }
                bool bEnvIsValid = false;
                string sMissingVar;
                
                // envIsValid can fail without naming a variable. In that case the message is
                // worded the same as for a missing key.
                bEnvIsValid = envIsValid(sMdEnvKey, out sMissingVar);
                if (!bEnvIsValid) {                    
                    string sTemp;
                    if (!string.IsNullOrEmpty(sMissingVar)) {
                        sTemp = "env " + sMdEnvKey + " is missing var " + sMissingVar;
                    }
                    else {
                        sTemp = "Env key does not exist : " + sMdEnvKey;                
                    }
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            sTemp);
                }
            }
            if (
                (!string.IsNullOrEmpty(sTsCnnctPt)) &&
                (!string.IsNullOrEmpty(sTsEnvKey))
                )
            {
                bool bEnvExists = envExists(sTsEnvKey); 
                if (!bEnvExists) {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "Env key does not exist : " + sTsEnvKey);   
                }
                bool bEnvIsValid = false;
                string sMissingVar;
                
                bEnvIsValid = envIsValid(sTsEnvKey, out sMissingVar);
                if (!bEnvIsValid) {                    
                    string sTemp;
                    if (!string.IsNullOrEmpty(sMissingVar)) {
                        sTemp = "env " + sTsEnvKey + " is missing var " + sMissingVar;
                    }
                    else {
                        sTemp = "Env key does not exist : " + sTsEnvKey;                
                    }
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            sTemp);
                }
            }
            if (
                (!string.IsNullOrEmpty(sIhCnnctPt)) &&
                (!string.IsNullOrEmpty(sIhEnvKey)) 
                )
            {
                bool bEnvExists = envExists(sIhEnvKey); 
                if (!bEnvExists) {
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            "Env key does not exist : " + sIhEnvKey);   
                }
                
                bool bEnvIsValid = false;
                string sMissingVar;
                
                bEnvIsValid = envIsValid(sIhEnvKey, out sMissingVar);
                if (!bEnvIsValid) {                    
                    string sTemp;
                    if (!string.IsNullOrEmpty(sMissingVar)) {
                        sTemp = "env " + sIhEnvKey + " is missing var " + sMissingVar;
                    }
                    else {
                        sTemp = "Env key does not exist : " + sIhEnvKey;                
                    }
                    throw OMErrors.OMcreate(OMErrors.RapiBadParamsERROR, 
                                            this, 
                                            sTemp);
                }
            }
            
            // These two values are overwritten for every service that connects. Each service reads
            // its own encoding variable and falls back to its own default.
            bool bConvertEncodingToAscii  = true;
            int iEncoding = Constants.BYTE_ENCODING_UTF8;
            // The callbacks are stored before any connection starts, so events raised during a
            // connection's login can be delivered. innerLogout sets this back to null.
            PRI_oCallbacks = oCallbacks;
            
            // .This stuff is intended to be a debug hook
            string sEnv;
            string sEncoding;
            int iVal;
            
            if (!string.IsNullOrEmpty(sMdCnnctPt)) { 
                if (string.IsNullOrEmpty(sMdEnvKey)) {
                    sEnv = Constants.DEFAULT_ENVIRONMENT_KEY;
                    
                }
                else {
                    sEnv = sMdEnvKey;
                }
                
                // An encoding variable that is absent, empty or not an integer falls back to the
                // default below. A parsed integer goes to Utils.convertEncoding, which sets both
                // the encoding and the ASCII flag.
                sEncoding = OMMisc.OMgetEnv(sEnv, "RAPI_MD_ENCODING");
                if (
                    (!string.IsNullOrEmpty(sEncoding)) && 
                    (Utils.TryParseInt32(sEncoding, out iVal))
                    ) 
                {
                    Utils.convertEncoding(iVal, out iEncoding, out bConvertEncodingToAscii);
                }
                else {
                    // default
                    iEncoding = Constants.BYTE_ENCODING_UTF8;
                    bConvertEncodingToAscii = true;
                }                
                
                // The market data connection is created and logged in before the others. It is the
                // only one not skipped when PRI_bLogoutAsap is set, because it is attempted first.
                PRI_oMdConn = new MdConn(this, "MdStreamEngine");                
                PRI_oMdConn.login(sEnv, 
                                sMdUser, 
                                sMdPassword, 
                                sMdCnnctPt, 
                                null,
                                iEncoding,
                                bConvertEncodingToAscii);   
                // This is set only after login() returns. A throw from MdConn.login therefore
                // leaves bAnyConnections false, and the catch drops all connection references.
                bAnyConnections = true;                                                                           
            }
            // PRI_bLogoutAsap is checked before each later service. If a logout was requested
            // while an earlier connection was logging in, no further connections are opened, and
            // the logout runs once this method finishes.
            if (
                (!string.IsNullOrEmpty(sTsCnnctPt)) &&
                (!PRI_bLogoutAsap)
                )
            { 
                string sEnv2;
                
                if (string.IsNullOrEmpty(sTsEnvKey)) {
                    sEnv2 = Constants.DEFAULT_ENVIRONMENT_KEY;
                }
                else {
                    sEnv2 = sTsEnvKey;
                }
                
                sEncoding = OMMisc.OMgetEnv(sEnv2, "RAPI_TS_ENCODING");
                if (
                    (!string.IsNullOrEmpty(sEncoding)) && 
                    (Utils.TryParseInt32(sEncoding, out iVal))
                    ) 
                {
                    Utils.convertEncoding(iVal, out iEncoding, out bConvertEncodingToAscii);
                }
                else {
                    // default
                    iEncoding = Constants.BYTE_ENCODING_ASCII;
                    bConvertEncodingToAscii = true;
                }
                PRI_oTsConn = new TsConn(this, "TsStreamEngine");                
                PRI_oTsConn.login(sEnv2, 
                                sTsUser, 
                                sTsPassword, 
                                sTsCnnctPt, 
                                null,
                                iEncoding,
                                bConvertEncodingToAscii);
                bAnyConnections = true;                                      
            }
            if (
                (!string.IsNullOrEmpty(sPnlCnnctPt)) &&
                (!PRI_bLogoutAsap)
                )
            {
                string sEnv3;
                
                // PnL shares the trader services environment key, but it reads its own
                // RAPI_PNL_ENCODING variable from that environment.
                if (string.IsNullOrEmpty(sTsEnvKey)) {
                    sEnv3 = Constants.DEFAULT_ENVIRONMENT_KEY;
                }
                else {
                    sEnv3 = sTsEnvKey;
                }
                
                sEncoding = OMMisc.OMgetEnv(sEnv3, "RAPI_PNL_ENCODING");
                if (
                    (!string.IsNullOrEmpty(sEncoding)) && 
                    (Utils.TryParseInt32(sEncoding, out iVal))
                    ) 
                {
                    Utils.convertEncoding(iVal, out iEncoding, out bConvertEncodingToAscii);
                }
                else {
                    // default
                    iEncoding = Constants.BYTE_ENCODING_ASCII;
                    bConvertEncodingToAscii = true;
                }
                PRI_oPnlConn = new PnlConn(this, "PnlStreamEngine");
                // PnL is deliberately given the trader services credentials; the validation above
                // ties the two together.
                PRI_oPnlConn.login(sEnv3, 
                                sTsUser, 
                                sTsPassword, 
                                sPnlCnnctPt, 
                                null,
                                iEncoding,
                                bConvertEncodingToAscii);  
                bAnyConnections = true;                                       
            }
            if (
                (!string.IsNullOrEmpty(sIhCnnctPt)) &&
                (!PRI_bLogoutAsap)
                )
            {
                string sEnv4;
                
                if (string.IsNullOrEmpty(sIhEnvKey)) {
                    sEnv4 = Constants.DEFAULT_ENVIRONMENT_KEY;
                }
                else {
                    sEnv4 = sIhEnvKey;
                }
                
                sEncoding = OMMisc.OMgetEnv(sEnv4, "RAPI_IH_ENCODING");
                if (
                    (!string.IsNullOrEmpty(sEncoding)) && 
                    (Utils.TryParseInt32(sEncoding, out iVal))
                    ) 
                {
                    Utils.convertEncoding(iVal, out iEncoding, out bConvertEncodingToAscii);
                }
                else {
                    // default
                    iEncoding = Constants.BYTE_ENCODING_UTF8;
                    bConvertEncodingToAscii = true;
                }
                        
                PRI_oIhConn = new IhConn(this, "IhStreamEngine");
                PRI_oIhConn.login(sEnv4, 
                                sIhUser, 
                                sIhPassword, 
                                sIhCnnctPt, 
                                null,
                                iEncoding,
                                bConvertEncodingToAscii);                                                         
                bAnyConnections = true;
            }           
                                         
            // On success the session waits for connection events, so the login completes through
            // the connections rather than returning here as done.
            manageSession(SessionEvent.LoginExitWaitForConnEvents);
            INT_oEngineMeters.PRO_iLoginGood++;  
        } catch (Exception oEx) {
            INT_oEngineMeters.PRO_iLoginBad++;
            log("REngine::login() : " + oEx.GetType() + " : " + oEx.Message 
                + " : " + oEx.StackTrace, 
                TraceEventType.Error);
            // If any connection was started, the session must still wait for its events so that
            // teardown stays orderly. Otherwise the references are cleared and the session is told
            // not to wait.
            if (bAnyConnections) {
                manageSession(SessionEvent.LoginExitWaitForConnEvents);
            }
            else {
                PRI_oMdConn   = null;
                PRI_oTsConn   = null;
                PRI_oPnlConn  = null;
                PRI_oIhConn   = null;            
                manageSession(SessionEvent.LoginExitDontWaitForConnEvents);
            }
           // The original exception is rethrown after cleanup, so callers see the connection's
           // failure and not a session error.
           throw;
        } finally {
            // The exit signal is always raised, success or failure, because a logout thread
            // blocked on this rendezvous would otherwise never wake.
            PRI_oRendezvous.OMsignal(iExitChange, true);  
        }  
        
        // if we are here, should have just fully logged in
        // was there a logout call while we were still logging in
        if (PRI_bLogoutAsap) {
            // The flag is cleared before logout() is called, so the request is acted on once and a
            // later login starts clean.
            PRI_bLogoutAsap = false; // consumer
            
            log("REngine::login() : logout asap", TraceEventType.Information);
            logout(); // will barrier signal
        }
    }  
   
    
    /// <summary>
    /// This is the only way to get a REngine instance logged out and reusable again.
    /// Any call after logout() will throw LoggedOut.
    /// </summary>
    /// <exception cref="OMException">
    ///   OMException.AsyncOperationPending <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void logout() {
    
        log("REngine::logout() : in", TraceEventType.Information);

        INT_oEngineMeters.PRO_iLogout++;    
                                                                       
        // As in login(), only the session transition and the enter signal are under the lock.
        // innerLogout runs outside it and takes the lock again only for its final cleanup.
        lock (this) {                                                   
            try {
                // If manageSession rejects the logout, for example while another operation is
                // pending, nothing has changed, so the exception is rethrown before any signal.
                manageSession(SessionEvent.LogoutEnter);
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iLogoutBad++;
                log("REngine::logout() : manageSession error : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }   
            PRI_oRendezvous.OMsignal(iEnterChange, true);             
        }
        
        try {            
            // if thread sitting down waiting for connevents when this has run, 
            // loop will immediately drain queue and return.
            PRI_oRendezvous.OMsignal(iLogoutNeed, iQueryChange, true);
            // This is reached only if LogoutEnter succeeded. The finally below always completes
            // the session transition and wakes waiters, even when a connection logout throws.
            innerLogout();
            INT_oEngineMeters.PRO_iLogoutGood++;           
        } catch (Exception oEx) {
            INT_oEngineMeters.PRO_iLogoutBad++;
            log("REngine::logout() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
            throw;
        } finally {
            manageSession(SessionEvent.LogoutExit);            
            PRI_oRendezvous.OMsignal(iExitChange, true);             
        }
    }

    /// <summary>
    /// Logs out of every open connection and clears the session state.
    /// </summary>       
    private void innerLogout() {
        // One slot is kept per connection, so every connection is logged out even if an earlier
        // one throws. No exception is raised until all four have been attempted.
        com.prideren.omne.om.OMException oThrowException1 = null;
        com.prideren.omne.om.OMException oThrowException2 = null;
        com.prideren.omne.om.OMException oThrowException3 = null;
        com.prideren.omne.om.OMException oThrowException4 = null;
        
        try {           
            try {
                // Connections are closed in the reverse of the order login() opens them: internal
                // history, PnL, trader services, then market data.
                if (PRI_oIhConn != null) {
                    PRI_oIhConn.logout();                                   
                }
            } catch (com.prideren.omne.om.OMException oEx) {
                oThrowException1 = oEx;
            }
            try {
                if (PRI_oPnlConn != null) {
                    PRI_oPnlConn.logout();                                                                        
                }
            } catch (com.prideren.omne.om.OMException oEx) {
                oThrowException2 = oEx;
            }
            try {
                if (PRI_oTsConn != null) {
                    PRI_oTsConn.logout();                                                                                          
                }
            } catch (com.prideren.omne.om.OMException oEx) {
                oThrowException3 = oEx;
            }
            try {
                if (PRI_oMdConn != null) {
                    PRI_oMdConn.logout();                                                      
                }
            } catch (com.prideren.omne.om.OMException oEx) {
                oThrowException4 = oEx;
            }                        
            
            // RapiLoggedOutWARN means the connection was already logged out, which is an
            // acceptable end state. Any other error is rethrown, the first in close order winning,
            // and the rest are dropped.
            if (oThrowException1 != null) {
                int iTemp = oThrowException1.OMgetLastError();
                if (iTemp != OMErrors.RapiLoggedOutWARN) {
                    throw oThrowException1;
                }
            }
            if (oThrowException2 != null) {
                int iTemp = oThrowException2.OMgetLastError();
                if (iTemp != OMErrors.RapiLoggedOutWARN) {
                    throw oThrowException2;
                }
            }
            if (oThrowException3 != null) {
                int iTemp = oThrowException3.OMgetLastError();
                if (iTemp != OMErrors.RapiLoggedOutWARN) {
                    throw oThrowException3;
                }
            }
            if (oThrowException4 != null) {
                int iTemp = oThrowException4.OMgetLastError();
                if (iTemp != OMErrors.RapiLoggedOutWARN) {
                    throw oThrowException4;
                }
            }

        } finally {                        
            // The state is reset under the lock even when a logout threw, so the engine never
            // keeps accounts or connection references from a session that has ended.
            lock (this) {
                // further events are bunk
                PRI_oCallbacks = null;                                         
                
                // This is set back to its starting value so that a later session begins with
                // trading allowed until told otherwise.
                PRI_bTradingEnabled = true;
                
                // Clearing this flag makes a later session wait for a fresh account list image
                // before using account data.
                PRI_bRcvdAccountListImage = false;
              
                // account list is not to be used anymore               
                INT_oAccounts.Clear();  
                
                INT_oFcmIbs.Clear();
                
                // clear internal account data
                PRI_oTstDict.Clear();                
                PRI_oPrdDict.Clear();                
                PRI_oOrderNumDict.Clear();
                PRI_oRqDict.Clear();
                
                // nuke the connections
                PRI_oIhConn   = null;                
                PRI_oPnlConn  = null;
                PRI_oTsConn   = null;
                PRI_oMdConn   = null;
            }
        }        
    }
    
    /// <summary>
    /// Modifies a order's bracket targe tor stop loss tiers.
    /// 
    /// Ordinal references to bracket tiers are based on their tick distance from the parent order,
    /// and the server is expected to sort them appropriately.
    /// 
    /// The client aplication is responsible for referring to existing tiers, and not accidentally
    /// supplying a new tier's tick offset for an old tier.
    /// </summary>
    /// <param name="oAccount">The account with the target order</param> 
    /// <param name="sOrderNum">The target order's order number</param>
    /// <param name="bTarget">true if modifiying a target, false if stop loss</param>
    /// <param name="iOldTickOffset">Prior tier reference</param>
    /// <param name="iNewTickOffset">New tier reference</param>
    /// <param name="oContext">
    /// Echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/> <br/>
    /// </param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void modifyBracketTier(AccountInfo oAccount, 
                                  string      sOrderNum, 
                                  bool        bTarget, 
                                  int         iOldTickOffset, 
                                  int         iNewTickOffset, 
                                  object      oContext) 
    {
        log("REngine::modifyBracketTier() : in", TraceEventType.Information);
       
        INT_oEngineMeters.PRO_iModifyBracketTier++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iModifyBracketTierBad++;
            log("REngine::modifyBracketTier() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "modifyBracketTier");
        }               
        try {  
            try { 
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "modifyBracketTier");
                }
                // Bracket, order and reference data changes also require trading to be enabled.
                // Read-only queries such as replays do not make this check.
                if (!PRI_bTradingEnabled) {
                    throw OMErrors.OMcreate(OMErrors.RapiTradingSystemNotReadyERROR, 
                                            this, 
                                            "modifyBracketTier");
                }   
                // Tiers are identified by tick offset, not by position. The server matches
                // iOldTickOffset to an existing tier of the given kind and moves it to
                // iNewTickOffset.
                PRI_oTsConn.updateBracketLevel(oAccount, 
                                             sOrderNum,
                                             bTarget,
                                             iOldTickOffset,
                                             iNewTickOffset,
                                             oContext);                                          
             } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iModifyBracketTierBad++;
                log("REngine::ModifyBracketTier() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }  
        }    finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iModifyBracketTierGood++;        
    }
    
    /// <summary>
    /// Give a single operation signifying a user's intention to modify an order.  
    /// This method is intended for use by clients that need a FeatureSet
    /// </summary> 
    /// <param name="oParams">Supplies consumer intention.</param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    ///   OMException.TradingSystemNotReady <br/>
    /// </exception> 
    /// 
    public void modifyOrder(ModifyOrderParams oParams) {                             
        // A single modification is sent as a one-item list, so counting, logging and the trading
        // checks all happen in modifyOrderList.
        List<ModifyOrderParams> oList = new List<ModifyOrderParams>(1);
        oList.Add(oParams);        
        modifyOrderList(oList.AsReadOnly());
    }
        
    /// <summary>
    /// Give a sequence of operations signifying a user's intention to modify orders.
    /// This method is intended for use by clients that need a FeatureSet
    /// </summary> 
    /// <param name="oList">Supplies consumer intentions.</param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/> 
    ///   OMException.TradingSystemNotReady <br/>
    /// </exception> 
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void modifyOrderList(ReadOnlyCollection<ModifyOrderParams> oList) {
 
        log("REngine::ModifyOrderList() : in", TraceEventType.Information);
       
        INT_oEngineMeters.PRO_iModifyOrderList++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iModifyOrderListBad++;
            log("REngine::ModifyOrderList() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "ModifyOrderList");
        }               
        try {  
            try { 
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "ModifyOrderList");
                }
                if (!PRI_bTradingEnabled) {
                    throw OMErrors.OMcreate(OMErrors.RapiTradingSystemNotReadyERROR, 
                                            this, 
                                            "ModifyOrderList");
                }                                                             
                // The whole list is handed over in one call. A failure is reported once for the
                // list, with no per-item meters.
                PRI_oTsConn.modifyOrderList(oList);                                          
             } catch (Exception oEx) {
                // On failure every parameter set in the list is logged, because the exception
                // alone does not say which modification was rejected.
                foreach (ModifyOrderParams oParams in oList) {
                    logParams(oParams);
                }
                INT_oEngineMeters.PRO_iModifyOrderListBad++;
                log("REngine::ModifyOrderList() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }  
        }    finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iModifyOrderListGood++;        
    }    

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void modifyOrder(ModifyLimitOrderParams oParamsIn) {
        // Each typed overload is converted to the general ModifyOrderParams and then sent as a
        // one-item list, so all order types share one path.
        ModifyOrderParams oParams = new ModifyOrderParams(oParamsIn);                             
        List<ModifyOrderParams> oList = new List<ModifyOrderParams>(1);
        oList.Add(oParams);        
        modifyOrderList(oList.AsReadOnly());
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]    
    public void modifyOrder(ModifyStopLimitOrderParams oParamsIn) {
        ModifyOrderParams oParams = new ModifyOrderParams(oParamsIn);                             
        List<ModifyOrderParams> oList = new List<ModifyOrderParams>(1);
        oList.Add(oParams);        
        modifyOrderList(oList.AsReadOnly());
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]    
    public void modifyOrder(ModifyStopMarketOrderParams oParamsIn) {
        ModifyOrderParams oParams = new ModifyOrderParams(oParamsIn);                             
        List<ModifyOrderParams> oList = new List<ModifyOrderParams>(1);
        oList.Add(oParams);        
        modifyOrderList(oList.AsReadOnly());
    }    

    /// <summary>
    /// Modify the person-readable message and user tag associated with an order for an account.
    ///
    /// If no change desired to userMsg, pass an empty string, not a nullString.
    /// If no change desired to userTag, pass an empty string, not a nullString.
    /// </summary>
    /// <param name="oAccount">The account with the target order</param>     
    /// <param name="sOrderNum">The target order Number</param>    
    /// <param name="sUserMsg">User Message string, may be empty, MFC limitation</param>
    /// <param name="sUserTag">User Tag string, may be empty</param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void modifyOrderRefData(AccountInfo  oAccount, 
                                   string       sOrderNum, 
                                   string       sUserMsg, 
                                   string       sUserTag) 
    {
        log("REngine::modifyOrderRefData() : in", TraceEventType.Information);
       
        INT_oEngineMeters.PRO_iModifyOrderRefData++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iModifyOrderRefDataBad++;
            log("REngine::modifyOrderRefdata() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "modifyOrderRefData");
        }               
        try {  
            try { 
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "modifyOrderRefData");
                }
                if (!PRI_bTradingEnabled) {
                    throw OMErrors.OMcreate(OMErrors.RapiTradingSystemNotReadyERROR, 
                                            this, 
                                            "modifyOrderRefData");
                }   
                // Empty strings, not null, mean no change to the message or tag, as the summary
                // above states.
                PRI_oTsConn.modifyOrderRefData(oAccount, 
                                             sOrderNum,
                                             sUserMsg,
                                             sUserTag);                                                                                      
             } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iModifyOrderRefDataBad++;
                log("REngine::modifyOrderRefData() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }  
        }    finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iModifyOrderRefDataGood++;        
    }
    
    /// <summary>
    /// Queries the RTrader Pro API server for entire contents of MarketDepth book for a symbol.
    /// Results stream in through the callback method onMarketDepth asynchronously.
    /// 
    /// NOTE : <br/>
    /// When called, this method will raise a Quote subscription, meaning that data from queries
    /// and unsolicited updates may be drained into the client application.  If you are only interested in
    /// Depth By Order or Depth By Price, we recommended the use of rebuidBook so you do not receive
    /// topOfBook updates and lastTrade events that aren't your application's concern.
    /// </summary>
    /// <param name="sExchange">Exchange name from exchangeList member of ExchangePermission</param>
    /// <param name="sSymbol">Symbol known to the exchange</param>
    /// <param name="oContext">
    /// Application context object echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/>.
    /// </param> 
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.InternalError <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void rebuildBook(string sExchange, string sSymbol, object oContext) {

        log("REngine::rebuildBook() : in", TraceEventType.Information);

        INT_oEngineMeters.PRO_iRebuildBook++;
           
        int iStart;                
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iRebuildBookBad++;
            log("REngine::rebuildBook() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "rebuildBook");
        }               
        try {
            try {                                         
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "rebuildBook");
                }
                // rebuildBook uses the market data connection, as does rebuildDboBook. Both need a
                // market data connect point at login.
                PRI_oMdConn.rebuildBook(sExchange, sSymbol, oContext); 
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iRebuildBookBad++;
                log("REngine::rebuildBook() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }              
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iRebuildBookGood++;   
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void rebuildDboBook(string sExchange, string sSymbol,  double dPrice, object oContext) {
        
        // The request arguments, including the context, are logged on entry here, unlike the other
        // request methods.
        log("REngine::rebuildDboBook() : in (" + sExchange + "|" + sSymbol + "|" + dPrice + "|" 
            + oContext + ")" , TraceEventType.Information);
        
        INT_oEngineMeters.PRO_iRebuildDboBook++;
        
        int iStart;                
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iRebuildDboBookBad++;
            log("REngine::rebuildDboBook() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "rebuildDboBook");
        }               
        try {
            try {                                         
                if (PRI_oMdConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "rebuildDboBook");
                }
                // dPrice is passed straight through, so the connection decides what a given price
                // selects in the depth-by-order book.
                PRI_oMdConn.rebuildDboBook(sExchange, sSymbol, dPrice, oContext);
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iRebuildDboBookBad++;
                log("REngine::rebuildDboBook() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }              
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iRebuildDboBookGood++;   
    }
    
    /// <summary>
    /// Queries the RTrader Pro API server for all orders that existed for an account during a time period.
    /// </summary>
    /// <param name="oAccount">Target account, as found in RCallbacks.rapiRCallUpdateAccountList</param>     
    /// <param name="iStartSsboe">Time period begin, second since unix epoch, based on Linux Unix time conventions</param>
    /// <param name="iEndSsboe">Time period end (inclusive), second since unix epoch, based on Linux Unix time conventions</param>
    /// <param name="oContext">
    /// Application context object echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/>.
    /// </param> 
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    ///  
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void replayAllOrders(AccountInfo oAccount, 
                                int         iStartSsboe, 
                                int         iEndSsboe, 
                                object      oContext) 
    {               
        log("REngine::replayAllOrders() : in", TraceEventType.Information);
            
        INT_oEngineMeters.PRO_iReplayAllOrders++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iReplayAllOrdersBad++;
            log("REngine::replayAllOrders() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "replayAllOrders");
        }               
        try {
            try {                                         
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "replayAllOrders");
                }
             
                // no need to worry about port num or gateway type
                // getters are available on the OrderList object returned inside the callback
                                                 
                PRI_oTsConn.showOrders(oAccount, iStartSsboe, iEndSsboe, true, oContext); 
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iReplayAllOrdersBad++;
                log("REngine::replayAllOrders() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }            
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iReplayAllOrdersGood++;   
    }
    
    /// <summary>
    /// Queries the RTrader Pro API server for bars over a period of time for a particular symbol.
    /// </summary>
    /// <param name="oParams">An object populated with data selected by the caller.
    /// 
    /// Symbol, Exchange, StartTime get picked up.  EndTime is optional, if missing, server uses now.
    /// 
    /// if bars is selected, interval is multipled by barInterval. BarType dictates if the req counts
    /// as bars, ticks, or volume.
    /// 
    /// if tick selected, barType, barSize, and interval just ignored.
    /// 
    /// userParams pass through.
    /// </param>
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void replayBars(ReplayBarParams oParams) {
      
        log("REngine::replayBars() : in", TraceEventType.Information);
        
        INT_oEngineMeters.PRO_iReplayBars++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iReplayBarsBad++;
            log("REngine::replayBars() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "replayBars");
        }               
        try {
            try {                                         
                // Bars come from the internal history connection, so a login without an internal
                // history connect point fails here with RapiNotConnectedERROR.
                if (PRI_oIhConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "replayBars");
                }                  
             
                // The parameters are logged before the request is sent, so a request that fails
                // can be traced back to what was asked for.
                logParams(oParams);
                                                 
                PRI_oIhConn.getBars(oParams); 
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iReplayBarsBad++;
                log("REngine::replayBars() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }            
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iReplayBarsGood++;       
    }
    
    /// <summary>
    /// Queries the RTrader Pro API server for all brackets that existed for an account as
    /// of yesterday, or the next session start if a regular session is active.
    /// </summary>
    /// <param name="oAccount">Target account, as found in RCallbacks.rapiRCallUpdateAccountList</param> 
    /// <param name="oContext">
    /// Application context object echoed in <br/>
    /// <see cref="RCallbacks.rapiRCallError"/> <br/>
    /// <see cref="RCallbacks.rapiRCallMetrics"/>.
    /// </param> 
    /// <exception cref="OMException">
    ///   OMException.RapiBadParamsERROR <br/>
    ///   OMException.AsyncOperationPending <br/>
    ///   OMException.NetworkException <br/>
    ///   OMException.NotLoggedIn <br/>
    ///   OMException.LoggedOut <br/>
    /// </exception>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "RCS1046:Asynchronous method name should end with 'Async'.", Justification = "<Pending>")]
    public void replayBrackets(AccountInfo oAccount, object oContext) {
  
        log("REngine::replayBrackets() : in", TraceEventType.Information);

        INT_oEngineMeters.PRO_iReplayBrackets++;
        
        int iStart;        
        if (!okToProceed(true, false, out iStart)) {
            INT_oEngineMeters.PRO_iReplayBracketsBad++;
            log("REngine::replayBrackets() : okToProceed error : " + OMErrors.OMgetErrorDesc(iStart), 
                TraceEventType.Error);
            throw OMErrors.OMcreate(iStart, this, "replayBrackets");
        }               
        try {
            try {                                         
                if (PRI_oTsConn == null) {
                    throw OMErrors.OMcreate(OMErrors.RapiNotConnectedERROR, 
                                            this, 
                                            "replayBrackets");
                }                 
                // Brackets are replayed from the trader services connection and need no trading
                // enabled check.
                PRI_oTsConn.showBrackets(oAccount, oContext); 
            } catch (Exception oEx) {
                INT_oEngineMeters.PRO_iReplayBracketsBad++;
                log("REngine::replayBrackets() : " + oEx.GetType() + " : " + oEx.Message 
                    + " : " + oEx.StackTrace, 
                    TraceEventType.Error);
                throw;
            }             
        } finally {
            doneProceeding();
        }
        INT_oEngineMeters.PRO_iReplayBracketsGood++;  
    }    
}}
