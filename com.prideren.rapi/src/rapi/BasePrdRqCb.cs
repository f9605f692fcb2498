/*
 * Gathers the price reference data and tick size tables a request needs, then issues the follow-up
 * request that fetches them. prepareForRp resets the request context. preparePrdRq reads the
 * exchange and symbol from the message, plus an optional second pair under the CB_ parameters. It
 * asks the engine to verify each pair and records what it finds in the context's three
 * dictionaries. sendPrdRq then chooses the next step from those dictionaries, so it must run after
 * preparePrdRq on the same BasePrdRqCtx.
 */
using System;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    internal abstract class BasePrdRqCb : BaseRqCb
    {
        protected internal BasePrdRqCb(BaseConn oConn)
        :base(oConn)
        {
            
        }


        /// <summary>
        /// A null context means there is nothing to reset, so it returns quietly; any non-null
        /// context is cast to BasePrdRqCtx, and a context of another type throws
        /// InvalidCastException.
        /// </summary>
        override protected void prepareForRp(OMRequest oRq,
                                             OMNM oNM,
                                             object oContext)
        {
            if (oContext == null)
            {
                return;
            }
            
            BasePrdRqCtx oCtx = (BasePrdRqCtx) oContext;
            
            oCtx.prepareForRp(oRq,oNM);
        }
        
        /// <summary>
        /// Returns without touching the context when the context is null, or when exchange or
        /// symbol is empty (the last two are logged at Information level). Throws only when a
        /// lookup flags neither price reference data nor a tick size table and reports a nonzero
        /// error code.
        /// </summary>
        protected void preparePrdRq(OMNM oNM, BasePrdRqCtx oCtx)
        {
            PriceRefData oPrd;
            TickSizeTable oTst;
            bool bHasPrd;
            bool bHasTst;
            string sEx;
            string sSym;
            int iErrorCode;
            // Pre-set so that, when the close-pair lookup is skipped, both flags stay false and
            // the code stays 0, and the close-pair block below neither adds anything nor throws.
            PriceRefData oPrdCb = null;
            TickSizeTable oTstCb = null;
            bool bHasPrdCb = false;
            bool bHasTstCb = false;
            string sExCb;
            string sSymCb;
            int iErrorCodeCb = 0;
            
            if (oCtx == null)
            {
                return;
            }
            
            sEx = oNM.OMgetDataString(BaseConstants.
                                      PARM_EXCHANGE,
                                      0);
            
            if (string.IsNullOrEmpty(sEx))
            {
                PRO_oEngine.log("BasePrdRdCb::preparePrdRq() : Exchange is empty",
                                System.Diagnostics.TraceEventType.Information);
                return;
            }
            
            sSym = oNM.OMgetDataString(BaseConstants.
                                       PARM_SYMBOL,
                                       0);
            
            if (string.IsNullOrEmpty(sSym))
            {
                PRO_oEngine.log("BasePrdRdCb::preparePrdRq() : Symbol is empty",
                                System.Diagnostics.TraceEventType.Information);
                return;
            }
            
            // Fills the out objects, the error code and one flag each saying whether price
            // reference data and a tick size table are available for this exchange/symbol pair.
            PRO_oEngine.
                verifyPrd(sEx,
                          sSym,
                          out oPrd,
                          out oTst,
                          out iErrorCode,
                          out bHasPrd,
                          out bHasTst);
            
            sExCb = oNM.OMgetDataString(BaseConstants.
                                        CB_PARM_EXCHANGE,
                                        0);
            
            sSymCb = oNM.OMgetDataString(BaseConstants.
                                         CB_PARM_SYMBOL,
                                         0);
            
            // The close symbol or the close exchange must differ before the second lookup
            // runs; if both match the primary pair, the close pair is not looked up.
            if (
                (!string.IsNullOrEmpty(sSymCb)) &&
                (!string.IsNullOrEmpty(sExCb)) &&
                ((!sSymCb.Equals(sSym)) ||
                 (!sExCb.Equals(sEx)))
               )
            {
                // have close sym/ex which is different
                // than our primary sym/ex ... verify
                // we have price ref data on new sym/ex
                // and use tick size table for that sym/ex
                
                PRO_oEngine.
                    verifyPrd(sExCb,
                              sSymCb,
                              out oPrdCb,
                              out oTstCb,
                              out iErrorCodeCb,
                              out bHasPrdCb,
                              out bHasTstCb);
            }
            
            // The combo dictionary takes the pair's PriceRefData when either kind of data is
            // flagged, while the other two take only the flagged kind; the ContainsKey checks keep
            // Add from throwing on a key already present in a reused context.
            if (bHasPrd || bHasTst)
            {
                if (!oCtx.PRO_oPrdComboDict.ContainsKey(oPrd.Key))
                {
                    oCtx.PRO_oPrdComboDict.Add(oPrd.Key,oPrd);
                }
                
                if (bHasPrd)
                {
                    if (!oCtx.PRO_oPrdDict.ContainsKey(oPrd.Key))
                    {
                        oCtx.PRO_oPrdDict.Add(oPrd.Key,oPrd);
                    }
                }
                
                if (bHasTst)
                {
                    if (!oCtx.PRO_oTstDict.ContainsKey(oTst.Key))
                    {
                        oCtx.PRO_oTstDict.Add(oTst.Key,oTst);
                    }
                }
            }
            else if (iErrorCode != 0)
            {
                // Reached only when nothing was flagged; a nonzero code that comes with at least
                // one flag set is ignored.
                throw OMErrors.OMcreate(iErrorCode,this,"preparePrdRq");
            }

            // Handled after the primary pair, so an error thrown for the primary pair stops the
            // method before the close pair is recorded.
            if (bHasPrdCb || bHasTstCb)
            {
                if (!oCtx.PRO_oPrdComboDict.ContainsKey(oPrdCb.Key))
                {
                    oCtx.PRO_oPrdComboDict.Add(oPrdCb.Key,oPrdCb);
                }
                
                if (bHasPrdCb)
                {
                    if (!oCtx.PRO_oPrdDict.ContainsKey(oPrdCb.Key))
                    {
                        oCtx.PRO_oPrdDict.Add(oPrdCb.Key,oPrdCb);
                    }
                }
                
                if (bHasTstCb)
                {
                    if (!oCtx.PRO_oTstDict.ContainsKey(oTstCb.Key))
                    {
                        oCtx.PRO_oTstDict.Add(oTstCb.Key,oTstCb);
                    }
                }
            }
            else if (iErrorCodeCb != 0)
            {
                throw OMErrors.OMcreate(iErrorCodeCb,this,"preparePrdRq");
            }
            
        }
        
        /// <summary>
        /// Chooses the next request from the dictionaries preparePrdRq filled. If all three are
        /// empty, it attempts a redo. If only tick data was flagged, it asks for the tick size
        /// table. If PRO_oPrdDict has at least one entry, it asks for price reference data. For
        /// example, PRO_oPrdDict empty and PRO_oTstDict with one entry leads to giveTstypeTbl. oCtx
        /// is used without a null check.
        /// </summary>
        protected void sendPrdRq(OMRequest oRq, BasePrdRqCtx oCtx)
        {
            if ((oCtx.PRO_oPrdDict.Count    == 0) &&
                (oCtx.PRO_oPrdComboDict.Count == 0) &&
                (oCtx.PRO_oTstDict.Count     == 0))
            {
                // get here from cb so typically what
                // happens is that the user ctx in this
                // redo will actually have data... since
                // just now we receive data on rq made
                // in previous prepareForRp() call... but
                // lets just check again anyway ...

                PRO_oEngine.
                    log("BasePrdRqCb::sendPrdRq() : " +
                        "oCtx.PRO_oPrdDict.Count : " +
                        oCtx.PRO_oPrdDict.Count +
                        " : " +
                        "oCtx.PRO_oPrdComboDict.Count : " +
                        oCtx.PRO_oPrdComboDict.Count +
                        " : " +
                        "oCtx.PRO_oTstDict.Count : " +
                        oCtx.PRO_oTstDict.Count +
                        "attempting redo",
                        System.Diagnostics.TraceEventType.Information);
                
                PriceRefDataRqCtx oPrdCtx;
                // This context is built only to reach the redo callback it holds; no engine
                // request is sent here, and when PRO_oRedoRpCb is null the method ends with
                // nothing further happening.
                oPrdCtx = new PriceRefDataRqCtx(oRq,
                                                this,
                                                oCtx,
                                                oCtx.PRO_oPrdComboDict);
                
                if (oPrdCtx.PRO_oRedoRpCb != null)
                {
                    oPrdCtx.PRO_oRedoRpCb.renotify(oPrdCtx.PRO_oRedoRpRq,
                                                   oPrdCtx.PRO_oRedoRpCtx);
                }

            }
            else
            {
                // The tick path is taken only when no price reference data was flagged; any
                // entries in the combo dictionary at that point came from tick-size-only lookups.
                if (oCtx.PRO_oPrdDict.Count == 0)
                {
                    TstDefRqCtx oTstCtx;
                    
                    oTstCtx = new TstDefRqCtx(oRq,
                                              this,
                                              oCtx,
                                              oCtx.PRO_oTstDict);
                    
                    PRO_oEngine.giveTstypeTbl(oTstCtx);
                }
                else
                {
                    PriceRefDataRqCtx oPrdCtx;
                    
                    // The combo dictionary is passed instead of PRO_oPrdDict, so pairs that were
                    // flagged only for tick size data are included in the price reference request
                    // too.
                    oPrdCtx = new PriceRefDataRqCtx(oRq,
                                                    this,
                                                    oCtx,
                                                    oCtx.PRO_oPrdComboDict);

                    PRO_oEngine.priceRefData(oPrdCtx);
                }
            }
        }
        
        
        
    }
}
