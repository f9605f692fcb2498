using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RegWin;

namespace PRIRONOR.MTLookup
{
    //
    //  MTSymbolPopup: this is a class so that any text input control can use it.
    //
    //    It should be created once per edit control, dynamically, just once when
    //      the editor/form is created or opens.
    //
    //    Create the C1 List control and add as components, then hook the one event
    //      it has (TopIndexChange) -- everything else is from the parent form
    //    Hook the form events to close it and populate it
    //
    //    Popup it when the form tells it to (eg, some edit change event occurs).
    //
    public class MTSymbolPopup
    {
        public delegate void OnClickCall(string symbol);

        private object BelongsTo;                        // currently either ribbon editbox or winforms textbox
        public C1.Win.C1List.C1List AutoList;
        private OnClickCall OnClick;
        public Form ParentForm;
        private Popup _pop;
        private C1Label NoResults;
        private DateTime Shown;
        private Point MouseWhenPopped;                  // so when pop is revealed we can differentiate between the mouse moving + mouse being over new item
        private List<LookupSymbols.SymbolItem> ForceLookup = null;    // can specify a vararray to use for lookup -- in which case symbol is where we put the user variable name etc

        public MTSymbolPopup(object calledfrom, OnClickCall _OnClick, List<LookupSymbols.SymbolItem> _ForceLookup = null)
        {
            BelongsTo = calledfrom;
            OnClick = _OnClick;
            ForceLookup = _ForceLookup;
        }

        /// <summary>
        /// Find the form to relate to.  Because we are generic-ish (can be winforms textbox or ribbon textbox)
        /// have to use different approaches to finding the form.
        /// </summary>
        /// <returns></returns>
        private Form FindForm()
        {
            // A ribbon text box is not a Control, so the form is reached through its ribbon's
            // parent, which must be a Form or this cast throws.
            if (BelongsTo is RibbonTextBox) return (Form)((RibbonTextBox)BelongsTo).Ribbon.Parent;
            else return ((Control)BelongsTo).FindForm();
        }

        public DateTime PopActivated
        {
            get
            {
                // Before the popup is first created, this returns DateTime.MinValue.
                if (_pop == null) return default;
                else return _pop.Activated;
            }
        }

