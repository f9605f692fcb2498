using System;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Values are single bits so options combine with bitwise OR and test with HasFlag.
    /// </summary>
    [Flags]
    public enum TradeScriptFlags : Int64
    {
        None = 0,
        /// <summary>
        /// Bit value 1 is unassigned; numbering starts at 2.
        /// </summary>
        TradeEdit_QTY = 2,
        TradeEdit_TIF = 4,
        TradeEdit_OrderType = 8,
        TradeEdit_LimitPrice = 16,
        TradeEdit_StopPrice = 32,
        TradeEdit_StopLimitPrice = 64,
        TransFiltering_Days = 128,
    }
}
