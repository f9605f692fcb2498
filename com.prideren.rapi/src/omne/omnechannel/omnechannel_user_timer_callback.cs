using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.omnechannel {

/// <summary> User timer subsystem.
/// 
/// This is the callback given to the low level OMNEVerse timer subsystem.  When it is
/// called, it looks up the channel's added application level timer based upon the
/// user's string identifier.  The channel's timer is then called into.  This is
/// little more than glue to translate from one timer subsystem into another.
/// </summary>
internal class omnechannel_user_timer_callback:OMStdTimerCB {
	public omnechannel_user_timer_callback() {
	}
	
	override
	 public void  OMcall(System.String sDeviceName, System.Object oContext) {
		OmneChannel oChannel = (OmneChannel) oContext;
		
		// The timer map is keyed by the timer's device name; a missing entry means the timer is no
		// longer wanted, so it is extinguished.
		TimerPair p = (TimerPair) oChannel.PRO_oTimerMap[sDeviceName];
		// Lock is tried without waiting; a busy channel drops this tick instead of blocking the
		// timer thread.
		if (!oChannel.getLock(false)) return;
		try {
			if (p == null) {
				oChannel.extinguishTimer(sDeviceName);
				return;
			}
			
			OMTimerCallback cb = p.PRO_oCallback;
			System.Object o = p.PRO_oContext;
			
			/* make the call */
			
			cb.OMcall(sDeviceName, o);
		}
		catch (System.Exception e) {
			/* we'll trap any leaks here in case someone has written application
			level timer callbacks that throw exceptions. */
		}
		finally {
			oChannel.putLock();
		}
	}
}
}
