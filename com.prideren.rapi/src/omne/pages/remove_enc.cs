/*
 * Page that removes the encyclopaedia named under tag 10013 from the verse, and refuses with error
 * 9 while it still has references.
 */
namespace com.prideren.omne.pages {
	using OMPage = com.prideren.omne.om.OMPage;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMEnc = com.prideren.omne.om.OMEnc;
	using OMErrors = com.prideren.omne.om.OMErrors;


	internal class remove_enc : OMPage {
		public remove_enc() : base() {
			OMsetHelp("MNM_ENC_NAME 1 data\n");
		}

		public override void OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
			System.String sEncName = "";
			OMEnc oEnc = null;
			OMNM oWriteNM = null;
			sEncName = OMPage.getParam(oReadNM, 10013);
			oEnc = oVerse.OMgetEnc(sEncName);
			// A count above zero stops the page before removal, so nothing changes.
			if (oEnc.OMgetRefCount() > 0) {
				throw OMErrors.OMcreate(9, this, "remove_enc");
			}
			oVerse.OMremoveEnc(sEncName);
			// Removal happens for any language, but the confirmation text is added to the reply
			// only when the language is exactly "english".
			if (sLang.CompareTo("english") == 0) {
				oWriteNM = new OMNM();
				oWriteNM.OMaddData(20008, "Encyclopaedia " + sEncName + " has been removed.\n");
				oWriteMsg.OMappendMsg(oWriteNM.OMwriteMsg());
			}
		}
	}
} //end of namespace com.prideren.omne.pages
