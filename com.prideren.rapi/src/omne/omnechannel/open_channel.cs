/*
 * Handles a page request that opens one channel. It fetches the object stored under the channel
 * name plus ":OmneChannel" and calls openChannel on it.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Open a channel.
/// </summary>
internal class open_channel:OmneChannelPage {
	public open_channel() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, System.String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
		System.String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Code 7 means nothing is stored under the key, and code 6 means the object is not an
		// OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "open_channel");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "open_channel");
		}
		
		oOmneChannel.openChannel();
	}
}
}
