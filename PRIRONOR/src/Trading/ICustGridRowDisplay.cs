using System;
using System.Drawing;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{
    /// <summary>
    /// A control a quote grid shows in a row of its own under another row (such as the inline
    /// order editor under an order in the account view). The grid gives it its rows and, on each
    /// layout, the rectangle under the parent row; it answers with the height it needs and raises
    /// ResizeNeeded when that changes.
    /// </summary>
    public interface ICustGridRowDisplay
    {
        /// <summary>The row it belongs to.</summary>
        Row ParentRow { get; set; }

        /// <summary>The grid row it is shown in.</summary>
        Row EditorRow { get; set; }

        /// <summary>The order it edits (null for none).</summary>
        string OrderID { get; }

        bool Visible { get; set; }

        /// <summary>Takes the focus (so the grid validates and drops its highlight cell).</summary>
        bool Focus();

        /// <summary>Moves into the rectangle (the space under the parent row) and returns the height it takes.</summary>
        int UpdatePosition(Rectangle rect);

        /// <summary>Reads its data again from the parent row (after the grid was rebuilt).</summary>
        void UpdateQuoteDataSource();

        event EventHandler ResizeNeeded;
    }
}
