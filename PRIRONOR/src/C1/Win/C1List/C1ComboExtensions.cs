/*
 * Finds the widest rendered item text in one column of a C1Combo list, measured with the control's
 * own font.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1List;
using C1.Win.C1FlexGrid;    // new MergedRange() requires C1.Win.C1FlexGrid.Util;
using C1.Win.C1Command;
using System.Drawing;
using PRIRONOR.Util;

namespace C1.Win.C1List
{
    public static class C1ComboExtensions
    {
        public static int GetMaxItemWidth(this C1Combo control, int column = 0)
        {
            // Valid columns run from 0 to Columns.Count - 1; anything else throws before any
            // measuring.
            if (column < 0 || !(column < control.Columns.Count))
                throw new IndexOutOfRangeException(string.Format("column parameter is out of range ({0})", column));
            int temp = 0;
            int mw = 0;
            for (int i = 0; i < control.ListCount; i++)
            {
                temp = MyTextRenderer.MeasureText(control.GetItemText(i, column), control.Font).Width;
                if (temp > mw) mw = temp;
            }
            // Returns 0 when the list has no items.
            return mw;
        }
    }
} // namespace
