/*
 * Replays an engine's state on its channel once the channel has opened: the hot-spare request, the
 * requests behind each active watch, each registration, then pending requests, in that order. The
 * context must be the OmneStreamEngine, and a stopped or cleaned engine sends nothing.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.ose
{

    internal class ose_finish_open_callback : OMStdOpenCloseCB
    {
        public ose_finish_open_callback() : base()
        {
        }

        public override void OMcall( System.String sDeviceName, System.Object oContext )
        {
            OmneStreamEngine oEngine = (OmneStreamEngine) oContext;
            if ( oEngine.stopped() || oEngine.cleaned() ) return;

            if ( oEngine.PRO_sHotSpareGrp != null )
            {
                // The hot-spare request is sent only when a group name is set.
                oEngine.PRO_oChannel.sendMsg( oEngine.buildAddHotSpareRq( oEngine.PRO_sHotSpareGrp ) );
            }

            for ( int w = 0; w < oEngine.PRO_oWatches.Count; ++w )
            {
                WatchInfo oWatch = (WatchInfo) oEngine.PRO_oWatches[ w ];

                // Only activated, non-tacit watches are replayed; an image-and-updates watch sends
                // its raw updates request before its image request.
                if ( oWatch.isActivated() && ! oWatch.isTacit() )
                {
                    if ( oWatch.getType() == MNM_WATCHTYPE_UPDATES
                          || oWatch.getType() == MNM_WATCHTYPE_IMAGE_AND_UPDATES )
                    {
                        oEngine.PRO_oChannel.sendRawMsg( oWatch.buildUpdatesRq() );
                    }
                    if ( oWatch.getType() == MNM_WATCHTYPE_IMAGE
                          || oWatch.getType() == MNM_WATCHTYPE_IMAGE_AND_UPDATES )
                    {
                        // The image request is reset before it is sent again.
                        oWatch.PRO_oRequest.OMreset();
                        oEngine.PRO_oChannel.sendMsg( oWatch.PRO_oRequest.OMgetRqNM() );
                    }
                }
            }

            System.Collections.IList oRegs = new System.Collections.ArrayList(oEngine.PRO_oRegistrations.Values); // get a copy to avoid client side call back updating the collection while we iterate over it
            for ( int i = 0, m = oRegs.Count; i < m; ++i )
            {
                // Registrations go out in the order of the copied values.
                oEngine.PRO_oChannel.sendMsg( oEngine.buildRegRq( (RegInfo)oRegs[ i ] ) );
            }

            // Requests still waiting for their final reply follow the watches.
            oEngine.resendRqs();
        }
    }
}
