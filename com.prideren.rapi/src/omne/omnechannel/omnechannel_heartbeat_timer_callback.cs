/*
 * Keeps a channel alive on each timer tick. Holding the channel lock, and only while getStatus
 * returns 1, it sends a heartbeat once enough time has passed since the older of the last send and
 * last receipt. If the previous tick sent a heartbeat and a full interval has still gone by, it
 * calls quietChannel on the listener.
 */
using System;
using com.prideren.omne.callbacks;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

internal class omnechannel_heartbeat_timer_callback:OMStdTimerCB {
	private const int APPROX_TRANSIT_TIME = 1000;

	public omnechannel_heartbeat_timer_callback() {
	}
	
	override
	 public void  OMcall(String sDeviceName, Object oContext) {
		OmneChannel omc = (OmneChannel) oContext;
		bool heartbeatsSent = omc.PRO_bHeartbeatSent;
		
		// The flag is cleared before the lock attempt, so a tick that cannot get the lock also
		// drops the earlier heartbeat.
		omc.PRO_bHeartbeatSent = false;
		
		if (! omc.getLock(false)) return;
		if (omc.getStatus() != 1) {
			omc.putLock();
			return;
		}
		
		DateTime dtNow = DateTime.Now;
		TimeSpan offset;
		
		offset = dtNow.Subtract(omc.PRO_oLastMsgRcpt);
		long rcptDelta = (long)offset.TotalMilliseconds;
		
		offset = dtNow.Subtract(omc.PRO_oLastMsgSent);
		long sentDelta = (long) offset.TotalMilliseconds;

		// The threshold is half the interval minus APPROX_TRANSIT_TIME. With an interval of 10000
		// ms, minInterval is 5000 and a heartbeat goes out after 4000 ms. An interval of 0 or 1
		// gives minInterval 1, so every tick sends.
		long minInterval = (long) (omc.PRO_lHeartBeatInterval / 2);
		if (minInterval == 0) 
			minInterval = 1;
			
		long actualInterval;
		if (sentDelta > rcptDelta) 
			actualInterval = sentDelta;
		else
			actualInterval = rcptDelta;
			
		try {
			if (heartbeatsSent && 
				actualInterval >= (long) omc.PRO_lHeartBeatInterval &&
				omc.PRO_oHeartBeatListener != null) {
				omc.PRO_oHeartBeatListener.quietChannel(
						actualInterval, omc, omc.PRO_oContext);
			}
			if (actualInterval >= minInterval - APPROX_TRANSIT_TIME) {
				OMNM oNm = new OMNM();
				DateTime now = dtNow.ToUniversalTime();
				long millisNow = (now.Ticks - 621355968000000000L) / 10000L;
				long seconds = millisNow / 1000L;
				// Micros has only millisecond precision: millisNow 1234567 gives seconds 1234 and
				// micros 567000.
				long micros = (millisNow % 1000) * 1000L;
				oNm.OMaddData(0, omc.PRO_sHeartBeatRq);
				// RULE FOR TIME, IN SECONDS AND MICROSECONDS
				oNm.OMaddData(32752, Convert.ToString(seconds));
				oNm.OMaddData(32752, Convert.ToString(micros));
				oNm.OMaddField(32753);
				omc.sendMsg(oNm);
				omc.PRO_bHeartbeatSent = true;
			}
		}
		catch (Exception e) {
		}
		finally {
			omc.putLock();
		}
	}
}
}
