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
    internal class FilterInfo : OMPrimal
    {
        protected internal IList PRO_oWatchList;
    }

    internal class RegInfo : OMPrimal
    {
    }

    internal class RqInfo : OMPrimal
    {
        /// <summary>Field ids the library itself uses in requests and replies.</summary>
        protected internal static readonly int[] PRO_aiRsvd = { 0, 32764, 32765, 32766, 32767 };
        public const int MNM_RSVD_MAX = 32767;
        public void OMdump(StringBuilder sBuffer)
        {
        }
    }

    internal class SubscriptionTable
    {
        public System.Collections.IList OMmatch(OMNM oNM) { return new System.Collections.ArrayList(); }
    }

    internal class WatchInfo : OMPrimal
    {
        public int getType() { return PRO_iType; }
        protected internal int PRO_iType;
        protected internal OMRequest PRO_oRequest;
        public OMMessage buildUpdatesRq() { return PRO_oRequest == null ? new OMMessage() : PRO_oRequest.OMgetRqNM().OMwriteMsg(); }
        protected internal int PRO_iFindMark;
        protected internal RqInfo PRO_oRqInfo;
        public void dump(StringBuilder sBuffer, bool all)
        {
        }
        public void getRqInfo()
        {
        }
        public OMRequest getRqObj()
        {
            return default(OMRequest);
        }
        public bool isActivated()
        {
            return default(bool);
        }
        public bool isTacit()
        {
            return default(bool);
        }
    }
}
