// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
    public enum CellStyleEnum { Normal, Alternate, Fixed, Highlight, Focus, Editor, Search, Frozen, FrozenAlternate, NewRow, EmptyArea, SelectedColumnHeader, SelectedRowHeader, GrandTotal, Subtotal0, Subtotal1, Subtotal2, Subtotal3, Subtotal4, Subtotal5 }
    public enum GlyphEnum { Ascending, Descending, Checked, Unchecked, Grayed, Collapsed, Expanded, ErrorInfo, DBCursor, DBAdd, FilterEditor, FilteredColumn }
    public enum SubtotalPositionEnum { AboveData, BelowData, None }
    [Flags] public enum SortFlags { None = 0, Ascending = 1, Descending = 2, AsDisplayed = 4, IgnoreCase = 8, UseColSort = 16 }
    public enum AllowDraggingEnum { None, Columns, Rows, Both }
    public enum AllowSortingEnum { None, SingleColumn, MultiColumn, MultiColumnAndSortColumnWithoutDataSource }
    public enum AllowResizingEnum { None, Columns, Rows, Both, ColumnsUniform, RowsUniform, BothUniform }
    public enum AllowMergingEnum { None, Free, RestrictRows, RestrictCols, RestrictAll, FixedOnly, Spill, Nodes, Custom }
    public enum KeyActionEnum { None, MoveDown, MoveAcross, MoveAcrossOut, MoveDownOut }
    public enum FocusRectEnum { None, Light, Heavy, Solid, Raised, Inset }
    public enum SelectionModeEnum { Default, Cell, CellRange, Row, RowRange, Column, ColumnRange, ListBox, MultiRange }
    [Flags] public enum TreeStyleFlags { None = 0, Lines = 1, Symbols = 2, ButtonBar = 4, Leaf = 8, Simple = Lines | Symbols, Complete = Lines | Symbols | ButtonBar, SimpleLeaf = Simple | Leaf, CompleteLeaf = Complete | Leaf }
    public enum DropModeEnum { None, Manual, Automatic }
    public enum DragModeEnum { Manual, Automatic, AutomaticMove, AutomaticCopy }
    public enum DrawModeEnum { Normal, OwnerDraw }
    public enum TextAlignEnum { LeftTop, LeftCenter, LeftBottom, CenterTop, CenterCenter, CenterBottom, RightTop, RightCenter, RightBottom, GeneralTop, GeneralCenter, GeneralBottom }
    public enum ImageAlignEnum { LeftTop, LeftCenter, LeftBottom, CenterTop, CenterCenter, CenterBottom, RightTop, RightCenter, RightBottom, Scale, Stretch, Tile, Hide, TileStretch }
    public enum HighLightEnum { Never, Always, WithFocus }
    public enum ShowThemedHeadersEnum { None, Rows, Columns, Both }
    public enum ShowSortPositionEnum { Automatic, Show, Hide }
    [Flags] public enum ScrollFlags { None = 0, DelayedScroll = 1, AlwaysVisible = 2, ScrollByRowColumn = 4, ShowScrollTips = 8 }
    [Flags] public enum ClearFlags { Content = 1, Style = 2, UserData = 4, All = 7 }
    [Flags] public enum DrawCellFlags { Background = 1, Border = 2, Content = 4, All = 7 }
    [Flags] public enum EditFlags { None = 0, AutoSearch = 1, CycleOnDoubleClick = 2, MultiCheck = 4, UseMnemonic = 8, ExitOnLeftRightKeys = 16, DelayedCommit = 32, All = 63, EditOnRequest = 64 }
    public enum HitTestTypeEnum { None, Cell, ColumnHeader, RowHeader, TopLeftCell, ColumnResize, RowResize, ColumnFreeze, RowFreeze, Checkbox, EditButton, OutlineBar, OutlineTree, FilterIcon }
    public enum MoveCursorEnum { None, CellNext, CellPrev, CellUp, CellDown, CellLeft, CellRight, CellTop, CellBottom, CellHome, CellEnd, PageUp, PageDown, PageLeft, PageRight }
    public enum NodeTypeEnum { Root, Parent, FirstChild, LastChild, FirstSibling, LastSibling, NextSibling, PreviousSibling }
    public enum CheckEnum { None, Checked, Unchecked, Grayed, TSChecked, TSUnchecked, TSGrayed }
    public enum BorderStyleEnum { None, Flat, Double, Raised, Inset, Groove, Fillet, Dotted }
    public enum BorderDirEnum { Both, Horizontal, Vertical, Outline }
    public enum TextEffectEnum { Flat, Raised, Inset }
    public enum DisplayEnum { TextOnly, ImageOnly, Overlay, Stack, None }
    [Flags] public enum StyleElementFlags { None = 0, Font = 1, BackColor = 2, ForeColor = 4, Margins = 8, Border = 16, TextAlign = 32, TextEffect = 64, ImageAlign = 128, ImageSpacing = 256, BackgroundImage = 512, BackgroundImageLayout = 1024, WordWrap = 2048, Trimming = 4096, Display = 8192, Format = 16384, EditMask = 32768, ComboList = 65536, ImageMap = 131072, DataMap = 262144, DataType = 524288, TextDirection = 1048576, UserData = 2097152, All = 4194303 }
    public enum GridChangedTypeEnum { GridChanged, CellChanged, RowAdded, RowRemoved, RowMoved, ColAdded, ColRemoved, ColMoved, LayoutChanged, StyleChanged, RepaintGrid, Update, RowSelected, ColSelected }

    /// <summary>A cell's look: colours, font, alignment, format and border; style strings as "Name{BackColor:..;ForeColor:..;...}".</summary>
    public class CellStyle
    {
        readonly CellStyleCollection owner;

        public CellStyle(string name) : this(name, null) { }
        internal CellStyle(string name, CellStyleCollection owner) { Name = name; this.owner = owner; }

        Color backColor, foreColor;
        Font font;

        public string Name { get; internal set; }
        /// <summary>The elements this style sets itself.</summary>
        public StyleElementFlags DefinedElements { get; private set; }
        /// <summary>
        /// Only BackColor, ForeColor and Font change DefinedElements in this stub; the other
        /// setters leave it as it was, unlike C1, where setting any element marks it defined. Also,
        /// only ForeColor and Font fall back to the Normal style here; BackColor, TextAlign, Format
        /// and the rest do not inherit from a parent style as they do in C1.
        /// </summary>
        public Color BackColor { get => backColor; set { backColor = value; DefinedElements |= StyleElementFlags.BackColor; } }
        // a style without its own fore colour (or font) inherits Normal's, and Normal the default font (C1 styles never give null)
        public Color ForeColor { get => foreColor.IsEmpty && owner != null && owner.Normal != this ? owner.Normal.ForeColor : foreColor; set { foreColor = value; DefinedElements |= StyleElementFlags.ForeColor; } }
        public Font Font { get => font ?? (owner != null && owner.Normal != this ? owner.Normal.Font : Control.DefaultFont); set { font = value; DefinedElements = value == null ? DefinedElements & ~StyleElementFlags.Font : DefinedElements | StyleElementFlags.Font; } }
        public TextAlignEnum TextAlign { get; set; } = TextAlignEnum.GeneralCenter;
        public ImageAlignEnum ImageAlign { get; set; } = ImageAlignEnum.LeftCenter;
        public string Format { get; set; } = "";
        public Type DataType { get; set; }
        public bool WordWrap { get; set; }
        public StringTrimming Trimming { get; set; } = StringTrimming.None;
        public TextEffectEnum TextEffect { get; set; }
        public DisplayEnum Display { get; set; } = DisplayEnum.Stack;
        public Image BackgroundImage { get; set; }
        public System.Drawing.Printing.Margins Margins { get; set; } = new System.Drawing.Printing.Margins(2, 2, 1, 1);
        public CellBorder Border { get; } = new CellBorder();
        public string ComboList { get; set; } = "";
        public string EditMask { get; set; } = "";
        public System.Collections.IDictionary ImageMap { get; set; }
        public System.Collections.IDictionary DataMap { get; set; }
        public object UserData { get; set; }

        public void Clear()
        {
            // BackColor and ForeColor are reset through their setters, so both stay flagged in
            // DefinedElements after Clear, unlike C1, where clearing an element undefines it; Font
            // = null does clear its flag.
            BackColor = Color.Empty; ForeColor = Color.Empty; Font = null; Format = "";
            TextAlign = TextAlignEnum.GeneralCenter; ImageAlign = ImageAlignEnum.LeftCenter;
        }

        /// <summary>Copies the given style's settings that are set onto this one.</summary>
        public void MergeWith(CellStyle s)
        {
            if (s == null) return;
            if (!s.BackColor.IsEmpty) BackColor = s.BackColor;
            if (!s.foreColor.IsEmpty) ForeColor = s.foreColor;
            if (s.font != null) Font = s.font;
            if (!string.IsNullOrEmpty(s.Format)) Format = s.Format;
            TextAlign = s.TextAlign; ImageAlign = s.ImageAlign; WordWrap = s.WordWrap; Trimming = s.Trimming;
            if (s.DataType != null) DataType = s.DataType;
            if (s.BackgroundImage != null) BackgroundImage = s.BackgroundImage;
            Border.Color = s.Border.Color; Border.Style = s.Border.Style; Border.Width = s.Border.Width; Border.Direction = s.Border.Direction;
        }

        internal CellStyle Clone(string name)
        {
            var c = new CellStyle(name, owner);
            c.MergeWith(this);
            c.BackColor = BackColor; c.ForeColor = ForeColor;
            return c;
        }

        public string BuildString() => BuildString(false);

        /// <summary>The style's settings as "Key:Value;" pairs (colours and fonts in invariant text).</summary>
        public string BuildString(bool includeEmpty)
        {
            var sb = new StringBuilder();
            var cc = new ColorConverter();
            var fc = new FontConverter();
            if (!BackColor.IsEmpty || includeEmpty) sb.Append("BackColor:").Append(cc.ConvertToInvariantString(BackColor)).Append(';');
            if (!foreColor.IsEmpty || includeEmpty) sb.Append("ForeColor:").Append(cc.ConvertToInvariantString(foreColor)).Append(';');
            if (font != null) sb.Append("Font:").Append(fc.ConvertToInvariantString(font)).Append(';');
            if (!string.IsNullOrEmpty(Format)) sb.Append("Format:").Append(Format).Append(';');
            sb.Append("TextAlign:").Append(TextAlign).Append(';');
            sb.Append("ImageAlign:").Append(ImageAlign).Append(';');
            if (WordWrap) sb.Append("WordWrap:True;");
            if (Border.Style != BorderStyleEnum.None) sb.Append("Border:").Append(Border.Style).Append(',').Append(Border.Width).Append(',').Append(cc.ConvertToInvariantString(Border.Color)).Append(',').Append(Border.Direction).Append(';');
            return sb.ToString();
        }

        /// <summary>Reads settings written by BuildString; unknown keys are skipped.</summary>
        public void ParseString(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            var cc = new ColorConverter();
            var fc = new FontConverter();
            foreach (string part in s.Split(';'))
            {
                int i = part.IndexOf(':');
                if (i <= 0) continue;
                string k = part.Substring(0, i).Trim(), v = part.Substring(i + 1).Trim();
                try
                {
                switch (k)
                {
                    case "BackColor": BackColor = (Color)cc.ConvertFromInvariantString(v); break;
                    case "ForeColor": ForeColor = (Color)cc.ConvertFromInvariantString(v); break;
                    case "Font": Font = (Font)fc.ConvertFromInvariantString(v); break;
                    case "Format": Format = v; break;
                    case "TextAlign": TextAlign = (TextAlignEnum)Enum.Parse(typeof(TextAlignEnum), v); break;
                    case "ImageAlign": ImageAlign = (ImageAlignEnum)Enum.Parse(typeof(ImageAlignEnum), v); break;
                    case "WordWrap": WordWrap = bool.Parse(v); break;
                    case "Border":
                        string[] b = v.Split(',');
                        Border.Style = (BorderStyleEnum)Enum.Parse(typeof(BorderStyleEnum), b[0]);
                        if (b.Length > 1) Border.Width = int.Parse(b[1], CultureInfo.InvariantCulture);
                        if (b.Length > 2) Border.Color = (Color)cc.ConvertFromInvariantString(b[2]);
                        if (b.Length > 3) Border.Direction = (BorderDirEnum)Enum.Parse(typeof(BorderDirEnum), b[3]);
                        break;
                }
                }
                // a value this stand-in can't read is skipped, as an unknown key is
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex is OverflowException) { }
            }
        }

        /// <summary>Draws text and image in the bounds with this style's colours, font and alignment.</summary>
        public void Render(Graphics g, Rectangle r, string text, Image img, DrawCellFlags flags)
        {
            if ((flags & DrawCellFlags.Background) != 0 && !BackColor.IsEmpty)
                using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
            // Border.Direction is ignored here, and all four edges are drawn as one rectangle; in
            // C1 the direction decides which edges are drawn. TextEffect, Display and
            // BackgroundImage are also never drawn by this stub, though C1 draws them.
            if ((flags & DrawCellFlags.Border) != 0 && Border.Style != BorderStyleEnum.None && Border.Width > 0)
                using (var p = new Pen(Border.Color, Border.Width)) g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            if ((flags & DrawCellFlags.Content) == 0) return;
            Rectangle inner = new Rectangle(r.X + Margins.Left, r.Y + Margins.Top, Math.Max(0, r.Width - Margins.Left - Margins.Right), Math.Max(0, r.Height - Margins.Top - Margins.Bottom));
            if (img != null)
            {
                g.DrawImage(img, inner.X, inner.Y + (inner.Height - img.Height) / 2, img.Width, img.Height);
                inner.X += img.Width + 2; inner.Width = Math.Max(0, inner.Width - img.Width - 2);
            }
            if (!string.IsNullOrEmpty(text))
                using (var b = new SolidBrush(ForeColor.IsEmpty ? SystemColors.WindowText : ForeColor))
                using (var sf = GetStringFormat())
                    g.DrawString(text, Font ?? Control.DefaultFont, b, inner, sf);
        }

        public void Render(Graphics g, Rectangle r, string text, Image img) => Render(g, r, text, img, DrawCellFlags.All);
        public void Render(Graphics g, Rectangle r, string text) => Render(g, r, text, null, DrawCellFlags.All);

        internal StringFormat GetStringFormat()
        {
            var sf = new StringFormat { Trimming = Trimming };
            if (!WordWrap) sf.FormatFlags |= StringFormatFlags.NoWrap;
            string a = TextAlign.ToString();
            sf.Alignment = a.StartsWith("Right") ? StringAlignment.Far : a.StartsWith("Center") ? StringAlignment.Center : StringAlignment.Near;
            sf.LineAlignment = a.EndsWith("Bottom") ? StringAlignment.Far : a.EndsWith("Top") ? StringAlignment.Near : StringAlignment.Center;
            return sf;
        }

    }

    public class CellBorder
    {
        public Color Color { get; set; } = SystemColors.ControlDark;
        public BorderStyleEnum Style { get; set; } = BorderStyleEnum.None;
        public int Width { get; set; } = 1;
        public BorderDirEnum Direction { get; set; } = BorderDirEnum.Both;
    }

    /// <summary>The grid's styles: the built-in ones by enum or name, and any added by name.</summary>
    public class CellStyleCollection : System.Collections.IEnumerable
    {
        readonly List<CellStyle> list = new List<CellStyle>();

        public CellStyleCollection()
        {
            foreach (CellStyleEnum e in Enum.GetValues(typeof(CellStyleEnum)))
                list.Add(new CellStyle(e.ToString(), this) { BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText });
            this[CellStyleEnum.Fixed].BackColor = SystemColors.Control;
            this[CellStyleEnum.Highlight].BackColor = SystemColors.Highlight;
            this[CellStyleEnum.Highlight].ForeColor = SystemColors.HighlightText;
            this[CellStyleEnum.EmptyArea].BackColor = SystemColors.AppWorkspace;
        }

        public CellStyle this[CellStyleEnum e] => this[e.ToString()];

        /// <summary>A name not in the collection gives null.</summary>
        public CellStyle this[string name] => list.Find(s => s.Name == name);

        public CellStyle this[int index] => list[index];

        public int Count => list.Count;

        public bool Contains(string name) => this[name] != null;
        public bool Contains(CellStyle s) => list.Contains(s);

        public CellStyle Add(string name)
        {
            CellStyle s = this[name];
            if (s == null)
                list.Add(s = new CellStyle(name, this) { BackColor = Normal.BackColor, ForeColor = Normal.ForeColor });
            return s;
        }

        /// <summary>A new style named so, starting as a copy of basedOn.</summary>
        public CellStyle Add(string name, CellStyle basedOn)
        {
            CellStyle s = Add(name);
            if (basedOn != null) { s.MergeWith(basedOn); s.BackColor = basedOn.BackColor; s.ForeColor = basedOn.ForeColor; }
            return s;
        }

        public CellStyle Add(string name, CellStyleEnum basedOn) => Add(name, this[basedOn]);

        public void Remove(string name) => list.RemoveAll(s => s.Name == name);
        public void Remove(CellStyle s) => list.Remove(s);

        /// <summary>Drops the styles added by name; the built-in ones stay.</summary>
        public void Clear() => list.RemoveAll(s => !Enum.IsDefined(typeof(CellStyleEnum), s.Name));

        /// <summary>All styles as "Name{settings}" entries, one a line.</summary>
        public string BuildString(bool includeEmpty)
        {
            var sb = new StringBuilder();
            foreach (CellStyle s in list) sb.Append(s.Name).Append('{').Append(s.BuildString(includeEmpty)).Append("}\t");
            return sb.ToString();
        }

        public string BuildString() => BuildString(false);

        /// <summary>Reads entries written by BuildString, adding styles not yet known.</summary>
        public void ParseString(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            foreach (string entry in s.Split('\t'))
            {
                int i = entry.IndexOf('{');
                if (i <= 0) continue;
                string name = entry.Substring(0, i).Trim();
                string body = entry.Substring(i + 1).TrimEnd().TrimEnd('}');
                Add(name).ParseString(body);
            }
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        public CellStyle Normal => this[CellStyleEnum.Normal];
        public CellStyle Alternate => this[CellStyleEnum.Alternate];
        public CellStyle EmptyArea => this[CellStyleEnum.EmptyArea];
        public CellStyle Highlight => this[CellStyleEnum.Highlight];
        public CellStyle Focus => this[CellStyleEnum.Focus];
        public CellStyle Fixed => this[CellStyleEnum.Fixed];
        public CellStyle Frozen => this[CellStyleEnum.Frozen];
        public CellStyle Editor => this[CellStyleEnum.Editor];
        public CellStyle NewRow => this[CellStyleEnum.NewRow];
        public CellStyle SelectedColumnHeader => this[CellStyleEnum.SelectedColumnHeader];
        public CellStyle SelectedRowHeader => this[CellStyleEnum.SelectedRowHeader];
    }

    /// <summary>The images the grid draws for check boxes, tree nodes and sorting; each starts blank.</summary>
    public class GridGlyphs
    {
        readonly Dictionary<GlyphEnum, Image> glyphs = new Dictionary<GlyphEnum, Image>();

        public Image this[GlyphEnum e]
        {
            get
            {
                // In this stub a glyph that has not been set is a new blank 13 by 13 bitmap, which
                // is then cached; C1 supplies drawn default glyphs.
                if (!glyphs.TryGetValue(e, out Image i))
                    glyphs[e] = i = new Bitmap(13, 13);
                return i;
            }
            set => glyphs[e] = value;
        }
    }

    public class GridTree
    {
        readonly C1FlexGridBase grid;
        internal GridTree(C1FlexGridBase grid) { this.grid = grid; }
        public GridTree() { }

        public Color LineColor { get; set; } = Color.Gray;
        public DashStyle LineStyle { get; set; } = DashStyle.Solid;
        public int Column { get; set; } = -1;
        public TreeStyleFlags Style { get; set; } = TreeStyleFlags.Complete;
        public int Indent { get; set; } = 15;
        public int MaximumLevel { get; private set; }
        internal bool HasNodes { get; private set; }
        /// <summary>
        /// This stub types NodeImageCollapsed as a Color; in C1 it is an Image.
        /// </summary>
        public Color NodeImageCollapsed { get; set; }

        /// <summary>Shows the nodes up to the level given and collapses the ones at it.</summary>
        public void Show(int level)
        {
            if (grid == null) return;
            foreach (Row r in grid.Rows)
                if (r.IsNode) r.Node.Collapsed = r.Node.Level >= level;
        }

        /// <summary>Sorts the nodes at the given level among their siblings by the data in columns col1 to col2.</summary>
        public void Sort(int level, SortFlags order, int col1, int col2)
        {
            if (grid != null) grid.Rows.SortNodes(level, order, col1, col2);
        }

        /// <summary>Sorts the nodes at the given level among their siblings with the comparer (of their rows).</summary>
        public void Sort(int level, System.Collections.IComparer comparer)
        {
            if (grid != null) grid.Rows.SortNodesWith(level, comparer);
        }

        internal void UpdateMaximumLevel()
        {
            int m = 0;
            bool any = false;
            foreach (Row r in grid.Rows) if (r.IsNode) { any = true; if (r.level > m) m = r.level; }
            MaximumLevel = m;
            HasNodes = any;
        }
    }

    /// <summary>A rectangle of cells (r1,c1)-(r2,c2) in a grid; its data and style act on all its cells.</summary>
    public struct CellRange
    {
        internal C1FlexGridBase grid;
        public int r1, c1, r2, c2;

        internal CellRange(C1FlexGridBase grid, int r1, int c1, int r2, int c2)
        {
            this.grid = grid; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        public int TopRow => Math.Min(r1, r2);
        public int BottomRow => Math.Max(r1, r2);
        public int LeftCol => Math.Min(c1, c2);
        public int RightCol => Math.Max(c1, c2);
        public bool IsValid => grid != null && r1 >= 0 && c1 >= 0 && r2 >= 0 && c2 >= 0 && BottomRow < grid.Rows.Count && RightCol < grid.Cols.Count;
        public bool IsSingleCell => r1 == r2 && c1 == c2;

        public bool Contains(int row, int col) => row >= TopRow && row <= BottomRow && col >= LeftCol && col <= RightCol;
        public bool ContainsRow(int row) => row >= TopRow && row <= BottomRow;
        public bool ContainsCol(int col) => col >= LeftCol && col <= RightCol;

        public void Normalize()
        {
            int t = TopRow, b = BottomRow, l = LeftCol, r = RightCol;
            r1 = t; r2 = b; c1 = l; c2 = r;
        }

        /// <summary>The top-left cell's data; setting it sets every cell of the range.</summary>
        public object Data
        {
            get => IsValid ? grid[TopRow, LeftCol] : null;
            set { if (!IsValid) return; for (int r = TopRow; r <= BottomRow; r++) for (int c = LeftCol; c <= RightCol; c++) grid[r, c] = value; }
        }

        public string DataDisplay => IsValid ? grid.GetDataDisplay(TopRow, LeftCol) : "";
        /// <summary>
        /// Here Clip is read-only and gives only the top-left cell's display text; in C1 it gets
        /// and sets the text of the whole range, with tabs between columns and new lines between
        /// rows.
        /// </summary>
        public string Clip => DataDisplay;

        /// <summary>The top-left cell's own style; setting it sets every cell's.</summary>
        public CellStyle Style
        {
            get => IsValid ? grid.GetCellStyle(TopRow, LeftCol) : null;
            set { if (!IsValid) return; for (int r = TopRow; r <= BottomRow; r++) for (int c = LeftCol; c <= RightCol; c++) grid.SetCellStyle(r, c, value); }
        }

        /// <summary>The range's own style, made (a copy of the grid's Normal) when it has none.</summary>
        public CellStyle StyleNew
        {
            get
            {
                CellStyle s = Style;
                if (s == null && IsValid)
                {
                    s = grid.Styles.Normal.Clone("");
                    Style = s;
                }
                return s;
            }
        }

        public CellStyle StyleDisplay => IsValid ? grid.GetCellStyleDisplay(TopRow, LeftCol) : null;

        public Image Image
        {
            get => IsValid ? grid.GetCellImage(TopRow, LeftCol) : null;
            set { if (!IsValid) return; for (int r = TopRow; r <= BottomRow; r++) for (int c = LeftCol; c <= RightCol; c++) grid.SetCellImage(r, c, value); }
        }

        public object UserData
        {
            get => IsValid ? grid.Rows[TopRow].GetCellUserData(grid.Cols[LeftCol]) : null;
            set { if (!IsValid) return; for (int r = TopRow; r <= BottomRow; r++) for (int c = LeftCol; c <= RightCol; c++) grid.Rows[r].SetCellUserData(grid.Cols[c], value); }
        }

        public CheckEnum Checkbox
        {
            get => IsValid ? grid.GetCellCheck(TopRow, LeftCol) : CheckEnum.None;
            set { if (!IsValid) return; for (int r = TopRow; r <= BottomRow; r++) for (int c = LeftCol; c <= RightCol; c++) grid.SetCellCheck(r, c, value); }
        }

        public void Clear(ClearFlags flags)
        {
            if (!IsValid) return;
            for (int r = TopRow; r <= BottomRow; r++)
                for (int c = LeftCol; c <= RightCol; c++)
                    grid.Rows[r].ClearCell(grid.Cols[c], flags);
            grid.Invalidate();
        }
    }

    public class HitTestInfo
    {
        internal HitTestInfo(int row, int col, HitTestTypeEnum type, Point pt) { Row = row; Column = col; Type = type; Point = pt; X = pt.X; Y = pt.Y; }
        public int Row { get; }
        public int Column { get; }
        public int Col => Column;
        public HitTestTypeEnum Type { get; }
        public Point Point { get; }
        public int X { get; }
        public int Y { get; }
    }
}
