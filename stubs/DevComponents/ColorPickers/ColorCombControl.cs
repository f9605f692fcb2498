// Stand-in for DevComponents DotNetBar, which no registry here serves: the colour comb picker.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.ColorPickers
{
    /// <summary>A colour picker control: keeps the selected colour and tells when it changes.</summary>
    public class ColorCombControl : Control
    {
        private Color selectedColor = Color.Empty;

        public event EventHandler SelectedColorChanged;

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (selectedColor == value) return;
                selectedColor = value;
                Invalidate();
                SelectedColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var b = new SolidBrush(selectedColor.IsEmpty ? BackColor : selectedColor))
                e.Graphics.FillRectangle(b, ClientRectangle);
        }
    }
}
