using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Close the omnechannel.
	/// </summary>
	internal class  close_channel : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public close_channel() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}

		/// <summary>
		/// Close the omnechannel.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			// getParam makes the channel name required, unlike the meters page.
			String sChannel = getParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);

			Object oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
			// Channels are stored under "<name>:OmneChannel"; a missing name yields
			// OMNO_TASK_FOR_CHANNEL before any cast.
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "close_channel");

			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "close_channel");
			}
			// This page writes nothing to oWriteMsg.
			oChannel.closeChannel();
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)
	}//class close_channel
}//namespace com.prideren.omne.omnechannel
