using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIRONOR
{
    /// <summary>
    /// An owner-drawn trade button of the chart ribbon (BUY, BUY ASK, SELL, SELL BID): the action it
    /// runs, its colours and text, and its state at the last paint.
    /// </summary>
    public class ChartStripTradeButton
    {
        public MTShortcuts.Action ButtonType;
        public Color BackColor;
        public Color HighlightColor;
        public Color TextColor;
        public Font Font;
        public string Text;

        public bool Pressed;
        public bool Highlighted;
        public bool Disabled;
        public Color DisabledTextColor = Color.Gray;
        /// <summary>The button's size, worked out once for each pair of buttons.</summary>
        public Rectangle Rect = Rectangle.Empty;
        public SizeF TextSize = SizeF.Empty;

        public ChartStripTradeButton(MTShortcuts.Action buttonType, Color backColor, Color highlightColor, Color textColor, Font font, string text)
        {
            ButtonType = buttonType;
            BackColor = backColor;
            HighlightColor = highlightColor;
            TextColor = textColor;
            Font = font;
            Text = text;
        }

        /// <summary>Paints the button: its colour (lighter when hot, darker when pressed, grey when disabled) and its text in the middle.</summary>
        public void Draw(Graphics g, Rectangle bounds)
        {
            Color back = Disabled ? Color.FromArgb(90, 90, 90) : Pressed ? HighlightColor.Fade(Color.Black, 0.2) : Highlighted ? HighlightColor : BackColor;
            using (Brush b = new SolidBrush(back))
                g.FillRectangle(b, bounds);
            using (Pen p = new Pen(back.Fade(Color.White, 0.3)))
                g.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            using (Brush t = new SolidBrush(Disabled ? DisabledTextColor : TextColor))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(Text ?? "", Font ?? SystemFonts.DefaultFont, t, bounds, sf);
        }
    }
}
