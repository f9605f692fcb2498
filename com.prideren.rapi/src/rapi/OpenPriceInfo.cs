using System;
using System.Text;
using com.prideren.omne.om;


namespace com.prideren.rapi
{
	///
	///<summary>
	/// The open price data information
	///</summary>
	/// 
	///<remarks>
	/// WARNING OF INTENDED USE:
	///<para>   This information is intended for display purposes only. 
	/// Due to the way pricing information is handled across multiple 
	/// frontends and API's, the information may not be fully accurate.
	/// Therefore this information should not be used for trading decisions.</para>
	///</remarks>
	///
	public class OpenPriceInfo
	{
		private string PRI_sExchange;
		private string PRI_sSymbol;
		private double PRI_dPrice;
		private CallbackType PRI_eCallbackType;

		private Int32 PRI_iSsboe;
		private Int32 PRI_iUsecs;
		private object PRI_oUserCtx;

		///
		///<summary>
		/// Get or set the <see cref="com.prideren.rapi.CallbackType"/>.
		///</summary>
		///
		public CallbackType CallbackType
		{
			get
			{
				return PRI_eCallbackType;
			}
			set
			{
				PRI_eCallbackType = value;
			}
		}

		///
		///<summary>
		/// Get or set the exchange.
		///</summary>
		///
		public string Exchange
		{
			get
			{
				return PRI_sExchange;
			}
			set
			{
				PRI_sExchange = value;
			}
		}

		///
		///<summary>
		/// Get or set the price.
		///</summary>
		///
		public double Price
		{
			get
			{
				return PRI_dPrice;
			}
			set
			{
				PRI_dPrice = value;
			}
		}

		///
		///<summary>
		/// Get or set the contract symbol.
		///</summary>
		///
		public string Symbol
		{
			get
			{
				return PRI_sSymbol;
			}
			set
			{
				PRI_sSymbol = value;
			}
		}

		///
		///<summary>
		/// Get or set the ssboe.
		///</summary>
		///
		public Int32 Ssboe
		{
			get
			{
				return PRI_iSsboe;
			}
			set
			{
				PRI_iSsboe = value;
			}
		}

		///
		///<summary>
		/// Get or set the usecs.
		///</summary>
		///
		public Int32 Usecs
		{
			get
			{
				return PRI_iUsecs;
			}
			set
			{
				PRI_iUsecs = value;
			}
		}

		///
		///<summary>
		/// Get or set user context.  This is the context that will be
		/// included in the callback.
		///</summary>
		///
		public object Context
		{
			get
			{
				return PRI_oUserCtx;
			}
			set
			{
				PRI_oUserCtx = value;
			}
		}

		///
		///<summary>
		/// Create an instance.
		///</summary>
		///
		public OpenPriceInfo() { }

		///
		///<summary>
		/// Write the contents of the OpenPriceInfo to the StringBuilder.
		///</summary>
		///
		///<param name="sb">The StringBuilder to dump to</param>
		///
		///<returns>None</returns>
		///
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat(" OpenPriceInfo : \n");
			sb.AppendFormat("        symbol : {0}\n", PRI_sSymbol);
			sb.AppendFormat("      exchange : {0}\n", PRI_sExchange);
			sb.AppendFormat("         price : {0}\n", PRI_dPrice);
			sb.AppendFormat(" callback type : {0}\n", PRI_eCallbackType);
			sb.AppendFormat("       context : {0}\n", PRI_oUserCtx);
			// Ssboe is printed as is and usecs is padded to six digits, so ssboe 5 with usecs 42
			// prints as "5.000042".
			sb.AppendFormat("     timestamp : {0}.{1:000000}\n", PRI_iSsboe, PRI_iUsecs);
		}

		//
		// Internal constructors.
		//

		//
		// Class to return info about the open price.
		//

		internal OpenPriceInfo(OMNM oNM, PriceRefData oPrd)
		{
			extract(oNM, oPrd);
		}

		//
		// Internal methods.
		//

		internal void extract(OMNM oNM, PriceRefData oPrd)
		{
			// Both arguments are needed, because the price below is scaled by the reference data's
			// FtoqPrice.
			if (oNM == null || oPrd == null)
			{
				throw OMErrors.OMcreate(6, this, "extract");
			}

			// A NaN multiplier would turn every price into NaN, so the extract fails here before
			// any field of this object is touched.
			if (double.IsNaN(oPrd.FtoqPrice))
			{
				throw OMErrors.OMcreate(11, this, "extract");
			}

			double oTmpPrice;

			PRI_sExchange = oNM.OMgetDataString(10101, 0);
			PRI_sSymbol = oNM.OMgetDataString(10100, 0);
			// The raw price from field 19 is scaled by FtoqPrice, so a raw 12345 with a multiplier
			// of 0.01 gives 123.45.
			Utils.extractDouble(oNM, 19, 0, out oTmpPrice);

			if (!double.IsNaN(oTmpPrice))
			{
				PRI_dPrice = oTmpPrice * oPrd.FtoqPrice;
			}
			else
			{
				// A missing price stays NaN and is never multiplied, so callers can tell "no
				// price" apart from a price of zero.
				PRI_dPrice = double.NaN;
			}

			// Ssboe and usecs fall back to 0 when the fields are absent.
			Utils.extractInt32(oNM, 50100, 0, 0, out PRI_iSsboe);
			Utils.extractInt32(oNM, 50101, 0, 0, out PRI_iUsecs);
		}

		//
		// Internal static Methods.
		//

		internal static bool isMatch(OMNM oNM)
		{
			// A message matches only when it carries at least one price field (19); any other
			// message is left to other handlers.
			int iTemp = oNM.OMgetFieldCount(19);

			if (iTemp <= 0)
			{
				return false;
			}

			return true;
		}

	}
}
