using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The compact ticket's small caption over a field ("Est", "Lmt", "Stp", "Disp"): a label in
    /// a font two thirds the size of its parent's, that takes its parent's colours.
    /// </summary>
    public class MTTinyLabel : Label
    {
        public MTTinyLabel()
        {
            AutoSize = false;
            TextAlign = ContentAlignment.BottomLeft;
            BackColor = Color.Transparent;
        }

        protected override void OnParentFontChanged(System.EventArgs e)
        {
            base.OnParentFontChanged(e);
            if (Parent != null) Font = new Font(Parent.Font.FontFamily, System.Math.Max(5f, Parent.Font.Size * 2 / 3), Parent.Font.Style);
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            OnParentFontChanged(e);
        }
    }
}
