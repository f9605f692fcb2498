/*
 * Declares the delegate type for handlers of a balance panel click.
 */
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using C1.Win.C1Command;

namespace PRIRONOR.Trading
{
    public delegate void BalancePanelClickedHandler(object sender, BalalncePanelClickedEventArgs e);
}
