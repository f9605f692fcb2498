/*
 * Timer callback that fails on purpose: it prints a tick line for the device on three calls in a
 * row, then on the fourth resets its count and throws NullReferenceException, so the cycle repeats
 * every four calls.
 */
namespace com.prideren.omne.callbacks {
	using System;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	internal class exception_timer_callback : OMStdTimerCB {

		private int PRI_iCount;

		public exception_timer_callback() : base() {
			PRI_iCount = 0;
		}

		public override void OMcall(string sDeviceName, System.Object oContext) {
			if (PRI_iCount < 3) {
				System.Console.Out.WriteLine("Device " + sDeviceName + " ticking...");
				PRI_iCount++;
			}
			else {
				PRI_iCount = 0;
				System.Console.Out.WriteLine("Device " + sDeviceName + " throwing null pointer exception...");
				throw new System.NullReferenceException();
			}
		}
	}
} //end of namespace com.prideren.omne.callbacks
