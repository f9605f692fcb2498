// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1List
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
    public enum ComboStyleEnum { DropdownCombo, SimpleCombo, DropdownList }
    public enum DataModeEnum { Normal, AddItem, Storage }
    public enum FlatModeEnum { Standard, Flat, Popup, System }
    public enum LineStyleEnum { None, Single, Double, Raised, Inset }
    public enum ScrollBarStyleEnum { None, Always, Automatic }

    public delegate void OwnerDrawCellEventHandler(object sender, OwnerDrawCellEventArgs e);
    public delegate void CloseEventHandler(object sender, EventArgs e);

    /// <summary>A row to draw: the handler paints it and sets Handled, or the combo draws the text plainly.</summary>
    public class OwnerDrawCellEventArgs : EventArgs
    {
        public OwnerDrawCellEventArgs(int row, int col, Style style, Rectangle cellRect, Graphics graphics, string text)
        {
            Row = row; Col = col; Style = style; CellRect = cellRect; Graphics = graphics; Text = text;
        }

        public int Row { get; }
        public int Col { get; }
        public Style Style { get; }
        public Rectangle CellRect { get; }
        public Graphics Graphics { get; }
        public string Text { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Colours and font of one part of the list.</summary>
    public class Style
    {
        public Style(string name) { Name = name; }
        public string Name { get; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
    }

    /// <summary>The list's named styles, reachable by name or by position.</summary>
    public class StyleCollection : List<Style>
    {
        public Style this[string name] => Find(s => s.Name == name);
    }

    public class GridLines
    {
        public LineStyleEnum Style { get; set; } = LineStyleEnum.Single;
        public Color Color { get; set; } = SystemColors.ControlDark;
    }

    public class ScrollBarInfo
    {
        public int Width { get; set; } = SystemInformation.VerticalScrollBarWidth;
        public ScrollBarStyleEnum Style { get; set; } = ScrollBarStyleEnum.Automatic;
    }

    public class C1DataColumn
    {
        public string Caption { get; set; } = "";
        public string DataField { get; set; } = "";
    }

    /// <summary>The data columns; reading one past the end adds it.</summary>
    public class C1DataColumnCollection : List<C1DataColumn>
    {
        public new C1DataColumn this[int index]
        {
            get { while (Count <= index) Add(new C1DataColumn()); return base[index]; }
        }
    }

    public class C1DisplayColumn
    {
        public C1DataColumn DataColumn { get; set; } = new C1DataColumn();
        public bool OwnerDraw { get; set; }
        public int Width { get; set; } = 100;
        public bool Visible { get; set; } = true;
    }

    /// <summary>The display columns of a split; reading one past the end adds it.</summary>
    public class C1DisplayColumnCollection : List<C1DisplayColumn>
    {
        public new C1DisplayColumn this[int index]
        {
            get { while (Count <= index) Add(new C1DisplayColumn()); return base[index]; }
        }
    }

    public class Split
    {
        public C1DisplayColumnCollection DisplayColumns { get; } = new C1DisplayColumnCollection { new C1DisplayColumn() };
    }

    /// <summary>
    /// The list combo, on a plain ComboBox: rows added with AddItem are split into columns at
    /// AddItemSeparator, the first column is what the box shows, and with owner draw on each row
    /// is handed to DrawItem with the style it is in (Normal or HighlightRow).
    /// </summary>
    public class C1Combo : ComboBox, ISupportInitialize
    {
        readonly List<string[]> rows = new List<string[]>();

        public C1Combo()
        {
            // The order keeps HighlightRow at index 6, where callers look for it.
            foreach (var n in new[] { "Normal", "Heading", "Footer", "Selected", "Caption", "Inactive", "HighlightRow", "EvenRow", "OddRow", "RecordSelector", "Editor" })
                Styles.Add(new Style(n) { BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText });
            foreach (var n in new[] { "Selected", "HighlightRow" })
            {
                Styles[n].BackColor = SystemColors.Highlight;
                Styles[n].ForeColor = SystemColors.HighlightText;
            }
            Splits.Add(new Split());
            ComboStyle = ComboStyleEnum.DropdownCombo;
        }

        public void BeginInit() { }
        public void EndInit() { }

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public StyleCollection Styles { get; } = new StyleCollection();
        public C1DataColumnCollection Columns { get; } = new C1DataColumnCollection();
        public List<Image> Images { get; } = new List<Image>();
        /// <summary>
        /// PropBag is a plain stored string in this stub and nothing reads it, so a layout saved in
        /// it has no effect; the real combo loads its column layout from it.
        /// </summary>
        public string PropBag { get; set; } = "";
        public int EditorHeight { get => Height; set => Height = value; }
        public Style SelectedStyle => Styles["Selected"];
        public Style HighLightRowStyle => Styles["HighlightRow"];
        public List<Split> Splits { get; } = new List<Split>();

        public bool AllowColMove { get; set; }
        public bool AllowColSelect { get; set; }
        public bool AllowSort { get; set; }
        /// <summary>
        /// The drop-down here is the plain ComboBox list, which shows only each row's first column;
        /// ColumnHeaders, Caption, ColumnWidth and the other grid settings below are stored but not
        /// shown, unlike the real combo, which drops down a multi-column list.
        /// </summary>
        public bool ColumnHeaders { get; set; } = true;
        public int ColumnWidth { get; set; }
        public bool ExtendRightColumn { get; set; }
        public DataModeEnum DataMode { get; set; }
        public char AddItemSeparator { get; set; } = ';';
        public string Caption { get; set; } = "";
        public CharacterCasing CharacterCasing { get; set; }
        public Color DeadAreaBackColor { get; set; }
        /// <summary>
        /// MaxLength hides ComboBox.MaxLength, and CharacterCasing is a plain stored value, so in
        /// this stub typed text is neither cut to length nor recased, unlike the real combo, which
        /// applies both to its editor.
        /// </summary>
        public int MaxLength { get; set; } = 32767;
        public long MatchEntryTimeout { get; set; } = 2000;
        public Cursor MouseCursor { get; set; } = Cursors.Default;
        public GridLines RowDivider { get; } = new GridLines();
        public Color RowSubDividerColor { get; set; }
        public ScrollBarInfo HScrollBar { get; } = new ScrollBarInfo();
        public ScrollBarInfo VScrollBar { get; } = new ScrollBarInfo();
        public BorderStyle BorderStyle { get; set; } = BorderStyle.Fixed3D;
        public new FlatModeEnum FlatStyle { get; set; }

        // Set only on a change: Mono's ComboBox repaints at once on every BackColor set, and the
        // themed combo sets it again while drawing its items.
        Color editorBackColor;
        public Color EditorBackColor { get => BackColor; set { if (editorBackColor == value) return; editorBackColor = value; BackColor = value; } }
        public Color EditorForeColor { get => ForeColor; set => ForeColor = value; }
        public Font EditorFont { get => Font; set => Font = value; }

        public ComboStyleEnum ComboStyle
        {
            get => comboStyle;
            set
            {
                comboStyle = value;
                DropDownStyle = value == ComboStyleEnum.DropdownList ? ComboBoxStyle.DropDownList
                    : value == ComboStyleEnum.SimpleCombo ? ComboBoxStyle.Simple : ComboBoxStyle.DropDown;
            }
        }
        ComboStyleEnum comboStyle;

        public int ListCount => rows.Count;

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

        public new event OwnerDrawCellEventHandler DrawItem;
        public bool FetchRowStyles { get; set; }
        public string ToolTip { get; set; } = "";

        /// <summary>Raised before the selection moves (cancellable); WillChangeToIndex/WillChangeToText tell where to.</summary>
        public event CancelEventHandler SelectionChanging;
        public int WillChangeToIndex { get; private set; } = -1;
        public string WillChangeToText { get; private set; } = "";
        int lastIndex = -1;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndex != lastIndex && SelectionChanging != null)
            {
                WillChangeToIndex = SelectedIndex;
                WillChangeToText = SelectedIndex >= 0 ? GetItemText(SelectedIndex, 0) : Text;
                var c = new CancelEventArgs();
                SelectionChanging(this, c);
                if (c.Cancel)
                {
                    int back = lastIndex;
                    lastIndex = back;
                    SelectedIndex = back;
                    return;
                }
            }
            lastIndex = SelectedIndex;
            base.OnSelectedIndexChanged(e);
            if (Text != lastText) OnTextChanged(EventArgs.Empty);   // a picked item is the box's new text
        }
        string lastText = "";

        protected override void OnTextChanged(EventArgs e)
        {
            lastText = Text;
            base.OnTextChanged(e);
        }
        public event FetchRowStyleEventHandler FetchRowStyle;
        public event CloseEventHandler Close;
        public event CancelEventHandler BeforeOpen;

        public void ClearSelected() => SelectedIndex = -1;

        protected override void OnDropDown(EventArgs e)
        {
            var c = new CancelEventArgs();
            BeforeOpen?.Invoke(this, c);
            if (c.Cancel) { DroppedDown = false; return; }
            base.OnDropDown(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            Close?.Invoke(this, e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            int row = e.Index >= 0 ? e.Index : SelectedIndex;
            var style = (e.State & DrawItemState.Selected) != 0 && (e.State & DrawItemState.ComboBoxEdit) == 0
                ? Styles["HighlightRow"] : Styles["Normal"];
            if (FetchRowStyles && FetchRowStyle != null && row >= 0)
            {
                var rs = new FetchRowStyleEventArgs(row, new Style(style.Name) { BackColor = style.BackColor, ForeColor = style.ForeColor, Font = style.Font });
                FetchRowStyle(this, rs);
                style = rs.CellStyle;
            }
            var args = new OwnerDrawCellEventArgs(row, 0, style, e.Bounds, e.Graphics, row >= 0 ? GetItemText(row, 0) : Text);
            if (DrawItem != null && (DrawMode != DrawMode.Normal || Splits[0].DisplayColumns[0].OwnerDraw))
                DrawItem(this, args);
            if (!args.Handled)
            {
                using (var b = new SolidBrush(style.BackColor)) e.Graphics.FillRectangle(b, e.Bounds);
                using (var f = new SolidBrush(style.ForeColor)) e.Graphics.DrawString(args.Text ?? "", style.Font ?? Font, f, e.Bounds);
            }
        }
    }
}
