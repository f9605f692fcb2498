/*
 * Handles a page request that sets the named channel's high watermark on pending messages through
 * setHiMsgs.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Set hi watermark on [pending] messages.</summary>
internal class set_channel_high_watermark_msgs:OmneChannelPage {
	public set_channel_high_watermark_msgs() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 <channel> MNM_GENERIC_PARAMETER 1 <high_watermark_msgs>\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNm, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNm, Tag.OMNECHANNEL_NAME);
		String sHiWaterMsgs = getParam(oReadNm, Tag.GENERIC_PARAMETER);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Code 7 means nothing is stored under the key, and code 6 means the object is not an
		// OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "set_channel_high_watermark_msgs");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "set_channel_high_watermark_msgs");
		}
		
		// The literal "unlimited" sets -1. Any other text is read again as a long, so "500" sets
		// 500, while "0" or a negative number raises code 6.
		if (sHiWaterMsgs.CompareTo("unlimited") == 0) {
			oOmneChannel.setHiMsgs(- 1);
		}
		else {
			long lHiMsgs = getParamLong(oReadNm, Tag.GENERIC_PARAMETER);
			if (lHiMsgs <= 0) {
				throw OMErrors.OMcreate(6, this, 
					"set_channel_high_watermark_msgs");
			}
			oOmneChannel.setHiMsgs(lHiMsgs);
		}
	}
}
}