        /// <summary>
        /// The popup. However, we create it on demand so we can be specific to the underlying form, which makes it work properly with
        /// multiple forms.
        /// </summary>
        public Popup pop
        {
            get
            {
                if (_pop == null)
                {
                    ParentForm = FindForm();

                    AutoList = new C1.Win.C1List.C1List();

                    ((System.ComponentModel.ISupportInitialize)(AutoList)).BeginInit();
                    AutoList.AddItemSeparator = '|';
                    AutoList.AllowColMove = false;
                    AutoList.AllowRowSizing = C1.Win.C1List.RowSizingEnum.None;
                    AutoList.Caption = "";
                    AutoList.ColumnWidth = 80;
                    AutoList.DataMode = C1.Win.C1List.DataModeEnum.AddItem;
                    AutoList.DeadAreaBackColor = System.Drawing.Color.White;
                    AutoList.ExtendRightColumn = true;
                    AutoList.FlatStyle = C1.Win.C1List.FlatModeEnum.Flat;
                    AutoList.ItemHeight = 15;
                    AutoList.Location = new System.Drawing.Point(26, 146);
                    AutoList.MatchEntryTimeout = ((long)(2000));
                    AutoList.Name = "AutoList";
                    AutoList.PreviewInfo.Location = new System.Drawing.Point(0, 0);
                    AutoList.PreviewInfo.Size = new System.Drawing.Size(0, 0);
                    AutoList.PreviewInfo.ZoomFactor = 75D;
                    AutoList.RowSubDividerColor = System.Drawing.Color.DarkGray;
                    AutoList.Size = new System.Drawing.Size(266, 220);
                    AutoList.TabIndex = 4;
                    AutoList.MouseMove += AutoList_MouseMove;
                    AutoList.Click += AutoList_Click;
                    AutoList.TopIndexChange += AutoList_TopIndexChange;
                    AutoList.MouseEnter += AutoList_MouseEnter;
                    AutoList.MouseLeave += AutoList_MouseLeave;
                    AutoList.PropBag = global::PRIRONOR.Properties.Resources.AutoListPropertyBag;
                    AutoList.Splits[0].DisplayColumns[0].OwnerDraw = true;
                    AutoList.Splits[0].DisplayColumns[2].OwnerDraw = true;
                    AutoList.OwnerDrawCell += AutoList_OwnerDrawCell;
                    AutoList.SizeChanged += AutoList_SizeChanged;
                    AutoList.Width = 600;

                    NoResults = new C1Label();
                    NoResults.TextDetached = true;
                    NoResults.TextAlign = ContentAlignment.MiddleCenter;

                    AutoList.Controls.Add(NoResults);
                    NoResults.Visible = false;

                    //
                    // create the popup as a Popup
                    //
                    _pop = new Popup(AutoList);

                    _pop.FocusOnOpen = false;
                    // AutoClose is off, and Form_Deactivate, Form_Move and Close decide when the
                    // popup closes.
                    _pop.AutoClose = false;             // we handle our own close for focus
                    Form hookup = ParentForm;

                    //
                    // When popup on a Ribbon editor, we have to find the mainform so if the main form deactivates we can close the popup.
                    //
                    if (BelongsTo is MTSymbolTextBox || BelongsTo is MTSymbolC1TextBox)
                    {
                        // For these text boxes the events are hooked on the top-level form, so
                        // deactivating or moving the outer window closes the popup.
                        while (hookup?.ParentForm != null)
                        {
                            hookup = hookup.ParentForm;
                        }
                    }

                    //
                    // NOTE -- this is a trick from C1 because Popup (their control) does NOT put its property values in the designer code (because it implements
                    //         ISupportInitialize), so it can take weeks to find the silent problems that show up later when you go to load its bagofproperties.
                    //         What this does is set the AutoList into the parent (can be any container really) temporarily during init (and our properties are set
                    //         at that time) then we remove it.
                    //
                    if (hookup != null)
                    {
                        // The list is briefly parented so EndInit applies the property bag inside
                        // a container, then it is removed so the Popup can host it.
                        hookup.Controls.Add(AutoList);
                        ((System.ComponentModel.ISupportInitialize)(AutoList)).EndInit();

                        hookup.Controls.Remove(AutoList);
                        //
                        // Hook events to close/populate popup
                        //
                        hookup.Deactivate += Form_Deactivate;
                        hookup.FormClosing += Form_FormClosing;
                        hookup.Move += Form_Move;
                        //
                        //2024-02-03 I put this in the settings in resx file (properties), but after software updates it resets. So put it here.
                        //
                        AutoList.Splits[0].DisplayColumns[0].OwnerDraw = true;
                        if (ForceLookup != null)
                        {
                            AutoList.Splits[0].DisplayColumns[1].Visible = false;
                            AutoList.Splits[0].DisplayColumns[0].DataColumn.Caption = "Var Name";
                            AutoList.Splits[0].DisplayColumns[2].DataColumn.Caption = "Description";
                        }
                        else
                        {
                            AutoList.Splits[0].DisplayColumns[0].DataColumn.Caption = "Symbol";
                            AutoList.Splits[0].DisplayColumns[1].DataColumn.Caption = "Exchange";
                            AutoList.Splits[0].DisplayColumns[2].DataColumn.Caption = "Name";
                        }
                        AutoList.Splits[0].DisplayColumns[2].OwnerDraw = true;
                    }
                    else
                    {
                        ((System.ComponentModel.ISupportInitialize)(AutoList)).EndInit();
                    }

                    //
                    // Apply our theme to the list.
                    //
                    if (MTRibbonForm.IsATheme)
                    {
                        using (var mtTheme = new C1.Win.C1Themes.C1ThemeController())
                        {
                            mtTheme.Theme = "(none)";
                            mtTheme.SetTheme(AutoList, MTThemes.GetTheme(MTRibbonForm.AppVisualStyle).Name);
                        }
                    }
                }

                return _pop;
            }
        }

