using System.Text;

namespace com.prideren.rapi
{
	/// <summary>
	/// This struct contains information required to modify brackets.
	/// </summary>
	public class BracketTierModifyInfo
	{
		private AccountInfo PRI_oAccount;
		private string PRI_sOrderNum;
		private bool PRI_bTarget;
		/// <summary>
		/// The old offset names the tier to change and the new offset is the value it moves to,
		/// both counted in ticks.
		/// </summary>
		private int PRI_iOldTickOffset;
		private int PRI_iNewTickOffset;
		private object PRI_oUserCtx;
    private int PRI_iRpCode;

		/// <summary> Gets or sets the info related to the account. </summary>
		public AccountInfo Account
		{
			get { return PRI_oAccount; }
			set { PRI_oAccount = value; }
		}

		/// <summary> Gets or sets the exchange's assigned order number. </summary>
		public string OrderNum
		{
			get { return PRI_sOrderNum; }
			set { PRI_sOrderNum = value; }
		}

		/// <summary> Gets or sets the target flag. </summary>
		public bool Target
		{
			get { return PRI_bTarget; }
			set { PRI_bTarget = value; }
		}

		/// <summary> Gets or sets the old tick offset. </summary>
		public int OldTickOffset
		{
			get { return PRI_iOldTickOffset; }
			set { PRI_iOldTickOffset = value; }
		}

		/// <summary> Gets or sets the new tick offset. </summary>
		public int NewTickOffset
		{
			get { return PRI_iNewTickOffset; }
			set { PRI_iNewTickOffset = value; }
		}

		/// <summary>
		/// Gets or sets the context associated with the code currently being processed.
		/// </summary>
		/// <value>The current context.</value>
		public object Context
		{
			get { return PRI_oUserCtx; }
			set { PRI_oUserCtx = value; }
		}
    
		/// <summary> 
		/// Gets or sets the returned code indicating the status of the result set.
		/// </summary> 
		public int RpCode
		{
			// The server's status code for the modify request.
			get { return PRI_iRpCode; }
			set { PRI_iRpCode = value; }
		}

		/// <summary> Create a BracketTierModifyInfo object. </summary>
		public BracketTierModifyInfo()
		{
			// OrderNum starts empty, not null. Account is left null, so Dump needs Account to be
			// set before it is called.
			PRI_sOrderNum = "";
			PRI_bTarget = false;
		}

		/// <summary>
		/// Dumps the contents to the specified sb.
		/// </summary>
		/// <param name="sb">The sb.</param>
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat(" BracketTierModifyInfo : \n");
			sb.AppendFormat("                Fcm ID : {0}\n", Account.FcmId);
			sb.AppendFormat("                 IB ID : {0}\n", Account.IbId);
			sb.AppendFormat("            Account ID : {0}\n", Account.AccountId);
			sb.AppendFormat("          Order Number : {0}\n", OrderNum);
			sb.AppendFormat("               Rp Code : {0}\n", RpCode);
			
			// The Target flag only chooses the labels. Both offsets are printed the same way for a
			// target or a stop.
			if(Target)
			{
				sb.AppendFormat("           Target Tier : {0} (old tick offset)\n", OldTickOffset);
				sb.AppendFormat("           Target Tier : {0} (new tick offset)\n", NewTickOffset);
			}
			else
			{
				sb.AppendFormat("             Stop Tier : {0} (old tick offset)\n", OldTickOffset);
				sb.AppendFormat("             Stop Tier : {0} (new tick offset)\n", NewTickOffset);
			}
			sb.AppendFormat("               Context : {0}\n", PRI_oUserCtx);
		}
	}
}
