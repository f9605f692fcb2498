using System;

using OMException = com.prideren.omne.om.OMException;
using OMMessage = com.prideren.omne.om.OMMessage;
using OMErrors = com.prideren.omne.om.OMErrors;
using OMMisc = com.prideren.omne.om.OMMisc;
using OMNM = com.prideren.omne.om.OMNM;
using OMPage = com.prideren.omne.om.OMPage;
using OMNEVerse = com.prideren.omne.om.OMNEVerse;
using OMNMIds = com.prideren.omne.om.OMNMIds;

namespace com.prideren.omne.pages
{
	/// <summary>  A <EM>page</EM> that adds a package to the list of packages contained in
	/// an encapsulate object.
	/// </summary>

	internal class add_package_to_enc:OMPage
	{

        /// <summary>  The constructor method for the <EM>page</EM> that adds a package to
        /// the list of packages contained in an encapsulate object.
        /// 
        /// </summary>
        /// <returns> None.
        /// 
        /// </returns>
        /// <exception>  None.
        /// </exception>

		public add_package_to_enc():base()
		{
			// Help text lists one required MNM_ENC_NAME value and one required MNM_PACKAGE value.
			this.OMsetHelp("MNM_ENC_NAME 1 data MNM_PACKAGE 1 data\n");
		}


        /// <summary>  This method is called by the OMNE Engine in the context of processing
        /// a request to add a package to an encapsulate.
        /// 
        /// </summary>
        /// <param name="oVerse">The Verse within which this page is executing.
        /// 
        /// </param>
        /// <param name="sCurDevice">The name of the device within the context of which
        /// this page operates.
        /// 
        /// </param>
        /// <param name="oReadNM">The message received for this request.
        /// 
        /// </param>
        /// <param name="oWriteMsg">The message response from this page.
        /// 
        /// </param>
        /// <returns> None.
        /// 
        /// </returns>
        /// <exception>  catch(OMException e).
        /// </exception>

		public override void  OMrunPage(OMNEVerse oVerse, System.String sCurDevice, OMNM oReadNM, OMMessage oWriteMsg, System.String sLang)
		{
			System.String sEncName = OMPage.getParam(oReadNM, OMNMIds.MNM_ENC_NAME); 
			System.String sPackage = OMPage.getParam(oReadNM, OMNMIds.MNM_PACKAGE);
			
			// Duplicate or null packages raise OM_PKG_EXISTS or OM_ILLEGALARG from OMaddPackage,
			// and the exception reaches the caller. The new package is searched after those
			// already present.
			oVerse.OMgetEnc(sEncName).OMaddPackage(sPackage);
		}

	}
}
