/*
 * Finds a stream engine's watches that match a set of criteria messages, for one watch type and
 * one request info. Criteria are collected with addSubscription; findWatches then, under the
 * engine's lock, matches each criterion against the engine's subscription tables, counts hits in
 * each watch's PRO_iFindMark, and keeps the watches whose count equals the number of criteria. The
 * marks live on the engine's WatchInfo objects, so each pass resets them. With no criteria, it
 * returns the watches whose type and request info equal its own.
 */
using System;
using System.Text;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
    internal class WatchFinder : OMPrimal
    {
        /// <summary>
        /// Watch type this finder selects; with no criteria it must equal each returned watch's
        /// type.
        /// </summary>
        private int PRI_iType;
        private RqInfo PRI_oInfo;
        /// <summary>
        /// Criteria messages, one OMNM per addSubscription call; their count is the mark a watch
        /// must reach.
        /// </summary>
        private System.Collections.IList PRI_oMsgList;
        /// <summary>
        /// Watches whose mark was raised in the current pass, kept so their marks can be reset; a
        /// watch may appear more than once.
        /// </summary>
        private System.Collections.IList PRI_oMarkList;

        private long PRI_lQueries;
        private long PRI_lWatchesFound;

        public override System.String ToString()
        {
            System.Text.StringBuilder sBuf = new System.Text.StringBuilder();

            sBuf.Append( "  <WatchFinder> (" + GetHashCode() + ")\n\n" );

            if ( PRI_iType == MNM_WATCHTYPE_IMAGE )
                sBuf.Append( "Type : image\n" );
            else if ( PRI_iType == MNM_WATCHTYPE_UPDATES )
                sBuf.Append( "Type : updates\n" );
            else if ( PRI_iType == MNM_WATCHTYPE_IMAGE_AND_UPDATES )
                sBuf.Append( "Type : image and updates\n" );
            else
                sBuf.Append( "Type : unknown\n" );

            if ( PRI_oInfo != null )
            {
                sBuf.Append( "\n <Request Info>\n\n" );
                PRI_oInfo.OMdump( sBuf );
            }

            sBuf.Append( "\n <Match Criteria>\n\n" );
            for ( int i = 0; i < PRI_oMsgList.Count; ++i )
            {
                ((OMNM)PRI_oMsgList[ i ]).OMdump( sBuf );
            }

            sBuf.Append( "\n" );
            sBuf.Append( "Queries : " + PRI_lQueries + "\n" );
            sBuf.Append( "  Found : " + PRI_lWatchesFound + "\n" );

            return sBuf.ToString();
        }

        protected internal WatchFinder( int iType, RqInfo oInfo )
        {
            PRI_iType = iType;
            PRI_oInfo = oInfo;
            PRI_oMsgList = new System.Collections.ArrayList();
            PRI_oMarkList = new System.Collections.ArrayList();
        }

        public void addSubscription( int[] aiFlds, System.String[] asData )
        {
            if ( aiFlds == null || asData == null )
                throw OMErrors.OMcreate( 11, this, "addSubscription" );

            if ( aiFlds.Length != asData.Length )
                throw OMErrors.OMcreate( 6, this, "addSubscription" );

            int x;
            int y;

            for ( x = 0; x < aiFlds.Length; x++ )
            {
                // Fields must lie in 0..65536 inclusive and outside both RqInfo's reserved range
                // and its reserved list. Every field is checked before the message is built, so a
                // rejected call adds nothing.
                if ( aiFlds[ x ] < 0 || aiFlds[ x ] > 65536 )
                    throw OMErrors.OMcreate( 6, this, "addSubscription" );

                if ( aiFlds[ x ] >= RqInfo.MNM_RSVD_MIN && aiFlds[ x ] <= RqInfo.MNM_RSVD_MAX )
                    throw OMErrors.OMcreate( 6, this, "addSubscription" );

                for ( y = 0; y < RqInfo.PRO_aiRsvd.Length; y++ )
                {
                    if ( aiFlds[ x ] == RqInfo.PRO_aiRsvd[ y ] )
                        throw OMErrors.OMcreate( 6, this, "addSubscription" );
                }
            }

            // A null data entry adds the field without data: fields {100, 200} with data {"X",
            // null} give a message holding 100 = "X" and a bare 200.
            OMNM oNm = new OMNM();
            for ( int i = 0; i < asData.Length; ++i )
            {
                if ( asData[ i ] != null )
                    oNm.OMaddData( aiFlds[ i ], asData[ i ] );
                else
                    oNm.OMaddField( aiFlds[ i ] );
            }

            PRI_oMsgList.Add( oNm );
        }

        public System.Collections.IList findWatches( OmneStreamEngine oSe )
        {
            System.Collections.IList oWatchList = new System.Collections.ArrayList();
            PRI_oMarkList.Clear();

            lock ( oSe )
            {
                // If marking throws, the marks are reset and the exception is dropped, so
                // addMarked finds no watch at the required count and the result is empty.
                if ( PRI_oMsgList.Count > 0 )
                {
                    try
                    {
                        for ( int i = 0, m = PRI_oMsgList.Count; i < m; ++i )
                        {
                            markWatches( oSe, (OMNM)PRI_oMsgList[ i ] );
                        }
                    }
                    catch ( System.Exception )
                    {
                        clearMarked( oSe );
                    }

                    addMarked( oSe, oWatchList );
                }

                else
                {
                    for ( int i = 0, m = oSe.PRO_oWatches.Count; i < m; ++i )
                    {
                        WatchInfo oWatch = (WatchInfo) oSe.PRO_oWatches[ i ];
                        // Without criteria, the request info is compared with == and the type must
                        // match exactly.
                        if ( oWatch.PRO_iType == PRI_iType
                            && oWatch.PRO_oRqInfo == PRI_oInfo )
                        {
                            oWatchList.Add( oWatch );
                        }
                    }
                }
            }

            PRI_lQueries++;
            PRI_lWatchesFound += oWatchList.Count;

            return oWatchList;
        }

        private void markWatches( OmneStreamEngine oSe, OMNM oNm )
        {
            System.Collections.IList list = null;
            WatchInfo oWatch = null;

            // Each watch attached to a matching filter loses one mark, which offsets a
            // subscription hit for the same criterion; these watches are not added to the mark
            // list.
            if ( oSe.PRO_oFilters.Count > 0 )
            {
                list = oSe.PRO_oFilterSubs.OMmatch( oNm );
                for ( int i = 0, m = list.Count; i < m; ++i )
                {
                    System.Collections.IList subList = (System.Collections.IList) list[ i ];
                    for ( int j = 0, n = subList.Count; j < n; ++j )
                    {
                        FilterInfo oFilter = (FilterInfo) subList[ j ];
                        System.Collections.IList filterList = oFilter.PRO_oWatchList;
                        for ( int k = 0, p = filterList.Count; k < p; ++k )
                        {
                            oWatch = (WatchInfo) filterList[ k ];
                            --oWatch.PRO_iFindMark;
                        }
                    }
                }
            }

            // Each subscription hit adds one mark and records the watch. With two criteria, a
            // watch hit once by each reaches 2 and is kept, while a watch hit only by the first
            // stays at 1 and is dropped.
            list = oSe.PRO_oSubs.OMmatch( oNm );
            for ( int i = 0; i < list.Count; ++i )
            {
                System.Collections.IList subList = (System.Collections.IList) list[ i ];
                for ( int j = 0; j < subList.Count; ++j )
                {
                    oWatch = (WatchInfo) subList[ j ];
                    ++oWatch.PRO_iFindMark;
                    PRI_oMarkList.Add( oWatch );
                }
            }
        }

        private void addMarked( OmneStreamEngine oSe, System.Collections.IList oList )
        {
            int c = PRI_oMsgList.Count;
            for ( int i = 0, m = PRI_oMarkList.Count; i < m; ++i )
            {
                WatchInfo oWatch = (WatchInfo) PRI_oMarkList[ i ];
                // Duplicates in the mark list are dropped by the Contains check; marks are
                // reset once all marked watches have been checked.
                if ( oWatch.PRO_iFindMark == c && ! oList.Contains( oWatch ) )
                {
                    oList.Add( oWatch );
                }
            }
            clearMarked( oSe );
        }

        /// <summary>
        /// Sets the mark of every watch in the mark list back to zero; the list itself is emptied
        /// at the start of the next findWatches.
        /// </summary>
        private void clearMarked( OmneStreamEngine oSe )
        {
            for ( int i = 0, m = PRI_oMarkList.Count; i < m; ++i )
            {
                ((WatchInfo)PRI_oMarkList[ i ]).PRO_iFindMark = 0;
            }
        }
    }
}
