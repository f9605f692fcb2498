using System.Drawing;

using System.Windows.Forms;

namespace PRIRONOR.Util
{
    /// <summary> Helper to render text inside a label </summary>
    public static class MyTextRenderer
    {
        /// <summary>
        /// Measures the text using the specified couple of paramters
        /// </summary>
        /// <param name="text">The text to measure</param>
        /// <param name="font">The font that is to be applied</param>
        /// <returns>The size of the measured text</returns>
        public static Size MeasureText(string text, Font font)
        {
            // This is GDI measurement, matching the DrawText overloads here. Sizes from
            // Graphics.MeasureString differ, so mixing the two misaligns text.
            return TextRenderer.MeasureText(text, font);
        }

        /// <summary>
        /// Measures the text using the specified couple of paramters
        /// </summary>
        /// <param name="text">The text to measure</param>
        /// <param name="font">The font that is to be applied</param>
        /// <returns>The size of the measured text</returns>
        public static Size MeasureText(Graphics g, string text, Font font)
        {
            // Measures against the given device context, so its settings apply instead of the
            // screen's.
            return TextRenderer.MeasureText(g, text, font);
        }

        /// <summary>
        /// Measures the text using the specified couple of paramters
        /// </summary>
        /// <param name="text">The text to measure</param>
        /// <param name="font">The font that is to be applied</param>
        /// <param name="proposedSize">The size that has been proposed</param>
        /// <param name="flags">The flags that have been set on the text</param>
        /// <returns>The proposed size of the text</returns>
        public static Size MeasureText(string text, Font font, Size proposedSize, TextFormatFlags flags)
        {
            // With TextFormatFlags.WordBreak, the proposed width wraps the text and the height
            // grows. Pass the same flags as to DrawText, or the measured size will not match what
            // is drawn.
            return TextRenderer.MeasureText(text, font, proposedSize, flags);
        }

        /// <summary>
        /// Draws the text on the control using the specified parameters
        /// </summary>
        /// <param name="dc">The graphics object on which the drawing will be done</param>
        /// <param name="text">The text to draw</param>
        /// <param name="font">The font that is to be applied on the text</param>
        /// <param name="bounds">The rectangle that decides the bounds of the text</param>
        /// <param name="foreColor">The color to apply on the text</param>
        /// <param name="flags">The flags that are to be applied on the text</param>
        public static void DrawText(Graphics dc, string text, Font font, Rectangle bounds, Color foreColor, TextFormatFlags flags)
        {
            // Text outside bounds is clipped unless NoClipping is among the flags.
            TextRenderer.DrawText(dc, text, font, bounds, foreColor, flags);
        }

        /// <summary>
        /// Draws the text on the control using the specified parameters
        /// </summary>
        /// <param name="dc">The graphics object on which the drawing will be done</param>
        /// <param name="text">The text to draw</param>
        /// <param name="font">The font that is to be applied on the text</param>
        /// <param name="pt">The location of the text on the control</param>
        /// <param name="foreColor">The color to apply on the text</param>
        public static void DrawText(Graphics dc, string text, Font font, Point pt, Color foreColor)
        {
            // Draws with the default flags, starting at pt.
            TextRenderer.DrawText(dc, text, font, pt, foreColor);
        }

        /// <summary>
        /// Draws the text onthe control using the specified parameters
        /// </summary>
        /// <param name="dc">The graphics object on which the drawing will be done</param>
        /// <param name="text">The text to draw</param>
        /// <param name="font">The font that is to be applied on the text</param>
        /// <param name="bounds">The rectangle that decides the bounds of the text</param>
        /// <param name="foreColor">The color to apply on the text</param>
        /// <param name="backColor">The background color to apply on the text</param>
        /// <param name="flags">The flags that are to be applied on the text</param>
        public static void DrawText(Graphics dc, string text, Font font, Rectangle bounds, Color foreColor, Color backColor, TextFormatFlags flags)
        {
            // backColor fills the area behind the text.
            TextRenderer.DrawText(dc, text, font, bounds, foreColor, backColor, flags);
        }

        /// <summary>
        /// Draws the text on the control using the specified parameters
        /// </summary>
        /// <param name="dc">The graphics object on which the drawing will be made</param>
        /// <param name="text">The text to draw</param>
        /// <param name="font">The font that is to be applied on the text</param>
        /// <param name="pt">The location of the text on the control</param>
        /// <param name="foreColor">The color to apply on the text</param>
        /// <param name="flags">The flags that are to be applied on the text</param>
        public static void DrawText(Graphics dc, string text, Font font, Point pt, Color foreColor, TextFormatFlags flags)
        {
            // Draws from pt using the given flags.
            TextRenderer.DrawText(dc, text, font, pt, foreColor, flags);
        } 
    }
}
