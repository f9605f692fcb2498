using System;
using System.Text;
using System.Collections;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.omnechannel
{
    /// <summary> A named communication channel that runs over an ordered list of
    /// transports. It provides recovery, heartbeats, user timers and events,
    /// optional inbound queueing, open/close message sequences and metrics.
    /// </summary>
    ///<remarks> This class is thread-safe.</remarks>

    internal class OmneChannel : OMPrimal
    {

        /// <summary> This constant may assigned as the return value from a call to the
        /// <code>getStatus</code> method.
        /// </summary>

        public const int OPEN = 1;

        /// <summary> This constant may assigned as the return value from a call to the
        /// <code>getStatus</code> method.
        /// </summary>

        public const int CLOSED = 2;

        /// <summary> This constant may assigned as the return value from a call to the
        /// <code>getStatus</code> method.
        /// </summary>

        public const int IN_RECOVERY = 3;

        /// <summary> This constant may be passed as a flow-control method in the
        /// constructor.
        /// </summary>

        public const int THROTTLED_FLOW_CONTROL = 1;


        /// <summary> This constant may be passed as a flow-control method in the
        /// constructor.
        /// </summary>

        public const int NO_FLOW_CONTROL = 2;


        /// <summary> This constants denotes that the corresponding water mark has not been set.</summary>

        public const int WATER_MARK_UNSET = -1;



        /// <summary> Library version: the version id string.</summary>

        public const System.String OMNECHANNEL_VERSION = "19.6.0.0";


        /// <summary> Heartbeat interval: the timer frequency is found by dividing the interval by this value.</summary>

        protected internal const int HEARTBEAT_INTERVAL_SEGMENTS = 2;

        /// <summary> A connection event.</summary>

        protected internal const int EV_ELSEWHERE = 0;


        /// <summary> A connection event.</summary>

        protected internal const int EV_IN_RECOVERY = 1;


        /// <summary> A connection event.</summary>

        protected internal const int EV_IN_START_CLOSE = 2;


        /// <summary> A connection event.</summary>

        protected internal const int EV_IN_FINISH_OPEN = 3;


        /// <summary> The controlling verse.</summary>

        protected internal OMNEVerse PRO_oVerse;

        /// <summary> This is the list of physical device entires.</summary>

        protected internal System.Collections.IList PRO_oPhysDvList;

        /// <summary> This is the callback to use when reading data during normal processing.
        /// </summary>

        protected internal OMStdNmCB PRO_oNmCB;

        /// <summary> This is the callback to use when finishing an open operation.
        /// </summary>

        protected internal OMStdOpenCloseCB PRO_oFnshOpnCB;

        /// <summary> This is the callback to use when starting a close operation.
        /// </summary>

        protected internal OMStdOpenCloseCB PRO_oStrtClsCB;

        /// <summary> This is the connection listener.</summary>

        protected internal OMConnectionListener PRO_oConnectionListener;

        /// <summary> This is the heartbeat listener.</summary>

        protected internal HeartbeatListener PRO_oHeartBeatListener;

        /// <summary> This is the user-supplied end of record callback.</summary>

        protected internal EndOfRecordCB PRO_oEndOfRcdCB;

        /// <summary> This is name of the recovery timer.</summary>

        protected internal System.String PRO_sRecoveryTimer;

        /// <summary> This is name of the channel.</summary>

        protected internal System.String PRO_sChannel;

        /// <summary> This is name of the queue used for delivering messages to the client.</summary>

        protected internal System.String PRO_sQueue;

        /// <summary> This is the name of the current transport device. This value may be
        /// <code>null</code> if the channel is not currently connected to the
        /// other process.
        /// </summary>

        protected internal System.String PRO_sCurTransport;

        /// <summary> This is the name of the current physical device. This value may be
        /// <code>null</code> if the channel is not currently connected
        /// to the other process.
        /// </summary>

        protected internal System.String PRO_sCurPhysDv;

        /// <summary> The name of the metrics log timer for the channel.</summary>

        protected internal System.String PRO_sMetricsTimer;


        /// <summary> The name of the heartbeat timer for the channel.</summary>

        protected internal System.String PRO_sHeartBeatTimer;


        /// <summary> Name of the input clone device if any - otherwise null.</summary>

        protected internal System.String PRO_sInputClone;


        /// <summary> Name of the output clone device if any - otherwise null.</summary>

        protected internal System.String PRO_sOutputClone;


        /// <summary> The heartbeat request string.</summary>

        protected internal System.String PRO_sHeartBeatRq;


        /// <summary> The remote TCP socket address (i.e. hostname:port) thru which a TCP
        /// proxy could access the peer process.
        /// </summary>

        protected internal System.String PRO_sProxyAddr;


        /// <summary> The certificate-file name if in secure mode, otherwise null.</summary>

        protected internal System.String PRO_sCertFile;


        /// <summary> The name to use for certificate acceptance if in secure mode,
        /// or <code>null</code> if not used.
        /// </summary>

        protected internal System.String PRO_sCertName;


        /// <summary> The optional user context. This value is returned by the method
        /// <code>getContext</code>.
        /// </summary>

        protected internal System.Object PRO_oContext;


        /// <summary> This is the index into the physical device list of the device
        /// being used for communication. The value of this data member has
        /// no meaning if the communication is not in an open state.
        /// </summary>

        protected internal int PRO_iCurDv;


        /// <summary> Identifies which callback is using the <code>OmneChannel</code> interface
        /// at the time a call is made; one of the connection events. This value
        /// is consulted when a method is called re-entrantly from withing a
        /// notification callback.
        /// </summary>

        protected internal int PRO_iWhere;


        /// <summary> A true/false toggle as to whether the recovery process is running
        /// for this channel.  True if recovery is running.
        /// </summary>

        protected internal bool PRO_bInRecovery;


        /// <summary> A true/false toggle as to whether the output is broadcast. True if
        /// broadcast is enabled.
        /// </summary>

        protected internal bool PRO_bBroadcast;


        /// <summary> A true/false toggle as to whether a queue is being used to buffer
        /// inbound messages. True if queueing is being used.
        /// </summary>

        protected internal bool PRO_bQueued;


        /// <summary> A true/false toggle to true when <code>clean</code> has been called.</summary>

        protected internal bool PRO_bCleaned;


        /// <summary> A true/false toggle as to whether the communication should be secured.</summary>

        protected internal bool PRO_bSecure;


        /// <summary> A true/false toggle as to whether heartbeat messages are being sent
        /// into the channel.
        /// </summary>

        protected internal bool PRO_bHeartBeat;


        /// <summary> A true/false toggle as to whether a heartbeat was sent since the last messaged was received.</summary>

        protected internal bool PRO_bHeartbeatSent;


        /// <summary> A true/false toggle set when a close is requested while the channel is in recovery.
        /// </summary>

        protected internal bool PRO_bExtinguish;


        /// <summary> This is the collection of bytes which are the open-sequence of the channel.
        /// </summary>

        protected internal OMByteBuffer PRO_oOpenBuffer;


        /// <summary> This is the collection of bytes which are the close-sequence of the channel.
        /// </summary>

        protected internal OMByteBuffer PRO_oCloseBuffer;


        /// <summary> This is the list of open-sequence messages.
        /// Each message is of type <code>OMMessage</code>.
        /// </summary>

        protected internal IList PRO_oOpenMsgList;


        /// <summary> This is the list of close-sequence messages.
        /// Each message is of type <code>OMMessage</code>.
        /// </summary>

        protected internal IList PRO_oCloseMsgList;


        /// <summary> This the map of user timers.
        /// Each entry contains a <code>TimerPair</code> object.
        /// </summary>

        protected internal System.Collections.IDictionary PRO_oTimerMap;


        /// <summary> This the map of user events. Each entry
        /// contains a <code>UserEvent</code> object.
        /// </summary>

        protected internal System.Collections.IDictionary PRO_oEventMap;


        /// <summary> This is the meters for the channel.</summary>

        protected internal OmneChannelMeters PRO_oMeters;


        /// <summary> This is the lifetime meters for the channel.</summary>

        protected internal OmneChannelMeters PRO_oLifeTimeMeters;


        /// <summary> A counting of the channel opens.</summary>

        protected internal long PRO_lChOpenCount;


        /// <summary> A counting of the channel closes.</summary>

        protected internal long PRO_lChCloseCount;


        /// <summary> A counting of the transport opens.</summary>

        protected internal long PRO_lTpOpenCount;


        /// <summary> A counting of the transport closes.</summary>

        protected internal long PRO_lTpCloseCount;


        /// <summary> A counting of the transport disconnects from the peer.</summary>

        protected internal long PRO_lTpBreakCount;


        /// <summary> The number of timers that have been added to the channel.</summary>

        protected internal long PRO_lTimersAdded;


        /// <summary> The number of timers that have been removed from the channel.</summary>

        protected internal long PRO_lTimersRemoved;


        /// <summary> The number of events that have been posted to the channel.</summary>

        protected internal long PRO_lEventsPosted;


        /// <summary> The number of events that have been cancelled in the channel.</summary>

        protected internal long PRO_lEventsCancelled;


        /// <summary> The interval of the heartbeat timer.</summary>

        protected internal long PRO_lHeartBeatInterval;


        /// <summary> The date of the last message received.</summary>

        protected internal System.DateTime PRO_oLastMsgRcpt;


        /// <summary> The date of the last message sent.</summary>

        protected internal System.DateTime PRO_oLastMsgSent;


        /// <summary> The time the channel object was created.</summary>

        protected internal System.DateTime PRO_oStartDate;


        /// <summary> The user encyclopedia in use if any, <code>null</code> if no user
        /// encyclopedia is in use.
        /// </summary>

        protected internal System.String PRO_sEnc;


        /// <summary> This is the observer added to each user event posted on the channel.</summary>

        protected internal UserEventObserver PRO_oEventObserver;


        /// <summary> The queue meters associated with this channel - set when the channel opened.</summary>

        protected internal OMQueueMeters PRO_oQueueMeters;


        /// <summary> If the channel is in recovery, the hold time between open attempts.</summary>

        protected internal long PRO_lRecoverFreq = 2000;


        /// <summary> This is the frequency used between initial open attempts before the channel goes to recovery mode.</summary>

        protected internal long PRO_lInitRecoverFreq = 100;


        /// <summary> The environment key of the channel.</summary>

        protected internal System.String PRO_sEnvKey = "system";


        /// <summary> High water mark in messages.</summary>

        protected internal long PRO_lHiMarkMsgs = WATER_MARK_UNSET;


        /// <summary> High water mark in bytes.</summary>

        protected internal long PRO_lHiMarkBytes = WATER_MARK_UNSET;


        /// <summary> Low water mark in messages.</summary>

        protected internal long PRO_lLoMarkMsgs = WATER_MARK_UNSET;


        /// <summary> Low water mark in bytes.</summary>

        protected internal long PRO_lLoMarkBytes = WATER_MARK_UNSET;


        /// <summary> The flow control type, one of NO_FLOW_CONTROL or THROTTLED_FLOW_CONTROL.</summary>

        protected internal int PRO_iFlowControl = NO_FLOW_CONTROL;


        private System.String DEF_CERT_NAME = "certhost.example";

        private System.String PACKAGE_PREFIX = "com.prideren.omne";

        private System.String HEARTBEAT = "are_you_there";

        private System.String METRICS_TIMER_CB = "omnechannel_metrics_timer_callback";

        private System.String USER_TIMER_CB = "omnechannel_user_timer_callback";

        private System.String HEARTBEAT_TIMER_CB = "omnechannel_heartbeat_timer_callback";

        private long METRICS_TIMER_FREQ = 60000;

        private long HEARTBEAT_INTERVAL = 10000;

        private long BLINK = 1;

        private int EV_OPEN = 1;

        private int EV_CLOSE = 2;


        /// <summary> A toggle value between yes/true and no/false indicating whether there may be more to process.
        /// </summary>

        protected internal bool PRO_bMore;


        /// <summary> A toggle value between yes/true and no/false indicating whether
        /// meters should be logged to the standard out.
        /// </summary>

        protected internal bool PRO_bTraceMeters;


        /// <summary> The local lock count.</summary>

        protected internal int PRO_iLock;


        /// <summary> Which thread has the lock.</summary>

        protected internal System.Threading.Thread PRO_oLockTh;


        /// <summary> Object guarding the local lock.</summary>

        protected internal System.Object PRO_oLockObj;


        /// <summary> Count of the times we've tried to open the transports during recovery.</summary>

        protected internal int PRO_iRecoverAttempts;


        /// <summary> Number of recovery attempts per batch that are traced.</summary>

        protected internal int PRO_iRecoverTrace;


        /// <summary> The size of the recovery attempt batches.</summary>

        protected internal int PRO_iRecoverTraceBatch;


        /// <summary> Trace request number.</summary>

        protected internal long PRO_lTraceRqNum;


        /// <summary> Toggle for whether the bytes water mark is exceeded.</summary>

        protected internal bool PRO_bHiMarkBytes;


        /// <summary> Toggle for whether the messages water mark is exceeded.</summary>

        protected internal bool PRO_bHiMarkMsgs;


        /// <summary> The encoding to use on the channel.</summary>

        protected internal int PRO_iEncoding;


        /// <summary> Toggle for whether queued data has been redirected to disk.</summary>

        protected internal bool PRO_bRedirect;


        /// <summary> Water mark as size of data in the queue buffer.</summary>

        protected internal long PRO_lMemThreshold;


        /// <summary> Size of data moved back from the disk store into the queue at a time.</summary>

        protected internal long PRO_lDiskThreshold;


        /// <summary> Record number if redirecting to disk store.</summary>

        protected internal long PRO_lRecNum;


        /// <summary> Number used to name the next disk store.</summary>

        protected internal long PRO_lDataQueueNum;


        /// <summary> The disk store for redirecting messages.</summary>

        protected internal OMMsgStore PRO_oMsgStore = null;


        /// <summary> The lock to use when putting or getting messages from the store.</summary>

        protected internal System.Object PRO_oMsgStoreLock;


        /// <summary> The polarization of this toggle is set by suspendInput() and resumeInput().
        /// </summary>

        protected internal bool PRO_bSuspended;


        /// <summary> Meters for the open-sequence messages.</summary>

        protected internal OmneChannelMeters PRO_oOpenMeters;


        /// <summary> Meters for the close-sequence messages.</summary>

        protected internal OmneChannelMeters PRO_oCloseMeters;


        /// <summary> A count of the number of times a time offset has been computed.</summary>

        protected internal int PRO_iTimeOffSets;


        /// <summary> The sum, in seconds, of all the time offsets computed.
        /// </summary>

        protected internal double PRO_dTotalOffSet;


        /// <summary> Get the meters of the current device.</summary>
        ///<returns> The device meters of the current transport.</returns>
        ///<exception cref="OMException">
        ///	if the channel is not open.
        ///</exception>

        public virtual OMDeviceMeters DeviceMeters
        {
            get
            {
                OmneChannel PRO_oTHIS;
                System.Threading.Monitor.Enter(PRO_oTHIS = this); try
                {
                    if (PRO_sCurTransport == null)
                    {
                        throw OMErrors.OMcreate(11, this, "getDeviceMeters");
                    }
                    else
                    {
                        OMDeviceInfo oDskInfo = PRO_oVerse.OMgetDeviceInState(PRO_sCurTransport, 8, 2, false);
                        return oDskInfo.OMgetDeviceMeters();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(PRO_oTHIS);
                }
            }
        }

        public virtual OMStreamMeters StreamMeters
        {
            get
            {
                OmneChannel PRO_oTHIS;
                System.Threading.Monitor.Enter(PRO_oTHIS = this); try
                {
                    if (PRO_sCurTransport == null)
                    {
                        throw OMErrors.OMcreate(11, this, "getStreamMeters");
                    }
                    else
                    {
                        OMIODeviceInfo oDskInfo = (OMIODeviceInfo)PRO_oVerse.OMgetDeviceInState(PRO_sCurTransport, 8, 2, false);
                        return oDskInfo.OMgetStreamMeters();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(PRO_oTHIS);
                }
            }
        }


        /// <summary> Call to get the size of the byte buffer pending output on the current device.
        /// </summary>
        ///<returns> The size of the buffer pending output.</returns>
        ///<exception cref="OMException">
        ///	if the channel is not open.
        ///</exception>

        public virtual int getPendingOutput()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "getPendingOutput");
                }
                else
                {
                    OMIODeviceInfo oDskInfo = (OMIODeviceInfo)PRO_oVerse.OMgetDeviceInState(PRO_sCurTransport, 8, 2, false);
                    return oDskInfo.OMgetIODevice().OMgetOutputBuffer().OMgetCurLen();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Call to get the size of the byte buffer pending input on the current device.
        /// </summary>
        ///<returns> The size of the buffer pending input.</returns>
        ///<exception cref="OMException">
        ///	if the channel is not open.
        ///</exception>

        public virtual int getPendingInput()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "getPendingInput");
                }
                else
                {
                    OMIODeviceInfo oDskInfo = (OMIODeviceInfo)PRO_oVerse.OMgetDeviceInState(PRO_sCurTransport, 8, 2, false);
                    return oDskInfo.OMgetIODevice().OMgetInputBuffer().OMgetCurLen();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }

        /// <summary> Suspends input on the channel by disabling input on the underlying
        /// transport.
        ///</summary>

        public virtual void suspendInput()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_bSuspended)
                {
                    throw OMErrors.OMcreate(8, this, "suspendInput");
                }
                else if (PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "suspendInput");
                }
                else
                {
                    disableInput();
                    PRO_bSuspended = true;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Re-enables input on the channel enabling input
        /// on the underlying transport again.
        ///</summary>

        public virtual void resumeInput()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_bSuspended)
                {
                    throw OMErrors.OMcreate(8, this, "resumeInput");
                }
                else if (PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "resumeInput");
                }
                else
                {
                    enableInput();
                    PRO_bSuspended = false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }

        /// <summary> Enables throttled flow control with the given queue threshold.
        ///</summary>
        ///<param name="lLim">The upper limit of the queue in bytes; must be positive.</param>
        ///<exception cref="OMException">
        ///	if the channel is not in a queued state.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the threshold is not positive.
        ///</exception>

        public virtual void enableThrottling(long lLim)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_bQueued)
                {
                    throw OMErrors.OMcreate(11, this, "enableThrottling");
                }
                else if (lLim <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "enableThrottling");
                }
                else
                {
                    PRO_iFlowControl = THROTTLED_FLOW_CONTROL;
                    PRO_lMemThreshold = lLim;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Disables a previously enabled flow control.</summary>
        ///<exception cref="OMException">
        ///	if flow control is not enabled on the channel.
        ///</exception>

        public virtual void disableThrottling()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_iFlowControl == NO_FLOW_CONTROL)
                {
                    throw OMErrors.OMcreate(8, this, "disableThrottling");
                }
                else
                {
                    PRO_iFlowControl = NO_FLOW_CONTROL;
                    PRO_lMemThreshold = 0;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets the CURRENT status of the channel. Note that due to the
        /// asynchronous nature of network applications, these values are
        /// essentially transient.
        ///</summary>
        ///<returns> This method will return one of the values OPEN, CLOSED or IN_RECOVERY.
        ///</returns>

        public virtual int getStatus()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_sCurTransport != null)
                {
                    return OPEN;
                }
                else if (PRO_bInRecovery)
                {
                    return IN_RECOVERY;
                }
                else
                {
                    return CLOSED;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets the current transport being used to service the channel.</summary>
        ///<returns> A string containing the transport's name, or <code>null</code>.</returns>

        public virtual string getCurTransport()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return (System.String)PRO_sCurTransport;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets a copy of the ordered list of transports.</summary>
        ///<returns> A list of transports such that each element is of type
        /// <code>String</code>.
        ///</returns>

        public virtual IList getDeviceList()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return new System.Collections.ArrayList(PRO_oPhysDvList);
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Sets the user-supplied end-of-record callback.</summary>
        ///<param name="oCb">An end of record callback.</param>

        public virtual void setEndOfRecordCB(EndOfRecordCB oCb)
        {
            PRO_oEndOfRcdCB = oCb;
        }


        /// <summary> Set-up or change the connection listener.
        ///</summary>
        ///<param name="oListener">An instance of the OMConnectionListener interface implementation.</param>

        public virtual void setConnectionListener(OMConnectionListener oListener)
        {
            PRO_oConnectionListener = oListener;
        }


        /// <summary> Sets the heartbeat listener.</summary>
        ///<param name="oListener">A listener.</param>

        public virtual void setHeartbeatListener(HeartbeatListener oListener)
        {
            PRO_oHeartBeatListener = oListener;
        }


        /// <summary> Sets the heartbeat request - a string distinct from all other
        /// messages used by the application process.
        ///</summary>
        ///<param name="sRq">A non-empty request.
        ///</param>
        ///<exception cref="OMException">
        ///	if a zero length ("") or <code>null</code> request.
        ///</exception>

        public void setHeartbeatRq(System.String sRq)
        {
            if (sRq == null || sRq.Length == 0)
            {
                throw OMErrors.OMcreate(11, this, "setHeartbeatRq");
            }
            else
            {
                PRO_sHeartBeatRq = sRq;
            }
        }


        /// <summary> Sets the amount of time between each channel open in recovery mode.
        /// </summary>
        ///<param name="lFreq">a positive recover frequency in milliseconds.</param>
        ///<exception cref="OMException">
        ///	if <code>lFreq</code> is non-positive.
        ///</exception>

        public virtual void setRecoverFreq(long lFreq)
        {
            if (lFreq <= 0)
            {
                throw OMErrors.OMcreate(6, this, "setRecoverFreq");
            }
            else
            {
                PRO_lRecoverFreq = lFreq;
            }
        }


        /// <summary> Sets the amount of time between initial recover attempts on all the
        /// channel's transports.
        /// </summary>
        ///<param name="lFreq">a positive recover frequency in milliseconds.</param>
        ///<exception cref="OMException">
        ///	if time <code>lFreq</code> is non-positive.
        ///</exception>

        public virtual void setInitRecoverFreq(long lFreq)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (lFreq <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "setInitRecoverFreq");
                }
                else
                {
                    for (int ii = 0; ii < PRO_oPhysDvList.Count; ii++)
                    {
                        System.String sTransport = getTransport(ii);
                        OMDeviceInfo oDvInfo = (OMDeviceInfo)PRO_oVerse.OMgetDeviceInState(sTransport, 8, 6, false);
                        if (oDvInfo != null)
                        {
                            ((OMIODeviceInfo)oDvInfo).OMsetRecoverFrequency(lFreq);
                        }
                    }
                    PRO_lInitRecoverFreq = lFreq;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Creates the channel; on failure the partially created channel is cleaned and the exception rethrown.</summary>

        protected internal OmneChannel(System.String sChannel, System.String sDevice, System.String sProxyAddr, OMStdNmCB oNmCB, System.String sNmCB, OMStdOpenCloseCB oFnshOpnCB, System.String sFnshOpnCB, OMStdOpenCloseCB oStrtClsCB, System.String sStrtClsCB, bool bQueued, bool bSecure, System.String sCertFile, System.String sCertName, System.String sEnvKey, int iFlowControl, int iEncoding, long lThreshold, OMNEVerse oVerse, System.Object oContext)
        {
            try
            {
                initOmneChannel(sChannel, sDevice, sProxyAddr, oNmCB, sNmCB, oFnshOpnCB, sFnshOpnCB, oStrtClsCB, sStrtClsCB, bQueued, bSecure, sCertFile, sCertName, sEnvKey, iFlowControl, iEncoding, lThreshold, oVerse, oContext);
            }
            catch (System.Exception oExc)
            {
                // Any failure during initialisation is routed through uninit with the exception,
                // so the verse resources already registered are torn down and the same exception
                // is rethrown to the caller of the constructor.
                uninit(oExc);
            }
        }


        /// <summary> Open the channel by opening the current transport.</summary>
        ///<exception cref="OMException">
        ///	if channel is already in the open state.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the channel is in recovery.
        ///</exception>
        ///<exception cref="OMException">
        ///	if some other error.
        ///</exception>

        public virtual void openChannel()
        {
            // Opening from inside a start-close, finish-open or recovery notification is refused,
            // because the channel is already in the middle of that transition.
            if (this.PRO_iWhere == EV_IN_START_CLOSE)
            {
                throw OMErrors.OMcreate(9, this, "openChannel");
            }
            else if (this.PRO_iWhere == EV_IN_FINISH_OPEN)
            {
                throw OMErrors.OMcreate(10, this, "openChannel");
            }
            else if (this.PRO_iWhere == EV_IN_RECOVERY)
            {
                throw OMErrors.OMcreate(10, this, "openChannel");
            }
            else
            {
                // The channel lock is taken before the object monitor, the same order closeChannel
                // and clean use, so these paths cannot deadlock against each other.
                getLock(true); try
                {
                    OmneChannel PRO_TMP_THIS;
                    System.Threading.Monitor.Enter(PRO_TMP_THIS = this); try
                    {
                        if (PRO_sCurTransport != null)
                        {
                            throw OMErrors.OMcreate(8, this, "openChannel");
                        }
                        if (PRO_bInRecovery)
                        {
                            throw OMErrors.OMcreate(10, this, "openChannel");
                        }
                        // The queue is opened before the transport so inbound messages can be
                        // queued the moment the transport connects.
                        if (PRO_bQueued)
                        {
                            PRO_oVerse.OMopenQueue(PRO_sQueue);
                            PRO_oVerse.OMenableQueue(PRO_sQueue);
                            PRO_oQueueMeters = getQueueMeters();
                        }
                        else
                        {
                            PRO_oQueueMeters = new OMQueueMeters();
                        }
                        try
                        {
                            open(true);
                        }
                        catch (OMException oExc)
                        {
                            // If the open fails the queue is closed again and its meters replaced,
                            // so a failed open leaves no open queue behind.
                            if (PRO_bQueued)
                            {
                                PRO_oQueueMeters = new OMQueueMeters();
                                PRO_oVerse.OMdisableQueue(PRO_sQueue);
                                PRO_oVerse.OMcloseQueue(PRO_sQueue);
                            }
                            throw oExc;
                        }
                        PRO_oLastMsgRcpt = System.DateTime.Now;
                        PRO_oLastMsgSent = System.DateTime.Now;
                        PRO_lChOpenCount += 1;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(PRO_TMP_THIS);
                    }
                }
                catch (OMException oExc)
                {
                    throw OMErrors.OMappend(oExc, 1009, this, "openChannel");
                }
                finally
                {
                    putLock();
                }
            }
        }


        /// <summary> Disable input and output on the current transport and stop the channel. If the channel is in recovery, the recovery is stopped.</summary>
        ///<exception cref="OMException">
        ///	if channel is already closed.
        ///</exception>
        ///<exception cref="OMException">
        ///	if a callback is in progress.
        ///</exception>

        public virtual void closeChannel()
        {
            // A close from inside a start-close notification is refused as re-entrant; one from a
            // finish-open notification gets a different error.
            if (this.PRO_iWhere == EV_IN_START_CLOSE)
            {
                throw OMErrors.OMcreate(10, this, "closeChannel");
            }
            else if (this.PRO_iWhere == EV_IN_FINISH_OPEN)
            {
                throw OMErrors.OMcreate(9, this, "closeChannel");
            }
            else
            {
                getLock(true); try
                {
                    OmneChannel PRO_TMP_THIS;
                    System.Threading.Monitor.Enter(PRO_TMP_THIS = this); try
                    {
                        // Closing during recovery only stops the recovery timer and the queue;
                        // there is no connected transport to close, and PRO_bExtinguish records
                        // the request.
                        if (PRO_bInRecovery)
                        {
                            PRO_bExtinguish = true;
                            extinguishRcvryTimer(PRO_sRecoveryTimer);
                            if (PRO_bQueued)
                            {
                                disableAndStopQueue();
                            }
                            return ;
                        }
                        if (PRO_sCurTransport == null)
                        {
                            throw OMErrors.OMcreate(8, this, "closeChannel");
                        }
                        disableAndStopClient();
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(PRO_TMP_THIS);
                    }
                }
                catch (OMException oExc)
                {
                    throw OMErrors.OMappend(oExc, 1009, this, "closeChannel");
                }
                finally
                {
                    putLock();
                }
            }
        }


        /// <summary> Sends each message of the sequence into the current transport, and also
        /// to the broadcast and the output clone if set.
        /// </summary>
        ///<param name="oNm">The sequence of messages to send.
        ///</param>

        public virtual void sendMsg(OMNM oNm)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oNm == null || PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "sendMsg");
                }
                else
                {
                    for (bool bMore = oNm.OMfirst(); bMore; bMore = oNm.OMnext())
                    {
                        OMMessage oMsg = oNm.OMwriteMsg();
                        long lMsgLen = oMsg.OMgetMsgLen();
                        PRO_oVerse.OMsendMessage(PRO_sCurTransport, oMsg);
                        if (PRO_bBroadcast)
                        {
                            PRO_oVerse.OMsendBroadcastMessage(oMsg);
                        }
                        if (PRO_sOutputClone != null)
                        {
                            // Output clone failures are swallowed so a broken clone never blocks
                            // delivery to the real transport.
                            try
                            {
                                PRO_oVerse.OMsendMessage(PRO_sOutputClone, oMsg);
                            }
                            catch (OMException)
                            {
                            }
                        }
                        if (lMsgLen > PRO_oMeters.getLargestMsgSent())
                        {
                            PRO_oMeters.setLargestMsgSent(lMsgLen);
                        }
                        if (lMsgLen > PRO_oLifeTimeMeters.getLargestMsgSent())
                        {
                            PRO_oLifeTimeMeters.setLargestMsgSent(lMsgLen);
                        }
                        // Messages are counted as replies if they carry field 32767, as explicit
                        // or implicit requests by whether field 0 has data, otherwise as other;
                        // measure uses the same rules.
                        if (oNm.OMgetFieldCount(32767) > 0)
                        {
                            PRO_oMeters.incRpsSent();
                            PRO_oLifeTimeMeters.incRpsSent();
                        }
                        else if (oNm.OMgetFieldCount(0) > 0)
                        {
                            if (oNm.OMgetDataItem(0, 0) != null)
                            {
                                PRO_oMeters.incRqsSent();
                                PRO_oLifeTimeMeters.incRqsSent();
                            }
                            else
                            {
                                PRO_oMeters.incImplicitRqsSent();
                                PRO_oLifeTimeMeters.incImplicitRqsSent();
                            }
                        }
                        else
                        {
                            PRO_oMeters.incElseSent();
                            PRO_oLifeTimeMeters.incElseSent();
                            if (oNm.OMgetNumberOfFields() == 0)
                            {
                                PRO_oMeters.incEmptySent();
                                PRO_oLifeTimeMeters.incEmptySent();
                            }
                        }
                        PRO_oMeters.incMsgsSent();
                        PRO_oMeters.OMincBytesSent(lMsgLen);
                        PRO_oMeters.OMincLogicalWrites();
                        PRO_oLifeTimeMeters.incMsgsSent();
                        PRO_oLifeTimeMeters.OMincBytesSent(lMsgLen);
                        PRO_oLifeTimeMeters.OMincLogicalWrites();
                        if (lMsgLen > PRO_oMeters.OMgetLargestLogicalSent())
                        {
                            PRO_oMeters.OMsetLargestLogicalSent(lMsgLen);
                        }
                        if (lMsgLen > PRO_oLifeTimeMeters.OMgetLargestLogicalSent())
                        {
                            PRO_oLifeTimeMeters.OMsetLargestLogicalSent(lMsgLen);
                        }
                    }
                    PRO_oLastMsgSent = System.DateTime.Now;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Sends a raw message into the channel, counting only bytes and logical writes.</summary>
        ///<param name="oMsg">A message.</param>
        ///<exception cref="OMException">
        ///	if channel is not in the open state.
        ///</exception>
        ///<exception cref="OMException">
        ///	if message is null.
        ///</exception>

        public virtual void sendRawMsg(OMMessage oMsg)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oMsg == null || PRO_sCurTransport == null)
                {
                    throw OMErrors.OMcreate(11, this, "sendRawMsg");
                }
                else
                {
                    PRO_oVerse.OMsendMessage(PRO_sCurTransport, oMsg);
                    if (PRO_bBroadcast)
                    {
                        PRO_oVerse.OMsendBroadcastMessage(oMsg);
                    }
                    if (PRO_sOutputClone != null)
                    {
                        try
                        {
                            PRO_oVerse.OMsendMessage(PRO_sOutputClone, oMsg);
                        }
                        catch (OMException)
                        {
                        }
                    }
                    long lMsgLen = oMsg.OMgetMsgLen();
                    PRO_oMeters.OMincLogicalWrites();
                    PRO_oMeters.OMincBytesSent(lMsgLen);
                    PRO_oLifeTimeMeters.OMincLogicalWrites();
                    PRO_oLifeTimeMeters.OMincBytesSent(lMsgLen);
                    if (lMsgLen > PRO_oMeters.OMgetLargestLogicalSent())
                    {
                        PRO_oMeters.OMsetLargestLogicalSent(lMsgLen);
                    }
                    if (lMsgLen > PRO_oLifeTimeMeters.OMgetLargestLogicalSent())
                    {
                        PRO_oLifeTimeMeters.OMsetLargestLogicalSent(lMsgLen);
                    }
                    PRO_oLastMsgSent = System.DateTime.Now;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Send a self message into the queue representing the channel.</summary>
        ///<param name="oMsg">A non-<code>null</code> message to be delivered via the
        /// queue in use.
        ///</param>
        ///<exception cref="OMException">
        ///	if channel is not queued.
        ///</exception>
        ///<exception cref="OMException">
        ///	if message is null.
        ///</exception>

        public void sendSelf(OMMessage oMsg)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_bQueued)
                {
                    throw OMErrors.OMcreate(6, this, "sendSelf");
                }
                else if (oMsg == null)
                {
                    throw OMErrors.OMcreate(11, this, "sendSelf");
                }
                else
                {
                    PRO_oVerse.OMaddToQueue(PRO_sQueue, oMsg);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Adds a device onto the end of the current device list for the channel.
        ///</summary>
        ///<param name="sDevice">A transport. Note that this value must conform to the
        /// transport argument of the <code>OMaddClient</code> method.
        ///</param>
        ///<exception cref="OMException">
        ///	if the device already exists in the list.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the device is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse
        /// method <code>OMaddClient</code>.
        ///</exception>

        public virtual void addDevice(System.String sDevice)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sDevice == null)
                {
                    throw OMErrors.OMcreate(11, this, "addDevice");
                }
                else
                {
                    int ii;
                    for (ii = 0; ii < PRO_oPhysDvList.Count; ii++)
                    {
                        if (((System.String)PRO_oPhysDvList[ii]).CompareTo(sDevice) == 0)
                        {
                            throw OMErrors.OMcreate(8, this, "addDevice");
                        }
                    }
                    PRO_oPhysDvList.Add(sDevice);
                    int iIndex = PRO_oPhysDvList.Count - 1;
                    System.String sCallback;
                    if (PRO_bQueued)
                    {
                        sCallback = "omnechannel_queue_callback";
                    }
                    else
                    {
                        sCallback = "omnechannel_stream_callback";
                    }
                    try
                    {
                        if (PRO_bSecure)
                        {
                            PRO_oVerse.OMaddSslClient(getTransport(iIndex), sDevice, PRO_sProxyAddr, null, PRO_sCertFile, PRO_sCertName, "pages_encyclopaedia", "callbacks_encyclopaedia", sCallback, "omnechannel_finish_open_callback", "omnechannel_start_close_callback", null, "omnechannel_salvager_callback", PRO_sEnvKey, BLINK, this, PRO_iEncoding);
                        }
                        else
                        {
                            PRO_oVerse.OMaddClient(getTransport(iIndex), sDevice, PRO_sProxyAddr, (System.String)null, "pages_encyclopaedia", "callbacks_encyclopaedia", sCallback, "omnechannel_finish_open_callback", "omnechannel_start_close_callback", (System.String)null, "omnechannel_salvager_callback", PRO_sEnvKey, BLINK, (System.Object)this, PRO_iEncoding);
                        }
                    }
                    catch (OMException oExc)
                    {
                        // The device is taken back out of the list if the verse refuses it,
                        // keeping list indexes in step with the registered clients.
                        PRO_oPhysDvList.RemoveAt(iIndex);
                        throw OMErrors.OMappend(oExc, 1009, this, "addDevice");
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Removes a device out of the device list. The device currently
        /// servicing the channel cannot be removed.
        ///</summary>
        ///<param name="sDevice">A transport. Must conform to the transport argument of the
        /// <code>OMremoveClient</code> method.
        ///</param>
        ///<exception cref="OMException">
        ///	if the supplied device is not in the list.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the device is the current one.
        ///</exception>
        ///<exception cref="OMException">
        ///	if <code>null</code> is used.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse
        /// method <code>OMremoveClient</code>.
        ///</exception>

        public virtual void removeDevice(System.String sDevice)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                System.Boolean bFound = false;
                if (sDevice == null)
                {
                    throw OMErrors.OMcreate(11, this, "removeDevice");
                }
                else if (PRO_sCurPhysDv != null && PRO_sCurPhysDv.CompareTo(sDevice) == 0)
                {
                    throw OMErrors.OMcreate(9, this, "removeDevice");
                }
                int ii;
                for (ii = 0; ii < PRO_oPhysDvList.Count; ii++)
                {
                    if (((System.String)PRO_oPhysDvList[ii]).CompareTo(sDevice) == 0)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    throw OMErrors.OMcreate(7, this, "removeDevice");
                }
                try
                {
                    PRO_oVerse.OMremoveClient(getTransport(ii));
                }
                catch (OMException oExc)
                {
                    throw OMErrors.OMappend(oExc, 1009, this, "removeDevice");
                }
                finally
                {
                    // The list entry is removed even when OMremoveClient fails; PRO_iCurDv is
                    // shifted down so it still points at the same device.
                    PRO_oPhysDvList.RemoveAt(ii);
                    if (PRO_iCurDv > ii)
                    {
                        PRO_iCurDv -= 1;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Add a user timer to the channel. Note that it is
        /// not started.
        ///</summary>
        ///<param name="oCallback">A non-<code>null</code>
        /// main timer callback.
        ///</param>
        ///<param name="lFreq">A positive time.
        ///</param>
        ///<param name="oContext">An optional user context (may be <code>null</code>).
        /// This value is what is made available to the timer's callback.
        ///</param>
        ///<returns> A string, which can only be used to operate on this
        /// particular timer and no other.
        ///</returns>
        ///<exception cref="OMException">
        ///	if the pointer to the callback is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the time is non-positive.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse
        /// method <code>OMaddTimer</code>.
        ///</exception>

        public virtual System.String addTimer(OMTimerCallback oCallback, long lFreq, System.Object oContext)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oCallback == null)
                {
                    throw OMErrors.OMcreate(11, this, "addTimer");
                }
                else if (lFreq <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "addTimer");
                }
                else
                {
                    // Timer names use a counter that only grows, so a removed timer's name is
                    // never reused.
                    System.String sTimer = PRO_sChannel + ":timer_" + PRO_lTimersAdded;
                    PRO_lTimersAdded += 1;
                    PRO_oTimerMap[sTimer] = new TimerPair(oCallback, oContext);
                    try
                    {
                        PRO_oVerse.OMaddTimer(sTimer, (System.String)null, lFreq, "callbacks_encyclopaedia", USER_TIMER_CB, (string)null, (string)null, (System.Object)this);
                        PRO_oVerse.OMopenTimer(sTimer);
                    }
                    catch (OMException oExc)
                    {
                        // The map entry is dropped if the verse refuses the timer, so the map
                        // holds only timers the verse knows.
                        PRO_oTimerMap.Remove(sTimer);
                        throw OMErrors.OMappend(oExc, 1009, this, "addTimer");
                    }
                    return (System.String)sTimer;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Start a timer that was previously added but either never started or
        /// stopped.
        ///</summary>
        ///<param name="sTimer">A pointer to a non-<code>null</code> timer returned by the
        /// method <code>addTimer</code>.
        ///</param>
        ///<exception cref="OMException">
        ///	if the supplied pointer is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied pointer is not to a timer in the map.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the timer is already started.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse method
        /// <code>OMenableTimer</code>.
        ///</exception>

        public virtual void startTimer(System.String sTimer)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sTimer == null)
                {
                    throw OMErrors.OMcreate(11, this, "startTimer");
                }
                else if (!PRO_oTimerMap.Contains(sTimer))
                {
                    throw OMErrors.OMcreate(7, this, "startTimer");
                }
                try
                {
                    PRO_oVerse.OMenableTimer(sTimer);
                }
                catch (OMException oExc)
                {
                    // Error 8 from the verse means the timer is already enabled and is reported to
                    // the caller as a plain state error.
                    if (oExc.OMgetLastError() == 8)
                    {
                        throw OMErrors.OMcreate(8, this, "startTimer");
                    }
                    else
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "startTimer");
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Set a new <code>lFreq</code> for an already existing timer.
        ///</summary>
        ///<param name="sTimer">An already defined timer.
        ///</param>
        ///<param name="lFreq">A positive time.
        ///</param>
        ///<exception cref="OMException">
        ///	if the supplied pointer is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied pointer is not to a timer in the map.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied time is non-positive.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse method
        /// <code>OMsetTimerFreq</code>.
        ///</exception>

        public virtual void setTimerFreq(System.String sTimer, long lFreq)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sTimer == null)
                {
                    throw OMErrors.OMcreate(11, this, "setTimerFreq");
                }
                else if (!PRO_oTimerMap.Contains(sTimer))
                {
                    throw OMErrors.OMcreate(7, this, "setTimerFreq");
                }
                else if (lFreq <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "setTimerFreq");
                }
                else
                {
                    try
                    {
                        PRO_oVerse.OMsetTimerFreq(sTimer, lFreq);
                    }
                    catch (OMException oExc)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "setTimerFreq");
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Stop a timer that was previously added and started.
        ///</summary>
        ///<param name="sTimer">A pointer to a non-<code>null</code> timer returned by the
        /// method <code>addTimer</code>.
        ///</param>
        ///<exception cref="OMException">
        ///	if the supplied pointer is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied pointer is not to a timer in the map.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the timer is already stopped.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse method
        /// <code>OMdisableTimer</code>.
        ///</exception>

        public virtual void stopTimer(System.String sTimer)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sTimer == null)
                {
                    throw OMErrors.OMcreate(11, this, "stopTimer");
                }
                else if (!PRO_oTimerMap.Contains(sTimer))
                {
                    throw OMErrors.OMcreate(7, this, "stopTimer");
                }
                try
                {
                    PRO_oVerse.OMdisableTimer(sTimer);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() == 8)
                    {
                        throw OMErrors.OMcreate(8, this, "stopTimer");
                    }
                    else
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "stopTimer");
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Remove a timer that was previously added.
        ///</summary>
        ///<param name="sTimer">A pointer to a non-<code>null</code> timer returned by the
        /// method <code>addTimer</code>.
        ///</param>
        ///<exception cref="OMException">
        ///	if the supplied pointer is not to a timer in the map.
        ///</exception>

        public virtual void removeTimer(System.String sTimer)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_oTimerMap.Contains(sTimer))
                {
                    throw OMErrors.OMcreate(7, this, "removeTimer");
                }
                else
                {
                    extinguishTimer(sTimer);
                    PRO_oTimerMap.Remove(sTimer);
                    PRO_lTimersRemoved += 1;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Post a one-time event to the channel.</summary>
        ///<param name="oCallback">The method to be called back.
        ///</param>
        ///<param name="lDelay">A non-negative time in milliseconds.
        ///</param>
        ///<param name="oContext">An optional user context (may be <code>null</code>).
        /// This value is what is made available to the callback.
        ///</param>
        ///<returns> A string which uniquely identifies the event.
        ///</returns>
        ///<exception cref="OMException">
        ///	if the supplied callback is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied time is negative.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse method
        /// <code>OMinsertEvent</code>.
        ///</exception>

        public virtual System.String postEvent(OMTimerCallback oCallback, long lDelay, System.Object oContext)
        {
            return postEvent(oCallback, lDelay, false, oContext);
        }


        /// <summary> Post a one-time event to the channel.</summary>
        ///<param name="oCallback">The method to be called back.
        ///</param>
        ///<param name="lDelay">A non-negative time in milliseconds.
        ///</param>
        ///<param name="oContext">An optional user context (may be <code>null</code>).
        /// This value is what is made available to the callback.
        ///</param>
        ///<param name="bAsync">Whether the event will be processed asynchronously</param>
        ///<returns> A string which uniquely identifies the event.
        ///</returns>
        ///<exception cref="OMException">
        ///	if the supplied callback is <code>null</code>.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the supplied time is negative.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error - rethrow from the verse method
        /// <code>OMinsertEvent</code>.
        ///</exception>

        public virtual System.String postEvent(OMTimerCallback oCallback, long lDelay, bool bAsync, System.Object oContext)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oCallback == null)
                {
                    throw OMErrors.OMcreate(11, this, "postEvent");
                }
                else if (lDelay < 0)
                {
                    throw OMErrors.OMcreate(6, this, "postEvent");
                }
                else
                {
                    System.String sEvent = PRO_sChannel + ":event_" + PRO_lEventsPosted;
                    PRO_lEventsPosted += 1;
                    // The event gets the map so it can remove itself once it fires; cancelEvent
                    // relies on that to tell outstanding events from spent ones.
                    UserEvent oEvent = new UserEvent(sEvent, oCallback, oContext, PRO_oEventMap);
                    oEvent.addObserver(PRO_oEventObserver);
                    PRO_oEventMap[sEvent] = oEvent;
                    try
                    {
                        PRO_oVerse.OMinsertEvent(oEvent, oContext, bAsync, lDelay);
                    }
                    catch (OMException oExc)
                    {
                        PRO_oEventMap.Remove(sEvent);
                        throw OMErrors.OMappend(oExc, 1009, this, "postEvent");
                    }
                    return (System.String)sEvent;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Cancels a user event, the event value will become invalid.
        ///</summary>
        ///<param name="sEvent">The non-<code>null</code> event returned by the method
        /// <code>postEvent</code>.
        ///</param>
        ///<exception cref="OMException">
        ///	if pointer is not a pointer to an outstanding event.
        ///</exception>

        public virtual void cancelEvent(System.String sEvent)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                UserEvent oEvent;
                if ((oEvent = (UserEvent)PRO_oEventMap[sEvent]) == null)
                {
                    throw OMErrors.OMcreate(7, this, "cancelEvent");
                }
                else
                {
                    PRO_oVerse.OMdeleteEvent(oEvent);
                    PRO_oEventMap.Remove(sEvent);
                    PRO_lEventsCancelled += 1;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Drops all the messages that are awaiting processing in the queue.</summary>

        public virtual void dropQueue()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_bQueued)
                {
                    throw OMErrors.OMcreate(11, this, "dropQueue");
                }
                else
                {
                    PRO_oVerse.OMdropQueue(PRO_sQueue);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }



        /// <summary> Enable broadcasting: whenever a message is sent into the channel,
        /// it is also broadcast.
        ///</summary>

        public virtual void enableBroadcast()
        {
            if (PRO_bBroadcast)
            {
                throw OMErrors.OMcreate(8, this, "enableBroadcast");
            }
            PRO_bBroadcast = true;
        }


        /// <summary> Disable broadcasting of messages sent into the channel.
        ///</summary>

        public virtual void disableBroadcast()
        {
            if (!PRO_bBroadcast)
            {
                throw OMErrors.OMcreate(8, this, "disableBroadcast");
            }
            PRO_bBroadcast = false;
        }


        /// <summary> Gets the instance that holds the metrics for the channel. Note that
        /// this object will change its values dynamically and is to be
        /// treated as having read-only semantics.
        ///</summary>
        ///<returns> The reference to the <code>OmneChannelMeters</code> object.
        ///</returns>

        public virtual OmneChannelMeters getMeters()
        {
            return PRO_oMeters;
        }


        /// <summary> Gets the instance that holds the metrics for the channel's entire life cycle. Note that this object will change its values dynamically and is to be treated as having read-only semantics.
        ///</summary>
        ///<returns> The reference to the <code>OmneChannelMeters</code> object.
        ///</returns>

        public virtual OmneChannelMeters getLifeTimeMeters()
        {
            return PRO_oLifeTimeMeters;
        }

        /// <summary> Resets the meters to their original values.</summary>

        public virtual void resetMeters()
        {
            PRO_oMeters.reset();
        }


        /// <summary> Add an open-sequence message to the channel. If the channel is
        /// currently open, the message is also sent.
        ///</summary>
        ///<param name="oNm">message to add.</param>
        ///<exception cref="OMException">
        ///	if pointer is <code>null</code>.
        ///</exception>

        public virtual void addOpenMsg(OMNM oNm)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oNm == null)
                {
                    throw OMErrors.OMcreate(11, this, "addOpenMsg");
                }
                else
                {
                    addInitMsg(oNm, EV_OPEN);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Add a close-sequence message to the channel.
        ///</summary>
        ///<param name="oNm">message to add.
        ///</param>
        ///<exception cref="OMException">
        ///	if pointer is <code>null</code>.
        ///</exception>

        public virtual void addCloseMsg(OMNM oNm)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (oNm == null)
                {
                    throw OMErrors.OMcreate(11, this, "addCloseMsg");
                }
                else
                {
                    addInitMsg(oNm, EV_CLOSE);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Add open-sequence messages to the channel from a file.</summary>
        ///<param name="sFile">The name of a file containing one or more open-sequence messages.
        ///</param>
        ///<exception cref="OMException">
        ///	if the file name is <code>null</code> or empty.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error occurs .
        ///</exception>
        ///<remarks> This is a convenience method that calls <code>addOpenMsg( OMNM )</code> for each messaged in the file.</remarks>

        public virtual void addOpenMsgFile(System.String sFile)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sFile == null || sFile.Length == 0)
                {
                    throw OMErrors.OMcreate(11, this, "addOpenMsgFile");
                }
                else
                {
                    OMFileStream oFile = new OMFileStream(1, sFile, "input_file");
                    try
                    {
                        try
                        {
                            OMMessage oMsg;
                            while ((oMsg = oFile.OMgetMessage()) != null)
                            {
                                OMNM oNm = new OMNM(oMsg);
                                bool bMore = oNm.OMfirst();
                                while (bMore)
                                {
                                    addOpenMsg(oNm);
                                    bMore = oNm.OMnext();
                                }
                            }
                        }
                        catch (OMException oExc)
                        {
                            throw OMErrors.OMappend(oExc, 1009, this, "addOpenMsgFile");
                        }
                    }
                    finally
                    {
                        oFile.OMcloseStream();
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Add close-sequence messages to the channel from a file.</summary>
        ///<param name="sFile">The name of a file containing one or more close-sequence messages.
        ///</param>
        ///<exception cref="OMException">
        ///	if the file name is <code>null</code> or empty.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other error occurs .
        ///</exception>

        public virtual void addCloseMsgFile(System.String sFile)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sFile == null || sFile.Length == 0)
                {
                    throw OMErrors.OMcreate(11, this, "addCloseMsgFile");
                }
                else
                {
                    OMFileStream oFile = new OMFileStream(1, sFile, "input_file");
                    try
                    {
                        try
                        {
                            OMMessage oMsg;
                            while ((oMsg = oFile.OMgetMessage()) != null)
                            {
                                OMNM oNm = new OMNM(oMsg);
                                bool bMore = oNm.OMfirst();
                                while (bMore)
                                {
                                    addCloseMsg(oNm);
                                    bMore = oNm.OMnext();
                                }
                            }
                        }
                        catch (OMException oExc)
                        {
                            throw OMErrors.OMappend(oExc, 1009, this, "addCloseMsgFile");
                        }
                    }
                    finally
                    {
                        oFile.OMcloseStream();
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets a copy of the current open-sequence list.</summary>
        ///<returns> A list of open-sequence messages such that each element is
        /// of type <code>OMMessage</code>.
        ///</returns>

        public virtual IList getOpenMsgList()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return new System.Collections.ArrayList(PRO_oOpenMsgList);
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets a copy of the current close-sequence list.</summary>
        ///<returns> A list of close-sequence messages such that each element is
        /// of type <code>OMMessage</code>.
        ///</returns>

        public virtual IList getCloseMsgList()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return new System.Collections.ArrayList(PRO_oCloseMsgList);
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Clear out all the open-sequence messages. This removes all messages
        /// from the list PRO_oOpenMsgList, and resets the associated byte
        /// buffer PRO_oOpenBuffer and meters.
        ///</summary>

        public virtual void clearOpenMsgs()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                PRO_oOpenMsgList.Clear();
                PRO_oOpenBuffer.OMreset();
                PRO_oOpenMeters.reset();
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Clear out all the close-sequence messages. This removes all messages
        /// from the list PRO_oCloseMsgList, and resets the associated byte
        /// buffer PRO_oCloseBuffer and meters.
        ///</summary>

        public virtual void clearCloseMsgs()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                PRO_oCloseMsgList.Clear();
                PRO_oCloseBuffer.OMreset();
                PRO_oCloseMeters.reset();
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Set the input clone device.
        ///</summary>

        public virtual void setInputClone(System.String sClone)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sClone == null || sClone.Length == 0)
                {
                    throw OMErrors.OMcreate(6, this, "setInputClone");
                }
                else
                {
                    PRO_sInputClone = sClone;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Set the output clone - while the channel is open, any
        /// outbound traffic is also delivered to the argument device.
        ///</summary>

        public virtual void setOutputClone(System.String sClone)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (sClone == null || sClone.Length == 0)
                {
                    throw OMErrors.OMcreate(6, this, "setOutputClone");
                }
                else
                {
                    PRO_sOutputClone = sClone;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Unset the input clone device.
        ///</summary>

        public virtual void unsetInputClone()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                PRO_sInputClone = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Stop the sending of outbound messages to the
        /// output clone device.
        ///</summary>

        public virtual void unsetOutputClone()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                PRO_sOutputClone = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Turns the heartbeat feature on with the default interval of 10
        /// seconds.
        ///</summary>
        ///<exception cref="OMException">
        ///	if channel was already in a heartbeat mode.
        ///</exception>

        public virtual void enableHeartbeat()
        {
            enableHeartbeat(HEARTBEAT_INTERVAL);
        }


        /// <summary> Turns the heartbeat feature on for the specified value in
        /// milliseconds.
        ///</summary>
        ///<exception cref="OMException">
        ///	if channel was already in a heartbeat mode.
        ///</exception>

        public virtual void enableHeartbeat(long lInterval)
        {
            long lSegments = 0;
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (lInterval <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "enableHeartbeat");
                }
                else if (PRO_bHeartBeat)
                {
                    throw OMErrors.OMcreate(8, this, "enableHeartbeat");
                }
                else
                {
                    // The timer ticks twice per interval (HEARTBEAT_INTERVAL_SEGMENTS is 2), e.g.
                    // 10000 ms gives a 5000 ms tick; intervals below 2 ms are raised to a 1 ms
                    // tick.
                    lSegments = lInterval / HEARTBEAT_INTERVAL_SEGMENTS;
                    if (lSegments == 0)
                    {
                        lSegments = 1;
                    }
                    try
                    {
                        PRO_oVerse.OMaddTimer(PRO_sHeartBeatTimer, (System.String)null, lSegments, "callbacks_encyclopaedia", HEARTBEAT_TIMER_CB, (string)null, (string)null, (System.Object)this);
                        PRO_oVerse.OMopenTimer(PRO_sHeartBeatTimer);
                        PRO_oVerse.OMenableTimer(PRO_sHeartBeatTimer);
                    }
                    catch (OMException oExc)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "enableHeartbeat");
                    }
                    // The flag is set only after the timer is running, so a failed enable can be
                    // retried.
                    PRO_bHeartBeat = true;
                    PRO_lHeartBeatInterval = lInterval;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Turns off the heartbeat feature after having already been turned on.
        ///</summary>
        ///<exception cref="OMException">
        ///	if channel was never in a heartbeat mode.
        ///</exception>

        public virtual void disableHeartbeat()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (!PRO_bHeartBeat)
                {
                    throw OMErrors.OMcreate(8, this, "disableHeartbeat");
                }
                try
                {
                    PRO_oVerse.OMdisableTimer(PRO_sHeartBeatTimer);
                }
                catch (OMException oExc)
                {
                    // Errors 8, 7 and 11 mean the timer is already stopped, gone or unknown; the
                    // teardown goes on so the flag still ends up false.
                    if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "disableHeartbeat");
                    }
                }
                try
                {
                    PRO_oVerse.OMcloseTimer(PRO_sHeartBeatTimer);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "disableHeartbeat");
                    }
                }
                try
                {
                    PRO_oVerse.OMremoveTimer(PRO_sHeartBeatTimer);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() != 7)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "disableHeartbeat");
                    }
                }
                PRO_bHeartBeat = false;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Check to see if the channel is in broadcast mode.
        ///</summary>
        ///<returns> A true/false condition on whether broadcast is enabled.
        ///</returns>

        public virtual bool isBroadcastEnabled()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return PRO_bBroadcast;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Enables tracing of the channel meters.
        ///</summary>
        ///<exception cref="OMException">
        ///	if tracing is already enabled.
        ///</exception>

        public void enableTracingMeters()
        {
            if (PRO_bTraceMeters)
            {
                throw OMErrors.OMcreate(8, this, "enableTracingMeters");
            }
            PRO_bTraceMeters = true;
        }


        /// <summary> Disables tracing of the channel meters.
        ///</summary>
        ///<exception cref="OMException">
        ///	if tracing is not enabled.
        ///</exception>

        public void disableTracingMeters()
        {
            if (!PRO_bTraceMeters)
            {
                throw OMErrors.OMcreate(8, this, "disableTracingMeters");
            }
            PRO_bTraceMeters = false;
        }


        /// <summary> Check to see if the channel is in heartbeat mode.
        ///</summary>
        ///<returns> A true/false condition on whether hartbeat is enabled.
        ///</returns>

        public virtual bool isHeartbeatEnabled()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return PRO_bHeartBeat;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> A way to check whether there may be more to receive.</summary>
        ///<returns> A true/false indication whether there is more to process or queued data not yet consumed.
        ///</returns>

        public bool moreToProcess()
        {
            if (PRO_bMore)
            {
                return true;
            }
            else if (PRO_oQueueMeters.OMgetBytesQueued() - PRO_oQueueMeters.OMgetBytesConsumed() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary> Gets the encyclopedia that is in use. Note that the value may have
        /// changed by the time the method returns.
        ///</summary>
        ///<returns> Null if no encyclopedia is in use, otherwise the name of the
        /// client encyclopedia.
        ///</returns>

        public virtual string getEnc()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return (System.String)PRO_sEnc;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Sets the user encyclopedia to be used within the channel. Only one
        /// user encyclopedia may be in use at any given time.
        ///</summary>
        ///<param name="sEnc">The name of the encyclopedia to make
        /// current. The encyclopedia must be registered with the verse.
        ///</param>
        ///<exception cref="OMException">
        ///	if a client encyclopedia is already in use.
        ///</exception>
        ///<exception cref="OMException">
        ///	if the encyclopedia argument is <code>null</code> or empty.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other problem - see the exception the verse throws
        /// if it did not find an encyclopedia with the specified
        /// name.
        ///</exception>

        public virtual void setEnc(System.String sEnc)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_sEnc != null)
                {
                    throw OMErrors.OMcreate(8, this, "setEnc");
                }
                else if (sEnc == null || sEnc.Length == 0)
                {
                    throw OMErrors.OMcreate(11, this, "setEnc");
                }
                else
                {
                    try
                    {
                        PRO_oNmCB.OMsetPageEnc(PRO_oVerse.OMgetPageEncRef(sEnc));
                    }
                    catch (OMException oExc)
                    {
                        throw OMErrors.OMappend(oExc, 1009, this, "setEnc");
                    }
                    PRO_sEnc = sEnc;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Removes the current user encyclopedia from use. It is invalid to call
        /// this method in the absence of a successful call to the method
        /// <code>setEnc</code>.
        ///</summary>
        ///<exception cref="OMException">
        ///	if no client encyclopedia is in use
        ///</exception>

        public virtual void unsetEnc()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                if (PRO_sEnc == null)
                {
                    throw OMErrors.OMcreate(8, this, "unsetEnc");
                }
                // The page encyclopedia reference is returned to the verse before it is detached
                // from the callback.
                PRO_oVerse.OMputEncRef((OMEnc)PRO_oNmCB.OMgetPageEnc());
                PRO_oNmCB.OMsetPageEnc(null);
                PRO_sEnc = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Set the user context.</summary>
        ///<param name="oContext">The value to set.
        /// </param>

        public virtual void setContext(System.Object oContext)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                PRO_oContext = oContext;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets the user context</summary>
        ///<returns> An object reference.
        /// </returns>

        public virtual System.Object getContext()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return PRO_oContext;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Gets the name of the channel.</summary>
        ///<returns> A character string containing the channels name.
        /// </returns>

        public virtual string getName()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return (System.String)PRO_sChannel;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Sets the certificate name.
        ///</summary>
        ///<param name="sName">A certificate acceptance name, or <code>null</code> if none is to be used.
        ///</param>

        public void setCertName(System.String sName)
        {
            PRO_sCertName = sName;
        }


        /// <summary> The certificate acceptance name.</summary>
        ///<returns> The certificate name value in use.</returns>

        public System.String getCertName()
        {
            return PRO_sCertName;
        }

        /// <summary> Add a page to the admin encyclopedia.</summary>
        ///<param name="sPage">The page to add.
        ///</param>
        ///<exception cref="OMException">
        ///	if page is already added.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other problem.
        ///</exception>

        public void addAdminPage(System.String sPage)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                OMPageEnc oAdminEnc = PRO_oVerse.OMgetPageEnc("pages_encyclopaedia");
                oAdminEnc.OMaddPageRef(sPage);
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Replace an admin page with another page.</summary>
        ///<param name="sOrigPage">The page to remove.
        ///</param>
        ///<param name="sNewPage">The page to add.
        ///</param>
        ///<exception cref="OMException">
        ///	if <code>sOrigPage</code> is not found.
        ///</exception>
        ///<exception cref="OMException">
        ///	if any other problem.
        ///</exception>

        public void replaceAdminPage(System.String sOrigPage, System.String sNewPage)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                OMPageEnc oAdminEnc = PRO_oVerse.OMgetPageEnc("pages_encyclopaedia");
                // The original page is removed first and then added back under the new page.
                oAdminEnc.OMremovePageRef(sOrigPage);
                oAdminEnc.OMaddPageRef(sOrigPage, sNewPage);
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Prints the state to the standard out.
        ///</summary>

        public virtual void dump()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                System.Text.StringBuilder oBuf = new System.Text.StringBuilder();
                dump(oBuf);
                System.Console.Out.WriteLine(oBuf.ToString());
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Prints the state into the supplied string buffer.
        ///</summary>
        ///<param name="oBuf">This buffer is expanded and appended with the output.
        ///</param>

        public virtual void dump(System.Text.StringBuilder oBuf)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                oBuf.Append("           Channel name : " + PRO_sChannel + "\n");
                if (PRO_sCurTransport != null)
                {
                    oBuf.Append("                  State : open\n");
                }
                else if (PRO_bInRecovery)
                {
                    oBuf.Append("                  State : in recovery (" + PRO_iRecoverAttempts + " recovery " + (PRO_iRecoverAttempts == 1 ? "attempt" : "attempts") + " so far)\n");
                }
                else
                {
                    oBuf.Append("                  State : closed\n");
                }
                if (PRO_bBroadcast)
                {
                    oBuf.Append("         Send broadcast : enabled\n");
                }
                else
                {
                    oBuf.Append("         Send broadcast : disabled\n");
                }
                if (PRO_bQueued)
                {
                    oBuf.Append("          Queue enabled : yes\n");
                    oBuf.Append("             Queue name : " + PRO_sQueue + "\n");
                    if (PRO_iFlowControl == THROTTLED_FLOW_CONTROL)
                    {
                        oBuf.Append("              Throttled : yes\n");
                        oBuf.Append("        Queue threshold : " + PRO_lMemThreshold + " bytes\n");
                    }
                    else
                    {
                        oBuf.Append("              Throttled : no\n");
                    }
                }
                else
                {
                    oBuf.Append("          Queue enabled : no\n");
                }
                if (PRO_bSuspended)
                {
                    oBuf.Append("        Input suspended : yes\n");
                }
                else
                {
                    oBuf.Append("        Input suspended : no\n");
                }
                oBuf.Append("      Heartbeat request : " + PRO_sHeartBeatRq + "\n");
                if (PRO_bHeartBeat)
                {
                    System.DateTime oDate = System.DateTime.Now;
                    oBuf.Append("      Heartbeat enabled : yes\n");
                    oBuf.Append("     Heartbeat interval : " + (PRO_lHeartBeatInterval / 1000f) + " seconds\n");
                    System.TimeSpan oTimeSpan = oDate.Subtract(PRO_oLastMsgRcpt);
                    long lInt = (long)(oTimeSpan.TotalMilliseconds);
                    oBuf.Append("  Last message received : " + (lInt / 1000f) + " seconds ago\n");
                    oTimeSpan = oDate.Subtract(PRO_oLastMsgSent);
                    lInt = (long)(oTimeSpan.TotalMilliseconds);
                    oBuf.Append("      Last message sent : " + (lInt / 1000f) + " seconds ago\n");
                }
                else
                {
                    oBuf.Append("      Heartbeat enabled : no\n");
                }
                oBuf.Append("            Environment : " + PRO_sEnvKey + "\n");
                if (timeOffsets() > 0)
                {
                    oBuf.Append(string.Format("Time offset from server : {0:0.000} seconds ({1} {2})\n",timeOffset(),timeOffsets(),(timeOffsets()==1?"measurement":"measurements")));
                }
                else
                {
                    oBuf.Append("Time offset from server : n/a\n");
                }
                if (PRO_bSecure)
                {
                    oBuf.Append("            Secure mode : enabled\n");
                    oBuf.Append("       Certificate file : " + PRO_sCertFile + "\n");
                    oBuf.Append("       Certificate name : " + PRO_sCertName + "\n");
                }
                else
                {
                    oBuf.Append("            Secure mode : disabled\n");
                }
                if (PRO_bTraceMeters)
                {
                    oBuf.Append("         Tracing meters : enabled\n");
                }
                else
                {
                    oBuf.Append("         Tracing meters : disabled\n");
                }
                if (PRO_iRecoverTrace == 0 && PRO_iRecoverTraceBatch == 0)
                {
                    oBuf.Append("        Trace filtering : disabled\n");
                }
                else
                {
                    oBuf.Append("        Trace filtering : " + PRO_iRecoverTrace + " of every " + PRO_iRecoverTraceBatch + "\n");
                }
                if (PRO_iEncoding == 1)
                {
                    oBuf.Append("               Encoding : none\n");
                }
                else if (PRO_iEncoding == 2)
                {
                    oBuf.Append("               Encoding : compressed (deflate)\n");
                }
                else if (PRO_iEncoding == 3)
                {
                    oBuf.Append("               Encoding : compressed (loc/deflate)\n");
                }
                else
                {
                    oBuf.Append("               Encoding : unknown\n");
                }
                oBuf.Append("\n");
                oBuf.Append("          Open messages : " + PRO_oOpenMsgList.Count + " (" + PRO_oOpenBuffer.OMgetCurLen() + " bytes)\n");
                oBuf.Append("         Close messages : " + PRO_oCloseMsgList.Count + " (" + PRO_oCloseBuffer.OMgetCurLen() + " bytes)\n");
                if (PRO_sInputClone != null)
                {
                    oBuf.Append("     Input clone device : " + PRO_sInputClone + "\n");
                }
                else
                {
                    oBuf.Append("     Input clone device : \n");
                }
                if (PRO_sOutputClone != null)
                {
                    oBuf.Append("    Output clone device : " + PRO_sOutputClone + "\n");
                }
                else
                {
                    oBuf.Append("    Output clone device : \n");
                }
                if (PRO_sProxyAddr != null)
                {
                    oBuf.Append("           Proxy device : " + PRO_sProxyAddr + "\n");
                }
                else
                {
                    oBuf.Append("           Proxy device :\n");
                }
                oBuf.Append("           Recover freq : " + (PRO_lRecoverFreq / 1000f) + " seconds\n");
                oBuf.Append("      Init recover freq : " + (PRO_lInitRecoverFreq / 1000f) + " seconds\n");
                if (PRO_sRecoveryTimer != null)
                {
                    oBuf.Append("         Recovery timer : " + PRO_sRecoveryTimer + "\n\n");
                }
                oBuf.Append("\n");
                oBuf.Append("         Event listener : " + PRO_oConnectionListener + "\n");
                oBuf.Append("     Heartbeat listener : " + PRO_oHeartBeatListener + "\n");
                oBuf.Append("\n");
                oBuf.Append("        Stream callback : " + PRO_oNmCB + "\n");
                oBuf.Append("   Finish open callback : " + PRO_oFnshOpnCB + "\n");
                oBuf.Append("   Start close callback : " + PRO_oStrtClsCB + "\n");
                oBuf.Append("    End of rcd callback : " + PRO_oEndOfRcdCB + "\n");
                oBuf.Append("\n");
                oBuf.Append("High water mark (bytes) : " + (PRO_lHiMarkBytes == OmneChannel.WATER_MARK_UNSET ? "n/a" : System.String.Format("{0} bytes", PRO_lHiMarkBytes)) + "\n");
                oBuf.Append(" Low water mark (bytes) : " + (PRO_lLoMarkBytes == OmneChannel.WATER_MARK_UNSET ? "n/a" : System.String.Format("{0} bytes", PRO_lLoMarkBytes)) + "\n");
                oBuf.Append(" High water mark (msgs) : " + (PRO_lHiMarkMsgs == OmneChannel.WATER_MARK_UNSET ? "n/a" : System.String.Format("{0} msgs", PRO_lHiMarkMsgs)) + "\n");
                oBuf.Append("  Low water mark (msgs) : " + (PRO_lLoMarkMsgs == OmneChannel.WATER_MARK_UNSET ? "n/a" : System.String.Format("{0} msgs", PRO_lLoMarkMsgs)) + "\n");
                oBuf.Append("\n");
                oBuf.Append("   Channel encyclopedia : " + PRO_sEnc);
                oBuf.Append("\n");
                oBuf.Append("\n     Channel transports : " + PRO_oPhysDvList.Count + "\n\n");
                for (int ii = 0; ii < PRO_oPhysDvList.Count; ii++)
                {
                    System.String sDv = (System.String)PRO_oPhysDvList[ii];
                    oBuf.Append(sDv);
                    if (PRO_sCurPhysDv != null && PRO_sCurPhysDv.CompareTo(sDv) == 0)
                    {
                        // Peer address lookup is best effort; a failure only drops the address
                        // from the dump line.
                        try 
						{
                        OMIODeviceInfo oDskInfo;
                        if( (oDskInfo = (OMIODeviceInfo)PRO_oVerse.OMgetDeviceInState(PRO_sCurTransport, 8, 2, false)) != null)
                        {
                            OMAddress oAdr;
                            if( (oAdr = oDskInfo.OMgetStreamMeters().OMgetPeerAddress ()) != null)
                            {
                                oBuf.Append(" : [" + oAdr.OMgetHost () + "(" + oAdr.OMgetAddress () + "):" + oAdr.OMgetPort () + "]");
                            }
                        }
                        }catch(OMException)
						{
						}
                        oBuf.Append(" <= current");
                    }
                    oBuf.Append("\n");
                }
                oBuf.Append("\n");
                oBuf.Append("         Channel open count : " + PRO_lChOpenCount + "\n");
                oBuf.Append("        Channel close count : " + PRO_lChCloseCount + "\n");
                oBuf.Append("\n");
                oBuf.Append("       Transport open count : " + PRO_lTpOpenCount + "\n");
                oBuf.Append("      Transport close count : " + PRO_lTpCloseCount + "\n");
                oBuf.Append(" Transport disconnect count : " + PRO_lTpBreakCount + "\n");
                oBuf.Append("\n");
                oBuf.Append("               Timers added : " + PRO_lTimersAdded + "\n");
                oBuf.Append("             Timers removed : " + PRO_lTimersRemoved + "\n");
                oBuf.Append("\n");
                oBuf.Append("              Events posted : " + PRO_lEventsPosted + "\n");
                oBuf.Append("           Events cancelled : " + PRO_lEventsCancelled);
                oBuf.Append("\n");
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> A way to check whether the channel has yet been destroyed.</summary>
        ///<returns> A true/false value as to whether the channel was fully cleaned.
        ///</returns>

        public bool cleaned()
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                return PRO_bCleaned;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        public void setRecoveryTrace(int iCount, int iBatch)
        {
            // The count must not exceed the batch; a batch of zero with a non-zero count is
            // rejected here, which keeps the modulo in the trace checks from dividing by zero.
            if (iCount < 0 || iBatch < iCount)
            {
                throw OMErrors.OMcreate(6, this, "setRecoveryTrace");
            }
            PRO_iRecoverTrace = iCount;
            PRO_iRecoverTraceBatch = iBatch;
        }

        public void clearRecoveryTrace()
        {
            PRO_iRecoverTrace = 0;
            PRO_iRecoverTraceBatch = 0;
        }


        /// <summary> Releases all the resources of the channel. Only the first call has
        /// any effect.
        /// </summary>

        public virtual void clean()
        {
            OmneChannel PRO_oTHIS;
            getLock(true);
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                // A second call releases the lock it just took and returns, so only the first call
                // ever reaches uninit.
                if (PRO_bCleaned == true)
                {
                    putLock();
                    return ;
                }
                PRO_bCleaned = true;
                try
                {
                    try
                    {
                        uninit(null);
                    }
                    catch (System.Exception oExc)
                    {
                        throw oExc;
                    }
                }
                finally
                {
                    putLock();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary>  Returns the <code>OMNEVerse</code> instance that manages the resources allocated by this channel. </summary>
        ///<returns> An object.
        /// </returns>

        protected internal OMNEVerse getOmneVerse()
        {
            return PRO_oVerse;
        }


        /// <summary> This method uninitializes the channel: it stops heartbeats, timers,
        /// events, closes the channel and removes its devices, queue, timers and
        /// registration.
        ///</summary>
        ///<param name="oToThrow">An exception to rethrow once done, or <code>null</code>.
        ///</param>
        ///<exception cref="OMException">
        ///	if in a bad state and <code>oToThrow</code> is <code>null</code>.
        ///</exception>

        protected internal void uninit(System.Exception oToThrow)
        {
            try
            {
                // Heartbeat, user timers and events are torn down before the channel is closed, so
                // none of their callbacks fire against a closed transport.
                if (isHeartbeatEnabled())
                {
                    disableHeartbeat();
                }
                removeTimers();
                try
                {
                    cancelEvents();
                }
                catch (OMException oExc)
                {
                    // Errors 11 and 7 from cancelling events are tolerated because an event may
                    // already have fired and left the map.
                    if (oExc.OMgetLastError() != 11 && oExc.OMgetLastError() != 7)
                    {
                        throw oExc;
                    }
                }
                try
                {
                    closeChannel();
                }
                catch (System.Exception)
                {
                }
				// The device list is copied first because removeDevice shrinks the live list;
				// failures on single devices are ignored so the rest are still removed.
				IList aList=new System.Collections.ArrayList(PRO_oPhysDvList);
				for(int ii=0;ii<aList.Count;ii++)
				{
                	try
                	{
                    	removeDevice((string) aList[ii]);
                	}
                	catch (System.Exception)
                	{
                	}
				}
                if (PRO_bQueued)
                {
                    try
                    {
                        PRO_oVerse.OMremoveQueue(PRO_sQueue);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                try
                {
                    PRO_oVerse.OMdisableTimer(PRO_sMetricsTimer);
                }
                catch (System.Exception)
                {
                }
                try
                {
                    PRO_oVerse.OMcloseTimer(PRO_sMetricsTimer);
                }
                catch (System.Exception)
                {
                }
                try
                {
                    PRO_oVerse.OMremoveTimer(PRO_sMetricsTimer);
                }
                catch (System.Exception)
                {
                }
                if (PRO_bHeartBeat)
                {
                    try
                    {
                        PRO_oVerse.OMdisableTimer(PRO_sHeartBeatTimer);
                    }
                    catch (System.Exception)
                    {
                    }
                    try
                    {
                        PRO_oVerse.OMcloseTimer(PRO_sHeartBeatTimer);
                    }
                    catch (System.Exception)
                    {
                    }
                    try
                    {
                        PRO_oVerse.OMremoveTimer(PRO_sHeartBeatTimer);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                try
                {
                    unsetEnc();
                }
                catch (System.Exception)
                {
                }
                try
                {
                    PRO_oVerse.OMremoveObject(PRO_sChannel + ":OmneChannel");
                }
                catch (System.Exception)
                {
                }
            }
            catch (System.Exception)
            {
                // Any teardown failure is reported as error 1 only when there is no constructor
                // exception to rethrow; that exception takes priority.
                if (oToThrow == null)
                {
                    throw OMErrors.OMcreate(1, this, "clean");
                }
            }
            if (oToThrow != null)
            {
                throw oToThrow;
            }
        }


        public static System.String statusDesc(int iStatus)
        {
            if (iStatus == OPEN)
            {
                return "open";
            }
            else if (iStatus == CLOSED)
            {
                return "closed";
            }
            else if (iStatus == IN_RECOVERY)
            {
                return "in recovery";
            }
            else
            {
                return "unknown";
            }
        }


        public string getEnvKey()
        {
            return this.PRO_sEnvKey;
        }

        public void setEnvKey(System.String sEnvKey)
        {
            this.PRO_sEnvKey = sEnvKey;
        }

        public void setHiBytes(long lBytes)
        {
            this.PRO_lHiMarkBytes = lBytes;
        }

        public void setLoBytes(long lBytes)
        {
            this.PRO_lLoMarkBytes = lBytes;
        }

        public void setHiMsgs(long lMsgs)
        {
            this.PRO_lHiMarkMsgs = lMsgs;
        }

        public void setLoMsgs(long lMsgs)
        {
            this.PRO_lLoMarkMsgs = lMsgs;
        }


        public override string ToString()
        {
            System.Text.StringBuilder oBuf = new System.Text.StringBuilder();
            int iStatus = this.getStatus();
            System.String sStatus = null;
            switch (iStatus)
            {

                case OmneChannel.OPEN:
                    sStatus = "open";
                    break;

                case OmneChannel.CLOSED:
                    sStatus = "closed";
                    break;

                case OmneChannel.IN_RECOVERY:
                    sStatus = "in recovery";
                    break;
            }
            oBuf.Append("OmneChannel[" + this.PRO_sChannel + "] started on " + OMMisc.OMgetFmtTime(this.PRO_oStartDate, 3) + " " + OMMisc.OMgetFmtTime(this.PRO_oStartDate, 1) + " <" + sStatus + ">");
            return oBuf.ToString();
        }


        /// <summary> Acquires the re-entrant channel lock for the current thread.
        ///</summary>
        ///<param name="bWait">A true/false values telling whether to wait on a locked section or not.
        ///</param>
        ///<returns> A true vaue if the locked is granted, and false if <code>bWait</code> is <code>false</code> and the lock couldn't be granted.
        ///</returns>

        protected internal bool getLock(bool bWait)
        {
            // The lock is a re-entrant count guarded by a short monitor; a thread that already
            // owns it just increments the count, and other threads poll every 100 ms while bWait
            // is true.
            while (true)
            {
                if (System.Threading.Monitor.TryEnter(PRO_oLockObj))
                {
                    if (PRO_iLock == 0)
                    {
                        PRO_iLock += 1;
                        PRO_oLockTh = System.Threading.Thread.CurrentThread;
                        System.Threading.Monitor.Exit(PRO_oLockObj);
                        return true;
                    }
                    else if (PRO_oLockTh.Equals(System.Threading.Thread.CurrentThread))
                    {
                        PRO_iLock += 1;
                        System.Threading.Monitor.Exit(PRO_oLockObj);
                        return true;
                    }
                    // The guard monitor is released before pausing, so the owning thread can call
                    // putLock while others wait.
                    System.Threading.Monitor.Exit(PRO_oLockObj);
                }
                if (!bWait)
                {
                    break;
                }
                OMMisc.OMpause(100);
            }
            return false;
        }


        /// <summary> Releases the channel lock.</summary>

        protected internal void putLock()
        {
            System.Threading.Monitor.Enter(PRO_oLockObj); try
            {
                // Each getLock must be matched by exactly one putLock; the owner is cleared only
                // when the count returns to zero.
                PRO_iLock -= 1;
                if (PRO_iLock == 0)
                {
                    PRO_oLockTh = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oLockObj);
            }
        }


        /// <summary> Common method to stop and remove all timers from a channel.</summary>
        ///<exception cref="OMException">
        ///	if any error from a called method other than stopping an already stopped timer.
        ///</exception>

        protected internal void removeTimers()
        {
            System.Collections.IList aList = new System.Collections.ArrayList();
            System.Collections.IEnumerator keyEnum = PRO_oTimerMap.Keys.GetEnumerator();
            while (keyEnum.MoveNext())
            {
                aList.Add(keyEnum.Current);
            }
            for (int ii = 0, iSize = aList.Count; ii < iSize; ii++)
            {
                System.String sTimer = (System.String)aList[ii];
                try
                {
                    stopTimer((System.String)sTimer);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() != 8)
                    {
                        throw oExc;
                    }
                }
                removeTimer((System.String)sTimer);
            }
        }


        /// <summary> Common method to cancel all events from a channel.</summary>
        ///<exception cref="OMException">
        ///	if any error from the called method.
        ///</exception>

        protected internal void cancelEvents()
        {
            System.Collections.IList aList = new System.Collections.ArrayList();
            System.Collections.IEnumerator keyEnum = PRO_oEventMap.Keys.GetEnumerator();
            while (keyEnum.MoveNext())
            {
                aList.Add(keyEnum.Current);
            }
            for (int ii = 0, iSize = aList.Count; ii < iSize; ii++)
            {
                cancelEvent((System.String)aList[ii]);
            }
        }


        /// <summary> Initialize all the channel data members, set up the callbacks,
        /// pages, metrics timer, optional queue and first device, and register
        /// the channel with the verse.
        ///</summary>
        ///<param name="sChannel">The name of the channel, non-<code>null</code>.
        ///</param>
        ///<param name="sDevice">The name of the transport.
        ///</param>
        ///<param name="sNmCB">Name of the callback to use if <code>oNmCB</code> is <code>null</code>.
        ///</param>
        ///<param name="oFnshOpnCB">The user callback to use for post open processing.
        ///</param>
        ///<param name="sFnshOpnCB">An encyclopedia reference for a user callback to use for post open processing.
        ///</param>
        ///<param name="oStrtClsCB">The user callback to use for pre close processing.
        ///</param>
        ///<param name="sStrtClsCB">An encyclopedia reference for a user callback to use for pre close processing.
        ///</param>
        ///<param name="bQueued">A true/false for using a queue.
        ///</param>
        ///<param name="sCertFile">The certificate file if in secure mode (optional).
        ///</param>
        ///<param name="sCertName">The certificate acceptance name if in secure mode (optional).
        ///</param>
        ///<param name="iFlowControl">The flow control type, one of NO_FLOW_CONTROL or THROTTLED_FLOW_CONTROL.
        ///</param>
        ///<param name="lThreshold">A positive size in bytes, required if <code>iFlowControl</code> is <code>THROTTLED_FLOW_CONTROL</code> .
        ///</param>
        ///<param name="oVerse">The <code>OMNEVerse</code> instance on which to allocate resources for this channel. Non-<code>null</code> .
        ///</param>
        ///<param name="oContext">An optional user context (may be <code>null</code>)
        /// This value is what is made available to the callbacks.
        ///</param>
        ///<exception cref="OMException">
        ///	if <code>sChannel</code> or <code>oVerse</code> are <code>null</code>
        ///</exception>
        ///<exception cref="OMException">
        ///	if bad flow control parameters
        ///</exception>
        ///<exception cref="OMException">
        ///	if bad encoding.
        ///</exception>

        protected internal virtual void initOmneChannel(System.String sChannel, System.String sDevice, System.String sProxyAddr, OMStdNmCB oNmCB, System.String sNmCB, OMStdOpenCloseCB oFnshOpnCB, System.String sFnshOpnCB, OMStdOpenCloseCB oStrtClsCB, System.String sStrtClsCB, bool bQueued, bool bSecure, System.String sCertFile, System.String sCertName, System.String sEnvKey, int iFlowControl, int iEncoding, long lThreshold, OMNEVerse oVerse, System.Object oContext)
        {
            OMEnc oCallbackEnc = null;
            OMPageEnc oPageEnc = null;
            OmneChannelRqRpCB oRqRpCb = null;
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                // A stream callback must come from either the object or the encyclopedia name.
                if (sChannel == null || oVerse == null || (sNmCB == null && oNmCB == null))
                {
                    throw OMErrors.OMcreate(11, this, "initOmneChannel");
                }
                else if (iFlowControl == THROTTLED_FLOW_CONTROL && lThreshold <= 0)
                {
                    throw OMErrors.OMcreate(6, this, "initOmneChannel");
                }
                else if (iEncoding != 2 && iEncoding != 3)
                {
                    throw OMErrors.OMcreate(6, this, "initOmneChannel");
                }
                else
                {
                    OMNEVerse PRO_oV;
                    // The verse is locked during initialisation, so two channels with the same
                    // name cannot both pass the registration check.
                    System.Threading.Monitor.Enter(PRO_oV = oVerse); try
                    {
                        //Do not register this object with its controller if it has already been
                        //registered.
                        System.String sName = sChannel + ":OmneChannel";
                        if (oVerse.OMfetchObject(sName) != null)
                        {
                            throw OMErrors.OMcreate(8, this, "initOmneChannel");
                        }
                        PRO_sEnvKey = sEnvKey;
                        PRO_sChannel = sChannel;
                        PRO_oPhysDvList = new System.Collections.ArrayList();
                        PRO_oTimerMap = new System.Collections.Hashtable();
                        PRO_oEventMap = new System.Collections.Hashtable();
                        PRO_oVerse = oVerse;
                        PRO_oContext = oContext;
                        PRO_sCurTransport = null;
                        PRO_sCurPhysDv = null;
                        PRO_bInRecovery = false;
                        PRO_bBroadcast = false;
                        PRO_bCleaned = false;
                        PRO_iFlowControl = iFlowControl;
                        PRO_lMemThreshold = lThreshold;
                        PRO_lDiskThreshold = lThreshold;
                                        PRO_bSecure = bSecure;
                                        PRO_iEncoding = iEncoding;
                                        PRO_sCertFile = sCertFile;
                                        PRO_sCertName = sCertName;
                        PRO_sProxyAddr = sProxyAddr;
                        PRO_sRecoveryTimer = null;
                        PRO_oOpenBuffer = new OMByteBuffer();
                        PRO_oCloseBuffer = new OMByteBuffer();
                        PRO_oOpenMsgList = new System.Collections.ArrayList();
                        PRO_oCloseMsgList = new System.Collections.ArrayList();
                        PRO_oMeters = new OmneChannelMeters();
                        PRO_oLifeTimeMeters = new OmneChannelMeters();
                        PRO_oOpenMeters = new OmneChannelMeters();
                        PRO_oCloseMeters = new OmneChannelMeters();
                        PRO_oStartDate = System.DateTime.Now;
                        PRO_sHeartBeatRq = HEARTBEAT;
                        PRO_oEventObserver = new UserEventObserver();
                        PRO_oMsgStore = null;
                        PRO_oLockObj = new System.Object();
                        PRO_oMsgStoreLock = new System.Object();
                        PRO_oQueueMeters = new OMQueueMeters();
                        //Register this package with the pages and callbacks encyclopaedias.
                        try
                        {
                            oPageEnc = PRO_oVerse.OMgetPageEnc("pages_encyclopaedia");
                            oPageEnc.OMaddPackage(PACKAGE_PREFIX + ".omnechannel");
                        }
                        catch (OMException oExc)
                        {
                            // OM_PKG_EXISTS means the package is already registered by another channel
                            // and is ignored.
                            if (oExc.OMgetLastError() != OMErrors.OM_PKG_EXISTS)
                            {
                                throw oExc;
                            }
                        }
                        try
                        {
                            oCallbackEnc = PRO_oVerse.OMgetCallbackEnc("callbacks_encyclopaedia");
                            oCallbackEnc.OMaddPackage(PACKAGE_PREFIX + ".omnechannel");
                        }
                        catch (OMException oExc)
                        {
                            if (oExc.OMgetLastError() != OMErrors.OM_PKG_EXISTS)
                            {
                                throw oExc;
                            }
                        }
                        //Set-up the user callback, associating it with the encyclopaedia.
                        if (oNmCB != null)
                        {
                            PRO_oNmCB = oNmCB;
                            //Associate a verse object with this packaged-callback.
                            PRO_oNmCB.OMsetController(PRO_oVerse);
                        }
                        else
                        {
                            try
                            {
                                PRO_oNmCB = (OMStdNmCB)createCB("callbacks_encyclopaedia", sNmCB, 4);
                            }
                            catch (OMException oExc)
                            {
                                throw OMErrors.OMappend(oExc, 1004, this, "OmneChannel");
                            }
                        }
                        // Only a callback of type OmneChannelRqRpCB is bound to the channel; any
                        // other callback type is accepted unchanged.
                        try
                        {
                            oRqRpCb = (OmneChannelRqRpCB)PRO_oNmCB;
                            oRqRpCb.setChannel(this);
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                        if (oFnshOpnCB != null)
                        {
                            PRO_oFnshOpnCB = oFnshOpnCB;
                        }
                        else if (sFnshOpnCB != null)
                        {
                            try
                            {
                                PRO_oFnshOpnCB = (OMStdOpenCloseCB)createCB("callbacks_encyclopaedia", sFnshOpnCB, 5);
                            }
                            catch (OMException oExc)
                            {
                                throw OMErrors.OMappend(oExc, 1004, this, "OmneChannel");
                            }
                        }
                        if (oStrtClsCB != null)
                        {
                            PRO_oStrtClsCB = oStrtClsCB;
                        }
                        else if (sStrtClsCB != null)
                        {
                            try
                            {
                                PRO_oStrtClsCB = (OMStdOpenCloseCB)createCB("callbacks_encyclopaedia", sStrtClsCB, 5);
                            }
                            catch (OMException oExc)
                            {
                                throw OMErrors.OMappend(oExc, 1004, this, "OmneChannel");
                            }
                        }
                        //Add callbacks and pages from this package.
                        addCallbacks(oCallbackEnc);
                        addPages(oPageEnc);
                        PRO_sMetricsTimer = PRO_sChannel + ":metrics_log_timer";
                        PRO_sHeartBeatTimer = PRO_sChannel + ":heartbeat_timer";
                        try
                        {
                            PRO_oVerse.OMaddTimer(PRO_sMetricsTimer, (System.String)null, METRICS_TIMER_FREQ, "callbacks_encyclopaedia", METRICS_TIMER_CB, (string)null, (string)null, (System.Object)this);
                            PRO_oVerse.OMopenTimer(PRO_sMetricsTimer);
                            PRO_oVerse.OMenableTimer(PRO_sMetricsTimer);
                            if (bQueued)
                            {
                                PRO_bQueued = true;
                                PRO_sQueue = PRO_sChannel + ":service_queue";
                                PRO_oVerse.OMaddQueue(PRO_sQueue, (System.String)null, "callbacks_encyclopaedia", "omnechannel_stream_callback", (string)null, (string)null, (System.Object)this);
                            }
                            else
                            {
                                PRO_sQueue = null;
                                PRO_bQueued = false;
                            }
                            if (sDevice != null && sDevice.Length != 0)
                            {
                                addDevice(sDevice);
                            }
                            // The channel is stored in the verse last, so it is registered only
                            // once every earlier step has succeeded.
                            PRO_oVerse.OMstoreObject(sName, this);
                        }
                        catch (OMException oExc)
                        {
                            throw OMErrors.OMappend(oExc, 1004, this, "OmneChannel");
                        }
						OMMisc.OMappendVersion("OmneChannel", OMNECHANNEL_VERSION);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(PRO_oV);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }


        /// <summary> Opens the channel.</summary>
        ///<param name="bRecover">A true/false value on whether to enter recovery or throw an exception if a problem is encountered.</param>
        ///<exception cref="OMException">
        ///	if any exception is encountered rethrow.
        ///</exception>

        protected internal virtual void open(bool bRecover)
        {
            OmneChannel PRO_oTHIS;
            System.Threading.Monitor.Enter(PRO_oTHIS = this); try
            {
                System.String sTransport = getTransport(PRO_iCurDv);
                System.String sPhysDv = getPhysicalDevice(PRO_iCurDv);
                /*
                * must set booleans before open is attempted
                * cannot rely on device name since it may remain set 
                * after failed connects
                */
                PRO_bInRecovery = true;
                PRO_bExtinguish = false;
                PRO_sCurTransport = sTransport;
                PRO_sCurPhysDv = sPhysDv;
                OMDeviceInfo oDvInfo;
                try
                {
                    setTraceEnv();
                    if (PRO_bSecure)
                    {
                        PRO_oVerse.OMopenSslClient(sTransport);
                    }
                    else
                    {
                        PRO_oVerse.OMopenClient(sTransport);
                    }
                }
                catch (OMException oExc)
                {
                    // Error 8 from the open is treated as the transport already being open and the
                    // open continues; any other error clears the current transport and either
                    // hands the device to recovery or rethrows.
                    if (oExc.OMgetLastError() != 8)
                    {
                        PRO_sCurTransport = null;
                        PRO_sCurPhysDv = null;
                        if (bRecover)
                        {
                            oDvInfo = PRO_oVerse.OMgetDeviceInState(sTransport, 8, 2, false);
                            if (oDvInfo == null)
                            {
                                throw OMErrors.OMcreate(11, this, "open");
                            }
                            else
                            {
                                updateTimeOffSet( ((OMIODeviceInfo)oDvInfo).OMtimeOffsets (), ((OMIODeviceInfo)oDvInfo).OMtimeOffset() );
                            }
                            //wait until recovered
                            if (oDvInfo.OMgetState() == 2)
                            {
                                PRO_sRecoveryTimer = sTransport + ":recover";
                                oDvInfo.OMsetRecoveryFlag();
                                PRO_oVerse.OMpostNotify(sTransport);
                            }
                            return ;
                        }
                        else
                        {
                            throw OMErrors.OMappend(oExc, 1009, this, "open");
                        }
                    }
                }
                finally
                {
                    // The trace environment is always restored after the attempt, including on
                    // failure, so suppressed trace settings never leak past a single open attempt.
                    unsetTraceEnv();
                }
                try
                {
                    PRO_oVerse.OMenableInput(sTransport);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() != 8)
                    {
                        PRO_sCurTransport = null;
                        PRO_sCurPhysDv = null;
                        if (bRecover)
                        {
                            oDvInfo = PRO_oVerse.OMgetDeviceInState(sTransport, 8, 2, false);
                            if (oDvInfo == null)
                            {
                                throw OMErrors.OMcreate(11, this, "open");
                            }
                            //wait until recovered
                            if (oDvInfo.OMgetState() == 2)
                            {
                                PRO_sRecoveryTimer = sTransport + ":recover";
                                oDvInfo.OMsetRecoveryFlag();
                                PRO_oVerse.OMpostNotify(sTransport);
                            }
                            return ;
                        }
                        else
                        {
                            throw OMErrors.OMappend(oExc, 1009, this, "open");
                        }
                    }
                }
                try
                {
                    PRO_oVerse.OMenableOutput(sTransport);
                }
                catch (OMException oExc)
                {
                    if (oExc.OMgetLastError() != 8)
                    {
                        PRO_sCurTransport = null;
                        PRO_sCurPhysDv = null;
                        if (bRecover)
                        {
                            oDvInfo = PRO_oVerse.OMgetDeviceInState(sTransport, 8, 2, false);
                            if (oDvInfo == null)
                            {
                                throw OMErrors.OMcreate(11, this, "open");
                            }
                            //wait until recovered
                            if (oDvInfo.OMgetState() == 2)
                            {
                                PRO_sRecoveryTimer = sTransport + ":recover";
                                oDvInfo.OMsetRecoveryFlag();
                                PRO_oVerse.OMpostNotify(sTransport);
                            }
                            return ;
                        }
                        else
                        {
                            throw OMErrors.OMappend(oExc, 1009, this, "open");
                        }
                    }
                }

				// The device state is re-read after input and output are enabled so the time
				// offsets gathered during the connect are folded into the channel average.
				oDvInfo = PRO_oVerse.OMgetDeviceInState( sTransport, 8, 2, false );
				if( oDvInfo == null )
				{
					throw OMErrors.OMcreate( 11, this, "open" );
				}
				else
				{
					updateTimeOffSet( ((OMIODeviceInfo)oDvInfo).OMtimeOffsets (), ((OMIODeviceInfo)oDvInfo).OMtimeOffset()  );
				}
				// The names are assigned again and recovery is cleared only after every step
				// succeeded; getStatus reports OPEN from a non-null current transport.
				PRO_sCurTransport = sTransport;
				PRO_sCurPhysDv = sPhysDv;
				PRO_bInRecovery = false;
            }
            finally
            {
                System.Threading.Monitor.Exit(PRO_oTHIS);
            }
        }



        protected internal void updateTimeOffSet(OMNM oNm)
        {
        	int iRpTimeFields=oNm.OMgetFieldCount(32752);
        	// The reply needs two time fields on 32752 and one each on 50100 and 50101; a message
        	// lacking any of them adds nothing to the average.
        	if(iRpTimeFields < 2)
        	{
        		return;
        	}
        	if(oNm.OMgetFieldCount(50100) == 0)
        	{
        		return;
        	}
        	if(oNm.OMgetFieldCount(50101) == 0)
        	{
        		return;
        	}
        	System.String sStartRp=oNm.OMgetDataString(32752,0);
        	System.String sSndRp=oNm.OMgetDataString(32752,1);
        	System.String sStartRq=oNm.OMgetDataString(50100,0);
        	System.String sSndRq=oNm.OMgetDataString(50101,0);
        	long lStartRq=System.Convert.ToInt64(sStartRq);
        	long lSndRq=System.Convert.ToInt64(sSndRq);
        	long lStartRp=System.Convert.ToInt64(sStartRp);
        	long lSndRp=System.Convert.ToInt64(sSndRp);
        	System.DateTime oNow=System.DateTime.Now;
        	System.DateTime oLocal=oNow.ToUniversalTime();
        	// Ticks since the Unix epoch in UTC are turned into milliseconds; 621355968000000000
        	// is the tick count at 1970-01-01.
        	long lN=(oLocal.Ticks-621355968000000000L)/10000L;
        	// lX is whole seconds and lJ the sub-second remainder in microseconds, e.g. lN =
        	// 1700000000123 gives lX = 1700000000 and lJ = 123000.
        	long lX=lN/1000L;
        	long lJ=(lN%1000L)*1000;
        	// Each elapsed time is seconds plus a microsecond fraction, measured from the request
        	// and reply timestamps carried in the message to now.
        	double dJT1=((double)(lX-lStartRq))+((double)(lJ-lSndRq))/1000000.0;
        	double dJT2=((double)(lX-lStartRp))+((double)(lJ-lSndRp))/1000000.0;
        	// Half the elapsed time since the reply timestamp is taken as the one-way delay; the
        	// offset is that minus the elapsed time since the request, e.g. dJT1 = 0.4 and dJT2 =
        	// 0.2 give 0.1 - 0.4 = -0.3 seconds.
        	double dToAv=dJT2/2.0;
        	double dOffSet=dToAv-dJT1;
        	//Store a moving total of the time offsets
        	PRO_dTotalOffSet+=dOffSet;
        	PRO_iTimeOffSets++;
        }

		/// <summary> Checks the message to see if it is determined to be a heartbeat message.</summary>
		///<param name="oNm">The message to check.
		///</param>
		///<returns> This method returns a True/False condition as to whether the message is a heartbeat.
		///</returns>

		protected internal bool procHeartBeat( OMNM oNm )
		{
			if( oNm.OMgetFieldCount( 32767) == 0 )
			{
				return false;
			}
			System.String sID = (System.String)oNm.OMgetDataString( 32767, 0 );
			if( sID == null || PRO_sHeartBeatRq == null )
			{
				return false;
			}
			if( sID.CompareTo( PRO_sHeartBeatRq ) != 0 )
			{

				return false;
			}
			updateTimeOffSet( oNm );
			return true;
        }
        
        protected void updateTimeOffSet(int iCount,double dOffSet)
        {
					// The device reports a count and an average, so the average is weighted back
					// into a sum; e.g. 3 offsets averaging 0.5 add 1.5 to the total and 3 to the
					// count.
					PRO_iTimeOffSets+=iCount;
        	PRO_dTotalOffSet+=dOffSet*iCount;
        }
        
        public int timeOffsets()
        {
        	return PRO_iTimeOffSets;
        }
        
        public double timeOffset()
        {
        	// With no measurements the offset is reported as 0.0 rather than dividing by zero.
        	if(PRO_iTimeOffSets > 0)
        	{
        		return PRO_dTotalOffSet/PRO_iTimeOffSets;
        	}
        	return 0.0;
        }

		protected internal bool inRecoverTrace() 
		{
			// Both values zero means trace filtering is off and every recovery attempt is traced.
			if( PRO_iRecoverTrace == 0 && PRO_iRecoverTraceBatch == 0 )
			{
				return true;
			}
			// The attempt number modulo the batch size picks the position in the batch, e.g. 2 of
			// every 10 traces positions 0 to 2 here; setTraceEnv uses a strict less-than and so
			// traces only positions 0 and 1.
			int iBatch=PRO_iRecoverAttempts % PRO_iRecoverTraceBatch;
			if( iBatch <= PRO_iRecoverTrace )
			{
				return true;
			}
			return false;
		}

		protected internal void setTraceEnv()
		{
			if( PRO_iRecoverTrace == 0 && PRO_iRecoverTraceBatch == 0 )
			{
				return;
			}
			// Attempts inside the traced part of the batch restore the trace settings; the rest
			// mark them disabled through a reversible suffix that unsetTraceEnv undoes.
			int iBatch = PRO_iRecoverAttempts % PRO_iRecoverTraceBatch;
			if( iBatch < PRO_iRecoverTrace )
			{
				// reset for this attempt
				resetTraceEnv( "MML_TRACE_BLACK_LISTING" );
				resetTraceEnv( "MML_TRACE_RESOLVER" );
				resetTraceEnv( "MML_TRACE_HOSTNAME" );
				resetTraceEnv( "MML_TRACE_DNS" );
				resetTraceEnv( "MML_TRACE_CERT_VALIDATION" );
				resetTraceEnv( "MML_TRACE_TIMED_DEVICE_OPENING" );
				resetTraceEnv( "MML_TRACE_CHANNEL_EVENT" );
			}
			else
			{
				//clear for this attempt
				clearTraceEnv( "MML_TRACE_BLACK_LISTING" );
				clearTraceEnv( "MML_TRACE_RESOLVER" );
				clearTraceEnv( "MML_TRACE_HOSTNAME" );
				clearTraceEnv( "MML_TRACE_DNS" );
				clearTraceEnv( "MML_TRACE_CERT_VALIDATION" );
				clearTraceEnv( "MML_TRACE_TIMED_DEVICE_OPENING" );
				clearTraceEnv( "MML_TRACE_CHANNEL_EVENT" );
			}
		}

		protected void unsetTraceEnv()
		{
			resetTraceEnv( "MML_TRACE_BLACK_LISTING" );
			resetTraceEnv( "MML_TRACE_RESOLVER" );
			resetTraceEnv( "MML_TRACE_HOSTNAME" );
			resetTraceEnv( "MML_TRACE_DNS" );
			resetTraceEnv( "MML_TRACE_CERT_VALIDATION" );
			resetTraceEnv( "MML_TRACE_TIMED_DEVICE_OPENING" );
			resetTraceEnv( "MML_TRACE_CHANNEL_EVENT" );
		}

		protected void resetTraceEnv( System.String sEnv )
		{
			System.String sVal = OMMisc.OMgetEnv( this.PRO_sEnvKey, sEnv );
			if( sVal == null )
			{
				return;
			}
			// Only the "_disabled" variants are rewritten, so a value the user set to anything
			// else is left as it is.
			if( sVal.CompareTo( "yes_disabled" ) == 0 )
			{
				OMMisc.OMsetEnv( this.PRO_sEnvKey, sEnv, "yes" );
			}
			else if( sVal.CompareTo( "no_disabled" ) == 0 )
			{
				OMMisc.OMsetEnv( this.PRO_sEnvKey, sEnv, "no" );
			}
		}

		protected void clearTraceEnv( System.String sEnv )
		{
			System.String sVal = OMMisc.OMgetEnv( this.PRO_sEnvKey, sEnv );
			if( sVal == null )
			{
				return;
			}
			// Only plain "yes" or "no" are marked disabled, so calling this twice leaves the value
			// unchanged.
			if( sVal.CompareTo( "yes" ) == 0 )
			{
				OMMisc.OMsetEnv( this.PRO_sEnvKey, sEnv, "yes_disabled" );
			}
			else if( sVal.CompareTo( "no" ) == 0 )
			{
				OMMisc.OMsetEnv( this.PRO_sEnvKey, sEnv, "no_disabled" );
			}
		}

		/// <summary> Get the name of the transport at the given index.</summary>
		///<param name="iIndex">A zero or larger value.
		///</param>
		///<exception cref="OMException">
		///	if index is out-of-range.
		///</exception>

		protected internal virtual System.String getTransport(int iIndex)
		{
			try
			{
				return PRO_sChannel + "=>" + (System.String)PRO_oPhysDvList[iIndex];
			}
			catch (System.IndexOutOfRangeException)
			{
				throw OMErrors.OMcreate(11, this, "getTransport");
			}
			catch (System.ArgumentOutOfRangeException)
			{
				throw OMErrors.OMcreate(11, this, "getTransport");
			}
		}


		/// <summary> Get the name of the physical device at the given index.</summary>
		///<param name="iIndex">A zero or larger value.
		///</param>
		///<exception cref="OMException">
		///	if index is out-of-range.
		///</exception>

		protected internal virtual System.String getPhysicalDevice(int iIndex)
		{
			try
			{
				return (System.String)PRO_oPhysDvList[iIndex];
			}
			catch (System.IndexOutOfRangeException)
			{
				throw OMErrors.OMcreate(11, this, "getPhysicalDevice");
			}
			catch (System.ArgumentOutOfRangeException)
			{
				throw OMErrors.OMcreate(11, this, "getPhysicalDevice");
			}
		}


		/// <summary> Create a pre-packaged user callback.</summary>
		///<param name="sEnc">The name of the encyclopedia containing the callback.
		///</param>
		///<param name="sCallback">The name of the callback in the encyclopedia.
		///</param>
		///<param name="iType">The type of the callback we are expecting to get.
		///</param>
		///<exception cref="OMException">
		///	if callback is not of the expected type.
		///</exception>

		protected internal virtual OMStdCB createCB(System.String sEnc, System.String sCallback, int iType)
		{
			OMEnc oEnc = PRO_oVerse.OMgetCallbackEnc(sEnc);
			OMStdCB oCallback = (OMStdCB)oEnc.OMgetObject(sCallback);
			// The callback type must match, 4 for a stream callback and 5 for an open or close
			// callback.
			if (oCallback.OMgetType() != iType)
			{
				throw OMErrors.OMcreate(6, this, "createCallback");
			}
			oCallback.OMsetController(PRO_oVerse);
			return oCallback;
		}


		/// <summary> Extinguishes the recovery state timer. This method calls
		/// <code>extinguishTimer</code>.
		///</summary>
		///<param name="sTimer">A named timer to disable.
		///</param>

		protected internal virtual void extinguishRcvryTimer(System.String sTimer)
		{
			PRO_sRecoveryTimer = null;
			PRO_bInRecovery = false;
			extinguishTimer(sTimer);
		}


		/// <summary> Disable, close and remove the named timer.</summary>
		///<param name="sTimer">A named timer.
		///</param>
		///<exception cref="OMException">
		///	if an exception other than logical.
		///</exception>

		protected internal virtual void extinguishTimer(System.String sTimer)
		{
			//Ignore errors caused by the timer not existing or being already closed.
			OMDeviceInfo oTimerInfo = PRO_oVerse.OMgetDeviceInState(sTimer, 8, 1, false);
			// A timer the verse does not know is treated as already gone.
			if (oTimerInfo == null)
			{
				// device not found
				return ;
			}
			try
			{
				PRO_oVerse.OMdisableTimer(sTimer);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
			try
			{
				PRO_oVerse.OMcloseTimer(sTimer);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 9 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
			try
			{
				PRO_oVerse.OMremoveTimer(sTimer);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11 && oExc.OMgetLastError() != 9)
				{
					throw oExc;
				}
			}
		}


		/// <summary> Common method to disable and close the current queue in use by the channel.</summary>
		///<exception cref="OMException">
		///	if any error from called method other that disabling an already disabled queue or closing an already closed queue.
		///</exception>

		protected internal virtual void disableAndStopQueue()
		{
			try
			{
				PRO_oVerse.OMdisableQueue(PRO_sQueue);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
			try
			{
				PRO_oVerse.OMcloseQueue(PRO_sQueue);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
		}


		/// <summary> Common method to disable and close the current transport in use by the channel.</summary>
		///<exception cref="OMException">
		///	if any error from called method other that disabling an already disabled transport or closing an already closed transport.
		///</exception>

		protected internal virtual void disableAndStopClient()
		{
			try
			{
				PRO_oVerse.OMdisableOutput(PRO_sCurTransport);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
			try
			{
				PRO_oVerse.OMdisableInput(PRO_sCurTransport);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
			try
			{
				try
				{
					PRO_oVerse.OMcloseClient(PRO_sCurTransport);
				}
				catch (OMException oExc)
				{
					if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
					{
						throw oExc;
					}
				}
			}
			finally
			{
				// The channel state is reset even when closing the client fails, so the channel
				// always ends up closed and the device index goes back to the first device.
				PRO_sCurTransport = null;
				PRO_sCurPhysDv = null;
				PRO_iCurDv = 0;
				PRO_bSuspended = false;
				if (PRO_bQueued)
				{
					disableAndStopQueue();
				}
				PRO_lChCloseCount += 1;
			}
		}


		/// <summary> Disable input from the current transport in use by the channel.</summary>
		///<exception cref="OMException">
		///	if any error from called method other that disabling an already disabled transport.
		///</exception>

		protected internal virtual void disableInput()
		{
			try
			{
				PRO_oVerse.OMdisableInput(PRO_sCurTransport);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
		}


		/// <summary> Enable input (allow message receipt) from the current transport in use by the channel.</summary>
		///<exception cref="OMException">
		///	if any error from called method other that enabling an already enabled transport.
		///</exception>

		protected internal virtual void enableInput()
		{
			try
			{
				PRO_oVerse.OMenableInput(PRO_sCurTransport);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8 && oExc.OMgetLastError() != 7 && oExc.OMgetLastError() != 11)
				{
					throw oExc;
				}
			}
		}


		/// <summary> Delete the current message store if it exists.</summary>

		protected internal void deleteStore()
		{
			if (PRO_oMsgStore != null)
			{
				PRO_oMsgStore.OMdelete();
			}
			PRO_oMsgStore = null;
		}


		/// <summary> Add the callback names to the callback encyclopedia - ignore exceptions if already added.</summary>
		///<param name="oCallbackEnc"> The callback encyclopedia.
		///</param>

		protected internal virtual void addCallbacks(OMEnc oCallbackEnc)
		{
			addIfAbsent(oCallbackEnc, "omnechannel_finish_open_callback");
			addIfAbsent(oCallbackEnc, "omnechannel_queue_callback");
			addIfAbsent(oCallbackEnc, "omnechannel_salvager_callback");
			addIfAbsent(oCallbackEnc, "omnechannel_start_close_callback");
			addIfAbsent(oCallbackEnc, "omnechannel_stream_callback");
			addIfAbsent(oCallbackEnc, METRICS_TIMER_CB);
			addIfAbsent(oCallbackEnc, HEARTBEAT_TIMER_CB);
			addIfAbsent(oCallbackEnc, USER_TIMER_CB);
			addIfAbsent(oCallbackEnc, "OmneChannelRqRpCB");
		}


		/// <summary> Add the pages names to the pages encyclopedia - ignore exceptions if
		/// already added.
		///</summary>
		///<param name="oPageEnc"> The pages encyclopedia.
		///</param>

		protected internal virtual void addPages(OMEnc oPageEnc)
		{
			addIfAbsent(oPageEnc, "display_channel_info");
			addIfAbsent(oPageEnc, "display_channel_meters");
			addIfAbsent(oPageEnc, "display_channel_rates");
			addIfAbsent(oPageEnc, "reset_channel_meters");
			addIfAbsent(oPageEnc, "display_open_messages");
			addIfAbsent(oPageEnc, "display_close_messages");
			addIfAbsent(oPageEnc, "open_channel");
			addIfAbsent(oPageEnc, "close_channel");
			addIfAbsent(oPageEnc, "add_channel_transport");
			addIfAbsent(oPageEnc, "remove_channel_transport");
			addIfAbsent(oPageEnc, "change_channel_recover_frequency");
			addIfAbsent(oPageEnc, "change_channel_init_recover_frequency");
			addIfAbsent(oPageEnc, "enable_channel_throttling");
			addIfAbsent(oPageEnc, "disable_channel_throttling");
			addIfAbsent(oPageEnc, "suspend_channel_input");
			addIfAbsent(oPageEnc, "resume_channel_input");
			addIfAbsent(oPageEnc, "clear_open_messages");
			addIfAbsent(oPageEnc, "clear_close_messages");

			addIfAbsent(oPageEnc, "enable_channel_broadcast");
			addIfAbsent(oPageEnc, "disable_channel_broadcast");
			addIfAbsent(oPageEnc, "set_input_clone");
			addIfAbsent(oPageEnc, "set_output_clone");
			addIfAbsent(oPageEnc, "unset_input_clone");
			addIfAbsent(oPageEnc, "unset_output_clone");

			addIfAbsent(oPageEnc, "send_channel_data");
			addIfAbsent(oPageEnc, "enable_channel_heartbeat");
			addIfAbsent(oPageEnc, "disable_channel_heartbeat");
			addIfAbsent(oPageEnc, "set_heartbeat_request");

			addIfAbsent(oPageEnc, "set_channel_enc");
			addIfAbsent(oPageEnc, "unset_channel_enc");

			addIfAbsent(oPageEnc, "send_self_data");
			addIfAbsent(oPageEnc, "enable_tracing_channel_meters");
			addIfAbsent(oPageEnc, "disable_tracing_channel_meters");
			addIfAbsent(oPageEnc, "set_channel_recovery_trace");
			addIfAbsent(oPageEnc, "clear_channel_recovery_trace");
			addIfAbsent(oPageEnc, "set_channel_env_key");
			addIfAbsent(oPageEnc, "set_channel_high_watermark_bytes");
			addIfAbsent(oPageEnc, "set_channel_low_watermark_bytes");
			addIfAbsent(oPageEnc, "set_channel_high_watermark_msgs");
			addIfAbsent(oPageEnc, "set_channel_low_watermark_msgs");
		}


		/// <summary> Add if absent. Note the already-exists exception is ignored, so that users may call
		/// a second time.
		///</summary>
		///<param name="oEnc">An encyclopedia to contain the new references.
		///</param>
		///<param name="sLexRef">The lexical reference to add into the encyclpedia.
		///</param>

		protected internal void addIfAbsent(OMEnc oEnc, System.String sLexRef)
		{
			try
			{
				oEnc.OMaddPageRef(sLexRef);
			}
			catch (OMException oExc)
			{
				if (oExc.OMgetLastError() != 8)
				{
					throw oExc;
				}
			}
		}



		/// <summary> Adds an open or close sequence message.</summary>
		///<param name="oNm">A sequence that must be non-<code>null</code>.
		///</param>
		///<param name="iWhen">An indictor as to when the message is being inserted in the channel.
		///</param>

		protected internal virtual void addInitMsg(OMNM oNm, int iWhen)
		{
			OMByteBuffer oBuff = new OMByteBuffer();
			OMMessage oMsg = oNm.OMwriteMsg();
			if (iWhen == EV_OPEN)
			{
				measure(oMsg, PRO_oOpenMeters);
			}
			else
			{
				measure(oMsg, PRO_oCloseMeters);
			}
			oBuff.OMappend(oMsg.OMgetBuffer());
			// Add open-sequence msgs to the list of open-sequence msgs and
			// to the aggregate open-sequence byte buffer
			if (iWhen == EV_OPEN)
			{
				PRO_oOpenMsgList.Add(oMsg);
				PRO_oOpenBuffer.OMappend(oBuff);
				// A new open message is also sent at once on an open channel; a send failure is
				// ignored because the message is still kept in the sequence.
				if (PRO_sCurTransport != null)
				{
					try
					{
						sendMsg(oNm);
					}
					catch (OMException)
					{
					}
				}
			}
				// Add close-sequence msgs to the current list of close-sequence
				// msgs and to the aggregate close-sequence byte buffer
			else if (iWhen == EV_CLOSE)
			{
				PRO_oCloseMsgList.Add(oMsg);
				PRO_oCloseBuffer.OMappend(oBuff);
			}
		}


		/// <summary> Update the meters.</summary>
		///<param name="oMsg">A non-<code>null</code> message byte-buffer.
		///</param>
		///<param name="oMeters">Meters to update.
		///</param>

		protected internal void measure(OMMessage oMsg, OmneChannelMeters oMeters)
		{
			OMNM oNm = new OMNM(oMsg);
			bool bMore = oNm.OMfirst();
			while (bMore)
			{
				long lNmByteLen = oNm.OMgetCurMsgLen();
				if (lNmByteLen > oMeters.getLargestMsgSent())
				{
					oMeters.setLargestMsgSent(lNmByteLen);
				}
				if (oNm.OMgetFieldCount(32767) > 0)
				{
					oMeters.incRpsSent();
				}
				else if (oNm.OMgetFieldCount(0) > 0)
				{
					/* has 0 RQ */
					if (oNm.OMgetDataItem(0, 0) != null)
					{
						oMeters.incRqsSent();
					}
					else
					{
						oMeters.incImplicitRqsSent();
					}
				}
				else
				{
					/* neither RP nor RQ */
					oMeters.incElseSent();
					if (oNm.OMgetNumberOfFields() == 0)
					{
						oMeters.incEmptySent();
					}
				}
				oMeters.incMsgsSent();
				oMeters.OMincBytesSent(lNmByteLen);
				bMore = oNm.OMnext();
			}
		}


		/// <summary> Notifies a caller when a connection level event occurs.</summary>
		///<param name="sDevice">If non-<code>null</code> a transport name.
		///</param>
		///<param name="iWhere">The connection event in progress while the listener is called.
		///</param>
		///<param name="iEvent">The event that occured we are notifying about.
		///</param>

		protected internal void notifyCaller(System.String sDevice, int iWhere, int iEvent)
		{
			if (PRO_oConnectionListener != null)
			{
				// PRO_iWhere marks the notification in progress so openChannel and closeChannel
				// can refuse re-entrant calls; it is reset even if the listener throws.
				PRO_iWhere = iWhere;
				try
				{
					try
					{
						PRO_oConnectionListener.statusChange(new OMConnectionEvent(sDevice, iEvent));
					}
					catch (System.Exception)
					{
					}
				}
				finally
				{
					PRO_iWhere = 0;
				}
			}
		}


		/// <summary> Gets the queue meters for this queue.</summary>
		///<returns> The queue meters for the channel.
		///</returns>
		///<exception cref="OMException">
		///	if the queue name is null.
		///</exception>

		protected internal OMQueueMeters getQueueMeters()
		{
			if (PRO_sQueue == null)
			{
				throw OMErrors.OMcreate(11, this, "getQueueMeters");
			}
			else
			{
				OMDeviceInfo oDskInfo = PRO_oVerse.OMgetDeviceInState(PRO_sQueue, 8, 4, false);
				return ((OMQueueDeviceInfo)oDskInfo).OMgetQueueMeters();
			}
		}


		/// <summary> Write out a message to the disk store.</summary>
		///<param name="oMsg">The non-<code>null</code> message to write out to disk.
		///</param>

		protected internal void queueToDisk(OMMessage oMsg)
		{
			if (PRO_oMsgStore == null)
			{
				// Each new store gets a new number, so a store being drained never shares a name
				// with the one being filled.
				PRO_oMsgStore = new OMMsgStore(PRO_sChannel + "_data_queue_" + PRO_lDataQueueNum++);
			}
			PRO_oMsgStore.OMputRec(PRO_lRecNum, oMsg.OMgetBuffer());
			PRO_lRecNum++;
			PRO_bRedirect = true;
		}


		/// <summary> Fill the queue from the disk store for subsequent delivery to the application.</summary>

		protected internal void fillQueue()
		{
			OMMsgStore oNewStore = null;
			if (PRO_bRedirect == false || PRO_oMsgStore == null)
			{
				return;
			}
			OMMsgStoreMeters oStoreMeters = PRO_oMsgStore.OMgetMeters();
			long lStores = oStoreMeters.OMgetStores();
			long lNums = 0;
			long lBytes = 0;
			OMMsgStoreEntry oEntry = PRO_oMsgStore.OMgetFirstRec();
			while (oEntry != null)
			{
				OMMessage oMsg = new OMMessage(oEntry.OMgetBuf(), true);
				lBytes += oMsg.OMgetMsgLen();
				PRO_oVerse.OMaddToQueue(PRO_sQueue, oMsg);
				lNums++;
				// Refilling stops once at least PRO_lDiskThreshold bytes are queued, so one batch
				// may go over the threshold by one message.
				if (lBytes >= PRO_lDiskThreshold)
				{
					break;
				}
				oEntry = PRO_oMsgStore.OMgetNextRec();
			}
			PRO_lRecNum = 0;
			// Records not yet queued are copied to a new store starting from record 0; when
			// everything has been drained, redirecting is switched off.
			if (lNums < lStores)
			{
				oNewStore = new OMMsgStore(PRO_sChannel + "_data_queue_" + PRO_lDataQueueNum++);
				while ((oEntry = PRO_oMsgStore.OMgetNextRec()) != null)
				{
					oNewStore.OMputRec(PRO_lRecNum, oEntry.OMgetBuf());
					PRO_lRecNum++;
				}
				PRO_oMsgStore.OMdelete();
				PRO_oMsgStore = oNewStore;
			}
			else
			{
				PRO_oMsgStore.OMreset();
				PRO_bRedirect = false;
			}
		}


		/// <summary> Cleans the channel when the object is garbage collected.</summary>

		~OmneChannel()
		{
			// The finalizer calls clean, whose errors are swallowed because an exception cannot be
			// handled on the finalizer thread.
			Finalizer();
		}


		/// <summary> Cleanup hook called by the destructor; may be overridden by subclasses.</summary>

		protected internal virtual void Finalizer()
		{
			try
			{
				clean();
			}
			catch (System.Exception)
			{
			}
		}
	}
}
