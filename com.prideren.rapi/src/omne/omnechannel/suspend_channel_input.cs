using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Suspend the channel input.
	/// </summary>
	internal class  suspend_channel_input : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public suspend_channel_input() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}

		/// <summary>
		/// Suspend the channel input.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			// The channel name is required; its store key is "<name>:OmneChannel".
			String sChannel = getParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
			
			Object oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
			// An unknown channel raises OMNO_TASK_FOR_CHANNEL, a wrongly typed object
			// OMWRONG_OBJECT_TYPE below.
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "suspend_channel_input");

			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "suspend_channel_input");
			}
			// Only input is suspended here, and no response NM is written.
			oChannel.suspendInput();
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)
	}//class suspend_channel_input
}//namespace com.prideren.omne.omnechannel
