/*
 * Looks up the channel named in the request and calls its disableBroadcast. The name is suffixed
 * with ":OmneChannel" for the verse lookup; no entry raises code 7, and an entry that isn't an
 * OmneChannel raises code 6 before any change is made.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class disable_channel_broadcast : OmneChannelPage
    {
        public disable_channel_broadcast()
        {
            OMsetHelp
            (
                "MNM_OMNECHANNEL_NAME 1 data\n"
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

            System.Object oEngineObj = oVerse.OMfetchObject( sChannelName + ":OmneChannel" );
            if ( oEngineObj == null )
                throw OMErrors.OMcreate( 7, this, "disable_channel_broadcast" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "disable_channel_broadcast" );
            }

            // The request has no other parameters, and the reply message is left untouched.
            oEngine.disableBroadcast();
        }
    }
}
