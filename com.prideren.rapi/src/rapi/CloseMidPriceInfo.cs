using System;
using System.Text;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi
{
	/// <summary> 
	/// Information about a Close Mid Price that is returned via the CloseMidPrice event.
	/// </summary>
	public class CloseMidPriceInfo
	{
		private String PRI_sExchange;
		private String PRI_sSymbol;
		private double PRI_dClosePrice;
		private String PRI_sClosePriceDate;
		private CallbackType PRI_eCallbackType;
		private int PRI_iSsboe;
		private int PRI_iUsecs;
		private Object PRI_oUserCtx;

		/// <summary> Get/Set Callback Type. </summary>
		public CallbackType CallbackType
		{
			get { return PRI_eCallbackType; }
			set { PRI_eCallbackType = value; }
		}

		/// <summary> Get/Set Close Price Date. </summary>
		public String ClosePriceDate
		{
			get { return PRI_sClosePriceDate; }
			set { PRI_sClosePriceDate = value; }
		}

		/// <summary> Get/Set Exchange. </summary>
		public String Exchange
		{
			get { return PRI_sExchange; }
			set { PRI_sExchange = value; }
		}

		/// <summary> Get/Set Close Price. </summary>
		public double ClosePrice
		{
			get { return PRI_dClosePrice; }
			set { PRI_dClosePrice = value; }
		}

		/// <summary> Get/Set Symbol. </summary>
		public String Symbol
		{
			get { return PRI_sSymbol; }
			set { PRI_sSymbol = value; }
		}

		/// <summary> Get/Set Ssboe. </summary>
		public int Ssboe
		{
			get { return PRI_iSsboe; }
			set { PRI_iSsboe = value; }
		}

		/// <summary> Get/Set Usecs. </summary>
		public int Usecs
		{
			get { return PRI_iUsecs; }
			set { PRI_iUsecs = value; }
		}

		/// <summary>
		/// Gets or sets the context associated with the code currently being processed.
		/// </summary>
		/// <value>The current context.</value>
		public Object Context
		{
			get { return PRI_oUserCtx; }
			set { PRI_oUserCtx = value; }
		}

		/// <summary> Create a CloseMidPriceInfo instance. </summary>
		public CloseMidPriceInfo()
		{
		}

		/// <summary>
		/// Dump contents to string builder.
		/// </summary>
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat(" CloseMidPriceInfo : \n");
			sb.AppendFormat("            symbol : {0}\n", Symbol);
			sb.AppendFormat("          exchange : {0}\n", Exchange);
			sb.AppendFormat("       close price : {0}\n", ClosePrice);
			sb.AppendFormat("  close price date : {0}\n", ClosePriceDate);
			sb.AppendFormat("     callback type : {0}\n", this.CallbackType);
			sb.AppendFormat("           context : {0}\n", Context);
			sb.AppendFormat("         timestamp : {0}.{1:000000}\n", Ssboe, Usecs);
		}

		/// <summary>
		/// Fills the object straight from a server message. It throws the same errors as extract.
		/// </summary>
		internal CloseMidPriceInfo(OMNM oNM, PriceRefData oPrd)
		{
			extract(oNM, oPrd);
		}

		internal void extract(OMNM oNM, PriceRefData oPrd)
		{
			// Both the message and the price reference data are required. Without oPrd the raw
			// close price cannot be scaled.
			if (oNM == null || oPrd == null)
				throw OMErrors.OMcreate(6, this, "extract");

			// A NaN scale factor is refused up front, so a price that is present is never silently
			// turned into NaN.
			if (double.IsNaN(oPrd.FtoqPrice))
				throw OMErrors.OMcreate(11, this, "extract");

			// Get Exchange
			PRI_sExchange = oNM.OMgetDataString(10101, 0);

			// Get Symbol
			PRI_sSymbol = oNM.OMgetDataString(10100, 0);

			// Get Close Price and convert to real
			double dClosePrice;
			Utils.extractDouble(oNM, 54776, 0, out dClosePrice);

			// The raw close price is multiplied by the FtoqPrice factor. For example, a raw value
			// of 12345 with a factor of 0.01 gives 123.45. If the field is missing or unreadable,
			// the result stays NaN.
			if (!double.IsNaN(dClosePrice))
				PRI_dClosePrice = dClosePrice * oPrd.FtoqPrice;
			else
				PRI_dClosePrice = double.NaN;

			// Get Close Price Date
			PRI_sClosePriceDate = oNM.OMgetDataString(54777, 0);

			// The timestamp is seconds plus microseconds, and both default to 0 when absent. Dump
			// prints them as "seconds.usecs", with usecs padded to six digits.
			Utils.extractInt32(oNM, 50100, 0, 0, out this.PRI_iSsboe);
			Utils.extractInt32(oNM, 50101, 0, 0, out this.PRI_iUsecs);
		}

		/// <summary>
		/// A message counts as a close mid price only when it carries at least one close price
		/// field (54776).
		/// </summary>
		internal static bool isMatch(OMNM oNM)
		{
			int iIntervalFlag = oNM.OMgetFieldCount(54776);

			if (iIntervalFlag <= 0)
				return false;

			return true;
		}
	}
}
