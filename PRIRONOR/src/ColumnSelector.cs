/*
 * Keeps at most one selector per grid (or per owner when no grid is given) in a static map:
 * ShowColumnSelector reuses an entry that is not disposed and otherwise creates and registers a
 * new one, and OnFormClosed removes it. The list is rebuilt from AvailableColumns on every
 * activation, after each drag and after each double-click, keeping the selection by column ID. A
 * drag starts only once the mouse has moved the system drag distance from where the left button
 * went down, and it carries the pressed column. A double-click appends the column through the
 * owner quote grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{
    /// <summary>
    /// A small tool window listing the columns of a catalog that the grid does not show yet
    /// (MTColumn.InstanceExists false). A column is added by dragging it onto the grid (the
    /// data format is MTDragDropManager.FormatColumn, "PRIRONOR.QuoteGridColumn", holding the
    /// MTColumn, which the grid's drop handler inserts at the drop position), or by
    /// double-clicking it, which appends it when the owner is a quote grid. One selector is open
    /// per grid; asking again brings it forward. It closes with the grid's form.
    /// </summary>
    public class ColumnSelector : Form
    {
        /// <summary>
        /// Keyed by the grid, or by the owner when the grid is null; entries are removed when their
        /// selector closes.
        /// </summary>
        private static readonly Dictionary<Control, ColumnSelector> _open = new Dictionary<Control, ColumnSelector>();
        /// <summary>
        /// Guards every read and write of _open.
        /// </summary>
        private static readonly object _openLock = new object();

        private readonly Control _owner;
        private readonly C1FlexGrid _grid;
        private readonly MTColumns _columns;
        private readonly MTColumnListType _listType;
        private readonly ListBox _list;
        private readonly Label _hint;
        /// <summary>
        /// Point.Empty means no drag is pending; a left press sets it, and starting a drag clears
        /// it.
        /// </summary>
        private Point _dragStart = Point.Empty;
        /// <summary>
        /// The form whose closing closes this selector; it is also the owner passed to Show.
        /// </summary>
        private Form _ownerForm;

        public MTColumnListType ListType { get { return _listType; } }

        /// <summary>
        /// Opens (or brings forward) the selector of this grid at the screen location.
        /// </summary>
        public static ColumnSelector ShowColumnSelector(Control owner, string title, Point location, C1FlexGrid grid, MTColumns columns, MTColumnListType listType)
        {
            // A null owner or column catalog opens nothing and returns null.
            if (owner == null || columns == null) return null;
            Control key = (Control)grid ?? owner;
            ColumnSelector sel;
            lock (_openLock)
            {
                _open.TryGetValue(key, out sel);
            }
            // A disposed entry is not reused but replaced by the new selector registered below.
            if (sel != null && !sel.IsDisposed)
            {
                // The existing selector is refreshed first, so it drops columns the grid has shown
                // since its last refresh.
                sel.RefreshList();
                sel.Location = location;
                sel.BringToFront();
                sel.Activate();
                return sel;
            }
            sel = new ColumnSelector(owner, title, grid, columns, listType);
            lock (_openLock)
            {
                _open[key] = sel;
            }
            // Manual start position makes the form honour Location instead of the default
            // placement.
            sel.StartPosition = FormStartPosition.Manual;
            sel.Location = location;
            sel.Show(sel._ownerForm);
            return sel;
        }

        public ColumnSelector(Control owner, string title, C1FlexGrid grid, MTColumns columns, MTColumnListType listType)
        {
            _owner = owner;
            _grid = grid;
            _columns = columns;
            _listType = listType;
            // The owner can be null when the constructor is called directly, and then no form is
            // watched.
            _ownerForm = owner?.FindForm();

            Text = string.IsNullOrEmpty(title) ? "Select Columns" : title;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(220, 360);
            KeyPreview = true;

            _hint = new Label
            {
                Dock = DockStyle.Top,
                Height = 32,
                Text = "Drag a column onto the grid, or double-click to add it at the end.",
                Padding = new Padding(4, 2, 4, 2)
            };
            _list = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                SelectionMode = SelectionMode.One,
                Sorted = false
            };
            _list.MouseDown += List_MouseDown;
            _list.MouseMove += List_MouseMove;
            _list.DoubleClick += List_DoubleClick;
            Controls.Add(_list);
            Controls.Add(_hint);

            // This subscription is removed in OnFormClosed.
            if (_ownerForm != null) _ownerForm.FormClosed += OwnerForm_FormClosed;
            Activated += (s, e) => RefreshList();
            RefreshList();
        }

        /// <summary>
        /// Wraps a column so the ListBox shows its FullName through ToString.
        /// </summary>
        private sealed class Item
        {
            public MTColumn Column;
            public override string ToString() { return Column.FullName; }
        }

        /// <summary>The columns offered now: those not shown, ordered by name.</summary>
        public List<MTColumn> AvailableColumns()
        {
            var list = new List<MTColumn>();
            for (int i = 0; i < _columns.Count; i++)
            {
                MTColumn col = _columns[i];
                // Null entries and columns the grid already shows are skipped.
                if (col == null || col.InstanceExists) continue;
                if (col.ColumnID == "SYMBOL") continue; // the tree column is always there
                list.Add(col);
            }
            // Sorted by FullName in the current culture, ignoring case.
            return list.OrderBy(X => X.FullName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public void RefreshList()
        {
            if (IsDisposed) return;
            // The selection is restored by column ID after the rebuild; a column that has just
            // been added drops out and leaves nothing selected.
            string selected = (_list.SelectedItem as Item)?.Column.ColumnID;
            _list.BeginUpdate();
            // try/finally makes EndUpdate run even when the rebuild throws, so the list keeps
            // redrawing.
            try
            {
                _list.Items.Clear();
                foreach (MTColumn col in AvailableColumns())
                {
                    int idx = _list.Items.Add(new Item { Column = col });
                    if (col.ColumnID == selected) _list.SelectedIndex = idx;
                }
            }
            finally
            {
                _list.EndUpdate();
            }
        }

        private void List_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button arms a drag; any other button disarms it.
            _dragStart = e.Button == MouseButtons.Left ? e.Location : Point.Empty;
        }

        private void List_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || _dragStart == Point.Empty) return;
            Size drag = SystemInformation.DragSize;
            // A move within the drag size in both directions stays a click: with a 4 by 4 drag
            // size, moving 3 px right and 2 px down starts nothing.
            if (Math.Abs(e.X - _dragStart.X) < drag.Width && Math.Abs(e.Y - _dragStart.Y) < drag.Height) return;
            // The item is found at the press point, not at the current one, so the column dragged
            // is the one pressed.
            int index = _list.IndexFromPoint(_dragStart);
            // Cleared before DoDragDrop, so further moves do not start a second drag.
            _dragStart = Point.Empty;
            if (index < 0 || !(_list.Items[index] is Item item)) return;
            var data = new DataObject();
            data.SetData(MTDragDropManager.FormatColumn, item.Column);
            // A plain-text copy of the column ID for drop targets that read only text.
            data.SetData(DataFormats.Text, item.Column.ColumnID);
            // DoDragDrop returns when the drop ends, and the refresh then removes a column the
            // grid has just shown.
            _list.DoDragDrop(data, DragDropEffects.Copy);
            RefreshList();
        }

        private void List_DoubleClick(object sender, EventArgs e)
        {
            if (!(_list.SelectedItem is Item item)) return;
            // Only a quote grid owner handles the double-click; with any other owner it does
            // nothing.
            if (_owner is BaseQuoteGridUC quoteGrid)
            {
                // The owner's grid lives on the owner's thread; insert there.
                Action add = () =>
                {
                    // Inserting at the current column count appends the column at the end.
                    int pos = quoteGrid.Grid.Cols.Count;
                    quoteGrid.InsertColumn(item.Column, pos);
                };
                // Invoke waits until the insertion is done, so the refresh that follows already
                // sees the column as shown.
                if (quoteGrid.InvokeRequired) quoteGrid.Invoke(add);
                else add();
                RefreshList();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OwnerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A selector that is already disposed is not closed again.
            if (!IsDisposed) Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_ownerForm != null) _ownerForm.FormClosed -= OwnerForm_FormClosed;
            lock (_openLock)
            {
                // Entries are matched by value because the key is not stored here; ToList copies
                // them before removal, so the dictionary is not changed while it is enumerated.
                foreach (var pair in _open.Where(P => ReferenceEquals(P.Value, this)).ToList())
                    _open.Remove(pair.Key);
            }
            base.OnFormClosed(e);
        }
    }
}
