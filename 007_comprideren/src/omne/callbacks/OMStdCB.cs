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
        public virtual void OMcall(string sDeviceName, object oContext) { }
        protected internal OMNEVerse PRO_oVerse;
        public int OMgetType()
        {
            return default(int);
        }
        public void OMsetController(OMNEVerse oVerse)
        {
        }
        public void OMsetType(object p0)
        {
        }
        public const int STREAM_CB = 2;
    }

    internal class OMStdNmCB : OMStdCB
    {
        public virtual void OMcall(string sDeviceName, OMNM oNM, object oContext) { }
        
        public OMEnc OMgetPageEnc()
        {
            return default(OMEnc);
        }
        public void OMsetController(OMNEVerse oVerse)
        {
        }
        public void OMsetPageEnc(object p0)
        {
        }
    }

    internal class OMStdOpenCloseCB : OMStdCB
    {
        
    }

    internal class OMStdTimerCB : OMStdCB
    {
        
    }
}
