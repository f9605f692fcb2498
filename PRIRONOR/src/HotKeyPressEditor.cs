using System;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// The hot-key capture editor (hosted by WinHost as a settings window). Params are [Keys]: the
    /// next key pressed while it has focus becomes the value (Delete or Back clears it), shown as the
    /// user reads it ("Ctrl+B").
    /// </summary>
    public class HotKeyPressEditor : BaseWinEditor
    {
        private readonly Label _prompt = new Label { Text = "Press the new key:", AutoSize = true };
        private readonly TextBox _key = new TextBox { ReadOnly = true, TabStop = true };
        private Keys _value = Keys.None;

        public HotKeyPressEditor()
        {
            Initialize();
            _prompt.SetBounds(8, 8, 180, 16);
            _key.SetBounds(8, 28, 180, 21);
            _key.KeyDown += (s, e) => { e.Handled = true; e.SuppressKeyPress = true; };
            Controls.AddRange(new Control[] { _prompt, _key });
            NeededWidth = 200;
            NeededHeight = 58;
        }

        public override object[] Params
        {
            get { return new object[] { _value }; }
            set
            {
                base.Params = value;
                if (value != null && value.Length > 0 && value[0] is Keys)
                    _value = (Keys)value[0];
                _key.Text = MTShortcuts.GetKeyDisplay(_value, true);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _key.Focus();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode;
            // modifier keys alone wait for the key they go with
            if (code == Keys.ControlKey || code == Keys.ShiftKey || code == Keys.Menu || code == Keys.None)
                return base.ProcessCmdKey(ref msg, keyData);
            Keys newValue = (keyData == Keys.Delete || keyData == Keys.Back) ? Keys.None : keyData;
            if (newValue != Keys.None && !MTShortcuts.ValidMTKey(newValue))
                return true;
            if (newValue != _value)
            {
                _value = newValue;
                _key.Text = MTShortcuts.GetKeyDisplay(_value, true);
                IsDirty = true;
                OnParameterChanged("Keys");
            }
            return true;
        }
    }
}
