using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Shared GDI+ objects: one brush, pen or font for each set of arguments on each thread, kept
    /// until that thread's StaticDispose (a window's thread calls it on exit). Callers use what they
    /// get and must not dispose it.
    /// </summary>
    public static class Paintbox
    {
        [ThreadStatic] private static ConcurrentDictionary<Color, SolidBrush> t_brushes;
        [ThreadStatic] private static ConcurrentDictionary<Tuple<Color, float, DashStyle>, Pen> t_pens;
        [ThreadStatic] private static ConcurrentDictionary<Tuple<string, float, FontStyle>, Font> t_fonts;
        private static ConcurrentDictionary<Color, SolidBrush> _brushes => t_brushes ?? (t_brushes = new ConcurrentDictionary<Color, SolidBrush>());
        private static ConcurrentDictionary<Tuple<Color, float, DashStyle>, Pen> _pens => t_pens ?? (t_pens = new ConcurrentDictionary<Tuple<Color, float, DashStyle>, Pen>());
        private static ConcurrentDictionary<Tuple<string, float, FontStyle>, Font> _fonts => t_fonts ?? (t_fonts = new ConcurrentDictionary<Tuple<string, float, FontStyle>, Font>());
        [ThreadStatic] private static Graphics _sharedGraphics;
        [ThreadStatic] private static Bitmap _sharedBitmap;

        public static int CreatedBrushes, DisposedBrushes, CreatedPens, DisposedPens, CreatedFonts, DisposedFonts, CreatedSharedGraphics, DisposedSharedGraphics;

        public static SolidBrush SolidBrush(this Color color)
        {
            return _brushes.GetOrAdd(color, c => { Interlocked.Increment(ref CreatedBrushes); return new SolidBrush(c); });
        }

        public static Brush Brush(this Color color) { return SolidBrush(color); }

        public static Pen Pen(this Color color, float width = 1f, DashStyle dashStyle = DashStyle.Solid)
        {
            return _pens.GetOrAdd(Tuple.Create(color, width, dashStyle), k =>
            {
                Interlocked.Increment(ref CreatedPens);
                return new Pen(k.Item1, k.Item2) { DashStyle = k.Item3 };
            });
        }

        /// <summary>
        /// The font of that family, size and style; the fallback family is used where the first is
        /// not installed.
        /// </summary>
        public static Font Font(this string familyName, float size, FontStyle style = FontStyle.Regular, string fallbackFamilyName = null)
        {
            if (fallbackFamilyName != null && !IsInstalled(familyName)) familyName = fallbackFamilyName;
            return _fonts.GetOrAdd(Tuple.Create(familyName, size, style), k =>
            {
                Interlocked.Increment(ref CreatedFonts);
                return new Font(k.Item1, k.Item2, k.Item3);
            });
        }

        public static Font Font(Font font, FontStyle style) { return Font(font.Name, font.Size, style); }
        public static Font Font(Font font, float size) { return Font(font.Name, size, font.Style); }

        private static bool IsInstalled(string familyName)
        {
            foreach (FontFamily family in FontFamily.Families)
                if (string.Equals(family.Name, familyName, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// A Graphics for measuring text where no control is at hand.
        /// </summary>
        public static Graphics SharedGraphics
        {
            get
            {
                if (_sharedGraphics == null)
                {
                    _sharedBitmap = new Bitmap(1, 1);
                    _sharedGraphics = Graphics.FromImage(_sharedBitmap);
                    Interlocked.Increment(ref CreatedSharedGraphics);
                }
                return _sharedGraphics;
            }
        }

        /// <summary>
        /// Disposes every object handed out so far on this thread; later calls create new ones.
        /// </summary>
        public static void StaticDispose()
        {
            foreach (var key in _brushes.Keys) if (_brushes.TryRemove(key, out var b)) { b.Dispose(); Interlocked.Increment(ref DisposedBrushes); }
            foreach (var key in _pens.Keys) if (_pens.TryRemove(key, out var p)) { p.Dispose(); Interlocked.Increment(ref DisposedPens); }
            foreach (var key in _fonts.Keys) if (_fonts.TryRemove(key, out var f)) { f.Dispose(); Interlocked.Increment(ref DisposedFonts); }
            if (_sharedGraphics != null)
            {
                _sharedGraphics.Dispose();
                _sharedBitmap.Dispose();
                _sharedGraphics = null;
                Interlocked.Increment(ref DisposedSharedGraphics);
            }
        }
    }
}
