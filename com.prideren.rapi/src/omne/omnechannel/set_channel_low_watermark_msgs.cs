using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Sets low watermark messages
	/// </summary>
    internal class  set_channel_low_watermark_msgs : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public set_channel_low_watermark_msgs() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 <channel> MNM_GENERIC_PARAMETER 1 <low_watermark_msgs>\n");
		}

		/// <summary>
		/// Sets low watermark messages
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNm">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNm, OMMessage oWriteMsg, String sLang) {
			String sChannel = getParam(oReadNm, OMNM.MNM_OMNECHANNEL_NAME);
			// The parameter is read as text first so the literal "unlimited" can be accepted
			// before any numeric parse.
			String sLoMsgs  = getParam(oReadNm, OMNM.MNM_GENERIC_PARAMETER);
            
			Object oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "set_channel_low_watermark_msgs");
            
			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "set_channel_low_watermark_msgs");
			}
            
			// "unlimited" is stored as -1, which cannot collide with an accepted number since
			// those must be positive.
			if(sLoMsgs.CompareTo("unlimited")==0) {
				oChannel.setLoMsgs(-1L);
				return;
			}
            
			// The same parameter is read again as a long; example: "500" sets 500.
			long lLoMsgs = getParamLong(oReadNm, OMNM.MNM_GENERIC_PARAMETER);
            
			// Zero and negatives are rejected, reported with OMWRONG_OBJECT_TYPE.
			if(lLoMsgs <= 0 )
			{
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "set_channel_low_watermark_msgs");
			}
            
			oChannel.setLoMsgs(lLoMsgs);
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNm, OMMessage oWriteMsg, String sLang)
	}//class set_channel_low_watermark_msgs
}//namespace com.prideren.omne.omnechannel
