/*
 * Adds symbol autocomplete to a C1 text box. Typing raises OnTextChanged, which passes a chain of
 * focus, setting and timing guards and then schedules ShowLookupPopup. That method finds the word
 * around the caret with GetWordPos, fills the shared MTSymbolPopup and places it next to the word.
 * Picking an entry calls back into OnClick, which swaps the word for the chosen symbol while
 * NoTextChanged is raised, so the edit does not start another lookup. While the popup is open,
 * OnKeyDown and ProcessCmdKey route Escape, Return, Up and Down to it, and LastReturnSent lets the
 * key handler and ShowLookupPopup recognise the Enter that is re-sent through SendKeys.
 */
using C1.Win.C1Input;
using PRIRONOR.Shared;
using static PRIRONOR.Shared.LookupSymbols;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.MTLookup
{
    public class MTSymbolC1TextBox : MTC1TextBox
    {
        /// <summary>
        /// When non-null, word bounds are taken as runs of letters and digits, and the popup is
        /// sized to this list and closed when the list is empty.
        /// </summary>
        private List<SymbolItem> _forceLookup;
        /// <summary>
        /// Shared by every handler in the class; replaced whenever ForceLookup is assigned.
        /// </summary>
        private MTSymbolPopup popup;
        /// <summary>
        /// Construction time; OnTextChanged ignores changes to an unfocused box once more than one
        /// second has passed since then.
        /// </summary>
        private DateTime Created;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<SymbolItem> ForceLookup
        {
            get
            {
                return _forceLookup;
            }
            set
            {
                _forceLookup = value;
                // The popup is rebuilt so that it carries the new list.
                popup = new MTSymbolPopup(this, OnClick, _forceLookup);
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
        /// While true, text changes made when the box does not contain focus are ignored; setting
        /// it false also clears NoTextChanged.
        /// </summary>
        private bool _suppressInitialTextChanged = true;
        private bool _dolookups = true;
        public int MaxPopupHeight = 400;
        /// <summary>
        /// Time of the last Enter injected by OnKeyDown; a Return within 100 ms of it is taken to
        /// be that injected key.
        /// </summary>
        private DateTime LastReturnSent = default(DateTime);
        /// <summary>
        /// Time at which OnTextChanged last scheduled a popup; ShowLookupPopup drops the request if
        /// a Return was sent after it.
        /// </summary>
        private DateTime LastLookupAsked = default(DateTime);
        /// <summary>
        /// Starts true, so the first text change that gets past the other guards is swallowed;
        /// gaining focus clears it, and OnClick raises it around its own Text assignment.
        /// </summary>
        private bool NoTextChanged = true;
        public bool NoPopup = false;
        /// <summary>
        /// A stored source other than zero overrides the one found on the parent MTContentWindow.
        /// </summary>
        private Source _lookupSourceSet = Source.None;
        public MTSymbolC1TextBox()
        {
            this.AcceptsEscape = false;
            this.AcceptsReturn = true;
            // ForceLookup is still null at this point, so the first popup is built without a
            // forced list.
            this.popup = new MTSymbolPopup(this, OnClick, ForceLookup);
            Created = DateTime.Now;
        }
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Cleared so that text typed after focusing is not swallowed.
            NoTextChanged = false;
        }

        private void OnClick(string symbol)
        {
            try
            {
                // Finds the word under the caret, trying the quoted form first and the bare word
                // if no quote was found, then replaces it with the chosen symbol. For example,
                // IBM,MSF with the caret at the end gives 4..6, and choosing MSFT yields IBM,MSFT
                // with the caret at 8.
                int p1;
                int p2;
                this.GetWordPos(this, true, out p1, out p2);
                if (p1 == -1) this.GetWordPos(this, false, out p1, out p2);
                if (!string.IsNullOrEmpty(symbol))
                {
                    string mText = this.Text;

                    // Both bounds are inclusive, hence the length p2 - p1 + 1; when no word was
                    // found, the symbol is put at the front instead.
                    if (p1 > -1 & p2 > -1)
                    {
                        mText = mText.Remove(p1, p2 - p1 + 1);
                        mText = mText.Insert(p1, symbol);
                    }
                    else
                        mText = symbol + mText;

                    // Raised so that OnTextChanged resets it and returns, rather than opening
                    // another lookup for this programmatic edit.
                    NoTextChanged = true;
                    this.Text = mText;
                    NoTextChanged = false;
                    this.Select(p1 + symbol.Length, 0);
                    popup.Close();
                }
                else
                {
                    // An empty symbol only dismisses the popup and puts the caret just after the
                    // word.
                    popup.Close();
                    this.Focus();
                    this.Select(p2 + 1, 0);
                }

            }
            catch (Exception ee)
            {
                // Failures are logged, not rethrown.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ee, null);
            }
        }
        public bool SuppressInitialTextChanged
        {
            get { return _suppressInitialTextChanged; }
            set
            {
                if (!value) NoTextChanged = false;
                _suppressInitialTextChanged = value;
            }
        }
        public bool DoLookups
        {
            get { return _dolookups; }
            set
            {
                // With lookups on, Return goes to the box so OnKeyDown can act on it; with lookups
                // off, Escape is accepted and Return is not.
                if (value)
                {
                    this.AcceptsEscape = false;
                    this.AcceptsReturn = true;
                }
                else
                {
                    this.AcceptsEscape = true;
                    this.AcceptsReturn = false;
                }
                _dolookups = value;
            }
        }


        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Leaving the control dismisses the popup.
            popup.Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While the popup is open, its navigation keys are consumed here; a Return that
            // HitReturn does not take falls through to the lookup handling below.
            if (popup.PopupShowing)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    popup.Close();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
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
            if (e.KeyCode == Keys.Return && DoLookups)
            {
                //EXTENSIVE code to catch carriage returns, due to the hack of triggering popups by sendingkeys
                e.Handled = false;
                e.SuppressKeyPress = false;
                // Only a Return more than 100 ms after the last injected one is treated as the
                // user's. It turns off AcceptsReturn, clears the initial-change suppression and
                // injects a fresh Enter with SendWait.
                if (DateTime.Now - LastReturnSent > TimeSpan.FromMilliseconds(100))
                {

                    this.AcceptsReturn = false;//in order for the enter keypress to reach the textbox and form we need to cancel editability as soon as we know the value is being setByCode
                    this.SuppressInitialTextChanged = false;// we need to initiate a text change event to trigger the symbol lookup
                    try
                    {
                        LastReturnSent = DateTime.Now;
                        SendKeys.SendWait("{ENTER}");
                    }
                    catch (Exception ee)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ee, null);
                    }

                }
                else
                {
                    //The previous return keystroke got to the End of the form, don't send it again
                    this.AcceptsReturn = true;
                }
            }


            // In every case not consumed above, the original key still reaches the base handler.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Returns inclusive bounds p1..p2 of the token ending at the character before the caret,
        /// or -1 when there is none. With WithQuote it looks for the nearest quote on each side.
        /// For example, abc "MSFT with the caret at 9 finds q1 = 4 and no closing quote, so p2
        /// becomes 9 and then 8, giving the range "MSFT.
        /// </summary>
        private void GetWordPos(C1.Win.C1Input.C1TextBox box, bool WithQuote, out int p1, out int p2)
        {
            if (this.ForceLookup == null)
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
                    // A left quote without a partner makes the token run to the end of the text;
                    // if the left quote is missing, p1 stays -1 so callers retry without quotes.
                    if (q1 > -1 && q2 == -1)
                        q2 = tWord.Length;
                    p1 = q1;
                    p2 = q2;
                    if (p2 >= tWord.Length) p2 -= 1; //go back one since we're counting chars



                }
                else
                {
                    // Without quotes, spaces and commas delimit the word, and a caret just after
                    // one of them yields no word.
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
            else
            {
                // With a forced list, letters and digits are the only word characters, so A+B12
                // with the caret at 5 gives the range 2..4.
                p1 = -1;
                p2 = -1;
                string tWord = box.Text;
                if (string.IsNullOrEmpty(tWord)) return;
                p1 = Math.Max(0, box.SelectionStart - 1);
                p2 = p1;

                if (!char.IsLetterOrDigit(tWord[p1]))
                {
                    p1 = -1; //hit a space - start over
                    p2 = -1;
                }
                else
                {
                    //look either side of the current space
                    while (p1 >= 1)
                    {
                        if (!char.IsLetterOrDigit(tWord[p1 - 1]))
                            break;
                        p1 -= 1;
                    }
                    while (p2 < tWord.Length - 1)
                    {
                        if (!char.IsLetterOrDigit(tWord[p2 + 1]))
                            break;
                        p2 += 1;
                    }
                }
            }
        }

        protected override bool ShouldHandleEscape()
        {
            return false;
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            // Escape closes an open popup here, before key events are raised, and is consumed;
            // otherwise normal processing applies.
            if (keyData == Keys.Escape)
                if (popup.PopupShowing)
                {
                    popup.Close();
                    return true;
                }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        public Source LookupSource
        {
            get
            {
                // Without an explicit value, the nearest MTContentWindow ancestor supplies the
                // source, or Source.None when there is no such ancestor.
                if (_lookupSourceSet != 0) return _lookupSourceSet;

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
                _lookupSourceSet = value;
            }
        }
        protected override void OnTextChanged(EventArgs e)
        {

            base.OnTextChanged(e);
            // These guards run in order: lookups disabled, the autocomplete setting off, or an
            // unfocused box still suppressing its initial change each end the handler here.
            if (NoPopup || DoLookups == false) return;//can't be linked and don't display symbol lookup
            if (!MTSettings.SymbolLookupAutoComplete) return;
            if (!this.ContainsFocus && SuppressInitialTextChanged) return;

            // A swallowed change clears the flag, so only one change is skipped each time it is
            // raised.
            if (this.NoTextChanged)
            {
                NoTextChanged = false;
                return;
            }
            else
            {
                //this event struggles immediately after constructor so need this check
                Control p = this.Parent;
                // Climbs to the first IUIThreading ancestor, stopping at the topmost parent; p is
                // null only when the box has no parent.
                while (!(p is IUIThreading) && p?.Parent != null)
                    p = p.Parent;


                if (p == null) return;
                // TimeSpan ticks are 100 ns, so 10,000,000 ticks is one second; an unfocused box
                // reacts only within its first second.
                if (!this.Focused && (DateTime.Now - this.Created).Ticks > 10000000) return;

                if (this.LookupSource != 0)
                {
                    // Showing the popup is put off by 100 ms, and ShowLookupPopup then re-reads the text and
                    // caret at that later point.
                    LastLookupAsked = DateTime.Now;
                    // The ancestor's SyncContext is passed when the ancestor is an IUIThreading,
                    // otherwise null.
                    PRIRONOR.Shared.MTDelayedAction.DelayedAction(
                                                     100,
                                                     ShowLookupPopup,
                                                     "Popup Show for Symbols",
                                                     (p as IUIThreading)?.SyncContext
                                                                                                          );
                }
            }

        }

        /// <summary>
        /// Runs the deferred part of a lookup, so it re-checks disposal, focus and any later Return
        /// before reading the text and caret.
        /// </summary>
        private void ShowLookupPopup()
        {
            {//Don't do any work when the editor is closing
                if (this.IsDisposed || this.Parent.IsDisposed || this.Parent is BaseWinEditor && (this.Parent as BaseWinEditor).IsClosed)
                    return;

                if (!this.ContainsFocus && SuppressInitialTextChanged) return;
                // A Return since this lookup was asked took the text as it is, so no list is shown.
                if (LastReturnSent > LastLookupAsked) return;

                int p1;
                int p2;
                // The quoted token is tried first and the bare word when no opening quote was
                // found; both bounds at -1 means there is nothing to look up.
                GetWordPos(this, true, out p1, out p2);
                if (p1 == -1)
                    GetWordPos(this, false, out p1, out p2);
                if (p1 == -1 && p2 == -1)
                {
                    popup.Close();
                    return;
                }
                // The quotes are part of the range and are stripped before the lookup, so "MSFT"
                // searches for MSFT; a lone quote leaves an empty word and closes the popup.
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
                // The list is filled before the source check, so a None source still calls
                // PopulateLookupList before the popup is closed.
                popup.PopulateLookupList(sWord, this.LookupSource);
                if (LookupSource == Source.None)
                {
                    popup.Close();
                    return;
                }

                if (ForceLookup != null)
                {
                    // With a forced list, an empty result closes the popup instead of showing an
                    // empty one.
                    if (popup.AutoList.ListCount <= 0)
                    {
                        popup.Close();
                        return;
                    }
                }



                // The anchor is the first character of the word, moved down by the height measured
                // for "W" in the box's font.
                Point loc = this.GetPositionFromCharIndex(p1);
                loc.Y += System.Convert.ToInt32("W".Measure(this.Font).Height);

                if (AcceptsReturn) // we aren't displaying popups when the textbox can't receive events like enter
                {
                    Point screenLoc = this.PointToScreen(loc);
                    var pop = ToolStripDropDownDirection.AboveRight;
                    var r = Screen.FromControl(this);
                    // Placement is adjusted only when the anchor lies inside the working area of
                    // the box's screen. Near the bottom, the anchor goes up by one line plus 2 px
                    // and the direction becomes BelowRight; near the right edge, the Right variant
                    // becomes the Left one.
                    if (r.WorkingArea.Contains(screenLoc))
                    {
                        if (screenLoc.Y + 16 + popup.pop.Height > r.WorkingArea.Bottom)
                        {
                            //Popup takes us off the bottom of the screen, pop above the control instead.
                            var heightOfControl = System.Convert.ToInt32("A".Measure(this.Font).Height) + 2;
                            loc.Y -= heightOfControl;
                            pop = ToolStripDropDownDirection.BelowRight;
                        }
                        if (screenLoc.X + 10 + popup.pop.Width > r.WorkingArea.Right)
                        {
                            //avoid going off the right edge.
                            if (pop == ToolStripDropDownDirection.AboveRight)
                                pop = ToolStripDropDownDirection.AboveLeft;
                            else if (pop == ToolStripDropDownDirection.BelowRight)
                                pop = ToolStripDropDownDirection.BelowLeft;
                        }
                    }
                    // A forced list sizes the popup to one row per item plus one more row, plus 7
                    // px, capped by MaxPopupHeight and the screen space. For example, 5 items of
                    // 16 px give 16 * 6 + 7 = 103.
                    if (ForceLookup != null)
                    {
                        Point ccScreenLocation = this.PointToScreen(loc);
                        int screenHeight = Screen.FromPoint(ccScreenLocation).Bounds.Bottom - loc.Y;
                        if (screenHeight > MaxPopupHeight) screenHeight = MaxPopupHeight;
                        popup.pop.Height = Math.Min(popup.AutoList.ItemHeight * (popup.AutoList.ListCount + 1) + 7, screenHeight);
                        popup.pop.Show(this, loc, pop);
                    }
                    else
                        popup.pop.Show(this, loc, pop);
                    popup.pop.Visible = true;

                }

            }

        }


    }


}
