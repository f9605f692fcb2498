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
	/// <summary> A page for setting the remote info of an io device.
	/// </summary>
	internal class set_io_device_remote_info:OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public set_io_device_remote_info():base()
		{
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
		public override void  OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			// The count is read but not used, and no remote info is set here.
			System.Int32 cnt_rdeps = oReadNM.OMgetFieldCount(32767);
		}
	}
}
