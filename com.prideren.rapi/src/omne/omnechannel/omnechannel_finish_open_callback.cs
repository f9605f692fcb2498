using System;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    /// <summary>
    /// Runs when the channel's transport has connected (first open or recovery): the transport
    /// becomes current, the open buffer goes out, the user's finish-open handler runs and the
    /// caller hears of the opened connection.
    /// </summary>
    internal class omnechannel_finish_open_callback : com.prideren.omne.callbacks.OMStdOpenCloseCB
    {
        public override void OMcall(String sDevice, Object oContext)
        {
            OmneChannel oChannel = (OmneChannel) oContext;
            oChannel.PRO_sCurTransport = sDevice;
            oChannel.PRO_sCurPhysDv = sDevice.Substring(sDevice.IndexOf("=>", StringComparison.Ordinal) + 2);
            oChannel.PRO_bInRecovery = false;
            oChannel.PRO_sRecoveryTimer = null;
            oChannel.PRO_oLastMsgRcpt = DateTime.Now;
            oChannel.PRO_oLastMsgSent = DateTime.Now;
            if (oChannel.PRO_oOpenBuffer.OMgetCurLen() > 0)
            {
                PRO_oVerse.OMsendMessage(sDevice, new OMMessage(oChannel.PRO_oOpenBuffer));
            }
            oChannel.PRO_lTpOpenCount++;
            if (oChannel.PRO_oFnshOpnCB != null)
            {
                oChannel.PRO_iWhere = 3;
                try
                {
                    oChannel.PRO_oFnshOpnCB.OMcall(sDevice, oChannel.PRO_oContext);
                }
                finally
                {
                    oChannel.PRO_iWhere = 0;
                }
            }
            oChannel.notifyCaller(sDevice, 3, OMConnectionEvent.OM_CONNECTION_OPENED);
        }
    }
}
