using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using C1.Win.C1FlexGrid;
using PRIRONOR;
using PRIRONOR.Util;

namespace C1.Win.C1FlexGrid
{
    public static class C1FlexGridExtensions
    {
        // GetColsFixed
        // Returns the maximum Fixed or Frozen property values for the given grid's Cols collection
        //

        public static int GetColsFixed(this C1FlexGrid grid)
        {
            // A null grid counts as having no fixed columns.
            if (grid == null)
                return 0;
            // Takes whichever is larger, e.g. Fixed=1 and Frozen=3 gives 3, so callers skip all
            // non-scrolling columns.
            return Math.Max(grid.Cols.Fixed, grid.Cols.Frozen);
        }


        #region CellStyle

        // Simple helper to check if Bold attribute is on
        // 

        public static bool IsBold(this CellStyle style)
        {
            // Font counts only when the style defines it itself, not when it is inherited; this
            // overload throws on a null style.
            if ((style.DefinedElements & StyleElementFlags.Font) == StyleElementFlags.Font)
                if (style.Font != null)
                    if (style.Font.Bold)
                        return true;
            return false;
        }

        public static bool IsFontDefined(this CellStyle style)
        {
            if (style != null)
            {
                if ((style.DefinedElements & StyleElementFlags.Font) == StyleElementFlags.Font)
                    if (style.Font != null)
                        return true;
            }

            return false;
        }

        // Helper functions to get a particular property from a style
        // Returns null w/o error if the property was not defined
        //

        public static Font GetFont(this CellStyle style)
        {
            if (style == null)
                return null;
            return style.Font;
        }

        public static Color GetForeColor(this CellStyle style)
        {
            // Color is a value type with no null to return, so a null style throws instead of
            // returning a default.
            if (style == null)
                throw new NullReferenceException("Style cannot be null");
            return style.ForeColor;
        }

        public static Color GetBackColor(this CellStyle style)
        {
            if (style == null)
                throw new NullReferenceException("Style cannot be null");
            return style.BackColor;
        }

        public static string GetFormat(this CellStyle style)
        {
            if (style == null)
                return null;
            return style.Format;
        }

        public static CellBorder GetBorder(this CellStyle style)
        {
            if (style == null)
                return null;
            return style.Border;
        }

        public static Margins GetMargins(this CellStyle style)
        {
            if (style == null)
                return null;
            return style.Margins;
        }

        #endregion CellStyle


        #region Column

        // Measures the width of a given column of cells (contents are treated as string)
        // Cells are within the range of startRow and startRow + numRows - 1
        // However, 0 value of numRows means measure all rows starting at startRow
        //
        // Used to perform a single font measurement, rather than one for each and every cell

        public static int MeasureColWidth(this Column col, int startRow, int numRows = 0)
        {
            int maxWidth = 0;
            try
            {
                // A null column or an empty grid measures as 0; this check also keeps Rows.Count -
                // 1 from going negative below.
                if (col == null || col.Grid.Rows.Count == 0)
                    return 0;

                C1FlexGridBase grid = col.Grid;
                // A startRow past the end is pulled back to the last row, so at least one row is
                // measured.
                startRow = Math.Min(startRow, grid.Rows.Count - 1);
                int endRow = grid.Rows.Count - 1;
                // Example: startRow=5, numRows=3, 7 rows gives endRow=min(7, 6)=6.
                if (numRows > 0)
                    endRow = Math.Min(startRow + numRows - 1, grid.Rows.Count - 1); // but keep in range

                // One font is used for every cell, so widths from cells with their own larger or
                // bold font may come out short.
                Font font = grid.Styles.Fixed.GetFont();    // cannot use Normal, because fonts can change on a per cell or row basis

                for (int row = startRow; row <= endRow; ++row)
                {
                    // Null cells are skipped; all other values are measured through ToString.
                    if (col[row] != null)
                    {
                        maxWidth = Math.Max(
                            maxWidth, (int)col[row].ToString().Measure(font).Width);
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged as a warning and the widest value found so far is still
                // returned.
                string mes = string.Format("MeasureColWidth: col={0}, startRow={1}, numRows={2}", col, startRow, numRows);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log, null, null, ex, mes);
                MTError.AddError(err);
            }
            return maxWidth;
        }

        // Helper for Bold state
        public static bool IsBold(this Column col)
        {
            // Bold and Highlight come from the column's UserData; columns without a
            // QuoteColumnManager report false.
            QuoteColumnManager qc = col.UserData as QuoteColumnManager;
            return (qc?.Bold == true);
        }

        // Helpers for Highlighted state
        public static bool IsHighlighted(this Column col)
        {

            QuoteColumnManager qc;
            qc = col.UserData as QuoteColumnManager;
            return (qc?.Highlight == true);
        }



        #endregion Column


        #region Node

        // Return the index of the last row of possibly multiple child nodes given a first child node

        public static int LastChildIndex(this Node node, C1FlexGrid grid)
        {
            // Returns -1 for a null node. The node must have a first child, or FirstChild.Row
            // throws.
            if (node == null) return -1;

            int level = node.Level;
            Row curNode = node.FirstChild.Row;
            int lastChildIdx = curNode.Index;

            // Node coordinates change as nodes are expanded
            int endRow = grid.Rows.Count - 1;
            // Walks down from the first child while rows stay deeper than the node's level, so
            // nested grandchildren count as part of the last child's range. The walk stops at
            // the next row at the node's level or above.
            while (curNode.Index < endRow)
            {
                curNode = grid.Rows[curNode.Index + 1];
                if (curNode.Node.Level <= level)
                    break;
                lastChildIdx = curNode.Index;
            }
            return lastChildIdx;
        }

        #endregion

    } // class

} // namespace
