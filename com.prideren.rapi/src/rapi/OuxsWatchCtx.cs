/*
 * Keeps the per-symbol state of a subscription made by underlying, keyed by each message's field
 * 10100 in a dictionary that is locked on every add and lookup. NewWatchCb asks findSymCtx and
 * addSymCtx for a message's context, and calls buildErrorMsg and undo when the subscription fails.
 * connBroken calls reset on every stored symbol context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi
{
	internal class OuxsWatchCtx : NewWatchCtx
    {
		/// <summary>
		/// Static, so one copy of the key field list is shared by every instance.
		/// </summary>
		private static int[] PRI_aiKeyFlds;

        private Dictionary<string, SubSymCtx> PRI_oSymDict;


        // **********************************************************************
        // public property(s)

        public override int[] KeyFlds
        {
			get
            {
				if (PRI_aiKeyFlds == null)
                {
					// Filled element by element on first read from MdConn.PRO_aiOuxsKeyFlds; later
					// changes to that array are not seen here.
					PRI_aiKeyFlds = new int[MdConn.PRO_aiOuxsKeyFlds.Length];
					for ( int i = 0; i < MdConn.PRO_aiOuxsKeyFlds.Length; i++ )
                    {
						PRI_aiKeyFlds[i] = MdConn.PRO_aiOuxsKeyFlds[i];
					}
				}
				return PRI_aiKeyFlds;
			}
		}


        // **********************************************************************
        // public method

        public override void connBroken()
        {
            foreach(KeyValuePair<string, SubSymCtx> oSym in this.PRI_oSymDict)
            {
                oSym.Value.reset();
            }
        }


        /**
         * Constructor.
         */
        public OuxsWatchCtx(string[] asKeyData, SubscriptionFlags eFlags, Object oUserCtx)
            : base(asKeyData, eFlags, oUserCtx)
        {
            PRI_oSymDict = new System.Collections.Generic.Dictionary<string, SubSymCtx>();
        }


        // **********************************************************************
        // internal method

        public override SubSymCtx addSymCtx(OMNM oNM)
        {
            string sSym = oNM.OMgetDataString(10100, 0);
            SubSymCtx oSymCtx = new SubSymCtx();
            SubSymCtx oTmpSym = null;

            // A message without this field cannot be keyed and throws; process does not catch it.
            if (string.IsNullOrEmpty(sSym))
            {
                Debug.WriteLine(String.Format("OuxsWatchCtx.addSymCtx :: NM missing key field [{0}]", 10100));
                throw OMErrors.OMcreate(6, this, "addSymCtx");
            }

            lock(PRI_oSymDict)
            {
                // A second add for the same key throws rather than replacing the first context.
                if ( PRI_oSymDict.TryGetValue(sSym,out oTmpSym))
                {
                    Debug.WriteLine(String.Format("OuxsWatchCtx.addSymCtx :: symbol[{0}] already exists", sSym));
                    throw OMErrors.OMcreate(8, this, "addSymCtx");
                }
                PRI_oSymDict.Add(sSym, oSymCtx);
            }
            return oSymCtx;
        }


        public override SubSymCtx findSymCtx(OMNM oNM)
        {
            SubSymCtx oSymCtx = null;
            string sSym = oNM.OMgetDataString(10100, 0);

            // A missing key yields null, the same as an unknown one.
            if (string.IsNullOrEmpty(sSym))
            {
                return null;
            }
            lock(PRI_oSymDict)
            {
                if(PRI_oSymDict.TryGetValue(sSym,out oSymCtx))
                {
                    return oSymCtx;
                }
            }
            return null;
        }


        protected internal override string buildErrorMsg(int iRpCode)
        {
            string sInfo = "The subscription by underlying has been aborted.  Dependent network services and/or data were not available.";

            // Without a watch there is no request to name, so the message is empty.
            if (Watch == null)
            {
                return String.Empty;
            }
            OMRequest nmRq = Watch.getRqObj();
            Watch.getRqInfo();
            OMMessage rqMsg = nmRq.OMgetRqMsg();
            OMNM oRqNm = new OMNM(rqMsg);

            string sTag = oRqNm.OMgetDataString(0, 0);

            // show mssage type and service error
            string sMsg = String.Empty;
            // The text ends with the request's field 0, the word error and the code formatted in
            // invariant culture, so code 12 always appends " error : 12)".
            string sTmp = " (" + sTag + " error : " + iRpCode.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
            sMsg = sInfo + sTmp;
            return sMsg;
        }


        protected internal override void undo(REngine oEngine, OMNM oNM, int iType)
        {
            string sUSym = string.Empty;
            string sUExch = string.Empty;
            string sUPdRef = string.Empty;

            // KeyData and KeyFlds are read by the same index, so KeyData must be no longer than
            // KeyFlds. Field 1026 fills sUSym, 10101 fills sUExch and 67 fills sUPdRef. A field
            // that is absent leaves its value empty, and a repeated field keeps its last value.
            for (int i = 0; i < KeyData.Length; i++)
            {
                if (KeyFlds[i] == 1026)
                {
                    sUSym = KeyData[i];
                }
                else if (KeyFlds[i] == 10101)
                {
                    sUExch = KeyData[i];
                }
                else if (KeyFlds[i] == 67)
                {
                    sUPdRef = KeyData[i];
                }
            }
            oEngine.unsubscribeByUnderlying(sUSym, sUExch, sUPdRef);
        }
    }
}
