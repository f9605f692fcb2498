/*
 * Writes a channel's traffic counters to the net log once per tick. Each call measures the seconds
 * elapsed since the previous tick, or since meter creation on the first call. It then builds two
 * messages: oTmpNm with per-tick counts and pending input and output, and oLogNm with the same
 * counters as per-second rates. Afterwards PRO_oPrevMeters and PRO_oLastTick are replaced, so
 * successive ticks cover adjacent spans.
 */
using System;
using com.prideren.omne;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.omnechannel {

/// <summary> omnechannel_metrics_timer_callback Class.
/// 
/// This timer callback logs OmneChannel metrics to the net log.
/// </summary>
internal class omnechannel_metrics_timer_callback:OMStdTimerCB {
	/// <summary>
	/// Meters as they stood at the previous tick. Every delta below subtracts it from the channel's
	/// current meters.
	/// </summary>
	protected OmneChannelMeters PRO_oPrevMeters;
	/// <summary>
	/// Local time of the previous tick, used for both the elapsed span and the seconds value in
	/// field 31222.
	/// </summary>
	protected DateTime PRO_oLastTick;
	/// <summary>
	/// True until the first call, which has no previous tick to measure from.
	/// </summary>
	protected bool PRO_bFirstTime;
	
	/// <summary> Constructor
	/// 
	/// </summary>
	public omnechannel_metrics_timer_callback() {
		PRO_oPrevMeters = new OmneChannelMeters();
		PRO_bFirstTime = true;
	}
	
	override
	 public void  OMcall(String sDeviceName, Object oContext) {
		OmneChannel oChannel = (OmneChannel) oContext;
		
		DateTime now;
		double elapsed;
		TimeSpan offset;
		
		// On the first call PRO_oLastTick is set here, so field 31222 carries this tick's own
		// time. Later calls still hold the previous tick's time when 31222 is built.
		if (PRO_bFirstTime) {
			now = DateTime.Now;
			
			PRO_bFirstTime = false;
			elapsed = oChannel.PRO_oMeters.OMelapsedSinceCreation();
			PRO_oLastTick = DateTime.Now;
		}
		else {
			now = DateTime.Now;
			offset = now.Subtract(PRO_oLastTick);
			elapsed = ((double) offset.TotalMilliseconds) / 1000.0;
		}
		
		// A zero span is replaced by a tiny positive one so the rate divisions stay finite, though
		// any nonzero delta then yields a very large rate.
		if (elapsed == 0.0)
			elapsed = 0.00000001;
		
		if (oChannel.PRO_bTraceMeters) {
			// Queue meters are traced only when the channel has a queue name.
			if (oChannel.PRO_sQueue != null) {
				OMMisc.OMtrace("\n                   channel : " + oChannel.PRO_sChannel + "\n" + oChannel.getQueueMeters() + "\n");
			}
			OMMisc.OMtrace("\n                   channel : " + oChannel.PRO_sChannel + "\n" + oChannel.PRO_oMeters + "\n");
		}
		
		OMNM oTmpNm = new OMNM();
		OMNM oLogNm = new OMNM();
		
		//Add Favorite Tag and Meter information to net log
		oTmpNm.OMaddData(30003, oChannel.PRO_oVerse.OMgetUniqueName());
		oLogNm.OMaddData(30003, oChannel.PRO_oVerse.OMgetUniqueName());
		
		oTmpNm.OMaddData(Tag.OMNECHANNEL_NAME, oChannel.PRO_sChannel);
		oLogNm.OMaddData(Tag.OMNECHANNEL_NAME, oChannel.PRO_sChannel);
		
		oTmpNm.OMaddData(10123, OMMisc.OMgetProcCategory());
		oLogNm.OMaddData(10123, OMMisc.OMgetProcCategory());
		
		oTmpNm.OMaddData(31227, OMMisc.OMfmtDbl(elapsed, 2));
		oLogNm.OMaddData(31227, OMMisc.OMfmtDbl(elapsed, 2));
		
		DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
		DateTime last = PRO_oLastTick.ToUniversalTime();
		offset = last.Subtract(date);
		// Whole seconds from the base DateTime above to the previous tick in UTC, truncated by the
		// cast.
		long sec = (long)(offset.TotalMilliseconds / 1000.0);
		
		oTmpNm.OMaddData(31222, System.Convert.ToString(sec));
		oLogNm.OMaddData(31222, System.Convert.ToString(sec));
		
		long tmp;
		try {
			// A failed read of pending input or output is logged as 0 rather than ending the tick.
			// These two values go only into oTmpNm.
			tmp = oChannel.getPendingInput();
		}
		catch(OMException e)
		{
			tmp = 0;
		}
		
		oTmpNm.OMaddData(31210, System.Convert.ToString(tmp));
		
		try {
			tmp = oChannel.getPendingOutput();
		}
		catch(OMException e)
		{
			tmp = 0;
		}
		
		oTmpNm.OMaddData(31211, System.Convert.ToString(tmp));
		
		// Each counter follows one pattern. The raw delta goes to oTmpNm, and the delta divided by
		// elapsed goes through OMfmtDbl to oLogNm under a different field. For example, 500 reads
		// over 10.0 seconds log 500 and a rate of 50.
		tmp = oChannel.PRO_oMeters.OMgetLogicalReads() - PRO_oPrevMeters.OMgetLogicalReads();
		double rate = tmp / elapsed;
		oTmpNm.OMaddData(60113, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60213, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getMsgsRcvd() - PRO_oPrevMeters.getMsgsRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60100, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60200, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.OMgetBytesRecv() - PRO_oPrevMeters.OMgetBytesRecv();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60114, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60214, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getRqsRcvd() - PRO_oPrevMeters.getRqsRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60104, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60204, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getImplicitRqsRcvd() - PRO_oPrevMeters.getImplicitRqsRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60107, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60207, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getRpsRcvd() - PRO_oPrevMeters.getRpsRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60101, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60201, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getElseRcvd() - PRO_oPrevMeters.getElseRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60108, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60208, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getEmptyRcvd() - PRO_oPrevMeters.getEmptyRcvd();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60119, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60217, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.OMgetLogicalWrites() - PRO_oPrevMeters.OMgetLogicalWrites();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60300, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60400, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getMsgsSent() - PRO_oPrevMeters.getMsgsSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60301, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60401, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.OMgetBytesSent() - PRO_oPrevMeters.OMgetBytesSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60314, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60412, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getRqsSent() - PRO_oPrevMeters.getRqsSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60311, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60409, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getImplicitRqsSent() - PRO_oPrevMeters.getImplicitRqsSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60122, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60415, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getRpsSent() - PRO_oPrevMeters.getRpsSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60308, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60406, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getElseSent() - PRO_oPrevMeters.getElseSent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60316, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60414, OMMisc.OMfmtDbl(rate, 2));
		
		tmp = oChannel.PRO_oMeters.getEmptySent() - PRO_oPrevMeters.getEmptySent();
		rate = tmp / elapsed;
		oTmpNm.OMaddData(60315, System.Convert.ToString(tmp));
		oLogNm.OMaddData(60413, OMMisc.OMfmtDbl(rate, 2));
		
		OMMisc.OMlogNet(oTmpNm);
		OMMisc.OMlogNet(oLogNm);
		
		// The snapshot is rebuilt from the current meters only after both logs are written, so the
		// next deltas start from this point.
		PRO_oPrevMeters = new OmneChannelMeters(oChannel.PRO_oMeters);

		// The time captured at the start of this call is stored, so no gap opens between
		// consecutive ticks.
		PRO_oLastTick = now;
	}
}
}
