/*
 * Turns the peg settings on a PricePegButton into a peg expression string, and resets the
 * conditional-leg state of the ticket. GetPegPriceExpression is static and reads only the button
 * it is given. ResetConditionalLegs changes the current order and the leg controls together.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1SuperTooltip;
using Newtonsoft.Json;
using C1.Win.C1Command;

namespace PRIRONOR.Trading
{
    public partial class TradeTicketUC : TradeTicketBaseUC, IConditionalLegControlsParent
    {
        private static object _ttPopulateActionLock = new object();

        /// <summary>
        /// Returns null when there is no peg to express. Fixed modes peg to their reference with a
        /// zero offset. The Offset and OffsetPT modes take their reference from PegOffsetType and
        /// their amount from PegOffsetAmount, as NiceFormat renders it. Last maps to the Price
        /// reference.
        /// </summary>
        internal static string GetPegPriceExpression(PricePegButton but)
        {
            switch (but.PegMode)
            {
                case PricePegMode.Unknown:
                case PricePegMode.None:
                    return null;
                case PricePegMode.Bid:
                    return "peg(Bid,0)";
                case PricePegMode.Ask:
                    return "peg(Ask,0)";
                case PricePegMode.Last:
                    return "peg(Price,0)";
                case PricePegMode.Mid:
                    return "peg(Mid,0)";
                case PricePegMode.Offset:
                    // An offset type outside Bid, Ask and Last, None included, yields null. For
                    // example, Ask with a formatted amount X gives "peg(Ask, X)".
                    switch (but.PegOffsetType)
                    {
                        default:
                        case PricePegOffsetType.None:
                            return null;
                        case PricePegOffsetType.Bid:
                            return
                                "peg(Bid, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                        case PricePegOffsetType.Ask:
                            return
                                "peg(Ask, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                        case PricePegOffsetType.Last:
                            return
                                "peg(Price, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                    }
                // Uses the same mapping as Offset, but builds a pegpct expression in place of peg.
                case PricePegMode.OffsetPT:
                    switch (but.PegOffsetType)
                    {
                        default:
                        case PricePegOffsetType.None:
                            return null;
                        case PricePegOffsetType.Bid:
                            return
                                "pegpct(Bid, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                        case PricePegOffsetType.Ask:
                            return
                                "pegpct(Ask, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                        case PricePegOffsetType.Last:
                            return
                                "pegpct(Price, " +
                                but.PegOffsetAmount.NiceFormat(null, false)
                                + ")";
                    }
            }
            // Reached only for mode values that none of the cases above handle.
            return null;
        }

        /// <summary>
        /// Sets the order's conditional type to None and unchecks both plus-leg boxes. It then
        /// calls Show with null and false on leg controls 0 and 1, and finally refreshes the
        /// conditional buttons with false.
        /// </summary>
        private void ResetConditionalLegs(object state)
        {
            CurrentOrder.ConditionalType = OrderConditionalType.None;
            cbPlusLeg1.Checked = false;
            cbPlusLeg2.Checked = false;
            LegControls[0].Show(null, false);
            LegControls[1].Show(null, false);
            UpdateConditionalButtons( false);
        }
    }
}
