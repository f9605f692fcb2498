// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    /// <summary>A plain Form that keeps the visual style given to it.</summary>
    public class C1RibbonForm : Form
    {
        VisualStyle visualStyle = VisualStyle.Office2010Blue;

        public VisualStyle VisualStyle
        {
            get => visualStyle;
            set { if (visualStyle == value) return; visualStyle = value; OnVisualStyleChanged(System.EventArgs.Empty); }
        }

        public event System.EventHandler VisualStyleChanged;

        protected virtual void OnVisualStyleChanged(System.EventArgs e) => VisualStyleChanged?.Invoke(this, e);
    }
}
