using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    public delegate void AccountChangedHandler(object sender, AccountChangedArgs args);

    public interface ITradeTicketParent
    {
        /// <summary>
        /// oldValue is optional and defaults to null; UpdateLink defaults to true.
        /// </summary>
        void SetTradeSymbol(string value, string oldValue = null, bool UpdateLink = true);      // change the symbol in the traeticket. 
        void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, bool UpdateLink = true);
        MTTradeTicketSettings GetTicketSettings(SymbolType symbolType);

        Order CurrentOrder { get; set; }
        MTTradePositions CurrentPositions { get; set; }

        TradeAccount Account { get; }

        /// <summary>
        /// QuoteSiteID and TradeSiteID can differ, so quote lookups and order routing each need
        /// their own ID.
        /// </summary>
        string QuoteSiteID { get; }     // Site ID associated with the Symbol that will be traded.
        string TradeSiteID { get; }     // Site ID associated with this Trading Panel. Might not agree with quote symbol.

        /// <summary>
        /// AccountChanging is raised before AccountChanged.
        /// </summary>
        event AccountChangedHandler AccountChanging;
        event AccountChangedHandler AccountChanged;

        bool IsCryptoSite { get;  }
        bool IsCryptoCurrency { get; }
        bool LayoutTicketPaused { get;  }
        bool paused_TurnOFFPricePeg { get; set; }
        OrderUpdateType paused_UpdateType { get; set; }
        bool ShowConditionals { get; set; }
        bool ShowHalfX2 { get; set; }
        bool ShowCancelAll { get; set; }
        bool ShowDisplaySize { get; set; }

        double QuoteLast { get; }
        PRIRONOR.Shared.IMTData QuoteSymbolData { get; }

        /// <summary>
        /// PendingCommands holds commands that must wait until the account has loaded.
        /// </summary>
        MTTradeCommandList PendingCommands { get; }        // for commands that need to be excuted once the account is loaded.

        void MissedLayoutTicket();
        void LayoutTicketAfterPause();
        void PauseSettingsCache(bool value);

        void UpdateUCHeight(int heightCHANGE);
    }

    // The base that all panel UCs must inherit from.
    public interface ITradeBaseUC
    {
        void SuspendUpdates();
        void ResumeUpdates();
        bool UpdatesSuspended { get; }
        /// <summary>
        /// OnAccountChanging returns a bool, so a panel can report back on the account change.
        /// </summary>
        bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount);
        void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount);
        void OnParentFormClosed();
    }
}
