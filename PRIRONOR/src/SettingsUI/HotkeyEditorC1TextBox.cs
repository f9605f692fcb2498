using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
    /// <summary>The hotkey editor's name, description and button text boxes: a text box that shows a grey watermark while empty and unfocused.</summary>
    public class HotkeyEditorC1TextBox : MTC1TextBox
    {
        private const int WM_PAINT = 0x000F;
        private string _watermark;

        public string Watermark
        {
            get { return _watermark; }
            set
            {
                _watermark = value;
                Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && !Focused && string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Watermark))
            {
                using (Graphics g = CreateGraphics())
                    TextRenderer.DrawText(g, Watermark, Font, ClientRectangle, ForeColor.Fade(BackColor, 0.6), BackColor, TextFormatFlags.Default);
            }
        }
    }
}
