/*
 * Captures a request's response-identifying fields when it is built from the request message and
 * later writes them into the reply. The constructor stores the first value of field 0, the active
 * language, the trace key and the system, user and timestamp lists, records the start time, and
 * notes whether timing, node info or fingerprint data was requested. OMfinishRsp adds the server
 * response code, the requested extras and, where needed, the response fields.
 */
using System;

namespace com.prideren.omne.om
{	
	/// <summary> Holds the response context of a request and adds the response
	/// attributes to the reply.
	/// </summary>
	internal class OMRspCtx
	{
				
		protected String PRO_sRsp;
		protected String PRO_sRspLang;
		protected String[] PRO_sSystem;
		protected String[] PRO_sUser;
		protected String[] PRO_sTimeStamp;
		protected String PRO_sTraceKey;
		protected long PRO_lStartMillis = 0;
		protected long PRO_lFinishMillis = 0;
		protected bool PRO_bRqTime = false;
		protected bool PRO_bNodeInfo = false;
		protected bool PRO_bFingerPrint = false;
		
		public OMRspCtx(OMNM oNm)
		{
			
			PRO_sRsp = oNm.OMgetDataString(0, 0);
			PRO_sRspLang = oNm.OMgetDataString(OMNMIds.MNM_VCACTIVE_LANG, 0);
			PRO_sTraceKey = oNm.OMgetDataString(OMNMIds.MNM_REQ_TRC_KEY, 0);
			
			// The tick count is shifted by a fixed offset and divided by 10000 ticks per
			// millisecond. Only the difference between start and finish is used, so the offset
			// cancels out of the time result.
			PRO_lStartMillis = (System.DateTime.Now.Ticks - 621355968000000000L) / 10000;

			// add MNM_VCSYSTEM
			int cnt;
			// Each list is copied only when its field is present. An absent field leaves its array
			// null, and the later loops check for that before iterating.
			if ((cnt = oNm.OMgetFieldCount(OMNMIds.MNM_VCSYSTEM)) > 0)
			{
				PRO_sSystem = new String[cnt];
				for (int i = 0; i < cnt; i++)
				{
					PRO_sSystem[i] = oNm.OMgetDataString(OMNMIds.MNM_VCSYSTEM, i);
				}
			}
			
			// add MNM_VCUSER
			if ((cnt = oNm.OMgetFieldCount(OMNMIds.MNM_VCUSER)) > 0)
			{
				PRO_sUser = new String[cnt];
				for (int i = 0; i < cnt; i++)
				{
					PRO_sUser[i] = oNm.OMgetDataString(OMNMIds.MNM_VCUSER, i);
				}
			}

			// add MNM_VCRQTIMESTAMP
			if ((cnt = oNm.OMgetFieldCount(OMNMIds.MNM_VCRQTIMESTAMP)) > 0)
			{
				PRO_sTimeStamp = new String[cnt];
				for (int i = 0; i < cnt; i++)
				{
					PRO_sTimeStamp[i] = oNm.OMgetDataString(OMNMIds.MNM_VCRQTIMESTAMP, i);
				}
			}			
			
		    if (oNm.OMgetFieldCount(OMNMIds.MNM_VCRQTIMERESULT) > 0)
		    {
			    PRO_bRqTime = true;
		    }
		    if (oNm.OMgetFieldCount(OMNMIds.MNM_VCRQNODEINFO) > 0)
		    {
			    PRO_bNodeInfo = true;
		    }
		    if (oNm.OMgetFieldCount(OMNMIds.MNM_VCRQFINGERPRINT) > 0)
		    {
			    PRO_bFingerPrint = true;
		    }
		}

