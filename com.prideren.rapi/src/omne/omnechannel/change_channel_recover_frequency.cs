/*
 * Sets the recover frequency of a named channel from a request that carries the channel name and a
 * frequency in seconds. The channel is fetched from the verse, the seconds are turned into whole
 * milliseconds, and the result is passed to setRecoverFreq.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    internal class change_channel_recover_frequency : OmneChannelPage
    {
        public change_channel_recover_frequency()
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
            System.String sRecoverFrequency = OMPage.getParam( oReadNM, MNM_TM_EXEC_FREQUENCY );

            // Channels are registered under their name plus ":OmneChannel", so "feed" is fetched
            // as "feed:OmneChannel"; no entry raises code 7.
            System.Object oEngineObj = oVerse.OMfetchObject( sChannelName + ":OmneChannel" );
            if ( oEngineObj == null )
                throw OMErrors.OMcreate( 7, this, "change_channel_recover_frequency" );

            OmneChannel oEngine = null;
            try
            {
                oEngine = (OmneChannel) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "change_channel_recover_frequency" );
            }

            long frequency;
            try
            {
                // Seconds are scaled to milliseconds and the cast truncates toward zero, so "2.5"
                // gives 2500 and "0.0004" gives 0; text that doesn't parse raises code 6 and the
                // frequency is left unchanged.
                double frequencySecs = System.Convert.ToDouble( sRecoverFrequency );
                frequency = (long) (frequencySecs * 1000);
            }
            catch ( System.FormatException )
            {
                throw OMErrors.OMcreate( 6, this, "change_channel_recover_frequency" );
            }
            catch ( System.OverflowException )
            {
                throw OMErrors.OMcreate( 6, this, "change_channel_recover_frequency" );
            }

            oEngine.setRecoverFreq( frequency );
        }
    }
}
