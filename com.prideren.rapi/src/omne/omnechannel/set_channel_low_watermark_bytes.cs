/*
 * Handles a page request that sets the named channel's low watermark on pending bytes through
 * setLoBytes.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Set low watermark on [pending] bytes flow control.</summary>
internal class set_channel_low_watermark_bytes:OmneChannelPage {
	public set_channel_low_watermark_bytes() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 <channel> MNM_GENERIC_PARAMETER 1 <low_watermark_bytes>\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNm, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNm, Tag.OMNECHANNEL_NAME);
		String sLoWaterBytes = getParam(oReadNm, Tag.GENERIC_PARAMETER);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Code 7 means nothing is stored under the key, and code 6 means the object is not an
		// OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "set_channel_low_watermark_bytes");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "set_channel_low_watermark_bytes");
		}
		
		// The literal "unlimited" sets -1. Any other text is read again as a long, so "4096" sets
		// 4096, while "0" or a negative number raises code 6 and leaves the watermark unchanged.
		if (sLoWaterBytes.CompareTo("unlimited") == 0) {
			oOmneChannel.setLoBytes(- 1);
		}
		else {
			long lLoWaterBytes = getParamLong(oReadNm, Tag.GENERIC_PARAMETER);
			if (lLoWaterBytes <= 0) {
				throw OMErrors.OMcreate(6, this, 
					"set_channel_low_watermark_bytes");
			}
			oOmneChannel.setLoBytes(lLoWaterBytes);
		}
	}
}
}
