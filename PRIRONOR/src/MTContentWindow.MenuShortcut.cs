using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class MTContentWindow
    {
        /// <summary>
        /// Shows the keyboard shortcut of a popup menu item beside its text. Only the text is set:
        /// the window's own key handling runs the action, so the item does not take the key.
        /// </summary>
        protected internal static void SetToolStripMenuItemShortcut(ToolStripMenuItem item, Keys key)
        {
            if (item == null) return;
            item.ShortcutKeyDisplayString = key == Keys.None ? null : MTShortcuts.GetKeyDisplay(key);
        }
    }
}
