using System;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    /// <summary>
    /// Transport callback of a queued channel: each record read is put on the channel's service
    /// queue, whose thread hands it to omnechannel_stream_callback.
    /// </summary>
    internal class omnechannel_queue_callback : com.prideren.omne.callbacks.OMStdStreamCB
    {
        public override void OMcall(String sDevice, OMMessage oMsg, Object oContext)
        {
            OmneChannel oChannel = (OmneChannel) oContext;
            oChannel.PRO_oLastMsgRcpt = DateTime.Now;
            PRO_oVerse.OMaddToQueue(oChannel.PRO_sQueue, oMsg);
        }
    }
}
