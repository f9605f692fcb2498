using System;
using System.Windows.Forms;
using C1.Win.C1Input;

namespace PRIRONOR
{
    /// <summary>
    /// Text box of the program's forms. Escape, when the box handles it, puts back the text the
    /// box had when it got the focus and keeps the key from closing the form.
    /// </summary>
    public class MTC1TextBox : C1TextBox
    {
        private string _textAtFocus;

        public MTC1TextBox() : base()
        {
        }

        protected override void OnGotFocus(EventArgs e)
        {
            _textAtFocus = Text;
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Whether Escape is handled by the box (true while it holds an edit).
        /// </summary>
        protected virtual bool ShouldHandleEscape()
        {
            return Focused && _textAtFocus != null && Text != _textAtFocus;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && ShouldHandleEscape())
            {
                Text = _textAtFocus;
                SelectAll();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
