/*
 * Security kinds as combinable flags. Each carries a short code in Description and a readable name
 * in LongDescription, so a kind can be looked up by either text.
 */
using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR.StoredData
{
    [FlagsAttribute]
    public enum TorrerenSecurityTypes
    {
        None = 0x00,
        [Description("cs")]
        [LongDescription("Common Stock")]
        CommonStock = 0x1,
        [Description("ps")]
        [LongDescription("Preferred Stock")]
        PreferredStock = 0x2,
        [Description("wt")]
        [LongDescription("Warrant")]
        Warrant = 0x4,
        [Description("et")]
        [LongDescription("ETF")]
        ETF = 0x8,
        [Description("ad")]
        [LongDescription("ADR")]
        ADR = 0x10,
        /// <summary>
        /// The values jump from 0x10 to 0x80, so bits 0x20 and 0x40 belong to no member.
        /// </summary>
        [Description("rt")]
        [LongDescription("Right")]
        Right = 0x80,
        [Description("struct")]
        [LongDescription("Structured Prod.")]
        StructuredProduct = 0x100,
        [Description("ut")]
        [LongDescription("Unit")]
        Unit = 0x200,


    }
}
