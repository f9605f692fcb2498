/*
 * Handles a page request that passes the GENERIC_PARAMETER value to setEnvKey on the named
 * channel. Both parameters are required.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Page set_channel_env_key.</summary>
internal class set_channel_env_key:OmneChannelPage {
	public set_channel_env_key() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 <channel> MNM_GENERIC_PARAMETER 1 <env_key>\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		String sKey = getParam(oReadNM, Tag.GENERIC_PARAMETER);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Lookup failures leave the key unchanged: code 7 when nothing is stored, and code 6 when
		// the object is not an OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "set_channel_env_key");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "set_channel_env_key");
		}
		
		oOmneChannel.setEnvKey(sKey);
	}
}
}
