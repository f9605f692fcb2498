using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Send data message.
	/// </summary>
    internal class  send_self_data : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public send_self_data() {
			OMsetHelp("MNM_DEVICE_NAME 1 data MNM_TEXT 1 data\n");
		}

		/// <summary>
		/// Send data message.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			// The channel name is optional; without it the required device name is used as the
			// channel name.
			String sNameMntr = getOptParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
			if(empty(sNameMntr)) sNameMntr = getParam(oReadNM, OMNM.MNM_DEVICE_NAME);
            
			// The key is built from OMGlobals.STR_OMNECHANNEL rather than a literal suffix.
			Object oObj = oVerse.OMfetchObject(sNameMntr +":"+OMGlobals.STR_OMNECHANNEL);
			// Errors carry the context "send_channel_data", not this class name.
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "send_channel_data");
            
			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "send_channel_data");
			}
			
			String sText = getParam(oReadNM, OMNM.MNM_TEXT);
			// The text is converted to bytes and wrapped as a new message handed to the channel's
			// sendSelf.
			OMMessage oMsg = new OMMessage(OMMisc.OMtoBytes(sText));
			oChannel.sendSelf(oMsg);
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)
	}//class send_self_data
}//namespace com.prideren.omne.omnechannel
