/*
 * Handles a page request that copies each message in the named channel's open-message list into
 * the reply, in list order.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Display a list of the open messages.
/// 
/// </summary>
internal class display_open_messages:OmneChannelPage {
	public display_open_messages() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	
	override
	 public void  OMrunPage(OMNEVerse oVerse, System.String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
		System.String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		if (o == null) {
			// Code 7 means nothing is stored under the key, and code 6 means the stored object is
			// not an OmneChannel.
			throw OMErrors.OMcreate(7, this, "display_open_messages");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "display_open_messages");
		}
		
		System.Collections.IList v = oOmneChannel.getOpenMsgList();
		// The count is read once before the loop. Each element is cast to OMMessage and appended
		// whole, so an empty list leaves oWriteMsg unchanged.
		int i, n = v.Count;
		for (i = 0; i < n; i++) {
			OMMessage oMsg = (OMMessage) v[i];
			oWriteMsg.OMappendMsg(oMsg);
		}
	}
}
}
