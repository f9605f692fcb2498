/*
 * Byte flags for per-tick state (deleted, backfill source, consolidation, filtering, colour, bid
 * side), each with a display name. A second group reuses the low bits for IVMP ticks. The file
 * also declares the handler type for news change events.
 */
using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR.StoredData
{
	#region TickFlags

	[Flags]
	public enum TickFlags : byte
	{
        [Description("None")]
		None = 0x00,
        [Description("Deleted")]
		Deleted = 0x01,
        [Description("Backfilled OHLC")]
		BackfilledOHLC = 0x02,
		[Description("Backfilled TICK")]
		BackfilledTICK = 0x04,
		[Description("Consolidated")]
        ConsolidatedOHLC = 0x08,
        [Description("Filtered")]
		Filtered = 0x10,
        [Description("ColorGreen")]
		ColorGreen = 0x20,
		[Description("ColorRed")]
		ColorRed = 0x40,
        /// <summary>
        /// Bid is the highest of the eight bits, so all eight primary flags fit together in one
        /// byte.
        /// </summary>
        [Description("Bid")]
		Bid = 0x80,

        // bitfields for IVMP

        [Description("IsOddLot")]
        OddLot      = 0x01,

        /// <summary>
        /// OddLot, HitHigh and HitLow reuse 0x01, 0x02 and 0x04, the same bits as Deleted,
        /// BackfilledOHLC and BackfilledTICK, so a set bit carries both names and the context
        /// decides which meaning applies.
        /// </summary>
        [Description("HitHigh")]
        HitHigh     = 0x02,
        [Description("HitLow")]
        HitLow      = 0x04,
    };

    #endregion

    #region Tick
    /// <summary>
    /// The handler signature used for news change events, with NewsChangedEventArgs as the payload.
    /// </summary>
    public delegate void NewsChangedEventHandler(object sender, NewsChangedEventArgs e);
    #endregion
}
