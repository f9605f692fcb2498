/*
 * Handles a page request that clears the close-message list of one channel. It reads the required
 * channel name, fetches the object stored under that name plus ":OmneChannel", and calls
 * clearCloseMsgs on it.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Clear the close messages list.
/// 
/// </summary>
internal class clear_close_messages:OmneChannelPage {
	public clear_close_messages() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Nothing changes if the lookup fails. An empty slot raises OMErrors code 7, and a stored
		// object that is not an OmneChannel raises code 6 below.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "clear_close_messages");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "clear_close_messages");
		}
		
		oOmneChannel.clearCloseMsgs();
	}
}
}
