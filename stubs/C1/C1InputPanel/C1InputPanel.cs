// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1InputPanel
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }

    /// <summary>A scrolling panel holding input controls.</summary>
    public class C1InputPanel : Panel
    {
        public C1InputPanel() { AutoScroll = true; }

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;

        /// <summary>How far the panel is scrolled, as a positive offset.</summary>
        public Point ScrollPosition => new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
    }

    /// <summary>Hosts a control inside an input panel; callers derive from it and draw it themselves.</summary>
    public class InputControlHost : Control
    {
    }
}
