/*
 * Tracks per-account P/L and exposure totals and keeps a level-1 quote subscription for the
 * symbols the account holds. Init fetches the account's positions from MTTradeManager, hooks their
 * change event and subscribes their symbols on the quote streamer tied to the account's trade
 * streamer. Each position change replaces the subscribed symbol list and triggers position
 * recalculation. Closing the owning form disposes the record, which detaches the handler and drops
 * the subscription.
 */
using System;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;

using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// Class to track P/L data for a specific account
	/// </summary>
	class AccountRec
	{
		public double RealizedPL = 0;
		public double UnrealizedPL = 0;
		public double UnrealizedGAIN = 0;
		public double OpenSharesLong = 0;
		public double OpenSharesShort = 0;
		public double ExposureLong = 0;
		public double ExposureShort = 0;

        private TradeAdminAccounts Parent = null;

        private string _quoteStreamerID = null;
        /// <summary>
        /// Zero means no streamer subscription yet; SubscribePOSSymbols sets it once and Dispose
        /// resets it.
        /// </summary>
        private int quoteSubID = 0;
        private Object _quoteLock = new Object();

        internal MTTradePositions _accountPositions = null;
        private PRIRONOR.Threaded.TList<MTSymbol> _subscribedSymbols = new PRIRONOR.Threaded.TList<MTSymbol>();

        public AccountRec(string accountKey)
		{
            AccountKey = accountKey;
        }

        public void Init(TradeAdminAccounts _parent)
        {
            Parent = _parent;

            _accountPositions = MTTradeManager.Current.GetPositions(AccountKey);
            _accountPositions.ItemsChangedDetailed += AccountPositions_ItemsChangedDetailed;
            SubscribePOSSymbols();

            // With a null parent nothing triggers Dispose automatically, and the change handler
            // below skips all work.
            if (_parent != null)
                _parent.FormClosed += Parent_FormClosed;
        }

        void Parent_FormClosed(object sender, FormClosedEventArgs e)
        {
            Dispose();
        }


        void AccountPositions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args)
        {
            // Ignores position changes once the owning form is closed or disposed, so no
            // resubscription or recalculation runs against a dead form.
            if (Parent != null && !Parent.IsClosed && !Parent.IsDisposed)
            {
                SubscribePOSSymbols();

                //recalc this account if position changed
                TradeAdminBase.CheckPositionCalcs(args.AccountKey);
                Parent.DelayedActionRecheckPosCalcs.ActionDelayedRestart(Parent.CheckPositionCalcs, false);
            }
        }

        void SubscribePOSSymbols()
        {
            if (_accountPositions == null)
                return;

            var streamer = PRIRONOR.MTSettings.CurrentApp.StreamSys.GetStreamer(QuoteStreamerID,
                                                                       null, null, false, null, false);
            if (streamer != null)
            {
                // Only the first successful call subscribes; later calls reuse the id and replace
                // the whole symbol list through SymbolSetList.
                if (quoteSubID == 0)
                    quoteSubID = streamer.Subscribe();
                // Holds the lock across replacing the list and sending it, so two change events
                // cannot interleave their symbol sets.
                lock (_quoteLock)
                {
                    _subscribedSymbols = (PRIRONOR.Threaded.TList<MTSymbol>) _accountPositions.GetMTSymbols();
                    streamer.SymbolSetList(_subscribedSymbols, quoteSubID, StreamerSymbolSubType.L1);
                }
            }
        }

        public void Dispose()
        {
            if(_accountPositions != null)
                _accountPositions.ItemsChangedDetailed -= AccountPositions_ItemsChangedDetailed;
            
            if (quoteSubID != 0)
            {
               PRIRONOR.Streamer.Streamer streamer = PRIRONOR.MTSettings.CurrentApp.StreamSys.GetStreamer(QuoteStreamerID,
                                                                                  null, null, false, null, false);
                // If the streamer cannot be found, quoteSubID stays nonzero and the subscription
                // is not released.
                if (streamer != null)
                {
                    streamer.Unsubscribe(quoteSubID);
                    quoteSubID = 0;
                }
            }
        }

        //track account key for this rec
        public string AccountKey { get; private set; }

        public string QuoteStreamerID
        {
            get
            {
                // Resolved on first use and cached; while no trade streamer is found it stays null
                // and is looked up again on the next read.
                if (_quoteStreamerID == null)
                {
                    PRIRONOR.Streamer.Streamer streamer = MTTradeManager.Current.GetTradeStreamer(AccountKey, true, false) as PRIRONOR.Streamer.Streamer;
                    if (streamer != null)
                        _quoteStreamerID = streamer.GetQuoteStreamerID();
                }
                return _quoteStreamerID;
            }
        }


    }
}
