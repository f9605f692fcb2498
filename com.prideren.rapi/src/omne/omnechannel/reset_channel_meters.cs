/*
 * Handles a page request that resets the named channel's meters through resetMeters, optionally
 * confirming in the reply.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Reset all the OmneChannel meters.
/// 
/// </summary>
internal class reset_channel_meters:OmneChannelPage {
	public reset_channel_meters() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Code 7 means nothing is stored under the key, and code 6 means the object is not an
		// OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "reset_channel_meters");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "reset_channel_meters");
		}
		
		oOmneChannel.resetMeters();
		
		// A confirmation line naming the channel is appended only when sLang equals "english". For
		// any other language the reset still happens and nothing is written.
		if (sLang.CompareTo("english") == 0) {
			OMNM oTmpNm = new OMNM();
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("Meters for channel " + sChannelName + " have been reset.\n");
			oTmpNm.OMaddData(20008, buf.ToString());
			oWriteMsg.OMappendMsg(oTmpNm.OMwriteMsg());
		}
	}
}
}
