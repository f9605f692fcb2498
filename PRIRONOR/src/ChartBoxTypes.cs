using System;
using System.Drawing;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// What a mouse drag on a chart is moving. The box kinds double as indexes into ChartWindow.DragBoxes,
    /// which holds one box per kind from None to RandyChangeBox in this order.
    /// </summary>
    public enum ChartDragItemType
    {
        None = 0,
        TraceBox = 1,
        CountdownBox = 2,
        QuoteBox = 3,
        PaceBox = 4,
        ZVRBox = 5,
        MaxPainBox = 6,
        RandyChangeBox = 7,
        /// <summary>One past the last box; also marks a drag of the compare anchor.</summary>
        MaxBoxIndex = 8,
        TradeCapsule = 9,
        TradeCapsulePrice = 10,
        PosCapsule = 11
    }
}

namespace PRIRONOR
{
    /// <summary>The lines a trace box or quote box shows.</summary>
    [Flags]
    public enum ChartBoxFlag
    {
        None = 0,
        TraceDate = 0x1,
        TraceTime = 0x2,
        TraceOpen = 0x4,
        TraceHigh = 0x8,
        TraceLow = 0x10,
        TraceClose = 0x20,
        TraceVolume = 0x40,
        TraceRange = 0x80,
        TraceRangePT = 0x100,
        TracePrice = 0x200,
        TraceValue = 0x400,
        TraceDefault = TraceDate | TraceTime | TraceOpen | TraceHigh | TraceLow | TraceClose | TraceVolume,
        QuoteChange = 0x10000,
        QuoteChangePer = 0x20000,
        QuoteChangeOp = 0x40000,
        QuoteChangeOpPer = 0x80000,
        QuoteDayRange = 0x100000,
        Quote52wRange = 0x200000,
        QuotePrevClose = 0x400000,
        QuoteZVR = 0x800000,
        QuoteDefault = QuoteChange | QuoteChangePer | QuoteDayRange
    }

    /// <summary>
    /// Where a box sits inside an area, kept as fractions of the area so the box keeps its place when the
    /// area is resized. A position made with pixel offsets (new ChartBoxPos(2, 2)) keeps those offsets from
    /// the area's top left until Set stores fractions.
    /// </summary>
    [Serializable]
    public struct ChartBoxPos
    {
        public double LeftPer;
        public double TopPer;
        public int Left;
        public int Top;
        /// <summary>Chart boxes are kept inside the area; other positions may reach its edges.</summary>
        public bool ForCharts;

        public ChartBoxPos(int left, int top)
        {
            LeftPer = 0;
            TopPer = 0;
            Left = left;
            Top = top;
            ForCharts = false;
        }

        public bool IsEmpty
        {
            get { return LeftPer == 0 && TopPer == 0 && Left == 0 && Top == 0; }
        }

        /// <summary>Stores the box's place as fractions of the area (the box's centre against the area's size).</summary>
        public void Set(Rectangle area, Rectangle box, bool forCharts)
        {
            ForCharts = forCharts;
            if (area.Width <= 0 || area.Height <= 0) return;
            LeftPer = (box.Left + box.Width / 2.0 - area.Left) / area.Width;
            TopPer = (box.Top + box.Height / 2.0 - area.Top) / area.Height;
            // A centre exactly on the left edge would read as "not set"
            if (LeftPer == 0) LeftPer = double.Epsilon;
            Left = box.Left - area.Left;
            Top = box.Top - area.Top;
        }

        /// <summary>The top left of a box of the given size at this position in the area, kept inside the area.</summary>
        public Point GetPosition(Rectangle area, int width, int height)
        {
            int x, y;
            if (LeftPer != 0 || TopPer != 0)
            {
                x = (int)Math.Round(area.Left + LeftPer * area.Width - width / 2.0);
                y = (int)Math.Round(area.Top + TopPer * area.Height - height / 2.0);
            }
            else
            {
                x = area.Left + Left;
                y = area.Top + Top;
            }
            int pad = ForCharts ? 1 : 0;
            x = Math.Max(area.Left + pad, Math.Min(x, area.Right - width - pad));
            y = Math.Max(area.Top + pad, Math.Min(y, area.Bottom - height - pad));
            return new Point(x, y);
        }
    }

    /// <summary>A chart layout's switches (kept in MTLayoutChart.Flags).</summary>
    [Flags]
    public enum ChartLayoutFlags : long
    {
        None = 0,
        ShowBidAsk = 1L << 0,
        ShowBidAskYAxis = 1L << 1,
        ShowCandleCountdown = 1L << 2,
        ShowQuoteBox = 1L << 3,
        ShowPace = 1L << 4,
        ShowZVR = 1L << 5,
        ShowMaxPain = 1L << 6,
        ShowPressure = 1L << 7,
        ShowTickInterval = 1L << 8,
        ShowTraceIndicators = 1L << 9,
        ShowTradeBeads = 1L << 10,
        ShowTradeBeadsOnAxis = 1L << 11,
        ShowTradeQTYTabs = 1L << 12,
        HideLegendsMain = 1L << 13,
        HideLegendsSeparate = 1L << 14,
        HidePrimaryChart = 1L << 15,
        InvertChart = 1L << 16,
        LineColorCode = 1L << 17,
        RenkoShowWicks = 1L << 18,
        UseHighLow = 1L << 19,
        AdjustDividends = 1L << 20,
        BackfillAfterClear = 1L << 21,
        DrawSnapToCandles = 1L << 22,
        TraceLinkAutoScroll = 1L << 23,
        ChartTypeHA = 1L << 24,
        ChartTypeHLCOnly = 1L << 25,
        ChartTypeLC = 1L << 26,
        ChartTypeMIDPOINT = 1L << 27,
        ChartTypeSC = 1L << 28,
        ChartTypeSolidHollow = 1L << 29,
        TradeEnabled = 1L << 30,
        TradeAutoTransmit = 1L << 31,
        TradeAdjustScalePos = 1L << 32,
        TradeAdjustScaleTrans = 1L << 33,
        TradeCapsuleFixedPosition = 1L << 34,
        TradeClearCSOrder = 1L << 35,
        TradeRememberOrderTypes = 1L << 36,
        TradeShowFilledTrans = 1L << 37,
        TradeShowOrderTypes = 1L << 38,
        TradeShowPos = 1L << 39,
        TradeShowPosPL = 1L << 40,
        TradeShowPosPLPerShare = 1L << 41,
        TradeShowRouting = 1L << 42,
        TradeShowTransPL = 1L << 43
    }
}
