/*
 * Page that sets the verse's unique name from tag 30003 of the request. Unlike the other pages, it
 * reads the value with getOptParam rather than getParam, and it writes no reply.
 */
namespace com.prideren.omne.pages {
	using OMPage = com.prideren.omne.om.OMPage;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMNM = com.prideren.omne.om.OMNM;


	internal class set_unique_name : OMPage {
		public set_unique_name() : base() {
			OMsetHelp("MNM_UNIQUE_NAME 1 data\n");
		}

		public override void OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
			System.String sName = "";
			sName = OMPage.getOptParam(oReadNM, 30003);
			oVerse.OMsetUniqueName(sName);
		}
	}
} //end of namespace com.prideren.omne.pages
