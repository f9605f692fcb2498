// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace C1.Win.C1Tile
{
    public enum LayoutOrientation { Horizontal, Vertical }
    public enum ThreeStateBoolean { Default, False, True }
    public enum ScrollBarStyle { Default, None, Thin, System }

    public class TileEventArgs : EventArgs
    {
        public TileEventArgs(Tile tile) { Tile = tile; }
        public Tile Tile { get; }
    }

    public delegate void TileEventHandler(object sender, TileEventArgs e);

    /// <summary>A part of a template (text, image or panel) with its margin.</summary>
    public class BaseElement
    {
        public string Name { get; set; } = "";
        public Padding Margin { get; set; }
        public Padding Padding { get; set; }
        public Font Font { get; set; }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.TopLeft;
        public int FixedWidth { get; set; }
        public int FixedHeight { get; set; }
        public BaseElement Parent { get; internal set; }
        public ElementCollection Children { get; } = new ElementCollection();
    }

    public enum ForeColorSelector { Default, ForeColor, ForeColor1, ForeColor2, ForeColor3 }

    public class TextElement : BaseElement
    {
        public Color ForeColor { get; set; }
        /// <summary>Which colour the text is drawn in: the element's own ForeColor or one of the tile's.</summary>
        public ForeColorSelector ForeColorSelector { get; set; }
        public string Text { get; set; } = "";
        /// <summary>Which of the tile's texts it shows (0 = Text, 1 = Text1, ...).</summary>
        public int TextSelector { get; set; }
    }

    public class ImageElement : BaseElement
    {
        public Image Image { get; set; }
        public int ImageSelector { get; set; }
        /// <summary>The column of a multi-column image (CommonImage) to show.</summary>
        public int ColumnIndex { get; set; }
    }

    public class PanelElement : BaseElement
    {
        public Color BackColor { get; set; }
    }

    /// <summary>An image shared by the tiles, cut into ImageColumns x ImageRows parts.</summary>
    public class CommonImage
    {
        public Image Image { get; set; }
        public int ImageColumns { get; set; } = 1;
        public int ImageRows { get; set; } = 1;
    }

    public class ElementCollection : Collection<BaseElement> { }

    /// <summary>How tiles of a kind are laid out: a named list of elements.</summary>
    public class Template
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ElementCollection Elements { get; } = new ElementCollection();
        public Color BackColor { get; set; }
    }

    public class TemplateCollection : Collection<Template>
    {
        public Template this[string name] => this.FirstOrDefault(t => t.Name == name);
    }

    /// <summary>A group of tiles under a caption.</summary>
    public class Group
    {
        internal C1TileControl control;
        internal Point origin;

        public Group() { Tiles = new TileCollection(this); }

        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        public TileCollection Tiles { get; }
        public C1TileControl TileControl => control;
        public int Index => control == null ? -1 : control.Groups.IndexOf(this);

        /// <summary>Width of the group's laid-out tiles (one column of cells per tile in a horizontal control).</summary>
        public int Width => control == null ? 0 : control.GroupExtent(this).Width;
        public int Height => control == null ? 0 : control.GroupExtent(this).Height;
    }

    public class GroupCollection : Collection<Group>
    {
        readonly C1TileControl control;
        internal GroupCollection(C1TileControl control) { this.control = control; }

        public Group this[string name] => this.FirstOrDefault(g => g.Name == name);

        protected override void InsertItem(int index, Group item) { item.control = control; base.InsertItem(index, item); control.Relayout(); }
        protected override void RemoveItem(int index) { this[index].control = null; base.RemoveItem(index); control.Relayout(); }
        protected override void ClearItems() { foreach (Group g in this) g.control = null; base.ClearItems(); control.Relayout(); }

        /// <summary>Removes all groups; with dispose their tiles' images are disposed too.</summary>
        public void Clear(bool dispose)
        {
            var groups = this.ToList();
            Clear();
            if (dispose)
                foreach (Group g in groups)
                    foreach (Tile t in g.Tiles) { t.Image?.Dispose(); t.Image1?.Dispose(); t.Image2?.Dispose(); }
        }
    }

    public class TileCollection : Collection<Tile>
    {
        readonly Group group;
        internal TileCollection(Group group) { this.group = group; }
        /// <summary>The tile of that name (null when there is none).</summary>
        public Tile this[string name] => this.FirstOrDefault(x => x.Name == name);

        protected override void InsertItem(int index, Tile item) { item.group = group; base.InsertItem(index, item); group.control?.Relayout(); }

        /// <summary>Removes the tile of that name (false when there is none).</summary>
        public bool Remove(string name)
        {
            Tile t = this.FirstOrDefault(x => x.Name == name);
            return t != null && Remove(t);
        }
        protected override void RemoveItem(int index) { this[index].group = null; base.RemoveItem(index); group.control?.Relayout(); }
        protected override void ClearItems() { foreach (Tile t in this) t.group = null; base.ClearItems(); group.control?.Relayout(); }
    }

    /// <summary>A tile: texts, images and colours drawn by its template; size in cells.</summary>
    public class Tile
    {
        internal Group group;
        internal Rectangle bounds;

        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public string Text1 { get; set; } = "";
        public string Text2 { get; set; } = "";
        public string Text3 { get; set; } = "";
        public string Text4 { get; set; } = "";
        public string Text5 { get; set; } = "";
        public string Text6 { get; set; } = "";
        public string Text7 { get; set; } = "";
        public string Text8 { get; set; } = "";
        public string Text9 { get; set; } = "";
        public Image Image { get; set; }
        public Image Image1 { get; set; }
        public Image Image2 { get; set; }
        public Color BackColor { get; set; }
        public Color BackColor1 { get; set; }
        public Color BackColor2 { get; set; }
        public Color BackColor3 { get; set; }
        public Color ForeColor { get; set; }
        public Color ForeColor1 { get; set; }
        public Color ForeColor2 { get; set; }
        public Color ForeColor3 { get; set; }
        public int IntValue { get; set; }
        public int IntValue1 { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public Template Template { get; set; }
        public int HorizontalSize { get; set; } = 1;
        public int VerticalSize { get; set; } = 1;

        public Group Group => group;
        public C1TileControl TileControl => group?.control;
        public int Index => group == null ? -1 : group.Tiles.IndexOf(this);

        /// <summary>The position inside its group (the group's origin is where the previous groups end).</summary>
        public int X => bounds.X - (group?.origin.X ?? 0);
        public int Y => bounds.Y - (group?.origin.Y ?? 0);
        public int Width => bounds.Width;
        public int Height => bounds.Height;

        public event PaintEventHandler Paint;

        public void Invalidate() => TileControl?.Invalidate(bounds);

        internal void RaisePaint(PaintEventArgs e) => Paint?.Invoke(this, e);
    }

    /// <summary>
    /// The tile control: groups of tiles laid out in cells (CellWidth x CellHeight, CellSpacing apart)
    /// along the Orientation; each tile is drawn plainly with its texts (those its template's text elements select, each at
    /// the element's margin; without a template its first four, joined), then its Paint event is raised.
    /// </summary>
    public class C1TileControl : Control
    {
        int updating;
        Tile hot;

        public C1TileControl()
        {
            Groups = new GroupCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public GroupCollection Groups { get; }
        public TemplateCollection Templates { get; } = new TemplateCollection();
        int cellWidth = 64, cellHeight = 64;
        public int CellWidth { get => cellWidth; set { cellWidth = value; Relayout(); } }
        public int CellHeight { get => cellHeight; set { cellHeight = value; Relayout(); } }
        /// <summary>
        /// Setting CellSpacing does not lay the tiles out again in this stub, and neither does
        /// setting GroupSpacing, SurfacePadding or Orientation. The change shows only at the next
        /// Relayout, for example after CellWidth, a resize or EndUpdate. The ComponentOne control
        /// rearranges its tiles as soon as these change.
        /// </summary>
        public int CellSpacing { get; set; } = 8;
        public int GroupSpacing { get; set; } = 24;
        public Padding SurfacePadding { get; set; } = new Padding(8);
        public LayoutOrientation Orientation { get; set; } = LayoutOrientation.Horizontal;
        /// <summary>
        /// ScrollBarStyle and the group caption settings (GroupForeColor, GroupTextBold, GroupFont,
        /// GroupTextSize, GroupTextY) are only stored here. This stub draws no scroll bar and no
        /// group captions, unlike the ComponentOne control, which shows each group's Text with its
        /// tiles.
        /// </summary>
        public ScrollBarStyle ScrollBarStyle { get; set; }
        public int ScrollOffset { get; set; }
        public Color? HotBackColor { get; set; }
        public Color HotForeColor { get; set; }
        public Color GroupForeColor { get; set; }
        public ThreeStateBoolean GroupTextBold { get; set; }
        public Font GroupFont { get; set; }
        /// <summary>
        /// AllowRearranging is only stored: this stub has no dragging of tiles. The ComponentOne
        /// control lets the user move tiles when this is on.
        /// </summary>
        public bool AllowRearranging { get; set; }
        public bool AllowChecking { get; set; }
        public Template DefaultTemplate { get; set; }
        public float GroupTextSize { get; set; }
        public CommonImage CommonImage1 { get; } = new CommonImage();
        public Color? TileBackColor { get; set; }
        /// <summary>
        /// CheckBackColor and HotCheckBackColor are never drawn in this stub, so a checked tile
        /// looks the same as an unchecked one. The ComponentOne control marks checked tiles.
        /// </summary>
        public Color? CheckBackColor { get; set; }
        public Color? HotCheckBackColor { get; set; }
        public Padding GroupPadding { get; set; } = new Padding(8);
        public int GroupTextY { get; set; }

        public event TileEventHandler TileClicked;
        public event TileEventHandler TileChecked;
        public event TileEventHandler TileUnchecked;

        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (updating > 0) updating--; if (updating == 0) Relayout(); }

        public void InvalidateTiles() => Invalidate();

        /// <summary>Reads the cell size (CellWidth, CellHeight, CellSpacing of the root) and templates (Template elements with Name
        /// and element children, margins as "l,t,r,b") from an XML stream.</summary>
        public void LoadXml(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);
            CellWidth = (int?)doc.Root.Attribute("CellWidth") ?? CellWidth;
            CellHeight = (int?)doc.Root.Attribute("CellHeight") ?? CellHeight;
            CellSpacing = (int?)doc.Root.Attribute("CellSpacing") ?? CellSpacing;
            foreach (XElement te in doc.Descendants().Where(e => e.Name.LocalName == "Template"))
            {
                var t = new Template { Name = (string)te.Attribute("Name") ?? "", Description = (string)te.Attribute("Description") ?? "" };
                foreach (XElement ee in te.Descendants().Where(e => e.Name.LocalName.EndsWith("Element")))
                {
                    BaseElement el = ee.Name.LocalName == "TextElement" ? new TextElement { Text = (string)ee.Attribute("Text") ?? "", TextSelector = (int?)ee.Attribute("TextSelector") ?? 0,
                        ForeColorSelector = (ForeColorSelector)Enum.Parse(typeof(ForeColorSelector), (string)ee.Attribute("ForeColorSelector") ?? "Default") }
                        : ee.Name.LocalName == "ImageElement" ? (BaseElement)new ImageElement { ImageSelector = (int?)ee.Attribute("ImageSelector") ?? 0 }
                        : new PanelElement();
                    el.Name = (string)ee.Attribute("Name") ?? "";
                    string m = (string)ee.Attribute("Margin");
                    if (!string.IsNullOrEmpty(m))
                    {
                        int[] v = m.Split(',').Select(x => int.Parse(x.Trim())).ToArray();
                        el.Margin = v.Length == 4 ? new Padding(v[0], v[1], v[2], v[3]) : new Padding(v[0]);
                    }
                    t.Elements.Add(el);
                }
                Template old = Templates[t.Name];
                if (old != null) Templates.Remove(old);
                Templates.Add(t);
            }
            Relayout();
        }

        internal Size GroupExtent(Group g)
        {
            Rectangle r = Rectangle.Empty;
            foreach (Tile t in g.Tiles) if (t.Visible) r = r.IsEmpty ? t.bounds : Rectangle.Union(r, t.bounds);
            return r.IsEmpty ? Size.Empty : new Size(r.Width + GroupSpacing, r.Height + GroupSpacing);
        }

        /// <summary>Places the tiles: groups one after another along the orientation, tiles filling cells across the other side.</summary>
        internal void Relayout()
        {
            if (updating > 0) return;
            int along = Orientation == LayoutOrientation.Horizontal ? SurfacePadding.Left : SurfacePadding.Top;
            int acrossMax = Math.Max(CellHeight, (Orientation == LayoutOrientation.Horizontal ? Height - SurfacePadding.Vertical : Width - SurfacePadding.Horizontal));
            foreach (Group g in Groups)
            {
                if (!g.Visible) continue;
                g.origin = Orientation == LayoutOrientation.Horizontal ? new Point(along, SurfacePadding.Top) : new Point(SurfacePadding.Left, along);
                int a = 0, b = 0, lineSize = 0;
                foreach (Tile t in g.Tiles)
                {
                    if (!t.Visible) continue;
                    int w = t.HorizontalSize * CellWidth + (t.HorizontalSize - 1) * CellSpacing;
                    int h = t.VerticalSize * CellHeight + (t.VerticalSize - 1) * CellSpacing;
                    int across = Orientation == LayoutOrientation.Horizontal ? h : w;
                    int alongSize = Orientation == LayoutOrientation.Horizontal ? w : h;
                    if (b > 0 && b + across > acrossMax) { a += lineSize + CellSpacing; b = 0; lineSize = 0; }
                    t.bounds = Orientation == LayoutOrientation.Horizontal
                        ? new Rectangle(along + a, SurfacePadding.Top + b, w, h)
                        : new Rectangle(SurfacePadding.Left + b, along + a, w, h);
                    b += across + CellSpacing;
                    lineSize = Math.Max(lineSize, alongSize);
                }
                along += a + lineSize + GroupSpacing;
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); Relayout(); }

        Tile TileAt(Point p)
        {
            Point q = Orientation == LayoutOrientation.Horizontal ? new Point(p.X - ScrollOffset, p.Y) : new Point(p.X, p.Y - ScrollOffset);
            foreach (Group g in Groups) foreach (Tile t in g.Tiles) if (t.Visible && t.bounds.Contains(q)) return t;
            return null;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            var g = pe.Graphics;
            foreach (Group gr in Groups)
            {
                if (!gr.Visible) continue;
                foreach (Tile t in gr.Tiles)
                {
                    if (!t.Visible) continue;
                    Rectangle r = t.bounds;
                    if (Orientation == LayoutOrientation.Horizontal) r.X += ScrollOffset; else r.Y += ScrollOffset;
                    if (!r.IntersectsWith(pe.ClipRectangle)) continue;
                    Color back = t == hot && !(HotBackColor ?? Color.Empty).IsEmpty ? HotBackColor.Value : !t.BackColor.IsEmpty ? t.BackColor : !(TileBackColor ?? Color.Empty).IsEmpty ? TileBackColor.Value : SystemColors.Control;
                    Color fore = t == hot && !HotForeColor.IsEmpty ? HotForeColor : t.ForeColor.IsEmpty ? ForeColor : t.ForeColor;
                    using (var b = new SolidBrush(back)) g.FillRectangle(b, r);
                    string text = string.Join("\n", new[] { t.Text, t.Text1, t.Text2, t.Text3 }.Where(s => !string.IsNullOrEmpty(s)));
                    // Only text is drawn here. Image and panel elements, the tile's Image
                    // properties and CommonImage1 are not drawn in this stub, unlike the
                    // ComponentOne control, which renders them through the tile's template.
                    using (var b = new SolidBrush(fore))
                        if (t.Template == null) g.DrawString(text, Font, b, r);
                        else foreach (TextElement te in TextElements(t.Template.Elements))     // each where its margin puts it in the tile, in the tile colour its ForeColorSelector names
                            using (var tb = new SolidBrush(new[] { fore, fore, t.ForeColor1, t.ForeColor2, t.ForeColor3 }[(int)te.ForeColorSelector] is Color c && !c.IsEmpty ? c : fore))
                                g.DrawString(Texts(t)[te.TextSelector], Font, tb, new RectangleF(r.X + te.Margin.Left, r.Y + te.Margin.Top, r.Width - te.Margin.Left, r.Height - te.Margin.Top));
                    var state = g.Save();
                    g.SetClip(r);
                    t.RaisePaint(new PaintEventArgs(g, r));
                    g.Restore(state);
                }
            }
        }

        static string[] Texts(Tile t) => new[] { t.Text, t.Text1, t.Text2, t.Text3, t.Text4, t.Text5, t.Text6, t.Text7, t.Text8, t.Text9 };
        static IEnumerable<TextElement> TextElements(IEnumerable<BaseElement> els) => els.SelectMany(e => e is TextElement te ? new[] { te } : TextElements(e.Children));

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Tile t = TileAt(e.Location);
            if (t != hot) { hot = t; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (hot != null) { hot = null; Invalidate(); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Tile t = TileAt(e.Location);
            if (t == null || !t.Enabled) return;
            if (e.Button == MouseButtons.Left)
                TileClicked?.Invoke(this, new TileEventArgs(t));
            else if (AllowChecking && e.Button == MouseButtons.Right)
            {
                t.Checked = !t.Checked;
                (t.Checked ? TileChecked : TileUnchecked)?.Invoke(this, new TileEventArgs(t));
                t.Invalidate();
            }
        }
    }
}