        private void AutoList_SizeChanged(object sender, EventArgs e)
        {
        }

        //
        // Custom paints the symbol,exchange,name column (draws highlight behind matched portion)
        //
        private void AutoList_OwnerDrawCell(object sender, C1.Win.C1List.OwnerDrawCellEventArgs e)
        {
            Rectangle rc;
            rc = e.CellRect;
            string s = e.Text;

            Color fade;
            // On a dark background, where R+G+B is under 120 (average under 40), a fixed grey is
            // used for the highlight; otherwise the back color is faded 10% toward the fore color.
            if (e.Style.BackColor.R + e.Style.BackColor.G + e.Style.BackColor.B < (3 * 40)) fade = Color.FromArgb(90, 90, 90);
            else fade = e.Style.BackColor.Fade(e.Style.ForeColor, 0.1);

            using (SolidBrush backBrush = new SolidBrush(e.Style.BackColor))
            {
                using (SolidBrush foreBrush = new SolidBrush(e.Style.ForeColor))
                {
                    using (SolidBrush backBrush2 = new SolidBrush(fade))
                    {
                        e.Graphics.FillRectangle(backBrush, rc);

                        if (ForceLookup == null)
                        {
                            //
                            // Need to find ALL instances of the match within the string we are drawing, so we can highlight them all. User could
                            // type AIG into box, and have matches SPAIG,AIG, then want AIG,SPAIG.
                            //
                            var highlights = s.ToLower().AllIndexesOf(Match.ToLower());
                            if (highlights != null && highlights.Count > 0)
                            {
                                foreach (long val in highlights)
                                {
                                    int w = Convert.ToInt32(s.Substring((int)val, Match.Length).Measure(AutoList.Font).Width);
                                    // The highlight is placed after the width of the text before
                                    // the match, so its left edge sits under the matched
                                    // characters. Index 0 needs no offset.
                                    int w_spc = val == 0 ? 0 : Convert.ToInt32(s.Substring(0, (int)val).Measure2(AutoList.Font).Width);

                                    e.Graphics.FillRectangle(backBrush2, new Rectangle(rc.Left + w_spc, rc.Top + 1, w, rc.Height - 2));
                                }
                            }
                        }
                        e.Graphics.DrawString(s, AutoList.Font, foreBrush, rc.X, rc.Y);
                    }
                }
            }
            e.Handled = true;
        }

        //
        // When popup appears, we cache the mouse position.   When the mouse actually moves (because the mouse was near the popup so the popup
        //   popped around the mouse) we have to know if that is an actual movement, or a popup event.
        //
        private void AutoList_MouseMove(object sender, MouseEventArgs e)
        {
            // A move of 3 pixels or less from where the cursor was when the list was filled is
            // taken as the popup appearing under a still mouse, not as the user pointing, so the
            // keyboard selection is kept. On the first real move the cached point is set far
            // off-screen, so every later move is handled.
            if (Math.Abs(Cursor.Position.X - MouseWhenPopped.X) > 3 || Math.Abs(Cursor.Position.Y - MouseWhenPopped.Y) > 3)
            {
                int i;
                MouseWhenPopped = new Point(-10000, -10000);
                if (prevrow != -1) AutoList.SetSelected(prevrow, false);
                // Selection is tracked by hand through prevrow, so the previous row is cleared
                // first and at most one row stays selected. IndexFromPoint returns below zero when
                // over no row, and prevrow then becomes -1.
                AutoList.SelectionMode = C1.Win.C1List.SelectionModeEnum.Multiple;
                i = AutoList.IndexFromPoint(e.Location);
                if (i >= 0) AutoList.SetSelected(i, true);
                prevrow = i;
            }
        }

