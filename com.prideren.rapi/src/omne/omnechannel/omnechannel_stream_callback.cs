/*
 * Feeds each received raw message into its channel. It copies the message to any input clone
 * device, records receipt time, and updates interval and lifetime meters. It then walks the
 * sub-messages in PRI_oNM, counting and routing each one. Finally it gives the end-of-record
 * callback the sub-message count and raw length.
 */
using System;
using System.Threading;
using com.prideren.omne;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.omnechannel {

/*
 * This is a callback class which is attached to the channel's transport.  This class is the
 * glue that binds a low level stream subscription to the OmneChannel callbacks.
 */
internal class omnechannel_stream_callback : OMStdStreamCB {
	/// <summary>
	/// One parser is reused for every call. It is loaded with the current message, or reset when
	/// the message is empty.
	/// </summary>
	private OMNM PRI_oNM;

	public omnechannel_stream_callback() {
		PRI_oNM = new OMNM2();
	}

	override
	 public void  OMcall(String sDevice, OMMessage oMsg, Object oContext) {
		OmneChannel oChannel = (OmneChannel) oContext;
		long lcm = 0L;
		long lcl = 0L;
		
		/* first copy the current message to the clone device */
		if (oChannel.PRO_sInputClone != null) {
			// A failed clone send is ignored so that delivery to the channel still proceeds.
			try {
				PRO_oVerse.OMsendMessage(oChannel.PRO_sInputClone, oMsg);
			}
			catch (OMException e) {
				/* no action required */
			}
		}
		
		// The receipt time, which the heartbeat timer reads, is updated only for channels that are
		// not queued.
		if (!oChannel.PRO_bQueued) {
			oChannel.PRO_oLastMsgRcpt = DateTime.Now;
		}
		int mlen;
		
		if ((mlen = oMsg.OMgetMsgLen()) > 0) {
			PRI_oNM.OMsetMsg(oMsg);
		}
		else {
			PRI_oNM.OMreset();
		}
		
		lcl = (long)oMsg.OMgetMsgLen();
		
		oChannel.PRO_oMeters.OMincLogicalReads();
		oChannel.PRO_oMeters.OMincBytesRecv(mlen);
		
		oChannel.PRO_oLifeTimeMeters.OMincLogicalReads();
		oChannel.PRO_oLifeTimeMeters.OMincBytesRecv(mlen);
		
		if (mlen > oChannel.PRO_oMeters.OMgetLargestLogicalRcvd()) {
			oChannel.PRO_oMeters.OMsetLargestLogicalRcvd(mlen);
		}
		
		if (mlen > oChannel.PRO_oLifeTimeMeters.OMgetLargestLogicalRcvd()) {
			oChannel.PRO_oLifeTimeMeters.OMsetLargestLogicalRcvd(mlen);
		}
		
		bool more = PRI_oNM.OMfirst();
		while (more) {
			lcm++;
			
			oChannel.PRO_oMeters.incMsgsRcvd();
			oChannel.PRO_oLifeTimeMeters.incMsgsRcvd();
			
			// Field 32767 is tested first, so it wins over field 0. With field 0, a non-null first
			// item counts through incRqsRcvd and a null one through incImplicitRqsRcvd. Anything
			// else counts as else, and also as empty if it has no fields.
			if (PRI_oNM.OMgetFieldCount(32767) > 0) {
				oChannel.PRO_oMeters.incRpsRcvd();
				oChannel.PRO_oLifeTimeMeters.incRpsRcvd();
			}
			else if (PRI_oNM.OMgetFieldCount(0) > 0) {
				if (PRI_oNM.OMgetDataItem(0, 0) != null) {
					oChannel.PRO_oMeters.incRqsRcvd();
					oChannel.PRO_oLifeTimeMeters.incRqsRcvd();
				}
				else {
					oChannel.PRO_oMeters.incImplicitRqsRcvd();
					oChannel.PRO_oLifeTimeMeters.incImplicitRqsRcvd();
				}
			}
			else {
				oChannel.PRO_oMeters.incElseRcvd();
				oChannel.PRO_oLifeTimeMeters.incElseRcvd();
				
				if (PRI_oNM.OMgetNumberOfFields() == 0) {
					oChannel.PRO_oMeters.incEmptyRcvd();
					oChannel.PRO_oLifeTimeMeters.incEmptyRcvd();
				}
			}
			
			long curMsgLen = PRI_oNM.OMgetCurMsgLen();
			
			if (curMsgLen > oChannel.PRO_oMeters.getLargestMsgRcvd()) {
				oChannel.PRO_oMeters.setLargestMsgRcvd(curMsgLen);
			}
			
			if (curMsgLen > oChannel.PRO_oLifeTimeMeters.getLargestMsgRcvd()) {
				oChannel.PRO_oLifeTimeMeters.setLargestMsgRcvd(curMsgLen);
			}

			oChannel.PRO_bMore = PRI_oNM.OMmore();
			
			int iFlowControl = oChannel.PRO_iFlowControl;
			
			if (iFlowControl == 1) {
				// Under flow control mode 1, input is re-enabled once all queued bytes are
				// consumed and the channel is not suspended. The check runs under the
				// message-store lock.
				lock(oChannel.PRO_oMsgStoreLock) {
					if (oChannel.PRO_oQueueMeters.OMgetBytesQueued() - 
						oChannel.PRO_oQueueMeters.OMgetBytesConsumed() == 0 &&
						!oChannel.PRO_bSuspended) {
						oChannel.enableInput();
					}
				}
			}
			
			// The walk is disabled while the heartbeat and message callbacks run and re-enabled
			// before OMnext. Exceptions from either are logged so later sub-messages are still
			// delivered.
			PRI_oNM.OMdisableWalk();
			try {
				oChannel.procHeartBeat(PRI_oNM);
				oChannel.PRO_oNmCB.OMcall(sDevice, PRI_oNM, oChannel.PRO_oContext);
			}
			catch (Exception e) {
				OMMisc.OMlog(this + "(" + Thread.CurrentThread + ") Exception : " + e);
			}
			
			PRI_oNM.OMenableWalk();
			
			more = PRI_oNM.OMnext();
		}
		
		if (oChannel.PRO_oEndOfRcdCB != null) {
			try {
				oChannel.PRO_oEndOfRcdCB.endOfRcd(lcm, lcl, oChannel.PRO_oContext);
			}
			catch (Exception e) {
				OMMisc.OMlog(this + "(" + Thread.CurrentThread + ") Exception : " + e);
			}
		}
	}
}
}
