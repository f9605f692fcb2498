/*
 * Keeps a process's named devices in one table and routes every operation on them by name. The
 * devices are TCP clients that read and write message streams, queues drained in order by one
 * thread, and repeating timers. Each operation looks the device up and checks its kind, throwing
 * OMException with OM_DV_NOT_FOUND or OM_DV_BAD_TYPE on a mismatch. Callbacks are fetched by name
 * from a callback encapsulate and given this verse as controller; an exception a device callback
 * throws is logged, not passed back. The verse also holds named encapsulates, a store of named
 * objects and a broadcast list of client names.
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

namespace com.prideren.omne.om
{
    internal class OMNEVerse : OMPrimal
    {
        private readonly System.Collections.Hashtable PRI_oObjects = new System.Collections.Hashtable();
        /// <summary>
        /// Hands out the live table, not a copy, so changes made through it are seen by
        /// OMfetchObject.
        /// </summary>
        public System.Collections.IDictionary OMgetObjectStore() { return PRI_oObjects; }
        private readonly System.Collections.ArrayList PRI_oBroadcastDvs = new System.Collections.ArrayList();
        /// <summary>
        /// The live list of names that OMsendBroadcastMessage sends to.
        /// </summary>
        public System.Collections.IList OMgetBroadcastDvList() { return PRI_oBroadcastDvs; }
        /// <summary>
        /// A null name gives null instead of Hashtable's exception; an unknown name also gives
        /// null.
        /// </summary>
        public object OMfetchObject(string sName) { return sName == null ? null : PRI_oObjects[sName]; }
        /// <summary>
        /// Ignores the state, timeout and strictness and returns the current info at once, or null
        /// for an unknown device.
        /// </summary>
        public OMDeviceInfo OMgetDeviceInState(string sDevice, int iState, int iTimeoutSecs, bool bStrict) { return OMgetDeviceInfo(sDevice); }
        public void OMstoreObject(string sName, object oObject) { PRI_oObjects[sName] = oObject; }
        /// <summary>
        /// Only the transport name (p0), the physical address, the encapsulate name (p5), the
        /// callback names (sCallback, p7, p8, p10) and the context reach addClient. The client is
        /// added closed and needs OMopenClient to connect.
        /// </summary>
        public void OMaddClient(string p0, string sDevice, string sProxyAddr, string p3, string p4, string p5, string sCallback, string p7, string p8, string p9, string p10, string sEnvKey, long BLINK, object p13, int iEncoding)
        {
            addClient(p0, sDevice, p5, sCallback, p7, p8, p10, p13);
        }
        /// <summary>
        /// Registers a queue that has no running thread and is disabled until OMenableQueue; a name
        /// already used by any device raises OM_EXISTS.
        /// </summary>
        public void OMaddQueue(string sQueue, string p1, string p2, string p3, string p4, string p5, object p6)
        {
            lock (PRI_oDevices)
            {
                if (PRI_oDevices.ContainsKey(sQueue)) throw OMErrors.OMcreate(OMErrors.OM_EXISTS, this, "OMaddQueue");
                OMQueueDeviceInfo oInfo = new OMQueueDeviceInfo(sQueue, null, (OMStreamCallback)createCallback(p2, p3), null, null, p6);
                oInfo.OMsetDevice(new OMQueueDevice());
                // The queue is what calls the callback: its thread passes each message to it.
                PRI_oDevices[sQueue] = new Queue(sQueue, (OMStreamCallback)createCallback(p2, p3), p6, oInfo);
            }
        }
        public void OMaddSslClient(string p0, string sDevice, string sProxyAddr, object p3, string sCertFile, string sCertName, string p6, string p7, string sCallback, string p9, string p10, object p11, string p12, string sEnvKey, long BLINK, OmneChannel p15, int iEncoding)
        {
            // The stand-in transport has no TLS layer: a secure client is refused.
            throw OMErrors.OMcreate(OMErrors.OM_NOT_PERMITTED, this, "OMaddSslClient");
        }
        /// <summary>
        /// The timer is added stopped; OMenableTimer starts it ticking every lFreq milliseconds, at
        /// least 1. The callback named USER_TIMER_CB is taken from encapsulate p3.
        /// </summary>
        public void OMaddTimer(string sTimer, string p1, long lFreq, string p3, string USER_TIMER_CB, string p5, string p6, object p7)
        {
            lock (PRI_oDevices)
            {
                if (PRI_oDevices.ContainsKey(sTimer)) throw OMErrors.OMcreate(OMErrors.OM_EXISTS, this, "OMaddTimer");
                PRI_oDevices[sTimer] = new Timer(sTimer, (OMTimerCallback)createCallback(p3, USER_TIMER_CB), lFreq, p7);
            }
        }
        /// <summary>
        /// Adds even while the queue is disabled or has no thread; messages wait until a running,
        /// enabled queue thread takes them.
        /// </summary>
        public void OMaddToQueue(string sQueue, OMMessage oMsg)
        {
            ((Queue)getDevice(sQueue, typeof(Queue))).add(oMsg);
        }
        /// <summary>
        /// Runs the start-close callback before closing, unlike OMremoveClient and OMshutdown; the
        /// client stays registered and can be opened again.
        /// </summary>
        public void OMcloseClient(string sCurTransport)
        {
            ((Client)getDevice(sCurTransport, typeof(Client))).close(true);
        }
        /// <summary>
        /// Stops the queue thread but keeps the waiting messages and the registration;
        /// OMenableQueue starts a new thread that delivers them.
        /// </summary>
        public void OMcloseQueue(string sQueue)
        {
            ((Queue)getDevice(sQueue, typeof(Queue))).stop();
        }
        /// <summary>
        /// Only stops the ticking, as OMdisableTimer does; the timer stays registered.
        /// </summary>
        public void OMcloseTimer(string sHeartBeatTimer)
        {
            ((Timer)getDevice(sHeartBeatTimer, typeof(Timer))).enable(false);
        }
        public void OMdeleteEvent(UserEvent oEvent)
        {
            if (oEvent != null) oEvent.cancel();
        }
        public void OMdisableExt(object p0)
        {
        }
        /// <summary>
        /// Pauses delivery: the reader thread holds the next message it reads and polls every 10 ms
        /// until input is enabled again. If the connection changes meanwhile, that message is
        /// delivered anyway.
        /// </summary>
        public void OMdisableInput(string sCurTransport)
        {
            ((Client)getDevice(sCurTransport, typeof(Client))).PRO_bInput = false;
        }
        /// <summary>
        /// Later sends throw OM_NOT_READY; the connection stays open and input continues.
        /// </summary>
        public void OMdisableOutput(string sCurTransport)
        {
            ((Client)getDevice(sCurTransport, typeof(Client))).PRO_bOutput = false;
        }
        /// <summary>
        /// The queue thread stops taking messages and checks again at least every 200 ms until the
        /// queue is enabled; added messages keep collecting.
        /// </summary>
        public void OMdisableQueue(string sQueue)
        {
            ((Queue)getDevice(sQueue, typeof(Queue))).PRO_bEnabled = false;
        }
        public void OMdisableTimer(string sTimer)
        {
            ((Timer)getDevice(sTimer, typeof(Timer))).enable(false);
        }
        /// <summary>
        /// Discards the waiting messages; a message already being handed to the callback is still
        /// handled.
        /// </summary>
        public void OMdropQueue(string sQueue)
        {
            ((Queue)getDevice(sQueue, typeof(Queue))).drop();
        }
        public void OMenableConnector(string sDeviceName)
        {
        }
        /// <summary>
        /// Only an open client (state 5) can resume input; otherwise OM_NOT_READY is raised.
        /// </summary>
        public void OMenableInput(string sDeviceName)
        {
            Client oClient = (Client)getDevice(sDeviceName, typeof(Client));
            if (oClient.PRO_oInfo.OMgetState() != 5) throw OMErrors.OMcreate(OMErrors.OM_NOT_READY, this, "OMenableInput");
            oClient.PRO_bInput = true;
        }
        public void OMenableLogging()
        {
        }
        public void OMenableOutput(string sTransport)
        {
            Client oClient = (Client)getDevice(sTransport, typeof(Client));
            if (oClient.PRO_oInfo.OMgetState() != 5) throw OMErrors.OMcreate(OMErrors.OM_NOT_READY, this, "OMenableOutput");
            oClient.PRO_bOutput = true;
        }
        public void OMenableOutputRecovery(object p0)
        {
        }
        /// <summary>
        /// Enabling also starts the queue thread when there is none, so this is how a new or
        /// stopped queue begins delivering.
        /// </summary>
        public void OMenableQueue(string sQueue)
        {
            Queue oQueue = (Queue)getDevice(sQueue, typeof(Queue));
            // Enabled before start, so the new thread can deliver at once instead of waiting up to
            // 200 ms for its next check.
            oQueue.PRO_bEnabled = true;
            oQueue.start();
        }
        public void OMenableTimer(string sTimer)
        {
            ((Timer)getDevice(sTimer, typeof(Timer))).enable(true);
        }
        /// <summary>
        /// Encapsulates by name, created on demand by OMgetEncRef and dropped by OMremoveEnc; each
        /// of those methods and OMgetEnc locks this dictionary.
        /// </summary>
        private readonly Dictionary<string, OMEnc> PRI_oEncs = new Dictionary<string, OMEnc>();

        /// <summary>
        /// The encapsulate of that name, made on first use: a page encapsulate when the name
        /// starts with "pages", else a callback one.
        /// </summary>
        public OMEnc OMgetEncRef(string sEncName)
        {
            // A null name is refused here as an illegal argument, while OMgetEnc reports it as not
            // found.
            if (sEncName == null) throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMgetEncRef");
            lock (PRI_oEncs)
            {
                OMEnc oEnc;
                if (!PRI_oEncs.TryGetValue(sEncName, out oEnc))
                {
                    // For example, "pages_encyclopaedia" gives an OMPageEnc and
                    // "callbacks_encyclopaedia" gives a callback-type OMEnc; the prefix test is
                    // case-sensitive.
                    oEnc = sEncName.StartsWith("pages") ? new OMPageEnc(sEncName) : new OMEnc(sEncName, OMEnc.CALLBACK_TYPE);
                    PRI_oEncs.Add(sEncName, oEnc);
                }
                return oEnc;
            }
        }

        /// <summary>
        /// An existing encapsulate; OM_MAP_NOT_FOUND when there is none of that name.
        /// </summary>
        public OMEnc OMgetEnc(string sEncName)
        {
            lock (PRI_oEncs)
            {
                OMEnc oEnc;
                if (sEncName == null || !PRI_oEncs.TryGetValue(sEncName, out oEnc))
                    throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMgetEnc");
                return oEnc;
            }
        }

        public void OMremoveEnc(string sEncName)
        {
            lock (PRI_oEncs)
            {
                // Remove returns false for an unknown name, which is reported the same way as a
                // failed lookup.
                if (sEncName == null || !PRI_oEncs.Remove(sEncName))
                    throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMremoveEnc");
            }
        }

        /// <summary>
        /// Same as OMgetEnc: the encapsulate is not checked to be of callback type.
        /// </summary>
        public OMEnc OMgetCallbackEnc(string sEnc)
        {
            return OMgetEnc(sEnc);
        }
        public OMDeviceInfo OMgetDeviceInfo(string sDevice)
        {
            Device oDev;
            lock (PRI_oDevices)
            {
                // Gives null for a null or unknown name instead of throwing as getDevice does.
                return sDevice != null && PRI_oDevices.TryGetValue(sDevice, out oDev) ? oDev.PRO_oInfo : null;
            }
        }
        public IList OMgetDeviceList()
        {
            // A snapshot of the names, so the caller can iterate while devices are added or
            // removed.
            lock (PRI_oDevices) return new ArrayList(PRI_oDevices.Keys);
        }
        public OMPageEnc OMgetPageEnc(string sEnc)
        {
            // Null when the encapsulate exists but is not a page encapsulate; OM_MAP_NOT_FOUND
            // when none of that name exists.
            return OMgetEnc(sEnc) as OMPageEnc;
        }
        public OMEnc OMgetPageEncRef(string sEnc)
        {
            return OMgetEncRef(sEnc);
        }
        /// <summary>
        /// Defaults to the machine name, a dash and the process id, for example "HOST-1234", until
        /// OMsetUniqueName replaces it.
        /// </summary>
        public string OMgetUniqueName()
        {
            return PRI_sUniqueName;
        }
        /// <summary>
        /// bAsync is not used: every event goes to UserEvent.schedule with its context and delay.
        /// </summary>
        public void OMinsertEvent(UserEvent oEvent, object oContext, bool bAsync, long lDelay)
        {
            if (oEvent == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, this, "OMinsertEvent");
            oEvent.schedule(oContext, lDelay);
        }
        public void OMinsertIntoBroadcastList(object p0)
        {
            // A name is added only once, so a device gets each broadcast once.
            lock (PRI_oBroadcastDvs) if (!PRI_oBroadcastDvs.Contains(p0)) PRI_oBroadcastDvs.Add(p0);
        }
        /// <summary>
        /// Connects on the caller's thread and waits up to 5 seconds. An open client raises
        /// OM_EXISTS, and a failed connect raises OM_OPEN_FAILED with the transport in the place
        /// text.
        /// </summary>
        public void OMopenClient(string sTransport)
        {
            Client oClient = (Client)getDevice(sTransport, typeof(Client));
            if (oClient.PRO_oInfo.OMgetState() == 5) throw OMErrors.OMcreate(OMErrors.OM_EXISTS, this, "OMopenClient");
            if (!oClient.connect()) throw OMErrors.OMcreate(OMErrors.OM_OPEN_FAILED, this, "OMopenClient " + sTransport);
        }
        /// <summary>
        /// Only marks the queue open (5); delivery still waits for OMenableQueue.
        /// </summary>
        public void OMopenQueue(string sQueue)
        {
            getDevice(sQueue, typeof(Queue)).PRO_oInfo.PRO_iState = 5;
        }
        public void OMopenSslClient(string sTransport)
        {
            throw OMErrors.OMcreate(OMErrors.OM_NOT_PERMITTED, this, "OMopenSslClient");
        }
        /// <summary>
        /// Only marks the timer open; ticking starts with OMenableTimer.
        /// </summary>
        public void OMopenTimer(string sTimer)
        {
            getDevice(sTimer, typeof(Timer)).PRO_oInfo.PRO_iState = 5;
        }
        /// <summary>
        /// Starts periodic reconnecting, but only when the recovery flag is set on the client's
        /// info; without it a broken client stays closed.
        /// </summary>
        public void OMpostNotify(string sTransport)
        {
            Client oClient = (Client)getDevice(sTransport, typeof(Client));
            if (oClient.PRO_oInfo.PRO_bRecover) oClient.recover();
        }
        public void OMputEncRef(OMEnc p0)
        {
        }
        public void OMqueueMessage(string sDeviceName, object oDestroyMsg)
        {
            // A destroy request closes the device; any other message is handed to its callback as
            // if it had been read.
            OMNM oNm = new OMNM((OMMessage)oDestroyMsg);
            // Looked up with no type check, so a queue or timer name is accepted: for those, a
            // destroy request does nothing and any other message is dropped.
            Device oDev = getDevice(sDeviceName, null);
            // Matches the marker that OMMisc.OMcreateDestroyRequest writes as the first string of
            // field 0.
            if ("destroy" == oNm.OMgetDataString(0, 0))
            {
                Client oClient = oDev as Client;
                // Closed without running the start-close callback.
                if (oClient != null) oClient.close(false);
                return;
            }
            if (oDev is Client) ((Client)oDev).deliver((OMMessage)oDestroyMsg);
        }
        /// <summary>
        /// Closes without the start-close callback, then removes the name so it can be added again.
        /// </summary>
        public void OMremoveClient(string p0)
        {
            Client oClient = (Client)getDevice(p0, typeof(Client));
            oClient.close(false);
            lock (PRI_oDevices) PRI_oDevices.Remove(p0);
        }
        public void OMremoveFromBroadcastList(object p0)
        {
            lock (PRI_oBroadcastDvs) PRI_oBroadcastDvs.Remove(p0);
        }
        public void OMremoveObject(string p0)
        {
            lock (PRI_oObjects) PRI_oObjects.Remove(p0);
        }
        /// <summary>
        /// The queue thread is stopped before removal; the messages still waiting are dropped along
        /// with the queue.
        /// </summary>
        public void OMremoveQueue(string sQueue)
        {
            ((Queue)getDevice(sQueue, typeof(Queue))).stop();
            lock (PRI_oDevices) PRI_oDevices.Remove(sQueue);
        }
        public void OMremoveTimer(string sHeartBeatTimer)
        {
            ((Timer)getDevice(sHeartBeatTimer, typeof(Timer))).enable(false);
            lock (PRI_oDevices) PRI_oDevices.Remove(sHeartBeatTimer);
        }
        /// <summary>
        /// Sends over a copy of the list, so names can be removed meanwhile. A name that is
        /// unknown, not a client or not ready raises OMException and is skipped without stopping
        /// the rest, while any other exception still propagates.
        /// </summary>
        public void OMsendBroadcastMessage(OMMessage oMsg)
        {
            foreach (object oName in new ArrayList(PRI_oBroadcastDvs))
            {
                try { OMsendMessage((string)oName, oMsg); } catch (OMException) { }
            }
        }
        /// <summary>
        /// Throws OM_NOT_READY when the client has no connection or output is disabled; otherwise
        /// it writes on the caller's thread.
        /// </summary>
        public void OMsendMessage(string sCurTransport, OMMessage oMsg)
        {
            Client oClient = (Client)getDevice(sCurTransport, typeof(Client));
            oClient.send(oMsg);
        }
        /// <summary>
        /// A running timer takes the new period at once; values below 1 become 1.
        /// </summary>
        public void OMsetTimerFreq(string sTimer, long lFreq)
        {
            ((Timer)getDevice(sTimer, typeof(Timer))).setFreq(lFreq);
        }
        public void OMsetUniqueName(string sName)
        {
            PRI_sUniqueName = sName;
        }
        /// <summary>
        /// Shuts down a snapshot of the devices, ignoring failures, then empties the table. Clients
        /// close without the start-close callback, queues stop, and timers stop ticking.
        /// Encapsulates and stored objects are kept.
        /// </summary>
        public void OMshutdown()
        {
            foreach (Device oDev in new List<Device>(PRI_oDevices.Values))
            {
                try { oDev.shutdown(); } catch (System.Exception) { }
            }
            lock (PRI_oDevices) PRI_oDevices.Clear();
        }
        /// <summary>
        /// All devices by name; lookups, adds and removes lock this dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Device> PRI_oDevices = new Dictionary<string, Device>();
        private string PRI_sUniqueName = System.Environment.MachineName + "-" + Process.GetCurrentProcess().Id;

        /// <summary>
        /// Finds a device by name and, when oType is given, checks that it is of that kind. For
        /// example, a timer name passed to OMsendMessage fails with OM_DV_BAD_TYPE and an unknown
        /// name with OM_DV_NOT_FOUND, each with the name as the place text.
        /// </summary>
        private Device getDevice(string sName, Type oType)
        {
            Device oDev;
            lock (PRI_oDevices)
            {
                if (sName == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, this, "getDevice");
                if (!PRI_oDevices.TryGetValue(sName, out oDev)) throw OMErrors.OMcreate(OMErrors.OM_DV_NOT_FOUND, this, sName);
            }
            if (oType != null && !oType.IsInstanceOfType(oDev)) throw OMErrors.OMcreate(OMErrors.OM_DV_BAD_TYPE, this, sName);
            return oDev;
        }

        /// <summary>
        /// A null callback name gives no callback without touching the encapsulate. An unknown
        /// encapsulate raises OM_MAP_NOT_FOUND, and a named object that is not an OMStdCB fails the
        /// cast with InvalidCastException.
        /// </summary>
        private OMStdCB createCallback(string sEnc, string sCallback)
        {
            if (sCallback == null) return null;
            OMStdCB oCb = (OMStdCB)OMgetCallbackEnc(sEnc).OMgetObject(sCallback);
            oCb.OMsetController(this);
            return oCb;
        }

        /// <summary>
        /// Checks the names, resolves the address and builds every callback before the client is
        /// stored, so a failure at any step leaves no client registered.
        /// </summary>
        private void addClient(string sTransport, string sPhysical, string sEnc, string sCallback, string sFinishOpen, string sStartClose, string sSalvager, object oContext)
        {
            if (sTransport == null || sPhysical == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, this, "OMaddClient");
            OMAddress oAddr = OMResolver.OMresolveAddrType(sPhysical);
            // Only address types 2 and 3 are accepted; any other raises OM_ILLEGALARG with the
            // address in the place text.
            if (oAddr.OMgetType() != 2 && oAddr.OMgetType() != 3) throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMaddClient " + sPhysical);
            lock (PRI_oDevices)
            {
                if (PRI_oDevices.ContainsKey(sTransport)) throw OMErrors.OMcreate(OMErrors.OM_EXISTS, this, "OMaddClient");
                Client oClient = new Client(sTransport, oAddr, oContext);
                oClient.PRO_oCallback = (OMStreamCallback)createCallback(sEnc, sCallback);
                oClient.PRO_oFinishOpen = (OMOpenCloseCallback)createCallback(sEnc, sFinishOpen);
                oClient.PRO_oStartClose = (OMOpenCloseCallback)createCallback(sEnc, sStartClose);
                oClient.PRO_oSalvager = (OMOpenCloseCallback)createCallback(sEnc, sSalvager);
                PRI_oDevices[sTransport] = oClient;
            }
        }

        /// <summary>
        /// A named device of the verse with its info (state 2 closed, 5 open).
        /// </summary>
        private class Device
        {
            protected internal OMDeviceInfo PRO_oInfo;
            protected internal string PRO_sName;
            protected internal object PRO_oContext;
            public virtual void shutdown() { }
        }

        /// <summary>
        /// A TCP client to host:port; a reader thread hands each record read to the stream
        /// callback, a broken connection goes to the salvager and, with the recovery flag,
        /// reconnects every recover-frequency milliseconds.
        /// </summary>
        private class Client : Device
        {
            protected internal OMAddress PRO_oAddr;
            protected internal OMStreamCallback PRO_oCallback;
            protected internal OMOpenCloseCallback PRO_oFinishOpen;
            protected internal OMOpenCloseCallback PRO_oStartClose;
            protected internal OMOpenCloseCallback PRO_oSalvager;
            /// <summary>
            /// Volatile because the reader thread polls them while other threads change them.
            /// </summary>
            protected internal volatile bool PRO_bInput;
            protected internal volatile bool PRO_bOutput;
            /// <summary>
            /// The current connection, null when closed; a reader thread compares its own stream
            /// against it to tell whether it still owns the live connection.
            /// </summary>
            private OMStream PRI_oStream;
            /// <summary>
            /// Set by close so that the reader, seeing its stream end, leaves the closed state and
            /// the salvager alone.
            /// </summary>
            private volatile bool PRI_bClosing;
            /// <summary>
            /// The reconnect timer while recovery runs; every call that creates or disposes it
            /// holds the lock on this client.
            /// </summary>
            private System.Threading.Timer PRI_oRecovery;

            public Client(string sName, OMAddress oAddr, object oContext)
            {
                PRO_sName = sName;
                PRO_oAddr = oAddr;
                PRO_oContext = oContext;
                // A client always carries an OMIODeviceInfo, which connect and recover cast to.
                OMIODeviceInfo oInfo = new OMIODeviceInfo();
                oInfo.PRO_sDeviceName = sName;
                oInfo.PRO_iType = OMDevice.IODEVICE;
                PRO_oInfo = oInfo;
            }

            /// <summary>
            /// Waits at most 5000 ms for a TCP connection. On timeout or any error it closes the
            /// socket and returns false with the state unchanged. On success it publishes the
            /// stream as open, runs finish-open, then starts a reader thread for that stream.
            /// </summary>
            public bool connect()
            {
                System.Net.Sockets.TcpClient oTcp = new System.Net.Sockets.TcpClient();
                try
                {
                    IAsyncResult oAr = oTcp.BeginConnect(PRO_oAddr.OMgetHost(), (int)PRO_oAddr.OMgetPort(), null, null);
                    if (!oAr.AsyncWaitHandle.WaitOne(5000)) { oTcp.Close(); return false; }
                    oTcp.EndConnect(oAr);
                    oTcp.NoDelay = true;
                }
                catch (System.Exception)
                {
                    oTcp.Close();
                    return false;
                }
                OMStream oStream = new OMStream(oTcp);
                lock (this)
                {
                    PRI_oStream = oStream;
                    PRI_bClosing = false;
                    // A successful connect ends any recovery request, so the recovery timer stops
                    // at its next tick.
                    PRO_oInfo.PRO_bRecover = false;
                    ((OMIODeviceInfo)PRO_oInfo).PRO_oStream = oStream;
                    PRO_oInfo.PRO_iState = 5;
                    PRO_bInput = true;
                    PRO_bOutput = true;
                }
                // Finish-open runs on the connecting thread before the reader starts, so it can
                // send before any input is delivered.
                if (PRO_oFinishOpen != null)
                {
                    try { PRO_oFinishOpen.OMcall(PRO_sName, PRO_oContext); }
                    catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " finish open : " + oE); }
                }
                // The reader is bound to this stream object, so a reader left from an earlier
                // connection can tell that it has been replaced.
                Thread oReader = new Thread(() => read(oStream));
                oReader.Name = PRO_sName + ":input";
                // A background thread, so an open client does not keep the process alive.
                oReader.IsBackground = true;
                oReader.Start();
                return true;
            }

            /// <summary>
            /// Delivers records until the stream returns null. Then, only if this stream is still
            /// current and no close is under way, it marks the client closed, closes the stream and
            /// calls the salvager.
            /// </summary>
            private void read(OMStream oStream)
            {
                OMMessage oMsg;
                while ((oMsg = oStream.OMgetMessage()) != null)
                {
                    while (!PRO_bInput && PRI_oStream == oStream) Thread.Sleep(10);
                    deliver(oMsg);
                }
                lock (this)
                {
                    // A replaced stream or a close in progress means another path owns the
                    // teardown; returning avoids closing the new connection or calling the
                    // salvager for a deliberate close.
                    if (PRI_oStream != oStream || PRI_bClosing) return;
                    PRI_oStream = null;
                    PRO_oInfo.PRO_iState = 2;
                }
                oStream.OMcloseInputStream();
                if (PRO_oSalvager != null)
                {
                    try { PRO_oSalvager.OMcall(PRO_sName, PRO_oContext); }
                    catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " salvager : " + oE); }
                }
            }

            /// <summary>
            /// Runs the callback on the calling thread; its exceptions are logged with the device
            /// name and dropped, so one bad message does not end the reader.
            /// </summary>
            public void deliver(OMMessage oMsg)
            {
                try { if (PRO_oCallback != null) PRO_oCallback.OMcall(PRO_sName, oMsg, PRO_oContext); }
                catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " : " + oE); }
            }

            /// <summary>
            /// The stream is read once into a local, so a concurrent close cannot clear it between
            /// the check and the write.
            /// </summary>
            public void send(OMMessage oMsg)
            {
                OMStream oStream = PRI_oStream;
                if (oStream == null || !PRO_bOutput) throw OMErrors.OMcreate(OMErrors.OM_NOT_READY, this, "send " + PRO_sName);
                oStream.OMwriteMessage(oMsg);
            }

            /// <summary>
            /// Starts at most one reconnect timer, which first fires after the recover frequency
            /// and then repeats at it. With the default 2000 this means an attempt every 2 s. Each
            /// tick stops the timer if recovery was cancelled or the client is already open;
            /// otherwise it tries to connect and stops once that succeeds.
            /// </summary>
            public void recover()
            {
                lock (this)
                {
                    if (PRI_oRecovery != null) return;
                    long lFreq = Math.Max(10, ((OMIODeviceInfo)PRO_oInfo).PRO_lRecoverFreq);
                    PRI_oRecovery = new System.Threading.Timer(o =>
                    {
                        lock (this)
                        {
                            if (!PRO_oInfo.PRO_bRecover || PRO_oInfo.PRO_iState == 5) { stopRecovery(); return; }
                        }
                        // connect runs outside the lock, since it can block for up to 5 s.
                        if (connect()) lock (this) stopRecovery();
                    }, null, lFreq, lFreq);
                }
            }

            private void stopRecovery()
            {
                if (PRI_oRecovery != null) { PRI_oRecovery.Dispose(); PRI_oRecovery = null; }
            }

            /// <summary>
            /// With bStartClose the start-close callback runs first (it may still send); the
            /// connection is then closed and recovery stopped.
            /// </summary>
            public void close(bool bStartClose)
            {
                OMStream oStream;
                lock (this)
                {
                    // Marking the client as closing first keeps the reader from treating the
                    // coming end of input as a broken connection.
                    PRI_bClosing = true;
                    PRO_oInfo.PRO_bRecover = false;
                    stopRecovery();
                    oStream = PRI_oStream;
                }
                if (bStartClose && oStream != null && PRO_oStartClose != null)
                {
                    // State 7 (closing) is shown while start-close runs.
                    PRO_oInfo.PRO_iState = 7;
                    try { PRO_oStartClose.OMcall(PRO_sName, PRO_oContext); }
                    catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " start close : " + oE); }
                }
                lock (this)
                {
                    // Read again, because a reconnect may have changed the stream while
                    // start-close ran.
                    oStream = PRI_oStream;
                    PRI_oStream = null;
                    PRO_oInfo.PRO_iState = 2;
                    PRO_bInput = false;
                    PRO_bOutput = false;
                }
                // Closing the stream outside the lock lets the reader finish its read; the reader
                // then returns at once, because the stream is no longer current.
                if (oStream != null) oStream.OMcloseInputStream();
            }

            public override void shutdown() { close(false); }
        }

        /// <summary>
        /// A queue: one thread hands the messages added to it, in order, to its callback.
        /// </summary>
        private class Queue : Device
        {
            private readonly OMStreamCallback PRI_oCallback;
            /// <summary>
            /// Guarded by its own monitor, which add and stop also pulse to wake the queue thread.
            /// </summary>
            private readonly Queue<OMMessage> PRI_oMsgs = new Queue<OMMessage>();
            private Thread PRI_oThread;
            /// <summary>
            /// Starts false, so a new queue holds its messages until OMenableQueue.
            /// </summary>
            protected internal volatile bool PRO_bEnabled;

            public Queue(string sName, OMStreamCallback oCallback, object oContext, OMDeviceInfo oInfo)
            {
                PRO_sName = sName;
                PRI_oCallback = oCallback;
                PRO_oContext = oContext;
                PRO_oInfo = oInfo;
            }

            public void add(OMMessage oMsg)
            {
                lock (PRI_oMsgs)
                {
                    PRI_oMsgs.Enqueue(oMsg);
                    Monitor.PulseAll(PRI_oMsgs);
                }
            }

            public void drop()
            {
                lock (PRI_oMsgs) PRI_oMsgs.Clear();
            }

            public void start()
            {
                lock (PRI_oMsgs)
                {
                    // One thread per queue: start does nothing while a thread is registered.
                    if (PRI_oThread != null) return;
                    PRI_oThread = new Thread(run);
                    PRI_oThread.Name = PRO_sName;
                    PRI_oThread.IsBackground = true;
                    PRI_oThread.Start();
                }
            }

            public void stop()
            {
                lock (PRI_oMsgs)
                {
                    // Clearing the thread reference tells the running thread to exit; it does so
                    // at its next check, after any callback in progress.
                    PRI_oThread = null;
                    PRO_oInfo.PRO_iState = 2;
                    Monitor.PulseAll(PRI_oMsgs);
                }
            }

            private void run()
            {
                Thread oMe = Thread.CurrentThread;
                while (true)
                {
                    OMMessage oMsg;
                    lock (PRI_oMsgs)
                    {
                        while (PRI_oThread == oMe && (PRI_oMsgs.Count == 0 || !PRO_bEnabled)) Monitor.Wait(PRI_oMsgs, 200);
                        // A cleared or replaced thread reference means stop ran, possibly followed
                        // by a new start, so this thread exits without taking another message.
                        if (PRI_oThread != oMe) return;
                        oMsg = PRI_oMsgs.Dequeue();
                    }
                    // The callback runs outside the lock, so add can go on while it works; its
                    // exceptions are logged and the loop continues.
                    try { PRI_oCallback.OMcall(PRO_sName, oMsg, PRO_oContext); }
                    catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " : " + oE); }
                }
            }

            public override void shutdown() { stop(); }
        }

        /// <summary>
        /// A timer calling its callback every lFreq milliseconds while enabled.
        /// </summary>
        private class Timer : Device
        {
            private readonly OMTimerCallback PRI_oCallback;
            private long PRI_lFreq;
            private System.Threading.Timer PRI_oTimer;

            public Timer(string sName, OMTimerCallback oCallback, long lFreq, object oContext)
            {
                PRO_sName = sName;
                PRI_oCallback = oCallback;
                // For example, 0 or -5 becomes 1 ms.
                PRI_lFreq = Math.Max(1, lFreq);
                PRO_oContext = oContext;
                // A timer's info is a plain OMDeviceInfo, left in state 2 until OMopenTimer.
                PRO_oInfo = new OMDeviceInfo();
                PRO_oInfo.PRO_sDeviceName = sName;
            }

            public void enable(bool bOn)
            {
                lock (this)
                {
                    // Any running timer is disposed first, so enabling twice restarts the period
                    // instead of ticking twice.
                    if (PRI_oTimer != null) { PRI_oTimer.Dispose(); PRI_oTimer = null; }
                    if (bOn) PRI_oTimer = new System.Threading.Timer(tick, null, PRI_lFreq, PRI_lFreq);
                }
            }

            private void tick(object o)
            {
                // Ticks run on thread-pool threads, so a callback slower than the period can
                // overlap the next tick.
                try { PRI_oCallback.OMcall(PRO_sName, PRO_oContext); }
                catch (System.Exception oE) { OMMisc.OMlog(PRO_sName + " : " + oE); }
            }

            public void setFreq(long lFreq)
            {
                lock (this)
                {
                    PRI_lFreq = Math.Max(1, lFreq);
                    // A running timer takes the new period at once, with its next tick one full
                    // period away.
                    if (PRI_oTimer != null) PRI_oTimer.Change(PRI_lFreq, PRI_lFreq);
                }
            }

            public override void shutdown() { enable(false); }
        }

        /// <summary>
        /// All arguments are ignored; both constructors only set up the encapsulates.
        /// </summary>
        public OMNEVerse(object sAdminName, object sDmnSrvrAddr, object sLocBrokAddr, object sLoggerAddr, object sDomainName, object sLogType, object sLogFile, object sLogDir, object sAdmCnnctPt, object p9, object sCertName, object p11, bool p12, object bAdmOpenCnnctrs, bool bAdmAccept, object bAdmSecure, bool p16)
        {
            initEncs();
        }
        public OMNEVerse()
        {
            initEncs();
        }

        /// <summary>
        /// The page and callback encyclopaedias channels register their packages with.
        /// </summary>
        private void initEncs()
        {
            // Created up front, so OMgetEnc and createCallback can find both encapsulates by name.
            OMgetEncRef("pages_encyclopaedia");
            // Stream callbacks keep per-message state, so each device gets its own instance.
            OMgetEncRef("callbacks_encyclopaedia").OMclearCacheable();
        }
    }
}
