/*
 * Kinds of storage page as UInt16 flags, each with a display name; None is shown as "Other".
 */
using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR.StoredData
{
    [Flags]
    enum PageFlags : UInt16
    {
        /// <summary>
        /// None has no bit set, so HasFlag(None) is true for every value; test for it with equality
        /// instead.
        /// </summary>
        [Description("Other")]
        None = 0x00, // unknown but assumed to be freespace on startup
        [Description("Empty")]
        Empty = 0x01,
        [Description("SymData")]
        SymData = 0x02,
        [Description("TickData")]
        TickData = 0x04,
        [Description("HistQuotes")]
        HistQuoteData = 0x08,
        [Description("HistEvents")]
        HistEventData = 0x10,
    }
}
