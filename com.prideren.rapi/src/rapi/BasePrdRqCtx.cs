/*
 * Holds per-request state that BasePrdRqCb.preparePrdRq fills and sendPrdRq reads: three
 * dictionaries keyed by each object's Key, and a flag. prepareForRp empties all three and clears
 * the flag, so a reused context starts each reply cycle without leftovers.
 */
using System.Collections.Generic;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    internal class BasePrdRqCtx : BaseRqCtx
    {
        protected internal Dictionary<string,PriceRefData> PRO_oPrdDict;
        protected internal Dictionary<string,PriceRefData> PRO_oPrdComboDict;
        protected internal Dictionary<string,TickSizeTable> PRO_oTstDict;
        protected internal bool PRO_bJustGatherPrdInfo;
        
        protected internal BasePrdRqCtx()
        {
            PRO_oPrdDict      = new Dictionary<string,PriceRefData>();
            PRO_oPrdComboDict = new Dictionary<string,PriceRefData>();
            PRO_oTstDict      = new Dictionary<string,TickSizeTable>();
            PRO_bJustGatherPrdInfo = false;
        }
        
        /// <summary>
        /// The request and message arguments are not read; only the context's own state is reset.
        /// </summary>
        protected internal void prepareForRp(OMRequest oRq,
                                             OMNM oNM)
        {
            PRO_oPrdDict.Clear();
            PRO_oPrdComboDict.Clear();
            PRO_oTstDict.Clear();
            PRO_bJustGatherPrdInfo = false;
        }

    }
}
