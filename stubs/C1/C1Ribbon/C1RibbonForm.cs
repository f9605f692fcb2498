// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    /// <summary>A plain Form that keeps the visual style given to it.</summary>
    public class C1RibbonForm : Form
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
    }
}
