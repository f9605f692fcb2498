using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    /// <summary>
    /// The small round buttons the DOM places on an order capsule: cancel (x), modify and
    /// confirm (check), quantity confirm, info (i) and peg. The colour follows the capsule's
    /// side (green buy, red sell), grey once filled, dark red when errored. DrawPeg draws the
    /// peg mark (B/A/L/M, a sign for an offset) that the capsule itself also shows.
    /// </summary>
    public class TradeRoundButton : Control
    {
        public enum Type
        {
            Cancel,
            Modify,
            Confirm,
            Qty,
            Info,
            Peg,
        }

        private bool _hover = false;

        public TradeRoundButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            Size = new Size(16, 16);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Type ButtonType { get; set; } = Type.Confirm;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool BuySide { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFilled { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsErrored { get; set; }

        /// <summary>The peg of the capsule, drawn by a Peg button.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PricePegMode PegType { get; set; } = PricePegMode.None;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PegOffsetAmount { get; set; }

        /// <summary>What an offset peg is offset from.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PricePegMode OffsetPeg { get; set; } = PricePegMode.Mid;

        /// <summary>Scale of the mark inside the circle (1 = the full inner area).</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float ShrinkContent { get; set; } = 0.8f;

        protected override void OnMouseEnter(EventArgs e)
        {
            _hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        private Color FillColor
        {
            get
            {
                if (IsErrored) return Color.DarkRed;
                if (IsFilled) return Color.Gray;
                return BuySide ? Color.FromArgb(0, 140, 0) : Color.FromArgb(200, 0, 0);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Color fill = _hover ? ControlPaint.Light(FillColor) : FillColor;
            using (SolidBrush br = new SolidBrush(fill))
                g.FillEllipse(br, r);
            using (Pen pn = new Pen(Color.White, 1))
                g.DrawEllipse(pn, r);

            // The mark sits in the centred square of the circle, scaled by ShrinkContent.
            float inner = (float)(Math.Min(Width, Height) * 0.6 * ShrinkContent);
            RectangleF m = new RectangleF((Width - inner) / 2f, (Height - inner) / 2f, inner, inner);
            using (Pen pn = new Pen(Color.White, Math.Max(1.5f, inner / 6f)))
            {
                switch (ButtonType)
                {
                    case Type.Cancel:
                        g.DrawLine(pn, m.Left, m.Top, m.Right, m.Bottom);
                        g.DrawLine(pn, m.Left, m.Bottom, m.Right, m.Top);
                        break;
                    case Type.Modify:
                    case Type.Confirm:
                    case Type.Qty:
                        g.DrawLines(pn, new[] { new PointF(m.Left, m.Top + m.Height * 0.55f), new PointF(m.Left + m.Width * 0.4f, m.Bottom), new PointF(m.Right, m.Top) });
                        break;
                    case Type.Info:
                        using (Font f = new Font(FontFamily.GenericSerif, Math.Max(6f, inner), FontStyle.Bold, GraphicsUnit.Pixel))
                        using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                            g.DrawString("i", f, Brushes.White, new RectangleF(0, 0, Width, Height), sf);
                        break;
                    case Type.Peg:
                        PricePegMode mode = PegType;
                        int plusminus = 0;
                        bool orderpt = false;
                        if (mode == PricePegMode.Offset || mode == PricePegMode.OffsetPT)
                        {
                            orderpt = mode == PricePegMode.OffsetPT;
                            if (PegOffsetAmount != 0) plusminus = PegOffsetAmount < 0 ? -1 : 1;
                            mode = OffsetPeg;
                        }
                        DrawPeg(g, Color.White, inner / 2f, (Width + inner) / 2f, (Height - inner) / 2f, mode, plusminus, orderpt);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a peg mark: a box of side 2*ext whose right edge is at right and top at top,
        /// holding the letter of the peg (B bid, A ask, L last, M mid). plusminus adds a small +
        /// or - at the box's right (an offset peg); orderpt puts a % under it (an offset in
        /// percent).
        /// </summary>
        public static void DrawPeg(Graphics g, Color color, float ext, float right, float top, PricePegMode peg, int plusminus, bool orderpt)
        {
            string letter;
            switch (peg)
            {
                case PricePegMode.Bid: letter = "B"; break;
                case PricePegMode.Ask: letter = "A"; break;
                case PricePegMode.Last: letter = "L"; break;
                case PricePegMode.Mid: letter = "M"; break;
                default: return;
            }
            float side = ext * 2;
            RectangleF box = new RectangleF(right - side, top, side, side);
            using (Pen pn = new Pen(color, 1))
            using (SolidBrush br = new SolidBrush(color))
            using (Font f = new Font(FontFamily.GenericSansSerif, Math.Max(5f, side * 0.8f), FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawRectangle(pn, box.X, box.Y, box.Width, box.Height);
                g.DrawString(letter, f, br, box, sf);
                if (plusminus != 0)
                {
                    float cx = box.Right + 3, cy = box.Top + 2;
                    g.DrawLine(pn, cx - 2, cy, cx + 2, cy);
                    if (plusminus > 0) g.DrawLine(pn, cx, cy - 2, cx, cy + 2);
                    if (orderpt)
                        using (Font pf = new Font(FontFamily.GenericSansSerif, Math.Max(5f, side * 0.5f), GraphicsUnit.Pixel))
                            g.DrawString("%", pf, br, box.Right, box.Top + side / 2);
                }
            }
        }
    }
}
