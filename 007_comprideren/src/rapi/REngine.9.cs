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
    public partial class REngine
    {
        internal TsConn PRI_oTsConn;
        internal MdConn PRI_oMdConn;
        internal BaseConn PRI_oRepConn;
        internal RCallbacks PRI_oCallbacks;
        internal RCallbacks PRI_oAdmCallbacks;
        public string User { get; set; }
        internal string PRI_sAppName;
        internal string PRI_sAppVersion;
        internal string PRI_sDmnSrvrAddr;
        internal string PRI_sDomainName;
        internal string PRI_sLicSrvrAddr;
        internal string PRI_sLocBrokAddr;
        internal string PRI_sLogDir;
        internal string PRI_sLogFile;
        internal string PRI_sLoggerAddr;
        internal void logParams(object oParams) { log("REngine::params : " + oParams, System.Diagnostics.TraceEventType.Information); }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        internal Dictionary<string, AccountInfo> INT_oAccounts;
        internal RCallbackMeters INT_oCallbackMeters;
        internal REngineMeters INT_oEngineMeters;
        internal Dictionary<string, FcmIb> INT_oFcmIbs;
        internal bool PRI_bAdmOpenCnnctrs;
        internal bool PRI_bAdmSecure;
        internal bool PRI_bLogoutAsap;
        internal bool PRI_bRcvdAccountListImage;
        internal bool PRI_bTradingEnabled;
        internal SessionState PRI_eSessionState;
        internal IhConn PRI_oIhConn;
        internal Logger PRI_oLogger;
        internal Dictionary<string, OrderNumContext> PRI_oOrderNumDict;
        internal PnlConn PRI_oPnlConn;
        internal Dictionary<string, PriceRefData> PRI_oPrdDict;
        internal OMRendezvous PRI_oRendezvous;
        internal Dictionary<string, OrderNumContext> PRI_oRqDict;
        internal Dictionary<string, TickSizeTable> PRI_oTstDict;
        internal OMNEVerse PRI_oVerse;
        internal string PRI_sAdmCnnctPt;
        internal string PRI_sAdminName;
        internal string PRI_sAppMd5;
        internal string PRI_sCertName;
        internal string PRI_sHostName;
        internal string PRI_sLogType;
        internal string PRI_sOsName;
        internal string PRI_sOsVersion;
        internal bool TryGetPrd(string sHash, out PriceRefData oPrd)
        {
            lock (PRI_oPrdDict)
            {
                return PRI_oPrdDict.TryGetValue(sHash, out oPrd);
            }
        }
        internal bool TryGetTst(string sTst, out TickSizeTable oTst)
        {
            oTst = null;
            if (sTst == null) return false;
            lock (PRI_oTstDict)
            {
                return PRI_oTstDict.TryGetValue(sTst, out oTst);
            }
        }
        public void addRqCtx(string sReqSeq, object oContext)
        {
        }
        private int PRI_iProceeding;

        /// <summary>
        /// Gives back the slot okToProceed took.
        /// </summary>
        internal void doneProceeding()
        {
            System.Threading.Interlocked.Decrement(ref PRI_iProceeding);
        }
        internal object findOrderNumContext(OMNM oNM, int iDataItemIndex)
        {
            return default(object);
        }
        int iQueryChange = 1;
        int iShutdownNeed = -1;
        public void initRepositorySession()
        {
        }
        public void innerLogoutRepository()
        {
        }
        /// <summary>
        /// A connection's state changed: wakes a login waiting for its connections.
        /// </summary>
        internal void manageSession()
        {
            PRI_oRendezvous.OMsignal(0, iQueryChange, true);
        }

        /// <summary>
        /// Moves the session through its states. A login needs a logged out engine; a logout
        /// during a login is deferred (EC_RAPI_A_LOGOUT_RECURSE), one during another logout or
        /// after a logout is refused; nothing is accepted once the engine is shut down.
        /// </summary>
        internal void manageSession(SessionEvent eEvent)
        {
            lock (this)
            {
                SessionState e = PRI_eSessionState;
                if ((e == SessionState.ShuttingDown || e == SessionState.Shutdown) && eEvent != SessionEvent.ShutdownExit)
                    throw OMErrors.OMcreate((int)WeltenoErrors.EC_RAPI_E_NO_ENGINE, this, "manageSession");
                switch (eEvent)
                {
                    case SessionEvent.LoginEnter:
                        if (e != SessionState.LoggedOut)
                            throw OMErrors.OMcreate((int)WeltenoErrors.EC_RAPI_E_NOT_CONCURRENT, this, "manageSession");
                        PRI_eSessionState = SessionState.LoggingIn;
                        break;
                    case SessionEvent.LoginExitWaitForConnEvents:
                    case SessionEvent.LoginExitDontWaitForConnEvents:
                        PRI_eSessionState = SessionState.LoggedIn;
                        break;
                    case SessionEvent.LogoutEnter:
                        if (e == SessionState.LoggingIn)
                            throw OMErrors.OMcreate((int)WeltenoErrors.EC_RAPI_A_LOGOUT_RECURSE, this, "manageSession");
                        if (e == SessionState.LoggingOut)
                            throw OMErrors.OMcreate((int)WeltenoErrors.EC_RAPI_E_NOT_CONCURRENT, this, "manageSession");
                        if (e == SessionState.LoggedOut)
                            throw OMErrors.OMcreate((int)WeltenoErrors.EC_RAPI_E_ALREADY_LOGOUT, this, "manageSession");
                        PRI_eSessionState = SessionState.LoggingOut;
                        break;
                    case SessionEvent.LogoutExit:
                        PRI_eSessionState = SessionState.LoggedOut;
                        break;
                    case SessionEvent.ShutdownEnter:
                        PRI_eSessionState = SessionState.ShuttingDown;
                        break;
                    case SessionEvent.ShutdownExit:
                        PRI_eSessionState = SessionState.Shutdown;
                        break;
                }
            }
        }

        /// <summary>
        /// Gate of every request: refused (false, with the code) once the engine is shut down,
        /// and, when bStrict, unless the session is logged in. On true a slot is taken that
        /// doneProceeding gives back.
        /// </summary>
        internal bool okToProceed(bool bRendezvous, bool bStrict, out int iCode)
        {
            SessionState e = PRI_eSessionState;
            if (e == SessionState.ShuttingDown || e == SessionState.Shutdown)
            {
                iCode = (int)WeltenoErrors.EC_RAPI_E_NO_ENGINE;
                return false;
            }
            if (bStrict && e != SessionState.LoggedIn)
            {
                iCode = OMErrors.RapiNotConnectedERROR;
                return false;
            }
            System.Threading.Interlocked.Increment(ref PRI_iProceeding);
            iCode = OMErrors.OM_S_SUCCESS;
            return true;
        }
        internal void priceRefData(PriceRefDataRqCtx oPriceRefDataRqCtx)
        {
        }
        /// <summary>
        /// Makes the FCM/IB list hold one entry per FCM/IB pair of the known accounts, keeping the
        /// entries (and their trade route watches) of pairs still in use.
        /// </summary>
        internal void syncFcmIbToAccounts()
        {
            lock (INT_oAccounts)
            lock (INT_oFcmIbs)
            {
                HashSet<string> oUsed = new HashSet<string>();
                foreach (AccountInfo oAcct in INT_oAccounts.Values)
                {
                    string sKey = FcmIb.getHash(oAcct.FcmId, oAcct.IbId);
                    oUsed.Add(sKey);
                    if (!INT_oFcmIbs.ContainsKey(sKey))
                        INT_oFcmIbs.Add(sKey, new FcmIb { FcmId = oAcct.FcmId, IbId = oAcct.IbId });
                }
                foreach (string sKey in new List<string>(INT_oFcmIbs.Keys))
                    if (!oUsed.Contains(sKey)) INT_oFcmIbs.Remove(sKey);
            }
        }
        /// <summary>
        /// Says what a request on the instrument still lacks: its price reference data (not yet
        /// answered) or, once that is in, its tick size table. A reference-data reply that came
        /// back with an error gives that error.
        /// </summary>
        internal void verifyPrd(string sExchange, string sSymbol, out PriceRefData oPriceRefData, out TickSizeTable oTst, out int iPrdErr, out bool bNeedPriceRefData, out bool bNeedTickSizeTable)
        {
            oTst = null;
            iPrdErr = ErrorIds.NO_ERROR;
            bNeedPriceRefData = false;
            bNeedTickSizeTable = false;
            if (string.IsNullOrEmpty(sExchange) || string.IsNullOrEmpty(sSymbol))
            {
                oPriceRefData = null;
                iPrdErr = ErrorIds.INVALID_ARG;
                return;
            }
            oPriceRefData = addPrd(sExchange, sSymbol);
            if (oPriceRefData.PRO_eRqState != RqState.RpRcvd)
            {
                bNeedPriceRefData = true;
                return;
            }
            if (oPriceRefData.PRO_iRpCode != (int)RetCode.Success)
            {
                iPrdErr = oPriceRefData.PRO_iRpCode;
                return;
            }
            if (!string.IsNullOrEmpty(oPriceRefData.TickSizeType))
            {
                oTst = addTst(oPriceRefData.TickSizeType);
                bNeedTickSizeTable = !oTst.isComplete();
            }
        }
    }
}
