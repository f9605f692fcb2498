/*
 * Builds a fixed sample hard-to-borrow locate offer and shows it as a non-modal Yes/No task dialog
 * owned by the dashboard window, with share count, price, rate and account written into the text
 * rather than taken from live data.
 */
using System.Windows.Forms;

using Newtonsoft.Json;

using PRIRONOR.TaskDialog;
using static PRIRONOR.TaskDialog.TaskDialog;

using PRIRONOR.Config;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;
using System.Net.WebSockets;
using C1.Win.C1Command;
using Microsoft.Web.WebView2.Core;

namespace PRIRONOR
{
    public partial class DashboardUC : BaseWinEditor, PRIRONOR.Config.IContentWin
    {
        sealed class my
        {
            /// <summary>
            /// Set this before calling ShowLocateResultTest, because it becomes the dialog's owner.
            /// </summary>
            public MTDashboard MainWin;

            internal void ShowLocateResultTest(object a)
            {
                TaskDialogParams inparam = new TaskDialogParams();
                inparam.EventID = "DASHBOARDTEST";
                // Together with EventID, this sets that a second request under the same id is
                // ignored.
                inparam.DuplicateEventHandling = DupEventAction.IGNORE_EVENT;
                inparam.Owner = MainWin;
                // Gives the title "ChartPattern Trader HTB Locate Result".
                inparam.Title = string.Format("{0} HTB Locate Result", "ChartPattern Trader");
                inparam.MainInstruction =
                    "For the request for locating 100 shares of TSLA to short for account 1111111 the offer is:\r\n" +
                    " 0.1 USD per share (total 1 USD). \r\n" +
                    "The borrow rate for this would be $2. \r\n" +
                    "You have 5 minutes to accept or decline the offer.";
                // Breaks its line with an HTML-style tag, while MainInstruction above uses CRLF
                // breaks.
                inparam.Content = "What would you <BR>like to do?";
                inparam.Buttons = eTaskDialogButtons.YesNo;
                inparam.MainIcon = eSysIcons.Information;
                inparam.FooterIcon = eSysIcons.Warning;
                inparam.DefaultIndex = 0;
                inparam.IsModal = false;
                var res = TaskDialog.TaskDialog.ShowTaskDialogBox(inparam);
            }
        }
    }
}
