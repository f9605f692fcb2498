using System;
using PRIRONOR.Config;

namespace PRIRONOR.Trading
{
    /// <summary>The saved layout of a window that trades: it keeps the trading account it uses.</summary>
    [Serializable]
    public class MTLayoutTradeBase : MTLayoutBase
    {
        /// <summary>The key of the trading account the window trades through.</summary>
        public string AccountKey = null;

        /// <summary>The window follows the account chosen in the other linked trading windows.</summary>
        public bool KeepAccountLinked = false;

        public MTLayoutTradeBase()
        {
        }

        public MTLayoutTradeBase(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }
    }
}
