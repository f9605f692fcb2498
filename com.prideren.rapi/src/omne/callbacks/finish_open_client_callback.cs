/*
 * Open/close callback that, on each call, queues to the named device a device-info request created
 * through OMMisc for that device, using the verse held in the inherited PRO_oVerse field.
 */
namespace com.prideren.omne.callbacks {
	using OMDeviceInfoRequest = com.prideren.omne.om.OMDeviceInfoRequest;
	using OMMisc = com.prideren.omne.om.OMMisc;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMException = com.prideren.omne.om.OMException;

	internal class finish_open_client_callback : OMStdOpenCloseCB {
		public finish_open_client_callback() : base() {
		}

		public override void OMcall(string sDeviceName, System.Object oContext) {
			PRO_oVerse.OMqueueMessage(sDeviceName, OMMisc.OMcreateDeviceInfoRequest(PRO_oVerse, sDeviceName));
		}
	}
} //end of namespace com.prideren.omne.callbacks
