/*
 * Holds layout settings that add account selection and closed/pending position flags to the quote
 * grid layout, plus a quote grid control whose total calculation can be swapped out by assigning a
 * delegate.
 */
using PRIRONOR.Config;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PRIRONOR.Trading
{
    [Serializable]
    public class MTLayoutTradeAdminBase:MTLayoutQuoteGrid
    {
        public List<string> SelectedAccounts = null;
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowClosedPositions = false;
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowPendingPositions = false;
        public MTLayoutTradeAdminBase() { }
        /// <summary>
        /// Fills this instance from an existing layout through CopyTo.
        /// </summary>
        public MTLayoutTradeAdminBase(MTLayoutBase baseParams) { baseParams.CopyTo(this); }
    }
    public class AdminBaseQuoteGridUC : BaseQuoteGridUC
    {
        internal override void TotalCalc(object dummy = null)
        {
            // An assigned AdminTotalCalc fully replaces the base calculation, and the dummy
            // argument is then ignored.
            if (AdminTotalCalc != null) AdminTotalCalc();
            else base.TotalCalc(dummy);
        }

        public Action AdminTotalCalc = null;
    }
}
