/*
 * Calls resumeInput on the channel named in the request. The channel is found under
 * "<name>:OmneChannel" in the verse; a missing entry raises code 7 and an entry of another type
 * raises code 6, so input is resumed only on a found channel.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class resume_channel_input : OmneChannelPage
    {
        public resume_channel_input()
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
                throw OMErrors.OMcreate( 7, this, "resume_channel_input" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "resume_channel_input" );
            }

            // No reply data is produced.
            oEngine.resumeInput();
        }
    }
}
