/*
 * Both symbol-entry text boxes here follow the same MTSymbolPopup flow. On a user text change, the
 * word around the caret is found, the popup is filled with matches and shown next to the control,
 * and picking an entry replaces that word while NoTextChanged is raised, so the replacement starts
 * no new lookup. MTSymbolRibbonTextBox works through the inner TextBox of a ribbon text box, keeps
 * the caret in LastSelection for use when an entry is picked, and closes the popup after focus
 * moves elsewhere. MTSymbolTextBox is a plain TextBox that also paints a watermark, can carry a
 * forced symbol list and raises EscapePressed. Both run the lookup directly inside OnTextChanged.
 */
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using static PRIRONOR.Shared.LookupSymbols;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.MTLookup
{
    /// <summary>
    /// Popup lookup for a ribbon text box; the inner TextBox supplies focus, caret and selection,
    /// while the replaced Text is read and written through this wrapper.
    /// </summary>
    public class MTSymbolRibbonTextBox : RibbonTextBox
    {
        private MTSymbolPopup popup;
        /// <summary>
        /// Empty event data passed to OnChangeCommitted after a symbol has been inserted.
        /// </summary>
        public class SymbolRibbonTextEventArgs
            : EventArgs
        {
            public SymbolRibbonTextEventArgs()
            {
            }
        }




        public bool PopupShowing
        {
            get
            {
                if (popup == null) return false;
                else
                    return popup.PopupShowing;
            }
        }
        /// <summary>
        /// Reports the popup's PopActivated time, or default(DateTime) when there is no popup.
        /// </summary>
        public DateTime PopupWasActivatedAt
        {
            get
            {
                if (popup == null) return default(DateTime);
                else
                    return popup.PopActivated;
            }
        }
        /// <summary>
        /// Caret position recorded by GetWordPos during each text-change lookup; OnClick reuses it
        /// instead of reading the caret again. It stays -1 until the first lookup.
        /// </summary>
        private int LastSelection = -1;
        /// <summary>
        /// Starts true, so the first text change to reach OnTextChanged is swallowed.
        /// </summary>
        private bool NoTextChanged = true;
        public MTSymbolRibbonTextBox()
        {
            // Built with no forced list, since this box has no ForceLookup.
            this.popup = new MTSymbolPopup(this, OnClick, null);

        }

        private void OnClick(string symbol)
        {
            int p1;
            int p2;
            // The word bounds come from LastSelection, the caret recorded during the last lookup,
            // because the current caret is not re-read.
            GetWordPos(TextBox, true, out p1, out p2, true);//use last selection
            if (p1 == -1)
                GetWordPos(TextBox, false, out p1, out p2, true);
            if (!string.IsNullOrEmpty(symbol))
            {
                // A non-empty symbol is inserted only when both bounds were found; otherwise
                // nothing changes.
                if (p1 != -1 & p2 != -1)
                {
                    string mText = this.Text;
                    mText = mText.Remove(p1, p2 - p1 + 1);
                    mText = mText.Insert(p1, symbol);
                    NoTextChanged = true;
                    this.Text = mText;
                    NoTextChanged = false;
                    TextBox.Select(p1 + symbol.Length, 0);
                    popup.Close();
                    // Focus goes to the ribbon and then back to the inner TextBox, after which the
                    // caret is placed again past the symbol and the committed-change notification
                    // is raised.
                    Ribbon.Focus();
                    TextBox.Focus();
                    TextBox.Select(p1 + symbol.Length, 0);
                    OnChangeCommitted(new SymbolRibbonTextEventArgs());
                }
            }
            else
            {
                // An empty symbol just closes the popup and puts the caret after the word.
                popup.Close();
                TextBox.Focus();
                TextBox.Select(p2 + 1, 0);
            }

        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // The close decision is deferred through MTDelayedAction with a delay argument of 500,
            // on the popup form's sync context when that form is an IUIThreading.
            if (popup.PopupShowing)
            {
                PRIRONOR.Shared.MTDelayedAction.DelayedAction(
                                                 500,
                                                 ()=> {  var curForm = Form.ActiveForm;
                                                          // The popup closes if another form is active, or if
                                                          // its own form is active with some control other
                                                          // than the inner TextBox focused.
                                                          if (curForm != null && curForm != popup.ParentForm)
                                                          {
                                                              popup.Close();
                                                          }
                                                          if (curForm == popup.ParentForm && curForm.ActiveControl != this.TextBox)
                                                          {
                                                              popup.Close();
                                                          }
                                                 },
                                                 "Popup for Symbols - deactivate",
                                                 (popup.ParentForm as IUIThreading)?.SyncContext
                                                                                                      );
            }

        }
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // While the popup is open, Escape, Up and Down are consumed; Return is consumed only
            // when HitReturn reports true, and otherwise reaches the base handler.
            if (popup.PopupShowing)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    popup.Close();
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Return)
                {
                    if (popup.HitReturn())
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                }
                else if (e.KeyCode == Keys.Up)
                {
                    popup.MoveUp();
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Down)
                {
                    popup.MoveDown();
                    e.Handled = true;
                    return;
                }
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Finds the token ending just before the caret: quoted first, otherwise delimited by
        /// spaces and commas. Unless UseLastSelection is set, the current caret is stored in
        /// LastSelection first. For example, LastSelection 7 in IBM,MSF starts at 6 and walks back
        /// to 4, giving 4..6.
        /// </summary>
        private void GetWordPos(TextBox box, bool WithQuote, out int p1, out int p2, bool UseLastSelection = false)
        {
            p1 = -1;
            p2 = -1;
            string tWord = box.Text;
            if (string.IsNullOrEmpty(tWord)) return;
            if (!UseLastSelection) LastSelection = box.SelectionStart;
            p1 = Math.Max(0, LastSelection - 1);
            p2 = p1;
            if (WithQuote)
            {
                int q1 = -1;
                int q2 = -1;
                while (p1 >= 0)
                {
                    if (tWord[p1] == '\"')
                    {
                        q1 = p1;
                        break;
                    }
                    p1 -= 1;
                }
                while (p2 < tWord.Length)
                {
                    if (tWord[p2] == '\"')
                    {
                        q2 = p2;
                        break;
                    }
                    p2 += 1;
                }
                // An unclosed opening quote extends the token to the last character; with no
                // opening quote, p1 ends at -1.
                if (q1 > -1 && q2 == -1)
                    q2 = tWord.Length;
                p1 = q1;
                p2 = q2;
                if (p2 >= tWord.Length) p2 -= 1; //go back one since we're counting chars



            }
            else
            {
                // A caret right after a space or a comma means there is no word.
                if (tWord[p1] == ' ' || tWord[p1] == ',')
                {
                    p1 = -1; //hit a space - start over
                    p2 = -1;
                }
                else
                {
                    //look either side of the current space
                    while (p1 >= 1)
                    {
                        if (tWord[p1 - 1] == ' ' | tWord[p1 - 1] == ',')
                            break;
                        p1 -= 1;
                    }
                    while (p2 < tWord.Length - 1)
                    {
                        // Leaving the method on reaching a delimiter keeps p2 on the word's last
                        // character.
                        if (tWord[p2 + 1] == ' ' | tWord[p2 + 1] == ',')
                            return;
                        p2 += 1;
                    }

                }
            }

        }
        /// <summary>
        /// Read-only; taken from the nearest MTContentWindow above the ribbon's parent, or
        /// Source.None when there is none.
        /// </summary>
        public Source LookupSource
        {
            get
            {
                //Find the Parent form
                Control p = Ribbon.Parent;
                while (p != null && !(p is MTContentWindow))
                    p = p.Parent;
                if (p != null && p is MTContentWindow)
                    return (p as MTContentWindow).LookupSource;
                else
                {
                    return Source.None;
                }
            }
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            // One programmatic change, such as the one OnClick makes, is skipped and the flag is
            // cleared.
            if (NoTextChanged)
            {
                NoTextChanged = false;
                return;
            }
            else
            {

                // Only changes made while the inner TextBox has focus open the popup.
                if (!TextBox.ContainsFocus) return;
                int p1;
                int p2;
                // This call also records the current caret in LastSelection for a later OnClick.
                GetWordPos(TextBox, true, out p1, out p2);
                if (p1 == -1)
                    GetWordPos(TextBox, false, out p1, out p2);
                if (p1 == -1 && p2 == -1)
                {
                    popup.Close();
                    return;
                }
                // Quotes at either end are dropped, so "IBM searches for IBM.
                string sWord = this.Text.Substring(p1, p2 - p1 + 1);
                if (sWord.StartsWith("\""))
                    sWord = sWord.Remove(0, 1);
                if (sWord.EndsWith("\""))
                    sWord = sWord.Remove(sWord.Length - 1, 1);
                if (string.IsNullOrEmpty(sWord))
                {
                    popup.Close();
                    return;
                }



                // The source is checked before populating, so a None source never fills the list.
                if (LookupSource == Source.None)
                {
                    popup.Close();
                    return;
                }

                popup.PopulateLookupList(sWord, LookupSource);

                var ccontrol = TextBox;
                // The popup is anchored 2 px below the inner TextBox. If it would pass the bottom
                // of the working area, the anchor goes up by the box height plus 2 and the
                // direction becomes BelowRight; near the right edge, the Right variant becomes the
                // Left one.
                Point loc = new Point(0, ccontrol.Height + 2);
                Point screenLoc = ccontrol.PointToScreen(loc);
                var d = ToolStripDropDownDirection.AboveRight;
                var r = Screen.FromControl(ccontrol);
                if (r.WorkingArea.Contains(screenLoc))
                {
                    if (screenLoc.Y + 16 + popup.pop.Height > r.WorkingArea.Bottom)
                    {
                        //Popup takes us off the bottom of the screen, pop above the control instead.
                        var heightOfControl = ccontrol.Height + 2;
                        loc.Y -= heightOfControl;
                        d = ToolStripDropDownDirection.BelowRight;
                    }
                    if (screenLoc.X + 10 + popup.pop.Width > r.WorkingArea.Right)
                    {
                        //avoid going off the right edge.
                        if (d == ToolStripDropDownDirection.AboveRight)
                            d = ToolStripDropDownDirection.AboveLeft;
                        else if (d == ToolStripDropDownDirection.BelowRight)
                            d = ToolStripDropDownDirection.BelowLeft;
                    }
                }



                popup.pop.Show(this.TextBox, loc, d);

            }
        }


    }
    /// <summary>
    /// Plain TextBox with watermark painting and the same popup lookup; a forced list switches the
    /// word rules to letters, digits and colons and sizes the popup to the list.
    /// </summary>
    public class MTSymbolTextBox : TextBox
    {
        /// <summary>
        /// The Win32 paint message, checked in WndProc so the watermark is drawn after normal
        /// painting.
        /// </summary>
        private const int WM_PAINT = 0x000F;
        private string _hint;

        public string Watermark
        {
            get { return _hint; }
            set
            {
                _hint = value;
                // Invalidated so that the next paint draws the new hint.
                this.Invalidate();
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == WM_PAINT)
            {
                // The hint is drawn over the client area only when the box is unfocused, its text
                // is empty and a watermark is set.
                if (!Focused && string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Watermark))
                {
                    using (var g = CreateGraphics())
                    {
                        MyTextRenderer.DrawText(g, Watermark, this.Font, ClientRectangle,
                                 this.ForeColor.Fade(this.BackColor,0.6), this.BackColor, TextFormatFlags.Default);
                    }
                }
            }
        }
        /// <summary>
        /// Public field, replaced whenever ForceLookup is assigned.
        /// </summary>
        public MTSymbolPopup popup;
        private List<SymbolItem> _forceLookup;
        /// <summary>
        /// Starts false here, so the first text change is not swallowed.
        /// </summary>
        private bool NoTextChanged = false;
        /// <summary>
        /// Overrides the MTContentWindow source whenever it is not Source.None.
        /// </summary>
        private Source _lookupSource = Source.None;
        public bool FromHotkeyEditor = false;
        public MTSymbolTextBox()
        {
            this.popup = new MTSymbolPopup(this, OnClick, null);
        }
        public List<SymbolItem> ForceLookup
        {
            get
            {
                return _forceLookup;
            }
            set
            {
                this._forceLookup = value;
                popup = new MTSymbolPopup(this, OnClick, _forceLookup);
            }
        }
        /// <summary>
        /// Replaces the word under the current caret with the chosen symbol; an empty symbol, or no
        /// word found, only closes the popup and moves the caret to p2 + 1.
        /// </summary>
        private void OnClick(string sWord)
        {
            int p1;
            int p2;
            this.GetWordPos(this, true, out p1, out p2);
            if (p1 == -1)
                this.GetWordPos(this, false, out p1, out p2);
            if (!string.IsNullOrEmpty(sWord) & p1 != -1 & p2 != -1)
            {
                string mText = this.Text;
                mText = mText.Remove(p1, p2 - p1 + 1);
                mText = mText.Insert(p1, sWord);
                NoTextChanged = true;
                this.Text = mText;
                NoTextChanged = false;
                this.Select(p1 + sWord.Length, 0);
                popup.Close();
            }
            else
            {
                popup.Close();
                this.Focus();
                this.Select(p2 + 1, 0);
            }

        }


        public bool PopupShowing
        {
            get
            {
                return popup.PopupShowing;
            }
        }
        protected override void OnLeave(EventArgs e)
        {
            if (popup.PopupShowing) popup.Close();
            base.OnLeave(e);
        }

        /// <summary>
        /// Escape first closes an open popup; otherwise the EscapePressed handlers decide, and the
        /// key is consumed only when one of them sets Handled.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                if (popup.PopupShowing)
                {
                    popup.Close();
                    return true;
                }
                else
                {
                    if (OnEscapePressed(this, keyData)) return true;
                    //otherwise let it through

                }
            }
            return base.ProcessDialogKey(keyData);
        }
        /// <summary>
        /// raised or passed on when press escape key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="keyData"></param>
        /// <returns>whether to consume the call</returns>
        protected virtual bool OnEscapePressed(object sender, Keys keyData)
        {
            // A fresh KeyEventArgs lets handlers report back through Handled; with no subscribers
            // the result is false.
            KeyEventArgs args = new KeyEventArgs(keyData);
            EscapePressed?.Invoke(sender, args);
            return args.Handled;
        }
        public event EventHandler<KeyEventArgs> EscapePressed;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (popup.PopupShowing)
            {
                // Enter and Tab both accept an entry: when no row is selected yet (prevrow is -1),
                // the first row is chosen, and then HitReturn decides whether the key is consumed.
                if (e.KeyCode == Keys.Enter)
                {
                    if (popup.prevrow == -1) popup.MoveDown(); //choose first item by default

                    if (popup.HitReturn())
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }

                }
                else if (e.KeyCode == Keys.Tab)
                {
                    if (popup.prevrow == -1) popup.MoveDown(); //choose first item by default

                    if (popup.HitReturn())
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                }
                else if (e.KeyCode == Keys.Up)
                {
                    popup.MoveUp();
                    e.Handled = true;
                    return;
                }
                else if (e.KeyCode == Keys.Down)
                {
                    popup.MoveDown();
                    e.Handled = true;
                    return;
                }

            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Works in two modes. Without a forced list it uses the quoted-token and space/comma
        /// rules; with one, a word is a run of letters, digits and colons. For example, NYSE:IBM
        /// with the caret at 8 gives 0..7.
        /// </summary>
        private void GetWordPos(TextBox box, bool WithQuote, out int p1, out int p2)
        {
            if (this._forceLookup == null)
            {
                p1 = -1;
                p2 = -1;
                string tWord = box.Text;
                if (string.IsNullOrEmpty(tWord)) return;
                p1 = Math.Max(0, box.SelectionStart - 1);
                p2 = p1;
                if (WithQuote)
                {
                    int q1 = -1;
                    int q2 = -1;
                    while (p1 >= 0)
                    {
                        if (tWord[p1] == '\"')
                        {
                            q1 = p1;
                            break;
                        }
                        p1 -= 1;
                    }
                    while (p2 < tWord.Length)
                    {
                        if (tWord[p2] == '\"')
                        {
                            q2 = p2;
                            break;
                        }
                        p2 += 1;
                    }
                    if (q1 > -1 && q2 == -1)
                        q2 = tWord.Length;
                    p1 = q1;
                    p2 = q2;
                    if (p2 >= tWord.Length) p2 -= 1; //go back one since we're counting chars



                }
                else
                {
                    if (tWord[p1] == ' ' || tWord[p1] == ',')
                    {
                        p1 = -1; //hit a space - start over
                        p2 = -1;
                    }
                    else
                    {
                        //look either side of the current space
                        while (p1 >= 1)
                        {
                            if (tWord[p1 - 1] == ' ' | tWord[p1 - 1] == ',')
                                break;
                            p1 -= 1;
                        }
                        while (p2 < tWord.Length - 1)
                        {
                            if (tWord[p2 + 1] == ' ' | tWord[p2 + 1] == ',')
                                break;
                            p2 += 1;
                        }

                    }
                }
            }
            else //this is chart symbols
            {
                p1 = -1;
                p2 = -1;
                string tWord = box.Text;
                if (string.IsNullOrEmpty(tWord)) return;
                p1 = Math.Max(0, box.SelectionStart - 1);
                p2 = p1;

                // A caret after any other character means there is no word.
                if (!char.IsLetterOrDigit(tWord[p1]) && !(tWord[p1] == ':'))
                {
                    p1 = -1; //hit a space - start over
                    p2 = -1;
                }
                else
                {
                    //look either side of the current space
                    while (p1 >= 1)
                    {
                        if (!char.IsLetterOrDigit(tWord[p1 - 1]) && !(tWord[p1 - 1] == ':'))
                            break;
                        p1 -= 1;
                    }
                    while (p2 < tWord.Length - 1)
                    {
                        if (!char.IsLetterOrDigit(tWord[p2 + 1]) && !(tWord[p2 + 1] == ':'))
                            break;
                        p2 += 1;
                    }
                }
            }
        }
        public Source LookupSource
        {
            get
            {
                if (_lookupSource != Source.None) return _lookupSource;

                //Find the Parent form
                Control p = this.Parent;
                while (p != null && !(p is MTContentWindow))
                    p = p.Parent;
                if (p != null && p is MTContentWindow)
                    return (p as MTContentWindow).LookupSource;
                else
                {
                    return Source.None;
                }
            }
            set
            {
                _lookupSource = value;
            }
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);


            // Clears the flag and skips exactly one change after a programmatic Text assignment.
            if (NoTextChanged)
            {
                NoTextChanged = false;
                return;
            }
            else
            {

                // Only edits made while the box contains focus trigger a lookup.
                if (!ContainsFocus) return;
                int p1;
                int p2;
                GetWordPos(this, true, out p1, out p2);
                if (p1 == -1)
                    GetWordPos(this, false, out p1, out p2);
                if (p1 == -1 && p2 == -1)
                {
                    popup.Close();
                    return;
                }
                string sWord = Text.Substring(p1, p2 - p1 + 1);
                if (sWord.StartsWith("\""))
                    sWord = sWord.Remove(0, 1);
                if (sWord.EndsWith("\""))
                    sWord = sWord.Remove(sWord.Length - 1, 1);
                if (string.IsNullOrEmpty(sWord))
                {
                    popup.Close();
                    return;
                }


                // The list is filled before the autocomplete check, so matches are computed even
                // when no popup follows.
                int re = popup.PopulateLookupList(sWord, LookupSource);

                // With autocomplete off, only a non-empty forced list still leads to a popup.
                if (!MTSettings.SymbolLookupAutoComplete
                   && (!((ForceLookup != null) && (ForceLookup.Count > 0))))
                    return;

                if (ForceLookup != null)
                {
                    // With a forced list, no matches closes the popup.
                    if (popup.AutoList.ListCount <= 0)
                    {
                        popup.Close();
                        return;
                    }
                }
                {
                    MTSymbolTextBox currentDrivingControl = this;
                    // The anchor is the box's bottom-left corner in client coordinates.
                    Point absLocationOnSreen = new Point(0, currentDrivingControl.Height);
                    Point screenLoc = currentDrivingControl.PointToScreen(absLocationOnSreen);
                    var popupDirection = ToolStripDropDownDirection.AboveRight;

                    Screen r = Screen.FromControl(currentDrivingControl);
                    if (r.WorkingArea.Contains(screenLoc))
                    {
                        // Forced-list height is one row per item plus one more row, plus 24 px,
                        // capped at 400 and by the screen space. For example, 5 rows of 16 px give
                        // 16 * 6 + 24 = 120.
                        if (ForceLookup != null)
                        {
                            Point ccScreenLocation = this.PointToScreen(absLocationOnSreen);
                            int screenHeight = Screen.FromPoint(ccScreenLocation).Bounds.Bottom -
                                               absLocationOnSreen.Y;
                            if (screenHeight > 400)
                                screenHeight = 400;
                            popup.pop.Height =
                                Math.Min(
                                    popup.AutoList.ItemHeight * (popup.AutoList.ListCount + 1) +
                                    24, screenHeight);
                        }





                        // If the popup would pass the bottom: with under 40 px of room, the anchor
                        // moves up by the box height plus 2 and the direction becomes BelowRight.
                        // Otherwise the popup is shrunk to fit; for example, a bottom of 1040 and
                        // an anchor at 900 give a height of 140.
                        if (screenLoc.Y + popup.pop.Height >
                            r.WorkingArea.Bottom)
                        {
                            if (r.WorkingArea.Bottom - screenLoc.Y < 40)
                            {
                                //Popup takes us off the bottom of the screen, pop above the control instead.
                                var heightOfControl = currentDrivingControl.Height + 2;
                                absLocationOnSreen.Y -= heightOfControl;
                                popupDirection = ToolStripDropDownDirection.BelowRight;
                            }
                            else
                                popup.pop.Height = r.WorkingArea.Bottom - screenLoc.Y;
                        }
                        // Near the right edge, the Right direction variant becomes the Left one.
                        if (screenLoc.X + 10 + popup.pop.Width > r.WorkingArea.Right)
                        {
                            //avoid going off the right edge.
                            if (popupDirection == ToolStripDropDownDirection.AboveRight)
                                popupDirection = ToolStripDropDownDirection.AboveLeft;
                            else if (popupDirection == ToolStripDropDownDirection.BelowRight)
                                popupDirection = ToolStripDropDownDirection.BelowLeft;
                        }
                    }
                    // A forced list is always shown; otherwise the popup appears only when a
                    // lookup source is known.
                    if (ForceLookup != null)
                    {
                        popup.pop.Show(this, absLocationOnSreen, popupDirection);
                    }
                    else
                    {
                        if (LookupSource != Source.None)
                            popup.pop.Show(this, absLocationOnSreen, popupDirection);
                    }
                }
            }

        }
    }
}
