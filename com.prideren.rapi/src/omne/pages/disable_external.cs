/*
 * Page that reads the device name under tag 10000 from the request and passes it to the verse's
 * OMdisableExt; it writes no reply.
 */
namespace com.prideren.omne.pages {
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;


	internal class disable_external : com.prideren.omne.om.OMPage {
		public disable_external() : base() {
			OMsetHelp("MNM_DEVICE_NAME 1 data\n");
		}

		public override void OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
			oVerse.OMdisableExt(com.prideren.omne.om.OMPage.getParam(oReadNM, 10000));
		}
	}
} //end of namespace com.prideren.omne.pages
