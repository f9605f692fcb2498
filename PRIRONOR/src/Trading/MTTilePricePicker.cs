/*
 * Declares what a conditional-leg control reads from its parent, a quote price click delegate, and
 * the enums for number entry and price pegging.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.Calendar;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    internal interface IConditionalLegControlsParent 
    {
        TradeAccount Account { get; }
        decimal CurrentMinTickSize { get; }
        Order CurrentOrder { get; }
        MTTradeTicketSettings CurrentTicketSettings { get; }
    }

    public delegate void QuotePriceClickedHandler(object sender, QuotePriceClickedEventArgs e);

    /// <summary>
    /// Absolute is 0, so testing it with HasFlag is always true; compare with == instead.
    /// </summary>
    [FlagsAttribute()]
    public enum NumEntryMode
    {
        Absolute = 0,
        Offset   = 1,
        Percent  = 2,
    }

    public enum PricePegMode
    {
        /// <summary>
        /// Unknown (-1) sits outside the described choices, which run from None at 0 to OffsetPT at
        /// 6.
        /// </summary>
        Unknown = -1,
        [Description("--")]       None = 0,
        Bid = 1,
        Ask = 2,
        Last = 3,
        Mid = 4,
        [Description("Offset $")] Offset = 5,
        [Description("Offset %")] OffsetPT = 6,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NONE = None,
    }

    public enum PricePegOffsetType
    {
        None = 0,
        Bid = 1,
        Ask = 2,
        Last = 3,
        Main = 4,
    }
}
