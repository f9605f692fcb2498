/*
 * Shortability classes as combinable single-bit flags, each labelled through LongDescription.
 */
using PRIRONOR.Util;
using System;

namespace PRIRONOR.StoredData
{
    [FlagsAttribute]
    public enum TorrerenShortTypes
    {
        None = 0x00,
        [LongDescription("ETB")]
        ETB = 0x1,
        [LongDescription("HTB")]
        HTB = 0x2,
        [LongDescription("HTB+")]
        HTBPlus = 0x4,
    }
}
