using PRIRONOR.Util;
using System;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Basic state flags
    /// </summary>
    [Flags]
    public enum MTBalancesGroupFlag
    {
        None = 0,

        /// <summary>
        /// Ignore property if value is 0.
        /// </summary>
        NonZero=1<<0,

        /// <summary>
        /// Value is a price value
        /// </summary>
        Price = 1 << 1,

        /// <summary>
        /// Value is a percent - expressed as 0.xx => xx%
        /// </summary>
        Percent =  1<<2,

        /// <summary>
        /// Value is an int type
        /// </summary>
        Int = 1 << 3,

        /// <summary>
        /// Value is a string type
        /// </summary>
        String = 1 << 4,

        /// <summary>
        /// Value color applied to cell regardless of content.
        /// </summary>
        ColorValue = 1 << 5,

        /// <summary>
        /// Color value of total group as well as properties within it.
        /// </summary>
        ColorGroup = 1 << 6,

        /// <summary>
        /// Color only red or green, depends on logic.
        /// </summary>
        ColorRed = 1 << 7,

        /// <summary>
        /// Bold leaf.
        /// </summary>
        BoldValue =1<<8,

        /// <summary>
        /// Bold Branch.
        /// </summary>
        BoldGroup=1<<9,

        /// <summary>
        /// Single value with key.
        /// </summary>
        KeyValue = 1 << 10,

        /// <summary>
        /// Even entire row clickable.
        /// </summary>
        ClickableValue=1<<11,

        /// <summary>
        /// Name of a section with no value.
        /// </summary>
        SectionHeader=1<<12,

        /// <summary>
        /// Blank
        /// </summary>
        EmptyField=1<<13,


        /// <summary>
        /// Assign a + sign to positive values - useful for deltas.
        /// </summary>
        BalPanelForceSign=1<<14,

        /// <summary>
        /// No leafs with actual values, only group values at end and clickable.
        /// </summary>
        GroupValuesOnly = 1<<15,

        /// <summary>
        /// Add to CashBP at broadcast time
        /// </summary>
        CashBP = 1 << 16,

        /// <summary>
        /// Add to OvernightBP at broadcast time
        /// </summary>
        OvernightBP = 1 << 17,

        /// <summary>
        /// Add to DaytradingBP at broadcast time
        /// </summary>
        DaytradingBP = 1 << 18,

        /// <summary>
        /// Add to amount to AccountValue at broadcast time
        /// </summary>
        AccountValue = 1 << 19,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        // Kinds the program's files name that no member above covers.
        INVISIBLE = 0x100000,
        NOCAPTION = 0x200000,
        NEGATIVE = 0x400000,
        NONNEG = 0x800000,
        NetLiquidation = 0x1000000,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
    }

    public delegate void MTOrderFillEventHandler(object sender, OrderFilledEventArgs args);

    public delegate void MTTradeCmdNotifyHandler(object sender, TradeCmdNotifyEventArgs args);
}
