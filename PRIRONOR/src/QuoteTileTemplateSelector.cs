/*
 * Builds and shows a checked drop-down menu for switching a quote grid between the plain grid and
 * its tile layouts. GetTemplates picks the types offered and GetDisplayName labels them.
 * GetTileTemplate makes one item per type, checks the current one, routes clicks to the caller's
 * action and disposes the menu once it closes. The developer setting in MTSettings decides whether
 * TileTest appears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// Drop-down menu of the quote grid display types (grid or a tile template). The chosen
    /// type is handed to the action; the current one is checked. The index panel (forIndices)
    /// offers the compact templates only. TileTest is offered to developers.
    /// </summary>
    public static class QuoteTileTemplateSelector
    {
        public static string GetDisplayName(BaseQuoteGridDisplayType type)
        {
            switch (type)
            {
                case BaseQuoteGridDisplayType.Grid: return "Grid";
                case BaseQuoteGridDisplayType.TileSimple: return "Tiles - Simple";
                case BaseQuoteGridDisplayType.TileSimple2: return "Tiles - Simple 2";
                case BaseQuoteGridDisplayType.TileIndex: return "Tiles - Index";
                case BaseQuoteGridDisplayType.TileLastBidAsk: return "Tiles - Last/Bid/Ask";
                case BaseQuoteGridDisplayType.TileSimpleChart: return "Tiles - Chart";
                case BaseQuoteGridDisplayType.TileSimpleChart2: return "Tiles - Chart 2";
                case BaseQuoteGridDisplayType.TileSimpleChartLarge: return "Tiles - Large Chart";
                case BaseQuoteGridDisplayType.TileTest: return "Tiles - Test";
                // A member with no case here shows its enum identifier as its label.
                default: return type.ToString();
            }
        }

        /// <summary>The display types offered, in menu order.</summary>
        public static List<BaseQuoteGridDisplayType> GetTemplates(bool forIndices, bool includeTest)
        {
            var list = new List<BaseQuoteGridDisplayType>();
            // The index list is fixed at these five types in this order, and includeTest is not
            // read, so TileTest never appears for indices.
            if (forIndices)
            {
                list.Add(BaseQuoteGridDisplayType.Grid);
                list.Add(BaseQuoteGridDisplayType.TileIndex);
                list.Add(BaseQuoteGridDisplayType.TileSimple);
                list.Add(BaseQuoteGridDisplayType.TileSimple2);
                list.Add(BaseQuoteGridDisplayType.TileSimpleChart);
            }
            else
            {
                // Enum.GetValues returns the members sorted by their numeric value, so the menu
                // follows that order; every member is kept except TileTest when includeTest is
                // false.
                foreach (BaseQuoteGridDisplayType t in Enum.GetValues(typeof(BaseQuoteGridDisplayType)))
                {
                    if (t == BaseQuoteGridDisplayType.TileTest && !includeTest) continue;
                    list.Add(t);
                }
            }
            return list;
        }

        public static ContextMenuStrip GetTileTemplate(Control owner, Point screenLocation, BaseQuoteGridDisplayType current, bool forIndices, Action<BaseQuoteGridDisplayType> action)
        {
            // No menu is built for a missing or disposed owner, because the owner is needed later
            // to schedule disposal; callers get null in that case.
            if (owner == null || owner.IsDisposed) return null;
            var menu = new ContextMenuStrip();
            foreach (BaseQuoteGridDisplayType type in GetTemplates(forIndices, MTSettings.IsDeveloper))
            {
                // Each click handler captures its own item's type, so a click passes exactly the
                // type that item shows.
                BaseQuoteGridDisplayType value = type;
                var item = new ToolStripMenuItem(GetDisplayName(type)) { Checked = type == current, Tag = type };
                // With a null action the click only closes the menu and nothing else happens.
                item.Click += (s, e) => action?.Invoke(value);
                menu.Items.Add(item);
            }
            // Disposal is posted through the owner's message queue instead of being done inside
            // Closed, so the menu is freed only after the current close handling has returned; the
            // returned menu should not be used after that.
            menu.Closed += (s, e) => owner.BeginInvoke(new Action(() => menu.Dispose()));
            menu.Show(screenLocation);
            return menu;
        }
    }
}
