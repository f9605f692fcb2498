using System;

using OMStreamCallback = com.prideren.omne.om.OMStreamCallback;
using OMMessage = com.prideren.omne.om.OMMessage;

namespace com.prideren.omne.callbacks
{
	/// <summary>  The default stream callback, which ignores the message.
	/// </summary>
	internal class OMStdStreamCB:OMStdCB, OMStreamCallback
	{

        /// <summary>  The constructor method the default stream callback. 
        /// 
        /// </summary>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  None
        /// </exception>

		public OMStdStreamCB()
		{
			// The type is marked as a stream handler so the Verse dispatches stream messages to
			// it.
			OMsetType(OMStdCB.STREAM_CB);
		}

        /// <summary>  This method is called by the OMNE Verse with the message
        /// received from the event.
        /// 
        /// </summary>
        /// <param name="sDeviceName">The name of the device within the context of which this
        /// callback runs.
        /// 
        /// </param>
        /// <param name="oMsg">The message sent by the client to the device.
        /// 
        /// </param>
        /// <param name="oContext">The context object that was associated with the device or
        /// was passed into the openCallback
        /// 
        /// </param>
        /// <returns> None
        /// 
        /// </returns>

		public virtual void  OMcall(System.String sDeviceName, OMMessage oMsg, System.Object oContext)
		{
			// The message is dropped by default; subclasses override this to act on it.
			return ;
		}
	}
}
