using System;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi
{
	// Hook up Watch Callback and Receive Bracket status callback for target or stop bracket order in the account.
	// Boolean target is used to specify for either Target or Stop bracket order.
	class BracketWatchCb : BaseWatchCb
	{
		private bool PRI_bTarget;
		
		public BracketWatchCb(BaseConn oConn, bool bTarget) : base(oConn)
		{
			this.PRI_bTarget = bTarget;
		}

		/// <summary>
		/// This is overridden to handle new OMNE brackets that get generated.
		/// </summary>
		protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, Object oContext)
		{
			// Each notification builds a fresh BracketInfo that holds at most one tier, taken from
			// the target tags or the stop tags according to PRI_bTarget.
			BracketInfo newBracket = new BracketInfo();
			newBracket.extract(oNM, true, this.PRI_bTarget);
					
			// Remove the bracket if all of the ticks have been released
			bool eliminateZeroBracketTiers = true;
			foreach(BracketTier bTier in newBracket.Targets)
			{
				if(bTier.Qty != 0 || bTier.QtyReleased <= 0)
				{
					eliminateZeroBracketTiers = false;
				}
			}
			foreach(BracketTier bTier in newBracket.Stops)
			{
				if(bTier.Qty != 0 || bTier.QtyReleased <= 0)
				{
					eliminateZeroBracketTiers = false;
				}
			}
			
			if(eliminateZeroBracketTiers == false)
			{
				PRO_oEngine.invokeBracketUpdateCb(newBracket);
			}
		}
		
	}
}
