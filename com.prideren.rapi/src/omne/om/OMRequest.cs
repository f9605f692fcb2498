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
    /// <summary>
    /// A request sent with its id (field 32765) and the replies collected for it.
    /// </summary>
    internal class OMRequest : OMPrimal
    {
        private readonly string PRI_sId;
        private readonly OMNM PRI_oRqNM;
        private OMResponse PRI_oRp = new OMResponse();
        public OMRequest(string sId, OMNM oRqNM)
        {
            PRI_sId = sId;
            PRI_oRqNM = oRqNM;
        }
        public string OMgetRequest()
        {
            return PRI_sId;
        }
        public OMResponse OMgetRp(int p0)
        {
            return p0 == 0 ? PRI_oRp : null;
        }
        public OMMessage OMgetRqMsg()
        {
            return PRI_oRqNM.OMwriteMsg();
        }
        public OMNM OMgetRqNM()
        {
            return PRI_oRqNM;
        }
        /// <summary>
        /// Drops the replies so far, before the request is sent again.
        /// </summary>
        public void OMreset()
        {
            PRI_oRp = new OMResponse();
        }
    }

    internal class OMResponse
    {
        private readonly IList PRI_oMsgs = new ArrayList();
        /// <summary>
        /// The item replies (those carrying field 32764), in the order received.
        /// </summary>
        public IList OMgetRpMsgs()
        {
            return PRI_oMsgs;
        }
    }
}
