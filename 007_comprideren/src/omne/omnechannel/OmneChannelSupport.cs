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
        public void endOfRcd(long lcm, long lcl, object p2)
        {
        }
    }

    internal class HeartbeatListener
    {
        public void quietChannel(long actualInterval, OmneChannel omc, object p2)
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

    internal class UserEvent
    {
        public void addObserver(UserEventObserver oEventObserver)
        {
        }
        public UserEvent(string sEvent, OMTimerCallback oCallback, object oContext, IDictionary oEventMap)
        {
        }
        public UserEvent()
        {
        }
    }

    internal class UserEventObserver
    {
    }
}
