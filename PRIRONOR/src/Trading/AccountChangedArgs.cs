using System;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    /// <summary>The account a trade window had and the one it changes to (either may be null).</summary>
    public class AccountChangedArgs : EventArgs
    {
        public AccountChangedArgs(TradeAccount oldAccount, TradeAccount newAccount)
        {
            OldAccount = oldAccount;
            NewAccount = newAccount;
        }

        public TradeAccount OldAccount { get; private set; }
        public TradeAccount NewAccount { get; private set; }
    }
}
