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

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Trade_EditLimitPrice = TradeEdit_LimitPrice,
        Trade_EditOrderType = TradeEdit_OrderType,
        Trade_EditQTY = TradeEdit_QTY,
        Trade_EditStopLimitPrice = TradeEdit_StopLimitPrice,
        Trade_EditStopPrice = TradeEdit_StopPrice,
        Trade_EditTIF = TradeEdit_TIF,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        AllowEditLimitPrice = TradeEdit_LimitPrice,
        AllowEditOrderType = TradeEdit_OrderType,
        AllowEditQTY = TradeEdit_QTY,
        AllowEditStopLimitPrice = TradeEdit_StopLimitPrice,
        AllowEditStopPrice = TradeEdit_StopPrice,
        AllowEditTIF = TradeEdit_TIF,
    }
}
