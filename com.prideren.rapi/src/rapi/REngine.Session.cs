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
        /// <summary>
        /// The trading system user of the session (the market data user when there is none).
        /// </summary>
        public string User
        {
            get
            {
                BaseConn oConn = (BaseConn)PRI_oTsConn ?? PRI_oMdConn;
                return oConn == null ? null : oConn.User;
            }
        }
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
        public string AppName { get { return PRI_sAppName; } }
        public string AppVersion { get { return PRI_sAppVersion; } }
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
        /// <summary>
        /// Keeps an order's context under the tag its request carries, until the order number
        /// the server gives it is known.
        /// </summary>
        public void addRqCtx(string sReqSeq, object oContext)
        {
            lock (PRI_oOrdNumCtxLocker)
            {
                PRI_oRqDict[sReqSeq] = new OrderNumContext(sReqSeq, oContext);
            }
        }
        private int PRI_iProceeding;

        /// <summary>
        /// Gives back the slot okToProceed took.
        /// </summary>
        internal void doneProceeding()
        {
            System.Threading.Interlocked.Decrement(ref PRI_iProceeding);
        }
        /// <summary>
        /// The context of the order an order message is about: by its order number, or by the tag
        /// its request carried, which from then on is kept under the order number.
        /// </summary>
        internal object findOrderNumContext(OMNM oNM, int iDataItemIndex)
        {
            string sOrderNum = oNM.OMgetDataString(FieldIds.ORDER_NUM, iDataItemIndex);
            string sTag = oNM.OMgetDataString(FieldIds.USER_DEFINED_TAG, iDataItemIndex);
            OrderNumContext oCtx;
            lock (PRI_oOrdNumCtxLocker)
            {
                if (!string.IsNullOrEmpty(sOrderNum) && PRI_oOrderNumDict.TryGetValue(sOrderNum, out oCtx))
                    return oCtx.PRO_oUserCtx;
                if (string.IsNullOrEmpty(sTag) || !PRI_oRqDict.TryGetValue(sTag, out oCtx))
                    return null;
                if (!string.IsNullOrEmpty(sOrderNum))
                {
                    PRI_oRqDict.Remove(sTag);
                    PRI_oOrderNumDict[sOrderNum] = new OrderNumContext(sOrderNum, oCtx.PRO_oUserCtx);
                }
                return oCtx.PRO_oUserCtx;
            }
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
        /// <summary>
        /// Asks for price reference data on the first connection that is up, like giveTstypeTbl.
        /// </summary>
        internal void priceRefData(PriceRefDataRqCtx oPriceRefDataRqCtx)
        {
            BaseConn oConn = null;
            if ((PRI_oMdConn != null) && (PRI_oMdConn.Ose != null))
                oConn = PRI_oMdConn;
            else if ((PRI_oTsConn != null) && (PRI_oTsConn.Ose != null))
                oConn = PRI_oTsConn;
            else if ((PRI_oPnlConn != null) && (PRI_oPnlConn.Ose != null))
                oConn = PRI_oPnlConn;
            else if ((PRI_oIhConn != null) && (PRI_oIhConn.Ose != null))
                oConn = PRI_oIhConn;
            else
                throw OMErrors.OMcreate(OMError.Error.NO_CONNECTION_FOR_REQUEST, this, "priceRefData");
            foreach (KeyValuePair<string, PriceRefData> kvp in oPriceRefDataRqCtx.PRO_oPrdDict)
                kvp.Value.PRO_eRqState = RqState.RqSent;
            oConn.priceRefData(oPriceRefDataRqCtx);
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
