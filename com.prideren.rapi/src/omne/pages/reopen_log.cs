using System;
using com.prideren.omne.om;
using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;
using OMLogger = com.prideren.omne.om.OMLogger;

namespace com.prideren.omne.pages
{	
	/// <summary> A page that closes and reopens the log.
	/// </summary>
	internal class reopen_log:OMPage
	{
		/// <summary> The constructor method for the page.</summary>
		/// <returns> None
		/// 
		/// </returns>
		public reopen_log():base()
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
			OMNM oNewNM = null;

            // The old log is closed before the new logger is installed, so nothing is written to
            // it in between.
            OMMisc.OMcloseLog();

            OMLogger oLog = OMMisc.OMsetLogger(new OMLogger());
            // A confirmation is returned only for "english"; any other language gets an empty
            // reply. A null sLang throws.
            if (sLang.CompareTo("english") == 0)
            {
                oNewNM = new OMNM();
                oNewNM.OMaddData(OMNMIds.MNM_IO_DATA, "The log has been reopened.\n");

                oWriteMsg.OMappendMsg(oNewNM.OMwriteMsg());
            }
		}
	}
}
