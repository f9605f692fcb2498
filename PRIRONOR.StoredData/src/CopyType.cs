using System;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Despite the Flags attribute, Minimal equals FullConditional | Partial and Full is 0.
    /// </summary>
    [Flags]
    public enum CopyType
    {
        Full            = 0x0,
        FullConditional = 0x01,
        Partial         = 0x02,
        Minimal         = 0x03,

        // Other spellings used by the program's files (aliases).
        AnyData         = Full,
        Quote           = Partial,

    }

}
