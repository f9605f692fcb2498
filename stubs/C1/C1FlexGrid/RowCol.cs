// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace C1.Win.C1FlexGrid
{
    /// <summary>What rows and columns share: index, visibility, size, style, user data.</summary>
    public abstract class RowCol
    {
        internal C1FlexGridBase grid;
        CellStyle style;

        public abstract int Index { get; }
        public C1FlexGridBase Grid => grid;
        public bool Visible { get; set; } = true;
        /// <summary>
        /// This only repeats Visible. The library's IsVisible is also false for a row hidden under
        /// a collapsed outline node, whereas here that case is handled only by the grid's own
        /// HiddenByTree check.
        /// </summary>
        public bool IsVisible => Visible;
        public object UserData { get; set; }
        public bool AllowEditing { get; set; } = true;
        public bool AllowResizing { get; set; } = true;
        public bool AllowDragging { get; set; } = true;
        public bool AllowMerging { get; set; }
        public bool Selected
        {
            get => grid != null && IsSelected();
            set { if (grid != null) grid.SelectRowCol(this, value); }
        }
        public string Format { get => (Style ?? StyleDisplay)?.Format ?? ""; set => StyleNew.Format = value; }
        public Type DataType { get; set; }
        public TextAlignEnum TextAlign { get => Style?.TextAlign ?? TextAlignEnum.GeneralCenter; set => StyleNew.TextAlign = value; }
        public ImageAlignEnum ImageAlign { get => Style?.ImageAlign ?? ImageAlignEnum.LeftCenter; set => StyleNew.ImageAlign = value; }
        public IDictionary ImageMap { get; set; }
        public IDictionary DataMap { get; set; }
        public bool ImageAndText { get; set; } = true;
        public string ComboList { get; set; } = "";
        public string EditMask { get; set; } = "";
        public CellStyle StyleFixed { get; set; }

        public CellStyle Style { get => style; set { style = value; grid?.Invalidate(); } }

        /// <summary>The own style, made (a copy of the grid's Normal) when there is none.</summary>
        public CellStyle StyleNew
        {
            get
            {
                if (style == null) style = (grid != null ? grid.Styles.Normal : new CellStyle("Normal")).Clone("");
                return style;
            }
        }

        public CellStyle StyleFixedNew
        {
            get
            {
                if (StyleFixed == null) StyleFixed = (grid != null ? grid.Styles.Fixed : new CellStyle("Fixed")).Clone("");
                return StyleFixed;
            }
        }

        public CellStyle StyleDisplay => style ?? grid?.Styles.Normal;

        /// <summary>Moves the row or column to another position.</summary>
        public void Move(int index)
        {
            if (grid == null) return;
            if (this is Row) grid.Rows.Move(Index, index); else grid.Cols.Move(Index, index);
        }
        public CellStyle StyleFixedDisplay => StyleFixed ?? grid?.Styles.Fixed;

        public void Invalidate() => grid?.Invalidate();
        internal abstract bool IsSelected();
    }

    /// <summary>A grid row: its cells' data, styles, images and check marks are kept per column; a row can be a tree node.</summary>
    public class Row : RowCol
    {
        internal readonly Dictionary<Column, object> data = new Dictionary<Column, object>();
        internal readonly Dictionary<Column, CellStyle> styles = new Dictionary<Column, CellStyle>();
        internal readonly Dictionary<Column, Image> images = new Dictionary<Column, Image>();
        internal readonly Dictionary<Column, CheckEnum> checks = new Dictionary<Column, CheckEnum>();
        internal readonly Dictionary<Column, object> cellUserData = new Dictionary<Column, object>();
        internal bool isNode;
        internal int level;
        internal bool collapsed;
        int height = -1;

        public Row() { }

        public override int Index => grid == null ? -1 : grid.Rows.IndexOf(this);
        public int SafeIndex => Index;

        /// <summary>-1 means the collection's DefaultSize.</summary>
        public int Height { get => height; set { height = value; grid?.Invalidate(); } }
        public int HeightDisplay { get => height < 0 ? (grid?.Rows.DefaultSize ?? 18) : height; set => Height = value; }
        public int Top => grid == null ? 0 : grid.Rows.TopOf(Index);
        public int Bottom => Top + HeightDisplay;

        public string Caption { get => this[0]?.ToString() ?? ""; set => this[0] = value; }
        /// <summary>
        /// This stub always returns null. The library's row returns the data-source item it is
        /// bound to when the grid is bound.
        /// </summary>
        public object DataSource => null;

        public object this[int col]
        {
            get => grid == null || col < 0 || col >= grid.Cols.Count ? null : (data.TryGetValue(grid.Cols[col], out object v) ? v : null);
            set { if (grid != null && col >= 0 && col < grid.Cols.Count) grid[Index, col] = value; }
        }

        public object this[string colName]
        {
            get { int c = grid?.Cols.IndexOf(colName) ?? -1; return c < 0 ? null : this[c]; }
            set { int c = grid?.Cols.IndexOf(colName) ?? -1; if (c >= 0) this[c] = value; }
        }

        public object this[Column col]
        {
            get => data.TryGetValue(col, out object v) ? v : null;
            set => this[col.Index] = value;
        }

        /// <summary>A node row whose children are hidden.</summary>
        public bool IsCollapsed => isNode && collapsed;

        public bool IsNode
        {
            get => isNode;
            set { isNode = value; grid?.Tree.UpdateMaximumLevel(); grid?.Invalidate(); }
        }

        /// <summary>The row's node; a row that is no node gives the node it lies under (null when none).</summary>
        public Node Node
        {
            get
            {
                if (isNode) return new Node(this);
                if (grid == null) return null;
                for (int i = Index - 1; i >= 0; i--)
                    if (grid.Rows[i].isNode) return new Node(grid.Rows[i]);
                return null;
            }
        }

        internal override bool IsSelected()
        {
            CellRange s = grid.Selection;
            return grid.Rows.selected.Contains(this) || (s.IsValid && s.ContainsRow(Index) && (grid.SelectionMode == SelectionModeEnum.Row || grid.SelectionMode == SelectionModeEnum.RowRange || grid.SelectionMode == SelectionModeEnum.ListBox));
        }

        internal object GetCellUserData(Column c) => cellUserData.TryGetValue(c, out object v) ? v : null;
        internal void SetCellUserData(Column c, object v) => cellUserData[c] = v;

        internal void ClearCell(Column c, ClearFlags flags)
        {
            if ((flags & ClearFlags.Content) != 0) { data.Remove(c); images.Remove(c); checks.Remove(c); }
            if ((flags & ClearFlags.Style) != 0) styles.Remove(c);
            if ((flags & ClearFlags.UserData) != 0) cellUserData.Remove(c);
        }

        internal void RemoveColumn(Column c)
        {
            data.Remove(c); styles.Remove(c); images.Remove(c); checks.Remove(c); cellUserData.Remove(c);
        }
    }

    /// <summary>A grid column: name, caption, width, data type, sort order.</summary>
    public class Column : RowCol
    {
        string name = "";
        int width = -1;

        public override int Index => grid == null ? -1 : grid.Cols.IndexOf(this);
        public int SafeIndex => Index;

        public string Name { get => name; set => name = value ?? ""; }

        /// <summary>The text in the first fixed row.</summary>
        public string Caption
        {
            get => grid != null && grid.Rows.Count > 0 ? grid[0, Index]?.ToString() ?? "" : "";
            set { if (grid != null && grid.Rows.Count > 0) grid[0, Index] = value; }
        }

        /// <summary>-1 means the collection's DefaultSize.</summary>
        public int Width { get => width; set { width = value; grid?.Invalidate(); } }
        public int WidthDisplay { get => width < 0 ? (grid?.Cols.DefaultSize ?? 75) : width; set => Width = value; }
        public int Left => grid == null ? 0 : grid.Cols.LeftOf(Index);
        public int Right => Left + WidthDisplay;

        public SortFlags Sort { get; set; } = SortFlags.None;
        public bool AllowSorting { get; set; } = true;
        public object Tag { get; set; }

        public object this[int row]
        {
            get => grid == null ? null : grid[row, Index];
            set { if (grid != null) grid[row, Index] = value; }
        }


        internal override bool IsSelected()
        {
            CellRange s = grid.Selection;
            return s.IsValid && s.ContainsCol(Index) && (grid.SelectionMode == SelectionModeEnum.Column || grid.SelectionMode == SelectionModeEnum.ColumnRange);
        }
    }

    /// <summary>What the row and column collections share.</summary>
    public abstract class RowColCollection
    {
        public abstract int Count { get; set; }
        public abstract int Fixed { get; set; }
        public abstract int Frozen { get; set; }
    }

    /// <summary>The rows or columns of a grid; Count can be set, the first Fixed ones are headers.</summary>
    public abstract class RowColCollection<T> : RowColCollection, IEnumerable<T>, IEnumerable where T : RowCol
    {
        protected readonly C1FlexGridBase grid;
        internal readonly List<T> items = new List<T>();
        int fix, frozen;

        internal RowColCollection(C1FlexGridBase grid) { this.grid = grid; }

        protected abstract T Make();

        public override int Count
        {
            get => items.Count;
            set
            {
                value = Math.Max(0, value);
                while (items.Count < value) Attach(items.Count, Make());
                while (items.Count > value) Detach(items.Count - 1);
                Changed();
            }
        }

        public override int Fixed
        {
            get => fix;
            set { fix = Math.Max(0, value); if (Count < fix) Count = fix; Changed(); }
        }

        public override int Frozen { get => frozen; set { frozen = value; Changed(); } }
        public int DefaultSize { get; set; }
        public int MinSize { get; set; }
        public int MaxSize { get; set; }

        public T this[int index] => items[index];

        public int IndexOf(T item) => items.IndexOf(item);
        public bool Contains(T item) => items.Contains(item);

        public T Add()
        {
            T t = Make();
            Attach(items.Count, t);
            Changed();
            return t;
        }

        public T Insert(int index)
        {
            T t = Make();
            Attach(Math.Min(Math.Max(index, 0), items.Count), t);
            Changed();
            return t;
        }

        public void Remove(int index)
        {
            if (index < 0 || index >= items.Count) return;
            Detach(index);
            Changed();
        }

        public void Remove(T item) => Remove(items.IndexOf(item));

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count && index < items.Count; i++) Detach(index);
            Changed();
        }

        public void Move(int from, int to)
        {
            if (from < 0 || from >= items.Count || to < 0 || to >= items.Count || from == to) return;
            T t = items[from];
            items.RemoveAt(from);
            items.Insert(to, t);
            Changed();
        }

        public void MoveRange(int from, int count, int to)
        {
            if (count <= 0 || from < 0 || from + count > items.Count) return;
            var range = items.GetRange(from, count);
            items.RemoveRange(from, count);
            to = Math.Min(Math.Max(0, to), items.Count);
            items.InsertRange(to, range);
            Changed();
        }

        protected virtual void Attach(int index, T t)
        {
            t.grid = grid;
            items.Insert(index, t);
        }

        protected virtual void Detach(int index)
        {
            items[index].grid = null;
            items.RemoveAt(index);
        }

        protected void Changed() => grid?.OnRowColsChanged();

        public T[] ToArray() => items.ToArray();
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class RowCollection : RowColCollection<Row>
    {
        internal readonly List<Row> selected = new List<Row>();

        internal RowCollection(C1FlexGridBase grid) : base(grid) { DefaultSize = 18; }

        protected override Row Make() => new Row();

        protected override void Detach(int index)
        {
            selected.Remove(items[index]);
            base.Detach(index);
        }

        /// <summary>The rows selected in ListBox mode (or the rows of the selection).</summary>
        public IList<Row> Selected
        {
            get
            {
                if (grid.SelectionMode == SelectionModeEnum.ListBox) return selected.Where(r => r.grid == grid).OrderBy(r => r.Index).ToList();
                var l = new List<Row>();
                CellRange s = grid.Selection;
                if (s.IsValid) for (int r = s.TopRow; r <= s.BottomRow; r++) l.Add(items[r]);
                return l;
            }
        }

        /// <summary>A new node row at the end, at the given outline level.</summary>
        public Node AddNode(int level)
        {
            Row r = Add();
            r.isNode = true; r.level = level;
            grid.Tree.UpdateMaximumLevel();
            return new Node(r);
        }

        /// <summary>A new node row at index, at the given outline level.</summary>
        public Node InsertNode(int index, int level)
        {
            Row r = Insert(index);
            r.isNode = true; r.level = level;
            grid.Tree.UpdateMaximumLevel();
            return new Node(r);
        }

        public Row Add(object[] values)
        {
            Row r = Add();
            for (int c = 0; c < values.Length && c < grid.Cols.Count; c++) grid[r.Index, c] = values[c];
            return r;
        }

        internal void SortNodesWith(int level, IComparer comparer) => SortNodes(level, Comparer<Row>.Create((a, b) => comparer.Compare(a, b)));

        internal int TopOf(int index)
        {
            int y = 0;
            for (int i = 0; i < index && i < items.Count; i++) if (items[i].Visible && !grid.HiddenByTree(i)) y += items[i].HeightDisplay;
            return y;
        }

        /// <summary>Sorts the nodes of the given level among their siblings, each moving with the rows under it.</summary>
        internal void SortNodes(int level, SortFlags order, int col1, int col2) => SortNodes(level, new RowComparer(grid, order, col1, col2));

        internal void SortNodes(int level, IComparer<Row> comparer)
        {
            int i = Fixed;
            while (i < items.Count)
            {
                // find a run of sibling nodes at 'level' under the same parent
                if (!(items[i].isNode && items[i].level == level)) { i++; continue; }
                int start = i;
                var blocks = new List<List<Row>>();
                while (i < items.Count && !(items[i].isNode && items[i].level < level))
                {
                    if (items[i].isNode && items[i].level == level) blocks.Add(new List<Row>());
                    blocks[blocks.Count - 1].Add(items[i]);
                    i++;
                }
                var sorted = blocks.OrderBy(b => b[0], comparer).ToList();
                int k = start;
                foreach (var b in sorted) foreach (Row r in b) items[k++] = r;
            }
            Changed();
        }
    }

    public class ColumnCollection : RowColCollection<Column>
    {
        internal ColumnCollection(C1FlexGridBase grid) : base(grid) { DefaultSize = 75; }

        protected override Column Make() => new Column();

        protected override void Detach(int index)
        {
            Column c = items[index];
            foreach (Row r in grid.Rows) r.RemoveColumn(c);
            base.Detach(index);
        }

        public Column this[string name] => items.FirstOrDefault(c => c.Name == name);

        public bool Contains(string name) => IndexOf(name) >= 0;

        public int IndexOf(string name) => items.FindIndex(c => c.Name == name);

        public void Remove(string name) => Remove(IndexOf(name));

        public Column Add(string name)
        {
            Column c = Add();
            c.Name = name;
            return c;
        }

        internal int LeftOf(int index)
        {
            int x = 0;
            for (int i = 0; i < index && i < items.Count; i++) if (items[i].Visible) x += items[i].WidthDisplay;
            return x;
        }
    }

    /// <summary>A node of the grid's outline tree: a row marked IsNode with a level; its children are the rows under it of a deeper level.</summary>
    public class Node
    {
        internal Node(Row row) { Row = row; }

        public Row Row { get; }
        C1FlexGridBase Grid => Row.grid;

        public int Level { get => Row.level; set { Row.level = value; Grid?.Tree.UpdateMaximumLevel(); Grid?.Invalidate(); } }

        public bool Collapsed
        {
            get => Row.collapsed;
            set
            {
                if (Row.collapsed == value) return;
                var g = Grid;
                var e = new RowColEventArgs(Row.Index, -1);
                g?.RaiseBeforeCollapse(e);
                if (e.Cancel) return;
                Row.collapsed = value;
                g?.RaiseAfterCollapse(new RowColEventArgs(Row.Index, -1));
                g?.Invalidate();
            }
        }

        public bool Expanded { get => !Collapsed; set => Collapsed = !value; }

        public object Data { get => Grid == null ? null : Grid[Row.Index, Grid.Tree.Column < 0 ? 0 : Grid.Tree.Column]; set { if (Grid != null) Grid[Row.Index, Grid.Tree.Column < 0 ? 0 : Grid.Tree.Column] = value; } }
        public object Key { get; set; }
        public Image Image { get; set; }
        public bool IsSelected => Row.Selected;

        /// <summary>The node above at a lower level.</summary>
        public Node Parent
        {
            get
            {
                if (Grid == null) return null;
                for (int i = Row.Index - 1; i >= 0; i--)
                {
                    Row r = Grid.Rows[i];
                    if (r.isNode && r.level < Row.level) return new Node(r);
                }
                return null;
            }
        }

        /// <summary>The direct child nodes.</summary>
        public Node[] Nodes
        {
            get
            {
                var l = new List<Node>();
                if (Grid == null) return l.ToArray();
                int childLevel = int.MaxValue;
                for (int i = Row.Index + 1; i < Grid.Rows.Count; i++)
                {
                    Row r = Grid.Rows[i];
                    if (!r.isNode) continue;
                    if (r.level <= Row.level) break;
                    if (r.level < childLevel) childLevel = r.level;
                    if (r.level == childLevel) l.Add(new Node(r));
                }
                return l.ToArray();
            }
        }

        public int Children => Nodes.Length;
        public Node FirstChild => GetNode(NodeTypeEnum.FirstChild);
        public Node LastChild => GetNode(NodeTypeEnum.LastChild);

        /// <summary>The next sibling node (null at the end).</summary>
        public Node NextNode => GetNode(NodeTypeEnum.NextSibling);
        public Node PrevNode => GetNode(NodeTypeEnum.PreviousSibling);

        public Node GetNode(NodeTypeEnum type)
        {
            if (Grid == null) return null;
            switch (type)
            {
                case NodeTypeEnum.Parent: return Parent;
                case NodeTypeEnum.Root:
                    Node n = this;
                    while (n.Parent != null) n = n.Parent;
                    return n;
                case NodeTypeEnum.FirstChild: { var c = Nodes; return c.Length > 0 ? c[0] : null; }
                case NodeTypeEnum.LastChild: { var c = Nodes; return c.Length > 0 ? c[c.Length - 1] : null; }
            }
            Node[] sib = Parent?.Nodes ?? Grid.Rows.Where(r => r.isNode && r.level == Row.level).Select(r => new Node(r)).ToArray();
            int me = Array.FindIndex(sib, s => s.Row == Row);
            switch (type)
            {
                case NodeTypeEnum.FirstSibling: return sib.Length > 0 ? sib[0] : null;
                case NodeTypeEnum.LastSibling: return sib.Length > 0 ? sib[sib.Length - 1] : null;
                case NodeTypeEnum.NextSibling: return me >= 0 && me + 1 < sib.Length ? sib[me + 1] : null;
                case NodeTypeEnum.PreviousSibling: return me > 0 ? sib[me - 1] : null;
            }
            return null;
        }

        /// <summary>The rows of this node and all under it.</summary>
        public CellRange GetCellRange()
        {
            var g = Grid;
            if (g == null) return default(CellRange);
            int top = Row.Index, bottom = top;
            for (int i = top + 1; i < g.Rows.Count; i++)
            {
                Row r = g.Rows[i];
                if (r.isNode && r.level <= Row.level) break;
                bottom = i;
            }
            return g.GetCellRange(top, 0, bottom, Math.Max(0, g.Cols.Count - 1));
        }

        /// <summary>Adds a child node after this node's rows.</summary>
        public Node AddNode(NodeTypeEnum position, object data)
        {
            var g = Grid;
            int index = position == NodeTypeEnum.FirstChild ? Row.Index + 1 : GetCellRange().BottomRow + 1;
            int level = position == NodeTypeEnum.FirstChild || position == NodeTypeEnum.LastChild ? Row.level + 1 : Row.level;
            Node n = g.Rows.InsertNode(index, level);
            n.Data = data;
            return n;
        }

        public void RemoveNode()
        {
            var g = Grid;
            if (g == null) return;
            CellRange r = GetCellRange();
            g.Rows.RemoveRange(r.TopRow, r.BottomRow - r.TopRow + 1);
        }

        public void Select() => Grid?.Select(Row.Index, 0);
        public void EnsureVisible() => Grid?.ShowCell(Row.Index, 0);

        public void Sort(SortFlags order, int col1, int col2)
        {
            Grid?.Rows.SortNodes(Row.level + 1, order, col1, col2);
        }

        public override bool Equals(object obj) => obj is Node n && n.Row == Row;
        public override int GetHashCode() => Row.GetHashCode();
    }

    /// <summary>Orders rows by the data of columns col1..col2 (numbers as numbers, else text).</summary>
    internal class RowComparer : IComparer<Row>
    {
        readonly C1FlexGridBase grid; readonly SortFlags order; readonly int col1, col2;

        public RowComparer(C1FlexGridBase grid, SortFlags order, int col1, int col2)
        {
            this.grid = grid; this.order = order; this.col1 = col1; this.col2 = Math.Max(col1, col2);
        }

        public int Compare(Row a, Row b)
        {
            for (int c = col1; c <= col2 && c < grid.Cols.Count; c++)
            {
                SortFlags o = order;
                if ((o & SortFlags.UseColSort) != 0) o = grid.Cols[c].Sort;
                int r;
                if ((order & SortFlags.AsDisplayed) != 0)
                    r = string.Compare(grid.GetDataDisplay(a.Index, c), grid.GetDataDisplay(b.Index, c), (order & SortFlags.IgnoreCase) != 0 ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                else
                    r = CompareValues(a[c], b[c], (order & SortFlags.IgnoreCase) != 0);
                if ((o & SortFlags.Descending) != 0) r = -r;
                if (r != 0) return r;
            }
            return 0;
        }

        internal static int CompareValues(object x, object y, bool ignoreCase)
        {
            if (x == null || x is DBNull) return y == null || y is DBNull ? 0 : -1;
            if (y == null || y is DBNull) return 1;
            if (x.GetType() == y.GetType() && x is IComparable cx) return cx.CompareTo(y);
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            return string.Compare(x.ToString(), y.ToString(), ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
        }

        static bool IsNumber(object o) => o is int || o is long || o is double || o is decimal || o is float || o is short || o is byte || o is uint || o is ulong;
    }
}
