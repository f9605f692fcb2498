/*
 * Declares which parts of an order a saved order holds, as combinable flags.
 */
using System;
using PRIRONOR.Util;
using PRIRONOR.Streamer;

namespace PRIRONOR.Trading
{ 
    // -------------------------------------------------------------------------
    [FlagsAttribute()]
    public enum SavedOrderComponents
    {
        None        = 0x00,
        Main        = 0x01,
        Conditional = 0x04,
        Action      = 0x08,
        OrderType   = 0x10,
        QTY         = 0x20,
        /// <summary>
        /// All is 0x3D; bit 0x02 is never used.
        /// </summary>
        All         = Main|Conditional|Action|OrderType|QTY
    }
}
