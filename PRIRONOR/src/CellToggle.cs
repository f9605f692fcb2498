using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR
{
    /// <summary>
    /// Paints a two-way grid cell (Buy/Sell, Call/Put) as a switch: the short forms of both
    /// values side by side, the current one filled in its colour. StrValue is the cell's text and
    /// picks which side is on.
    /// </summary>
    public class CellToggle
    {
        private readonly string[] _values;
        private readonly string[] _short;
        private readonly Color[] _colors;
        private readonly Color _back;

        public CellToggle(string[] values, string[] shortValues, Color[] colors, Color back, string value)
        {
            _values = values;
            _short = shortValues;
            _colors = colors;
            _back = back;
            StrValue = value;
        }

        /// <summary>The cell's value, one of the values given.</summary>
        public string StrValue { get; set; }

        /// <summary>Index of the current value, -1 when it is none of them.</summary>
        public int Index
        {
            get { return Array.IndexOf(_values, StrValue); }
        }

        public void DrawCell(Graphics g, Rectangle r, Font font)
        {
            if (r.Width <= 2 || r.Height <= 2) return;
            SmoothingMode old = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int n = _values.Length;
            Rectangle box = Rectangle.Inflate(r, -2, -2);
            int w = box.Width / n;
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                for (int i = 0; i < n; i++)
                {
                    Rectangle part = new Rectangle(box.X + i * w, box.Y, i == n - 1 ? box.Right - (box.X + i * w) : w, box.Height);
                    bool on = i == Index;
                    Color c = i < _colors.Length ? _colors[i] : Color.Gray;
                    using (SolidBrush br = new SolidBrush(on ? c : _back))
                        g.FillRectangle(br, part);
                    using (Pen pn = new Pen(c))
                        g.DrawRectangle(pn, part.X, part.Y, part.Width - 1, part.Height - 1);
                    using (SolidBrush tb = new SolidBrush(on ? Color.White : c))
                        g.DrawString(i < _short.Length ? _short[i] : _values[i], font, tb, part, sf);
                }
            }
            g.SmoothingMode = old;
        }
    }
}
