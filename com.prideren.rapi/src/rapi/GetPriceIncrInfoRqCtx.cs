/*
 * Stores the exchange, symbol and caller context of one getPriceIncrInfo request on an REngine, so
 * that redo can send the same request again with identical arguments.
 */
namespace com.prideren.rapi
{
    internal class GetPriceIncrInfoRqCtx : BaseRqCtx
    {
        private REngine PRI_oEngine;
        private string PRI_sExch;
        private string PRI_sSym;
        private object PRI_oUserCtx;

        public GetPriceIncrInfoRqCtx(REngine oEngine, string sExch, string sSym, object oCtx)
        {
            PRI_oEngine = oEngine;
            PRI_sExch = sExch;
            PRI_sSym = sSym;
            PRI_oUserCtx = oCtx;
        }
        protected internal override void redo()
        {
            PRI_oEngine.getPriceIncrInfo(PRI_sExch, PRI_sSym, PRI_oUserCtx);
        }
    }
}
