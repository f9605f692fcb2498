using System;
using System.Collections.Generic;

namespace com.prideren.rapi
{
    /// <summary>
    /// this class is a request callback class.  if the LN state were to change, or a reference data
    /// publication were to occur, this class would provide a place to store and retrieve parameters and 
    /// settings that pertain to this request.
    /// </summary>
    internal class PriceRefDataRqCb : BaseRqCb
    {
        protected internal Dictionary<String, TickSizeTable> PRO_oTstDict;
        protected internal bool PRO_bSendTstRq;

        public PriceRefDataRqCb(BaseConn oConn) : base(oConn)
        {
            PRO_oTstDict = new Dictionary<string, TickSizeTable>();
        }

        /// <summary>
        /// Reset before each response so that the tick size tables collected below belong only to
        /// this reply.
        /// </summary>
        protected override void prepareForRp(com.prideren.omne.om.OMRequest oRq, com.prideren.omne.om.OMNM oNM, Object oContext)
        {
            PRO_bSendTstRq = false;
            PRO_oTstDict.Clear();
        }

        protected internal override void processRp(com.prideren.omne.om.OMRequest oRq, com.prideren.omne.om.OMNM oNM, Object oContext, int iRpCode)
        {
            PriceRefDataRqCtx oRqCtx = (PriceRefDataRqCtx)oContext;

            // Every symbol in the request gets the overall reply code and is marked as answered
            // before any branch, including the early return below.
            foreach (KeyValuePair<String, PriceRefData> entry in oRqCtx.PRO_oPrdDict)
            {
                entry.Value.PRO_iRpCode = iRpCode;
                entry.Value.PRO_eRqState = RqState.RpRcvd;
            }

            // If any symbol needed a tick size table that is not loaded yet, a table request is
            // sent instead. This returns before the error handling, redo and request removal that
            // follow.
            if (PRO_bSendTstRq)
            {
                sendTstRq(oRq, oRqCtx);
                return;
            }

            if (iRpCode != (int)RetCode.Success)
            {
                processServiceError(oRq, iRpCode);
            }
            
            // in case, we had a service down state, we need to redo some requests.
            if (oRqCtx.PRO_oRedoRqCtx != null)
            {
                oRqCtx.PRO_oRedoRqCtx.redo();
                oRqCtx.PRO_oRedoRqCtx = null;
            }

            if (oRqCtx.PRO_oRedoRpCb != null)
            {
                oRqCtx.PRO_oRedoRpCb.renotify(oRqCtx.PRO_oRedoRpRq, oRqCtx.PRO_oRedoRpCtx);
            }
            removeRq(oRq);
        }

        protected internal override void processRqHndl(com.prideren.omne.om.OMRequest oRq, com.prideren.omne.om.OMNM oNM, Object oContext)
        {
            PriceRefData oPrd = null;

            if (oNM == null)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NullArgument, this,
                    "PriceRefDataRqCb::processRqHndl");
            }

            string sE = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_EXCHANGE_C_10101, 0);
            string sS = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_TICKER_S_10100, 0);

            String sHash = Utils.getHash(sE, sS);
            if (PRO_oEngine.TryGetPrd(sHash, out oPrd) == false)
            {
                oPrd = PRO_oEngine.addPrd(sE, sS);
            }

            // Fields are extracted before the state and handling code are read, because extraction
            // sets PRO_iRqHndlCode.
            oPrd.extractPriceRefData(oNM);
            oPrd.PRO_eRqState = RqState.RpRcvd;

            if (oPrd.PRO_iRqHndlCode == (int)RetCode.Success)
            {
                // Reference data loading is started at most once per symbol. RqSent stops repeats
                // on later responses.
                if (oPrd.PRO_eLrdRqState == RqState.Init)
                {
                    // we need to be informed whenever these attributes change.  register watches for them
                    // if needed
                    PRO_oEngine.loadRefData(oPrd.Exchange, oPrd.Symbol);
                    oPrd.PRO_eLrdRqState = RqState.RqSent;
                }
            }
            else
            {
                if ((oPrd.PRO_iRqHndlCode == (int)RetCode.DefNotFound ||
                    oPrd.PRO_iRqHndlCode == (int)RetCode.NotEntitled)
                    && (oPrd.PRO_oWatch != null))
                {
                    // that means, this symbol isn't entitled or not found.  stop watching
                    // it.
                    com.prideren.omne.ose.WatchInfo oWi = oPrd.PRO_oWatch;
                    // The field is cleared before the watch is removed, so the watch is never both
                    // referenced here and already removed.
                    oPrd.PRO_oWatch = null;
                    PRO_oEngine.MdConn.Ose.removeWatch(oWi);
                }
            }

            if (String.IsNullOrEmpty(oPrd.PRO_sTickSizeType) == false)
            {
                // check to see if we already know the tick size.
                TickSizeTable oTst = null;
                if (PRO_oEngine.TryGetTst(oPrd.TickSizeType, out oTst) == false)
                {
                    oTst = PRO_oEngine.addTst(oPrd.PRO_sTickSizeType);
                }

                // A table request is queued only when the table is incomplete and no reply for it
                // has come yet. The dictionary keeps one entry per table key even if several
                // symbols share it.
                if (oTst.isComplete() == false)
                {
                    if (oTst.PRO_eRqState != RqState.RpRcvd)
                    {
                        PRO_bSendTstRq = true;
                        if (PRO_oTstDict.ContainsKey(oTst.Key) == false)
                        {
                            PRO_oTstDict.Add(oTst.Key, oTst);
                        }
                    }
                }

                // The table is attached even when incomplete. Users check isComplete before
                // reading its rows.
                oPrd.TickSizeTable = oTst;
            }
        }

        private void sendTstRq(com.prideren.omne.om.OMRequest oRq, BaseRqCtx oCtx)
        {
            TstDefRqCtx oTstCtx = new TstDefRqCtx(oRq, this, oCtx, PRO_oTstDict);
            PRO_oEngine.giveTstypeTbl(oTstCtx);
        }

    }
}
