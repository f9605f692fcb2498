using System;
using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;

namespace com.prideren.omne.callbacks
{
	/// <summary>  The default callback to startClose a client.
	/// 
	/// </summary>

	internal class start_close_client_callback:OMStdOpenCloseCB
	{

        /// <summary>  The constructor method the default callback to startClose a client.
        /// 
        /// </summary>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  None
        /// </exception>

		public start_close_client_callback()
		{
		}



        /// <summary>  This method queues a destroy request for the client device. 
        /// 
        /// </summary>
        /// <param name="sDeviceName">The name of the client device that is relevant in the
        /// context of this callback.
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

		public override void  OMcall(System.String sDeviceName, System.Object oContext)
		{
			// Closing does not destroy the client here; a destroy request is queued to that same
			// device and is handled later.
			PRO_oVerse.OMqueueMessage(sDeviceName, OMMisc.OMcreateDestroyRequest());
		}
	}
}
