using System;
using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>
    /// Display and trading options of a DOM window, kept as one number in its layout.
    /// </summary>
    [Flags]
    public enum DOMLayoutFlags : long
    {
        None = 0,
        HideVolumeCol = 0x01,
        TradeShowFillsArrow = 0x02,
        TradeShowFillsCircle = 0x04,
        TradeShowFillsDiamond = 0x08,
        TradeShowRouting = 0x10,
        TradeRememberOrderTypes = 0x20,
        TradeModifyOnClick = 0x40,
        TradeAutoTransmit = 0x80,
        TradeClearCSOrder = 0x100,
    }

    /// <summary>
    /// The quick order buttons under the ladder: at market, or a limit at the near or far side.
    /// </summary>
    public enum DOMQuickOrderButtons
    {
        Market,
        BuyBidSellAsk,
        BuyAskSellBid,
    }

    /// <summary>
    /// Order of the market maker rows of a Level II grid.
    /// </summary>
    public enum L2Sort
    {
        [Description("Size")] Size,
        [Description("Time")] Time,
        [Description("MMID")] MMID,
    }

    /// <summary>
    /// How rows of a data grid are highlighted: block trades (by size) and highs/lows.
    /// </summary>
    [Flags]
    public enum DataHighlightType : long
    {
        None = 0,
        Block = 0x01,
        Blocks = Block,
        Block_WholeRow = 0x02,
        Block_Bold = 0x04,
        Block_Solid = 0x08,
        Block_Outline = 0x10,
        /// <summary>The block styles, of which a block highlight needs one.</summary>
        Block_Style = Block_Solid | Block_Outline,
        HighLow = 0x100,
        High_IntradayHighLow = HighLow,
        Hi_IntradayHighLow = HighLow,
        High_Last = 0x200,
        High_DateTime = 0x400,
        High_Solid = 0x800,
        /// <summary>The high/low highlighting is on.</summary>
        Highlight = HighLow,
        Intraday_WholeRow = 0x1000,
        Intraday_Row = 0x2000,
        Intraday_Value = 0x4000,
    }

    /// <summary>
    /// Values a depth chart can write beside its curves.
    /// </summary>
    [Flags]
    public enum DepthChartShowFlags
    {
        None = 0,
        ShowPrice = 0x01,
        ShowPriceDelta = 0x02,
        ShowTotSize = 0x04,
        ShowTotValue = 0x08,
        DoubleTrackSize = 0x10,
        DoubleTrackDelta = 0x20,
        Trace = 0x40,
    }

    /// <summary>
    /// Which way the price axis of a depth chart runs.
    /// </summary>
    public enum DepthChartOrientationType
    {
        [Description("Standard")] Standard,
        [Description("Upside Down")] UpsideDown,
        [Description("Right 90")] Right90,
        [Description("Left 90")] Left90,
    }
}
