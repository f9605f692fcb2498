// Stand-in for FastColoredTextBox, which no registry here serves.
using System.Windows.Forms;

namespace FastColoredTextBoxNS
{
    /// <summary>The editor control; keeps the visual style that all editors take on.</summary>
    public class FastColoredTextBox : UserControl
    {
        public static C1.Win.C1Ribbon.VisualStyle VisualStyle { get; set; } = C1.Win.C1Ribbon.VisualStyle.Office2010Silver;
    }
}
