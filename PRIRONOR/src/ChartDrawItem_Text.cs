/*
 * Draws a chart annotation made of a box, which may have rounded corners and a notch on one of
 * them, with text sized to fill the box, all rotated about the box centre. GetDrawCoords runs
 * first in both Draw and Detect. It turns stored positions into an upright pixel box and refreshes
 * the four corner pixels and the rotation. Draw renders either to a TeeChart Graphics3D or to a
 * plain GDI+ Graphics, applying the rotation as a canvas transform and resetting it to identity
 * afterwards. GetFontSize shares the fontsize field and a result cache with
 * FindWidthHeightForFontSize. Detect reads the rotate-icon position left by the last selected
 * Graphics3D draw.
 */
using PRIRONOR.Util;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.StoredData;
using SS = System.Drawing.StringFormat;
using System.Drawing.Text;
using PRIRONOR.Shared;
using Steema.TeeChart.Drawing;

namespace PRIRONOR
{
    /// <summary>
    /// PixelCoord[0] and PixelCoord[1] are the two opposite corners that define the box; corners 2
    /// and 3 are always rebuilt from them, with 2 sharing X with 0 and Y with 1, and 3 sharing X
    /// with 1 and Y with 0.
    /// </summary>
    public class ChartDrawItem_Text : ChartDrawItem
    {
        Pen LinePen = null;
        /// <summary>
        /// Reused across draws and replaced only when the line colour changes; the plain Graphics
        /// path also fills selection handles with it.
        /// </summary>
        SolidBrush LineBrush = null;
        SolidBrush TextBrush = null;
        /// <summary>
        /// Reused across draws and replaced only when the computed fill colour, alpha included,
        /// changes.
        /// </summary>
        SolidBrush FillBrush = null;
        /// <summary>
        /// Created lazily in Draw and shared with copies; on the plain Graphics path it supplies
        /// the font family used for sizing.
        /// </summary>
        Font textFont;
        bool Rotated;

        /// <summary>
        /// Current point size, which is both the start and the result of each GetFontSize search,
        /// so sizing resumes from the last value; FindWidthHeightForFontSize overwrites it on every
        /// probe.
        /// </summary>
        int fontsize = 9;
        /// <summary>
        /// Set only by the Graphics3D drawing path, and carried over by Copy.
        /// </summary>
        public float LastUsedFontSize;

        public ChartDrawItem_Text()
        {
            base.DrawType = DrawType.Text;
            base.RelevantCoords = 4;
            base.DefiningCoords = 2;
            base.LineColor = Color.White;
            base.LineStyle = DashStyle.Solid;
            base.LineWidth = 1;
            base.Text = "";
        }

        /// <summary>
        /// Text is assigned again after CopyTo so the copy always carries the source item's text.
        /// </summary>
        public ChartDrawItem_Text(DrawItem item) : this()
        {
            item.CopyTo(this);
            Text = item.Text;
        }

        /// <summary>
        /// The centre is the midpoint of the defining corners; corners (10,20) and (50,60) give
        /// (30,40). This must run after those corners change, or RotatePoint keeps turning points
        /// about the old centre.
        /// </summary>
        public override void CalcRotation()
        {
            CenterPoint = new PointF((PixelCoord[0].X + PixelCoord[1].X) / 2, (PixelCoord[0].Y + PixelCoord[1].Y) / 2);
            RotateMatrix = new WinAPI.XFORM(CenterPoint.X, CenterPoint.Y, RotateAngle);
            Rotated = (RotateAngle != 0);
        }

        /// <summary>
        /// For each anchor, the corner sharing its X and the corner sharing its Y are looked up
        /// from the 0/1/2/3 layout, so moving one corner keeps the box a rectangle. An anchor
        /// outside 0 to 3 leaves both indices at 0, so corner 0 takes the anchor's X and Y.
        /// </summary>
        public override void ResetPixelCoords(int anchor)
        {
            int OppositeX = 0, OppositeY = 0;
            switch (anchor)
            {
                case 0:
                    OppositeX = 2;
                    OppositeY = 3;
                    break;
                case 1:
                    OppositeX = 3;
                    OppositeY = 2;
                    break;
                case 2:
                    OppositeX = 0;
                    OppositeY = 1;
                    break;
                case 3:
                    OppositeX = 1;
                    OppositeY = 0;
                    break;
            }

            // Only the X of one neighbour and the Y of the other follow the anchor; each neighbour
            // keeps its other coordinate.
            PixelCoord[OppositeX].X = PixelCoord[anchor].X;
            PixelCoord[OppositeY].Y = PixelCoord[anchor].Y;

            RotatedPixelCoord[OppositeX] = RotatePoint(PixelCoord[OppositeX]);
        }

        /// <summary>
        /// Clamps only the X of all four corners into minX..maxX, leaving Y alone; with 0..800, an
        /// X of -15 becomes 0 and 900 becomes 800.
        /// </summary>
        public override void ClipPixels(int minX, int maxX)
        {
            for (int i = 0; i < RelevantCoords; i++)
            {
                PixelCoord[i].X = Math.Max(minX, Math.Min(maxX, PixelCoord[i].X));
            }
        }

