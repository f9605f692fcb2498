using System;
using com.prideren.omne.om;
using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;
using OMDeviceInfo = com.prideren.omne.om.OMDeviceInfo;

namespace com.prideren.omne.pages
{	
	/// <summary> A page that clears the related device of the named device.
	/// </summary>
	internal class unset_device_related_name:OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public unset_device_related_name():base()
		{
			// Help text lists one required MNM_DEVICE_NAME value.
			this.OMsetHelp("MNM_DEVICE_NAME 1 data\n");
		}
		
		
		/// <summary> This method is called by the OMNE Engine in the context of processing a request for the 
		/// input parameters.
		/// 
		/// </summary>
		/// <param name="oVerse">The Verse within which this page is executing
		/// 
		/// </param>
		/// <param name="sCurDevice">The name of the device within the context of which
		/// this page operates.
		/// 
		/// </param>
		/// <param name="oReadNM">The message received for this request.
		/// 
		/// </param>
		/// <param name="oWriteMsg">Write message sent back to the client
		/// 
		/// </param>
		/// <returns> None
		/// 
		/// </returns>
		/// <exception>  OMException if the device is not found or has no related device.
		/// </exception>
		public override void  OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			// Throw if the named device is not found
			System.String sDeviceName = OMPage.getParam(oReadNM, OMNMIds.MNM_DEVICE_NAME);
			OMDeviceInfo oDeviceInfo;
			// Only devices alive in the ALIVE manager state are found, so a closing device reports
			// "not found".
			if ((oDeviceInfo = oVerse.OMgetDeviceInState(sDeviceName, OMDevice.ALIVE, OMManager.ALIVE, false)) == null)
			{
				throw OMErrors.OMcreate(OMErrors.OM_DV_NOT_FOUND, this, "unset_device_related_name");
			}
			else if(oDeviceInfo.OMgetRelatedDevice() == null)
            {
                // Clearing a device that has no related device is an error rather than a silent
                // success.
                throw OMErrors.OMcreate(OMErrors.OM_NO_RELATED_DEVICE, this, "unset_device_related_name");
            }
			else
			{
                oDeviceInfo.OMsetRelatedDevice(null);
			}
		}
	}
}
