/*
 * NewsItemType is a one-byte record kind with the same four values as DrawItemType. NewsFlags
 * marks a news item as hot or read and gives each state a display name.
 */
using PRIRONOR.Util;
using System.ComponentModel;

namespace PRIRONOR.StoredData
{
    public enum NewsItemType : byte
    {
        None    =  0x00,
        FirstRecord = 0x01,
        ExtensionRecord = 0x02,
        SymbolIndex = 0x03,

    }

    public enum NewsFlags
    {
        [Description("None")]
        None = 0x00,
        [Description("Hot")]
        Hot = 0x01,
        [Description("Read")]
        Read = 0x02,
    }
}
