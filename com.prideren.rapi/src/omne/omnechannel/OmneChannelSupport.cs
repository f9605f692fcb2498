/*
 * Holds the callback types a channel passes work to and the one-shot delayed events it posts.
 * EndOfRecordCB and HeartbeatListener are base classes whose virtual hooks do nothing unless
 * overridden, and OmneChannelRqRpCB's setChannel ignores its argument. TimerPair only carries a
 * timer callback together with its context. UserEvent owns a System.Threading.Timer: schedule arms
 * it once, and when it fires it either finds the event cancelled and stops, or it disposes the
 * timer, removes the event's name from the shared map and runs the callback.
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

namespace com.prideren.omne.omnechannel
{
    internal class EndOfRecordCB
    {
        /// <summary>
        /// Called once per record read, with the number of messages and bytes in it.
        /// </summary>
        public virtual void endOfRcd(long lcm, long lcl, object p2)
        {
        }
    }

    internal class HeartbeatListener
    {
        /// <summary>
        /// Called by the heartbeat timer when nothing was sent or received for a whole interval.
        /// </summary>
        public virtual void quietChannel(long actualInterval, OmneChannel omc, object p2)
        {
        }
    }

    internal class OmneChannelRqRpCB : OMStdNmCB
    {
        public void setChannel(OmneChannel p0)
        {
        }
    }

    internal class TimerPair
    {
        /// <summary>
        /// The no-argument constructor leaves both the callback and the context null.
        /// </summary>
        protected internal OMTimerCallback PRO_oCallback;
        protected internal object PRO_oContext;
        public TimerPair(OMTimerCallback oCallback, object oContext)
        {
            PRO_oCallback = oCallback;
            PRO_oContext = oContext;
        }
        public TimerPair()
        {
        }
    }

    /// <summary>
    /// A callback posted to run once after a delay; when it has run it leaves the channel's event
    /// map.
    /// </summary>
    internal class UserEvent
    {
        private readonly string PRI_sEvent;
        private readonly OMTimerCallback PRI_oCallback;
        private readonly IDictionary PRI_oEventMap;
        private UserEventObserver PRI_oObserver;
        private System.Threading.Timer PRI_oTimer;
        public void addObserver(UserEventObserver oEventObserver)
        {
            PRI_oObserver = oEventObserver;
        }
        public UserEvent(string sEvent, OMTimerCallback oCallback, object oContext, IDictionary oEventMap)
        {
            PRI_sEvent = sEvent;
            PRI_oCallback = oCallback;
            PRI_oEventMap = oEventMap;
        }
        /// <summary>
        /// lDelay is in milliseconds. Zero fires at once, and -1 never fires.
        /// </summary>
        public void schedule(object oContext, long lDelay)
        {
            lock (this)
            {
                // A period of Timeout.Infinite makes the timer fire only once.
                PRI_oTimer = new System.Threading.Timer(o =>
                {
                    // A null timer means cancel ran first or the event already fired, so a firing
                    // that was already queued does nothing.
                    lock (this) { if (PRI_oTimer == null) return; PRI_oTimer.Dispose(); PRI_oTimer = null; }
                    // The name leaves the map under the map's SyncRoot before the callback runs,
                    // so the callback sees the event as gone and can post a new one under the same
                    // name.
                    if (PRI_oEventMap != null) lock (PRI_oEventMap.SyncRoot) PRI_oEventMap.Remove(PRI_sEvent);
                    // Runs outside both locks, so a callback that calls cancel or schedule on this
                    // event does not wait on itself.
                    PRI_oCallback.OMcall(PRI_sEvent, oContext);
                }, null, lDelay, System.Threading.Timeout.Infinite);
            }
        }
        public void cancel()
        {
            // Disposing alone may not stop a firing that is already queued. Setting the field to
            // null makes that firing return early.
            lock (this) { if (PRI_oTimer != null) { PRI_oTimer.Dispose(); PRI_oTimer = null; } }
        }
        public UserEvent()
        {
        }
    }

    internal class UserEventObserver
    {
    }
}
