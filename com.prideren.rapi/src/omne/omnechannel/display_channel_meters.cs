/*
 * Reports a channel's traffic counters as one text block per channel. OMrunPage reads two optional
 * parameters: a channel name picks one stored channel, and no name means every object in the
 * verse's store whose key ends in ":OmneChannel". The second parameter picks lifetime meters when
 * it is exactly "lifetime", otherwise the current meters. For each selected object, display casts
 * it to OmneChannel, formats eighteen counters into labelled lines and appends them as a single
 * MNM_TEXT NM to oWriteMsg.
 */
using System;
using System.Collections;
using System.Text;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Returns meters of omnechannel
	/// </summary>
	internal class  display_channel_meters : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public display_channel_meters() {
			// Both parameters are bracketed because the page accepts either, neither or both.
			OMsetHelp("[MNM_OMNECHANNEL_NAME 1 data] [MNM_GENERIC_PARAMETER 1 <lifetime>]\n");
		}

		/// <summary>
		/// Returns meters of omnechannel.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			object oObj = null;
			// Despite its name, this flag is only passed to display as bLifeTime to choose which
			// meter set is read.
			bool bThreadSafe = false;
			
			String sChannel = getOptParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
			String sLifeTime = getOptParam(oReadNM, OMNM.MNM_GENERIC_PARAMETER);
			
			// The match is exact and case-sensitive, so any other value, such as "Lifetime", falls
			// back to the current meters.
			if(!empty(sLifeTime) && sLifeTime.CompareTo("lifetime")==0) {
				bThreadSafe = true;
			}// if(!empty(sLifeTime) && sLifeTime.CompareTo("lifetime")==0)
            
			// With no channel name, a store holding no matching keys adds nothing to oWriteMsg and
			// throws nothing.
			if(empty(sChannel))	// Show all
			{
				IDictionaryEnumerator it = (IDictionaryEnumerator)oVerse.OMgetObjectStore().Values.GetEnumerator();
				while(it.MoveNext())
				{
					// The suffix test keeps only entries stored under the same
					// "<name>:OmneChannel" key form that the single-channel branch fetches.
					if(((String)it.Entry.Key).EndsWith(":OmneChannel"))
						display(oWriteMsg, it.Entry.Value, bThreadSafe);
				}
			}
			else
			{
				oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
				// Only the named-channel branch reports a missing channel as an error.
				if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "display_channel_meters");
				display(oWriteMsg, oObj, bThreadSafe);
			}
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)

		/// <summary>
		/// Displays the meters
		/// </summary>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="oObj">meter object.</param>
		/// <param name="bLifeTime">specifies whether meters printed is life time or session specific.</param>
		private void display(OMMessage oWriteMsg, Object oObj, bool bLifeTime)
		{
			OmneChannel oChannel;
			try {
				// An object stored under a channel key that is not an OmneChannel fails the cast
				// and becomes an OMWRONG_OBJECT_TYPE error, ending the whole request.
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "display_channel_info");
			}
			OmneChannelMeters oMeters;
            
			if(bLifeTime)
				oMeters=oChannel.getLifeTimeMeters();
			else
				oMeters=oChannel.getMeters();
            
			// A fresh NM per call keeps each channel's text separate, so show-all mode returns one
			// MNM_TEXT NM per channel.
			OMNM oReadNM = new OMNM();
			StringBuilder sbRes = new StringBuilder();
			String sTmp = Convert.ToString(oMeters.OMgetLogicalReads());
			// Every value goes through the same width of 14, and every label is padded with
			// leading spaces to the same length, so the colons line up in one column.
			String sTmp1 = OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("          Buffers received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getMsgsRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("         Messages received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.OMgetBytesRecv());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("            Bytes received : " +sTmp1+"\n");
			// Blank lines split the received counters into groups: buffers, messages and bytes;
			// request kinds; else and empty messages; largest sizes.
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.getRqsRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("         Requests received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getImplicitRqsRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("Implicit requests received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getRpsRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("        Responses received : " +sTmp1+"\n");
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.getElseRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("    Else messages received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getEmptyRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("   Empty messages received : " +sTmp1+"\n");
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.OMgetLargestLogicalRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("   Largest buffer received : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getLargestMsgRcvd());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("  Largest message received : " +sTmp1+"\n");
			sbRes.Append("\n");
			// The sent half repeats the received layout counter for counter, so a received row and
			// its sent row sit at the same place in each half.
			sTmp=Convert.ToString(oMeters.OMgetLogicalWrites());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("              Buffers sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getMsgsSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("             Messages sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.OMgetBytesSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("                Bytes sent : " +sTmp1+"\n");
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.getRqsSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("             Requests sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getImplicitRqsSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("    Implicit Requests sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getRpsSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("            Responses sent : " +sTmp1+"\n");
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.getElseSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("        Else messages sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getEmptySent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("       Empty messages sent : " +sTmp1+"\n");
			sbRes.Append("\n");
			sTmp=Convert.ToString(oMeters.OMgetLargestLogicalSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("       Largest buffer sent : " +sTmp1+"\n");
			sTmp=Convert.ToString(oMeters.getLargestMsgSent());
			sTmp1=OMMisc.OMrightAdjust(sTmp, 14);
			sbRes.Append("      Largest message sent : " +sTmp1+"\n");
			sbRes.Append("\n");
			oReadNM.OMaddData(OMNM.MNM_TEXT, sbRes.ToString());
            // Each block is appended after earlier ones, so in show-all mode the channels appear
            // in the order the store enumerator returns them.
            oWriteMsg.OMappendMsg(oReadNM.OMwriteMsg());
		}//private void display(OMMessage oWriteMsg, Object oObj, bool bLifeTime)
	}//class display_channel_meters
}//namespace com.prideren.omne.omnechannel
