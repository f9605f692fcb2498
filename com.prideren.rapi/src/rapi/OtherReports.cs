/*
 * Declares three public report classes, each with an internal extract method taking an engine as
 * object and an OMNM message; OrderRejectReport and QuoteReport also take an int type code.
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
    public class OrderRejectReport
    {
        /// <summary>
        /// Typed as object, so readers must cast it.
        /// </summary>
        public object OrderNum { get; set; }
        internal void extract(object oEngine, OMNM oNM, int iType)
        {
        }
    }

    public class QuoteReport
    {
        internal void extract(object oEngine, OMNM oNM, int iType)
        {
        }
    }

    public class SodReport
    {
        internal void extract(object oEngine, OMNM oNM)
        {
        }
    }
}
