/*
 * Runs clearOpenMsgs on the channel named in the request. The channel is fetched from the verse
 * under its name plus ":OmneChannel"; a missing entry raises code 7 and an object of another type
 * raises code 6, so the call is made only on a found channel.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class clear_open_messages : OmneChannelPage
    {
        public clear_open_messages()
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
                throw OMErrors.OMcreate( 7, this, "clear_open_messages" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "clear_open_messages" );
            }

            // Nothing is written to the reply message.
            oEngine.clearOpenMsgs();
        }
    }
}
