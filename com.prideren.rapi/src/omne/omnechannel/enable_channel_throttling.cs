/*
 * Handles a page request that turns on throttling for the named channel. The block time comes from
 * the BUFFER_LOGICAL_MAX_LEN parameter and is passed to enableThrottling.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

/// <summary> Set throttling.</summary>
internal class enable_channel_throttling:OmneChannelPage {
	public enable_channel_throttling() {
		OMsetHelp("MNM_OMNECHANNEL_NAME 1 data MNM_BUFFER_LOGICAL_MAX_LEN 1 data\n");
	}
	override
	 public void  OMrunPage(OMNEVerse oVerse, String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, String sLang) {
		String sChannelName = getParam(oReadNM, Tag.OMNECHANNEL_NAME);
		String blockTime = getParam(oReadNM,Tag.BUFFER_LOGICAL_MAX_LEN);
		Object o = oVerse.OMfetchObject(sChannelName + ":OmneChannel");
		if (o == null) {
			throw OMErrors.OMcreate(7, this, "enable_channel_throttling");
		}
		
		OmneChannel oOmneChannel;
		try {
			oOmneChannel = (OmneChannel) o;
		}
		catch (System.InvalidCastException e) {
			throw OMErrors.OMcreate(6, this, "enable_channel_throttling");
		}

		long blockTimeNum;

		try {
			// Convert.ToInt64 turns "250" into 250. Non-numeric text raises code 6 through the
			// FormatException handler. A value outside the long range throws OverflowException,
			// which is not caught here.
			blockTimeNum = (long)System.Convert.ToInt64(blockTime);
		} catch(System.FormatException numFormatEx) {
			throw OMErrors.OMcreate(6, this, "enable_channel_throttling");
		}

		oOmneChannel.enableThrottling(blockTimeNum);
	}
}
}
