/*
 * Handles a page request that calls unsetEnc on the named channel, which is fetched under its name
 * plus ":OmneChannel".
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Unset omnechannel_enc option.</summary>
internal class unset_channel_enc:OmneChannelPage {
	public unset_channel_enc() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, System.String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang) {
		System.String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		System.Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Code 7 means nothing is stored under the key, and code 6 means the object is not an
		// OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "unset_channel_enc");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "unset_channel_enc");
		}
		
		oOmneChannel.unsetEnc();
	}
}
}
