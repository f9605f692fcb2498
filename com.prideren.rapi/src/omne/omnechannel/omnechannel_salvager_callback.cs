using System;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    /// <summary>
    /// Runs when the channel's transport breaks: the channel goes into recovery, the verse keeps
    /// reconnecting the transport, and the caller hears of the broken connection.
    /// </summary>
    internal class omnechannel_salvager_callback : com.prideren.omne.callbacks.OMStdOpenCloseCB
    {
        public override void OMcall(String sDevice, Object oContext)
        {
            OmneChannel oChannel = (OmneChannel) oContext;
            lock (oChannel)
            {
                oChannel.PRO_sCurTransport = null;
                oChannel.PRO_sCurPhysDv = null;
                oChannel.PRO_bInRecovery = true;
                oChannel.PRO_sRecoveryTimer = sDevice + ":recover";
                oChannel.PRO_lTpBreakCount++;
            }
            OMDeviceInfo oDvInfo = PRO_oVerse.OMgetDeviceInState(sDevice, 8, 2, false);
            if (oDvInfo != null)
            {
                oDvInfo.OMsetRecoveryFlag();
                PRO_oVerse.OMpostNotify(sDevice);
            }
            oChannel.notifyCaller(sDevice, 1, OMConnectionEvent.OM_CONNECTION_BROKEN);
        }
    }
}
