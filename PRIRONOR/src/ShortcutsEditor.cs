using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// The keyboard shortcut editor (hosted by WinHost as a settings window). Params are
    /// [MTShortcuts] (the user's shortcuts when none is passed): one row per action with its key;
    /// a key pressed on a selected row becomes its key (Delete clears it). Edits are kept aside and
    /// written to the shortcuts by Apply, where a key taken by another action of the same section
    /// moves to the new one.
    /// </summary>
    public class ShortcutsEditor : BaseWinEditor
    {
        private readonly ListView _list = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private readonly Dictionary<MTShortcuts.Action, Keys> _edits = new Dictionary<MTShortcuts.Action, Keys>();
        private MTShortcuts _shortcuts;

        public ShortcutsEditor()
        {
            Initialize();
            _list.Columns.Add("Action", 220);
            _list.Columns.Add("Key", 120);
            _list.SetBounds(4, 4, 360, 320);
            _list.KeyDown += List_KeyDown;
            Controls.Add(_list);
            NeededWidth = 368;
            NeededHeight = 328;
        }

        public override object[] Params
        {
            get { return new object[] { _shortcuts }; }
            set
            {
                base.Params = value;
                _shortcuts = (value != null && value.Length > 0 ? value[0] as MTShortcuts : null) ?? MTSettings.KeyboardShortcuts;
                _edits.Clear();
                FillList();
            }
        }

        private void FillList()
        {
            _list.BeginUpdate();
            try
            {
                _list.Items.Clear();
                if (_shortcuts == null) return;
                foreach (MTShortcuts.Action action in Enum.GetValues(typeof(MTShortcuts.Action)).Cast<MTShortcuts.Action>().Distinct())
                {
                    if (action == MTShortcuts.Action.None || MTShortcuts.GetSection(action) == MTShortcuts.Section.Reserved) continue;
                    Keys key;
                    if (!_edits.TryGetValue(action, out key)) key = _shortcuts.GetActionKey(action);
                    var item = new ListViewItem(new[] { action.ToString().Replace('_', ' '), MTShortcuts.GetKeyDisplay(key) }) { Tag = action };
                    _list.Items.Add(item);
                }
            }
            finally
            {
                _list.EndUpdate();
            }
        }

        private void List_KeyDown(object sender, KeyEventArgs e)
        {
            if (_list.SelectedItems.Count == 0) return;
            Keys code = e.KeyData & Keys.KeyCode;
            if (code == Keys.ControlKey || code == Keys.ShiftKey || code == Keys.Menu || code == Keys.Up || code == Keys.Down
                || code == Keys.PageUp || code == Keys.PageDown || code == Keys.Home || code == Keys.End || code == Keys.Tab)
                return;
            Keys key = e.KeyData == Keys.Delete || e.KeyData == Keys.Back ? Keys.None : e.KeyData;
            if (key != Keys.None && !MTShortcuts.ValidMTKey(key)) return;
            e.Handled = true;
            e.SuppressKeyPress = true;
            var item = _list.SelectedItems[0];
            var action = (MTShortcuts.Action)item.Tag;
            _edits[action] = key;
            item.SubItems[1].Text = MTShortcuts.GetKeyDisplay(key);
            IsDirty = true;
            OnParameterChanged(action.ToString());
        }

        public override bool Apply()
        {
            if (_shortcuts == null) return false;
            foreach (var edit in _edits)
                _shortcuts.SetActionKey(edit.Key, edit.Value);
            _edits.Clear();
            IsDirty = false;
            FillList();
            return true;
        }

        public override bool Cancel()
        {
            _edits.Clear();
            IsDirty = false;
            FillList();
            return true;
        }
    }
}
