namespace com.prideren.omne.callbacks {
	// Usage: run this callback on a queue device, and reads will come out
	// then go back into the queue as writes...for testing
	using OMNM = com.prideren.omne.om.OMNM;
	using OMDeviceInfo = com.prideren.omne.om.OMDeviceInfo;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMErrors = com.prideren.omne.om.OMErrors;


	internal class parse_and_redirect_callback : OMStdStreamCB {

		private OMNM PRI_oReadNM;

		public parse_and_redirect_callback() : base() {
			PRI_oReadNM = new OMNM();	
		}

		/// <summary>
		/// Reads each message, walks its fields, then forwards the same message to the related
		/// device if that device reaches the wanted state.
		/// </summary>
		public override void OMcall(string sDeviceName, OMMessage oReadMsg, System.Object oContext) {
			OMDeviceInfo oDvInfo = null;
			OMDeviceInfo oReDvInfo = null;
			//check that the device is ready and if not, wait till it is, in the mean time,
			//the callback is still blocked.
			if ((oDvInfo = PRO_oVerse.OMgetDeviceInState(sDeviceName, 5, 2, false)) == null) {
				//for safety, throw an exception
				throw OMErrors.OMcreate(11, this, "parse_and_redirect_callback");
			}

			// Walks every field of the message and keeps none of them.
			PRI_oReadNM.OMsetMsg(oReadMsg);
			while (PRI_oReadNM.OMnext()) {
			}

			// If the related device does not reach the state in time, the message is dropped
			// without an error.
			if ((oReDvInfo = PRO_oVerse.OMgetDeviceInState(oDvInfo.OMgetRelatedDevice(), 5, 2, false)) != null) {
				PRO_oVerse.OMsendMessage(oReDvInfo.OMgetDeviceName(), oReadMsg);
			}
		}
	}
} //end of namespace com.prideren.omne.callbacks
