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
	/// <summary> A page that enables input on the named input or connector device.
	/// </summary>
	internal class enable_input : OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public enable_input():base()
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
		/// <exception>  OMException if the device is not found or has the wrong type.
		/// </exception>
		public override void  OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			// Throw if the named device is not found
			System.String sDeviceName = OMPage.getParam(oReadNM, OMNMIds.MNM_DEVICE_NAME);
			OMDeviceInfo oDeviceInfo;
			if ((oDeviceInfo = oVerse.OMgetDeviceInState(sDeviceName, OMDevice.ALIVE, OMManager.ALIVE, false)) == null)
			{
				throw OMErrors.OMcreate(OMErrors.OM_DV_NOT_FOUND, this, "enable_input");
			}
			// Only input devices and connectors can be enabled; every other type raises
			// OM_DV_BAD_TYPE.
			switch (oDeviceInfo.OMgetType())
			{
				
				case OMDevice.INPUTDEVICE: 
					oVerse.OMenableInput(sDeviceName);
					break;
				
				case OMDevice.CONNECTOR: 
					oVerse.OMenableConnector(sDeviceName);
					break;
				
				default: 
					throw OMErrors.OMcreate(OMErrors.OM_DV_BAD_TYPE, this, "enable_input");
				}
		}
	}
}
