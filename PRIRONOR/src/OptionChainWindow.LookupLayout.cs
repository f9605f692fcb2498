/*
 * Adapts the option chain window to the IQuoteWindow interface by forwarding its FormClosed event
 * and IsLoaded flag to the base window. It keeps bid and ask prices per record, along with the
 * direction of their last change. It also defines the serializable layout that stores the chain's
 * display, stream and filter settings. A layout can be built from another layout: base parameters
 * are copied first, then the stream settings if the source is also an option chain layout.
 */
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Streamer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        /// <summary>
        /// Explicit implementation, so a caller holding an IQuoteWindow subscribes to and
        /// unsubscribes from the form's own FormClosed event.
        /// </summary>
        event FormClosedEventHandler IQuoteWindow.FormClosed
        {
            add { base.FormClosed += value; }
            remove { base.FormClosed -= value; }
        }

        bool IQuoteWindow.IsLoaded
        {
            get { return base.IsLoaded; }
        }

        /// <summary>
        /// Holds the latest bid and ask plus a tick flag per side: 'U' after a rise, 'D' after a
        /// fall, and the char default until the first change.
        /// </summary>
        private class LookupRec
        {
            public LookupRec() { }

            public LookupRec(double bid, double ask)
            {
                Bid = bid;
                Ask = ask;
            }

            public void SetBid(double value)
            {
                // The lock keeps the comparison and the store together when several threads update
                // the same record through SetBid or SetAsk.
                lock (this)
                {
                    // A zero on either side skips the comparison. For example, Bid 1.25 then 1.30
                    // sets 'U', 1.30 then 1.30 keeps the old tick, and 0 then 1.30 only stores the
                    // price.
                    if (Bid != 0 && value != 0)
                    {
                        if (value > Bid) BidTick = 'U';
                        else if (value < Bid) BidTick = 'D';
                    }
                    Bid = value;
                }
            }

            public void SetAsk(double value)
            {
                lock (this)
                {
                    if (Ask != 0 && value != 0)
                    {
                        if (value > Ask) AskTick = 'U';
                        else if (value < Ask) AskTick = 'D';
                    }
                    Ask = value;
                }
            }

            /// <summary>
            /// Assigning Bid or Ask directly stores the price without the lock and without updating
            /// the tick.
            /// </summary>
            public double Bid { get; set; }
            public char BidTick { get; private set; }

            public double Ask { get; set; }
            public char AskTick { get; private set; }
        }
    }

    #region MTLayoutOptionChain

    [Serializable]
    public class MTLayoutOptionChain : MTLayoutQuoteGrid
    {
        /// <summary>
        /// Each DefaultValue attribute here matches its field initializer, which serializers and
        /// designers treat as the default value.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowStatusBar = true;

        public string StreamerID;

        private bool _quotesActive = true;
        [DefaultValue(true)]
        public bool QuotesActive
        {
            get { return _quotesActive; }
            set { _quotesActive = value; }
        }

        [DefaultValue(10)]
        public int StreamRefreshInterval = 10;

        [DefaultValue(OptionChainType.ListByCalendar)]
        public OptionChainType ChainType = OptionChainType.ListByCalendar;

        [DefaultValue(OptionSide.Both)]
        public OptionSide ChainSide = OptionSide.Both;

        [DefaultValue(OptionStrikeRange.NumRange)]
        public OptionStrikeRange ChainStrikeRange = OptionStrikeRange.NumRange;

        [DefaultValue(0)]
        public decimal ChainStrikeValue = 0;

        [DefaultValue(OptionExpirationType.All)]
        public OptionExpirationType ChainExpirationType = OptionExpirationType.All;

        public DateTime ChainExpirationValue = DateTime.MinValue;

        [DefaultValue(OptionExpirationType.All)]
        public OptionExpirationType ChainExpirationType2 = OptionExpirationType.All;

        public DateTime ChainExpirationValue2 = DateTime.MinValue;

        [DefaultValue(0)]
        public decimal ChainSpreadValue = 0;

        [DefaultValue(false)]
        public bool ChainIncludeNSOptions = false;

        [DefaultValue(true)]
        public bool ChainIncludeWeeklies = true;

        [DefaultValue(false)]
        public bool LinkOptionSymbol = false;

        public MTLayoutOptionChain() { }
        public MTLayoutOptionChain(MTLayoutBase baseParams)
            : base()
        {
            baseParams.CopyTo(this);
            // Only when the source is itself an option chain layout does this constructor copy
            // these four settings; it leaves the chain filter fields at their initializer values.
            if (baseParams is MTLayoutOptionChain)
            {
                ShowStatusBar = (baseParams as MTLayoutOptionChain).ShowStatusBar;

                StreamerID = (baseParams as MTLayoutOptionChain).StreamerID;

                QuotesActive = (baseParams as MTLayoutOptionChain).QuotesActive;
                StreamRefreshInterval = (baseParams as MTLayoutOptionChain).StreamRefreshInterval;
            }
        }

        /// <summary>
        /// Brings a loaded layout up to date: display group 10 becomes 20, and the streamer ID is
        /// replaced by the result of StreamerSystem.ValidateStreamerID.
        /// </summary>
        public override void VersionUpdateLayout()
        {
            if (DisplayGroup == 10)
                DisplayGroup = 20;

            StreamerID = StreamerSystem.ValidateStreamerID(StreamerID, false);
        }
    }

    #endregion
}
