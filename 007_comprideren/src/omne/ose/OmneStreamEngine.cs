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

namespace com.prideren.omne.ose
{
    internal class OmneStreamEngine : OMPrimal
    {
        protected internal System.Collections.IList PRO_oWatches = new System.Collections.ArrayList();
        protected internal OmneChannel PRO_oChannel;
        protected internal System.Collections.IList PRO_oFilters = new System.Collections.ArrayList();
        protected internal SubscriptionTable PRO_oFilterSubs = new SubscriptionTable();
        protected internal SubscriptionTable PRO_oSubs = new SubscriptionTable();
        protected internal System.Collections.IDictionary PRO_oRegistrations = new System.Collections.Hashtable();
        public OMNM buildAddHotSpareRq(string sGroup) { OMNM oNm = new OMNM(); oNm.OMaddData(0, "add_hot_spare"); oNm.OMaddData(MNM_GENERIC_PARAMETER, sGroup); return oNm; }
        public OMNM buildRegRq(RegInfo oReg) { OMNM oNm = new OMNM(); oNm.OMaddData(0, "register"); return oNm; }
        public void removeWatch(WatchInfo oWatch) { lock (this) { PRO_oWatches.Remove(oWatch); } }
        protected internal string PRO_sHotSpareGrp;
        public void activateWatch(WatchInfo oWatch)
        {
        }
        public OMRequest addRq(OMNM oRq, BaseRqCb oRqCb, BaseRqCtx oRqCtx)
        {
            return default(OMRequest);
        }
        public void addRqDontStore(OMNM oRq, BaseRqCb oRqCb, BaseRqCtx oRqCtx)
        {
        }
        public RqInfo addRqInfo(int[] iFields, object p1)
        {
            return default(RqInfo);
        }
        public WatchInfo addWatch(int[] iFields, string[] sValues, BaseWatchCb oLogoutWatchCb, object oUserCtx, bool p4, int p5, bool p6, bool p7, bool p8, bool p9)
        {
            return default(WatchInfo);
        }
        public WatchInfo addWatch(RqInfo oLoginRqInfo, string[] sValues, int p2, LoginWatchCb oLoginWatchCb, object p4, bool p5, bool p6)
        {
            return default(WatchInfo);
        }
        public bool cleaned()
        {
            return default(bool);
        }
        public void enableHeartbeat(Stethoscope oStethoscope, long lHeartbeatFreq)
        {
        }
        public void expandWatch(WatchInfo oAssignAccountWatch, int[] aiFlds, string[] asVals)
        {
        }
        public int getConnectionStatus()
        {
            return default(int);
        }
        public OmneChannel getOmneChannel()
        {
            return PRO_oChannel;
        }
        public IList getRqInfoList()
        {
            return default(IList);
        }
        public IList getWatchList()
        {
            return PRO_oWatches;
        }
        public void saveWatches(string spath, int type)
        {
        }
        public void sendMsg(OMNM oLoadRefDataRq)
        {
        }
        public void setConnectionListener(ConnListener oConnListener)
        {
        }
        public void setPolled(WatchInfo oWatch)
        {
        }
        public void start()
        {
        }
        public void stop()
        {
        }
        public bool stopped()
        {
            return default(bool);
        }
        public OmneStreamEngine(OMNEVerse p0, string sName, bool bSecure, bool p3, object p4, string sCertName, string sProxy, string sCnnctPt, string sEnvironmentKey, bool bQueued, int iFlowControl, int iEncoding, long lMemThreshold, bool p13)
        {
        }
        public OmneStreamEngine()
        {
        }
    }
}
