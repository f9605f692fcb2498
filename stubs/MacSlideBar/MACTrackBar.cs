// Stand-in for MacSlideBar, which no registry here serves.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MacSlideBar
{
    /// <summary>
    /// A slider: a track line with a thumb, dragged (or clicked) with the mouse; Value is kept
    /// between Minimum and Maximum and each change raises ValueChanged.
    /// </summary>
    public class MACTrackBar : Control
    {
        public delegate void ValueChangedHandler(object sender, decimal value);

        int minimum, maximum = 10, value;
        Orientation orientation = Orientation.Horizontal;
        const int Thumb = 10;

        public MACTrackBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public event ValueChangedHandler ValueChanged;

        public int Minimum { get => minimum; set { minimum = value; if (maximum < value) maximum = value; Value = this.value; Invalidate(); } }
        public int Maximum { get => maximum; set { maximum = value; if (minimum > value) minimum = value; Value = this.value; Invalidate(); } }

        public int Value
        {
            get => value;
            set
            {
                int v = Math.Max(minimum, Math.Min(maximum, value));
                if (v == this.value) return;
                this.value = v;
                Invalidate();
                ValueChanged?.Invoke(this, v);
            }
        }

        public Orientation Orientation { get => orientation; set { orientation = value; Invalidate(); } }
        public Color TrackerColor { get; set; } = Color.Blue;
        public Color TrackLineColor { get; set; } = Color.Gray;
        /// <summary>
        /// TickColor is only stored: this stub draws no tick marks, unlike the MACTrackBar control,
        /// which draws its ticks in this color.
        /// </summary>
        public Color TickColor { get; set; } = Color.DarkGray;
        public Color BorderColor { get; set; } = Color.Empty;

        int Length => (orientation == Orientation.Horizontal ? ClientSize.Width : ClientSize.Height) - Thumb;

        int PositionOf(int v) => maximum == minimum ? 0 : (int)((long)(v - minimum) * Length / (maximum - minimum));

        int ValueAt(Point p)
        {
            int pos = (orientation == Orientation.Horizontal ? p.X : ClientSize.Height - p.Y) - Thumb / 2;
            if (Length <= 0) return minimum;
            return minimum + (int)Math.Round((double)Math.Max(0, Math.Min(Length, pos)) * (maximum - minimum) / Length);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int pos = PositionOf(value);
            using (var line = new Pen(TrackLineColor, 2))
            using (var thumb = new SolidBrush(TrackerColor))
            {
                if (orientation == Orientation.Horizontal)
                {
                    int y = ClientSize.Height / 2;
                    g.DrawLine(line, Thumb / 2, y, ClientSize.Width - Thumb / 2, y);
                    g.FillRectangle(thumb, pos, 1, Thumb, Math.Max(1, ClientSize.Height - 2));
                }
                else
                {
                    int x = ClientSize.Width / 2;
                    g.DrawLine(line, x, Thumb / 2, x, ClientSize.Height - Thumb / 2);
                    g.FillRectangle(thumb, 1, ClientSize.Height - Thumb - pos, Math.Max(1, ClientSize.Width - 2), Thumb);
                }
            }
            if (!BorderColor.IsEmpty)
                using (var b = new Pen(BorderColor)) g.DrawRectangle(b, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) { Capture = true; Value = ValueAt(e.Location); }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Capture && e.Button == MouseButtons.Left) Value = ValueAt(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Capture = false;
        }
    }
}
