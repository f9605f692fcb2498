/*
 * Writes the settings of one channel, or of every channel, into the reply. With a name, only that
 * stored OmneChannel is shown. Without one, every object-store entry whose key ends in
 * ":OmneChannel" is shown in turn. Each goes through display, which dumps the channel to text and
 * appends it to oWriteMsg.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Display all the OmneChannel settings.
/// 
/// </summary>
internal class display_channel_info:OmneChannelPage {
	public display_channel_info() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		Object o = null;
		String sChannelName = getOptParam(oReadNM, Tag.OMNECHANNEL_NAME);
		
		/* if they didn't name one, then we need to dump them all */
		
		if (empty(sChannelName)) {
			// Entries come out in the store's enumeration order. An entry under a matching key
			// that is not an OmneChannel throws code 6 from display and ends the listing.
			System.Collections.IDictionaryEnumerator it = (System.Collections.IDictionaryEnumerator) oVerse.OMgetObjectStore().Values.GetEnumerator();
			while (it.MoveNext()) {
				System.String sKey = (System.String) it.Entry.Key;
				if (sKey.EndsWith(":OmneChannel")) {
					display(oWriteMsg, it.Entry.Value);
				}
			}
			return ;
		}
		
		/* just find the given one */
		
		o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "display_channel_info");
		}
		display(oWriteMsg, o);
	}
	
	private void  display(OMMessage oWriteMsg, System.Object oObj) {
		OmneChannel oChannel;
		try {
			oChannel = (OmneChannel) oObj;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "display_channel_info");
		}
		
		OMNM oNmOL = new OMNM();
		System.Text.StringBuilder oSBTmp = new System.Text.StringBuilder();
		
		oChannel.dump(oSBTmp);
		
		// The dump text and a blank-line separator are added as two data items of field 20008, so
		// channels in a full listing stay apart.
		oNmOL.OMaddData(20008, oSBTmp.ToString());
		oNmOL.OMaddData(20008, "\n\n");
		oWriteMsg.OMappendMsg(oNmOL.OMwriteMsg());
	}
}
}
