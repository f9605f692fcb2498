// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1List
{
    public enum RowSizingEnum { None, AllRows, IndividualRows }
    // Multiple: the owner marks rows with SetSelected; a click selects the row clicked (it does not toggle it off)
    public enum SelectionModeEnum { One, MultiSimple, MultiExtended, CheckBox, Multiple = MultiExtended }

    public class FetchRowStyleEventArgs : EventArgs
    {
        public FetchRowStyleEventArgs(int row, Style style) { Row = row; CellStyle = style; }
        public int Row { get; }
        /// <summary>
        /// SplitIndex is fixed at 0 in this stub, which keeps a single split; the real event gives
        /// the index of the split whose row is being styled.
        /// </summary>
        public int SplitIndex => 0;
        public Style CellStyle { get; }
    }

    public delegate void FetchRowStyleEventHandler(object sender, FetchRowStyleEventArgs e);

    public class SplitEventArgs : EventArgs
    {
        public SplitEventArgs(int splitIndex) { SplitIndex = splitIndex; }
        public int SplitIndex { get; }
    }

    public delegate void SplitEventHandler(object sender, SplitEventArgs e);

    public class PreviewInfo
    {
        public Point Location { get; set; }
        public Size Size { get; set; }
        public double ZoomFactor { get; set; } = 75;
    }

    /// <summary>
    /// The multi-column list, on an owner-drawn ListBox: rows added with AddItem are split into
    /// columns at AddItemSeparator and drawn side by side; owner-draw columns are handed to
    /// OwnerDrawCell. TopIndexChange is raised when the list scrolls.
    /// </summary>
    public class C1List : ListBox, ISupportInitialize
    {
        readonly List<string[]> rows = new List<string[]>();
        int lastTop;

        public C1List()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            Splits.Add(new Split());
            Styles.Add(new Style("Normal") { BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText });
            Styles.Add(new Style("Selected") { BackColor = SystemColors.Highlight, ForeColor = SystemColors.HighlightText });
        }

        public void BeginInit() { }
        public void EndInit() { }

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public StyleCollection Styles { get; } = new StyleCollection();
        public List<Split> Splits { get; } = new List<Split>();
        public char AddItemSeparator { get; set; } = ';';
        public bool AllowColMove { get; set; }
        /// <summary>
        /// AllowRowSizing is stored only: the list is OwnerDrawFixed, so rows keep one height,
        /// unlike the real list, which lets the user resize rows when this is set.
        /// </summary>
        public RowSizingEnum AllowRowSizing { get; set; }
        public string Caption { get; set; } = "";
        public int ColumnWidth { get; set; } = 80;
        public DataModeEnum DataMode { get; set; }
        public Color DeadAreaBackColor { get; set; }
        public bool ExtendRightColumn { get; set; }
        public FlatModeEnum FlatStyle { get; set; }
        public long MatchEntryTimeout { get; set; } = 2000;
        public PreviewInfo PreviewInfo { get; } = new PreviewInfo();
        public Color RowSubDividerColor { get; set; }
        public string PropBag { get; set; } = "";
        public C1DataColumnCollection Columns { get; } = new C1DataColumnCollection();
        public ScrollBarInfo VScrollBar { get; } = new ScrollBarInfo();
        public ScrollBarInfo HScrollBar { get; } = new ScrollBarInfo();
        public new SelectionModeEnum SelectionMode
        {
            get => base.SelectionMode == System.Windows.Forms.SelectionMode.MultiSimple ? SelectionModeEnum.MultiSimple : base.SelectionMode == System.Windows.Forms.SelectionMode.MultiExtended ? SelectionModeEnum.MultiExtended : SelectionModeEnum.One;
            // CheckBox, like One, maps to single selection here and no check boxes are drawn,
            // unlike the real list, which shows a check box on each row in that mode.
            set => base.SelectionMode = value == SelectionModeEnum.MultiSimple ? System.Windows.Forms.SelectionMode.MultiSimple : value == SelectionModeEnum.MultiExtended ? System.Windows.Forms.SelectionMode.MultiExtended : System.Windows.Forms.SelectionMode.One;
        }

        public int ListCount => rows.Count;
        public int VisibleRows => ItemHeight > 0 ? ClientSize.Height / ItemHeight : 0;

        public event OwnerDrawCellEventHandler OwnerDrawCell;
        public event SplitEventHandler TopIndexChange;

        public void AddItem(string item)
        {
            rows.Add((item ?? "").Split(AddItemSeparator));
            Items.Add(rows[rows.Count - 1][0]);
        }

        public void RemoveItem(int index)
        {
            rows.RemoveAt(index);
            Items.RemoveAt(index);
        }

        public void ClearItems()
        {
            rows.Clear();
            Items.Clear();
        }

        /// <summary>The text of a cell; a row or column out of range gives null.</summary>
        public string GetItemText(int row, int col)
        {
            if (row < 0 || row >= rows.Count || col < 0 || col >= rows[row].Length) return null;
            return rows[row][col];
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= rows.Count) return;
            bool sel = (e.State & DrawItemState.Selected) != 0;
            Style st = Styles[sel ? "Selected" : "Normal"];
            var cols = Splits[0].DisplayColumns;
            int x = e.Bounds.X;
            int n = Math.Max(rows[e.Index].Length, cols.Count);
            for (int c = 0; c < n; c++)
            {
                C1DisplayColumn dc = c < cols.Count ? cols[c] : null;
                if (dc != null && !dc.Visible) continue;
                int w = dc?.Width ?? ColumnWidth;
                if (ExtendRightColumn && c == n - 1) w = Math.Max(w, e.Bounds.Right - x);
                var r = new Rectangle(x, e.Bounds.Y, w, e.Bounds.Height);
                var args = new OwnerDrawCellEventArgs(e.Index, c, st, r, e.Graphics, GetItemText(e.Index, c));
                if (dc != null && dc.OwnerDraw) OwnerDrawCell?.Invoke(this, args);
                if (!args.Handled)
                {
                    using (var b = new SolidBrush(st.BackColor)) e.Graphics.FillRectangle(b, r);
                    using (var f = new SolidBrush(st.ForeColor)) e.Graphics.DrawString(args.Text ?? "", st.Font ?? Font, f, r);
                }
                x += w;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (TopIndex != lastTop)
            {
                lastTop = TopIndex;
                TopIndexChange?.Invoke(this, new SplitEventArgs(0));
            }
        }
    }
}
