/*
 * Holds one trade update for a symbol and fills it from an OMNM message. The internal constructor
 * passes the message and a PriceRefData to extract, which reads string, integer and double fields
 * by numeric id and multiplies the price-valued ones by FtoqPrice. The bCondition flag chooses
 * between two sets of price and size field ids. It also decides whether a condition string or net
 * and percent change are read. isMatch makes the same price-field choice to test whether a message
 * carries that field, and Dump writes every property as labelled text lines.
 */
using System;
using System.Text;

using com.prideren.omne.om;

namespace com.prideren.rapi
{
	/**
	 * Object containing trade information
	 */
	public class TradeInfo
	{
		///////////////////////////////////////////////////////////////////////
		// property variables
		///////////////////////////////////////////////////////////////////////
		private string	PRI_sExchange;
		private string	PRI_sSymbol;
		/// <summary>
		/// Already multiplied by FtoqPrice when filled by extract, or NaN when the raw price read
		/// was NaN.
		/// </summary>
		private double	PRI_dPrice;
		private int	PRI_iSize;
		/// <summary>
		/// NaN whenever extract ran with bCondition true, since that branch reads a condition
		/// string instead of net and percent change.
		/// </summary>
		private double	PRI_dNetChange;
		private double	PRI_dPercentChange;
		private string	PRI_sAggressorSide;
		/// <summary>
		/// Set to String.Empty when extract ran with bCondition false, so it is not null after
		/// extract.
		/// </summary>
		private string	PRI_sCondition;
		private string	PRI_sAggressorExchOrdId;
		private string	PRI_sExchOrdId;
		private int	PRI_iVolumeBought;
		private int	PRI_iVolumeSold;
		private double	PRI_dVwap;
		private double	PRI_dVwapLong;
		/// <summary>
		/// Not touched by extract; only the CallbackType setter assigns it.
		/// </summary>
		private CallbackType	PRI_eCallbackType;
		/// <summary>
		/// Whole-second part shared by two source timestamps: Dump prints SourceUsecs and
		/// SourceNsecs each as a fraction of this value.
		/// </summary>
		private int	PRI_iSourceSsboe;
		private int	PRI_iSourceUsecs;
		private int	PRI_iSourceNsecs;
		/// <summary>
		/// Whole-second part of the jop timestamp, paired with PRI_iJopNsecs as a nine-digit
		/// fraction in Dump.
		/// </summary>
		private int	PRI_iJopSsboe;
		private int	PRI_iJopNsecs;
		/// <summary>
		/// Whole-second part of the plain timestamp, paired with PRI_iUsecs as a six-digit fraction
		/// in Dump.
		/// </summary>
		private int	PRI_iSsboe;
		private int	PRI_iUsecs;
		/// <summary>
		/// Caller's object, never set by extract; only the Context setter assigns it and Dump
		/// prints it.
		/// </summary>
		private object	PRI_oUserCtx;

		///////////////////////////////////////////////////////////////////////
		// Properties
		///////////////////////////////////////////////////////////////////////
		public CallbackType CallbackType
		{
			get { return PRI_eCallbackType; }
			set { PRI_eCallbackType = value; }
		}

		public string Exchange
		{
			get { return PRI_sExchange; }
			set { PRI_sExchange = value; }
		}

		public string Symbol
		{
			get { return PRI_sSymbol; }
			set { PRI_sSymbol = value; }
		}

		public double Price
		{
			get { return PRI_dPrice; }
			set { PRI_dPrice = value; }
		}

		public int Size
		{
			get { return PRI_iSize; }
			set { PRI_iSize = value; }
		}

		public double NetChange
		{
			get { return PRI_dNetChange; }
			set { PRI_dNetChange = value; }
		}

		public double PercentChange
		{
			get { return PRI_dPercentChange; }
			set { PRI_dPercentChange = value; }
		}

		public double Vwap
		{
			get { return PRI_dVwap; }
			set { PRI_dVwap = value; }
		}

		public double VwapLong
		{
			get { return PRI_dVwapLong; }
			set { PRI_dVwapLong = value; }
		}

		public string AggressorSide
		{
			get { return PRI_sAggressorSide; }
			set { PRI_sAggressorSide = value; }
		}

		public int VolumeBought
		{
			get { return PRI_iVolumeBought; }
			set { PRI_iVolumeBought = value; }
		}

		public int VolumeSold
		{
			get { return PRI_iVolumeSold; }
			set { PRI_iVolumeSold = value; }
		}

		public string AggressorExchOrdId
		{
			get { return PRI_sAggressorExchOrdId; }
			set { PRI_sAggressorExchOrdId = value; }
		}

