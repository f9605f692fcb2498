// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Windows.Forms;

namespace C1.Win.C1ScrollBar
{
    public class Style
    {
        public enum StyleGlyph { None, ThumbIndicator, Arrows }
        public StyleGlyph Glyph { get; set; }
        public GlyphSet GlyphSet { get; } = new GlyphSet();
    }

    /// <summary>The images the bar draws for its glyphs, by kind; null keeps the built-in one.</summary>
    public class GlyphSet
    {
        readonly System.Collections.Generic.Dictionary<Style.StyleGlyph, System.Drawing.Image> images = new System.Collections.Generic.Dictionary<Style.StyleGlyph, System.Drawing.Image>();
        readonly System.Collections.Generic.Dictionary<Style.StyleGlyph, bool> visible = new System.Collections.Generic.Dictionary<Style.StyleGlyph, bool>();

        public void Update(Style.StyleGlyph glyph, System.Drawing.Image image, bool show)
        {
            images[glyph] = image;
            visible[glyph] = show;
        }

        public System.Drawing.Image this[Style.StyleGlyph glyph] => images.TryGetValue(glyph, out var i) ? i : null;
    }

    /// <summary>A vertical scroll bar; Min/Max are the Minimum/Maximum under their short names.</summary>
    public class C1VScrollBar : VScrollBar
    {
        public Style Style { get; } = new Style();
        public int Min { get => Minimum; set => Minimum = value; }
        public int Max { get => Maximum; set => Maximum = value; }
    }

    public class C1HScrollBar : HScrollBar
    {
        public Style Style { get; } = new Style();
        public int Min { get => Minimum; set => Minimum = value; }
        public int Max { get => Maximum; set => Maximum = value; }
    }
}