		public void OMaddRspFlds(OMNM oNm)
		{
			// add MNM_RESPONSE
			oNm.OMaddData(OMNMIds.MNM_RESPONSE, PRO_sRsp);

			if (PRO_sRspLang != null) {
				// add MNM_VCACTIVE_LANG
				oNm.OMaddData(OMNMIds.MNM_VCACTIVE_LANG, PRO_sRspLang);
			}
			
			// add MNM_VCSYSTEM
			if (PRO_sSystem != null) {
				for (int i = 0, cnt = PRO_sSystem.Length; i < cnt; i++) {
					oNm.OMaddData(OMNMIds.MNM_VCSYSTEM, PRO_sSystem[i]);
				}
			}
			
			// add MNM_VCUSER
			if (PRO_sUser != null) {
				for (int i = 0, cnt = PRO_sUser.Length; i < cnt; i++) {
					oNm.OMaddData(OMNMIds.MNM_VCUSER, PRO_sUser[i]);
				}
			}	
		}

		/// <summary>
		/// Add end attributes to response.
		/// </summary>
		public void OMfinishRsp(OMNEVerse oVerse, OMNM oNm, System.String sDevice, int iRpCode)
		{
			// add MNM_VCSRVRESPONSE
			int field_ident = OMNMIds.MNM_VCSRVRESPONSE;
			// A zero code adds MNM_VCSRVRESPONSE as an empty field. Any other code, such as 5,
			// adds two values: "5" and the error description for 5.
			if (iRpCode == 0) {
				oNm.OMaddField(OMNMIds.MNM_VCSRVRESPONSE);
			} else {
				oNm.OMaddData(field_ident, System.Convert.ToString(iRpCode));
				oNm.OMaddData(field_ident, OMErrors.OMgetErrorDesc(iRpCode));
			}
			PRO_lFinishMillis = (System.DateTime.Now.Ticks - 621355968000000000L) / 10000;
			// Timestamps are echoed only when a time result was requested. A request that carries
			// timestamps but no MNM_VCRQTIMERESULT field gets neither back.
			if (PRO_bRqTime)
			{
		    	// add MNM_VCRQTIMESTAMP
				for (int i = 0, cnt = (PRO_sTimeStamp == null) ? 0 : PRO_sTimeStamp.Length; i < cnt; i++)
				{
					oNm.OMaddData(OMNMIds.MNM_VCRQTIMESTAMP,PRO_sTimeStamp[i]);
				}
			    // calculate request local time and add MNM_VCRQTIMERESULT

			    long diff;
				// For example, a start of 1000 ms and a finish of 3500 ms give a diff of 2500 and
				// a resSec of 2.5. The interval runs from construction, or from the last OMstart
				// call.
				diff = PRO_lFinishMillis - PRO_lStartMillis;
				double resSec = ((double) diff/ (double) 1000.0);
				oNm.OMaddData(OMNMIds.MNM_VCRQTIMERESULT, System.Convert.ToString(resSec));
			}

		    if (PRO_bNodeInfo)
		    { //add MNM_VCRQNODEINFO & MNM_IO_DATA
				OMMisc.OMaddNodeInfo(oVerse, sDevice, oNm);
		    }

		    if (PRO_bFingerPrint)
		    { //add MNM_SRV_PLATFORM/VERSION/TIME; MNM_OMNE_VERSION; MNM_SRV_NAME; MNM_ADMIN_INFO; MNM_VCIDENT 
				OMMisc.OMaddFingerPrint(oVerse, oNm);
		    }

			//must have rsp fields in dest to ID response
		    if (oNm.OMgetFieldCount(OMNMIds.MNM_RESPONSE) == 0)
		    {
			    // These fields are added last and only when absent, so a reply that already holds
			    // MNM_RESPONSE does not get a second copy.
			    OMaddRspFlds(oNm);
		    }
					
			if (!OMPage.empty(PRO_sTraceKey)) {
				OMMisc.OMtrace("[rp:" + PRO_sTraceKey + "] -> " + oNm.ToString());
			}
		}

		/// <summary>
		/// Start to cal local msgRqTime
		/// </summary>
		public void OMstart()
		{
			PRO_lStartMillis = (System.DateTime.Now.Ticks - 621355968000000000L) / 10000;
		}
		
		public long OMstartTime()
		{
			return PRO_lStartMillis;
		}
		
		public long OMfinishTime()
		{
			return PRO_lFinishMillis;
		}
	}
}
