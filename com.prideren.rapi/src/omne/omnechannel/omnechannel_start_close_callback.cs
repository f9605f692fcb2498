/*
 * Finishes a channel's close as a callback whose context is the OmneChannel. It sends any buffered
 * close data, folds the close meters into the channel's current and lifetime meters, runs the
 * channel's own start-close handler, then queues a destroy request for the device and reports
 * through notifyCaller. Each write is counted in both PRO_oMeters and PRO_oLifeTimeMeters, and
 * each one's largest-logical-sent value is raised when a message is bigger.
 */
using System;
using System.Net.Sockets;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class omnechannel_start_close_callback : com.prideren.omne.callbacks.OMStdOpenCloseCB
    {
        public omnechannel_start_close_callback() : base()
        {
        }

        public override void OMcall( System.String sDevice, System.Object oContext )
        {
            // The context must be an OmneChannel; any other object throws InvalidCastException
            // here.
            OmneChannel oChannel = (OmneChannel) oContext;

            OmneChannelMeters oMeters = new OmneChannelMeters();

            // Send close finish message
            int closeBufLen = oChannel.PRO_oCloseBuffer.OMgetCurLen();
            // An empty close buffer sends nothing and counts no write.
            if (closeBufLen > 0) {
                PRO_oVerse.OMsendMessage( sDevice, new OMMessage( oChannel.PRO_oCloseBuffer ) );

                oChannel.PRO_oMeters.OMincLogicalWrites();
                oChannel.PRO_oLifeTimeMeters.OMincLogicalWrites();

                if ( closeBufLen > oChannel.PRO_oMeters.OMgetLargestLogicalSent() )
                {
                    oChannel.PRO_oMeters.OMsetLargestLogicalSent( closeBufLen );
                }

                if ( closeBufLen > oChannel.PRO_oLifeTimeMeters.OMgetLargestLogicalSent() )
                {
                    oChannel.PRO_oLifeTimeMeters.OMsetLargestLogicalSent( closeBufLen );
                }
            }

            oChannel.PRO_oMeters.accumulate(oChannel.PRO_oCloseMeters);
            oChannel.PRO_oLifeTimeMeters.accumulate(oChannel.PRO_oCloseMeters);

            // Increment the total number of times we have done a close
            oChannel.PRO_lTpCloseCount++;
            // The chained handler receives the channel's stored context rather than the channel,
            // and runs before the destroy request is queued.
            if ( oChannel.PRO_oStrtClsCB != null )
            {
                oChannel.PRO_oStrtClsCB.OMcall( sDevice, oChannel.PRO_oContext );   // Call cleanup handler for startClose
            }

            // The destroy request is queued rather than sent, and is measured into a fresh meters
            // object so that only its own figures are added to both totals.
            OMMessage oDestroyMsg = OMMisc.OMcreateDestroyRequest();
            PRO_oVerse.OMqueueMessage( sDevice, oDestroyMsg );
            oChannel.measure( oDestroyMsg, oMeters );
            oChannel.PRO_oMeters.accumulate( oMeters );
            oChannel.PRO_oMeters.OMincLogicalWrites();
            oChannel.PRO_oLifeTimeMeters.accumulate( oMeters );
            oChannel.PRO_oLifeTimeMeters.OMincLogicalWrites();
            if ( oDestroyMsg.OMgetMsgLen() > oChannel.PRO_oMeters.OMgetLargestLogicalSent() )
            {
                oChannel.PRO_oMeters.OMsetLargestLogicalSent( oDestroyMsg.OMgetMsgLen() );
            }

            if ( oDestroyMsg.OMgetMsgLen() > oChannel.PRO_oLifeTimeMeters.OMgetLargestLogicalSent() )
            {
                oChannel.PRO_oLifeTimeMeters.OMsetLargestLogicalSent( oDestroyMsg.OMgetMsgLen() );
            }
            if ( OMMisc.OMisEnvYes( "MML_TRACE_CHANNEL_EVENT" ) )
            {
                OMMisc.OMtrace( "connection closing on " + oChannel.PRO_sChannel );
            }
            
            oChannel.notifyCaller( sDevice, 2, 3 );
        }
    }
}
