/*
 * Handles replies to cancel-order requests. When the reply code is not RPCODE_OK, it builds one
 * OrderFailureReport per entry in the request message's reject report list and passes each to the
 * engine's failure report callback. After every reply the request is removed. The pre-reply step
 * and request handle notifications do nothing.
 */
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    internal class CancelOrderRqCb : BaseRqCb
    {
        public CancelOrderRqCb(BaseConn oConn)
            : base(oConn) {}

        override protected void prepareForRp(OMRequest oRq,
                                             OMNM oNM,
                                             object oContext)
        {
            // setting remove within process rp
        }
        
        protected internal override void processRp(OMRequest oRq,
                                        OMNM oNM,
                                        object oContext,
                                        int iRpCode)
        {
            if (iRpCode != BaseConstants.RPCODE_OK)
            {
                OMNM oRqNM = oRq.OMgetRqNM();
                
                // The count comes from the request message, not the reply oNM; a failure with zero
                // reject entries produces no report at all.
                int iRejectRpts = oRqNM.OMgetFieldCount(BaseConstants.PARM_RP_REJECT_RPT_LST);
                for (int i = 0; i < iRejectRpts; ++i)
                {
                    OrderFailureReport sReport = new OrderFailureReport();
                    sReport.extract(PRO_oEngine, oRq, i, iRpCode);
                    PRO_oConn.Engine.invokeFailureReportCb(sReport);
                }
            }
            
            // Runs on success and failure alike, after any failure reports have been delivered.
            removeRq(oRq);
        }
        
        protected internal override void processRqHndl(OMRequest oRq,
                                             OMNM oNM,
                                             object oContext)
        {
        }
        
    }
}
