using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{
    [Flags]
    public enum ColViewFlags
    {
        None = 0,
        AutoSizeColumns = 1,
    }

    /// <summary>
    /// One column of a saved grid view: its ID in the column catalog, width, visibility and the
    /// bold/highlight marks the user set.
    /// </summary>
    [Serializable]
    public class ColParams
    {
        public ColParams()
        {
        }

        public ColParams(string id, int width, bool visible = true)
        {
            ID = id;
            Width = width;
            Visible = visible;
        }

        public string ID { get; set; }

        public int Width { get; set; }

        [DefaultValue(true)]
        public bool Visible { get; set; } = true;

        [DefaultValue(false)]
        public bool Bold { get; set; }

        [DefaultValue(false)]
        public bool Highlighted { get; set; }

        public ColParams Clone()
        {
            return (ColParams)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{ID}:{Width}{(Visible ? "" : " hidden")}";
        }
    }

    /// <summary>
    /// The columns a grid shows, in order, with the sort column and order; saved in the window's
    /// layout.
    /// </summary>
    [Serializable]
    public class ColumnView
    {
        public ColumnView()
        {
        }

        public ColumnView(IEnumerable<ColParams> columns)
        {
            if (columns != null) Columns.AddRange(columns);
        }

        public List<ColParams> Columns { get; set; } = new List<ColParams>();

        public string SortColumn { get; set; }

        public SortFlags SortOrder { get; set; } = SortFlags.None;

        [DefaultValue(ColViewFlags.None)]
        public ColViewFlags Flags { get; set; }

        public ColParams GetColumn(string id)
        {
            return Columns.FirstOrDefault(X => X != null && X.ID == id);
        }

        public bool Contains(string id)
        {
            return GetColumn(id) != null;
        }

        /// <summary>
        /// Drops empty and repeated entries and, unless asked to keep them, the IDs the column
        /// catalog does not know. A sort column that is gone is cleared.
        /// </summary>
        public void Validate(MTColumns allColumns, MTColumnListType listType, bool ignoreInvalidColumns = false)
        {
            if (Columns == null) Columns = new List<ColParams>();
            HashSet<string> seen = new HashSet<string>();
            Columns.RemoveAll(X =>
            {
                if (X == null || string.IsNullOrWhiteSpace(X.ID)) return true;
                if (!seen.Add(X.ID)) return true;
                if (!ignoreInvalidColumns && allColumns != null && allColumns[X.ID] == null) return true;
                return false;
            });
            if (!string.IsNullOrEmpty(SortColumn) && !Contains(SortColumn) && !ignoreInvalidColumns)
            {
                SortColumn = null;
                SortOrder = SortFlags.None;
            }
        }

        /// <summary>
        /// The same view with the columns in reverse order (for the right side of a mirrored
        /// option chain).
        /// </summary>
        public ColumnView Mirror()
        {
            ColumnView view = Clone();
            view.Columns.Reverse();
            return view;
        }

        public ColumnView Clone()
        {
            ColumnView view = (ColumnView)MemberwiseClone();
            view.Columns = Columns.Where(X => X != null).Select(X => X.Clone()).ToList();
            return view;
        }

        /// <summary>
        /// A hash of what the view shows, to tell whether it changed.
        /// </summary>
        public int GetCustHashCode()
        {
            int hash = 17;
            foreach (ColParams col in Columns)
            {
                if (col == null) continue;
                hash = hash * 23 + (col.ID?.GetHashCode() ?? 0);
                hash = hash * 23 + col.Width;
                hash = hash * 23 + (col.Visible ? 1 : 0);
            }
            hash = hash * 23 + (SortColumn?.GetHashCode() ?? 0);
            hash = hash * 23 + (int)SortOrder;
            hash = hash * 23 + (int)Flags;
            return hash;
        }

        public string GetLogDesc()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Sort={SortColumn} {SortOrder}, Flags={Flags}, Columns=");
            sb.Append(string.Join(",", Columns.Select(X => X?.ToString())));
            return sb.ToString();
        }
    }
}
