/*
 * Drawing tools for a price chart: each ChartDrawItem subclass turns its anchors (PixelCoord in
 * pixels, Coords in chart values) into lines, shapes or Fibonacci levels. Each kind sets its
 * DrawType and anchor counts in its parameterless constructor. Its DrawItem constructor runs that
 * first and then copies a stored item in. Draw and Detect rebuild the geometry from the anchors on
 * each call, with the same ClipRect, so hit-testing follows what is drawn. Detect gives a handle
 * index from DetectHandle, -1 for a miss, and most kinds give 5 for a hit on the body. Closed
 * shapes share ChartDrawItem_Shape, which needs only a path, and the Fibonacci tools share
 * ChartDrawItem_Fib, which needs only level segments and labels.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
    /// <summary>A trend line between two anchors, optionally extended past either end.</summary>
    public class ChartDrawItem_Line : ChartDrawItem
    {
        /// <summary>The pixel ends of the line as last drawn (after extension).</summary>
        public float anchorX1, anchorY1, anchorX2, anchorY2;
        /// <summary>The price where the line meets the last candle, its label, and its pixel row.</summary>
        public double IntersectValue;
        public string IntersectLabel;
        public int YRight;

        public ChartDrawItem_Line()
        {
            DrawType = DrawType.Line;
            RelevantCoords = 2;
            DefiningCoords = 2;
            HasValuesToShow = true;
            // One colour slot is prepared here; Draw overwrites it with the current line colour
            // for the shown value.
            ValueToShowColor = new Color[] { Color.White };
        }

        public ChartDrawItem_Line(DrawItem item) : this()
        {
            // this() has already set the kind's defaults, so whatever CopyTo writes from the
            // stored item lands on top of them.
            item.CopyTo(this);
        }

        public bool ExtendRight()
        {
            return (Flags & DrawItemFlags.ExtendRight) != 0;
        }

        /// <summary>Writes the price where the line meets the last candle (IntersectLabel) in a box at the right edge, in the line's colour.</summary>
        public void DrawRightValue(Graphics g, Font font, string ColorSetID)
        {
            // Returns without drawing when there is no label yet or no horizontal axis;
            // IntersectLabel and YRight are read as they stand, not computed here.
            if (g == null || font == null || string.IsNullOrEmpty(IntersectLabel) || HAxis == null) return;
            // The box's right side sits at the pixel of the horizontal axis maximum, so the label
            // is right-aligned to the chart's end.
            int right = HAxis.CalcPosValue(HAxis.Maximum);
            Color c = LineColor == null ? Color.White : LineColor.GetColor(ColorSetID);
            SizeF sz = g.MeasureString(IntersectLabel, font);
            // The box is the text width plus 4 px padding, centred vertically on YRight; e.g. text
            // 40×14 with right 600 and YRight 100 gives a box from x 556 to 600 and y 93 to 107.
            RectangleF box = new RectangleF(right - sz.Width - 4, YRight - sz.Height / 2, sz.Width + 4, sz.Height);
            using (Brush back = new SolidBrush(c))
            using (Brush fore = new SolidBrush(c.GetContrastColor()))
            {
                g.FillRectangle(back, box);
                // The text starts 2 px inside the box, in the contrast colour of the fill.
                g.DrawString(IntersectLabel, font, fore, box.X + 2, box.Y);
            }
        }

        /// <summary>The chart font, for the value label.</summary>
        public Font chartfont;

        public bool ExtendLeft()
        {
            return (Flags & DrawItemFlags.ExtendLeft) != 0;
        }

        /// <summary>The line's ends, carried to the clip edges when it is extended that way.</summary>
        protected void GetEnds(Rectangle ClipRect, out PointF a, out PointF b)
        {
            // The ends are first ordered left to right, so right extension moves b and left
            // extension moves a, whichever anchor was placed first.
            a = PixelCoord[0];
            b = PixelCoord[1];
            if (a.X > b.X) { var t = a; a = b; b = t; }
            float dx = b.X - a.X;
            // Slope in pixels per pixel; a vertical line (dx 0) is never extended, because both
            // extension steps test dx first.
            float slope = dx == 0 ? 0 : (b.Y - a.Y) / dx;
            // The new end is computed from a and the slope; e.g. a (100,200) and b (200,150) give
            // slope -0.5, and with ClipRect.Right 500 the new b is (500, 0).
            if (dx != 0 && ExtendRight()) b = new PointF(ClipRect.Right, a.Y + slope * (ClipRect.Right - a.X));
            // Left extension also starts from a, so it does not depend on whether the right end
            // moved.
            if (dx != 0 && ExtendLeft()) a = new PointF(ClipRect.Left, a.Y + slope * (ClipRect.Left - a.X));
        }

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            // In TextOnly mode a trend line draws nothing and returns before the stored ends or
            // the value colour change.
            if (g == null || mode == DrawMode.TextOnly) return;
            PointF a, b;
            GetEnds(ClipRect, out a, out b);
            // The anchor fields record the ends as drawn, extension included.
            anchorX1 = a.X; anchorY1 = a.Y; anchorX2 = b.X; anchorY2 = b.Y;
            // The array is re-created if empty so that index 0 can be written.
            if (ValueToShowColor == null || ValueToShowColor.Length == 0) ValueToShowColor = new Color[1];
            ValueToShowColor[0] = LineColor == null ? Color.White : LineColor.GetColor(ColorSetID);
            using (Pen pen = MakeLinePen(ColorSetID))
                g.DrawLine(pen, a, b);
            // Handles appear only while the item is selected or being drawn.
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            // Handles are tested before the body, so a point near an anchor reports that handle
            // rather than 5.
            int h = DetectHandle(X, Y);
            if (h >= 0) { cursor = Cursors.SizeAll; return h; }
            PointF a, b;
            GetEnds(ClipRect, out a, out b);
            // The tolerance is 4 px plus half the line width, measured to the extended segment;
            // with LineWidth 2 a point within 5 px counts.
            if (DistToSegment(new PointF(X, Y), a, b) <= 4 + LineWidth / 2) { cursor = Cursors.Hand; return 5; }
            return -1;
        }
    }

    /// <summary>A horizontal line at one price across the whole chart.</summary>
    public class ChartDrawItem_HLine : ChartDrawItem
    {
        /// <summary>The price of the line, its label and pixel row, as shown on the price axis.</summary>
        public double IntersectValue;
        public string IntersectLabel;
        public int YRight;

        /// <summary>The line's pixel row.</summary>
        public float anchorY1
        {
            get { return PixelCoord[0].Y; }
        }

        /// <summary>Writes the price where the line meets the last candle (IntersectLabel) in a box at the right edge, in the line's colour.</summary>
        public void DrawRightValue(Graphics g, Font font, string ColorSetID)
        {
            // Same layout as the trend line's label: right-aligned at the pixel of the axis
            // maximum, centred on YRight, with 2 px inner padding.
            if (g == null || font == null || string.IsNullOrEmpty(IntersectLabel) || HAxis == null) return;
            int right = HAxis.CalcPosValue(HAxis.Maximum);
            Color c = LineColor == null ? Color.White : LineColor.GetColor(ColorSetID);
            SizeF sz = g.MeasureString(IntersectLabel, font);
            RectangleF box = new RectangleF(right - sz.Width - 4, YRight - sz.Height / 2, sz.Width + 4, sz.Height);
            using (Brush back = new SolidBrush(c))
            using (Brush fore = new SolidBrush(c.GetContrastColor()))
            {
                g.FillRectangle(back, box);
                g.DrawString(IntersectLabel, font, fore, box.X + 2, box.Y);
            }
        }
        public ChartDrawItem_HLine()
        {
            DrawType = DrawType.HLine;
            RelevantCoords = 1;
            DefiningCoords = 1;
            HasValuesToShow = true;
            ValueToShowColor = new Color[] { Color.White };
        }

        public ChartDrawItem_HLine(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            if (g == null) return;
            // The value and its colour are refreshed before the TextOnly return, so a text-only
            // pass still updates the price shown for the line, taken from Coords rather than
            // pixels.
            ValueToShow = new double[] { Coords[0].Y };
            if (ValueToShowColor == null || ValueToShowColor.Length == 0) ValueToShowColor = new Color[1];
            ValueToShowColor[0] = LineColor == null ? Color.White : LineColor.GetColor(ColorSetID);
            if (mode == DrawMode.TextOnly) return;
            using (Pen pen = MakeLinePen(ColorSetID))
                g.DrawLine(pen, ClipRect.Left, PixelCoord[0].Y, ClipRect.Right, PixelCoord[0].Y);
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            // Only the clip's horizontal span counts, matching the drawn extent.
            if (X < ClipRect.Left || X > ClipRect.Right) return -1;
            // A hit reports handle 0, the single anchor, with a vertical resize cursor, instead of
            // the body code 5 the trend line uses; there is no separate DetectHandle test.
            if (Math.Abs(Y - PixelCoord[0].Y) <= 4 + LineWidth / 2) { cursor = Cursors.SizeNS; return 0; }
            return -1;
        }
    }

    /// <summary>Andrews' pitchfork: a median line from the first anchor through the middle of the other two, with parallels through them.</summary>
    public class ChartDrawItem_Pitchfork : ChartDrawItem
    {
        public ChartDrawItem_Pitchfork()
        {
            DrawType = DrawType.Fork;
            RelevantCoords = 3;
            DefiningCoords = 3;
        }

        public ChartDrawItem_Pitchfork(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        private PointF[][] Lines(Rectangle ClipRect)
        {
            PointF p0 = PixelCoord[0], p1 = PixelCoord[1], p2 = PixelCoord[2];
            // The median aims at the midpoint of the second and third anchors.
            PointF mid = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            float dx = mid.X - p0.X, dy = mid.Y - p0.Y;
            // the fork runs on to the right edge of the chart
            float t = dx == 0 ? 1 : Math.Max(1, (ClipRect.Right - p0.X) / dx);
            // t scales the p0→mid vector so the median ends at ClipRect.Right and always reaches
            // at least mid; the tines use t-1, so all three end at the same X. E.g. with p0
            // (100,300), p1 (200,200), p2 (200,400) and Right 600, mid is (200,300) and t is 5.
            // The median then ends at (600,300) and the upper tine runs from (200,200) to
            // (600,200). If mid lies left of p0, the ratio is negative, t becomes 1 and the tines
            // shrink to points. The fourth segment joins p1 and p2.
            return new[]
            {
                new[] { p0, new PointF(p0.X + dx * t, p0.Y + dy * t) },
                new[] { p1, new PointF(p1.X + dx * (t - 1), p1.Y + dy * (t - 1)) },
                new[] { p2, new PointF(p2.X + dx * (t - 1), p2.Y + dy * (t - 1)) },
                new[] { p1, p2 }
            };
        }

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            if (g == null || mode == DrawMode.TextOnly) return;
            // All four segments share one pen.
            using (Pen pen = MakeLinePen(ColorSetID))
                foreach (var l in Lines(ClipRect))
                    g.DrawLine(pen, l[0], l[1]);
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            int h = DetectHandle(X, Y);
            if (h >= 0) { cursor = Cursors.SizeAll; return h; }
            // Any of the four segments within the tolerance counts as a hit on the body.
            foreach (var l in Lines(ClipRect))
                if (DistToSegment(new PointF(X, Y), l[0], l[1]) <= 4 + LineWidth / 2) { cursor = Cursors.Hand; return 5; }
            return -1;
        }
    }

    /// <summary>A channel: a line between the first two anchors and its parallel through the third.</summary>
    public class ChartDrawItem_Channel : ChartDrawItem
    {
        public ChartDrawItem_Channel()
        {
            DrawType = DrawType.Channel;
            RelevantCoords = 3;
            DefiningCoords = 3;
        }

        public ChartDrawItem_Channel(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        private PointF[] Corners()
        {
            PointF p0 = PixelCoord[0], p1 = PixelCoord[1], p2 = PixelCoord[2];
            // Slope of the base line p0–p1, taken as 0 when the two anchors share an X.
            float slope = p1.X == p0.X ? 0 : (p1.Y - p0.Y) / (p1.X - p0.X);
            // off is how far p2 lies below (positive) or above the base line at p2's X; e.g. with
            // p0 (0,100), p1 (100,50) and slope -0.5, the base is at y 75 at X 50, so p2 (50,120)
            // gives off 45.
            float off = p2.Y - (p0.Y + slope * (p2.X - p0.X));
            // The corners run p0, p1, then the shifted copies in reverse, so the four points trace
            // the parallelogram in order for FillPolygon; the parallel spans the base's X range,
            // not p2's.
            return new[] { p0, p1, new PointF(p1.X, p1.Y + off), new PointF(p0.X, p0.Y + off) };
        }

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            if (g == null || mode == DrawMode.TextOnly) return;
            PointF[] c = Corners();
            // The fill is drawn before the lines so the edges stay on top; when MakeFillBrush
            // returns null nothing is filled.
            using (Brush fill = MakeFillBrush(ColorSetID))
                if (fill != null) g.FillPolygon(fill, c);
            using (Pen pen = MakeLinePen(ColorSetID))
            {
                // Only the two long sides are stroked; the short ends at p0.X and p1.X are left
                // open.
                g.DrawLine(pen, c[0], c[1]);
                g.DrawLine(pen, c[3], c[2]);
            }
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            int h = DetectHandle(X, Y);
            if (h >= 0) { cursor = Cursors.SizeAll; return h; }
            PointF[] c = Corners();
            PointF p = new PointF(X, Y);
            // Only the stroked sides are hit-tested, so a point inside the fill does not count.
            if (DistToSegment(p, c[0], c[1]) <= 4 + LineWidth / 2 || DistToSegment(p, c[3], c[2]) <= 4 + LineWidth / 2) { cursor = Cursors.Hand; return 5; }
            return -1;
        }
    }

    /// <summary>Base of the closed shapes: filled with the fill colour when DoFill is set, hit on the outline or inside.</summary>
    public abstract class ChartDrawItem_Shape : ChartDrawItem
    {
        protected ChartDrawItem_Shape() { }

        /// <summary>The shape's outline as a path in pixels.</summary>
        protected abstract GraphicsPath MakePath();

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            if (g == null || mode == DrawMode.TextOnly) return;
            // The path is rebuilt from the anchors on each call and disposed here, as are the
            // brush and the pen.
            using (GraphicsPath path = MakePath())
            {
                using (Brush fill = MakeFillBrush(ColorSetID))
                    if (fill != null) g.FillPath(fill, path);
                using (Pen pen = MakeLinePen(ColorSetID))
                    g.DrawPath(pen, path);
            }
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            int h = DetectHandle(X, Y);
            if (h >= 0) { cursor = Cursors.SizeAll; return h; }
            using (GraphicsPath path = MakePath())
            using (Pen wide = new Pen(Color.Black, 8 + LineWidth))
            {
                // The interior counts only when DoFill is non-zero, so an unfilled shape is hit
                // only on its outline.
                if (path.IsOutlineVisible(X, Y, wide) || (DoFill != 0 && path.IsVisible(X, Y)))
                {
                    cursor = Cursors.Hand;
                    return 5;
                }
            }
            return -1;
        }

        protected RectangleF Bounds2()
        {
            // The two anchors are sorted into left/right and top/bottom, so the rectangle is valid
            // whichever corner was placed first.
            float x1 = Math.Min(PixelCoord[0].X, PixelCoord[1].X), x2 = Math.Max(PixelCoord[0].X, PixelCoord[1].X);
            float y1 = Math.Min(PixelCoord[0].Y, PixelCoord[1].Y), y2 = Math.Max(PixelCoord[0].Y, PixelCoord[1].Y);
            // The height is at least 1 px, so two anchors on one row still give a non-empty
            // rectangle; the width is not padded. E.g. anchors (50,80) and (10,80) give left 10,
            // top 80, right 50, bottom 81.
            return RectangleF.FromLTRB(x1, y1, x2, Math.Max(y2, y1 + 1));
        }
    }

    public class ChartDrawItem_Triangle : ChartDrawItem_Shape
    {
        public ChartDrawItem_Triangle()
        {
            DrawType = DrawType.Triangle;
            RelevantCoords = 3;
            DefiningCoords = 3;
        }

        public ChartDrawItem_Triangle(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            // The three anchors, in placement order, form a closed polygon.
            path.AddPolygon(new[] { PixelCoord[0], PixelCoord[1], PixelCoord[2] });
            return path;
        }
    }

    public class ChartDrawItem_Box : ChartDrawItem_Shape
    {
        public ChartDrawItem_Box()
        {
            DrawType = DrawType.Box;
            RelevantCoords = 2;
            DefiningCoords = 2;
        }

        public ChartDrawItem_Box(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            path.AddRectangle(Bounds2());
            return path;
        }
    }

    /// <summary>An ellipse inside the box of its two anchors.</summary>
    public class ChartDrawItem_Oval : ChartDrawItem_Shape
    {
        public ChartDrawItem_Oval()
        {
            DrawType = DrawType.Oval;
            RelevantCoords = 2;
            DefiningCoords = 2;
        }

        public ChartDrawItem_Oval(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            path.AddEllipse(Bounds2());
            return path;
        }
    }

    /// <summary>A circle around the first anchor through the second.</summary>
    public class ChartDrawItem_Circle : ChartDrawItem_Shape
    {
        public ChartDrawItem_Circle()
        {
            DrawType = DrawType.Circle;
            RelevantCoords = 2;
            DefiningCoords = 2;
        }

        public ChartDrawItem_Circle(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override GraphicsPath MakePath()
        {
            float dx = PixelCoord[1].X - PixelCoord[0].X, dy = PixelCoord[1].Y - PixelCoord[0].Y;
            // The radius is the pixel distance between the anchors, at least 1; e.g. anchors
            // (100,100) and (103,104) give r 5 and a bounding square of side 10 from (95,95).
            float r = Math.Max(1f, (float)Math.Sqrt(dx * dx + dy * dy));
            var path = new GraphicsPath();
            path.AddEllipse(PixelCoord[0].X - r, PixelCoord[0].Y - r, 2 * r, 2 * r);
            return path;
        }
    }

    /// <summary>A Fibonacci (golden) spiral around the first anchor, its first turn through the second.</summary>
    public class ChartDrawItem_Spiral : ChartDrawItem_Shape
    {
        public ChartDrawItem_Spiral()
        {
            DrawType = DrawType.Spiral;
            RelevantCoords = 2;
            DefiningCoords = 2;
        }

        public ChartDrawItem_Spiral(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override GraphicsPath MakePath()
        {
            PointF c = PixelCoord[0];
            float dx = PixelCoord[1].X - c.X, dy = PixelCoord[1].Y - c.Y;
            // r0 is the distance to the second anchor (at least 1) and a0 its angle from the
            // centre, in screen coordinates where y grows downward.
            double r0 = Math.Max(1, Math.Sqrt(dx * dx + dy * dy));
            double a0 = Math.Atan2(dy, dx);
            // r = r0 * phi^(2θ/π): the radius grows by the golden ratio each quarter turn
            const double phi = 1.618033988749895;
            // 145 points at steps of π/72 (2.5°) cover exactly one full turn, θ from 0 to 2π.
            var pts = new PointF[4 * 36 + 1];
            for (int i = 0; i < pts.Length; i++)
            {
                double th = i * Math.PI / 72.0;
                // Dividing by phi^4 puts the last point (θ = 2π, exponent 4) at radius r0 in
                // direction a0, which is on the second anchor; the first point sits at r0/phi^4,
                // about r0/6.85.
                double r = r0 * Math.Pow(phi, 2 * th / Math.PI) / Math.Pow(phi, 4);
                pts[i] = new PointF((float)(c.X + r * Math.Cos(a0 + th)), (float)(c.Y + r * Math.Sin(a0 + th)));
            }
            var path = new GraphicsPath();
            // AddLines leaves the figure open; the Shape base strokes it and fills it whenever
            // MakeFillBrush gives a brush.
            path.AddLines(pts);
            return path;
        }
    }

    /// <summary>Base of the Fibonacci tools: levels between the low and the high anchor.</summary>
    public abstract class ChartDrawItem_Fib : ChartDrawItem
    {
        protected ChartDrawItem_Fib()
        {
            RelevantCoords = 2;
            DefiningCoords = 2;
            // The fan and time-zone kinds turn values to show off again in their own constructors.
            HasValuesToShow = true;
        }

        /// <summary>The level lines as pixel segments, with their labels.</summary>
        protected abstract void GetLevels(Rectangle ClipRect, out PointF[][] lines, out string[] labels);

        public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
        {
            Graphics g = CanvasOf(graphicsobject);
            if (g == null) return;
            PointF[][] lines;
            string[] labels;
            // Levels are recomputed on every draw, which also refreshes ValueToShow for the kinds
            // that set it.
            GetLevels(ClipRect, out lines, out labels);
            // The text colour falls back from TextColor to LineColor and then to white.
            Color tc = TextColor == null ? (LineColor == null ? Color.White : LineColor.GetColor(ColorSetID)) : TextColor.GetColor(ColorSetID);
            using (Pen pen = MakeLinePen(ColorSetID))
            using (Font font = new Font(chartfontfamily, chartfontsize))
            using (Brush tb = new SolidBrush(tc))
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // In TextOnly mode the level lines are skipped but labels are still written.
                    if (mode != DrawMode.TextOnly) g.DrawLine(pen, lines[i][0], lines[i][1]);
                    // A null label, as on the expansion's two legs, is skipped; the others sit one
                    // font height above the segment's first point, 2 px to the right.
                    if (labels[i] != null) g.DrawString(labels[i], font, tb, lines[i][0].X + 2, lines[i][0].Y - font.Height);
                }
            }
            if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
                DrawHandles(g, ColorSetID);
        }

        public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
        {
            cursor = Cursors.Default;
            int h = DetectHandle(X, Y);
            if (h >= 0) { cursor = Cursors.SizeAll; return h; }
            PointF[][] lines;
            string[] labels;
            GetLevels(ClipRect, out lines, out labels);
            foreach (var l in lines)
                if (DistToSegment(new PointF(X, Y), l[0], l[1]) <= 4 + LineWidth / 2) { cursor = Cursors.Hand; return 5; }
            return -1;
        }
    }

    /// <summary>Fibonacci retracement: level lines between the two anchors' prices.</summary>
    public class ChartDrawItem_FibTrace : ChartDrawItem_Fib
    {
        public ChartDrawItem_FibTrace()
        {
            DrawType = DrawType.FibRet;
        }

        public ChartDrawItem_FibTrace(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override void GetLevels(Rectangle ClipRect, out PointF[][] lines, out string[] labels)
        {
            // lo and hi are just the first and second anchors; nothing checks which one has the
            // lower price.
            PointF lo = PixelCoord[0], hi = PixelCoord[1];
            float x1 = Math.Min(lo.X, hi.X);
            // With the ExtendRight flag the levels run to the clip's right edge instead of
            // stopping at the later anchor.
            float x2 = (Flags & DrawItemFlags.ExtendRight) != 0 ? ClipRect.Right : Math.Max(lo.X, hi.X);
            // Uses FibPercent entries 0 to 6, so that array must hold at least seven values.
            int n = 7; // 0 .. 100%
            lines = new PointF[n][];
            labels = new string[n];
            ValueToShow = new double[n];
            for (int i = 0; i < n; i++)
            {
                double f = FibPercent[i];
                // f places the level from the second anchor (f 0) toward the first (f 1); e.g.
                // hi.Y 100, lo.Y 300 and f 0.5 give row 200.
                float y = (float)(hi.Y + (lo.Y - hi.Y) * f);
                lines[i] = new[] { new PointF(x1, y), new PointF(x2, y) };
                // The same interpolation in chart values gives each level's price, so
                // ValueToShow[i] matches lines[i].
                ValueToShow[i] = Coords[1].Y + (Coords[0].Y - Coords[1].Y) * f;
                // E.g. f 0.5 is labelled "50.0%".
                labels[i] = (f * 100).ToString("0.0") + "%";
            }
        }
    }

    /// <summary>Fibonacci expansion: the move from the first to the second anchor projected from the third.</summary>
    public class ChartDrawItem_FibExpansion : ChartDrawItem_Fib
    {
        public ChartDrawItem_FibExpansion()
        {
            DrawType = DrawType.FibExp;
            RelevantCoords = 3;
            DefiningCoords = 3;
        }

        public ChartDrawItem_FibExpansion(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override void GetLevels(Rectangle ClipRect, out PointF[][] lines, out string[] labels)
        {
            PointF a = PixelCoord[0], b = PixelCoord[1], c = PixelCoord[2];
            // Level lines start at the third anchor and run to the right edge, or have zero length
            // when that anchor lies right of the clip.
            float x1 = c.X, x2 = Math.Max(ClipRect.Right, c.X);
            int[] levels = { 0, 2, 4, 6, 7, 8 }; // 0, 38.2, 61.8, 100, 127.2, 161.8 %
            // Two extra slots hold the legs a–b and b–c, whose labels stay null; ValueToShow has
            // no slots for them, so ValueToShow[i] pairs with lines[i + 2].
            lines = new PointF[levels.Length + 2][];
            labels = new string[levels.Length + 2];
            ValueToShow = new double[levels.Length];
            lines[0] = new[] { a, b };
            lines[1] = new[] { b, c };
            for (int i = 0; i < levels.Length; i++)
            {
                double f = FibPercent[levels[i]];
                // Each level adds f times the first leg's vertical move to the third anchor; e.g.
                // a.Y 300, b.Y 200, c.Y 250 and f 1 give row 150, the full move repeated from c.
                float y = (float)(c.Y + (b.Y - a.Y) * f);
                lines[i + 2] = new[] { new PointF(x1, y), new PointF(x2, y) };
                labels[i + 2] = (f * 100).ToString("0.0") + "%";
                // The same projection in chart values gives the price of each level.
                ValueToShow[i] = Coords[2].Y + (Coords[1].Y - Coords[0].Y) * f;
            }
        }
    }

    /// <summary>Fibonacci fan: rays from the first anchor through the retracement levels of the move to the second.</summary>
    public class ChartDrawItem_FibFan : ChartDrawItem_Fib
    {
        public ChartDrawItem_FibFan()
        {
            DrawType = DrawType.FibFan;
            HasValuesToShow = false;
        }

        public ChartDrawItem_FibFan(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override void GetLevels(Rectangle ClipRect, out PointF[][] lines, out string[] labels)
        {
            PointF a = PixelCoord[0], b = PixelCoord[1];
            int[] levels = { 2, 3, 4, 6 }; // 38.2, 50, 61.8, 100 %
            lines = new PointF[levels.Length][];
            labels = new string[levels.Length];
            float dx = b.X - a.X;
            for (int i = 0; i < levels.Length; i++)
            {
                double f = FibPercent[levels[i]];
                // f 1 puts the aim point at b.Y and f 0 at a.Y, both at b's X.
                float y = (float)(b.Y + (a.Y - b.Y) * (1 - f));
                // Slope from a to the aim point; when dx is 0 every ray becomes horizontal.
                float slope = dx == 0 ? 0 : (y - a.Y) / dx;
                // Rays run toward whichever side b lies on, as far as that clip edge; e.g. a
                // (100,300), b (200,100) and f 0.5 give aim row 200 and slope -1, and with Right
                // 600 the ray ends at (600,-200).
                float xEnd = dx >= 0 ? ClipRect.Right : ClipRect.Left;
                lines[i] = new[] { a, new PointF(xEnd, a.Y + slope * (xEnd - a.X)) };
                labels[i] = (f * 100).ToString("0.0") + "%";
            }
        }
    }

    /// <summary>Fibonacci time zones: upright lines at Fibonacci multiples of the span between the anchors.</summary>
    public class ChartDrawItem_FibTime : ChartDrawItem_Fib
    {
        /// <summary>
        /// The values ascend, so each zone lies further right than the last and the loop can stop
        /// at the first one past the edge.
        /// </summary>
        private static readonly int[] FibNumbers = { 0, 1, 2, 3, 5, 8, 13, 21, 34, 55, 89 };

        public ChartDrawItem_FibTime()
        {
            DrawType = DrawType.FibTime;
            HasValuesToShow = false;
        }

        public ChartDrawItem_FibTime(DrawItem item) : this()
        {
            item.CopyTo(this);
        }

        protected override void GetLevels(Rectangle ClipRect, out PointF[][] lines, out string[] labels)
        {
            float x0 = PixelCoord[0].X;
            float span = Math.Abs(PixelCoord[1].X - x0);
            // A span under 1 px is raised to 1, so anchors sharing an X still give separate zones.
            if (span < 1) span = 1;
            // Lists are used because the number of zones depends on how many fit before the right
            // edge.
            var l = new System.Collections.Generic.List<PointF[]>();
            var s = new System.Collections.Generic.List<string>();
            foreach (int f in FibNumbers)
            {
                // E.g. x0 100 and span 20 give zones at 100, 120, 140, 160, 200, 260 and so on,
                // stopping once one lies beyond ClipRect.Right.
                float x = x0 + f * span;
                if (x > ClipRect.Right) break;
                // Each zone spans the full clip height and is labelled with its Fibonacci number.
                l.Add(new[] { new PointF(x, ClipRect.Top), new PointF(x, ClipRect.Bottom) });
                s.Add(f.ToString());
            }
            lines = l.ToArray();
            labels = s.ToArray();
        }
    }
}
