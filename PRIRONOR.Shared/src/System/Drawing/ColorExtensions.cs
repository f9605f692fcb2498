namespace System.Drawing
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Moves a colour toward another: level 0 keeps it, 1 gives the other, 0.5 the middle.
        /// Alpha is blended too.
        /// </summary>
        public static Color Fade(this Color color, Color toward, double level = 0.5)
        {
            level = Math.Max(0, Math.Min(1, level));
            Func<int, int, int> mix = (a, b) => (int)Math.Round(a + (b - a) * level);
            return Color.FromArgb(mix(color.A, toward.A), mix(color.R, toward.R), mix(color.G, toward.G), mix(color.B, toward.B));
        }

        /// <summary>Black or white, whichever reads better on the colour (by its perceived brightness).</summary>
        public static Color GetContrastColor(this Color color)
        {
            double brightness = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            return brightness > 0.5 ? Color.Black : Color.White;
        }

        /// <summary>
        /// The colour seen when overlay is painted over back with the given opacity (0-255).
        /// </summary>
        public static Color Overlay(this Color back, Color overlay, int alpha)
        {
            return Color.FromArgb(back.A, back.Fade(Color.FromArgb(back.A, overlay), alpha / 255d));
        }

        /// <summary>The colour with an opacity of the given fraction (0-1).</summary>
        public static Color Transpare(this Color color, double opacity)
        {
            return Color.FromArgb((int)Math.Round(255 * Math.Max(0, Math.Min(1, opacity))), color);
        }

        /// <summary>The colour with the given alpha (0-255).</summary>
        public static Color Transpare(this Color color, int alpha)
        {
            return Color.FromArgb(Math.Max(0, Math.Min(255, alpha)), color);
        }
    }
}
