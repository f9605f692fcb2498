/*
 * Declares the DOM window's saved layout and the choices for its position label. A layout is
 * either built empty with the initializer defaults or copied from a base layout, and
 * VersionUpdateLayout then rechecks its streamer.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>
    /// What the DOM window's position label shows for the current position.
    /// </summary>
    public enum DOMValueShown
    {
        /// <summary>
        /// Description holds the short label and LongDescription the fuller one, e.g. RPL against
        /// Realized P/L.
        /// </summary>
        [Description("Position")] [LongDescription("Position")] Position,
        [Description("Value")] [LongDescription("Position Value")] Value,
        [Description("Gain")] [LongDescription("Gain")] Gain,
        [Description("% Gain")] [LongDescription("% Gain")] PercentGain,
        [Description("RPL")] [LongDescription("Realized P/L")] RPL,
        [Description("DPL")] [LongDescription("Day P/L")] DPL,
        [Description("TPL")] [LongDescription("Total P/L")] TPL,
    }

    /// <summary>
    /// Saved settings of a DOM (price ladder) window, the fields its GetParams/SetParams write and
    /// read. Each DefaultValue matches its field's initializer.
    /// </summary>
    [Serializable]
    public class MTLayoutDOM : MTLayoutTradeBase
    {
        [DefaultValue(DOMLayoutFlags.None)]
        public DOMLayoutFlags Flags = DOMLayoutFlags.None;

        public ColumnView CurrentView;

        public string StreamerID;

        [DefaultValue(true)]
        public bool QuotesActive = true;

        /// <summary>
        /// 0f keeps the attribute's value a float, matching the field's type, so an unchanged size
        /// compares equal to the default.
        /// </summary>
        [DefaultValue(0f)]
        public float FontSizeIncrease = 0f;

        [DefaultValue(DOMValueShown.Position)]
        public DOMValueShown ValueShown = DOMValueShown.Position;

        [DefaultValue("DOMDEFAULT")]
        public string ColorSchemeID = "DOMDEFAULT";

        [DefaultValue(true)]
        public bool ShowLevelI = true;

        [DefaultValue(false)]
        public bool ShowImbalance = false;

        [DefaultValue(true)]
        public bool ShowSiteName = true;

        [DefaultValue(true)]
        public bool ShowQTYTabs = true;

        [DefaultValue(true)]
        public bool ShowVolumeTotals = true;

        [DefaultValue(true)]
        public bool ShowBalances = true;

        [DefaultValue(true)]
        public bool ShowOrderTypes = true;

        [DefaultValue(false)]
        public bool ShowColumnPL = false;

        public Order SavedOrder = null;

        [DefaultValue(OrderType.None)]
        public OrderType SavedOrderType = OrderType.None;

        /// <summary>
        /// A decimal cannot be an attribute argument, so the default is given as a type and the
        /// text "0", which is converted to decimal 0 to compare with the field.
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        public decimal TradeQuantity = 0;

        public MTLayoutDOM()
        {
        }

        public MTLayoutDOM(MTLayoutBase baseParams)
        {
            // Fills this layout from baseParams through CopyTo; a null baseParams is not checked
            // here.
            baseParams.CopyTo(this);
        }

        public override void VersionUpdateLayout()
        {
            // A stored StreamerID is replaced by the value ValidateStreamerID returns.
            StreamerID = StreamerSystem.ValidateStreamerID(StreamerID, false);
        }
    }
}
