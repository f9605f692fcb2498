/*
 * Copies the messages held in a channel's close list into the reply. The channel named in the
 * request is fetched under "<name>:OmneChannel", with code 7 when nothing is registered and code 6
 * when the object isn't a channel.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class display_close_messages : OmneChannelPage
    {
        public display_close_messages()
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
                throw OMErrors.OMcreate( 7, this, "display_close_messages" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "display_close_messages" );
            }

            // Every element is cast to OMMessage and appended in list order, and an empty list
            // leaves the reply unchanged. The loop bound is read once, before the first append.
            System.Collections.IList list = oEngine.getCloseMsgList();

            for ( int i = 0, m = list.Count; i < m; ++i )
            {
                oWriteMsg.OMappendMsg( (OMMessage) list[ i ] );
            }
        }
    }
}
