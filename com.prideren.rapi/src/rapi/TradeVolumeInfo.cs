/*
 * Holds a total-volume update for a symbol and fills it from an OMNM message. The internal
 * constructor passes the message to extract, which reads exchange and symbol, parses the volume
 * from a string field and copies the timestamp parts. TotalVolumeFlag records whether a volume
 * string was present, so a missing value can be told apart from a reported zero. isMatch tests for
 * the same volume field that extract parses, and Dump prints everything as labelled lines.
 */
using System;
using System.Text;

using com.prideren.omne.om;

namespace com.prideren.rapi
{
	/**
	 * Object containing trade volume information
	 */
	public class TradeVolumeInfo
	{
		///////////////////////////////////////////////////////////////////////
		// property variables
		///////////////////////////////////////////////////////////////////////
		private string	PRI_sExchange;
		private string	PRI_sSymbol;
		/// <summary>
		/// Zero when the volume string was null or empty; check PRI_bTotalVolume to tell that apart
		/// from a reported zero.
		/// </summary>
		private int	PRI_iTotalVolume;
		private bool	PRI_bTotalVolume;
		/// <summary>
		/// Not touched by extract; only the CallbackType setter assigns it.
		/// </summary>
		private CallbackType	PRI_eCallbackType;
		private int	PRI_iSourceSsboe;
		private int	PRI_iSourceUsecs;
		private int	PRI_iSourceNsecs;
		private int	PRI_iJopSsboe;
		private int	PRI_iJopNsecs;
		private int	PRI_iSsboe;
		private int	PRI_iUsecs;
		/// <summary>
		/// Caller's object, never set by extract; only the Context setter assigns it.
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

		public bool TotalVolumeFlag
		{
			get { return PRI_bTotalVolume; }
			set { PRI_bTotalVolume = value; }
		}

		public int TotalVolume
		{
			get { return PRI_iTotalVolume; }
			set { PRI_iTotalVolume = value; }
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
		// Public Methods
		///////////////////////////////////////////////////////////////////////
		public TradeVolumeInfo()
		{
		}

		///////////////////////////////////////////////////////////////////////
		// hcDump
		///////////////////////////////////////////////////////////////////////
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat("  TradeVolumeInfo : \n");
			sb.AppendFormat("           symbol : {0}\n", Symbol);
			sb.AppendFormat("         exchange : {0}\n", Exchange);
			// Prints the flag beside the volume, e.g. 0 (False) for an absent volume and 1500
			// (True) for a parsed one.
			sb.AppendFormat("     total volume : {0} ({1})\n", TotalVolume, TotalVolumeFlag);
			sb.AppendFormat("    callback type : {0}\n", CallbackType);
			sb.AppendFormat("          context : {0}\n", Context);
			sb.AppendFormat(" source timestamp : {0}.{1:000000}\n", SourceSsboe, SourceUsecs);
			sb.AppendFormat(" source timestamp : {0}.{1:000000000} (nanoseconds)\n", SourceSsboe, SourceNsecs);
			sb.AppendFormat("    jop timestamp : {0}.{1:000000000} (nanoseconds)\n", JopSsboe, JopNsecs);
			sb.AppendFormat("        timestamp : {0}.{1:000000}\n", Ssboe, Usecs);
		}

		/////////////////////////////////////////////////////////////////////////////
		// constructor
		/////////////////////////////////////////////////////////////////////////////
		internal TradeVolumeInfo(OMNM oNM, PriceRefData oPrd)
		{
			extract(oNM, oPrd);
		}

		/////////////////////////////////////////////////////////////////////////////
		// extract
		/////////////////////////////////////////////////////////////////////////////
		internal void extract(OMNM oNM, PriceRefData oPrd)
		{
			// Throws before any field is assigned when the message is null.
			if (oNM == null)
			{
				throw OMErrors.OMcreate(6, this, "extract");
			}

			PRI_sExchange = oNM.OMgetDataString(10101, 0);
			PRI_sSymbol = oNM.OMgetDataString(10100, 0);

			// The volume arrives as a string: null or empty gives 0 with the flag false; "1500"
			// gives 1500 with the flag true; text TryParseInt32 rejects throws, with Exchange and
			// Symbol already overwritten by then.
			string sVolume = oNM.OMgetDataString(32, 0);
			if (sVolume == null || sVolume.Length == 0)
			{
				PRI_iTotalVolume = 0;
				PRI_bTotalVolume = false;
			}
			else
			{
				if (!Utils.TryParseInt32(sVolume, out PRI_iTotalVolume))
				{
					throw OMErrors.OMcreate(6, this, "extract");
				}
				PRI_bTotalVolume = true;
			}

			// Timestamp parts are read whatever the outcome of the volume parse.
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
		internal static bool isMatch(OMNM oNM)
		{
			// Same field id that extract parses for volume; a count above zero is a match, zero or
			// below is not.
			int iCount = oNM.OMgetFieldCount(32);
			if (iCount <= 0)
			{
				return false;
			}
			return true;
		}
	}
}
