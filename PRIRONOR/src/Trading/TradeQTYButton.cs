/*
 * Draws a flat button as a polygon with its two top corners cut off, and tracks hover and
 * selection state to choose how it is painted. Mouse enter and leave set the hover flag, and
 * setting Selected stores the flag; each of these repaints at once. On every paint, the control's
 * Region is rebuilt from a slightly wider outline, and then the border polygon is filled, outlined
 * and labelled. When the button is selected, or is not hovered, it uses the plain selected or
 * unselected colours. Otherwise, or whenever AlwaysHoverBackground is set, it uses the hover
 * colours.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Descendent of MTC1Button that mimics the trading buttons
    /// </summary>
    public class TradeQTYButton : MTC1Button
    {
        /// <summary>
        /// Set only by the mouse enter and leave handlers, and read by OnPaint.
        /// </summary>
        private bool _hover = false;
        private bool _selected = false;

        /// <summary>
        /// Default color palette
        /// </summary>
        public Color SelectedBack = Color.Black;
        public Color SelectedFore = Color.White;
        public Color UnselectedBack = Color.Silver;
        public Color UnselectedFore = Color.Gray;

        /// <summary>
        /// Hover color palette
        /// </summary>
        public Color HoverFill = Color.Empty;
        public Color HoverText = Color.Black;

        public bool IgnoreClick { get; set; }
        public bool AlwaysHoverBackground { get; set; }

        public TradeQTYButton()
        {
            MouseEnter += MyMouseEnter;
            MouseLeave += MyMouseLeave;
            TabStop = false;
        }

        ~TradeQTYButton()
        {
            MouseEnter -= MyMouseEnter;
            MouseLeave -= MyMouseLeave;
        }

        private void MyMouseEnter(object sender, EventArgs e)
        {
            _hover = true;
            Refresh();
        }

        private void MyMouseLeave(object sender, EventArgs e)
        {
            _hover = false;
            Refresh();
        }

        /// <summary>
        /// The setter repaints even when the value does not change.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GraphicsPath path = new GraphicsPath();
            // Keeping the border's right edge at Width - 1 keeps it on the last visible pixel
            // column. For Width 40, w is 39, the border's right edge is at 39, and the clip
            // outline's right edge is at 40.
            var w = Width - 1;

            Point[] shape = new Point[]
            {
                // 40%/60% legacy trading button shape
                new Point(0, 3),
                new Point(3, 0),
                new Point(w-2, 0),
                new Point(w+1, 3),
                new Point(w+1, Height),
                new Point(0, Height),
                new Point(0, 3)
            };


            // A closed figure: Mono's GDI+ makes an open one (AddLines) an empty region, and the
            // button draws blank from its second paint on. The clip region uses the wider outline
            // (right edge at Width) so the border drawn one pixel inside it is not cut off.
            path.AddPolygon(shape);
            Region = new Region(path);

            // 40%/60% Offset of the legacy trading button
            shape = new Point[]
            {
                new Point(0, 3),
                new Point(3, 0),
                new Point(w-3, 0),
                new Point(w, 3),
                new Point(w, Height),
                new Point(0, Height),
                new Point(0, 3)
            };


            var colorEnd1 = Color.FromArgb(253, 245, 208);
            var colorStart2 = Color.FromArgb(250, 227, 160);
            var colorEnd2 = Color.FromArgb(253, 212, 89);
            var colorStart3 = Color.FromArgb(254, 225, 145);

            var textSize = Text.Measure(Font);
            var graphic = e.Graphics;
            var borderLine = Paintbox.Pen(SelectedBack, 1);
            // Selection wins over hover: a hovered, selected button still paints SelectedBack,
            // unless AlwaysHoverBackground forces the hover look.
            if(!AlwaysHoverBackground && (!_hover || _selected))
            {
                using (var currentBackBrush = new SolidBrush(_selected ? SelectedBack : UnselectedBack))
                {

                    var currentTextBrush = Paintbox.Brush(_selected ? SelectedFore : UnselectedFore);

                    graphic.FillPolygon(currentBackBrush, shape);
                    graphic.DrawPolygon(borderLine, shape);
                    // Centres the text from its measured size. For Width 40 and a text width of
                    // 20, x is 20 - 10 = 10.
                    graphic.DrawString(Text, Font, currentTextBrush, Width / 2 - (textSize.Width / 2), Height / 2 - (textSize.Height / 2));
                }
            }
            else
            {
                Brush currentBackBrush;
                // The gradient runs top to bottom across the paint event's clip rectangle.
                if (HoverFill == Color.Empty) currentBackBrush = new LinearGradientBrush(e.ClipRectangle, colorEnd1, colorEnd2, LinearGradientMode.Vertical);
                else currentBackBrush = new SolidBrush(HoverFill);

                var currentTextBrush = Paintbox.Brush(HoverText);
                var blend = new ColorBlend();
                // The repeated 0.5 makes a hard colour step at mid-height, so the top half blends
                // colorEnd1 to colorStart2 and the bottom half blends colorEnd2 to colorStart3.
                blend.Positions = new[] { 0, 0.5f, 0.5f, 1 };
                blend.Colors = new[] { colorEnd1, colorStart2, colorEnd2, colorStart3 };
                // InterpolationColors replaces the two colours passed to the constructor. A solid
                // HoverFill brush skips this step.
                if (currentBackBrush is LinearGradientBrush)
                    (currentBackBrush as LinearGradientBrush).InterpolationColors = blend;

                graphic.FillPolygon(currentBackBrush, shape);
                graphic.DrawPolygon(borderLine, shape);
                graphic.DrawString(Text, Font, currentTextBrush, Width / 2 - (textSize.Width / 2), Height / 2 - (textSize.Height / 2));
                // Only this brush is created in this branch, so only it is disposed here.
                currentBackBrush.Dispose();
            }
        }
    }
}
