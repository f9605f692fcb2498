// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    /// <summary>
    /// Imitates the event argument types and the FlexGrid control of the ComponentOne WinForms
    /// grid, keeping each row's data, styles, images and check states in per-row lookups keyed by
    /// Column. Selection, scrolling, sorting, outline collapsing and editing go through Select,
    /// ScrollPosition, Sort and StartEditing/FinishEditing, which raise their Before/After events
    /// and then call Invalidate. OnPaint works out row positions from the top on each paint, in two
    /// passes: the scrolled cells first, then the fixed cells over them. The counter updating is
    /// raised by BeginUpdate and lowered by EndUpdate, and while it is above zero painting and
    /// change events are held back. When EndUpdate brings it to zero, OnRowColsChanged pulls the
    /// cursor and selection back inside the current row and column counts and raises GridChanged.
    /// </summary>
    public class RowColEventArgs : EventArgs
    {
        public RowColEventArgs(int row, int col) { Row = row; Col = col; }
        public int Row { get; }
        public int Col { get; }
        public bool Cancel { get; set; }
    }

    public class RangeEventArgs : EventArgs
    {
        public RangeEventArgs(CellRange oldRange, CellRange newRange) { OldRange = oldRange; NewRange = newRange; }
        public CellRange OldRange { get; }
        public CellRange NewRange { get; }
        public bool Cancel { get; set; }
    }

    public class SortColEventArgs : EventArgs
    {
        public SortColEventArgs(int col, SortFlags order) { Col = col; Order = order; }
        public int Col { get; }
        public SortFlags Order { get; set; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }
    }

    public class BeforeMouseDownEventArgs : EventArgs
    {
        public BeforeMouseDownEventArgs(MouseButtons button, int clicks, int x, int y, int delta) { Button = button; Clicks = clicks; X = x; Y = y; Delta = delta; }
        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int X { get; }
        public int Y { get; }
        public int Delta { get; }
        public Point Location => new Point(X, Y);
        public bool Cancel { get; set; }
    }

    /// <summary>Raised for each cell drawn when DrawMode is OwnerDraw: the handler may change Style, Text and Image, draw (DrawCell) and set Handled.</summary>
    public class OwnerDrawCellEventArgs : EventArgs
    {
        readonly C1FlexGridBase grid;

        public OwnerDrawCellEventArgs(C1FlexGridBase grid, Graphics g, int row, int col, CellStyle style, Rectangle bounds, string text, Image image)
        {
            this.grid = grid; Graphics = g; Row = row; Col = col; Style = style; Bounds = bounds; Text = text; Image = image;
        }

        public Graphics Graphics { get; }
        public int Row { get; }
        public int Col { get; }
        public CellStyle Style { get; set; }
        public Rectangle Bounds { get; }
        public string Text { get; set; }
        public Image Image { get; set; }
        public bool Handled { get; set; }
        /// <summary>
        /// Fixed at false in this stub, which never raises OwnerDrawCell while measuring, since its
        /// AutoSize methods only measure text; the real grid raises OwnerDrawCell with Measuring
        /// true during auto-sizing, so handlers can skip drawing.
        /// </summary>
        public bool Measuring => false;

        public void DrawCell() => DrawCell(DrawCellFlags.All);

        /// <summary>Draws the given parts of the cell with the current Style, Text and Image; the cell is then the handler's, drawn (Handled).</summary>
        public void DrawCell(DrawCellFlags flags)
        {
            (Style ?? grid.Styles.Normal).Render(Graphics, Bounds, Text, Image, flags);
            Handled = true;
        }
    }

    public class GridChangedEventArgs : EventArgs
    {
        public GridChangedEventArgs(GridChangedTypeEnum type, int r1, int c1, int r2, int c2) { GridChangedType = type; R1 = r1; C1 = c1; R2 = r2; C2 = c2; }
        public GridChangedTypeEnum GridChangedType { get; }
        public int R1 { get; }
        public int C1 { get; }
        public int R2 { get; }
        public int C2 { get; }
    }

    public class DragRowColEventArgs : EventArgs
    {
        public DragRowColEventArgs(int col, int position) { Col = col; Row = col; Position = position; }
        public int Col { get; }
        public int Row { get; }
        public int Position { get; set; }
        public bool Cancel { get; set; }
    }

    public class KeyEditEventArgs : KeyEventArgs
    {
        public KeyEditEventArgs(int row, int col, Keys keyData) : base(keyData) { Row = row; Col = col; }
        public int Row { get; }
        public int Col { get; }
    }

    public class ValidateEditEventArgs : RowColEventArgs
    {
        public ValidateEditEventArgs(int row, int col, object value) : base(row, col) { Value = value; }
        public object Value { get; }
    }

    public delegate void RowColEventHandler(object sender, RowColEventArgs e);
    public delegate void RangeEventHandler(object sender, RangeEventArgs e);
    public delegate void SortColEventHandler(object sender, SortColEventArgs e);
    public delegate void BeforeMouseDownEventHandler(object sender, BeforeMouseDownEventArgs e);
    public delegate void OwnerDrawCellEventHandler(object sender, OwnerDrawCellEventArgs e);
    public delegate void GridChangedEventHandler(object sender, GridChangedEventArgs e);
    public delegate void DragRowColEventHandler(object sender, DragRowColEventArgs e);
    public delegate void KeyEditEventHandler(object sender, KeyEditEventArgs e);
    public delegate void ValidateEditEventHandler(object sender, ValidateEditEventArgs e);

    [Flags] public enum AutoSizeFlags { None = 0, IgnoreHidden = 1, IgnoreMerged = 2, SameSize = 4 }

    /// <summary>
    /// The grid: rows and columns of cells holding data, with fixed header rows/columns, a cell
    /// selection, an outline tree, sorting, a text editor for cells, and plain drawing (raising
    /// OwnerDrawCell for each cell when DrawMode is OwnerDraw).
    /// </summary>
    public class C1FlexGridBase : C1.Win.C1FlexGrid.Util.BaseControls.ScrollableControl, ISupportInitialize
    {
        // the designer brackets the grid's set-up with these
        public void BeginInit() { }
        public void EndInit() { }

        int row = -1, col = -1, rowSel = -1, colSel = -1;
        Point scroll;
        Control editor;
        Control customEditor;
        int editRow = -1, editCol = -1;

        public C1FlexGridBase()
        {
            Rows = new RowCollection(this);
            Cols = new ColumnCollection(this);
            Tree = new GridTree(this);
            Rows.Count = 1; Rows.Fixed = 1;
            Cols.Count = 1; Cols.Fixed = 1;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
        }

        public RowCollection Rows { get; }
        public ColumnCollection Cols { get; }
        public CellStyleCollection Styles { get; } = new CellStyleCollection();
        public GridGlyphs Glyphs { get; } = new GridGlyphs();
        public GridTree Tree { get; }
        /// <summary>
        /// Only stored in this stub, which never changes Styles from it; the real grid recolours
        /// its built-in styles to match the chosen visual style.
        /// </summary>
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public SubtotalPositionEnum SubtotalPosition { get; set; } = SubtotalPositionEnum.AboveData;
        public SelectionModeEnum SelectionMode { get; set; } = SelectionModeEnum.Default;
        public FocusRectEnum FocusRect { get; set; } = FocusRectEnum.Light;
        public HighLightEnum HighLight { get; set; } = HighLightEnum.Always;
        public DrawModeEnum DrawMode { get; set; } = DrawModeEnum.Normal;
        public DropModeEnum DropMode { get; set; } = DropModeEnum.None;
        public KeyActionEnum KeyActionEnter { get; set; } = KeyActionEnum.MoveDown;
        /// <summary>
        /// Only stored here: OnKeyDown has no Tab case, so Tab never moves the cursor in this stub,
        /// whereas the real grid moves across cells when this is MoveAcross.
        /// </summary>
        public KeyActionEnum KeyActionTab { get; set; } = KeyActionEnum.None;
        public AllowSortingEnum AllowSorting { get; set; } = AllowSortingEnum.SingleColumn;
        /// <summary>
        /// Only stored in this stub, which has no mouse dragging of columns or rows, so the drag
        /// events are never raised; the real grid lets the user drag columns to reorder them.
        /// </summary>
        public AllowDraggingEnum AllowDragging { get; set; } = AllowDraggingEnum.Columns;
        /// <summary>
        /// Only stored here: a press on a header edge (reported by HitTest as ColumnResize) resizes
        /// nothing, and the resize events are never raised; in the real grid the user resizes
        /// columns by dragging header edges.
        /// </summary>
        public AllowResizingEnum AllowResizing { get; set; } = AllowResizingEnum.Columns;
        public AllowMergingEnum AllowMerging { get; set; } = AllowMergingEnum.None;
        public bool AllowEditing { get; set; } = true;
        /// <summary>
        /// Only stored in this stub, which adds no template row for new entries; the real grid
        /// shows one at the bottom when this is true.
        /// </summary>
        public bool AllowAddNew { get; set; }
        public bool AllowDelete { get; set; }
        public bool ExtendLastCol { get; set; }
        public bool AutoResize { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        public bool ShowCursor { get; set; }
        public bool ShowSort { get; set; } = true;
        public bool ShowCellLabels { get; set; }
        public bool ShowButtons { get; set; }
        public ShowSortPositionEnum ShowSortPosition { get; set; }
        public ShowThemedHeadersEnum ShowThemedHeaders { get; set; } = ShowThemedHeadersEnum.Both;
        /// <summary>
        /// Read only by ScrollBarsVisible: the stub's base control draws no scroll bars, and
        /// AutoScrollMinSizeInternal is just stored, whereas the real grid shows them; scrolling
        /// here works only through ScrollPosition, the wheel and the keys.
        /// </summary>
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Both;
        public ScrollFlags ScrollOptions { get; set; }
        public EditFlags EditOptions { get; set; } = EditFlags.All;
        public bool Redraw { get => updating == 0; set { if (value) { updating = 0; Invalidate(); } else updating = 1; } }
        public bool UseCompatibleTextRendering { get; set; }
        /// <summary>
        /// Only stored in this stub: setting it binds nothing, so no rows or columns are generated
        /// and AfterDataRefresh is never raised, unlike the real grid, which loads the source's
        /// rows and, with AutoGenerateColumns, its columns.
        /// </summary>
        public object DataSource { get; set; }
        public string ClipSeparators { get; set; } = "\t\n";
        public DragModeEnum DragMode { get; set; } = DragModeEnum.Manual;

        /// <summary>The column the grid is sorted by (null when none).</summary>
        public Column SortColumn { get; private set; }

        /// <summary>Shows the sort glyph of the given order on a column without sorting.</summary>
        public void ShowSortAt(SortFlags order, int col)
        {
            foreach (Column c in Cols) if (c.Index != col) c.Sort = SortFlags.None;
            if (col >= 0 && col < Cols.Count)
            {
                Cols[col].Sort = order & (SortFlags.Ascending | SortFlags.Descending);
                SortColumn = Cols[col];
            }
            else SortColumn = null;
            Invalidate();
        }

        /// <summary>
        /// The columns as text: "count,fixed,frozen,0,0,defaultWidth,Columns:" then one
        /// "index{Width:w;Name:"n";Caption:"c";Visible:False;}" entry a column, tab-separated.
        /// </summary>
        public string ColumnInfo
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.Append(Cols.Count).Append(',').Append(Cols.Fixed).Append(',').Append(Cols.Frozen).Append(",0,0,").Append(Cols.DefaultSize).Append(",Columns:");
                foreach (Column c in Cols)
                {
                    sb.Append(c.Index).Append('{');
                    if (c.Width >= 0) sb.Append("Width:").Append(c.Width).Append(';');
                    if (c.Name.Length > 0) sb.Append("Name:\"").Append(c.Name).Append("\";");
                    if (c.Caption.Length > 0) sb.Append("Caption:\"").Append(c.Caption).Append("\";");
                    if (!c.Visible) sb.Append("Visible:False;");
                    sb.Append("}\t");
                }
                return sb.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                int i = value.IndexOf("Columns:", StringComparison.Ordinal);
                string[] head = (i >= 0 ? value.Substring(0, i) : value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                int n;
                if (head.Length > 0 && int.TryParse(head[0], out n) && n > 0) Cols.Count = n;
                if (head.Length > 1 && int.TryParse(head[1], out n)) Cols.Fixed = n;
                if (head.Length > 2 && int.TryParse(head[2], out n)) Cols.Frozen = n;
                if (head.Length > 5 && int.TryParse(head[5], out n) && n > 0) Cols.DefaultSize = n;
                if (i < 0) return;
                foreach (string entry in value.Substring(i + 8).Split('\t'))
                {
                    int b = entry.IndexOf('{');
                    if (b <= 0 || !int.TryParse(entry.Substring(0, b), out int ci)) continue;
                    if (ci >= Cols.Count) Cols.Count = ci + 1;
                    Column c = Cols[ci];
                    foreach (string kv in entry.Substring(b + 1).TrimEnd('}').Split(';'))
                    {
                        int k = kv.IndexOf(':');
                        if (k <= 0) continue;
                        string key = kv.Substring(0, k).Trim(), val = kv.Substring(k + 1).Trim().Trim('"');
                        switch (key)
                        {
                            case "Width": if (int.TryParse(val, out int w)) c.Width = w; break;
                            case "Name": c.Name = val; break;
                            case "Caption": c.Caption = val; break;
                            case "Visible": if (bool.TryParse(val, out bool v)) c.Visible = v; break;
                            case "AllowSorting": if (bool.TryParse(val, out bool s)) c.AllowSorting = s; break;
                            case "AllowEditing": if (bool.TryParse(val, out bool e)) c.AllowEditing = e; break;
                            case "DataType": c.DataType = Type.GetType(val, false) ?? c.DataType; break;
                            case "Format": c.Format = val; break;
                            case "TextAlign": if (Enum.TryParse(val, out TextAlignEnum ta)) c.TextAlign = ta; break;
                        }
                    }
                }
            }
        }

        /// <summary>The grid's styles as text (see CellStyleCollection.BuildString); null or empty leaves them as they are.</summary>
        public string StyleInfo
        {
            get => Styles.BuildString();
            set { if (!string.IsNullOrEmpty(value)) Styles.ParseString(value); Invalidate(); }
        }

        /// <summary>The top-level (level 0) node rows, top to bottom.</summary>
        public Node[] Nodes => Rows.Where(r => r.isNode && r.level == 0).Select(r => new Node(r)).ToArray();

        /// <summary>The scroll bars shown now: those allowed whose content does not fit.</summary>
        public ScrollBars ScrollBarsVisible
        {
            get
            {
                Size total = TotalSize;
                bool h = (ScrollBars == ScrollBars.Horizontal || ScrollBars == ScrollBars.Both) && total.Width > ClientSize.Width;
                bool v = (ScrollBars == ScrollBars.Vertical || ScrollBars == ScrollBars.Both) && total.Height > ClientSize.Height;
                return h && v ? ScrollBars.Both : h ? ScrollBars.Horizontal : v ? ScrollBars.Vertical : ScrollBars.None;
            }
        }

        public event OwnerDrawCellEventHandler OwnerDrawCell;
        public event RangeEventHandler BeforeSelChange;
        public event RangeEventHandler AfterSelChange;
        public event RangeEventHandler BeforeRowColChange;
        public event RangeEventHandler AfterRowColChange;
        public event RangeEventHandler BeforeScroll;
        public event RangeEventHandler AfterScroll;
        public event EventHandler SelChange;
        public event EventHandler RowColChange;
        public event BeforeMouseDownEventHandler BeforeMouseDown;
        public event SortColEventHandler BeforeSort;
        public event SortColEventHandler AfterSort;
        public event RowColEventHandler BeforeResizeColumn;
        public event RowColEventHandler AfterResizeColumn;
        public event RowColEventHandler BeforeResizeRow;
        public event RowColEventHandler AfterResizeRow;
        public event RowColEventHandler BeforeCollapse;
        public event RowColEventHandler AfterCollapse;
        public event RowColEventHandler BeforeEdit;
        public event RowColEventHandler StartEdit;
        public event ValidateEditEventHandler ValidateEdit;
        public event RowColEventHandler AfterEdit;
        public event EventHandler ChangeEdit;
        public event RowColEventHandler LeaveEdit;
        public event RowColEventHandler SetupEditor;
        public event RowColEventHandler CellChanged;
        public event RowColEventHandler CellButtonClick;
        public event RowColEventHandler AfterFreezeColumn;
        public event DragRowColEventHandler BeforeDragColumn;
        public event DragRowColEventHandler AfterDragColumn;
        public event DragRowColEventHandler BeforeDragRow;
        public event DragRowColEventHandler AfterDragRow;
        public event KeyEditEventHandler KeyDownEdit;
        public event KeyPressEventHandler KeyPressEdit;
        public event GridChangedEventHandler GridChanged;
        public event RowColEventHandler MouseEnterCell;
        public event RowColEventHandler MouseLeaveCell;
        public event EventHandler AfterDataRefresh;
        public event EventHandler AfterAddRow;

        #region data

        /// <summary>The data of a cell; setting it raises CellChanged.</summary>
        public object this[int r, int c]
        {
            get => r >= 0 && r < Rows.Count && c >= 0 && c < Cols.Count ? Rows[r][Cols[c]] : null;
            set
            {
                if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) throw new ArgumentOutOfRangeException(r < 0 || r >= Rows.Count ? "row" : "col");
                Row rr = Rows[r];
                // text put in a typed column is stored as that type, where it converts
                Type t = Cols[c].DataType;
                if (value is string text && t != null && t != typeof(string) && t != typeof(object))
                    try { value = Convert.ChangeType(text, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.CurrentCulture); } catch (Exception) { }
                if (value == null) rr.data.Remove(Cols[c]); else rr.data[Cols[c]] = value;
                if (updating == 0) Invalidate();
                CellChanged?.Invoke(this, new RowColEventArgs(r, c));
            }
        }

        public object this[int r, string colName]
        {
            get { int c = Cols.IndexOf(colName); return c < 0 ? null : this[r, c]; }
            set { int c = Cols.IndexOf(colName); if (c >= 0) this[r, c] = value; }
        }

        public object GetData(int r, int c) => this[r, c];
        public object GetData(int r, string colName) => this[r, colName];
        public bool SetData(int r, int c, object value) { this[r, c] = value; return true; }
        /// <summary>
        /// coerce is ignored and true is returned even when text does not convert to the column's
        /// type, since the indexer then stores the string as it is; the real grid returns false
        /// when the value cannot be converted.
        /// </summary>
        public bool SetData(int r, int c, object value, bool coerce) { this[r, c] = value; return true; }
        public bool SetData(int r, string colName, object value) { this[r, colName] = value; return true; }
        public bool SetData(CellRange rg, object value) { rg.Data = value; return true; }

        /// <summary>The cell's data as shown: formatted with the cell's Format, else its column's.</summary>
        public string GetDataDisplay(int r, int c)
        {
            object v = this[r, c];
            if (v == null) return "";
            string fmt = r < Rows.Fixed ? "" : GetCellStyleDisplay(r, c)?.Format;
            if (string.IsNullOrEmpty(fmt) && r >= Rows.Fixed) fmt = Cols[c].Style?.Format;     // a style without its own Format takes the column's
            if (!string.IsNullOrEmpty(fmt) && v is IFormattable f) return f.ToString(fmt, CultureInfo.CurrentCulture);
            return Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        public CellRange GetCellRange(int r, int c) => new CellRange(this, r, c, r, c);
        public CellRange GetCellRange(int r1, int c1, int r2, int c2) => new CellRange(this, r1, c1, r2, c2);

        public CellStyle GetCellStyle(int r, int c) => r >= 0 && r < Rows.Count && c >= 0 && c < Cols.Count && Rows[r].styles.TryGetValue(Cols[c], out CellStyle s) ? s : null;

        public void SetCellStyle(int r, int c, CellStyle s)
        {
            if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) return;
            if (s == null) Rows[r].styles.Remove(Cols[c]); else Rows[r].styles[Cols[c]] = s;
            if (updating == 0) Invalidate();
        }

        public void SetCellStyle(int r, int c, string styleName) => SetCellStyle(r, c, Styles[styleName]);

        /// <summary>The style a cell is drawn with: its own, else its row's, its column's, else the grid's.</summary>
        public CellStyle GetCellStyleDisplay(int r, int c)
        {
            CellStyle s = GetCellStyle(r, c);
            if (s != null) return s;
            bool fix = r < Rows.Fixed || c < Cols.Fixed;
            if (r >= 0 && r < Rows.Count)
            {
                if (fix && Rows[r].StyleFixed != null) return Rows[r].StyleFixed;
                if (!fix && Rows[r].Style != null) return Rows[r].Style;
            }
            if (c >= 0 && c < Cols.Count)
            {
                if (fix && Cols[c].StyleFixed != null) return Cols[c].StyleFixed;
                if (!fix && Cols[c].Style != null) return Cols[c].Style;
            }
            if (fix) return Styles.Fixed;
            if (r >= 0 && r < Rows.Count && Rows[r].IsNode)
            {
                CellStyle st = Styles["Subtotal" + Math.Min(5, Rows[r].Node.Level)];
                if (st != null) return st;
            }
            return (r - Rows.Fixed) % 2 == 1 && Styles.Alternate.BackColor != Styles.Normal.BackColor ? Styles.Alternate : Styles.Normal;
        }

        public Image GetCellImage(int r, int c) => r >= 0 && r < Rows.Count && c >= 0 && c < Cols.Count && Rows[r].images.TryGetValue(Cols[c], out Image i) ? i : null;

        public void SetCellImage(int r, int c, Image img)
        {
            if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) return;
            if (img == null) Rows[r].images.Remove(Cols[c]); else Rows[r].images[Cols[c]] = img;
            if (updating == 0) Invalidate();
        }

        public CheckEnum GetCellCheck(int r, int c) => r >= 0 && r < Rows.Count && c >= 0 && c < Cols.Count && Rows[r].checks.TryGetValue(Cols[c], out CheckEnum k) ? k : CheckEnum.None;

        public void SetCellCheck(int r, int c, CheckEnum check)
        {
            if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) return;
            Rows[r].checks[Cols[c]] = check;
            if (updating == 0) Invalidate();
        }

        public void Clear() => Clear(ClearFlags.All);

        /// <summary>Clears the given parts of every cell.</summary>
        public void Clear(ClearFlags flags)
        {
            foreach (Row r in Rows) foreach (Column c in Cols) r.ClearCell(c, flags);
            Invalidate();
        }

        public void Clear(ClearFlags flags, int r1, int c1, int r2, int c2) => GetCellRange(r1, c1, r2, c2).Clear(flags);
        public void Clear(ClearFlags flags, CellRange rg) => rg.Clear(flags);

        protected override void OnUpdateEnded() { OnRowColsChanged(); Invalidate(); }

        #endregion

        #region selection

        public int Row
        {
            get => row;
            set => Select(value, col < 0 ? Cols.Fixed : col);
        }

        public int Col
        {
            get => col;
            set => Select(row < 0 ? Rows.Fixed : row, value);
        }

        public int RowSel { get => rowSel; set => Select(row, col, value, colSel); }
        public int ColSel { get => colSel; set => Select(row, col, rowSel, value); }

        public CellRange Selection => new CellRange(this, row, col, rowSel, colSel);
        public bool IsSelectionValid => Selection.IsValid;

        public void Select(int r, int c) => Select(r, c, r, c, true);
        public void Select(int r, int c, bool show) => Select(r, c, r, c, show);
        public void Select(int r1, int c1, int r2, int c2) => Select(r1, c1, r2, c2, true);
        public void Select(CellRange rg) => Select(rg.r1, rg.c1, rg.r2, rg.c2, true);
        public void Select(CellRange rg, bool show) => Select(rg.r1, rg.c1, rg.r2, rg.c2, show);

        /// <summary>Moves the cursor to (r1,c1) and the selection's end to (r2,c2), raising the Before/After events.</summary>
        public void Select(int r1, int c1, int r2, int c2, bool show)
        {
            if (SelectionMode == SelectionModeEnum.Row || SelectionMode == SelectionModeEnum.ListBox) { r2 = r1; }
            CellRange oldRange = Selection;
            CellRange newRange = new CellRange(this, r1, c1, r2, c2);
            bool rowColChanged = r1 != row || c1 != col;
            var e = new RangeEventArgs(oldRange, newRange);
            BeforeSelChange?.Invoke(this, e);
            if (e.Cancel) return;
            if (rowColChanged)
            {
                var rc = new RangeEventArgs(oldRange, newRange);
                BeforeRowColChange?.Invoke(this, rc);
                if (rc.Cancel) return;
                if (editor != null) FinishEditing();
            }
            row = r1; col = c1; rowSel = r2; colSel = c2;
            if (show && r1 >= 0 && c1 >= 0) ShowCell(r1, c1);
            Invalidate();
            if (rowColChanged)
            {
                AfterRowColChange?.Invoke(this, new RangeEventArgs(oldRange, newRange));
                OnRowColChange(EventArgs.Empty);
            }
            AfterSelChange?.Invoke(this, new RangeEventArgs(oldRange, newRange));
            OnSelChange(EventArgs.Empty);
        }

        public void SelectAll() => Select(Rows.Fixed, Cols.Fixed, Rows.Count - 1, Cols.Count - 1, false);

        internal void SelectRowCol(RowCol rc, bool on)
        {
            if (rc is Row r)
            {
                if (SelectionMode == SelectionModeEnum.ListBox)
                {
                    if (on) { if (!Rows.selected.Contains(r)) Rows.selected.Add(r); }
                    else Rows.selected.Remove(r);
                    Invalidate();
                }
                else if (on) Select(r.Index, Math.Max(Cols.Fixed, 0), r.Index, Cols.Count - 1, false);
            }
            else if (rc is Column c && on) Select(Rows.Fixed, c.Index, Rows.Count - 1, c.Index, false);
        }

        internal void OnRowColsChanged()
        {
            if (Rows == null || Cols == null) return;
            if (row >= Rows.Count) row = Rows.Count - 1;
            if (rowSel >= Rows.Count) rowSel = Rows.Count - 1;
            if (col >= Cols.Count) col = Cols.Count - 1;
            if (colSel >= Cols.Count) colSel = Cols.Count - 1;
            Tree?.UpdateMaximumLevel();
            UpdateScrollSize();
            if (updating == 0) Invalidate();
            if (updating == 0) GridChanged?.Invoke(this, new GridChangedEventArgs(GridChangedTypeEnum.LayoutChanged, -1, -1, -1, -1));
        }

        #endregion

        #region geometry

        /// <summary>Rows under a collapsed node are not shown.</summary>
        internal bool HiddenByTree(int r)
        {
            if (Tree != null && !Tree.HasNodes) return false;
            Row me = Rows[r];
            int level = me.isNode ? me.level : int.MaxValue;
            for (int i = r - 1; i >= Rows.Fixed; i--)
            {
                Row p = Rows[i];
                if (!p.isNode || p.level >= level) continue;
                if (p.collapsed) return true;
                level = p.level;
            }
            return false;
        }

        bool Shown(int r) => Rows[r].Visible && !HiddenByTree(r);

        int FixedHeight { get { int h = 0; for (int i = 0; i < Rows.Fixed && i < Rows.Count; i++) if (Rows[i].Visible) h += Rows[i].HeightDisplay; return h; } }
        int FixedWidth { get { int w = 0; for (int i = 0; i < Cols.Fixed && i < Cols.Count; i++) if (Cols[i].Visible) w += Cols[i].WidthDisplay; return w; } }

        /// <summary>The offset of the scrolled cells: (0,0) at the top left, negative when scrolled.</summary>
        public Point ScrollPosition
        {
            get => scroll;
            set
            {
                Size total = TotalSize;
                int maxX = Math.Max(0, total.Width - ClientSize.Width), maxY = Math.Max(0, total.Height - ClientSize.Height);
                var np = new Point(-Math.Min(maxX, Math.Max(0, -value.X)), -Math.Min(maxY, Math.Max(0, -value.Y)));
                if (np == scroll) return;
                var e = new RangeEventArgs(Selection, Selection);
                BeforeScroll?.Invoke(this, e);
                if (e.Cancel) return;
                scroll = np;
                Invalidate();
                AfterScroll?.Invoke(this, new RangeEventArgs(Selection, Selection));
            }
        }

        Size TotalSize
        {
            get
            {
                int h = 0, w = 0;
                for (int i = 0; i < Rows.Count; i++) if (Shown(i)) h += Rows[i].HeightDisplay;
                for (int i = 0; i < Cols.Count; i++) if (Cols[i].Visible) w += Cols[i].WidthDisplay;
                return new Size(w, h);
            }
        }

        void UpdateScrollSize() => AutoScrollMinSizeInternal = TotalSize;

        /// <summary>The area the scrolled cells fill.</summary>
        public Rectangle ScrollableRectangle => new Rectangle(FixedWidth, FixedHeight, Math.Max(0, ClientSize.Width - FixedWidth), Math.Max(0, ClientSize.Height - FixedHeight));

        /// <summary>The cell's rectangle in client coordinates (fixed cells don't scroll).</summary>
        public Rectangle GetCellRect(int r, int c) => GetCellRect(r, c, false);

        public Rectangle GetCellRect(int r, int c, bool show)
        {
            if (show) ShowCell(r, c);
            if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) return Rectangle.Empty;
            int y = 0;
            for (int i = 0; i < r; i++) if (Shown(i)) y += Rows[i].HeightDisplay;
            return CellRect(r, c, y);
        }

        /// <summary>The cell's rectangle, for a row whose top before scrolling is y.</summary>
        Rectangle CellRect(int r, int c, int y)
        {
            int x = Cols.LeftOf(c);
            if (r >= Rows.Fixed) y += scroll.Y;
            if (c >= Cols.Fixed) x += scroll.X;
            int w = Cols[c].Visible ? Cols[c].WidthDisplay : 0;
            if (ExtendLastCol && c == LastVisibleCol()) w = Math.Max(w, ClientSize.Width - x);
            return new Rectangle(x, y, w, Shown(r) ? Rows[r].HeightDisplay : 0);
        }

        public Rectangle GetCellRectDisplay(int r, int c) => Rectangle.Intersect(GetCellRect(r, c), ClientRectangle);

        int LastVisibleCol() { for (int i = Cols.Count - 1; i >= 0; i--) if (Cols[i].Visible) return i; return -1; }

        public int TopRow
        {
            get
            {
                for (int i = 0, y = 0; i < Rows.Count; i++)
                {
                    if (!Shown(i)) continue;
                    if (i >= Rows.Fixed && CellRect(i, 0, y).Bottom > FixedHeight) return i;
                    y += Rows[i].HeightDisplay;
                }
                return Rows.Count > Rows.Fixed ? Rows.Fixed : -1;
            }
            set
            {
                if (value < Rows.Fixed || value >= Rows.Count) return;
                int y = 0;
                for (int i = Rows.Fixed; i < value; i++) if (Shown(i)) y += Rows[i].HeightDisplay;
                ScrollPosition = new Point(scroll.X, -y);
            }
        }

        public int BottomRow
        {
            get
            {
                int last = -1, top = Math.Max(Rows.Fixed, TopRow);
                for (int i = 0, y = 0; i < Rows.Count; i++)
                {
                    if (!Shown(i)) continue;
                    if (i >= top && CellRect(i, 0, y).Top >= ClientSize.Height) break;
                    if (i >= top) last = i;
                    y += Rows[i].HeightDisplay;
                }
                return last;
            }
        }

        public int LeftCol
        {
            get
            {
                for (int i = Cols.Fixed; i < Cols.Count; i++)
                    if (Cols[i].Visible && GetCellRect(0, i).Right > FixedWidth) return i;
                return Cols.Count > Cols.Fixed ? Cols.Fixed : -1;
            }
            set
            {
                if (value < Cols.Fixed || value >= Cols.Count) return;
                ScrollPosition = new Point(-(Cols.LeftOf(value) - FixedWidth), scroll.Y);
            }
        }

        public int RightCol
        {
            get
            {
                int last = -1;
                for (int i = Math.Max(Cols.Fixed, LeftCol); i < Cols.Count; i++)
                {
                    if (!Cols[i].Visible) continue;
                    if (GetCellRect(0, i).Left >= ClientSize.Width) break;
                    last = i;
                }
                return last;
            }
        }

        /// <summary>Scrolls so that the cell can be seen.</summary>
        public void ShowCell(int r, int c)
        {
            if (r < 0 || r >= Rows.Count || c < 0 || c >= Cols.Count) return;
            Point p = scroll;
            if (r >= Rows.Fixed && Shown(r))
            {
                int top = 0;
                for (int i = Rows.Fixed; i < r; i++) if (Shown(i)) top += Rows[i].HeightDisplay;
                int view = ClientSize.Height - FixedHeight;
                if (top < -p.Y) p.Y = -top;
                else if (top + Rows[r].HeightDisplay > -p.Y + view) p.Y = -(top + Rows[r].HeightDisplay - view);
            }
            if (c >= Cols.Fixed && Cols[c].Visible)
            {
                int left = Cols.LeftOf(c) - FixedWidth;
                int view = ClientSize.Width - FixedWidth;
                if (left < -p.X) p.X = -left;
                else if (left + Cols[c].WidthDisplay > -p.X + view) p.X = -Math.Max(0, left + Cols[c].WidthDisplay - view);
            }
            ScrollPosition = p;
        }

        /// <summary>What lies at a client point: row, column and the kind of area.</summary>
        public HitTestInfo HitTest(int x, int y)
        {
            int r = -1, c = -1;
            for (int i = 0, top = 0; i < Rows.Count && Cols.Count > 0 && r < 0; i++)
            {
                Rectangle rc = CellRect(i, 0, top);
                top += rc.Height;
                if (rc.Height > 0 && y >= rc.Top && y < rc.Bottom && (i < Rows.Fixed || y >= FixedHeight)) r = i;
            }
            for (int i = 0; i < Cols.Count && c < 0; i++)
            {
                Rectangle rc = GetCellRect(0, i);
                if (rc.Width > 0 && x >= rc.Left && x < rc.Right && (i < Cols.Fixed || x >= FixedWidth)) c = i;
            }
            HitTestTypeEnum t = HitTestTypeEnum.None;
            if (r >= 0 && c >= 0)
            {
                if (r < Rows.Fixed && c < Cols.Fixed) t = HitTestTypeEnum.TopLeftCell;
                else if (r < Rows.Fixed) t = Math.Abs(x - GetCellRect(r, c).Right) <= 2 ? HitTestTypeEnum.ColumnResize : HitTestTypeEnum.ColumnHeader;
                else if (c < Cols.Fixed) t = HitTestTypeEnum.RowHeader;
                else if (Rows[r].IsNode && c == TreeCol && x < GetCellRect(r, c).Left + (Rows[r].level + 1) * Tree.Indent) t = HitTestTypeEnum.OutlineTree;
                else if (GetCellCheck(r, c) != CheckEnum.None) t = HitTestTypeEnum.Checkbox;
                else t = HitTestTypeEnum.Cell;
            }
            return new HitTestInfo(r, c, t, new Point(x, y));
        }

        public HitTestInfo HitTest(Point p) => HitTest(p.X, p.Y);
        public HitTestInfo HitTest() { Point p = PointToClient(Cursor.Position); return HitTest(p.X, p.Y); }

        public int MouseRow { get; private set; } = -1;
        public int MouseCol { get; private set; } = -1;

        int TreeCol => Tree.Column >= 0 ? Tree.Column : Cols.Fixed;

        public void Invalidate(int r, int c) => Invalidate(GetCellRect(r, c));
        public void Invalidate(int r1, int c1, int r2, int c2) => Invalidate(Rectangle.Union(GetCellRect(Math.Min(r1, r2), Math.Min(c1, c2)), GetCellRect(Math.Max(r1, r2), Math.Max(c1, c2))));
        /// <summary>
        /// Repaints the whole control in this stub, ignoring the range; the real grid repaints only
        /// that range's cells.
        /// </summary>
        public void Invalidate(CellRange rg) => Invalidate();

        #endregion

        #region sizing and sorting

        /// <summary>Sets the column's width to fit its widest shown text plus extra.</summary>
        public void AutoSizeCol(int c) => AutoSizeCol(c, 0);

        public void AutoSizeCol(int c, int extraSpace)
        {
            if (c < 0 || c >= Cols.Count) return;
            int w = 0;
            using (Graphics g = CreateGraphics())
                for (int r = 0; r < Rows.Count; r++)
                {
                    string s = GetDataDisplay(r, c);
                    if (s.Length == 0) continue;
                    Font f = GetCellStyleDisplay(r, c)?.Font ?? Font;
                    w = Math.Max(w, (int)Math.Ceiling(g.MeasureString(s, f).Width) + 6);
                }
            if (w > 0) Cols[c].Width = w + extraSpace;
        }

        public void AutoSizeCols() => AutoSizeCols(0, 0, Rows.Count - 1, Cols.Count - 1, 0, AutoSizeFlags.None);
        public void AutoSizeCols(int extra) => AutoSizeCols(0, 0, Rows.Count - 1, Cols.Count - 1, extra, AutoSizeFlags.None);

        /// <summary>
        /// r1, r2 and the IgnoreHidden and IgnoreMerged flags are ignored here: AutoSizeCol
        /// measures every row of each column, whereas the real grid measures only rows r1 to r2.
        /// </summary>
        public void AutoSizeCols(int r1, int c1, int r2, int c2, int extra, AutoSizeFlags flags)
        {
            int max = 0;
            for (int c = Math.Max(0, c1); c <= c2 && c < Cols.Count; c++)
            {
                AutoSizeCol(c, extra);
                max = Math.Max(max, Cols[c].WidthDisplay);
            }
            if ((flags & AutoSizeFlags.SameSize) != 0)
                for (int c = Math.Max(0, c1); c <= c2 && c < Cols.Count; c++) Cols[c].Width = max;
        }

        public void AutoSizeRow(int r)
        {
            if (r < 0 || r >= Rows.Count) return;
            int h = 0;
            using (Graphics g = CreateGraphics())
                for (int c = 0; c < Cols.Count; c++)
                {
                    Font f = GetCellStyleDisplay(r, c)?.Font ?? Font;
                    h = Math.Max(h, (int)Math.Ceiling(g.MeasureString(GetDataDisplay(r, c) + " ", f, Cols[c].WidthDisplay).Height) + 2);
                }
            Rows[r].Height = h;
        }

        public void AutoSizeRows() { for (int r = 0; r < Rows.Count; r++) AutoSizeRow(r); }
        /// <summary>
        /// c1, c2, extra and flags are ignored in this stub: each row is fitted to all columns with
        /// no extra space, unlike the real grid, which uses the given columns and adds the extra
        /// space.
        /// </summary>
        public void AutoSizeRows(int r1, int c1, int r2, int c2, int extra, AutoSizeFlags flags) { for (int r = Math.Max(0, r1); r <= r2 && r < Rows.Count; r++) AutoSizeRow(r); }

        /// <summary>Sorts the scrolled rows by a column.</summary>
        public void Sort(SortFlags order, int col) => Sort(order, col, col);

        public void Sort(SortFlags order, int col1, int col2)
        {
            if (col1 < 0 || col1 >= Cols.Count) return;
            Row cur = row >= 0 && row < Rows.Count ? Rows[row] : null;
            var data = Rows.items.GetRange(Rows.Fixed, Rows.Count - Rows.Fixed);
            var sorted = data.OrderBy(r => r, new RowComparer(this, order, col1, col2)).ToList();
            for (int i = 0; i < sorted.Count; i++) Rows.items[Rows.Fixed + i] = sorted[i];
            for (int c = col1; c <= col2 && c < Cols.Count; c++) Cols[c].Sort = order & (SortFlags.Ascending | SortFlags.Descending);
            SortColumn = Cols[col1];
            if (cur != null) { row = rowSel = cur.Index; }
            Invalidate();
        }

        /// <summary>Sorts the scrolled rows with the comparer (of Row objects).</summary>
        public void Sort(System.Collections.IComparer comparer) => Sort(Rows.Fixed, Rows.Count - Rows.Fixed, comparer);

        /// <summary>Sorts count rows from rowStart with the comparer (of Row objects).</summary>
        public void Sort(int rowStart, int count, System.Collections.IComparer comparer)
        {
            if (rowStart < 0 || count <= 1 || rowStart + count > Rows.Count) return;
            var data = Rows.items.GetRange(rowStart, count);
            var sorted = data.OrderBy(r => (object)r, Comparer<object>.Create(comparer.Compare)).ToList();
            for (int i = 0; i < sorted.Count; i++) Rows.items[rowStart + i] = sorted[i];
            Invalidate();
        }

        public void Sort(SortFlags order, CellRange rg)
        {
            if (!rg.IsValid) return;
            var data = Rows.items.GetRange(rg.TopRow, rg.BottomRow - rg.TopRow + 1);
            var sorted = data.OrderBy(r => r, new RowComparer(this, order, rg.LeftCol, rg.RightCol)).ToList();
            for (int i = 0; i < sorted.Count; i++) Rows.items[rg.TopRow + i] = sorted[i];
            Invalidate();
        }

        /// <summary>Sorts by a column as a click on its header does, raising BeforeSort and AfterSort.</summary>
        protected void SortByHeader(int c)
        {
            if (AllowSorting == AllowSortingEnum.None || !Cols[c].AllowSorting) return;
            SortFlags order = Cols[c].Sort == SortFlags.Ascending ? SortFlags.Descending : SortFlags.Ascending;
            var e = new SortColEventArgs(c, order);
            BeforeSort?.Invoke(this, e);
            if (e.Cancel) return;
            if (!e.Handled) Sort(e.Order, c);
            AfterSort?.Invoke(this, new SortColEventArgs(c, e.Order));
        }

        #endregion

        #region editing

        /// <summary>The control editing the current cell; set it (in StartEdit or SetupEditor) to edit with another control.</summary>
        public Control Editor
        {
            get => editor ?? customEditor;
            set => customEditor = value;
        }

        /// <summary>Opens a text box over the cell for typing; returns false when the cell can't be edited.</summary>
        public bool StartEditing(int r, int c)
        {
            if (!AllowEditing || r < Rows.Fixed || c < Cols.Fixed || r >= Rows.Count || c >= Cols.Count) return false;
            if (!Rows[r].AllowEditing || !Cols[c].AllowEditing) return false;
            var be = new RowColEventArgs(r, c);
            BeforeEdit?.Invoke(this, be);
            if (be.Cancel) return false;
            var se = new RowColEventArgs(r, c);
            StartEdit?.Invoke(this, se);
            if (se.Cancel) return false;
            if (editor != null) FinishEditing();
            editRow = r; editCol = c;
            // an editor set in StartEdit serves that edit alone, as the text box does
            Control ed = customEditor ?? new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.None };
            customEditor = null;
            ed.Bounds = GetCellRect(r, c, true);
            ed.Text = GetDataDisplay(r, c);
            ed.TextChanged += (s, a) => ChangeEdit?.Invoke(this, EventArgs.Empty);
            ed.KeyDown += (s, a) =>
            {
                KeyDownEdit?.Invoke(this, new KeyEditEventArgs(editRow, editCol, a.KeyData));
                if (a.KeyCode == Keys.Enter) { a.Handled = true; FinishEditing(); }
                else if (a.KeyCode == Keys.Escape) { a.Handled = true; FinishEditing(true); }
            };
            ed.KeyPress += (s, a) => KeyPressEdit?.Invoke(this, a);
            ed.LostFocus += (s, a) => { if (editor != null) FinishEditing(); };
            editor = ed;
            SetupEditor?.Invoke(this, new RowColEventArgs(r, c));
            if (editor.Parent != this) Controls.Add(editor);
            editor.Visible = true;
            editor.Focus();
            return true;
        }

        public bool StartEditing() => StartEditing(row, col);

        public bool FinishEditing() => FinishEditing(false);

        /// <summary>Closes the editor; unless cancelled, its text (in the column's data type) goes into the cell after ValidateEdit.</summary>
        public bool FinishEditing(bool cancel)
        {
            Control ed = editor;
            if (ed == null) return true;
            editor = null;
            int r = editRow, c = editCol;
            if (!cancel)
            {
                object v = ed.Text;
                Type t = Cols[c].DataType ?? GetCellStyleDisplay(r, c)?.DataType;
                if (t != null && t != typeof(string))
                    try { v = Convert.ChangeType(ed.Text, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.CurrentCulture); }
                    catch (Exception) { v = null; cancel = true; }
                if (!cancel)
                {
                    var ve = new ValidateEditEventArgs(r, c, v);
                    ValidateEdit?.Invoke(this, ve);
                    if (!ve.Cancel)
                    {
                        this[r, c] = v;
                        AfterEdit?.Invoke(this, new RowColEventArgs(r, c));
                    }
                }
            }
            Controls.Remove(ed);
            ed.Dispose();
            LeaveEdit?.Invoke(this, new RowColEventArgs(r, c));
            Focus();
            return true;
        }

        #endregion

        #region painting and input

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            using (var b = new SolidBrush(Styles.EmptyArea.BackColor)) g.FillRectangle(b, ClientRectangle);
            if (updating > 0) return;
            // scrolled cells first, then the fixed ones over them
            for (int pass = 0; pass < 2; pass++)
                for (int r = 0, top = 0; r < Rows.Count; r++)
                {
                    if (!Shown(r)) continue;
                    int y = top;
                    top += Rows[r].HeightDisplay;
                    for (int c = 0; c < Cols.Count; c++)
                    {
                        bool fix = r < Rows.Fixed || c < Cols.Fixed;
                        if ((pass == 0) == fix || !Cols[c].Visible) continue;
                        Rectangle rc = CellRect(r, c, y);
                        int c0 = c;     // merging: equal neighbours in a merging row are drawn as one cell
                        if (!fix && AllowMerging != AllowMergingEnum.None && Rows[r].AllowMerging && this[r, c] != null)
                            for (; c + 1 < Cols.Count && Equals(this[r, c + 1], this[r, c0]); c++) rc.Width += Cols[c + 1].Visible ? Cols[c + 1].WidthDisplay : 0;
                        if (rc.Width <= 0 || rc.Height <= 0 || !rc.IntersectsWith(pe.ClipRectangle)) continue;
                        if (!fix && (rc.Bottom <= FixedHeight || rc.Right <= FixedWidth)) continue;
                        DrawOneCell(g, r, c0, rc, fix);
                    }
                }
        }

        void DrawOneCell(Graphics g, int r, int c, Rectangle rc, bool fix)
        {
            CellStyle st = GetCellStyleDisplay(r, c);
            bool sel = !fix && HighLight != HighLightEnum.Never && (HighLight == HighLightEnum.Always || Focused) && IsCellSelected(r, c) && !(r == row && c == col && SelectionMode == SelectionModeEnum.Default);
            if (sel) st = Styles.Highlight;
            Image img = GetCellImage(r, c);
            CheckEnum chk = GetCellCheck(r, c);
            if (chk == CheckEnum.Checked || chk == CheckEnum.TSChecked) img = Glyphs[GlyphEnum.Checked];
            else if (chk == CheckEnum.Unchecked || chk == CheckEnum.TSUnchecked) img = Glyphs[GlyphEnum.Unchecked];
            else if (chk == CheckEnum.Grayed || chk == CheckEnum.TSGrayed) img = Glyphs[GlyphEnum.Grayed];
            else if (img == null && !Cols[c].ImageAndText && Cols[c].ImageMap != null && this[r, c] != null && Cols[c].ImageMap.Contains(this[r, c])) img = Cols[c].ImageMap[this[r, c]] as Image;
            string text = GetDataDisplay(r, c);
            if (Cols[c].ImageMap != null && !Cols[c].ImageAndText && img != null) text = "";
            if (DrawMode == DrawModeEnum.OwnerDraw)
            {
                var e = new OwnerDrawCellEventArgs(this, g, r, c, st, rc, text, img);
                OnOwnerDrawCell(e);
                if (e.Handled) return;
                st = e.Style ?? st; text = e.Text; img = e.Image;
            }
            Rectangle content = rc;
            if (!fix && Rows[r].IsNode && c == TreeCol)
            {
                int indent = (Rows[r].level + 1) * Tree.Indent;
                using (var b = new SolidBrush(st.BackColor.IsEmpty ? BackColor : st.BackColor)) g.FillRectangle(b, rc.X, rc.Y, Math.Min(indent, rc.Width), rc.Height);
                if ((Tree.Style & TreeStyleFlags.Symbols) != 0)
                    g.DrawImage(Glyphs[Rows[r].collapsed ? GlyphEnum.Collapsed : GlyphEnum.Expanded], rc.X + Rows[r].level * Tree.Indent, rc.Y + (rc.Height - 13) / 2, 13, 13);
                content = new Rectangle(rc.X + indent, rc.Y, Math.Max(0, rc.Width - indent), rc.Height);
            }
            st.Render(g, content, text, img, DrawCellFlags.All);
            if (st.Border.Style == BorderStyleEnum.None)    // a style with a border draws its own lines (none at width 0)
            using (var p = new Pen(fix ? SystemColors.ControlDark : SystemColors.ControlLight))
            {
                g.DrawLine(p, rc.Right - 1, rc.Top, rc.Right - 1, rc.Bottom - 1);
                g.DrawLine(p, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
            }
            if (!fix && r == row && c == col && FocusRect != FocusRectEnum.None && Focused)
                ControlPaint.DrawFocusRectangle(g, rc);
        }

        bool IsCellSelected(int r, int c)
        {
            if (SelectionMode == SelectionModeEnum.ListBox) return Rows.selected.Contains(Rows[r]);
            CellRange s = Selection;
            if (!s.IsValid) return false;
            switch (SelectionMode)
            {
                case SelectionModeEnum.Row:
                case SelectionModeEnum.RowRange: return s.ContainsRow(r);
                case SelectionModeEnum.Column:
                case SelectionModeEnum.ColumnRange: return s.ContainsCol(c);
                default: return s.Contains(r, c);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            var be = new BeforeMouseDownEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            OnBeforeMouseDown(be);
            if (be.Cancel) return;
            Focus();
            base.OnMouseDown(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            if (hit.Row < 0 || hit.Column < 0 || e.Button != MouseButtons.Left) return;
            switch (hit.Type)
            {
                case HitTestTypeEnum.ColumnHeader:
                    SortByHeader(hit.Column);
                    return;
                case HitTestTypeEnum.OutlineTree:
                    Node n = Rows[hit.Row].Node;
                    n.Collapsed = !n.Collapsed;
                    return;
                case HitTestTypeEnum.Checkbox:
                    if (AllowEditing)
                    {
                        CheckEnum k = GetCellCheck(hit.Row, hit.Column);
                        SetCellCheck(hit.Row, hit.Column, k == CheckEnum.Checked ? CheckEnum.Unchecked : CheckEnum.Checked);
                        AfterEdit?.Invoke(this, new RowColEventArgs(hit.Row, hit.Column));
                    }
                    break;
            }
            if (hit.Row < Rows.Fixed) return;
            int c = hit.Column < Cols.Fixed ? Cols.Fixed : hit.Column;
            if (SelectionMode == SelectionModeEnum.ListBox)
            {
                Row rr = Rows[hit.Row];
                if ((ModifierKeys & Keys.Control) == 0) Rows.selected.Clear();
                if (Rows.selected.Contains(rr)) Rows.selected.Remove(rr); else Rows.selected.Add(rr);
                Select(hit.Row, c);
            }
            else if ((ModifierKeys & Keys.Shift) != 0 && SelectionMode != SelectionModeEnum.Cell && SelectionMode != SelectionModeEnum.Row)
                Select(row, col, hit.Row, c, false);
            else
                Select(hit.Row, c, SelectionMode == SelectionModeEnum.Row || SelectionMode == SelectionModeEnum.RowRange ? hit.Row : hit.Row, SelectionMode == SelectionModeEnum.Row || SelectionMode == SelectionModeEnum.RowRange ? Cols.Count - 1 : c, true);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            // EditOnRequest leaves out only editing started by typing; a double click asks for it
            if (hit.Type == HitTestTypeEnum.Cell) StartEditing(hit.Row, hit.Column);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            if (hit.Row == MouseRow && hit.Column == MouseCol) return;
            if (MouseRow >= 0 && MouseCol >= 0) MouseLeaveCell?.Invoke(this, new RowColEventArgs(MouseRow, MouseCol));
            MouseRow = hit.Row; MouseCol = hit.Column;
            if (MouseRow >= 0 && MouseCol >= 0) MouseEnterCell?.Invoke(this, new RowColEventArgs(MouseRow, MouseCol));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (MouseRow >= 0 && MouseCol >= 0) MouseLeaveCell?.Invoke(this, new RowColEventArgs(MouseRow, MouseCol));
            MouseRow = MouseCol = -1;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollPosition = new Point(scroll.X, scroll.Y + e.Delta / 120 * 3 * Rows.DefaultSize);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || Rows.Count <= Rows.Fixed) return;
            int r = Math.Max(row, Rows.Fixed), c = Math.Max(col, Cols.Fixed);
            int page = Math.Max(1, ScrollableRectangle.Height / Math.Max(1, Rows.DefaultSize));
            MoveCursorEnum move;
            switch (e.KeyCode)
            {
                case Keys.Up: r = NextShown(r, -1); move = MoveCursorEnum.CellUp; break;
                case Keys.Down: r = NextShown(r, 1); move = MoveCursorEnum.CellDown; break;
                case Keys.Left: c = Math.Max(Cols.Fixed, c - 1); move = MoveCursorEnum.CellLeft; break;
                case Keys.Right: c = Math.Min(Cols.Count - 1, c + 1); move = MoveCursorEnum.CellRight; break;
                case Keys.PageUp: for (int i = 0; i < page; i++) r = NextShown(r, -1); move = MoveCursorEnum.PageUp; break;
                case Keys.PageDown: for (int i = 0; i < page; i++) r = NextShown(r, 1); move = MoveCursorEnum.PageDown; break;
                case Keys.Home: r = NextShown(Rows.Fixed - 1, 1); move = MoveCursorEnum.CellTop; break;
                case Keys.End: r = NextShown(Rows.Count, -1); move = MoveCursorEnum.CellBottom; break;
                case Keys.Enter:
                    if (KeyActionEnter == KeyActionEnum.None) return;
                    if (KeyActionEnter == KeyActionEnum.MoveDown) { r = NextShown(r, 1); move = MoveCursorEnum.CellDown; }
                    else { c = Math.Min(Cols.Count - 1, c + 1); move = MoveCursorEnum.CellNext; }
                    break;
                case Keys.F2: StartEditing(r, c); e.Handled = true; return;
                default: return;
            }
            e.Handled = true;
            MoveSelection(move, (e.Modifiers & Keys.Shift) != 0, r, c);
        }

        /// <summary>Moves the cursor to (row, col) for a key move; extend stretches the selection from the cursor.</summary>
        protected virtual void MoveSelection(MoveCursorEnum move, bool extend, int row, int col)
        {
            if (extend && SelectionMode != SelectionModeEnum.Cell && SelectionMode != SelectionModeEnum.Row && SelectionMode != SelectionModeEnum.ListBox)
                Select(this.row, this.col, row, col, true);
            else if (SelectionMode == SelectionModeEnum.Row || SelectionMode == SelectionModeEnum.RowRange)
                Select(row, col, row, Cols.Count - 1, true);
            else
                Select(row, col);
        }

        int NextShown(int r, int dir)
        {
            for (int i = r + dir; i >= Rows.Fixed && i < Rows.Count; i += dir)
                if (Shown(i)) return i;
            return Math.Min(Math.Max(r, Rows.Fixed), Rows.Count - 1);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected virtual void OnOwnerDrawCell(OwnerDrawCellEventArgs e) => OwnerDrawCell?.Invoke(this, e);
        protected virtual void OnBeforeMouseDown(BeforeMouseDownEventArgs e) => BeforeMouseDown?.Invoke(this, e);
        protected virtual void OnSelChange(EventArgs e) => SelChange?.Invoke(this, e);
        protected virtual void OnRowColChange(EventArgs e) => RowColChange?.Invoke(this, e);

        internal void RaiseBeforeCollapse(RowColEventArgs e) => BeforeCollapse?.Invoke(this, e);
        internal void RaiseAfterCollapse(RowColEventArgs e) { AfterCollapse?.Invoke(this, e); UpdateScrollSize(); }

        #endregion
    }

    public class C1FlexGrid : C1FlexGridBase
    {
    }
}

namespace C1.Win.C1FlexGrid.Util.BaseControls
{
    public enum BorderStyleEnum { None, FixedSingle, Fixed3D, Light3D, XpThemes }

    /// <summary>The grid's base: a control with a border style, a scrolled area size and paint suspension.</summary>
    public class ScrollableControl : System.Windows.Forms.Control
    {
        internal int updating;

        public BorderStyleEnum BorderStyle { get; set; } = BorderStyleEnum.Fixed3D;
        protected System.Drawing.Size AutoScrollMinSizeInternal { get; set; }

        /// <summary>Suspends painting until the matching EndUpdate.</summary>
        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (updating > 0) updating--;
            if (updating == 0) OnUpdateEnded();
        }

        protected virtual void OnUpdateEnded() => Invalidate();
    }
}
