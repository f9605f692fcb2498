/*
 * Handles a page request that turns off heartbeat sending for one channel. The required channel
 * name selects the object stored under name plus ":OmneChannel", and disableHeartbeat is called on
 * it.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Disable the heartbeat sending utility.
/// </summary>
internal class disable_channel_heartbeat:OmneChannelPage {
	public disable_channel_heartbeat() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Lookup failures stop before any change: code 7 when nothing is stored, and code 6 when
		// the cast fails.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "disable_channel_heartbeat");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "disable_channel_heartbeat");
		}
		
		oOmneChannel.disableHeartbeat();
	}
}
}
