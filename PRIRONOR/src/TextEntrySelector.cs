using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// A small entry box that pops up over a window: a title, a description (its HELP links
    /// open the help), a label and a text field as wide as the sample text given, which lists the
    /// symbols of the lookup source given as they are typed when the entry takes symbols. Enter (or OK)
    /// hands the text to the callback, Escape closes it without a call. The entry type can make
    /// the text upper case, keep one symbol only, offer the option chain of the typed underlying
    /// (the chosen option goes into the field) and add a "compare" tick passed as the callback's
    /// second argument.
    /// </summary>
    public class TextEntrySelector : Form
    {
        [Flags]
        public enum EntryType
        {
            Text = 0x00,
            UpperCase = 0x01,
            SingleSymbol = 0x02,
            ShowOptionChain = 0x04,
            CompareSymbol = 0x08,
        }

        private readonly Action<string, bool> _action;
        private readonly EntryType _type;
        private readonly MTLookup.MTSymbolTextBox txtEntry = new MTLookup.MTSymbolTextBox();
        private readonly CheckBox cbCompare = new CheckBox();

        /// <summary>The lookup source symbols typed here are meant for.</summary>
        public LookupSymbols.Source Lookup { get; private set; }

        /// <summary>
        /// Shows the entry box at location (screen) over target. charEntryWidth is a sample of
        /// the longest text expected and sizes the field. preSelectResult OK makes Enter accept.
        /// </summary>
        public static TextEntrySelector ShowCustText(Control target, string initText, Action<string, bool> actionRExec, Point location,
            string ttTitle, string ttText, string lblText, string lblToolTip, string charEntryWidth,
            EntryType type = EntryType.Text, DialogResult preSelectResult = DialogResult.OK,
            LookupSymbols.Source lookup = LookupSymbols.Source.Unknown, bool onClickImgHelp = false)
        {
            var sel = new TextEntrySelector(initText, actionRExec, ttTitle, ttText, lblText, lblToolTip, charEntryWidth, type, preSelectResult, onClickImgHelp);
            sel.Lookup = lookup;
            if ((type & (EntryType.SingleSymbol | EntryType.ShowOptionChain | EntryType.CompareSymbol)) != 0)
                sel.txtEntry.LookupSource = lookup;
            sel.StartPosition = FormStartPosition.Manual;
            sel.Location = location;
            Form owner = target?.FindForm();
            if (owner != null) sel.Owner = owner;
            sel.Show();
            sel.txtEntry.Focus();
            sel.txtEntry.SelectionStart = sel.txtEntry.TextLength;
            return sel;
        }

        private TextEntrySelector(string initText, Action<string, bool> action, string ttTitle, string ttText, string lblText, string lblToolTip,
            string charEntryWidth, EntryType type, DialogResult preSelectResult, bool onClickImgHelp)
        {
            _action = action;
            _type = type;
            Text = ttTitle ?? "";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            KeyPreview = true;

            int width = Math.Max(200, TextRenderer.MeasureText(charEntryWidth ?? "", txtEntry.Font).Width + 20);
            int y = 8;
            if (!string.IsNullOrWhiteSpace(ttText))
            {
                var desc = new LinkLabel { Location = new Point(8, y), AutoSize = false, Width = width + 60 };
                SetLinkText(desc, ttText);
                desc.Height = TextRenderer.MeasureText(desc.Text, desc.Font, new Size(desc.Width, 0), TextFormatFlags.WordBreak).Height + 4;
                // The HELP links of the description open the help, when the caller allows it.
                if (onClickImgHelp || desc.Links.Count > 0)
                    desc.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;
                Controls.Add(desc);
                y += desc.Height + 4;
            }
            var lab = new Label { Text = lblText ?? "", Location = new Point(8, y + 3), AutoSize = true };
            Controls.Add(lab);
            if (!string.IsNullOrWhiteSpace(lblToolTip))
                new ToolTip().SetToolTip(lab, lblToolTip);
            int left = 8 + Math.Max(50, lab.PreferredWidth + 4);
            txtEntry.SetBounds(left, y, width, 20);
            txtEntry.Text = initText ?? "";
            if ((type & EntryType.UpperCase) != 0) txtEntry.CharacterCasing = CharacterCasing.Upper;
            Controls.Add(txtEntry);
            y += 28;

            if ((type & EntryType.CompareSymbol) != 0)
            {
                cbCompare.Text = "Add as compare symbol";
                cbCompare.SetBounds(left, y, width, 20);
                Controls.Add(cbCompare);
                y += 24;
            }
            var ok = new Button { Text = "OK", Location = new Point(left, y), Width = 75 };
            ok.Click += (s, e) => Accept();
            var cancel = new Button { Text = "Cancel", Location = new Point(left + 81, y), Width = 75 };
            cancel.Click += (s, e) => Close();
            Controls.Add(ok);
            Controls.Add(cancel);
            if ((type & EntryType.ShowOptionChain) != 0)
            {
                var chain = new Button { Text = "Options...", Location = new Point(left + 162, y), Width = 80 };
                chain.Click += (s, e) => PickOption();
                Controls.Add(chain);
            }
            if (preSelectResult == DialogResult.OK) AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(Math.Max(left + width + 8, left + 250), y + 32);
        }

        /// <summary>Shows the description without its HTML tags; its A links become links.</summary>
        private static void SetLinkText(LinkLabel label, string html)
        {
            string text = "";
            int pos = 0;
            var links = new System.Collections.Generic.List<Tuple<int, int, string>>();
            foreach (Match m in Regex.Matches(html, "<A\\s+href=\"([^\"]*)\"\\s*>(.*?)</A>", RegexOptions.IgnoreCase))
            {
                text += StripTags(html.Substring(pos, m.Index - pos));
                links.Add(Tuple.Create(text.Length, m.Groups[2].Value.Length, m.Groups[1].Value));
                text += m.Groups[2].Value;
                pos = m.Index + m.Length;
            }
            text += StripTags(html.Substring(pos));
            label.Text = text;
            foreach (var l in links)
                label.Links.Add(l.Item1, l.Item2, l.Item3);
        }

        private static string StripTags(string s)
        {
            return Regex.Replace(s.Replace("<BR>", "\n").Replace("<br>", "\n"), "<[^>]+>", "");
        }

        /// <summary>The option picker for the typed underlying; the chosen option replaces the text.</summary>
        private void PickOption()
        {
            string underlying = txtEntry.Text.Trim();
            OptionSymbolSelector.Show(this, PointToScreen(new Point(0, Height)), underlying, (optSymbol, result) =>
            {
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(optSymbol))
                    txtEntry.Text = optSymbol;
            });
        }

        /// <summary>Return on a row picked in the lookup list puts its symbol in the field (as in the
        /// other symbol boxes) before OK takes the text; the next Return takes it.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && txtEntry.popup.HitReturn()) return true;
            return base.ProcessDialogKey(keyData);
        }

        private void Accept()
        {
            string text = txtEntry.Text ?? "";
            if ((_type & EntryType.UpperCase) != 0) text = text.ToUpperInvariant();
            if ((_type & EntryType.SingleSymbol) != 0)
            {
                // Only the first symbol typed is kept.
                text = text.Trim();
                int cut = text.IndexOfAny(new[] { ' ', ',', ';' });
                if (cut > 0) text = text.Substring(0, cut);
            }
            bool compare = cbCompare.Checked;
            Close();
            _action?.Invoke(text, compare);
        }
    }
}
