/*
 * Describes a trade replay request for one symbol and exchange over a range from StartSsboe to
 * EndSsboe, together with the caller's context and an RpCode. The internal constructor copies
 * these from a RothTradeRqCtx and the given code, and Dump prints them as labelled lines.
 */
using System;
using System.Text;

namespace com.prideren.rapi
{
	/**
	 * Object containing trade replay information
	 */
	public class TradeReplayInfo
	{
		///////////////////////////////////////////////////////////////////////
		// property variables
		///////////////////////////////////////////////////////////////////////
		private string	PRI_sExchange;
		private string	PRI_sSymbol;
		private int	PRI_iStartSsboe;
		private int	PRI_iEndSsboe;
		private object	PRI_oUserCtx;
		private int	PRI_iRpCode;

		///////////////////////////////////////////////////////////////////////
		// Properties
		///////////////////////////////////////////////////////////////////////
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

		public int StartSsboe
		{
			get { return PRI_iStartSsboe; }
			set { PRI_iStartSsboe = value; }
		}

		public int EndSsboe
		{
			get { return PRI_iEndSsboe; }
			set { PRI_iEndSsboe = value; }
		}

		public int RpCode
		{
			get { return PRI_iRpCode; }
			set { PRI_iRpCode = value; }
		}

		public object Context
		{
			get { return PRI_oUserCtx; }
			set { PRI_oUserCtx = value; }
		}

		///////////////////////////////////////////////////////////////////////
		// Public Methods
		///////////////////////////////////////////////////////////////////////
		public TradeReplayInfo()
		{
		}

		/// <summary>
		/// Copies the request's symbol, exchange, range and context as they stand; iRpCode comes
		/// from the caller, not from oCtx.
		/// </summary>
		internal TradeReplayInfo(RothTradeRqCtx oCtx, int iRpCode)
		{
			PRI_sSymbol = oCtx.PRO_sSym;
			PRI_sExchange = oCtx.PRO_sExch;
			PRI_iStartSsboe = oCtx.PRO_iStartSsboe;
			PRI_iEndSsboe = oCtx.PRO_iEndSsboe;
			PRI_oUserCtx = oCtx.PRO_oContext;
			PRI_iRpCode = iRpCode;
		}

		///////////////////////////////////////////////////////////////////////
		// hcDump
		///////////////////////////////////////////////////////////////////////
		public void Dump(StringBuilder sb)
		{
			// Reads the backing fields rather than the properties, which give the same values;
			// appends to the builder without clearing it.
			sb.AppendFormat(" TradeReplayInfo : \n");
			sb.AppendFormat("          symbol : {0}\n", PRI_sSymbol);
			sb.AppendFormat("        exchange : {0}\n", PRI_sExchange);
			sb.AppendFormat("     start ssboe : {0}\n", PRI_iStartSsboe);
			sb.AppendFormat("       end ssboe : {0}\n", PRI_iEndSsboe);
			sb.AppendFormat("         context : {0}\n", PRI_oUserCtx);
			sb.AppendFormat("         rp code : {0}\n", PRI_iRpCode);
		}
	}
}
