using System;
using System.Drawing.Design;
using PRIRONOR.Util;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using Newtonsoft.Json;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Plain numbered values, not flags; combine none of them.
    /// </summary>
    public enum SymbolDataChangeType
    {
        NONE = 0x00,
        Added = 0x0001,
        Backfilled = 0x0002,
        Edited = 0x0003,
        Deleted = 0x0004,
        Consolidated = 0x0005,
        Unknown = 0x0006,
        ScanChanged = 0x0007,
        Recalculated = 0x0008,
        Reset = 0x0009,
        BarCountChanged = 0x000A,

        // Other spellings used by the program's files (aliases).
        AddedNewTick = Added,
        Quote = Added,
        PriceChanged = Added,
        FinishedPageLoad = Backfilled,
        BackFillBound = Backfilled,
        Replace = Edited,
        ECN = Added,
        Other = Unknown,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        None = NONE,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        HolidaysUpdated = Reset,
        RawDataDeleted = Deleted,
        MinorUpdate = Edited,
        ChartEpoc = ScanChanged,
        RealTime = Added,
        // Kinds the program's files name that no member above covers.
        HistDailyDataChange = 11,
        HistIntraDataChange = 12,
        TickChartEpoc = 13,
        SubStateChanged = 14,
        BrokerRecordChanged = 15,
        QuoteState = 16,
        SymbolNew = 17,
        Z1 = 18,
        ZNODATA = 19,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        QuoteDataChange = Added,
        L1 = Added,
        LastTradeChanged = Added,
        New = Added,
        UpdateDataChange = Edited,
        RecordChange = Edited,
        FieldChanged = Edited,
        BackfillDataChange = Backfilled,
        Delete = Deleted,
        Removing = Deleted,
        Refresh = Reset,
        // Kinds the Level II and arbitrage windows tell apart from the ones above (nothing raises them yet).
        SymbolChanged = 20,
        SDCT_QUOTE = 21,
        SDCT_BASIC_QUOTE = 22,
    }

    /// <summary>
    /// Flag values stored in a long.
    /// </summary>
    [Flags]
    public enum SymbolDataFlag : long
    {
        None              = 0x00000L,
        PortfolioSymbol   = 0x00001L,
        NoVolume          = 0x00002L,
        BidChange_Up      = 0x00004L,
        BidChange_Down    = 0x00008L,
        AskChange_Up      = 0x00010L,
        AskChange_Down    = 0x00020L,
        IsCryptoCurrency  = 0x00040L,
        /// <summary>an option listed by its exchange (the symbol carries the exchange code)</summary>
        OPTIONEXCHANGE    = 0x00080L,

    }

    /// <summary>
    /// Stored in one byte; 0 means not set.
    /// </summary>
    public enum ShortableEnum : byte
    {
        None = 0,
        No = 1,
        Yes = 2,
        HTF1 = 3,
        HTF2 = 4,
        HTF3 = 5,
    }
}
