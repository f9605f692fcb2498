using System;

namespace com.prideren.omne.omnechannel {
	using com.prideren.omne.om;

	/// <summary>
	/// Clears channel recovery trace.
	/// </summary>
	internal class  clear_channel_recovery_trace : OmneChannelPage {
		/// <summary>
		///	Initialize
		/// </summary>
		public clear_channel_recovery_trace() {
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}

		/// <summary>
		/// Clears channel recovery trace
		/// </summary>
		/// <param name="oVerse">OMNEVerse.</param>
		/// <param name="sDeviceName">name of the Omne device.</param>
		/// <param name="oReadNM">NM of the incoming OMNEMessage.</param>
		/// <param name="oWriteMsg">place to put the response NMs.</param>
		/// <param name="sLang">language</param>
		public override void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
			// The channel name is required and looked up as "<name>:OmneChannel".
			String sChannel = getParam(oReadNM, OMNM.MNM_OMNECHANNEL_NAME);
            
			Object oObj = oVerse.OMfetchObject(sChannel+":OmneChannel");
			// An unknown channel is an error rather than a no-op, so clearing an absent trace is
			// reported.
			if (null == oObj) throw OMErrors.OMcreate(OMErrors.OMNO_TASK_FOR_CHANNEL, this, "clear_channel_recovery_trace");
            
			OmneChannel oChannel;
			try {
				oChannel = (OmneChannel)oObj;
			} catch(System.InvalidCastException) {
				throw OMErrors.OMcreate(OMErrors.OMWRONG_OBJECT_TYPE, this, "clear_channel_recovery_trace");
			}
			// Nothing is written to oWriteMsg on success.
			oChannel.clearRecoveryTrace();
		}//public void OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang)

	}//class clear_channel_recovery_trace
}//namespace com.prideren.omne.omnechannel
