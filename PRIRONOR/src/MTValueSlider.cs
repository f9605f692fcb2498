/*
 * Keeps the value clamped to the range and maps it to and from a pixel position on a track whose
 * ends are set by the label widths. Min and Max keep Min ≤ Max and re-clamp the value without
 * raising ValueChanged. Value, mouse and key input all go through SetValue, which clamps, repaints
 * and notifies only when the value really moves. Painting and hit testing both read Track, so they
 * always agree on where the line is.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// A price slider between two quotes (e.g. bid to ask): a line with pips at the ends and the
    /// middle, labelled MinText, MidText and MaxText, and a knob at Value. Dragging or clicking
    /// moves the value in SmallIncrement steps, Page Up/Down in LargeIncrement steps; the value
    /// always stays between Min and Max and ValueChanged is raised when it moves.
    /// </summary>
    public class MTValueSlider : Control
    {
        /// <summary>
        /// SetValue keeps _value inside [_min, _max] at all times.
        /// </summary>
        private decimal _min = 0m, _max = 1m, _value = 0m;
        /// <summary>
        /// Only grows, so the track does not shift each time MaxText gets shorter;
        /// ResetMaxRightWidth sets it back to zero.
        /// </summary>
        private int _maxRightWidth = 0;
        /// <summary>
        /// Set by a left-button press and cleared by any button release; mouse moves change the
        /// value only while it is set.
        /// </summary>
        private bool _dragging = false;

        public event EventHandler ValueChanged;

        public MTValueSlider()
        {
            // Selectable lets Focus() take keyboard focus for the arrow keys, and ResizeRedraw
            // repaints on resize because the track depends on Width.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        [DefaultValue(typeof(decimal), "0.01")] public decimal SmallIncrement { get; set; } = 0.01m;
        [DefaultValue(typeof(decimal), "0.05")] public decimal LargeIncrement { get; set; } = 0.05m;
        public string MinText { get; set; } = "";
        public string MidText { get; set; } = "";
        public string MaxText { get; set; } = "";
        public Color LineColor { get; set; } = Color.Gray;
        public Color PipColor { get; set; } = Color.DimGray;

        public decimal Min
        {
            get { return _min; }
            // Raising Min above Max pulls Max up with it, e.g. Max 1.10 and Min set to 1.20 gives
            // a range of 1.20 to 1.20 and a value of 1.20; the re-clamp passes notify false, so
            // range changes raise no event.
            set { _min = value; if (_max < _min) _max = _min; SetValue(_value, false); Invalidate(); }
        }

        public decimal Max
        {
            get { return _max; }
            set { _max = value; if (_min > _max) _min = _max; SetValue(_value, false); Invalidate(); }
        }

        public decimal Value
        {
            get { return _value; }
            set { SetValue(value, true); }
        }

        /// <summary>Forgets the widest right label seen, so the layout fits the current one.</summary>
        public void ResetMaxRightWidth()
        {
            _maxRightWidth = 0;
            Invalidate();
        }

        private void SetValue(decimal v, bool notify)
        {
            // The clamp comes first, so a step past either end lands on the end. The equality
            // check then skips the repaint and event, e.g. pressing Right while already at Max.
            if (v < _min) v = _min;
            if (v > _max) v = _max;
            if (v == _value) return;
            _value = v;
            Invalidate();
            if (notify) ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private Rectangle Track
        {
            get
            {
                // The right label width is remembered as a maximum. With MinText 40 px, MaxText 50
                // px and Width 200, the track starts at x 46 and is 200 - 40 - 50 - 12 = 98 px
                // wide, but never less than 10.
                int right = Math.Max(_maxRightWidth, TextRenderer.MeasureText(MaxText ?? "", Font).Width);
                _maxRightWidth = right;
                int left = TextRenderer.MeasureText(MinText ?? "", Font).Width;
                return new Rectangle(left + 6, Height / 2, Math.Max(10, Width - left - right - 12), 1);
            }
        }

        private int ValueToX(decimal v)
        {
            Rectangle t = Track;
            // With an empty range there is nothing to divide by, so the knob sits at the middle
            // pip.
            if (_max == _min) return t.Left + t.Width / 2;
            // Linear mapping, truncated to whole pixels: Min 1.10, Max 1.20, value 1.15 on a 98 px
            // track gives Left + 49.
            return t.Left + (int)((v - _min) * t.Width / (_max - _min));
        }

        private decimal XToValue(int x)
        {
            Rectangle t = Track;
            // Guards the division below; any position then reads as Min.
            if (_max == _min || t.Width == 0) return _min;
            decimal v = _min + (x - t.Left) * (_max - _min) / t.Width;
            // Snapped to the small step counted from Min.
            if (SmallIncrement > 0) v = _min + Math.Round((v - _min) / SmallIncrement) * SmallIncrement;
            return v;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // UserPaint with AllPaintingInWmPaint leaves no background erase, so the whole surface
            // is cleared here.
            g.Clear(BackColor);
            Rectangle t = Track;
            using (Pen line = new Pen(LineColor, 2))
                g.DrawLine(line, t.Left, t.Top, t.Right, t.Top);
            using (Pen pip = new Pen(PipColor))
            {
                // Pips at the left end, the middle and the right end, each reaching 4 px above and
                // below the line.
                foreach (int x in new[] { t.Left, t.Left + t.Width / 2, t.Right })
                    g.DrawLine(pip, x, t.Top - 4, x, t.Top + 4);
            }
            // MinText starts at x 0, which is why the track starts at its width plus 6. MaxText
            // starts 6 px past the right end, inside the width reserved for it.
            TextRenderer.DrawText(g, MinText, Font, new Point(0, t.Top - Font.Height / 2), ForeColor);
            TextRenderer.DrawText(g, MaxText, Font, new Point(t.Right + 6, t.Top - Font.Height / 2), ForeColor);
            if (!string.IsNullOrEmpty(MidText))
            {
                Size ms = TextRenderer.MeasureText(MidText, Font);
                // Centred over the middle pip and raised above the knob, but never above the top
                // edge.
                TextRenderer.DrawText(g, MidText, Font, new Point(t.Left + t.Width / 2 - ms.Width / 2, Math.Max(0, t.Top - 6 - ms.Height)), ForeColor);
            }
            int kx = ValueToX(_value);
            // 8 by 12 knob centred on the value's x and on the line.
            Rectangle knob = new Rectangle(kx - 4, t.Top - 6, 8, 12);
            using (SolidBrush br = new SolidBrush(ForeColor))
                g.FillRectangle(br, knob);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            // Focus is taken on a click, so the keys then reach OnKeyDown.
            Focus();
            _dragging = true;
            // A click jumps straight to the snapped value under the pointer, and later moves
            // follow it while the button is held.
            SetValue(XToValue(e.X), true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging) SetValue(XToValue(e.X), true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                // Arrow keys would otherwise move focus between controls; returning true delivers
                // them to OnKeyDown.
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                // Left and Down step down and Right and Up step up by SmallIncrement; SetValue
                // stops the value at the range ends.
                case Keys.Left: case Keys.Down: SetValue(_value - SmallIncrement, true); break;
                case Keys.Right: case Keys.Up: SetValue(_value + SmallIncrement, true); break;
                case Keys.PageDown: SetValue(_value - LargeIncrement, true); break;
                case Keys.PageUp: SetValue(_value + LargeIncrement, true); break;
            }
        }
    }
}
