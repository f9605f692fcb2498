/*
 * Handles a page request that names a device to receive copies of a channel's output. It passes
 * the DEVICE_NAME parameter to setOutputClone on the stored OmneChannel.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Set device to clone OmneChannel output to.
/// 
/// </summary>
internal class set_output_clone:OmneChannelPage {
	public set_output_clone() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data MNM_DEVICE_NAME 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		String sCloneDevice = getParam(oReadNM, Tag.DEVICE_NAME);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		// Lookup failures stop before any change: code 7 when nothing is stored, and code 6 when
		// the object is not an OmneChannel.
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "set_output_clone");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "set_output_clone");
		}
		
		oOmneChannel.setOutputClone(sCloneDevice);
	}
}
}