		public string ExchOrdId
		{
			get { return PRI_sExchOrdId; }
			set { PRI_sExchOrdId = value; }
		}

		public string Condition
		{
			get { return PRI_sCondition; }
			set { PRI_sCondition = value; }
		}

		public int SourceSsboe
		{
			get { return PRI_iSourceSsboe; }
			set { PRI_iSourceSsboe = value; }
		}

		public int SourceUsecs
		{
			get { return PRI_iSourceUsecs; }
			set { PRI_iSourceUsecs = value; }
		}

		public int SourceNsecs
		{
			get { return PRI_iSourceNsecs; }
			set { PRI_iSourceNsecs = value; }
		}

		public int JopSsboe
		{
			get { return PRI_iJopSsboe; }
			set { PRI_iJopSsboe = value; }
		}

		public int JopNsecs
		{
			get { return PRI_iJopNsecs; }
			set { PRI_iJopNsecs = value; }
		}

		public int Ssboe
		{
			get { return PRI_iSsboe; }
			set { PRI_iSsboe = value; }
		}

		public int Usecs
		{
			get { return PRI_iUsecs; }
			set { PRI_iUsecs = value; }
		}

		public object Context
		{
			get { return PRI_oUserCtx; }
			set { PRI_oUserCtx = value; }
		}

		///////////////////////////////////////////////////////////////////////
		// constructor
		///////////////////////////////////////////////////////////////////////
		public TradeInfo()
		{
		}

		///////////////////////////////////////////////////////////////////////
		// hcDump
		///////////////////////////////////////////////////////////////////////
		public void Dump(StringBuilder sb)
		{
			// Appends to the caller's builder without clearing it, so several objects can be
			// dumped into one buffer; null strings print as empty text.
			sb.AppendFormat("             TradeInfo : \n");
			sb.AppendFormat("                symbol : {0}\n", Symbol);
			sb.AppendFormat("              exchange : {0}\n", Exchange);
			sb.AppendFormat("                 price : {0}\n", Price);
			sb.AppendFormat("                  size : {0}\n", Size);
			sb.AppendFormat("           exch ord id : {0}\n", ExchOrdId);
			sb.AppendFormat(" aggressor exch ord id : {0}\n", AggressorExchOrdId);
			sb.AppendFormat("           net change  : {0}\n", NetChange);
			sb.AppendFormat("        percent change : {0}\n", PercentChange);
			sb.AppendFormat("        aggressor side : {0}\n", AggressorSide);
			sb.AppendFormat("         volume bought : {0}\n", VolumeBought);
			sb.AppendFormat("           volume sold : {0}\n", VolumeSold);
			sb.AppendFormat("                  vwap : {0}\n", Vwap);
			sb.AppendFormat("             long vwap : {0}\n", VwapLong);
			sb.AppendFormat("             condition : {0}\n", Condition);
			sb.AppendFormat("         callback type : {0}\n", CallbackType);
			sb.AppendFormat("               context : {0}\n", Context);
			// {1:000000} zero-pads the fraction to six digits, so SourceSsboe 1700 with
			// SourceUsecs 42 prints 1700.000042; the nanosecond lines pad to nine digits instead.
			sb.AppendFormat("      source timestamp : {0}.{1:000000}\n", SourceSsboe, SourceUsecs);
			sb.AppendFormat("      source timestamp : {0}.{1:000000000} (nanoseconds)\n", SourceSsboe, SourceNsecs);
			sb.AppendFormat("         jop timestamp : {0}.{1:000000000} (nanoseconds)\n", JopSsboe, JopNsecs);
			sb.AppendFormat("             timestamp : {0}.{1:000000}\n", Ssboe, Usecs);
		}

		/////////////////////////////////////////////////////////////////////////////
		// constructor
		/////////////////////////////////////////////////////////////////////////////
		internal TradeInfo(OMNM oNM, PriceRefData oPrd, bool bCondition)
		{
			// All filling goes through extract, so the same null and NaN checks and exceptions
			// apply here.
			extract(oNM, oPrd, bCondition);
		}

