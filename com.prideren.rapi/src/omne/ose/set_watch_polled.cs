/*
 * Passes one of a stream engine's watches to setPolled, choosing it by its position in the
 * engine's watch list.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
    internal class set_watch_polled : OmneStreamEnginePage
    {
        public set_watch_polled()
        {
            OMsetHelp
            (
                "MNM_OMNESTREAMENGINE_NAME 1 data MNM_INDEX_FIELD 1 data + \n"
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

            int index = getParamInt( oReadNM, MNM_INDEX_FIELD );
            System.Collections.IList watchList = oEngine.getWatchList();
            // Valid indexes run from 0 to Count - 1: with three watches, 3 or -1 raises code 6 and
            // no watch is changed.
            if ( index < 0 || index >= watchList.Count )
                throw OMErrors.OMcreate( 6, this, "set_watch_polled" );

            oEngine.setPolled( (WatchInfo) watchList[ index ] );
        }
    }
}