        /// <summary>
        /// Produces an upright box with X1 &lt;= X2 and Y1 &lt;= Y2 in unrotated pixels. It returns
        /// false when the box lies wholly left or right of ClipRect, when a corner sits at an int
        /// extreme, or when a conversion overflows.
        /// </summary>
        private bool GetDrawCoords(Rectangle ClipRect, out int X1, out int Y1, out int X2, out int Y2)
        {
            try
            {
                // In relative mode Coords[2] and Coords[3] hold fractions of the visible area, so
                // the box follows the area when the chart is resized.
                if ((Flags & ChartDrawItem.Flag.RelativeXY) != 0)
                {
                    // Callers inflate ClipRect by 100 before calling; shrinking it here maps the
                    // fractions onto the real area. With Left 0 and Width 800, an XDTStart of 0.25
                    // gives x1 = 200.
                    ClipRect.Inflate(-100, -100);
                    int x1 = Convert.ToInt32(ClipRect.Left + Coords[2].XDTStart * ClipRect.Width);
                    int x2 = Convert.ToInt32(ClipRect.Left + Coords[3].XDTStart * ClipRect.Width);
                    int y1 = Convert.ToInt32(ClipRect.Top + Coords[2].XDTStartOffset * ClipRect.Height);
                    int y2 = Convert.ToInt32(ClipRect.Top + Coords[3].XDTStartOffset * ClipRect.Height);

                    // Sorting allows the two stored points to be given in any order.
                    X1 = Math.Min(x1, x2);
                    X2 = Math.Max(x1, x2);
                    Y1 = Math.Min(y1, y2);
                    Y2 = Math.Max(y1, y2);
                    // With linked width and height, Coords[0] and Coords[1] hold a fixed size in
                    // pixels and the box is re-centred on its own middle. X1 100, X2 300 and w 120
                    // give X1 = (400 - 120) / 2 = 140 and X2 = 260.
                    if ((Flags & ChartDrawItem.Flag.WidthHeightLinked) != 0)
                    {
                        int w = (int)Coords[0].XDTStart;
                        int h = (int)Coords[1].XDTStart;
                        X1 = (X1 + X2 - w) / 2;
                        X2 = X1 + w;
                        Y1 = (Y1 + Y2 - h) / 2;
                        Y2 = Y1 + h;
                    }

                    // Keeps whichever of corners 0 and 1 was on the right or bottom there, so
                    // handle indices stay on the same screen corner.
                    if (PixelCoord[0].X > PixelCoord[1].X)
                    {
                        PixelCoord[0].X = X2;
                        PixelCoord[1].X = X1;
                    }
                    else
                    {
                        PixelCoord[0].X = X1;
                        PixelCoord[1].X = X2;
                    }

                    if (PixelCoord[0].Y > PixelCoord[1].Y)
                    {
                        PixelCoord[0].Y = Y2;
                        PixelCoord[1].Y = Y1;
                    }
                    else
                    {
                        PixelCoord[0].Y = Y1;
                        PixelCoord[1].Y = Y2;
                    }

                    // Corners 2 and 3 are rebuilt from the defining corners so that Detect tests
                    // all four handles.
                    PixelCoord[2].X = PixelCoord[0].X;
                    PixelCoord[2].Y = PixelCoord[1].Y;

                    PixelCoord[3].X = PixelCoord[1].X;
                    PixelCoord[3].Y = PixelCoord[0].Y;

                    // CalcRotation may move the centre; the rotated corners are recomputed only
                    // when it actually moved.
                    var prevCenter = CenterPoint;
                    CalcRotation();

                    if (prevCenter != CenterPoint)
                    {
                        RotatedPixelCoord[0] = RotatePoint(PixelCoord[0]);
                        RotatedPixelCoord[1] = RotatePoint(PixelCoord[1]);
                        RotatedPixelCoord[2] = RotatePoint(PixelCoord[2]);
                        RotatedPixelCoord[3] = RotatePoint(PixelCoord[3]);
                    }

                    // ClipRect is a copy, and restoring the 100-pixel margin makes the visibility
                    // test below use the same bounds as the pixel branch.
                    ClipRect.Inflate(100, 100);
                }
                else
                {
                    // In pixel mode the stored corner pixels are used as they are, with corners 2
                    // and 3 refreshed first.
                    PixelCoord[2].X = PixelCoord[0].X;
                    PixelCoord[2].Y = PixelCoord[1].Y;

                    PixelCoord[3].X = PixelCoord[1].X;
                    PixelCoord[3].Y = PixelCoord[0].Y;

                    // Because corners 2 and 3 only repeat the X and Y values of corners 0 and 1,
                    // this is the min and max of the two defining corners.
                    X1 = Convert.ToInt32(Math.Min(Math.Min(Math.Min(PixelCoord[0].X, PixelCoord[1].X), PixelCoord[2].X), PixelCoord[3].X));
                    X2 = Convert.ToInt32(Math.Max(Math.Max(Math.Max(PixelCoord[0].X, PixelCoord[1].X), PixelCoord[2].X), PixelCoord[3].X));
                    Y1 = Convert.ToInt32(Math.Min(Math.Min(Math.Min(PixelCoord[0].Y, PixelCoord[1].Y), PixelCoord[2].Y), PixelCoord[3].Y));
                    Y2 = Convert.ToInt32(Math.Max(Math.Max(Math.Max(PixelCoord[0].Y, PixelCoord[1].Y), PixelCoord[2].Y), PixelCoord[3].Y));

                    // A corner at an int extreme ends drawing for this item. A value too large for
                    // Convert.ToInt32 throws and lands in the catch below.
                    if (X1 == Int32.MinValue || X2 == Int32.MinValue || Y1 == Int32.MinValue || Y2 == Int32.MinValue)
                        return false;

                    if (X1 == Int32.MaxValue || X2 == Int32.MaxValue || Y1 == Int32.MaxValue || Y2 == Int32.MaxValue)
                        return false;

                    // Same re-centring as in relative mode, but the result is written back into
                    // corners 0 and 1 with their left/right and top/bottom order kept.
                    if ((Flags & ChartDrawItem.Flag.WidthHeightLinked) != 0)
                    {
                        var w = (int)Coords[0].XDTStart;
                        var h = (int)Coords[1].XDTStart;
                        X1 = (X1 + X2 - w) / 2;
                        X2 = X1 + w;
                        Y1 = (Y1 + Y2 - h) / 2;
                        Y2 = Y1 + h;

                        if (PixelCoord[0].X > PixelCoord[1].X)
                        {
                            PixelCoord[0].X = X2;
                            PixelCoord[1].X = X1;
                        }
                        else
                        {
                            PixelCoord[0].X = X1;
                            PixelCoord[1].X = X2;
                        }

                        if (PixelCoord[0].Y > PixelCoord[1].Y)
                        {
                            PixelCoord[0].Y = Y2;
                            PixelCoord[1].Y = Y1;
                        }
                        else
                        {
                            PixelCoord[0].Y = Y1;
                            PixelCoord[1].Y = Y2;
                        }
                    }
                }

                // Only horizontal visibility is tested, so a box above or below the area still
                // returns true.
                if (X2 < ClipRect.Left || X1 >= ClipRect.Right) return false;
                return true;
            }
            catch (System.OverflowException ex)
            {
                // An overflow is logged, the outputs are zeroed and false is returned, so Draw
                // skips the item and Detect reports a miss.
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null));
                X1 = X2 = Y1 = Y2 = 0;
                return false;
            }
        }

        [Flags]
        internal enum Corners
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8,
            All = TopLeft | TopRight | BottomLeft | BottomRight
        }

        /// <summary>
        /// Builds a closed path running clockwise from the top-left corner, using a quarter arc of
        /// the given radius at each corner. When Blip equals exactly one corner value, a triangular
        /// spike BlipSize tall is added beside that corner. A combined value such as All, or None,
        /// adds no spike.
        /// </summary>
        internal static GraphicsPath RoundedRectangle(Rectangle bounds, float radius, float BlipSize, Corners corners, Corners Blip)
        {
            bounds.Width -= 2;  //make it fit better
            bounds.Height -= 2;

            // Clamps the radius to the box size after the 2-pixel trim.
            if (radius > bounds.Width) radius = bounds.Width;
            if (radius > bounds.Height) radius = bounds.Height;
            GraphicsPath path = new GraphicsPath();

            // A radius of zero or less yields a plain rectangle with no spike.
            if (radius <= 0)
                path.AddRectangle(bounds);
            else
            {
                if (Blip == Corners.TopLeft)
                {
                    path.AddArc(bounds.Left, bounds.Top, radius * 2, radius * 2, 180, 90);
                    // The path joins the end of the arc to the start of this line. With Left 0,
                    // Top 0, radius 5 and BlipSize 8, the edge runs from (5,0) up to (5,-8), then
                    // down to (13,0).
                    path.AddLine(bounds.Left + radius, bounds.Top - BlipSize, bounds.Left + radius + BlipSize, bounds.Top);
                }
                else
                {
                    path.AddArc(bounds.Left, bounds.Top, radius * 2, radius * 2, 180, 90);
                }

                if (Blip == Corners.TopRight)
                {
                    // Mirrors the top-left spike, rising to BlipSize above the top edge just
                    // before the top-right arc.
                    path.AddLine(bounds.Right - radius - BlipSize, bounds.Top, bounds.Right - radius, bounds.Top - BlipSize);
                    path.AddArc(bounds.Right - radius * 2, bounds.Top, radius * 2, radius * 2, 270, 90);
                }
                else
                {
                    path.AddArc(bounds.Right - radius * 2, bounds.Top, radius * 2, radius * 2, 270, 90);
                }

                if (Blip == Corners.BottomRight)
                {
                    path.AddArc(bounds.Right - radius * 2, bounds.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
                    // Points downward, BlipSize below the bottom edge, just after the bottom-right
                    // arc.
                    path.AddLine(bounds.Right - radius, bounds.Bottom + BlipSize, bounds.Right - radius - BlipSize, bounds.Bottom);
                }
                else
                {
                    path.AddArc(bounds.Right - radius * 2, bounds.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
                }

                if (Blip == Corners.BottomLeft)
                {
                    path.AddLine(bounds.Left + radius + BlipSize, bounds.Bottom, bounds.Left + radius, bounds.Bottom + BlipSize);
                    path.AddArc(bounds.Left, bounds.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
                }
                else
                {
                    path.AddArc(bounds.Left, bounds.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
                }
            }

            // Closes the figure, joining the last arc back to the first one.
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Finds the smallest box that still holds Text at FontSize. The search starts 1.5 times as
        /// wide and 5 pixels taller than the given box. Width is narrowed until the fitted size
        /// drops, then height is shortened the same way. Neither side goes below 5. Each probe
        /// forces a fresh search, so the fontsize field and the GetFontSize cache are left at the
        /// last probe.
        /// </summary>
        public Size FindWidthHeightForFontSize(Graphics g, string Text, FontFamily FontFamily, float FontSize, int width, int height)
        {
            // Width 100 and height 20 give a starting box of 150 by 25.
            width = width * 3 / 2;
            height = height + 5;

            while (width > 5)
            {
                // Resetting the search start before each probe means every probe begins at the
                // requested size, not at the previous probe's result.
                fontsize = Convert.ToInt32(FontSize);
                var a = GetFontSize(g, Text, FontFamily, width, height, true);

                // The search grows from FontSize while the text fits, so a result of at least
                // FontSize means the text still fits this width at the requested size.
                if (a.Size >= FontSize)
                {
                    width--;
                }
                else
                {
                    // Steps back to the last width at which the requested size still fitted.
                    width++;
                    break;
                }
            }

            while (height > 5)
            {
                fontsize = Convert.ToInt32(FontSize);
                var a = GetFontSize(g, Text, FontFamily, width, height, true);

                // Here the test is equality, so a result larger than FontSize also ends the height
                // search.
                if (a.Size == FontSize)
                {
                    height--;
                }
                else
                {
                    height++;
                    break;
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// These four fields make up the cache key for GetFontSize; a call whose key matches the
        /// last one skips measuring and reuses fontsize.
        /// </summary>
        private int lastw = 0;
        private int lasth = 0;
        private string LastText = "";
        private string LastFamily = "";
        /// <summary>
        /// Finds the largest whole point size at which Text fits width by height. The search starts
        /// from the fontsize field, so it resumes from the previous result. It grows while the text
        /// fits. Once it has grown, the first overflow steps back one size and stops. If it only
        /// shrinks, it stops at a minimum of 2. The result is cached on width, height, Text and family
        /// unless Forced is true. Empty or null text returns the current size unchanged.
        /// </summary>
        private Font GetFontSize(Graphics g, string Text, FontFamily FontFamily, int width, int height, bool Forced = false)
        {
            var font = new Font(FontFamily, fontsize);

            if (string.IsNullOrEmpty(Text))
            {
                return font;
            }

            // Forced bypasses the cache; FindWidthHeightForFontSize relies on this because it
            // changes fontsize itself between probes.
            if (Forced || width != lastw || height != lasth || LastText != Text || LastFamily != FontFamily.Name)
            {
                lasth = height;
                lastw = width;
                LastText = Text;
                LastFamily = FontFamily.Name;

                // Set once any size has fitted, so the first overflow after that ends the search.
                // Start 9, fitting up to 11: the sizes go 9, 10, 11, then 12 overflows, giving 11.
                // Start 9 where 9 overflows: 8 fits, 9 overflows again, giving 8.
                bool LastWasTooSmall = false;
                while (true)
                {
                    font = new Font(FontFamily, fontsize);
                    // Width is passed as the wrap width, so overflow comes mostly from height, or
                    // from a single unbreakable word that is wider than the box.
                    var textsize = g.MeasureString(Text, font, width);

                    if (textsize.Width > width || textsize.Height > height)
                    {
                        fontsize--;

                        if (LastWasTooSmall)
                        {
                            break;
                        }

                        // When shrinking alone never fits, the search stops at size 2.
                        if (fontsize < 2)
                        {
                            fontsize = 2;
                            break;
                        }
                    }
                    else
                    {
                        fontsize++;
                        LastWasTooSmall = true;
                    }
                }
            }

            font = new Font(FontFamily, fontsize);

            return font;
        }

        /// <summary>
        /// The clip area is widened by 100 pixels so a box partly off-screen is still drawn and its
        /// handles stay reachable.
        /// </summary>
        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            ClipRect.Inflate(100, 100);
            int X1, Y1, X2, Y2;

            if (!GetDrawCoords(ClipRect, out X1, out Y1, out X2, out Y2)) return;

            Color colorl = LineColor.GetColor(ColorSetID);
            Color colorf = FillColor.GetColor(ColorSetID);
            Color colorTextColor = TextColor.GetColor(ColorSetID);

            // Null text becomes empty so the splitting and measuring below do not fail.
            if (Text == null) Text = "";

            if (graphicsobject is Graphics3D)
            {
                var g = graphicsobject as Graphics3D;
                // The rotation becomes the canvas transform, so the upright box from GetDrawCoords
                // is drawn turned about its centre.
                g.GDIplusCanvas.Transform = new Matrix(RotateMatrix.eM11, RotateMatrix.eM12, RotateMatrix.eM21, RotateMatrix.eM22, RotateMatrix.eDx, RotateMatrix.eDy);
                try
                {
                    g.Brush.DrawingBrush = null;
                    g.Pen.Width = LineWidth;
                    g.Pen.Color = colorl;
                    // A throwaway pen turns LineStyle into a dash style and pattern; the pattern
                    // is copied only for non-solid styles.
                    using (var LineStylePen = new Pen(Color.White))
                    {
                        MTUtil.SetLineStyle(LineStylePen, LineStyle);
                        g.Pen.Style = LineStylePen.DashStyle;
                        if (LineStylePen.DashStyle != DashStyle.Solid) g.Pen.DashPattern = LineStylePen.DashPattern;
                    }

                    g.Brush.Color = colorf;

                    // Transparency is a percentage: no fill gives 100, which is invisible, and
                    // FillOpacity 70 gives 30.
                    if (DoFill == 0)
                        g.Brush.Transparency = 100;
                    else
                        g.Brush.Transparency = 100 - FillOpacity;

                    int rad = 0;

                    if ((Flags & ChartDrawItem.Flag.RoundedCornerTopLeft) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerTopRight) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerBottomLeft) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerBottomRight) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerAll) != 0)
                    {
                        // Each later test overrides the earlier ones, so TopRight outranks
                        // TopLeft, then BottomRight, then BottomLeft. RoundedCornerAll on its own
                        // leaves None, which rounds every corner with no spike.
                        var all = Corners.All;
                        var corner = Corners.None;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerBottomLeft) != 0) corner = Corners.BottomLeft;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerBottomRight) != 0) corner = Corners.BottomRight;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerTopLeft) != 0) corner = Corners.TopLeft;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerTopRight) != 0) corner = Corners.TopRight;

                        // For a 200 by 50 box, rad = max(min(12, 40, 10), 1) = 10 and BlipSize =
                        // max(min(18, 50, 12), 1) = 12.
                        rad = Math.Max(Math.Min(Math.Min(12, (X2 - X1) / 5), (Y2 - Y1) / 5), 1);
                        int BlipSize = Math.Max(Math.Min(Math.Min(18, (X2 - X1) / 4), (Y2 - Y1) / 4), 1);

                        using (GraphicsPath GP = RoundedRectangle(new Rectangle(X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1), rad, BlipSize,
                                                                  all, corner))
                        using (Region reg = new Region(GP))
                        {
                            // The path is filled through a region, then its outline is drawn with
                            // the chart pen.
                            g.FillRegion(g.Brush.DrawingBrush, reg);
                            g.DrawPath(g.Pen.DrawingPen, GP);
                        }
                    }
                    else if ((Flags & ChartDrawItem.Flag.DrawEmpty) != 0)
                    {
                        // DrawEmpty keeps the outline visible; otherwise the pen is hidden so only
                        // the fill shows, then it is turned back on.
                        g.Rectangle(new Rectangle(X1, Y1, X2 - X1, Y2 - Y1));
                    }
                    else
                    {
                        g.Pen.Visible = false;
                        g.Rectangle(new Rectangle(X1, Y1, X2 - X1, Y2 - Y1));
                        g.Pen.Visible = true;
                    }
                }
                finally
                {
                    // Resetting to identity in finally keeps the rotation from leaking into later
                    // chart drawing, even if drawing throws.
                    g.GDIplusCanvas.Transform = new Matrix(1, 0, 0, 1, 0, 0);
                }

                // Cleared so later chart drawing is not faded by this item's fill setting.
                g.Brush.Transparency = 0;

                //Draw handles and rotate icon

                if (mode == DrawMode.Selected)
                {
                    g.Brush.DrawingBrush = null;
                    g.Brush.Color = colorl;
                    g.Brush.Solid = true;
                    g.Pen.Width = 1;
                    g.Pen.Style = DashStyle.Solid;
                    g.Pen.Color = BackColor;
                    int HandleSize = 4;
                    // Handles are placed at rotated corners in screen space, because the transform
                    // is identity here, and each is drawn only when inside the widened clip area.
                    Point thispoint = RotatePoint(new Point(X1, Y1));
                    if (MTUtil.PointInsideRectangle(thispoint, ClipRect)) g.Rectangle(thispoint.X - HandleSize, thispoint.Y - HandleSize, thispoint.X + HandleSize, thispoint.Y + HandleSize);
                    thispoint = RotatePoint(new Point(X2, Y2));
                    if (MTUtil.PointInsideRectangle(thispoint, ClipRect)) g.Rectangle(thispoint.X - HandleSize, thispoint.Y - HandleSize, thispoint.X + HandleSize, thispoint.Y + HandleSize);
                    thispoint = RotatePoint(new Point(X1, Y2));
                    if (MTUtil.PointInsideRectangle(thispoint, ClipRect)) g.Rectangle(thispoint.X - HandleSize, thispoint.Y - HandleSize, thispoint.X + HandleSize, thispoint.Y + HandleSize);
                    thispoint = RotatePoint(new Point(X2, Y1));
                    if (MTUtil.PointInsideRectangle(thispoint, ClipRect)) g.Rectangle(thispoint.X - HandleSize, thispoint.Y - HandleSize, thispoint.X + HandleSize, thispoint.Y + HandleSize);

                    // The rotate icon sits 12 pixels right of and 12 above the unrotated top-right
                    // corner.
                    int rotateX = X2 + 12;
                    int rotateY = Y1 - 12;

                    // RotateIcon briefly holds the unrotated point and is replaced by its rotated
                    // position further down; Detect compares the mouse against that stored value.
                    RotateIcon = new Point(rotateX, rotateY);
                    Point thisIcon = RotatePoint(new Point(rotateX, rotateY));
                    rotateX = thisIcon.X;
                    rotateY = thisIcon.Y;

                    int rotIconWidth = ChartDrawItem.RotateBitmap.GetLength(0);
                    int rotIconHeight = ChartDrawItem.RotateBitmap.GetLength(1);

                    // Each cell of RotateBitmap equal to 1 becomes one pixel, with the grid
                    // centred on the rotated icon point.
                    for (int i = 0; i < rotIconWidth; i++)
                    {
                        for (int j = 0; j < rotIconHeight; j++)
                        {
                            if (ChartDrawItem.RotateBitmap[i, j] == 1)
                                g.FillRectangle(g.Brush.DrawingBrush, rotateX - rotIconWidth / 2 + i, rotateY - rotIconHeight / 2 + j, 1, 1);
                        }
                    }
                    RotateIcon = RotatePoint(RotateIcon);

                    // A short connector runs from the rotated top-right corner 8 pixels out toward
                    // the icon.
                    g.Pen.Color = LineColor;
                    Point upperRight = RotatePoint(new Point(X2, Y1));
                    Point upperRightIcon = RotatePoint(new Point(X2 + 8, Y1 - 8));
                    g.Line(upperRight, upperRightIcon);
                }

                // The rotation is applied again so the text turns with the box.
                g.GDIplusCanvas.Transform = new Matrix(RotateMatrix.eM11, RotateMatrix.eM12, RotateMatrix.eM21, RotateMatrix.eM22, RotateMatrix.eDx, RotateMatrix.eDy);
                try
                {
                    var LinesOfText = Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                    if (LinesOfText.Length > 0)
                    {
                        // The chart font's size and colour are saved here and restored after the
                        // text is drawn.
                        var oldFontSize = g.Font.Size;
                        var oldColor = g.Font.Color;

                        // The text is fitted to the upright box in the chart font's family; if
                        // nothing in the cache key changed, the earlier size is reused.
                        var UsedFont = GetFontSize(g.GDIplusCanvas, Text, g.Font.DrawingFont.FontFamily, X2 - X1, Y2 - Y1);

                        g.Brush.DrawingBrush = null;
                        g.Brush.Color = colorTextColor;

                        var st = new SS();
                        // Left wins over right and top wins over bottom; with no alignment flag,
                        // text is centred both ways.
                        if ((Flags & ChartDrawItem.Flag.TextAlignLeft) != 0) st.Alignment = StringAlignment.Near;
                        else if ((Flags & ChartDrawItem.Flag.TextAlignRight) != 0) st.Alignment = StringAlignment.Far;
                        else st.Alignment = StringAlignment.Center;

                        if ((Flags & ChartDrawItem.Flag.TextAlignTop) != 0) st.LineAlignment = StringAlignment.Near;
                        else if ((Flags & ChartDrawItem.Flag.TextAlignBottom) != 0) st.LineAlignment = StringAlignment.Far;
                        else st.LineAlignment = StringAlignment.Center;

                        // LineLimit shows only whole lines, so a partly fitting last line is left
                        // out, not clipped.
                        st.FormatFlags |= StringFormatFlags.LineLimit;

                        g.GDIplusCanvas.DrawString(Text, UsedFont, g.Brush.DrawingBrush, new RectangleF(X1, Y1, X2 - X1, Y2 - Y1), st);

                        LastUsedFontSize = UsedFont.Size;
                        g.Font.Size = oldFontSize;
                        g.Font.Color = oldColor;
                    }
                }
                finally
                {
                    g.GDIplusCanvas.Transform = new Matrix(1, 0, 0, 1, 0, 0);
                }
                // The first Graphics3D draw sets textFont from the chart font, so a later plain
                // Graphics draw uses the same family.
                if (textFont == null) textFont = new Font(g.Font.DrawingFont, FontStyle.Regular);

            } //if Graphics3D

            else if (graphicsobject is Graphics)
            {
                // The plain GDI+ path draws the same box and text with its own pens and brushes,
                // and always draws an outline.
                var g = graphicsobject as Graphics;
                g.Transform = new Matrix(RotateMatrix.eM11, RotateMatrix.eM12, RotateMatrix.eM21, RotateMatrix.eM22, RotateMatrix.eDx, RotateMatrix.eDy);
                try
                {
                    if ((Flags & ChartDrawItem.Flag.RoundedCornerTopLeft) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerTopRight) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerBottomLeft) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerBottomRight) != 0 || (Flags & ChartDrawItem.Flag.RoundedCornerAll) != 0)
                    {
                        int rad = 0;
                        var all = Corners.All;
                        var corner = Corners.None;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerBottomLeft) != 0) corner = Corners.BottomLeft;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerBottomRight) != 0) corner = Corners.BottomRight;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerTopLeft) != 0) corner = Corners.TopLeft;
                        if ((Flags & ChartDrawItem.Flag.RoundedCornerTopRight) != 0) corner = Corners.TopRight;

                        rad = Math.Max(Math.Min(Math.Min(12, (X2 - X1) / 5), (Y2 - Y1) / 5), 1);
                        int BlipSize = Math.Max(Math.Min(Math.Min(18, (X2 - X1) / 4), (Y2 - Y1) / 4), 1);

                        using (GraphicsPath GP = RoundedRectangle(new Rectangle(X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1), rad, BlipSize,
                                                                  all, corner))
                        using (var LinePen = new Pen(LineColor, LineWidth))
                        {
                            // The pen is built with LineColor and then given the colour resolved
                            // for ColorSetID.
                            LinePen.Color = colorl;
                            LinePen.Width = LineWidth;
                            MTUtil.SetLineStyle(LinePen, LineStyle);

                            if (LineBrush == null || LineBrush.Color != colorl) LineBrush = Paintbox.SolidBrush(colorl);

                            if (DoFill != 0)
                            {
                                // FillOpacity is a percentage mapped to alpha: 40 gives 255 * 40 /
                                // 100 = 102.
                                colorf = Color.FromArgb(255 * FillOpacity / 100, colorf.R, colorf.G, colorf.B);
                                if (FillBrush == null || FillBrush.Color != colorf) FillBrush = Paintbox.SolidBrush(colorf);
                                g.FillPath(FillBrush, GP);
                            }

                            g.DrawPath(LinePen, GP);
                        }
                    }
                    else
                    {
                        using (var LinePen = new Pen(LineColor, LineWidth))
                        {
                            LinePen.Color = colorl;
                            LinePen.Width = LineWidth;
                            MTUtil.SetLineStyle(LinePen, LineStyle);

                            if (LineBrush == null || LineBrush.Color != colorl) LineBrush = Paintbox.SolidBrush(colorl);

                            if (DoFill != 0)
                            {
                                colorf = Color.FromArgb(255 * FillOpacity / 100, colorf.R, colorf.G, colorf.B);

                                if (FillBrush == null || FillBrush.Color != colorf) FillBrush = Paintbox.SolidBrush(colorf);
                                g.FillRectangle(FillBrush, X1, Y1, X2 - X1, Y2 - Y1);
                            }

                            // Unlike the Graphics3D path, the outline is drawn whatever the
                            // DrawEmpty flag.
                            g.DrawRectangle(LinePen, X1, Y1, X2 - X1, Y2 - Y1);
                        }
                    }

                    var sb2 = Paintbox.SolidBrush(colorTextColor);

                    // With no font set yet, Arial at the current fontsize supplies the family.
                    if (textFont == null) textFont = new Font("Arial", fontsize);
                    var sizedFont = GetFontSize(g, Text, textFont.FontFamily, X2 - X1, Y2 - Y1);

                    var st = new SS();

                    if ((Flags & ChartDrawItem.Flag.TextAlignLeft) != 0) st.Alignment = StringAlignment.Near;
                    else if ((Flags & ChartDrawItem.Flag.TextAlignRight) != 0) st.Alignment = StringAlignment.Far;
                    else st.Alignment = StringAlignment.Center;

                    if ((Flags & ChartDrawItem.Flag.TextAlignTop) != 0) st.LineAlignment = StringAlignment.Near;
                    else if ((Flags & ChartDrawItem.Flag.TextAlignBottom) != 0) st.LineAlignment = StringAlignment.Far;
                    else st.LineAlignment = StringAlignment.Center;

                    st.FormatFlags |= StringFormatFlags.LineLimit;

                    g.DrawString(Text, sizedFont, sb2, new RectangleF(X1, Y1, X2 - X1, Y2 - Y1), st);
                }
                finally
                {
                    g.Transform = new Matrix(1, 0, 0, 1, 0, 0);
                }

                // Handles appear while selected or while being drawn; this path draws no rotate
                // icon, so RotateIcon keeps its last value.
                if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                {
                    using (var LinePen = new Pen(BackColor, 1))
                    {
                        LinePen.Color = BackColor;
                        LinePen.Width = 1;
                        LinePen.DashStyle = DashStyle.Solid;

                        int HandleSize = 4;

                        Point thispoint = RotatePoint(new Point(X1, Y1));
                        // Each handle is a 7-pixel square whose corner lies 4 pixels left of and
                        // above the rotated point, filled with LineBrush and outlined in
                        // BackColor.
                        g.FillRectangle(LineBrush, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);
                        g.DrawRectangle(LinePen, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);

                        thispoint = RotatePoint(new Point(X2, Y2));
                        g.FillRectangle(LineBrush, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);
                        g.DrawRectangle(LinePen, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);

                        thispoint = RotatePoint(new Point(X1, Y2));
                        g.FillRectangle(LineBrush, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);
                        g.DrawRectangle(LinePen, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);

                        thispoint = RotatePoint(new Point(X2, Y1));
                        g.FillRectangle(LineBrush, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);
                        g.DrawRectangle(LinePen, thispoint.X - HandleSize, thispoint.Y - HandleSize, HandleSize * 2 - 1, HandleSize * 2 - 1);
                    }
                }
            } //if Graphics
        }

        /// <summary>
        /// CalcRotation runs after CopyTo so the copy's centre and matrix match its copied corners.
        /// The GetFontSize cache is not copied, so the copy measures afresh on its first draw.
        /// </summary>
        public override ChartDrawItem Copy()
        {
            ChartDrawItem_Text item = new ChartDrawItem_Text();

            CopyTo(item);
            item.CalcRotation();
            item.Text = Text;
            item.textFont = textFont;
            item.LastUsedFontSize = LastUsedFontSize;

            return item;
        }

        /// <summary>
        /// Hit-tests a mouse point and sets the cursor. It returns 10 for the rotate icon, 5 for
        /// the centre or body, a corner index from 0 to 3 for a handle, and -1 for a miss.
        /// </summary>
        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            var x1 = 0;
            var x2 = 0;
            var y1 = 0;
            var y2 = 0;

            cursor = Cursors.No;
            // The same 100-pixel widening as Draw makes GetDrawCoords see the same bounds.
            // Shrinking back by 97 then leaves a 3-pixel margin, and points outside it miss.
            ClipRect.Inflate(100, 100);
            if (!GetDrawCoords(ClipRect, out x1, out y1, out x2, out y2)) return -1;

            ClipRect.Inflate(-97, -97);

            if (!MTUtil.PointInsideRectangle(new Point(X, Y), ClipRect)) return -1;

            // Matches within 5 pixels of the icon position stored by the last selected Graphics3D
            // draw.
            if (Math.Abs(X - RotateIcon.X) <= 5 && Math.Abs(Y - RotateIcon.Y) <= 5)
            {
                // The rotate cursor is set only while that bit of Control.MouseButtons is clear;
                // the rotate code is returned either way.
                if (((int)(Control.MouseButtons) & 0x100000) != 0x100000) cursor = ChartDrawItem.RotateCursor;
                return 10;
            }

            // The rotation turns about this midpoint, which leaves it in place, so the mouse can
            // be compared with it without unrotating.
            double X0 = (PixelCoord[0].X + PixelCoord[1].X) / 2;
            double Y0 = (PixelCoord[0].Y + PixelCoord[1].Y) / 2;
            if (Math.Abs(X - X0) <= 6 && Math.Abs(Y - Y0) <= 6)
            {
                cursor = Cursors.Hand;
                return 5;
            }

            // Handles are tested at their rotated positions with a tolerance of 6 plus half the
            // line width. The cursor is chosen from the handle's unrotated quadrant: top-left or
            // bottom-right gives NWSE, and the other two give NESW.
            for (int i = 0; i < RelevantCoords; i++)
            {
                if (Math.Abs(X - RotatedPixelCoord[i].X) <= 6 + LineWidth / 2 && Math.Abs(Y - RotatedPixelCoord[i].Y) <= 6 + LineWidth / 2)
                {
                    if (PixelCoord[i].X >= X0 && PixelCoord[i].Y >= Y0) cursor = Cursors.SizeNWSE;
                    else if (PixelCoord[i].X <= X0 && PixelCoord[i].Y <= Y0) cursor = Cursors.SizeNWSE;
                    else cursor = Cursors.SizeNESW;
                    return i;
                }
            }

            cursor = Cursors.Hand;

            // The mouse is turned back into the box's upright frame, so a rotated box is tested as
            // the rectangle x1..x2 by y1..y2.
            PointF pt = UnrotatePoint(new PointF(X, Y));
            if (pt.Y >= y1 && pt.Y <= y2 && pt.X >= x1 && pt.X <= x2) return 5;
            return -1;
        }
    }
}
