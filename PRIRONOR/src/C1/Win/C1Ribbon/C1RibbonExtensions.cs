/*
 * Adds range insertion to ribbon item collections and exposes visual-style colour lookups.
 * AddRange and InsertRange loop over the source and call Add or Insert once per item, so the
 * collection receives each item individually and in source order. The colour methods pass the
 * VisualStyle's integer value to C1VisualStyleColors and return whatever colour it gives back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;

namespace  C1.Win.C1Ribbon
{
    public static class C1RibbonExtensions
    {
        #region Collection

        // C1.Win.C1Ribbon3 3.5.20063 does not provide any AddRange or InsertRange API's
        // This extension adds a AddRange method to C1.Win.C1Ribbon.RibbonItemsCollection
        //

        public static void AddRange(this RibbonItemCollection list, IEnumerable<RibbonItem> itemList)
        {
            // A null source throws before the collection is touched; an empty source adds nothing.
            if (itemList == null)
            {
                throw new ArgumentNullException("itemList");
            }

            foreach (var item in itemList)
            {
                list.Add(item);
            }
        }


        // Note: C1.Win.C1Ribbon3 3.5.20063 has an Insert API but no InsertRange API
        // This extension adds an InsertRange method to C1.Win.C1Ribbon.RibbonItemsCollection
        //

        public static void InsertRange(this RibbonItemCollection list, int index, IEnumerable<RibbonItem> itemList)
        {
            if (itemList == null)
            {
                throw new ArgumentNullException("itemList");
            }
            // An index below 0 or past Count is not rejected but clamped to Count, so the items
            // are appended; for example, index 7 on a 3-item list inserts at 3.
            if (index < 0 || index > list.Count)
            {
                index = list.Count;
            }
            int insertionPoint = index;

            foreach (var item in itemList)
            {
                // Advancing the insertion point after each insert keeps the source order:
                // inserting A, B at index 1 into X, Y gives X, A, B, Y rather than X, B, A, Y.
                list.Insert(insertionPoint++, item);
            }
        }

        #endregion Collection

        #region C1VisualStyle

        /// <summary>
        /// Each colour getter casts the enum to int, so the lookup receives the style's numeric
        /// value rather than the enum itself.
        /// </summary>
        public static Color GetDefaultInnerColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetDefaultInnerColor((int)visualStyle);
        }

        public static Color GetDefaultOuterColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetDefaultOuterColor((int)visualStyle);
        }

        public static Color GetDefaultTextBoxColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetDefaultTextBoxColor((int)visualStyle);
        }

        public static Color GetDisabledColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetDisabledColor((int)visualStyle);
        }

        public static Color GetGroupLabelColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetGroupLabelColor((int)visualStyle);
        }

        public static Color GetSelectedTabColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetSelectedTabColor((int)visualStyle);
        }

        public static Color GetTextAreaColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetTextAreaColor((int)visualStyle);
        }

        public static Color GetTextAreaDisabledColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetTextAreaDisabledColor((int)visualStyle);
        }

        public static Color GetTextAreaHotColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetTextAreaHotColor((int)visualStyle);
        }

        public static Color GetButtonDownColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetButtonDownColor((int)visualStyle);
        }

        public static Color GetButtonOverColor(this VisualStyle visualStyle)
        {
            return C1VisualStyleColors.GetButtonOverColor((int)visualStyle);
        }




        #endregion  VisualStyle
    }
}
