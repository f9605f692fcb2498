/*
 * Holds the result of an option list request: exchanges, product codes, expirations and reference
 * data records in four lists that other code in the assembly fills directly, plus a request code
 * and a user context. Public properties expose read-only views over those lists, Dump writes a
 * text report of them, and clearHandles empties everything so an instance can be reused. The lists
 * are created in the constructor, and the properties and Dump depend on them being non-null.
 */
using System.Collections.Generic;
using System.Text;


namespace com.prideren.rapi
{
	///
	///<summary>
	/// A container class for Option List.  
	///</summary>
	/// 
	public class OptionListInfo
	{
        /// <summary>
        /// These lists are internal so the code that builds the result can add to them directly;
        /// clearHandles empties them in place rather than replacing them.
        /// </summary>
        internal List<string> PRO_oExchangeList;
        internal List<string> PRO_oProductList;
        internal List<string> PRO_oExpirationCCYYMMList;
        internal List<RefDataInfo> PRO_oRefDataList;
        
        private int PRI_iRpCode;
		private object PRI_oUserCtx;

		///
		///<summary>
		/// The exchanges
		///</summary>
		/// 
		public System.Collections.ObjectModel.ReadOnlyCollection<string> Exchanges
		{
			get
			{
				// AsReadOnly wraps the live list instead of copying it, so a view handed out
				// earlier still shows later additions and goes empty after clearHandles.
				return PRO_oExchangeList.AsReadOnly();
			}
		}

		///
		///<summary>
		/// Expirations
		///</summary>
		/// 
		public System.Collections.ObjectModel.ReadOnlyCollection<string> Expirations
		{
			get
			{
				return PRO_oExpirationCCYYMMList.AsReadOnly();
			}
		}

		///
		///<summary>
		/// RefDataInfo
		///</summary>
		/// 
		public System.Collections.ObjectModel.ReadOnlyCollection<RefDataInfo> Instruments
		{
			get
			{
				return PRO_oRefDataList.AsReadOnly();
			}
		}

		
		///
		///<summary>
		/// Product codes
		///</summary>
		/// 
		public System.Collections.ObjectModel.ReadOnlyCollection<string> Products
		{
			get
			{
				return PRO_oProductList.AsReadOnly();
			}
		}

		///
		///<summary>
		/// R/P Code
		///</summary>
		/// 
		public int RpCode
		{
			get
			{
				return PRI_iRpCode;
			}
			set
			{
				PRI_iRpCode = value;
			}
		}

		///
		///<summary>
		/// User Context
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

		/// <summary>
		/// All four lists must exist before any property or Dump is used, because neither checks
		/// for null.
		/// </summary>
		public OptionListInfo()
		{
            PRO_oExchangeList = new List<string>();
            PRO_oProductList = new List<string>();
            PRO_oExpirationCCYYMMList = new List<string>();
            PRO_oRefDataList = new List<RefDataInfo>();
		}

		///
		///<summary>
		/// Dump the current object to a StringBuilder.
		///</summary>
		///
		///<param name="sb">The StringBuilder to dump to</param>
		///
		///<returns>None</returns>
		///
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat(" OptionListInfo : \n");
			sb.AppendFormat("        Context : {0}\n", PRI_oUserCtx);
			sb.AppendFormat("        Rp Code : {0}\n", PRI_iRpCode);
            
            if (PRO_oExchangeList.Count > 0)
            {
                // The full exchange list is printed when there are no products or more than one
                // exchange; otherwise the single exchange goes on one line. For example, one
                // exchange with two products prints only that exchange.
                if (PRO_oProductList.Count == 0 || PRO_oExchangeList.Count > 1)
                {
                    sb.AppendFormat("   Exchanges : ({0})\n", this.PRO_oExchangeList.Count);
                    foreach (string strExchange in this.PRO_oExchangeList)
                    {
                        sb.AppendFormat("             : {0}\n", strExchange);
                    }                    
                }
                else
                {
                    sb.AppendFormat("   Exchange : ({0})\n", this.PRO_oExchangeList[0]);
                }                
            }

            if (PRO_oProductList.Count > 0)
            {
                // Same rule one level down: products are listed in full unless there is exactly
                // one product and at least one expiration.
                if (PRO_oExpirationCCYYMMList.Count == 0 || PRO_oProductList.Count > 1)
                {
                    sb.AppendFormat("   Product Codes : ({0})\n", this.PRO_oProductList.Count);
                    foreach (string strProductCode in this.PRO_oProductList)
                    {
                        sb.AppendFormat("             : {0}\n", strProductCode);
                    }
                }
                else
                {
                    sb.AppendFormat("   Product Code : ({0})\n", this.PRO_oProductList[0]);
                }                
            }

            if (PRO_oExpirationCCYYMMList.Count > 0)
            {
                // Expirations are weighed against the reference data list in the same way.
                if (PRO_oRefDataList.Count == 0 || PRO_oExpirationCCYYMMList.Count > 1)
                {
                    sb.AppendFormat("   Expirations : ({0})\n", this.PRO_oExpirationCCYYMMList.Count);
                    foreach (string strExpiration in this.PRO_oExpirationCCYYMMList)
                    {
                        sb.AppendFormat("             : {0}\n", strExpiration);
                    }
                }
                else
                {
                    sb.AppendFormat("   Expiration : ({0})\n", this.PRO_oExpirationCCYYMMList[0]);
                }                
            }

            if (PRO_oRefDataList.Count > 0)
            {
                // Each RefDataInfo appends its own block through its Dump, after this count line.
                sb.AppendFormat("   RefDataInfo : ({0})\n", this.PRO_oRefDataList.Count);
                foreach (RefDataInfo oRefDataInfo in this.PRO_oRefDataList)
                {
                    oRefDataInfo.Dump(sb);
                }
            }
		}


		#region Internal Methods


		//
		// clearHandles()
		//
		internal void clearHandles()
		{
            PRO_oExchangeList.Clear();
            PRO_oProductList.Clear();
            PRO_oExpirationCCYYMMList.Clear();
            PRO_oRefDataList.Clear();

            // Resetting the code and context as well means a reused instance carries nothing from
            // the previous request.
            PRI_iRpCode = 0;
            PRI_oUserCtx = null;
		}

		#endregion
	}
}
