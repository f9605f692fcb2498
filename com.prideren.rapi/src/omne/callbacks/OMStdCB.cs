/*
 * Base classes for device callbacks. Each one carries an integer type and the verse it runs in,
 * which OMsetController sets before use. The subclasses fix their type in their constructors: 4
 * for the NM callback and 5 for the open/close one. The NM subclass adds a call that also takes an
 * OMNM record and keeps a page encapsulate. The open/close and timer subclasses take on those
 * callback interfaces, so a verse can cast them to the interface it needs.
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

namespace com.prideren.omne.callbacks
{
    internal class OMStdCB : OMPrimal
    {
        /// <summary>
        /// Does nothing here; a subclass overrides it to act on a device event.
        /// </summary>
        public virtual void OMcall(string sDeviceName, object oContext) { }
        protected internal OMNEVerse PRO_oVerse;
        protected internal int PRO_iType;
        public int OMgetType()
        {
            return PRO_iType;
        }
        /// <summary>
        /// The verse the callback runs in, used by callbacks that send through it.
        /// </summary>
        public void OMsetController(OMNEVerse oVerse)
        {
            PRO_oVerse = oVerse;
        }
        public void OMsetType(object p0)
        {
            // Convert.ToInt32 accepts any convertible value, such as a boxed int or a numeric
            // string; a value that can't be converted throws.
            PRO_iType = System.Convert.ToInt32(p0);
        }
        public const int STREAM_CB = 2;
    }

    internal class OMStdNmCB : OMStdCB
    {
        public virtual void OMcall(string sDeviceName, OMNM oNM, object oContext) { }
        public OMStdNmCB() { OMsetType(4); }
        protected internal OMEnc PRO_oPageEnc;
        public OMEnc OMgetPageEnc()
        {
            return PRO_oPageEnc;
        }
        public void OMsetPageEnc(object p0)
        {
            PRO_oPageEnc = (OMEnc)p0;
        }
    }

    /// <summary>
    /// The interface's OMcall(string, object) is met by the inherited virtual OMcall, so this class
    /// and the timer class below override that method to react.
    /// </summary>
    internal class OMStdOpenCloseCB : OMStdCB, OMOpenCloseCallback
    {
        public OMStdOpenCloseCB() { OMsetType(5); }
    }

    internal class OMStdTimerCB : OMStdCB, OMTimerCallback
    {
    }
}