        //
        // If mouse is over the popup and user hits scroll wheel,as it scrolls, there will be selections left behind -- so pick up on this event
        // and correct it. When change selections we record which one is selected.
        //
        public int prevrow = -1;
        private string Match = "";
        private void AutoList_TopIndexChange(object sender, C1.Win.C1List.SplitEventArgs e)
        {
            if (prevrow != -1)
            {
                AutoList.SetSelected(prevrow, false);
                // After a scroll, the selected row is pulled inside the visible range, e.g.
                // TopIndex 10 with 8 visible rows keeps it within 10..17. Focus then goes back to
                // the form so typing continues in the text box.
                if (prevrow < AutoList.TopIndex) { prevrow = AutoList.TopIndex; }
                else if (prevrow > (AutoList.TopIndex + (AutoList.VisibleRows - 1))) { prevrow = AutoList.TopIndex + (AutoList.VisibleRows - 1); }

                AutoList.SetSelected(prevrow, true);
            }
            ParentForm.Focus();
        }

        //
        //  When mouse leaves the popup, check to see if the parent form is a baseeditor, and if so we need to restore the drag features
        //  of the form.
        //
        private void AutoList_MouseLeave(object sender, EventArgs e)
        {
            // The editor's drag features are restored only when the cursor is really outside the
            // list's bounds, since the popup moving can raise a leave event while the mouse is
            // still over it.
            if (BelongsTo is Control && ((Control)BelongsTo).Parent is BaseWinEditor)
            {
                Rectangle oldPopup = AutoList.Bounds;
                Point pt = AutoList.PointToClient(Cursor.Position);
                if (oldPopup.Contains(pt))
                {
                    return;     // do nothing UNLESS ON EXIT/ENTER, the popup moves to cover/uncover the area the mouse is now over.
                }

                (((Control)BelongsTo).Parent as BaseWinEditor).OnListDropDownClosed();
            }
        }

        private void AutoList_MouseEnter(object sender, EventArgs e)
        {
            if (BelongsTo is Control && ((Control)BelongsTo).Parent is BaseWinEditor)
                (((Control)BelongsTo).Parent as BaseWinEditor).OnListDropDown();
        }

