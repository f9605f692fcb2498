/*
 * Page that reads the device name under tag 10000 from the request and passes it to the verse's
 * OMinsertIntoBroadcastList; it writes nothing to the reply message.
 */
namespace com.prideren.omne.pages {
	using OMPage = com.prideren.omne.om.OMPage;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMNM = com.prideren.omne.om.OMNM;


	internal class insert_into_broadcast_list : OMPage {
		public insert_into_broadcast_list() : base() {
			OMsetHelp("MNM_DEVICE_NAME 1 data\n");
		}

		public override void OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
			oVerse.OMinsertIntoBroadcastList(OMPage.getParam(oReadNM, 10000));
		}
	}
} //end of namespace com.prideren.omne.pages
