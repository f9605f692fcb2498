using System;

using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;

namespace com.prideren.omne.callbacks
{
	/// <summary>  The open/close callback that always reports a close error.
	/// 
	/// </summary>

	internal class open_close_error_callback:OMStdOpenCloseCB
	{

        /// <summary>  The constructor method of the open/close error callback.
        /// 
        /// </summary>
        /// <returns> None
        /// 
        /// </returns>
        /// <exception>  None
        /// </exception>

		public open_close_error_callback()
		{
		}



        /// <summary>  This method always raises a close error. 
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
        /// <exception>  OMException Under 'OMLI_CLOSE_ERROR'.
        /// </exception>

		public override void  OMcall(System.String sDeviceName, System.Object oContext)
		{
			// Every call fails with OMLI_CLOSE_ERROR whatever the device or context, so it can
			// stand in wherever a failing open/close handler is wanted.
			throw OMErrors.OMcreate(OMErrors.OMLI_CLOSE_ERROR , this, "open_close_error_callback");
		}
	}
}
