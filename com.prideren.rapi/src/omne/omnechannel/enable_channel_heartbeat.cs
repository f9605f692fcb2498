/*
 * Turns on the heartbeat of a named channel at an interval given in seconds. The request supplies
 * the channel name and, in MNM_TM_EXEC_FREQUENCY, the interval; the channel is found in the verse,
 * the interval is converted to milliseconds and passed to enableHeartbeat.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class enable_channel_heartbeat : OmneChannelPage
    {
        public enable_channel_heartbeat()
        {
            OMsetHelp
            (
                "MNM_OMNECHANNEL_NAME 1 data MNM_TM_EXEC_FREQUENCY 1 data\n"
            );
        }

        public override void OMrunPage
        (
            OMNEVerse      oVerse,
            System.String  sDeviceName,
            OMNM           oReadNM,
            OMMessage      oWriteMsg,
            System.String  sLang
        )
        {
            System.String sChannelName = OMPage.getParam( oReadNM, MNM_OMNECHANNEL_NAME );
            System.String sHeartbeatSecs = OMPage.getParam( oReadNM, MNM_TM_EXEC_FREQUENCY );

            // The lookup key is the channel name plus ":OmneChannel"; code 7 means nothing is
            // registered under it.
            System.Object oEngineObj = oVerse.OMfetchObject( sChannelName + ":OmneChannel" );
            if ( oEngineObj == null )
                throw OMErrors.OMcreate( 7, this, "enable_channel_heartbeat" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "enable_channel_heartbeat" );
            }

            long heartbeat;
            try
            {
                // The interval is parsed as a double and scaled by 1000, with the cast truncating,
                // so "30" gives 30000 and "1.2345" gives 1234. Unparseable text becomes code 6 and
                // enableHeartbeat is not called.
                double heartbeatSecs = System.Convert.ToDouble( sHeartbeatSecs );
                heartbeat = (long) (heartbeatSecs * 1000);
            }
            catch ( System.FormatException )
            {
                throw OMErrors.OMcreate( 6, this, "enable_channel_heartbeat" );
            }
            catch ( System.OverflowException )
            {
                throw OMErrors.OMcreate( 6, this, "enable_channel_heartbeat" );
            }

            oEngine.enableHeartbeat( heartbeat );
        }
    }
}
