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
    internal class OrderTreeElseCtx
    {
        public OrderTreeElseCtx(OrderReportWatchCb p0, OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
        }
        public OrderTreeElseCtx()
        {
        }
    }
}
