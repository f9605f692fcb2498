/*
 * Interfaces through which devices report to the code that uses them. A stream callback gets each
 * message read from a device. An open/close callback gets the device name and context when a
 * connection opens, starts closing or breaks. A timer callback gets each tick, and a connector
 * callback gets a server stream.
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
    internal interface OMConnectionListener
    {
        void statusChange(OMConnectionEvent p0);
    }

    internal interface OMConnectorCallback
    {
        void OMcall(string p0, OMServerStream PRO_oServer, object p2);
    }

    internal class OMNotifier
    {
    }

    internal interface OMOpenCloseCallback
    {
        void OMcall(string sName, object p1);
    }

    internal interface OMStreamCallback
    {
        void OMcall(string sDeviceName, OMMessage oMsg, object oContext);
    }

    internal interface OMTimerCallback
    {
        void OMcall(string sDeviceName, object o);
    }
}
