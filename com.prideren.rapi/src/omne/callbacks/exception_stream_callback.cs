using System;
using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;

namespace com.prideren.omne.callbacks
{
	/// <summary>  A stream callback that throws an exception when the client sends
	/// the text "kill".
	/// </summary>

	internal class exception_stream_callback:OMStdStreamCB
	{

        /// <summary>  The constructor method of the exception stream callback.
        /// 
        /// </summary>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  None
        /// </exception>

		public exception_stream_callback()
		{
		}



        /// <summary>  This method is called by the OMNE Verse with the message
        /// received from the event.
        /// 
        /// </summary>
        /// <param name="sDeviceName">The name of the device within the context of which this
        /// callback runs.
        /// 
        /// </param>
        /// <param name="oReadMsg">The message sent by the client to the device.
        /// 
        /// </param>
        /// <param name="oContext">The context object that was associated with the device or
        /// was passed into the openCallback
        /// 
        /// </param>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  NullReferenceException if the message holds "kill".
        /// </exception>

		public override void  OMcall(System.String sDeviceName, OMMessage oReadMsg, System.Object oContext)
		{
			OMNM o = new OMNM(oReadMsg);

			for (bool exists = o.OMfirst(); exists; exists = o.OMnext())
			{
				// Only the first value of field 0 in each record is checked; records with no field
				// 0 are skipped.
				if (o.OMgetFieldCount(0) > 0)
				{
					System.String s = o.OMgetDataString(0, 0);

					// The match is exact and case sensitive, so "Kill" or "kill " do not throw.
					if (s != null && s.CompareTo("kill") == 0)
					{
						// The thread is logged before throwing so the failing worker can be
						// identified in the console output.
						Console.Out.WriteLine(System.Threading.Thread.CurrentThread + "  throwing null pointer exception");
						throw new NullReferenceException();
					}
				}
			}
		}
	}
}