        /// <summary>
        /// When user hits return (from key hook or anything else)
        /// - returns false if the return represents just an "enter" ie window not showing, otherwise true means the hit return can be consumed.
        /// </summary>
        public bool HitReturn()
        {
            // prevrow is -1 until a row is selected by mouse or keys, so Enter passes through to
            // the text box.
            if (prevrow == -1) return false;
            AutoList_Click(null, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Move selected item up/down (from key hook)
        /// </summary>
        public void MoveUp()
        {
            try
            {
                if (prevrow != -1) AutoList.SetSelected(prevrow, false);
                // At the first row this stays at 0. With no selection (-1) it also goes to 0.
                prevrow = Math.Max(0, prevrow - 1);
                if (prevrow < AutoList.TopIndex) AutoList.TopIndex = prevrow;
                AutoList.SetSelected(prevrow, true);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        public void MoveDown()
        {
            try
            {
                if (prevrow != -1) AutoList.SetSelected(prevrow, false);
                // With no selection (-1) this goes to row 0. At the last row it stays there. On an
                // empty list it gives -1, and SetSelected(-1) throws; the exception is caught and
                // logged below.
                prevrow = Math.Min(AutoList.ListCount - 1, prevrow + 1);
                // Scrolls once the row passes the second-to-last visible row, so the selection
                // stays one row above the bottom edge.
                if (prevrow > (AutoList.TopIndex + (AutoList.VisibleRows - 1) - 1)) AutoList.TopIndex = (prevrow - ((AutoList.VisibleRows - 1)) + 1);
                AutoList.SetSelected(prevrow, true);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        //
        // When user clicks on popup, goes into the ribbon textbox to fill in the selected symbol
        //
        private void AutoList_Click(object sender, EventArgs e)
        {
            try
            {
                // The first selected row's column 0 (symbol or variable name) is passed to
                // OnClick. If no row is selected, OnClick gets null, and the callback must accept
                // that.
                for (int i = 0; i < AutoList.ListCount; i++)
                {
                    if (AutoList.GetSelected(i))
                    {
                        string s = AutoList.GetItemText(i, 0);
                        OnClick(s);
                        return;
                    }
                }
                OnClick(null);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        public void Close()
        {
            // Items are cleared before closing, so the next open never shows stale rows, and no
            // row is selected (a move still reaching the closed list must not unselect a gone row).
            AutoList?.ClearItems();
            prevrow = -1;
            _pop?.Close();
        }

        public bool PopupShowing
        {
            get { return _pop != null && _pop.Visible; }
        }

        //
        // When parent form goes away, clean up
        //
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unhooks from FindForm(), which for nested text boxes may not be the root form hooked
            // at creation, so those handlers can stay attached. The handlers for MouseEnter,
            // MouseLeave and OwnerDrawCell are not removed before Dispose.
            Form form = FindForm();
            if (form != null)
            {
                form.Deactivate -= Form_Deactivate;
                form.FormClosing -= Form_FormClosing;
                form.Move -= Form_Move;
            }

            if (AutoList != null)
            {
                AutoList.MouseMove -= AutoList_MouseMove;
                AutoList.Click -= AutoList_Click;
                AutoList.TopIndexChange -= AutoList_TopIndexChange;
                AutoList.Dispose();
            }
            if (_pop != null)
            {
                _pop.Dispose();
                // Both are set to null, so a later read of pop builds a new list and popup.
                _pop = null;
            }

            AutoList = null;
        }

        /// <summary>
        /// Hooked to event handler for form deactivate -- close the popup when the parent form is deactivated.
        /// </summary>
        private void Form_Deactivate(object sender, EventArgs e)
        {
            // Reading pop creates the popup if it does not exist yet. The close is delayed 10 ms
            // and posted to the root form's sync context, so focus can settle first. The popup
            // stays open if focus moved into it, into the root form, or, for ribbon boxes, if no
            // form or the same form is now active.
            if (pop?.Visible ?? false)
            {
                //
                // Find the root form (not the parentform passed in, but the root)
                //
                Form temp = ParentForm;
                // Walks up to the first form that implements IUIThreading, or to the top form.
                // That form supplies the sync context and the ContainsFocus check.
                while (!(temp is IUIThreading) && temp.ParentForm != null)
                {
                    temp = temp.ParentForm;
                }

                MTDelayedAction.DelayedAction(10, () =>
                {
                    if (BelongsTo is RibbonTextBox)
                    {
                        Form active = Form.ActiveForm;
                        if (active == null || active == ParentForm) return;
                    }
                    else
                    {
                        bool hasFocus = WinAPI.AppIsFocused && (temp.ContainsFocus || AutoList.ContainsFocus);
                        if (hasFocus) return;
                    }

                    if (!pop.Focused) pop.Close();

                }, "Popup for Symbols - deactivate", (temp as IUIThreading)?.SyncContext);
            }
        }

        private void Form_Move(object sender, EventArgs e)
        {
            // Moves within 0.5 s of filling the list are ignored, so layout moves caused by the
            // popup itself do not close it.
            if (((DateTime.Now - Shown) > TimeSpan.FromSeconds(0.5))) pop?.Close();
        }

        public int PopulateLookupList(string sWord, LookupSymbols.Source Which)
        {
            // Match is stored lower-cased for AutoList_OwnerDrawCell, which highlights every place
            // it occurs in each drawn cell.
            Match = sWord.ToLower();
            pop.AutoClose = false;
            // The local copy shadows the field. Reading pop first creates AutoList on first use,
            // so the field is not null here.
            C1.Win.C1List.C1List AutoList = this.AutoList;
            AutoList.ClearItems();
            sWord = sWord.ToLower();
            bool forcelookup = (ForceLookup != null);
            // Symbols are compared as stored, so the typed text is upper-cased for market symbols,
            // while user variable names are compared lower-cased on both sides. Name matching
            // always uses the lower-cased sWord.
            string s = forcelookup ? sWord.ToLower() : sWord.ToUpper();
            // Text starting with a digit returns 0 with the list already cleared. The popup is
            // left to the caller.
            if (!string.IsNullOrEmpty(s) && char.IsDigit(s[0])) return 0;
            //
            // Build out the other columns with the properties of the symbols
            // If to be rendered in a color theme, custom draw them
            //
            lock (LookupSymbols.LookupList)
            {
                List<LookupSymbols.SymbolItem> lookupList = ForceLookup != null ? ForceLookup : LookupSymbols.LookupList[(int)Which];
                int[] scores = new int[lookupList.Count];
                int[] indices = new int[lookupList.Count];
                for (int i = 0; i < lookupList.Count; i++)
                {
                    indices[i] = i;
                    string lvs = forcelookup ? lookupList[i].Symbol.ToLower() : lookupList[i].Symbol;
                    // Scoring: an exact symbol match gets 1000. A symbol containing the text gets
                    // 100, plus 100 more if it starts with it, plus 10 minus its length so shorter
                    // symbols rank higher. For "AIG", symbol "AIG" scores 1000, "AIGX" scores 206
                    // and "SPAIG" scores 105. A match in the name adds 1, and 1 more at the start
                    // of a word.
                    if (lvs == s) { scores[i] += 1000; }
                    else if (lvs.Contains(s))
                    {
                        scores[i] += 10 - lvs.Length;
                        scores[i] += 100;
                        if (lvs.StartsWith(s)) scores[i] += 100;
                    }
                    if (!forcelookup)
                    {
                        string name = lookupList[i].Name.ToLower();
                        int n = name.IndexOf(sWord);
                        if (n >= 0)
                        {
                            scores[i]++;
                            if (n == 0 || name[n - 1] == ' ') scores[i]++;
                        }
                    }
                }
                // Array.Sort(keys, items) sorts scores ascending and applies the same swaps to
                // indices, so indices[k] is the list row for scores[k]; the add loop below
                // therefore walks from the end to add best matches first.
                Array.Sort(scores, indices);
                AutoList.BeginUpdate();
                // Only positive scores are added. Because scores are sorted ascending, the first
                // score of zero or less ends the loop, so everything before it is also zero or
                // less. A long symbol that contains the text without starting with it still scores
                // above zero, e.g. 10 - 12 + 100 = 98.
                for (int si = scores.Length - 1; si >= 0; --si)
                {
                    if (scores[si] > 0)
                    {
                        AutoList.AddItem(lookupList[indices[si]].Symbol + "|" + lookupList[indices[si]].Exchange + "|" + lookupList[indices[si]].Name);
                    }
                    else { break; }
                }
                // This return exits early without EndUpdate, so the update begun above is left
                // open, and prevrow, Shown and MouseWhenPopped keep their old values.
                if (AutoList.Splits == null || AutoList.Splits[0].DisplayColumns == null || AutoList.Splits[0].DisplayColumns.Count == 0) return 0;
                //
                // If you are using a different font in the AutoList, you have to correct the width of the symbol data columns
                //  which are "Measured" when added using the font of the textbox -- otherwise description doesnt show since its offscreen
                // so we resize these column widths now.
                //
                if (!forcelookup)
                {
                    switch (Which)
                    {
                        case LookupSymbols.Source.None:
                            break;
                        case LookupSymbols.Source.Torreren:
                            break;
                        case LookupSymbols.Source.DXFeed:
                            AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("WWWW.WWWW".Measure(AutoList.Font).Width);
                            break;
                        case LookupSymbols.Source.QuoteMedia:
                            break;
                        case LookupSymbols.Source.Binance:  // "GEN1234/USDT"
                        case LookupSymbols.Source.BinanceUS:  // "GEN1234/USDT"
                            AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("@WWWW.WWWW_123212".Measure(AutoList.Font).Width);
                            break;
                        case LookupSymbols.Source.Coinbase:
                            AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("WWWW.WWW".Measure(AutoList.Font).Width);
                            break;
                        case LookupSymbols.Source.IQFeed:
                            break;
                        case LookupSymbols.Source.AngelOne:
                            AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("WWWWWWWWWWWWWW:NSE".Measure(AutoList.Font).Width);
                            break;
                        default:
                            AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("WWWWWWWWWW".Measure(AutoList.Font).Width);
                            break;
                    }
                    AutoList.Splits[0].DisplayColumns[1].Width = Convert.ToInt32("NASDAQWW".Measure(AutoList.Font).Width);
                    //2023-16-23    we had an extend right column, but it disappears; so make sure here we are the width of the scroll bar.
                    AutoList.VScrollBar.Width = 12;

                    AutoList.Splits[0].DisplayColumns[0].OwnerDraw = true;
                    AutoList.Splits[0].DisplayColumns[2].OwnerDraw = true;

                    //
                    //      Mapped to what feed dest is configured in System Connect so column title reflects it. Have to ask since if user goes into Settings/Connect
                    //        they can change it.
                    //
                    string Source = "";
                    switch (Which)
                    {
                        case LookupSymbols.Source.None:
                            break;
                        case LookupSymbols.Source.Torreren:
                            try
                            {
                                var streamer = Program.CurrentApp.StreamSys.GetStreamer("ALARICQ", (SiteSettingsUser)null, (string)null, false, "SymbolLookup", false);
                                if (streamer != null) Source = streamer.Name;
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        case LookupSymbols.Source.AngelOne:
                            Source = "AngelBroking";
                            break;
                        case LookupSymbols.Source.DXFeed:
                            Source = "DXFeed";
                            break;
                        case LookupSymbols.Source.QuoteMedia:
                            Source = "QuoteMedia";
                            break;
                        case LookupSymbols.Source.IQFeed:
                            Source = "IQFEED";
                            break;
                        case LookupSymbols.Source.Binance:
                            Source = "Binance";
                            break;
                        case LookupSymbols.Source.BinanceUS:
                            Source = "Binance US";
                            break;
                        case LookupSymbols.Source.Coinbase:
                            Source = "Coinbase";
                            break;
                    }
                    AutoList.Splits[0].DisplayColumns[2].DataColumn.Caption = "Name (symbol list from " + Source + ")";
                }
                else
                {
                    AutoList.Splits[0].DisplayColumns[1].Visible = false;
                    AutoList.Splits[0].DisplayColumns[0].Width = Convert.ToInt32("A really big variable name".Measure(AutoList.Font).Width);
                    AutoList.Splits[0].DisplayColumns[1].Width = 0;
                    //2023-16-23    we had an extend right column, but it disappears; so make sure here we are the width of the scroll bar.
                    AutoList.VScrollBar.Width = 12;

                    AutoList.Splits[0].DisplayColumns[0].OwnerDraw = true;
                    AutoList.Splits[0].DisplayColumns[2].OwnerDraw = true;
                }
                AutoList.EndUpdate();
                if (AutoList.ListCount > 0) NoResults.Visible = false;
                else
                {
                    NoResults.Text = "No results for \"" + sWord + "\"";
                    NoResults.AutoSize = true;
                    NoResults.Location = new Point(AutoList.Width / 2 - NoResults.Width / 2, AutoList.Height / 2 - NoResults.Height / 2);
                    NoResults.Visible = true;
                }
                // Reset state for this new list. No row is selected, so HitReturn returns false
                // until the user moves or hovers. Shown starts the 0.5 second grace period used in
                // Form_Move, and the cursor position is cached for AutoList_MouseMove.
                prevrow = -1;
                Shown = DateTime.Now;
                MouseWhenPopped = Cursor.Position;
                if (AutoList.ListCount > 0) AutoList.TopIndex = 0;
                return AutoList.ListCount;
            }
        }
    }
}
