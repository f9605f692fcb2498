// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace C1.C1Preview
{
    /// <summary>Style of a render object: font, colours, padding and alignment.</summary>
    public class Style
    {
        public Font Font { get; set; }
        public Color TextColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Empty;
        public StringAlignment TextAlignHorz { get; set; } = StringAlignment.Near;
        public float Padding { get; set; } = 2;
    }

    /// <summary>Something the document lays out on its pages.</summary>
    public abstract class RenderObject
    {
        public Style Style { get; } = new Style();
        public object Tag { get; set; }

        /// <summary>Draws itself at y across width; returns the height used.</summary>
        internal abstract float Render(Graphics g, float x, float y, float width, Font defaultFont);
    }

    public class RenderText : RenderObject
    {
        public RenderText() { }
        public RenderText(string text) { Text = text; }
        public string Text { get; set; } = "";

        internal override float Render(Graphics g, float x, float y, float width, Font defaultFont)
        {
            Font f = Style.Font ?? defaultFont;
            SizeF sz = g.MeasureString(Text, f, (int)width);
            using (var b = new SolidBrush(Style.TextColor))
            using (var sf = new StringFormat { Alignment = Style.TextAlignHorz })
                g.DrawString(Text, f, b, new RectangleF(x, y, width, sz.Height), sf);
            return sz.Height + Style.Padding;
        }
    }

    public class RenderImage : RenderObject
    {
        public RenderImage() { }
        public RenderImage(Image image) { Image = image; }
        public Image Image { get; set; }

        internal override float Render(Graphics g, float x, float y, float width, Font defaultFont)
        {
            if (Image == null) return 0;
            float scale = Math.Min(1f, width / Image.Width);
            g.DrawImage(Image, x, y, Image.Width * scale, Image.Height * scale);
            return Image.Height * scale + Style.Padding;
        }
    }

    public class TableCell
    {
        public string Text { get; set; } = "";
        public Image Image { get; set; }
        public Style Style { get; } = new Style();
        /// <summary>
        /// The table keeps SpanCols but Render never reads it, so every cell draws in its own
        /// column only, unlike the ComponentOne RenderTable, which merges a cell across the columns
        /// it spans.
        /// </summary>
        public int SpanCols { get; set; } = 1;
    }

    public class TableCells
    {
        readonly RenderTable table;
        internal TableCells(RenderTable table) { this.table = table; }

        /// <summary>The cell at (row, col); the table grows to hold it.</summary>
        public TableCell this[int row, int col]
        {
            get
            {
                table.Grow(row + 1, col + 1);
                return table.cells[row, col];
            }
        }
    }

    public class TableCol { public float Width { get; set; } }
    public class TableRow { public float Height { get; set; } public Style Style { get; } = new Style(); }

    /// <summary>A table of text cells, drawn as a plain grid.</summary>
    public class RenderTable : RenderObject
    {
        internal TableCell[,] cells = new TableCell[0, 0];
        readonly Collection<TableCol> cols = new Collection<TableCol>();
        readonly Collection<TableRow> rows = new Collection<TableRow>();

        public RenderTable() { Cells = new TableCells(this); }
        public RenderTable(int rows, int cols) : this() { Grow(rows, cols); }

        public TableCells Cells { get; }
        public Collection<TableCol> Cols { get { return cols; } }
        public Collection<TableRow> Rows { get { return rows; } }
        public Color GridLineColor { get; set; } = Color.Gray;

        internal void Grow(int r, int c)
        {
            int nr = Math.Max(r, cells.GetLength(0)), nc = Math.Max(c, cells.GetLength(1));
            if (nr == cells.GetLength(0) && nc == cells.GetLength(1)) return;
            var n = new TableCell[nr, nc];
            for (int i = 0; i < nr; i++)
                for (int j = 0; j < nc; j++)
                    n[i, j] = i < cells.GetLength(0) && j < cells.GetLength(1) ? cells[i, j] : new TableCell();
            cells = n;
            while (cols.Count < nc) cols.Add(new TableCol());
            while (rows.Count < nr) rows.Add(new TableRow());
        }

        internal override float Render(Graphics g, float x, float y, float width, Font defaultFont)
        {
            int nr = cells.GetLength(0), nc = cells.GetLength(1);
            if (nc == 0) return 0;
            float fixedW = cols.Where(c => c.Width > 0).Sum(c => c.Width);
            int auto = cols.Count(c => c.Width <= 0);
            float autoW = auto > 0 ? Math.Max(10, (width - fixedW) / auto) : 0;
            float top = y;
            using (var pen = new Pen(GridLineColor))
                for (int r = 0; r < nr; r++)
                {
                    Font f = rows[r].Style.Font ?? Style.Font ?? defaultFont;
                    float h = Math.Max(rows[r].Height, f.GetHeight(g) + 4);
                    float cx = x;
                    for (int c = 0; c < nc; c++)
                    {
                        float w = cols[c].Width > 0 ? cols[c].Width : autoW;
                        TableCell cell = cells[r, c];
                        var rect = new RectangleF(cx, y, w, h);
                        if (!cell.Style.BackColor.IsEmpty) using (var b = new SolidBrush(cell.Style.BackColor)) g.FillRectangle(b, rect);
                        if (cell.Image != null) g.DrawImage(cell.Image, cx + 1, y + 1, Math.Min(w - 2, cell.Image.Width), Math.Min(h - 2, cell.Image.Height));
                        using (var b = new SolidBrush(cell.Style.TextColor))
                            g.DrawString(cell.Text ?? "", cell.Style.Font ?? f, b, rect);
                        g.DrawRectangle(pen, cx, y, w, h);
                        cx += w;
                    }
                    y += h;
                }
            return y - top + Style.Padding;
        }
    }

    public class RenderObjectCollection : Collection<RenderObject> { }

    public class BodyObject
    {
        public RenderObjectCollection Children { get; } = new RenderObjectCollection();
    }

    public class PageLayout
    {
        public PageSettings PageSettings { get; set; } = new PageSettings();

        /// <summary>Where the body goes on the paper (hundredths of an inch): inside the printer page's margins, or, where
        /// no printer is installed, inside 1-inch margins of a plain Letter page, since laying out and previewing need no printer.</summary>
        internal Rectangle MarginBounds(out Size paper)
        {
            if (!PageSettings.PrinterSettings.IsValid) { paper = new Size(850, 1100); return new Rectangle(100, 100, 650, 900); }
            Margins m = PageSettings.Margins;
            paper = PageSettings.Bounds.Size;
            return new Rectangle(m.Left, m.Top, paper.Width - m.Left - m.Right, paper.Height - m.Top - m.Bottom);
        }
    }

    /// <summary>A plain print document: the body's render objects one below another, printed through System.Drawing.Printing.</summary>
    public class C1PrintDocument : IDisposable
    {
        public BodyObject Body { get; } = new BodyObject();
        public PageLayout PageLayout { get; } = new PageLayout();
        public Font DefaultFont { get; set; } = new Font(FontFamily.GenericSansSerif, 9f);
        public string DocumentName { get; set; } = "";
        public string InnerXml { get; set; } = "";
        public int PageCount { get; private set; }
        readonly List<int> pageStarts = new List<int> { 0 };

        public void Clear() => Body.Children.Clear();

        /// <summary>Lays the body out on pages and counts them.</summary>
        public void Generate()
        {
            using (var bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Rectangle mb = PageLayout.MarginBounds(out _);
                float y = 0;
                pageStarts.RemoveRange(1, pageStarts.Count - 1);
                for (int i = 0; i < Body.Children.Count; i++)
                {
                    float h = Body.Children[i].Render(g, 0, 0, mb.Width, DefaultFont);
                    // An object is never split: one taller than the usable height stays whole on
                    // its page and runs past the bottom margin, unlike the ComponentOne document,
                    // which breaks a table across pages by rows.
                    if (y + h > mb.Height && y > 0) { pageStarts.Add(i); y = 0; }
                    y += h;
                }
                PageCount = pageStarts.Count;
            }
        }

        /// <summary>A picture of the page (from 0) as Generate laid it out, one pixel a hundredth of an inch.</summary>
        public Image MakePageImage(int page)
        {
            Rectangle mb = PageLayout.MarginBounds(out Size paper);
            var img = new Bitmap(paper.Width, paper.Height);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(Color.White);
                float y = mb.Top;
                int end = page + 1 < pageStarts.Count ? pageStarts[page + 1] : Body.Children.Count;
                for (int i = pageStarts[page]; i < end; i++) y += Body.Children[i].Render(g, mb.Left, y, mb.Width, DefaultFont);
            }
            return img;
        }

        /// <summary>A PrintDocument that prints the body, object by object, on as many pages as it takes.</summary>
        public PrintDocument MakePrintDocument()
        {
            var pd = new PrintDocument { DocumentName = DocumentName, DefaultPageSettings = PageLayout.PageSettings };
            int next = 0;
            pd.BeginPrint += (s, e) => next = 0;
            pd.PrintPage += (s, e) =>
            {
                float y = e.MarginBounds.Top;
                while (next < Body.Children.Count)
                {
                    float h = Body.Children[next].Render(e.Graphics, e.MarginBounds.Left, y, e.MarginBounds.Width, DefaultFont);
                    y += h;
                    next++;
                    // The object that crosses the bottom margin is still drawn in full on this
                    // page and is not carried over, so printing, like Generate, never splits an
                    // object across pages.
                    if (y > e.MarginBounds.Bottom) break;
                }
                e.HasMorePages = next < Body.Children.Count;
            };
            return pd;
        }

        public void Print()
        {
            using (PrintDocument pd = MakePrintDocument()) pd.Print();
        }

        public void Dispose() => DefaultFont?.Dispose();
    }
}
