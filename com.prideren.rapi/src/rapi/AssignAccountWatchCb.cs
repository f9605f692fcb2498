/*
 * Handles account-assignment watch notifications. Each notification first updates the engine's
 * shared account dictionary, then goes through filters based on the connection's user type and
 * identity, and is passed to the engine's account-update callback only if it passes them.
 * updateAccountList runs before any filtering in protectedNotify, so the dictionary can change
 * even when no callback fires. Writes to INT_oAccounts lock on the dictionary itself.
 */
using System;
using com.prideren.omne.om;
using com.prideren.omne.ose;
namespace com.prideren.rapi
{	
	internal class AssignAccountWatchCb : BaseWatchCb
	{
		
		
		
		
		public AssignAccountWatchCb(BaseConn oConn):base(oConn)
		{}
		
		
		/// <summary>
		/// Returns silently when the user type, action, FcmId or IbId is empty, or when the user
		/// type is not FCM, IB or trader.
		/// </summary>
		protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
		{
			
			// update account list
			updateAccountList(oNM);
			
			AccountInfo oTmpAcctInfo = new AccountInfo();
			
			string sUserType = PRO_oConn.UserType;
			if (string.IsNullOrEmpty(sUserType)){
				return;
			}
			
			string sAction = oNM.OMgetDataString(54288 /* Action */, 0);
			if (string.IsNullOrEmpty(sAction)){
				return;
			}
			
			string sFcmId = oNM.OMgetDataString(54013 /* FcmId */, 0);
			if (string.IsNullOrEmpty(sFcmId)){
				return;
			}
			
			string sIbId = oNM.OMgetDataString(54014 /* IbId */, 0);
			if (string.IsNullOrEmpty(sIbId)){
				return;
			}

			// FCM users get only notices whose FcmId matches their own; IB users must match both
			// FcmId and IbId.
			if (sUserType == (Constants.USER_TYPE_FCM)) {
				string sMyFcmId = PRO_oConn.FcmId;
				if (string.IsNullOrEmpty(sMyFcmId)){
					return;
				}
				if (sMyFcmId != sFcmId) {
					return;
				}
			} else if (sUserType == (Constants.USER_TYPE_IB)) {
				string sMyFcmId = PRO_oConn.FcmId;
				if (string.IsNullOrEmpty(sMyFcmId)){
					return;
				}
				if (sMyFcmId != sFcmId) {
					return;
				}
				string sMyIbId = PRO_oConn.IbId;
				if (string.IsNullOrEmpty(sMyIbId)){
					return;
				}
				if (sMyIbId != sIbId) {
					return;
				}
			} else if (sUserType == (Constants.USER_TYPE_TRADER)) {
				// For traders only assign and remove actions are compared against the User field;
				// any other action reaches the callback with no identity check.
				if (sAction == (Constants.ASSIGN_ACCOUNT_TO_USER) 
				    || sAction == (Constants.REMOVE_ACCOUNT_FROM_USER)) {
						
						string sMyUser = PRO_oConn.User;
						string sUser = oNM.OMgetDataString(31003 /* User */, 0);
						if (string.IsNullOrEmpty(sUser)){
							return;
						}
						if (sMyUser != sUser) {
							return;
						}
				}
			} else {
				return;
			}
			
			AccountUpdateInfo oAcctUpdInfo = new AccountUpdateInfo();
			RmsInfo oTmpRmsInfo = new RmsInfo();
			AutoLiquidateInfo oTmpAutoLiqInfo = new AutoLiquidateInfo();
			// RMS and auto-liquidation details are read from the same message and attached to the
			// extracted account before the callback runs.
			oAcctUpdInfo.extract(oNM);
			oTmpRmsInfo.extract(oNM);
			oAcctUpdInfo.Account.RmsInfo = oTmpRmsInfo;

			oTmpAutoLiqInfo.extract(oNM);
			oAcctUpdInfo.Account.AutoLiquidateInfo = oTmpAutoLiqInfo;
			
			PRO_oEngine.invokeAccountUpdateCb(oAcctUpdInfo);

		}
		
		
		/// <summary>
		/// Adds only for assign to a trader whose engine user matches the User field, or for
		/// ADD_ACCOUNT under FCM or IB users. Removes only for remove from a matching trader. Every
		/// other combination leaves the dictionary untouched.
		/// </summary>
		private void  updateAccountList(OMNM oNM)
		{
			AccountInfo oTmpAcctInfo = new AccountInfo();
			
			bool bAddAccount = false;
			bool bRemoveAccount = false;
			
			string sUserType = PRO_oConn.UserType;
			if (string.IsNullOrEmpty(sUserType)){
				return;
			}
			
			string sAction = oNM.OMgetDataString(54288 /* Action */, 0);
			if (string.IsNullOrEmpty(sAction)){
				return;
			}

			string sMyUser;
			
			if (sAction == (Constants.ASSIGN_ACCOUNT_TO_USER)) {
				if (sUserType == (Constants.USER_TYPE_TRADER)) {
					
					sMyUser = PRO_oEngine.User;
					string sUser = oNM.OMgetDataString(31003 /* User */, 0);
					if (sMyUser != sUser) {
						return;
					}
					bAddAccount = true;
				}
			} else if (sAction == (Constants.REMOVE_ACCOUNT_FROM_USER)) {
				if (sUserType == (Constants.USER_TYPE_TRADER)) {
					
					sMyUser = PRO_oEngine.User;
					string sUser = oNM.OMgetDataString(31003 /* User */, 0);
					if (sMyUser != sUser) {
						return;
					}
					bRemoveAccount = true;
				}
			} else if (sAction == (Constants.ADD_ACCOUNT)) {
				if (sUserType == (Constants.USER_TYPE_FCM)) {
					bAddAccount = true;
				} else if (sUserType == (Constants.USER_TYPE_IB)) {
					bAddAccount = true;
				}
			}
			
			if (bAddAccount || bRemoveAccount) {
				
				oTmpAcctInfo.extract(oNM);
				
				if (bAddAccount) {
					
					lock(PRO_oEngine.INT_oAccounts)
					{
						// Keyed by getHash(); an account already present is kept and the new copy
						// is dropped, so a repeated notice does not throw.
						if (!PRO_oEngine.INT_oAccounts.ContainsKey(oTmpAcctInfo.getHash())) {
							PRO_oEngine.INT_oAccounts.Add(oTmpAcctInfo.getHash(), oTmpAcctInfo);
						}
					}
					
				} else if (bRemoveAccount) {
					
					lock(PRO_oEngine.INT_oAccounts)
					{
						if (PRO_oEngine.INT_oAccounts.ContainsKey(oTmpAcctInfo.getHash())) {
							PRO_oEngine.INT_oAccounts.Remove(oTmpAcctInfo.getHash());
						}
					}
					
					// Each unsubscribe is tried on its own and any OMException is ignored, so one
					// failure does not skip the rest; PnL is skipped when there is no PnL
					// connection.
					try {
						PRO_oEngine.TsConn.unsubscribeBracket(oTmpAcctInfo);
					}
					catch (OMException ex2) {}
					
					try {
						PRO_oEngine.TsConn.unsubscribeOrder(oTmpAcctInfo);
					}
					catch (OMException ex2) {}
					
					PnlConn oPnlConn = PRO_oEngine.PnlConn;
					if (oPnlConn != null) {
						try {
							oPnlConn.unsubscribePnl(oTmpAcctInfo);
						}
						catch (OMException ex2) {}
					}
				}
				
				// Runs after any add or remove, outside the lock.
				PRO_oEngine.syncFcmIbToAccounts();
			}
		}
	}
}
