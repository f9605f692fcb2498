/*
 * A Button that keeps its own checked state and paints itself from configurable colors for the
 * unchecked, checked, hover and pressed looks. Each color setter repaints the button. Mouse
 * handlers choose CurrentBackColor, and OnPaint picks the fill, border and text color by comparing
 * that value with the configured colors. A mouse release toggles Checked, and buttons sharing a
 * nonzero Group under the same parent behave like radio buttons; CheckedChanged is raised after
 * each toggle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Security.Permissions;
using PRIRONOR.Util;

namespace PRIRONOR.RegWin
{
    /// <summary>
    /// Checked changes through the property or a mouse release; setting the property in code
    /// repaints the button but does not raise CheckedChanged.
    /// </summary>
    public class MTCheckButton : Button
    {
        Color _hoverback;
        Color _hoverfore;

        Color _uncheckedback;
        Color _uncheckedfore;
        Color _uncheckedborder;

        /// <summary>
        /// Center and edge colors of the radial gradient used for the checked fill in the resting
        /// state.
        /// </summary>
        Color _checkedBack1;
        Color _checkedBack2;
        Color _checkedBorderColor;
        Color _checkedForeColor;

        /// <summary>
        /// Background color for the next paint. OnPaint reads equality with Color_BackUnchecked as
        /// the resting state and equality with Color_HoverBack as hovered.
        /// </summary>
        Color CurrentBackColor;
        Color CurrentForeColor;

        private bool _checked = false;

        public MTCheckButton()
            : base()
        {
            // Applies fixed defaults through the properties, so Color_BackUnchecked's setter also
            // makes CurrentBackColor start as black.
            InitColors();
        }
 

        /// <summary>
        /// This property denotes, wether the button has been turned on or off.
        /// </summary>
        [Description("Checked/unchecked")]
        [Category("Data")]
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Only stores and repaints; CheckedChanged is raised from OnMouseUp, not here.
                _checked = value;
                Invalidate();
            }
        }


        /// <summary>
        /// Zero means the button stands alone; equal nonzero values among buttons with the same
        /// parent make an exclusive set in OnMouseUp.
        /// </summary>
        public int Group { get; set; }

        public bool Intraday { get; set; }

        private void InitColors()
        {
            Color_BackUnchecked = Color.Black;
            Color_BorderChecked = Color.Gray;
            Color_BorderUnchecked = Color.Silver;
            Color_CheckedBack1 = Color.Gray;
            Color_CheckedBack2 = Color.Silver;
            Color_ForeChecked = Color.Black;
            Color_HoverBack = Color.LightGray;
            Color_ForeUnchecked = Color.White;
        }

        /// <summary>
        /// Replaces all nine color properties with theme colors, overriding the fixed defaults.
        /// Setting Color_BackUnchecked also resets CurrentBackColor, so the button returns to its
        /// resting look.
        /// </summary>
        public void InitColorsFromTheme()
        {
            // variables
            Color_BackUnchecked = MTThemes.GetColor(Theme_Color.ButtonBackColor);
            Color_ForeUnchecked = MTThemes.GetColor(Theme_Color.ButtonForeColor);
            Color_BorderUnchecked = MTThemes.GetColor(Theme_Color.ButtonBorderColor);
            Color_BorderChecked = MTThemes.GetColor(Theme_Color.ButtonCheckedBorderColor);
            Color_CheckedBack1 = MTThemes.GetColor(Theme_Color.ButtonCheckedBackColor);
            Color_CheckedBack2 = MTThemes.GetColor(Theme_Color.ButtonCheckedBackColor2);
            Color_ForeChecked = MTThemes.GetColor(Theme_Color.ButtonCheckedForeColor);
            Color_HoverBack = MTThemes.GetColor(Theme_Color.ButtonHotColor);
            Color_HoverFore = MTThemes.GetColor(Theme_Color.ButtonHotForeColor);

        }
        public Color Color_HoverBack
        {
            get
            {
                return _hoverback;
            }
            set
            {
                _hoverback = value;
                Invalidate();
            }
        }

        public Color Color_HoverFore
        {
            get
            {
                return _hoverfore;
            }
            set
            {
                _hoverfore = value;
                Invalidate();
            }
        }

        public Color Color_BackUnchecked
        {
            get
            {
                return _uncheckedback;
            }
            set
            {
                _uncheckedback = value;
                // Also updates the color in use, so the new unchecked background shows at once,
                // even while the pointer is over the button.
                CurrentBackColor = _uncheckedback;
                Invalidate();
            }
        }

        public Color Color_ForeUnchecked
        {
            get
            {
                return _uncheckedfore;
            }
            set
            {
                _uncheckedfore = value;
                Invalidate();
            }
        }

        public Color Color_BorderUnchecked
        {
            get
            {
                return _uncheckedborder;
            }
            set
            {
                _uncheckedborder = value;
                Invalidate();
            }
        }
        public Color Color_CheckedBack1
        {
            get
            {
                return _checkedBack1;
            }
            set
            {
                _checkedBack1 = value;
                Invalidate();
            }
        }

        public Color Color_CheckedBack2
        {
            get
            {
                return _checkedBack2;
            }
            set
            {
                _checkedBack2 = value;
                Invalidate();
            }
        }

        public Color Color_ForeChecked
        {
            get
            {
                return _checkedForeColor;
            }
            set
            {
                _checkedForeColor = value;
                Invalidate();
            }
        }
        public Color Color_BorderChecked
        {
            get
            {
                return _checkedBorderColor;
            }
            set
            {
                _checkedBorderColor = value;
                Invalidate();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Hover look. OnPaint then uses a solid hover fill and the hover text color, even when
            // the button is checked.
            CurrentBackColor = Color_HoverBack;
            CurrentForeColor = Color_HoverFore;
            Invalidate();
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Returns to the resting color. The checked look is not stored here; OnPaint derives
            // it from Checked.
            CurrentBackColor = Color_BackUnchecked;
            CurrentForeColor = Color_ForeUnchecked;
            Invalidate();
        }
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            // Pressed look: the color returned by ColorExtensions.Fade for the hover back color,
            // white and 0.30. This color matches neither resting nor hover, so OnPaint fills solid
            // and uses the checked or unchecked text color.
            CurrentBackColor = ColorExtensions.Fade(Color_HoverBack, Color.White, 0.30);
            CurrentForeColor = Color_HoverFore;
            Invalidate();
        }
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            // Goes back to resting colors on release, even while the pointer is still over the
            // button.
            CurrentBackColor = Color_BackUnchecked;
            CurrentForeColor = Color_ForeUnchecked;
            
            // A standalone button toggles on every release. A grouped button reacts only when
            // unchecked, so clicking the checked member of a group changes nothing and raises no
            // event.
            if (Group == 0 || !Checked)
            {

                Checked = !Checked;
                Invalidate();
                if (Group != 0) // uncheck others if group
                {
                    // Group members are looked up only in Parent.Controls, so buttons with equal
                    // Group values in different containers do not affect each other.
                    foreach (Control ctrl in Parent.Controls)
                    {
                        if (ctrl is MTCheckButton && ctrl != this)
                        {
                            if ((ctrl as MTCheckButton).Group == Group)
                            {
                                (ctrl as MTCheckButton).Checked = false;
                                (ctrl as MTCheckButton).Invalidate();
                            }
                        }
                    }
                }

                // Copying the delegate to a local before the null test keeps a handler that
                // unsubscribes in between from causing a null call.
                EventHandler handler = CheckedChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {         
            Rectangle rc = new Rectangle(0, 0, Width, Height);
            // The gradient is drawn only when the button is checked and in the resting state;
            // while hovered or pressed, the solid current color is used even if checked.
            if (Checked && CurrentBackColor == Color_BackUnchecked)
            {
                using (SolidBrush b = new SolidBrush(CurrentBackColor))
                {
                    pevent.Graphics.FillRectangle(b, rc);
                }


                using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    gp.AddRectangle(rc);
                    using (System.Drawing.Drawing2D.PathGradientBrush pthGrBrush = new System.Drawing.Drawing2D.PathGradientBrush(gp))
                    {

                        // Builds a radial blend from Color_CheckedBack1 at the center to
                        // Color_CheckedBack2 at the rectangle's edges.
                        pthGrBrush.CenterPoint = new PointF(rc.Width / 2f, rc.Height / 2f);
                        pthGrBrush.CenterColor = Color_CheckedBack1;
                        

                        pthGrBrush.SurroundColors = new Color[] { Color_CheckedBack2 };
                        // A focus scale of (0,0) shrinks the solid center area to a single point,
                        // so the blend starts right at the center.
                        pthGrBrush.FocusScales = new PointF(0, 0);

                        pevent.Graphics.FillRectangle(pthGrBrush, rc);
                    }
                }
            }
            else
            {
                using (SolidBrush b = new SolidBrush(CurrentBackColor))
                {
                    pevent.Graphics.FillRectangle(b, rc);
                }
            }
            // The border color depends only on Checked, not on hover or press.
            using (Pen p = new Pen(Checked ? Color_BorderChecked : Color_BorderUnchecked))
            {
                // DrawRectangle covers width+1 by height+1 pixels, so 1 is subtracted to keep the
                // right and bottom edges visible. Example: a 100x30 button gets a border from
                // (0,0) to (99,29).
                pevent.Graphics.DrawRectangle(p, new Rectangle(rc.Left, rc.Top, rc.Width - 1, rc.Height - 1));
            }

            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            // The text is centered both ways in the full rectangle. It uses the hover text color
            // while hovered, and otherwise the checked or unchecked text color.
            MyTextRenderer.DrawText(pevent.Graphics, this.Text,
                Font,
                rc,
                CurrentBackColor == Color_HoverBack ? Color_HoverFore : (Checked ? Color_ForeChecked : Color_ForeUnchecked),
                flags);


            
        }

        /// <summary>
        /// Raised only from OnMouseUp, after Checked and any group siblings are updated; the sender
        /// is the clicked button.
        /// </summary>
        public event EventHandler CheckedChanged;
    }
}