		/////////////////////////////////////////////////////////////////////////////
		// extract
		/////////////////////////////////////////////////////////////////////////////
		internal void extract(OMNM oNM, PriceRefData oPrd, bool bCondition)
		{
			// Scratch holder for each raw double before scaling; reused for price, net change and
			// both vwap values.
			double dErrVal;

			// Both checks run before any field is assigned, so a throw leaves the object's earlier
			// values in place.
			if (oNM == null || oPrd == null)
			{
				throw OMErrors.OMcreate(6, this, "extract");
			}
			// A NaN FtoqPrice would make every scaled value NaN; this check rejects it before any
			// field is read.
			if (Double.IsNaN(oPrd.FtoqPrice))
			{
				throw OMErrors.OMcreate(11, this, "extract");
			}

			// Default ids for the price and size fields; with bCondition true both switch to the
			// alternate pair, and isMatch must choose the price id the same way.
			int	iPriceFldId = 6;
			int	iSizeFldId = 178;

			if (bCondition == true)
			{
				iPriceFldId = 54031;
				iSizeFldId = 54032;
			}

			PRI_sExchange = oNM.OMgetDataString(10101, 0);
			PRI_sSymbol = oNM.OMgetDataString(10100, 0);
			// The raw value is multiplied by FtoqPrice, e.g. raw 12345 with FtoqPrice 0.25 gives
			// 3086.25; a NaN raw value is stored as NaN.
			Utils.extractDouble(oNM, iPriceFldId, 0, out dErrVal);
			if (!Double.IsNaN(dErrVal))
			{
				PRI_dPrice = (dErrVal * oPrd.FtoqPrice);
			}
			else
			{
				PRI_dPrice = Double.NaN;
			}
			Utils.extractInt32(oNM, iSizeFldId, 0, 0, out PRI_iSize);
			PRI_sExchOrdId = oNM.OMgetDataString(49238, 0);
			PRI_sAggressorExchOrdId = oNM.OMgetDataString(54641, 0);
			PRI_sAggressorSide = oNM.OMgetDataString(12003, 0);
			Utils.extractInt32(oNM, 54715, 0, 0, out PRI_iVolumeBought);
			Utils.extractInt32(oNM, 54716, 0, 0, out PRI_iVolumeSold);
			// Condition updates read a condition string and leave both change values NaN; other
			// updates get an empty condition and read both changes.
			if (bCondition == true)
			{
				PRI_sCondition = oNM.OMgetDataString(54377, 0);
				PRI_dNetChange = Double.NaN;
				PRI_dPercentChange = Double.NaN;
			}
			else
			{
				PRI_sCondition = String.Empty;
				Utils.extractDouble(oNM, 11, 0, out dErrVal);
				if (!Double.IsNaN(dErrVal))
				{
					PRI_dNetChange = (dErrVal * oPrd.FtoqPrice);
				}
				else
				{
					PRI_dNetChange = Double.NaN;
				}
				// Percent change is stored as read, without the FtoqPrice scaling applied to net
				// change.
				Utils.extractDouble(oNM, 56, 0, out PRI_dPercentChange);
			}

			// Both vwap values are scaled exactly like price, with NaN kept as NaN.
			Utils.extractDouble(oNM, 1379, 0, out dErrVal);
			if (!Double.IsNaN(dErrVal))
			{
				PRI_dVwap = (dErrVal * oPrd.FtoqPrice);
			}
			else
			{
				PRI_dVwap = Double.NaN;
			}

			Utils.extractDouble(oNM, 53629, 0, out dErrVal);
			if (!Double.IsNaN(dErrVal))
			{
				PRI_dVwapLong = (dErrVal * oPrd.FtoqPrice);
			}
			else
			{
				PRI_dVwapLong = Double.NaN;
			}
			// Timestamp parts are read last and do not depend on bCondition.
			Utils.extractInt32(oNM, 50400, 0, 0, out PRI_iSourceSsboe);
			Utils.extractInt32(oNM, 50401, 0, 0, out PRI_iSourceUsecs);
			Utils.extractInt32(oNM, 50404, 0, 0, out PRI_iSourceNsecs);
			Utils.extractInt32(oNM, 50600, 0, 0, out PRI_iJopSsboe);
			Utils.extractInt32(oNM, 50604, 0, 0, out PRI_iJopNsecs);
			Utils.extractInt32(oNM, 50100, 0, 0, out PRI_iSsboe);
			Utils.extractInt32(oNM, 50101, 0, 0, out PRI_iUsecs);
		}

		/////////////////////////////////////////////////////////////////////////////
		// isMatch
		/////////////////////////////////////////////////////////////////////////////
		internal static bool isMatch(OMNM oNM, bool bCondition)
		{
			// Must mirror the price field id chosen in extract, so a message matches only when the
			// field extract reads for price is present.
			int	iPriceFldId = 6;

			if (bCondition == true)
			{
				iPriceFldId = 54031;
			}

			// Any count above zero is a match; zero or a negative count returns false.
			int iCount = oNM.OMgetFieldCount(iPriceFldId);
			if (iCount <= 0)
			{
				return false;
			}
			return true;
		}
	}
}
