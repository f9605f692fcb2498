/*
 * A RadioButton that paints extra content after the normal base paint, but only when it is in
 * button appearance, UnderlineChecked is set and UnderlineCheckedColor is not empty. In that case
 * it clears the background, redraws its text centered above a 3-pixel band at the bottom, and
 * draws a 2-pixel underline in that band while checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PRIRONOR.Util;

namespace PRIRONOR.RegWin
{
    public class C1VisualRadioButton : RadioButton
    {

        // Visual QC Attributes
        public bool UnderlineChecked { get; set; } = false;

        /// <summary>
        /// Color.Empty means no underline color, and OnPaint skips all custom drawing while the
        /// property keeps this default.
        /// </summary>
        public Color UnderlineCheckedColor { get; set; } = Color.Empty;

        /// <summary>
        /// Gates the background clear and the text redraw below; the underline is drawn whether or
        /// not this is set.
        /// </summary>
        bool docoloring = true;

        public C1VisualRadioButton() : base()
        {

        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            try
            {
                // All three conditions must hold; otherwise the base rendering is left untouched.
                if (!(UnderlineChecked && UnderlineCheckedColor != Color.Empty && Appearance == System.Windows.Forms.Appearance.Button)) return;

                // Determine if we are hovering
                Rectangle hoverRect = this.RectangleToScreen(this.ClientRectangle);
                // MousePosition is in screen coordinates, so the client rectangle is converted to
                // screen space before the hover test.
                bool isHover = hoverRect.Contains(MousePosition);

                if (docoloring)
                {
                    // Clear bk
                    if (isHover)
                    {
                        if (FlatAppearance.MouseOverBackColor != Color.Empty)
                            e.Graphics.Clear(FlatAppearance.MouseOverBackColor);
                        else
                            e.Graphics.Clear(Parent.BackColor);
                    }
                    else
                        e.Graphics.Clear(Parent.BackColor);

                    SizeF sz = e.Graphics.MeasureString(this.Text, this.Font);
                    // Centers the text horizontally, and vertically within the height minus the
                    // 3-pixel underline band; Math.Max keeps an offset at 0 when the text is
                    // larger than the control. Example: width 80 and text width 40 give x = 20,
                    // and height 24 with text height 15 give y = (24 - 15 - 3) / 2 = 3.
                    e.Graphics.DrawString(this.Text, this.Font, Paintbox.Brush(this.ForeColor), new PointF(Math.Max(0, this.Width - sz.Width) / 2.0f, Math.Max(0, this.Height - sz.Height - 3) / 2.0f));
                }

                // Underline
                if (Checked)
                    e.Graphics.DrawLine(Paintbox.Pen(UnderlineCheckedColor,2), 0, this.Height - 3, this.Width, this.Height - 3);

                return;

            }
            catch (Exception)
            {
                throw;
            }
        }


        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
        }

    }
}
