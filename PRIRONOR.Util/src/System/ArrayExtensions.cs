/*
 * Sorts an inclusive slice of an array in place: the slice is copied out, ordered with the default
 * comparer and written back from the start index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace System
{
    public static class ArrayExtensions
    {
        public static void PartialSort<T>(this T[] sequence, int startindex, int endindex, SortOrder order = SortOrder.Ascending)
        {
            // Any order other than Ascending, None included, sorts descending.
            if (order == SortOrder.Ascending)
            {
                sequence.Skip(startindex).Take(endindex - startindex + 1).OrderBy(o => o).ToArray().CopyTo(sequence, startindex);
            }
            else
            {
                sequence.Skip(startindex).Take(endindex - startindex + 1).OrderByDescending(o => o).ToArray().CopyTo(sequence, startindex);
            }
        }
    }
}
