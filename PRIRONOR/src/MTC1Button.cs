/*
 * Subclasses the C1 button to add two custom ways of painting and to make a right-button release
 * raise Click. Painting depends on two public flags. CenterTextOnColoredButton is checked first,
 * so it wins when both flags are set. For the right-button behavior, _clickHandled is cleared on
 * every mouse-down and set by OnClick and OnMouseClick. On a right-button release over the
 * control, Click and MouseClick are raised only if neither ran during that press.
 */
using C1.Win.C1Input;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class MTC1Button : C1Button
    {
        /// <summary>
        /// Cleared in OnMouseDown and set in OnClick or OnMouseClick. OnMouseUp reads it to avoid
        /// raising a second click for a press the base class already reported.
        /// </summary>
        bool _clickHandled = false;
        public bool CenterTextOnColoredButton = false;
        public bool ForLocateReserve = false;
        public Color GridLineColor = Color.Empty;

        public MTC1Button() : base()
        {

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (CenterTextOnColoredButton)
            {
                base.OnPaint(e);
                // Bounds is moved to the origin so the rectangle is in control coordinates. For
                // example, a 100x30 button becomes (1,1) 97x27 after the shrink and inset below,
                // which keeps a one-pixel ring of the base paint.
                var r = base.Bounds;
                r.X = r.Y = 0;
                using (SolidBrush sBack = new SolidBrush(this.BackColor))
                using (SolidBrush sText = new SolidBrush(this.ForeColor))
                {
                    r.Width--;
                    r.Height--;
                    r.Inflate(-1, -1);
                    e.Graphics.FillRectangle(sBack, r);

                    // Half the measured text size is taken from the centre of the filled area, so
                    // the text is centred both ways over the fill.
                    SizeF s = Text.Measure(Font);
                    var textY = (r.Center().Y - s.Height / 2);
                    var textX = (r.Center().X - s.Width / 2);
                    e.Graphics.DrawString(Text, Font, sText, textX, textY);

                }
            }
            else if (ForLocateReserve)
            {
                using (SolidBrush sBack = new SolidBrush(this.BackColor))
                using (SolidBrush sText = new SolidBrush(this.ForeColor))
                using (Pen grid = new Pen(GridLineColor))
                {
                    // Drawing is based on the client rectangle, so a partial repaint lays text,
                    // image and line out against the whole button.
                    var r = ClientRectangle;
                    // Unlike the other branch, base.OnPaint is never called here, so only this
                    // fill, right-aligned text, left image and bottom line are drawn, inset 5
                    // pixels left and right and 2 top and bottom.
                    r.Inflate(-5, -2);
                    e.Graphics.FillRectangle(sBack, r);

                    SizeF s = Text.Measure(Font);
                    // The text ends 4 pixels before the right edge and is centred vertically on
                    // the full client area.
                    e.Graphics.DrawString(Text, Font,
                                          sText,
                                          ClientRectangle.Right - 4 - s.Width,
                                          ClientRectangle.Center().Y - s.Height / 2);
                    e.Graphics.DrawImage(Image,
                                         ClientRectangle.Left + 1,
                                         ClientRectangle.Center().Y - Image.Height / 2);
                    // Draws a one-pixel line across the last pixel row in GridLineColor.
                    e.Graphics.DrawLine(grid, ClientRectangle.X, ClientRectangle.Bottom - 1, ClientRectangle.Right, ClientRectangle.Bottom - 1);
                }
            }
            else
                base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // Reset on every press so a click recorded by an earlier press can't suppress the
            // right-button click for this one.
            _clickHandled = false;
            base.OnMouseDown(mevent);
        }


        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // The base handler runs first, so any click it raises sets _clickHandled before the
            // check below.
            base.OnMouseUp(mevent);
            if (mevent.Button == MouseButtons.Right)
            {
                // Both the control area and the pointer are converted to screen coordinates. A
                // release after dragging off the button does not count as a click.
                Rectangle screenRect = this.RectangleToScreen(this.ClientRectangle);
                Point mevtPt = this.PointToScreen(mevent.Location);
                if (screenRect.Contains(mevtPt))
                {
                    if (!_clickHandled)
                    {
                        // OnClick sets _clickHandled itself, but the check has already passed, so
                        // OnMouseClick still runs in this same release.
                        this.OnClick(EventArgs.Empty);
                        OnMouseClick(mevent);
                    }
                }
            }
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            _clickHandled = true;
            base.OnMouseClick(e);
        }

        protected override void OnClick(EventArgs e)
        {
            _clickHandled = true;
            base.OnClick(e);
        }
    }
}
