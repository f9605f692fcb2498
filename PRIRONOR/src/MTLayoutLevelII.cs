/*
 * Holds the saved settings of a Level II window on top of the trade layout's account fields. They
 * cover the book's display, sort, highlight and trading-panel choices. The plain constructor
 * leaves every field at its initializer. The other constructor first lets baseParams copy its
 * shared window part in through CopyTo. VersionUpdateLayout later rewrites StreamerID in place.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using System;
using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>
    /// Saved settings of a Level II window, the fields its GetParams/SetParams write and read.
    /// Each DefaultValue matches its field's initializer and the window's own default.
    /// </summary>
    [Serializable]
    public class MTLayoutLevelII : MTLayoutTradeBase
    {
        public ColumnView CurrentView;

        /// <summary>
        /// Null until set; VersionUpdateLayout replaces whatever is stored with the validated ID.
        /// </summary>
        public string StreamerID;

        [DefaultValue(true)]
        public bool QuotesActive = true;

        [DefaultValue(false)]
        public bool MirrorView = false;

        [DefaultValue(false)]
        public bool HideOddLots = false;

        [DefaultValue(false)]
        public bool HidePostPreNYSE = false;

        [DefaultValue(true)]
        public bool ShowOpenOrders = true;

        [DefaultValue(false)]
        public bool RoundLots = false;

        [DefaultValue(true)]
        public bool ShowLULD = true;

        [DefaultValue(L2Sort.Size)]
        public L2Sort L2DataSort = L2Sort.Size;

        /// <summary>
        /// The 0f literal keeps the attribute's value a float, so it equals the field's default.
        /// </summary>
        [DefaultValue(0f)]
        public float FontSizeIncrease = 0f;

        public string ColorSchemeID;

        [DefaultValue(3)]
        public int ShowAggregateLevels = 3;

        [DefaultValue(true)]
        public bool ShowAggregateGraph = true;

        [DefaultValue(true)]
        public bool ShowLevelI = true;

        [DefaultValue(false)]
        public bool ShowVWAPExchangeRow = false;

        [DefaultValue(false)]
        public bool ShowPositionInfo = false;

        [DefaultValue(true)]
        public bool ShowGridLines = true;

        [DefaultValue(false)]
        public bool ShowImbalance = false;

        [DefaultValue(true)]
        public bool ShowSiteName = true;

        [DefaultValue(10)]
        public int StreamRefreshInterval = 10;

        [DefaultValue(false)]
        public bool TradeEnabled = false;

        [DefaultValue(true)]
        public bool ShowTradeBalances = true;

        [DefaultValue(true)]
        public bool ShowTradeQTYTabs = true;

        [DefaultValue(true)]
        public bool TradeShowSavedOrders = true;

        [DefaultValue(true)]
        public bool TradeShowTicket = true;

        [DefaultValue(false)]
        public bool TradeTicketAutoHide = false;

        [DefaultValue(true)]
        public bool ShowTradeCancelAll = true;

        [DefaultValue(true)]
        public bool ShowDisplaySize = true;

        [DefaultValue(DataHighlightType.None)]
        public DataHighlightType HighlightType = DataHighlightType.None;

        /// <summary>
        /// Written as 1000d so the boxed default is a double; an int 1000 would not equal the
        /// field's value.
        /// </summary>
        [DefaultValue(1000d)]
        public double HighlightBlockSize = 1000;

        [DefaultValue(TextAlignEnum.RightCenter)]
        public TextAlignEnum VolumeAlign = TextAlignEnum.RightCenter;

        /// <summary>
        /// Attributes cannot take decimal literals, so the type-and-string form builds the decimal
        /// zero.
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        public decimal TradeQuantity = 0;

        public MTLayoutLevelII()
        {
        }

        /// <summary>
        /// Level II fields keep their initializers; only what CopyTo writes comes from baseParams.
        /// A null baseParams throws here, unlike MTLayoutLogo's null-tolerant copy.
        /// </summary>
        public MTLayoutLevelII(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        public override void VersionUpdateLayout()
        {
            // A stored StreamerID is replaced by the value ValidateStreamerID returns.
            StreamerID = StreamerSystem.ValidateStreamerID(StreamerID, false);
        }
    }
}
