using System;
using System.ComponentModel;
using PRIRONOR.Config;

namespace PRIRONOR.Trading
{
    /// <summary>The saved layout of a trade ticket: its tab, font size, the panels it shows and an order to load.</summary>
    [Serializable]
    public class MTLayoutTradeTicket : MTLayoutTradeBase
    {
        public int SelectedTab = 0;
        public float FontSizeIncrease = 0;
        [DefaultValue(true)]
        public bool ShowConditionals = true;
        [DefaultValue(false)]
        public bool ShowHalfX2 = false;
        [DefaultValue(true)]
        public bool ShowCancelAll = true;
        [DefaultValue(true)]
        public bool ShowDisplaySize = true;
        [DefaultValue(true)]
        public bool ShowQuotes = true;
        [DefaultValue(true)]
        public bool ShowBalances = true;
        [DefaultValue(true)]
        public bool ShowQTYTabs = true;
        [DefaultValue(false)]
        public bool ShowSavedOrders = false;

        /// <summary>An order the ticket opens with.</summary>
        public Order LoadOrder = null;

        public MTLayoutTradeTicket() { }

        /// <summary>Initializes this layout from an existing base layout by copying its settings into the new instance.</summary>
        public MTLayoutTradeTicket(MTLayoutBase baseParams) { baseParams.CopyTo(this); }
    }

    /// <summary>The saved layout of the account view: grouping of active orders, live quotes and the split.</summary>
    [Serializable]
    public class MTLayoutTradeAccountView : MTLayoutTradeBase
    {
        [DefaultValue(true)]
        public bool GroupActiveTrans = true;
        [DefaultValue(true)]
        public bool ActiveQuotes = true;
        public int SplitterDistance = 0;

        public MTLayoutTradeAccountView() { }

        /// <summary>Initializes this layout from an existing base layout by copying its settings into the new instance.</summary>
        public MTLayoutTradeAccountView(MTLayoutBase baseParams) { baseParams.CopyTo(this); }
    }
}
