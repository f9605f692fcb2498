using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Removes the transport devices.
	/// </summary>
    internal class  remove_channel_transport : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public remove_channel_transport() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data MNM_DEVICE_NAME 1 data\n");
		}

		/// <summary>
		/// Removes the transport devices.
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			// Both the channel and the device name to detach are required.
			String sNameMntr = getParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
			String sDevice = getParam(oReadNM, OMNM.MNM_DEVICE_NAME);

			// The key suffix comes from OMGlobals.STR_OMNECHANNEL; an unknown channel raises
			// OMNO_TASK_FOR_CHANNEL.
			Object oObj = oVerse.OMfetchObject(sNameMntr +":"+OMGlobals.STR_OMNECHANNEL);
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "remove_channel_transport");

			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "remove_channel_transport");
			}
			// Handling of a device not attached to this channel is left to removeDevice; no
			// response NM is written.
			oChannel.removeDevice(sDevice);
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)
	}//class remove_channel_transport
}//namespace com.prideren.omne.omnechannel
