/*
 * Base types for devices and their descriptions. OMDevice runs its OMrun step in a loop and owns
 * an input buffer and an output buffer. OMDeviceInfo holds a device's name, related device, type,
 * state and recovery flag. OMIODeviceInfo adds the stream the meters are read from, time offsets
 * and the delay between reconnect attempts. OMRendezvous gives threads two counters to meet on,
 * guarded by one monitor. OMStatus records whether a device takes input.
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
    internal class OMDevice : OMPrimal
    {
        public virtual void OMrun() { }
        protected virtual void doClose() { }
        protected virtual void doOpen() { }
        protected virtual void doSignal() { }
        protected internal virtual void setHandler(OMDeviceInfo oDvInfo) { }
        protected internal virtual bool checkHandler(OMDeviceInfo oDvInfo) { return false; }
        public OMDeviceInfo OMgetDeviceInfo() { return PRO_oDeviceInfo; }
        protected internal OMDeviceInfo PRO_oDeviceInfo;
        /// <summary>
        /// Loops calling OMrun until PRO_bOkToRun goes false. Any exception from OMrun also ends
        /// the loop; it is neither kept nor rethrown, so the caller only sees Run return.
        /// </summary>
        public void Run()
        {
            // Set before the loop, so a device whose flag was cleared by an earlier run can run
            // again.
            PRO_bOkToRun = true;
            while (PRO_bOkToRun)
            {
                try { OMrun(); }
                catch (System.Exception) { PRO_bOkToRun = false; }
            }
        }
        protected internal OMStatus PRO_oStatus;
        protected internal OMRendezvous PRO_oLock;
        public OMByteBuffer OMgetOutputBuffer() { return PRO_oOutputBuffer; }
        protected internal OMByteBuffer PRO_oOutputBuffer = new OMByteBuffer();
        public OMByteBuffer OMgetInputBuffer() { return PRO_oInputBuffer; }
        protected internal OMByteBuffer PRO_oInputBuffer = new OMByteBuffer();
        /// <summary>
        /// Null when the device has no info; otherwise the info's own value, which may itself be
        /// null.
        /// </summary>
        public string OMgetRelatedDevice() { return OMgetDeviceInfo() == null ? null : OMgetDeviceInfo().OMgetRelatedDevice(); }
        public const int ALIVE = 2;
        public const int CONNECTOR = 3;
        public const int INPUTDEVICE = 4;
        public const int IODEVICE = 5;
        public OMConnectorCallback OMgetCallback()
        {
            return default(OMConnectorCallback);
        }
        public object OMgetContext()
        {
            return default(object);
        }
        public object OMgetDeviceMeters()
        {
            return default(object);
        }
        public string OMgetDeviceName()
        {
            return default(string);
        }
        public object OMgetStatus()
        {
            return default(object);
        }
        protected internal bool PRO_bEnabled;
        protected internal bool PRO_bOkToRun;
        protected internal OMException PRO_oEx;
        protected internal Thread PRO_oThread;
        public void enable()
        {
        }
        public void setDeviceMeters(object p0)
        {
        }
        public void setStatus(OMStatus p0)
        {
        }
        /// <summary>
        /// Of its arguments, this constructor keeps only the lock.
        /// </summary>
        public OMDevice(string sName, OMConnectorCallback oCallback, object oContext, OMNotifier oController, OMConnectorInfo oDeviceInfo, OMRendezvous oLock, bool p6)
        {
            PRO_oLock = oLock;
        }
        /// <summary>
        /// Of its arguments, this constructor keeps only the status, the info and the lock.
        /// </summary>
        public OMDevice(string sName, OMStreamCallback oCallback, object oContext, OMStatus oStatus, OMNotifier oController, OMDeviceInfo oDeviceInfo, OMRendezvous oLock, bool bLockClose)
        {
            PRO_oStatus = oStatus;
            PRO_oDeviceInfo = oDeviceInfo;
            PRO_oLock = oLock;
        }
        public OMDevice()
        {
        }
    }

    internal class OMDeviceInfo : OMPrimal
    {
        public virtual void OMclear() { }
        public virtual OMDevice OMgetDevice() { return null; }
        /// <summary>
        /// Delegates to OMgetDevice, so an info subclass that overrides OMgetDevice answers both.
        /// </summary>
        public OMDevice OMgetIODevice() { return OMgetDevice(); }
        public string OMgetRelatedDevice() { return PRO_sRelatedDevice; }
        protected internal string PRO_sRelatedDevice;
        public OMDeviceMeters OMgetDeviceMeters()
        {
            return default(OMDeviceMeters);
        }
        protected internal string PRO_sDeviceName;
        /// <summary>
        /// A new info starts closed (2); the verse's devices move it to 5 when they open and back
        /// to 2 when they close.
        /// </summary>
        protected internal int PRO_iState = 2;
        protected internal int PRO_iType;
        /// <summary>
        /// Set by OMsetRecoveryFlag and read by the verse's client. A successful connect or a close
        /// clears it, and while it is set a broken client keeps retrying.
        /// </summary>
        protected internal bool PRO_bRecover;
        public string OMgetDeviceName()
        {
            return PRO_sDeviceName;
        }
        /// <summary>
        /// 2 closed, 3 opening, 5 open, 7 closing.
        /// </summary>
        public int OMgetState()
        {
            return PRO_iState;
        }
        public int OMgetType()
        {
            return PRO_iType;
        }
        /// <summary>
        /// Asks the verse to keep reconnecting the device until it opens.
        /// </summary>
        public void OMsetRecoveryFlag()
        {
            PRO_bRecover = true;
        }
        public void OMsetRelatedDevice(object p0)
        {
        }
        /// <summary>
        /// Each of the three constructors keeps only the device name and the related device, so
        /// state stays 2 and type 0.
        /// </summary>
        public OMDeviceInfo(string sDeviceName, object p1, string sRelatedDevice, object p3, object p4, object p5, OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose, object oContext, OMNotifier oController)
        {
            PRO_sDeviceName = sDeviceName;
            PRO_sRelatedDevice = sRelatedDevice;
        }
        public OMDeviceInfo(string sDeviceName, object p1, string sRelatedDevice, object p3, int p4, OMStreamCallback oCallback, OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose, object oContext, object p9)
        {
            PRO_sDeviceName = sDeviceName;
            PRO_sRelatedDevice = sRelatedDevice;
        }
        public OMDeviceInfo(string sDeviceName, object p1, string sRelatedDevice, object p3, int p4, OMStreamCallback oCallback, OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose, object oContext, OMNotifier oController)
        {
            PRO_sDeviceName = sDeviceName;
            PRO_sRelatedDevice = sRelatedDevice;
        }
        public OMDeviceInfo()
        {
        }
    }

    internal class OMDeviceInfoRequest : OMMessage
    {
    }

    internal class OMExtDevice : OMDevice
    {
    }

    /// <summary>
    /// Info of a stream device: it adds the open stream (for its meters), time offsets and the
    /// delay between reconnect attempts.
    /// </summary>
    internal class OMIODeviceInfo : OMDeviceInfo
    {
        public int OMtimeOffsets() { return PRO_iTimeOffsets; }
        protected internal int PRO_iTimeOffsets;
        public double OMtimeOffset() { return PRO_dTimeOffset; }
        protected internal double PRO_dTimeOffset;
        
        public int OMgetIOType()
        {
            return default(int);
        }
        protected internal OMStream PRO_oStream;
        /// <summary>The device itself; its stream writes each message at once, so nothing waits in its output buffer.</summary>
        protected internal OMDevice PRO_oDevice = new OMDevice();
        /// <summary>
        /// Returns the device created with this info, so a caller asking for the device gets an
        /// object rather than null.
        /// </summary>
        public override OMDevice OMgetDevice() { return PRO_oDevice; }
        public OMStreamMeters OMgetStreamMeters()
        {
            // Before a stream is attached, a new empty meters object is returned, so callers get
            // meters rather than null.
            return PRO_oStream == null ? new OMStreamMeters() : PRO_oStream.OMgetMeters();
        }
        public bool OMisInputHandler()
        {
            return default(bool);
        }
        public void OMsetInputHandler(int p0)
        {
        }
        public void OMsetInputStatus(object p0)
        {
        }
        /// <summary>
        /// Milliseconds between reconnect attempts. The verse's client raises any value below 10 to
        /// 10, so 0 gives an attempt every 10 ms and the default gives one every 2 s.
        /// </summary>
        protected internal long PRO_lRecoverFreq = 2000;
        public void OMsetRecoverFrequency(long lFreq)
        {
            PRO_lRecoverFreq = lFreq;
        }
    }

    internal class OMQueueDevice : OMDevice
    {
        public OMQueueMeters OMgetDeviceMeters()
        {
            return default(OMQueueMeters);
        }
    }

    /// <summary>
    /// Two counters threads meet on: a signal adds to them and, when asked, wakes the waiters.
    /// </summary>
    internal class OMRendezvous
    {
        /// <summary>
        /// Both counters are read or changed only under the lock on this object. OMsignal pulses
        /// that same monitor, so a thread that locks this instance and waits on it is woken by a
        /// notifying signal.
        /// </summary>
        private int PRI_iCount;
        private int PRI_iQuery;

        public void OMsignal(int iChange, bool bNotify)
        {
            // Changes only the count; the query counter stays as it is.
            OMsignal(iChange, 0, bNotify);
        }

        /// <summary>
        /// Applies both changes in one locked step, so no reader sees one without the other. For
        /// example, count 3, query 0 and OMsignal(-1, 2, true) give count 2, query 2 and wake every
        /// waiter. Without bNotify the counters change but no waiter is woken.
        /// </summary>
        public void OMsignal(int iChange, int iQueryChange, bool bNotify)
        {
            lock (this)
            {
                PRI_iCount += iChange;
                PRI_iQuery += iQueryChange;
                if (bNotify) System.Threading.Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Taken under the lock, so the read sees the latest completed signal.
        /// </summary>
        public int OMgetCount() { lock (this) return PRI_iCount; }

        public int OMgetQuery() { lock (this) return PRI_iQuery; }
    }

    /// <summary>
    /// Whether a device takes input; a new device is enabled.
    /// </summary>
    internal class OMStatus
    {
        private bool PRI_bEnabled = true;

        public bool OMisEnabled()
        {
            return PRI_bEnabled;
        }

        public void OMsetEnabled(bool bEnabled)
        {
            PRI_bEnabled = bEnabled;
        }
    }
}
