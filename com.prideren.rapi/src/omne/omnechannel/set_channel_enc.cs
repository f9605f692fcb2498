using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Sets encryption for channel devices.
	/// </summary>
	internal class  set_channel_enc : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public set_channel_enc() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data MNM_ENC_NAME 1 data\n");
		}

		/// <summary>
		/// Sets encryption for channel devices.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			String sChannel = getParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
			// Both names are required; sEncName goes to setEnc unchecked, so any validation
			// belongs to the channel.
			String sEncName = getParam(oReadNM, OMNM.MNM_ENC_NAME);

			// The store key is "<name>:OmneChannel"; a missing entry raises OMNO_TASK_FOR_CHANNEL.
			Object oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "set_channel_enc");

			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				// The reported context is this page's own name.
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "set_channel_enc");
			}
			// No response NM is written.
			oChannel.setEnc(sEncName);
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)
	}//class set_channel_enc
}//namespace com.prideren.omne.omnechannel
