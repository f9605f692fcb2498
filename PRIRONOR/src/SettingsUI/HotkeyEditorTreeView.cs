using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
    /// <summary>The hotkey editor's trees: a tree view the editor paints itself (OwnerDrawAll), double buffered so repainting does not flicker.</summary>
    public class HotkeyEditorTreeView : TreeView
    {
        public HotkeyEditorTreeView()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
