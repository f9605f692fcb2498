/*
 * Passes a device name to the named channel's setInputClone. The request carries the channel name
 * and, in MNM_DEVICE_NAME, the device; the channel is fetched under "<name>:OmneChannel", with
 * code 7 when absent and code 6 when the object isn't a channel.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class set_input_clone : OmneChannelPage
    {
        public set_input_clone()
        {
            OMsetHelp
            (
                "MNM_OMNECHANNEL_NAME 1 data MNM_DEVICE_NAME 1 data\n"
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
            System.String sDeviceSend = OMPage.getParam( oReadNM, MNM_DEVICE_NAME );

            System.Object oEngineObj = oVerse.OMfetchObject( sChannelName + ":OmneChannel" );
            if ( oEngineObj == null )
                throw OMErrors.OMcreate( 7, this, "set_input_clone" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "set_input_clone" );
            }

            // The device name is passed on as read from the request.
            oEngine.setInputClone(sDeviceSend);
        }
    }
}
