/*
 * Holds the arguments of one protectedNotify call on an OrderReportWatchCb so that redo,
 * overriding BaseRqCtx, can repeat that call later. The constructor captures the callback,
 * message, type code, watch and caller context; redo hands them back unchanged and in the same
 * order.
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

namespace com.prideren.rapi
{
    /// <summary>
    /// Keeps an order report notice whose reference data was missing, so it is handled again once
    /// that data arrives.
    /// </summary>
    internal class OrderTreeElseCtx : BaseRqCtx
    {
        protected internal OrderReportWatchCb PRO_oCb;
        protected internal OMNM PRO_oNM;
        protected internal int PRO_iType;
        protected internal WatchInfo PRO_oWatch;
        protected internal object PRO_oContext;
        public OrderTreeElseCtx(OrderReportWatchCb oCb, OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            PRO_oCb = oCb;
            PRO_oNM = oNM;
            PRO_iType = iType;
            PRO_oWatch = oWatch;
            PRO_oContext = oContext;
        }
        protected internal override void redo()
        {
            // Nothing is re-read or re-checked here; the callback sees exactly the values stored
            // at construction.
            PRO_oCb.protectedNotify(PRO_oNM, PRO_iType, PRO_oWatch, PRO_oContext);
        }
        public OrderTreeElseCtx()
        {
        }
    }
}
