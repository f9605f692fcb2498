// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Windows.Forms;

namespace C1.Win.C1Sizer
{
    /// <summary>A container panel that lays out its children.</summary>
    public class C1Sizer : Panel
    {
        public bool AutoSizeMode2 { get; set; }
    }
}
