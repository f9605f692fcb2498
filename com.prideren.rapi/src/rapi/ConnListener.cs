/*
 * Relays connection state events to a BaseConn: connected calls connOpened, disconnected calls
 * connBroken, and terminated calls connClosed. Connecting and any other state are ignored. The
 * constructor rejects a null connection with ERROR_BAD_ARGUMENT, which is why statusChange can
 * call PRI_oConn without a check.
 */
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    internal class ConnListener : OMConnectionListener
    {
        private BaseConn PRI_oConn;
        
        public ConnListener(BaseConn oConn)
        {
            if (oConn == null)
            {
                throw OMErrors.OMcreate(BaseConstants.
                                        ERROR_BAD_ARGUMENT,
                                        this,
                                        "constructor");
            }
            
            PRI_oConn = oConn;
        }
        
        public void statusChange(OMConnectionEvent oEvent)
        {
            switch (oEvent.getType())
            {
            // No action while the connection is being established; the BaseConn hears only of
            // opened, broken and closed states.
            case OMConnectionState.OM_CONNECTING :
                {
                    break;
                }
            case OMConnectionState.OM_CONNECTED :
                {
                    PRI_oConn.connOpened();
                    break;
                }
            case OMConnectionState.OM_DISCONNECTED :
                {
                    PRI_oConn.connBroken();
                    break;
                }
            case OMConnectionState.OM_TERMINATED :
                {
                    PRI_oConn.connClosed();
                    break;
                }
            default :
                {
                    break;
                }
            }
        }
    }
}
