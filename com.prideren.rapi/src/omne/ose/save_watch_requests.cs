/*
 * Has the stream engine named in the request save its watches of one type to a file, passing the
 * path from MNM_FILE_NAME and the chosen watch type to saveWatches.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
    internal class save_watch_requests : OmneStreamEnginePage
    {
        public save_watch_requests()
        {
            OMsetHelp
            (
                "MNM_OMNESTREAMENGINE_NAME 1 <stream_engine>" +
                " MNM_FILE_NAME 1 <file>" +
                " [MNM_GENERIC_PARAMETER 1 <image|updates|both>] + \n"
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
            OmneStreamEngine oEngine = getEngine( oVerse, oReadNM );

            System.String spath = getParam( oReadNM, MNM_FILE_NAME );
            System.String sType = getOptParam( oReadNM, MNM_GENERIC_PARAMETER );

            // The word maps to a watch type: "image", "updates", or "both" for image and updates.
            // The match is exact and case-sensitive, so "Image" or an empty value raises code 6
            // and nothing is saved.
            int type;
            if ( sType.CompareTo( "image" ) == 0 )
                type = MNM_WATCHTYPE_IMAGE;
            else if ( sType.CompareTo( "updates" ) == 0 )
                type = MNM_WATCHTYPE_UPDATES;
            else if ( sType.CompareTo( "both" ) == 0 )
                type = MNM_WATCHTYPE_IMAGE_AND_UPDATES;
            else
                throw OMErrors.OMcreate( 6, this, "save_watch_requests" );

            oEngine.saveWatches( spath, type );
        }
    }
}
