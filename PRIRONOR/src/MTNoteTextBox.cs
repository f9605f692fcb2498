/*
 * Provides a text box for writing alert notes whose right-click menu offers bracketed placeholder
 * tags and editing commands, shown just below the text caret. Choosing a tag passes its bracketed
 * prefix to InsertTagIntoNote, which replaces the selection and moves the insertion point out of
 * any bracketed tag or word. Editing commands are routed by each item's Tag string instead of its
 * text. The menu is built on the first read of NoteMenu, and every item is drawn by the handlers
 * here, using theme colours when MTRibbonForm.IsATheme is set and system menu colours when it is
 * not.
 */
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class MTNoteTextBox : TextBox
    {
        public Font font;

        /// <summary>
        /// Created once and then reused; it is filled only on the first read of NoteMenu.
        /// </summary>
        private ContextMenu _noteMenu = null;
        public ContextMenu NoteMenu
        {
            get
            {
                // _noteMenu is assigned before PopulateNoteMenu runs, so the NoteMenu read in its
                // argument returns this same instance rather than entering the build again.
                if (_noteMenu == null)
                {
                    _noteMenu = new ContextMenu();
                    PopulateNoteMenu(NoteMenu);
                }

                return _noteMenu;
            }
        }

        protected override void InitLayout()
        {
            base.InitLayout();

            // The themed strip is attached only so that its Opening event can be caught,
            // cancelled, and the legacy NoteMenu shown in its place.
            MTThemedContextMenu customMenu = new MTThemedContextMenu();
            ((ToolStripDropDown)customMenu).Opening += (sender, e) =>
            {
                customMenu.SkinIt();
                // Cancelling stops the strip itself from appearing, so NoteMenu is the only menu
                // on screen.
                e.Cancel = true;
                POINT caret;
                // GetCaretPos gives the caret in this control's client coordinates, which Show
                // takes relative to this control; the 12-pixel offset puts the menu below the
                // caret's line instead of over it.
                WinAPI.GetCaretPos(out caret);
                NoteMenu.Show(this, new Point(caret.X, caret.Y + 12));
            };
            this.ContextMenuStrip = customMenu;
        }

        /// <summary>
        /// Adds 42 items in a fixed order that makes three columns of 14, each with eleven tag
        /// items, a separator and two editing items. Tag items carry their placeholder as the
        /// bracketed start of their text and share NoteMenu_Click. Editing items have translated
        /// text, so each one carries a fixed Tag string for NoteMenuClipboard_Click.
        /// </summary>
        private void PopulateNoteMenu(ContextMenu menu)
        {
            try
            {
                menu.MenuItems.Add(
                    new MenuItem("[DESC] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_DESC", "Triggered Alert Description", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[ALERTTYPE] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_ALERTTYPE", "Alert Type", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[SYMBOL] - "      + MTTranslate.Main.GetMiscString("SYMBOL", "Symbol", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[DATE] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_DATE", "Trigger Date", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[TIME] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_TIME", "Trigger Time", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[PRICE] - "       + MTTranslate.Main.GetMiscString("ALERTDESC_PRICE", "Trigger Price", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[LAST] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_LAST", "Last Price", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[BID] - "         + MTTranslate.Main.GetMiscString("BID", "Bid", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[ASK] - "         + MTTranslate.Main.GetMiscString("ASK", "Ask", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[CHANGE] - "      + MTTranslate.Main.GetMiscString("CHANGE", "Change", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[CHANGE%] - "     + MTTranslate.Main.GetMiscString("ALERTDESC_CHANGEPT", "Change Percent", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("-"));
                // The Tag, not the translated caption, is what NoteMenuClipboard_Click switches
                // on.
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("CUT", "Cut", true), this.NoteMenuClipboard_Click, Shortcut.CtrlX) { Tag = "CUT" });
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("COPY", "Copy", true), this.NoteMenuClipboard_Click, Shortcut.CtrlC) { Tag = "COPY" });
                menu.MenuItems.Add(
                    new MenuItem("[HIGH] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_HIGH", "Daily High", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[LOW] - "         + MTTranslate.Main.GetMiscString("ALERTDESC_LOW", "Daily Low", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[HIGH52] - "      + MTTranslate.Main.GetMiscString("ALERTDESC_HIGH52", "52 Week High", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[LOW52] - "       + MTTranslate.Main.GetMiscString("ALERTDESC_LOW52", "52 Week Low", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[DAYRANGE] - "    + MTTranslate.Main.GetMiscString("ALERTDESC_DAYRANGE", "Day High/Low Range", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[DAYRANGE%] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_DAYRANGEPT", "% of Last in Day Range", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[BIDSIZE] - "     + MTTranslate.Main.GetMiscString("ALERTDESC_BIDSIZE", "Bid Size", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[ASKSIZE] - "     + MTTranslate.Main.GetMiscString("ALERTDESC_ASKSIZE", "Ask Size", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[VOLUME] - "      + MTTranslate.Main.GetMiscString("ALERTDESC_VOLUME", "Volume", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[LASTVOLUME] - "  + MTTranslate.Main.GetMiscString("ALERTDESC_LASTVOLUME", "Last Volume", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[AVGVOLUME] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_AVGVOLUME", "Average Daily Volume", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("-"));
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("PASTE", "Paste", true), this.NoteMenuClipboard_Click, Shortcut.CtrlV) { Tag = "PASTE" });
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("DELETE", "Delete", true), this.NoteMenuClipboard_Click) { Tag = "DELETE" });
                menu.MenuItems.Add(
                    new MenuItem("[OPEN] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_OPEN", "Opening Price", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[NUMTRADES] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_NUMTRADES", "Number of Trades", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[AVGTRADE] - "    + MTTranslate.Main.GetMiscString("ALERTDESC_AVGTRADE", "AverageTrade", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[NAME] - "        + MTTranslate.Main.GetMiscString("ALERTDESC_COMPANYNAME", "Company Name", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[PREVVOL] - "     + MTTranslate.Main.GetMiscString("ALERTDESC_PREVVOL", "Previous Day's Volume", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[PE] - "          + MTTranslate.Main.GetMiscString("ALERTDESC_PE", "Price/Earnings Ratio", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[MARKETCAP] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_MARKETCAP", "Market Cap", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[EARNINGS] - "    + MTTranslate.Main.GetMiscString("ALERTDESC_EARNINGS", "Earnings", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[DIVIDEND] - "    + MTTranslate.Main.GetMiscString("ALERTDESC_DIVIDEND", "Dividend", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[YIELD] - "       + MTTranslate.Main.GetMiscString("ALERTDESC_YIELD", "Yield", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("[NEWSTITLE] - "   + MTTranslate.Main.GetMiscString("ALERTDESC_NEWSTITLE", "Title of the News Article", true),
                                 new System.EventHandler(this.NoteMenu_Click)));
                menu.MenuItems.Add(
                    new MenuItem("-"));
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("UNDO", "Undo", true), this.NoteMenuClipboard_Click, Shortcut.CtrlZ) { Tag = "UNDO" });
                menu.MenuItems.Add(
                    new MenuItem(MTTranslate.Main.GetMiscString("SELECTALL", "Select All", true), this.NoteMenuClipboard_Click, Shortcut.CtrlA) { Tag = "SELECTALL" });

                // BarBreak starts a new column at index 14 ([HIGH]) and at index 28 ([OPEN]);
                // adding or removing any earlier item shifts which entry begins each column.
                menu.MenuItems[14].BarBreak = true;
                menu.MenuItems[28].BarBreak = true;

                // Every item is owner-drawn, separators included, so the measure and draw handlers
                // below decide each item's size and colours.
                foreach (var I in menu.MenuItems)
                {
                    ((MenuItem)I).OwnerDraw = true;
                    ((MenuItem)I).DrawItem += MTNoteTextBox_DrawItem;
                    ((MenuItem)I).MeasureItem += MTNoteTextBox_MeasureItem;
                }
            }
            catch (Exception ex)
            {
                // If the build fails, the error is logged at low severity and the menu keeps
                // whatever items were added before the failure.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Separators get a fixed 3 by 4 size, which becomes a height of 6 after the 2-pixel
        /// padding. Text items are measured in the control's font and truncated, so a measured
        /// height of 15.6 becomes 15 + 2 = 17.
        /// </summary>
        private void MTNoteTextBox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            var font = this.Font;
            SizeF size;

            if (menuItem.Text == "-")
                size = new SizeF(3, 4);
            else
                size = e.Graphics.MeasureString(menuItem.Text, font);

            e.ItemHeight = (int)size.Height + 2;
            e.ItemWidth = (int)size.Width;
        }

        private void MTNoteTextBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            var g = e.Graphics;
            var font = this.Font;
            var rect = e.Bounds;
            // The background fill uses the bounds grown by one pixel on every side so that
            // neighbouring items leave no gaps, while the selection fill uses the exact bounds.
            rect.Inflate(1, 1);

            // In themed drawing the text colour stays the same, and selection is shown only by the
            // lighter background laid over the normal one.
            if (MTRibbonForm.IsATheme)
            {
                var backColor = MTThemes.GetColor(Theme_Color.TrimMenuA); // opaque
                var backColor75 = backColor.Fade(Color.White, 0.30d); // translucent

                using (var backBrush = new SolidBrush(backColor))
                using (var selBrush = new SolidBrush(backColor75))
                using (var brush = new SolidBrush(MTThemes.GetColor(Theme_Color.TrimMenuWord)))
                {
                    g.FillRectangle(backBrush, rect);
                    if (e.State.HasFlag(DrawItemState.Selected))
                        g.FillRectangle(selBrush, e.Bounds);

                    // A separator is a 1-pixel line at the item's vertical centre, inset 4 pixels
                    // from each side. Text is drawn 2 pixels in and 1 pixel down, inside the
                    // padding that MeasureItem added.
                    if (menuItem.Text == "-")
                        g.FillRectangle(brush, new Rectangle(e.Bounds.X + 4, e.Bounds.Center().Y, e.Bounds.Width - 8, 1));
                    else
                        g.DrawString(menuItem.Text, font, brush, e.Bounds.X + 2, e.Bounds.Y + 1);
                }
            }
            else
            {
                // Unthemed drawing uses the system menu colours and switches the text to
                // HighlightText when the item is selected.
                var backColor = SystemColors.Menu;
                var highColor = SystemColors.Highlight;

                using (var selBrush = new SolidBrush(highColor))
                using (var backBrush = new SolidBrush(backColor))
                using (var brush = new SolidBrush(e.State.HasFlag(DrawItemState.Selected) ? SystemColors.HighlightText : SystemColors.MenuText))
                {
                    g.FillRectangle(backBrush, rect);
                    if (e.State.HasFlag(DrawItemState.Selected))
                        g.FillRectangle(selBrush, e.Bounds);

                    if (menuItem.Text == "-")
                        g.FillRectangle(brush, new Rectangle(e.Bounds.X + 4, e.Bounds.Center().Y, e.Bounds.Width - 8, 1));
                    else
                        g.DrawString(menuItem.Text, font, brush, e.Bounds.X + 2, e.Bounds.Y + 1);
                }
            }
        }

        /// <summary>
        /// Inserts Tag at or after the caret, but never inside a bracketed tag or in the middle of
        /// a word. Any selected text is removed first. The scan then runs from the start, counting
        /// bracket depth and noting whether the previous character was a letter. The first position
        /// at or past the caret with depth zero and no letter before it is used; if there is none,
        /// Tag goes at the end, and that is position 0 for empty text.
        /// </summary>
        private void InsertTagIntoNote(string Tag)
        {
            string sText = this.Text;
            int iSelStart = SelectionStart;
            int iSelLen = this.SelectionLength;
            if (iSelLen > 0)
                sText = sText.Remove(iSelStart, iSelLen);
            int iBrackets = 0;
            bool wasBracketLetter = false;
            int iInsertPoint = sText.Length;
            // Example: for "abc def" with the caret at 1, positions 1 to 3 each follow a letter,
            // so the tag goes at 4 and gives "abc [X]def". For "Hi [SYMBOL] now" with the caret at
            // 6, depth stays at 1 until the ']' at 10, so the tag lands at 11, before the space.
            for (int count = 0; count < sText.Length; ++count)
            {
                if ((count >= iSelStart) && ((iBrackets <= 0) && !wasBracketLetter))
                {
                    iInsertPoint = count;
                    break;
                }
                wasBracketLetter = Char.IsLetter(sText[count]);
                if (sText[count] == '[')
                    ++iBrackets;
                else if (sText[count] == ']')
                    --iBrackets;
            }
            sText = sText.Insert(iInsertPoint, Tag);
            this.Text = sText;

            // The caret is set after Text because assigning Text moves it; it is placed just past
            // the inserted tag.
            this.SelectionLength = 0;
            this.SelectionStart = iInsertPoint + Tag.Length;
            iSelStart = SelectionStart;
            // If the tag now touches a following letter or '[', a space is added and the caret is
            // moved past it. In the "abc [X]def" case, the caret at 7 sees 'd', which gives "abc
            // [X] def" with the caret at 8.
            if (iSelStart < sText.Length && (Char.IsLetter(sText[iSelStart]) || sText[iSelStart] == '['))
            {
                sText = sText.Insert(iSelStart, " ");
                this.Text = sText;
                this.SelectionStart = iSelStart + 1;
            }
        }

        /// <summary>
        /// Cuts the item text down to its bracketed placeholder, up to and including the first ']',
        /// so "[CHANGE%] - Change Percent" inserts "[CHANGE%]" and the translated description is
        /// dropped.
        /// </summary>
        private void NoteMenu_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem mi = sender as MenuItem;
                string Tag = mi.Text;
                int End = Tag.IndexOf(']');
                if (End > 0)
                    Tag = Tag.Substring(0, End + 1);
                InsertTagIntoNote(Tag);
            }
        }

        /// <summary>
        /// Items that are not MenuItems, or that have no string Tag, are ignored; unknown Tag
        /// values fall through the switch and do nothing.
        /// </summary>
        private void NoteMenuClipboard_Click(object sender, EventArgs e)
        {
            var t = this;
            if (!(sender is MenuItem) || !((sender as MenuItem).Tag is string)) return;

            switch ((string) (sender as MenuItem).Tag)
            {
                case "CUT":
                    t.Cut();
                    break;
                case "COPY":
                    t.Copy();
                    break;
                case "PASTE":
                    t.Paste();
                    break;
                case "DELETE":
                    // Removes the selected range directly, and an empty selection leaves the text
                    // as it was; the caret is restored afterwards because assigning Text resets
                    // it.
                    int iSelStart = t.SelectionStart;
                    int iSelLen = t.SelectionLength;
                    t.Text = t.Text.Remove(iSelStart, iSelLen);
                    t.SelectionStart = iSelStart;
                    break;
                case "UNDO":
                    t.Undo();
                    break;
                case "SELECTALL":
                    t.SelectAll();
                    break;
            }
        }
    }
}
