using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;


namespace PRIRONOR
{
    public partial class OptionRiskWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {

        /// <summary>
        /// Which element a mouse press grabbed. None means no drag is in progress.
        /// </summary>
        private enum Drag
        {
            None,
            Chart,      // clicked and dragged the chart
            Legend,     // moving the legend box
            Gear,       // moving the gear
            Trace       // clicked or moved with the button down.

        }


    }
}
