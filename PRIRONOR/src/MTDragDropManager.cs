using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// Drag and drop for a grid: dragging rows (out to other windows, or to move them) and
    /// header columns (to move them), dropping the formats the grid permits, and the trash can
    /// (a column dropped back onto the grid's rows, or rows dropped onto its header, is removed).
    /// The grid's handlers pass their mouse and drag events here.
    /// </summary>
    public class MTDragDropManager : IDisposable
    {
        public delegate DataObject GridGetDragDataHandler(C1FlexGrid grid);
        public delegate bool GridDropHandler(C1FlexGrid gridTarget, DragEventArgs e, string DataType, int target);
        public delegate void RemoveRowsHandler(IEnumerable<int> RowIndices);
        public delegate Image GetGridCellImageHandler(C1FlexGrid grid, List<int> rows, int passedCol);

        public const string FormatColumn = "PRIRONOR.QuoteGridColumn";
        public const string FormatRows = "PRIRONOR.QuoteGridRows";
        public const string FormatSymbols = "PRIRONOR.MTSymbols";

        /// <summary>
        /// The grid a drag running in this program started from (null when none).
        /// </summary>
        private static object _dragSource = null;

        private Point _mouseDownPoint = Point.Empty;
        private int _mouseDownRow = -1;
        private int _mouseDownCol = -1;
        private bool _mouseDown = false;
        private bool _isColumnDrag = false;

        public MTDragDropManager()
        {
        }

        public MTDragDropManager(Control parent)
        {
            if (parent != null) ParentForm = parent as Form ?? parent.FindForm();
        }

        #region Settings
        public Form ParentForm { get; set; }

        public bool AllowRowDragging { get; set; } = true;
        public bool AllowColDragging { get; set; } = true;
        public bool AllowRowMove { get; set; } = true;
        public bool AllowRowCopy { get; set; } = true;
        public bool AllowSameSourceCopy { get; set; } = true;
        public bool UseTrashCanRows { get; set; }
        public bool UseTrashCanColumns { get; set; } = true;

        /// <summary>
        /// Whether a drop marks the row or column it goes before (false: drops go on the row
        /// under the mouse).
        /// </summary>
        public bool UseInsertPoint { get; set; } = true;

        /// <summary>
        /// The data formats a drop may carry; null permits the grid formats and text.
        /// </summary>
        public string[] PermittedDropTypes { get; set; }

        /// <summary>
        /// First and last rows a drop may go to; -1 means the grid's scrollable rows.
        /// </summary>
        public int MinDropRow { get; set; } = -1;
        public int MaxDropRow { get; set; } = -1;

        /// <summary>
        /// Columns up to this index stay in place (-1: none).
        /// </summary>
        public int MaxDragColumn { get; set; } = -1;

        /// <summary>
        /// The range of columns that may be dragged (-1: no limit).
        /// </summary>
        public int MinDraggableColumn { get; set; } = -1;
        public int MaxDraggableColumn { get; set; } = -1;

        public RemoveRowsHandler RemoveRows { get; set; }
        public GetGridCellImageHandler GetGridCellImageFromRows { get; set; }

        /// <summary>
        /// A selection change held back while the mouse is down; cleared when rows are rebuilt.
        /// </summary>
        public CellRange PendingSelChange { get; set; }

        public Cursor InitialCursor { get; set; }

        /// <summary>
        /// The cursors shown for each drop effect (built from the drag image).
        /// </summary>
        public Dictionary<DragDropEffects, Cursor> DragCursors { get; private set; } = new Dictionary<DragDropEffects, Cursor>()
        {
            { DragDropEffects.None, Cursors.No },
            { DragDropEffects.Copy, Cursors.Arrow },
            { DragDropEffects.Move, Cursors.Arrow },
            { DragDropEffects.Link, Cursors.Arrow },
        };
        #endregion

        #region State
        public object DragSource { get { return _dragSource; } }

        public bool IsDragging { get; private set; }

        /// <summary>
        /// Set by a drop that went onto the trash can (see the class summary).
        /// </summary>
        public bool TrashCanDropped { get; private set; }

        /// <summary>
        /// Whether a press on a data row can start a row drag.
        /// </summary>
        public bool CanDragRow { get { return AllowRowDragging && (AllowRowMove || AllowRowCopy); } }
        #endregion

        #region Drag images
        /// <summary>
        /// Makes the drag cursors show the image next to the pointer; hotSpotScale scales the
        /// image (1 = as is).
        /// </summary>
        public void SetDragImage(Image image, int hotSpotScale)
        {
            if (image == null) return;
            int scale = Math.Max(1, hotSpotScale);
            foreach (DragDropEffects effect in new[] { DragDropEffects.None, DragDropEffects.Copy, DragDropEffects.Move, DragDropEffects.Link })
            {
                Cursor pointer = effect == DragDropEffects.None ? Cursors.No : Cursors.Arrow;
                int w = image.Width * scale + 32, h = Math.Max(image.Height * scale, 32);
                using (Bitmap bmp = new Bitmap(w, h))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.Transparent);
                        pointer.Draw(g, new Rectangle(0, 0, 32, 32));
                        g.DrawImage(image, new Rectangle(32, 0, image.Width * scale, image.Height * scale));
                    }
                    DragCursors[effect] = new Cursor(bmp.GetHicon());
                }
            }
        }
        #endregion

        #region Mouse
        public void OnGridMouseEnter(object sender, EventArgs e)
        {
            if (!IsDragging) _mouseDown = false;
        }

        /// <summary>
        /// Remembers where a press started and whether it is on a draggable header column.
        /// </summary>
        public void OnGridBeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            C1FlexGrid grid = sender as C1FlexGrid;
            _mouseDown = false;
            if (grid == null || e.Button != MouseButtons.Left) return;
            HitTestInfo hit = grid.HitTest(e.X, e.Y);
            _mouseDownPoint = new Point(e.X, e.Y);
            _mouseDownRow = hit.Row;
            _mouseDownCol = hit.Column;
            _isColumnDrag = hit.Row >= 0 && hit.Row < grid.Rows.Fixed && _canDragColumn(grid, hit.Column);
            _mouseDown = _isColumnDrag || (hit.Row >= grid.Rows.Fixed && CanDragRow);
        }

        private bool _canDragColumn(C1FlexGrid grid, int col)
        {
            if (!AllowColDragging || col < 0 || col >= grid.Cols.Count) return false;
            if (col <= MaxDragColumn) return false;
            if (MinDraggableColumn >= 0 && col < MinDraggableColumn) return false;
            if (MaxDraggableColumn >= 0 && col > MaxDraggableColumn) return false;
            return true;
        }

        /// <summary>
        /// Starts a drag once the pressed mouse moved far enough. Returns true when a drag ran.
        /// </summary>
        public bool OnGridMouseMove(object sender, MouseEventArgs e, GridGetDragDataHandler getDragData = null)
        {
            C1FlexGrid grid = sender as C1FlexGrid;
            if (grid == null || !_mouseDown || e.Button != MouseButtons.Left || IsDragging) return false;
            Size drag = SystemInformation.DragSize;
            if (Math.Abs(e.X - _mouseDownPoint.X) < drag.Width && Math.Abs(e.Y - _mouseDownPoint.Y) < drag.Height) return false;
            _mouseDown = false;

            DataObject data;
            DragDropEffects allowed;
            if (_isColumnDrag)
            {
                data = new DataObject();
                data.SetData(FormatColumn, grid.Cols[_mouseDownCol].UserData ?? grid.Cols[_mouseDownCol]);
                allowed = DragDropEffects.Move;
            }
            else
            {
                data = getDragData?.Invoke(grid);
                if (data == null) return false;
                allowed = (AllowRowMove ? DragDropEffects.Move : DragDropEffects.None) | (AllowRowCopy ? DragDropEffects.Copy : DragDropEffects.None);
            }

            _dragSource = grid;
            IsDragging = true;
            TrashCanDropped = false;
            try
            {
                grid.DoDragDrop(data, allowed);
            }
            finally
            {
                IsDragging = false;
                _dragSource = null;
            }
            return true;
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            _mouseDown = false;
            _isColumnDrag = false;
            if (InitialCursor != null && sender is Control c) c.Cursor = InitialCursor;
        }

        /// <summary>
        /// True lets the selection change; a change is held back while a drag is starting.
        /// </summary>
        public bool OnGridBeforeSelChange(object sender, RangeEventArgs e)
        {
            if (IsDragging || (_mouseDown && _isColumnDrag))
            {
                e.Cancel = true;
                return false;
            }
            return true;
        }
        #endregion

        #region Drop
        /// <summary>
        /// The first permitted format the data carries, or null.
        /// </summary>
        private string _getDropType(IDataObject data)
        {
            if (data == null) return null;
            string[] permitted = PermittedDropTypes ?? new[] { FormatColumn, "PRIRONOR.QuoteGridQuoteGridSeparator", FormatRows, "PRIRONOR.PortItems", "PRIRONOR.TradePositions", "PRIRONOR.TradeTransactions", FormatSymbols, DataFormats.Text };
            return permitted.FirstOrDefault(F => data.GetDataPresent(F));
        }

        private DragDropEffects _getEffect(C1FlexGrid grid, DragEventArgs e, string type)
        {
            if (type == null) return DragDropEffects.None;
            bool sameSource = ReferenceEquals(_dragSource, grid);
            if (sameSource)
            {
                if (type == FormatColumn) return DragDropEffects.Move;
                if (AllowRowMove && (e.AllowedEffect & DragDropEffects.Move) != 0) return DragDropEffects.Move;
                if (AllowSameSourceCopy && (e.AllowedEffect & DragDropEffects.Copy) != 0) return DragDropEffects.Copy;
                return DragDropEffects.None;
            }
            if ((e.AllowedEffect & DragDropEffects.Copy) != 0) return DragDropEffects.Copy;
            return e.AllowedEffect & DragDropEffects.Move;
        }

        public void OnGridDragEnter(object sender, DragEventArgs e)
        {
            C1FlexGrid grid = sender as C1FlexGrid;
            e.Effect = grid == null ? DragDropEffects.None : _getEffect(grid, e, _getDropType(e.Data));
        }

        public void OnGridDragLeave(object sender, EventArgs e)
        {
            HideInsertPoint();
        }

        public void OnDragOver(object sender, DragEventArgs e)
        {
            C1FlexGrid grid = sender as C1FlexGrid;
            string type = grid == null ? null : _getDropType(e.Data);
            e.Effect = grid == null ? DragDropEffects.None : _getEffect(grid, e, type);
            if (grid != null && type == FormatColumn && UseInsertPoint && e.Effect != DragDropEffects.None)
            {
                Point pt = grid.PointToClient(new Point(e.X, e.Y));
                HitTestInfo hit = grid.HitTest(pt.X, pt.Y);
                int target = hit.Column < 0 ? grid.Cols.Count : hit.Column;
                if (target <= MaxDragColumn) target = MaxDragColumn + 1;
                ShowInsertPoint(grid, target);
            }
            else HideInsertPoint();
        }

        #region Insert point
        private Control _insertPoint;

        /// <summary>
        /// Shows the column drop marker: a thin bar at the left edge of the column a dropped
        /// column would be inserted before (the right edge of the last column past the end).
        /// </summary>
        public void ShowInsertPoint(C1FlexGrid grid, int col)
        {
            if (grid == null || grid.IsDisposed || grid.Cols.Count == 0) return;
            int x;
            if (col < grid.Cols.Count)
                x = grid.GetCellRect(0, col, false).Left;
            else
                x = grid.GetCellRect(0, grid.Cols.Count - 1, false).Right;
            if (_insertPoint == null || _insertPoint.IsDisposed || _insertPoint.Parent != grid)
            {
                HideInsertPoint();
                _insertPoint = new Panel { Width = 2, BackColor = Color.Red, Enabled = false };
                grid.Controls.Add(_insertPoint);
            }
            _insertPoint.Bounds = new Rectangle(Math.Max(0, x - 1), 0, 2, grid.ClientSize.Height);
            _insertPoint.Visible = true;
            _insertPoint.BringToFront();
        }

        public void HideInsertPoint()
        {
            Control marker = _insertPoint;
            _insertPoint = null;
            if (marker == null || marker.IsDisposed) return;
            marker.Parent?.Controls.Remove(marker);
            marker.Dispose();
        }
        #endregion

        public void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Cursor cursor;
            if (DragCursors.TryGetValue(e.Effect, out cursor) && cursor != null && InitialCursor != null)
            {
                e.UseDefaultCursors = false;
                Cursor.Current = cursor;
            }
            else e.UseDefaultCursors = true;
        }

        /// <summary>
        /// Works out the target (a column for a column drop, else a row within the drop range)
        /// and hands the drop to the handler.
        /// </summary>
        public void OnGridDragDrop(object sender, DragEventArgs e, GridDropHandler handler)
        {
            HideInsertPoint();
            C1FlexGrid grid = sender as C1FlexGrid;
            string type = _getDropType(e.Data);
            if (grid == null || type == null || handler == null) return;

            Point pt = grid.PointToClient(new Point(e.X, e.Y));
            HitTestInfo hit = grid.HitTest(pt.X, pt.Y);
            bool sameSource = ReferenceEquals(_dragSource, grid);
            int target;
            if (type == FormatColumn)
            {
                target = hit.Column < 0 ? grid.Cols.Count : hit.Column;
                if (target <= MaxDragColumn) target = MaxDragColumn + 1;
                TrashCanDropped = sameSource && UseTrashCanColumns && hit.Row >= grid.Rows.Fixed;
            }
            else
            {
                int minRow = MinDropRow >= 0 ? MinDropRow : grid.Rows.Fixed;
                int maxRow = MaxDropRow >= 0 ? MaxDropRow : grid.Rows.Count;
                target = hit.Row < 0 ? grid.Rows.Count : hit.Row;
                TrashCanDropped = sameSource && UseTrashCanRows && hit.Row >= 0 && hit.Row < grid.Rows.Fixed;
                target = Math.Max(minRow, Math.Min(maxRow, target));
                if (TrashCanDropped && RemoveRows != null && type == FormatRows)
                {
                    var rows = e.Data.GetData(FormatRows) as IEnumerable<int>;
                    if (rows != null) RemoveRows(rows);
                    return;
                }
            }
            handler(grid, e, type, target);
        }

        /// <summary>
        /// A paste is a drop of the clipboard's data at the row.
        /// </summary>
        public void OnPaste(C1FlexGrid grid, GridDropHandler handler, int rowIndex)
        {
            if (grid == null || handler == null) return;
            IDataObject data = Clipboard.GetDataObject();
            string type = _getDropType(data);
            if (type == null) return;
            var e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            object source = _dragSource;
            _dragSource = null;
            try
            {
                handler(grid, e, type, rowIndex);
            }
            finally
            {
                _dragSource = source;
            }
        }
        #endregion

        #region Content windows
        /// <summary>
        /// A window accepts symbols (or text) dropped on it.
        /// </summary>
        public static void ContentWindow_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data != null && (e.Data.GetDataPresent(FormatSymbols) || e.Data.GetDataPresent(DataFormats.Text)))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Symbols dropped on a window make the first of them the window's symbol.
        /// </summary>
        public static void ContentWindow_DragDrop(object sender, DragEventArgs e)
        {
            MTContentWindow win = sender as MTContentWindow ?? (sender as Control)?.FindForm() as MTContentWindow;
            if (win == null || e.Data == null) return;
            string symbol = null;
            if (e.Data.GetData(FormatSymbols) is List<MTSymbol> symbols && symbols.Count > 0)
                symbol = symbols[0].Symbol;
            else if (e.Data.GetData(DataFormats.Text) is string text)
                symbol = MTUtil.ParseSymbolsToArray(text.ToUpperInvariant()).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(symbol)) win.ChangeSymbol(symbol);
        }
        #endregion

        public void Dispose()
        {
            if (ReferenceEquals(_dragSource, ParentForm)) _dragSource = null;
            RemoveRows = null;
            GetGridCellImageFromRows = null;
            ParentForm = null;
        }
    }
}
