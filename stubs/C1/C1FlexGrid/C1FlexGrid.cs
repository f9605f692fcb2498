// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
    public enum CellStyleEnum { Normal, Alternate, Fixed, Highlight, Focus, Editor, Search, Frozen, FrozenAlternate, NewRow, EmptyArea, SelectedColumnHeader, SelectedRowHeader, GrandTotal, Subtotal0, Subtotal1, Subtotal2, Subtotal3, Subtotal4, Subtotal5 }
    public enum GlyphEnum { Ascending, Descending, Checked, Unchecked, Grayed, Collapsed, Expanded, ErrorInfo, DBCursor, DBAdd, FilterEditor, FilteredColumn }
    public enum SubtotalPositionEnum { AboveData, BelowData }

    public class CellStyle
    {
        public CellStyle(string name) { Name = name; }
        public string Name { get; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
    }

    /// <summary>The grid's styles: the built-in ones by enum or name, and any added by name.</summary>
    public class CellStyleCollection
    {
        readonly Dictionary<string, CellStyle> styles = new Dictionary<string, CellStyle>();

        public CellStyleCollection()
        {
            foreach (CellStyleEnum e in System.Enum.GetValues(typeof(CellStyleEnum)))
                styles[e.ToString()] = new CellStyle(e.ToString()) { BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText };
            this[CellStyleEnum.Fixed].BackColor = SystemColors.Control;
            this[CellStyleEnum.Highlight].BackColor = SystemColors.Highlight;
            this[CellStyleEnum.Highlight].ForeColor = SystemColors.HighlightText;
            this[CellStyleEnum.EmptyArea].BackColor = SystemColors.AppWorkspace;
        }

        public CellStyle this[CellStyleEnum e] => styles[e.ToString()];

        /// <summary>A name not in the collection gives null.</summary>
        public CellStyle this[string name] => styles.TryGetValue(name, out CellStyle s) ? s : null;

        public CellStyle Add(string name)
        {
            if (!styles.TryGetValue(name, out CellStyle s))
                styles[name] = s = new CellStyle(name) { BackColor = Normal.BackColor, ForeColor = Normal.ForeColor };
            return s;
        }

        public CellStyle Normal => this[CellStyleEnum.Normal];
        public CellStyle EmptyArea => this[CellStyleEnum.EmptyArea];
        public CellStyle Highlight => this[CellStyleEnum.Highlight];
        public CellStyle Fixed => this[CellStyleEnum.Fixed];
    }

    /// <summary>The images the grid draws for check boxes, tree nodes and sorting; each starts blank.</summary>
    public class GridGlyphs
    {
        readonly Dictionary<GlyphEnum, Image> glyphs = new Dictionary<GlyphEnum, Image>();

        public Image this[GlyphEnum e]
        {
            get
            {
                if (!glyphs.TryGetValue(e, out Image i))
                    glyphs[e] = i = new Bitmap(13, 13);
                return i;
            }
            set => glyphs[e] = value;
        }
    }

    public class GridTree
    {
        public Color LineColor { get; set; } = Color.Gray;
        public DashStyle LineStyle { get; set; } = DashStyle.Solid;
        public int Column { get; set; } = -1;
    }

    public class C1FlexGrid : Control
    {
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public CellStyleCollection Styles { get; } = new CellStyleCollection();
        public GridGlyphs Glyphs { get; } = new GridGlyphs();
        public GridTree Tree { get; } = new GridTree();
        public SubtotalPositionEnum SubtotalPosition { get; set; } = SubtotalPositionEnum.AboveData;
    }
}
