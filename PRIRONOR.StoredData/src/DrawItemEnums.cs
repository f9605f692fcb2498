using System;
using PRIRONOR.Util;
using PRIRONOR.Shared;


namespace PRIRONOR.StoredData
{
    public enum DrawItemType : byte
    {
        None = 0x00,
        FirstRecord = 0x01,
        ExtensionRecord = 0x02,
        SymbolIndex = 0x03,
    }
    /// <summary>
    /// One 64-bit field shared by several drawing tools; many members reuse the same bits, so each
    /// value only has meaning for its own tool.
    /// </summary>
    [Flags]
    public enum DrawItemFlags : UInt64
    {
        None = 0x00,
        
        ExtendLeft =    0x01,
        ExtendRight =   0x02,

        // 3 bits for each id - 8 of them
        NumLinesAbovePos    =     2,
        NumLinesBelowPos    =     5,
        NumLinesBetweenPos  =     8,

        // bit positions of the widths
        WidthAbovePos       =     11,
        WidthBelowPos       =     21,

        // for Fib Angle and Fib Speed we are going to steal some flags values above to use below...

        FibFactorPos        =     11,
        /// <summary>
        /// Largest fib factor that fits in FibFactor's 28 bits.
        /// </summary>
        FibFactorMax        =     0xFFFFFFF,      // 268,435,455
        /// <summary>
        /// The stored integer is divided by this to get the factor.
        /// </summary>
        FibFactorDivisor    =     100000000,
        FibFactor           =     0xFFFFFFFUL << 11,

        // only need display up to 9 lines of information for abh
        NumLinesAbove   =       0b11100,
        NumLinesBelow   =       0b11100000,
        NumLinesBetween =       0b111 << 8,

        /// <summary>
        /// Ten bits starting at bit 11 for WidthAbove, nine starting at bit 21 for WidthBelow.
        /// </summary>
        WidthAbove      =       0b1111111111 << 11,
        WidthBelow      =       0b111111111 << 21,

        ShowFibNumber       = 0x01,
        ShowFibZoneNumber   = 0x02,
        
        PitchforkSchiff     = 0x00,
        PitchforkAndrews    = 0x01,
        PitchforkSchiffMod  = 0x02,
        
        PitchforkInside     = 0x01 << 30,   // show the small lines that make up a pitchfork

        /// <summary>
        /// Low two bits choose the pitchfork kind; bit 30 is PitchforkInside.
        /// </summary>
        PitchforkType   = 0b11 | 0x01 << 30,

        ArrowLeftEdge = 0b0100,
        ArrowRightEdge = 0b1000,

        ArrowLeftAnchor = 0b00010000,
        ArrowRightAnchor = 0b00100000,

        ShowPrice =             0x100,

        FibAutoHighLowDay =     0x01L << 44,
        FibAutoHighLowPrevDay = 0x01L << 45,
        FibAutoHighLow =        0x01L << 46,

        //Added Rectangle
        IsAlert =               1 << 6,
        ShowValueOnYIntersect = 0x01L << 33,

        //Added RoundedCorners rect
        RoundedCorners = 0x00 + 1 << 6,

        /// <summary>
        /// Fourteen standard fib levels occupy bits 7 through 20.
        /// </summary>
        FibLevelFirstBit = 7,
        FibLevelCount = 14,
        FibTimeZoneCount = 21,
        FibLevel0 = 0x00 + 1 << 7,
        FibLevel1 = 0x00 + 1 << 8,
        FibLevel2 = 0x00 + 1 << 9,
        FibLevel3 = 0x00 + 1 << 10,
        FibLevel4 = 0x00 + 1 << 11,
        FibLevel5 = 0x00 + 1 << 12,
        FibLevel6 = 0x00 + 1 << 13,
        FibLevel7 = 0x00 + 1 << 14,
        FibLevel8 = 0x00 + 1 << 15,
        FibLevel9 = 0x00 + 1 << 16,
        FibLevel10 = 0x00 + 1 << 17,
        FibLevel11 = 0x00 + 1 << 18,
        FibLevel12 = 0x00 + 1 << 19,
        FibLevel13 = 0x00 + 1 << 20,

