using System;

using com.prideren.omne.om;


namespace com.prideren.omne.pages
{	
	/// <summary> A page that stops tracing to the trace file.
	/// </summary>
	internal class unset_trace_file : OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public unset_trace_file():base()
		{
		}
		
		
		/// <summary> This method is called by the OMNE Engine in the context of processing a request for the 
		/// input parameters.
		/// 
		/// </summary>
		/// <param name="oVerse">The Verse within which this page is executing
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
		public override void  OMrunPage(OMNEVerse oVerse, System.String sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			// Tracing stops for the whole process, not just this device, and no reply data is
			// added.
			OMMisc.OMunsetTraceFile();
		}
	}
}
