using System;

using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;

namespace com.prideren.omne.callbacks
{
	/// <summary>  The default stream callback to dump the <CODE>OMMessage</CODE> received from
	/// the client.
	/// </summary>

	internal class dump_stream_callback:OMStdStreamCB
	{

        /// <summary>  The constructor method of the default stream callback to dump the
        /// <CODE>OMMessage</CODE> received from the client.
        /// 
        /// </summary>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  None
        /// </exception>

		public dump_stream_callback()
		{
		}



        /// <summary>  This method is called by the OMNE Verse to dump the message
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
        /// <exception>  None
        /// </exception>

		public override void  OMcall(System.String sDeviceName, OMMessage oReadMsg, System.Object oContext)
		{
			OMNM o = new OMNM(oReadMsg);

			for (bool exists = o.OMfirst(); exists; exists = o.OMnext())
			{
				// The dump is made per record while the enumerator is positioned on it, so every
				// record in the message is dumped.
				o.OMdump();
			}
		}
	}
}
