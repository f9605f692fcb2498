using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace com.prideren.rapi
{
	/// <summary>
	/// Contains the BracketReplay information from the RAPI server.
	/// </summary>
	public class BracketReplayInfo
	{
		private AccountInfo PRI_oAccount;
		private List<BracketInfo> PRI_oBrackets;
		private int PRI_iRpCode;
		private Object PRI_oUserCtx;

		/// <summary> Gets or sets the account to which brackets apply. </summary>
		public AccountInfo Account
		{
			get { return PRI_oAccount; }
			set { PRI_oAccount = value; }
		}

		/// <summary> Gets the brackets. </summary>
		public Collection<BracketInfo> Brackets { get { return new Collection<BracketInfo>(PRI_oBrackets); } }

		/// <summary> Return Code </summary>
		public int RpCode
		{
			get { return PRI_iRpCode; }
			set { PRI_iRpCode = value; }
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

		/// <summary> Create a BracketReplayInfo struct object. </summary>
		public BracketReplayInfo()
		{
			PRI_oAccount = null;
			PRI_oUserCtx = null;
			PRI_iRpCode = 0;
			PRI_oBrackets = new List<BracketInfo>();
		}

		/// <summary>
		/// Dump contents to string builder.
		/// </summary>
		public void Dump(StringBuilder sb)
		{
			// Account starts out null and is not set by the constructor, so Dump needs Account to
			// be assigned first.
			sb.AppendFormat(" BracketReplayInfo : ({0} total)\n", PRI_oBrackets.Count);
			sb.AppendFormat("            Fcm ID : {0}\n", PRI_oAccount.FcmId);
			sb.AppendFormat("             IB ID : {0}\n", PRI_oAccount.IbId);
			sb.AppendFormat("        Account ID : {0}\n", PRI_oAccount.AccountId);
			sb.AppendFormat("           Context : {0}\n", PRI_oUserCtx);
			sb.AppendFormat("           Rp Code : {0}\n", PRI_iRpCode);
			// Each bracket is preceded by a blank line and a header, so the brackets can be told
			// apart in the dump.
			foreach (BracketInfo bInfo in PRI_oBrackets)
			{
				sb.AppendFormat("\n");
				sb.AppendFormat(" BracketReplayInfo next bracket : \n");
				bInfo.Dump(sb);
			}
		}
	}
}
