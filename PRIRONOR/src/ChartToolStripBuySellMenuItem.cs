/*
 * Draws a menu row as two colored halves labeled BUY and SELL and reports which half the mouse was
 * last on. Mouse moves and presses both store the pointer X, and moves also repaint so the hover
 * shading follows the pointer. WhichPressed and OnPaint both split at Width / 2, so the reported
 * half matches the shaded one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// The chart menu's first item: one row split into BUY (left half) and SELL (right half). WhichPressed
    /// tells which half the mouse was on when the item was clicked.
    /// </summary>
    public class ChartToolStripBuySellMenuItem : ToolStripMenuItem
    {
        private int _lastMouseX = 0;

        public ChartToolStripBuySellMenuItem() : base("BUY / SELL")
        {
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            _lastMouseX = e.X;
            base.OnMouseMove(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _lastMouseX = e.X;
            base.OnMouseDown(e);
        }

        /// <summary>Chart_Buy for the left half, Chart_Sell for the right.</summary>
        public MTShortcuts.Action WhichPressed()
        {
            // With a Width of 100 the split is at 50, so X 49 gives Chart_Buy and X 50 gives
            // Chart_Sell. Before any mouse event X is 0, which reports the left half.
            return _lastMouseX < Width / 2 ? MTShortcuts.Action.Chart_Buy : MTShortcuts.Action.Chart_Sell;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = new Rectangle(Point.Empty, Size);
            int half = r.Width / 2;
            // With a Width of 100, BUY covers X 2 to 48 and SELL covers 51 to 97, which leaves
            // gaps at both edges and in the middle.
            Rectangle buy = new Rectangle(r.Left + 2, r.Top + 1, half - 3, r.Height - 2);
            Rectangle sell = new Rectangle(r.Left + half + 1, r.Top + 1, r.Width - half - 3, r.Height - 2);
            // Hover shading applies only while the item is Selected. The hovered half uses a fade
            // of 0.2 instead of 0.4.
            bool overBuy = Selected && _lastMouseX < half;
            bool overSell = Selected && _lastMouseX >= half;
            using (Brush b = new SolidBrush(overBuy ? Color.Lime.Fade(Color.Black, 0.2) : Color.Lime.Fade(Color.Black, 0.4)))
                e.Graphics.FillRectangle(b, buy);
            using (Brush s = new SolidBrush(overSell ? Color.Red.Fade(Color.Black, 0.2) : Color.Red.Fade(Color.Black, 0.4)))
                e.Graphics.FillRectangle(s, sell);
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (Font f = new Font(Font, FontStyle.Bold))
            {
                e.Graphics.DrawString("BUY", f, Brushes.White, buy, sf);
                e.Graphics.DrawString("SELL", f, Brushes.White, sell, sf);
            }
        }
    }
}
