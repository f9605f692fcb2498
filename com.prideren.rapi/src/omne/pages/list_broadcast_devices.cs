using System;
using com.prideren.omne.om;
using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;
using System.Collections;
using OMDeviceInfo = com.prideren.omne.om.OMDeviceInfo;

namespace com.prideren.omne.pages
{	
	/// <summary> A page that returns the names of all broadcast devices.
	/// </summary>
	internal class list_broadcast_devices:OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public list_broadcast_devices():base()
		{
		}
		
		
		/// <summary> This method is called by the OMNE Engine in the context of processing a request for the 
		/// input parameters.
		/// 
		/// </summary>
		/// <param name="oRuntime">The Verse within which this page is executing
		/// 
		/// </param>
		/// <param name="sDeviceName">The name of the device within the context of which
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
		public override void  OMrunPage(OMNEVerse oRuntime, System.String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			System.Collections.IEnumerator enum_Renamed = null;
			OMDeviceInfo device = null;
			OMNM oNewNM = new OMNM();
			
			enum_Renamed = oRuntime.OMgetBroadcastDvList().GetEnumerator();

			while (enum_Renamed.MoveNext())
			{
				device = (OMDeviceInfo) enum_Renamed.Current;
				// add them to the MNM_IO_DATA in readable format.
                    if (sLang.CompareTo("english") == 0)
                    {
                        oNewNM.OMaddData(OMNMIds.MNM_IO_DATA, device.OMgetDeviceName() + "\n");
                    }
                    else
                    {
                        oNewNM.OMaddData(OMNMIds.MNM_DEVICE_NAME, device.OMgetDeviceName());
                    }
			}
			
			// The message is appended even with no broadcast devices, so the reply is then an
			// empty record.
			oWriteMsg.OMappendMsg(oNewNM.OMwriteMsg());
		}
	}
}
