/*
 * Builds and runs a modal dialog where the user checks index symbols in a list and types other
 * symbols in a text box. GetOfferedIndexes asks the named streamer for the keys of its supported
 * index list and falls back to DefaultIndexes. GetIndexListSelection builds the dialog from that
 * list and the current selections, shows it over the owner's form, and on OK passes both
 * selections to the callback as comma-joined strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// Dialog that picks the symbols of the index panel: the indexes the source supports
    /// (its MTIndexSiteSupportedList, global names) as check boxes, and any other symbols in a
    /// text box. OK hands (checked indexes, custom symbols) to the action as comma lists.
    /// </summary>
    public class IndexSymbolSelector : Form
    {
        /// <summary>Offered when the source publishes no list of its own.</summary>
        public static readonly string[] DefaultIndexes = { "*DJI", "*COMPX", "*SPX", "*RUT" };

        private readonly CheckedListBox _indexes;
        private readonly TextBox _custom;

        public string SelectedIndexes
        {
            // Checked items come out in list order, joined with commas and no spaces, and give an
            // empty string when none is checked.
            get { return string.Join(",", _indexes.CheckedItems.Cast<object>().Select(X => X.ToString())); }
        }

        public string CustomSymbols
        {
            // The result is re-joined from the parsed symbols, so it need not match the typed text
            // character for character.
            get { return string.Join(",", MTUtil.ParseSymbolsToArray(_custom.Text ?? "")); }
        }

        public IndexSymbolSelector(string title, IEnumerable<string> offered, string indexSymbols, string customSymbols)
        {
            Text = string.IsNullOrEmpty(title) ? "Select Indexes" : title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            // Manual start position lets the Location set by GetIndexListSelection take effect.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 330);

            // The set ignores case, so a saved "*spx" checks an offered "*SPX".
            var chosen = new HashSet<string>(MTUtil.ParseSymbolsToArray(indexSymbols ?? ""), StringComparer.OrdinalIgnoreCase);
            _indexes = new CheckedListBox { Location = new Point(8, 8), Size = new Size(244, 200), CheckOnClick = true, IntegralHeight = false };
            // Offered symbols come first, and chosen ones the source does not offer are appended,
            // so an earlier pick still shows and stays checked; with the case-insensitive comparer
            // a name differing only in case appears once, in its offered spelling.
            foreach (string sym in offered.Union(chosen, StringComparer.OrdinalIgnoreCase))
                _indexes.Items.Add(sym, chosen.Contains(sym));

            var lbl = new Label { Location = new Point(8, 214), Size = new Size(244, 16), Text = "Other symbols (comma separated):" };
            _custom = new TextBox { Location = new Point(8, 232), Size = new Size(244, 50), Multiline = true, Text = customSymbols ?? "" };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(96, 294), Size = new Size(75, 26) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(177, 294), Size = new Size(75, 26) };
            Controls.AddRange(new Control[] { _indexes, lbl, _custom, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The global index names the source supports (DefaultIndexes when it has none).</summary>
        public static List<string> GetOfferedIndexes(string streamerID)
        {
            var list = new List<string>();
            try
            {
                if (!string.IsNullOrWhiteSpace(streamerID))
                {
                    // A null anywhere along this chain leaves the list empty.
                    var streamer = MTSettings.CurrentApp?.StreamSys?.GetStreamer(streamerID, null, null, false, null, false);
                    MTIndexSiteSupportedList supported = streamer?.IndexSiteSupportedList;
                    if (supported != null)
                        list.AddRange(supported.Select(X => X.Key).Where(X => !string.IsNullOrWhiteSpace(X)));
                }
            }
            catch (Exception)
            {
                // A source that cannot be reached offers the defaults.
            }
            // A blank ID, no streamer, no supported keys, or an exception all end here with the
            // defaults.
            if (list.Count == 0) list.AddRange(DefaultIndexes);
            return list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static void GetIndexListSelection(Control owner, string title, Point location, string streamerID, string indexSymbols, string customSymbols, Action<string, string> action)
        {
            // With no usable owner, no dialog is shown and the action is never called.
            if (owner == null || owner.IsDisposed) return;
            using (var dlg = new IndexSymbolSelector(title, GetOfferedIndexes(streamerID), indexSymbols, customSymbols))
            {
                dlg.Location = location;
                // The action runs only on OK; Cancel leaves it uncalled, and the dialog is
                // disposed either way.
                if (dlg.ShowDialog(owner.FindForm()) == DialogResult.OK)
                    action?.Invoke(dlg.SelectedIndexes, dlg.CustomSymbols);
            }
        }
    }
}
