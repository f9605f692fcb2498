/*
 * Runs a request and subscription layer over one OmneChannel, which the constructor creates with
 * NmCB, ose_finish_open_callback and the engine itself. Each request gets an id from nextId,
 * written into field 32765, and a Pending entry keyed by that id. dispatch routes replies that
 * name the id in field 32767 to the request's callback or to its watch, and matches other NMs that
 * lack field 0 against the watch criteria in PRO_oSubs. start opens the channel once. On each open
 * the finish-open callback resends the hot-spare group, active watches and registrations, then
 * calls resendRqs. stop cleans the channel and clears the pending table.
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

namespace com.prideren.omne.ose
{
    internal class OmneStreamEngine : OMPrimal
    {
        /// <summary>
        /// Watches are added and removed under lock(this). The finish-open callback walks this list
        /// by index, and saveWatches iterates over a snapshot of it.
        /// </summary>
        protected internal System.Collections.IList PRO_oWatches = new System.Collections.ArrayList();
        protected internal OmneChannel PRO_oChannel;
        protected internal System.Collections.IList PRO_oFilters = new System.Collections.ArrayList();
        protected internal SubscriptionTable PRO_oFilterSubs = new SubscriptionTable();
        /// <summary>
        /// Holds the criteria of all key watches with their owning watch; dispatch matches every
        /// update NM against it.
        /// </summary>
        protected internal SubscriptionTable PRO_oSubs = new SubscriptionTable();
        /// <summary>
        /// Values are RegInfo objects; each open sends one register request per value, taken from a
        /// snapshot.
        /// </summary>
        protected internal System.Collections.IDictionary PRO_oRegistrations = new System.Collections.Hashtable();
        /// <summary>
        /// Builds {0 add_hot_spare, MNM_GENERIC_PARAMETER group}, which the finish-open callback
        /// sends first on each open while PRO_sHotSpareGrp is not null.
        /// </summary>
        public OMNM buildAddHotSpareRq(string sGroup) { OMNM oNm = new OMNM(); oNm.OMaddData(0, "add_hot_spare"); oNm.OMaddData(MNM_GENERIC_PARAMETER, sGroup); return oNm; }
        public OMNM buildRegRq(RegInfo oReg) { OMNM oNm = new OMNM(); oNm.OMaddData(0, "register"); return oNm; }
        /// <summary>
        /// Null means that no hot-spare request goes out on open.
        /// </summary>
        protected internal string PRO_sHotSpareGrp;
        protected internal OMNEVerse PRO_oVerse;
        protected internal string PRO_sName;
        /// <summary>
        /// PRI_bStopped and PRI_bStarted change only under lock(this), so start can succeed once
        /// and stop tears down once.
        /// </summary>
        private bool PRI_bStopped;
        private bool PRI_bCleaned;
        private bool PRI_bStarted;
        /// <summary>
        /// A single counter serves both request ids and watch ids; it changes only through
        /// Interlocked.Increment in nextId.
        /// </summary>
        private long PRI_lNextId;
        private readonly System.Collections.IList PRI_oRqInfos = new System.Collections.ArrayList();
        /// <summary>
        /// Pending requests keyed by id, guarded by locking the dictionary itself. A watch's image
        /// request stays until removeWatch or stop. Other requests leave on their final reply or,
        /// when not stored, in resendRqs after they have been sent.
        /// </summary>
        private readonly Dictionary<string, Pending> PRI_oPending = new Dictionary<string, Pending>();

        /// <summary>
        /// A request waiting for its final reply; image requests of watches stay for the
        /// watch's life.
        /// </summary>
        private class Pending
        {
            public OMRequest Rq;
            public BaseRqCb Cb;
            public object Ctx;
            public WatchInfo Watch;
            /// <summary>
            /// When false, resendRqs drops the request after a reconnect if it had already been
            /// sent.
            /// </summary>
            public bool Store;
            /// <summary>
            /// Set only after sendMsg returns without an OMException. A closed channel or a failed
            /// send leaves it false, so resendRqs sends the request later.
            /// </summary>
            public bool Sent;
            /// <summary>
            /// Makes beginRp run once per exchange: dispatch sets it on the first reply, and
            /// resendRqs clears it before sending again.
            /// </summary>
            public bool Begun;
        }

        /// <summary>
        /// Builds "name:counter": engine "md" gives "md:1", then "md:2". Interlocked keeps two
        /// concurrent callers from getting the same number.
        /// </summary>
        private string nextId()
        {
            return PRO_sName + ":" + System.Threading.Interlocked.Increment(ref PRI_lNextId);
        }

        /// <summary>
        /// A null channel counts as not open, so sends are skipped instead of throwing.
        /// </summary>
        private bool isOpen()
        {
            return PRO_oChannel != null && PRO_oChannel.getStatus() == OmneChannel.OPEN;
        }

        /// <summary>
        /// Tags the NM with a fresh id and registers the entry before any send, so a reply that
        /// arrives as soon as the message leaves already finds its entry.
        /// </summary>
        private OMRequest newRq(OMNM oRq, BaseRqCb oRqCb, object oCtx, WatchInfo oWatch, bool bStore)
        {
            string sId = nextId();
            // Any earlier 32765 value is deleted first, so an NM passed in again carries only the
            // new id.
            oRq.OMdeleteField(32765);
            oRq.OMaddData(32765, sId);
            Pending oP = new Pending { Rq = new OMRequest(sId, oRq), Cb = oRqCb, Ctx = oCtx, Watch = oWatch, Store = bStore };
            lock (PRI_oPending) PRI_oPending[sId] = oP;
            return oP.Rq;
        }

        private void send(Pending oP)
        {
            // While the channel is closed nothing goes out, and the entry waits in PRI_oPending
            // for resendRqs on the next open.
            if (!isOpen()) return;
            try
            {
                PRO_oChannel.sendMsg(oP.Rq.OMgetRqNM());
                oP.Sent = true;
            }
            catch (OMException oE)
            {
                // The OMException is logged and swallowed, so callers of addRq never see send
                // failures; the request stays unsent.
                OMMisc.OMlog(PRO_sName + " send : " + oE);
            }
        }

        public void activateWatch(WatchInfo oWatch)
        {
            // The flag is set even when the channel is closed now, so the finish-open callback
            // sends this watch on the next open.
            lock (this) oWatch.PRO_bActivated = true;
            sendWatch(oWatch);
        }

        private void sendWatch(WatchInfo oWatch)
        {
            // Tacit watches are never sent, but once activated they still receive updates from
            // dispatch.
            if (!isOpen() || oWatch.isTacit()) return;
            try
            {
                // Login watches have no criteria, so only their request goes out; image-only
                // watches skip the updates registration.
                if (oWatch.getType() != MNM_WATCHTYPE_IMAGE && oWatch.PRO_oCriteria.Count > 0)
                    PRO_oChannel.sendRawMsg(oWatch.buildUpdatesRq());
                if (oWatch.getType() != MNM_WATCHTYPE_UPDATES)
                {
                    // Reset before each send so the request starts a new exchange.
                    oWatch.PRO_oRequest.OMreset();
                    PRO_oChannel.sendMsg(oWatch.PRO_oRequest.OMgetRqNM());
                }
            }
            catch (OMException oE)
            {
                OMMisc.OMlog(PRO_sName + " sendWatch : " + oE);
            }
        }

        /// <summary>
        /// Sends the request; its replies go to the callback's processRqHndl and processRp. It is
        /// sent again after a reconnect until its final reply comes.
        /// </summary>
        public OMRequest addRq(OMNM oRq, BaseRqCb oRqCb, BaseRqCtx oRqCtx)
        {
            // A null NM throws OM_NULLARG before an id is taken.
            if (oRq == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, this, "addRq");
            OMRequest oReq = newRq(oRq, oRqCb, oRqCtx, null, true);
            send(PRI_oPending[oReq.OMgetRequest()]);
            return oReq;
        }

        /// <summary>
        /// As addRq, but the request is not sent again after a reconnect.
        /// </summary>
        public void addRqDontStore(OMNM oRq, BaseRqCb oRqCb, BaseRqCtx oRqCtx)
        {
            if (oRq == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, this, "addRqDontStore");
            // Stored with Store false: if the channel is closed now, it still goes out on the next
            // open, but once sent it is not resent.
            OMRequest oReq = newRq(oRq, oRqCb, oRqCtx, null, false);
            send(PRI_oPending[oReq.OMgetRequest()]);
        }

        public RqInfo addRqInfo(int[] iFields, object p1)
        {
            // p1 is cast to string, so any other type throws InvalidCastException, and null gives
            // a null request name.
            RqInfo oInfo = new RqInfo(iFields, (string)p1);
            lock (this) PRI_oRqInfos.Add(oInfo);
            return oInfo;
        }

        private WatchInfo newWatch(int iType, RqInfo oRqInfo, OMNM oImageRq, BaseWatchCb oCb, object oCtx, bool bTacit)
        {
            WatchInfo oWatch = new WatchInfo();
            oWatch.PRO_sId = nextId();
            oWatch.PRO_iType = iType;
            oWatch.PRO_oRqInfo = oRqInfo;
            oWatch.PRO_oCb = oCb;
            oWatch.PRO_oCtx = oCtx;
            oWatch.PRO_bTacit = bTacit;
            // The image request is registered with no callback and Store false. dispatch reaches
            // the watch through Pending.Watch, and resendRqs leaves the request to the finish-open
            // callback.
            oWatch.PRO_oRequest = newRq(oImageRq, null, oCtx, oWatch, false);
            lock (this) PRO_oWatches.Add(oWatch);
            return oWatch;
        }

        private static OMNM criterion(int[] iFields, string[] sValues)
        {
            // Null arrays, or arrays of unequal length, throw OM_ILLEGALARG; a null value adds the
            // field without data.
            if (iFields == null || sValues == null || iFields.Length != sValues.Length)
                throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, null, "addWatch");
            OMNM oNm = new OMNM();
            for (int i = 0; i < iFields.Length; i++)
            {
                if (sValues[i] == null) oNm.OMaddField(iFields[i]); else oNm.OMaddData(iFields[i], sValues[i]);
            }
            return oNm;
        }

        /// <summary>
        /// A watch on key fields (null value = any): its image request {0 image, key fields} and,
        /// unless it is an image-only watch, an updates registration go out when the channel
        /// opens; pushes matching the key reach the callback as updates.
        /// </summary>
        public WatchInfo addWatch(int[] iFields, string[] sValues, BaseWatchCb oLogoutWatchCb, object oUserCtx, bool p4, int p5, bool p6, bool p7, bool p8, bool p9)
        {
            // criterion validates both arrays first, so the image loop below can index sValues
            // safely.
            OMNM oCrit = criterion(iFields, sValues);
            OMNM oImage = new OMNM();
            oImage.OMaddData(0, "image");
            for (int i = 0; i < iFields.Length; i++)
            {
                if (sValues[i] == null) oImage.OMaddField(iFields[i]); else oImage.OMaddData(iFields[i], sValues[i]);
            }
            // p4 makes the watch tacit, and p5 picks its type through watchType.
            WatchInfo oWatch = newWatch(watchType(p5), null, oImage, oLogoutWatchCb, oUserCtx, p4);
            oWatch.PRO_oCriteria.Add(oCrit);
            // The watch is registered in PRO_oSubs now, but dispatch passes it updates only once
            // it is activated, here when p8 is true or later through activateWatch.
            PRO_oSubs.add(oCrit, oWatch);
            if (p8) activateWatch(oWatch);
            return oWatch;
        }

        /// <summary>
        /// A watch built on a request (login): the request {0 name, fields = values} is sent on
        /// every open and its final reply reaches the callback as a recap.
        /// </summary>
        public WatchInfo addWatch(RqInfo oLoginRqInfo, string[] sValues, int p2, LoginWatchCb oLoginWatchCb, object p4, bool p5, bool p6)
        {
            // sValues is indexed along the RqInfo's field list, so it needs at least that many
            // entries or an IndexOutOfRangeException is thrown. No criteria are added, so this
            // watch gets only recaps, never updates.
            OMNM oRq = new OMNM();
            oRq.OMaddData(0, oLoginRqInfo.PRO_sRq);
            for (int i = 0; i < oLoginRqInfo.PRO_aiFields.Length; i++)
            {
                oRq.OMaddData(oLoginRqInfo.PRO_aiFields[i], sValues[i]);
            }
            WatchInfo oWatch = newWatch(watchType(p2), oLoginRqInfo, oRq, oLoginWatchCb, p4, p5);
            if (p6) activateWatch(oWatch);
            return oWatch;
        }

        /// <summary>
        /// 1 is an image-only watch, 2 updates only, anything else image and updates.
        /// </summary>
        private static int watchType(int iType)
        {
            // Examples: 1 gives image, 2 gives updates, and 0 or 3 give image and updates.
            return iType == 1 ? MNM_WATCHTYPE_IMAGE : iType == 2 ? MNM_WATCHTYPE_UPDATES : MNM_WATCHTYPE_IMAGE_AND_UPDATES;
        }

        public void removeWatch(WatchInfo oWatch)
        {
            lock (this) { PRO_oWatches.Remove(oWatch); }
            PRO_oSubs.remove(oWatch);
            // The watch's image-request entry goes too, so later replies to it are dropped.
            lock (PRI_oPending) PRI_oPending.Remove(oWatch.PRO_oRequest.OMgetRequest());
            // cancel_updates carries the same watch id that the updates requests sent in 32765. A
            // send failure is ignored because the watch is already removed locally.
            if (isOpen() && !oWatch.isTacit() && oWatch.getType() != MNM_WATCHTYPE_IMAGE)
            {
                OMNM oNm = new OMNM();
                oNm.OMaddData(0, "cancel_updates");
                oNm.OMaddData(32765, oWatch.PRO_sId);
                try { PRO_oChannel.sendMsg(oNm); } catch (OMException) { }
            }
        }

        public bool cleaned()
        {
            return PRI_bCleaned;
        }

        public void enableHeartbeat(Stethoscope oStethoscope, long lHeartbeatFreq)
        {
            PRO_oChannel.setHeartbeatListener(oStethoscope);
            PRO_oChannel.enableHeartbeat(lHeartbeatFreq);
        }

        /// <summary>
        /// Adds a criterion to the watch (a push matching any criterion reaches it).
        /// </summary>
        public void expandWatch(WatchInfo oAssignAccountWatch, int[] aiFlds, string[] asVals)
        {
            OMNM oCrit = criterion(aiFlds, asVals);
            // The new criterion goes out alone if the watch is live now; otherwise the next open
            // sends all criteria through buildUpdatesRq().
            lock (this) oAssignAccountWatch.PRO_oCriteria.Add(oCrit);
            PRO_oSubs.add(oCrit, oAssignAccountWatch);
            if (isOpen() && oAssignAccountWatch.isActivated() && !oAssignAccountWatch.isTacit())
            {
                try { PRO_oChannel.sendRawMsg(oAssignAccountWatch.buildUpdatesRq(oCrit)); } catch (OMException) { }
            }
        }

        public OmneChannel getOmneChannel()
        {
            return PRO_oChannel;
        }

        public IList getWatchList()
        {
            // Returns the engine's own list rather than a snapshot, so later adds and removes show
            // through it.
            return PRO_oWatches;
        }

        public int getConnectionStatus()
        {
            return PRO_oChannel == null ? OmneChannel.CLOSED : PRO_oChannel.getStatus();
        }

        public IList getRqInfoList()
        {
            return PRI_oRqInfos;
        }

        /// <summary>
        /// Writes the image or updates requests of the watches (type "both": either) to the file.
        /// </summary>
        public void saveWatches(string spath, int type)
        {
            // FileMode.Create replaces any existing file at the path.
            using (System.IO.FileStream oFile = new System.IO.FileStream(spath, System.IO.FileMode.Create))
            {
                // For each watch, "both" writes its updates NMs, then its image request, back to
                // back with no separator. A watch without criteria adds no updates NMs.
                foreach (WatchInfo oWatch in new ArrayList(PRO_oWatches))
                {
                    OMMessage oMsg = new OMMessage();
                    if (type != MNM_WATCHTYPE_IMAGE) oMsg.OMappendMsg(oWatch.buildUpdatesRq());
                    if (type != MNM_WATCHTYPE_UPDATES) oMsg.OMappendMsg(oWatch.PRO_oRequest.OMgetRqMsg());
                    byte[] ab = oMsg.OMgetBuffer().OMgetBytes();
                    oFile.Write(ab, 0, ab.Length);
                }
            }
        }

        public void sendMsg(OMNM oLoadRefDataRq)
        {
            PRO_oChannel.sendMsg(oLoadRefDataRq);
        }

        public void setConnectionListener(ConnListener oConnListener)
        {
            PRO_oChannel.setConnectionListener(oConnListener);
        }

        /// <summary>
        /// A polled watch asks for its image only; no updates are registered for it.
        /// </summary>
        public void setPolled(WatchInfo oWatch)
        {
            // Once polled, an open sends only the image request, and removeWatch sends no
            // cancel_updates.
            lock (this) oWatch.PRO_iType = MNM_WATCHTYPE_IMAGE;
        }

        public void start()
        {
            lock (this)
            {
                // A second start throws OM_EXISTS; because the flag is set under the lock, only
                // one caller opens the channel.
                if (PRI_bStarted) throw OMErrors.OMcreate(OMErrors.OM_EXISTS, this, "start");
                PRI_bStarted = true;
            }
            PRO_oChannel.openChannel();
        }

        public void stop()
        {
            lock (this)
            {
                // Repeated stop calls return at once.
                if (PRI_bStopped) return;
                PRI_bStopped = true;
            }
            try
            {
                PRO_oChannel.clean();
            }
            finally
            {
                // Set in finally, so even when clean throws, the finish-open callback returns at
                // once and no pending request is resent.
                PRI_bCleaned = true;
                lock (PRI_oPending) PRI_oPending.Clear();
            }
        }

        public bool stopped()
        {
            return PRI_bStopped;
        }

        /// <summary>
        /// After the watches went out on open: requests still waiting are sent (again), except
        /// those not to be stored that were already sent.
        /// </summary>
        public void resendRqs()
        {
            List<Pending> oList;
            // The snapshot is taken under the lock so sends run outside it while dispatch may
            // change PRI_oPending.
            lock (PRI_oPending) oList = new List<Pending>(PRI_oPending.Values);
            foreach (Pending oP in oList)
            {
                // Watch image requests are skipped because the finish-open callback has just sent
                // them.
                if (oP.Watch != null) continue;
                if (oP.Sent && !oP.Store)
                {
                    lock (PRI_oPending) PRI_oPending.Remove(oP.Rq.OMgetRequest());
                    continue;
                }
                // Reset, and Begun cleared, so the resent request's first reply calls beginRp
                // again.
                oP.Rq.OMreset();
                oP.Begun = false;
                send(oP);
            }
        }

        /// <summary>
        /// Every NM read: a reply (32767) goes to its request, anything else is matched against
        /// the watches as an update.
        /// </summary>
        protected internal void dispatch(OMNM oNM)
        {
            // Field 32767 marks a reply, and its value is the id that newRq put in 32765.
            if (oNM.OMgetFieldCount(32767) > 0)
            {
                Pending oP;
                lock (PRI_oPending)
                {
                    // A missing id becomes "" because Dictionary throws on a null key. Replies to
                    // unknown or removed requests are dropped.
                    if (!PRI_oPending.TryGetValue(oNM.OMgetDataString(32767, 0) ?? "", out oP)) return;
                }
                // Callbacks receive a new NM built from the written message, not the NM the
                // channel passed in.
                OMNM oCopy = new OMNM(oNM.OMwriteMsg());
                if (oP.Cb != null && !oP.Begun) { oP.Begun = true; oP.Cb.beginRp(oP.Rq, oCopy, oP.Ctx); }
                // A reply carrying 32764 is appended to the message list of the request's first
                // response before processRqHndl sees it.
                if (oNM.OMgetFieldCount(32764) > 0)
                {
                    oP.Rq.OMgetRp(0).OMgetRpMsgs().Add(oCopy);
                    if (oP.Cb != null) oP.Cb.processRqHndl(oP.Rq, oCopy, oP.Ctx);
                }
                // Without 32766 the reply is not final, and the request stays pending.
                if (oNM.OMgetFieldCount(32766) == 0) return;
                int iRpCode;
                // Example: 32766 "abc" gives OM_UNEXPECTED, while "0" gives 0.
                if (!int.TryParse(oNM.OMgetDataString(32766, 0), out iRpCode)) iRpCode = OMErrors.OM_UNEXPECTED;
                // A watch's image request stays pending, so the final reply after each reopen
                // again reaches the watch as a recap.
                if (oP.Watch != null)
                {
                    WatchInfo oWatch = oP.Watch;
                    if (oWatch.PRO_oCb != null) oWatch.PRO_oCb.protectedNotify(oCopy, (int)CallbackType.Recap, oWatch, oWatch.PRO_oCtx);
                    return;
                }
                // The entry is removed before processRp, so any later reply with this id is
                // dropped.
                lock (PRI_oPending) PRI_oPending.Remove(oP.Rq.OMgetRequest());
                if (oP.Cb != null) oP.Cb.processRp(oP.Rq, oCopy, oP.Ctx, iRpCode);
                return;
            }
            // An NM carrying field 0 is never treated as an update.
            if (oNM.OMgetFieldCount(0) > 0) return;
            // oHit removes duplicates, so a watch matching several criteria is notified once per
            // NM; inactive watches are skipped.
            List<WatchInfo> oHit = new List<WatchInfo>();
            foreach (IList oOwners in PRO_oSubs.OMmatch(oNM))
                foreach (WatchInfo oWatch in oOwners)
                    if (oWatch.isActivated() && !oHit.Contains(oWatch)) oHit.Add(oWatch);
            if (oHit.Count == 0) return;
            // Every matched watch receives the same NM object.
            OMNM oUpdate = new OMNM(oNM.OMwriteMsg());
            foreach (WatchInfo oWatch in oHit)
            {
                if (oWatch.PRO_oCb != null) oWatch.PRO_oCb.protectedNotify(oUpdate, (int)CallbackType.Update, oWatch, oWatch.PRO_oCtx);
            }
        }

        /// <summary>
        /// The channel's message callback: hands every NM to its engine.
        /// </summary>
        private class NmCB : OMStdNmCB
        {
            /// <summary>
            /// The context is cast to the engine, so any other context throws InvalidCastException.
            /// </summary>
            public override void OMcall(string sDeviceName, OMNM oNM, object oContext)
            {
                ((OmneStreamEngine)oContext).dispatch(oNM);
            }
        }

        public OmneStreamEngine(OMNEVerse p0, string sName, bool bSecure, bool p3, object p4, string sCertName, string sProxy, string sCnnctPt, string sEnvironmentKey, bool bQueued, int iFlowControl, int iEncoding, long lMemThreshold, bool p13)
        {
            PRO_oVerse = p0;
            PRO_sName = sName;
            // The engine is passed to the channel as its last argument; NmCB and
            // ose_finish_open_callback cast their context back to OmneStreamEngine.
            PRO_oChannel = new OmneChannel(sName, sCnnctPt, sProxy, new NmCB(), null, new ose_finish_open_callback(), null, null, null, bQueued, bSecure, null, sCertName, sEnvironmentKey, iFlowControl, iEncoding, lMemThreshold, p0, this);
        }
        /// <summary>
        /// Leaves the channel null, so isOpen is false and getConnectionStatus reports CLOSED.
        /// </summary>
        public OmneStreamEngine()
        {
        }
    }
}
