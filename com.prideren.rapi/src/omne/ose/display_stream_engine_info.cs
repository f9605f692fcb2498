/*
 * Holds three stream-engine pages. OseStdPage writes a two-line text summary of a channel and an
 * engine handed to it through setChannel and setEngine; display_watch_info dumps the engine's
 * watches, all of them or one chosen by index; display_request_key_info dumps each request info
 * the engine holds. The last two find the engine through the base class's lookup by name.
 */
using System;
using System.Text;
using com.prideren.omne;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
    internal class OseStdPage : OmneStreamEnginePage
    {
        protected internal OmneChannel PRO_oChannel;
        protected internal OmneStreamEngine PRO_oEngine;

        public OseStdPage() : base()
        {
            PRO_oChannel = null;
            PRO_oEngine = null;
        }

        /// <summary>
        /// Both setChannel and setEngine must be called before OMrunPage, which calls ToString on
        /// each.
        /// </summary>
        public virtual void setChannel( OmneChannel oChannel )
        {
            PRO_oChannel = oChannel;
        }

        public virtual void setEngine( OmneStreamEngine oEngine )
        {
            PRO_oEngine = oEngine;
        }

        public virtual OmneChannel getChannel()
        {
            return PRO_oChannel;
        }

        /// <summary>
        /// This parameterless overload returns the stored engine and does no lookup in the verse.
        /// </summary>
        public virtual OmneStreamEngine getEngine()
        {
            return PRO_oEngine;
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
            OMNM oNm = new OMNM();
            System.Text.StringBuilder sBuffer = new StringBuilder();

            // Both lines go into field 20008 of one new message whose written form is appended to
            // the reply, channel line first.
            oNm.OMaddData( 20008, "     OmneChannel : " + getChannel().ToString() + "\n" );
            oNm.OMaddData( 20008, "OmneStreamEngine : " + getEngine().ToString() + "\n" );

            oWriteMsg.OMappendMsg( oNm.OMwriteMsg() );
        }
    }

    internal class display_watch_info : OmneStreamEnginePage
    {
        public display_watch_info()
        {
            OMsetHelp
            (
                "MNM_OMNESTREAMENGINE_NAME 1 data [MNM_REPORT_TYPE 1 all] [MNM_INDEX_FIELD 1 data]\n"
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

            bool all = false;

            int index = 0;
            System.String sType = getOptParam( oReadNM, MNM_REPORT_TYPE );
            // MNM_REPORT_TYPE is optional: an empty value keeps the short dump, "all" asks dump
            // for the full one, and any other value raises code 6.
            if ( sType != "" ) {
                if (sType.CompareTo("all") == 0) all = true;
                else throw OMErrors.OMcreate( 6, this, "display_watch_info" );
            }

            System.String sIndex = getOptParam( oReadNM, MNM_INDEX_FIELD );

            System.Collections.IList watchList;
            // The index text is parsed with Convert.ToInt32 and used directly as a position in the
            // engine's watch list.
            if ( sIndex != "" )
            {
                index = System.Convert.ToInt32( sIndex );
                System.Collections.IList oNewList = oEngine.getWatchList();
                WatchInfo oWatch = (WatchInfo) oNewList[ index ];

                watchList = new System.Collections.ArrayList();
                watchList.Add(oWatch);
            }
            else
            {
                watchList = oEngine.getWatchList();
            }

            // Numbering follows the position in watchList, so a single watch chosen by index 3 is
            // printed as "Watch #0"; each watch gets its own message and text buffer.
            for ( int i = 0; i < watchList.Count; ++i )
            {
                WatchInfo oWatch = (WatchInfo) watchList[ i ];
                OMNM oNm = new OMNM();
                System.Text.StringBuilder sBuffer = new System.Text.StringBuilder();
                sBuffer.Append( "Watch #" + i + " (" + oWatch.GetHashCode() + ")\n\n" );
                oWatch.dump( sBuffer, all );
                appendText( oWriteMsg, oNm, sBuffer.ToString() );
            }
        }
    }

    internal class display_request_key_info : OmneStreamEnginePage
    {
        /// <summary>
        /// No help text is set for this page.
        /// </summary>
        public display_request_key_info()
        {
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

            // Each request info is dumped into its own text block in list order; an engine with
            // none writes nothing.
            System.Collections.IList oRqInfoList = oEngine.getRqInfoList();
            for ( int i = 0; i < oRqInfoList.Count; ++i )
            {
                RqInfo oInfo = (RqInfo) oRqInfoList[ i ];
                OMNM oNm = new OMNM();
                System.Text.StringBuilder sBuffer = new System.Text.StringBuilder();
                oInfo.OMdump( sBuffer );
                appendText( oWriteMsg, oNm, sBuffer.ToString() );
            }
        }
    }
}
