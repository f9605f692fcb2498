/*
 * Base for pages that act on a stream engine: it files them under the "OmneStreamEngine.NET"
 * category and gives subclasses getEngine, which resolves the engine named in
 * MNM_OMNESTREAMENGINE_NAME.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
    internal abstract class OmneStreamEnginePage : OMPage
    {
        public OmneStreamEnginePage() : base()
        {
            PRO_sCategory = "OmneStreamEngine.NET";
        }

        protected internal OmneStreamEngine getEngine( OMNEVerse oVerse, OMNM oNm )
        {
            System.String sEngName = getParam( oNm, MNM_OMNESTREAMENGINE_NAME );

            // Engines are registered as "<name>:OmneStreamEngine"; a missing entry raises code 7
            // and an object of another type raises code 6.
            System.Object oEngineObj = oVerse.OMfetchObject( sEngName + ":OmneStreamEngine" );
            if ( oEngineObj == null )
                throw OMErrors.OMcreate( 7, this, "getEngine" );

            try
            {
                return (OmneStreamEngine) oEngineObj;
            }
            catch ( System.InvalidCastException )
            {
                throw OMErrors.OMcreate( 6, this, "getEngine" );
            }
        }
    }
}
