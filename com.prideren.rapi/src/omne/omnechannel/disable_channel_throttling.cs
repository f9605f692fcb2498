/*
 * Calls disableThrottling on the channel named in the request. The verse lookup key is the name
 * plus ":OmneChannel"; a missing entry gives code 7 and an object that can't be cast to
 * OmneChannel gives code 6, in which case throttling is left as it was.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class disable_channel_throttling : OmneChannelPage
    {
        public disable_channel_throttling()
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
                throw OMErrors.OMcreate( 7, this, "disable_channel_throttling" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "disable_channel_throttling" );
            }

            // The page takes only the channel name and writes nothing back.
            oEngine.disableThrottling();
        }
    }
}
