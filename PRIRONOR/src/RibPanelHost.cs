using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;

namespace PRIRONOR
{
    /// <summary>
    /// A ribbon (or status bar) item that hosts ordinary controls on a panel, e.g. a status LED
    /// picture box among the ribbon's own items.
    /// </summary>
    public class RibPanelHost : RibbonItem
    {
        public RibPanelHost()
        {
            Panel = new Panel { Size = new Size(16, 16), BackColor = Color.Transparent };
        }

        /// <summary>The panel the hosted controls sit on.</summary>
        public Panel Panel { get; private set; }

        /// <summary>Puts a control on the host; the host grows to hold it.</summary>
        public void Add(Control control)
        {
            Panel.Controls.Add(control);
            Panel.Size = new Size(System.Math.Max(Panel.Width, control.Right), System.Math.Max(Panel.Height, control.Bottom));
        }
    }
}