        ShowLineValues = 0x00 + 1 << 21,
        ShowLinePercent = 0x00 + 1 << 22,

        /// <summary>
        /// Custom fib levels start at bit 23; only ten members are named.
        /// </summary>
        CustFibLevelFirstBit = 23,
        CustFibLevelCount = 20,
        CustFibLevel0 = 0x00 + 1 << 23,
        CustFibLevel1 = 0x00 + 1 << 24,
        CustFibLevel2 = 0x00 + 1 << 25,
        CustFibLevel3 = 0x00 + 1 << 26,
        CustFibLevel4 = 0x00 + 1 << 27,
        CustFibLevel5 = 0x00 + 1 << 28,
        CustFibLevel6 = 0x00 + 1 << 29,
        CustFibLevel7 = 0x00 + 1 << 30,
        CustFibLevel8 = 0x00 + 1L << 31,
        CustFibLevel9 = 0x00 + 1L << 32,

        //Width of each border is 2px.
        //Border ALL - for rect - all 4 lines of the rect
        BorderALL = 0x1F80,
        //Border is the 4 lines that when intersecting their sides, the overall shape is a rect.
        BorderBox = 0x00 + 1 << 7,
        //Similar to all, only there aren't any border rays outside.
        BorderRounded = 0x00 + 1 << 8,
        //Borders all the sides except the bottom-line
        BorderBubbleLR = 0x00 + 1 << 9,
        //Borders all the sides except the top-line
        BorderBubbleLL = 0x00 + 1 << 10,
        //Borders all the sides except the left-line
        BorderBubbleUR = 0x00 + 1 << 11,
        //Borders all the sides except the right-line
        BorderBubbleUL = 0x00 + 1 << 12,

        //Horizontal Text Positioning Align
        HAlignLeft = 0x00 + 1 << 13,
        HAlignCenter = 0x00 + 1 << 14,
        HAlignRight = 0x00 + 1 << 15,

        //Vertical Text Positioning Align
        VAlignTop = 0x00 + 1 << 16,
        VAlignCenter = 0x00 + 1 << 17,
        VAlignBottom = 0x00 + 1 << 18,

        //Word Wrap when text width is narrower than the actual text width, if false, the text will probably be captured by the window width
        UseWordWrap = 0x00 + 1 << 19,

        //MBack
        ShowInBackground = 0x01L << 60,

        FixTextToWindow = 0x01L << 61,

        //MFix
        FixedSize = 0x01L << 62,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        IS_ALERT = IsAlert,
        Alert = IsAlert,
        DrawItemExtR = ExtendRight,
        Fixed = FixedSize,
        TextAbsSize = FixedSize,
        // Flags the program's files name that no member above covers. Any drawing: bits 39-43 (clear of
        // FibFactor, bits 11-38, and of the text boxes' ChartDrawItem.Flag, bits 48-59). Text boxes only:
        // bits 34-37; horizontal lines: 38; Fibonacci fans and retracements: 48-50.
        HIDDEN = 0x1UL << 39,
        VISIBLE = 0x1UL << 40,
        HIDE_PRICE_DISPLAY = 0x1UL << 41,
        IsModified = 0x1UL << 42,
        Selected = 0x1UL << 43,
        NodeSnapClose = 0x1UL << 34,
        NodeSnapHigh = 0x1UL << 35,
        DrawPriceRect = 0x1UL << 36,
        SnapToPixel = 0x1UL << 37,
        ConfigHLine = 0x1UL << 38,
        FIBFAN_USE_FIRST_TWO_PRICES_ONLY = 0x1UL << 48,
        FIB_RETRACE_USE_ALL = 0x1UL << 49,
        FIB_RETRACE_USE_WINDOW = 0x1UL << 50,
        AutoFibWeekly = FibAutoHighLow,
        AutoFibDaily = FibAutoHighLowDay,
        AutoFibSession = FibAutoHighLowPrevDay,
    };
}
