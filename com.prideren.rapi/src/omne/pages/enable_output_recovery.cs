using System;
using com.prideren.omne.om;


namespace com.prideren.omne.pages
{	
	/// <summary> A page that enables output recovery for the named device.
	/// </summary>
	internal class enable_output_recovery : OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public enable_output_recovery():base()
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
		public override void  OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			// The name is passed as given, with no check that the device exists or is alive.
			oVerse.OMenableOutputRecovery(OMPage.getParam(oReadNM, OMNMIds.MNM_DEVICE_NAME));		
		}
	}
}
