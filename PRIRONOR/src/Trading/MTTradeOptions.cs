/*
 * Declares the enums for the profit and loss cost method, how often trade security prompts appear,
 * and which quantity controls a trade tab shows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    public enum PLMethod
    {
        /// <summary>
        /// NONE is the zero default, so an unset field of this type reads as NONE rather than as a
        /// real method.
        /// </summary>
        NONE = 0,
        [Description("Average Cost Basis")]         AverageCostBasis = 1,
        [Description("First In, First Out (FIFO)")] FIFO = 2,
        [Description("Last In, First Out (LIFO)")]  LIFO = 3,
    }

    public enum SecurityAuthFreq
    {
        [Description("Once per session, per account (default)")]  PerSessionPerAccount = 0,
        [Description("Once per session")]                         PerSession = 1,
        [Description("After X minutes of inactivity")]            AfterInactivity = 2,
        [Description("Every transaction")]                        EveryTransaction = 3,
        [Description("Never Prompt")]                             Never = 4,
        [Description("After X minutes, per account")]             TimePerAccount = 5,
    }

    [FlagsAttribute()]
    public enum TabQTYDisplayOptions
    {
        None        = 0x00,
        Dynamic     = 0x01,
        Spin        = 0x02,
        Custom      = 0x04,
        x2Button    = 0x08,
        HalfButton  = 0x10,
        PosPaid     = 0x20,
        /// <summary>
        /// DEFAULT turns on every option except Custom: 0x01|0x02|0x08|0x10|0x20 = 0x3B.
        /// </summary>
        DEFAULT     = Dynamic|Spin|x2Button|HalfButton|PosPaid
    }
}
