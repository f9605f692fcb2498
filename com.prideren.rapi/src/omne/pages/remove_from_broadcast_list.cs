/*
 * Page that reads the device name under tag 10000 and passes it to the verse's
 * OMremoveFromBroadcastList, the counterpart of insert_into_broadcast_list; it writes no reply.
 */
namespace com.prideren.omne.pages {
	using OMPage = com.prideren.omne.om.OMPage;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMNM = com.prideren.omne.om.OMNM;

	internal class remove_from_broadcast_list : OMPage {

		public remove_from_broadcast_list() : base() {
			OMsetHelp("MNM_DEVICE_NAME 1 data\n");
		}

		public override void OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
			oVerse.OMremoveFromBroadcastList(OMPage.getParam(oReadNM, 10000));
		}
	}
} //end of namespace com.prideren.omne.pages
