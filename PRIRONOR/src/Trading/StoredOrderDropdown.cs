using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// The saved orders menu of the trade windows: one line per saved order (a click runs it as
    /// saved), each with the actions the window allows (send, drop, save the window's order over
    /// it, edit, delete), and "New saved order" when allowed. The pick goes to the callback with
    /// DialogResult.OK, the action and the saved order's ID (null for New).
    /// </summary>
    public static class StoredOrderDropdown
    {
        public static void ShowStoredOrders(Control owner, Action<DialogResult, StoredOrderDropdownActions, string> callback,
            StoredOrderDropdownActions actions, Point location, ToolStripDropDownDirection direction)
        {
            if (owner == null || callback == null) return;
            ContextMenuStrip menu = new ContextMenuStrip();
            var saved = MTSettings.Hotkeys?.GetSavedOrders() ?? new System.Collections.Generic.List<MTHotkeyRec>();
            if (saved.Count == 0)
                menu.Items.Add(new ToolStripMenuItem("(no saved orders)") { Enabled = false });
            foreach (MTHotkeyRec rec in saved)
            {
                string id = rec.UniqueID;
                ToolStripMenuItem item = new ToolStripMenuItem(rec.ShortDesc ?? id) { ToolTipText = rec.LongDesc };
                item.Click += (s, e) => callback(DialogResult.OK, StoredOrderDropdownActions.Default, id);
                foreach (StoredOrderDropdownActions action in new[] { StoredOrderDropdownActions.Send, StoredOrderDropdownActions.Drop,
                    StoredOrderDropdownActions.Save, StoredOrderDropdownActions.Edit, StoredOrderDropdownActions.Delete })
                {
                    if ((actions & action) == 0) continue;
                    StoredOrderDropdownActions act = action;
                    item.DropDownItems.Add(action == StoredOrderDropdownActions.Save ? "Save current order here" : action.ToString(), null,
                        (s, e) => callback(DialogResult.OK, act, id));
                }
                menu.Items.Add(item);
            }
            if ((actions & StoredOrderDropdownActions.New) != 0)
            {
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add("New saved order from the current order...", null, (s, e) => callback(DialogResult.OK, StoredOrderDropdownActions.New, null));
            }
            menu.Closed += (s, e) => owner.BeginInvoke(new Action(menu.Dispose));
            Point at = location == default(Point) ? owner.PointToClient(Cursor.Position) : location;
            menu.Show(owner, at, direction);
        }
    }
}
